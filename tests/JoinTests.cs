// JoinWith on a content query; the _link children stored in tests/Data/content.json come
// back as loaded content through GetAsync() and as JoinedContent of plain types through GetAsync<TOut>.
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.ContentTypes;
using Dalnonix.Graph.Cms.Query.Implementation;
using Xunit;

namespace Dalnonix.Graph.Cms.Query.Tests;

/// <summary>
/// Checks JoinWith on an ArticlePage query filtered by Section, which reads the linked authors
/// either as loaded content or as JoinedContent of two private view classes. Each test builds its
/// own ContentSite host and disposes it at the end. The assertions read both the returned items and
/// the GraphQL text that the host log records. The join's own filter, ordering, limit and field
/// list are expected to render inside the Author sub-query. A link of the wrong type, or a field
/// selector that is not a plain member, is expected to throw.
/// </summary>
public class JoinTests
{
    [Fact]
    public async Task JoinWith_GetAsync_PairsEachLoadedParentWithItsLoadedChildren()
    {
        using var host = ContentSite.Create();

        // The inner lambda shapes only the child query, and the log check below expects its Name
        // filter and ordering to render against _metadata displayName.
        var result = await host.Client.QueryContent<ArticlePage>().Where(x => x.Section, "News")
            .JoinWith<ArticlePage, AuthorPage>(join => join.Where(a => a.Name == "Ann")
                .OrderBy(a => a.Name, OrderDirection.Descending).Limit(5).Fields<AuthorPage>(a => a.Name))
            .GetAsync();

        // Bo is not in the store, so Alpha keeps only Ann; Alpha v3 and v5 both load as A5.
        Assert.Equal(["A5:Ann", "B1:", "A5:"],
            result.Items.Select(j => j.Parent!.Name + ":" + string.Join(",", j.Children.Select(c => c.Name))));
        // The expected order is where, limit, orderBy, which differs from the Where, OrderBy,
        // Limit order of the calls.
        Assert.Contains(host.Log.Messages, m => m.Contains(
            "Author(where: {_metadata: { displayName: { eq: \"Ann\" } }}, limit: 5, orderBy: { _metadata: { displayName: DESC } })"));
    }

    [Fact]
    public async Task JoinWith_GetAsyncOfJoinedContent_ReadsParentsAndLinkedItemsFromTheReply()
    {
        using var host = ContentSite.Create();

        var result = await host.Client.QueryContent<ArticlePage>().Where(x => x.Section, "News")
            .JoinWith<ArticlePage, AuthorPage>().Fields(x => x.Title!)
            .GetAsync<JoinedContent<ArticleView, AuthorView>>();

        // Read from the reply, Alpha lists both Ann and Bo, unlike the loaded test where Bo was
        // dropped. The third parent shows its own title, Alpha v5.
        Assert.Equal(["Alpha:Ann,Bo", "Beta:", "Alpha v5:"],
            result.Items.Select(j => j.Parent!.Title + ":" + string.Join(",", j.Children.Select(c => c.Name))));
        Assert.Contains(host.Log.Messages, m => m.StartsWith("GraphQL request") && m.Contains("Title"));
    }

    [Fact]
    public async Task JoinWith_LinkOfAnotherType_FailsNamingTheExpectedType()
    {
        using var host = ContentSite.Create();

        var error = await Assert.ThrowsAsync<InvalidOperationException>(() => host.Client.QueryContent<ArticlePage>()
            .Where(x => x.Section, "Misc").JoinWith<ArticlePage, AuthorPage>()
            .GetAsync<JoinedContent<ArticleView, AuthorView>>());

        // The Misc article links to an Editor, so reading it as AuthorView fails, and the message
        // quotes both the found and the expected type.
        Assert.Contains("contained [Editor] but the expected joined type 'Author' was not found", error.Message);
    }

    [Fact]
    public void JoinWith_FieldsThatAreNoMember_AreRejected()
    {
        using var host = ContentSite.Create();
        var join = host.Client.QueryContent<ArticlePage>().JoinWith<ArticlePage, AuthorPage>();

        // Trim() makes the selector a method call rather than a member access, so Fields rejects
        // it on the selectors argument.
        var error = Assert.Throws<ArgumentException>(() => join.Fields(x => x.Title!.Trim()));

        Assert.Equal("selectors", error.ParamName);
    }

    private sealed class ArticleView
    {
        public string? Title { get; set; }
    }

    private sealed class AuthorView
    {
        public string? Name { get; set; }
    }
}
