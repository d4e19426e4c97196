/*
 * Runs queries asynchronously and shapes their results. The generic IQuery<T> methods only check
 * that the query also implements IGetAsync<T> and pass through to it, choosing the list, paged
 * stream, exactly-one or zero-or-one form. The non-generic IQuery methods work through IGetAsync,
 * whose items arrive as JSON, and deserialize each item to TOut with System.Text.Json. The list
 * form also rebuilds the excerpt map against the new objects and converts facets and autocomplete.
 * Both cast helpers throw InvalidOperationException naming the runtime type when the query lacks
 * the needed interface.
 */
using System.Runtime.CompilerServices;
using System.Text.Json;
using Dalnonix.Graph.Cms.Query.Abstractions;

namespace Dalnonix.Graph.Cms.Query;

/// <summary>
/// Provides extension methods for query execution operations including getting single results,
/// async enumeration, and asynchronous data retrieval.
/// </summary>
public static class QueryGetAsyncExtensions
{
	/// <summary>
	/// Executes the query and returns results as typed elements.
	/// </summary>
	/// <typeparam name="T">The content type being queried.</typeparam>
	/// <param name="query">The query instance to execute.</param>
	/// <param name="cancellationToken">Optional cancellation token for the async operation.</param>
	/// <returns>A task containing the query results.</returns>
	/// <exception cref="InvalidOperationException">Thrown when the query doesn't support async operations.</exception>
	public static Task<IContentResult<T>> GetAsync<T>(
		this IQuery<T> query,
		CancellationToken cancellationToken = default)
		where T : class
	{
		// The task from IGetAsync<T>.GetAsync is returned directly without awaiting, so this
		// wrapper adds no async state machine of its own.
		var asyncQuery = CastToGetAsync(query);
		return asyncQuery.GetAsync(cancellationToken);
	}

	/// <summary>
	/// Executes the query and returns results as a specific output content type. This allows
	/// you to execute a query typed to T, downcast to a super-type such as IContentData, then
	/// deserialize again to T.
	/// </summary>
	/// <typeparam name="T">The content type being queried.</typeparam>
	/// <param name="query">The query instance to execute.</param>
	/// <param name="cancellationToken">Optional cancellation token for the async operation.</param>
	/// <returns>A task containing the query results in the specified type.</returns>
	/// <exception cref="InvalidOperationException">Thrown when the query doesn't support async operations.</exception>
	public static Task<IContentResult<TOut>> GetAsync<T, TOut>(
		this IQuery<T> query,
		CancellationToken cancellationToken = default)
		where T : class
		where TOut : class
	{
		var asyncQuery = CastToGetAsync(query);
		// TOut is only selected here; any conversion from T to TOut happens inside
		// IGetAsync<T>.GetAsync<TOut>.
		return asyncQuery.GetAsync<TOut>(cancellationToken);
	}

	/// <summary>
	/// Executes the query and returns results as an async enumerable of typed elements,
	/// deserializing each item to the requested type.
	/// </summary>
	/// <typeparam name="T">The content type being queried.</typeparam>
	/// <typeparam name="TOut">The content type to deserialize results to.</typeparam>
	/// <param name="query">The query instance to execute.</param>
	/// <param name="pageSize">Number of results to fetch per page.</param>
	/// <param name="cancellationToken">Optional cancellation token for the async operation.</param>
	/// <returns>An async enumerable of deserialized content items.</returns>
	/// <exception cref="InvalidOperationException">Thrown when the query doesn't support async operations.</exception>
	public static IAsyncEnumerable<TOut> GetAsyncEnumerable<T, TOut>(
		this IQuery<T> query,
		int pageSize = Utilities.Defaults.PageSize,
		CancellationToken cancellationToken = default)
		where T : class
		where TOut : class
	{
		// pageSize (default 20) and the token are forwarded unchecked; paging and deserialization
		// are done by IGetAsync<T>.GetAsyncEnumerable<TOut>.
		var asyncQuery = CastToGetAsync<T>(query);
		return asyncQuery.GetAsyncEnumerable<TOut>(pageSize, cancellationToken);
	}

	/// <summary>
	/// Exceutes the query and returns single result singleResult. Will throw if result doesn't 
	/// contain exactly 1 item.
	/// </summary>
	/// <param name="query">The query to execute</param>
	/// <param name="cancellationToken">Optional cancellation token for the async operation.</param>
	/// <returns>Single result item</returns>
	public static Task<ISingleContentResult<T>> GetSingleAsync<T>(this IQuery<T> query, CancellationToken cancellationToken = default)
		where T : class
	{
		var asyncQuery = CastToGetAsync(query);
		// The exactly-one rule is enforced by IGetAsync<T>.GetSingleAsync; this wrapper only
		// forwards.
		return asyncQuery.GetSingleAsync(cancellationToken);
	}

	/// <inheritdoc cref="GetSingleAsync"/>
	public static Task<ISingleContentResult<TOut>> GetSingleAsync<T, TOut>(this IQuery<T> query, CancellationToken cancellationToken = default)
		where T : class
		where TOut : class
	{
		var asyncQuery = CastToGetAsync(query);
		return asyncQuery.GetSingleAsync<TOut>(cancellationToken);
	}

	/// <summary>
	/// Exceutes the query and returns result singleResult or a default value if the result is empty. Will throw if result
	/// contains multiple items.
	/// </summary>
	/// <param name="query">The query to execute</param>
	/// <param name="cancellationToken">Optional cancellation token for the async operation.</param>
	/// <returns>Single result item</returns>
	public static Task<ISingleContentResult<T>> GetSingleOrDefaultAsync<T>(this IQuery<T> query, CancellationToken cancellationToken = default)
		where T : class
	{
		var asyncQuery = CastToGetAsync(query);
		// The zero-or-one handling, and the throw on several items, come from
		// IGetAsync<T>.GetSingleOrDefaultAsync.
		return asyncQuery.GetSingleOrDefaultAsync(cancellationToken);
	}

	/// <inheritdoc cref="GetSingleOrDefaultAsync"/>
	public static Task<ISingleContentResult<TOut>> GetSingleOrDefaultAsync<T, TOut>(this IQuery<T> query, CancellationToken cancellationToken = default)
		where T : class
		where TOut : class
	{
		var asyncQuery = CastToGetAsync(query);
		return asyncQuery.GetSingleOrDefaultAsync<TOut>(cancellationToken);
	}

	/// <inheritdoc cref="GetAsync{T}"/>
	public static async Task<IContentResult<TOut>> GetAsync<TOut>(
		this IQuery query,
		CancellationToken cancellationToken = default)
		where TOut : class
	{
		// Non-generic queries return raw items, so this overload awaits the result itself in order
		// to deserialize them; ConfigureAwait(false) lets the continuation run without the
		// captured synchronization context.
		var result = await CastToGetAsync(query).GetAsync(cancellationToken)
			.ConfigureAwait(false);
		// Materialized once so the same list is indexed below for both deserialization and excerpt
		// lookup, keeping positions aligned.
		var rawItems = result.Items.ToList();
		// Each element is deserialized with default System.Text.Json options in the order of
		// rawItems, so deserializedItems[i] is the object made from rawItems[i].
		var deserializedItems = rawItems
				.Select(e => JsonSerializer.Deserialize<TOut>(e))
				.ToList();

		Dictionary<TOut, IReadOnlyList<string>>? deserializedExcerpts = null;
		// Excerpts are keyed by the raw items, which the new TOut objects would not match, so the
		// map is rebuilt against them by position.
		if (result.Excerpts is not null)
		{
			var map = new Dictionary<TOut, IReadOnlyList<string>>();
			for (var i = 0; i < rawItems.Count; i++)
			{
				// Items without an excerpt are skipped. With three items where only the second has
				// excerpts, the new map has one entry, keyed by deserializedItems[1].
				if (result.Excerpts.TryGetValue(rawItems[i], out var excerpts))
				{
					// The indexer overwrites, so if two deserialized items are equal under TOut's
					// equality, the later item's excerpts win.
					map[deserializedItems[i]] = excerpts;
				}
			}
			// An empty rebuilt map becomes null, so callers see null both when no excerpts came
			// back and when none matched an item.
			deserializedExcerpts = map.Count > 0 ? map : null;
		}

		// Only items, total, cursor, converted facets, correlation id, converted autocomplete and
		// excerpts come from the raw result; the other arguments are fixed literals.
		return new ContentResult<TOut>(
			deserializedItems,
			result.Total,
			0,
			0,
			result.Cursor,
			result.Facets?.ConvertTo<TOut>(),
			null,
			result.CorrelationId,
			result.Autocomplete?.ConvertTo<TOut>(),
			deserializedExcerpts);
	}

	/// <summary>
	/// Executes the query and returns results as an async enumerable of JSON elements.
	/// </summary>
	/// <param name="query">The query instance to execute.</param>
	/// <param name="pageSize">Number of results to fetch per page.</param>
	/// <param name="cancellationToken">Optional cancellation token for the async operation.</param>
	/// <returns>An async enumerable of content items.</returns>
	/// <exception cref="InvalidOperationException">Thrown when the query doesn't support async operations.</exception>
	public static IAsyncEnumerable<JsonElement> GetAsyncEnumerable(
		this IQuery query,
		int pageSize = Utilities.Defaults.PageSize,
		CancellationToken cancellationToken = default)
	{
		var asyncQuery = CastToGetAsync(query);
		// Streams the raw JSON elements straight from IGetAsync with no deserialization, unlike
		// the typed overloads.
		return asyncQuery.GetAsyncEnumerable(pageSize, cancellationToken);
	}

	/// <inheritdoc cref="GetSingleAsync{T}(IQuery{T}, CancellationToken)"/>
	public static async Task<ISingleContentResult<TOut>> GetSingleAsync<TOut>(
		this IQuery query,
		CancellationToken cancellationToken = default)
		where TOut : class
	{
		// Awaited here so the single raw item can be deserialized before it is wrapped.
		var result = await CastToGetAsync(query).GetSingleAsync(cancellationToken)
			.ConfigureAwait(false);
		var rawItem = result.Item;
		var deserializedResult = JsonSerializer.Deserialize<TOut>(rawItem);
		// Excerpts are passed through as received, without the positional re-keying done in the
		// list overload; the two middle arguments are null.
		return new SingleContentResult<TOut>(deserializedResult, null, null, result.Excerpts);
	}

	/// <summary>
	/// Executes the query and returns the single result deserialized to the specified type, or a default
	/// value if the result is empty.
	/// </summary>
	/// <typeparam name="TOut">The content type to deserialize results to.</typeparam>
	/// <param name="query">The query instance to execute.</param>
	/// <param name="cancellationToken">Optional cancellation token for the async operation.</param>
	/// <returns>
	/// A task containing the single result in the specified type, or default if no items are found.
	/// </returns>
	/// <exception cref="InvalidOperationException">Thrown when the query doesn't support async operations.</exception>
	public static async Task<ISingleContentResult<TOut>> GetSingleOrDefaultAsync<TOut>(
		this IQuery query,
		CancellationToken cancellationToken = default)
		where TOut : class
	{
		var result = await CastToGetAsync(query).GetSingleOrDefaultAsync(cancellationToken)
			.ConfigureAwait(false);
		var rawItem = result.Item;
		// Same deserialization as GetSingleAsync; with no match the item is a default JsonElement,
		// which gives a null item.
		var deserializedItem = rawItem.ValueKind == JsonValueKind.Undefined ? null : JsonSerializer.Deserialize<TOut>(rawItem);
		return new SingleContentResult<TOut>(deserializedItem, null, null, result.Excerpts);
	}

	private static IGetAsync<T> CastToGetAsync<T>(IQuery<T> query) where T : class
	{
		// Any IQuery<T> that does not also implement IGetAsync<T> is rejected; every generic
		// execution method goes through this one check.
		if (query is not IGetAsync<T> asyncQuery)
		{
			throw new InvalidOperationException(
				$"GetAsync is only supported on queries created by IGraphContentClient. Received type: {query.GetType().Name}"
			);
		}

		return asyncQuery;
	}

	private static IGetAsync CastToGetAsync(IQuery query)
	{
		// Non-generic counterpart: the query must implement IGetAsync, and the error text matches
		// the generic helper.
		if (query is not IGetAsync asyncQuery)
		{
			throw new InvalidOperationException(
				$"GetAsync is only supported on queries created by IGraphContentClient. Received type: {query.GetType().Name}"
			);
		}

		return asyncQuery;
	}
}
