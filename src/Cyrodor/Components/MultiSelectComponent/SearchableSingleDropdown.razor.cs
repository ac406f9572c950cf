/*
 * Binds one selected value of a paged, searchable dropdown to its parent. The parent passes a key
 * through SelectedOption, and the component keeps the matching item in LocalSelected.
 * OnParametersSetAsync reconciles the two under SelectedDataLock, and fetches the item through
 * LoadSelectedDataConsumer when the key changes from outside. User picks and clearing flow back
 * through SelectedOptionChanged and NotifyFieldChanged.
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

public partial class SearchableSingleDropdown<TInput, TOutput> : PagedSearchableDropdownBase<TInput, TOutput>
{
    [Parameter]
    public TOutput? SelectedOption { get; set; }


    [Parameter]
    public EventCallback<TOutput?> SelectedOptionChanged { get; set; }

    /// <summary>
    /// When true, a clear button appears and clicking it selects <see cref="PagedSearchableDropdownBase{TInput,TOutput}.OutputDefaultValue"/>.
    /// </summary>
    [Parameter]
    public bool AllowDeselect { get; set; } = true;

    [Parameter]
    [EditorRequired]
    public Func<TOutput?, Task<TInput>> LoadSelectedDataConsumer { get; set; }

    [Parameter]
    public Expression<Func<TOutput?>>? SelectedOptionExpression { get; set; }

    private TInput? LocalSelected;

    protected override void OnInitialized()
    {
        base.OnInitialized();
        InitializeFieldIdentifier(SelectedOptionExpression);
    }

    protected override async Task OnParametersSetAsync()
    {
        // Makes parameter updates take turns, so a second one waits for a running load. The
        // finally block releases the lock even after an exception.
        await SelectedDataLock.WaitAsync();
        try
        {
            // The parent cleared the key (null or OutputDefaultValue) while an item is still held,
            // so the item is dropped. If a search term at least MinCharacterCount long is active,
            // the search and the cached pages are cleared so the list reloads unfiltered.
            if ((SelectedOption is null || OutputEquality(SelectedOption, OutputDefaultValue)) &&
                LocalSelected is not null && InputEquality(LocalSelected, InputDefaultValue) is false)
            {
                LocalSelected = InputDefaultValue;
                if (SearchValue.Length >= MinCharacterCount)
                {
                    await ClearSearchAsync();
                    ClearPageCache();
                    await RefreshVirtualizeAsync();
                }
            }
            else if (SelectedOption is not null && OutputEquality(SelectedOption, OutputDefaultValue) is false && (LocalSelected is null || OutputEquality(SelectedOption, OutputSelector(LocalSelected)) is false))
            {
                // The parent set a non-default key that differs from the held item's key, for
                // example SelectedOption 5 while LocalSelected maps to 3 or is null, so the item
                // for 5 is fetched. If the held item already maps to 5, both branches are skipped.
                await LoadSelectedData();
                if (SearchValue.Length >= MinCharacterCount)
                {
                    await ClearSearchAsync();
                    ClearPageCache();
                    await RefreshVirtualizeAsync();
                }
            }
        }
        finally
        {
            SelectedDataLock.Release();
        }
    }

    private bool IsSelected(TInput item) => OutputEquality(SelectedOption, OutputSelector(item));

    /// <summary>
    /// Adds checked only for the selected item. The empty dictionary leaves the attribute out,
    /// because its presence alone marks an input as checked.
    /// </summary>
    private Dictionary<string, object> CheckedAttributes(bool isItemChecked)
    {
        var attributesDictionary = new Dictionary<string, object>();
        if (isItemChecked)
            attributesDictionary.Add("checked", "");
        return attributesDictionary;
    }

    /// <summary>
    /// A null item maps to OutputDefaultValue. The menu closes only after SelectedOptionChanged and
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
    private async Task LoadSelectedData()
    {
        // If the fetch fails, LocalSelected is set to InputDefaultValue and the error goes to
        // ReportLoadErrorAsync instead of escaping from OnParametersSetAsync.
        try
        {
            LocalSelected = await LoadSelectedDataConsumer.Invoke(SelectedOption);
        }
        catch (Exception e)
        {
            LocalSelected = InputDefaultValue;
            await ReportLoadErrorAsync(e);
        }
    }

    /// <summary>
    /// Handles the clear button with the same steps as ValueChanged, using default values, but
    /// leaves the menu open.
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
