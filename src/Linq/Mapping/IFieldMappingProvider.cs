/*
 * Exposes one field mapping instance through a get-only property.
 */
namespace Dalnonix.Graph.Cms.Query.Linq.Mapping;

internal interface IFieldMappingProvider
{
    IFieldMapping FieldMapping { get; }
}
