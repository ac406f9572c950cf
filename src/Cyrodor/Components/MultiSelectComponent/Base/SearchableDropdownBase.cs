using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Cyrodor.Components.MultiSelectComponent.Dtos;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Cyrodor.Components.MultiSelectComponent.Base
{
    /// <summary>
    /// Base class shared by the single and multi select dropdowns.
    ///
    /// Type parameters:
    /// <list type="bullet">
    /// <item><description><c>TInput</c> — the view/search model loaded by the search or lookup callback.</description></item>
    /// <item><description><c>TOutput</c> — the bindable selection value. For single select this is a
    /// scalar; for multi select it is an <see cref="IReadOnlyCollection{TOutput}"/>.</description></item>
    /// </list>
    ///
    /// The split lets a caller load rich rows in one type while selecting on
    /// something cheaper — for example load <c>Product</c> so the template can
    /// render a SKU and name, but bind the selection to the key.
    /// </summary>
    public abstract class SearchableDropdownBase<TInput, TOutput> : ComponentBase, IAsyncDisposable
    {
        /// <summary>
        /// Static and shared by every instance, since the icon never varies; the sequence numbers
        /// are fixed so diffing can match the nodes across renders.
        /// </summary>
        protected static readonly RenderFragment ClearIcon = builder =>
        {
            builder.OpenElement(0, "svg");
            builder.AddAttribute(1, "xmlns", "http://www.w3.org/2000/svg");
            builder.AddAttribute(2, "fill", "currentColor");
            builder.AddAttribute(3, "viewBox", "0 0 16 16");
            builder.AddAttribute(4, "aria-hidden", "true");
            builder.OpenElement(5, "path");
            builder.AddAttribute(6, "d", "M4.646 4.646a.5.5 0 0 1 .708 0L8 7.293l2.646-2.647a.5.5 0 0 1 .708.708L8.707 8l2.647 2.646a.5.5 0 0 1-.708.708L8 8.707l-2.646 2.647a.5.5 0 0 1-.708-.708L7.293 8 4.646 5.354a.5.5 0 0 1 0-.708");
            builder.CloseElement();
            builder.CloseElement();
        };

        [Inject] protected IJSRuntime JSRuntime { get; set; } = null!;
        #region Parameters

        /// <summary>Renders a loaded item as text.</summary>
        [Parameter, EditorRequired]
        public Func<TInput, string> TextSelector { get; set; } = null!;

        /// <summary>Projects a loaded item to its output key.</summary>
        [Parameter, EditorRequired]
        public Func<TInput, TOutput> OutputSelector { get; set; } = null!;

        /// <summary>Compares loaded items.</summary>
        [Parameter]
        public Func<TInput, TInput, bool> InputEquality { get; set; } = EqualityComparer<TInput>.Default.Equals;

        /// <summary>Compares output keys.</summary>
        [Parameter]
        public Func<TOutput, TOutput, bool> OutputEquality { get; set; } = EqualityComparer<TOutput>.Default.Equals;

        /// <summary>
        /// The default search text, and the most recent committed search.
        /// </summary>
        [Parameter]
        public string SearchValue { get; set; } = "";

        // The search text as it stood when the parameters were first initialised.
        protected string InitialSearchValue { get; private set; } = "";

        [Parameter] public string PlaceHolder { get; set; } = "";
        [Parameter] public string SearchInputPlaceHolder { get; set; } = "";
        [Parameter] public string NoMatchPlaceHolder { get; set; } = "";

        private TInput _inputDefaultValue = default!;
        /// <summary>A default loaded item.</summary>
        [Parameter]
        public TInput InputDefaultValue
        {
            get => _inputDefaultValue;
            set => _inputDefaultValue = value;
        }

        private TOutput _outputDefaultValue = default!;
        /// <summary>A default selection value.</summary>
        [Parameter]
        public TOutput OutputDefaultValue
        {
            get => _outputDefaultValue;
            set => _outputDefaultValue = value;
        }

        [Parameter] public string CssClass { get; set; } = "";
        [Parameter] public float ItemSize { get; set; } = 30f;

        [Parameter] public RenderFragment<TInput>? ItemTemplate { get; set; }
        [Parameter] public RenderFragment<TInput>? MenuItemTemplate { get; set; }
        [Parameter] public RenderFragment<TInput>? SelectedItemTemplate { get; set; }

        [CascadingParameter] protected IStringLocalizer? Loc { get; set; }
        [CascadingParameter] protected EditContext? CascadedEditContext { get; set; }

        [Parameter] public int? MinCharacterCount { get; set; }

        [Parameter] public bool IsDisabled { get; set; }

        [Parameter] public int? PageSize { get; set; }

        [Parameter] public bool? ClearSearchValueAfterExpanding { get; set; }

        [Parameter] public bool? ShowPaginationInformation { get; set; }

        [Parameter] public bool? ShowTooltip { get; set; }

        /// <summary>Fired when a search or lookup throws.</summary>
        [Parameter] public EventCallback<Exception> OnLoadError { get; set; }

        #endregion

        #region Fields

        protected bool IsMenuVisible = false;
        protected string DropdownId => SelectIdentifier + "-dropdown";
        protected string MenuId => SelectIdentifier + "-menu";
        protected string ListboxId => SelectIdentifier + "-listbox";
        protected string SearchBoxId => "searchBox-" + SelectIdentifier;
        /// <summary>
        /// A fresh GUID per instance keeps the element ids below unique when several dropdowns
        /// share a page. The script also finds this instance's elements by this value.
        /// </summary>
        protected readonly string SelectIdentifier = Guid.NewGuid().ToString();
        protected bool previousIsEmpty = true;

        protected FieldIdentifier _fieldIdentifier;

        /// <summary>Set once a load throws.</summary>
        protected bool LoadFailed { get; private set; }

        /// <summary>
        /// Only this resets LoadFailed; a later successful load does not clear it by itself.
        /// </summary>
        protected void ClearLoadError() => LoadFailed = false;

        protected async Task ReportLoadErrorAsync(Exception exception)
        {
            // Set before the callback so the flag is already true when the handler runs or causes
            // a render.
            LoadFailed = true;

            if (OnLoadError.HasDelegate)
                await OnLoadError.InvokeAsync(exception);
        }

        private const bool DefaultClearSearchValueAfterExpanding = true;
        private const int DefaultPageSize = 20;
        private const bool DefaultShowPaginationInformation = false;
        private const bool DefaultShowTooltip = false;
        private const int DefaultMinCharacterCount = 1;

        protected DotNetObjectReference<SearchableDropdownBase<TInput, TOutput>> dotNetHelper = null!;
        protected IJSObjectReference module = null!;
        protected ElementReference DropdownControl;

        private RenderFragment<TInput>? _textOnlyTemplate;
        /// <summary>
        /// Built once and cached, so every render gets the same fragment delegate for the text-only
        /// fallback.
        /// </summary>
        private RenderFragment<TInput> TextOnlyTemplate => _textOnlyTemplate ??=
            item => builder => builder.AddContent(0, TextSelector(item));

        /// <summary>The menu list uses <see cref="MenuItemTemplate"/>, then <see cref="ItemTemplate"/>, then text.</summary>
        protected RenderFragment<TInput> EffectiveMenuItemTemplate =>
            MenuItemTemplate ?? ItemTemplate ?? TextOnlyTemplate;

        /// <summary>The closed header uses <see cref="SelectedItemTemplate"/>, then <see cref="ItemTemplate"/>, then text.</summary>
        protected RenderFragment<TInput> EffectiveSelectedItemTemplate =>
            SelectedItemTemplate ?? ItemTemplate ?? TextOnlyTemplate;

        #endregion

        #region Component lifecycle

        protected override void OnInitialized() => InitializeParameters();

        protected void NotifyFieldChanged()
        {
            // A default FieldIdentifier has a null Model. Until InitializeFieldIdentifier runs
            // under a cascaded EditContext, field changes are not reported.
            if (CascadedEditContext is not null && _fieldIdentifier.Model is not null)
                CascadedEditContext.NotifyFieldChanged(in _fieldIdentifier);
        }

        protected void InitializeFieldIdentifier<TField>(
            System.Linq.Expressions.Expression<Func<TField>> accessor)
        {
            if (CascadedEditContext is not null && accessor is not null)
                _fieldIdentifier = FieldIdentifier.Create(accessor);
        }

        protected virtual void InitializeParameters()
        {
            // Captured before anything else, because typing overwrites SearchValue later.
            InitialSearchValue = SearchValue;
            // The nullable settings get their defaults here. Later code reads them as filled, so
            // these steps must run before any search or menu event.
            ClearSearchValueAfterExpanding ??= DefaultClearSearchValueAfterExpanding;
            ShowPaginationInformation ??= DefaultShowPaginationInformation;
            ShowTooltip ??= DefaultShowTooltip;
            PageSize ??= DefaultPageSize;
            // A page size of zero or less becomes 1.
            if (PageSize < 1) PageSize = 1;
            MinCharacterCount ??= DefaultMinCharacterCount;
            // Raised to at least 1, so an empty search box never counts as a search.
            if (MinCharacterCount < DefaultMinCharacterCount) MinCharacterCount = DefaultMinCharacterCount;
            if (string.IsNullOrWhiteSpace(PlaceHolder))
                PlaceHolder = GetDisplayString("Select");
            if (string.IsNullOrWhiteSpace(SearchInputPlaceHolder))
                SearchInputPlaceHolder = GetDisplayString("Search...");
            if (string.IsNullOrWhiteSpace(NoMatchPlaceHolder))
                NoMatchPlaceHolder = GetDisplayString("No available records");
        }

        protected string GetDisplayString(string key)
        {
            // With no cascaded localizer, or a missing resource, the key itself is shown, so the
            // placeholders are never blank.
            if (Loc is null) return key;
            var localizedString = Loc[key];
            return localizedString.ResourceNotFound ? key : localizedString.Value;
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // The script is wired once, after the first render, when DropdownControl refers to a
            // real element.
            if (!firstRender) return;

            // Created before the import so DisposeAsync can release it even if the import fails.
            dotNetHelper = DotNetObjectReference.Create(this);

            try
            {
                module = await JSRuntime.InvokeAsync<IJSObjectReference>("import", JsModule.Path);
                await module.InvokeVoidAsync("init", DropdownControl, SelectIdentifier, dotNetHelper);
            }
            catch (Exception)
            {
                // On failure a module that did import is released here, and the field is set to
                // null. CloseMenuAsync, ClearSearchAsync and DisposeAsync then skip their script
                // calls and the component still renders.
                if (module is not null) await module.DisposeAsync();
                module = null!;
            }
        }

        #endregion

        #region Selection matching

        private IEqualityComparer<TOutput>? _outputComparer;

        /// <summary>
        /// Equality comparer that routes to <see cref="OutputEquality"/>.
        /// </summary>
        protected IEqualityComparer<TOutput> OutputComparer
            => _outputComparer ??= new DelegateEqualityComparer<TOutput>(OutputEquality);

        /// <summary>
        /// True when the loaded set has the same count as the selection and
        /// every selected value is found among the loaded outputs by
        /// <see cref="OutputEquality"/>.
        /// </summary>
        protected bool SelectionMatches(
            IReadOnlyCollection<TOutput> selection, IReadOnlyCollection<TInput> loaded)
        {
            // Different counts end the check early, before any projection.
            if (selection.Count != loaded.Count) return false;

            // Projected once, not once per selected value.
            var loadedOutputs = loaded.Select(OutputSelector).ToList();

            // A linear scan that uses OutputEquality for each pair, so the cost is selection count
            // times loaded count.
            return selection.All(value => loadedOutputs.Contains(value, OutputComparer));
        }

        /// <summary>Wraps the loaded items for the virtualisation viewport.</summary>
        protected static IEnumerable<SearchableDropdownItemViewModel<TInput>> ViewData(
            IEnumerable<TInput>? data)
            => data is null ? [] : data.Select(x => new SearchableDropdownItemViewModel<TInput>(x));

        #endregion

        #region Virtualisation

        /// <summary>
        /// The window the viewport most recently fetched, and the total it was
        /// cut from.
        /// </summary>
        protected int DataTotalCount;
        protected int StartIndex;
        protected int Count;

        /// <summary>
        /// One-based for display. For example, StartIndex 20 and Count 20 show as 21 to 40. An
        /// empty window shows 0 to 0, not 1 to 0.
        /// </summary>
        protected int WindowStart => Count == 0 ? 0 : StartIndex + 1;
        protected int WindowEnd => Count == 0 ? 0 : StartIndex + Count;

        protected void ResetWindow()
        {
            StartIndex = 0;
            Count = 0;
            DataTotalCount = 0;
        }

        /// <summary>Re-renders only when pagination information is shown and the window actually moved.</summary>
        protected Task RedrawIfWindowMovedAsync(int priorStartIndex, int priorCount, int priorTotal)
        {
            // Without pagination text the window is not shown, so a move needs no render.
            if (!ShowPaginationInformation.GetValueOrDefault())
                return Task.CompletedTask;

            return StartIndex == priorStartIndex
                && Count == priorCount
                && DataTotalCount == priorTotal
                ? Task.CompletedTask
                : InvokeAsync(StateHasChanged);
        }

        protected Virtualize<SearchableDropdownItemViewModel<TInput>>? VirtualizeRef;
        /// <summary>
        /// Null until the Virtualize component has rendered and set the reference.
        /// </summary>
        protected Task RefreshVirtualizeAsync()
            => VirtualizeRef is null ? Task.CompletedTask : VirtualizeRef.RefreshDataAsync();

        protected int SearchGeneration { get; private set; }
        protected void InvalidateSearch() => SearchGeneration++;

        protected virtual int SearchDebounceMilliseconds => 500;

        protected CancellationTokenSource? _filterCts;

        #endregion

        #region Search

        protected async Task filterOptions(ChangeEventArgs args)
        {
            // A null input value becomes an empty string, so the Length checks below never see
            // null.
            SearchValue = args.Value?.ToString() ?? string.Empty;

            // Cancelling the previous token makes its pending delay throw, so only the latest
            // keystroke reaches the search.
            _filterCts?.Cancel();
            _filterCts?.Dispose();
            _filterCts = new CancellationTokenSource();
            var token = _filterCts.Token;

            try
            {
                // Each keystroke restarts the wait. For example, typing "abc" in under 500 ms
                // gives one search, for "abc".
                await Task.Delay(SearchDebounceMilliseconds, token);
            }
            catch (TaskCanceledException)
            {
                return;
            }

            // Bumps SearchGeneration so a load started under an older generation can be told apart
            // from the current one.
            InvalidateSearch();
            // MinCharacterCount was filled by InitializeParameters, so it is at least 1 here.
            if (SearchValue.Length >= MinCharacterCount)
            {
                await RefreshForSearchAsync();
                await InvokeAsync(StateHasChanged);
                previousIsEmpty = false;
                return;
            }

            // Text below the minimum reloads only once after a qualifying search, which restores
            // the unfiltered data. Further short keystrokes fetch nothing.
            if (!previousIsEmpty)
            {
                previousIsEmpty = true;
                await RefreshForSearchAsync();
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>Fetch data for the current search, under filtering state.</summary>
        protected abstract Task RefreshForSearchAsync();

        /// <summary>
        /// Return the data set to its unfiltered state when the search is
        /// cleared on expand.
        /// </summary>
        protected abstract Task ResetSearchStateAsync();

        #endregion

        #region JS interop

        /// <summary>
        /// Shows or hides the menu. Called by the script when a click or
        /// gesture opens or closes it, so Blazor's state follows the browser's
        /// rather than merely lagging it.
        /// </summary>
        [JSInvokable("SetMenuOpenBlazor")]
        public async Task SetMenuOpen(bool isOpen)
        {
            // A repeated notification for the state already held neither clears the search nor
            // re-renders.
            if (IsMenuVisible == isOpen) return;

            IsMenuVisible = isOpen;

            // Only on opening, and only when the option is on and there is text to clear.
            if (isOpen && ClearSearchValueAfterExpanding == true && !string.IsNullOrEmpty(SearchValue))
            {
                // Cancelling first makes a pending debounce return early, so it cannot search with
                // the text being cleared.
                _filterCts?.Cancel();
                SearchValue = string.Empty;
                previousIsEmpty = true;
                InvalidateSearch();
                await ResetSearchStateAsync();
            }

            StateHasChanged();
        }

        // Enter, Space, and the legacy "Spacebar" key value.
        protected static Task OnOptionKeyDown(KeyboardEventArgs args, Func<Task> activate)
            => args.Key is "Enter" or " " or "Spacebar" ? activate() : Task.CompletedTask;

        #endregion

        #region Menu state

        protected async Task CloseMenuAsync()
        {
            // There is nothing to hide when the menu is closed or the script never loaded.
            if (!IsMenuVisible || module is null) return;

            try
            {
                await module.InvokeVoidAsync("hide", SelectIdentifier);
            }
            catch (JSDisconnectedException)
            {
                // No document left to close.
            }
        }

        /// <summary>Clears the search box by driving its script, keeping framework input and native search aligned.</summary>
        protected async Task ClearSearchAsync()
        {
            if (SearchValue.Length == 0) return;

            // Cleared before the module check, so the component's own state is empty even without
            // the script.
            SearchValue = string.Empty;

            if (module is null) return;

            try
            {
                await module.InvokeVoidAsync("clearSearchBox", SelectIdentifier);
            }
            catch (JSDisconnectedException)
            {
                // No document left to clear.
            }
        }

        #endregion

        public virtual async ValueTask DisposeAsync()
        {
            try
            {
                // Skipped when the import failed in OnAfterRenderAsync.
                if (module is not null)
                {
                    await module.InvokeVoidAsync("dispose", SelectIdentifier);
                    await module.DisposeAsync();
                }
            }
            catch (Exception)
            {
                // The listeners die with the element.
            }
            finally
            {
                // Runs even when script disposal throws, so the .NET reference and any pending
                // debounce are always released.
                dotNetHelper?.Dispose();
                _filterCts?.Cancel();
                _filterCts?.Dispose();
            }
        }

        // An equality comparer that defers to a delegate; every hash collides,
        // so the delegate alone decides equality.
        private sealed class DelegateEqualityComparer<T>(Func<T, T, bool> equals) : IEqualityComparer<T>
        {
            public bool Equals(T? x, T? y)
            {
                // Also covers two nulls, so a null never reaches the delegate.
                if (ReferenceEquals(x, y)) return true;
                if (x is null || y is null) return false;
                return equals(x, y);
            }

            /// <summary>
            /// A hash taken from T could separate values the delegate calls equal; a constant keeps
            /// them in one bucket.
            /// </summary>
            public int GetHashCode(T obj) => 0;
        }
    }
}
