namespace Dalnonix.Graph.Cms.Query.Abstractions;

/// <summary>
/// Interface for caching Graph query results.
/// </summary>
public interface IGraphResultCache
{
    /// <summary>
    /// Try to get cached content from the cache by cache key.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="cacheKey"></param>
    /// <param name="result"></param>
    /// <returns></returns>
    bool TryGet<T>(string cacheKey, out IContentResult<T>? result);

    /// <summary>
    /// Cache the graph query result for future requests.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="cacheKey"></param>
    /// <param name="result"></param>
    /// <param name="options"></param>
    void Insert<T>(string cacheKey, IContentResult<T> result, QueryCacheOptions options);

    /// <summary>
    /// Remove cached query result.
    /// </summary>
    /// <param name="cacheKey"></param>
    void Remove(string cacheKey);
}
