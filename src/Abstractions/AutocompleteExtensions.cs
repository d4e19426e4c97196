/*
 * Adds autocomplete suggestions to Graph queries through extension methods on each query
 * interface. Every overload checks at runtime that the object is the library's ContentQuery<T>,
 * Query<T> or non-generic Query, and otherwise throws InvalidOperationException with the runtime
 * type name. On a match, the field, search value and optional limit are forwarded to the concrete
 * query's Autocomplete method. The caller's original reference comes back, so the chain stays on
 * the same interface. Generic overloads take the field either as a lambda selector or as a field
 * name string, while untyped queries take only the string.
 */
using System.Linq.Expressions;
using EPiServer.Core;
using Dalnonix.Graph.Cms.Query.Implementation;

namespace Dalnonix.Graph.Cms.Query.Abstractions
{
    using Query = Dalnonix.Graph.Cms.Query.Implementation.Query;
    /// <summary>
    /// Autocomplete extensions for Dalnonix Graph queries.
    /// Enables autocomplete suggestions via the query-level autocomplete argument.
    /// </summary>
    public static class AutocompleteExtensions
    {
        // --- IContentFacetQuery based ---

        /// <summary>
        /// Enables autocomplete suggestions for the queried field.
        /// Uses a selector expression to determine the field name.
        /// </summary>
        public static IContentFacetQuery<T> Autocomplete<T, TProperty>(this IContentFacetQuery<T> query, Expression<Func<T, TProperty>> selector, string value, int? limit = null)
            where T : class, IContentData
        {
            // Only a ContentQuery<T> passes; other IContentFacetQuery<T> implementations, and
            // null, end in an exception before anything is forwarded.
            if (query is not ContentQuery<T> contentQuery)
                throw new InvalidOperationException($"{nameof(Autocomplete)} is only supported on queries created by IGraphContentClient. Received type: {query.GetType().Name}");

            // The selector is passed on as an expression tree and is not compiled or run here;
            // turning it into a field name is left to ContentQuery<T>.Autocomplete. A null limit
            // is forwarded unchanged.
            contentQuery.Autocomplete(selector, value, limit);
            return query;
        }

        /// <summary>
        /// Enables autocomplete suggestions for the queried field identified by its field name.
        /// </summary>
        public static IContentFacetQuery<T> Autocomplete<T>(this IContentFacetQuery<T> query, string fieldName, string value, int? limit = null)
            where T : class, IContentData
        {
            if (query is not ContentQuery<T> contentQuery)
                throw new InvalidOperationException($"{nameof(Autocomplete)} is only supported on queries created by IGraphContentClient. Received type: {query.GetType().Name}");

            // The field name and value are not checked; ContentQuery<T>.Autocomplete receives them
            // exactly as given.
            contentQuery.Autocomplete(fieldName, value, limit);
            return query;
        }

        // --- IFacetQuery<T> based ---

        /// <summary>
        /// Enables autocomplete suggestions for the queried field.
        /// </summary>
        public static IFacetQuery<T> Autocomplete<T, TProperty>(this IFacetQuery<T> query, Expression<Func<T, TProperty>> selector, string value, int? limit = null)
            where T : class
        {
            // Generic facet queries only need to be a Query<T>, so T can be any class, not just
            // IContentData.
            if (query is not Query<T> typedQuery)
                throw new InvalidOperationException($"{nameof(Autocomplete)} is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}");

            typedQuery.Autocomplete(selector, value, limit);
            // The incoming reference is returned, and the value from Query<T>.Autocomplete is not
            // used.
            return query;
        }

        /// <summary>
        /// Enables autocomplete suggestions for the queried field identified by its field name.
        /// </summary>
        public static IFacetQuery<T> Autocomplete<T>(this IFacetQuery<T> query, string fieldName, string value, int? limit = null)
            where T : class
        {
            // The field name variant for IFacetQuery<T> skips selector resolution and forwards the
            // string directly.
            if (query is not Query<T> typedQuery)
                throw new InvalidOperationException($"{nameof(Autocomplete)} is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}");

            typedQuery.Autocomplete(fieldName, value, limit);
            return query;
        }

        // --- IOrderedQuery<T> based ---

        /// <summary>
        /// Enables autocomplete suggestions for the queried field.
        /// </summary>
        public static IOrderedQuery<T> Autocomplete<T, TProperty>(this IOrderedQuery<T> query, Expression<Func<T, TProperty>> selector, string value, int? limit = null)
            where T : class
        {
            // Ordered queries take the same path, so autocomplete can be added after ordering
            // without leaving IOrderedQuery<T>.
            if (query is not Query<T> typedQuery)
                throw new InvalidOperationException($"{nameof(Autocomplete)} is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}");

            typedQuery.Autocomplete(selector, value, limit);
            return query;
        }

        /// <summary>
        /// Enables autocomplete suggestions for the queried field identified by its field name.
        /// </summary>
        public static IOrderedQuery<T> Autocomplete<T>(this IOrderedQuery<T> query, string fieldName, string value, int? limit = null)
            where T : class
        {
            if (query is not Query<T> typedQuery)
                throw new InvalidOperationException($"{nameof(Autocomplete)} is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}");

            typedQuery.Autocomplete(fieldName, value, limit);
            return query;
        }

        // --- Non-Typed variants ---

        /// <summary>
        /// Enables autocomplete suggestions for the named field (non-typed).
        /// </summary>
        public static IFacetQuery Autocomplete(this IFacetQuery query, string fieldName, string value, int? limit = null)
        {
            // Untyped queries have no selector overload because there is no T to select from; they
            // match the non-generic Query class.
            if (query is not Query typedQuery)
                throw new InvalidOperationException($"{nameof(Autocomplete)} is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}");

            typedQuery.Autocomplete(fieldName, value, limit);
            return query;
        }

        /// <summary>
        /// Enables autocomplete suggestions for the named field (non-typed).
        /// </summary>
        public static IOrderedQuery Autocomplete(this IOrderedQuery query, string fieldName, string value, int? limit = null)
        {
            // Uses the same check and forwarding for ordered untyped queries and returns the
            // IOrderedQuery reference passed in.
            if (query is not Query typedQuery)
                throw new InvalidOperationException($"{nameof(Autocomplete)} is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}");

            typedQuery.Autocomplete(fieldName, value, limit);
            return query;
        }
    }

}
