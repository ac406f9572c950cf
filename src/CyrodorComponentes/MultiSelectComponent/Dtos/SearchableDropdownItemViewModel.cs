using System;

namespace CyrodorComponentes.MultiSelectComponent.Dtos
{
    public class SearchableDropdownItemViewModel<T>
    {
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        public Guid Identifier { get; set; }

        /// <summary>
        /// Gets or sets the item.
        /// </summary>
        public T Item { get; set; } = default(T);
        /// <summary>
        /// Each wrapper gets a fresh Guid, so two wrappers of equal items still differ.
        /// </summary>
        public SearchableDropdownItemViewModel(T Item)
        {
            this.Item = Item;
            Identifier = Guid.NewGuid();
        }
    }
}
