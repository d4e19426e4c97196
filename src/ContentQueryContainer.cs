/*
 * Builds one content search query, renders it to GraphQL, sends it through the graph client with
 * merged auth and query-name headers, and parses the JSON reply into typed results with facets,
 * track URLs, excerpts and a correlation id. An injected result cache is read before and written
 * after a live call, keyed on the query text, cache options, headers and excerpt size. The
 * container is stateful: only one query may be added, the single-item methods clamp its limit to 2
 * and restore it, and the paging methods set limit, cursor and total flags on that same query
 * while they loop on the returned cursor. The content-mapping methods read each hit's metadata
 * key, locale and version, resolve them through the permanent link mapper and load stored items
 * through the content loader.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Runtime.ExceptionServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using EPiServer;
using EPiServer.Core;
using EPiServer.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Authentication;
using Dalnonix.Graph.Cms.Query.ContentTypes;
using Dalnonix.Graph.Cms.Query.Configuration;
using Dalnonix.Graph.Cms.Query.Implementation;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions;
using Dalnonix.Graph.Cms.Query.Logging;
using Dalnonix.Graph.Cms.Query.Linq.Mapping;
using Dalnonix.Graph.Cms.Query.Utilities;
using Dalnonix.Graph.Cms.Query.Visitors;
using Dalnonix.Graph.Cms.Query.Implementation.Serialization;
using Dalnonix.Graph.Core.Client;

namespace Dalnonix.Graph.Cms.Query
{
	using Query = Dalnonix.Graph.Cms.Query.Implementation.Query;
	/// <summary>
	/// Expression based Content Query Container for Graph CMS
	/// </summary>
	internal class ContentQueryContainer : IContentQueryContainer
	{
		/// <summary>
		/// Base options shared by every instance, with case-insensitive property matching.
		/// CreateSerializerOptions copies them instead of changing them, so this object never gains
		/// converters.
		/// </summary>
		private static readonly JsonSerializerOptions SerializerOptions = new()
		{
			PropertyNameCaseInsensitive = true
		};

		/// <summary>
		/// Per-instance cache of serializer options. The key is the result type plus, for
		/// JoinedContent types only, the child graph object name; for every other type that name is
		/// null. A concurrent dictionary lets parallel parses share entries.
		/// </summary>
		private readonly ConcurrentDictionary<(Type Type, string? JoinedGraphObjectName), JsonSerializerOptions> _serializerOptionsCache = new();
		protected readonly IGraphClient Client;
		protected readonly IAuthenticationProvider? AuthProvider;
		protected readonly IGraphResultCache? ResultCache;
		/// <summary>
		/// Holds at most one query, because every Add method throws once it has one; the rest of
		/// the class reads its first entry.
		/// </summary>
		private readonly QueryExpressionCollection _queries;
		private readonly ILogger<ContentQueryContainer> _logger;
		private readonly IFieldMapping _fieldMapping;

		/// <summary>
		/// Used by the content-mapping methods and by LoadContentItems to load items by reference
		/// and culture.
		/// </summary>
		internal IContentLoader ContentLoader { get; }

		/// <summary>
		/// Turns content GUIDs from hit metadata into content references for loading.
		/// </summary>
		internal IPermanentLinkMapper PermanentLinkMapper { get; }

		internal IReadOnlyList<ResolvedFieldConfiguration> GraphFieldConfigurations { get; }

		/// <summary>
		/// Client, content loader, link mapper, field mapping and field configurations are required
		/// and throw ArgumentNullException when null. Auth provider and cache are optional, and a
		/// missing logger becomes the no-op logger, so later logging calls need no null checks.
		/// </summary>
		public ContentQueryContainer(
			IGraphClient client,
			IContentLoader contentLoader,
			IPermanentLinkMapper permanentLinkMapper,
			IFieldMapping fieldMapping,
			IReadOnlyList<ResolvedFieldConfiguration> graphFieldConfigurations,
			IAuthenticationProvider? authProvider = null,
			IGraphResultCache? resultCache = null,
			ILogger<ContentQueryContainer>? logger = null)
		{
			Client = client ?? throw new ArgumentNullException(nameof(client));
			ContentLoader = contentLoader ?? throw new ArgumentNullException(nameof(contentLoader));
			PermanentLinkMapper = permanentLinkMapper ?? throw new ArgumentNullException(nameof(permanentLinkMapper));
			AuthProvider = authProvider;
			ResultCache = resultCache;
			_queries = new QueryExpressionCollection();
			_fieldMapping = fieldMapping ?? throw new ArgumentNullException(nameof(fieldMapping));
			GraphFieldConfigurations = graphFieldConfigurations ?? throw new ArgumentNullException(nameof(graphFieldConfigurations));
			_logger = logger ?? NullLogger<ContentQueryContainer>.Instance;
		}

		/// <summary>
		/// Resolves the graph object name for T through the field mapping and registers a new
		/// QueryExpression; the returned builder keeps this container so it can execute later.
		/// </summary>
		public ISearchableQuery<T> AddQuery<T>() where T : class
		{
			// Any earlier Add call, of whichever variant, makes this throw.
			if (_queries.Count > 0)
			{
				// Query multi-query is not supported (!)
				throw new InvalidOperationException("Only one query is supported per ContentQueryContainer instance.");
			}

			var graphObjectName = _fieldMapping.GetFieldName(typeof(T));

			var query = new QueryExpression(graphObjectName);
			_queries.Add(query);

			return new Query<T>(query, this, _fieldMapping);
		}

		/// <summary>
		/// Same registration as AddQuery&lt;T&gt;, but returns the content query builder for
		/// IContentData types.
		/// </summary>
		public ISearchableContentQuery<T> AddContentQuery<T>() where T : class, IContentData
		{
			if (_queries.Count > 0)
			{
				// Query multi-query is not supported (!)
				throw new InvalidOperationException("Only one query is supported per ContentQueryContainer instance.");
			}

			var graphObjectName = _fieldMapping.GetFieldName(typeof(T));

			var query = new QueryExpression(graphObjectName);
			_queries.Add(query);

			return new ContentQuery<T>(query, this, _fieldMapping);
		}

		/// <summary>
		/// Untyped variant that takes the graph object name directly instead of resolving it from a
		/// type.
		/// </summary>
		public ISearchableQuery AddQuery(string graphObjectName)
		{
			if (_queries.Count > 0)
			{
				// Query multi-query is not supported (!)
				throw new InvalidOperationException("Only one query is supported per ContentQueryContainer instance.");
			}

			var query = new QueryExpression(graphObjectName);
			_queries.Add(query);

			return new Query(query, this, _fieldMapping);
		}

		/// <summary>
		/// Explicit interface overloads forward with no auth options and no cache options.
		/// </summary>
		Task<IContentResult<T>> IContentQueryContainer.GetAsync<T>(CancellationToken cancellationToken)
			=> GetAsync<T>(null, null, cancellationToken);

		Task<IContentResult<T>> IContentQueryContainer.GetAsync<T>(QueryAuthOptions? authOptions, CancellationToken cancellationToken)
			=> GetAsync<T>(authOptions, null, cancellationToken);

		/// <summary>
		/// Main typed execution path: render, build headers, try the cache, then run the request
		/// inside ExecuteGraphQueryAsync, which logs failures and translates exceptions.
		/// </summary>
		public async Task<IContentResult<T>> GetAsync<T>(QueryAuthOptions? authOptions, QueryCacheOptions? cacheOptions, CancellationToken cancellationToken = default) where T : class
		{
			var targetQuery = _queries.FirstOrDefault();
			// Falls back to the object name plus "Query", so object "ArticlePage" with no explicit
			// name gives "ArticlePageQuery", and an empty container gives "UnknownQuery".
			var queryName = targetQuery?.QueryName ?? (targetQuery?.GraphObjectName ?? "Unknown") + "Query";
			var graphObjectName = targetQuery?.GraphObjectName ?? "Unknown";
			// Rendered before the cache lookup because the query text is part of the cache key.
			var query = ToGraphQL();
			var customHeaders = GetHeaders(targetQuery, authOptions);
			// The excerpt size goes into the key so results whose excerpts were cut to one size
			// are not served for a query asking for another.
			var cacheKeySuffix = GetExcerptCacheKeySuffix(targetQuery);
			string? cacheKey = null;

			// Check cache first if cache options are provided
			if (cacheOptions != null && ResultCache != null)
			{
				cacheKey = GraphResultCacheKeyGenerator.GenerateKey(query, cacheOptions, customHeaders, cacheKeySuffix);
				
				// A hit that yields null counts as a miss and falls through to the live query.
				if (ResultCache.TryGet<T>(cacheKey, out var cachedResult) && cachedResult != null)
				{
					_logger.LogCachedResultReturned(queryName);
					return cachedResult;
				}
			}

			_logger.LogQueryExecuting(queryName, graphObjectName);
			_logger.LogQueryText(query);

			// The lambda gets the stopwatch started by ExecuteGraphQueryAsync, so the logged time
			// covers the request and the parsing.
			return await ExecuteGraphQueryAsync<ContentResult<T>>(
				async stopwatch =>
				{
					// Read as a raw JsonElement so ParseResults can inspect errors, extensions and
					// per-item _track and _fulltext fields before typed deserialization.
					var jsonResults = await Client.QueryAsync<JsonElement>(query, new { }, customHeaders, true, cancellationToken).ConfigureAwait(false);
					var results = ParseResults<T>(jsonResults);

					// Set SourceType for autocomplete results if query type mismatch (e.g., multiple content types)
					if (results.Autocomplete != null)
					{
						// Copies the source type recorded on the query's autocomplete settings
						// onto the parsed result; without one, the parsed value stays.
						if (targetQuery?.Autocomplete?.SourceType != null)
						{
							// SourceType was already set by AutocompleteBuilder (which validates)
							results.Autocomplete.SourceType = targetQuery.Autocomplete.SourceType;
						}
					}

					// Stopped before logging, so the cache insert below is not counted in the
					// elapsed time.
					stopwatch.Stop();
					_logger.LogQueryCompleted(queryName, stopwatch.ElapsedMilliseconds, results.Count);

					// Cache the result if cache options are provided
					if (cacheKey != null && ResultCache != null && cacheOptions != null)
					{
						// Only results that parsed without throwing reach this insert, so failed
						// calls are never cached.
						ResultCache.Insert(cacheKey, results, cacheOptions);
					}

					return results;
				},
				queryName,
				query,
				cancellationToken).ConfigureAwait(false);
		}

		public Task<ISingleContentResult<T>> GetSingleAsync<T>(CancellationToken cancellationToken) where T : class
			=> GetSingleAsync<T>(null, null, cancellationToken);

		public Task<ISingleContentResult<T>> GetSingleAsync<T>(QueryAuthOptions? authOptions, CancellationToken cancellationToken) where T : class
			=> GetSingleAsync<T>(authOptions, null, cancellationToken);

		/// <summary>
		/// Caps the limit at 2 so a second match can be detected without fetching more. Limit null
		/// or 50 becomes 2, while limit 1 stays 1 and then a second match cannot be seen. The
		/// finally block restores the original even when the call throws.
		/// </summary>
		public async Task<ISingleContentResult<T>> GetSingleAsync<T>(QueryAuthOptions? authOptions, QueryCacheOptions? cacheOptions, CancellationToken cancellationToken = default) where T : class
		{
			var query = _queries.OfType<QueryExpression>().SingleOrDefault();
			var originalLimit = SetEffectiveLimit(query, 2);

			try
			{
				var result = await GetAsync<T>(authOptions, cacheOptions, cancellationToken).ConfigureAwait(false);
				// Take(2) bounds the check even if the response holds more items than the limit.
				var items = result.Items.Take(2).ToList();

				// Follows LINQ Single: no item or more than one throws InvalidOperationException.
				return items.Count switch
				{
					0 => throw new InvalidOperationException("Sequence contains no elements."),
					1 => CreateSingleResult(items[0], result),
					_ => throw new InvalidOperationException("Sequence contains more than one element.")
				};
			}
			finally
			{
				RestoreLimit(query, originalLimit);
			}
		}

		Task<ISingleContentResult<T>> IContentQueryContainer.GetSingleOrDefaultAsync<T>(CancellationToken cancellationToken)
			=> GetSingleOrDefaultAsync<T>(null, null, cancellationToken);

		Task<ISingleContentResult<T>> IContentQueryContainer.GetSingleOrDefaultAsync<T>(QueryAuthOptions? authOptions, CancellationToken cancellationToken)
			=> GetSingleOrDefaultAsync<T>(authOptions, null, cancellationToken);

		/// <summary>
		/// Same as GetSingleAsync, except that no match returns a result with a default item that
		/// keeps the facets; more than one match still throws.
		/// </summary>
		public async Task<ISingleContentResult<T>> GetSingleOrDefaultAsync<T>(QueryAuthOptions? authOptions, QueryCacheOptions? cacheOptions, CancellationToken cancellationToken = default) where T : class
		{
			var query = _queries.OfType<QueryExpression>().SingleOrDefault();
			var originalLimit = SetEffectiveLimit(query, 2);

			try
			{
				var result = await GetAsync<T>(authOptions, cacheOptions, cancellationToken).ConfigureAwait(false);
				var items = result.Items.Take(2).ToList();

				return items.Count switch
				{
					0 => new SingleContentResult<T>(default, result.Facets, null, null),
					1 => CreateSingleResult(items[0], result),
					_ => throw new InvalidOperationException("Sequence contains more than one element.")
				};
			}
			finally
			{
				RestoreLimit(query, originalLimit);
			}
		}

		/// <summary>
		/// Untyped path: same flow as GetAsync&lt;T&gt; with items left as raw JsonElement, and
		/// without the autocomplete source-type copy.
		/// </summary>
		public async Task<IContentResult<JsonElement>> GetAsync(QueryAuthOptions? authOptions, QueryCacheOptions? cacheOptions, CancellationToken cancellationToken = default)
		{
			var targetQuery = _queries.FirstOrDefault();
			var queryName = targetQuery?.QueryName ?? (targetQuery?.GraphObjectName ?? "Unknown") + "Query";
			var graphObjectName = targetQuery?.GraphObjectName ?? "Unknown";
			var query = ToGraphQL();
			var customHeaders = GetHeaders(targetQuery, authOptions);
			var cacheKeySuffix = GetExcerptCacheKeySuffix(targetQuery);
			string? cacheKey = null;

			// Check cache first if cache options are provided
			if (cacheOptions != null && ResultCache != null)
			{
				cacheKey = GraphResultCacheKeyGenerator.GenerateKey(query, cacheOptions, customHeaders, cacheKeySuffix);

				if (ResultCache.TryGet<JsonElement>(cacheKey, out var cachedResult) && cachedResult != null)
				{
					_logger.LogCachedResultReturned(queryName);
					return cachedResult;
				}
			}

			_logger.LogQueryExecuting(queryName, graphObjectName);
			_logger.LogQueryText(query);

			return await ExecuteGraphQueryAsync<ContentResult<JsonElement>>(
				async stopwatch =>
				{
					var jsonResults = await Client.QueryAsync<JsonElement>(query, new { }, customHeaders, true, cancellationToken).ConfigureAwait(false);
					var results = ParseResults<JsonElement>(jsonResults);

					stopwatch.Stop();
					_logger.LogQueryCompleted(queryName, stopwatch.ElapsedMilliseconds, results.Count);

					// Cache the result if cache options are provided
					if (cacheKey != null && ResultCache != null && cacheOptions != null)
					{
						ResultCache.Insert(cacheKey, results, cacheOptions);
					}

					return results;
				},
				queryName,
				query,
				cancellationToken).ConfigureAwait(false);
		}

		/// <summary>
		/// JsonElement counterpart of GetSingleAsync&lt;T&gt;, with the same limit clamp and
		/// restore.
		/// </summary>
		public async Task<ISingleContentResult<JsonElement>> GetSingleAsync(QueryAuthOptions? authOptions, QueryCacheOptions? cacheOptions, CancellationToken cancellationToken = default)
		{
			var query = _queries.OfType<QueryExpression>().SingleOrDefault();
			var originalLimit = SetEffectiveLimit(query, 2);

			try
			{
				var result = await GetAsync(authOptions, cacheOptions, cancellationToken).ConfigureAwait(false);
				var items = result.Items.Take(2).ToList();

				return items.Count switch
				{
					0 => throw new InvalidOperationException("Sequence contains no elements."),
					1 => CreateSingleResult(items[0], result),
					_ => throw new InvalidOperationException("Sequence contains more than one element.")
				};
			}
			finally
			{
				RestoreLimit(query, originalLimit);
			}
		}

		/// <summary>
		/// JsonElement counterpart of GetSingleOrDefaultAsync&lt;T&gt;, with the same limit clamp
		/// and restore.
		/// </summary>
		public async Task<ISingleContentResult<JsonElement>> GetSingleOrDefaultAsync(QueryAuthOptions? authOptions, QueryCacheOptions? cacheOptions, CancellationToken cancellationToken = default)
		{
			var query = _queries.OfType<QueryExpression>().SingleOrDefault();
			var originalLimit = SetEffectiveLimit(query, 2);

			try
			{
				var result = await GetAsync(authOptions, cacheOptions, cancellationToken).ConfigureAwait(false);
				var items = result.Items.Take(2).ToList();

				return items.Count switch
				{
					0 => new SingleContentResult<JsonElement>(default, result.Facets, null, null),
					1 => CreateSingleResult(items[0], result),
					_ => throw new InvalidOperationException("Sequence contains more than one element.")
				};
			}
			finally
			{
				RestoreLimit(query, originalLimit);
			}
		}

		/// <summary>
		/// Looks the item up in the result's track URL and excerpt dictionaries, which ParseResults
		/// keyed by the item objects themselves, so a match depends on T's equality for the same
		/// item.
		/// </summary>
		private static SingleContentResult<T> CreateSingleResult<T>(T item, IContentResult<T> result)
		{
			string? trackUrl = null;
			if (result.TrackUrls?.TryGetValue(item, out var url) == true)
			{
				trackUrl = url;
			}

			IReadOnlyList<string>? excerpts = null;
			if (result.Excerpts?.TryGetValue(item, out var itemExcerpts) == true)
			{
				excerpts = itemExcerpts;
			}

			return new SingleContentResult<T>(item, result.Facets, trackUrl, excerpts);
		}

		/// <summary>
		/// Returns the prior value, possibly null, for RestoreLimit, and lowers the limit only when
		/// it is unset or larger than the cap.
		/// </summary>
		private static int? SetEffectiveLimit(QueryExpression? query, int effectiveLimit)
		{
			var originalLimit = query?.Limit;
			if (query != null && (query.Limit == null || query.Limit > effectiveLimit))
			{
				query.Limit = effectiveLimit;
			}

			return originalLimit;
		}

		private static void RestoreLimit(QueryExpression? query, int? originalLimit)
		{
			if (query == null)
			{
				return;
			}

			// Writes back even a null limit, so a query with no limit returns to having none.
			query.Limit = originalLimit;
		}

		/// <summary>
		/// Runs the operation with a started stopwatch, logs any failure with elapsed time, and
		/// turns timeouts and transport and parse errors into TimeoutException or
		/// InvalidOperationException that quote the start of the query.
		/// </summary>
		private async Task<TResult> ExecuteGraphQueryAsync<TResult>(
			Func<Stopwatch, Task<TResult>> operation,
			string queryName,
			string query,
			CancellationToken cancellationToken)
		{
			var stopwatch = Stopwatch.StartNew();
			try
			{
				return await operation(stopwatch).ConfigureAwait(false);
			}
			catch (TaskCanceledException ex) when (!cancellationToken.IsCancellationRequested)
			{
				// TaskCanceledException is caught first and reported as a timeout only when the
				// caller's token did not fire; other OperationCanceledException types are
				// filtered by the token in the next clause.
				stopwatch.Stop();
				_logger.LogQueryFailed(ex, queryName, stopwatch.ElapsedMilliseconds);
				// Quotes at most 200 characters, plus "..." when longer, so a 350-character query
				// shows its first 200 characters followed by "...".
				throw new TimeoutException(
					"Graph API query timed out. This often happens when Graph is slow or unresponsive. " +
					"Query: " + query.Substring(0, Math.Min(200, query.Length)) + (query.Length > 200 ? "..." : ""),
					ex);
			}
			catch (OperationCanceledException ex) when (!cancellationToken.IsCancellationRequested)
			{
				// Cancelled although the caller's cancellation token wasn't cancelled - treat as a timeout
				stopwatch.Stop();
				_logger.LogQueryFailed(ex, queryName, stopwatch.ElapsedMilliseconds);
				throw new TimeoutException(
					"Graph API query was cancelled due to timeout. This often happens when Graph is slow or unresponsive. " +
					"Query: " + query.Substring(0, Math.Min(200, query.Length)) + (query.Length > 200 ? "..." : ""),
					ex);
			}
			catch (HttpRequestException ex)
			{
				// Network failures become InvalidOperationException carrying the original message
				// and the trimmed query.
				stopwatch.Stop();
				_logger.LogQueryFailed(ex, queryName, stopwatch.ElapsedMilliseconds);
				throw new InvalidOperationException(
					$"Failed to communicate with Graph API. This may indicate network issues or that Graph is unavailable. " +
					$"Error: {ex.Message}. " +
					$"Query: {query.Substring(0, Math.Min(200, query.Length))}{(query.Length > 200 ? "..." : "")}",
					ex);
			}
			catch (JsonException ex)
			{
				// Also catches the JsonException that ParseResults throws for a malformed
				// envelope, so callers see InvalidOperationException.
				stopwatch.Stop();
				_logger.LogQueryFailed(ex, queryName, stopwatch.ElapsedMilliseconds);
				throw new InvalidOperationException(
					$"Failed to parse Graph API response. This may indicate an API error or unexpected response format. " +
					$"Error: {ex.Message}. " +
					$"Query: {query.Substring(0, Math.Min(200, query.Length))}{(query.Length > 200 ? "..." : "")}",
					ex);
			}
			catch (Exception ex)
			{
				// Everything else, such as a caller-requested OperationCanceledException or the
				// InvalidOperationException ParseResults raises for GraphQL errors, is logged and
				// rethrown unchanged.
				stopwatch.Stop();
				_logger.LogQueryFailed(ex, queryName, stopwatch.ElapsedMilliseconds);
				throw;
			}
		}

		/// <summary>
		/// Returns null when the query has no excerpt options; otherwise, for example, size 120
		/// gives "excerpt:120".
		/// </summary>
		private static string? GetExcerptCacheKeySuffix(QueryExpression? targetQuery)
		{
			if (targetQuery?.ExcerptOptions is not { } excerptOptions)
				return null;

			return $"excerpt:{excerptOptions.Size}";
		}

		/// <summary>
		/// Merges the provider's auth headers with an X-Query-Name header when the query is named.
		/// Query headers are copied last, so they replace an auth header with the same key.
		/// </summary>
		private Dictionary<string, string>? GetHeaders(QueryExpression? targetQuery, QueryAuthOptions? authOptions)
		{
			var authHeaders = AuthProvider?.GetAuthHeaders(authOptions);
			Dictionary<string, string>? queryHeaders = null;
			if (targetQuery?.QueryName != null)
			{
				queryHeaders = new Dictionary<string, string>
				{
					["X-Query-Name"] = targetQuery.QueryName
				};
			}

			// Returns null rather than an empty dictionary when there is nothing to send.
			if (authHeaders == null && queryHeaders == null)
				return null;

			var combined = new Dictionary<string, string>();
			if (authHeaders != null)
			{
				foreach (var header in authHeaders)
				{
					combined[header.Key] = header.Value;
				}
			}

			if (queryHeaders != null)
			{
				foreach (var header in queryHeaders)
				{
					combined[header.Key] = header.Value;
				}
			}

			return combined;
		}

		/// <inheritdoc />
		public Task<IGetAsContentResult<IContent>> GetAsContentAsync(CancellationToken cancellationToken = default)
			=> GetAsContentAsync(null, null, cancellationToken);

		/// <inheritdoc />
		public Task<IGetAsContentResult<IContent>> GetAsContentAsync(QueryAuthOptions? authOptions, CancellationToken cancellationToken = default)
			=> GetAsContentAsync(authOptions, null, cancellationToken);

		/// <inheritdoc />
		public async Task<IGetAsContentResult<IContent>> GetAsContentAsync(QueryAuthOptions? authOptions, QueryCacheOptions? cacheOptions, CancellationToken cancellationToken = default)
		{
			// Requires a query, then runs the typed query as BaseContentItem to read metadata and
			// maps each hit back to a loaded IContent, keeping hit order. Hits whose version is
			// missing or not an integer are dropped first.
			if (_queries.FirstOrDefault() is not QueryExpression)
			{
				throw new InvalidOperationException("No query found in the container.");
			}

			// Execute the query to get base content items
			var result = await GetAsync<BaseContentItem>(authOptions, cacheOptions, cancellationToken).ConfigureAwait(false);

			// Filter items that have metadata with version numbers
			var validItems = result.Items.Where(i => i.Metadata != null && int.TryParse(i.Metadata?.Version, out int _)).ToList();

			// Grouping by locale lets each group load with its own culture.
			var groupedByLocale = validItems
				.GroupBy(i => i.Metadata.Locale);

			// Maintain original order by tracking indices
			var contentItems = new IContent[validItems.Count];
			// Maps each key and locale to every position where it occurs. For example, hits for
			// versions 3 and 5 of one key in "en" at positions 0 and 2 give [0, 2], and both slots
			// later receive the single item loaded for version 5.
			var indexMap = new Dictionary<(Guid Key, string Locale), List<int>>();

			for (int i = 0; i < validItems.Count; i++)
			{
				var item = validItems[i];
				// A null locale becomes the empty string so it matches the localeKey used when
				// placing loaded items.
				var key = (item.Metadata.Key, item.Metadata.Locale ?? string.Empty);
				if (!indexMap.TryGetValue(key, out var indices))
				{
					indices = new List<int>();
					indexMap[key] = indices;
				}

				indices.Add(i);
			}

			// Keeps, per key and locale, the hit with the highest version; its track URL and
			// excerpts are later copied onto the loaded content.
			var trackUrlLookup = new Dictionary<(Guid Key, string Locale), BaseContentItem>();

			// Process each locale group
			foreach (var group in groupedByLocale)
			{
				// A null or empty locale loads with the invariant culture. An unknown culture name
				// skips the whole group, so its slots stay null and are dropped further down.
				CultureInfo culture;
				try
				{
					// Check empty string first before calling GetCultureInfo
					culture = !string.IsNullOrEmpty(group.Key)
						? CultureInfo.GetCultureInfo(group.Key)
						: CultureInfo.InvariantCulture;
				}
				catch (CultureNotFoundException)
				{
					// Skip culture if not found
					continue;
				}

				// Use LINQ to convert to dictionary with latest versions
				var maxVersionByKey = group
					.Select(i => (
						Key: i.Metadata.Key,
						Version: int.Parse(i.Metadata.Version, CultureInfo.InvariantCulture)
					))
					.GroupBy(i => i.Key)
					.ToDictionary(g => g.Key, g => g.Max(i => i.Version));

				// maxVersionByKey holds the highest version per key within this locale, so versions
				// "3" and "5" give 5.
				foreach (var item in group)
				{
					if (item.Metadata != null && int.TryParse(item.Metadata.Version, out int version))
					{
						// Only the hit at the highest version is recorded; with two hits at the
						// same version, the later one wins.
						if (maxVersionByKey.TryGetValue(item.Metadata.Key, out int maxVersion) && version == maxVersion)
						{
							var lookupKey = (item.Metadata.Key, item.Metadata.Locale ?? string.Empty);
							trackUrlLookup[lookupKey] = item;
						}
					}
				}

				// Use LINQ to create content references
				var references = PermanentLinkMapper.Find(maxVersionByKey.Keys)
					.Where(i => maxVersionByKey.ContainsKey(i.Guid))
					.Select(i => new ContentReference(i.ContentReference.ID, maxVersionByKey[i.Guid], i.ContentReference.ProviderName));
	
				// Load content items and place them in their original order positions
				var contentList = LoadContentItems(references, culture, authOptions);
				// The references keep only keys present in maxVersionByKey and carry the highest version;
				// the query is lazy and is enumerated once inside LoadContentItems. The loaded item's
				// ContentGuid plus this group's locale then finds the slots recorded in indexMap.
				var localeKey = group.Key ?? string.Empty;
				foreach (var content in contentList)
				{
					var key = (content.ContentGuid, localeKey);
					// Loaded items whose GUID and locale match no recorded slot are ignored.
					if (indexMap.TryGetValue(key, out var indices))
					{
						foreach (var index in indices)
						{
							contentItems[index] = content;
						}
					}
				}
			}

			// Filter out null entries (items that could not be loaded)
			var loadedItems = new List<IContent>();
			// A slot stays null when its group was skipped, the link mapper found no reference, or
			// loading failed; those hits are dropped here.
			foreach (var item in contentItems)
			{
				if (item != null)
				{
					loadedItems.Add(item);
				}
			}

			// Facets and autocomplete are re-typed for IContent. ConvertAutocomplete copies the
			// suggestions by field name.
			var convertedFacets = result.Facets?.ConvertTo<IContent>();
			var convertedAutocomplete = result.Autocomplete != null
				? ConvertAutocomplete<BaseContentItem, IContent>(result.Autocomplete)
				: null;

			IReadOnlyDictionary<IContent, string>? trackUrls = null;
			IReadOnlyDictionary<IContent, IReadOnlyList<string>>? excerpts = null;
			// Track URLs and excerpts are carried over only when the raw result had some. The
			// lookup uses the content GUID and the loaded language name, so a hit matches only
			// when its locale string equals that name; content that is not ILocalizable uses the
			// empty string.
			if (result.TrackUrls != null || result.Excerpts != null)
			{
				var convertedTrackUrls = new Dictionary<IContent, string>();
				var convertedExcerpts = new Dictionary<IContent, IReadOnlyList<string>>();
				foreach (var contentItem in loadedItems)
				{
					var locale = (contentItem as ILocalizable)?.Language?.Name ?? string.Empty;
					var lookupKey = (contentItem.ContentGuid, locale);
					if (trackUrlLookup.TryGetValue(lookupKey, out var sourceItem))
					{
						if (result.TrackUrls?.TryGetValue(sourceItem, out string? url) == true)
						{
							convertedTrackUrls[contentItem] = url!;
						}
						if (result.Excerpts?.TryGetValue(sourceItem, out IReadOnlyList<string>? sourceExcerpts) == true)
						{
							convertedExcerpts[contentItem] = sourceExcerpts!;
						}
					}
				}

				// Empty dictionaries become null, as in ParseResults.
				trackUrls = convertedTrackUrls.Count > 0 ? convertedTrackUrls : null;
				excerpts = convertedExcerpts.Count > 0 ? convertedExcerpts : null;
			}

			return new GetAsContentResult<IContent>(loadedItems, convertedFacets, result.Total, result.Cursor, trackUrls, result.CorrelationId, convertedAutocomplete, excerpts);
		}

		public IAsyncEnumerable<JsonElement> GetAsyncEnumerable(
			QueryAuthOptions? authOptions,
			int pageSize = Defaults.PageSize,
			CancellationToken cancellationToken = default)
		{
			// The untyped GetAsync method group is passed as the page fetcher.
			return GetAsyncEnumerableCore(authOptions, pageSize, GetAsync, cancellationToken);
		}

		public IAsyncEnumerable<TOut> GetAsyncEnumerable<TOut>(int pageSize = Defaults.PageSize, CancellationToken cancellationToken = default) where TOut : class
		{
			return GetAsyncEnumerable<TOut>(null, pageSize, cancellationToken);
		}

		public IAsyncEnumerable<TOut> GetAsyncEnumerable<TOut>(
			QueryAuthOptions? authOptions,
			int pageSize = Defaults.PageSize,
			CancellationToken cancellationToken = default) where TOut : class
		{
			// The typed GetAsync<TOut> method group is passed as the page fetcher.
			return GetAsyncEnumerableCore(authOptions, pageSize, GetAsync<TOut>, cancellationToken);
		}

		public IAsyncEnumerable<IContent> GetAsContentAsyncEnumerable(int pageSize = Defaults.PageSize, CancellationToken cancellationToken = default)
		{
			return GetAsContentAsyncEnumerable(null, pageSize, cancellationToken);
		}

		/// <summary>
		/// Streams loaded content page by page. The culture comes from the query's first locale:
		/// none gives a null culture for the loader, Neutral gives the invariant culture, and an
		/// unknown name falls back to the current culture.
		/// </summary>
		public async IAsyncEnumerable<IContent> GetAsContentAsyncEnumerable(
			QueryAuthOptions? authOptions,
			int pageSize = Defaults.PageSize,
			[System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
		{
			var targetQuery = _queries.FirstOrDefault() ??
				throw new InvalidOperationException("No query found in the container.");
			var locale = targetQuery.Locales.FirstOrDefault();
			CultureInfo? culture = CultureInfo.CurrentCulture;
			if (!locale.IsEmpty)
			{
				if (locale == QueryLocale.Neutral)
				{
					culture = CultureInfo.InvariantCulture;
				}
				else
				{
					try
					{
						culture = CultureInfo.GetCultureInfo(locale.ToString().Replace('_', '-'));
					}
					catch (CultureNotFoundException)
					{
						culture = CultureInfo.CurrentCulture;
					}
				}
			}
			else
			{
				culture = null;
			}
			
			// Items are regrouped into chunks of pageSize so each chunk makes one link-mapper
			// lookup and one content load.
			await foreach (var batch in GetAsyncEnumerable<BaseContentItem>(authOptions, pageSize, cancellationToken).Chunk(pageSize).WithCancellation(cancellationToken).ConfigureAwait(false))
			{
				// Use LINQ for version mapping
				var versionsByKey = batch
					.Where(i => i.Metadata != null && int.TryParse(i.Metadata?.Version, out _))
					.Select(i => (i.Metadata.Key, Version: int.Parse(i.Metadata.Version, CultureInfo.InvariantCulture)))
					.ToLookup(i => i.Key, i => i.Version);

				// Unlike GetAsContentAsync, every distinct version of a key within a chunk is
				// loaded rather than just the highest. Output order follows the loaded list, not
				// the hit order.
				var references = PermanentLinkMapper.Find(versionsByKey.Select(g => g.Key))
					.SelectMany(i => versionsByKey[i.Guid].Distinct().Select(version =>
						new ContentReference(i.ContentReference.ID, version, i.ContentReference.ProviderName)));

				var loaded = LoadContentItems(references, culture, authOptions);
				
				foreach (var item in loaded)
				{
					yield return item;
				}
			}
		}

		/// <summary>
		/// Because this is an async iterator, the pageSize and query checks throw on the first
		/// MoveNextAsync, not when the method is called. Only Cursor is reset at the end; the limit
		/// and the total and cursor flags stay set on the query.
		/// </summary>
		private async IAsyncEnumerable<TOut> GetAsyncEnumerableCore<TOut>(
			QueryAuthOptions? authOptions,
			int pageSize,
			Func<QueryAuthOptions?, QueryCacheOptions?, CancellationToken, Task<IContentResult<TOut>>> fetchPage,
			[System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
		{
			if (pageSize is < 1 or > 100)
			{
				throw new ArgumentException("pageSize must be between 1 and 100", nameof(pageSize));
			}

			var targetQuery = _queries.OfType<QueryExpression>().SingleOrDefault() ??
				throw new InvalidOperationException("No query found in the container.");

			targetQuery.Limit = pageSize;
			targetQuery.IncludeCursor = true;
			targetQuery.IncludeTotal = true;
			targetQuery.Cursor = null;

			var itemsRead = 0;

			try
			{
				while (true)
				{
					// Cache options are always null, so every page is fetched live.
					cancellationToken.ThrowIfCancellationRequested();
					// Perform the query without client-side caching
					var result = await fetchPage(authOptions, null, cancellationToken).ConfigureAwait(false);

					if (result.Items.Any())
					{
						foreach (var item in result.Items)
						{
							yield return item;
							// Counted after the consumer resumes, so an enumeration stopped
							// mid-page never reaches the total check.
							itemsRead++;
						}

						// Stop early if we have read all available items
						if (result.Total.HasValue && result.Total.Value > 0 && itemsRead >= result.Total.Value)
						{
							break;
						}

						// We will fetch more items if we have a cursor
						if (!string.IsNullOrEmpty(result.Cursor))
						{
							// The next request resumes from the cursor the service returned; an
							// empty page or a missing cursor ends the loop.
							targetQuery.Cursor = result.Cursor;
							continue;
						}
					}

					break;
				}
			}
			finally
			{
				// Also runs when the consumer stops early or disposes, so the next execution
				// starts without a stale cursor.
				targetQuery.Cursor = null;
			}
		}

		/// <summary>
		/// Checks the envelope, throws on GraphQL errors, reads the correlation id, deserializes
		/// the single data entry, and then pairs raw items with typed items by position to attach
		/// track URLs and excerpts.
		/// </summary>
		private ContentResult<T> ParseResults<T>(JsonElement jsonResults)
		{
			if (jsonResults.ValueKind != JsonValueKind.Object)
			{
				throw new JsonException("Invalid JSON response format");
			}

			// Handle Graph response
			if (jsonResults.TryGetProperty("errors", out var errors))
			{
				// Extract error message from Graph GraphQL errors array
				if (errors.ValueKind == JsonValueKind.Array && errors.GetArrayLength() > 0)
				{
					// Any errors property fails the call even if data is present. An empty array
					// or a non-array value reaches the JsonException below instead.
					var firstError = errors[0];
					if (firstError.ValueKind == JsonValueKind.Object &&
						firstError.TryGetProperty("message", out var messageElement) &&
						messageElement.ValueKind == JsonValueKind.String)
					{
						var message = messageElement.GetString();
						if (!string.IsNullOrEmpty(message))
						{
							throw new InvalidOperationException($"GraphQL query failed with errors: {message}");
						}
					}
					// Fallback if no message could be extracted from the first error
					throw new InvalidOperationException($"GraphQL query failed with an unknown error");
				}
				throw new JsonException("Invalid 'errors' property format in JSON response");
			}

			// Extract correlationID from extensions if available
			string? correlationId = null;
			if (jsonResults.TryGetProperty("extensions", out var extensions) &&
				extensions.ValueKind == JsonValueKind.Object &&
				extensions.TryGetProperty("correlationId", out var correlationIdElement) &&
				correlationIdElement.ValueKind == JsonValueKind.String)
			{
				correlationId = correlationIdElement.GetString();
			}

			if (!jsonResults.TryGetProperty("data", out var data))
			{
				throw new JsonException("Missing 'data' property in JSON response");
			}

			// More than one result set is rejected. With no properties at all, obj becomes a
			// default JsonElement.
			if (data.GetPropertyCount() > 1)
			{
				throw new JsonException("Query contains multiple result sets, but only one result set per query is supported.");
			}

			var obj = data.EnumerateObject().FirstOrDefault().Value;

			// Use cached serializer options, including JoinedContent converters when T uses JoinedContent<TParent, TChild>
			var options = this.CreateSerializerOptions<T>();

			// Parse the typed data section
			var parsedResult = JsonSerializer.Deserialize<ContentResult<T>>(obj.GetRawText(), options)
				?? throw new JsonException("Unable to parse typed data section");

			// Apply FacetExpression metadata from the query
			this.ApplyFacetMetadata(parsedResult.Facets);

			// Extract _track URLs and excerpts from raw JSON before it's lost
			IReadOnlyDictionary<T, string>? trackUrlMap = null;
			IReadOnlyDictionary<T, IReadOnlyList<string>>? excerptsMap = null;
			// Raw and typed items are matched by index, so this relies on deserialization keeping
			// item order; raw items beyond the typed count are skipped.
			if (obj.TryGetProperty("items", out var itemsElement) && itemsElement.ValueKind == JsonValueKind.Array)
			{
				var trackUrlDict = new Dictionary<T, string>();
				var excerptsDict = new Dictionary<T, IReadOnlyList<string>>();
				// Keyed by the typed items, so two items equal under T's equality share one entry
				// and the later value wins.
				var typedItems = parsedResult.Items.ToList(); // Materialize to ensure consistent enumeration order

				int itemIndex = 0;

				// Build the excerpt context from the first query with excerpt options
				var queryExpressions = _queries.OfType<QueryExpression>().ToList();
				// The excerpt context uses the first query with excerpt options and the first
				// non-null full-text highlight.
				var firstExcerptOptions = queryExpressions
					.Select(q => q.ExcerptOptions)
					.FirstOrDefault(e => e != null);
				ExcerptContext? excerptContext = firstExcerptOptions != null
					? new ExcerptContext(queryExpressions.Select(q => q.FullTextHighlight).FirstOrDefault(h => h != null), firstExcerptOptions)
					: null;

				foreach (var item in itemsElement.EnumerateArray())
				{
					if (itemIndex < typedItems.Count)
					{
						// Extract _track URL
						if (item.TryGetProperty("_track", out var trackElement) &&
							trackElement.ValueKind == JsonValueKind.String)
						{
							var trackUrl = trackElement.GetString();
							if (!string.IsNullOrEmpty(trackUrl))
							{
								trackUrlDict[typedItems[itemIndex]] = trackUrl!;
							}
						}

						// Extract excerpts from _fulltext (only if query has ExcerptOptions)
						if (excerptContext != null &&
							item.TryGetProperty("_fulltext", out var fulltextElement) &&
							fulltextElement.ValueKind == JsonValueKind.Array)
						{
							var excerpts = ExcerptProcessor.ExtractExcerpts(fulltextElement, excerptContext);
							if (excerpts != null)
							{
								excerptsDict[typedItems[itemIndex]] = excerpts;
							}
						}
					}
					itemIndex++;
				}

				// Empty dictionaries stay null, so the fallback below keeps any values the
				// deserializer set.
				if (trackUrlDict.Count > 0)
				{
					trackUrlMap = trackUrlDict;
				}
				if (excerptsDict.Count > 0)
				{
					excerptsMap = excerptsDict;
				}
			}

			// Create new instance with trackUrl and correlationId if available, otherwise use original
			return trackUrlMap != null || excerptsMap != null || correlationId != null
				? new ContentResult<T>(
					parsedResult.Items,
					parsedResult.Total,
					parsedResult.Skip,
					parsedResult.Limit,
					parsedResult.Cursor,
					parsedResult.Facets,
					trackUrlMap ?? parsedResult.TrackUrls,
					correlationId,
					parsedResult.Autocomplete,
					excerptsMap ?? parsedResult.Excerpts)
				: parsedResult;
		}

		/// <summary>
		/// Returns a new copy of the base options each call, adding the flexible GUID converter, the
		/// locale culture converter and the field-mapping converter factory.
		/// </summary>
		private JsonSerializerOptions CreateSerializerOptions()
		{
			return new JsonSerializerOptions(SerializerOptions)
			{
				Converters =
				{
					new FlexibleGuidConverter(),
					new LocaleCultureConverter(),
					new GraphFieldMappingConverterFactory(_fieldMapping)
				}
			};
		}

		/// <summary>
		/// Creates (or retrieves from cache) JsonSerializerOptions tailored for type T.
		/// When T is JoinedContent&lt;TParent, TChild&gt;, registers a JoinedContentJsonConverter to correctly
		/// deserialize the flat Graph response into the nested record structure.
		/// </summary>
		private JsonSerializerOptions CreateSerializerOptions<T>()
		{
			// The joined child name is resolved before the cache lookup because the same T can
			// join under different child names. A name set on the query's join wins over the field
			// mapping.
			var tType = typeof(T);
			string? joinedGraphObjectName = null;

			if (tType.IsGenericType && tType.GetGenericTypeDefinition() == typeof(JoinedContent<,>))
			{
				// Get the child type from JoinedContent<TParent, TChild>
				var childType = tType.GetGenericArguments()[1];
				var queryExp = _queries.OfType<QueryExpression>().FirstOrDefault();

				// If not explicitly set via .JoinAsChild(), look it up by type
				joinedGraphObjectName = queryExp?.Join?.ChildGraphObjectName ?? _fieldMapping.GetFieldName(childType);
			}

			var cacheKey = (tType, joinedGraphObjectName);
			// GetOrAdd may run this factory more than once under contention, but only one result
			// is stored and returned.
			return _serializerOptionsCache.GetOrAdd(cacheKey, _ =>
			{
				var options = CreateSerializerOptions();

				if (tType.IsGenericType && tType.GetGenericTypeDefinition() == typeof(JoinedContent<,>))
				{
					var genericArgs = tType.GetGenericArguments();
					var parentType = genericArgs[0];
					var childType = genericArgs[1];

					// Copied before the joined converter is added below, so the converter's own
					// options do not include itself.
					var converterOptions = new JsonSerializerOptions(options);
					var converterType = typeof(JoinedContentJsonConverter<,>).MakeGenericType(parentType, childType);
					var graphObjectName = joinedGraphObjectName ?? _fieldMapping.GetFieldName(childType);

					// The converter type needs a constructor taking the graph object name and the
					// options; otherwise this throws.
					var converter = Activator.CreateInstance(converterType, graphObjectName, converterOptions) as JsonConverter
						?? throw new InvalidOperationException($"Failed to create converter for {converterType.Name}. Ensure the constructor signature matches (string, JsonSerializerOptions).");

					options.Converters.Add(converter);
				}

				return options;
			});
		}

		/// <summary>
		/// Generate current query as GraphQL query
		/// </summary>
		public string ToGraphQL()
		{
			// Re-rendered on every execution, so the limit and cursor changes made by the
			// single-item and paging methods appear in the text.
			var visitor = new GraphQLQueryVisitor();
			_queries.Accept(visitor);
			return visitor.GetQuery();
		}

		/// <summary>
		/// Materializes the references once and skips the loader entirely when there are none. A
		/// batch failure of the listed kinds falls back to loading one by one, while any other
		/// exception propagates.
		/// </summary>
		internal List<IContent> LoadContentItems(IEnumerable<ContentReference> contentReferences, CultureInfo culture, QueryAuthOptions? authOptions)
		{
			var refList = contentReferences.ToList();
			if (refList.Count == 0)
			{
				return new List<IContent>();
			}

			List<IContent> contents;
			try
			{
				contents = ContentLoader.GetItems(refList, culture).ToList();
			}
			catch (Exception ex) when (ex is KeyNotFoundException or ArgumentException)
			{
				// Batch load failed (e.g. stale/deleted references from Graph) - load individually
				// and skip references that cannot be resolved to avoid failing the entire query
				contents = new List<IContent>();
				var skippedRefs = new List<ContentReference>();
				foreach (var contentReference in refList)
				{
					if (ContentLoader.TryGet<IContent>(contentReference, culture, out var content))
					{
						contents.Add(content);
					}
					else
					{
						skippedRefs.Add(contentReference);
					}
				}

				// Logs the batch failure together with the references that still could not be
				// loaded one by one.
				_logger.LogContentBatchLoadFailed(ex, refList.Count, string.Join(", ", skippedRefs));
			}

			// When deleted content is requested, references still missing are retried with their
			// version and then without it. Items count as loaded by ContentLink.ID alone, so a
			// different version with the same ID is not retried.
			if (authOptions?.IncludeDeleted == true && contents.Count < refList.Count)
			{
				var loadedIds = new HashSet<int>(contents.Select(c => c.ContentLink.ID));
				foreach (var contentReference in refList.Where(r => !loadedIds.Contains(r.ID)))
				{
					if (ContentLoader.TryGet<IContent>(contentReference, culture, out var content) ||
						ContentLoader.TryGet<IContent>(contentReference.ToReferenceWithoutVersion(), culture, out content))
					{
						contents.Add(content);
					}
				}
			}

			return contents;
		}

		/// <summary>
		/// Keeps a source type already set by parsing, otherwise uses the query's, then attaches
		/// each facet expression's request metadata under its field name.
		/// </summary>
		private void ApplyFacetMetadata<T>(FacetResult<T>? facets)
		{
			if (facets == null)
			{
				return;
			}

			var query = _queries.FirstOrDefault();
			if (query?.Facets == null)
			{
				return;
			}

			facets.SourceType ??= query.FacetSourceType;

			foreach (var facetExpression in query.Facets)
			{
				facets.SetFacetMetadata(facetExpression.FieldName, facetExpression.GetRequestMetadata());
			}
		}

		/// <summary>
		/// Copies field mapping, source type and each field's suggestions into a new result of the
		/// target type.
		/// </summary>
		private static AutocompleteResult<TOut>? ConvertAutocomplete<TIn, TOut>(AutocompleteResult<TIn>? autocomplete)
		{
			if (autocomplete == null)
				return null;

			var result = new AutocompleteResult<TOut>
			{
				FieldMapping = autocomplete.FieldMapping,
				SourceType = autocomplete.SourceType
			};

			// Copy suggestions by field name (without type conversion)
			foreach (var fieldName in autocomplete.FieldNames)
			{
				var suggestions = autocomplete.GetSuggestions(fieldName);
				result.AddSuggestions(fieldName, suggestions.ToList());
			}

			return result;
		}
	}
}
