// Field configuration through the start's options: the default mappings, ConfigureField and
// ObjectGraphName, inheritance, [IndexingType]/[Searchable] and computed fields from the host's
// IGraphConventionsProvider, on tests/Data/fieldconfiguration.json.
using Dalnonix.Graph.Cms.Query.Configuration;
using Dalnonix.Graph.Cms.Query.Implementation;
using Dalnonix.Graph.Core.Configuration;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.DataAnnotations;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Dalnonix.Graph.Cms.Query.Tests;

public class FieldConfigurationTests
{
    // The conventions parser keeps its first parse for the process, so every host shares these.
    private static readonly GraphConventionsProvider Conventions = new GraphConventionsProvider()
        .Add<Product>(x => x.Label(), IndexingType.Queryable)
        .Add<Product>(x => x.Maker(), IndexingType.Queryable);

    private static void ConfigureProduct(GraphContentClientOptions options) => options.ConfigureType<Product>()
        .ObjectGraphName("Item")
        .ConfigureField(x => x.Title, "heading", IndexingType.Queryable)
        .ConfigureField(x => x.Price, "cost.amount", IndexingType.Queryable);

    private static TestHost ProductHost(Action<GraphContentClientOptions>? more = null) => new("fieldconfiguration.json",
        options => { ConfigureProduct(options); more?.Invoke(options); },
        services => services.AddSingleton<IGraphConventionsProvider>(Conventions));

    private string LastQuery(TestHost host) => host.Log.Messages.Last(m => m.Contains("query "));

    [Fact]
    public async Task DefaultMappings_PageNameAndChanged_RenderAsMetadataAndReadBack()
    {
        using var host = new TestHost("fieldconfiguration.json");

        var result = await host.Client.Query<ArticlePage>()
            .Where(x => x.Changed > new DateTime(2024, 6, 1))
            .OrderBy(x => x.Name, OrderDirection.Ascending)
            .GetAsync();

        Assert.Contains("ArticlePage  (where: {_metadata: { lastModified: { gt: \"2024-06-01T00:00:00.000Z\" } }}, orderBy: { _metadata: { displayName: ASC } })", LastQuery(host));
        var item = Assert.Single(result.Items);
        Assert.Equal(("Autumn news", new DateTime(2024, 9, 1, 10, 0, 0, DateTimeKind.Utc), "en-US"), (item.Name, item.Changed.ToUniversalTime(), item.Language.Name));
    }

    [Fact]
    public async Task ConfigureFieldAndObjectGraphName_RenameFieldsAndObject_AndReadTheReply()
    {
        using var host = ProductHost();

        var result = await host.Client.Query<Product>().Where(x => x.Price > 40).GetAsync();

        Assert.Contains("Item  (where: {cost: { amount: { gt: 40 } }})", LastQuery(host));
        Assert.Equal([("Toaster", 45m)], result.Items.Select(p => (p.Title, p.Price)));
    }

    [Fact]
    public async Task ConfigureTypeTwice_EditsOneConfiguration_AndTheLastMappingOfAPathWins()
    {
        using var host = new TestHost("fieldconfiguration.json", options =>
        {
            options.ConfigureType<Product>().ConfigureField(x => x.Title, "title", IndexingType.Disabled);
            ConfigureProduct(options);
        });

        var result = await host.Client.Query<Product>().Where(x => x.Title, "Kettle").GetAsync();

        Assert.Contains("Item  (where: {heading: { eq: \"Kettle\" }})", LastQuery(host));
        Assert.Equal(["Kettle"], result.Items.Select(p => p.Title));
    }

    [Fact]
    public async Task Inheritance_ConfiguredDerivedType_TakesBaseMappingsPastAnUnconfiguredLevel_OwnMappingsWin()
    {
        using var host = ProductHost(options => options.ConfigureType<Widget>().ObjectGraphName("Gadget")
            .ConfigureField(x => x.Title, "model", IndexingType.Queryable)
            .ConfigureField(x => x.Origin!.Country, "Brand"));

        var result = await host.Client.Query<Widget>().Where(x => x.Price > 400).GetAsync();

        Assert.Contains("Gadget  (where: {cost: { amount: { gt: 400 } }})", LastQuery(host));
        Assert.Equal([("Phone 2", 500m, "Bolt")], result.Items.Select(w => (w.Title, w.Price, w.Origin?.Country)));
    }

    [Fact]
    public async Task Inheritance_UnconfiguredDerivedType_UsesTheBaseConfiguration()
    {
        using var host = ProductHost();

        var result = await host.Client.Query<Gadget>().Where(x => x.Title, "Kettle").GetAsync();

        Assert.Contains("Item  (where: {heading: { eq: \"Kettle\" }})", LastQuery(host));
        Assert.Equal([(typeof(Gadget), 30m)], result.Items.Select(g => (g.GetType(), g.Price)));
    }

    [Fact]
    public async Task IndexingAttributes_SearchableFieldTakesContains_QueryableFieldTakesFacet()
    {
        using var host = ProductHost();

        var result = await host.Client.Query<Product>().Where(x => x.Body!.Contains("kettle")).Facet(x => x.Brand).Fields<Product>("heading").GetAsync();

        Assert.Contains("where: {Body: { contains: \"kettle\" }}", LastQuery(host));
        Assert.Equal(["Kettle"], result.Items.Select(p => p.Title));
        Assert.Equal(["Acme"], result.Facets!.Items.Single().Values.Select(v => v.Name));
    }

    [Fact]
    public async Task ComputedFields_RenderUnderTheirComputedNames()
    {
        using var host = ProductHost();

        var result = await host.Client.Query<Product>().Where(x => x.Maker().Country == "NO").Facet(x => x.Label()).Fields<Product>("heading").GetAsync();

        var query = LastQuery(host);
        Assert.Contains("where: {Maker: { Country: { eq: \"NO\" } }}", query);
        Assert.Contains("facets { Label { name count }  }", query);
        Assert.Equal(["Toaster"], result.Items.Select(p => p.Title));
    }

    // The checked mistakes: each is refused before anything is sent.
    [Theory]
    [InlineData("page ContentLink", "NotSupportedException", "Use 'ContentGuid' instead")]
    [InlineData("Disabled filter", "NotSupportedException", "Property 'Secret' (mapped to 'Secret') on type 'Product' cannot be used in WHERE clause. This field has IndexingType.Disabled")]
    [InlineData("Default filter", "NotSupportedException", "IndexingType.Default does not support filtering")]
    [InlineData("configured Disabled order", "NotSupportedException", "Property 'Title' (mapped to 'heading') on type 'Widget' cannot be used in ORDER BY clause")]
    [InlineData("Default facet", "InvalidFacetFieldException", "Property 'Note' on type 'Product' is not facetable")]
    [InlineData("Queryable contains", "InvalidSearchFieldException", "Property 'Brand' on type 'Product' cannot be used with Contains()")]
    [InlineData("computed unregistered", "NotSupportedException", "Computed field 'Hidden' on type 'Product' is not registered")]
    [InlineData("computed Queryable contains", "InvalidSearchFieldException", "Computed field 'Label' on type 'Product' cannot be used with Contains()")]
    [InlineData("computed Default sub-field filter", "NotSupportedException", "Property 'Maker.Street' (mapped to 'Maker.Street') on type 'Product' cannot be used in WHERE clause")]
    [InlineData("computed Default sub-field facet", "InvalidFacetFieldException", "Computed field 'Maker.Street' on type 'Product' cannot be used with Facet()")]
    public void UnindexedOrUnsupportedField_EndsInTheLibrarysException(string mistake, string exception, string message)
    {
        using var host = ProductHost(options => options.ConfigureType<Widget>().ConfigureField(x => x.Title, "heading", IndexingType.Disabled));
        var products = host.Client.Query<Product>();

        var error = Record.Exception(() => mistake switch
        {
            "page ContentLink" => host.Client.Query<ArticlePage>().Where(x => x.ContentLink, new ContentReference(5)),
            "Disabled filter" => products.Where(x => x.Secret, "a"),
            "Default filter" => products.Where(x => x.Note == "a"),
            "configured Disabled order" => host.Client.Query<Widget>().OrderBy(x => x.Title, OrderDirection.Ascending),
            "Default facet" => products.Facet(x => x.Note),
            "Queryable contains" => products.Where(x => x.Brand.Contains("a")),
            "computed unregistered" => products.Where(x => x.Hidden(), "a"),
            "computed Queryable contains" => products.Where(x => x.Label().Contains("a")),
            "computed Default sub-field filter" => products.Where(x => x.Maker().Street == "a"),
            _ => (object)products.Facet(x => x.Maker().Street),
        });

        Assert.Equal(exception, error?.GetType().Name);
        Assert.Contains(message, error!.Message);
        Assert.Empty(host.Log.Messages);
    }

    [Theory]
    [InlineData("blank field name")]
    [InlineData("blank object name")]
    [InlineData("selector not a member")]
    public void ConfigureTypeMistake_EndsInArgumentException(string mistake)
    {
        var builder = new GraphContentClientOptions().ConfigureType<Product>();

        Assert.Throws<ArgumentException>(() => mistake switch
        {
            "blank field name" => builder.ConfigureField(x => x.Title, " "),
            "blank object name" => builder.ObjectGraphName(""),
            _ => builder.ConfigureField(x => x, "product"),
        });
    }

    public class ArticlePage : PageData
    {
    }

    public class Product
    {
        public string? Title { get; set; }

        public decimal Price { get; set; }

        [IndexingType(IndexingType.Queryable)]
        public string Brand { get; set; } = "";

        [Searchable]
        public string? Body { get; set; }

        [IndexingType(IndexingType.Disabled)]
        public string? Secret { get; set; }

        [IndexingType(IndexingType.Default)]
        public string Note { get; set; } = "";
    }

    public class Gadget : Product
    {
    }

    public class Widget : Gadget
    {
        public Maker? Origin { get; set; }
    }

    public class Maker
    {
        [IndexingType(IndexingType.Queryable)]
        public string? Country { get; set; }

        public string Street { get; set; } = "";
    }
}

internal static class FieldConfigurationComputed
{
    public static string Label(this FieldConfigurationTests.Product product) => "";

    public static FieldConfigurationTests.Maker Maker(this FieldConfigurationTests.Product product) => new();

    public static string Hidden(this FieldConfigurationTests.Product product) => "";
}
