/*
 * Adds WithName and WithDisplayFilters to the content query interface and to the generic and
 * non-generic facet and ordered query interfaces. Each method is a thin guard. It confirms the
 * receiver is the concrete ContentQuery<T>, Query<T> or Query, and throws
 * InvalidOperationException with the runtime type name if not. It then forwards the call to the
 * same-named method on that class and returns the original receiver for chaining. No state is kept
 * here; whatever the name or filters do is handled by the query object.
 */
using EPiServer.Core;
using Dalnonix.Graph.Cms.Query.Implementation;
using System;

namespace Dalnonix.Graph.Cms.Query.Abstractions;
using Query = Dalnonix.Graph.Cms.Query.Implementation.Query;

/// <summary>
/// Provides extension methods for configuring queries.
/// </summary>
public static class QueryConfigExtensions
{
	/// <summary>
	/// Configures the query with a name that can be used as the cache key for the query.
	/// This helps distinguish queries and improves instrumentation data.
	/// </summary>
	/// <typeparam name="T">The type of content being queried.</typeparam>
	/// <param name="query">The query instance to configure.</param>
	/// <param name="name">The name for the query configuration.</param>
	/// <returns>The query instance for method chaining.</returns>
	public static IContentFacetQuery<T> WithName<T>(this IContentFacetQuery<T> query, string name)
		where T : class, IContentData
	{
		// WithName needs the concrete ContentQuery<T>; any other IContentFacetQuery<T> implementer
		// fails here before the name is used.
		if (query is not ContentQuery<T> queryObj)
		{
			throw new InvalidOperationException(
				$"WithName is only supported on queries created by IGraphContentClient. Received type: {query.GetType().Name}"
			);
		}

		// The name goes to ContentQuery<T>.WithName unchanged; this wrapper does no null or empty
		// check, so that decision belongs to the inner method.
		queryObj.WithName(name);
		// The receiver is returned, so a chain such as WithName("news").WithDisplayFilters() stays
		// on the same IContentFacetQuery<T> object.
		return query;
	}

	/// <summary>
	/// Configures the query with a name that can be used as the cache key for the query.
	/// This helps distinguish queries and improves instrumentation data.
	/// </summary>
	/// <typeparam name="T">The type of content being queried.</typeparam>
	/// <param name="query">The query instance to configure.</param>
	/// <param name="name">The name for the query configuration.</param>
	/// <returns>The query instance for method chaining.</returns>
	public static IFacetQuery<T> WithName<T>(this IFacetQuery<T> query, string name)
		where T : class
	{
		// The general generic interfaces need only T : class and are checked against Query<T>
		// instead.
		if (query is not Query<T> queryObj)
		{
			throw new InvalidOperationException(
				$"WithName is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}"
			);
		}

		// Forwarded as received to Query<T>.WithName.
		queryObj.WithName(name);
		// Returned as IFacetQuery<T>, keeping the facet interface for later calls.
		return query;
	}

	/// <summary>
	/// Configures the query with a name that can be used as the cache key for the query.
	/// This helps distinguish queries and improves instrumentation data.
	/// </summary>
	/// <typeparam name="T">The type of content being queried.</typeparam>
	/// <param name="query">The query instance to configure.</param>
	/// <param name="name">The name for the query configuration.</param>
	/// <returns>The query instance for method chaining.</returns>
	public static IOrderedQuery<T> WithName<T>(this IOrderedQuery<T> query, string name)
		where T : class
	{
		// IOrderedQuery<T> shares the Query<T> gate, so naming can follow an ordering step.
		if (query is not Query<T> queryObj)
		{
			throw new InvalidOperationException(
				$"WithName is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}"
			);
		}

		queryObj.WithName(name);
		// The receiver comes back typed IOrderedQuery<T>, not as a plain query.
		return query;
	}

	/// <summary>
	/// Configures the query with a name that can be used as the cache key for the query.
	/// This helps distinguish queries and improves instrumentation data.
	/// </summary>
	/// <param name="query">The query instance to configure.</param>
	/// <param name="name">The name for the query configuration.</param>
	/// <returns>The query instance for method chaining.</returns>
	public static IFacetQuery WithName(this IFacetQuery query, string name)
	{
		// Non-generic receivers are checked against the non-generic Query class.
		if (query is not Query queryObj)
		{
			throw new InvalidOperationException(
				$"WithName is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}"
			);
		}

		// The name is forwarded unchanged to Query.WithName.
		queryObj.WithName(name);
		return query;
	}

	/// <summary>
	/// Configures the query with a name that can be used as the cache key for the query.
	/// This helps distinguish queries and improves instrumentation data.
	/// </summary>
	/// <param name="query">The query instance to configure.</param>
	/// <param name="name">The name for the query configuration.</param>
	/// <returns>The query instance for method chaining.</returns>
	public static IOrderedQuery WithName(this IOrderedQuery query, string name)
	{
		if (query is not Query queryObj)
		{
			throw new InvalidOperationException(
				$"WithName is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}"
			);
		}

		// Same forwarding for the non-generic ordered form; the receiver keeps its IOrderedQuery
		// type.
		queryObj.WithName(name);
		return query;
	}

	/// <summary>
	/// Excludes common display filters (status, language, base type) from the query.
	/// </summary>
	/// <typeparam name="T">The type of content being queried.</typeparam>
	/// <param name="query">The query instance to configure.</param>
	/// <returns>The query instance for method chaining.</returns>
	public static IContentFacetQuery<T> WithDisplayFilters<T>(this IContentFacetQuery<T> query)
		where T : class, IContentData
	{
		// WithDisplayFilters takes no arguments, so the type check is the only way this wrapper
		// itself can fail.
		if (query is not ContentQuery<T> queryObj)
		{
			throw new InvalidOperationException(
				$"WithDisplayFilters is only supported on queries created by IGraphContentClient. Received type: {query.GetType().Name}"
			);
		}

		// Which filters are applied is decided by ContentQuery<T>.WithDisplayFilters; this method
		// only forwards the call.
		queryObj.WithDisplayFilters();
		// Returning the receiver lets the call sit anywhere in a fluent chain without changing its
		// static type.
		return query;
	}

	/// <summary>
	/// Excludes common display filters (status, language, base type) from the query.
	/// </summary>
	/// <typeparam name="T">The type of content being queried.</typeparam>
	/// <param name="query">The query instance to configure.</param>
	/// <returns>The query instance for method chaining.</returns>
	public static IFacetQuery<T> WithDisplayFilters<T>(this IFacetQuery<T> query)
		where T : class
	{
		// The generic facet form uses the Query<T> gate with T : class only.
		if (query is not Query<T> queryObj)
		{
			throw new InvalidOperationException(
				$"WithDisplayFilters is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}"
			);
		}

		// Forwarded to Query<T>.WithDisplayFilters with no arguments.
		queryObj.WithDisplayFilters();
		return query;
	}

	/// <summary>
	/// Excludes common display filters (status, language, base type) from the query.
	/// </summary>
	/// <typeparam name="T">The type of content being queried.</typeparam>
	/// <param name="query">The query instance to configure.</param>
	/// <returns>The query instance for method chaining.</returns>
	public static IOrderedQuery<T> WithDisplayFilters<T>(this IOrderedQuery<T> query)
		where T : class
	{
		// The generic ordered form is checked against the same Query<T> class.
		if (query is not Query<T> queryObj)
		{
			throw new InvalidOperationException(
				$"WithDisplayFilters is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}"
			);
		}

		queryObj.WithDisplayFilters();
		return query;
	}

	/// <summary>
	/// Excludes common display filters (status, language, base type) from the query.
	/// </summary>
	/// <param name="query">The query instance to configure.</param>
	/// <returns>The query instance for method chaining.</returns>
	public static IFacetQuery WithDisplayFilters(this IFacetQuery query)
	{
		// The non-generic facet form checks against the non-generic Query class.
		if (query is not Query queryObj)
		{
			throw new InvalidOperationException(
				$"WithDisplayFilters is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}"
			);
		}

		queryObj.WithDisplayFilters();
		return query;
	}

	/// <summary>
	/// Excludes common display filters (status, language, base type) from the query.
	/// </summary>
	/// <param name="query">The query instance to configure.</param>
	/// <returns>The query instance for method chaining.</returns>
	public static IOrderedQuery WithDisplayFilters(this IOrderedQuery query)
	{
		// The last display-filter overload uses the same check against Query.
		if (query is not Query queryObj)
		{
			throw new InvalidOperationException(
				$"WithDisplayFilters is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}"
			);
		}

		// Forwarded with no arguments to Query.WithDisplayFilters.
		queryObj.WithDisplayFilters();
		// The receiver is returned typed IOrderedQuery, ending the same check, forward and return
		// pattern used throughout.
		return query;
	}
}
