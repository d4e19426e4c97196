/*
 * Builds filters on float fields: equality, ranges, membership, existence and factor scoring.
 * Every method discards its receiver and returns a DelegateFilterBuilder whose lambda creates the
 * filter from the field it is given. The comparison values stay float throughout, so callers
 * holding a double need an explicit cast, since C# has no implicit double-to-float conversion.
 */
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Dalnonix.Graph.Cms.Query.Abstractions;

namespace Dalnonix.Graph.Cms.Query.Filtering;

public static partial class Filters
{
    #region Float value extensions

    /// <summary>
    /// The float is kept at single precision; 0.1f widens to about 0.10000000149 as a double, so it
    /// can differ from a value computed in double.
    /// </summary>
    public static DelegateFilterBuilder Match(this float value, float valueToMatch)
    => new(field => new FieldFilters.EqualsFilter<float>(field, valueToMatch));

    public static DelegateFilterBuilder FilterEquals(this float value, float valueToMatch)
    => new(field => new FieldFilters.EqualsFilter<float>(field, valueToMatch));

    public static DelegateFilterBuilder FilterEquals(this float? value, float valueToMatch)
    => new(field => new FieldFilters.EqualsFilter<float>(field, valueToMatch));

    /// <summary>
    /// from and to are passed to RangeFilter&lt;float&gt;.Between exactly as given, for example
    /// InRange(1.5f, 2.5f).
    /// </summary>
    public static DelegateFilterBuilder InRange(this float value, float from, float to)
    => new(field => FieldFilters.RangeFilter<float>.Between(field, from, to));

    public static DelegateFilterBuilder GreaterThan(this float value, float greaterThanValue)
    => new(field => FieldFilters.RangeFilter<float>.GreaterThan(field, greaterThanValue));

    public static DelegateFilterBuilder GreaterThanOrEqual(this float value, float greaterThanOrEqualValue)
    => new(field => FieldFilters.RangeFilter<float>.GreaterThanOrEqual(field, greaterThanOrEqualValue));

    public static DelegateFilterBuilder LessThan(this float value, float lessThanValue)
    => new(field => FieldFilters.RangeFilter<float>.LessThan(field, lessThanValue));

    public static DelegateFilterBuilder LessThanOrEqual(this float value, float lessThanOrEqualValue)
    => new(field => FieldFilters.RangeFilter<float>.LessThanOrEqual(field, lessThanOrEqualValue));

    /// <summary>
    /// The higher priority picks this overload for a float[] or list argument, so the params
    /// overload's forwarding call reaches here instead of looping back to itself.
    /// </summary>
    [OverloadResolutionPriority(10)]
    public static DelegateFilterBuilder In(this float value, IEnumerable<float> values)
    => new(field => new FieldFilters.InFilter<float>(field, values));

    /// <summary>
    /// In(1f, 2f, 3f) collects the values into a float[], which converts to
    /// IEnumerable&lt;float&gt; and reaches InFilter as is.
    /// </summary>
    public static DelegateFilterBuilder In(this float value, params float[] values)
    => In(value, values); // delegate to enumerable overload

    public static DelegateFilterBuilder Exists(this float value, bool exists = true)
    => new(field => new FieldFilters.NullFilter(field, isNull: !exists));

    public static DelegateFilterBuilder Exists(this float? value, bool exists = true)
    => new(field => new FieldFilters.NullFilter(field, isNull: !exists));

    #endregion Float value extensions

    #region FactorExpression

    /// <summary>
    /// Influences scoring by the field's value using the given factor options.
    /// </summary>
    public static DelegateFilterBuilder Factor(this float value, FactorOptions options)
    => new(field => new FieldFilters.FactorFilter(field, options));

    /// <summary>
    /// Builds the same FactorFilter for a float? property.
    /// </summary>
    public static DelegateFilterBuilder Factor(this float? value, FactorOptions options)
    => new(field => new FieldFilters.FactorFilter(field, options));

    #endregion FactorExpression
}
