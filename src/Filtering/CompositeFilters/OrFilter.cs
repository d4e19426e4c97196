/*
 * Collects child filters under a logical OR and flattens nested OrFilter nodes, so a chain of |
 * operators yields one flat list. On conversion, each child is turned into criteria in order and
 * wrapped in an OrCriteria.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;

namespace Dalnonix.Graph.Cms.Query.Filtering.CompositeFilters;

/// <summary>
///     Represents a composite filter that combines multiple filters using logical OR operation.
///     At least one filter must match for the composite filter to match.
/// </summary>
/// <remarks>
///     OR filters generate _or operations in the GraphQL API.
/// </remarks>
internal sealed class OrFilter : GraphFilter
{
    private readonly List<GraphFilter> _filters;

    public OrFilter(params GraphFilter[] filters)
        : this((IEnumerable<GraphFilter>)filters)
    {
    }

    public OrFilter(IEnumerable<GraphFilter> filters)
    {
        ArgumentNullException.ThrowIfNull(filters);

        _filters = [];

        // Null entries are skipped. Because every OrFilter is flat from construction, copying its
        // list is enough: a | (b | c) gives [a, b, c]. An AndFilter child stays as a single entry.
        foreach (GraphFilter filter in filters.Where(f => f is not null))
        {
            if (filter is OrFilter orFilter)
            {
                _filters.AddRange(orFilter._filters);
            }
            else
            {
                _filters.Add(filter);
            }
        }

        // Throws when nothing usable is passed, for example with no arguments or only nulls.
        if (_filters.Count == 0)
        {
            throw new ArgumentException("At least one non-null filter must be provided", nameof(filters));
        }
    }

    /// <summary>
    ///     Converts this filter into an <see cref="OrCriteria" />.
    /// </summary>
    /// <returns>An <see cref="OrCriteria" /> instance.</returns>
    internal override IGraphQlCriteria ToCriteria()
    {
        // The projection is lazy, so the children's ToCriteria calls run each time OrCriteria
        // enumerates the sequence.
        IEnumerable<IGraphQlCriteria> criteriaList = _filters.Select(f => f.ToCriteria());

        return new OrCriteria(criteriaList);
    }
}
