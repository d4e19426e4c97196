/*
 * Renders a range comparison (gt, gte, lt or lte) on a field, with or without a boost, by mapping
 * the enum to its operator name, formatting the value through FormatHelper and wrapping the
 * operator in one object per segment of a dotted field path.
 */
using System;
using System.Linq;
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions;
using Dalnonix.Graph.Cms.Query.Utilities;

namespace Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;

/// <summary>
/// The criteria for comparison operations (e.g., GreaterThan, LessThanOrEqual) used in GraphQL queries.
/// </summary>
/// <param name="FieldName">The name of the field to be compared.</param>
/// <param name="Operator">The comparison operator to be applied.</param>
/// <param name="Value">The value to compare against.</param>
internal sealed record ComparisonCriteria(string FieldName, ComparisonOperator Operator, object Value) : IBoostableGraphQlCriteria
{
    public string ToGraphQlFilter()
    {
        var op = ToGraphQlOperator(Operator);
        var formattedValue = FormatHelper.FormatValue(Value);
        return BuildFilter(op, formattedValue);
    }

    public string ToGraphQlFilterWithBoost(int boost)
    {
        var op = ToGraphQlOperator(Operator);
        var formattedValue = FormatHelper.FormatValue(Value);
        return BuildFilter(op, formattedValue, boost);
    }

    /// <summary>
    /// Builds a GraphQL filter expression based on <see cref="FieldName" />.
    /// When <see cref="FieldName" /> contains dots (.) characters, it creates nested object structures;
    /// otherwise, it generates a simple flat filter.
    /// </summary>
    /// <param name="op">The comparison operator.</param>
    /// <param name="formattedValue">The formatted value string.</param>
    /// <param name="boost">The boost value to apply.</param>
    /// <returns>The GraphQL filter string.</returns>
    /// <remarks>
    /// If the field name contains spaces around segments (e.g., "field. subfield"),
    /// they are not trimmed. This method does not validate GraphQL field naming rules.
    /// </remarks>
    private string BuildFilter(string op, string formattedValue, int? boost = null)
    {
        // A boost, when given, goes right after the value inside the same object as the operator.
        var opExpression = boost.HasValue ? $"{op}: {formattedValue}, boost: {boost}" : $"{op}: {formattedValue}";

        // A name without dots needs no nesting or segment checks.
        if (!FieldName.Contains('.'))
            return $"{FieldName}: {{ {opExpression} }}";

        // Empty segments are kept here, so "a..b", ".a" or "a." fail the check below rather than
        // being skipped.
        var segments = FieldName.Split('.');

        // Validate that no segment is empty or whitespace-only
        // Note: Segments with leading/trailing spaces (e.g., "field. subfield")
        // will be included as-is. If trimming is needed, do it at a higher level.
        if (segments.Any(string.IsNullOrWhiteSpace))
        {
            throw new InvalidOperationException($"Field name '{FieldName}' contains empty or whitespace segments.");
        }

        // Build from innermost to outermost
        var filter = $"{segments[^1]}: {{ {opExpression} }}";
        // Wrapping runs from the second-to-last segment out to the first; for "a.b", GreaterThan,
        // a formatted value of 5 and boost 2, the result is "a: { b: { gt: 5, boost: 2 } }".
        for (var i = segments.Length - 2; i >= 0; i--)
        {
            filter = $"{segments[i]}: {{ {filter} }}";
        }

        return filter;
    }

    /// <summary>
    /// Any value outside the four defined comparison operators throws instead of producing an
    /// unknown operator name.
    /// </summary>
    private static string ToGraphQlOperator(ComparisonOperator op) => op switch
    {
        ComparisonOperator.GreaterThan => "gt",
        ComparisonOperator.GreaterThanOrEqual => "gte",
        ComparisonOperator.LessThan => "lt",
        ComparisonOperator.LessThanOrEqual => "lte",
        _ => throw new ArgumentOutOfRangeException(nameof(op), op, null)
    };
}
