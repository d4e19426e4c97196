/*
 * Wraps one filter and, on conversion, converts it and places the result inside a NotCriteria. The
 * constructor rejects null, whereas the ! operator on GraphFilter turns a null operand into null.
 */
using System;
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;

namespace Dalnonix.Graph.Cms.Query.Filtering.CompositeFilters;

/// <summary>
///     Represents a filter that negates another filter using logical NOT operation.
/// </summary>
/// <remarks>
///     NOT filters generate _not operations in the GraphQL API.
/// </remarks>
internal sealed class NotFilter : GraphFilter
{
    private readonly GraphFilter _inner;

    public NotFilter(GraphFilter inner)
    {
        ArgumentNullException.ThrowIfNull(inner);

        _inner = inner;
    }

    /// <summary>
    ///     Converts this filter into a <see cref="NotCriteria" />.
    /// </summary>
    /// <returns>A <see cref="NotCriteria" /> instance.</returns>
    internal override IGraphQlCriteria ToCriteria()
    {
        return new NotCriteria(_inner.ToCriteria());
    }
}
