/*
 * Wraps an item for the dropdown list; each wrapper gets a new random Guid, even for the same
 * item.
 */
namespace Cyrodor.Components.MultiSelectComponent.Dtos;

public class SearchableDropdownItemViewModel<T> {

    public Guid Identifier { get; set; }

    public T Item { get; set; }

    public SearchableDropdownItemViewModel(T Item) {
        this.Item = Item;
        Identifier = Guid.NewGuid();
    }
}
