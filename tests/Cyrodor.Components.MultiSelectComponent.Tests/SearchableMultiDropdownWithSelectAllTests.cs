using Cyrodor.Components.MultiSelectComponent.Dtos;
using Microsoft.AspNetCore.Components;

namespace Cyrodor.Components.MultiSelectComponent.Tests;

public class SearchableMultiDropdownWithSelectAllTests : BunitContext
{
    static readonly string[] Names = ["Ada", "Alan", "Caroline", "Grace", "Linus"];

    readonly List<(UiMessageLevelEnumDto Level, string Text)> messages = [];

    public SearchableMultiDropdownWithSelectAllTests() => JSInterop.Mode = JSRuntimeMode.Loose;

    static Task<SearchableDropDownDto> Search(string text, int take, int skip)
    {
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

        await cut.Find("#selectAllCheckbox").ChangeAsync(new ChangeEventArgs { Value = true });

        Assert.Equal(["Caroline", "Linus"], selected);
    }

    [Fact]
    public void PresetSelectionStandsAboveTheDivider()
    {
        var cut = RenderDropdown(Search, ["Grace", "Ada"]);

        var rows = cut.FindAll(".options-container > li").Select(li => li.TextContent.Trim()).ToList();
        Assert.Equal(["Ada", "Grace", ""], rows.Take(3));
        Assert.NotNull(cut.Find(".options-container > li:nth-of-type(3) hr.dropdown-divider"));
    }

    [Fact]
    public void FailingCallbackIsReportedThroughShowMessage()
    {
        RenderDropdown((_, _, _) => throw new InvalidOperationException("offline"), []);

        Assert.Contains((UiMessageLevelEnumDto.Error, "offline"), messages);
    }
}
