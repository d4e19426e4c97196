// Pinned results: WithPinned renders pinned: with the phrase given, or the last SearchFor.
using Dalnonix.Graph.Cms.Query.Abstractions;
using Xunit;
using Article = Dalnonix.Graph.Cms.Query.Tests.SearchTests.Article;

namespace Dalnonix.Graph.Cms.Query.Tests;

public class SearchPinnedTests
{
    private static readonly Guid Collection = new("11111111-2222-3333-4444-555555555555");

    [Fact]
    public async Task WithPinned_SendsTheSearchTermAsPhrase()
    {
        using var host = new TestHost("search.json");

        var result = await host.Client.Query<Article>().SearchFor("boots").WithPinned().GetAsync();

        Assert.Equal(["Winter hiking boots", "Summer sandals"], result.Items.Select(a => a.Title));
        Assert.Contains("(where: { _fulltext: { match: \"boots\" }}, pinned: { phrase: \"boots\" })",
            host.Log.Messages.Single(m => m.Contains("query ")));
    }

    [Fact]
    public void GivenPhraseAndCollections_RenderWithBlankAndEmptyIdsDropped()
    {
        using var host = new TestHost("search.json");
        ISearchFieldQuery<Article> Search() => host.Client.Query<Article>().SearchFor("boots");

        Assert.Contains($"pinned: {{ phrase: \"shoes\", collections: \"{Collection}\" }}", Search().WithPinned("shoes", Collection).ToGraphQL());
        Assert.Contains("pinned: { phrase: \"boots\", collections: [\"c1\", \"c2\"] }", Search().WithPinned(null!, "c1", " ", "c2").ToGraphQL());
        Assert.Contains("pinned: { phrase: \"boots\" })", Search().WithPinned("boots", [Guid.Empty]).ToGraphQL());
        Assert.Contains("pinned: { phrase: \"a \\\"b\\\"\" })", host.Client.Query("Article").SearchFor("x").WithPinned("a \"b\"", Guid.Empty).ToGraphQL());
    }

    [Fact]
    public void WithPinned_WithoutPhraseOrSearch_IsRejected()
    {
        using var host = new TestHost("search.json");

        var error = Assert.Throws<ArgumentException>(() => host.Client.Query<Article>().WithPinned());

        Assert.Equal("phrase", error.ParamName);
    }
}
