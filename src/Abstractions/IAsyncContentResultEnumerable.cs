/*
 * Async sequence that also exposes facet results for the query, when present.
 */
using System.Collections.Generic;

namespace Dalnonix.Graph.Cms.Query.Abstractions;

public interface IAsyncContentResultEnumerable<T>: IAsyncEnumerable<T>
{
    FacetResult<T>? Facets { get; }
}
