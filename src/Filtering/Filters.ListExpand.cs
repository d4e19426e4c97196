/*
 * Builds CONTAINS ANY filters for list-valued properties whose elements are string, int, decimal,
 * double or float. Each element type has overloads for IList<T> and List<T> receivers, and all of
 * them build the same ContainsAnyFilter<T> from the field and the given values. The params forms
 * call AsEnumerable, so their forwarding call can only match the enumerable form.
 * IsContainsAnyMethod recognises any of these calls by reflection. It checks only the declaring
 * type and the method name, so every ContainsAny overload here matches, whatever its receiver or
 * argument types.
 */
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace Dalnonix.Graph.Cms.Query.Filtering;

/// <summary>
/// List-expand extension methods. <c>Where(x =&gt; x.Categories.ContainsAny(a, b, c))</c>
/// routes through <see cref="FieldFilters.ContainsAnyFilter{T}"/>.
/// </summary>
public static partial class Filters
{
    #region ContainsAny (list expand → CONTAINS ANY)

    /// <summary>
    /// Priority 10 makes a string[] or other sequence argument bind to this enumerable form rather
    /// than to the params form; for example, ContainsAny(tags) with tags as string[] lands here.
    /// </summary>
    [OverloadResolutionPriority(10)]
    public static DelegateFilterBuilder ContainsAny(this IList<string> value, IEnumerable<string> values)
    => new(field => new FieldFilters.ContainsAnyFilter<string>(field, values));

    /// <summary>
    /// AsEnumerable gives the argument the static type IEnumerable&lt;string&gt;, so only the
    /// enumerable overload fits and this method can't call itself. ContainsAny("a", "b") becomes a
    /// ContainsAnyFilter&lt;string&gt; over the two values.
    /// </summary>
    public static DelegateFilterBuilder ContainsAny(this IList<string> value, params string[] values)
    => ContainsAny(value, values.AsEnumerable());

    [OverloadResolutionPriority(10)]
    public static DelegateFilterBuilder ContainsAny(this IList<int> value, IEnumerable<int> values)
    => new(field => new FieldFilters.ContainsAnyFilter<int>(field, values));

    public static DelegateFilterBuilder ContainsAny(this IList<int> value, params int[] values)
    => ContainsAny(value, values.AsEnumerable());

    [OverloadResolutionPriority(10)]
    public static DelegateFilterBuilder ContainsAny(this IList<decimal> value, IEnumerable<decimal> values)
    => new(field => new FieldFilters.ContainsAnyFilter<decimal>(field, values));

    public static DelegateFilterBuilder ContainsAny(this IList<decimal> value, params decimal[] values)
    => ContainsAny(value, values.AsEnumerable());

    [OverloadResolutionPriority(10)]
    public static DelegateFilterBuilder ContainsAny(this IList<double> value, IEnumerable<double> values)
    => new(field => new FieldFilters.ContainsAnyFilter<double>(field, values));

    public static DelegateFilterBuilder ContainsAny(this IList<double> value, params double[] values)
    => ContainsAny(value, values.AsEnumerable());

    [OverloadResolutionPriority(10)]
    public static DelegateFilterBuilder ContainsAny(this IList<float> value, IEnumerable<float> values)
    => new(field => new FieldFilters.ContainsAnyFilter<float>(field, values));

    public static DelegateFilterBuilder ContainsAny(this IList<float> value, params float[] values)
    => ContainsAny(value, values.AsEnumerable());

    /// <summary>
    /// A List&lt;string&gt; property also fits the IList&lt;string&gt; overload, and both carry
    /// priority 10. C# picks this one because the identity conversion on the receiver is better
    /// than the conversion to IList&lt;string&gt;.
    /// </summary>
    [OverloadResolutionPriority(10)]
    public static DelegateFilterBuilder ContainsAny(this List<string> value, IEnumerable<string> values)
    => new(field => new FieldFilters.ContainsAnyFilter<string>(field, values));

    /// <summary>
    /// Forwards through AsEnumerable exactly like the IList&lt;string&gt; params form, and it ends
    /// in an identical ContainsAnyFilter&lt;string&gt;.
    /// </summary>
    public static DelegateFilterBuilder ContainsAny(this List<string> value, params string[] values)
    => ContainsAny(value, values.AsEnumerable());

    [OverloadResolutionPriority(10)]
    public static DelegateFilterBuilder ContainsAny(this List<int> value, IEnumerable<int> values)
    => new(field => new FieldFilters.ContainsAnyFilter<int>(field, values));

    public static DelegateFilterBuilder ContainsAny(this List<int> value, params int[] values)
    => ContainsAny(value, values.AsEnumerable());

    [OverloadResolutionPriority(10)]
    public static DelegateFilterBuilder ContainsAny(this List<decimal> value, IEnumerable<decimal> values)
    => new(field => new FieldFilters.ContainsAnyFilter<decimal>(field, values));

    public static DelegateFilterBuilder ContainsAny(this List<decimal> value, params decimal[] values)
    => ContainsAny(value, values.AsEnumerable());

    [OverloadResolutionPriority(10)]
    public static DelegateFilterBuilder ContainsAny(this List<double> value, IEnumerable<double> values)
    => new(field => new FieldFilters.ContainsAnyFilter<double>(field, values));

    public static DelegateFilterBuilder ContainsAny(this List<double> value, params double[] values)
    => ContainsAny(value, values.AsEnumerable());

    /// <summary>
    /// Same pattern for List&lt;float&gt;; the element values are passed through untouched, with no
    /// conversion to double.
    /// </summary>
    [OverloadResolutionPriority(10)]
    public static DelegateFilterBuilder ContainsAny(this List<float> value, IEnumerable<float> values)
    => new(field => new FieldFilters.ContainsAnyFilter<float>(field, values));

    public static DelegateFilterBuilder ContainsAny(this List<float> value, params float[] values)
    => ContainsAny(value, values.AsEnumerable());

    /// <summary>
    /// Returns true when the given method info refers to one of the
    /// <see cref="Filters.ContainsAny(IList{string}, IEnumerable{string})"/>-family overloads.
    /// </summary>
    internal static bool IsContainsAnyMethod(System.Reflection.MethodInfo method)
    => method.DeclaringType == typeof(Filters)
       && method.Name == nameof(Filters.ContainsAny);

    #endregion ContainsAny (list expand)
}
