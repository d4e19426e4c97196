/*
 * Constants for page sizes and for the limits of autocomplete and search queries.
 */
namespace Dalnonix.Graph.Cms.Query.Utilities;

/// <summary>
/// PageSize is the default pageSize of GetAsyncEnumerable and GetAsContentAsyncEnumerable; as const
/// values, these are compiled into callers, which must be rebuilt after a change.
/// </summary>
static class Defaults
{
    /// <summary>
    /// Default page size for queries returning multiple items.
    /// </summary>
    public const int PageSize = 20;

    /// <summary>
    /// Minimum limit for autocomplete queries.
    /// </summary>
    public const int AutocompleteLimitMin = 1;

    /// <summary>
    /// Maximum limit for autocomplete queries.
    /// </summary>
    public const int AutocompleteLimitMax = 1000;

    /// <summary>
    /// Maximum limit for search queries.
    /// </summary>
    public const int LimitMax = 10000;
}
