// Paging: Skip, Limit, IncludeTotal, the untyped cursor and GetAsyncEnumerable, read
// through the Graph stand-in, which pages facet-order-paging.json and hands out cursors.
using System.Text.Json;
using Dalnonix.Graph.Cms.Query.Abstractions;
using Xunit;
using Product = Dalnonix.Graph.Cms.Query.Tests.FacetTests.Product;

namespace Dalnonix.Graph.Cms.Query.Tests;

/// <summary>
/// Checks paging over the five Product records: Skip and Limit with the total, cursor paging by
/// hand and through GetAsyncEnumerable, and the range checks on limits and page sizes. With two
/// items per page, five items take three requests, and the last reply carries an empty cursor.
/// Every out-of-range value must be refused before any request is logged.
/// </summary>
public class PagingTests
{
    /// <summary>
    /// The five names in the data's own order, which every full read is expected to reproduce.
    /// </summary>
    private static readonly string[] All = ["Kettle", "Toaster", "Lamp", "Rug", "Pan"];

    [Fact]
    public async Task SkipLimitIncludeTotal_ReturnsThatPageAndTheTotal()
    {
        using var host = new TestHost("facet-order-paging.json");

        var result = await host.Client.Query<Product>().Skip(1).Limit(2).IncludeTotal().GetAsync();

        Assert.Equal(["Toaster", "Lamp"], result.Items.Select(p => p.Name));
        Assert.Equal(5, result.Total);
    }

    [Fact]
    public async Task UntypedSetCursor_ReadsPageAfterPageUntilTheCursorIsEmpty()
    {
        using var host = new TestHost("facet-order-paging.json");
        var query = host.Client.Query("Product");
        // The loop sets each cursor on query but reads through page, so the test expects the
        // builder calls to return the query they were called on. SetCursor(null!) starts with no
        // cursor.
        var page = query.Limit(2).SetCursor(null!).Fields("Name");
        var names = new List<string?>();
        var cursors = new List<string?>();

        do
        {
            var result = await page.GetAsync();
            names.AddRange(result.Items.Select(p => p.GetProperty("Name").GetString()));
            cursors.Add(result.Cursor);
            query.SetCursor(result.Cursor!);
        }
        while (cursors[^1] is { Length: > 0 } && cursors.Count < 5);

        Assert.Equal(All, names);
        // Pages of 2, 2 and 1 give three replies: the first two carry a cursor and the last does
        // not.
        Assert.Equal(3, cursors.Count);
        Assert.Equal(2, cursors.Count(c => c is { Length: > 0 }));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task GetAsyncEnumerable_ReadsEveryItemAcrossPagesThroughTheCursor(bool typed)
    {
        using var host = new TestHost("facet-order-paging.json");
        var items = typed
            ? host.Client.Query<Product>().GetAsyncEnumerable<Product, Product>(2).Select(p => p.Name)
            : host.Client.Query("Product").GetAsyncEnumerable(2).Select(p => p.GetProperty("Name").GetString()!);

        Assert.Equal(All, await items.ToListAsync());
        // Five items at page size 2 need three requests, each one logged.
        Assert.Equal(3, host.Log.Messages.Count(m => m.StartsWith("GraphQL request")));
    }

    /// <summary>
    /// Limit above 100 and a negative Skip fail on their own arguments. Limit 100 with Skip 9901
    /// fails only as a pair, reported out of range on limit.
    /// </summary>
    [Theory]
    [InlineData("Limit(101)", typeof(ArgumentException), "limit")]
    [InlineData("Skip(-1)", typeof(ArgumentException), "skip")]
    [InlineData("Limit(100).Skip(9901)", typeof(ArgumentOutOfRangeException), "limit")]
    [InlineData("untyped Limit(101)", typeof(ArgumentException), "count")]
    [InlineData("pageSize 0", typeof(ArgumentException), "pageSize")]
    [InlineData("pageSize 101", typeof(ArgumentException), "pageSize")]
    public async Task PageSizesAndLimitsOutOfRange_AreRefusedBeforeAnyRequest(string call, Type expected, string parameter)
    {
        using var host = new TestHost("facet-order-paging.json");
        var typed = host.Client.Query<Product>();

        var error = await Record.ExceptionAsync(async () =>
        {
            switch (call)
            {
                case "Limit(101)": typed.Limit(101); break;
                case "Skip(-1)": typed.Skip(-1); break;
                case "Limit(100).Skip(9901)": typed.Limit(100).Skip(9901); break;
                case "untyped Limit(101)": host.Client.Query("Product").Limit(101); break;
                // call[9..] cuts off the leading "pageSize ", leaving 0 or 101. ToListAsync drives
                // the enumeration so that any check inside it runs.
                default: await typed.GetAsyncEnumerable<Product, Product>(int.Parse(call[9..])).ToListAsync(); break;
            }
        });

        Assert.IsType(expected, error);
        // ArgumentOutOfRangeException derives from ArgumentException, so one cast reads ParamName
        // in every row.
        Assert.Equal(parameter, ((ArgumentException)error).ParamName);
        Assert.Empty(host.Log.Messages);
    }
}
