using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Dalnonix.Graph.Cms.Query.Abstractions;

/// <summary>
/// Execute query to get results and various information about query execution.
/// </summary>
/// <typeparam name="T"></typeparam>
public interface IGetAsync<T> : IToGraphQLString
    where T : class
{
    /// <summary>
    /// Execute query and get the results.
    /// </summary>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    Task<IContentResult<T>> GetAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Execute query and get the results.
    /// </summary>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    Task<IContentResult<TOut>> GetAsync<TOut>(CancellationToken cancellationToken = default)
        where TOut : class;

    /// <summary>
    /// Execute query and get item as enumerable.
    /// </summary>
    /// <typeparam name="TOut"></typeparam>
    /// <param name="pageSize"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    IAsyncEnumerable<TOut> GetAsyncEnumerable<TOut>(int pageSize = Utilities.Defaults.PageSize, CancellationToken cancellationToken = default)
        where TOut : class;

    /// <summary>
    /// Execute query and get a single item.
    /// </summary>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    Task<ISingleContentResult<T>> GetSingleAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Execute query and get a single item.
    /// </summary>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    Task<ISingleContentResult<TOut>> GetSingleAsync<TOut>(CancellationToken cancellationToken = default)
        where TOut : class;

    /// <summary>
    /// Execute query and get a single item or null.
    /// </summary>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    Task<ISingleContentResult<T>> GetSingleOrDefaultAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Execute query and get a single item or null.
    /// </summary>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    Task<ISingleContentResult<TOut>> GetSingleOrDefaultAsync<TOut>(CancellationToken cancellationToken = default)
        where TOut : class;
}
