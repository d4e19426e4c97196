/*
 * Renders nothing, for when no filter condition applies.
 */
using Dalnonix.Graph.Cms.Query.Abstractions;

namespace Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria
{
    internal class EmptyCriteria : IGraphQlCriteria
    {
    public string ToGraphQlFilter()
    {
        return string.Empty;
    }
}
} 
