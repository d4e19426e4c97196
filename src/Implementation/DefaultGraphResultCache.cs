/*
 * Caches query results in the CMS object cache under a prefixed key, and makes every entry depend
 * on the content version master key. Invalidating that key therefore evicts all cached results at
 * once. Read, insert and remove failures are logged and swallowed, so a broken cache degrades to
 * cache misses instead of failing queries. Expiry comes from QueryCacheOptions, which may set
 * either sliding or absolute expiration, but not both.
 */
using EPiServer.Core;
using EPiServer.Framework.Cache;
using EPiServer.ServiceLocation;
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Logging;
using Microsoft.Extensions.Logging;

namespace Dalnonix.Graph.Cms.Query.Implementation;

/// <summary>
/// Default in-memory implementation of graph result caching with dependency on content version.
/// </summary>
internal class DefaultGraphResultCache : IGraphResultCache
{
    /// <summary>
    /// The prefix keeps these entries apart from other objects in the shared instance cache;
    /// callers pass only the unprefixed key.
    /// </summary>
    private const string CacheKeyPrefix = "GraphResult:";
    private readonly IObjectInstanceCache _cache;
    private readonly string _contentVersionKey;
    private readonly ILogger<DefaultGraphResultCache> _logger;

    public DefaultGraphResultCache(IObjectInstanceCache cache, IContentCacheKeyCreator contentCacheKeyCreator, ILogger<DefaultGraphResultCache> logger)
    {
        _cache = cache ?? throw new ArgumentNullException(nameof(cache));
        // Only the version key string is kept. It is read once, here, and becomes the master
        // dependency of every entry this class inserts.
        _contentVersionKey = contentCacheKeyCreator?.VersionKey ?? throw new ArgumentNullException(nameof(contentCacheKeyCreator));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// Attempts to retrieve a cached result by key.
    /// </summary>
    public bool TryGet<T>(string cacheKey, out IContentResult<T>? result)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(cacheKey);

        var fullKey = CacheKeyPrefix + cacheKey;

        try
        {
            var cachedObject = _cache.Get(fullKey);
            // An entry stored for a different T fails this type test and is reported as a miss
            // rather than a hit. The same happens when the entry has expired and Get returns null.
            if (cachedObject is IContentResult<T> content)
            {
                _logger.CacheHit(cacheKey);
                result = content;
                return true;
            }

            _logger.CacheMiss(cacheKey);
            result = null;
            return false;
        }
        #pragma warning disable CA1031
        catch (Exception ex)
        {
            // Log cache read errors but return cache miss to allow query execution to continue
            _logger.CacheReadFailed(ex, cacheKey);
            // The out value is always null on every miss path.
            result = null;
            return false;
        }
        #pragma warning restore CA1031
    }

    /// <summary>
    /// Inserts a query result into cache with expiration based on query options.
    /// </summary>
    public void Insert<T>(string cacheKey, IContentResult<T> result, QueryCacheOptions options)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(cacheKey);
        ArgumentNullException.ThrowIfNull(result);
        ArgumentNullException.ThrowIfNull(options);

        var fullKey = CacheKeyPrefix + cacheKey;
        // The policy is built outside the try block, so invalid options, such as both expirations
        // set, throw to the caller instead of being logged and ignored.
        var evictionPolicy = CreateEvictionPolicy(options);

        try
        {
            _cache.Insert(fullKey, result, evictionPolicy);
            _logger.ResultCached(cacheKey, result.Total);
        }
        #pragma warning disable CA1031
        catch (Exception ex)
        {
            _logger.CacheInsertFailed(ex, cacheKey);
        }
        #pragma warning restore CA1031
    }

    /// <summary>
    /// Removes a cached result by key.
    /// </summary>
    public void Remove(string cacheKey)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(cacheKey);

        var fullKey = CacheKeyPrefix + cacheKey;

        try
        {
            _cache.Remove(fullKey);
            _logger.CacheEntryRemoved(cacheKey);
        }
        #pragma warning disable CA1031
        catch (Exception ex)
        {
            _logger.CacheRemoveFailed(ex, cacheKey);
        }
        #pragma warning restore CA1031
    }

    /// <summary>
    /// Creates a CacheEvictionPolicy based on QueryCacheOptions settings.
    /// </summary>
    private CacheEvictionPolicy CreateEvictionPolicy(QueryCacheOptions options)
    {
        // Determine expiration mode based on what's set
        if (options.AbsoluteExpiration.HasValue && options.SlidingExpiration.HasValue)
        {
            // Setting both is rejected rather than one being chosen. For example, Sliding = 5
            // minutes with Absolute = 1 hour throws here.
            throw new ArgumentException(
                "Only one expiration mode can be set: AbsoluteExpiration or SlidingExpiration.");
        }

        // Sliding entries stay alive for as long as they keep being read, but a content version
        // change still removes them through the master key.
        if (options.SlidingExpiration.HasValue)
        {
            // Sliding expiration: entry expires if not accessed for the specified duration
            return new CacheEvictionPolicy(
                options.SlidingExpiration.Value,
                CacheTimeoutType.Sliding,
                new[] { _contentVersionKey });
        }

        if (options.AbsoluteExpiration.HasValue)
        {
            // Absolute expiration: entry expires at a fixed time after insertion
            return new CacheEvictionPolicy(
                options.AbsoluteExpiration.Value,
                CacheTimeoutType.Absolute,
                new[] { _contentVersionKey });
        }

        // If no expiration set, use default absolute expiration
        return new CacheEvictionPolicy(QueryCacheOptions.DefaultExpiration, CacheTimeoutType.Absolute, new[] { _contentVersionKey });
    }
}
