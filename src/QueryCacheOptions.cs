namespace Dalnonix.Graph.Cms.Query;

/// <summary>
/// Provides options for caching query results with customizable expiration and sliding policies.
/// </summary>
public class QueryCacheOptions
{
	/// <summary>
	/// Default cache expiration time set to 5 minutes.
	/// </summary>
	public static readonly TimeSpan DefaultExpiration = TimeSpan.FromMinutes(5);

	/// <summary>
	/// Gets or sets the absolute expiration time for the cache entry.
	/// If not set, the cache entry will not expire due to time but may be evicted due to sliding expiration policy.
	/// </summary>
	public TimeSpan? AbsoluteExpiration { get; set; }

	/// <summary>
	/// Gets or sets the sliding expiration time for the cache entry.
	/// The cache entry will expire if it has not been accessed for this duration.
	/// </summary>
	public TimeSpan? SlidingExpiration { get; set; }

	/// <summary>
	/// Custom string to help distinguish queries and prevent key collisions.
	/// Relevant when using the fluent API.
	/// </summary>
	public string? CacheKeySuffix { get; set; }
}
