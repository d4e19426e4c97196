/*
 * Holds, as init-only data, the schema footprint of one computed member: field name, return and
 * source types, IndexingType and declared sub-properties. SubProperties is not required, so it
 * stays null when an initializer omits it.
 */
using EPiServer.DataAbstraction;

namespace Dalnonix.Graph.Cms.Query.Configuration;

/// <summary>
/// Shared representation of a parsed <c>[GraphMethod]</c>/<c>[GraphField]</c> computed field's
/// Graph schema footprint.
/// </summary>
internal sealed class ParsedComputedField
{
	/// <summary>
	/// Graph schema field name.
	/// </summary>
	public required string FieldName { get; init; }

	/// <summary>
	/// The CLR type returned by the computed field member.
	/// </summary>
	public required Type ReturnType { get; init; }

	/// <summary>
	/// Indexing for the computed field itself; each sub-property carries its own IndexingType.
	/// </summary>
	public required IndexingType IndexingType { get; init; }

	/// <summary>
	/// The source type of the computed field.
	/// </summary>
	public required Type SourceType { get; init; }

	/// <summary>
	/// Declared sub-properties for the computed field.
	/// </summary>
	public IReadOnlyList<ParsedComputedFieldSubProperty> SubProperties { get; init; }
}

/// <summary>
/// A single declared sub-property of a parsed computed field.
/// </summary>
internal sealed class ParsedComputedFieldSubProperty
{
	/// <summary>
	/// Sub-property name as declared on the attribute (e.g., <c>MainBody.Raw</c>).
	/// </summary>
	public required string PropertyName { get; init; }

	/// <summary>
	/// Indexing for this sub-property path alone, independent of the parent field's setting.
	/// </summary>
	public required IndexingType IndexingType { get; init; }
}
