/*
 * Adds pinned-result settings to each query interface as fluent extension methods.
 * IContentFacetQuery<T>, IQuery<T>, IFacetQuery<T>, IOrderedQuery<T> and the non-generic IQuery,
 * IFacetQuery and IOrderedQuery each get three overloads: a phrase with one optional Guid, a
 * phrase with a params array of string identifiers, and a phrase with a Guid sequence. Every
 * overload checks that the receiver is the concrete ContentQuery<T>, Query<T> or Query class, and
 * throws InvalidOperationException naming the runtime type if not. It then passes the arguments to
 * that class's own WithPinned and returns the original receiver. Nothing is stored here; all
 * settings live on the query object.
 */
using EPiServer.Core;
using Dalnonix.Graph.Cms.Query.Implementation;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Dalnonix.Graph.Cms.Query.Abstractions;
using Query = Dalnonix.Graph.Cms.Query.Implementation.Query;

/// <summary>
/// Provides extension methods for configuring queries with pinned results.
/// </summary>
public static class PinnedExtensions
{
	/// <summary>
	/// Configures the query to include pinned results for a specific phrase and optional collection ID.
	/// </summary>
	/// <typeparam name="T">The type of content being queried.</typeparam>
	/// <param name="query">The query instance to configure.</param>
	/// <param name="phrase">The phrase to match for pinned results. If null, matches any phrase.</param>
	/// <param name="collectionId">The collection ID to filter pinned results. If null, matches results without specific collection.</param>
	/// <returns>The query instance for method chaining.</returns>
	[OverloadResolutionPriority(1)]
	public static IContentFacetQuery<T> WithPinned<T>(this IContentFacetQuery<T> query, string phrase = null, Guid? collectionId = null)
		where T : class, IContentData
	{
		// Only the concrete ContentQuery<T> can take the pinned settings, so any other implementer
		// of IContentFacetQuery<T>, such as a wrapper or test double, is rejected here rather than
		// passed through.
		if (query is not ContentQuery<T> queryObj)
		{
			// The message includes the runtime type name. A wrapper class called LoggingQuery, for
			// example, produces "Received type: LoggingQuery", which shows which object in the
			// chain is not the library's own.
			throw new InvalidOperationException(
				$"WithPinned is only supported on queries created by IGraphContentClient. Received type: {query.GetType().Name}"
			);
		}

		// Phrase and collectionId are forwarded exactly as received, null defaults included; what
		// a null phrase or collection means is decided inside ContentQuery<T>.WithPinned, not by
		// this wrapper.
		queryObj.WithPinned(phrase, collectionId);
		// The caller's own reference is returned, not anything from the inner call, so the chain
		// keeps the IContentFacetQuery<T> static type. OverloadResolutionPriority(1) makes the
		// compiler prefer this overload when a lower-priority one is equally applicable to the
		// same receiver and arguments.
		return query;
	}

	/// <summary>
	/// Configures the query to include pinned results for a specific phrase and multiple collection IDs.
	/// </summary>
	/// <typeparam name="T">The type of content being queried.</typeparam>
	/// <param name="query">The query instance to configure.</param>
	/// <param name="phrase">The phrase to match for pinned results.</param>
	/// <param name="collectionIds">Array of collection IDs to filter pinned results.</param>
	/// <returns>The query instance for method chaining.</returns>
	[OverloadResolutionPriority(1)]
	public static IContentFacetQuery<T> WithPinned<T>(this IContentFacetQuery<T> query, string phrase, params string[] collectionIds)
		where T : class, IContentData
	{
		// The type check runs before collectionIds is read, so a rejected query never touches the
		// array.
		if (query is not ContentQuery<T> queryObj)
		{
			throw new InvalidOperationException(
				$"WithPinned is only supported on queries created by IGraphContentClient. Received type: {query.GetType().Name}"
			);
		}

		// The identifiers are strings and are not parsed here. A call such as WithPinned("shoes",
		// "a", "b") cannot bind to the Guid? overload, so it lands here with a two-element array.
		queryObj.WithPinned(phrase, collectionIds);
		return query;
	}

	/// <summary>
	/// Configures the query to include pinned results for a specific phrase and collection of collection IDs.
	/// </summary>
	/// <typeparam name="T">The type of content being queried.</typeparam>
	/// <param name="query">The query instance to configure.</param>
	/// <param name="phrase">The phrase to match for pinned results.</param>
	/// <param name="collectionIds">Collection of collection IDs to filter pinned results.</param>
	/// <returns>The query instance for method chaining.</returns>
	[OverloadResolutionPriority(1)]
	public static IContentFacetQuery<T> WithPinned<T>(this IContentFacetQuery<T> query, string phrase, IEnumerable<Guid> collectionIds)
		where T : class, IContentData
	{
		// Same concrete-type requirement as the two overloads above; the Guid sequence is not
		// looked at before the check.
		if (query is not ContentQuery<T> queryObj)
		{
			throw new InvalidOperationException(
				$"WithPinned is only supported on queries created by IGraphContentClient. Received type: {query.GetType().Name}"
			);
		}

		// The sequence is handed over without being enumerated, so a deferred LINQ query reaches
		// ContentQuery<T>.WithPinned still unevaluated.
		queryObj.WithPinned(phrase, collectionIds);
		// Returning the receiver instead of queryObj keeps the public interface type and keeps
		// ContentQuery<T> out of the caller's view.
		return query;
	}

	/// <summary>
	/// Configures the query to include pinned results for a specific phrase and optional collection ID.
	/// </summary>
	/// <typeparam name="T">The type of content being queried.</typeparam>
	/// <param name="query">The query instance to configure.</param>
	/// <param name="phrase">The phrase to match for pinned results. If null, matches any phrase.</param>
	/// <param name="collectionId">The collection ID to filter pinned results. If null, matches results without specific collection.</param>
	/// <returns>The query instance for method chaining.</returns>
	public static IQuery<T> WithPinned<T>(this IQuery<T> query, string phrase = null, Guid? collectionId = null)
	where T : class
	{
		// From here on the receivers are the general query interfaces. They need only T : class
		// rather than IContentData, the gate is Query<T> instead of ContentQuery<T>, and no
		// resolution priority is set.
		if (query is not Query<T> queryObj)
		{
			// The message names IGraphClient rather than IGraphContentClient, matching the
			// Query<T> gate above.
			throw new InvalidOperationException(
				$"WithPinned is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}"
			);
		}

		// Both arguments, nulls included, go to Query<T>.WithPinned unchanged, as in the content
		// overload.
		queryObj.WithPinned(phrase, collectionId);
		// The result is typed IQuery<T>, so chaining continues on the interface the caller started
		// with.
		return query;
	}

	/// <summary>
	/// Configures the query to include pinned results for a specific phrase and multiple collection IDs.
	/// </summary>
	/// <typeparam name="T">The type of content being queried.</typeparam>
	/// <param name="query">The query instance to configure.</param>
	/// <param name="phrase">The phrase to match for pinned results.</param>
	/// <param name="collectionIds">Array of collection IDs to filter pinned results.</param>
	/// <returns>The query instance for method chaining.</returns>
	public static IQuery<T> WithPinned<T>(this IQuery<T> query, string phrase, params string[] collectionIds)
		where T : class
	{
		// A rejected receiver throws before the params array is used, as in the Guid overloads.
		if (query is not Query<T> queryObj)
		{
			throw new InvalidOperationException(
				$"WithPinned is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}"
			);
		}

		// The array reference is forwarded as received; this wrapper neither copies nor filters
		// it, so duplicate or empty identifiers reach Query<T>.WithPinned as they are.
		queryObj.WithPinned(phrase, collectionIds);
		return query;
	}

	/// <summary>
	/// Configures the query to include pinned results for a specific phrase and collection of collection IDs.
	/// </summary>
	/// <typeparam name="T">The type of content being queried.</typeparam>
	/// <param name="query">The query instance to configure.</param>
	/// <param name="phrase">The phrase to match for pinned results.</param>
	/// <param name="collectionIds">Collection of collection IDs to filter pinned results.</param>
	/// <returns>The query instance for method chaining.</returns>
	public static IQuery<T> WithPinned<T>(this IQuery<T> query, string phrase, IEnumerable<Guid> collectionIds)
		where T : class
	{
		// Each overload repeats the full check, so a change to the accepted concrete type has to
		// be made in every copy in this class.
		if (query is not Query<T> queryObj)
		{
			throw new InvalidOperationException(
				$"WithPinned is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}"
			);
		}

		// No enumeration happens here, so an empty sequence and a deferred one both reach
		// Query<T>.WithPinned as given.
		queryObj.WithPinned(phrase, collectionIds);
		return query;
	}

	/// <summary>
	/// Configures the query to include pinned results for a specific phrase and optional collection ID.
	/// </summary>
	/// <typeparam name="T">The type of content being queried.</typeparam>
	/// <param name="query">The query instance to configure.</param>
	/// <param name="phrase">The phrase to match for pinned results. If null, matches any phrase.</param>
	/// <param name="collectionId">The collection ID to filter pinned results. If null, matches results without specific collection.</param>
	/// <returns>The query instance for method chaining.</returns>
	public static IFacetQuery<T> WithPinned<T>(this IFacetQuery<T> query, string phrase = null, Guid? collectionId = null)
		where T : class
	{
		// IFacetQuery<T> uses the same Query<T> gate as IQuery<T>; which of these overloads runs
		// is chosen by the static type at the call site, not by the object's runtime type.
		if (query is not Query<T> queryObj)
		{
			throw new InvalidOperationException(
				$"WithPinned is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}"
			);
		}

		queryObj.WithPinned(phrase, collectionId);
		// Returning the IFacetQuery<T> receiver keeps its static type, so the caller does not fall
		// back to IQuery<T> after pinning.
		return query;
	}

	/// <summary>
	/// Configures the query to include pinned results for a specific phrase and multiple collection IDs.
	/// </summary>
	/// <typeparam name="T">The type of content being queried.</typeparam>
	/// <param name="query">The query instance to configure.</param>
	/// <param name="phrase">The phrase to match for pinned results.</param>
	/// <param name="collectionIds">Array of collection IDs to filter pinned results.</param>
	/// <returns>The query instance for method chaining.</returns>
	public static IFacetQuery<T> WithPinned<T>(this IFacetQuery<T> query, string phrase, params string[] collectionIds)
		where T : class
	{
		if (query is not Query<T> queryObj)
		{
			throw new InvalidOperationException(
				$"WithPinned is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}"
			);
		}

		// For WithPinned("shoes", "x") the inner call receives phrase "shoes" and a one-element
		// array holding "x".
		queryObj.WithPinned(phrase, collectionIds);
		return query;
	}

	/// <summary>
	/// Configures the query to include pinned results for a specific phrase and collection of collection IDs.
	/// </summary>
	/// <typeparam name="T">The type of content being queried.</typeparam>
	/// <param name="query">The query instance to configure.</param>
	/// <param name="phrase">The phrase to match for pinned results.</param>
	/// <param name="collectionIds">Collection of collection IDs to filter pinned results.</param>
	/// <returns>The query instance for method chaining.</returns>
	public static IFacetQuery<T> WithPinned<T>(this IFacetQuery<T> query, string phrase, IEnumerable<Guid> collectionIds)
		where T : class
	{
		if (query is not Query<T> queryObj)
		{
			throw new InvalidOperationException(
				$"WithPinned is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}"
			);
		}

		// The Guid sequence is forwarded by reference without being materialized, the same as for
		// IQuery<T>.
		queryObj.WithPinned(phrase, collectionIds);
		return query;
	}

	/// <summary>
	/// Configures the query to include pinned results for a specific phrase and optional collection ID.
	/// </summary>
	/// <typeparam name="T">The type of content being queried.</typeparam>
	/// <param name="query">The query instance to configure.</param>
	/// <param name="phrase">The phrase to match for pinned results. If null, matches any phrase.</param>
	/// <param name="collectionId">The collection ID to filter pinned results. If null, matches results without specific collection.</param>
	/// <returns>The query instance for method chaining.</returns>
	public static IOrderedQuery<T> WithPinned<T>(this IOrderedQuery<T> query, string phrase = null, Guid? collectionId = null)
		where T : class
	{
		// IOrderedQuery<T> is checked against the same Query<T> class as the unordered interfaces.
		if (query is not Query<T> queryObj)
		{
			throw new InvalidOperationException(
				$"WithPinned is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}"
			);
		}

		queryObj.WithPinned(phrase, collectionId);
		// Returning the receiver keeps IOrderedQuery<T> as the static type, so pinning can follow
		// an ordering step in a chain without losing it.
		return query;
	}

	/// <summary>
	/// Configures the query to include pinned results for a specific phrase and multiple collection IDs.
	/// </summary>
	/// <typeparam name="T">The type of content being queried.</typeparam>
	/// <param name="query">The query instance to configure.</param>
	/// <param name="phrase">The phrase to match for pinned results.</param>
	/// <param name="collectionIds">Array of collection IDs to filter pinned results.</param>
	/// <returns>The query instance for method chaining.</returns>
	public static IOrderedQuery<T> WithPinned<T>(this IOrderedQuery<T> query, string phrase, params string[] collectionIds)
		where T : class
	{
		if (query is not Query<T> queryObj)
		{
			throw new InvalidOperationException(
				$"WithPinned is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}"
			);
		}

		// The params array passes through unchanged, as for the other generic receivers.
		queryObj.WithPinned(phrase, collectionIds);
		return query;
	}

	/// <summary>
	/// Configures the query to include pinned results for a specific phrase and collection of collection IDs.
	/// </summary>
	/// <typeparam name="T">The type of content being queried.</typeparam>
	/// <param name="query">The query instance to configure.</param>
	/// <param name="phrase">The phrase to match for pinned results.</param>
	/// <param name="collectionIds">Collection of collection IDs to filter pinned results.</param>
	/// <returns>The query instance for method chaining.</returns>
	public static IOrderedQuery<T> WithPinned<T>(this IOrderedQuery<T> query, string phrase, IEnumerable<Guid> collectionIds)
		where T : class
	{
		if (query is not Query<T> queryObj)
		{
			throw new InvalidOperationException(
				$"WithPinned is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}"
			);
		}

		queryObj.WithPinned(phrase, collectionIds);
		// Same receiver-return rule: the chain stays typed as IOrderedQuery<T>.
		return query;
	}

	/// <summary>
	/// Configures the query to include pinned results for a specific phrase and optional collection ID.
	/// </summary>
	/// <param name="query">The query instance to configure.</param>
	/// <param name="phrase">The phrase to match for pinned results. If null, matches any phrase.</param>
	/// <param name="collectionId">The collection ID to filter pinned results. If null, matches results without specific collection.</param>
	/// <returns>The query instance for method chaining.</returns>
	public static IQuery WithPinned(this IQuery query, string phrase = null, Guid? collectionId = null)
	{
		// The non-generic receivers IQuery, IFacetQuery and IOrderedQuery are checked against the
		// non-generic Query class and carry no type parameter or constraint.
		if (query is not Query queryObj)
		{
			// Messages here also name IGraphClient, like the generic Query<T> overloads.
			throw new InvalidOperationException(
				$"WithPinned is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}"
			);
		}

		// The phrase and optional Guid are forwarded unchanged to Query.WithPinned.
		queryObj.WithPinned(phrase, collectionId);
		// Returned typed as IQuery, so non-generic chains stay non-generic.
		return query;
	}

	/// <summary>
	/// Configures the query to include pinned results for a specific phrase and multiple collection IDs.
	/// </summary>
	/// <param name="query">The query instance to configure.</param>
	/// <param name="phrase">The phrase to match for pinned results.</param>
	/// <param name="collectionIds">Array of collection IDs to filter pinned results.</param>
	/// <returns>The query instance for method chaining.</returns>
	public static IQuery WithPinned(this IQuery query, string phrase, params string[] collectionIds)
	{
		if (query is not Query queryObj)
		{
			throw new InvalidOperationException(
				$"WithPinned is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}"
			);
		}

		// String identifiers go through without parsing, as in the generic overloads.
		queryObj.WithPinned(phrase, collectionIds);
		return query;
	}

	/// <summary>
	/// Configures the query to include pinned results for a specific phrase and collection of collection IDs.
	/// </summary>
	/// <param name="query">The query instance to configure.</param>
	/// <param name="phrase">The phrase to match for pinned results.</param>
	/// <param name="collectionIds">Collection of collection IDs to filter pinned results.</param>
	/// <returns>The query instance for method chaining.</returns>
	public static IQuery WithPinned(this IQuery query, string phrase, IEnumerable<Guid> collectionIds)
	{
		if (query is not Query queryObj)
		{
			throw new InvalidOperationException(
				$"WithPinned is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}"
			);
		}

		// The Guid sequence is not enumerated before being handed to Query.WithPinned.
		queryObj.WithPinned(phrase, collectionIds);
		return query;
	}

	/// <summary>
	/// Configures the query to include pinned results for a specific phrase and optional collection ID.
	/// </summary>
	/// <param name="query">The query instance to configure.</param>
	/// <param name="phrase">The phrase to match for pinned results. If null, matches any phrase.</param>
	/// <param name="collectionId">The collection ID to filter pinned results. If null, matches results without specific collection.</param>
	/// <returns>The query instance for method chaining.</returns>
	public static IFacetQuery WithPinned(this IFacetQuery query, string phrase = null, Guid? collectionId = null)
	{
		// IFacetQuery shares the Query gate with IQuery and IOrderedQuery; the static receiver
		// type picks among them.
		if (query is not Query queryObj)
		{
			throw new InvalidOperationException(
				$"WithPinned is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}"
			);
		}

		queryObj.WithPinned(phrase, collectionId);
		// Returning the IFacetQuery receiver keeps the facet interface for the rest of the chain.
		return query;
	}

	/// <summary>
	/// Configures the query to include pinned results for a specific phrase and multiple collection IDs.
	/// </summary>
	/// <param name="query">The query instance to configure.</param>
	/// <param name="phrase">The phrase to match for pinned results.</param>
	/// <param name="collectionIds">Array of collection IDs to filter pinned results.</param>
	/// <returns>The query instance for method chaining.</returns>
	public static IFacetQuery WithPinned(this IFacetQuery query, string phrase, params string[] collectionIds)
	{
		// A rejected receiver throws before the identifier array is read.
		if (query is not Query queryObj)
		{
			throw new InvalidOperationException(
				$"WithPinned is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}"
			);
		}

		queryObj.WithPinned(phrase, collectionIds);
		return query;
	}

	/// <summary>
	/// Configures the query to include pinned results for a specific phrase and collection of collection IDs.
	/// </summary>
	/// <param name="query">The query instance to configure.</param>
	/// <param name="phrase">The phrase to match for pinned results.</param>
	/// <param name="collectionIds">Collection of collection IDs to filter pinned results.</param>
	/// <returns>The query instance for method chaining.</returns>
	public static IFacetQuery WithPinned(this IFacetQuery query, string phrase, IEnumerable<Guid> collectionIds)
	{
		if (query is not Query queryObj)
		{
			throw new InvalidOperationException(
				$"WithPinned is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}"
			);
		}

		// Forwarded without enumeration; the sequence's contents are first seen by
		// Query.WithPinned.
		queryObj.WithPinned(phrase, collectionIds);
		return query;
	}

	/// <summary>
	/// Configures the query to include pinned results for a specific phrase and optional collection ID.
	/// </summary>
	/// <param name="query">The query instance to configure.</param>
	/// <param name="phrase">The phrase to match for pinned results. If null, matches any phrase.</param>
	/// <param name="collectionId">The collection ID to filter pinned results. If null, matches results without specific collection.</param>
	/// <returns>The query instance for method chaining.</returns>
	public static IOrderedQuery WithPinned(this IOrderedQuery query, string phrase = null, Guid? collectionId = null)
	{
		// The non-generic ordered interface uses the same Query gate as the other non-generic
		// receivers.
		if (query is not Query queryObj)
		{
			throw new InvalidOperationException(
				$"WithPinned is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}"
			);
		}

		queryObj.WithPinned(phrase, collectionId);
		// Returned typed as IOrderedQuery, so an ordered chain keeps its ordering interface after
		// pinning.
		return query;
	}

	/// <summary>
	/// Configures the query to include pinned results for a specific phrase and multiple collection IDs.
	/// </summary>
	/// <param name="query">The query instance to configure.</param>
	/// <param name="phrase">The phrase to match for pinned results.</param>
	/// <param name="collectionIds">Array of collection IDs to filter pinned results.</param>
	/// <returns>The query instance for method chaining.</returns>
	public static IOrderedQuery WithPinned(this IOrderedQuery query, string phrase, params string[] collectionIds)
	{
		if (query is not Query queryObj)
		{
			throw new InvalidOperationException(
				$"WithPinned is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}"
			);
		}

		// The array reference goes to Query.WithPinned as received.
		queryObj.WithPinned(phrase, collectionIds);
		return query;
	}

	/// <summary>
	/// Configures the query to include pinned results for a specific phrase and collection of collection IDs.
	/// </summary>
	/// <param name="query">The query instance to configure.</param>
	/// <param name="phrase">The phrase to match for pinned results.</param>
	/// <param name="collectionIds">Collection of collection IDs to filter pinned results.</param>
	/// <returns>The query instance for method chaining.</returns>
	public static IOrderedQuery WithPinned(this IOrderedQuery query, string phrase, IEnumerable<Guid> collectionIds)
	{
		if (query is not Query queryObj)
		{
			throw new InvalidOperationException(
				$"WithPinned is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}"
			);
		}

		// The last overload forwards the Guid sequence unchanged, like every other sequence
		// overload here.
		queryObj.WithPinned(phrase, collectionIds);
		// The receiver is returned, completing the same check, forward and return pattern used by
		// every overload in this class.
		return query;
	}
}
