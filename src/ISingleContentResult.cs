/*
 * Describes a single query hit with its excerpts.
 */
namespace Dalnonix.Graph.Cms.Query
{
    public interface ISingleContentResult<T>
    {
        T Item { get; }

        IReadOnlyList<string>? Excerpts { get; }
    }
}
