/*
 * Pairs one field's facet values with request details taken from a FacetRequestMetadata: whether
 * the field had a filter, whether selections were given, the filter values and an optional limit.
 * Instances are built only inside the assembly. The constructor copies each detail once into
 * read-only properties, so a result never changes after FacetResult hands it out.
 */
namespace Dalnonix.Graph.Cms.Query;

/// <summary>
/// Represents the facet values of a field together with its request-side information.
/// </summary>
public class FacetFieldResult
{
    /// <summary>
    /// Values is stored as passed, not copied.
    /// </summary>
    internal FacetFieldResult(string fieldName, IReadOnlyList<FacetValue> values, Implementation.FacetRequestMetadata metadata)
    {
        this.FieldName = fieldName;
        this.Values = values;
        this.HasFilter = metadata.HasFilter;
        this.Selected = metadata.Selected;
        this.Filters = metadata.Filters;
        this.Limit = metadata.Limit;
    }

    /// <summary>
    /// Gets the facet field name.
    /// </summary>
    public string FieldName { get; }

    /// <summary>
    /// Gets the available facet values for this field.
    /// </summary>
    public IReadOnlyList<FacetValue> Values { get; }

    /// <summary>
    /// Indicates whether this facet field had a filter with values in the request.
    /// </summary>
    public bool HasFilter { get; }

    /// <summary>
    /// Indicates whether selected filters were provided for this facet field.
    /// </summary>
    public bool Selected { get; }

    /// <summary>
    /// Gets the filter values provided for this facet field in the request.
    /// </summary>
    public IReadOnlyList<string> Filters { get; }

    /// <summary>
    /// Gets the limit provided for this facet field.
    /// </summary>
    public int? Limit { get; }
}
