/*
 * Lets System.Text.Json read GUIDs written either as 32 bare hex digits or in the 36-character
 * hyphenated form. The short form is rebuilt with hyphens before Guid.Parse, and values are always
 * written in the hyphenated form.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dalnonix.Graph.Cms.Query.Utilities;

/// <summary>
/// Flexible JSON converter for GUID that accepts both hyphenated (36 chars) and non-hyphenated (32 chars) formats
/// </summary>
internal class FlexibleGuidConverter : JsonConverter<Guid>
{
	/// <summary>
	/// Reads a GUID value from the JSON string, supporting both hyphenated (36 chars) and non-hyphenated (32 chars) formats
	/// </summary>
	public override Guid Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
	{
		var str = reader.GetString();
		if (string.IsNullOrEmpty(str))
		{
			// A null or empty string yields Guid.Empty instead of an error.
			return Guid.Empty;
		}

		// If it's 32 characters without hyphens, format it with hyphens
		if (str.Length == 32 && !str.Contains('-'))
		{
			// Format: 8-4-4-4-12
			str = string.Create(36, str, (span, value) =>
			{
				// Copies the 8-4-4-4-12 digit groups from source offsets 0, 8, 12, 16 and 20 to
				// target offsets 0, 9, 14, 19 and 24, with hyphens placed at 8, 13, 18 and 23.
				value.AsSpan(0, 8).CopyTo(span.Slice(0, 8));
				span[8] = '-';
				value.AsSpan(8, 4).CopyTo(span.Slice(9, 4));
				span[13] = '-';
				value.AsSpan(12, 4).CopyTo(span.Slice(14, 4));
				span[18] = '-';
				value.AsSpan(16, 4).CopyTo(span.Slice(19, 4));
				span[23] = '-';
				value.AsSpan(20, 12).CopyTo(span.Slice(24));
			});

		}
		else if (str.Length != 36)
		{
			// A 36-character string is passed on unchanged, so Guid.Parse still rejects invalid
			// content in it with a FormatException.
			throw new JsonException($"Invalid GUID format: expected 32 or 36 characters, got {str.Length}");
		}

		return Guid.Parse(str);
	}

	/// <summary>
	/// Writes the GUID value as a JSON string
	/// </summary>
	public override void Write(Utf8JsonWriter writer, Guid value, JsonSerializerOptions options)
	{
		// Guid.ToString() uses the hyphenated lowercase format, so a value read in 32-digit form
		// is written back as 36 characters.
		writer.WriteStringValue(value.ToString());
	}
}
