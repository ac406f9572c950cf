/*
 * One fetched page of items and the total count across pages.
 */
namespace Cyrodor.Components.MultiSelectComponent.Dtos;

public class SearchableDropDownDto<T>
{
    public int TotalCount { get; set; }

    public IEnumerable<T> Items { get; set; } = Array.Empty<T>();
}
