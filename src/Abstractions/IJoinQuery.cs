using EPiServer;
using Dalnonix.Graph.Cms.Query.Implementation;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions;
using System;
using System.Linq.Expressions;

namespace Dalnonix.Graph.Cms.Query.Abstractions;

/// <summary>
/// Fluent interface for building basic relational queries (join/union results) between CMS content and external GraphQL data with runtime aliasing.
/// <para>
/// Use this interface when performing explicit out-of-scope joins, such as relating CMS pages to external entities defined in `external.graphql`
/// </para>
/// <para>
/// Example Usage:
/// <code>
/// cmsResults.Join("external.default.category", "categoryId", "id", join => join
///     .Where("jobLevel", ComparisonOperator.Equals, "Senior")
///     .Limit(5)
///     .Skip(0)
///     .OrderBy("name"))
/// </code>
/// </para>
/// </summary>
public interface IJoinQuery
{
    /// <summary>
    /// Filters the joined entities using standard GraphQL operations (e.g., equals, contains).
    /// </summary>
    /// <param name="fieldName"></param>
    /// <param name="value"></param>
    /// <returns></returns>
    IJoinQuery Where(string fieldName, object value);

    /// <summary>
    /// Filters the joined entities using standard GraphQL operations (e.g., equals, contains).
    /// </summary>
    /// <param name="fieldName">The name of the external field to filter on.</param>
    /// <param name="comparisonOperator">The comparison operator to apply.</param>
    /// <param name="value">The value to compare against.</param>
    /// <returns>The builder instance for chaining.</returns>
    /// <example>
    /// <code>
    /// join.Where("price", ComparisonOperator.GreaterThan, 99.99)
    /// </code>
    /// </example>
    IJoinQuery Where(string fieldName, ComparisonOperator comparisonOperator, object value);

    /// <summary>
    /// Limits the number of joined entities returned.
    /// </summary>
    /// <param name="limit"></param>
    /// <returns></returns>
    IJoinQuery Limit(int limit);

    /// <summary>
    /// Skips a number of joined entities (for pagination).
    /// </summary>
    /// <param name="skip"></param>
    /// <returns></returns>
    IJoinQuery Skip(int skip);

    /// <summary>
    /// Orders joined entities by specified field.
    /// </summary>
    /// <param name="fieldName"></param>
    /// <param name="direction"></param>
    /// <returns></returns>
    IJoinQuery OrderBy(string fieldName, OrderDirection direction = OrderDirection.Ascending);

    /// <summary>
    /// Selects specific fields to retrieve from external Graph queries to optimize payload size.
    /// </summary>
    /// <param name="fieldNames"></param>
    /// <returns></returns>
    IJoinQuery Fields(params string[] fieldNames);

    /// <summary>
    /// Specifies the link type used for the external join/union lookup (correct defaults to LinkType.Reference).
    /// </summary>
    /// <param name="linkType"></param>
    /// <returns></returns>
    IJoinQuery LinkType(LinkType linkType);
}

/// <summary>
/// Generic fluent interface for building relational queries (join/union results) between query results and specific .NET POCOs natively injected via linked types.
/// <para>
/// Example Usage:
/// <code>
/// cmsResults.Join("external.default.category", "categoryId", "id", join => join
///     .Where(p =&gt; p.Name, "Senior")
///     .Limit(5)
///     .Skip(0)
///     .OrderBy(p =&gt; p.Name))
/// </code>
/// </para>
/// </summary>
/// <typeparam name="TJoined">The external type to be joined.</typeparam>
public interface IJoinQuery<TJoined>
    where TJoined : class
{
    /// <summary>
    /// Filters the joined entities using a strongly-typed predicate query.
    /// </summary>
    IJoinQuery<TJoined> Where(Expression<Func<TJoined, bool>> predicate);

    /// <summary>
    /// Limits the number of joined entities returned.
    /// </summary>
    /// <param name="limit"></param>
    /// <returns></returns>
    IJoinQuery<TJoined> Limit(int limit);

    /// <summary>
    /// Skips a number of joined entities (for pagination).
    /// </summary>
    /// <param name="skip"></param>
    /// <returns></returns>
    IJoinQuery<TJoined> Skip(int skip);

    /// <summary>
    /// Orders joined entities by specified field using typed selector.
    /// </summary>
    IJoinQuery<TJoined> OrderBy<TKey>(Expression<Func<TJoined, TKey>> selector, OrderDirection direction = OrderDirection.Ascending);

    /// <summary>
    /// Selects specific fields to retrieve from external Graph queries to optimize payload size.
    /// </summary>
    /// <param name="selectors"></param>
    /// <returns></returns>
    IJoinQuery<TProjection> Fields<TProjection>(params Expression<Func<TProjection, object>>[] selectors)
        where TProjection : class;

    /// <summary>
    /// Specifies the link type used for the external join/union lookup (correct defaults to LinkType.Reference).
    /// </summary>
    /// <param name="linkType"></param>
    /// <returns></returns>
    IJoinQuery<TJoined> LinkType(LinkType linkType);
}
