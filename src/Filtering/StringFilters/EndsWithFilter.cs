/*
 * Holds a field name and a suffix and turns them into an EndsWithCriteria. The value is stored
 * exactly as passed, with no leading asterisk added by this class.
 */
using System;
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;

namespace Dalnonix.Graph.Cms.Query.Filtering.StringFilters;

/// <summary>
///     Represents a filter that checks if a string field ends with a specific substring.
/// </summary>
/// <remarks>
///     The value is automatically prefixed with a leading asterisk (*).
///     Use the "is_case_sensitive" modifier if case-sensitive matching is required.
/// </remarks>
internal sealed class EndsWithFilter : GraphFilter
{
    private readonly string _fieldName;
    private readonly string _value;

    public EndsWithFilter(string fieldName, string value)
    {
        // Both checks run at construction. A null, empty or whitespace-only field name or value
        // throws immediately, so ToCriteria never sees a blank input.
        ArgumentException.ThrowIfNullOrWhiteSpace(fieldName);
        ArgumentException.ThrowIfNullOrWhiteSpace(value);

        _fieldName = fieldName;
        _value = value;
    }

    /// <summary>
    ///     Converts this filter into a <see cref="EndsWithCriteria" />.
    /// </summary>
    /// <returns>A <see cref="EndsWithCriteria" /> instance.</returns>
    internal override IGraphQlCriteria ToCriteria()
    {
        return new EndsWithCriteria(_fieldName, _value);
    }
}
