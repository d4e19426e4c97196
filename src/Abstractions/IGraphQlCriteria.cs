/*
 * Lets a query criterion render itself as a GraphQL filter string.
 */
namespace Dalnonix.Graph.Cms.Query.Abstractions;

interface IGraphQlCriteria
{
    string ToGraphQlFilter();
}
