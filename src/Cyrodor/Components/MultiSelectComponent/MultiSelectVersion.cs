using System.Reflection;

namespace Cyrodor.Components.MultiSelectComponent;

/// <summary>
/// Exposes the version of this component library.
/// </summary>
public static class MultiSelectVersion
{
    /// <summary>
    /// The informational version without build metadata, falling back to the assembly version.
    /// </summary>
    public static string Current { get; }

    /// <summary>
    /// This runs once; JsModule.Path reads the result.
    /// </summary>
    static MultiSelectVersion()
    {
        var assembly = typeof(MultiSelectVersion).Assembly;
        // Build metadata is dropped, so "1.4.0+abc" becomes "1.4.0". It then falls back to the
        // assembly version, then "0".
        Current = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion.Split('+')[0]
            ?? assembly.GetName().Version?.ToString()
            ?? "0";
    }
}
