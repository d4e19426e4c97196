/*
 * Rekeys lookup results from IContent keys to the caller's typed item list by casting each item to
 * IContent and looking it up in the source.
 */
using EPiServer.Core;
using System.Collections.Generic;

namespace Dalnonix.Graph.Cms.Query.Implementation.Serialization;

internal static class ResultDictionaryConverter
{
    /// <summary>
    /// Projects an <see cref="IContent"/>-keyed dictionary into a dictionary keyed on the typed items.
    /// Only items found in the source are kept; when none are found, null is returned.
    /// </summary>
    internal static IReadOnlyDictionary<TTarget, TValue>? Convert<TTarget, TValue>(
        IReadOnlyDictionary<IContent, TValue>? source,
        IReadOnlyList<TTarget> items)
    {
        if (source == null) return null;

        var result = new Dictionary<TTarget, TValue>();

        foreach (var item in items)
        {
            // If TTarget does not implement IContent, the cast throws InvalidCastException.
            // Lookups use the source dictionary's own key comparison, and a duplicate item simply
            // overwrites the same entry.
            if (source.TryGetValue((IContent)(object)item!, out var value))
            {
                result[item] = value;
            }
        }

        return result.Count > 0 ? result : null;
    }
}
