/*
 * Extension methods that set one or more query locales on each query shape the library exposes.
 * Each overload narrows the interface to its concrete query class, calls that class's SetLocale
 * with the locales array, and returns the same reference it was given. This way the chain keeps
 * its original interface type.
 */
using System;
using EPiServer.Core;
using Dalnonix.Graph.Cms.Query.Implementation;

namespace Dalnonix.Graph.Cms.Query.Abstractions;
using Query = Dalnonix.Graph.Cms.Query.Implementation.Query;

/// <summary>
/// Contains <see cref="SetLocale{T}(Dalnonix.Graph.Cms.Query.Abstractions.IContentFacetQuery{T},Dalnonix.Graph.Cms.Query.Abstractions.QueryLocale[])"/> extension methods.
/// </summary>
public static class LocaleExtensions
{
    /// <summary>
    /// Sets the locale(s) for the content query.
    /// </summary>
    public static IContentFacetQuery<T> SetLocale<T>(this IContentFacetQuery<T> query, params QueryLocale[] locales)
        where T : class, IContentData
    {
        // The content-facing overload requires ContentQuery<T>, while the other typed overloads
        // require Query<T>.
        if (query is not ContentQuery<T> contentQuery)
        {
            throw new InvalidOperationException($"SetLocale is only supported on queries created by IGraphContentClient. Received type: {query.GetType().Name}");
        }

        // The params array is passed through as given. A call with no locales passes an empty
        // array, and the concrete SetLocale decides how to treat it.
        contentQuery.SetLocale(locales);
        // The input is returned rather than a new object, so the locale setting lives on this
        // query instance.
        return query;
    }

    /// <summary>
    /// Sets the locale(s) for the query.
    /// </summary>
    public static IFacetQuery<T> SetLocale<T>(this IFacetQuery<T> query, params QueryLocale[] locales)
        where T : class
    {
        if (query is not Query<T> contentQuery)
        {
            throw new InvalidOperationException($"SetLocale is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}");
        }

        contentQuery.SetLocale(locales);
        return query;
    }

    /// <summary>
    /// Sets the locale(s) for the query.
    /// </summary>
    public static IOrderedQuery<T> SetLocale<T>(this IOrderedQuery<T> query, params QueryLocale[] locales)
        where T : class
    {
        // An ordered query is accepted only when it is a Query<T> instance; otherwise this throws.
        if (query is not Query<T> contentQuery)
        {
            throw new InvalidOperationException($"SetLocale is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}");
        }

        contentQuery.SetLocale(locales);
        return query;
    }

    /// <summary>
    /// Sets the locale(s) for the content query.
    /// </summary>
    public static IFacetQuery SetLocale(this IFacetQuery query, params QueryLocale[] locales)
    {
        // For the untyped query shape, the receiver must be the non-generic Query class.
        if (query is not Query contentQuery)
        {
            throw new InvalidOperationException($"SetLocale is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}");
        }

        contentQuery.SetLocale(locales);
        return query;
    }

    /// <summary>
    /// Sets the locale(s) for the content query.
    /// </summary>
    public static IOrderedQuery SetLocale(this IOrderedQuery query, params QueryLocale[] locales)
    {
        if (query is not Query contentQuery)
        {
            throw new InvalidOperationException($"SetLocale is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}");
        }

        contentQuery.SetLocale(locales);
        return query;
    }
}
