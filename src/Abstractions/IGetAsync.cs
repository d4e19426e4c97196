using System.Collections.Generic;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Dalnonix.Graph.Cms.Query.Abstractions;

/// <summary>
/// Execute query to get results and various information about query execution.
/// </summary>
public interface IGetAsync : IToGraphQLString
{
    /// <summary>
    /// Execute query and get the results.
    /// </summary>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    Task<IContentResult<JsonElement>> GetAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Execute query and get items as enumerable.
    /// </summary>
    /// <param name="pageSize"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    IAsyncEnumerable<JsonElement> GetAsyncEnumerable(int pageSize = Utilities.Defaults.PageSize, CancellationToken cancellationToken = default);

    /// <summary>
    /// Execute query and get a single item.
    /// </summary>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    Task<ISingleContentResult<JsonElement>> GetSingleAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Execute query and get a single item or null.
    /// </summary>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    Task<ISingleContentResult<JsonElement>> GetSingleOrDefaultAsync(CancellationToken cancellationToken = default);
}
