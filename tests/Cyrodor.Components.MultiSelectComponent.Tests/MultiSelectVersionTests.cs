/*
 * Pins MultiSelectVersion.Current to the plain string 1.0.0, with no build-metadata suffix.
 */
namespace Cyrodor.Components.MultiSelectComponent.Tests;

public class MultiSelectVersionTests
{
    [Fact]
    public void CurrentIsTheLibraryVersionWithoutBuildMetadata()
        => Assert.Equal("1.0.0", MultiSelectVersion.Current);
}
