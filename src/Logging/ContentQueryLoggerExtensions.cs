/*
 * Defines high-performance log methods whose bodies the Microsoft.Extensions.Logging source
 * generator writes from each LoggerMessage attribute, giving every query event a fixed event id
 * and level. Placeholders in each message template bind to the method parameters of the same name.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.Logging;

namespace Dalnonix.Graph.Cms.Query.Logging;

internal static partial class ContentQueryLoggerExtensions
{
    [LoggerMessage(
        EventId = 1,
        Level = LogLevel.Debug,
        Message = "Executing Graph query '{QueryName}' for type '{TypeName}'."
    )]
    public static partial void LogQueryExecuting(this ILogger logger, string queryName, string typeName);

    [LoggerMessage(
        EventId = 2,
        Level = LogLevel.Debug,
        Message = "Graph query '{QueryName}' completed in {ElapsedMilliseconds}ms. Returned {ItemCount} items."
    )]
    public static partial void LogQueryCompleted(
        this ILogger logger,
        string queryName,
        long elapsedMilliseconds,
        int itemCount
    );

    /// <summary>
    /// The Exception parameter has no placeholder, so the generator attaches it to the log entry
    /// instead of formatting it into the message.
    /// </summary>
    [LoggerMessage(
        EventId = 3,
        Level = LogLevel.Warning,
        Message = "Graph query '{QueryName}' failed after {ElapsedMilliseconds}ms."
    )]
    public static partial void LogQueryFailed(
        this ILogger logger,
        Exception exception,
        string queryName,
        long elapsedMilliseconds
    );

    /// <summary>
    /// At Trace level, the full query text is written only when Trace logging is enabled.
    /// </summary>
    [LoggerMessage(
        EventId = 4,
        Level = LogLevel.Trace,
        Message = "Graph query: {Query}"
    )]
    public static partial void LogQueryText(this ILogger logger, string query);

    /// <summary>
    /// This extends only ILogger&lt;ContentQueryContainer&gt;, so a plain ILogger cannot call it.
    /// </summary>
    [LoggerMessage(
        EventId = 5,
        Level = LogLevel.Debug,
        Message = "Returning a cached result for the query {QueryName}."
    )]
    public static partial void LogCachedResultReturned(this ILogger<ContentQueryContainer> logger, string queryName);

    /// <summary>
    /// The skipped links arrive as one string that the caller has already built, and they are
    /// logged as a single value.
    /// </summary>
    [LoggerMessage(
        EventId = 6,
        Level = LogLevel.Warning,
        Message =
            "Loading {ItemCount} Graph results in one batch failed, so they were loaded one at a time. Skipped the results that could not be loaded: {SkippedContentLinks}. Their Graph documents may be stale."
    )]
    public static partial void LogContentBatchLoadFailed(
        this ILogger logger,
        Exception exception,
        int itemCount,
        string skippedContentLinks
    );
}
