using System.Text.Json.Serialization;

namespace Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions;

/// <summary>
/// Search operators.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum SearchOperator
{
    /// <summary>
    /// Match terms.
    /// </summary>
    Match,

    /// <summary>
    /// Exact phrase. Only applicable to pre 14.1 relevance 1.0 filters (ExpandFull).
    /// </summary>
    Phrase,

    /// <summary>
    /// Fuzzy search, which allows for some typos in the query. Only applicable to pre 14.1 relevance 1.0 filters (ExpandFull).
    /// </summary>
    Fuzzy,

    /// <summary>
    /// Wildcard search.
    /// </summary>
    Wildcard,

    /// <summary>
    /// Starts with.
    /// </summary>
    StartsWith,

    /// <summary>
    /// Equals.
    /// </summary>
    Eq
}
