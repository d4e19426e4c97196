/*
 * Exposes a delegate-built enumerator as an async sequence that can also carry facet results; each
 * enumeration calls the delegate again and passes it the caller's cancellation token.
 */
using System.Collections.Generic;
using System.Threading;

namespace Dalnonix.Graph.Cms.Query.Implementation;

public class AsyncContentResultEnumerable<T> : Abstractions.IAsyncContentResultEnumerable<T>
{
    private readonly Func<CancellationToken, IAsyncEnumerator<T>> _getEnumerator;

    /// <summary>
    /// This overload drops the token, so with it cancellation never reaches the enumerator.
    /// </summary>
    public AsyncContentResultEnumerable(Func<IAsyncEnumerator<T>> getEnumerator)
    {
        _getEnumerator = (_) => getEnumerator();
    }

    public AsyncContentResultEnumerable(Func<CancellationToken, IAsyncEnumerator<T>> getEnumerator)
    {
        _getEnumerator = getEnumerator;
    }

    /// <summary>
    /// Only this assembly can set it, so facets are attached after construction.
    /// </summary>
    public FacetResult<T>? Facets { get; internal set; }

    public IAsyncEnumerator<T> GetAsyncEnumerator(CancellationToken cancellationToken = default)
    {
        return _getEnumerator(cancellationToken);
    }
}
