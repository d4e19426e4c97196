/*
 * Holds a field name and a prefix and turns them into a StartsWithCriteria. The value is stored as
 * given, with no trailing asterisk added by this class.
 */
using System;
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;

namespace Dalnonix.Graph.Cms.Query.Filtering.StringFilters;

/// <summary>
///     Represents a filter that checks if a string field starts with a specific substring.
/// </summary>
/// <remarks>
///     The value is automatically postfixed with a trailing asterisk (*).
///     Use the "is_case_sensitive" modifier if case-sensitive matching is required.
/// </remarks>
internal sealed class StartsWithFilter : GraphFilter
{
    private readonly string _fieldName;
    private readonly string _value;

    public StartsWithFilter(string fieldName, string value)
    {
        // The field name and value are both validated up front. A null, empty or whitespace-only
        // value throws, so a filter is never built for an empty prefix.
        ArgumentException.ThrowIfNullOrWhiteSpace(fieldName);
        ArgumentException.ThrowIfNullOrWhiteSpace(value);

        _fieldName = fieldName;
        _value = value;
    }

    /// <summary>
    ///     Converts this filter into a <see cref="StartsWithCriteria" />.
    /// </summary>
    /// <returns>A <see cref="StartsWithCriteria" /> instance.</returns>
    internal override IGraphQlCriteria ToCriteria()
    {
        return new StartsWithCriteria(_fieldName, _value);
    }
}
