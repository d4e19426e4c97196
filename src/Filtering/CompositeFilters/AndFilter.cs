/*
 * Collects child filters under a logical AND and flattens nested AndFilter nodes, so a chain of &
 * operators yields one flat list. On conversion, each child is turned into criteria in order and
 * wrapped in an AndCriteria.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;

namespace Dalnonix.Graph.Cms.Query.Filtering.CompositeFilters;

/// <summary>
///     Represents a composite filter that combines multiple filters using logical AND operation.
///     All filters must match for the composite filter to match.
/// </summary>
/// <remarks>
///     AND filters generate _and operations in the GraphQL API.
/// </remarks>
internal sealed class AndFilter : GraphFilter
{
    private readonly List<GraphFilter> _filters;

    public AndFilter(params GraphFilter[] filters)
        : this((IEnumerable<GraphFilter>)filters)
    {
    }

    public AndFilter(IEnumerable<GraphFilter> filters)
    {
        ArgumentNullException.ThrowIfNull(filters);

        _filters = [];

        // Null entries are skipped. Each AndFilter is already flat when it is built, so copying
        // its list is enough: (a & b) & c gives [a, b, c]. An OrFilter child stays as a single
        // entry.
        foreach (GraphFilter filter in filters.Where(f => f is not null))
        {
            if (filter is AndFilter andFilter)
            {
                _filters.AddRange(andFilter._filters);
            }
            else
            {
                _filters.Add(filter);
            }
        }

        // Throws when nothing remains, for example with an empty array or only nulls.
        if (_filters.Count == 0)
        {
            throw new ArgumentException("At least one non-null filter must be provided", nameof(filters));
        }
    }

    /// <summary>
    ///     Converts this filter into an <see cref="AndCriteria" />.
    /// </summary>
    /// <returns>An <see cref="AndCriteria" /> instance.</returns>
    internal override IGraphQlCriteria ToCriteria()
    {
        // Select is deferred, so each child's ToCriteria runs only when AndCriteria enumerates the
        // sequence.
        IEnumerable<IGraphQlCriteria> criteriaList = _filters.Select(f => f.ToCriteria());

        return new AndCriteria(criteriaList);
    }
}
