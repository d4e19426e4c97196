/*
 * Wraps a Graph link type name in a small value type that validates the text once, when it is
 * constructed, and afterwards compares, hashes and converts it ignoring case. Four predefined
 * values cover the common link types, and any other identifier can be built with the constructor.
 * The default struct value holds a null string, which every member treats as empty. GetHashCode
 * uses the same ordinal case-insensitive comparer as Equals, so "items" and "ITEMS" hash alike.
 */
using System;
using System.Text.RegularExpressions;

namespace Dalnonix.Graph.Cms.Query.Abstractions;

/// <summary>
/// Represents a Graph link type enum value.
/// </summary>
public readonly partial struct LinkType : IEquatable<LinkType>
{
    /// <summary>
    /// Null only in default(LinkType); every constructed instance holds a validated, non-empty
    /// identifier.
    /// </summary>
    private readonly string _value;

    /// <summary>
    /// Reserved link type for the default Graph query format.
    /// </summary>
    public static readonly LinkType Default = new("DEFAULT");

    /// <summary>
    /// Link type for items.
    /// </summary>
    public static readonly LinkType Items = new("ITEMS");

    /// <summary>
    /// Link type for assets.
    /// </summary>
    public static readonly LinkType Assets = new("ASSETS");

    /// <summary>
    /// Link type for paths.
    /// </summary>
    public static readonly LinkType Path = new("PATH");

    /// <summary>
    /// Initializes a new instance of the struct.
    /// </summary>
    /// <param name="value">The value to initialize the LinkType with.</param>
    public LinkType(string value)
    {
        // Null, empty or whitespace input throws here, before the pattern check, so the regex
        // never sees such values.
        ArgumentException.ThrowIfNullOrWhiteSpace(value);

        // For example, "ITEMS" and "_custom1" pass, while "2ND" (a leading digit) and "my-type" (a
        // hyphen) throw.
        if (!ValidIdentifier().IsMatch(value))
        {
            throw new ArgumentException(
                $"LinkType value '{value}' is not a valid identifier. Only letters, digits, and underscores are allowed, starting with a letter or underscore.",
                nameof(value));
        }

        // The original casing is kept and only comparisons ignore it, so new LinkType("items")
        // equals LinkType.Items but its ToString returns "items".
        _value = value;
    }

    /// <summary>
    /// Indicates whether this instance has a value.
    /// </summary>
    public bool IsEmpty => string.IsNullOrEmpty(_value);

    /// <summary>
    /// Converts the LinkType to a string.
    /// </summary>
    /// <param name="linkType">The LinkType to convert.</param>
    /// <returns>The underlying string value.</returns>
    public static implicit operator string(LinkType linkType) => linkType._value ?? string.Empty;

    /// <summary>
    /// Equals.
    /// </summary>
    /// <param name="left">The first LinkType to compare.</param>
    /// <param name="right">The second LinkType to compare.</param>
    /// <returns><c>true</c> if left equals right; otherwise, <c>false</c>.</returns>
    public static bool operator ==(LinkType left, LinkType right) => left.Equals(right);

    /// <summary>
    /// Not equals.
    /// </summary>
    /// <param name="left">The first LinkType to compare.</param>
    /// <param name="right">The second LinkType to compare.</param>
    /// <returns><c>true</c> if left does not equal right; otherwise, <c>false</c>.</returns>
    public static bool operator !=(LinkType left, LinkType right) => !left.Equals(right);

    /// <summary>
    /// Indicates whether this instance and a specified LinkType are equal.
    /// </summary>
    /// <param name="other">The LinkType to compare to this instance.</param>
    /// <returns><c>true</c> if the current object is equal to the other parameter; otherwise, <c>false</c>.</returns>
    public bool Equals(LinkType other) => StringComparer.OrdinalIgnoreCase.Equals(_value ?? string.Empty, other._value ?? string.Empty);

    /// <inheritdoc />
    public override bool Equals(object? obj) => obj is LinkType other && Equals(other);

    /// <inheritdoc />
    public override int GetHashCode() => _value != null ? StringComparer.OrdinalIgnoreCase.GetHashCode(_value) : 0;

    /// <inheritdoc />
    public override string ToString() => _value ?? string.Empty;

    /// <summary>
    /// The pattern is anchored at both ends, so the whole value must match and not just a prefix.
    /// It is implemented by the .NET regex source generator.
    /// </summary>
    [GeneratedRegex("^[A-Za-z_][A-Za-z0-9_]*$")]
    private static partial Regex ValidIdentifier();
}
