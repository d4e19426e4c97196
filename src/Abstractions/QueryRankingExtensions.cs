/*
 * Forwards ranking settings on fluent queries to the library's own query class. Each extension
 * tests whether the receiver is an Implementation.Query<T>, or the untyped Implementation.Query,
 * and if so returns whatever that object's matching method returns. Any other implementation of
 * the interfaces gets an InvalidOperationException naming its runtime type. The same three
 * settings are offered for typed and untyped queries, and for both the unordered and ordered
 * interfaces, so they can be chained before or after ordering. No value is checked or changed
 * here.
 */
using System;
using EPiServer.Core;
using Dalnonix.Graph.Cms.Query.Implementation;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions;

namespace Dalnonix.Graph.Cms.Query.Abstractions;

/// <summary>
/// Extension methods for configuring ranking options on queries.
/// </summary>
public static class QueryRankingExtensions
{
    /// <summary>
    /// Sets the ranking mode for results.
    /// </summary>
    /// <typeparam name="T">The content type.</typeparam>
    /// <param name="query">The ordered query to configure.</param>
    /// <param name="rankingMode">The ranking mode to use.</param>
    /// <returns>An ordered query for continued chaining.</returns>
    public static IOrderedQuery<T> WithRankingMode<T>(this IQuery<T> query, RankingMode rankingMode)
        where T : class
    {
        // The pattern test accepts Implementation.Query<T> and any class derived from it, so a
        // test double or wrapper that only implements IQuery<T> takes the throwing branch. A null
        // query also fails the test, and then query.GetType() in the message raises a
        // NullReferenceException before the InvalidOperationException is built.
        return query is not Implementation.Query<T> coreQuery
            ? throw new InvalidOperationException(
                $"{nameof(WithRankingMode)} is only supported on queries created by IGraphClient. " +
                $"Received type: {query.GetType().Name}")
            : coreQuery.WithRankingMode(rankingMode);
    }

    /// <summary>
    /// Sets the minimum relevance score threshold for results.
    /// Results below this score are filtered out. Must be between 0.0 and 1.0.
    /// </summary>
    /// <typeparam name="T">The content type.</typeparam>
    /// <param name="query">The ordered query to configure.</param>
    /// <param name="minimumScore">The minimum score threshold (0.0 to 1.0).</param>
    /// <returns>An ordered query for continued chaining.</returns>
    public static IOrderedQuery<T> WithMinimumScore<T>(this IQuery<T> query, float minimumScore)
        where T : class
    {
        // minimumScore goes through untouched. Nothing here checks the documented 0.0 to 1.0
        // range, so a value such as 1.5 or -0.1 reaches coreQuery.WithMinimumScore exactly as
        // given.
        return query is not Implementation.Query<T> coreQuery
            ? throw new InvalidOperationException(
                $"{nameof(WithMinimumScore)} is only supported on queries created by IGraphClient. " +
                $"Received type: {query.GetType().Name}")
            : coreQuery.WithMinimumScore(minimumScore);
    }

    /// <summary>
    /// Sets the semantic weight for relevance ranking.
    /// Controls the balance between semantic (meaning-based) and lexical (keyword-based) matching.
    /// 0.0 = purely lexical, 1.0 = purely semantic. Must be between 0.0 and 1.0.
    /// </summary>
    /// <typeparam name="T">The content type.</typeparam>
    /// <param name="query">The ordered query to configure.</param>
    /// <param name="semanticWeight">The semantic weight (0.0 to 1.0).</param>
    /// <returns>An ordered query for continued chaining.</returns>
    public static IOrderedQuery<T> WithSemanticWeight<T>(this IQuery<T> query, float semanticWeight)
        where T : class
    {
        // The receiver is an unordered IQuery<T>, but the result is typed as IOrderedQuery<T>, so
        // after this call only the ordered interface and its extensions are in reach. A weight
        // such as 0.3 is forwarded as is.
        return query is not Implementation.Query<T> coreQuery
            ? throw new InvalidOperationException(
                $"{nameof(WithSemanticWeight)} is only supported on queries created by IGraphClient. " +
                $"Received type: {query.GetType().Name}")
            : coreQuery.WithSemanticWeight(semanticWeight);
    }

    /// <summary>
    /// Sets the ranking mode for results (non-generic version).
    /// </summary>
    /// <param name="query">The ordered query to configure.</param>
    /// <param name="rankingMode">The ranking mode to use.</param>
    /// <returns>An ordered query for continued chaining.</returns>
    public static IOrderedQuery WithRankingMode(this IQuery query, RankingMode rankingMode)
    {
        // The Implementation. prefix is needed in this untyped form, because inside this namespace
        // a bare Query would bind to the enclosing Dalnonix.Graph.Cms.Query namespace, not to the
        // class.
        return query is not Implementation.Query coreQuery
            ? throw new InvalidOperationException(
                $"{nameof(WithRankingMode)} is only supported on queries created by IGraphClient. " +
                $"Received type: {query.GetType().Name}")
            : coreQuery.WithRankingMode(rankingMode);
    }

    /// <summary>
    /// Sets the minimum relevance score threshold for results (non-generic version).
    /// Results below this score are filtered out. Must be between 0.0 and 1.0.
    /// </summary>
    /// <param name="query">The ordered query to configure.</param>
    /// <param name="minimumScore">The minimum score threshold (0.0 to 1.0).</param>
    /// <returns>An ordered query for continued chaining.</returns>
    public static IOrderedQuery WithMinimumScore(this IQuery query, float minimumScore)
    {
        // The error text is built with nameof, so renaming the method keeps the message in step.
        // The receiver's runtime type name, for example a custom wrapper class, is appended to
        // show where the foreign query came from.
        return query is not Implementation.Query coreQuery
            ? throw new InvalidOperationException(
                $"{nameof(WithMinimumScore)} is only supported on queries created by IGraphClient. " +
                $"Received type: {query.GetType().Name}")
            : coreQuery.WithMinimumScore(minimumScore);
    }

    /// <summary>
    /// Sets the semantic weight for relevance ranking (non-generic version).
    /// Controls the balance between semantic (meaning-based) and lexical (keyword-based) matching.
    /// 0.0 = purely lexical, 1.0 = purely semantic. Must be between 0.0 and 1.0.
    /// </summary>
    /// <param name="query">The ordered query to configure.</param>
    /// <param name="semanticWeight">The semantic weight (0.0 to 1.0).</param>
    /// <returns>An ordered query for continued chaining.</returns>
    public static IOrderedQuery WithSemanticWeight(this IQuery query, float semanticWeight)
    {
        // Untyped queries get the same pass-through with no clamping, so the same float reaches
        // the query class whichever overload is chosen.
        return query is not Implementation.Query coreQuery
            ? throw new InvalidOperationException(
                $"{nameof(WithSemanticWeight)} is only supported on queries created by IGraphClient. " +
                $"Received type: {query.GetType().Name}")
            : coreQuery.WithSemanticWeight(semanticWeight);
    }

    /// <summary>
    /// Sets the ranking mode for results.
    /// </summary>
    /// <typeparam name="T">The content type.</typeparam>
    /// <param name="query">The ordered query to configure.</param>
    /// <param name="rankingMode">The ranking mode to use.</param>
    /// <returns>An ordered query for continued chaining.</returns>
    public static IOrderedQuery<T> WithRankingMode<T>(this IOrderedQuery<T> query, RankingMode rankingMode)
        where T : class
    {
        // These IOrderedQuery<T> overloads let ranking settings follow an ordering call. The
        // receiver still has to be an Implementation.Query<T>, so an ordered query from any other
        // source throws here.
        return query is not Implementation.Query<T> coreQuery
            ? throw new InvalidOperationException(
                $"{nameof(WithRankingMode)} is only supported on queries created by IGraphClient. " +
                $"Received type: {query.GetType().Name}")
            : coreQuery.WithRankingMode(rankingMode);
    }

    /// <summary>
    /// Sets the minimum relevance score threshold for results.
    /// Results below this score are filtered out. Must be between 0.0 and 1.0.
    /// </summary>
    /// <typeparam name="T">The content type.</typeparam>
    /// <param name="query">The ordered query to configure.</param>
    /// <param name="minimumScore">The minimum score threshold (0.0 to 1.0).</param>
    /// <returns>An ordered query for continued chaining.</returns>
    public static IOrderedQuery<T> WithMinimumScore<T>(this IOrderedQuery<T> query, float minimumScore)
        where T : class
    {
        // Calling this more than once forwards each value in turn. Nothing is stored here, so
        // which value takes effect depends on coreQuery.WithMinimumScore.
        return query is not Implementation.Query<T> coreQuery
            ? throw new InvalidOperationException(
                $"{nameof(WithMinimumScore)} is only supported on queries created by IGraphClient. " +
                $"Received type: {query.GetType().Name}")
            : coreQuery.WithMinimumScore(minimumScore);
    }

    /// <summary>
    /// Sets the semantic weight for relevance ranking.
    /// Controls the balance between semantic (meaning-based) and lexical (keyword-based) matching.
    /// 0.0 = purely lexical, 1.0 = purely semantic. Must be between 0.0 and 1.0.
    /// </summary>
    /// <typeparam name="T">The content type.</typeparam>
    /// <param name="query">The ordered query to configure.</param>
    /// <param name="semanticWeight">The semantic weight (0.0 to 1.0).</param>
    /// <returns>An ordered query for continued chaining.</returns>
    public static IOrderedQuery<T> WithSemanticWeight<T>(this IOrderedQuery<T> query, float semanticWeight)
        where T : class
    {
        // This does the same forwarding as the unordered overload: both call
        // coreQuery.WithSemanticWeight with the same single argument. Keep the two in step if that
        // signature changes.
        return query is not Implementation.Query<T> coreQuery
            ? throw new InvalidOperationException(
                $"{nameof(WithSemanticWeight)} is only supported on queries created by IGraphClient. " +
                $"Received type: {query.GetType().Name}")
            : coreQuery.WithSemanticWeight(semanticWeight);
    }

    /// <summary>
    /// Sets the ranking mode for results (non-generic version).
    /// </summary>
    /// <param name="query">The ordered query to configure.</param>
    /// <param name="rankingMode">The ranking mode to use.</param>
    /// <returns>An ordered query for continued chaining.</returns>
    public static IOrderedQuery WithRankingMode(this IOrderedQuery query, RankingMode rankingMode)
    {
        // In this ordered, untyped variant the receiver must be an Implementation.Query, again
        // qualified so the name does not resolve to the namespace.
        return query is not Implementation.Query coreQuery
            ? throw new InvalidOperationException(
                $"{nameof(WithRankingMode)} is only supported on queries created by IGraphClient. " +
                $"Received type: {query.GetType().Name}")
            : coreQuery.WithRankingMode(rankingMode);
    }

    /// <summary>
    /// Sets the minimum relevance score threshold for results (non-generic version).
    /// Results below this score are filtered out. Must be between 0.0 and 1.0.
    /// </summary>
    /// <param name="query">The ordered query to configure.</param>
    /// <param name="minimumScore">The minimum score threshold (0.0 to 1.0).</param>
    /// <returns>An ordered query for continued chaining.</returns>
    public static IOrderedQuery WithMinimumScore(this IOrderedQuery query, float minimumScore)
    {
        // This returns IOrderedQuery, the untyped ordered interface, so the chain stays untyped.
        // Because extension binding follows the static type, this overload is chosen only when the
        // receiver is typed as IOrderedQuery.
        return query is not Implementation.Query coreQuery
            ? throw new InvalidOperationException(
                $"{nameof(WithMinimumScore)} is only supported on queries created by IGraphClient. " +
                $"Received type: {query.GetType().Name}")
            : coreQuery.WithMinimumScore(minimumScore);
    }

    /// <summary>
    /// Sets the semantic weight for relevance ranking (non-generic version).
    /// Controls the balance between semantic (meaning-based) and lexical (keyword-based) matching.
    /// 0.0 = purely lexical, 1.0 = purely semantic. Must be between 0.0 and 1.0.
    /// </summary>
    /// <param name="query">The ordered query to configure.</param>
    /// <param name="semanticWeight">The semantic weight (0.0 to 1.0).</param>
    /// <returns>An ordered query for continued chaining.</returns>
    public static IOrderedQuery WithSemanticWeight(this IOrderedQuery query, float semanticWeight)
    {
        // All twelve forwarding methods share one shape, a type test followed by delegation. A
        // change to the check or the error text has to be copied to each of them.
        return query is not Implementation.Query coreQuery
            ? throw new InvalidOperationException(
                $"{nameof(WithSemanticWeight)} is only supported on queries created by IGraphClient. " +
                $"Received type: {query.GetType().Name}")
            : coreQuery.WithSemanticWeight(semanticWeight);
    }
}
