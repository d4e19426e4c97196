// SetLocale and SetVariation on a content query, run on the News documents of
// tests/Data/content.json.
using System.Text.Json;
using Dalnonix.Graph.Cms.Query.Abstractions;
using Xunit;

namespace Dalnonix.Graph.Cms.Query.Tests;

/// <summary>
/// Checks how SetLocale and SetVariation render into the News query text, and which News documents
/// come back. Each row splits its locale string on commas and casts every part to QueryLocale, so
/// one row can pass several locales. Log checks match the argument list in parentheses after the
/// News type name. Item checks depend on four News documents titled English, Swedish, American and
/// Neutral.
/// </summary>
public class LocaleTests
{
    [Theory]
    [InlineData("en,sv", "locale: [en, sv]", "English")]
    [InlineData("NEUTRAL", "locale: NEUTRAL", "Neutral")]
    [InlineData("en_US", "locale: en_US", "American")]
    public async Task GetAsContentAsyncEnumerable_LoadsWithTheCultureOfTheFirstLocale(string locales, string rendered, string loaded)
    {
        using var host = ContentSite.Create();
        // Casting lets NEUTRAL and en_US pass as written, and they render unquoted, as locale:
        // [en, sv] for two or locale: NEUTRAL for one.
        var query = host.Client.QueryContent<NewsPage>().SetLocale(locales.Split(',').Select(l => (QueryLocale)l).ToArray());

        var names = new List<string>();
        await foreach (var page in query.GetAsContentAsyncEnumerable())
        {
            names.Add(page.Name);
        }

        // Only one page comes back per row, and with en,sv its name is English, so loading follows
        // the first locale given.
        Assert.Equal([loaded], names);
        // The enumerable adds limit: 20 after the locale even though no Limit was set.
        Assert.Contains(host.Log.Messages, m => m.Contains($"News  ({rendered}, limit: 20)"));
    }

    [Theory]
    [InlineData("sv", "Swedish")]
    [InlineData("en,sv", "English,Swedish")]
    [InlineData("ALL", "English,Swedish,American,Neutral")]
    [InlineData("NEUTRAL", "Neutral")]
    public async Task SetLocale_TheServiceKeepsOnlyDocumentsOfThoseLocales(string locales, string titles)
    {
        using var host = ContentSite.Create();

        var result = await host.Client.Query("News").SetLocale(locales.Split(',').Select(l => (QueryLocale)l).ToArray())
            .Fields("Title").GetAsync();

        // With ALL all four titles return in data order, while en,sv keeps just English then
        // Swedish.
        Assert.Equal(titles.Split(','), result.Items.Select(i => i.GetProperty("Title").GetString()));
    }

    [Theory]
    [InlineData("some", "variation: { include: SOME, value: [\"v1\", \"v2\"], includeOriginal: false }")]
    [InlineData("all", "variation: { include: ALL }")]
    [InlineData("none", "variation: { include: NONE }")]
    public async Task SetVariation_RendersTheVariationArgument(string form, string rendered)
    {
        using var host = ContentSite.Create();
        var query = host.Client.QueryContent<NewsPage>();
#pragma warning disable CS0618 // the obsolete form is one of the three
        var varied = form switch
        {
            "some" => query.SetVariation(false, "v1", "v2"),
            "all" => query.SetVariation(true),
            _ => query.SetVariation(options => options.Include = VariationScope.None)
        };
#pragma warning restore CS0618

        // A non-empty result proves a request was really sent. Unlike the enumerable,
        // GetAsContentAsync renders no limit, so the variation is the only argument.
        Assert.NotEmpty(await varied.GetAsContentAsync());
        Assert.Contains(host.Log.Messages, m => m.Contains($"News  ({rendered})"));
    }

    [Fact]
    public void SetLocaleWithoutLocales_AndSomeVariationsWithoutValues_AreRejected()
    {
        using var host = ContentSite.Create();
        var query = host.Client.QueryContent<NewsPage>();

        // An empty locale list fails at once on the locales argument.
        Assert.Equal("locales", Assert.Throws<ArgumentException>(() => query.SetLocale()).ParamName);
        // Some with no values fails as an invalid operation rather than as an argument error.
        Assert.Throws<InvalidOperationException>(() => query.SetVariation(options => options.Include = VariationScope.Some));
    }
}
