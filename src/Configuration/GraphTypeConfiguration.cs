/*
 * Holds one type's graph name and field mappings. The constructor sets the required ObjectType,
 * while the parameterless one needs an initializer. FieldMappings stays mutable so inheritance
 * processing can append to it.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace Dalnonix.Graph.Cms.Query.Configuration;

[DebuggerDisplay("{ObjectType.Name}, GraphName: {ObjectGraphName}")]
public class GraphTypeConfiguration
{
    [SetsRequiredMembers]
    public GraphTypeConfiguration(Type objectType, string? objectGraphName = null)
    {
        ObjectType = objectType;
        ObjectGraphName = objectGraphName;
    }

    public GraphTypeConfiguration() { }

    public required Type ObjectType { get; set; }
    public string? ObjectGraphName { get; set; }
    public ICollection<GraphFieldMapping> FieldMappings { get; } = [];
}
