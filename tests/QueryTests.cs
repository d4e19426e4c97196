// Open, filter, execute and render queries through
// AddGraphContentClient and the stand-ins, on tests/Data/query-items.json.
using System.Linq.Expressions;
using System.Text.Json;
using System.Text.RegularExpressions;
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Filtering;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions;
using Dalnonix.Graph.Cms.Query.Linq.Request;
using EPiServer.Core;
using EPiServer.DataAnnotations;
using Xunit;

namespace Dalnonix.Graph.Cms.Query.Tests;

/// <summary>
/// Exercises the query client against query-items.json. It opens typed, untyped and content queries
/// and narrows them with field filters, LINQ predicates, filter markers and the filter builder. It
/// also runs queries into typed, converted or raw JSON results, reads single items, picks fields,
/// and renders GraphQL without sending a request. xUnit builds a new instance per test, so each
/// test gets its own TestHost, which is released through IDisposable. The data holds three products
/// (Oak chair, Steel lamp, Pine table) and three articles, and most expected lists follow that
/// order.
/// </summary>
public class QueryTests : IDisposable
{
    private readonly TestHost _host = new("query-items.json");

    private IGraphContentClient Client => _host.Client;

    public void Dispose() => _host.Dispose();

    /// <summary>
    /// Worked: a newline plus indentation between tokens collapses to one space, so a multi-line
    /// items block compares as items { Name }.
    /// </summary>
    private static string Flat(string graphQl) => Regex.Replace(graphQl, @"\s+", " ").Trim();

    /// <summary>
    /// GetProperty throws on an item without Name, which is why untyped queries here select
    /// Fields("Name").
    /// </summary>
    private static string Names(IEnumerable<JsonElement> items) =>
        string.Join(",", items.Select(i => i.GetProperty("Name").GetString()));

    // Opening a query
    [Fact]
    public async Task Open_ContentTypedAndNamedQueries_ReachTheirObjects()
    {
        // The named query needs Fields, because without it only the default _id and _metadata
        // selection is requested.
        var articles = await Client.QueryContent<ArticlePage>().Fields<ArticleCard>("Title").GetAsync();
        var products = await Client.Query<Product>().GetAsync();
        var named = await Client.Query("Product").Fields("Name").GetAsync();

        Assert.Equal(["Garden news", "City guide", "Harbour news"], articles.Items.Select(a => a.Title));
        Assert.Equal(["Oak chair", "Steel lamp", "Pine table"], products.Items.Select(p => p.Name));
        Assert.Equal("Oak chair,Steel lamp,Pine table", Names(named.Items));
    }

    [Theory]
    [InlineData("")]
    [InlineData("  ")]
    public void Open_BlankObjectName_IsRefused(string name)
    {
        // Both empty and whitespace-only names are refused as soon as the query is opened.
        Assert.Throws<ArgumentException>(() => Client.Query(name));
    }

    // Field filters
    [Fact]
    public async Task FieldFilters_SelectorAndName_NarrowItems()
    {
        // The same equality filter is given three ways: a typed selector, a selector on content,
        // and a field name string.
        var typed = await Client.Query<Product>().Where(x => x.Brand, "Nordwood").GetAsync();
        var content = await Client.QueryContent<ArticlePage>().Where(x => x.Category, "Guide").Fields<ArticleCard>("Title").GetAsync();
        var named = await Client.Query("Product").Where("Brand", "Lumo").Fields("Name").GetAsync();

        Assert.Equal(["Oak chair", "Pine table"], typed.Items.Select(p => p.Name));
        Assert.Equal(["City guide"], content.Items.Select(a => a.Title));
        Assert.Equal("Steel lamp", Names(named.Items));
    }

    /// <summary>
    /// Contains ignores case (TAB finds Pine table), Like takes * and ? wildcards, and Match finds
    /// either word. Exists false keeps items without Tags. The bound 120.5 separates GreaterThan
    /// from GreaterThanOrEqual.
    /// </summary>
    [Theory]
    [InlineData("Name", ComparisonOperator.Equals, "Oak chair", "Oak chair")]
    [InlineData("Name", ComparisonOperator.Contains, "TAB", "Pine table")]
    [InlineData("Name", ComparisonOperator.Like, "*a?p", "Steel lamp")]
    [InlineData("Name", ComparisonOperator.StartsWith, "Pine", "Pine table")]
    [InlineData("Name", ComparisonOperator.EndsWith, "chair", "Oak chair")]
    [InlineData("Name", ComparisonOperator.Match, "lamp table", "Steel lamp,Pine table")]
    [InlineData("Tags", ComparisonOperator.Exists, false, "Pine table")]
    [InlineData("Stock", ComparisonOperator.In, new[] { 0, 2 }, "Steel lamp,Pine table")]
    [InlineData("Price", ComparisonOperator.GreaterThan, 120.5, "Pine table")]
    [InlineData("Price", ComparisonOperator.GreaterThanOrEqual, 120.5, "Oak chair,Pine table")]
    [InlineData("Stock", ComparisonOperator.LessThan, 2, "Steel lamp")]
    [InlineData("Stock", ComparisonOperator.LessThanOrEqual, 2, "Steel lamp,Pine table")]
    public async Task FieldFilters_EachOperator_Narrows(string field, ComparisonOperator op, object value, string expected)
    {
        var result = await Client.Query("Product").Where(field, op, value).Fields("Name").GetAsync();

        Assert.Equal(expected, Names(result.Items));
    }

    [Fact]
    public void FieldFilters_DecayAndFactor_RenderTheirOptions()
    {
        // ToGraphQL only renders. The Decay origin becomes an ISO timestamp with milliseconds and
        // Z, and the Factor modifier is upper-cased.
        var graphQl = Flat(Client.Query("Product")
            .Where("Released", ComparisonOperator.Decay, new DecayOptions(new DateTime(2024, 1, 1), 5, 0.25f))
            .Where("Stock", ComparisonOperator.Factor, new FactorOptions(3, FactorModifier.Sqrt)).ToGraphQL());

        Assert.Contains("Released: { decay: { origin: \"2024-01-01T00:00:00.000Z\", scale: 5, rate: 0.25 } }", graphQl);
        Assert.Contains("Stock: { factor: { value: 3, modifier: SQRT } }", graphQl);
    }

    /// <summary>
    /// Text operators get a number, Exists a string, and In a string or a lone number instead of a
    /// list. Decay and Factor miss their options type, and one operator lies outside the enum.
    /// </summary>
    [Theory]
    [InlineData(ComparisonOperator.Contains, 5)]
    [InlineData(ComparisonOperator.Match, 5)]
    [InlineData(ComparisonOperator.Exists, "yes")]
    [InlineData(ComparisonOperator.In, "ab")]
    [InlineData(ComparisonOperator.In, 5)]
    [InlineData(ComparisonOperator.Decay, 5)]
    [InlineData(ComparisonOperator.Factor, 5)]
    [InlineData((ComparisonOperator)99, 5)]
    public void FieldFilters_ValueOfTheWrongKind_IsRefused(ComparisonOperator op, object value)
    {
        // ThrowsAny also accepts subclasses such as ArgumentOutOfRangeException, so any argument
        // error counts.
        Assert.ThrowsAny<ArgumentException>(() => Client.Query("Product").Where("Name", op, value));
    }

    // LINQ filters
    [Fact]
    public async Task LinqFilters_TypedUntypedAndContent_Narrow()
    {
        // GraphQlField lets the parameterless lambda below compare named fields of the untyped
        // query.
        var price = new GraphQlField<double>("Price");
        var name = new GraphQlField<string>("Name");

        // && binds tighter than ||: in stock and not over 200, or a name ending in lamp.
        var typed = await Client.Query<Product>()
            .Where(x => x.InStock && !(x.Price > 200) || x.Name.EndsWith("lamp")).GetAsync();
        var untyped = await Client.Query("Product")
            .Where(() => price >= 100 && !(name == "Pine table") || name.StartsWith("Steel")).Fields("Name").GetAsync();
        var content = await Client.QueryContent<ArticlePage>()
            .Where(x => x.Title.Contains("NEWS") && x.Views < 100).Fields<ArticleCard>("Title").GetAsync();
        // brands is a captured local; Contains on it renders as an in list, checked below from the
        // text alone.
        string[] brands = ["Lumo", "Acme"];
        var captured = Client.Query<Product>().Where(x => brands.Contains(x.Brand));
        var tag = "light";
        // Contains on the Tags list keeps products having any tag equal to the captured value.
        var tagged = await Client.Query<Product>().Where(x => x.Tags.Contains(tag)).GetAsync();

        Assert.Equal(["Oak chair", "Steel lamp"], typed.Items.Select(p => p.Name));
        Assert.Equal("Oak chair,Steel lamp", Names(untyped.Items));
        Assert.Equal(["Harbour news"], content.Items.Select(a => a.Title));
        Assert.Contains("{Brand: { in: [\"Lumo\", \"Acme\"] }}", Flat(captured.ToGraphQL()));
        Assert.Equal(["Steel lamp"], (await captured.GetAsync()).Items.Select(p => p.Name));
        Assert.Equal(["Steel lamp"], tagged.Items.Select(p => p.Name));
    }

    [Fact]
    public void LinqFilters_ContainsOnANonSearchableContentField_IsRefused()
    {
        // Category lacks [Searchable], unlike Title, so Contains on it is refused while Where is
        // being built.
        Assert.Throws<InvalidSearchFieldException>(() =>
            Client.QueryContent<ArticlePage>().Where(x => x.Category.Contains("ew")));
    }

    /// <summary>
    /// Each row pairs a marker-wrapped predicate with its rendered criteria. Boost around Synonym
    /// renders boost before synonyms, and braces inside a value stay within the quotes.
    /// </summary>
    public static TheoryData<Expression<Func<Product, bool>>, string> Markers => new()
    {
        { x => GraphQueryFilter.Boost(x.Brand == "Lumo", 3), "{Brand: { eq: \"Lumo\" , boost: 3}}" },
        { x => GraphQueryFilter.Factor(x.Stock, new FactorOptions(2, FactorModifier.Log)), "{Stock: { factor: { value: 2, modifier: LOG } }}" },
        { x => GraphQueryFilter.Decay(x.Released, new DecayOptions(new DateTime(2024, 1, 1), 10, 0.5f)),
            "{Released: { decay: { origin: \"2024-01-01T00:00:00.000Z\", scale: 10, rate: 0.5 } }}" },
        { x => GraphQueryFilter.Synonym(x.Name == "Oak chair", SynonymSlot.One, SynonymSlot.Two), "{Name: { eq: \"Oak chair\", synonyms: [ONE, TWO]}}" },
        { x => GraphQueryFilter.Boost(GraphQueryFilter.Synonym(x.Name.StartsWith("Oak"), SynonymSlot.One), 2),
            "{Name: { startsWith: \"Oak\" , boost: 2, synonyms: [ONE]}}" },
        { x => GraphQueryFilter.Boost(GraphQueryFilter.Synonym(x.Name != "Lamp {XL}", SynonymSlot.One), 2),
            "{Name: { notEq: \"Lamp {XL}\" , boost: 2, synonyms: [ONE]}}" },
    };

    [Theory]
    [MemberData(nameof(Markers))]
    public async Task LinqFilters_Markers_RenderAsTheirCriteria(Expression<Func<Product, bool>> predicate, string where)
    {
        var query = Client.Query<Product>().Where(predicate);

        Assert.Contains($"(where: {where})", Flat(query.ToGraphQL()));
        // Running the query as well shows the marked filter is still accepted and matches at least
        // one product.
        Assert.NotEmpty((await query.GetAsync()).Items);
    }

    /// <summary>
    /// A zero Boost fails as an invalid operation, while Boost over a compound condition or Synonym
    /// on a number comparison is unsupported.
    /// </summary>
    public static TheoryData<Expression<Func<Product, bool>>, Type> MisplacedMarkers => new()
    {
        { x => GraphQueryFilter.Boost(x.Brand == "Lumo", 0), typeof(InvalidOperationException) },
        { x => GraphQueryFilter.Boost(x.InStock && x.Price > 1, 2), typeof(NotSupportedException) },
        { x => GraphQueryFilter.Synonym(x.Price > 3, SynonymSlot.One), typeof(NotSupportedException) },
    };

    [Theory]
    [MemberData(nameof(MisplacedMarkers))]
    public void LinqFilters_MisplacedMarker_IsRefused(Expression<Func<Product, bool>> predicate, Type exception)
    {
        // ToGraphQL sits inside the recorded call, so the error counts whether Where or rendering
        // raises it.
        Assert.IsType(exception, Record.Exception(() => Client.Query<Product>().Where(predicate).ToGraphQL()));
    }

    // Filter builder
    [Fact]
    public async Task FilterBuilder_CombinedFilters_Narrow()
    {
        // Views over 100 or Category Guide, which yields Garden news and City guide.
        var builder = Client.BuildFilter<ArticlePage>()
            .And(x => x.Views.GreaterThan(100))
            .Or(x => x.Category.FilterEquals("Guide"));
        // The casts turn builder results into GraphFilter values that can be combined with !, &
        // and |.
        var lumo = (GraphFilter)Client.BuildFilter<Product>().And(x => x.Brand.FilterEquals("Lumo"))!;
        var stocked = (GraphFilter)Client.BuildFilter<Product>().And(x => x.Stock.GreaterThan(3))!;
        var dear = (GraphFilter)Client.BuildFilter<Product>().And(x => x.Price.GreaterThan(300))!;

        var articles = await Client.QueryContent<ArticlePage>().Filter(builder).Fields<ArticleCard>("Title").GetAsync();
        // Not Lumo and (stock over 3 or price over 300): brand drops Steel lamp, leaving Oak chair
        // and Pine table.
        var products = await Client.Query<Product>().Where((!lumo & (stocked | dear))!).GetAsync();

        Assert.Equal(["Garden news", "City guide"], articles.Items.Select(a => a.Title));
        Assert.Equal(["Oak chair", "Pine table"], products.Items.Select(p => p.Name));
    }

    /// <summary>
    /// InRange includes both ends: prices 45 (Steel lamp) and 120.5 (Oak chair) both pass the
    /// fourth row.
    /// </summary>
    public static TheoryData<Expression<Func<Product, GraphFilter>>, string> Helpers => new()
    {
        { x => x.Name.FilterStartsWith("Oak") | x.Name.Like("*lamp"), "Oak chair,Steel lamp" },
        { x => x.Name.FilterContains("TAB") | x.Name.FilterEndsWith("chair"), "Oak chair,Pine table" },
        { x => x.Name.Match("lamp") | x.Brand.In("Zeta", "Nordwood"), "Oak chair,Steel lamp,Pine table" },
        { x => x.Price.InRange(45, 120.5) & x.Stock.LessThanOrEqual(4), "Oak chair,Steel lamp" },
        { x => x.Stock.In(0, 2) & !x.Price.FilterEquals(45), "Pine table" },
        { x => x.Released.GreaterThanOrEqual(new DateTime(2024, 1, 20)) & x.Released.LessThan(new DateTime(2024, 6, 1)), "Pine table" },
        { x => x.InStock.FilterEquals(false) | !x.Tags.Exists(), "Steel lamp,Pine table" },
        { x => x.Tags.ContainsAny("seat", "light"), "Oak chair,Steel lamp" },
    };

    [Theory]
    [MemberData(nameof(Helpers))]
    public async Task FilterBuilder_Helpers_Narrow(Expression<Func<Product, GraphFilter>> filter, string expected)
    {
        var result = await Client.Query<Product>().Where(filter).GetAsync();

        Assert.Equal(expected, string.Join(",", result.Items.Select(p => p.Name)));
    }

    [Fact]
    public void FilterBuilder_Mistakes_AreRefusedAndAnEmptyBuilderAddsNothing()
    {
        // An empty ContainsAny list is an argument error, and a contains filter on the
        // non-searchable Category is refused.
        Assert.Throws<ArgumentException>(() => Client.BuildFilter<Product>().And(x => x.Tags.ContainsAny(Array.Empty<string>())));
        Assert.Throws<InvalidSearchFieldException>(() => Client.BuildFilter<ArticlePage>().And(x => x.Category.FilterContains("ew")));
        // A builder with no conditions adds no where argument at all.
        Assert.DoesNotContain("where", Client.QueryContent<ArticlePage>().Filter(Client.BuildFilter<ArticlePage>()).ToGraphQL());
    }

    // Execute
    [Fact]
    public async Task Execute_TypedConvertedAndUntypedResults()
    {
        // The same Nordwood filter is read four ways: typed items, items converted to ProductName,
        // raw JSON of chosen fields, and an untyped query deserialized into Product.
        var typed = await Client.Query<Product>().Where(x => x.Brand, "Nordwood").GetAsync();
        var converted = await Client.Query<Product>().Where(x => x.Brand, "Nordwood").GetAsync<Product, ProductName>();
        var raw = await Client.Query("Product").Where("Brand", "Nordwood").Fields("Name", "Price").GetAsync();
        var deserialized = await Client.Query("Product").Where("Brand", "Nordwood").GetAsync<Product>();

        Assert.Equal([120.5, 310.0], typed.Items.Select(p => p.Price));
        Assert.Equal(["Oak chair", "Pine table"], converted.Items.Select(p => p.Name));
        Assert.Equal([120.5, 310.0], raw.Items.Select(i => i.GetProperty("Price").GetDouble()));
        // .Date drops the time part, so only the day is compared.
        Assert.Equal([new DateTime(2023, 2, 1), new DateTime(2024, 1, 20)], deserialized.Items.Select(p => p.Released.Date));
    }

    // Single item
    [Fact]
    public async Task Single_OneMatch_ComesBackAndTheLimitIsRestored()
    {
        // query is kept so the check at the end can show that GetSingleAsync leaves no limit
        // behind on it.
        var query = Client.Query<Product>().Where(x => x.Brand, "Lumo");

        var typed = await query.GetSingleAsync();
        var converted = await Client.Query<Product>().Where(x => x.Brand, "Lumo").GetSingleOrDefaultAsync<Product, ProductName>();
        var untyped = await Client.Query("Product").Where("Brand", "Lumo").Fields("Name").GetSingleAsync();

        Assert.Equal("Steel lamp", typed.Item.Name);
        Assert.Equal("Steel lamp", converted.Item.Name);
        Assert.Equal("Steel lamp", untyped.Item.GetProperty("Name").GetString());
        Assert.DoesNotContain("limit", query.ToGraphQL());
    }

    [Theory]
    [InlineData("typed", "None", "Sequence contains no elements.")]
    [InlineData("typed", "Nordwood", "Sequence contains more than one element.")]
    [InlineData("typed-default", "None", null)]
    [InlineData("typed-default", "Nordwood", "Sequence contains more than one element.")]
    [InlineData("untyped", "None", "Sequence contains no elements.")]
    [InlineData("untyped-default", "None", null)]
    [InlineData("untyped-default", "Nordwood", "Sequence contains more than one element.")]
    [InlineData("untyped-default-as", "None", null)]
    [InlineData("untyped-as", "Nordwood", "Sequence contains more than one element.")]
    public async Task Single_NoneOrTwoMatches(string form, string brand, string? error)
    {
        // Every form returns its item as object, so one assertion path serves all rows. For
        // untyped-default, a JsonElement of kind Undefined means no match and becomes null.
        Func<Task<object?>> get = form switch
        {
            "typed" => async () => (await Client.Query<Product>().Where(x => x.Brand, brand).GetSingleAsync()).Item,
            "typed-default" => async () => (await Client.Query<Product>().Where(x => x.Brand, brand).GetSingleOrDefaultAsync()).Item,
            "untyped" => async () => (await Client.Query("Product").Where("Brand", brand).Fields("Name").GetSingleAsync()).Item,
            "untyped-default" => async () => (await Client.Query("Product").Where("Brand", brand).Fields("Name").GetSingleOrDefaultAsync()).Item
                is { ValueKind: not JsonValueKind.Undefined } item ? item : null,
            "untyped-default-as" => async () => (await Client.Query("Product").Where("Brand", brand).GetSingleOrDefaultAsync<Product>()).Item,
            _ => async () => (await Client.Query("Product").Where("Brand", brand).GetSingleAsync<Product>()).Item,
        };

        if (error is null)
        {
            Assert.Null(await get());
        }
        else
        {
            // Only InvalidOperationException counts, and its message must match exactly.
            Assert.Equal(error, (await Assert.ThrowsAsync<InvalidOperationException>(get)).Message);
        }
    }

    // Field selection
    [Fact]
    public async Task Fields_SelectedIntoDtosAndRawFields()
    {
        // Views over 50 keeps Garden news (120) and Harbour news (75); the selectors fetch only
        // Title and Views.
        var cards = await Client.QueryContent<ArticlePage>().Where(x => x.Views > 50).Fields<ArticleCard>(x => x.Title, x => x.Views).GetAsync();
        var names = Client.Query<Product>().Fields<ProductName>(x => x.Name);
        // The raw field renders after the named fields, as the assertion on its items block shows.
        var raw = Client.Query("Product").AddRawField("_metadata { key }").Fields("Name", "Price");

        Assert.Equal([("Garden news", 120), ("Harbour news", 75)], cards.Items.Select(a => (a.Title, a.Views)));
        Assert.Equal(["Oak chair", "Steel lamp", "Pine table"], (await names.GetAsync()).Items.Select(p => p.Name));
        Assert.Contains("items { Name }", Flat(names.ToGraphQL()));
        Assert.Contains("items { Name Price _metadata { key } }", Flat(raw.ToGraphQL()));
        Assert.Equal(3, (await raw.GetAsync()).Items.Count());
    }

    /// <summary>
    /// Dotted paths under _metadata merge into one block at the first one's place. With no fields,
    /// the default selection is kept and the raw field follows it. A blank raw field adds nothing.
    /// </summary>
    [Theory]
    [InlineData(new[] { "_metadata.key", "Name", "_metadata.locale" }, "", "items { _metadata { key locale } Name }")]
    [InlineData(new string[0], "Brand", "items { _id _metadata { key version locale } Brand }")]
    [InlineData(new[] { "Name" }, " ", "items { Name }")]
    public void Fields_NestedPathsMergeAndRawFieldsAppend(string[] fields, string raw, string items)
    {
        var query = Client.Query("Product").AddRawField(raw);
        // The empty row skips Fields so that the default selection is what gets rendered.
        var graphQl = fields.Length > 0 ? query.Fields(fields).ToGraphQL() : query.ToGraphQL();

        Assert.Contains(items, Flat(graphQl));
    }

    [Fact]
    public void Fields_ContentTypeAsProjection_IsRefused()
    {
        // A content type cannot be used as its own projection target.
        Assert.Throws<InvalidOperationException>(() => Client.QueryContent<ArticlePage>().Fields<ArticlePage>("Title"));
    }

    // Render only
    [Fact]
    public void Render_EachKindOfQuery_WithoutCallingTheService()
    {
        // Each rendering is compared whole. The operation is named type plus Query, where precedes
        // limit, and a ContentGuid filter becomes an eq on _metadata key, written as 32 hex digits
        // without dashes.
        Assert.Equal("query ProductQuery { Product (where: {Brand: { eq: \"Lumo\" }}, limit: 5) { items { Name } }}",
            Flat(Client.Query("Product").Where("Brand", "Lumo").Limit(5).Fields("Name").ToGraphQL()));
        Assert.Equal("query ProductQuery { Product (where: {Stock: { gt: 1 }}) { items { _id _metadata { key version locale } } }}",
            Flat(Client.Query<Product>().Where(x => x.Stock > 1).ToGraphQL()));
        Assert.Equal("query ProductQuery { Product { items { Name } }}",
            Flat(Client.Query<Product>().Fields<ProductName>("Name").ToGraphQL()));
        Assert.Equal("query ArticlePageQuery { ArticlePage (where: {_metadata: { key: { eq: \"0a000000000000000000000000000002\" } }}) { items { _id _metadata { key version locale } } }}",
            Flat(Client.QueryContent<ArticlePage>().Where(x => x.ContentGuid, Guid.Parse("0a000000-0000-0000-0000-000000000002")).ToGraphQL()));
        // The log stays empty, so ToGraphQL never sends a request.
        Assert.Empty(_host.Log.Messages);
    }

    /// <summary>
    /// Title carries [Searchable] and so allows text filters such as Contains; Category has none
    /// and is refused for them.
    /// </summary>
    public class ArticlePage : PageData
    {
        [Searchable]
        public string Title { get; set; } = "";

        public string Category { get; set; } = "";

        public int Views { get; set; }
    }

    public class ArticleCard
    {
        public string Title { get; set; } = "";

        public int Views { get; set; }
    }

    /// <summary>
    /// The class name is used as the queried type, giving operations named ProductQuery.
    /// </summary>
    public class Product
    {
        public string Name { get; set; } = "";

        public string Brand { get; set; } = "";

        public double Price { get; set; }

        public int Stock { get; set; }

        public bool InStock { get; set; }

        public DateTime Released { get; set; }

        public List<string> Tags { get; set; } = [];
    }

    /// <summary>
    /// Holds only Name; it serves both as a Fields target and as the conversion target of
    /// GetAsync&lt;Product, ProductName&gt;.
    /// </summary>
    public class ProductName
    {
        public string Name { get; set; } = "";
    }
}
