/*
 * Holds which language variations a content query should return: a scope, an explicit list of
 * variations and a flag for the original language. The three factories fill these fields for the
 * common cases, but their defaults for the flag differ. All defaults to true, Some defaults to
 * false, and None always sets true. The list is get-only but still mutable, so callers can add or
 * clear entries after construction.
 */
using System;
using System.Collections.Generic;

namespace Dalnonix.Graph.Cms.Query.Abstractions;

/// <summary>
/// Defines how language and locale (LOCALE) variations should be included or excluded from CMS content retrieval within Content Graph.
/// Configures language variant selection:
///  - Controls how language and locale variations (such as en, fi, es) are included or excluded when retrieving CMS content.
///  - Determines which language versions of your CMS content will appear in the Content Graph response.
///  - Influences content availability for different language markets.
///  - Example scenario: If you have English, Spanish, and French versions of an article, you can choose to show all languages, or request only English and Spanish versions (some), or return just the original/default.
/// </summary>
public class VariationOptions
{
    /// <summary>
    /// Defines which language variations should be resolved for content ("None", "All", or "Some").
    /// None — No language-specific variations resolved (base only).
    /// All — All available language variations are fetched and included (likely defaults to original language if none specified).
    /// Some — Only the specified variations configured in QueryLanguageOptions are currently supported, no language-fallback is added automatically, so ensure that you add original language to content query specification if needed.
    /// </summary>
    public VariationScope Include { get; set; }

    /// <summary>
    /// Language variations of the language to include when <see cref="Include"/> field is defined
    /// as empty or value <see cref="VariationScope.Some"/>. Otherwise, if <see cref="Include"/>
    /// field value is <see cref="VariationScope.All"/> or <see cref="VariationScope.None"/>, this
    /// field is ignored.
    /// </summary>
    public List<QueryVariation> Value { get; } = [];

    /// <summary>
    /// Determines whether the original language version is included. Default is TRUE.
    /// Should the original language be included from this selection? When set to true, ensures that the original language version is always part of the included content, even if you specify a subset or locale. 
    /// By default, the original language will always be included unless you explicitly set this to false.
    /// When using the Include == VariationScope.Some, and value doesn't contain original language variation and IncludeOriginal is TRUE,
    /// then original language is still included automatically.
    /// </summary>
    public bool IncludeOriginal { get; set; } = true;

    /// <summary>
    /// Creates language options to include ALL language variations
    /// </summary>
    /// <param name="includeOriginal">Whether to include to always include original language, default TRUE.</param>
    /// <returns>Language options to include all languages/variations.</returns>
    public static VariationOptions All(bool includeOriginal = true)
    {
        // Value is left empty here, and nothing stops a caller from adding entries to it
        // afterwards.
        return new VariationOptions
        {
            Include = VariationScope.All,
            IncludeOriginal = includeOriginal
        };
    }

    /// <summary>
    /// Creates language options to only include specified variations. For example `Some(["en", "ja-JP"]);`
    /// Examples:
    /// - `Some(["en", "ja-JP", "ja"]);` adds English, Japanese (neutral: ja), and Japanese (region: ja-JP) language variations.
    /// - `Some(["fi-fi", "sv-se", "de-de"]);` adds Finland's Finnish, Sweden's Swedish and Germany's German language variations. These would fetch content language variations in those combined language and region "locale" format.
    /// </summary>
    /// <param name="variations">Value of the language variations.</param>
    /// <param name="includeOriginal">Whether to always include original language, DEFAULT is FALSE.</param>
    /// <returns>Language options to include only specified variations.</returns>
    public static VariationOptions Some(IEnumerable<QueryVariation> variations, bool includeOriginal = false)
    {
        // Only a null sequence is rejected. An empty one is accepted and yields scope Some with an
        // empty Value list.
        ArgumentNullException.ThrowIfNull(variations);
        var languages = new VariationOptions
        {
            Include = VariationScope.Some,
            IncludeOriginal = includeOriginal
        };

        // AddRange enumerates the source once, at this point, so later changes to a lazy or
        // mutable source are not seen. Duplicates such as "en" twice, or "en" and "EN", are all
        // kept, since List does not compare entries. A default QueryVariation in the source is
        // copied too.
        languages.Value.AddRange(variations);
        return languages;
    }

    /// <summary>
    /// Creates language options to include no language variations (base content only).
    /// </summary>
    /// <returns>Language options with no variations.</returns>
    public static VariationOptions None()
    {
        // IncludeOriginal is forced to true with no parameter to change it, and Value stays empty.
        return new VariationOptions
        {
            Include = VariationScope.None,
            IncludeOriginal = true
        };
    }
}
