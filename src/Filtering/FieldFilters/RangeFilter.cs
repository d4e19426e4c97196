/*
 * Builds single-bound comparisons on a field through four factory methods, each of which fixes one
 * operator string. Between joins two of them with the & operator. The constructor is private, so
 * only the factories create instances, and the operator is always gt, gte, lt or lte. ToCriteria
 * passes the field, operator and value to RangeCriteria unchanged.
 */
using System;
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;

namespace Dalnonix.Graph.Cms.Query.Filtering.FieldFilters;

/// <summary>
///     Represents a range filter that checks if a field value falls within specified bounds.
/// </summary>
/// <typeparam name="T">The type of the value to compare against.</typeparam>
internal sealed class RangeFilter<T> : GraphFilter
{
    private readonly string _fieldName;
    private readonly string _operator;
    private readonly T _value;

    /// <summary>
    /// T is not constrained to comparable types. The value is stored and handed on as it is.
    /// </summary>
    private RangeFilter(string fieldName, string @operator, T value)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(fieldName);
        ArgumentException.ThrowIfNullOrWhiteSpace(@operator);
        // Unlike the equality filters, a null bound is not turned into an existence test. It
        // throws ArgumentNullException instead, so every range filter carries a real value.
        ArgumentNullException.ThrowIfNull(value);

        _fieldName = fieldName;
        _operator = @operator;
        _value = value;
    }

    /// <summary>
    ///     Creates a filter where the field value must be greater than the specified value.
    /// </summary>
    /// <param name="fieldName">The name of the field to filter on.</param>
    /// <param name="value">The value to compare against.</param>
    /// <returns>A range filter with a greater than constraint.</returns>
    public static RangeFilter<T> GreaterThan(string fieldName, T value)
    {
        return new RangeFilter<T>(fieldName, "gt", value);
    }

    /// <summary>
    ///     Creates a filter where the field value must be greater than or equal to the specified value.
    /// </summary>
    /// <param name="fieldName">The name of the field to filter on.</param>
    /// <param name="value">The value to compare against.</param>
    /// <returns>A range filter with a greater than or equal constraint.</returns>
    public static RangeFilter<T> GreaterThanOrEqual(string fieldName, T value)
    {
        return new RangeFilter<T>(fieldName, "gte", value);
    }

    /// <summary>
    ///     Creates a filter where the field value must be less than the specified value.
    /// </summary>
    /// <param name="fieldName">The name of the field to filter on.</param>
    /// <param name="value">The value to compare against.</param>
    /// <returns>A range filter with a less than constraint.</returns>
    public static RangeFilter<T> LessThan(string fieldName, T value)
    {
        return new RangeFilter<T>(fieldName, "lt", value);
    }

    /// <summary>
    ///     Creates a filter where the field value must be less than or equal to the specified value.
    /// </summary>
    /// <param name="fieldName">The name of the field to filter on.</param>
    /// <param name="value">The value to compare against.</param>
    /// <returns>A range filter with a less than or equal constraint.</returns>
    public static RangeFilter<T> LessThanOrEqual(string fieldName, T value)
    {
        return new RangeFilter<T>(fieldName, "lte", value);
    }

    /// <summary>
    ///     Creates a filter where the field value must be between the specified minimum and maximum values (inclusive).
    /// </summary>
    /// <param name="fieldName">The name of the field to filter on.</param>
    /// <param name="min">The minimum value (inclusive).</param>
    /// <param name="max">The maximum value (inclusive).</param>
    /// <returns>An and filter combining greater than or equal and less than or equal constraints.</returns>
    public static GraphFilter Between(string fieldName, T min, T max)
    {
        // Both bounds are inclusive, and both operands are non-null, so & always returns a new
        // AndFilter rather than null. For example, Between("Rating", 3, 5) gives AndFilter[Rating
        // gte 3, Rating lte 5]. min and max are not compared with each other, so a reversed pair
        // is passed on as given. Combining the result with & and another filter flattens these two
        // into the outer AndFilter.
        return GreaterThanOrEqual(fieldName, min) &
               LessThanOrEqual(fieldName, max);
    }

    /// <summary>
    ///     Converts this filter into a <see cref="RangeCriteria" />.
    /// </summary>
    /// <returns>A <see cref="RangeCriteria" /> instance.</returns>
    internal override IGraphQlCriteria ToCriteria()
    {
        return new RangeCriteria(_fieldName, _operator, _value);
    }
}
