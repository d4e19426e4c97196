using Dalnonix.Graph.Cms.Query.Abstractions;

namespace Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;

/// <summary>
/// Represents a criteria that performs range comparison operations on a specified field with boost support.
/// </summary>
/// <param name="Field">The name of the field to apply the range filter on.</param>
/// <param name="Operator">The comparison operator to use (gt, gte, lt, lte).</param>
/// <param name="Value">The value to compare against in the range filter.</param>
internal sealed record RangeCriteria(string Field, string Operator, object Value) : BoostableBaseCriteria
{
    /// <inheritdoc/>
    public override string ToGraphQlFilter() => ToGraphQlFilterInternal(Operator, Field, Value);

    /// <inheritdoc/>
    public override string ToGraphQlFilterWithBoost(int boost) => WithBoost(Operator, Field, Value, boost);
}
