/*
 * Tests the paged single-select with a recording stub search, an output selector that upper-cases
 * names, and a loader that maps an upper-cased value back to its name. The constructor sets up the
 * JS module under its versioned path so that init and hide calls can be verified. The tests cover
 * paging, the debounced filter, opening with a cleared search, preset loading and clearing, parent
 * reset, minimum text length, the disabled state, and the localized placeholder.
 */
using Cyrodor.Components.MultiSelectComponent.Dtos;
using Microsoft.Extensions.Localization;

namespace Cyrodor.Components.MultiSelectComponent.Tests;

public class SearchableSingleDropdownTests : BunitContext
{
    static readonly string[] Names = ["Ada", "Alan", "Grace", "Linus"];

    /// <summary>
    /// Records every search request as text, take and skip, in call order; the tests read the first
    /// and last entries.
    /// </summary>
    readonly List<(string Text, int Take, int Skip)> calls = [];
    readonly BunitJSModuleInterop module;

    public SearchableSingleDropdownTests()
    {
        JSInterop.Mode = JSRuntimeMode.Loose;
        // The module path includes MultiSelectVersion.Current as a query value.
        module = JSInterop.SetupModule(
            "./_content/Cyrodor.Components.MultiSelectComponent/CyrodorSearchableDropdown.js?v=" + MultiSelectVersion.Current);
    }

    Task<SearchableDropDownDto<string>> Search(string text, int take, int skip)
    {
        calls.Add((text, take, skip));
        var found = Names.Where(n => n.Contains(text, StringComparison.OrdinalIgnoreCase)).ToList();
        return Task.FromResult(new SearchableDropDownDto<string> { TotalCount = found.Count, Items = found.Skip(skip).Take(take) });
    }

    IRenderedComponent<SearchableSingleDropdown<string, string>> RenderDropdown(
        Action<ComponentParameterCollectionBuilder<SearchableSingleDropdown<string, string>>>? more = null)
        => Render<SearchableSingleDropdown<string, string>>(p =>
        {
            // The loader inverts OutputSelector, turning a value such as LINUS back into Linus;
            // First throws if no name matches.
            p.Add(x => x.SearchDataConsumer, Search)
             .Add(x => x.LoadSelectedDataConsumer, v => Task.FromResult(Names.First(n => n.ToUpperInvariant() == v)))
             .Add(x => x.TextSelector, s => s)
             .Add(x => x.OutputSelector, s => s.ToUpperInvariant());
            more?.Invoke(p);
        });

    static string[] Items(IRenderedComponent<SearchableSingleDropdown<string, string>> cut)
        => cut.FindAll("li.custom-select-item label").Select(l => l.TextContent.Trim()).ToArray();

    [Fact]
    public async Task PagesFromTheCallbackFiltersAfterTheDebounceAndPicksAnItem()
    {
        string? picked = null;
        var cut = RenderDropdown(p => p.Add(x => x.SelectedOptionChanged, (string? s) => picked = s));

        // The first request asks for the first page with empty text: take 20, skip 0.
        Assert.Equal(("", 20, 0), calls[0]);
        Assert.Equal(Names, Items(cut));

        cut.Find("input[type=search]").Input("gr");
        cut.WaitForAssertion(() => Assert.Equal(["Grace"], Items(cut)), TimeSpan.FromSeconds(3));
        Assert.Equal("gr", calls[^1].Text);

        await cut.Find("li.custom-select-item label").ClickAsync(new());
        // The picked value is the output selector's result, so Grace arrives as GRACE.
        Assert.Equal("GRACE", picked);
    }

    [Fact]
    public async Task InitsTheModuleClearsTheSearchOnOpeningAndHidesAfterAPick()
    {
        var cut = RenderDropdown(p => p.Add(x => x.ClearSearchValueAfterExpanding, true));
        var id = cut.Find("button.sd-toggle").Id;

        // init received the toggle button's id as its second argument.
        Assert.Equal(id, module.VerifyInvoke("init").Arguments[1]);

        cut.Find("input[type=search]").Input("gr");
        cut.WaitForAssertion(() => Assert.Single(cut.FindAll("li.custom-select-item")), TimeSpan.FromSeconds(3));

        // Opening with ClearSearchValueAfterExpanding set issues a new search with empty text,
        // which restores all four names.
        await cut.InvokeAsync(() => cut.Instance.SetMenuOpen(true));

        Assert.Equal("", calls[^1].Text);
        Assert.Equal(Names, Items(cut));
        Assert.Equal("true", cut.Find("button.sd-toggle").GetAttribute("aria-expanded"));

        await cut.Find("li.custom-select-item label").ClickAsync(new());

        // A pick hides the menu through the module, passing the toggle id as the first argument.
        Assert.Equal(id, module.VerifyInvoke("hide").Arguments[0]);
    }

    [Fact]
    public void PresetSelectionIsLoadedAndTheClearButtonSetsTheDefault()
    {
        // Starts at a non-null marker so the test can tell that the callback was raised with NONE.
        string? picked = "unchanged";
        var cut = RenderDropdown(p => p
            .Add(x => x.SelectedOption, "LINUS")
            .Add(x => x.OutputDefaultValue, "NONE")
            .Add(x => x.SelectedOptionChanged, (string? s) => picked = s));

        // The loader resolves LINUS to Linus for the preview.
        Assert.Equal("Linus", cut.Find(".selected-Items-preview").TextContent.Trim());

        cut.Find("button.clear-all-selection").Click();

        // Clearing emits OutputDefaultValue instead of null.
        Assert.Equal("NONE", picked);
        Assert.Equal("Select", cut.Find(".sd-placeholder").TextContent);
    }

    [Fact]
    public void ParentResetWhileAnItemIsShownClearsTheSearch()
    {
        var cut = RenderDropdown(p => p.Add(x => x.SelectedOption, "LINUS"));
        cut.Find("input[type=search]").Input("gr");
        cut.WaitForAssertion(() => Assert.Equal(["Grace"], Items(cut)), TimeSpan.FromSeconds(3));

        cut.Render(p => p.Add(x => x.SelectedOption, null));

        Assert.Equal(Names, Items(cut));
    }

    [Fact]
    public void TextShorterThanMinCharacterCountIsSentAsEmpty()
    {
        RenderDropdown(p => p.Add(x => x.SearchValue, "ab").Add(x => x.MinCharacterCount, 3));

        // "ab" has two characters, below the minimum of three, so it is sent as empty text.
        Assert.Equal("", calls[0].Text);
    }

    [Fact]
    public void DisabledDropdownIgnoresPicks()
    {
        var raised = false;
        var cut = RenderDropdown(p => p
            .Add(x => x.IsDisabled, true)
            .Add(x => x.SelectedOptionChanged, (string? _) => raised = true));

        cut.Find("li.custom-select-item label").Click();

        // The click is ignored: no callback is raised and no preview appears.
        Assert.False(raised);
        Assert.Empty(cut.FindAll(".selected-Items-preview"));
    }

    [Fact]
    public void PlaceholderComesFromTheCascadedLocalizerOrShowsTheKey()
    {
        // Without a cascaded localizer, the key itself is shown.
        Assert.Equal("Select", RenderDropdown().Find(".sd-placeholder").TextContent);

        var localized = RenderDropdown(p => p.AddCascadingValue<IStringLocalizer>(new Localizer()));

        Assert.Equal("[Select]", localized.Find(".sd-placeholder").TextContent);
    }

    /// <summary>
    /// Wraps every key in brackets so localized text can be told apart from the raw key; the
    /// overload that takes arguments ignores them.
    /// </summary>
    sealed class Localizer : IStringLocalizer
    {
        public LocalizedString this[string name] => new(name, $"[{name}]");
        public LocalizedString this[string name, params object[] arguments] => this[name];
        public IEnumerable<LocalizedString> GetAllStrings(bool includeParentCultures) => [];
    }
}
