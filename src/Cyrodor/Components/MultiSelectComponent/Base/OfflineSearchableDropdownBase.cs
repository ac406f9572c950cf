using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Cyrodor.Components.MultiSelectComponent.Dtos;

namespace Cyrodor.Components.MultiSelectComponent.Base;

public abstract class OfflineSearchableDropdownBase<TInput, TOutput> : SearchableDropdownBase<TInput, TOutput>
{
    private IEnumerable<TInput> _datasource = Array.Empty<TInput>();

    [Parameter]
    public bool? IsDescinding { get; set; }

    [Parameter]
    [EditorRequired]
    public IEnumerable<TInput> Datasource
    {
        get => _datasource;
        // Null falls back to an empty array, so counting and ordering never run on null.
        set => _datasource = value ?? Array.Empty<TInput>();
    }

    /// <summary>
    /// Short debounce, since the filter runs in memory against an already-loaded Datasource.
    /// </summary>
    protected override int SearchDebounceMilliseconds => 250;

    protected List<TInput> FilteredData = [];

    private IEnumerable<TInput>? _previousDatasource;
    /// <summary>
    /// -1 means nothing has been recorded yet. A real count is never negative, so the first check
    /// always reports a change.
    /// </summary>
    private int _previousDatasourceCount = -1;
    private List<TInput>? _ordered;
    private IEnumerable<TInput>? _orderedFrom;
    private bool? _orderedDirection;
    private int _orderedCount = -1;

    private List<TInput> OrderedDatasource()
    {
        // An ICollection reports its count directly. Any other sequence is enumerated once just to
        // count it.
        int count = Datasource is ICollection<TInput> collection ? collection.Count : Datasource.Count();
        // The sorted copy is reused only for the same instance, the same direction and the same
        // count.
        if (_ordered is not null
            && ReferenceEquals(_orderedFrom, Datasource)
            && _orderedDirection == IsDescinding
            && _orderedCount == count)
        {
            return _ordered;
        }

        // A null IsDescinding keeps the Datasource order unchanged.
        _ordered = IsDescinding switch
        {
            true => Datasource.OrderByDescending(TextSelector).ToList(),
            false => Datasource.OrderBy(TextSelector).ToList(),
            _ => Datasource.ToList()
        };
        _orderedFrom = Datasource;
        _orderedDirection = IsDescinding;
        _orderedCount = count;
        return _ordered;
    }

    /// <summary>
    /// Recomputes the in-memory filtered window from the search text and resets the windowing
    /// state.
    /// </summary>
    protected void UpdateFilteredData()
    {
        var ordered = OrderedDatasource();
        // Whitespace-only text, or text shorter than MinCharacterCount, shows the whole ordered
        // list.
        bool hasSearch = !string.IsNullOrWhiteSpace(SearchValue) && SearchValue.Length >= MinCharacterCount;
        FilteredData = hasSearch
            ? ordered.Where(x => TextSelector(x).Contains(SearchValue, StringComparison.OrdinalIgnoreCase)).ToList()
            : new List<TInput>(ordered);

        ResetWindow();
        DataTotalCount = FilteredData.Count;
        OnFilteredDataChanged();
    }

    /// <summary>
    /// Hook called after the filtered window has been recomputed. Derived classes can use this to
    /// drop any per-page caches they keep alongside the filtered data.
    /// </summary>
    protected virtual void OnFilteredDataChanged()
    {
    }

    /// <summary>
    /// Whether the Datasource instance or its size has changed since the last check.
    /// </summary>
    protected bool DatasourceChanged()
    {
        int count = Datasource is ICollection<TInput> collection ? collection.Count : Datasource.Count();
        if (ReferenceEquals(Datasource, _previousDatasource) && count == _previousDatasourceCount)
        {
            return false;
        }

        _previousDatasource = Datasource;
        _previousDatasourceCount = count;
        return true;
    }

    /// <summary>
    /// <see cref="Virtualize{TItem}.ItemsProvider"/> for the rendered window.
    /// </summary>
    protected async ValueTask<ItemsProviderResult<SearchableDropdownItemViewModel<TInput>>> LoadData(
        ItemsProviderRequest request)
    {
        // The old window is captured before StartIndex and Count change, so the redraw check can
        // compare the old window with the new one.
        int priorStartIndex = StartIndex;
        int priorCount = Count;
        int priorTotal = DataTotalCount;
        StartIndex = request.StartIndex;

        var viewData = ViewData(FilteredData.Skip(request.StartIndex).Take(request.Count)).ToList();
        // Skip and Take past the end give fewer rows, or none, so Count holds the rows actually
        // returned.
        Count = viewData.Count;

        await RedrawIfWindowMovedAsync(priorStartIndex, priorCount, priorTotal);
        return new ItemsProviderResult<SearchableDropdownItemViewModel<TInput>>(viewData, DataTotalCount);
    }

    /// <summary>
    /// Debounce callback. Filters the in-memory data and redraws the window.
    /// </summary>
    protected override async Task RefreshForSearchAsync()
    {
        UpdateFilteredData();
        await RefreshVirtualizeAsync();
    }

    /// <summary>
    /// Refilters and redraws the window.
    /// </summary>
    protected override Task ResetSearchStateAsync()
    {
        // Resetting is the same as refiltering with the current search text.
        return RefreshForSearchAsync();
    }
}
