/*
 * Renders a score factor for one field: the value and modifier form a factor object, which is
 * wrapped in one object level per dot-separated segment of the field path, so "Content.Name" with
 * 1.5 and Square gives Content: { Name: { factor: { value: 1.5, modifier: SQUARE } } }.
 */
using System.Globalization;
using Dalnonix.Graph.Cms.Query.Abstractions;
namespace Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;

/// <summary>
/// Represents a factor boost in a GraphQL query.
/// Renders as: {fieldPath}: { factor: { value: {value}, modifier: {modifier} } }
/// </summary>
internal sealed record FactorCriteria(
    string FieldName,
    float Value,
    FactorModifier Modifier) : IGraphQlCriteria
{
    /// <summary>
    /// Converts the factor criteria to GraphQL boost syntax.
    /// </summary>
    /// <returns>GraphQL nested boost string (without the factor: prefix)</returns>
    public string ToGraphQlFilter()
    {
        // Invariant culture keeps the decimal point, so 1.5 never renders as 1,5.
        var factorValue = Value.ToString(CultureInfo.InvariantCulture);
        // A value outside the enum throws instead of emitting an unknown keyword.
        var modifier = Modifier switch
        {
            FactorModifier.None => "NONE",
            FactorModifier.Square => "SQUARE",
            FactorModifier.Sqrt => "SQRT",
            FactorModifier.Log => "LOG",
            FactorModifier.Reciprocal => "RECIPROCAL",
            _ => throw new ArgumentOutOfRangeException(nameof(Modifier), Modifier, "Unsupported FactorModifier value.")
        };

        var innerContent = $"factor: {{ value: {factorValue}, modifier: {modifier} }}";
        return BuildNestedPath(FieldName, innerContent);
    }

    /// <summary>
    /// Builds a nested field path for the boost syntax.
    /// Example: "Content.Name" becomes "Content: { Name: { factor: {...} } }"
    /// </summary>
    private static string BuildNestedPath(string fieldPath, string innerContent)
    {
        if (string.IsNullOrEmpty(fieldPath))
        {
            return string.Empty;
        }

        // Empty segments are dropped, so a path made only of dots leaves no segments and the
        // factor object is returned unwrapped.
        var segments = fieldPath.Split('.', StringSplitOptions.RemoveEmptyEntries);

        // Build from innermost to outermost
        var current = innerContent;
        for (var i = segments.Length - 1; i >= 0; i--)
        {
            current = $"{segments[i]}: {{ {current} }}";
        }

        return current;
    }
}
