// Tracking: Track()/Track(source) with a search render tracking: and _track; the _track
// values stored in Data/search.json come back in TrackUrls.
using Dalnonix.Graph.Cms.Query.Abstractions;
using Xunit;
using Article = Dalnonix.Graph.Cms.Query.Tests.SearchTests.Article;

namespace Dalnonix.Graph.Cms.Query.Tests;

public class SearchTrackingTests
{
    [Fact]
    public async Task Track_ReturnsTheTrackUrlOfEachItem()
    {
        using var host = new TestHost("search.json");

        // Track takes an optional source. The tracking phrase comes from the SearchFor term, and
        // _track is added to the selection.
        var result = await host.Client.Query<Article>().SearchFor("boots").Track("site").GetAsync();

        // TrackUrls is keyed by the item and is asserted non-null.
        Assert.Equal(["https://track.example/a1", "https://track.example/a2"], result.Items.Select(a => result.TrackUrls![a]));
        var query = host.Log.Messages.Single(m => m.Contains("query "));
        Assert.Contains("tracking: { phrase: \"boots\", source: \"site\" })", query);
        Assert.Contains("_track", query);
    }

    [Fact]
    public void FieldSearchGivesThePhrase_AndWithoutSearchNothingIsTracked()
    {
        using var host = new TestHost("search.json");

        // With a field search, Track still takes the term as its phrase. Fields<Article>("Title")
        // narrows the selection, yet _track is still added.
        var fieldSearch = host.Client.Query<Article>().SearchFor("boots").UsingField("Title").Track().Fields<Article>("Title").ToGraphQL();
        var filterOnly = host.Client.Query<Article>().Where(x => x.Rating, 5).Track("site").ToGraphQL();

        Assert.Contains("tracking: { phrase: \"boots\" })", fieldSearch);
        Assert.Contains("_track", fieldSearch);
        // A Where filter alone gives no phrase, so neither tracking: nor _track is rendered, even
        // with a source. Checking for "track" covers both.
        Assert.DoesNotContain("track", filterOnly);
    }

    [Fact]
    public async Task SingleResult_CarriesItsTrackUrl()
    {
        using var host = new TestHost("search.json");

        // The Rating filter leaves one item, and the result is asserted to be a
        // SingleContentResult carrying that item's stored URL.
        var result = await host.Client.Query<Article>().SearchFor("boots").Track().Where(x => x.Rating, 3).GetSingleAsync();

        Assert.Equal("https://track.example/a2", Assert.IsType<SingleContentResult<Article>>(result).TrackUrl);
    }
}
