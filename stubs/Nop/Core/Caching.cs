// Stand-in for the host's static cache: keys with parameters over an in-process MemoryCache.
using System.Collections;
using System.Collections.Concurrent;
using Microsoft.Extensions.Caching.Memory;

namespace Nop.Core.Caching;

public class CacheKey(string key)
{
    public string Key { get; } = key;
    /// <summary>
    /// Every key starts with a fixed 60 minutes, whereas nopCommerce takes the default from its
    /// cache configuration.
    /// </summary>
    public int CacheTime { get; set; } = 60;

    public CacheKey Create(params object[] parameters)
    {
        var args = parameters.Select(p => p switch
        {
            null => "null",
            BaseEntity e => e.Id.ToString(),
            string s => s,
            IEnumerable list => string.Join(",", list.Cast<object>()),
            _ => Convert.ToString(p, System.Globalization.CultureInfo.InvariantCulture)
        }).ToArray();
        // A key without a "{0" placeholder gets its parameters appended after dots ("a.b" with 5
        // gives "a.b.5"), whereas nopCommerce's string.Format drops them.
        var key = Key.Contains("{0") ? string.Format(Key, args) : args.Length == 0 ? Key : Key + "." + string.Join(".", args);
        return new CacheKey(key) { CacheTime = CacheTime };
    }
}

public interface IStaticCacheManager
{
    CacheKey PrepareKey(CacheKey cacheKey, params object[] cacheKeyParameters);
    CacheKey PrepareKeyForDefaultCache(CacheKey cacheKey, params object[] cacheKeyParameters);
    Task<T> GetAsync<T>(CacheKey key, Func<Task<T>> acquire);
    Task<T> GetAsync<T>(CacheKey key, Func<T> acquire);
    Task SetAsync<T>(CacheKey key, T data);
    Task RemoveAsync(CacheKey cacheKey, params object[] cacheKeyParameters);
    Task RemoveByPrefixAsync(string prefix, params object[] prefixParameters);
}

public class MemoryCacheManager(IMemoryCache cache) : IStaticCacheManager
{
    private readonly ConcurrentDictionary<string, byte> _keys = new();

    public CacheKey PrepareKey(CacheKey cacheKey, params object[] cacheKeyParameters) => cacheKey.Create(cacheKeyParameters);
    /// <summary>
    /// Behaves exactly as PrepareKey and keeps the key's own time, unlike nopCommerce, which
    /// applies the configured default time here.
    /// </summary>
    public CacheKey PrepareKeyForDefaultCache(CacheKey cacheKey, params object[] cacheKeyParameters) => cacheKey.Create(cacheKeyParameters);

    public async Task<T> GetAsync<T>(CacheKey key, Func<Task<T>> acquire)
    {
        if (cache.TryGetValue(key.Key, out var value)) return (T)value;
        var result = await acquire();
        if (result != null) await SetAsync(key, result);
        return result;
    }

    public Task<T> GetAsync<T>(CacheKey key, Func<T> acquire) => GetAsync(key, () => Task.FromResult(acquire()));

    public Task SetAsync<T>(CacheKey key, T data)
    {
        if (key.CacheTime <= 0) return Task.CompletedTask;
        _keys[key.Key] = 0;
        cache.Set(key.Key, data, new MemoryCacheEntryOptions { AbsoluteExpirationRelativeToNow = TimeSpan.FromMinutes(key.CacheTime) }
            .RegisterPostEvictionCallback((k, _, reason, _) => { if (reason != EvictionReason.Replaced) _keys.TryRemove((string)k, out _); }));
        return Task.CompletedTask;
    }

    public Task RemoveAsync(CacheKey cacheKey, params object[] cacheKeyParameters)
    {
        cache.Remove(cacheKey.Create(cacheKeyParameters).Key);
        return Task.CompletedTask;
    }

    public Task RemoveByPrefixAsync(string prefix, params object[] prefixParameters)
    {
        prefix = new CacheKey(prefix).Create(prefixParameters).Key;
        foreach (var key in _keys.Keys.Where(k => k.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)))
            cache.Remove(key);
        return Task.CompletedTask;
    }
}
