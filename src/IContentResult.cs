/*
 * Describes a result set of T with its total, cursor, facets, per-item data and autocomplete.
 */
namespace Dalnonix.Graph.Cms.Query
{
    public interface IContentResult<T>
    {
        IEnumerable<T> Items { get; }

        int? Total { get; }

        string? Cursor { get; }

        string? CorrelationId { get; }

        FacetResult<T>? Facets { get; }

        AutocompleteResult<T>? Autocomplete { get; }

        IReadOnlyDictionary<T, string>? TrackUrls { get; }

        IReadOnlyDictionary<T, IReadOnlyList<string>>? Excerpts { get; }
    }
}
