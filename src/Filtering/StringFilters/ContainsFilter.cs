/*
 * Holds a field name and a substring and turns them into a ContainsCriteria. The value is stored
 * unchanged, so this class adds no asterisks itself.
 */
using System;
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;

namespace Dalnonix.Graph.Cms.Query.Filtering.StringFilters;

/// <summary>
///     Represents a filter that checks if a string field contains a specific substring.
/// </summary>
/// <remarks>
///     The value is automatically wrapped in leading and trailing asterisks (*).
///     Use the "is_case_sensitive" modifier if case-sensitive matching is required.
/// </remarks>
internal sealed class ContainsFilter : GraphFilter
{
    private readonly string _fieldName;
    private readonly string _value;

    public ContainsFilter(string fieldName, string value)
    {
        // Both arguments are checked at construction. A null argument throws
        // ArgumentNullException, and an empty or whitespace-only one throws ArgumentException,
        // before any query is built.
        ArgumentException.ThrowIfNullOrWhiteSpace(fieldName);
        ArgumentException.ThrowIfNullOrWhiteSpace(value);

        _fieldName = fieldName;
        _value = value;
    }

    /// <summary>
    ///     Converts this filter into a <see cref="ContainsCriteria" />.
    /// </summary>
    /// <returns>A <see cref="ContainsCriteria" /> instance.</returns>
    internal override IGraphQlCriteria ToCriteria()
    {
        return new ContainsCriteria(_fieldName, _value);
    }
}
