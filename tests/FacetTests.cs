// Facets: typed and untyped facets through the start and the Graph stand-in, which counts
// the values of facet-order-paging.json; FacetResult carries each facet's request metadata.
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Implementation;
using EPiServer.DataAbstraction;
using EPiServer.DataAnnotations;
using Xunit;

namespace Dalnonix.Graph.Cms.Query.Tests;

public class FacetTests
{
    [Fact]
    public async Task TypedFacets_CountValuesRangesDaysAndSelection_WithTheirRequestMetadata()
    {
        using var host = new TestHost("facet-order-paging.json");
        var query = host.Client.Query<Product>();
        query.Facet(p => p.Category, filters: ["Kitchen"])
            .Facet(p => p.Price, ranges: [new RangeFacetInput<double> { To = 50 }, new RangeFacetInput<double> { From = 50 }])
            .Facet(p => p.Released, FacetDateTimeUnit.DAY)
            .FacetSelected(p => p.InStock, true)
            .Facet(p => p.Brand.Country, limit: 2);

        var result = await query.GetAsync();

        Assert.Equal(["Kettle", "Pan"], result.Items.Select(p => p.Name));
        Assert.Equal(
            "Category[Kitchen]: Kitchen=2, Living=2 | Price: *-50=1, 50-*=1 | " +
            "Released: 2024-03-01T00:00:00Z=1, 2024-03-05T00:00:00Z=1 | InStock[true]!: true=2, false=1 | " +
            "Brand.Country/2: DE=1, SE=1",
            Describe(result.Facets));
        Assert.Equal(["DE", "SE"], result.Facets!.GetFacet(p => p.Brand.Country).Select(v => v.Name));
    }

    [Fact]
    public async Task UntypedFacets_NumberFiltersValueOrderHoursAndTheObsoleteBooleanFacet()
    {
        using var host = new TestHost("facet-order-paging.json");
        var query = host.Client.Query("Product");
        query.Facet("Tags", default(string[]), 2, orderType: OrderType.VALUE, direction: OrderDirection.Descending)
            .Facet("Price", filters: new[] { 25.5, 120 }, limit: 2)
#pragma warning disable CS0618 // the obsolete overload maps false to no filter
            .Facet("InStock", false)
#pragma warning restore CS0618
            .Facet("Released", FacetDateTimeUnit.HOUR, 12);

        var result = await query.Fields("Name").GetAsync();

        Assert.Equal(["Toaster", "Lamp"], result.Items.Select(p => p.GetProperty("Name").GetString()));
        Assert.Equal(
            "Tags/2: steel=1, electric=2 | Price[25.5,120]/2: 25.5=1, 40=1 | InStock: false=1, true=1 | " +
            "Released: 2024-03-01T12:00:00Z=1, 2024-03-02T00:00:00Z=1",
            Describe(result.Facets));
    }

    [Theory]
    [InlineData(true, "Kettle,Lamp,Rug,Pan", "InStock[true]!: true=4, false=1")]
    [InlineData(false, "Toaster", "InStock[false]: true=4, false=1")]
    [InlineData(null, "Kettle,Toaster,Lamp,Rug,Pan", "InStock: true=4, false=1")]
    public async Task FacetSelected_FiltersOnTheChosenValueOnly(bool? selected, string items, string facet)
    {
        using var host = new TestHost("facet-order-paging.json");
        var query = host.Client.Query("Product");
        query.FacetSelected("InStock", selected);

        var result = await query.Fields("Name").GetAsync();

        Assert.Equal(items, string.Join(",", result.Items.Select(p => p.GetProperty("Name").GetString())));
        Assert.Equal(facet, Describe(result.Facets));
    }

    [Fact]
    public async Task EnumAndListFacets_FilterByNumberAndCountEachListValue()
    {
        using var host = new TestHost("facet-order-paging.json");
        var query = host.Client.Query<Product>();
        query.Facet(p => p.Kind, filters: [Kind.Big]).Facet(p => p.Tags);

        var result = await query.GetAsync();

        Assert.Equal(["Lamp", "Rug"], result.Items.Select(p => p.Name));
        Assert.Equal("Kind[1]: 0=3, 1=2 | Tags: brass=1, electric=1, wool=1", Describe(result.Facets));
        Assert.Equal(2, result.Facets!.GetFacet(p => p.Kind).Single(v => v.Name == "1").Count);
    }

    [Theory]
    [InlineData("Name", null, true)]
    [InlineData("Name", IndexingType.Queryable, false)]
    [InlineData("Category", IndexingType.Disabled, true)]
    public void Facet_OnAFieldThatIsNotQueryableOrSearchable_IsRefused(string field, IndexingType? configured, bool refused)
    {
        using var host = new TestHost("facet-order-paging.json", options =>
        {
            var type = options.ConfigureType<Product>();
            if (configured is { } indexing)
            {
                _ = field == "Name" ? type.ConfigureField(p => p.Name, "Name", indexing) : type.ConfigureField(p => p.Category, "Category", indexing);
            }
        });
        var query = host.Client.Query<Product>();

        var error = Record.Exception(() => query.Facet(field == "Name" ? p => p.Name : p => p.Category));

        Assert.Equal(refused, error is InvalidFacetFieldException { PropertyName: var name } && name == field);
        Assert.Equal(!refused, query.ToGraphQL().Contains("facets"));
    }

    internal static string Describe<T>(FacetResult<T>? facets) => string.Join(" | ", facets!.Items.Select(f =>
        $"{f.FieldName}{(f.HasFilter ? $"[{string.Join(",", f.Filters)}]" : "")}{(f.Selected ? "!" : "")}" +
        $"{(f.Limit is { } limit ? $"/{limit}" : "")}: {string.Join(", ", f.Values.Select(v => $"{v.Name}={v.Count}"))}"));

    public enum Kind { Small, Big }

    public sealed class Product
    {
        public string Name { get; set; } = "";
        [IndexingType(IndexingType.Queryable)] public string Category { get; set; } = "";
        [IndexingType(IndexingType.Queryable)] public List<string> Tags { get; set; } = [];
        [IndexingType(IndexingType.Queryable)] public double? Price { get; set; }
        public int Stock { get; set; }
        [IndexingType(IndexingType.Queryable)] public Kind Kind { get; set; }
        [IndexingType(IndexingType.Queryable)] public bool InStock { get; set; }
        [IndexingType(IndexingType.Queryable)] public DateTime? Released { get; set; }
        public Brand Brand { get; set; } = new();
    }

    public sealed class Brand
    {
        [IndexingType(IndexingType.Queryable)] public string Country { get; set; } = "";
        public string Name { get; set; } = "";
    }
}
