/*
 * Checks the offline single-select over small string arrays. It lists the datasource, reports the
 * clicked item through SelectedOptionChanged, drops the search filter when the parent clears the
 * selection, and orders the items when IsDescinding is set.
 */
namespace Cyrodor.Components.MultiSelectComponent.Tests;

public class SearchableSingleDropdownOfflineTests : BunitContext
{
    public SearchableSingleDropdownOfflineTests() => JSInterop.Mode = JSRuntimeMode.Loose;

    [Fact]
    public void ListsTheDatasourceAndPicksAnItem()
    {
        string? picked = null;
        var cut = Render<SearchableSingleDropdownOffline<string, string>>(p => p
            .Add(x => x.Datasource, new[] { "Ada", "Grace", "Linus" })
            .Add(x => x.TextSelector, s => s)
            .Add(x => x.OutputSelector, s => s)
            .Add(x => x.SelectedOptionChanged, (string? s) => picked = s));

        var labels = cut.FindAll("li.custom-select-item label");
        Assert.Equal(new[] { "Ada", "Grace", "Linus" }, labels.Select(l => l.TextContent.Trim()));

        // The second label is Grace, so that value is passed to the callback.
        labels[1].Click();

        Assert.Equal("Grace", picked);
    }

    [Fact]
    public void ParentResetWhileAnItemIsShownClearsTheSearch()
    {
        var cut = Render<SearchableSingleDropdownOffline<string, string>>(p => p
            .Add(x => x.Datasource, new[] { "Ada", "Grace", "Linus" })
            .Add(x => x.SelectedOption, "Linus")
            .Add(x => x.TextSelector, s => s)
            .Add(x => x.OutputSelector, s => s));
        cut.Find("input[type=search]").Input("gr");
        cut.WaitForAssertion(() => Assert.Single(cut.FindAll("li.custom-select-item")), TimeSpan.FromSeconds(3));

        // Setting SelectedOption to null from the parent clears the "gr" filter and brings back
        // all three items.
        cut.Render(p => p.Add(x => x.SelectedOption, null));

        Assert.Equal(3, cut.FindAll("li.custom-select-item").Count);
    }

    [Fact]
    public void IsDescindingTrueListsInReversedOrder()
    {
        var cut = Render<SearchableSingleDropdownOffline<string, string>>(p => p
            .Add(x => x.Datasource, new[] { "Grace", "Ada", "Linus" })
            .Add(x => x.IsDescinding, true)
            .Add(x => x.TextSelector, s => s)
            .Add(x => x.OutputSelector, s => s));

        // The expected order is descending by text, not the input reversed, which would give
        // Linus, Ada, Grace.
        Assert.Equal(new[] { "Linus", "Grace", "Ada" }, cut.FindAll("li.custom-select-item label").Select(l => l.TextContent.Trim()));
    }
}
