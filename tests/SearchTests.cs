// Full-text and field search: SearchFor, the SearchFor extension (highlight, boost,
// synonyms), UsingField with an operator; searches OR'ed, filters AND'ed. Data: Data/search.json.
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions;
using EPiServer.DataAbstraction;
using EPiServer.DataAnnotations;
using Xunit;

namespace Dalnonix.Graph.Cms.Query.Tests;

public class SearchTests
{
    [Fact]
    public async Task SearchFor_ReturnsTheItemsHoldingTheTerm()
    {
        using var host = new TestHost("search.json");

        var result = await host.Client.Query<Article>().SearchFor("boots").GetAsync();

        // The sandals match on full text, even though "boots" is not in their title.
        Assert.Equal(["Winter hiking boots", "Summer sandals"], result.Items.Select(a => a.Title));
    }

    [Fact]
    public async Task FullTextAndFieldSearch_AreOred_AndTheFilterAnded()
    {
        using var host = new TestHost("search.json");

        // SearchFor's extra arguments are the highlight tag "mark" and a boost of 3. UsingField
        // adds a Title search with a boost of 2, which is OR'ed with the full-text search, and the
        // Where filter is AND'ed around both.
        var result = await host.Client.Query<Article>()
            .SearchFor("boots", "mark", 3).UsingField(x => x.Title, 2).Where(x => x.Rating, 5).GetAsync();

        // Both articles match the search, but only the one rated 5 passes the AND.
        Assert.Equal(["Winter hiking boots"], result.Items.Select(a => a.Title));
        var query = host.Log.Messages.Single(m => m.Contains("query "));
        // The expected where clause is compared verbatim, spaces included, so any change to the
        // renderer's whitespace fails this assertion.
        Assert.Contains("where: {_and: [ { _or: [{  _fulltext: { match: \"boots\", boost: 3 } } {  Title: { match: \"boots\", boost: 2 } }] } , { Rating: { eq: 5 } }  ]}", query);
        // The highlight goes on the _fulltext selection, with start and end tokens built from the
        // tag.
        Assert.Contains("_fulltext(highlight: { enabled: true, startToken: \"<mark>\", endToken: \"</mark>\" })", query);
    }

    [Theory]
    [InlineData("boots", SearchOperator.Match, "Winter hiking boots,Summer sandals")]
    [InlineData("warm boots", SearchOperator.Phrase, "Winter hiking boots")]
    [InlineData("*boots", SearchOperator.Wildcard, "Summer sandals")]
    [InlineData("warm", SearchOperator.StartsWith, "Winter hiking boots")]
    [InlineData("Flour, water and patience", SearchOperator.Eq, "Baking bread")]
    [InlineData("beach", SearchOperator.Fuzzy, "Summer sandals")]
    public async Task UsingField_SearchesTheFieldWithTheOperator(string term, SearchOperator searchOperator, string expected)
    {
        using var host = new TestHost("search.json");

        // The expected titles are a comma-separated list split for comparison, so an expected
        // title cannot contain a comma. The Eq term can, because it is passed whole.
        var result = await host.Client.Query("Article").SearchFor(term).UsingField("Body", searchOperator).GetAsync<Article>();

        Assert.Equal(expected.Split(','), result.Items.Select(a => a.Title));
    }

    [Fact]
    public async Task SynonymsFromSearchFor_GoToTheFieldSearch_WhichReplacesTheFullTextSearch()
    {
        using var host = new TestHost("search.json");
        // Positionally this is no tag, a boost of 0 and a synonym slot. The expected where shows
        // no boost entry and no _fulltext. With UsingField, the synonyms move onto the field
        // match.
        var query = host.Client.Query<Article>().SearchFor("boots", null, 0, SynonymSlot.One).UsingField("Title");

        var result = await query.GetAsync();

        Assert.Contains("(where: { Title: { match: \"boots\", synonyms: [ONE]}})", query.ToGraphQL());
        Assert.Equal(["Winter hiking boots"], result.Items.Select(a => a.Title));
    }

    [Fact]
    public async Task SynonymsOnAPhraseFieldSearch_AreRejected()
    {
        using var host = new TestHost("search.json");
        // Synonyms with the Phrase operator are accepted while the query is built. The
        // InvalidOperationException only comes when GetAsync runs.
        var query = host.Client.Query("Article").SearchFor("boots").UsingField("Title", SearchOperator.Phrase, 0, null, SynonymSlot.Two);

        var error = await Assert.ThrowsAsync<InvalidOperationException>(() => query.GetAsync<Article>());

        Assert.StartsWith("Synonym expansion is not supported with FieldSearchCriteria.", error.Message);
    }

    [Fact]
    public void BlankTermOrFieldName_IsRejected()
    {
        using var host = new TestHost("search.json");

        // A term or field name made only of whitespace counts as blank.
        Assert.Throws<ArgumentException>(() => host.Client.Query<Article>().SearchFor(" "));
        Assert.Throws<ArgumentException>(() => host.Client.Query("Article").SearchFor("boots").UsingField(" "));
    }

    /// <summary>
    /// This model is shared by the other search test files, which alias it by name. Category
    /// carries the Queryable indexing attribute and Title does not, and the autocomplete tests
    /// accept the first and reject the second.
    /// </summary>
    public sealed class Article
    {
        public string Title { get; set; } = "";

        [IndexingType(IndexingType.Queryable)]
        public string Category { get; set; } = "";

        public string Body { get; set; } = "";

        public int Rating { get; set; }

        /// <summary>
        /// Author starts as a new Person, so the nested Author.Name path always has an object to
        /// read into.
        /// </summary>
        public Person Author { get; set; } = new();
    }

    public sealed class Person
    {
        public string Name { get; set; } = "";
    }
}
