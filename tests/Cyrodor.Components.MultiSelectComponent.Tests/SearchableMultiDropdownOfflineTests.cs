/*
 * Renders the offline multi-select with bUnit over a fixed five-name list. It checks filtering,
 * select-all toggling, the reset after the parent empties the selection, custom equality for
 * preset chips, and the selection cap. RenderDropdown sets the text and output selectors to
 * identity, so values and labels are the names themselves. The change callback hands each new list
 * back to the test.
 */
namespace Cyrodor.Components.MultiSelectComponent.Tests;

public class SearchableMultiDropdownOfflineTests : BunitContext
{
    static readonly string[] Names = ["Ada", "Alan", "Grace", "Linus", "Margaret"];

    /// <summary>
    /// Loose mode lets the component's JS calls return default results instead of failing the test.
    /// </summary>
    public SearchableMultiDropdownOfflineTests() => JSInterop.Mode = JSRuntimeMode.Loose;

    IRenderedComponent<SearchableMultiDropdownOffline<string, string>> RenderDropdown(
        List<string> selected, Action<List<string>> changed, int maxSelectionCount = 0)
        => Render<SearchableMultiDropdownOffline<string, string>>(p => p
            .Add(x => x.Datasource, Names)
            .Add(x => x.SelectedOptions, selected)
            .Add(x => x.MaxSelectionCount, maxSelectionCount)
            .Add(x => x.SelectedOptionsChanged, changed)
            .Add(x => x.TextSelector, s => s)
            .Add(x => x.OutputSelector, s => s));

    [Fact]
    public async Task SelectAllPicksTheFilteredItemsAndUntickingRemovesOnlyThem()
    {
        List<string> selected = ["Linus"];
        var cut = RenderDropdown(selected, s => selected = s);

        cut.Find("input[type=search]").Input("a");
        // Typing "a" leaves four rows (Ada, Alan, Grace and Margaret) because Linus has no a;
        // WaitForAssertion retries for up to three seconds.
        cut.WaitForAssertion(() => Assert.Equal(4, cut.FindAll("li.custom-select-item").Count), TimeSpan.FromSeconds(3));

        await cut.Find(".select-all").ClickAsync(new());
        // The filtered items are appended after the existing Linus, in list order.
        Assert.Equal(["Linus", "Ada", "Alan", "Grace", "Margaret"], selected);

        cut.Find("input[type=search]").Input("al");
        cut.WaitForAssertion(() => Assert.Single(cut.FindAll("li.custom-select-item")), TimeSpan.FromSeconds(3));

        await cut.Find(".select-all").ClickAsync(new());
        // With "al" only Alan is shown, and he is already ticked, so select-all now unticks him
        // and leaves the other picks alone.
        Assert.Equal(["Linus", "Ada", "Grace", "Margaret"], selected);
    }

    [Fact]
    public void ParentEmptyingTheSelectionClearsTheSearch()
    {
        var cut = RenderDropdown(["Linus"], _ => { });
        cut.Find("input[type=search]").Input("gr");
        cut.WaitForAssertion(() => Assert.Single(cut.FindAll("li.custom-select-item")), TimeSpan.FromSeconds(3));

        // An empty list from the parent drops the "gr" filter, so all five rows come back.
        cut.Render(p => p.Add(x => x.SelectedOptions, []));

        Assert.Equal(Names.Length, cut.FindAll("li.custom-select-item").Count);
    }

    [Fact]
    public void PresetSelectionShowsItsChipsUnderACustomOutputEquality()
    {
        var cut = Render<SearchableMultiDropdownOffline<string, string>>(p => p
            .Add(x => x.Datasource, Names)
            .Add(x => x.SelectedOptions, ["ada"])
            .Add(x => x.OutputEquality, (a, b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase))
            .Add(x => x.TextSelector, s => s)
            .Add(x => x.OutputSelector, s => s));

        // The chip label comes from the datasource item that OutputEquality matched, so it reads
        // Ada, not the preset ada.
        Assert.Equal("Ada", cut.Find(".selected-item label").TextContent.Trim());
    }

    [Fact]
    public void SelectAllAddsOnlyUpToMaxSelectionCount()
    {
        List<string> selected = ["Linus"];
        var cut = RenderDropdown(selected, s => selected = s, maxSelectionCount: 3);

        cut.Find(".select-all").Click();

        // Linus plus Ada and Alan reach the cap of three, so Grace and Margaret are left out.
        Assert.Equal(["Linus", "Ada", "Alan"], selected);
    }
}
