using EPiServer.Core;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Dalnonix.Graph.Cms.Query.Abstractions;

/// <summary>
/// Interface for getting as content users.
/// </summary>
/// <typeparam name="T"></typeparam>
public interface IGetAsContentAsync<T> where T : class, IContentData
{
    /// <summary>
    /// Fetches content.
    /// </summary>
    /// <param name="pageSize"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    IAsyncEnumerable<T> GetAsContentAsyncEnumerable(int pageSize = Utilities.Defaults.PageSize, CancellationToken cancellationToken = default);

    /// <summary>
    /// Fetches single content.
    /// </summary>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    Task<IGetAsContentResult<T>> GetAsContentAsync(CancellationToken cancellationToken = default);
}
