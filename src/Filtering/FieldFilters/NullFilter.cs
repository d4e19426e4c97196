/*
 * Turns an is-null or is-not-null request on a field into a single ExistCriteria.
 */
using System;
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;

namespace Dalnonix.Graph.Cms.Query.Filtering.FieldFilters;

/// <summary>
///     Represents a filter that checks if a field exists in the content item.
/// </summary>
/// <remarks>
///     Use _exists to filter documents based on whether a field is present or absent.
///     Both _eq null and _ne null are supported in the GraphQL API.
/// </remarks>
internal sealed class NullFilter : GraphFilter
{
    private readonly string _fieldName;
    private readonly bool _isNull;

    public NullFilter(string fieldName, bool isNull)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(fieldName);

        _fieldName = fieldName;
        _isNull = isNull;
    }

    /// <summary>
    ///     Converts this filter into a  <see cref="ExistCriteria" />.
    /// </summary>
    /// <returns>A  <see cref="ExistCriteria" /> instance.</returns>
    internal override IGraphQlCriteria ToCriteria()
    {
        // The flag is inverted on the way out. isNull true asks for a missing field (ExistCriteria
        // with false), and isNull false asks for a present one (true).
        return new ExistCriteria(_fieldName, !_isNull);
    }
}
