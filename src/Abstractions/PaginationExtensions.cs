/*
 * Extension methods that set the skip offset and the page size, and that request a total result
 * count, on every query shape the library exposes. Each overload narrows the interface to the
 * concrete ContentQuery<T>, Query<T> or Query class, calls the method of the same name there, and
 * returns the original reference. Paging can therefore be mixed into a chain without changing its
 * interface type. These helpers add no checks of their own, and the paging state is kept on the
 * concrete query object.
 */
using System;
using EPiServer.Core;
using Dalnonix.Graph.Cms.Query.Implementation;

namespace Dalnonix.Graph.Cms.Query.Abstractions;
using Query = Dalnonix.Graph.Cms.Query.Implementation.Query;

/// <summary>
/// Contains the <see cref="Skip{T}(Dalnonix.Graph.Cms.Query.Abstractions.IContentFacetQuery{T},int)"/> and <see cref="Limit{T}(Dalnonix.Graph.Cms.Query.Abstractions.IContentFacetQuery{T},int)"/> extension
/// methods for skipping and limiting the number of items in the response.
/// </summary>
public static class PaginationExtensions
{
    /// <summary>
    /// Skips the specified number of items in the result.
    /// </summary>
    /// <typeparam name="T">The type of the content.</typeparam>
    /// <param name="query">The query.</param>
    /// <param name="count">The number of items to skip.</param>
    /// <returns>The query instance, to allow chaining.</returns>
    public static IContentFacetQuery<T> Skip<T>(this IContentFacetQuery<T> query, int count)
        where T : class, IContentData
    {
        // Content queries must be ContentQuery<T>. A wrapper or any other implementation of
        // IContentFacetQuery<T> throws InvalidOperationException, and the message includes its
        // runtime type name.
        if (query is not ContentQuery<T> contentQuery)
        {
            throw new InvalidOperationException($"Skip is only supported on queries created by IGraphContentClient. Received type: {query.GetType().Name}");
        }

        // count is not validated here, so zero or negative values reach the concrete Skip
        // unchanged.
        contentQuery.Skip(count);
        // Returning the receiver keeps the chain typed as IContentFacetQuery<T>, so the OrderBy
        // and SetLocale extensions for that interface stay available afterwards.
        return query;
    }

    /// <summary>
    /// Skips the specified number of items in the result.
    /// </summary>
    /// <typeparam name="T">The type of the content.</typeparam>
    /// <param name="query">The query.</param>
    /// <param name="count">The number of items to skip.</param>
    /// <returns>The query instance, to allow chaining.</returns>
    public static IFacetQuery<T> Skip<T>(this IFacetQuery<T> query, int count)
        where T : class
    {
        // General typed queries must be Query<T> instances.
        if (query is not Query<T> contentQuery)
        {
            throw new InvalidOperationException($"Skip is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}");
        }

        // In typical page arithmetic, skip is (page - 1) × size: page 3 with 20 items per page
        // means Skip(40) followed by Limit(20).
        contentQuery.Skip(count);
        return query;
    }

    /// <summary>
    /// Skips the specified number of items in the result.
    /// </summary>
    /// <param name="query">The query.</param>
    /// <param name="count">The number of items to skip.</param>
    /// <returns>The query instance, to allow chaining.</returns>
    public static IFacetQuery Skip(this IFacetQuery query, int count)
    {
        // Untyped queries must be the non-generic Query class.
        if (query is not Query contentQuery)
        {
            throw new InvalidOperationException($"Skip is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}");
        }

        contentQuery.Skip(count);
        return query;
    }

    /// <summary>
    /// Skips the specified number of items in the result.
    /// </summary>
    /// <typeparam name="T">The type of the content.</typeparam>
    /// <param name="query">The query.</param>
    /// <param name="count">The number of items to skip.</param>
    /// <returns>The query instance, to allow chaining.</returns>
    public static IOrderedQuery<T> Skip<T>(this IOrderedQuery<T> query, int count)
        where T : class
    {
        // This overload lets paging follow OrderBy, but only when the ordered interface is
        // implemented by a Query<T> instance.
        if (query is not Query<T> contentQuery)
        {
            throw new InvalidOperationException($"Skip is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}");
        }

        contentQuery.Skip(count);
        // Returns the IOrderedQuery<T> as received, so the caller keeps the ordered interface
        // after paging.
        return query;
    }

    /// <summary>
    /// Skips the specified number of items in the result.
    /// </summary>
    /// <param name="query">The query.</param>
    /// <param name="count">The number of items to skip.</param>
    /// <returns>The query instance, to allow chaining.</returns>
    public static IOrderedQuery Skip(this IOrderedQuery query, int count)
    {
        // The same ordered-query narrowing, against the non-generic Query class.
        if (query is not Query contentQuery)
        {
            throw new InvalidOperationException($"Skip is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}");
        }

        contentQuery.Skip(count);
        return query;
    }

    /// <summary>
    /// Limits the number of items in the result.
    /// </summary>
    /// <typeparam name="T">The type of the content.</typeparam>
    /// <param name="query">The query.</param>
    /// <param name="count">The number of items to return.</param>
    /// <returns>The query instance, to allow chaining.</returns>
    public static IContentFacetQuery<T> Limit<T>(this IContentFacetQuery<T> query, int count)
        where T : class, IContentData
    {
        // Limit uses the same narrowing as Skip for content queries.
        if (query is not ContentQuery<T> contentQuery)
        {
            throw new InvalidOperationException($"Limit is only supported on queries created by IGraphContentClient. Received type: {query.GetType().Name}");
        }

        // count is forwarded without a range check, so the concrete Limit alone decides how a zero
        // or negative page size is handled.
        contentQuery.Limit(count);
        return query;
    }

    /// <summary>
    /// Limits the number of items in the result.
    /// </summary>
    /// <typeparam name="T">The type of the content.</typeparam>
    /// <param name="query">The query.</param>
    /// <param name="count">The number of items to return.</param>
    /// <returns>The query instance, to allow chaining.</returns>
    public static IFacetQuery<T> Limit<T>(this IFacetQuery<T> query, int count)
        where T : class
    {
        // General typed queries must be Query<T> instances, as with Skip.
        if (query is not Query<T> contentQuery)
        {
            throw new InvalidOperationException($"Limit is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}");
        }

        contentQuery.Limit(count);
        return query;
    }

    /// <summary>
    /// Limits the number of items in the result.
    /// </summary>
    /// <param name="query">The query.</param>
    /// <param name="count">The number of items to return.</param>
    /// <returns>The query instance, to allow chaining.</returns>
    public static IFacetQuery Limit(this IFacetQuery query, int count)
    {
        if (query is not Query contentQuery)
        {
            throw new InvalidOperationException($"Limit is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}");
        }

        // The untyped Query receives the page size unchanged.
        contentQuery.Limit(count);
        return query;
    }

    /// <summary>
    /// Limits the number of items in the result.
    /// </summary>
    /// <typeparam name="T">The type of the content.</typeparam>
    /// <param name="query">The query.</param>
    /// <param name="count">The number of items to return.</param>
    /// <returns>The query instance, to allow chaining.</returns>
    public static IOrderedQuery<T> Limit<T>(this IOrderedQuery<T> query, int count)
        where T : class
    {
        // An ordered typed query can be limited only when it is a Query<T> instance.
        if (query is not Query<T> contentQuery)
        {
            throw new InvalidOperationException($"Limit is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}");
        }

        contentQuery.Limit(count);
        return query;
    }

    /// <summary>
    /// Limits the number of items in the result.
    /// </summary>
    /// <param name="query">The query.</param>
    /// <param name="count">The number of items to return.</param>
    /// <returns>The query instance, to allow chaining.</returns>
    public static IOrderedQuery Limit(this IOrderedQuery query, int count)
    {
        // The untyped ordered form also requires the non-generic Query class.
        if (query is not Query contentQuery)
        {
            throw new InvalidOperationException($"Limit is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}");
        }

        contentQuery.Limit(count);
        return query;
    }

    /// <summary>
    /// Includes total results count in the output.
    /// </summary>
    /// <typeparam name="T">The type of the content.</typeparam>
    /// <param name="query">The query.</param>
    /// <returns>The query instance, to allow chaining.</returns>
    public static IContentFacetQuery<T> IncludeTotal<T>(this IContentFacetQuery<T> query)
        where T : class, IContentData
    {
        // IncludeTotal takes no arguments. It only asks the concrete query to include the total
        // results count in its output, and it uses the same content-query check as the paging
        // methods.
        if (query is not ContentQuery<T> contentQuery)
        {
            throw new InvalidOperationException($"IncludeTotal is only supported on queries created by IGraphContentClient. Received type: {query.GetType().Name}");
        }

        // The call changes the receiver itself, so the request for a total stays in effect for
        // every later step of this chain.
        contentQuery.IncludeTotal();
        return query;
    }

    /// <summary>
    /// Includes total results count in the output.
    /// </summary>
    /// <typeparam name="T">The type of the content.</typeparam>
    /// <param name="query">The query.</param>
    /// <returns>The query instance, to allow chaining.</returns>
    public static IFacetQuery<T> IncludeTotal<T>(this IFacetQuery<T> query)
        where T : class
    {
        // General typed queries must be Query<T> instances.
        if (query is not Query<T> contentQuery)
        {
            throw new InvalidOperationException($"IncludeTotal is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}");
        }

        contentQuery.IncludeTotal();
        return query;
    }

    /// <summary>
    /// Includes total results count in the output.
    /// </summary>
    /// <param name="query">The query.</param>
    /// <returns>The query instance, to allow chaining.</returns>
    public static IFacetQuery IncludeTotal(this IFacetQuery query)
    {
        // Untyped queries must be the non-generic Query class.
        if (query is not Query contentQuery)
        {
            throw new InvalidOperationException($"IncludeTotal is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}");
        }

        contentQuery.IncludeTotal();
        return query;
    }

    /// <summary>
    /// Includes total results count in the output.
    /// </summary>
    /// <typeparam name="T">The type of the content.</typeparam>
    /// <param name="query">The query.</param>
    /// <returns>The query instance, to allow chaining.</returns>
    public static IOrderedQuery<T> IncludeTotal<T>(this IOrderedQuery<T> query)
        where T : class
    {
        // A total can also be requested after ordering, provided the ordered interface is a
        // Query<T> instance.
        if (query is not Query<T> contentQuery)
        {
            throw new InvalidOperationException($"IncludeTotal is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}");
        }

        contentQuery.IncludeTotal();
        return query;
    }

    /// <summary>
    /// Includes total results count in the output.
    /// </summary>
    /// <param name="query">The query.</param>
    /// <returns>The query instance, to allow chaining.</returns>
    public static IOrderedQuery IncludeTotal(this IOrderedQuery query)
    {
        // The untyped ordered form requires the non-generic Query class as well.
        if (query is not Query contentQuery)
        {
            throw new InvalidOperationException($"IncludeTotal is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}");
        }

        contentQuery.IncludeTotal();
        // The ordered reference is returned unchanged, which ends the set of overloads with the
        // same pass-through pattern they all share.
        return query;
    }
}
