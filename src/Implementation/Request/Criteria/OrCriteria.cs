/*
 * Combines child criteria into one either-or group by rendering each child's plain filter inside
 * its own braces and listing them under the _or key.
 */
using Dalnonix.Graph.Cms.Query.Abstractions;

namespace Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;

/// <summary>
/// Represents a GraphQL OR criteria that combines multiple criteria conditions.
/// </summary>
/// <param name="Criteria">A collection of criteria conditions to be combined with OR logic.</param>
internal sealed record OrCriteria(IEnumerable<IGraphQlCriteria> Criteria) : IGraphQlCriteria
{
    /// <summary>
    /// Converts the OR criteria into its GraphQL filter representation.
    /// </summary>
    /// <returns>A GraphQL filter string representing the OR operation. Returns an empty <c>_or</c> list if there are no criteria.</returns>
    public string ToGraphQlFilter()
    {
        // Children are joined with no separator, so two children give _or: [{a}{b}], and an empty
        // collection gives _or: [].
        var criteriaStrings = string.Join("",
            Criteria.Select(c => $"{{{c.ToGraphQlFilter()}}}"));

        return $"_or: [{criteriaStrings}]";
    }
}
