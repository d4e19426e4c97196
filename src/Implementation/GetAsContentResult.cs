/*
 * Bundles one page of query results: the items, which can be enumerated directly, plus optional
 * facets, total, cursor, correlation id, autocomplete, and per-item track URLs and excerpts. Every
 * value is set once in the constructor and only read afterwards.
 */
using Dalnonix.Graph.Cms.Query.Abstractions;

namespace Dalnonix.Graph.Cms.Query.Implementation;

internal class GetAsContentResult<T> : IGetAsContentResult<T>
{
    private readonly IEnumerable<T> _items;

    public GetAsContentResult(
        IEnumerable<T> items,
        FacetResult<T>? facets = null,
        int? total = null,
        string? cursor = null,
        IReadOnlyDictionary<T, string>? trackUrls = null,
        string? correlationId = null,
        AutocompleteResult<T>? autocomplete = null,
        IReadOnlyDictionary<T, IReadOnlyList<string>>? excerpts = null)
    {
        _items = items;
        Facets = facets;
        Total = total;
        Cursor = cursor;
        TrackUrls = trackUrls;
        CorrelationId = correlationId;
        Autocomplete = autocomplete;
        Excerpts = excerpts;
    }

    public int? Total { get; }
    public string? CorrelationId { get; }
    public string? Cursor { get; }
    public FacetResult<T>? Facets { get; }
    /// <summary>
    /// TrackUrls and Excerpts are keyed by the item objects themselves, so lookups depend on T's
    /// equality.
    /// </summary>
    public IReadOnlyDictionary<T, string>? TrackUrls { get; }
    public AutocompleteResult<T>? Autocomplete { get; }
    public IReadOnlyDictionary<T, IReadOnlyList<string>>? Excerpts { get; }

    /// <summary>
    /// Both enumerators go to the sequence exactly as it was passed in, so a lazily evaluated
    /// sequence is evaluated again on each enumeration.
    /// </summary>
    public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => _items.GetEnumerator();
}
