// Excerpts: WithExcerpts with a highlight; the _fulltext highlights stored in
// Data/search.json come back through ExcerptProcessor, cut to the requested size.
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Implementation;
using Xunit;
using Article = Dalnonix.Graph.Cms.Query.Tests.SearchTests.Article;

namespace Dalnonix.Graph.Cms.Query.Tests;

public class SearchExcerptTests
{
    [Fact]
    public async Task WithExcerpts_ReturnsTheHighlightedSnippetsCutToSize()
    {
        using var host = new TestHost("search.json");

        // The second SearchFor argument is the highlight tag. Excerpts are keyed by the article
        // object, and each article's snippets are joined with " | " so that every item gives one
        // string, compared in result order.
        var result = await host.Client.Query<Article>().SearchFor("boots", "em").WithExcerpts(new ExcerptOptions { Size = 20 }).GetAsync();

        Assert.Equal(
            ["Winter hiking boots: …warm leather <em>boots</em>…", "Summer sandals: Light <em>boots</em>…"],
            result.Items.Select(a => $"{a.Title}: {string.Join(" | ", result.Excerpts![a])}"));
    }

    [Theory]
    [InlineData(null, 0, "Light <em>boots</em> alternative")]
    [InlineData("mark", 20, null)]
    public async Task Excerpts_KeepOnlyStringsWithTheHighlight_AndSizeZeroKeepsThemWhole(string? tag, int size, string? expected)
    {
        using var host = new TestHost("search.json");
        // In the first case there is no tag and Size is 0, so the stored text comes back whole and
        // still holds its <em> markup. With "mark", no stored string holds that highlight, so the
        // sandals get no excerpt.
        var query = tag is null ? host.Client.Query("Article").SearchFor("boots") : host.Client.Query("Article").SearchFor("boots", tag);

        var result = await query.WithExcerpts(new ExcerptOptions { Size = size }).GetAsync<Article>();

        var sandals = result.Items.Single(a => a.Title == "Summer sandals");
        // GetValueOrDefault gives null when the item has no entry, and ?.Single() passes that null
        // through to match the expected null. In the other case Single also checks that there is
        // exactly one snippet.
        Assert.Equal(expected, result.Excerpts?.GetValueOrDefault(sandals)?.Single());
    }

    [Theory]
    [InlineData("A long introduction about many things before the <em>boots</em>", "…before the <em>boots</em>")]
    [InlineData("<em>Boots</em> are what you need on snowy trails in deep winter", "<em>Boots</em> are what you…")]
    [InlineData("Trails need <em>strong waterproof leather hiking boots</em> with grip on ice", "Trails need <em>strong waterproof leather hiking boots</em>…")]
    [InlineData("Short <em>boots</em> here", "Short <em>boots</em> here")]
    public void Truncation_KeepsTheHighlightWhole_AndCutsAtWords(string text, string expected)
    {
        // The expected strings fit a 20-character budget counted without the tags. "Boots are what
        // you" is 18 characters, and adding " need" would reach 23, so the cut falls before it
        // with an ellipsis. The third case keeps a highlight longer than 20 whole. "Short boots
        // here" is 16 characters, so it is returned unchanged.
        Assert.Equal(expected, ExcerptProcessor.TruncateAroundHighlight(text, "<em>", "</em>", 20));
    }

    [Fact]
    public void NegativeExcerptSize_IsRejected()
    {
        // The Size setter throws, so the check runs when the options object is built, not when a
        // query runs.
        Assert.Throws<ArgumentOutOfRangeException>(() => new ExcerptOptions { Size = -1 });
    }
}
