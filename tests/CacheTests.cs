// Result caching through the start's DefaultGraphResultCache, run as a site would on
// tests/Data/AuthArticles.json: how many queries reach the stand-in service.
using Dalnonix.Graph.Cms.Query.Abstractions;
using Xunit;
using static Dalnonix.Graph.Cms.Query.Tests.AuthTests;

namespace Dalnonix.Graph.Cms.Query.Tests;

public class CacheTests
{
    [Theory]
    [InlineData("typed")]
    [InlineData("untyped")]
    public async Task SecondIdenticalQuery_IsAnsweredFromTheCache(string entry)
    {
        using var host = Host();

        for (var i = 0; i < 2; i++)
        {
            var names = entry == "typed"
                ? (await host.Client.Query<Article>().Where(a => a.Name, "Old notice").GetAsync()).Items.Select(a => a.Name)
                : (await host.Client.Query("Article").Where("Name", "Old notice").Fields("Name").GetAsync()).Items.Select(a => a.GetProperty("Name").GetString());
            Assert.Equal(["Old notice"], names);
        }

        Assert.Single(Requests(host));
    }

    [Theory]
    [InlineData("default", "without cache", 2)]
    [InlineData("without cache", "default", 2)]
    [InlineData("options after without cache", "default", 1)]
    [InlineData("sliding", "sliding", 1)]
    [InlineData("suffix a", "suffix b", 2)]
    [InlineData("bob", "carl", 2)]
    [InlineData("default", "bob", 2)]
    public async Task CacheChoice_DecidesWhichQueriesShareAnEntry(string first, string second, int requests)
    {
        using var host = Host();

        foreach (var choice in new[] { first, second })
        {
            var query = host.Client.Query<Article>();
            _ = choice switch
            {
                "without cache" => query.WithoutCache(),
                "options after without cache" => query.WithoutCache().WithCacheOptions(_ => { }),
                "sliding" => query.WithCacheOptions(o => o.SlidingExpiration = TimeSpan.FromMinutes(1)),
                "suffix a" or "suffix b" => query.WithCacheOptions(o => o.CacheKeySuffix = choice),
                "bob" or "carl" => query.AsUser(choice),
                _ => query
            };
            Assert.Equal(3, (await query.GetAsync()).Items.Count());
        }

        Assert.Equal(requests, Requests(host).Count);
    }

    [Fact]
    public async Task BothExpirations_ThrowAndCacheNothing()
    {
        using var host = Host();

        await Assert.ThrowsAsync<ArgumentException>(() => host.Client.Query<Article>()
            .WithCacheOptions(o => { o.AbsoluteExpiration = TimeSpan.FromMinutes(1); o.SlidingExpiration = TimeSpan.FromMinutes(1); })
            .GetAsync());
        await host.Client.Query<Article>().GetAsync();

        Assert.Equal(2, Requests(host).Count);
    }
}
