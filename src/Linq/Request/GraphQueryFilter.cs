/*
 * Declares scoring and synonym markers for filter lambdas. Boost and Synonym wrap a boolean
 * condition, while Decay and Factor take either a plain date or number or a GraphQlField of the
 * matching type; the GraphQlField forms are documented for select expressions. Every marker throws
 * when run, and inside an expression tree each becomes a method-call node. The internal Is*Method
 * checks recognise such a node by declaring type and method name alone. As a result, one check
 * covers every overload of that name, and the options or slot objects travel as argument nodes.
 */
using System.ComponentModel;
using System.Reflection;
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions;

namespace Dalnonix.Graph.Cms.Query.Linq.Request;

/// <summary>
/// Provides LINQ-compatible methods for expressing boost, decay, factor and synonym functions in GraphQL queries.
/// These methods are only used in expression parsing and should not be called directly at runtime.
/// </summary>
public static class GraphQueryFilter
{
    /// <summary>
    /// Applies a boost value to a condition in LINQ queries.
    /// This method is only used in expression parsing and should not be called directly.
    /// </summary>
    /// <param name="condition">The GraphQL field condition to evaluate.</param>
    /// <param name="boost">The integer boost value to apply to the condition.</param>
    /// <note>This method is only for use in LINQ expressions and should not be called directly.</note>
    /// <exception cref="NotSupportedException">Always thrown when this method is called directly</exception>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static bool Boost(bool condition, int boost)
    {
        // Arguments are evaluated before a call, so calling Boost(field == "a", 2) directly throws
        // from the GraphQlField operator before this line is reached. In a tree, the condition
        // stays a nested node.
        throw new NotSupportedException("This operator is only for use in LINQ expressions");
    }

    /// <summary>
    /// Checks if the method represents the Boost function from GraphQueryFilter.
    /// </summary>
    internal static bool IsBoostMethod(MethodInfo method)
    {
        // Checks DeclaringType and Name only. nameof keeps the string in step if Boost is renamed,
        // and a Boost method declared on another type never matches.
        return method.DeclaringType == typeof(GraphQueryFilter) && method.Name == nameof(Boost);
    }

    /// <summary>
    /// Represents a decay function for DateTime fields in LINQ queries.
    /// This method is only used in expression parsing and should not be called directly.
    /// </summary>
    /// <param name="field">The DateTime field to evaluate the decay function against.</param>
    /// <param name="options">Decay configurations such as origin (base date/time), scale, and decay factors.</param>
    /// <note>This method is only for use in LINQ expressions and should not be called directly.</note>
    /// <exception cref="NotSupportedException">Always thrown when this method is called directly</exception>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static bool Decay(DateTime field, DecayOptions options)
    {
        // A DateTime argument binds here rather than to the DateTime? overload, because the
        // identity conversion is better than the nullable one. The nullable overload is chosen
        // only for DateTime? arguments.
        throw new NotSupportedException("This operator is only for use in LINQ expressions");
    }

    /// <summary>
    /// Represents a decay function for nullable DateTime fields in LINQ queries.
    /// This method is only used in expression parsing and should not be called directly.
    /// </summary>
    /// <param name="field">The nullable DateTime field to evaluate the decay function against.</param>
    /// <param name="options">Decay configurations such as origin (base date/time), scale, and decay factors.</param>
    /// <note>This method is only for use in LINQ expressions and should not be called directly.</note>
    /// <exception cref="NotSupportedException">Always thrown when this method is called directly</exception>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static bool Decay(DateTime? field, DecayOptions options)
    {
        // The field argument is never read, so a null value makes no difference to the exception
        // thrown on a direct call.
        throw new NotSupportedException("This operator is only for use in LINQ expressions");
    }

    /// <summary>
    /// Checks if the method represents the Decay function from GraphQueryFilter.
    /// </summary>
    internal static bool IsDecayMethod(MethodInfo method)
    {
        // Also true for the GraphQlField<DateTime> and GraphQlField<DateTime?> overloads further
        // down. Code acting on a match must look at parameter or argument types to tell a plain
        // date from a field reference.
        return method.DeclaringType == typeof(GraphQueryFilter) && method.Name == nameof(Decay);
    }

    /// <summary>
    /// Represents a factor function for integer fields in LINQ queries.
    /// This method is only used in expression parsing and should not be called directly.
    /// </summary>
    /// <param name="field">The integer field to apply the factor to.</param>
    /// <param name="options">Factor configurations such as value, modifier, and missing behavior.</param>
    /// <note>This method is only for use in LINQ expressions and should not be called directly.</note>
    /// <exception cref="NotSupportedException">Always thrown when this method is called directly</exception>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static bool Factor(int field, FactorOptions options)
    {
        // Overload resolution picks the closest numeric type. An int argument binds here, and a
        // short or byte argument also lands here, because int is the best target among int, float,
        // double and decimal.
        throw new NotSupportedException("This operator is only for use in LINQ expressions");
    }

    /// <summary>
    /// Represents a factor function for nullable integer fields in LINQ queries.
    /// This method is only used in expression parsing and should not be called directly.
    /// </summary>
    /// <param name="field">The nullable integer field to apply the factor to.</param>
    /// <param name="options">Factor configurations such as value, modifier, and missing behavior.</param>
    /// <note>This method is only for use in LINQ expressions and should not be called directly.</note>
    /// <exception cref="NotSupportedException">Always thrown when this method is called directly</exception>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static bool Factor(int? field, FactorOptions options)
    {
        // An int? argument could also convert to float?, double? or decimal?, but the identity
        // match makes this the chosen overload.
        throw new NotSupportedException("This operator is only for use in LINQ expressions");
    }

    /// <summary>
    /// Represents a factor function for float fields in LINQ queries.
    /// This method is only used in expression parsing and should not be called directly.
    /// </summary>
    /// <param name="field">The float field to apply the factor to.</param>
    /// <param name="options">Factor configurations such as value, modifier, and missing behavior.</param>
    /// <note>This method is only for use in LINQ expressions and should not be called directly.</note>
    /// <exception cref="NotSupportedException">Always thrown when this method is called directly</exception>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static bool Factor(float field, FactorOptions options)
    {
        // A float argument binds here rather than to the double overload, because float converts
        // implicitly to double but not back.
        throw new NotSupportedException("This operator is only for use in LINQ expressions");
    }

    /// <summary>
    /// Represents a factor function for nullable float fields in LINQ queries.
    /// This method is only used in expression parsing and should not be called directly.
    /// </summary>
    /// <param name="field">The nullable float field to apply the factor to.</param>
    /// <param name="options">Factor configurations such as value, modifier, and missing behavior.</param>
    /// <note>This method is only for use in LINQ expressions and should not be called directly.</note>
    /// <exception cref="NotSupportedException">Always thrown when this method is called directly</exception>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static bool Factor(float? field, FactorOptions options)
    {
        // Receives float? arguments; a non-nullable float prefers the overload above.
        throw new NotSupportedException("This operator is only for use in LINQ expressions");
    }

    /// <summary>
    /// Represents a factor function for double fields in LINQ queries.
    /// This method is only used in expression parsing and should not be called directly.
    /// </summary>
    /// <param name="field">The double field to apply the factor to.</param>
    /// <param name="options">Factor configurations such as value, modifier, and missing behavior.</param>
    /// <note>This method is only for use in LINQ expressions and should not be called directly.</note>
    /// <exception cref="NotSupportedException">Always thrown when this method is called directly</exception>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static bool Factor(double field, FactorOptions options)
    {
        // double has no implicit conversion to float or decimal, so a double argument can reach
        // only this overload or its nullable form, and the identity match picks this one.
        throw new NotSupportedException("This operator is only for use in LINQ expressions");
    }

    /// <summary>
    /// Represents a factor function for nullable double fields in LINQ queries.
    /// This method is only used in expression parsing and should not be called directly.
    /// </summary>
    /// <param name="field">The nullable double field to apply the factor to.</param>
    /// <param name="options">Factor configurations such as value, modifier, and missing behavior.</param>
    /// <note>This method is only for use in LINQ expressions and should not be called directly.</note>
    /// <exception cref="NotSupportedException">Always thrown when this method is called directly</exception>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static bool Factor(double? field, FactorOptions options)
    {
        // Receives double? arguments; a float? argument prefers its own overload.
        throw new NotSupportedException("This operator is only for use in LINQ expressions");
    }

    /// <summary>
    /// Represents a factor function for decimal fields in LINQ queries.
    /// This method is only used in expression parsing and should not be called directly.
    /// </summary>
    /// <param name="field">The decimal field to apply the factor to.</param>
    /// <param name="options">Factor configurations such as value, modifier, and missing behavior.</param>
    /// <note>This method is only for use in LINQ expressions and should not be called directly.</note>
    /// <exception cref="NotSupportedException">Always thrown when this method is called directly</exception>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static bool Factor(decimal field, FactorOptions options)
    {
        // float and double have no implicit conversion to decimal, so a double argument never
        // binds here; mixing them needs an explicit cast in the lambda.
        throw new NotSupportedException("This operator is only for use in LINQ expressions");
    }

    /// <summary>
    /// Represents a factor function for nullable decimal fields in LINQ queries.
    /// This method is only used in expression parsing and should not be called directly.
    /// </summary>
    /// <param name="field">The nullable decimal field to apply the factor to.</param>
    /// <param name="options">Factor configurations such as value, modifier, and missing behavior.</param>
    /// <note>This method is only for use in LINQ expressions and should not be called directly.</note>
    /// <exception cref="NotSupportedException">Always thrown when this method is called directly</exception>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static bool Factor(decimal? field, FactorOptions options)
    {
        // Receives decimal? arguments; an int? argument prefers the int? overload even though it
        // could convert to decimal?.
        throw new NotSupportedException("This operator is only for use in LINQ expressions");
    }

    /// <summary>
    /// Checks if the method represents the Factor function from GraphQueryFilter.
    /// </summary>
    internal static bool IsFactorMethod(MethodInfo method)
    {
        // Matches all sixteen Factor overloads, the eight value forms and the eight GraphQlField
        // forms, so the argument type must be inspected to know which form was written.
        return method.DeclaringType == typeof(GraphQueryFilter) && method.Name == nameof(Factor);
    }

    /// <summary>
    /// Represents a synonym function for string fields in LINQ queries.
    /// This method is only used in expression parsing and should not be called directly.
    /// </summary>
    /// <param name="condition">The boolean condition to evaluate the synonym against.</param>
    /// <param name="slots">The synonym slots to expand.</param>
    /// <note>This method is only for use in LINQ expressions and should not be called directly.</note>
    /// <exception cref="NotSupportedException">Always thrown when this method is called directly</exception>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static bool Synonym(bool condition, params SynonymSlot[] slots)
    {
        // slots is params, so Synonym(cond) compiles with an empty array, and Synonym(cond, a, b)
        // appears in a tree as a NewArrayInit node holding both slots. On a direct call the
        // condition is evaluated first, as with Boost.
        throw new NotSupportedException("This operator is only for use in LINQ expressions");
    }

    /// <summary>
    /// Checks if the method represents the Synonym function from GraphQueryFilter.
    /// </summary>
    internal static bool IsSynonymMethod(MethodInfo method)
    {
        // Matches by name alone, so any Synonym overload added to this class would be matched
        // without changing this check.
        return method.DeclaringType == typeof(GraphQueryFilter) && method.Name == nameof(Synonym);
    }

    /// <summary>
    /// Represents a decay function for GraphQlField&lt;DateTime&gt; fields in LINQ queries.
    /// Used directly in SELECT expressions to apply decay functions to DateTime fields.
    /// </summary>
    /// <param name="field">The DateTime field to evaluate the decay function against.</param>
    /// <param name="options">Decay configurations such as origin (base date/time), scale, and decay factors.</param>
    /// <note>This method is only for use in LINQ expressions and should not be called directly.</note>
    /// <exception cref="NotSupportedException">Always thrown when this method is called directly</exception>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static bool Decay(GraphQlField<DateTime> field, DecayOptions options)
    {
        // A GraphQlField<DateTime> argument binds only here, because generic classes are invariant
        // and GraphQlField defines no conversions. For the same reason, a GraphQlField<DateTime?>
        // cannot use this overload.
        throw new NotSupportedException("This operator is only for use in LINQ expressions");
    }

    /// <summary>
    /// Represents a decay function for GraphQlField&lt;DateTime?&gt; fields in LINQ queries.
    /// Used directly in SELECT expressions to apply decay functions to nullable DateTime fields.
    /// </summary>
    /// <param name="field">The nullable DateTime field to evaluate the decay function against.</param>
    /// <param name="options">Decay configurations such as origin (base date/time), scale, and decay factors.</param>
    /// <note>This method is only for use in LINQ expressions and should not be called directly.</note>
    /// <exception cref="NotSupportedException">Always thrown when this method is called directly</exception>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static bool Decay(GraphQlField<DateTime?> field, DecayOptions options)
    {
        // The only Decay overload that accepts GraphQlField<DateTime?>; a plain DateTime? value
        // goes to the nullable value overload instead.
        throw new NotSupportedException("This operator is only for use in LINQ expressions");
    }

    /// <summary>
    /// Represents a factor function for GraphQlField&lt;int&gt; fields in LINQ queries.
    /// Used directly in SELECT expressions to apply factor functions to integer fields.
    /// </summary>
    /// <param name="field">The integer field to apply the factor to.</param>
    /// <param name="options">Factor configurations such as value, modifier, and missing behavior.</param>
    /// <note>This method is only for use in LINQ expressions and should not be called directly.</note>
    /// <exception cref="NotSupportedException">Always thrown when this method is called directly</exception>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static bool Factor(GraphQlField<int> field, FactorOptions options)
    {
        // T must match exactly: a GraphQlField<long> or GraphQlField<short> matches no Factor
        // overload and fails to compile, unlike plain values, which widen.
        throw new NotSupportedException("This operator is only for use in LINQ expressions");
    }

    /// <summary>
    /// Represents a factor function for GraphQlField&lt;int?&gt; fields in LINQ queries.
    /// Used directly in SELECT expressions to apply factor functions to nullable integer fields.
    /// </summary>
    /// <param name="field">The nullable integer field to apply the factor to.</param>
    /// <param name="options">Factor configurations such as value, modifier, and missing behavior.</param>
    /// <note>This method is only for use in LINQ expressions and should not be called directly.</note>
    /// <exception cref="NotSupportedException">Always thrown when this method is called directly</exception>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static bool Factor(GraphQlField<int?> field, FactorOptions options)
    {
        // Accepts only GraphQlField<int?>; a GraphQlField<int> cannot convert to it and binds to
        // the overload above.
        throw new NotSupportedException("This operator is only for use in LINQ expressions");
    }

    /// <summary>
    /// Represents a factor function for GraphQlField&lt;float&gt; fields in LINQ queries.
    /// Used directly in SELECT expressions to apply factor functions to float fields.
    /// </summary>
    /// <param name="field">The float field to apply the factor to.</param>
    /// <param name="options">Factor configurations such as value, modifier, and missing behavior.</param>
    /// <note>This method is only for use in LINQ expressions and should not be called directly.</note>
    /// <exception cref="NotSupportedException">Always thrown when this method is called directly</exception>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static bool Factor(GraphQlField<float> field, FactorOptions options)
    {
        // GraphQlField<float> binds only here; the field does not widen to GraphQlField<double>.
        throw new NotSupportedException("This operator is only for use in LINQ expressions");
    }

    /// <summary>
    /// Represents a factor function for GraphQlField&lt;float?&gt; fields in LINQ queries.
    /// Used directly in SELECT expressions to apply factor functions to nullable float fields.
    /// </summary>
    /// <param name="field">The nullable float field to apply the factor to.</param>
    /// <param name="options">Factor configurations such as value, modifier, and missing behavior.</param>
    /// <note>This method is only for use in LINQ expressions and should not be called directly.</note>
    /// <exception cref="NotSupportedException">Always thrown when this method is called directly</exception>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static bool Factor(GraphQlField<float?> field, FactorOptions options)
    {
        // Accepts only GraphQlField<float?>, with the same exact-type rule.
        throw new NotSupportedException("This operator is only for use in LINQ expressions");
    }

    /// <summary>
    /// Represents a factor function for GraphQlField&lt;double&gt; fields in LINQ queries.
    /// Used directly in SELECT expressions to apply factor functions to double fields.
    /// </summary>
    /// <param name="field">The double field to apply the factor to.</param>
    /// <param name="options">Factor configurations such as value, modifier, and missing behavior.</param>
    /// <note>This method is only for use in LINQ expressions and should not be called directly.</note>
    /// <exception cref="NotSupportedException">Always thrown when this method is called directly</exception>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static bool Factor(GraphQlField<double> field, FactorOptions options)
    {
        // GraphQlField<double> binds only here.
        throw new NotSupportedException("This operator is only for use in LINQ expressions");
    }

    /// <summary>
    /// Represents a factor function for GraphQlField&lt;double?&gt; fields in LINQ queries.
    /// Used directly in SELECT expressions to apply factor functions to nullable double fields.
    /// </summary>
    /// <param name="field">The nullable double field to apply the factor to.</param>
    /// <param name="options">Factor configurations such as value, modifier, and missing behavior.</param>
    /// <note>This method is only for use in LINQ expressions and should not be called directly.</note>
    /// <exception cref="NotSupportedException">Always thrown when this method is called directly</exception>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static bool Factor(GraphQlField<double?> field, FactorOptions options)
    {
        // Accepts only GraphQlField<double?>.
        throw new NotSupportedException("This operator is only for use in LINQ expressions");
    }

    /// <summary>
    /// Represents a factor function for GraphQlField&lt;decimal&gt; fields in LINQ queries.
    /// Used directly in SELECT expressions to apply factor functions to decimal fields.
    /// </summary>
    /// <param name="field">The decimal field to apply the factor to.</param>
    /// <param name="options">Factor configurations such as value, modifier, and missing behavior.</param>
    /// <note>This method is only for use in LINQ expressions and should not be called directly.</note>
    /// <exception cref="NotSupportedException">Always thrown when this method is called directly</exception>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static bool Factor(GraphQlField<decimal> field, FactorOptions options)
    {
        // GraphQlField<decimal> binds only here; decimal fields need no cast, unlike double values
        // passed to the decimal value overload.
        throw new NotSupportedException("This operator is only for use in LINQ expressions");
    }

    /// <summary>
    /// Represents a factor function for GraphQlField&lt;decimal?&gt; fields in LINQ queries.
    /// Used directly in SELECT expressions to apply factor functions to nullable decimal fields.
    /// </summary>
    /// <param name="field">The nullable decimal field to apply the factor to.</param>
    /// <param name="options">Factor configurations such as value, modifier, and missing behavior.</param>
    /// <note>This method is only for use in LINQ expressions and should not be called directly.</note>
    /// <exception cref="NotSupportedException">Always thrown when this method is called directly</exception>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static bool Factor(GraphQlField<decimal?> field, FactorOptions options)
    {
        // Last field form, for GraphQlField<decimal?>. IsFactorMethod matches it along with every
        // other Factor overload.
        throw new NotSupportedException("This operator is only for use in LINQ expressions");
    }
}
