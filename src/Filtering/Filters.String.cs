/*
 * Builds filters on string fields for match, equality, Like patterns, substring, prefix and suffix
 * tests, set membership and existence. The synonym-aware forms wrap the same inner filter in a
 * SynonymFilter with the given SynonymSlot values. The obsolete Contains, StartsWith and EndsWith
 * only forward to the Filter-prefixed methods, so both names produce identical filters. The
 * synonym overloads take their slots as a trailing params array. A call without slots resolves to
 * the plain overload, because C# prefers a method applicable in normal form over one that needs
 * params expansion.
 */
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Dalnonix.Graph.Cms.Query.Filtering.FieldFilters;
using Dalnonix.Graph.Cms.Query.Filtering.StringFilters;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions;

namespace Dalnonix.Graph.Cms.Query.Filtering;

public static partial class Filters
{
    #region String value extensions

    /// <summary>
    /// Match(x, "a") binds here; passing one or more SynonymSlot values selects the synonym Match,
    /// which wraps this same MatchFilter&lt;string&gt;.
    /// </summary>
    public static DelegateFilterBuilder Match(this string value, string valueToMatch)
    => new(field => new FieldFilters.MatchFilter<string>(field, valueToMatch));

    /// <summary>
    /// FilterEquals(x, "a") binds here; FilterEquals(x, "a", slot) selects the synonym overload,
    /// which wraps the same EqualsFilter&lt;string&gt; in a SynonymFilter.
    /// </summary>
    public static DelegateFilterBuilder FilterEquals(this string value, string valueToMatch)
    => new(field => new FieldFilters.EqualsFilter<string>(field, valueToMatch));

    /// <summary>
    /// Equality filter on a string field with synonym slots.
    /// </summary>
    /// <param name="value">The field.</param>
    /// <param name="valueToMatch">The value to match.</param>
    /// <param name="synonyms">Synonym slots to apply.</param>
    /// <returns>The built query expression.</returns>
    public static DelegateFilterBuilder FilterEquals(this string value, string valueToMatch, params SynonymSlot[] synonyms)
    => new(field => new SynonymFilter(new FieldFilters.EqualsFilter<string>(field, valueToMatch), synonyms));

    /// <summary>
    /// pattern goes to LikeFilter exactly as written. Unlike the reference-type Contains, no % is
    /// added, so Like("news") and FilterContains("news") can build different filters.
    /// </summary>
    public static DelegateFilterBuilder Like(this string value, string pattern)
    => new(field => new LikeFilter(field, pattern));

    /// <summary>Substring containment filter.</summary>
    public static DelegateFilterBuilder FilterContains(this string value, string substring)
    => new(field => new ContainsFilter(field, substring));

    /// <summary>Substring containment filter.</summary>
    [Obsolete("Use FilterContains instead. This method will be removed in CMS 14.")]
    public static DelegateFilterBuilder Contains(this string value, string substring)
    => FilterContains(value, substring);

    /// <summary>Prefix filter.</summary>
    public static DelegateFilterBuilder FilterStartsWith(this string value, string prefix)
    => new(field => new StartsWithFilter(field, prefix));

    /// <summary>Prefix filter.</summary>
    [Obsolete("Use FilterStartsWith instead. This method will be removed in CMS 14.")]
    public static DelegateFilterBuilder StartsWith(this string value, string prefix)
    => FilterStartsWith(value, prefix);

    /// <summary>Suffix filter.</summary>
    public static DelegateFilterBuilder FilterEndsWith(this string value, string suffix)
    => new(field => new EndsWithFilter(field, suffix));

    /// <summary>Suffix filter.</summary>
    [Obsolete("Use FilterEndsWith instead. This method will be removed in CMS 14.")]
    public static DelegateFilterBuilder EndsWith(this string value, string suffix)
    => FilterEndsWith(value, suffix);

    /// <summary>
    /// Matches if the value is one of the supplied values.
    /// </summary>
    [OverloadResolutionPriority(10)]
    public static DelegateFilterBuilder In(this string value, IEnumerable<string> values)
    => new(field => new InFilter<string>(field, values));

    /// <summary>
    /// The string[] converts to IEnumerable&lt;string&gt;. The enumerable In's priority of 10
    /// outranks both this method and the synonym In, which could otherwise accept the array with an
    /// empty slot list.
    /// </summary>
    public static DelegateFilterBuilder In(this string value, params string[] values)
    => In(value, values); // delegate to enumerable overload

    /// <summary>
    /// For a string property, this non-generic overload is chosen over Exists&lt;T&gt;, so string
    /// fields get a plain NullFilter with no FieldNameMethod and no BlockData check.
    /// </summary>
    public static DelegateFilterBuilder Exists(this string value, bool exists = true)
    => new(field => new FieldFilters.NullFilter(field, isNull: !exists));

    #endregion String value extensions

    #region Synonym string

    /// <summary>
    /// Match against a string field with synonym slots.
    /// </summary>
    /// <param name="value">The field.</param>
    /// <param name="valueToMatch">The value to match.</param>
    /// <param name="synonyms">Synonym slots to apply.</param>
    /// <returns>The built query expression.</returns>
    public static DelegateFilterBuilder Match(this string value, string valueToMatch, params SynonymSlot[] synonyms)
    => new(field => new SynonymFilter(new FieldFilters.MatchFilter<string>(field, valueToMatch), synonyms));

    /// <summary>Substring containment filter on a string field with synonym slots.</summary>
    /// <param name="value">The field.</param>
    /// <param name="substring">Substring to search for.</param>
    /// <param name="synonyms">Synonym slots to apply.</param>
    /// <returns>The built query expression.</returns>
    public static DelegateFilterBuilder FilterContains(this string value, string substring, params SynonymSlot[] synonyms)
    => new(field => new SynonymFilter(new ContainsFilter(field, substring), synonyms));

    /// <summary>Substring containment filter on a string field with synonym slots.</summary>
    /// <param name="value">The field.</param>
    /// <param name="substring">Substring to search for.</param>
    /// <param name="synonyms">Synonym slots to apply.</param>
    /// <returns>The built query expression.</returns>
    [Obsolete("Use FilterContains instead. This method will be removed in CMS 14.")]
    public static DelegateFilterBuilder Contains(this string value, string substring, params SynonymSlot[] synonyms)
    => FilterContains(value, substring, synonyms);

    /// <summary>
    /// Matches if the value is one of the supplied values, with synonym slots.
    /// </summary>
    /// <param name="value">The field.</param>
    /// <param name="values">The allowed strings.</param>
    /// <param name="synonyms">Synonym slots to apply.</param>
    /// <returns>The built query expression.</returns>
    public static DelegateFilterBuilder In(this string value, IEnumerable<string> values, params SynonymSlot[] synonyms)
    => new(field => new SynonymFilter(new InFilter<string>(field, values), synonyms));

    #endregion Synonym string
}
