/*
 * Stores a field and a value of any type. When converted, it emits an equality criteria, or an
 * existence test set to false when the value is null.
 */
using System;
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;

namespace Dalnonix.Graph.Cms.Query.Filtering.FieldFilters;

/// <summary>
///     Represents an equality filter (_eq) that checks if a field equals a specific value.
/// </summary>
/// <typeparam name="T">The type of the value to compare against.</typeparam>
/// <remarks>
///     The _eq is only supported on ID and enum fields. Using it on other field types may result in errors.
///     When the value is null, generates an "_exists" : false filter instead.
/// </remarks>
internal sealed class EqualsFilter<T> : GraphFilter
{
    private readonly string _fieldName;
    private readonly T _value;

    public EqualsFilter(string fieldName, T value)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(fieldName);

        _fieldName = fieldName;
        _value = value;
    }

    /// <summary>
    ///     Converts this filter into a either a <see cref="EqualsCriteria" /> or a <see cref="ExistCriteria" />.
    /// </summary>
    /// <returns>A <see cref="EqualsCriteria" /> or <see cref="ExistCriteria" /> instance.</returns>
    internal override IGraphQlCriteria ToCriteria()
    {
        // For a non-nullable value type such as int, this test is never true. For a string or an
        // int? holding null, EqualsFilter("Category", null) becomes ExistCriteria("Category",
        // false).
        if (_value is null)
        {
            return new ExistCriteria(_fieldName, false); // Represent null as field not existing
        }

        return new EqualsCriteria(_fieldName, _value);
    }
}
