using Dalnonix.Graph.Cms.Query.Implementation;
using System.Text.Json.Serialization;

namespace Dalnonix.Graph.Cms.Query.Abstractions;

/// <summary>
/// Defines the scope for variation filtering in queries.
/// </summary>
public enum VariationScope
{
    /// <summary>
    /// No variation filtering - returns all available variations.
    /// </summary>
    None,

    /// <summary>
    /// Return items matching one of the specified variations only.
    /// </summary>
    Some,

    /// <summary>
    /// Require items to match all specified variations.
    /// </summary>
    All
}
