/*
 * Renders a like condition on one field through the shared base helpers, with or without a boost.
 */
namespace Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;

internal sealed record LikeCriteria(string Field, string Value) : BoostableBaseCriteria
{
    public override string ToGraphQlFilter()
        =>  ToGraphQlFilterInternal("like", Field, Value);
    public override string ToGraphQlFilterWithBoost(int boost)
        =>  WithBoost("like", Field, Value,boost);
}
