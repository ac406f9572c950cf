namespace Cyrodor.Components.MultiSelectComponent.Helpers;

/// <summary>
/// Imported with <c>using static</c> by the single select dropdowns; it has no members yet.
/// </summary>
public static class ExpressionHelper
{
}
