// Autocomplete: typed and untyped Autocomplete; the stand-in's suggestions come back per
// field in AutocompleteResult; AutocompleteValidator rejects fields the index cannot suggest.
using Dalnonix.Graph.Cms.Query.Abstractions;
using Xunit;
using Article = Dalnonix.Graph.Cms.Query.Tests.SearchTests.Article;

namespace Dalnonix.Graph.Cms.Query.Tests;

public class SearchAutocompleteTests
{
    [Fact]
    public async Task Autocomplete_ReturnsTheFieldsSuggestions()
    {
        using var host = new TestHost("search.json");

        // The typed form names the field with a member selector, and GetSuggestions reads it back
        // with the same selector. The null-forgiving operator assumes that Autocomplete is filled
        // whenever a suggestion was requested.
        var result = await host.Client.Query<Article>().Autocomplete(x => x.Category, "k").GetAsync();

        Assert.Equal(["Kitchen"], result.Autocomplete!.GetSuggestions(x => x.Category));
    }

    [Fact]
    public async Task UntypedAutocomplete_NestsPaths_AppliesTheLimit_AndAllowsListedMetadata()
    {
        using var host = new TestHost("search.json");

        // Two Autocomplete calls chain on one untyped query. The third argument on the first call
        // is a limit of 1, so only one author name is expected. The empty prefix on the metadata
        // path still yields suggestions, here two locales.
        var result = await host.Client.Query("Article").Autocomplete("Author.Name", "jo", 1).Autocomplete("_metadata.locale", "").GetAsync<Article>();

        Assert.Equal(["Joan Smith"], result.Autocomplete!.GetSuggestions("Author.Name"));
        Assert.Equal(["en", "sv"], result.Autocomplete.GetSuggestions("_metadata.locale"));
    }

    [Fact]
    public void FieldsThatCannotBeSuggested_AreRejected()
    {
        using var host = new TestHost("search.json");

        // Every case throws at the Autocomplete call itself, before any request is sent. Category
        // carries the Queryable indexing attribute and Title does not, Rating is an int, a limit
        // of 0 is out of range, and _metadata.url is not among the metadata paths the untyped form
        // accepts.
        Assert.Throws<InvalidAutocompleteFieldException>(() => host.Client.Query<Article>().Autocomplete(x => x.Title, "w"));
        Assert.Throws<ArgumentException>(() => host.Client.Query<Article>().Autocomplete(x => x.Rating, "5"));
        Assert.Throws<ArgumentOutOfRangeException>(() => host.Client.Query<Article>().Autocomplete(x => x.Category, "o", 0));
        Assert.Throws<ArgumentException>(() => host.Client.Query("Article").Autocomplete("_metadata.url", "h"));
    }
}
