/*
 * Wraps a single query hit as an immutable value: the item with its optional facets, tracking link
 * and excerpts. Unlike the list result, a null item is kept as given.
 */
namespace Dalnonix.Graph.Cms.Query
{
    internal class SingleContentResult<T> : ISingleContentResult<T>
    {
        public SingleContentResult(T item, FacetResult<T>? facets = null, string? trackUrl = null,
            IReadOnlyList<string>? excerpts = null)
        {
            Item = item;
            Facets = facets;
            TrackUrl = trackUrl;
            Excerpts = excerpts;
        }

        public T Item { get; }

        public FacetResult<T>? Facets { get; }

        public string? TrackUrl { get; }

        public IReadOnlyList<string>? Excerpts { get; }
    }
}
