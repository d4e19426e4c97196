/*
 * Describes a result set of T with its total, cursor, facets, per-item data and autocomplete.
 */
using EPiServer.Core;

namespace Dalnonix.Graph.Cms.Query.Abstractions
{
    /// <summary>
    ///  A variant of IGetAsContentResult<T> that adds Excerpts to the result.
    /// </summary>
    public interface IGetAsContentResult<T> : IEnumerable<T>
    {
        string CorrelationId { get; }

        int? Total { get; }

        string Cursor { get; }

        FacetResult<T> Facets { get; }

        IReadOnlyDictionary<T, string> TrackUrls { get; }

        /// <summary>
        /// Has a default body returning null, so implementers that don't override it report no
        /// excerpts.
        /// </summary>
        IReadOnlyDictionary<T, IReadOnlyList<string>> Excerpts => null;
        AutocompleteResult<T> Autocomplete { get; }
    }
}
