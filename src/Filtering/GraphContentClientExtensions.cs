/*
 * Starts a FilterBuilder for the client and passes on the client's field mapping when the client
 * implements IFieldMappingProvider, or null otherwise.
 */
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Linq.Mapping;

namespace Dalnonix.Graph.Cms.Query.Filtering;

public static class GraphContentClientExtensions
{
    public static FilterBuilder<T> BuildFilter<T>(this IGraphContentClient client)
    {
        var fieldMapping = (client as IFieldMappingProvider)?.FieldMapping;

        return new FilterBuilder<T>(client)
        {
            FieldMapping = fieldMapping
        };
    }
}
