using System.Linq.Expressions;

using Dalnonix.Graph.Cms.Query.Linq.Mapping;

namespace Dalnonix.Graph.Cms.Query;

/// <summary>
/// Represents a value and the number of occurrences of that value in a collection.
/// </summary>
/// <remarks>Facets are commonly used in search and filtering scenarios to provide users with summary information
/// about the distribution of values in a dataset. Each instance of this class associates a specific value with its
/// count, which is typically determined by a search or aggregation operation.</remarks>
public class FacetValue
{
    /// <summary>
    /// Gets or sets the count of items in the collection.
    /// </summary>
    public int Count { get; set; }

    /// <summary>
    /// Gets or sets the name associated with this instance.
    /// </summary>
    /// <remarks>The name typically identifies the object and can be used for display or lookup purposes.
    /// Setting this property to a non-empty value is recommended for consistent behavior.</remarks>
    public string Name { get; set; } = string.Empty;
}
