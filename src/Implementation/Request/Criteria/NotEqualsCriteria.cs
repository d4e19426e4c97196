using Dalnonix.Graph.Cms.Query.Abstractions;

namespace Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;

/// <summary>
/// Defines a criteria that checks if a field's value is not equal to a specified value.
/// </summary>
/// <param name="Field">The name of the field to evaluate.</param>
/// <param name="Value">The value to compare against.</param>
internal sealed record NotEqualsCriteria(string Field, object Value) : BoostableBaseCriteria
{
    /// <inheritdoc/>
    public override string ToGraphQlFilter() => ToGraphQlFilterInternal("notEq", Field, Value);

    /// <inheritdoc/>
    public override string ToGraphQlFilterWithBoost(int boost) => WithBoost("notEq", Field, Value, boost);
}
