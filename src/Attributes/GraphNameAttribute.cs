/*
 * Attribute that only stores the schema name passed to its constructor, for a class or property.
 */
namespace Dalnonix.Graph.Cms.Query.Attributes;

/// <summary>
/// Specifies a Graph type or property name.
/// </summary>
/// <param name="name">The name to use in the Graph schema.</param>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
public sealed class GraphNameAttribute(string name) : Attribute
{
	public string Name { get; } = name;
}
