/*
 * Builds filters on double fields for equality, ranges, membership, existence and score factors.
 * No method reads its receiver; each captures its arguments in a lambda that builds the filter
 * once it is handed the field. Nullable receivers share the non-nullable filters. The params In
 * relies on the priority-marked enumerable In to avoid calling itself.
 */
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Dalnonix.Graph.Cms.Query.Abstractions;

namespace Dalnonix.Graph.Cms.Query.Filtering;

public static partial class Filters
{
    #region Double value extensions

    /// <summary>
    /// valueToMatch is stored as the exact double given, so binary rounding carries into the
    /// filter; 0.1 + 0.2 produces 0.30000000000000004, which is not equal to the literal 0.3.
    /// </summary>
    public static DelegateFilterBuilder Match(this double value, double valueToMatch)
    => new(field => new FieldFilters.EqualsFilter<double>(field, valueToMatch));

    public static DelegateFilterBuilder FilterEquals(this double value, double valueToMatch)
    => new(field => new FieldFilters.EqualsFilter<double>(field, valueToMatch));

    public static DelegateFilterBuilder FilterEquals(this double? value, double valueToMatch)
    => new(field => new FieldFilters.EqualsFilter<double>(field, valueToMatch));

    /// <summary>
    /// from and to go to RangeFilter&lt;double&gt;.Between in the order given, with no swap or
    /// validation here.
    /// </summary>
    public static DelegateFilterBuilder InRange(this double value, double from, double to)
    => new(field => FieldFilters.RangeFilter<double>.Between(field, from, to));

    public static DelegateFilterBuilder GreaterThan(this double value, double greaterThanValue)
    => new(field => FieldFilters.RangeFilter<double>.GreaterThan(field, greaterThanValue));

    public static DelegateFilterBuilder GreaterThanOrEqual(this double value, double greaterThanOrEqualValue)
    => new(field => FieldFilters.RangeFilter<double>.GreaterThanOrEqual(field, greaterThanOrEqualValue));

    public static DelegateFilterBuilder LessThan(this double value, double lessThanValue)
    => new(field => FieldFilters.RangeFilter<double>.LessThan(field, lessThanValue));

    public static DelegateFilterBuilder LessThanOrEqual(this double value, double lessThanOrEqualValue)
    => new(field => FieldFilters.RangeFilter<double>.LessThanOrEqual(field, lessThanOrEqualValue));

    /// <summary>
    /// Priority 10 lets a double[] or other sequence bind to this overload rather than the params
    /// one, which is what stops the params overload from recursing.
    /// </summary>
    [OverloadResolutionPriority(10)]
    public static DelegateFilterBuilder In(this double value, IEnumerable<double> values)
    => new(field => new FieldFilters.InFilter<double>(field, values));

    /// <summary>
    /// In(1.0, 2.5) becomes a double[] of two values that converts to IEnumerable&lt;double&gt; and
    /// is passed on as is.
    /// </summary>
    public static DelegateFilterBuilder In(this double value, params double[] values)
    => In(value, values); // delegate to enumerable overload

    public static DelegateFilterBuilder Exists(this double value, bool exists = true)
    => new(field => new FieldFilters.NullFilter(field, isNull: !exists));

    public static DelegateFilterBuilder Exists(this double? value, bool exists = true)
    => new(field => new FieldFilters.NullFilter(field, isNull: !exists));

    #endregion Double value extensions

    #region FactorExpression

    /// <summary>
    /// Influences scoring by the field's value using the given factor options.
    /// </summary>
    public static DelegateFilterBuilder Factor(this double value, FactorOptions options)
    => new(field => new FieldFilters.FactorFilter(field, options));

    /// <summary>
    /// Same factor scoring for a double? property; options is captured and given to FactorFilter
    /// unchanged.
    /// </summary>
    public static DelegateFilterBuilder Factor(this double? value, FactorOptions options)
    => new(field => new FieldFilters.FactorFilter(field, options));

    #endregion FactorExpression
}
