/*
 * Adds Track extension methods to each public query interface. Every overload downcasts the query
 * to the concrete ContentQuery<T>, Query<T> or Query class and calls its Track method, with or
 * without a source string. It then returns the very same object, typed as the interface it was
 * called on, so a fluent chain keeps its static type. A query of any other runtime type, such as a
 * wrapper implementing the interface, throws InvalidOperationException naming that type.
 */
using Dalnonix.Graph.Cms.Query.Implementation;
using Dalnonix.Graph.Core.Client;

namespace Dalnonix.Graph.Cms.Query.Abstractions
{
    using Query = Dalnonix.Graph.Cms.Query.Implementation.Query;
	/// <summary>
	/// Extension methods for internal query types that add client-side behavior.
	/// </summary>
	public static class AnalyticsExtensions
	{
		/// <summary>
		/// Ordered content queries must be backed by ContentQuery&lt;T&gt;. The returned reference
		/// is the argument itself, so whatever Track records stays on that query object.
		/// </summary>
		public static IOrderedContentQuery<T> Track<T>(this IOrderedContentQuery<T> query) where T : class, EPiServer.Core.IContentData
		{
			// A null query also yields null here. The message then calls query.GetType(), which
			// throws NullReferenceException rather than InvalidOperationException.
			var contentQuery = query as ContentQuery<T>;
			if (contentQuery is null)
				throw new InvalidOperationException($"Track is only supported on queries created by {nameof(IGraphContentClient)}. Received type: {query.GetType().Name}");
			contentQuery.Track();
			return query;
		}

		/// <summary>
		/// Generic non-content queries must be Query&lt;T&gt;; the error names IGraphClient rather
		/// than IGraphContentClient.
		/// </summary>
		public static IOrderedQuery<T> Track<T>(this IOrderedQuery<T> query) where T : class
		{
			var q = query as Query<T>;
			if (q is null)
				throw new InvalidOperationException($"Track is only supported on queries created by {nameof(IGraphClient)}. Received type: {query.GetType().Name}");
			q.Track();
			return query;
		}

		/// <summary>
		/// Non-generic queries cast to the non-generic Query class, not to Query&lt;T&gt;.
		/// </summary>
		public static IOrderedQuery Track(this IOrderedQuery query)
		{
			var q = query as Query;
			if (q is null)
				throw new InvalidOperationException($"Track is only supported on queries created by {nameof(IGraphClient)}. Received type: {query.GetType().Name}");
			q.Track();
			return query;
		}

		/// <summary>
		/// Uses the same ContentQuery&lt;T&gt; cast as the ordered form; these overloads differ
		/// only in the interface type they return.
		/// </summary>
		public static IContentQuery<T> Track<T>(this IContentQuery<T> query) where T : class, EPiServer.Core.IContentData
		{
			var contentQuery = query as ContentQuery<T>;
			if (contentQuery is null)
				throw new InvalidOperationException($"Track is only supported on queries created by {nameof(IGraphContentClient)}. Received type: {query.GetType().Name}");
			contentQuery.Track();
			return query;
		}

		/// <summary>
		/// Facet content queries also need a ContentQuery&lt;T&gt; underneath; returning
		/// IContentFacetQuery&lt;T&gt; keeps facet calls available on the chain.
		/// </summary>
		public static IContentFacetQuery<T> Track<T>(this IContentFacetQuery<T> query) where T : class, EPiServer.Core.IContentData
		{
			var contentQuery = query as ContentQuery<T>;
			if (contentQuery is null)
				throw new InvalidOperationException($"Track is only supported on queries created by {nameof(IGraphContentClient)}. Received type: {query.GetType().Name}");
			contentQuery.Track();
			return query;
		}

		public static IQuery<T> Track<T>(this IQuery<T> query) where T : class
		{
			var q = query as Query<T>;
			if (q is null)
				throw new InvalidOperationException($"Track is only supported on queries created by {nameof(IGraphClient)}. Received type: {query.GetType().Name}");
			q.Track();
			return query;
		}

		/// <summary>
		/// Same Query&lt;T&gt; cast as the other generic overloads, returned as
		/// IFacetQuery&lt;T&gt;.
		/// </summary>
		public static IFacetQuery<T> Track<T>(this IFacetQuery<T> query) where T : class
		{
			var q = query as Query<T>;
			if (q is null)
				throw new InvalidOperationException($"Track is only supported on queries created by {nameof(IGraphClient)}. Received type: {query.GetType().Name}");
			q.Track();
			return query;
		}

		public static IQuery Track(this IQuery query)
		{
			var q = query as Query;
			if (q is null)
				throw new InvalidOperationException($"Track is only supported on queries created by {nameof(IGraphClient)}. Received type: {query.GetType().Name}");
			q.Track();
			return query;
		}

		/// <summary>
		/// Non-generic facet queries cast to Query and come back as IFacetQuery.
		/// </summary>
		public static IFacetQuery Track(this IFacetQuery query)
		{
			var q = query as Query;
			if (q is null)
				throw new InvalidOperationException($"Track is only supported on queries created by {nameof(IGraphClient)}. Received type: {query.GetType().Name}");
			q.Track();
			return query;
		}

		// Source-aware overloads
		public static IOrderedContentQuery<T> Track<T>(this IOrderedContentQuery<T> query, string source) where T : class, EPiServer.Core.IContentData
		{
			// The source string is passed to Track(source) unchanged; null or empty values are not
			// checked here.
			var contentQuery = query as ContentQuery<T>;
			if (contentQuery is null)
				throw new InvalidOperationException($"Track is only supported on queries created by {nameof(IGraphContentClient)}. Received type: {query.GetType().Name}");
			contentQuery.Track(source);
			return query;
		}

		public static IOrderedQuery<T> Track<T>(this IOrderedQuery<T> query, string source) where T : class
		{
			var q = query as Query<T>;
			if (q is null)
				throw new InvalidOperationException($"Track is only supported on queries created by {nameof(IGraphClient)}. Received type: {query.GetType().Name}");
			q.Track(source);
			return query;
		}

		/// <summary>
		/// Like the sourceless form, this returns the argument itself, so the ordered interface
		/// type is kept.
		/// </summary>
		public static IOrderedQuery Track(this IOrderedQuery query, string source)
		{
			var q = query as Query;
			if (q is null)
				throw new InvalidOperationException($"Track is only supported on queries created by {nameof(IGraphClient)}. Received type: {query.GetType().Name}");
			q.Track(source);
			return query;
		}

		public static IContentQuery<T> Track<T>(this IContentQuery<T> query, string source) where T : class, EPiServer.Core.IContentData
		{
			var contentQuery = query as ContentQuery<T>;
			if (contentQuery is null)
				throw new InvalidOperationException($"Track is only supported on queries created by {nameof(IGraphContentClient)}. Received type: {query.GetType().Name}");
			contentQuery.Track(source);
			return query;
		}

		/// <summary>
		/// The content facet form needs ContentQuery&lt;T&gt; as well, with the source passed
		/// through.
		/// </summary>
		public static IContentFacetQuery<T> Track<T>(this IContentFacetQuery<T> query, string source) where T : class, EPiServer.Core.IContentData
		{
			var contentQuery = query as ContentQuery<T>;
			if (contentQuery is null)
				throw new InvalidOperationException($"Track is only supported on queries created by {nameof(IGraphContentClient)}. Received type: {query.GetType().Name}");
			contentQuery.Track(source);
			return query;
		}

		public static IQuery<T> Track<T>(this IQuery<T> query, string source) where T : class
		{
			var q = query as Query<T>;
			if (q is null)
				throw new InvalidOperationException($"Track is only supported on queries created by {nameof(IGraphClient)}. Received type: {query.GetType().Name}");
			q.Track(source);
			return query;
		}

		public static IFacetQuery<T> Track<T>(this IFacetQuery<T> query, string source) where T : class
		{
			var q = query as Query<T>;
			if (q is null)
				throw new InvalidOperationException($"Track is only supported on queries created by {nameof(IGraphClient)}. Received type: {query.GetType().Name}");
			q.Track(source);
			return query;
		}

		/// <summary>
		/// Source-aware overload for non-generic queries, with the same type check and exception as
		/// Track(IQuery).
		/// </summary>
		public static IQuery Track(this IQuery query, string source)
		{
			var q = query as Query;
			if (q is null)
				throw new InvalidOperationException($"Track is only supported on queries created by {nameof(IGraphClient)}. Received type: {query.GetType().Name}");
			q.Track(source);
			return query;
		}

		public static IFacetQuery Track(this IFacetQuery query, string source)
		{
			var q = query as Query;
			if (q is null)
				throw new InvalidOperationException($"Track is only supported on queries created by {nameof(IGraphClient)}. Received type: {query.GetType().Name}");
			// Follows the same pattern as the rest: cast to Query, pass the source, return the
			// original query.
			q.Track(source);
			return query;
		}
	}
}
