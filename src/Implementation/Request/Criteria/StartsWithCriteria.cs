using Dalnonix.Graph.Cms.Query.Abstractions;

namespace Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;

/// <summary>
/// Represents a criteria that filters records where a field's value starts with the specified value with boost support.
/// </summary>
/// <param name="Field">The name of the field to evaluate.</param>
/// <param name="Value">The value that the field should start with.</param>
internal sealed record StartsWithCriteria(string Field, string Value) : BoostableBaseCriteria
{
    /// <inheritdoc/>
    public override string ToGraphQlFilter() => ToGraphQlFilterInternal("startsWith", Field, Value);

    /// <inheritdoc/>
    public override string ToGraphQlFilterWithBoost(int boost) => WithBoost("startsWith", Field, Value, boost);
}
