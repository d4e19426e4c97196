/*
 * Builds filters for reference-typed CMS properties. It has generic Match, FilterEquals, Like and
 * Exists for any class type, plus substring, prefix and suffix filters for XhtmlString, Url,
 * ContentReference, LinkItem, ContentArea and ContentAreaItem. The generic methods always compare
 * against a string, whatever T is. For string receivers, C# prefers the non-generic string
 * overloads over these. Exists is the only builder that also sets FieldNameMethod, so it resolves
 * its own field path and rejects block-typed properties.
 */
using System.Linq.Expressions;
using EPiServer;
using EPiServer.Core;
using EPiServer.SpecializedProperties;
using Dalnonix.Graph.Cms.Query.Filtering.StringFilters;

namespace Dalnonix.Graph.Cms.Query.Filtering;

public static partial class Filters
{
    #region Object extensions

    /// <summary>
    /// T only lets the call compile on any reference-typed property; the filter always compares the
    /// field to valueToMatch as a string through MatchFilter&lt;string&gt;.
    /// </summary>
    public static DelegateFilterBuilder Match<T>(this T value, string valueToMatch)
    where T : class
    => new(field => new FieldFilters.MatchFilter<string>(field, valueToMatch));

    public static DelegateFilterBuilder FilterEquals<T>(this T value, string valueToMatch)
    where T : class
    => new(field => new FieldFilters.EqualsFilter<string>(field, valueToMatch));

    public static DelegateFilterBuilder Like<T>(this T value, string pattern)
    where T : class
    => new(field => new LikeFilter(field, pattern));

    // class references

    public static DelegateFilterBuilder Contains(this XhtmlString value, string substring)
    => new(field => new LikeFilter(field, "%" + substring + "%"));

    /// <summary>
    /// Wraps substring in % on both sides to form a Like pattern, so "news" becomes "%news%".
    /// substring is concatenated without escaping, so any characters in it reach LikeFilter
    /// unchanged.
    /// </summary>
    public static DelegateFilterBuilder Contains(this Url value, string substring)
    => new(field => new LikeFilter(field, "%" + substring + "%"));

    public static DelegateFilterBuilder Contains(this ContentReference value, string substring)
    => new(field => new LikeFilter(field, "%" + substring + "%"));

    public static DelegateFilterBuilder Contains(this LinkItem value, string substring)
    => new(field => new LikeFilter(field, "%" + substring + "%"));

    public static DelegateFilterBuilder Contains(this ContentArea value, string substring)
    => new(field => new LikeFilter(field, "%" + substring + "%"));

    public static DelegateFilterBuilder Contains(this ContentAreaItem value, string substring)
    => new(field => new LikeFilter(field, "%" + substring + "%"));

    public static DelegateFilterBuilder StartsWith(this XhtmlString value, string prefix)
    => new(field => new StartsWithFilter(field, prefix));

    public static DelegateFilterBuilder StartsWith(this Url value, string prefix)
    => new(field => new StartsWithFilter(field, prefix));

    public static DelegateFilterBuilder StartsWith(this ContentReference value, string prefix)
    => new(field => new StartsWithFilter(field, prefix));

    public static DelegateFilterBuilder StartsWith(this LinkItem value, string prefix)
    => new(field => new StartsWithFilter(field, prefix));

    public static DelegateFilterBuilder StartsWith(this ContentArea value, string prefix)
    => new(field => new StartsWithFilter(field, prefix));

    public static DelegateFilterBuilder StartsWith(this ContentAreaItem value, string prefix)
    => new(field => new StartsWithFilter(field, prefix));

    public static DelegateFilterBuilder EndsWith(this XhtmlString value, string suffix)
    => new(field => new EndsWithFilter(field, suffix));

    public static DelegateFilterBuilder EndsWith(this Url value, string suffix)
    => new(field => new EndsWithFilter(field, suffix));

    public static DelegateFilterBuilder EndsWith(this ContentReference value, string suffix)
    => new(field => new EndsWithFilter(field, suffix));

    public static DelegateFilterBuilder EndsWith(this LinkItem value, string suffix)
    => new(field => new EndsWithFilter(field, suffix));

    public static DelegateFilterBuilder EndsWith(this ContentArea value, string suffix)
    => new(field => new EndsWithFilter(field, suffix));

    public static DelegateFilterBuilder EndsWith(this ContentAreaItem value, string suffix)
    => new(field => new EndsWithFilter(field, suffix));

    /// <summary>
    /// T is inferred from the static type of the property written in the expression, for example
    /// ContentArea for x.MainArea.Exists(); the class constraint keeps value types on their own
    /// Exists overloads.
    /// </summary>
    public static DelegateFilterBuilder Exists<T>(this T value, bool exists = true)
    where T : class
    => new(field => new FieldFilters.NullFilter(field, isNull: !exists))
    {
        // Supplies the field path for this builder from the property expression, which is where
        // the extra checks below are applied.
        FieldNameMethod = expression =>
        {
            // When GetMemberExpression returns null, the call fails with an ArgumentException that
            // names the expression parameter.
            var memberExpression = ExpressionHelper.GetMemberExpression(expression) ?? throw new ArgumentException("Expression must be a member access", nameof(expression));

            // A property whose type is BlockData or derives from it makes the Exists call fail
            // with InvalidBlockExistsException, carrying the member name and type, before any path
            // is built.
            if (typeof(BlockData).IsAssignableFrom(memberExpression.Type))
            {
                throw new InvalidBlockExistsException(memberExpression.Member.Name, memberExpression.Type);
            }

            // The path is built from typeof(T) together with the member expression, so the
            // receiver's static type takes part in resolving it.
            return ExpressionHelper.GetMemberPath(typeof(T), memberExpression);
        }
    };

    #endregion Object extensions
}
