using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Cyrodor.Components.MultiSelectComponent.Dtos;
using System.Linq;

namespace Cyrodor.Components.MultiSelectComponent;

public partial class SearchableMultiDropdownWithSelectAll<TInput, TOutput> : ComponentBase, IAsyncDisposable
{
    //Injection
    /// <summary>
    /// Blazor js interop layer instance used for communication between .NET and JavaScript.
    /// Provides methods to call JavaScript functions from .NET and vice versa, enabling hybrid app logic.
    /// </summary>
    [Inject] private IJSRuntime _js { get; set; }

    //parameter
    /// <summary>
    /// Two-way bound list of selected options of type <typeparamref name="TOutput"/>.
    /// This parameter supports passing a list for multiple selection and 
    /// has an associated <see cref="SelectedOptionsChanged"/> callback 
    /// to enable two-way binding.
    /// </summary>
    [Parameter] public List<TOutput> SelectedOptions { get; set; }
    /// <summary>
    /// EventCallback triggered whenever the <see cref="SelectedOptions"/> list changes.
    /// Used to enable Blazor's two-way data binding by notifying the parent component of changes.
    /// </summary>
    [Parameter] public EventCallback<List<TOutput>> SelectedOptionsChanged { get; set; }
    /// <summary>
    /// A function that accepts a search key, a page size, and a skip count, 
    /// and asynchronously returns a <see cref="SearchableDropDownDto"/> 
    /// containing the matching items and pagination information.
    /// </summary>
    [Parameter] public Func<string, int, int, Task<SearchableDropDownDto>> SearchDataConsumer { get; set; }
    /// <summary>
    /// A function that retrieves a list of selected input data (<see cref="TInput"/>) 
    /// based on the provided collection of output values (<see cref="TOutput"/>).
    /// 
    /// This is particularly useful when the delegate serves a dropdown component 
    /// that has a pre-selected value in the current value state.
    /// </summary>
    [Parameter] public Func<List<TOutput>, Task<List<TInput>>> LoadSelectedDataConsumer { get; set; }
    /// <summary>
    /// A function that extracts the text display from an item of type <see cref="TInput"/>.
    /// This function is used to obtain the string representation of an item 
    /// for rendering in the component's user interface (UI).
    /// </summary>
    [Parameter] public Func<TInput, string> TextSelector { get; set; }
    /// <summary>
    /// A function that extracts the output value from an item of type <see cref="TInput"/>.
    /// This function is used to determine the value that should be transmitted via two-way data binding.
    /// </summary>
    [Parameter] public Func<TInput, TOutput> OutputSelector { get; set; }
    /// <summary>
    /// A function that checks whether two input values are equal.
    /// 
    /// By default, an equality comparer evaluates entire object instances. 
    /// In cases where object instances are manually constructed and not retrieved from a data source (e.g., via dependency injection), 
    /// this function filters similar input values, regardless of whether they are the same object instance.
    /// </summary>
    [Parameter] public Func<TInput, TInput, bool> InputEquality { get; set; } = EqualityComparer<TInput>.Default.Equals;
    /// <summary>
    /// A function that compares two output values for equality.
    /// By default, this uses the system's equality comparer for the type <typeparamref name="TOutput"/>.
    /// This default implementation performs a shallow comparison—that is, 
    /// it checks whether the two values refer to the same object instance in memory 
    /// rather than comparing the contents or state of the objects.
    /// </summary>
    [Parameter] public Func<TOutput, TOutput, bool> OutputEquality { get; set; } = EqualityComparer<TOutput>.Default.Equals;
    /// <summary>
    /// The current text value used for searching within the dropdown list options.
    /// </summary>
    [Parameter] public string SearchValue { get; set; } = "";
    /// <summary>
    /// The placeholder text displayed in the dropdown list component when no output value is selected.
    /// </summary>
    [Parameter] public string PlaceHolder { get; set; } = "";
    /// <summary>
    /// The minimum number of characters required before a search is performed 
    /// against the searchable dropdown list.
    /// </summary>
    [Parameter] public int MinCharacterCount { get; set; } = 3;
    /// <summary>
    /// The number of records fetched from the database per page request.
    /// </summary>
    [Parameter] public int PageSize { get; set; } = 20;
    /// <summary>
    /// Specifies the maximum number of items that can be selected in a multi-select dropdown component. 
    /// When this limit is reached, additional options are disabled, preventing further selection. 
    /// If a non-positive value is provided, the default is treated as unlimited selection.
    /// </summary>
    [Parameter] public int MaxSelectionCount { get; set; }
    /// <summary>
    /// Determines whether the dropdown list component is disabled. 
    /// Set to <c>true</c> to disable user interaction; otherwise, set to <c>false</c>.
    /// </summary>
    [Parameter] public bool IsDisabled { get; set; }
    /// <summary>
    /// Delegate used to display notification messages from a sibling component 
    /// via the cascading parameter mechanism.
    /// 
    /// This delegate defines a callback that accepts message content 
    /// and displays it within the UI, typically as a toast or notification.
    /// </summary>
    [CascadingParameter] public Func<UiMessageLevelEnumDto, string, string, Task> ShowMessage { get; set; }
    /// <summary>
    /// This is the localizer of the component that will be resolved from the root component
    /// </summary>
    [CascadingParameter] public IStringLocalizer Loc { get; set; }

    //Module and computed fields
    private List<TInput> Data { get; set; } = new List<TInput>();
    private List<TInput> LocalSelected = new List<TInput>();
    private bool IsMenuVisible;
    private int DataTotalCount;
    private int StartIndex;
    private int Count;
    private Dictionary<int, List<TInput>> _cache = new Dictionary<int, List<TInput>>();
    private List<TInput> DataContext
    {
        get
        {
            // Search results are used only when the search text meets the minimum. Otherwise the
            // local selection is used.
            if (SearchValue.Length >= MinCharacterCount)
            {
                return Data;
            }

            return LocalSelected;
        }
    }
    /// <summary>
    /// The search text sent to <see cref="SearchDataConsumer"/>: empty below
    /// <see cref="MinCharacterCount"/>. LoadData and Select All both send it, so Select All acts
    /// on the list shown.
    /// </summary>
    private string EffectiveSearchValue => SearchValue.Length >= MinCharacterCount ? SearchValue : "";
    private string MenuClass
    {
        get
        {
            if (!this.IsMenuVisible)
            {
                return "";
            }

            return "show";
        }
    }
    private string SelectIdentifier
    {
        get
        {
            // A fresh Guid per instance prefixes element ids and the clear-button class, so
            // several dropdowns on one page keep their JS handlers apart.
            return Identifier.ToString();
        }
    }
    private bool IsAllSelected
    {
        get
        {
            // An empty Data set counts as not all selected.
            return Data.Any()
                && Data
                    .All(d =>
                        SelectedOptions.Contains(OutputSelector(d), EqualityComparer<TOutput>.Create(OutputEquality)));
        }
    }

    /// <summary>
    /// Toggles the selection status of all items in the list.
    /// </summary>
    private async Task ToggleSelectAll(ChangeEventArgs e)
    {
        if ((bool)e.Value)
        {
            SelectAllChecked = true;
            // Asks for everything in one call, with int.MaxValue as page size and skip 0.
            var data = (await SearchDataConsumer(EffectiveSearchValue, int.MaxValue, 0))
                            .Items?
                            .OfType<TInput>()
                            .ToList() ?? new List<TInput>();
            var unselectedItems = data
                                .Where(item => !SelectedOptions.Contains(OutputSelector(item), EqualityComparer<TOutput>.Create(OutputEquality)))
                                .ToList();

            if (MaxSelectionCount > 0)
            {
                var remainingNeededSelectionCount = MaxSelectionCount - SelectedOptions.Count;
                // With MaxSelectionCount 5 and 3 already selected, only 2 more are added. If the
                // selection already meets or exceeds the limit, Take gets zero or less and adds
                // nothing.
                unselectedItems = unselectedItems.Take(remainingNeededSelectionCount).ToList();
            }

            foreach (var item in unselectedItems)
            {
                var value = OutputSelector(item);

                // Changes the list instance received from the parent in place before the callback
                // fires.
                SelectedOptions.Add(value);

                // Keeps LocalSelected free of duplicates by InputEquality, since the item may
                // already have been loaded.
                if (LocalSelected.Any(x => InputEquality(x, item)) == false)
                {
                    LocalSelected.Add(item);
                }
            }
        }
        else
        {
            SelectAllChecked = false;

            // Unticking removes only the items matching the current search. Selections outside
            // that result stay.
            var data = (await SearchDataConsumer(EffectiveSearchValue, int.MaxValue, 0))
                .Items?.OfType<TInput>().ToList() ?? new List<TInput>();

            foreach (var item in data)
            {
                var value = OutputSelector(item);

                // RemoveAll drops every matching entry, duplicates included.
                SelectedOptions.RemoveAll(x => OutputEquality(x, value));
                LocalSelected.RemoveAll(x => InputEquality(x, item));
            }
        }

        if (SelectedOptionsChanged.HasDelegate)
        {
            await SelectedOptionsChanged.InvokeAsync(SelectedOptions);
        }

        StateHasChanged();
    }
    /// <summary>
    /// Handles the initialization logic after the component has been rendered for the first time.
    /// Performs JS interop setup to enable dropdown menu interaction, focus handling, and dynamic styling.
    /// </summary>
    /// <param name="firstRender">A boolean value indicating whether this is the first render cycle of the component.</param>
    protected async override Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // Element references and JS interop are only usable after the first render. The
            // reference lets the script call ToggleMenuBlazor on this instance.
            this.dotNetHelper = DotNetObjectReference.Create(this);
            await _js.InvokeVoidAsync("DotNetHelper.setDotNetHelper", this.dotNetHelper, this.SelectIdentifier);
            this.module = await _js.InvokeAsync<IJSObjectReference>("import", "./_content/Cyrodor.Components.MultiSelectComponent/CyrodorSearchableDropdown.js");
            // The last argument is false here and true in DisposeAsync, pairing registration of
            // the handler with its removal.
            await module.InvokeVoidAsync("buttonClickEvent", this.DropdownButton, this.SelectIdentifier, false);
        }
    }
    /// <summary>
    /// Initializes the component asynchronously when it is first rendered.
    /// Performs setup tasks including setting default values for parameters,
    /// initializing data collections, configuring pagination and search behavior,
    /// and pre-loading data to avoid delays during the first render.
    /// </summary>
    /// <returns>A task representing the asynchronous initialization operation.</returns>
    protected async override Task OnInitializedAsync()
    {
        if (string.IsNullOrWhiteSpace(this.PlaceHolder))
        {
            this.PlaceHolder = this.GetDisplayString("Select");
        }

        // A null bound list is replaced here, so later code can add and remove without null
        // checks.
        if (SelectedOptions is null)
        {
            this.SelectedOptions = new List<TOutput>();
        }

        // Values below 2 are raised to 2, so a one-letter search never reaches the server.
        if (MinCharacterCount <= 1)
        {
            this.MinCharacterCount = 2;
        }

        // PageSize has a floor of 20. A value of 10 becomes 20, while 50 stays 50.
        if (PageSize <= 20)
        {
            PageSize = 20;
        }

        // Load initial values 
        // to avoid delay in fetching values on initial rendering (scaning)
        if (this.SelectedOptions.Count > 0 && this.LocalSelected.Count == 0)
        {
            await this.LoadSelectedData();
        }
    }
    /// <summary>
    /// This method in conjunction with resource file will
    /// provide the display strings needed by this component
    /// </summary>
    /// <param name="key">The resource key value</param>
    /// <returns></returns>
    private string GetDisplayString(string key)
    {
        if (this.Loc != null)
        {
            // Without a localizer, or without a value for the key, the key itself such as
            // "Search..." is shown.
            return Loc[key].Value ?? key;
        }

        return key;
    }
    /// <summary>
    /// Handles logic when the component's parameters have been set. 
    /// Ensures data loading consistency with selected ID, such as on initial load or deleting a selected data.
    /// </summary>
    /// <remarks>
    /// This lifecycle method is called after all parameters have been assigned.  
    /// If <see cref="SelectedOptions"/> is empty but local data exists, 
    /// the local data is cleared. If <see cref="SelectedOptions"/> 
    /// contains values not present in the local data, it loads the selected data.  
    /// If the search value meets the minimum character count, the search cache is cleared 
    /// and the data reloads to display the updated results.
    /// </remarks>
    protected async override Task OnParametersSetAsync()
    {
        // A parent that binds a null list passes null again on each re-render.
        SelectedOptions ??= new List<TOutput>();
        // The parent emptied the selection, so the local copy is cleared. An active search is also
        // reset and the list reloaded from page zero.
        if (this.SelectedOptions.Count == 0 && this.LocalSelected.Count > 0)
        {
            LocalSelected.Clear();
            if (SearchValue.Length >= MinCharacterCount)
            {
                SearchValue = string.Empty;
                _cache.Clear();
                await virtualizeRef.RefreshDataAsync();
            }
        }
        else if (this.SelectedOptions.Except(this.LocalSelected.Select(OutputSelector), EqualityComparer<TOutput>.Create(OutputEquality, _ => 0)).Count() > 0)
        {
            await this.LoadSelectedData();
            if (SearchValue.Length >= MinCharacterCount)
            {
                SearchValue = string.Empty;
                _cache.Clear();
                await virtualizeRef.RefreshDataAsync();
            }
        }
    }
    /// <summary>
    /// Converts a collection of input items to a collection of <see cref="SearchableDropdownItemViewModel{TInput}"/>.
    /// This conversion simplifies rendering of each data item within a virtualized select component.
    /// </summary>
    /// <param name="data">The data collection to transform.</param>
    /// <returns>An <see cref="IEnumerable{SearchableDropdownItemViewModel{TInput}}"/> containing the transformed items.</returns>
    private IEnumerable<SearchableDropdownItemViewModel<TInput>> ViewData(IEnumerable<TInput> data)
    {
        return data?.Select(x => new SearchableDropdownItemViewModel<TInput>(x))
               ?? Enumerable.Empty<SearchableDropdownItemViewModel<TInput>>();
    }
    /// <summary>
    /// Asynchronously loads data based on the provided <paramref name="request"/> parameters.
    /// This method utilizes the <see href="https://dotnet.microsoft.com/en-us/learn/aspnet/blazor-tutorial/virtualization">Virtualize</see> component
    /// to fetch and display items as they are requested.
    /// </summary>
    /// <param name="request">Specifies the start index and the number of items to load.</param>
    /// <returns>An <see cref="ItemsProviderResult{SearchableDropdownItemViewModel{TInput}}"/> containing the loaded items and their total count.</returns>
    private async ValueTask<ItemsProviderResult<SearchableDropdownItemViewModel<TInput>>> LoadData(ItemsProviderRequest request)
    {
        // Lets only one LoadData run at a time, so concurrent Virtualize requests cannot
        // interleave cache writes or overwrite StartIndex and Count midway.
        await this.semaphore.WaitAsync();

        try
        {
            this.StartIndex = request.StartIndex;

            // Worked example with PageSize 20, StartIndex 45 and Count 10: pageIndex is 2 and
            // pagesToLoad is (54 / 20) + 1 = 3, so pages 2, 3 and 4 are read from the cache or
            // fetched.
            var pageIndex = request.StartIndex / PageSize;
            var pagesToLoad = ((request.Count + request.StartIndex - 1) / PageSize) + 1;

            var items = new List<TInput>();
            for (int i = 0; i < pagesToLoad; i++)
            {
                var currentPageIndex = pageIndex + i;

                if (!_cache.TryGetValue(currentPageIndex, out var cachedPage))
                {
                    try
                    {
                        // Below MinCharacterCount an empty search string is sent, so the
                        // unfiltered list is paged. The skip is the page number times PageSize.
                        var result = await this.SearchDataConsumer(EffectiveSearchValue, PageSize, currentPageIndex * PageSize);

                        // Only pages fetched from the server update the total. Pages served from
                        // the cache keep whatever total the last fetch set.
                        DataTotalCount = result.TotalCount;
                        cachedPage = result.Items?.Select(x => (TInput)x).ToList() ?? new List<TInput>();
                        this._cache[currentPageIndex] = cachedPage;

                    }
                    catch (Exception ex)
                    {
                        DataTotalCount = 0;
                        this.ShowMessage(UiMessageLevelEnumDto.Error, ex.Message, "");
                        // A failed fetch ends the whole request with no rows and a total of 0,
                        // even if earlier pages in this loop succeeded.
                        return new ItemsProviderResult<SearchableDropdownItemViewModel<TInput>>(ViewData([]), DataTotalCount);
                    }
                }

                items.AddRange(cachedPage);
            }

            // Drops the rows ahead of StartIndex in the first loaded page. In the example 45 - 40
            // = 5 rows are skipped and the next 10 are returned.
            var viewItems = this.ViewData(items.Skip(request.StartIndex - (pageIndex * PageSize)).Take(request.Count));


            Count = viewItems.Count();
            // Re-renders so the "Showing x To y" label picks up the new StartIndex and Count.
            StateHasChanged();
            return new ItemsProviderResult<SearchableDropdownItemViewModel<TInput>>(viewItems, DataTotalCount);
        }
        finally
        {
            this.semaphore.Release();
        }
    }
    /// <summary>
    /// Determines the HTML attributes for the `input` checkbox element based on its current state.
    /// Handles both checked and disabled states, ensuring proper rendering behavior within the component.
    /// </summary>
    /// <param name="item"> The <see cref="TInput"/> item in the data collection representing the row associated with the checkbox element.</param>
    /// <returns>A dictionary containing the allowed HTML attributes.</returns>
    private Dictionary<string, object> IsElementCheckedAttribute(TInput item)
    {
        var isChecked = SelectedOptions.Contains(OutputSelector(item), EqualityComparer<TOutput>.Create(OutputEquality));
        // With MaxSelectionCount 3 and 3 selected, every unchecked box is disabled. Checked boxes
        // stay enabled so they can still be unticked.
        var isDisabled = this.MaxSelectionCount > 0
            && !(this.SelectedOptions.Count < this.MaxSelectionCount);

        var attributes = new Dictionary<string, object>();
        if (isChecked)
        {
            // An attribute with an empty string value renders as present, which is how Blazor
            // emits a boolean attribute.
            attributes.Add("checked", "");
        }

        if (!isChecked && isDisabled)
        {
            attributes.Add("disabled", "");
        }

        return attributes;
    }

    /// <summary>
    /// Handles the event triggered when a dropdown item's value is changed.
    /// Updates the selected options state and invokes any associated event callback if defined.
    /// The method considers the maximum allowed selections to ensure validation or business rules are respected.
    /// </summary>
    /// <param name="value">The new value selected from the dropdown.</param>
    private async Task ValueChanged(TInput value)
    {
        if (SelectedOptions.Contains(OutputSelector(value), EqualityComparer<TOutput>.Create(OutputEquality)))
        {
            LocalSelected.RemoveAll(x => InputEquality(value, x));
            SelectedOptions.RemoveAll(
                x => OutputEquality(OutputSelector(value), x));
                                
        }
        else
        {
            if (this.MaxSelectionCount > 0
                && this.SelectedOptions.Count >= this.MaxSelectionCount)
            {
                // At the limit an add is ignored with no callback and no re-render.
                return;
            }

            LocalSelected.Add(value);
            SelectedOptions.Add(OutputSelector(value));
        }

        if (SelectedOptionsChanged.HasDelegate)
        {
            await SelectedOptionsChanged.InvokeAsync(SelectedOptions);
        }


        // check Whether SelectAll is checked

        var data = (await SearchDataConsumer(EffectiveSearchValue, int.MaxValue, 0))
            .Items?.OfType<TInput>().ToList() ?? new List<TInput>();

        SelectAllChecked = data.All(d => SelectedOptions.Contains(OutputSelector(d),
                        EqualityComparer<TOutput>.Create(OutputEquality)));
        await InvokeAsync(this.StateHasChanged);
    }
    /// <summary>
    /// Handles the filtering of options based on the input provided via the input event arguments.
    /// Implements debounce logic to limit the frequency of cache updates and component state changes,
    /// especially when performing remote queries. Ensures cache invalidation and reloading of data 
    /// only if the minimum character threshold is met.
    /// </summary>
    /// <param name="args"> The <see cref="ChangeEventArgs"/> containing the new input value.</param>
    private async Task filterOptions(ChangeEventArgs args)
    {
        SearchValue = args.Value.ToString();

        // Dispose previously set timer before starting any operation
        _debounceTimer?.Dispose();

        if (this.SearchValue.Length >= MinCharacterCount)
        {
            // The timer callback runs off the renderer's context, so the refresh and re-render go
            // through InvokeAsync.
            Timer? debounceTimer = null;
            this._debounceTimer = debounceTimer = new Timer(async _ =>
            {
                // Invalidate cached data before making a remote query
                this._cache = new Dictionary<int, List<TInput>>();
                await InvokeAsync(virtualizeRef.RefreshDataAsync);
                await InvokeAsync(this.StateHasChanged);
                // Disposes this callback's own timer; the field may already hold a newer one.
                debounceTimer!.Dispose();
            }, null, 500, Timeout.Infinite);

            this.previousIsEmpty = false;
        }
        // only refreshes data and reload component 
        // when search value is empty only once
        else if (!this.previousIsEmpty)
        {
            // When the text drops below the minimum, the unfiltered list is reloaded only on the
            // first such keystroke. Further short edits do nothing until a real search sets the
            // flag back to false.
            this.previousIsEmpty = true;
            // Invalidate cached data before making a remote query
            this._cache = new Dictionary<int, List<TInput>>();
            await virtualizeRef.RefreshDataAsync();
            this.StateHasChanged();

        }
    }
    /// <summary>
    /// Loads the selected data based on the current Id(s).
    /// This method is called during component initialization and when the Id parameter changes.
    /// Catches unhandled exceptions thrown that may occur while loading the data
    /// and delegates the error message to the parent component through 
    /// <see cref="ShowMessage"/> cascading parameter. 
    /// Ensures the local selected data is updated accordingly.
    /// </summary>
    private async Task LoadSelectedData()
    {
        try
        {
            LocalSelected = await this.LoadSelectedDataConsumer(SelectedOptions);
        }
        catch (Exception ex)
        {
            // On failure LocalSelected is empty while SelectedOptions keeps its values, so the
            // button falls back to the placeholder, whose condition needs both counts above zero.
            LocalSelected = new List<TInput>();
            this.ShowMessage(UiMessageLevelEnumDto.Error, ex.Message, "");
        }
    }
    /// <summary>
    /// Deselects all currently selected items.
    /// </summary>
    private void DeselectAll()
    {
        this.LocalSelected.Clear();
        this.SelectedOptions.Clear();
    }
    /// <summary>
    /// Toggles the visibility of the dropdown menu and executes associated UI behaviors.
    /// </summary>
    /// <remarks>
    /// When the menu is visible, this method:
    /// 1. Invokes JavaScript to register a "click-outside" event listener for dropdown menu closure.
    /// 2. Sets focus to the search input field for keyboard navigation.
    /// When hiding the menu, it removes the "click-outside" listener.
    /// </remarks>
    [JSInvokable("ToggleMenuBlazor")]
    public async Task ToggleMenu()
    {
        this.IsMenuVisible = !this.IsMenuVisible;
        this.StateHasChanged();

        if (this.IsMenuVisible)
        {
            await this.SearchBox.FocusAsync();
            await module.InvokeVoidAsync("clickOutsideHandler", this.DropdownMenu, this.SelectIdentifier, false);
        }
        else
        {
            await module.InvokeVoidAsync("clickOutsideHandler", this.DropdownMenu, this.SelectIdentifier, true);
        }
    }
    /// <summary>
    /// Container that holds search request for getting filtered dropdown values
    /// </summary>
    public class SearchRequest
    {
        public string Search { get; set; }
        public int Skip { get; set; }
        public int Take { get; set; }
    }
    /// <summary>
    /// Asynchronously disposes resources used by the component.
    /// </summary>
    /// <returns>A <see cref="ValueTask"/> representing the asynchronous dispose operation.</returns>
    async ValueTask IAsyncDisposable.DisposeAsync()
    {
        _debounceTimer?.Dispose();
        dotNetHelper?.Dispose();
        // The module exists only after the first render, so disposal before then skips
        // unregistering.
        if (module is not null)
        {
            await module.InvokeVoidAsync("buttonClickEvent", this.DropdownButton, this.SelectIdentifier, true);
            await module.InvokeVoidAsync("clickOutsideHandler", this.DropdownMenu, this.SelectIdentifier, true);
            await module.DisposeAsync();
        }
    }

    //JS module
    private Guid Identifier = Guid.NewGuid();
    private ElementReference DropdownButton;
    private ElementReference SearchBox;
    private ElementReference DropdownMenu;
    private IJSObjectReference? module;
    private Virtualize<SearchableDropdownItemViewModel<TInput>>  virtualizeRef ;
    private SemaphoreSlim semaphore = new SemaphoreSlim(1, 1);
    private DotNetObjectReference<SearchableMultiDropdownWithSelectAll<TInput, TOutput>>? dotNetHelper;
    private bool previousIsEmpty = true;
    private bool SelectAllChecked = false;

    //debounce
    private System.Threading.Timer? _debounceTimer;

}
