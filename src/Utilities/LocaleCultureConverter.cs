/*
 * Lets System.Text.Json read the service's locale strings into CultureInfo, as the mapped
 * `_metadata.locale` field is read back into a Language property. An empty string gives the
 * invariant culture and the service form `en_US` is read as `en-US`; the culture name is written.
 */
using System;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dalnonix.Graph.Cms.Query.Utilities;

/// <summary>
/// JSON converter for CultureInfo that accepts the Graph service's locale form (en_US)
/// </summary>
internal class LocaleCultureConverter : JsonConverter<CultureInfo>
{
	/// <summary>
	/// Reads a culture from the service's locale string; an empty string gives the invariant culture
	/// </summary>
	public override CultureInfo Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
	{
		var str = reader.GetString();
		return !string.IsNullOrEmpty(str)
			? CultureInfo.GetCultureInfo(str.Replace('_', '-'))
			: CultureInfo.InvariantCulture;
	}

	/// <summary>
	/// Writes the culture name as a JSON string
	/// </summary>
	public override void Write(Utf8JsonWriter writer, CultureInfo value, JsonSerializerOptions options)
	{
		writer.WriteStringValue(value.Name);
	}
}
