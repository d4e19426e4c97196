/*
 * Matches values that contain a given substring, rendered with the "contains" operator; the plain
 * and boosted forms are both built by BoostableBaseCriteria from the same field and value.
 */
namespace Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria
{
    /// <summary>
    /// Represents a GraphQL filter criteria that checks if a field contains a specified substring.
    /// </summary>
    /// <param name="Field">The name of the field to filter on.</param>
    /// <param name="Value">The substring to search for within the field's value.</param>
    internal sealed record ContainsCriteria(string Field, string Value) : BoostableBaseCriteria
    {
    public override string ToGraphQlFilter()
    {
        return ToGraphQlFilterInternal("contains", Field, Value);
    }

    public override string ToGraphQlFilterWithBoost(int boost)
    {
        return WithBoost("contains", Field, Value, boost);
    }
}
} 
