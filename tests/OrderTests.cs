// Ordering: OrderBy and ThenBy by selector and by name, on nested paths; the Graph stand-in
// sorts facet-order-paging.json by the orderBy it receives.
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Implementation;
using EPiServer.DataAbstraction;
using Xunit;
using Product = Dalnonix.Graph.Cms.Query.Tests.FacetTests.Product;

namespace Dalnonix.Graph.Cms.Query.Tests;

/// <summary>
/// Checks ordering of the Product items in facet-order-paging.json, both with typed selectors and
/// with dotted field names, including nested Brand paths. The OrderByName helper turns a comma list
/// such as Category-,Name+ into one OrderBy followed by ThenBy calls. The last character of each
/// key gives its direction. Failing cases expect the error before any request, which the empty log
/// shows.
/// </summary>
public class OrderTests
{
    [Fact]
    public async Task TypedOrderByNestedPathThenBy_ReturnsItemsInThatOrder()
    {
        using var host = new TestHost("facet-order-paging.json");

        var result = await host.Client.Query<Product>()
            .OrderBy(p => p.Brand.Country, OrderDirection.Ascending)
            .ThenBy(p => p.Price, OrderDirection.Descending)
            .GetAsync();

        // Country ascending comes first, and Price descending only breaks ties within a country,
        // so the result differs from the data order Kettle, Toaster, Lamp, Rug, Pan.
        Assert.Equal(["Pan", "Toaster", "Rug", "Lamp", "Kettle"], result.Items.Select(p => p.Name));
    }

    // "+" ascending, "-" descending; nested paths merge only with the one just before them, so the
    // sort keys keep the order they were given in.
    [Theory]
    [InlineData("Category-,Name+", "Lamp,Rug,Kettle,Pan,Toaster")]
    [InlineData("Brand.Country+,Brand.Name-", "Toaster,Pan,Rug,Kettle,Lamp")]
    [InlineData("Brand.Country+,InStock+,Brand.Name+", "Toaster,Pan,Rug,Lamp,Kettle")]
    public async Task UntypedOrderByNameThenBy_SortsByEachKeyInTurn(string keys, string expected)
    {
        using var host = new TestHost("facet-order-paging.json");

        var result = await OrderByName(host.Client.Query("Product"), keys).Fields("Name").GetAsync();

        Assert.Equal(expected, string.Join(",", result.Items.Select(p => p.GetProperty("Name").GetString())));
    }

    /// <summary>
    /// A field may not be both a sort key and the parent of another sort key, whichever is given
    /// first; a blank name is an argument error.
    /// </summary>
    [Theory]
    [InlineData("Brand+,Brand.Country+", typeof(InvalidOperationException))]
    [InlineData("Brand.Country+,Brand+", typeof(InvalidOperationException))]
    [InlineData(" +", typeof(ArgumentException))]
    public async Task OrderBy_FieldBothLeafAndParentOrBlank_Throws(string keys, Type expected)
    {
        using var host = new TestHost("facet-order-paging.json");

        var error = await Record.ExceptionAsync(() => OrderByName(host.Client.Query("Product"), keys).GetAsync());

        Assert.IsType(expected, error);
        Assert.Empty(host.Log.Messages);
    }

    [Fact]
    public void OrderBy_OnADisabledField_IsRefused()
    {
        using var host = new TestHost("facet-order-paging.json",
            options => options.ConfigureType<Product>().ConfigureField(p => p.Stock, "Stock", IndexingType.Disabled));

        // ConfigureField marks Stock as Disabled for indexing, and OrderBy refuses it as soon as
        // it is called, not at GetAsync.
        Assert.Throws<NotSupportedException>(() => host.Client.Query<Product>().OrderBy(p => p.Stock, OrderDirection.Ascending));
    }

    /// <summary>
    /// Worked: Brand.Country+,Brand.Name- becomes OrderBy("Brand.Country", Ascending), then
    /// Aggregate adds ThenBy("Brand.Name", Descending). A key of space-plus reaches OrderBy as a
    /// single space.
    /// </summary>
    private static IOrderedQuery OrderByName(IQuery query, string keys) => keys.Split(',').Skip(1).Aggregate(
        query.OrderBy(keys.Split(',')[0][..^1], Direction(keys.Split(',')[0])),
        (ordered, key) => ordered.ThenBy(key[..^1], Direction(key)));

    /// <summary>
    /// Only a trailing minus means descending; any other last character, plus included, gives
    /// ascending.
    /// </summary>
    private static OrderDirection Direction(string key) => key[^1] == '-' ? OrderDirection.Descending : OrderDirection.Ascending;
}
