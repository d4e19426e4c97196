/*
 * Builds filters on int fields for equality, ranges, membership, existence and factor scoring. The
 * receiver is never read; each method only captures its arguments in a lambda that builds the
 * filter from the field supplied to the returned DelegateFilterBuilder. Nullable overloads build
 * the same filters with non-nullable values.
 */
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Dalnonix.Graph.Cms.Query.Abstractions;

namespace Dalnonix.Graph.Cms.Query.Filtering;

public static partial class Filters
{
    #region Integer value extensions

    public static DelegateFilterBuilder Match(this int value, int valueToMatch)
    => new(field => new FieldFilters.EqualsFilter<int>(field, valueToMatch));

    public static DelegateFilterBuilder FilterEquals(this int value, int valueToMatch)
    => new(field => new FieldFilters.EqualsFilter<int>(field, valueToMatch));

    public static DelegateFilterBuilder FilterEquals(this int? value, int valueToMatch)
    => new(field => new FieldFilters.EqualsFilter<int>(field, valueToMatch));

    /// <summary>
    /// Captures from and to and hands them to RangeFilter&lt;int&gt;.Between in that order;
    /// InRange(5, 1) is not reordered here.
    /// </summary>
    public static DelegateFilterBuilder InRange(this int value, int from, int to)
    => new(field => FieldFilters.RangeFilter<int>.Between(field, from, to));

    public static DelegateFilterBuilder GreaterThan(this int value, int greaterThanValue)
    => new(field => FieldFilters.RangeFilter<int>.GreaterThan(field, greaterThanValue));

    public static DelegateFilterBuilder GreaterThanOrEqual(this int value, int greaterThanOrEqualValue)
    => new(field => FieldFilters.RangeFilter<int>.GreaterThanOrEqual(field, greaterThanOrEqualValue));

    public static DelegateFilterBuilder LessThan(this int value, int lessThanValue)
    => new(field => FieldFilters.RangeFilter<int>.LessThan(field, lessThanValue));

    public static DelegateFilterBuilder LessThanOrEqual(this int value, int lessThanOrEqualValue)
    => new(field => FieldFilters.RangeFilter<int>.LessThanOrEqual(field, lessThanOrEqualValue));

    /// <summary>
    /// Priority 10 sends any argument that fits both In overloads, including an int[], here;
    /// without it, the params overload's call In(value, values) would bind back to itself.
    /// </summary>
    [OverloadResolutionPriority(10)]
    public static DelegateFilterBuilder In(this int value, IEnumerable<int> values)
    => new(field => new FieldFilters.InFilter<int>(field, values));

    /// <summary>
    /// In(1, 2, 3) packs the values into an int[] { 1, 2, 3 }, which converts to
    /// IEnumerable&lt;int&gt; and is forwarded unchanged.
    /// </summary>
    public static DelegateFilterBuilder In(this int value, params int[] values)
    => In(value, values); // delegate to enumerable overload

    public static DelegateFilterBuilder Exists(this int value, bool exists = true)
    => new(field => new FieldFilters.NullFilter(field, isNull: !exists));

    public static DelegateFilterBuilder Exists(this int? value, bool exists = true)
    => new(field => new FieldFilters.NullFilter(field, isNull: !exists));

    #endregion Integer value extensions

    #region FactorExpression

    /// <summary>
    /// Influences scoring by the field's value using the given factor options.
    /// </summary>
    public static DelegateFilterBuilder Factor(this int value, FactorOptions options)
    => new(field => new FieldFilters.FactorFilter(field, options));

    /// <summary>
    /// Same factor scoring for an int? property; options reaches FactorFilter as given.
    /// </summary>
    public static DelegateFilterBuilder Factor(this int? value, FactorOptions options)
    => new(field => new FieldFilters.FactorFilter(field, options));

    #endregion FactorExpression
}
