using Dalnonix.Graph.Cms.Query.Abstractions;

namespace Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;

/// <summary>
/// Defines a criteria that renders an empty named GraphQL query.
/// </summary>
/// <param name="Name">The name of the query.</param>
internal record QueryCriteria(string Name) : IGraphQlCriteria
{
    /// <inheritdoc/>
    public string ToGraphQlFilter() => $"query {Name} {{ }}";
}
