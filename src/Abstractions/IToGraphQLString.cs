namespace Dalnonix.Graph.Cms.Query.Abstractions;

/// <summary>
/// Get the query as GraphQL query string.
/// </summary>
public interface IToGraphQLString
{
    /// <summary>
    /// As GraphQL query string.
    /// </summary>
    /// <returns></returns>
    string ToGraphQL();
}
