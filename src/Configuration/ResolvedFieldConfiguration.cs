/*
 * Holds the resolved result for one CLR type: an optional schema type name, mappings looked up by
 * literal property path, and the set of types it applies to. The registry exposes a list of these
 * for read access.
 */
using System.Diagnostics;

namespace Dalnonix.Graph.Cms.Query.Configuration;

/// <summary>
/// Represents a resolved field configuration for a specific type.
/// </summary>
[DebuggerDisplay("{ObjectType.Name}, GraphName: {ObjectGraphName}")]
internal sealed class ResolvedFieldConfiguration
{
	/// <summary>
	/// The CLR type this configuration applies to (e.g., ArticlePage).
	/// </summary>
	public required Type ObjectType { get; set; }

	/// <summary>
	/// Optional custom Graph schema/type name (e.g., "_Article").
	/// </summary>
	public string? ObjectGraphName { get; set; }

	/// <summary>
	/// Field mappings keyed by the property path as written in the C# property-selection expression.
	/// This is the serializer lookup key — it must be the literal path so arbitrary/computed
	/// nested paths (e.g. <c>Metadata.DisplayName</c>) can be found.
	/// </summary>
	public Dictionary<string, GraphFieldMapping> FieldMappingsByProperty { get; set; } = [];

	/// <summary>
	/// Starts empty; as a HashSet it holds each type at most once.
	/// </summary>
	public HashSet<Type> ApplicableTypes { get; set; } = [];
}

/// <summary>
/// Represents a resolved field configuration registry that maps types to their field configurations.
/// </summary>
internal sealed class ResolvedFieldConfigurationRegistry
{
	public ResolvedFieldConfigurationRegistry(List<ResolvedFieldConfiguration> configurations)
	{
		ArgumentNullException.ThrowIfNull(configurations);
		// AsReadOnly wraps the given list rather than copying it. Later changes to that list show
		// through Configurations, but registry callers cannot add or remove entries.
		Configurations = configurations.AsReadOnly();
	}

	public IReadOnlyList<ResolvedFieldConfiguration> Configurations { get; }
}
