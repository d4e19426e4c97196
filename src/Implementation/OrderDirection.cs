using System.Text.Json.Serialization;

namespace Dalnonix.Graph.Cms.Query.Implementation;

/// <summary>
/// Directions of ordering.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum OrderDirection
{
    /// <summary>
    /// Ascending
    /// </summary>
    Ascending,

    /// <summary>
    /// Descending
    /// </summary>
    Descending
}
