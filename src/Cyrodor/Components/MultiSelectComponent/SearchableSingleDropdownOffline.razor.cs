/*
 * Binds one selected value of a searchable dropdown whose items are all held in Datasource. The
 * parent's key in SelectedOption is matched to an item in LocalSelected by scanning Datasource,
 * with no loader and no lock. OnParametersSetAsync first rebuilds the filtered list if the data
 * source changed, then reconciles the key with the item. User picks and clearing flow back through
 * SelectedOptionChanged and NotifyFieldChanged.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Cyrodor.Components.MultiSelectComponent.Base;
using Cyrodor.Components.MultiSelectComponent.Dtos;
using static Cyrodor.Components.MultiSelectComponent.Helpers.ExpressionHelper;

namespace Cyrodor.Components.MultiSelectComponent;

public partial class SearchableSingleDropdownOffline<TInput, TOutput> : OfflineSearchableDropdownBase<TInput, TOutput>
{
    [Parameter]
    public TOutput? SelectedOption { get; set; }


    [Parameter]
    public EventCallback<TOutput?> SelectedOptionChanged { get; set; }

    /// <summary>
    /// When true, a clear button appears and clicking it selects <see cref="OfflineSearchableDropdownBase{TInput,TOutput}.OutputDefaultValue"/>.
    /// </summary>
    [Parameter]
    public bool AllowDeselect { get; set; } = true;


    [Parameter]
    public Expression<Func<TOutput?>>? SelectedOptionExpression { get; set; }

    private TInput? LocalSelected;

    protected override void OnInitialized()
    {
        base.OnInitialized();
        InitializeFieldIdentifier(SelectedOptionExpression);
        // The filtered data is computed here and again on each data source change in
        // OnParametersSetAsync.
        UpdateFilteredData();
    }

    protected override async Task OnParametersSetAsync()
    {
        // A new data source makes the current search and filtered list stale, so both are reset
        // before the selection is matched against the new data below.
        if (DatasourceChanged())
        {
            await ClearSearchAsync();
            UpdateFilteredData();
            await RefreshVirtualizeAsync();
            await InvokeAsync(StateHasChanged);
        }

        // The parent cleared the key while an item is still held, so the item is dropped. If a
        // search term of at least MinCharacterCount is active, the search is cleared and the
        // results are refreshed.
        if ((SelectedOption is null || OutputEquality(SelectedOption, OutputDefaultValue)) &&
            LocalSelected is not null && InputEquality(LocalSelected, InputDefaultValue) is false)
        {
            LocalSelected = InputDefaultValue;
            if (SearchValue.Length >= MinCharacterCount)
            {
                await ClearSearchAsync();
                await RefreshForSearchAsync();
            }
        }
        else if (SelectedOption is not null && OutputEquality(SelectedOption, OutputDefaultValue) is false && (LocalSelected is null || OutputEquality(SelectedOption, OutputSelector(LocalSelected)) is false))
        {
            // Takes the first item whose key equals SelectedOption, for example key 5 picks the
            // item mapping to 5. If nothing matches, FirstOrDefault returns the type's default, so
            // LocalSelected holds no matching item.
            LocalSelected = Datasource.FirstOrDefault(x => OutputEquality(SelectedOption, OutputSelector(x)));
            if (SearchValue.Length >= MinCharacterCount)
            {
                await ClearSearchAsync();
                await RefreshForSearchAsync();
            }
        }
    }

    private bool IsSelected(TInput item) => OutputEquality(SelectedOption, OutputSelector(item));

    /// <summary>
    /// Only the selected item gets the checked attribute. The others get none, because its presence
    /// alone checks an input.
    /// </summary>
    private Dictionary<string, object> CheckedAttributes(bool isItemChecked)
    {
        var attributesDictionary = new Dictionary<string, object>();
        if (isItemChecked)
            attributesDictionary.Add("checked", "");
        return attributesDictionary;
    }

    /// <summary>
    /// A null item maps to OutputDefaultValue. The menu closes only after the parent callback and
    /// NotifyFieldChanged have run.
    /// </summary>
    private async Task ValueChanged(TInput value)
    {
        if (IsDisabled) return;
        LocalSelected = value;
        SelectedOption = value is null ? OutputDefaultValue : OutputSelector(value);
        if (SelectedOptionChanged.HasDelegate)
        {
            await SelectedOptionChanged.InvokeAsync(SelectedOption);
        }
        NotifyFieldChanged();
        StateHasChanged();
        await CloseMenuAsync();
    }

    /// <summary>
    /// Handles the clear button with the steps of ValueChanged, using default values, but leaves
    /// the menu open.
    /// </summary>
    private async Task DeselectAll()
    {
        if (IsDisabled)
        {
            return;
        }
        LocalSelected = InputDefaultValue;
        SelectedOption = OutputDefaultValue;
        if (SelectedOptionChanged.HasDelegate)
        {
            await SelectedOptionChanged.InvokeAsync(SelectedOption);
        }
        NotifyFieldChanged();
        StateHasChanged();
    }
}
