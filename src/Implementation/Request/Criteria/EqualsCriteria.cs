/*
 * Matches a field against one value of any type, rendered with the "eq" operator; the plain and
 * boosted forms are both built by BoostableBaseCriteria.
 */
namespace Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria
{
    /// <summary>
    /// The criteria for equality checks used in GraphQL queries.
    /// </summary>
    /// <param name="Field">The name of the field to check for equality.</param>
    /// <param name="Value">The value to check for equality.</param>
    internal sealed record EqualsCriteria(string Field, object Value) : BoostableBaseCriteria
    {
    public override string ToGraphQlFilter()
    {
        return ToGraphQlFilterInternal("eq", Field, Value);
    }

    public override string ToGraphQlFilterWithBoost(int boost)
    {
        return WithBoost("eq", Field, Value, boost);
    }
}
} 
