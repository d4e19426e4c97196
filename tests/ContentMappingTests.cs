// Hits mapped to CMS content through IPermanentLinkMapper and IContentLoader, on
// tests/Data/content.json; also the content types and store items used by JoinTests and LocaleTests.
using System.Globalization;
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Implementation;
using EPiServer.Core;
using Xunit;

namespace Dalnonix.Graph.Cms.Query.Tests;

public class ContentMappingTests
{
    [Fact]
    public async Task GetAsContentAsync_LoadsEachHitAtTheHighestVersionInHitOrder_DroppingWhatTheStoreLacks()
    {
        using var host = ContentSite.Create();

        var result = await host.Client.QueryContent<ArticlePage>().GetAsContentAsync();

        // Alpha v3 and v5 both give A5; Gone and Misc (unknown key), Draft (no integer version) and
        // Deleted (version 9 not stored) are dropped.
        Assert.Equal(["A5", "B1", "A5"], result.Select(p => p.Name));
        Assert.Contains(host.Log.Messages, m => m.StartsWith("GraphQL request") && m.Contains("items { _id _metadata { key version locale } }"));
    }

    [Fact]
    public async Task GetAsContentAsync_WithIncludeDeleted_LoadsAMissingVersionWithoutItsVersion()
    {
        using var host = ContentSite.Create();

        var result = await host.Client.QueryContent<ArticlePage>().WithAuth(o => o.IncludeDeleted = true).GetAsContentAsync();

        Assert.Equal(["A5", "B1", "A5", "O1"], result.Select(p => p.Name));
    }

    [Fact]
    public async Task GetAsContentAsync_CarriesTheTrackUrlOfTheHighestVersionHit()
    {
        using var host = ContentSite.Create();

        var result = await host.Client.QueryContent<ArticlePage>().SearchFor("Alpha")
            .OrderBy(x => x.Title, OrderDirection.Ascending).Track().GetAsContentAsync();

        Assert.Equal(["A5", "A5"], result.Select(p => p.Name));
        Assert.Equal("https://t.example/a5", result.TrackUrls[result.First()]);
    }

    [Fact]
    public async Task GetAsContentAsyncEnumerable_LoadsEveryVersionOfEachPage()
    {
        using var host = ContentSite.Create();

        var names = new List<string>();
        await foreach (var page in host.Client.QueryContent<ArticlePage>().GetAsContentAsyncEnumerable(2))
        {
            names.Add(page.Name);
        }

        Assert.Equal(["A3", "B1", "A5"], names);
        Assert.Equal(4, host.Log.Messages.Count(m => m.StartsWith("GraphQL request") && m.Contains("limit: 2")));
    }

    [Fact]
    public async Task GetAsContentAsyncEnumerable_WithPageSizeOverOneHundred_Throws()
    {
        using var host = ContentSite.Create();

        var error = await Assert.ThrowsAsync<ArgumentException>(async () =>
        {
            await foreach (var _ in host.Client.QueryContent<ArticlePage>().GetAsContentAsyncEnumerable(101))
            {
            }
        });

        Assert.Equal("pageSize", error.ParamName);
    }
}

public class ArticlePage : PageData
{
    public string? Title { get; set; }

    public string? Section { get; set; }
}

public class AuthorPage : PageData
{
}

public class NewsPage : PageData
{
}

internal static class ContentSite
{
    public static TestHost Create()
    {
        var host = new TestHost("content.json", options =>
        {
            options.ConfigureType<ArticlePage>().ObjectGraphName("Article");
            options.ConfigureType<AuthorPage>().ObjectGraphName("Author");
            options.ConfigureType<NewsPage>().ObjectGraphName("News");
        });
        Add<ArticlePage>(host, "A3", "a1", 1, 3, "en");
        Add<ArticlePage>(host, "A5", "a1", 1, 5, "en");
        Add<ArticlePage>(host, "B1", "b2", 2, 1, "sv");
        Add<ArticlePage>(host, "F1", "f6", 6, 1, "en");
        Add<ArticlePage>(host, "O1", "0e", 5, 1, "en");
        Add<AuthorPage>(host, "Ann", "d4", 4, 2, "en");
        Add<NewsPage>(host, "English", "71", 71, 1, "en");
        Add<NewsPage>(host, "Swedish", "72", 72, 1, "sv");
        Add<NewsPage>(host, "American", "73", 73, 1, "en-US");
        Add<NewsPage>(host, "Neutral", "74", 74, 1, "");
        return host;
    }

    private static void Add<T>(TestHost host, string name, string key, int id, int version, string language)
        where T : PageData, new() =>
        host.Store.Add(new T
        {
            Name = name,
            ContentGuid = Guid.Parse(string.Concat(Enumerable.Repeat(key, 16))),
            ContentLink = new ContentReference(id, version),
            Language = CultureInfo.GetCultureInfo(language)
        });
}
