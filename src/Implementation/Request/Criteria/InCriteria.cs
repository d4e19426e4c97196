/*
 * Renders an in condition on one field through the shared base helpers, with its own value
 * formatting.
 */
using System.Linq;
namespace Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;

internal sealed record InCriteria(string Field, IEnumerable<object?> Values) : BoostableBaseCriteria
{
    public override string ToGraphQlFilter()
        => ToGraphQlFilterInternal("in", Field, Values);
    public override string ToGraphQlFilterWithBoost(int boost)
        =>  WithBoost("in", Field, Values,boost);

    protected override string? FormatValue(object? value)
    {
        if (value is bool booleanValue)
        {
            // bool.ToString gives True, so it is lowered to true.
            return booleanValue.ToString().ToLowerInvariant();
        }

        // Nested sequences become bracketed lists, with each item formatted recursively.
        if (value is IEnumerable<object?> enumerable)
        {
            return $"[{string.Join(", ", enumerable.Select(FormatValue))}]";
        }

        return base.FormatValue(value) ?? string.Empty;
    }
}
