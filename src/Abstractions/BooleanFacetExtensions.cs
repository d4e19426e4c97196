/*
 * Adds a boolean facet filter to Graph queries. Each overload confirms the object is the library's
 * ContentQuery<T>, Query<T> or non-generic Query, and throws InvalidOperationException naming the
 * runtime type otherwise. It returns the concrete query's own FacetSelected result, not the
 * reference it was given.
 */
using System.Linq.Expressions;
using EPiServer.Core;
using Dalnonix.Graph.Cms.Query.Implementation;

namespace Dalnonix.Graph.Cms.Query.Abstractions
{
    using Query = Dalnonix.Graph.Cms.Query.Implementation.Query;
    public static class BooleanFacetExtensions
    {
        /// <summary>
        /// Query the given facet with a Selected filter.
        /// The namespace is added automatically, so field `MaxResults` may be queries with `ContentLink.MaxResults`.
        /// </summary>
        public static IContentFacetQuery<T> FacetSelected<T>(this IContentFacetQuery<T> query, Expression<Func<T, bool>> selector, bool? selected = null, int? limit = null)
            where T : class, IContentData
        {
            // The selector must produce a bool, so only boolean properties can be chosen at
            // compile time.
            if (query is not ContentQuery<T> contentQuery)
                throw new InvalidOperationException($"{nameof(FacetSelected)} is only supported on queries created by IGraphContentClient. Received type: {query.GetType().Name}");
            // Both selected and limit are forwarded as given, including null for either; what null
            // means is decided by ContentQuery<T>.FacetSelected.
            return contentQuery.FacetSelected(selector, selected, limit);
        }

        /// <summary>
        /// Query the given facet with a Selected filter.
        /// The namespace is added automatically, so field `MaxResults` may be queries with `ContentLink.MaxResults`.
        /// </summary>
        public static IFacetQuery<T> FacetSelected<T>(this IFacetQuery<T> query, Expression<Func<T, bool>> selector, bool? selected = null, int? limit = null)
            where T : class
        {
            if (query is not Query<T> typedQuery)
                throw new InvalidOperationException($"{nameof(FacetSelected)} is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}");
            // Any class T works here, as long as the object is a Query<T>.
            return typedQuery.FacetSelected(selector, selected, limit);
        }

        /// <summary>
        /// Query the given facet with a Selected filter.
        /// Uses as string values for the boolean, as that is what we get back from the facet definition.
        /// </summary>
        public static IFacetQuery FacetSelected(this IFacetQuery query, string fieldName, bool? selected = null, int? limit = null)
        {
            // The untyped form names the field by string, so nothing checks here that the field is
            // boolean.
            if (query is not Query typedQuery)
                throw new InvalidOperationException($"{nameof(FacetSelected)} is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}");
            return typedQuery.FacetSelected(fieldName, selected, limit);
        }
    }
}
