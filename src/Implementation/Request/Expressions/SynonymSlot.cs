using System.Text.Json.Serialization;

namespace Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions;

/// <summary>
/// Slot option for synonyms.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum SynonymSlot
{
    /// <summary>
    /// Slot 1.
    /// </summary>
    One,

    /// <summary>
    /// Slot 2.
    /// </summary>
    Two
}
