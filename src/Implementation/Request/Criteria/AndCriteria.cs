/*
 * Joins child filters into one _and list, each wrapped in braces, for example _and: [{a: { eq: 1
 * }}, {b: { eq: 2 }}].
 */
using Dalnonix.Graph.Cms.Query.Abstractions;

namespace Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;

internal sealed record AndCriteria(IEnumerable<IGraphQlCriteria> Criteria) : IGraphQlCriteria
{
    public string ToGraphQlFilter()
    {
        var innerCriteria = string.Join(", ", this.Criteria.Select(c => $"{{{c.ToGraphQlFilter()}}}"));
        return $"_and: [{innerCriteria}]";
    }
}
