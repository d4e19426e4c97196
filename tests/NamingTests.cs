// Query naming, run as a site would on tests/Data/AuthArticles.json: the operation name
// and the X-Query-Name header the stand-in service receives.
using Xunit;
using static Dalnonix.Graph.Cms.Query.Tests.AuthTests;

namespace Dalnonix.Graph.Cms.Query.Tests;

/// <summary>
/// Checks WithName through the typed, untyped and content entry points, reading the requests
/// recorded by the host that AuthTests.Host builds. The name is sent unchanged in an X-Query-Name
/// header after SingleKey, while the GraphQL operation name is reduced to an identifier. With no
/// name, the operation is named after the type plus Query and no header is added.
/// </summary>
public class NamingTests
{
    [Theory]
    [InlineData("typed")]
    [InlineData("untyped")]
    [InlineData("content")]
    public async Task WithName_SetsOperationNameAndHeader(string entry)
    {
        using var host = Host();

        var count = entry switch
        {
            "typed" => (await host.Client.Query<Article>().WithName("news list").GetAsync()).Items.Count(),
            "untyped" => (await host.Client.Query("Article").WithName("news list").Fields("Name").GetAsync()).Items.Count(),
            _ => (await host.Client.QueryContent<AuthTests.ArticlePage>().WithName("news list").GetAsContentAsync()).Count()
        };

        // The content entry finds no items in this data while the other two find three, and each
        // form still records exactly one request.
        Assert.Equal(entry == "content" ? 0 : 3, count);
        Assert.StartsWith($"{SingleKey}, X-Query-Name: news list\nquery news_list {{", Assert.Single(Requests(host)));
    }

    /// <summary>
    /// Worked rows: 9 lives! turns its space and ! into underscores and gains a leading underscore
    /// before the digit. --x drops its leading dashes. !! leaves nothing usable and falls back to
    /// Query.
    /// </summary>
    [Theory]
    [InlineData(null, "ArticleQuery")]
    [InlineData("9 lives!", "_9_lives_")]
    [InlineData("--x", "x")]
    [InlineData("!!", "Query")]
    public async Task OperationName_IsSanitized_HeaderKeepsTheName(string? name, string operation)
    {
        using var host = Host();
        var query = host.Client.Query<Article>();
        if (name != null)
        {
            // The return value of WithName is dropped, so the name must stay on query itself for
            // the request to carry it.
            query.WithName(name);
        }

        await query.GetAsync();

        var header = name == null ? "" : $", X-Query-Name: {name}";
        Assert.StartsWith($"{SingleKey}{header}\nquery {operation} {{", Assert.Single(Requests(host)));
    }

    [Fact]
    public void WithName_Blank_Throws()
    {
        using var host = Host();

        Assert.Throws<ArgumentException>(() => host.Client.Query("Article").WithName(" "));
    }
}
