/*
 * Holds one page of query results as an immutable wrapper. The constructor takes the items, the
 * paging values (total, skip, limit, cursor) and optional facets, per-item tracking links,
 * excerpts and autocomplete. Enumerating the result goes straight through to the items. Facets and
 * autocomplete are serialized by their own JSON converter factories.
 */
using System.Text.Json.Serialization;
using Dalnonix.Graph.Cms.Query.Implementation;


namespace Dalnonix.Graph.Cms.Query
{
    internal class ContentResult<T> : IContentResult<T>
    {
        public ContentResult(IEnumerable<T> items, int? total = 0, int skip = 0,
            int limit = 0, string? cursor = null, FacetResult<T>? facets = null,
            IReadOnlyDictionary<T, string>? trackUrls = null, string? correlationId = null,
            AutocompleteResult<T>? autocomplete = null, IReadOnlyDictionary<T, IReadOnlyList<string>>? excerpts = null)
        {
            // A null sequence becomes an empty array, so Items, Count and enumeration never see
            // null.
            Items = items ?? [];
            Total = total;
            Skip = skip;
            Limit = limit;
            Cursor = cursor;
            Facets = facets;
            TrackUrls = trackUrls;
            CorrelationId = correlationId;
            Autocomplete = autocomplete;
            Excerpts = excerpts;
            // Count is taken once here by enumerating Items, so a lazy sequence is walked now and
            // again on every later enumeration.
            Count = Items.Count();
        }

        public int? Total { get; }

        public string? CorrelationId { get; }

        public int Count { get; }

        public int Skip { get; }

        public int Limit { get; }

        public string? Cursor { get; }

        public IEnumerator<T> GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        public IEnumerable<T> Items { get; }

        [JsonConverter(typeof(FacetResultJsonConverterFactory))]
        public FacetResult<T>? Facets { get; }

        public IReadOnlyDictionary<T, string>? TrackUrls { get; }

        [JsonConverter(typeof(AutocompleteResultJsonConverterFactory))]
        public AutocompleteResult<T>? Autocomplete { get; }

        public IReadOnlyDictionary<T, IReadOnlyList<string>>? Excerpts { get; }

        /// <summary>
        /// Builds a new result with no items and a total of 0; it reads nothing from the current
        /// instance.
        /// </summary>
        public ContentResult<T> Empty()
        {
            return new ContentResult<T>([], total: 0);
        }
    }
}
