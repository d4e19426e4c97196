/*
 * Builds filters on DateTime and DateTime? fields for equality, ranges, existence and date-decay
 * scoring. No method reads its receiver. Each one captures only its option arguments in a lambda,
 * and that lambda builds the filter from the field passed to the returned DelegateFilterBuilder.
 * The nullable overloads build exactly the same filters as the non-nullable ones. Their compared
 * values stay non-nullable DateTime, so a null can't be matched or used as a bound here; only
 * Exists tests for absence.
 */
using System.Linq.Expressions;
using Dalnonix.Graph.Cms.Query.Abstractions;

namespace Dalnonix.Graph.Cms.Query.Filtering;

public static partial class Filters
{
    #region DateTime value extensions

    public static DelegateFilterBuilder Match(this DateTime value, DateTime valueToMatch)
    => new(field => new FieldFilters.EqualsFilter<DateTime>(field, valueToMatch));

    public static DelegateFilterBuilder FilterEquals(this DateTime value, DateTime valueToMatch)
    => new(field => new FieldFilters.EqualsFilter<DateTime>(field, valueToMatch));

    /// <summary>
    /// from and to are captured in that order and passed unchanged to RangeFilter.Between, so
    /// nothing here reorders or checks them when from is later than to.
    /// </summary>
    public static DelegateFilterBuilder InRange(this DateTime value, DateTime from, DateTime to)
    => new(field => FieldFilters.RangeFilter<DateTime>.Between(field, from, to));

    /// <summary>
    /// Each one-sided bound goes to the RangeFilter factory of the same name, with the bound value
    /// captured when this method is called, not when the filter is built.
    /// </summary>
    public static DelegateFilterBuilder GreaterThan(this DateTime value, DateTime greaterThanValue)
    => new(field => FieldFilters.RangeFilter<DateTime>.GreaterThan(field, greaterThanValue));

    public static DelegateFilterBuilder GreaterThanOrEqual(this DateTime value, DateTime greaterThanOrEqualValue)
    => new(field => FieldFilters.RangeFilter<DateTime>.GreaterThanOrEqual(field, greaterThanOrEqualValue));

    public static DelegateFilterBuilder LessThan(this DateTime value, DateTime lessThanValue)
    => new(field => FieldFilters.RangeFilter<DateTime>.LessThan(field, lessThanValue));

    public static DelegateFilterBuilder LessThanOrEqual(this DateTime value, DateTime lessThanOrEqualValue)
    => new(field => FieldFilters.RangeFilter<DateTime>.LessThanOrEqual(field, lessThanOrEqualValue));

    /// <summary>
    /// The nullable receiver only lets the call compile on a DateTime? property; the
    /// EqualsFilter&lt;DateTime&gt; it builds is identical to the one from the non-nullable
    /// overload.
    /// </summary>
    public static DelegateFilterBuilder Match(this DateTime? value, DateTime valueToMatch)
    => new(field => new FieldFilters.EqualsFilter<DateTime>(field, valueToMatch));

    public static DelegateFilterBuilder FilterEquals(this DateTime? value, DateTime valueToMatch)
    => new(field => new FieldFilters.EqualsFilter<DateTime>(field, valueToMatch));

    public static DelegateFilterBuilder InRange(this DateTime? value, DateTime from, DateTime to)
    => new(field => FieldFilters.RangeFilter<DateTime>.Between(field, from, to));

    public static DelegateFilterBuilder GreaterThan(this DateTime? value, DateTime greaterThanValue)
    => new(field => FieldFilters.RangeFilter<DateTime>.GreaterThan(field, greaterThanValue));

    public static DelegateFilterBuilder GreaterThanOrEqual(this DateTime? value, DateTime greaterThanOrEqualValue)
    => new(field => FieldFilters.RangeFilter<DateTime>.GreaterThanOrEqual(field, greaterThanOrEqualValue));

    public static DelegateFilterBuilder LessThan(this DateTime? value, DateTime lessThanValue)
    => new(field => FieldFilters.RangeFilter<DateTime>.LessThan(field, lessThanValue));

    public static DelegateFilterBuilder LessThanOrEqual(this DateTime? value, DateTime lessThanOrEqualValue)
    => new(field => FieldFilters.RangeFilter<DateTime>.LessThanOrEqual(field, lessThanOrEqualValue));

    /// <summary>
    /// exists is inverted into isNull: Exists() gives a NullFilter with isNull false, and
    /// Exists(false) gives one with isNull true.
    /// </summary>
    public static DelegateFilterBuilder Exists(this DateTime value, bool exists = true)
    => new(field => new FieldFilters.NullFilter(field, isNull: !exists));

    public static DelegateFilterBuilder Exists(this DateTime? value, bool exists = true)
    => new(field => new FieldFilters.NullFilter(field, isNull: !exists));

    #endregion DateTime

    #region DateExpressions

    /// <summary>
    /// Applies a decay function to the field's date using the given options.
    /// </summary>
    public static DelegateFilterBuilder Decay(this DateTime value, DecayOptions options)
    => new(field => new FieldFilters.DecayFilter(field, options));

    /// <summary>
    /// Builds the same DecayFilter for a nullable date property; options is captured and handed to
    /// DecayFilter as given.
    /// </summary>
    public static DelegateFilterBuilder Decay(this DateTime? value, DecayOptions options)
    => new(field => new FieldFilters.DecayFilter(field, options));

    #endregion DateExpressions
}
