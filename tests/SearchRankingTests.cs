// Ranking: WithRankingMode, WithMinimumScore, WithSemanticWeight render orderBy entries
// (OrderByGraphQLBuilder); the stand-in ignores them, so the GraphQL is checked.
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Implementation;
using Xunit;
using Article = Dalnonix.Graph.Cms.Query.Tests.SearchTests.Article;

namespace Dalnonix.Graph.Cms.Query.Tests;

public class SearchRankingTests
{
    [Fact]
    public async Task Ranking_RendersItsOrderByEntriesAfterTheFieldSort()
    {
        using var host = new TestHost("search.json");

        // The field sort comes from OrderBy, and the three ranking settings are added after it.
        var result = await host.Client.Query<Article>().SearchFor("boots").OrderBy(x => x.Rating, OrderDirection.Ascending)
            .WithRankingMode(RankingMode.Semantic).WithMinimumScore(0.5f).WithSemanticWeight(0.25f).GetAsync();

        Assert.Equal(["Summer sandals", "Winter hiking boots"], result.Items.Select(a => a.Title));
        // The field sort renders first, then the ranking entries in call order. The floats render
        // as 0.5 and 0.25.
        Assert.Contains("orderBy: { Rating: ASC, _ranking: SEMANTIC, _minimumScore: 0.5, _semanticWeight: 0.25 }",
            host.Log.Messages.Single(m => m.Contains("query ")));
    }

    [Fact]
    public void RepeatedSettings_KeepTheLastValue_AtTheEnd_TypedAndUntyped()
    {
        using var host = new TestHost("search.json");

        // A repeated setting replaces its value and moves its entry to the end. Trace: after the
        // third call the entries are _ranking BoostOnly then _minimumScore 0.7, and the fourth
        // call moves _ranking, now DOC, behind it.
        var typed = host.Client.Query<Article>().WithMinimumScore(0.2f).WithRankingMode(RankingMode.BoostOnly)
            .WithMinimumScore(0.7f).WithRankingMode(RankingMode.Doc).ToGraphQL();
        var untyped = host.Client.Query("Article").WithMinimumScore(0.2f).WithRankingMode(RankingMode.BoostOnly)
            .WithMinimumScore(0.7f).WithRankingMode(RankingMode.Doc).ToGraphQL();

        // Without a search or field sort, orderBy is the only argument, hence the opening
        // parenthesis in the expected text.
        Assert.Contains("(orderBy: { _minimumScore: 0.7, _ranking: DOC })", typed);
        Assert.Contains("(orderBy: { _minimumScore: 0.7, _ranking: DOC })", untyped);
    }

    [Theory]
    [InlineData(2f, "_semanticWeight: 1, _minimumScore: 2")]
    [InlineData(0.123456f, "_semanticWeight: 1, _minimumScore: 0.1235")]
    public void Scores_RenderTrimmed(float score, string expected)
    {
        using var host = new TestHost("search.json");

        // The weight is set first, so it renders first. The score 2f renders as 2 with no
        // decimals, and 0.123456 is rounded to four places as 0.1235.
        var graphQL = host.Client.Query<Article>().WithSemanticWeight(1f).WithMinimumScore(score).ToGraphQL();

        Assert.Contains($"orderBy: {{ {expected} }}", graphQL);
    }

    [Fact]
    public void OutOfRangeSettingsAndReservedSortNames_AreRejected()
    {
        using var host = new TestHost("search.json");

        // A minimum score of 2 is accepted in the theory above, but a negative one is not. A
        // semantic weight of 1.5 is rejected. Sorting by _ranking as a field throws
        // InvalidOrderByFieldException rather than ArgumentException.
        Assert.Throws<ArgumentException>(() => host.Client.Query<Article>().WithMinimumScore(-0.1f));
        Assert.Throws<ArgumentException>(() => host.Client.Query<Article>().WithSemanticWeight(1.5f));
        Assert.Throws<InvalidOrderByFieldException>(() => host.Client.Query<Article>().OrderBy("_ranking", OrderDirection.Ascending));
    }
}
