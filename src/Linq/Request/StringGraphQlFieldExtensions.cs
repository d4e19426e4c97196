/*
 * Gives fields of type GraphQlField<string> a set of text-matching markers written as extension
 * methods. A call such as field.Contains("x") inside a filter lambda is recorded in an expression
 * tree as a static method-call node on this class. Each body throws, so the methods act only as
 * markers. EditorBrowsable(Never) hides them from IntelliSense, but they still compile when typed.
 */
using System.ComponentModel;
namespace Dalnonix.Graph.Cms.Query.Linq.Request;

/// <summary>
/// Extension methods for string GraphQL fields to enable string-specific operations in queries.
/// These methods are only used in expression parsing and must throw NotSupportedException when called directly.
/// </summary>
public static class StringGraphQlFieldExtensions
{
    /// <summary>
    /// Checks if the string field contains the specified value.
    /// Equivalent to GraphQL filter: <code>contains: "value"</code>
    /// </summary>
    /// <param name="field">The GraphQL string field</param>
    /// <param name="value">The value to search for</param>
    /// <returns>Never returns - throws NotSupportedException</returns>
    /// <exception cref="NotSupportedException">Always thrown - only for expression parsing</exception>
    /// <example>
    /// <code>
    /// query.Where(x => field.Contains("search term"))
    /// // Generates: { contains: "search term" }
    /// </code>
    /// </example>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static bool Contains(this GraphQlField<string> field, string value)
    {
        // Extension calls compile to static calls, so the field arrives as the first argument of
        // the call node rather than as its object. GraphQlField has no instance Contains, so this
        // extension always binds.
        throw new NotSupportedException("This method is only for use in LINQ expressions");
    }

    /// <summary>
    /// Checks if the string field starts with the specified value.
    /// Equivalent to GraphQL filter: <code>startsWith: "value"</code>
    /// </summary>
    /// <param name="field">The GraphQL string field</param>
    /// <param name="value">The prefix to check for</param>
    /// <returns>Never returns - throws NotSupportedException</returns>
    /// <exception cref="NotSupportedException">Always thrown - only for expression parsing</exception>
    /// <example>
    /// <code>
    /// query.Where(x => field.StartsWith("prefix"))
    /// // Generates: { startsWith: "prefix" }
    /// </code>
    /// </example>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static bool StartsWith(this GraphQlField<string> field, string value)
    {
        // The body throws before either argument is used, so a null prefix is not checked here.
        throw new NotSupportedException("This method is only for use in LINQ expressions");
    }

    /// <summary>
    /// Checks if the string field ends with the specified value.
    /// Equivalent to GraphQL filter: <code>endsWith: "value"</code>
    /// </summary>
    /// <param name="field">The GraphQL string field</param>
    /// <param name="value">The suffix to check for</param>
    /// <returns>Never returns - throws NotSupportedException</returns>
    /// <exception cref="NotSupportedException">Always thrown - only for expression parsing</exception>
    /// <example>
    /// <code>
    /// query.Where(x => field.EndsWith("suffix"))
    /// // Generates: { endsWith: "suffix" }
    /// </code>
    /// </example>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static bool EndsWith(this GraphQlField<string> field, string value)
    {
        // Suffix marker; it has the same shape as StartsWith, with the field as the first argument
        // and the text as the second.
        throw new NotSupportedException("This method is only for use in LINQ expressions");
    }

    /// <summary>
    /// Performs a full-text match on the string field.
    /// Equivalent to GraphQL filter: <code>match: "value"</code>
    /// </summary>
    /// <param name="field">The GraphQL string field</param>
    /// <param name="value">The value to match</param>
    /// <returns>Never returns - throws NotSupportedException</returns>
    /// <exception cref="NotSupportedException">Always thrown - only for expression parsing</exception>
    /// <example>
    /// <code>
    /// query.Where(x => field.Match("search query"))
    /// // Generates: { match: "search query" }
    /// </code>
    /// </example>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static bool Match(this GraphQlField<string> field, string value)
    {
        // string itself has no Match method, so this marker is available only on
        // GraphQlField<string>. It will not compile on a plain string property.
        throw new NotSupportedException("This method is only for use in LINQ expressions");
    }

    /// <summary>
    /// Performs an explicit equals comparison on the string field.
    /// Equivalent to GraphQL filter: <code>eq: "value"</code>
    /// </summary>
    /// <param name="field">The GraphQL string field</param>
    /// <param name="value">The value to compare against</param>
    /// <returns>Never returns - throws NotSupportedException</returns>
    /// <exception cref="NotSupportedException">Always thrown - only for expression parsing</exception>
    /// <example>
    /// <code>
    /// query.Where(x => field.FilterEquals("exact value"))
    /// // Generates: { eq: "exact value" }
    /// </code>
    /// </example>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static bool FilterEquals(this GraphQlField<string> field, string value)
    {
        // Named FilterEquals because an extension called Equals would never bind: field.Equals(x)
        // resolves to the instance override of object.Equals, which throws with a different
        // message.
        throw new NotSupportedException("This method is only for use in LINQ expressions");
    }

    /// <summary>
    /// Performs a wildcard matching on the string field.
    /// Equivalent to GraphQL filter: <code>like: "pattern"</code>
    /// </summary>
    /// <param name="field">The GraphQL string field</param>
    /// <param name="pattern">The pattern to match. Use '*' for wildcards.</param>
    /// <returns>Never returns - throws NotSupportedException</returns>
    /// <exception cref="NotSupportedException">Always thrown - only for expression parsing</exception>
    /// <example>
    /// <code>
    /// query.Where(x => field.Like("sometext*"))
    /// // Generates: { like: "sometext*" }
    /// </code>
    /// </example>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static bool Like(this GraphQlField<string> field, string pattern)
    {
        // The '*' wildcard travels as part of the string; nothing here validates or escapes the
        // pattern.
        throw new NotSupportedException("This method is only for use in LINQ expressions");
    }

    /// <summary>
    /// Checks if the string field value is in the provided collection.
    /// Equivalent to GraphQL filter: <code>in: ["value1", "value2"]</code>
    /// </summary>
    /// <param name="field">The GraphQL string field</param>
    /// <param name="values">The collection of values to check against</param>
    /// <returns>Never returns - throws NotSupportedException</returns>
    /// <exception cref="NotSupportedException">Always thrown - only for expression parsing</exception>
    /// <example>
    /// <code>
    /// var allowedStatuses = new[] { "Draft", "Published", "Archived" };
    /// query.Where(x => field.In(allowedStatuses))
    /// // Generates: { in: ["Draft", "Published", "Archived"] }
    /// </code>
    /// </example>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static bool In(this GraphQlField<string> field, IEnumerable<string> values)
    {
        // A string[] argument binds to the params overload below in its normal form, because the
        // identity conversion beats the conversion to IEnumerable<string>. This overload is chosen
        // only for other sequences such as List<string>, so both overloads can appear in trees
        // built from similar-looking calls.
        throw new NotSupportedException("This method is only for use in LINQ expressions");
    }

    /// <summary>
    /// Checks if the string field value is in the provided values.
    /// Equivalent to GraphQL filter: <code>in: ["value1", "value2"]</code>
    /// </summary>
    /// <param name="field">The GraphQL string field</param>
    /// <param name="values">The values to check against</param>
    /// <returns>Never returns - throws NotSupportedException</returns>
    /// <exception cref="NotSupportedException">Always thrown - only for expression parsing</exception>
    /// <example>
    /// <code>
    /// query.Where(x => field.In("Draft", "Published", "Archived"))
    /// // Generates: { in: ["Draft", "Published", "Archived"] }
    /// </code>
    /// </example>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static bool In(this GraphQlField<string> field, params string[] values)
    {
        // In an expression tree, values written separately appear as a NewArrayInit node, while a
        // passed array appears directly. field.In() with no values yields an empty array.
        throw new NotSupportedException("This method is only for use in LINQ expressions");
    }
}
