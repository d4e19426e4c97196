/*
 * Tests whether a field is present, passing the Exists flag as the value of the "exist" operator,
 * so false asks for the field to be absent; the plain and boosted forms are both built by
 * BoostableBaseCriteria.
 */
namespace Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria
{
    /// <summary>
    /// Criteria for checking if a field exists in GraphQL queries.
    /// </summary>
    /// <param name="Field">The name of the field to check for existence.</param>
    /// <param name="Exists">Whether the field should exist (true) or not exist (false).</param>
    internal sealed record ExistCriteria(string Field, bool Exists) : BoostableBaseCriteria
    {
    public override string ToGraphQlFilter()
    {
        return ToGraphQlFilterInternal("exist", Field, Exists);
    }

    public override string ToGraphQlFilterWithBoost(int boost)
    {
        return WithBoost("exist", Field, Exists, boost);
    }
}
} 
