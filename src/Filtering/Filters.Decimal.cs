/*
 * Builds filters on decimal fields for equality, ranges, set membership, existence and score
 * factors. Each one is a DelegateFilterBuilder whose lambda receives the field and never reads the
 * receiver. The params form of In forwards to the enumerable form. That form carries a higher
 * overload priority, so the forwarding call lands on it instead of on itself.
 */
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Dalnonix.Graph.Cms.Query.Abstractions;

namespace Dalnonix.Graph.Cms.Query.Filtering;

public static partial class Filters
{
    #region Decimal value extensions

    public static DelegateFilterBuilder Match(this decimal value, decimal valueToMatch)
    => new(field => new FieldFilters.EqualsFilter<decimal>(field, valueToMatch));

    public static DelegateFilterBuilder FilterEquals(this decimal value, decimal valueToMatch)
    => new(field => new FieldFilters.EqualsFilter<decimal>(field, valueToMatch));

    public static DelegateFilterBuilder FilterEquals(this decimal? value, decimal valueToMatch)
    => new(field => new FieldFilters.EqualsFilter<decimal>(field, valueToMatch));

    public static DelegateFilterBuilder InRange(this decimal value, decimal from, decimal to)
    => new(field => FieldFilters.RangeFilter<decimal>.Between(field, from, to));

    public static DelegateFilterBuilder GreaterThan(this decimal value, decimal greaterThanValue)
    => new(field => FieldFilters.RangeFilter<decimal>.GreaterThan(field, greaterThanValue));

    public static DelegateFilterBuilder LessThan(this decimal value, decimal lessThanValue)
    => new(field => FieldFilters.RangeFilter<decimal>.LessThan(field, lessThanValue));

    /// <summary>
    /// Priority 10 makes any argument that fits both In overloads, such as a decimal[], bind here.
    /// Without it, the params overload's own call In(value, values) would resolve to itself and
    /// recurse without end.
    /// </summary>
    [OverloadResolutionPriority(10)]
    public static DelegateFilterBuilder In(this decimal value, IEnumerable<decimal> values)
    => new(field => new FieldFilters.InFilter<decimal>(field, values));

    /// <summary>
    /// In(1.5m, 2.5m) arrives as a decimal[] of two items, which converts to
    /// IEnumerable&lt;decimal&gt; and reaches InFilter unchanged. In() with no arguments still
    /// builds an InFilter, with an empty set.
    /// </summary>
    public static DelegateFilterBuilder In(this decimal value, params decimal[] values)
    => In(value, values); // delegate to enumerable overload

    public static DelegateFilterBuilder Exists(this decimal value, bool exists = true)
    => new(field => new FieldFilters.NullFilter(field, isNull: !exists));

    public static DelegateFilterBuilder Exists(this decimal? value, bool exists = true)
    => new(field => new FieldFilters.NullFilter(field, isNull: !exists));

    #endregion Decimal value extensions

    #region FactorExpression

    /// <summary>
    /// Influences scoring by the field's value using the given factor options.
    /// </summary>
    public static DelegateFilterBuilder Factor(this decimal value, FactorOptions options)
    => new(field => new FieldFilters.FactorFilter(field, options));

    /// <summary>
    /// Builds the same FactorFilter for a decimal? property; options passes through untouched.
    /// </summary>
    public static DelegateFilterBuilder Factor(this decimal? value, FactorOptions options)
    => new(field => new FieldFilters.FactorFilter(field, options));

    #endregion FactorExpression
}
