/*
 * Stores a field and a value. When converted, it emits a match criteria, or an existence test set
 * to false when the value is null.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;

namespace Dalnonix.Graph.Cms.Query.Filtering.FieldFilters;

/// <summary>
///     Represents a match filter that checks if a field matches a specific value using _match.
/// </summary>
/// <typeparam name="T">The type of the value to match against.</typeparam>
/// <remarks>
///     The _match operator is supported on all field types and performs precise matching.
///     When the value is null, generates an "_exists" : false filter instead.
/// </remarks>
[SuppressMessage("ReSharper", "UnusedType.Global")]
internal sealed class MatchFilter<T> : GraphFilter
{
    private readonly string _fieldName;
    private readonly T? _value;

    public MatchFilter(string fieldName, T? value)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(fieldName);

        _fieldName = fieldName;
        _value = value;
    }

    /// <summary>
    ///     Converts this filter into a <see cref="MatchCriteria" /> or <see cref="ExistCriteria" />.
    /// </summary>
    /// <returns>A <see cref="MatchCriteria" /> or <see cref="ExistCriteria" /> instance.</returns>
    internal override IGraphQlCriteria ToCriteria()
    {
        // Because T is unconstrained, T? on a value type such as int is just int, so this branch
        // is taken only for reference types or Nullable values holding null. For example,
        // MatchFilter<string>("Url", null) becomes ExistCriteria("Url", false).
        if (_value is null)
        {
            return new ExistCriteria(_fieldName, false); // Represent null as field not existing
        }

        return new MatchCriteria(_fieldName, _value);
    }
}
