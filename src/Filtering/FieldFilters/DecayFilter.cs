/*
 * Stores a field name and DecayOptions. When converted, it copies the options' Origin, Scale and
 * Rate into a DecayCriteria.
 */
using System;
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;

namespace Dalnonix.Graph.Cms.Query.Filtering.FieldFilters;

/// <summary>
///     Represents a decay function filter (_exp) for time-based relevance adjustment.
/// </summary>
/// <remarks>
///     Decay functions gradually reduce the relevance score based on distance from an origin point.
///     Common use case: Reducing the score of older content to favor recent articles.
/// </remarks>
internal sealed class DecayFilter : GraphFilter
{
    private readonly string _fieldName;
    private readonly DecayOptions _options;

    public DecayFilter(string fieldName, DecayOptions options)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(fieldName);
        // Only null is rejected. Origin, Scale and Rate are not checked here and are read from the
        // options only when ToCriteria runs, not at construction.
        ArgumentNullException.ThrowIfNull(options);

        _fieldName = fieldName;
        _options = options;
    }

    /// <summary>
    ///     Converts this filter into a <see cref="DecayCriteria" />.
    /// </summary>
    /// <returns>A <see cref="DecayCriteria" /> instance.</returns>
    internal override IGraphQlCriteria ToCriteria()
    {
        return new DecayCriteria(_fieldName, _options.Origin, _options.Scale, _options.Rate);
    }
}
