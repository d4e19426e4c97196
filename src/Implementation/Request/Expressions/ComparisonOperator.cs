using System.Text.Json.Serialization;

namespace Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions;

/// <summary>
/// Comparison operators.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum ComparisonOperator
{
    /// <summary>
    /// GreaterThan
    /// </summary>
    GreaterThan,

    /// <summary>
    /// GreaterThanOrEqual
    /// </summary>
    GreaterThanOrEqual,

    /// <summary>
    /// LessThan
    /// </summary>
    LessThan,

    /// <summary>
    /// LessThanOrEqual
    /// </summary>
    LessThanOrEqual,

    /// <summary>
    /// default search, will return values that exist and are populated (different from "" or absent). Only applicable to pre 14.1 relevance 1.0 filters (ExpandFull).
    /// </summary>
    Exists,

    /// <summary>
    /// Evaluates to true if and only if all of the inner expressions evaluate to true. Only applicable to pre 14.1 relevance 1.0 filters (ExpandFull).
    /// </summary>
    Contains,

    /// <summary>
    /// Lucene-like substring search, evaluates to true if the inner expression matches a substring of the value. Only applicable to pre 14.1 relevance 1.0 filters (ExpandFull).
    /// </summary>
    Like,

    /// <summary>
    /// Matches value beginnings. Only applicable to pre 14.1 relevance 1.0 filters (ExpandFull).
    /// </summary>
    StartsWith,

    /// <summary>
    /// Match ending parts. Only applicable to pre 14.1 relevance 1.0 filters (ExpandFull).
    /// </summary>
    EndsWith,

    /// <summary>
    /// Match collections and arrays containing one or multiple.
    /// </summary>
    Match,

    /// <summary>
    /// Equals (=)
    /// </summary>
    Equals,

    /// <summary>
    /// In
    /// </summary>
    In,

    /// <summary>
    /// Decay
    /// </summary>
    Decay,

    /// <summary>
    /// Factor as custom score factor "field_name": { "boost": { "factor": "EXPRESSION" } }
    /// </summary>
    Factor
}
