/*
 * Base type for every filter. Each subclass keeps its own settings and turns them into an
 * IGraphQlCriteria through ToCriteria, and composites call ToCriteria on their children, so a
 * whole filter tree becomes one criteria tree. The &, | and ! operators build AndFilter, OrFilter
 * and NotFilter nodes and treat null as "no filter", so callers can start from null and add
 * conditions one at a time.
 */
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Filtering.CompositeFilters;

namespace Dalnonix.Graph.Cms.Query.Filtering;

/// <summary>
///     Represents an abstract base class for all graph filters.
///     Provides logical operators (AND, OR, NOT) that allow combining multiple filters.
/// </summary>
public abstract class GraphFilter
{
    /// <summary>
    ///     Converts this filter into a corresponding <see cref="IGraphQlCriteria" /> instance.
    /// </summary>
    /// <returns>
    ///     An <see cref="IGraphQlCriteria" /> object that can be serialized into a GraphQL where clause.
    /// </returns>
    internal abstract IGraphQlCriteria ToCriteria();

    /// <summary>
    ///     Combines two filters using a logical AND operation.
    /// </summary>
    /// <param name="left">
    ///     The left-hand filter. If null, the right-hand filter is returned unchanged.
    /// </param>
    /// <param name="right">
    ///     The right-hand filter. If null, the left-hand filter is returned unchanged.
    /// </param>
    /// <returns>
    ///     An <see cref="AndFilter" /> containing both filters, or the non-null one if the other is null.
    /// </returns>
    public static GraphFilter? operator &(GraphFilter? left, GraphFilter? right)
    {
        // A null on one side returns the other side untouched, so GraphFilter? f = null; f &= a;
        // leaves f as a itself, not as an AndFilter with one child. Both sides null gives null.
        if (left == null)
        {
            return right;
        }

        if (right == null)
        {
            return left;
        }

        // Only & and | are defined here. Using && and || would need true and false operators,
        // which this type does not declare.
        return new AndFilter(left, right);
    }

    /// <summary>
    ///     Combines two filters using a logical OR operation.
    /// </summary>
    /// <param name="left">
    ///     The left-hand filter. If null, the right-hand filter is returned unchanged.
    /// </param>
    /// <param name="right">
    ///     The right-hand filter. If null, the left-hand filter is returned unchanged.
    /// </param>
    /// <returns>
    ///     An <see cref="OrFilter" /> containing both filters, or the non-null one if the other is null.
    /// </returns>
    public static GraphFilter? operator |(GraphFilter? left, GraphFilter? right)
    {
        if (left == null)
        {
            return right;
        }

        if (right == null)
        {
            return left;
        }

        return new OrFilter(left, right);
    }

    /// <summary>
    ///     Negates a filter using a logical NOT operation.
    /// </summary>
    /// <param name="filter">
    ///     The filter to negate. If null, the result will also be null.
    /// </param>
    /// <returns>
    ///     A <see cref="NotFilter" /> wrapping the input filter, or null if the input is null.
    /// </returns>
    public static GraphFilter? operator !(GraphFilter? filter)
    {
        if (filter == null)
        {
            return null;
        }

        // Nothing is simplified: !!a gives a NotFilter wrapping another NotFilter.
        return new NotFilter(filter);
    }
}
