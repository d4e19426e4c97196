/*
 * Stores a field name and FactorOptions. When converted, it passes the options' Value and Modifier
 * to a FactorCriteria.
 */
using System;
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;

namespace Dalnonix.Graph.Cms.Query.Filtering.FieldFilters;

/// <summary>
///     Represents a factor boosting filter (_factor) that multiplies relevance scores.
/// </summary>
/// <remarks>
///     Factor filters multiply matching document scores by a specified value.
///     Common use case: Boosting featured or promoted content in search results.
/// </remarks>
internal sealed class FactorFilter : GraphFilter
{
    private readonly string _fieldName;
    private readonly FactorOptions _options;

    public FactorFilter(string fieldName, FactorOptions options)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(fieldName);
        // Null options throw here. Value and Modifier themselves are not validated and are read
        // only when ToCriteria runs.
        ArgumentNullException.ThrowIfNull(options);

        _fieldName = fieldName;
        _options = options;
    }

    /// <summary>
    ///     Converts this filter into a <see cref="FactorCriteria" />.
    /// </summary>
    /// <returns>A <see cref="FactorCriteria" /> instance.</returns>
    internal override IGraphQlCriteria ToCriteria()
    {
        return new FactorCriteria(_fieldName, _options.Value, _options.Modifier);
    }
}
