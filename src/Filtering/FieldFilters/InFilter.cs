/*
 * Matches a field against any of several values through an InCriteria. The constructor removes
 * nulls and duplicates once, so conversion only casts the stored values to object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;

namespace Dalnonix.Graph.Cms.Query.Filtering.FieldFilters;

/// <summary>
///     Represents an IN filter that checks if a field equals any of the specified values.
/// </summary>
/// <typeparam name="T">The type of the values to check against.</typeparam>
/// <remarks>
///     Uses OR logic to check if the field value matches any of the specified values.
///     Null values in the collection are filtered out.
/// </remarks>
internal sealed class InFilter<T> : GraphFilter
{
    private readonly string _fieldName;
    private readonly IEnumerable<T> _values;

    public InFilter(string fieldName, params T[] values)
        : this(fieldName, (IEnumerable<T>)values)
    {
    }

    public InFilter(string fieldName, IEnumerable<T> values)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(fieldName);
        ArgumentNullException.ThrowIfNull(values);

        _fieldName = fieldName;
        // The default equality comparer decides duplicates, so for strings "A" and "a" both stay.
        // The list is materialised here, so the caller's sequence is enumerated once. For example,
        // [1, 2, 2] is stored as [1, 2].
        _values = [.. values.Where(v => v is not null).Distinct()];

        // If nothing survives the cleanup, for example an empty list or [null, null], construction
        // throws instead of producing a filter that matches nothing.
        if (!_values.Any())
        {
            throw new ArgumentException("Values collection cannot be empty or contain only nulls",
                nameof(values));
        }
    }

    /// <summary>
    ///     Converts this filter into a <see cref="InCriteria" />.
    /// </summary>
    /// <returns>A <see cref="InCriteria" /> instance.</returns>
    internal override IGraphQlCriteria ToCriteria()
    {
        return new InCriteria(_fieldName, _values.Cast<object>());
    }
}
