using Cyrodor.Components.MultiSelectComponent.Dtos;

namespace Cyrodor.Components.MultiSelectComponent.Tests;

public class MenuScriptTests : BunitContext
{
    static readonly string[] Names = ["Ada", "Alan", "Grace", "Linus"];

    readonly BunitJSModuleInterop module;
    readonly List<string> searches = [];

    public MenuScriptTests()
    {
        JSInterop.Mode = JSRuntimeMode.Loose;
        module = JSInterop.SetupModule(
            "./_content/Cyrodor.Components.MultiSelectComponent/CyrodorSearchableDropdown.js?v=" + MultiSelectVersion.Current);
    }

    Task<SearchableDropDownDto<string>> Search(string text, int take, int skip)
    {
        searches.Add(text);
        var found = Names.Where(n => n.Contains(text, StringComparison.OrdinalIgnoreCase)).ToList();
        return Task.FromResult(new SearchableDropDownDto<string> { TotalCount = found.Count, Items = found.Skip(skip).Take(take) });
    }

    [Fact]
    public async Task InitsTheModuleClearsTheSearchOnOpeningAndHidesAfterAPick()
    {
        var cut = Render<SearchableSingleDropdown<string, string>>(p => p
            .Add(x => x.SearchDataConsumer, Search)
            .Add(x => x.ClearSearchValueAfterExpanding, true)
            .Add(x => x.TextSelector, s => s)
            .Add(x => x.OutputSelector, s => s));
        var id = cut.Find("button.sd-toggle").Id;

        Assert.Equal(id, module.VerifyInvoke("init").Arguments[1]);

        cut.Find("input[type=search]").Input("gr");
        cut.WaitForAssertion(() => Assert.Single(cut.FindAll("li.custom-select-item")), TimeSpan.FromSeconds(3));

        await cut.InvokeAsync(() => cut.Instance.SetMenuOpen(true));

        Assert.Equal("", searches[^1]);
        Assert.Equal(Names, cut.FindAll("li.custom-select-item label").Select(l => l.TextContent.Trim()));
        Assert.Equal("true", cut.Find("button.sd-toggle").GetAttribute("aria-expanded"));

        await cut.Find("li.custom-select-item label").ClickAsync(new());

        Assert.Equal(id, module.VerifyInvoke("hide").Arguments[0]);
    }
}
