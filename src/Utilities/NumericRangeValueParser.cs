/*
 * Converts range filter bounds from text into a boxed int for Number properties, or a boxed finite
 * double for every other type, so the result can go straight into a typed filter.
 */
using System;
using System.Globalization;
using EPiServer.Core;

namespace Dalnonix.Graph.Cms.Query.Utilities;

/// <summary>
/// Parses range filter values for numeric property types. Uses the property's data type
/// so integer (Number) properties get integer filters (the server range filter on integers requires integers),
/// and all other numeric types get floating-point filters. Parsing is culture-invariant.
/// </summary>
internal static class NumericRangeValueParser
{
	/// <summary>
	/// Tries to parse the string according to the property data type. Number uses
	/// <see cref="int.TryParse(string, NumberStyles, IFormatProvider, out int)"/>; all other types use
	/// <see cref="double.TryParse(string, NumberStyles, IFormatProvider, out double)"/> with
	/// InvariantCulture.
	/// </summary>
	/// <param name="input">The string to parse (e.g. from a lambda constant).</param>
	/// <param name="fieldType">The property data type (Number for integers, other types for floating-point values).</param>
	/// <param name="result">When successful, the parsed value (int for Number, double otherwise); otherwise 0.</param>
	/// <returns><c>true</c> if parsing succeeded; otherwise <c>false</c>.</returns>
	public static bool TryParse(string input, PropertyDataType fieldType, out object result)
	{
		if (fieldType == PropertyDataType.Number)
		{
			// NumberStyles.Integer allows only an optional sign and surrounding whitespace, so
			// "1.5" and "1,000" fail. On failure i is 0, so result holds a boxed int zero.
			var parsed = int.TryParse(input, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i);
			result = i;
			return parsed;
		}

		// NumberStyles.Any accepts thousands separators, exponents and currency symbols. IsFinite
		// rejects NaN, the infinities, and inputs such as "1e400" that parse to infinity.
		if (double.TryParse(input, NumberStyles.Any, CultureInfo.InvariantCulture, out var d) && double.IsFinite(d))
		{
			result = d;
			return true;
		}

		// Failure here leaves a boxed double zero, which differs in type from the boxed int zero
		// of the Number branch.
		result = 0d;
		return false;
	}
}
