/*
 * Wraps a language or routing variation name in a read-only value type that can only be built from
 * a non-empty string. Names compare ordinally and ignore case, so "en-US" and "EN-us" are equal
 * and hash alike.
 */
using System;

namespace Dalnonix.Graph.Cms.Query.Abstractions;

/// <summary>
/// Represents a variation (language or routing variant) in a multi‑variant CMS content query.
/// Performs case-insensitive equality comparison.
/// </summary>
public readonly struct QueryVariation : IEquatable<QueryVariation>
{
    /// <summary>
    /// This is null only in default(QueryVariation), which the constructor never produces. IsEmpty
    /// is true just for that instance, and converting it to string or calling ToString yields null.
    /// </summary>
    private readonly string _variation;

    private QueryVariation(string variation)
    {
        // Because of this check, implicit conversion from a null or empty string throws
        // ArgumentException (ArgumentNullException for null).
        ArgumentException.ThrowIfNullOrEmpty(variation);
        _variation = variation;
    }

    /// <summary>
    /// Gets a value indicating whether this variation has no value.
    /// </summary>
    public bool IsEmpty => string.IsNullOrEmpty(_variation);

    /// <summary>
    /// Converts a string to a QueryVariation.
    /// </summary>
    public static implicit operator QueryVariation(string variation) =>
        new(variation);

    /// <summary>
    /// Converts a QueryVariation back to its string representation.
    /// </summary>
    public static implicit operator string(QueryVariation variation) =>
        variation._variation;

    /// <summary>
    /// Determines whether two QueryVariations are equal using case-insensitive comparison.
    /// </summary>
    public static bool operator ==(QueryVariation left, QueryVariation right) =>
        left.Equals(right);

    /// <summary>
    /// Determines whether two QueryVariations are not equal using case-insensitive comparison.
    /// </summary>
    public static bool operator !=(QueryVariation left, QueryVariation right) =>
        !left.Equals(right);

    /// <inheritdoc/>
    public bool Equals(QueryVariation other) =>
        StringComparer.OrdinalIgnoreCase.Equals(_variation ?? string.Empty, other._variation ?? string.Empty);

    /// <inheritdoc/>
    public override bool Equals(object obj) =>
        obj is QueryVariation other && Equals(other);

    /// <inheritdoc/>
    public override int GetHashCode()
    {
        // The default instance hashes to 0, which matches Equals, since a default is equal only to
        // another default.
        if (_variation != null)
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(_variation);
        }

        return 0;
    }

    /// <summary>
    /// Returns a string representation of this QueryVariation.
    /// </summary>
    public override string ToString() => _variation;
}
