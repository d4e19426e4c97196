/*
 * Renders a decay entry that lowers relevance as a date field moves away from an origin. Origin,
 * scale and rate go inside a decay object, which is wrapped in one object per segment of a dotted
 * field path. Unlike the other criteria, it offers no boosted form.
 */
using System;
using System.Globalization;
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Utilities;

namespace Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;

/// <summary>
/// The criteria for decay operations used in GraphQL queries with exponential decay.
/// </summary>
/// <param name="FieldName">The name of the field to which the decay criteria applies.</param>
/// <param name="Origin">The reference point for decay calculation (typically a date).</param>
/// <param name="Scale">The distance from the origin at which the decay function reduces to the decay rate.</param>
/// <param name="Rate">The decay rate, controlling how quickly the decay occurs.</param>
internal sealed record DecayCriteria(string FieldName, DateTime Origin, int Scale, float Rate) : IGraphQlCriteria
{
    public string ToGraphQlFilter()
    {
        var originStr = FormatHelper.FormatGraphQLDateTime(Origin);
        // Only the origin is quoted; the invariant culture keeps the rate's decimal point fixed,
        // so 0.5 is written as 0.5 on any system locale.
        var inner = $"origin: \"{originStr}\", scale: {Scale}, rate: {Rate.ToString(CultureInfo.InvariantCulture)}";
        var valueExpression = $"decay: {{ {inner} }}";
        return BuildNestedFieldFilter(FieldName, valueExpression);
    }

    private static string BuildNestedFieldFilter(string fieldPath, string valueExpression)
    {
        // A blank or whitespace-only path makes the whole criterion render as an empty string
        // instead of throwing.
        if (string.IsNullOrWhiteSpace(fieldPath))
        {
            return string.Empty;
        }

        // Empty segments are dropped, so "a..b" nests as a and b rather than failing as in
        // ComparisonCriteria.
        var segments = fieldPath.Split('.', StringSplitOptions.RemoveEmptyEntries);
        // innermost: field: { <valueExpression> }
        var filter = $"{segments[^1]}: {{ {valueExpression} }}";
        for (var i = segments.Length - 2; i >= 0; i--)
        {
            filter = $"{segments[i]}: {{ {filter} }}";
        }

        return filter;
    }
}
