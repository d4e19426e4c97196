/*
 * Wraps a locale string in a value type that compares case-insensitively and converts implicitly
 * from strings and CultureInfo and back to string. Every constructed value holds a non-empty
 * string; only default(QueryLocale) holds null, which IsEmpty reports and which equality treats as
 * empty.
 */
using System.Globalization;

namespace Dalnonix.Graph.Cms.Query;

/// <summary>
/// Properly formats an Dalnonix-formatted locale with case insensitivity.
/// </summary>
public readonly struct QueryLocale : IEquatable<QueryLocale>
{
	/// <summary>
	/// Null only in default(QueryLocale), because the constructor rejects null and empty strings;
	/// equality, IsEmpty and GetHashCode all allow for that null.
	/// </summary>
	private readonly string _locale;

	/// <summary>
	/// Gets a query locale representing all locales; equivalent to locale=*.
	/// </summary>
	public static readonly QueryLocale All = new QueryLocale("ALL");

	/// <summary>
	/// Gets a query locale representing the neutral locale.
	/// </summary>
	public static readonly QueryLocale Neutral = new QueryLocale("NEUTRAL");

	private QueryLocale(string locale)
	{
		// Assigning "" or null to a QueryLocale through the string conversion throws here.
		ArgumentException.ThrowIfNullOrEmpty(locale);
		_locale = locale;
	}

	/// <summary>
	/// Returns <c>true</c> when no locale has been set and the struct is in its default state.
	/// Use this to distinguish "no locale specified" from an explicitly set locale without
	/// relying on an equality comparison against a sentinel value.
	/// </summary>
	public bool IsEmpty => string.IsNullOrEmpty(_locale);

	/// <summary>
	/// Converts a locale in the format en-US to the Dalnonix compatible format (eg: en_US)
	/// </summary>
	/// <param name="cultureInfo">Culture info, such as <c>CultureInfo.GetCultureInfo("en-US")</c></param>
	public static implicit operator QueryLocale(CultureInfo cultureInfo)
	{
		ArgumentNullException.ThrowIfNull(cultureInfo);
		// CultureInfo has no == overload, so this is a reference comparison and only the shared
		// InvariantCulture instance maps to Neutral. The check must come before the conversion
		// below, because the invariant culture's empty Name would otherwise reach the constructor
		// and throw.
		if (cultureInfo == CultureInfo.InvariantCulture)
		{
			return Neutral;
		}

		// Every dash is replaced, so "zh-Hant-TW" becomes "zh_Hant_TW", and the result then goes
		// through the string conversion and its non-empty check.
		return cultureInfo.Name.Replace('-', '_');
	}

	/// <summary>
	/// Convert a valid, properly-formatted plain string into a QueryLocale object.
	/// </summary>
	public static implicit operator QueryLocale(string locale) => new(locale);

	/// <summary>
	/// Converts a query locale back into a string that can be used in queries.
	/// </summary>
	public static implicit operator string(QueryLocale locale) => locale._locale;

	/// <summary>
	/// Compares two query locales for equality using a case-insensitive equality comparison.
	/// </summary>
	public static bool operator ==(QueryLocale left, QueryLocale right) => left.Equals(right);

	/// <summary>
	/// Compares two query locales for inequality using a case-insensitive comparison.
	/// </summary>
	public static bool operator !=(QueryLocale left, QueryLocale right) => !left.Equals(right);

	/// <summary>
	/// Determines whether the current query locale is equal to another query locale using a
	/// case-insensitive comparison.
	/// </summary>
	public bool Equals(QueryLocale other)
	{
		// Null is coalesced to empty so two default values compare equal, and "en_us" equals
		// "EN_US" under ordinal ignore-case rules.
		return StringComparer.OrdinalIgnoreCase.Equals(this._locale ?? string.Empty, other._locale ?? string.Empty);
	}

	/// <inheritdoc/>
	public override bool Equals(object? obj) => obj is QueryLocale other && Equals(other);

	/// <inheritdoc/>
	public override int GetHashCode() => _locale is null
		? 0
		: StringComparer.OrdinalIgnoreCase.GetHashCode(_locale);

	/// <inheritdoc/>
	public override string ToString() => _locale;
}
