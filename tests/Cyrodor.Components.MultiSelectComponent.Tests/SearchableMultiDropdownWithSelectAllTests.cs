/*
 * Tests the select-all variant of the paged multi-select, whose stub search filters the five names
 * by case-insensitive substring and pages the matches. RenderDropdown cascades a message callback
 * that records each level and text in messages, ignoring its third string, so failures can be
 * asserted. The tests cover selecting all search results, select-all with short text, a stale
 * in-flight search, parent re-renders, the order of a preset selection, and error reporting.
 */
using Cyrodor.Components.MultiSelectComponent.Dtos;
using Microsoft.AspNetCore.Components;

namespace Cyrodor.Components.MultiSelectComponent.Tests;

public class SearchableMultiDropdownWithSelectAllTests : BunitContext
{
    static readonly string[] Names = ["Ada", "Alan", "Caroline", "Grace", "Linus"];

    /// <summary>
    /// Collects what the component reports through the cascaded message callback, in call order.
    /// </summary>
    readonly List<(UiMessageLevelEnumDto Level, string Text)> messages = [];

    public SearchableMultiDropdownWithSelectAllTests() => JSInterop.Mode = JSRuntimeMode.Loose;

    static Task<SearchableDropDownDto> Search(string text, int take, int skip)
    {
        // For example, "lin" matches Caroline and Linus, so TotalCount is 2.
        var found = Names.Where(n => n.Contains(text, StringComparison.OrdinalIgnoreCase)).ToList();
        return Task.FromResult(new SearchableDropDownDto { TotalCount = found.Count, Items = found.Skip(skip).Take(take) });
    }

    IRenderedComponent<SearchableMultiDropdownWithSelectAll<string, string>> RenderDropdown(
        Func<string, int, int, Task<SearchableDropDownDto>> search, List<string> selected, Action<List<string>>? changed = null)
        => Render<SearchableMultiDropdownWithSelectAll<string, string>>(p => p
            .Add(x => x.SearchDataConsumer, search)
            .Add(x => x.LoadSelectedDataConsumer, values => Task.FromResult(Names.Where(values.Contains).ToList()))
            .Add(x => x.SelectedOptions, selected)
            .Add(x => x.SelectedOptionsChanged, changed ?? (_ => { }))
            .Add(x => x.TextSelector, s => s)
            .Add(x => x.OutputSelector, s => s)
            .AddCascadingValue<Func<UiMessageLevelEnumDto, string, string, Task>>((level, text, _) =>
            {
                messages.Add((level, text));
                return Task.CompletedTask;
            }));

    [Fact]
    public async Task SelectAllPicksEveryItemOfTheSearch()
    {
        List<string> selected = [];
        var cut = RenderDropdown(Search, selected, s => selected = s);

        cut.Find("input[type=search]").Input("lin");
        cut.WaitForAssertion(() => Assert.Equal(2, cut.FindAll("li.custom-select-item").Count), TimeSpan.FromSeconds(3));

        // Ticking the select-all checkbox adds every item of the current search result.
        await cut.Find("#selectAllCheckbox").ChangeAsync(new ChangeEventArgs { Value = true });

        Assert.Equal(["Caroline", "Linus"], selected);
    }

    [Fact]
    public async Task SelectAllBelowTheMinimumPicksTheUnfilteredListShown()
    {
        List<string> selected = [];
        var cut = RenderDropdown(Search, selected, s => selected = s);

        // "li" has two characters, below the minimum the test name refers to, so select-all picks
        // all five names rather than only the Caroline and Linus that "li" would match.
        cut.Find("input[type=search]").Input("li");
        await cut.Find("#selectAllCheckbox").ChangeAsync(new ChangeEventArgs { Value = true });

        Assert.Equal(Names, selected);
    }

    [Fact]
    public async Task TypingWhileTheLastSearchLoadsStillSearchesTheNewText()
    {
        // asked signals that the "lin" search has started, and loading keeps that search pending
        // until the test resolves it.
        var asked = new TaskCompletionSource();
        var loading = new TaskCompletionSource<SearchableDropDownDto>();
        var cut = RenderDropdown((text, take, skip) =>
        {
            if (text != "lin") return Search(text, take, skip);
            asked.TrySetResult();
            return loading.Task;
        }, []);

        cut.Find("input[type=search]").Input("lin");
        await asked.Task.WaitAsync(TimeSpan.FromSeconds(3));
        // The new text is typed while "lin" is still loading, and the stale empty result is
        // released afterwards; the row shown must still come from the "gra" search.
        cut.Find("input[type=search]").Input("gra");
        loading.SetResult(new SearchableDropDownDto { TotalCount = 0, Items = Array.Empty<string>() });

        cut.WaitForAssertion(() => Assert.Equal("Grace", cut.Find("li.custom-select-item").TextContent.Trim()), TimeSpan.FromSeconds(3));
    }

    [Fact]
    public void ParentReRenderKeepsTheSearchWithNullListOrCustomOutputEquality()
    {
        // A null list on first render and again on re-render leaves the toggle showing the Select
        // placeholder.
        var cut = RenderDropdown(Search, null!);
        cut.Render(p => p.Add(x => x.SelectedOptions, null!));
        Assert.Equal("Select", cut.Find("button.dropdown-toggle-custom").TextContent.Trim());

        // loads counts calls to the selected-data loader, which matches values case-insensitively.
        var loads = 0;
        var custom = Render<SearchableMultiDropdownWithSelectAll<string, string>>(p => p
            .Add(x => x.SearchDataConsumer, Search)
            .Add(x => x.LoadSelectedDataConsumer, values =>
            {
                loads++;
                return Task.FromResult(Names.Where(n => values.Contains(n, StringComparer.OrdinalIgnoreCase)).ToList());
            })
            .Add(x => x.SelectedOptions, ["ada"])
            .Add(x => x.OutputEquality, (a, b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase))
            .Add(x => x.TextSelector, s => s)
            .Add(x => x.OutputSelector, s => s));
        custom.Find("input[type=search]").Input("gra");
        custom.WaitForAssertion(() => Assert.Equal("Grace", custom.Find("li.custom-select-item").TextContent.Trim()), TimeSpan.FromSeconds(3));

        // This re-render keeps a selection that is equal under OutputEquality, so it neither
        // reloads the selection nor resets the "gra" search, and loads stays 1.
        custom.Render(p => p.Add(x => x.IsDisabled, false));

        Assert.Equal(1, loads);
        Assert.Equal("Grace", custom.Find("li.custom-select-item").TextContent.Trim());
    }

    [Fact]
    public void PresetSelectionStandsAboveTheDivider()
    {
        var cut = RenderDropdown(Search, ["Grace", "Ada"]);

        var rows = cut.FindAll(".options-container > li").Select(li => li.TextContent.Trim()).ToList();
        // The pinned rows follow the loader's result, which walks Names, so Ada comes before Grace
        // despite the preset order.
        Assert.Equal(["Ada", "Grace", ""], rows.Take(3));
        Assert.NotNull(cut.Find(".options-container > li:nth-of-type(3) hr.dropdown-divider"));
    }

    [Fact]
    public void FailingCallbackIsReportedThroughShowMessage()
    {
        RenderDropdown((_, _, _) => throw new InvalidOperationException("offline"), []);

        // The exception message is reported at Error level.
        Assert.Contains((UiMessageLevelEnumDto.Error, "offline"), messages);
    }
}
