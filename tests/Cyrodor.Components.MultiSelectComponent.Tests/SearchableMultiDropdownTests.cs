/*
 * Exercises the paged multi-select against a stub search that ignores the text and pages the four
 * names by take and skip. The selected-data loader returns the names contained in the requested
 * values. The tests cover pinning ticked items above a divider, the selection cap, clearing a
 * preset selection, and reporting failures through OnLoadError.
 */
using Cyrodor.Components.MultiSelectComponent.Dtos;

namespace Cyrodor.Components.MultiSelectComponent.Tests;

public class SearchableMultiDropdownTests : BunitContext
{
    static readonly string[] Names = ["Ada", "Alan", "Grace", "Linus"];

    public SearchableMultiDropdownTests() => JSInterop.Mode = JSRuntimeMode.Loose;

    /// <summary>
    /// Reports a total of four whatever the text is, so the listed page never narrows.
    /// </summary>
    static Task<SearchableDropDownDto<string>> Search(string text, int take, int skip)
        => Task.FromResult(new SearchableDropDownDto<string> { TotalCount = Names.Length, Items = Names.Skip(skip).Take(take) });

    IRenderedComponent<SearchableMultiDropdown<string, string>> RenderDropdown(
        Action<ComponentParameterCollectionBuilder<SearchableMultiDropdown<string, string>>> more)
        => Render<SearchableMultiDropdown<string, string>>(p =>
        {
            p.Add(x => x.SearchDataConsumer, Search)
             .Add(x => x.LoadSelectedDataConsumer, values => Task.FromResult(Names.Where(values.Contains).ToList()))
             .Add(x => x.TextSelector, s => s)
             .Add(x => x.OutputSelector, s => s);
            more(p);
        });

    // The search result's checkbox for a name: the last row that shows it, below any pinned copy.
    static AngleSharp.Dom.IElement Box(IRenderedComponent<SearchableMultiDropdown<string, string>> cut, string name)
        => cut.FindAll("li.custom-select-item").Last(li => li.TextContent.Trim() == name).QuerySelector("input")!;

    [Fact]
    public void TicksItemsAndPinsThemAboveTheDivider()
    {
        List<string>? emitted = null;
        var cut = RenderDropdown(p => p.Add(x => x.SelectedOptionsChanged, (List<string> s) => emitted = s));

        Box(cut, "Grace").Click();
        Box(cut, "Ada").Click();

        // The emitted list keeps click order, with Grace before Ada.
        Assert.Equal(["Grace", "Ada"], emitted);
        var rows = cut.FindAll("ul.options-container > li").Select(li => li.TextContent.Trim()).ToList();
        // The first two rows are pinned copies of the picks; the third row holds only the divider,
        // so its text is empty.
        Assert.Equal(["Grace", "Ada", ""], rows.Take(3));
        Assert.NotNull(cut.Find("ul.options-container > li:nth-of-type(3) hr.dropdown-divider"));
    }

    [Fact]
    public void StopsAtMaxSelectionCount()
    {
        List<string> selected = [];
        var cut = RenderDropdown(p => p
            .Add(x => x.MaxSelectionCount, 2)
            .Add(x => x.SelectedOptionsChanged, (List<string> s) => selected = s));

        Box(cut, "Ada").Click();
        Box(cut, "Alan").Click();

        // Once two names are picked, the unpicked boxes are disabled, while picked ones stay
        // enabled so they can be unticked.
        Assert.True(Box(cut, "Grace").HasAttribute("disabled"));
        Assert.False(Box(cut, "Ada").HasAttribute("disabled"));

        // Clicking the disabled Grace box changes nothing.
        Box(cut, "Grace").Click();
        Assert.Equal(["Ada", "Alan"], selected);
    }

    [Fact]
    public void ClearAllEmptiesAPresetSelection()
    {
        List<string>? emitted = null;
        var cut = RenderDropdown(p => p
            .Add(x => x.SelectedOptions, ["Alan", "Linus"])
            .Add(x => x.SelectedOptionsChanged, (List<string> s) => emitted = s));

        // Chips follow the loader's result, which walks Names and here matches the preset order.
        Assert.Equal(["Alan", "Linus"], cut.FindAll(".selected-item label").Select(l => l.TextContent.Trim()));

        cut.Find("button.clear-all-selection").Click();

        // Clear all emits an empty list and removes every chip.
        Assert.Empty(emitted!);
        Assert.Empty(cut.FindAll(".selected-item"));
    }

    [Fact]
    public void ThrowingCallbacksRaiseOnLoadError()
    {
        var errors = new List<Exception>();
        var cut = Render<SearchableMultiDropdown<string, string>>(p => p
            .Add(x => x.SearchDataConsumer, (_, _, _) => throw new InvalidOperationException("search"))
            .Add(x => x.LoadSelectedDataConsumer, _ => throw new InvalidOperationException("load"))
            .Add(x => x.SelectedOptions, ["Ada"])
            .Add(x => x.TextSelector, s => s)
            .Add(x => x.OutputSelector, s => s)
            .Add(x => x.OnLoadError, (Exception e) => errors.Add(e)));

        // Both callbacks fail and each exception reaches OnLoadError; sorting the messages makes
        // the check independent of which failure arrives first.
        Assert.Equal(["load", "search"], errors.Select(e => e.Message).Order());
        Assert.Equal("Could not load data", cut.Find(".sd-load-error").TextContent);
        // After the failure no chip is shown for the preset Ada, and the placeholder text returns.
        Assert.Empty(cut.FindAll(".selected-item"));
        Assert.Equal("Select", cut.Find(".sd-placeholder").TextContent);
    }
}
