namespace Cyrodor.Components.MultiSelectComponent;

/// <summary>
/// Location of the component's JavaScript module, versioned to bust caches.
/// </summary>
internal static class JsModule
{
    /// <summary>
    /// The version query makes browsers fetch the module again after each library upgrade.
    /// </summary>
    internal static readonly string Path = $"./_content/Cyrodor.Components.MultiSelectComponent/CyrodorSearchableDropdown.js?v={MultiSelectVersion.Current}";
}
