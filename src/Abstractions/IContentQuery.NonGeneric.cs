/*
 * Fluent contract for building and running a content query. Builder methods return the query so
 * calls chain, and ordering switches to an ordered query type. Terminal methods fetch results as
 * raw JSON elements or mapped reference types, as a whole result, a single item, an optional item,
 * or page-by-page streams. The query can also be rendered as GraphQL text. Authentication mode,
 * acting user and other request settings join the same chain before a terminal call.
 */
using System.Linq.Expressions;
using System.Security.Principal;
using System.Text.Json;
using EPiServer.Core;
using Dalnonix.Graph.Cms.Query.ContentTypes;
using Dalnonix.Graph.Cms.Query.Filtering;
using Dalnonix.Graph.Cms.Query.Implementation;
using Dalnonix.Graph.Cms.Query.Implementation.Request;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions;
using Dalnonix.Graph.Core.Authentication;

namespace Dalnonix.Graph.Cms.Query.Abstractions;

internal interface IContentQuery
{
    IContentQuery SearchFor(string query,
        string? highlightTag = null!,
        int boost = 0);

    IContentQuery Where(Expression<Func<bool>> predicate);

    IContentQuery Where(string fieldName, object value);

    IContentQuery Where(string fieldName, ComparisonOperator comparisonOperator, object value);

    IContentQuery Where(GraphFilter filter);

    IContentQuery Fields(params Expression<Func<string, object?>>[] selectors);

    IContentQuery Fields(params string[] fieldNames);

    IContentQuery Autocomplete(string fieldName, string value, int? limit = default);

    IContentQuery Skip(int count);

    IContentQuery Limit(int count);
    /// <summary>
    /// Returns IOrderedQuery rather than IContentQuery, so ordering-specific calls can follow.
    /// </summary>
    IOrderedQuery OrderBy(string fieldName, OrderDirection direction);
    IOrderedQuery OrderBy(string fieldName, RankingMode rankingMode);

    IContentQuery SetLocale(params QueryLocale[] locales);

    IContentQuery SetVariation(bool includeOriginal = true);

    /// <summary>
    /// Unlike the parameterless-style overload, includeOriginal defaults to false here.
    /// </summary>
    IContentQuery SetVariation(
        bool includeOriginal = false,
        params QueryVariation[] variations);

    IContentQuery SetVariation(Action<VariationOptions> configure);

    Task<IContentResult<JsonElement>> GetAsync(CancellationToken cancellationToken = default);

    Task<IContentResult<TOut>> GetAsync<TOut>(CancellationToken cancellationToken = default) where TOut : class;

    Task<ISingleContentResult<JsonElement>> GetSingleAsync(
        CancellationToken cancellationToken = default);

    Task<ISingleContentResult<TOut>> GetSingleAsync<TOut>(
        CancellationToken cancellationToken = default) where TOut : class;

    /// <summary>
    /// The OrDefault variants return a nullable result, while GetSingleAsync does not.
    /// </summary>
    Task<ISingleContentResult<JsonElement>?> GetSingleOrDefaultAsync(
        CancellationToken cancellationToken = default);

    Task<ISingleContentResult<TOut>?> GetSingleOrDefaultAsync<TOut>(
        CancellationToken cancellationToken = default) where TOut : class;

    /// <summary>
    /// Each streamed item is one page result, with pageSize defaulting to 20.
    /// </summary>
    IAsyncEnumerable<IContentResult<TOut>> GetAsyncEnumerable<TOut>(
        int pageSize = Utilities.Defaults.PageSize,
        CancellationToken cancellationToken = default) where TOut : class;

    /// <summary>
    /// Limited to BaseContentItem types and yields content items rather than page results.
    /// </summary>
    IAsyncEnumerable<IContent> GetAsContentAsyncEnumerable<TOut>(
        int pageSize = Utilities.Defaults.PageSize,
        CancellationToken cancellationToken = default)
        where TOut : BaseContentItem;

    string ToGraphQL();

    IContentQuery WithAuth(Action<QueryAuthOptions> configure);

    IContentQuery UseBasicAuth(bool includeDeleted = false);

    IContentQuery AsUser(IPrincipal principal);

    IContentQuery WithDisplayFilters();

    IContentQuery WithName(string name);

    IContentQuery WithPinned(string? phrase = null, Guid? collectionId = null);
}
