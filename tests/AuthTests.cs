// Auth and display filters, run as a site would on tests/Data/AuthArticles.json:
// the headers the stand-in service receives, the items it keeps and the CMS content loaded back.
using System.Globalization;
using System.Security.Claims;
using Dalnonix.Graph.Cms.Query.Abstractions;
using EPiServer.Core;
using Xunit;

namespace Dalnonix.Graph.Cms.Query.Tests;

public class AuthTests
{
    internal const string SingleKey = "Authorization: epi-single test-single-key";
    private const string Basic = "Authorization: Basic dGVzdC1hcHAta2V5OnRlc3Qtc2VjcmV0, cg-include-deleted: false, cg-include-expired: false";

    public class ArticlePage : PageData
    {
    }

    public class Article
    {
        public string Name { get; set; } = "";
    }

    internal static TestHost Host() => new("AuthArticles.json", options => options.ConfigureType<ArticlePage>().ObjectGraphName("Article"));

    /// <summary>The requests the stand-in service logged, each as its header line and query text.</summary>
    internal static List<string> Requests(TestHost host) => host.Log.Messages
        .Where(m => m.StartsWith("GraphQL request, headers: ")).Select(m => m["GraphQL request, headers: ".Length..]).ToList();

    private static List<string> Headers(TestHost host) => Requests(host).Select(r => r[..r.IndexOf('\n')]).ToList();

    private static ClaimsPrincipal User(string? name, params string[] roles) => new(new ClaimsIdentity(
        roles.Select(r => new Claim(ClaimTypes.Role, r)).Concat(name is null ? [] : [new Claim(ClaimTypes.Name, name)]),
        name is null ? null : "test"));

    /// <summary>The CMS holds the three articles; the third as the given version (the service indexed version 7).</summary>
    private static void AddContent(TestHost host, int thirdVersion)
    {
        string[] names = ["Spring news", "Draft plans", "Old notice"];
        int[] versions = [1, 4, thirdVersion];
        for (var i = 0; i < 3; i++)
        {
            host.Store.Add(new ArticlePage
            {
                Name = names[i], ContentGuid = Guid.Parse($"00000000-0000-0000-0000-0000000000a{i + 1}"),
                ContentLink = new ContentReference(i + 1, versions[i]), Language = CultureInfo.GetCultureInfo("en")
            });
        }
    }

    [Theory]
    [InlineData(true, "Spring news,Draft plans,Old notice")]
    [InlineData(false, "Spring news,Draft plans")]
    public async Task FullAccess_SendsBasicHeader_AndIncludeDeletedLoadsDeletedVersions(bool includeDeleted, string expected)
    {
        using var host = Host();
        AddContent(host, thirdVersion: 2);

        var result = await host.Client.QueryContent<ArticlePage>()
            .WithAuth(o => { o.AuthenticationMode = AuthenticationMode.FullAccess; o.IncludeDeleted = includeDeleted; })
            .GetAsContentAsync();

        Assert.Equal(expected, string.Join(",", result.Select(c => c.Name)));
        Assert.Equal([Basic.Replace("deleted: false", $"deleted: {includeDeleted.ToString().ToLowerInvariant()}")], Headers(host));
    }

    [Theory]
    [InlineData("none", SingleKey)]
    [InlineData("current", Basic + ", cg-username: ann, cg-roles: Editors")]
    [InlineData("current, anonymous", SingleKey)]
    [InlineData("current, no principal", SingleKey)]
    [InlineData("current after name", Basic + ", cg-username: ann, cg-roles: Editors")]
    [InlineData("principal", Basic + ", cg-username: bob, cg-roles: Web%20Admins")]
    [InlineData("principal, anonymous", Basic + ", cg-roles: Editors")]
    [InlineData("name and roles", Basic + ", cg-username: carl, cg-roles: A%2CB,C")]
    [InlineData("principal and option roles", Basic + ", cg-username: dee, cg-roles: A,B")]
    [InlineData("username over principal", Basic + ", cg-username: eve, cg-roles: R")]
    public async Task AuthChoice_DecidesTheHeadersTheServiceReceives(string choice, string expected)
    {
        using var host = Host();
        host.Principals.Principal = choice switch
        {
            "current, anonymous" => User(null),
            "current, no principal" => null,
            _ => User("ann", "Editors")
        };
        var query = host.Client.Query("Article");
        _ = choice switch
        {
            "none" => query,
            "current after name" => query.AsUser("bob", "X").AsCurrentUser(),
            "principal" => query.AsUser(User("bob", "Web Admins")),
            "principal, anonymous" => query.AsUser(User(null, "Editors")),
            "name and roles" => query.AsUser("carl", "A,B", " ", "C", "A,B"),
            "principal and option roles" => query.WithAuth(o =>
            {
                o.AuthenticationMode = AuthenticationMode.SpecificUser;
                o.Principal = User("dee", "A");
                o.Roles = ["A", "B", " "];
            }),
            "username over principal" => query.WithAuth(o => { o.AuthenticationMode = AuthenticationMode.CurrentUser; o.Username = "eve"; o.Roles = ["R"]; }),
            _ => query.AsCurrentUser()
        };

        await query.Fields("Name").GetAsync();

        Assert.Equal([expected], Headers(host));
    }

    [Fact]
    public void AsUser_WithBlankName_Throws()
    {
        using var host = Host();

        Assert.Throws<ArgumentException>(() => host.Client.QueryContent<ArticlePage>().AsUser(" "));
    }

    [Theory]
    [InlineData("typed")]
    [InlineData("untyped")]
    [InlineData("content")]
    public async Task WithDisplayFilters_RunsAsCurrentUserAndKeepsPublished(string entry)
    {
        using var host = Host();
        AddContent(host, thirdVersion: 7);
        host.Principals.Principal = User("ann", "Editors");

        var names = entry switch
        {
            "typed" => (await host.Client.Query<Article>().AsUser("bob").WithDisplayFilters().GetAsync()).Items.Select(a => a.Name),
            "untyped" => (await host.Client.Query("Article").AsUser("bob").WithDisplayFilters().Fields("Name").GetAsync())
                .Items.Select(a => a.GetProperty("Name").GetString()),
            _ => (await host.Client.QueryContent<ArticlePage>().AsUser("bob").WithDisplayFilters().GetAsContentAsync()).Select(c => c.Name)
        };

        Assert.Equal(["Spring news", "Old notice"], names);
        Assert.Equal([Basic + ", cg-username: ann, cg-roles: Editors"], Headers(host));
    }
}
