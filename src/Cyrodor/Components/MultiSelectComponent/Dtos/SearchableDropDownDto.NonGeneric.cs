/*
 * Holds untyped dropdown items and a separate count, both starting empty.
 */
using System;
using System.Collections.Generic;

namespace Cyrodor.Components.MultiSelectComponent.Dtos;
public class SearchableDropDownDto
{
    public int TotalCount { get; set; } = 0;
    /// <summary>
    /// Starts as an empty array rather than null.
    /// </summary>
    public IEnumerable<object> Items { get; set; } = Array.Empty<object>();
}
