/*
 * Extension methods that add ordering to a query, either by a field name or by a typed property
 * selector, and return an ordered query interface for further chaining. Each one checks that the
 * receiver is the library's concrete query class and delegates to that class's OrderBy. Unlike the
 * locale and paging helpers, the value returned comes from the concrete method rather than being
 * the receiver itself.
 */
using System;
using System.Linq.Expressions;
using EPiServer.Core;
using Dalnonix.Graph.Cms.Query.Implementation;

namespace Dalnonix.Graph.Cms.Query.Abstractions;
using Query = Dalnonix.Graph.Cms.Query.Implementation.Query;

/// <summary>
/// Contains base <see cref="OrderBy{T}(Dalnonix.Graph.Cms.Query.Abstractions.IContentFacetQuery{T},string,Dalnonix.Graph.Cms.Query.Implementation.OrderDirection)"/> extension methods.
/// </summary>
public static class OrderByExtensions
{
    /// <summary>
    /// Specify order by for query
    /// </summary>
    public static IOrderedContentQuery<T> OrderBy<T>(this IContentFacetQuery<T> query, string fieldName, OrderDirection direction)
        where T : class, IContentData
    {
        // Content queries must be ContentQuery<T>; any other implementation of
        // IContentFacetQuery<T> throws InvalidOperationException naming its runtime type.
        if (query is not ContentQuery<T> contentQuery)
        {
            throw new InvalidOperationException($"OrderBy is only supported on queries created by IGraphContentClient. Received type: {query.GetType().Name}");
        }

        // The field name is not checked here and reaches the concrete OrderBy unchanged.
        return contentQuery.OrderBy(fieldName, direction);
    }

    /// <summary>
    /// Specify order by for query
    /// </summary>
    public static IOrderedContentQuery<T> OrderBy<T, TProperty>(
        this IContentFacetQuery<T> query,
        Expression<Func<T, TProperty>> selector,
        OrderDirection direction)
        where T : class, IContentData
    {
        // TProperty is inferred from the selector, so a value-typed property is not boxed to
        // object inside the expression.
        if (query is not ContentQuery<T> contentQuery)
        {
            throw new InvalidOperationException($"OrderBy is only supported on queries created by IGraphContentClient. Received type: {query.GetType().Name}");
        }

        // The expression is forwarded whole; ContentQuery<T> is responsible for turning it into a
        // field to order by.
        return contentQuery.OrderBy(selector, direction);
    }

    /// <summary>
    /// Specify order by for query
    /// </summary>
    public static IOrderedQuery<T> OrderBy<T>(this IFacetQuery<T> query, string fieldName, OrderDirection direction)
        where T : class
    {
        // General typed queries must be Query<T> instances.
        if (query is not Query<T> contentQuery)
        {
            throw new InvalidOperationException($"OrderBy is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}");
        }

        return contentQuery.OrderBy(fieldName, direction);
    }

    /// <summary>
    /// Specify order by for query
    /// </summary>
    public static IOrderedQuery<T> OrderBy<T, TProperty>(
        this IFacetQuery<T> query,
        Expression<Func<T, TProperty>> selector,
        OrderDirection direction)
        where T : class
    {
        if (query is not Query<T> contentQuery)
        {
            throw new InvalidOperationException($"OrderBy is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}");
        }

        // The selector goes to Query<T>.OrderBy unchanged, just as in the content-query overload.
        return contentQuery.OrderBy(selector, direction);
    }

    /// <summary>
    /// Specify order by for query
    /// </summary>
    public static IOrderedQuery OrderBy(this IFacetQuery query, string fieldName, OrderDirection direction)
    {
        // The untyped form only accepts a field name, since there is no CLR type to select a
        // property from.
        if (query is not Query contentQuery)
        {
            throw new InvalidOperationException($"OrderBy is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}");
        }

        return contentQuery.OrderBy(fieldName, direction);
    }
}
