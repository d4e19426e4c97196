using Dalnonix.Graph.Cms.Query.Filtering;
using Dalnonix.Graph.Cms.Query.Implementation;
using System;
using System.Linq.Expressions;
using System.Security.Principal;

namespace Dalnonix.Graph.Cms.Query.Abstractions;

/// <summary>
/// Queryable interface allows simple queries for custom types.
/// </summary>
/// <typeparam name="T"></typeparam>
public interface IQuery<T> : IToGraphQLString, IFacetQuery<T>
    where T : class
{
    /// <summary>
    /// Filter records.
    /// </summary>
    /// <param name="predicate"></param>
    /// <returns></returns>
    IQuery<T> Where(Expression<Func<T, bool>> predicate);

    /// <summary>
    /// Filter source record by comparison.
    /// </summary>
    /// <param name="selector"></param>
    /// <param name="value"></param>
    /// <typeparam name="TProperty"></typeparam>
    /// <returns></returns>
    IQuery<T> Where<TProperty>(Expression<Func<T, TProperty>> selector, TProperty value);

    /// <summary>
    /// Filter records by using <see cref="GraphFilter"/>.
    /// </summary>
    /// <param name="filter"></param>
    /// <returns></returns>
    IQuery<T> Where(GraphFilter filter);

    /// <summary>
    /// Filter records by using lambda.
    /// </summary>
    /// <param name="filterExpression"></param>
    /// <returns></returns>
    IQuery<T> Where(Expression<Func<T, GraphFilter>> filterExpression);

    /// <summary>
    /// Search for predicted word.
    /// </summary>
    /// <typeparam name="TProperty"></typeparam>
    /// <param name="selector"></param>
    /// <param name="value"></param>
    /// <param name="limit"></param>
    /// <returns></returns>
    IQuery<T> Autocomplete<TProperty>(Expression<Func<T, TProperty>> selector, string value, int? limit = default);

    /// <summary>
    /// Search for predicted word.
    /// </summary>
    /// <param name="fieldName"></param>
    /// <param name="value"></param>
    /// <param name="limit"></param>
    /// <returns></returns>
    IQuery<T> Autocomplete(string fieldName, string value, int? limit = default);

    /// <summary>
    /// Skip results.
    /// </summary>
    /// <param name="count"></param>
    /// <returns></returns>
    IQuery<T> Skip(int count);

    /// <summary>
    /// Limit results.
    /// </summary>
    /// <param name="count"></param>
    /// <returns></returns>
    IQuery<T> Limit(int count);

    /// <summary>
    /// Includes total number of results retrieved in addition to requested number of results.
    /// </summary>
    /// <returns></returns>
    IQuery<T> IncludeTotal();

    /// <summary>
    /// Order search results.
    /// </summary>
    /// <param name="fieldName"></param>
    /// <param name="direction"></param>
    /// <returns></returns>
    IOrderedQuery<T> OrderBy(string fieldName, OrderDirection direction);

    /// <summary>
    /// Order search results by the matched source field.
    /// </summary>
    /// <typeparam name="TProperty"></typeparam>
    /// <param name="selector"></param>
    /// <param name="direction"></param>
    /// <returns></returns>
    IOrderedQuery<T> OrderBy<TProperty>(Expression<Func<T, TProperty>> selector, OrderDirection direction);

    /// <summary>
    /// Specify language or multiple languages to query specific culture.
    /// </summary>
    /// <param name="locales"></param>
    /// <returns>Self</returns>
    IQuery<T> SetLocale(params QueryLocale[] locales);

    /// <summary>
    /// This is ony kept for backward compatibility.
    /// </summary>
    /// <param name="includeOriginal"></param>
    /// <returns></returns>
    [Obsolete("Use SetVariation(bool includeOriginal, params QueryVariation[] variations) to query specific variations, or SetVariation(Action<VariationOptions> configure) for full control.")]
    IQuery<T> SetVariation(bool includeOriginal = true);

    /// <summary>
    /// Retrieve specific variations of the accessible CMS content; enable full control over which variations are accessible
    /// </summary>
    /// <param name="includeOriginal"></param>
    /// <param name="variations"></param>
    /// <returns></returns>
    IQuery<T> SetVariation(bool includeOriginal = false, params QueryVariation[] variations);

    /// <summary>
    /// Configure variation options for the query. Provides maximum flexibility for fine-tuning
    /// which variations are accessible in the Content Delivery API (CMA compliance framework).
    /// </summary>
    /// <param name="configure">Configuration callback for setting variation options.</param>
    /// <returns></returns>
    IQuery<T> SetVariation(Action<VariationOptions> configure);

    /// <summary>
    /// Configure authentication and authorization options for the query. Provides full control
    /// over authentication modes including scope-based, anonymous, or user-delegated authentication.
    ///
    /// <para>
    /// Note: this method is expected to be used for rare use cases. Methods
    /// add <see cref="IPrincipal"/> claims to the Dalnonix Graph query to provide dynamic
    /// personalization in context of user and content permissions.
    /// </para>
    /// <para>
    /// Example - using scopes:
    /// <code>.WithAuth(auth => auth.Scopes("read_content", "read_unpublished_content"))</code>
    /// </para>
    /// <para>
    /// Example - run query anonymously using "read_anonymous" scope and requesting the additional "read_published" scope:
    /// <code>.WithAuth(auth => auth.Anonymous("read_published"))</code>
    /// </para>
    /// <para>
    /// Example - act as user using user's principal roles:
    /// <code>.WithAuth(auth => auth.User(HttpContext.User))</code>
    /// </para>
    /// <para>
    /// Example - act as user with explicitly provided roles and properties:
    /// <code>
    /// .WithAuth(auth => auth.User(principal => principal
    ///     .Roles("Everyone", "CMSEditors")
    ///     .Property("email", email)))
    /// </code>
    /// </para>
    /// <para>
    /// Example - explicit switch back to API key (or JWT) without user context:
    /// <code>.WithAuth(auth => auth.ApiKey())</code>
    ///
    /// </para>
    /// </summary>
    /// <param name="configure">Configuration callback for setting authentication options.</param>
    /// <returns></returns>
    IQuery<T> WithAuth(Action<QueryAuthOptions> configure);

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
    IQuery<T> AsUser(IPrincipal principal);

    /// <summary>
    /// Decorate the items with the IDisplayable interface.
    /// </summary>
    /// <returns></returns>
    IQuery<T> WithDisplayFilters();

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
    IQuery<T> WithName(string name);

    /// <summary>
    /// Disable caching for the queries.
    ///
    /// Query caching is an optional in-memory cache that can be configured to cache query results
    /// and to improve performance of repeated queries.
    ///
    /// Note that cached queries are not refreshed automatically, and the cache should be invalidated when necessary.
    /// </summary>
    /// <returns></returns>
    IQuery<T> WithoutCache();

    /// <summary>
    /// Configure query cache options for the query results to reduce query counts and Graph resource consumption.
    /// Query caching is not enabled by default - use <see cref="QueryCacheOptions.enabled"/> flag to enable it.
    /// </summary>
    /// <param name="configure"></param>
    /// <returns></returns>
    IQuery<T> WithCacheOptions(Action<QueryCacheOptions> configure);
}
