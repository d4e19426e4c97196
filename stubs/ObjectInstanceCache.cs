/*
 * Stand-in for the CMS's object cache, handed on to Microsoft.Extensions.Caching.Memory: each entry
 * expires as its eviction policy says, absolutely or sliding.
 */
using Microsoft.Extensions.Caching.Memory;

namespace EPiServer.Framework.Cache;

public class MemoryObjectInstanceCache : IObjectInstanceCache
{
    private readonly MemoryCache _cache = new(new MemoryCacheOptions());

    public object? Get(string key) => _cache.Get(key);

    public void Insert(string key, object value, CacheEvictionPolicy evictionPolicy)
    {
        var options = new MemoryCacheEntryOptions();
        if (evictionPolicy.TimeoutType == CacheTimeoutType.Sliding)
        {
            options.SlidingExpiration = evictionPolicy.Expiration;
        }
        else
        {
            options.AbsoluteExpirationRelativeToNow = evictionPolicy.Expiration;
        }

        _cache.Set(key, value, options);
    }

    public void Remove(string key) => _cache.Remove(key);
}
