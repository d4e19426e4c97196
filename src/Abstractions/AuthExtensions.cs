/*
 * Lets a caller choose whose permissions a Graph query runs with: the current user, a given
 * IPrincipal, an explicit username with roles, or a QueryAuthOptions callback. Every overload
 * targets one query interface and checks at runtime that the object is the library's own
 * ContentQuery<T>, generic Query<T> or non-generic Query. If it is not, the overload throws
 * InvalidOperationException naming the runtime type. A matching object gets the call forwarded to
 * its instance method of the same name. The current-user, principal and callback forms hand back
 * the reference they were given, while the username forms return whatever the concrete query
 * returns.
 */
using System.Linq.Expressions;
using System.Security.Principal;
using EPiServer.Core;
using Dalnonix.Graph.Cms.Query.Implementation;

namespace Dalnonix.Graph.Cms.Query.Abstractions
{
    using Query = Dalnonix.Graph.Cms.Query.Implementation.Query;
    /// <summary>
    /// Authentication extensions for Dalnonix Graph queries.
    /// These are optional methods that only work when content delivery authentication is enabled.
    /// </summary>
    public static class AuthExtensions
    {
        // --- IContentFacetQuery ---

        /// <summary>
        /// Sets the authentication mode to AsCurrentUser, querying with the current user's permissions.
        /// Only available when content delivery authentication is enabled.
        /// </summary>
        public static IContentFacetQuery<T> AsCurrentUser<T>(this IContentFacetQuery<T> query) where T : class, IContentData
        {
            // Only ContentQuery<T> instances pass, and any other IContentFacetQuery<T>
            // implementation fails here. A null query also fails the match, and query.GetType() in
            // the message then throws NullReferenceException rather than the
            // InvalidOperationException.
            if (query is not ContentQuery<T> contentQuery)
                throw new InvalidOperationException($"{nameof(AsCurrentUser)} is only supported on queries created by IGraphContentClient. Received type: {query.GetType().Name}");

            contentQuery.AsCurrentUser();
            // Returning the original reference keeps the caller on IContentFacetQuery<T>, so facet
            // methods stay available in the chain.
            return query;
        }

        // --- IFacetQuery<T> ---

        public static IFacetQuery<T> AsCurrentUser<T>(this IFacetQuery<T> query) where T : class
        {
            // The generic facet and ordered overloads accept any Query<T>, so T only needs to be a
            // class, not IContentData.
            if (query is not Query<T> typedQuery)
                throw new InvalidOperationException($"{nameof(AsCurrentUser)} is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}");

            typedQuery.AsCurrentUser();
            return query;
        }

        // --- IOrderedQuery<T> ---

        public static IOrderedQuery<T> AsCurrentUser<T>(this IOrderedQuery<T> query) where T : class
        {
            if (query is not Query<T> typedQuery)
                throw new InvalidOperationException($"{nameof(AsCurrentUser)} is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}");

            typedQuery.AsCurrentUser();
            // The same pattern applies to an already ordered query: the caller keeps
            // IOrderedQuery<T>, so ordering-specific calls can still follow.
            return query;
        }

        // --- Non-Typed IFacetQuery ---

        public static IFacetQuery AsCurrentUser(this IFacetQuery query)
        {
            // The untyped overloads match the non-generic Query class instead of Query<T>.
            if (query is not Query typedQuery)
                throw new InvalidOperationException($"{nameof(AsCurrentUser)} is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}");

            typedQuery.AsCurrentUser();
            // Returns the IFacetQuery reference it received, keeping facet methods available to
            // the untyped chain.
            return query;
        }

        // --- Non-Typed IOrderedQuery ---

        public static IOrderedQuery AsCurrentUser(this IOrderedQuery query)
        {
            if (query is not Query typedQuery)
                throw new InvalidOperationException($"{nameof(AsCurrentUser)} is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}");

            typedQuery.AsCurrentUser();
            return query;
        }
        /// <summary>
        /// Sets the authentication mode to AsUser, querying as the specified user principal.
        /// Only available when content delivery authentication is enabled.
        /// </summary>
        public static IContentFacetQuery<T> AsUser<T>(this IContentFacetQuery<T> query, IPrincipal principal) where T : class, IContentData
        {
            // The principal is forwarded without a null check here, so whatever
            // ContentQuery<T>.AsUser does with null decides the outcome.
            if (query is not ContentQuery<T> contentQuery)
                throw new InvalidOperationException($"{nameof(AsUser)} is only supported on queries created by IGraphContentClient. Received type: {query.GetType().Name}");
            contentQuery.AsUser(principal);
            return query;
        }
        // --- IFacetQuery<T> ---

        public static IFacetQuery<T> AsUser<T>(this IFacetQuery<T> query, IPrincipal principal) where T : class
        {
            if (query is not Query<T> typedQuery)
                throw new InvalidOperationException($"{nameof(AsUser)} is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}");

            // Forwards the principal to the Query<T> instance and, as with AsCurrentUser, returns
            // the incoming reference rather than the instance call's result.
            typedQuery.AsUser(principal);
            return query;
        }

        // --- IOrderedQuery<T> ---

        public static IOrderedQuery<T> AsUser<T>(this IOrderedQuery<T> query, IPrincipal principal) where T : class
        {
            if (query is not Query<T> typedQuery)
                throw new InvalidOperationException($"{nameof(AsUser)} is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}");

            typedQuery.AsUser(principal);
            return query;
        }

        // --- Non-Typed IFacetQuery ---

        public static IFacetQuery AsUser(this IFacetQuery query, IPrincipal principal)
        {
            if (query is not Query typedQuery)
                throw new InvalidOperationException($"{nameof(AsUser)} is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}");

            typedQuery.AsUser(principal);
            return query;
        }

        // --- Non-Typed IOrderedQuery ---

        public static IOrderedQuery AsUser(this IOrderedQuery query, IPrincipal principal)
        {
            if (query is not Query typedQuery)
                throw new InvalidOperationException($"{nameof(AsUser)} is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}");

            // Returned as IOrderedQuery, so the caller keeps the ordered interface after choosing
            // the user.
            typedQuery.AsUser(principal);
            return query;
        }
        /// <summary>
        /// Sets the authentication mode to AsUser with an explicit username and optional roles.
        /// Does not require an IPrincipal instance. Only available when content delivery authentication is enabled.
        /// </summary>
        public static IContentQuery<T> AsUser<T>(this IContentQuery<T> query, string username, params IEnumerable<string> roles) where T : class, IContentData
        {
            // The username is validated before the type check, so a null, empty or whitespace name
            // throws ArgumentException even when the query type would also be rejected. Calling
            // with no roles passes an empty collection, because roles is a params
            // IEnumerable<string>.
            ArgumentException.ThrowIfNullOrWhiteSpace(username);

            if (query is not ContentQuery<T> contentQuery)
                throw new InvalidOperationException($"{nameof(AsUser)} with explicit username is only supported on queries created by IGraphContentClient. Received type: {query.GetType().Name}");

            // Unlike the principal overloads, this returns the concrete query's own result, typed
            // as IContentQuery<T>, rather than the incoming reference.
            return contentQuery.AsUser(username, roles);
        }

        /// <summary>
        /// Sets the authentication mode to AsUser with an explicit username and optional roles.
        /// Does not require an IPrincipal instance. Only available when content delivery authentication is enabled.
        /// </summary>
        public static IQuery<T> AsUser<T>(this IQuery<T> query, string username, params IEnumerable<string> roles) where T : class
        {
            // Uses the same validation order as the content variant: a blank username throws
            // ArgumentException before the Query<T> check.
            ArgumentException.ThrowIfNullOrWhiteSpace(username);

            if (query is not Query<T> typedQuery)
                throw new InvalidOperationException($"{nameof(AsUser)} with explicit username is only supported on queries created by IGraphContentClient. Received type: {query.GetType().Name}");

            // Returns whatever Query<T>.AsUser(username, roles) produces, typed as IQuery<T>.
            return typedQuery.AsUser(username, roles);
        }

        /// <summary>
        /// Sets the authentication mode to AsUser with an explicit username and optional roles.
        /// Does not require an IPrincipal instance. Only available when content delivery authentication is enabled.
        /// </summary>
        public static IQuery AsUser(this IQuery query, string username, params IEnumerable<string> roles)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(username);

            if (query is not Query typedQuery)
                throw new InvalidOperationException($"{nameof(AsUser)} with explicit username is only supported on queries created by IGraphContentClient. Received type: {query.GetType().Name}");
            return typedQuery.AsUser(username, roles);
        }

        /// <summary>
        /// Configures the authentication options using a callback.
        /// </summary>
        public static IContentFacetQuery<T> WithAuth<T>(this IContentFacetQuery<T> query, Action<QueryAuthOptions> configure) where T : class, IContentData
        {
            // The configure callback is passed on as is; this overload neither invokes it nor
            // checks it for null.
            if (query is not ContentQuery<T> contentQuery)
                throw new InvalidOperationException($"{nameof(WithAuth)} is only supported on queries created by IGraphContentClient. Received type: {query.GetType().Name}");

            contentQuery.WithAuth(configure);
            return query;
        }
        // --- IFacetQuery<T> ---

        public static IFacetQuery<T> WithAuth<T>(this IFacetQuery<T> query, Action<QueryAuthOptions> configure) where T : class
        {
            if (query is not Query<T> typedQuery)
                throw new InvalidOperationException($"{nameof(WithAuth)} is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}");

            typedQuery.WithAuth(configure);
            return query;
        }

        // --- IOrderedQuery<T> ---

        public static IOrderedQuery<T> WithAuth<T>(this IOrderedQuery<T> query, Action<QueryAuthOptions> configure) where T : class
        {
            if (query is not Query<T> typedQuery)
                throw new InvalidOperationException($"{nameof(WithAuth)} is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}");

            // The callback is handed to Query<T>.WithAuth unchanged, and any QueryAuthOptions it
            // sets apply through that method.
            typedQuery.WithAuth(configure);
            return query;
        }

        // --- Non-Typed IFacetQuery ---

        public static IFacetQuery WithAuth(this IFacetQuery query, Action<QueryAuthOptions> configure)
        {
            if (query is not Query typedQuery)
                throw new InvalidOperationException($"{nameof(WithAuth)} is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}");

            typedQuery.WithAuth(configure);
            return query;
        }

        // --- Non-Typed IOrderedQuery ---

        public static IOrderedQuery WithAuth(this IOrderedQuery query, Action<QueryAuthOptions> configure)
        {
            if (query is not Query typedQuery)
                throw new InvalidOperationException($"{nameof(WithAuth)} is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}");

            // Non-generic ordered queries follow the same callback forwarding, and the
            // IOrderedQuery reference passed in is what comes back.
            typedQuery.WithAuth(configure);
            return query;
        }
    }
}
