using Dalnonix.Graph.Cms.Query.Implementation;

namespace Dalnonix.Graph.Cms.Query.Abstractions;

/// <summary>
/// Query builder interface
/// </summary>
public interface IOrderedQuery : IOutputFields, IToGraphQLString, IGetAsync
{
    /// <summary>
    /// Order search results.
    /// </summary>
    /// <param name="fieldName"></param>
    /// <param name="direction"></param>
    /// <returns></returns>
    public IOrderedQuery ThenBy(string fieldName, OrderDirection direction);
}
