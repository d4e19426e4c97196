/*
 * Matches values that end with a given suffix, rendered with the "endsWith" operator; the plain
 * and boosted forms are both built by BoostableBaseCriteria from the same field and value.
 */
namespace Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria
{
    /// <summary>
    /// Represents a GraphQL filter criteria that checks if a field's value ends with a specified suffix.
    /// </summary>
    /// <param name="Field">The name of the field to filter on.</param>
    /// <param name="Value">The suffix string that the field's value should end with.</param>
    internal sealed record EndsWithCriteria(string Field, string Value) : BoostableBaseCriteria
    {
    public override string ToGraphQlFilter()
    {
        return ToGraphQlFilterInternal("endsWith", Field, Value);
    }

    public override string ToGraphQlFilterWithBoost(int boost)
    {
        return WithBoost("endsWith", Field, Value, boost);
    }
}
} 
