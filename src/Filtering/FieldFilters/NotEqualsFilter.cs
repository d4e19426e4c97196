/*
 * Stores a field and a value. When converted, it emits a not-equals criteria, or an existence test
 * set to true when the value is null.
 */
using System;
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;

namespace Dalnonix.Graph.Cms.Query.Filtering.FieldFilters;

/// <summary>
///     Represents a not equals filter (_ne) that checks if a field does not equal a specific value.
/// </summary>
/// <typeparam name="T">The type of the value to compare against.</typeparam>
/// <remarks>
///     The _ne is only supported on ID and enum fields. Using it on other field types may result in errors.
///     When the value is null, generates an "_exists": true filter instead.
/// </remarks>
internal sealed class NotEqualsFilter<T> : GraphFilter
{
    private readonly string _fieldName;
    private readonly T _value;

    public NotEqualsFilter(string fieldName, T value)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(fieldName);

        _fieldName = fieldName;
        _value = value;
    }

    /// <summary>
    ///     Converts this filter into a  <see cref="NotEqualsCriteria" /> or a <see cref="ExistCriteria" />.
    /// </summary>
    /// <returns>A <see cref="NotEqualsCriteria" /> or <see cref="ExistCriteria" /> instance.</returns>
    internal override IGraphQlCriteria ToCriteria()
    {
        // This mirrors EqualsFilter. "Not equal to null" is expressed as "field exists", so
        // NotEqualsFilter("Url", null) becomes ExistCriteria("Url", true). Non-nullable value
        // types never take this branch.
        if (_value is null)
        {
            return new ExistCriteria(_fieldName, true); // Represent not null as field exists
        }

        return new NotEqualsCriteria(_fieldName, _value);
    }
}
