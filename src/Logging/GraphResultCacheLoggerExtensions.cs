using System;
using Microsoft.Extensions.Logging;
using Dalnonix.Graph.Cms.Query.Implementation;

namespace Dalnonix.Graph.Cms.Query.Logging;

/// <summary>
/// Compile-time logging helpers for Graph query result caching.
/// </summary>
internal static partial class GraphResultCacheLoggerExtensions
{
    /// <summary>
    /// Logs a cache hit for a Graph query.
    /// </summary>
    /// <param name="logger">The logger instance.</param>
    /// <param name="cacheKey">The Graph query cache key.</param>
    [LoggerMessage(LogLevel.Debug, "Cache hit for the Graph query: {CacheKey}.")]
    public static partial void CacheHit(
        this ILogger<DefaultGraphResultCache> logger,
        string cacheKey);

    /// <summary>
    /// Logs a cache miss for a Graph query.
    /// </summary>
    /// <param name="logger">The logger instance.</param>
    /// <param name="cacheKey">The Graph query cache key.</param>
    [LoggerMessage(LogLevel.Debug, "Cache miss for the Graph query: {CacheKey}.")]
    public static partial void CacheMiss(
        this ILogger<DefaultGraphResultCache> logger,
        string cacheKey);

    /// <summary>
    /// Logs a cache read failure and falls back to an uncached result.
    /// </summary>
    /// <param name="logger">The logger instance.</param>
    /// <param name="exception">The exception thrown while reading the cache.</param>
    /// <param name="cacheKey">The Graph query cache key.</param>
    [LoggerMessage(
        LogLevel.Warning,
        "Failed to read the Graph query cache for the key {CacheKey}. Falling back to an uncached result.")]
    public static partial void CacheReadFailed(
        this ILogger<DefaultGraphResultCache> logger,
        Exception exception,
        string cacheKey);

    /// <summary>
    /// Logs that a Graph query result was cached.
    /// </summary>
    /// <param name="logger">The logger instance.</param>
    /// <param name="cacheKey">The Graph query cache key.</param>
    /// <param name="itemCount">The number of cached items.</param>
    [LoggerMessage(LogLevel.Debug, "Cached the Graph query result: {CacheKey}, items: {ItemCount}.")]
    public static partial void ResultCached(
        this ILogger<DefaultGraphResultCache> logger,
        string cacheKey,
        int? itemCount);

    /// <summary>
    /// Logs a cache write failure and returns an uncached result.
    /// </summary>
    /// <param name="logger">The logger instance.</param>
    /// <param name="exception">The exception thrown while writing the cache.</param>
    /// <param name="cacheKey">The Graph query cache key.</param>
    [LoggerMessage(
        LogLevel.Warning,
        "Failed to cache the Graph query result for the key {CacheKey}. Returning an uncached result.")]
    public static partial void CacheInsertFailed(
        this ILogger<DefaultGraphResultCache> logger,
        Exception exception,
        string cacheKey);

    /// <summary>
    /// Logs that a Graph query cache entry was removed.
    /// </summary>
    /// <param name="logger">The logger instance.</param>
    /// <param name="cacheKey">The Graph query cache key.</param>
    [LoggerMessage(LogLevel.Debug, "Removed the cached Graph query: {CacheKey}.")]
    public static partial void CacheEntryRemoved(
        this ILogger<DefaultGraphResultCache> logger,
        string cacheKey);

    /// <summary>
    /// Logs a cache removal failure and continues execution.
    /// </summary>
    /// <param name="logger">The logger instance.</param>
    /// <param name="exception">The exception thrown while removing the cache.</param>
    /// <param name="cacheKey">The Graph query cache key.</param>
    [LoggerMessage(
        LogLevel.Warning,
        "Failed to remove the cached Graph query for the key {CacheKey}. Continuing without cache invalidation.")]
    public static partial void CacheRemoveFailed(
        this ILogger<DefaultGraphResultCache> logger,
        Exception exception,
        string cacheKey);
}
