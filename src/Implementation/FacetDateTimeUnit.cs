using System.Text.Json.Serialization;

namespace Dalnonix.Graph.Cms.Query.Implementation;

/// <summary>
/// DateTime facet value.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum FacetDateTimeUnit
{
    /// <summary>
    /// Unit.
    /// </summary>
    MINUTE,

    /// <summary>
    /// Unit.
    /// </summary>
    HOUR,

    /// <summary>
    /// Unit.
    /// </summary>
    DAY
}
