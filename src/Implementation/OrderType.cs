using System.Text.Json.Serialization;

namespace Dalnonix.Graph.Cms.Query.Implementation;

/// <summary>
/// Type of orders. Used in facets.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum OrderType
{
    /// <summary>
    /// Order by facet content statistics.
    /// </summary>
    COUNT,

    /// <summary>
    /// Order by field value.
    /// </summary>
    VALUE
}
