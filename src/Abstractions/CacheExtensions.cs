/*
 * Lets a caller switch off caching for one Graph query or adjust its QueryCacheOptions through a
 * callback. Each overload targets one query interface and checks at runtime that the object is the
 * library's ContentQuery<T>, Query<T> or non-generic Query. Otherwise it throws
 * InvalidOperationException naming the runtime type. A matching object has the call forwarded to
 * its own WithoutCache or WithCacheOptions method. The caller gets back the same reference it
 * passed in, keeping its interface type for further chaining.
 */
using EPiServer.Core;
using Dalnonix.Graph.Cms.Query.Implementation;

namespace Dalnonix.Graph.Cms.Query.Abstractions
{
    using Query = Dalnonix.Graph.Cms.Query.Implementation.Query;
    public static class CacheExtensions
    {
        // --- IContentFacetQuery<T> ---

        /// <summary>
        /// Bypasses the cache entirely for this query.
        /// </summary>
        public static IContentFacetQuery<T> WithoutCache<T>(this IContentFacetQuery<T> query) where T : class, IContentData
        {
            // Only ContentQuery<T> is accepted; a null query fails the match and then throws from
            // query.GetType() while the message is built.
            if (query is not ContentQuery<T> contentQuery)
                throw new InvalidOperationException($"{nameof(WithoutCache)} is only supported on queries created by IGraphContentClient. Received type: {query.GetType().Name}");

            contentQuery.WithoutCache();
            // The instance method's return value is dropped, and the chain continues with the
            // incoming IContentFacetQuery<T> reference.
            return query;
        }

        // --- IFacetQuery<T> ---

        public static IFacetQuery<T> WithoutCache<T>(this IFacetQuery<T> query) where T : class
        {
            // Generic facet and ordered overloads require Query<T>, so T only has to be a class.
            if (query is not Query<T> typedQuery)
                throw new InvalidOperationException($"{nameof(WithoutCache)} is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}");

            typedQuery.WithoutCache();
            return query;
        }

        // --- IOrderedQuery<T> ---

        public static IOrderedQuery<T> WithoutCache<T>(this IOrderedQuery<T> query) where T : class
        {
            if (query is not Query<T> typedQuery)
                throw new InvalidOperationException($"{nameof(WithoutCache)} is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}");

            typedQuery.WithoutCache();
            return query;
        }

        // --- Non-Typed IFacetQuery ---

        public static IFacetQuery WithoutCache(this IFacetQuery query)
        {
            // Untyped queries are matched against the non-generic Query class.
            if (query is not Query typedQuery)
                throw new InvalidOperationException($"{nameof(WithoutCache)} is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}");

            typedQuery.WithoutCache();
            return query;
        }

        // --- Non-Typed IOrderedQuery ---

        public static IOrderedQuery WithoutCache(this IOrderedQuery query)
        {
            if (query is not Query typedQuery)
                throw new InvalidOperationException($"{nameof(WithoutCache)} is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}");

            // Returns the IOrderedQuery reference unchanged, so an ordered untyped query can drop
            // caching without losing its ordering interface.
            typedQuery.WithoutCache();
            return query;
        }

        /// <summary>
        /// Configures the cache options using a callback.
        /// </summary>
        public static IContentFacetQuery<T> WithCacheOptions<T>(this IContentFacetQuery<T> query, Action<QueryCacheOptions> configure) where T : class, IContentData
        {
            // The configure callback is passed on unchanged without a null check. It is not
            // invoked here, so its effect depends on ContentQuery<T>.WithCacheOptions.
            if (query is not ContentQuery<T> contentQuery)
                throw new InvalidOperationException($"{nameof(WithCacheOptions)} is only supported on queries created by IGraphContentClient. Received type: {query.GetType().Name}");

            contentQuery.WithCacheOptions(configure);
            return query;
        }
        // --- IFacetQuery<T> ---

        public static IFacetQuery<T> WithCacheOptions<T>(this IFacetQuery<T> query, Action<QueryCacheOptions> configure) where T : class
        {
            if (query is not Query<T> typedQuery)
                throw new InvalidOperationException($"{nameof(WithCacheOptions)} is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}");

            typedQuery.WithCacheOptions(configure);
            return query;
        }

        // --- IOrderedQuery<T> ---

        public static IOrderedQuery<T> WithCacheOptions<T>(this IOrderedQuery<T> query, Action<QueryCacheOptions> configure) where T : class
        {
            // Ordered generic queries forward the callback the same way and return
            // IOrderedQuery<T>, so cache settings can be added after ordering.
            if (query is not Query<T> typedQuery)
                throw new InvalidOperationException($"{nameof(WithCacheOptions)} is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}");

            typedQuery.WithCacheOptions(configure);
            return query;
        }

        // --- Non-Typed IFacetQuery ---

        public static IFacetQuery WithCacheOptions(this IFacetQuery query, Action<QueryCacheOptions> configure)
        {
            // Untyped facet queries get the callback forwarded to Query.WithCacheOptions as is.
            if (query is not Query typedQuery)
                throw new InvalidOperationException($"{nameof(WithCacheOptions)} is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}");

            typedQuery.WithCacheOptions(configure);
            return query;
        }

        // --- Non-Typed IOrderedQuery ---

        public static IOrderedQuery WithCacheOptions(this IOrderedQuery query, Action<QueryCacheOptions> configure)
        {
            // Uses the same forwarding for ordered untyped queries and returns the IOrderedQuery
            // passed in.
            if (query is not Query typedQuery)
                throw new InvalidOperationException($"{nameof(WithCacheOptions)} is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}");

            typedQuery.WithCacheOptions(configure);
            return query;
        }
    }
}
