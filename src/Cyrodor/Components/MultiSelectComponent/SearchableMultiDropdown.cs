using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Cyrodor.Components.MultiSelectComponent.Base;
using Cyrodor.Components.MultiSelectComponent.Dtos;

namespace Cyrodor.Components.MultiSelectComponent;

public partial class SearchableMultiDropdown<TInput, TOutput> : PagedSearchableDropdownBase<TInput, TOutput>
{
    /// <summary>
    /// A collection of values that are currently selected.
    /// </summary>
    [Parameter]
    public List<TOutput> SelectedOptions { get; set; }

    /// <summary>
    /// Emits values that are selected or unselected.
    /// </summary>
    [Parameter]
    public EventCallback<List<TOutput>> SelectedOptionsChanged { get; set; }

    /// <summary>
    /// Tells the element how to load the initially <see cref="SelectedOptions"/> and convert
    /// them into initial <see cref="LocalSelected"/> data.
    /// </summary>
    [Parameter, EditorRequired]
    public Func<List<TOutput>, Task<List<TInput>>> LoadSelectedDataConsumer { get; set; }

    /// <summary>
    /// A value to capture the two-way binding when wrapped within an <see cref="EditForm"/>.
    /// This is primarily to participate in validation.
    /// <seealso href="https://learn.microsoft.com/en-us/aspnet/core/blazor/forms/input-components?view=aspnetcore-8.0#bind-with-a-form">Bind with a form</seealso>
    /// </summary>
    [Parameter]
    public Expression<Func<List<TOutput>>> SelectedOptionsExpression { get; set; }

    /// <summary>
    /// The max number of options can be selected from all provided options within
    /// the list (zero to ignore).
    /// </summary>
    [Parameter]
    public int MaxSelectionCount { get; set; } = 0;

    /// <summary>
    /// Holds the selected (<see cref="TInput"/>) list locally, this is essential for
    /// rendering the selected item in the dropdown menu since <see cref="LoadData"/>
    /// only loads the items that are currently in-viewport or are in the current
    /// search result.
    /// </summary>
    List<TInput> LocalSelected = new();

    // the selected items' view data, pinned above the search result
    List<SearchableDropdownItemViewModel<TInput>> PinnedSelected = new();

    /// <summary>
    /// Recomputes the <see cref="PinnedSelected"/> visualization from
    /// <see cref="LocalSelected"/>. Called wherever the selection changes so
    /// the virtualized sections always receive a fully-built list instance.
    /// </summary>
    void RebuildPinnedSelected()
        => PinnedSelected = ViewData(LocalSelected).ToList();

    /// <summary>
    /// Called when the component is initializing, confirms the initial
    /// values of properties.
    /// </summary>
    protected override void OnInitialized()
    {
        base.OnInitialized();
        InitializeFieldIdentifier(SelectedOptionsExpression);
        // assign empty selected at least to prevent null-reference exceptions
        SelectedOptions ??= [];
    }

    /// <summary>
    /// Reconciles the bound selection with LocalSelected under SelectedDataLock, so the pinned
    /// list, tags and page cache are rebuilt together rather than by overlapping calls.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        // declare it in case it's the first load
        SelectedOptions ??= [];

        // resynchronize the externally supplied selection under the shared lock
        await SelectedDataLock.WaitAsync();
        try
        {
            // An empty external list alongside a non-empty local one means a reset, so the loader
            // is not called for an empty list.
            if (SelectedOptions.Count == 0 && LocalSelected.Count > 0)
            {
                // the consumer reset the selection externally; drop the stale local selection
                LocalSelected.Clear();
                RebuildPinnedSelected();
                // Only when a search is active. For example, with MinCharacterCount 3, typing "ab"
                // skips this refresh.
                if (SearchValue.Length >= MinCharacterCount)
                {
                    // rebuild the result the user is actually filtering
                    // against so LoadData does not keep serving a page cached
                    // while a selection existed
                    await ClearSearchAsync();
                    // The cache is cleared before the refresh, so the refresh does not run against
                    // pages cached under the old selection.
                    ClearPageCache();
                    await RefreshVirtualizeAsync();
                }
            }
            else if (!SelectionMatches(SelectedOptions, LocalSelected))
            {
                // Any mismatch reloads the whole local selection through LoadSelectedDataConsumer
                // instead of patching it item by item.
                await LoadSelectedData();
                if (SearchValue.Length >= MinCharacterCount)
                {
                    // same cache invalidation for external replacement / expansion
                    await ClearSearchAsync();
                    ClearPageCache();
                    await RefreshVirtualizeAsync();
                }
            }
        }
        finally { SelectedDataLock.Release(); }
    }

    /// <summary>
    /// Determines whether an item should be rendered as selected.
    /// </summary>
    bool IsSelected(TInput item) => SelectedOptions?.Contains(OutputSelector(item), OutputComparer) is true;

    /// <summary>
    /// Creates checkbox-specific attributes for the current item state.
    /// </summary>
    Dictionary<string, object> CheckedAttributes(bool isItemChecked)
    {
        // The checkbox is enabled when there is no cap or fewer items are selected than the cap.
        // For example, with a cap of 3 and 3 selected, unchecked items are disabled but checked
        // ones stay clickable so they can be removed.
        var enableCheckbox = MaxSelectionCount <= 0 || !(SelectedOptions?.Count >= MaxSelectionCount);
        var attributes = new Dictionary<string, object>();
        if (isItemChecked)
            attributes.Add("checked", "");

        if ((!isItemChecked) && (!enableCheckbox))
            attributes.Add("disabled", "");

        return attributes;
    }

    /// <summary>
    /// Handles selection changes for a specific item.
    /// </summary>
    async Task ValueChanged(TInput value)
    {
        // prevent removing or adding when it's disabled
        if (IsDisabled) return;

        // Membership is decided by the output value and OutputComparer, not by LocalSelected, so
        // an item from a freshly loaded page still matches.
        var isSelected = SelectedOptions?.Contains(OutputSelector(value), OutputComparer) is true;

        // remove from array if selected
        if (isSelected)
        {
            // RemoveAll drops every matching entry, so duplicates cannot leave the value behind in
            // either list.
            LocalSelected.RemoveAll(x => InputEquality(value, x));
            SelectedOptions.RemoveAll(x => OutputEquality(OutputSelector(value), x));
        }
        // add new selected data
        else
        {
            SelectedOptions ??= [];
            // At the cap the click is ignored, with no change event and no field notification.
            if (MaxSelectionCount > 0 && SelectedOptions.Count >= MaxSelectionCount) return;

            // Both lists grow together, because the tag preview looks up each output value in
            // LocalSelected and skips any it cannot find.
            LocalSelected.Add(value);
            SelectedOptions.Add(OutputSelector(value));
        }

        // keep the pinned visualization in sync with the updated selection
        RebuildPinnedSelected();

        // ensure reactivity
        SelectedOptions = new(SelectedOptions);

        // emit updates outside
        if (SelectedOptionsChanged.HasDelegate)
            await SelectedOptionsChanged.InvokeAsync(SelectedOptions);

        // notify the edit context after emitting the updated value
        NotifyFieldChanged();
        StateHasChanged();
    }

    /// <summary>
    /// Loads initial selected items so they can be rendered before any search
    /// query is issued.
    /// </summary>
    async Task LoadSelectedData()
    {
        // A null result is treated as empty. On failure the local selection is emptied and the
        // error is reported, and PinnedSelected is rebuilt either way.
        try { LocalSelected = await LoadSelectedDataConsumer(SelectedOptions) ?? new(); }
        catch (Exception ex) { LocalSelected = new(); await ReportLoadErrorAsync(ex); }
        finally { RebuildPinnedSelected(); }
    }

    /// <summary>
    /// Clears all selected items.
    /// </summary>
    async Task DeselectAll()
    {
        // prevent removing when it's disabled
        if (IsDisabled) return;

        LocalSelected.Clear();
        RebuildPinnedSelected();
        // This assigns a new instance instead of calling Clear, so the list previously handed to
        // the parent is left untouched.
        SelectedOptions = new();

        // emit updates outside
        if (SelectedOptionsChanged.HasDelegate)
            await SelectedOptionsChanged.InvokeAsync(SelectedOptions);

        // notify the edit context after emitting the updated value
        NotifyFieldChanged();
        StateHasChanged();
    }
}
