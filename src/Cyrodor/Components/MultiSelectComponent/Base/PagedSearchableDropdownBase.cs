using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Cyrodor.Components.MultiSelectComponent.Dtos;

namespace Cyrodor.Components.MultiSelectComponent.Base;

public abstract class PagedSearchableDropdownBase<TInput, TOutput> : SearchableDropdownBase<TInput, TOutput>
{
    /// <summary>
    /// Arguments are the search text, the page size and the item offset of the page.
    /// </summary>
    [Parameter]
    [EditorRequired]
    public Func<string, int, int, Task<SearchableDropDownDto<TInput>>>
        SearchDataConsumer { get; set; } = null!;

    /// <summary>
    /// pageIndex to cached items. Cleared on search change.
    /// </summary>
    private readonly Dictionary<int, List<TInput>> _cache = new();

    /// <summary>
    /// Brackets every page load so concurrent virtualizer fetches cannot interleave their cache
    /// writes.
    /// </summary>
    private readonly SemaphoreSlim _pageLock = new(1, 1);

    /// <summary>
    /// Brackets selected-data state mutations across derived classes.
    /// </summary>
    protected readonly SemaphoreSlim SelectedDataLock = new(1, 1);

    /// <summary>
    /// Whether any page is currently fetching. Assigned without a lock; the worst case is a one
    /// frame stale indicator that the next load corrects.
    /// </summary>
    protected bool IsLoading;

    /// <summary>
    /// Clears the cached pages, resets virtualization state, and clears any load error.
    /// </summary>
    protected void ClearPageCache()
    {
        _cache.Clear();
        InvalidateSearch();
        ClearLoadError();
    }

    /// <summary>
    /// <see cref="Virtualize{TItem}.ItemsProvider"/> callback. Fetches every page overlapping the request.
    /// </summary>
    protected async ValueTask<ItemsProviderResult<SearchableDropdownItemViewModel<TInput>>> LoadData(
        ItemsProviderRequest request)
    {
        // The lock is taken outside the try, and only the finally releases it.
        await _pageLock.WaitAsync();
        int priorStartIndex = StartIndex;
        int priorCount = Count;
        int priorTotal = DataTotalCount;
        // Declared outside the try so the finally knows whether a fetch was attempted.
        bool fetching = false;
        try
        {
            // Compared after each await, so pages from a search that has since changed are
            // dropped.
            int generation = SearchGeneration;

            StartIndex = request.StartIndex;

            int pageIndex = request.StartIndex / PageSize.Value;
            // Math.Max makes an empty request still cover one page. Example: PageSize 20,
            // StartIndex 35, Count 10 gives pages 1 to 2, so two pages.
            int lastPage = (request.StartIndex + Math.Max(request.Count, 1) - 1) / PageSize.Value;
            int pagesToLoad = lastPage - pageIndex + 1;

            for (int i = 0; i < pagesToLoad && !fetching; i++)
            {
                fetching = !_cache.ContainsKey(pageIndex + i);
            }

            if (fetching)
            {
                IsLoading = true;
                // The loading indicator is drawn before the first awaited fetch.
                await InvokeAsync(StateHasChanged);
            }

            var items = new List<TInput>();
            for (int i = 0; i < pagesToLoad; i++)
            {
                int currentPageIndex = pageIndex + i;
                if (!_cache.TryGetValue(currentPageIndex, out var page))
                {
                    try
                    {
                        var fetched = await SearchDataConsumer(
                            SearchValue.Length >= MinCharacterCount ? SearchValue : "",
                            PageSize.Value,
                            currentPageIndex * PageSize.Value);
                        if (generation != SearchGeneration)
                        {
                            // A stale result is never written to the cache.
                            return EmptyResult();
                        }
                        DataTotalCount = fetched.TotalCount;
                        // A null Items is cached as an empty page.
                        page = fetched.Items?.ToList() ?? new List<TInput>();
                        _cache[currentPageIndex] = page;
                        ClearLoadError();
                    }
                    catch (Exception exception)
                    {
                        // A failed page is not cached, so a later request fetches it again.
                        await ReportLoadErrorAsync(exception);
                        return EmptyResult();
                    }
                }

                items.AddRange(page);
            }

            // items starts at pageIndex * PageSize. Example: 35 - 20 = 15 rows are skipped, then
            // Count rows are taken.
            var viewData = ViewData(items.Skip(request.StartIndex - (pageIndex * PageSize.Value)).Take(request.Count)).ToList();
            Count = viewData.Count;
            return new ItemsProviderResult<SearchableDropdownItemViewModel<TInput>>(viewData, DataTotalCount);
        }
        finally
        {
            // The flag is cleared and the lock released before the redraw, so the redraw never
            // runs while this load holds the lock.
            IsLoading = false;
            _pageLock.Release();
            // After a fetch, always redraw to remove the loading indicator. Loads served from the
            // cache redraw only if the window moved.
            if (fetching)
                await InvokeAsync(StateHasChanged);
            else
            {
                await RedrawIfWindowMovedAsync(priorStartIndex, priorCount, priorTotal);
            }
        }
    }

    /// <summary>
    /// Debounce callback for typed search. Clears every page and re-queries from page zero.
    /// </summary>
    protected override async Task RefreshForSearchAsync()
    {
        ClearPageCache();
        await RefreshVirtualizeAsync();
    }

    /// <summary>
    /// Clears the page cache, resets the windowing state so the view pins to page zero, and
    /// redraws.
    /// </summary>
    protected override async Task ResetSearchStateAsync()
    {
        ClearPageCache();
        // Unlike RefreshForSearchAsync, this also resets the window.
        ResetWindow();
        await RefreshVirtualizeAsync();
    }

    /// <summary>
    /// Returns an empty <see cref="ItemsProviderResult{TItem}"/> and resets the window, so the
    /// Virtualize view does not stay pinned to a stale offset.
    /// </summary>
    private ItemsProviderResult<SearchableDropdownItemViewModel<TInput>> EmptyResult()
    {
        ResetWindow();
        return new ItemsProviderResult<SearchableDropdownItemViewModel<TInput>>(
            ViewData(Array.Empty<TInput>()), 0);
    }
}
