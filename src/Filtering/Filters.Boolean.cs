/*
 * Builds boolean field filters for a query expression. Each method ignores its receiver, which
 * only marks the field, and returns a DelegateFilterBuilder whose lambda turns the field it is
 * given into an equality or null filter.
 */
using System.Linq.Expressions;

namespace Dalnonix.Graph.Cms.Query.Filtering;

public static partial class Filters
{
    #region Boolean value extensions

    public static DelegateFilterBuilder Match(this bool value, bool valueToMatch)
    => new(field => new FieldFilters.EqualsFilter<bool>(field, valueToMatch));

    public static DelegateFilterBuilder FilterEquals(this bool value, bool valueToMatch)
    => new(field => new FieldFilters.EqualsFilter<bool>(field, valueToMatch));

    public static DelegateFilterBuilder FilterEquals(this bool? value, bool valueToMatch)
    => new(field => new FieldFilters.EqualsFilter<bool>(field, valueToMatch));

    /// <summary>
    /// Passes !exists as isNull, so the default Exists() builds a NullFilter with isNull false and
    /// Exists(false) builds one with isNull true.
    /// </summary>
    public static DelegateFilterBuilder Exists(this bool value, bool exists = true)
    => new(field => new FieldFilters.NullFilter(field, isNull: !exists));

    public static DelegateFilterBuilder Exists(this bool? value, bool exists = true)
    => new(field => new FieldFilters.NullFilter(field, isNull: !exists));

    #endregion boolean
}
