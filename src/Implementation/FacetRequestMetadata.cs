/*
 * Holds what a request declared about one facet; None is a shared default with no filter, no
 * selection, no filter values and no limit.
 */
namespace Dalnonix.Graph.Cms.Query.Implementation;

/// <summary>
/// Metadata about a facet as declared in the request, used to enrich facet responses.
/// </summary>
internal sealed record FacetRequestMetadata(
    bool HasFilter,
    bool Selected,
    IReadOnlyList<string> Filters,
    int? Limit)
{
    public static FacetRequestMetadata None { get; } = new FacetRequestMetadata(false, false, Array.Empty<string>(), null);
}
