/*
 * Renders a match condition on one field, with or without a boost, through the shared base
 * helpers.
 */
namespace Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;


internal sealed record MatchCriteria(string Field, object? Value) : BoostableBaseCriteria
{
    public override string ToGraphQlFilter()
        => ToGraphQlFilterInternal("match", Field, Value);

    public override string ToGraphQlFilterWithBoost(int boost)
        => WithBoost("match", Field, Value, boost);
}
