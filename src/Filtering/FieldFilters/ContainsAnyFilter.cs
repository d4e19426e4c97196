/*
 * Checks a field against a set of values and produces the same InCriteria as InFilter. The
 * constructor cleans the values once, so conversion only casts them to object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;

namespace Dalnonix.Graph.Cms.Query.Filtering.FieldFilters;

/// <summary>
///     Represents a filter that checks if a field contains any of the specified values.
/// </summary>
/// <typeparam name="T">The type of the values to check against.</typeparam>
internal sealed class ContainsAnyFilter<T> : GraphFilter
{
    private readonly string _fieldName;
    private readonly IEnumerable<T> _values;

    public ContainsAnyFilter(string fieldName, params T[] values)
        : this(fieldName, (IEnumerable<T>)values)
    {
    }

    public ContainsAnyFilter(string fieldName, IEnumerable<T> values)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(fieldName);
        ArgumentNullException.ThrowIfNull(values);

        _fieldName = fieldName;
        // Nulls are dropped and duplicates are removed with the default equality comparer. The
        // result is then materialised, so the source is read once and later changes to it are not
        // seen. For example, ["a", null, "a", "b"] becomes ["a", "b"].
        _values = [.. values.Where(v => v is not null).Distinct()];

        // An empty input, or one holding only nulls, throws, so a built filter never sends an
        // empty list.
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
