/*
 * A Blazor multi-select dropdown over an in-memory datasource that keeps two selections in step:
 * SelectedOptions, the bound list of output values, and LocalSelected, the matching source items.
 * On each parameter set, LocalSelected is rebuilt from SelectedOptions by mapping datasource items
 * through OutputSelector. User actions (toggling one item, select all, deselect all) edit both
 * lists, publish a new list copy through SelectedOptionsChanged and notify the field. The
 * select-all checkbox state is recomputed after parameter sets, filter changes and each action,
 * and it reflects only the currently filtered items.
 */
using Microsoft.AspNetCore.Components;
using Cyrodor.Components.MultiSelectComponent.Base;
using System.Linq.Expressions;

namespace Cyrodor.Components.MultiSelectComponent
{
    public partial class SearchableMultiDropdownOffline<TInput, TOutput> : OfflineSearchableDropdownBase<TInput, TOutput>
    {
        [Parameter] public List<TOutput> SelectedOptions { get; set; }
        [Parameter] public EventCallback<List<TOutput>> SelectedOptionsChanged { get; set; }
        [Parameter] public Expression<Func<List<TOutput>>> SelectedOptionsExpression { get; set; }
        [Parameter] public string SelectAllPlaceHolder { get; set; } = "";
        /// <summary>
        /// Zero or a negative value means no limit, since every check requires MaxSelectionCount
        /// &gt; 0.
        /// </summary>
        [Parameter] public int MaxSelectionCount { get; set; } = 0;
        [Parameter] public bool AllowSelectAll { get; set; } = true;

        /// <summary>
        /// Source items whose outputs are in SelectedOptions. When the two disagree, this list is
        /// rebuilt from Datasource.
        /// </summary>
        private List<TInput> LocalSelected = new();
        private bool SelectAllChecked = false;

        protected override void OnInitialized()
        {
            base.OnInitialized();
            InitializeFieldIdentifier(SelectedOptionsExpression);

            if (string.IsNullOrWhiteSpace(SelectAllPlaceHolder))
            {
                SelectAllPlaceHolder = GetDisplayString("Select All");
            }

            if (SelectedOptions == null)
            {
                SelectedOptions = new();
            }

            UpdateFilteredData();
        }

        protected override async Task OnParametersSetAsync()
        {
            if (SelectedOptions == null) SelectedOptions = new();

            if (DatasourceChanged())
            {
                await ClearSearchAsync();
                UpdateFilteredData();
                await RefreshVirtualizeAsync();
                await InvokeAsync(StateHasChanged);
            }

            if (SelectedOptions.Count == 0 && LocalSelected.Count > 0)
            {
                // If SelectedOptions is empty, clear the LocalSelected list, this will enable reusing the same dropdown to reset it's values.
                LocalSelected.Clear();

                if (SearchValue.Length >= MinCharacterCount)
                {
                    await ClearSearchAsync();
                    await RefreshForSearchAsync();
                }
            }
            else if (!SelectionMatches(SelectedOptions, LocalSelected))
            {
                // Rebuilt in datasource order. Outputs missing from Datasource stay in
                // SelectedOptions but get no item here. For example, SelectedOptions [3, 9]
                // against outputs 1 to 5 yields only the item for 3.
                LocalSelected = Datasource.Where(x => SelectedOptions.Contains(OutputSelector(x), OutputComparer)).ToList();
                DataTotalCount = FilteredData.Count;

                if (SearchValue.Length >= MinCharacterCount)
                {
                    await ClearSearchAsync();
                    await RefreshForSearchAsync();
                }
            }

            RecomputeSelectAllChecked();
        }

        protected override void OnFilteredDataChanged() => RecomputeSelectAllChecked();

        private void RecomputeSelectAllChecked()
        {
            // An empty filter must leave the box unchecked, because All over an empty sequence
            // returns true.
            if (FilteredData is null || FilteredData.Count == 0)
            {
                SelectAllChecked = false;
                return;
            }

            SelectAllChecked = FilteredData.All(d => SelectedOptions.Contains(OutputSelector(d), OutputComparer));
        }

        private bool IsSelected(TInput item) => SelectedOptions?.Contains(OutputSelector(item), OutputComparer) ?? false;

        private Dictionary<string, object> CheckedAttributes(bool isItemChecked)
        {
            // A null SelectedOptions makes the lifted comparison false, so no limit applies. With
            // a limit of 3 and 3 selected, unchecked boxes are disabled, while checked ones stay
            // enabled so they can still be deselected.
            bool hasReachedLimit = MaxSelectionCount > 0 && (SelectedOptions?.Count >= MaxSelectionCount);
            Dictionary<string, object> attributes = new();

            if (isItemChecked)
            {
                // An empty value renders the name as a bare boolean HTML attribute.
                attributes.Add("checked", "");
            }

            if (!isItemChecked && hasReachedLimit)
            {
                attributes.Add("disabled", "");
            }

            return attributes;
        }

        private async Task ValueChanged(TInput value)
        {
            if (IsDisabled)
            {
                return;
            }

            var isSelected = SelectedOptions?.Contains(OutputSelector(value), OutputComparer) ?? false;

            if (isSelected)
            {
                // Removal by equality drops every duplicate of the item, not just the first.
                LocalSelected.RemoveAll(x => InputEquality(value, x));
                SelectedOptions.RemoveAll(x => OutputEquality(OutputSelector(value), x));
            }
            else
            {
                SelectedOptions ??= new List<TOutput>();

                if (MaxSelectionCount > 0 && SelectedOptions.Count >= MaxSelectionCount)
                {
                    // At the limit, this returns before any list changes or notifications.
                    return;
                }

                LocalSelected.Add(value);
                SelectedOptions.Add(OutputSelector(value));
            }

            RecomputeSelectAllChecked();

            // The Add and RemoveAll calls above changed the bound list in place. A fresh instance
            // gives the callback a list reference that differs from the one the parent already
            // holds.
            SelectedOptions = new List<TOutput>(SelectedOptions);

            if (SelectedOptionsChanged.HasDelegate)
            {
                await SelectedOptionsChanged.InvokeAsync(SelectedOptions);
            }

            NotifyFieldChanged();
            StateHasChanged();
        }

        private async Task DeselectAll()
        {
            if (IsDisabled)
            {
                return;
            }

            LocalSelected.Clear();
            // This clears selections hidden by the current filter too, unlike unchecking select
            // all, which removes only filtered items.
            SelectedOptions = new List<TOutput>();
            SelectAllChecked = false;

            if (SelectedOptionsChanged.HasDelegate)
            {
                await SelectedOptionsChanged.InvokeAsync(SelectedOptions);
            }

            NotifyFieldChanged();
            StateHasChanged();
        }

        private async Task ToggleSelectAll()
        {
            if (IsDisabled)
            {
                return;
            }

            SelectAllChecked = !SelectAllChecked;

            if (SelectAllChecked)
            {

                SelectedOptions ??= new List<TOutput>();

                // Only filtered items not yet selected are added, so the output list gets no
                // duplicates.
                var selectableItems = FilteredData?.Where(item => !SelectedOptions.Contains(OutputSelector(item), OutputComparer))?.ToList() ?? new();

                if (MaxSelectionCount > 0)
                {
                    // Example: with a limit of 5, 2 selected and 10 eligible items, the first 3 in
                    // filtered order are added.
                    int remaining = MaxSelectionCount - SelectedOptions.Count;
                    selectableItems = selectableItems.Take(remaining).ToList();
                }

                foreach (var item in selectableItems)
                {
                    var output = OutputSelector(item);
                    SelectedOptions.Add(output);

                    if (!LocalSelected.Any(x => InputEquality(x, item)))
                    {
                        LocalSelected.Add(item);
                    }
                }
            }
            else
            {
                // Selections outside the current filter are kept. Only outputs of the visible
                // items are removed.
                foreach (var item in FilteredData)
                {
                    var output = OutputSelector(item);
                    SelectedOptions.RemoveAll(x => OutputEquality(x, output));
                    LocalSelected.RemoveAll(x => InputEquality(x, item));
                }
            }

            // This can undo the toggle. In the capped example above, not every filtered item ends
            // up selected, so the box returns to unchecked.
            RecomputeSelectAllChecked();

            SelectedOptions = new List<TOutput>(SelectedOptions);

            if (SelectedOptionsChanged.HasDelegate)
            {
                await SelectedOptionsChanged.InvokeAsync(SelectedOptions);
            }

            NotifyFieldChanged();
            StateHasChanged();
        }
    }
}
