/*
 * Turns CLR values into GraphQL literal text. Strings and dates become escaped, quoted literals,
 * booleans become true or false, numbers and other formattable values use invariant culture, and
 * null becomes null. Dates are normalized to UTC with millisecond precision before they are
 * quoted.
 */
using System;
using System.Globalization;

namespace Dalnonix.Graph.Cms.Query.Utilities;

internal static class FormatHelper
{
	/// <summary>
	/// Case order matters here. DateTime and DateTimeOffset also implement IFormattable, so they
	/// must be matched before the IFormattable case, or they would be written unquoted in
	/// culture-invariant default form.
	/// </summary>
	public static string FormatValue(object value)
	{
		string text = "null";
		switch (value)
		{
			case string v:
				text = $"\"{EscapeGraphQLString(v)}\"";
				break;
			case bool v:
				text = v ? "true" : "false";
				break;
			case DateTime v:
				text = $"\"{EscapeGraphQLString(FormatGraphQLDateTime(v))}\"";
				break;
			case DateTimeOffset v:
				text = $"\"{EscapeGraphQLString(FormatGraphQLDateTime(v.UtcDateTime))}\"";
				break;
			case IFormattable v:
				// Invariant culture keeps "." as the decimal separator, so 1.5 renders as 1.5
				// whatever the machine locale is. The result is not quoted.
				text = v.ToString(null, CultureInfo.InvariantCulture);
				break;
			case null:
				text = "null";
				break;
			default:
				// Any other object falls back to its ToString() and is written unquoted and
				// unescaped. A null ToString() result becomes "null".
				text = value.ToString() ?? "null";
				break;
		}

		return text;
	}

	/// <summary>
	/// Formats a DateTime for GraphQL as a UTC timestamp. Values that are not already UTC are converted
	/// to UTC; if the conversion is out of range, the value is treated as UTC as it is.
	/// </summary>
	/// <param name="dateTime">The DateTime to format (will be converted to UTC when not already UTC).</param>
	/// <returns>A string in format "yyyy-MM-ddTHH:mm:ss.fffZ" (UTC).</returns>
	public static string FormatGraphQLDateTime(DateTime dateTime)
	{
		DateTime utc;
		// Utc values are used directly. Local and Unspecified kinds both go through
		// ToUniversalTime, which treats an Unspecified value as local time.
		if (dateTime.Kind == DateTimeKind.Utc)
		{
			utc = dateTime;
		}
		else
		{
			try
			{
				utc = dateTime.ToUniversalTime();
			}
			catch (ArgumentOutOfRangeException)
			{
				// If the conversion throws ArgumentOutOfRangeException, the original clock time is
				// kept and merely labeled UTC, so no offset is applied.
				utc = DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);
			}
		}

		// Milliseconds are always written as three digits, anything finer is dropped, and the
		// literal Z marks UTC.
		return utc.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Escapes special characters in a string for use in GraphQL string literals.
	/// GraphQL string escaping is similar to JSON escaping:
	/// - Backslash must be escaped first (\ → \\) to avoid double-escaping
	/// - Double quotes need escaping (" → \")
	/// - Newlines (\n → \\n), carriage returns (\r → \\r), and tabs (\t → \\t)
	/// Note: GraphQL does NOT use the $ prefix - that is a C#-only feature for string interpolation.
	/// </summary>
	/// <param name="value">The string value to escape.</param>
	/// <returns>The escaped string ready for use in GraphQL.</returns>
	public static string EscapeGraphQLString(this string value)
	{
		if (string.IsNullOrEmpty(value))
		{
			// Null and empty strings are returned unchanged, so a null input yields null rather
			// than an empty string.
			return value;
		}

		// Escape in order: backslash first (must be first to avoid double-escaping),
		// then double-quotes, then newlines, carriage returns, and tabs
		return value
			.Replace("\\", "\\\\")  // Escape backslashes first (\ → \\)
			.Replace("\"", "\\\"")  // Escape double quotes (" → \")
			.Replace("\n", "\\n")   // Escape newlines (\n → \\n)
			.Replace("\r", "\\r")   // Escape carriage returns (\r → \\r)
			.Replace("\t", "\\t");  // Escape tabs (\t → \\t)
	}
}
