/*
 * Builds a cache key from a query and its request context. The key is the SHA-256 hex of the
 * query, then one hashed segment for each known access header present, then an optional excerpt
 * suffix and a sanitized custom suffix, each joined with '_'. Headers are read in a fixed order,
 * so the key does not depend on the dictionary's ordering. For a query with only an authorization
 * header the key looks like '<64 hex>_authorization:<64 hex>'.
 */
using System.Security.Cryptography;

using Dalnonix.Graph.Cms.Query.Abstractions;

namespace Dalnonix.Graph.Cms.Query.Implementation;

/// <summary>
/// Generates deterministic cache keys from Graph queries
/// </summary>
internal static class GraphResultCacheKeyGenerator
{
    public static string GenerateKey(
        string graphqlQuery,
        QueryCacheOptions cacheOptions,
        IDictionary<string, string>? authHeaders = null,
        string? excerptSuffix = null)
    {
        // A null, empty or whitespace query throws, so every key starts with a query hash.
        ArgumentException.ThrowIfNullOrWhiteSpace(graphqlQuery);

        // Use StringBuilder for efficient concatenation
        var keyBuilder = new System.Text.StringBuilder();

        // Always include GraphQL query first
        keyBuilder.Append(ComputeHash(graphqlQuery));

        // Always include auth headers - they're part of the request context
        if (authHeaders != null)
        {
            AppendHeaderHash(keyBuilder, authHeaders, "authorization");
            AppendHeaderHash(keyBuilder, authHeaders, "cg-username");
            AppendHeaderHash(keyBuilder, authHeaders, "cg-roles");
            AppendHeaderHash(keyBuilder, authHeaders, "cg-include-deleted");
            AppendHeaderHash(keyBuilder, authHeaders, "cg-include-expired");
        }

        // Include implicit excerpt ID filter suffix to ensure we only cache the final
        // implicit excerpt results post-filtered, not the result before the filter was applied
        if (!string.IsNullOrWhiteSpace(excerptSuffix))
        {
            keyBuilder.Append('_');
            // The excerpt suffix is appended as given, without sanitizing or hashing.
            keyBuilder.Append(excerptSuffix);
        }

        // Include custom cache key suffix if provided
        if (!string.IsNullOrWhiteSpace(cacheOptions?.CacheKeySuffix))
        {
            // cacheOptions may be null; the null-conditional check above then skips the suffix.
            keyBuilder.Append('_');
            keyBuilder.Append(SanitizeCacheKeySuffix(cacheOptions.CacheKeySuffix));
        }

        return keyBuilder.ToString();
    }

    private static string ComputeHash(string input)
    {
        var inputBytes = System.Text.Encoding.UTF8.GetBytes(input);
        var hashBytes = SHA256.HashData(inputBytes);
        // Lowercase hex of a 32-byte digest is always 64 characters.
        return Convert.ToHexStringLower(hashBytes);
    }

    /// <summary>
    /// Appends a header hash to the key builder, hashing the value so secrets such as bearer tokens are not exposed in the key.
    /// </summary>
    private static void AppendHeaderHash(System.Text.StringBuilder keyBuilder, IDictionary<string, string> headers, string headerName)
    {
        if (!TryGetHeader(headers, headerName, out var headerValue))
        {
            return;
        }

        // A header that is present but blank adds nothing, so it produces the same key as an
        // absent one.
        if (string.IsNullOrWhiteSpace(headerValue))
        {
            return;
        }

        keyBuilder.Append('_');
        // The lowercase constant name is written, not the key as found, so 'Authorization' and
        // 'authorization' give the same segment.
        keyBuilder.Append(headerName);
        keyBuilder.Append(':');
        keyBuilder.Append(ComputeHash(headerValue));
    }

    /// <summary>
    /// Attempts to retrieve a header value, first by key then by case-insensitive key, since some clients may send headers in different cases.
    /// </summary>
    private static bool TryGetHeader(IDictionary<string, string> headers, string headerName, out string? value)
    {
        // The first lookup uses the dictionary's own comparer. Only if that misses is every entry
        // scanned ignoring case, and when several case variants exist the first one enumerated
        // wins.
        if (headers.TryGetValue(headerName, out value))
        {
            return true;
        }

        // fallback to scanning for first key-value pair where key matches case-insensitively
        var match = headers.FirstOrDefault(kvp => string.Equals(kvp.Key, headerName, StringComparison.OrdinalIgnoreCase));
        // A miss yields the default pair, whose Key is null, and this check treats it as not
        // found.
        if (!string.IsNullOrEmpty(match.Key))
        {
            value = match.Value;
            return true;
        }

        value = null;
        return false;
    }

    /// <summary>
    /// Replaces control characters in the cache key suffix with underscores.
    /// </summary>
    private static string SanitizeCacheKeySuffix(string suffix)
    {
        if (string.IsNullOrEmpty(suffix))
        {
            return suffix;
        }

        var sanitized = new System.Text.StringBuilder(suffix.Length);
        foreach (var ch in suffix)
        {
            // Only control characters are replaced; every other character, including '_', passes
            // through unchanged.
            sanitized.Append(char.IsControl(ch) ? '_' : ch);
        }

        return sanitized.ToString();
    }
}
