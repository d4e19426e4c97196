using EPiServer.Core;
using EPiServer.DataAbstraction;
using Dalnonix.Graph.Cms.Query.Filtering;
using Dalnonix.Graph.Cms.Query.Implementation;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Security.Principal;

namespace Dalnonix.Graph.Cms.Query.Abstractions;

/// <summary>
/// GraphQueryable interface for creating queries scoped to a specific content type.
/// </summary>
/// <typeparam name="T"></typeparam>
public interface IContentQuery<T> : IGetAsContentAsync<T>, IToGraphQLString, IContentFacetQuery<T>
    where T : class, IContentData
{
    /// <summary>
    /// Specify language or multiple languages to query specific culture.
    /// </summary>
    /// <param name="locales"></param>
    /// <returns>Self</returns>
    IContentQuery<T> SetLocale(params QueryLocale[] locales);

    /// <summary>
    /// This is ony kept for backward compatibility.
    /// </summary>
    /// <param name="includeOriginal"></param>
    /// <returns></returns>
    [Obsolete("Use SetVariation(bool includeOriginal, params QueryVariation[] variations) to query specific variations, or SetVariation(Action<VariationOptions> configure) for full control.")]
    IContentQuery<T> SetVariation(bool includeOriginal = true);

    /// <summary>
    /// Retrieve specific variations of the accessible CMS content; enable full control over which variations are accessible.
    /// This is available only for authenticated queries.
    /// </summary>
    /// <param name="includeOriginal">Set to true to retrieve variations of the original language.</param>
    /// <param name="variations"></param>
    /// <returns></returns>
    IContentQuery<T> SetVariation(bool includeOriginal = false, params QueryVariation[] variations);

    /// <summary>
    /// Configure variation options for the query. Provides maximum flexibility for fine-tuning
    /// which variations are accessible in the Content Delivery API (CMA compliance framework).
    /// </summary>
    /// <param name="configure">Configuration callback for setting variation options.</param>
    /// <returns></returns>
    IContentQuery<T> SetVariation(Action<VariationOptions> configure);

    /// <summary>
    /// Filter records.
    /// </summary>
    /// <param name="predicate"></param>
    /// <returns></returns>
    IContentQuery<T> Where(Expression<Func<T, bool>> predicate);

    /// <summary>
    /// Filter record.
    /// </summary>
    /// <param name="selector"></param>
    /// <param name="value"></param>
    /// <typeparam name="TProperty"></typeparam>
    /// <returns></returns>
    IContentQuery<T> Where<TProperty>(Expression<Func<T, TProperty>> selector, TProperty value);

    /// <summary>
    /// Filter records by using <see cref="GraphFilter"/>.
    /// </summary>
    /// <param name="filter"></param>
    /// <returns></returns>
    IContentQuery<T> Where(GraphFilter filter);

    /// <summary>
    /// Filter records by using lambda.
    /// </summary>
    /// <param name="filterExpression"></param>
    /// <returns></returns>
    IContentQuery<T> Where(Expression<Func<T, GraphFilter>> filterExpression);

    /// <summary>
    /// Filter records by using <see cref="FilterBuilder{T}"/>.
    /// <para>
    /// <code>
    ///    .Filter(f =&gt; f
    ///        .Where(p =&gt; p.Color, ComparisonOperator.Equal, "Red", "Blue")
    ///        .Not(n =&gt; n.Where(p =&gt; p.Color, "Yellow", "Green"))
    ///        .Or(or =&gt; or.Where(p =&gt; p.MaxPrice, ComparisonOperator.GreaterThanOrEqual, 1000))
    ///        .Not(not =&gt; not.Or(or =&gt; or.Where(p =&gt; p.Tags, ComparisonOperator.Match, 8, 9).Where(p =&gt; p.Tags, ComparisonOperator.Contains, 16, 24))))
    /// </code>
    /// </para>
    /// </summary>
    /// <param name="filterBuilder"></param>
    /// <returns></returns>
    IContentQuery<T> Filter(FilterBuilder<T> filterBuilder);

    /// <summary>
    /// Search for predicted word.
    /// </summary>
    /// <typeparam name="TProperty"></typeparam>
    /// <param name="selector"></param>
    /// <param name="value"></param>
    /// <param name="limit"></param>
    /// <returns></returns>
    IContentQuery<T> Autocomplete<TProperty>(Expression<Func<T, TProperty>> selector, string value, int? limit = default);

    /// <summary>
    /// Search for predicted word.
    /// </summary>
    /// <param name="fieldName"></param>
    /// <param name="value"></param>
    /// <param name="limit"></param>
    /// <returns></returns>
    IContentQuery<T> Autocomplete(string fieldName, string value, int? limit = default);

    /// <summary>
    /// Skip results.
    /// </summary>
    /// <param name="count"></param>
    /// <returns></returns>
    IContentQuery<T> Skip(int count);

    /// <summary>
    /// Limit results.
    /// </summary>
    /// <param name="count"></param>
    /// <returns></returns>
    IContentQuery<T> Limit(int count);

    /// <summary>
    /// Includes total number of results retrieved in addition to requested number of results.
    /// </summary>
    /// <returns></returns>
    IContentQuery<T> IncludeTotal();

    /// <summary>
    /// Order search results.
    /// </summary>
    /// <param name="fieldName"></param>
    /// <param name="direction"></param>
    /// <returns></returns>
    IOrderedContentQuery<T> OrderBy(string fieldName, OrderDirection direction);

    /// <summary>
    /// Order search results.
    /// </summary>
    /// <typeparam name="TProperty"></typeparam>
    /// <param name="selector"></param>
    /// <param name="direction"></param>
    /// <returns></returns>
    IOrderedContentQuery<T> OrderBy<TProperty>(Expression<Func<T, TProperty>> selector, OrderDirection direction);

    /// <summary>
    /// Configure authentication and authorization options for the query. Provides full control
    /// over authentication modes including scope-based, anonymous, or user-delegated authentication.
    ///
    /// When the scopes are defined the authentication mode <see cref="AuthenticationMode.Scoped"/>
    /// mode is used automatically.
    ///
    /// <para>
    /// Note: this method is expected to be used for rare use cases. Methods
    /// add <see cref="IPrincipal"/> claims to the Dalnonix Graph query to provide dynamic
    /// personalization in context of user and content permissions.
    /// </para>
    /// <para>
    /// It is also possible to configure permissions for read_anonymous authentication to allow
    /// some queries on certain fields and properties to be run as anonymous read access.
    /// </para>
    /// </summary>
    /// <param name="configure">Configuration callback for setting authentication options.</param>
    /// <returns></returns>
    IContentQuery<T> WithAuth(Action<QueryAuthOptions> configure);

    /// <summary>
    /// Query Dalnonix Graph acting as the given user, gaining access to any content with read permission.
    ///
    /// <para>
    /// Note: this method is expected to be used for rare use cases. Methods
    /// add <see cref="IPrincipal"/> claims to the Dalnonix Graph query to provide dynamic
    /// personalization in context of user and content permissions.
    /// </para>
    /// <para>
    /// It is also possible to configure permissions for read_anonymous authentication to allow
    /// some queries on certain fields and properties to be run as anonymous read access.
    /// </para>
    /// </summary>
    /// <param name="principal"></param>
    /// <returns></returns>
    IContentQuery<T> AsUser(IPrincipal principal);

    /// <summary>
    /// Query Dalnonix Graph acting as the current user, gaining access to any content with read permission.
    ///
    /// <para>
    /// Note: this method is expected to be used for rare use cases. Methods
    /// add <see cref="IPrincipal"/> claims to the Dalnonix Graph query to provide dynamic
    /// personalization in context of user and content permissions.
    /// </para>
    /// <para>
    /// It is also possible to configure permissions for read_anonymous authentication to allow
    /// some queries on certain fields and properties to be run as anonymous read access.
    /// </para>
    /// </summary>
    /// <returns></returns>
    IContentQuery<T> AsCurrentUser();

    /// <summary>
    /// Decorate the items with the IDisplayable interface.
    /// </summary>
    /// <returns></returns>
    IContentQuery<T> WithDisplayFilters();

    /// <summary>
    /// Set a logical name for the query to identify it in the query execution.
    ///
    /// <para>
    /// Query executions (<c>GetAsync</c>) will throw an exception
    /// containing the following information:
    /// </para>
    /// <para>
    /// <code>Dalnonix.Graph.Cms.Query.Query.GraphResultException: TestQueryExecuteWithErrorResponse, Type=Dalnonix.Graph.Cms.Query.Tests.Query.QueryTests+NewsPage, Response=[{"message":"Expected one of \u0027,\u0027, \u0027:\u0027, \u0027)\u0027, \u0027skip\u0027, \u0027top\u0027, found Name"}] (locale=sv humanizedPath=/episerver/news)</code>
    /// </para>
    /// </summary>
    /// <param name="name"></param>
    IContentQuery<T> WithName(string name);

    /// <summary>
    /// Disable caching for the query.
    ///
    /// Query caching is an optional in-memory cache that can be configured to cache query results
    /// and to improve performance of repeated queries.
    ///
    /// Note that cached queries are not refreshed automatically, and the cache should be invalidated when necessary.
    /// </summary>
    /// <returns></returns>
    IContentQuery<T> WithoutCache();

    /// <summary>
    /// Configure query cache options for the query results to reduce query counts and Graph resource consumption.
    /// Query caching is not enabled by default - use <see cref="QueryCacheOptions.enabled"/> flag to enable it.
    /// </summary>
    /// <param name="configure"></param>
    /// <returns></returns>
    IContentQuery<T> WithCacheOptions(Action<QueryCacheOptions> configure);

    /// <summary>
    /// Enhance top of the results by pinning items that should always be displayed near the top, regardless of their relevance to the query.
    ///
    /// Examples:
    /// <code>
    /// .WithPinned() // All pinned items
    /// .WithPinned(null, Guid.Parse("11C7622B-4DD2-44C6-80A0-07A892BA2F4E")) // Query specific pinned items from given pinned collection
    /// .WithPinned(phrase: "bottle") // Query based on phrase, all relevant pinned items
    /// .WithPinned("bottle", Guid.Parse("da37d64f-8846-4039-a424-e4fcb4bfeffd"), Guid.Parse("fd6640df-7509-4ae7-8402-ada924ebb889")) // Query based on phrase, query specific pinned items from given pinned collections
    /// .WithPinned("bottle", "XCOLLECTION,YCOLLECTION") // Query based on phrase, query specific relevant pinned items from specific pinned collections which match the identifier or name
    /// </code>
    /// </summary>
    /// <param name="phrase">query by the search criteria</param>
    /// <param name="collectionId">query from specific pinned collection in the search index</param>
    /// <returns></returns>
    IContentQuery<T> WithPinned(string? phrase = null, Guid? collectionId = null);

    /// <summary>
    /// Enhance top of the results by pinning items that should always be displayed near the top, regardless of their relevance to the query.
    ///
    /// Examples:
    /// <code>
    /// .WithPinned() // All pinned items
    /// .WithPinned(null, "collectionXID") // Query based on pinned collection identified by XID
    /// .WithPinned("bottle", Guid.Parse("fd6640df-7509-4ae7-8402-ada924ebb889")) // Query based on phrase, query specific pinned items from given pinned collection
    /// .WithPinned("bottle", "XCOLLECTION,YCOLLECTION") // Query based on phrase, query specific relevant pinned items from specific pinned collections which match the identifier or name
    /// </code>
    /// </summary>
    /// <param name="phrase">query by the search criteria</param>
    /// <param name="collectionIds">query from specific pinned collections in the search index</param>
    /// <returns></returns>
    IContentQuery<T> WithPinned(string? phrase, params string[] collectionIds);

    /// <summary>
    /// Enhance top of the results by pinning items that should always be displayed near the top, regardless of their relevance to the query.
    ///
    /// Examples:
    /// <code>
    /// .WithPinned() // All pinned items
    /// .WithPinned(null, [Guid.Parse("11C7622B-4DD2-44C6-80A0-07A892BA2F4E")]) // Query specific pinned items from given pinned collection
    /// .WithPinned("bottle", new[] { Guid.Parse("da37d64f-8846-4039-a424-e4fcb4bfeffd"), Guid.Parse("fd6640df-7509-4ae7-8402-ada924ebb889") }) // Query based on phrase, query specific pinned items from given pinned collections
    /// .WithPinned("bottle", ["XCOLLECTION", "YCOLLECTION"]) // Query based on phrase, query specific relevant pinned items from specific pinned collections which match the identifier or name
    /// </code>
    /// </summary>
    /// <param name="phrase">query by the search criteria</param>
    /// <param name="collectionIds">query from specific pinned collections in the search index</param>
    /// <returns></returns>
    IContentQuery<T> WithPinned(string? phrase, IEnumerable<Guid> collectionIds);

    /// <summary>
    /// Order search results using a ranking mode to replace <c>_ranking</c> values in relevance response.
    ///
    /// This is available only for searchable fields.
    /// </summary>
    /// <param name="fieldName"></param>
    /// <param name="rankingMode">Mode for ranking. Mode can be provided by <code><see cref="SemanticConfigurationOptions"/></code> or by using any <code><see cref="RankingMode"/></code></param>
    /// <returns></returns>
    [Obsolete("This method is deprecated and will be removed in a future version. Use WithRankingMode(rankingMode) instead. The fieldName parameter is ignored - ranking mode is always applied to the '_ranking' field. Example: Instead of .OrderBy(\"_ranking\", RankingMode.Semantic), use .WithRankingMode(RankingMode.Semantic)")]
    IOrderedContentQuery<T> OrderBy(string fieldName, RankingMode rankingMode);
}
