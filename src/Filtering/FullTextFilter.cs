/*
 * Holds a full-text search term with its operator, boost and optional highlight tag. It checks the
 * term when the filter is built and turns all of these into a FullTextCriteria when the request is
 * built.
 */
using System;
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions;

namespace Dalnonix.Graph.Cms.Query.Filtering;

/// <summary>
///     Represents a full-text search filter that queries content using natural language.
/// </summary>
/// <remarks>
///     This filter performs full-text search using the _fulltext field in Dalnonix Graph.
///     Supports advanced features like highlighting, boosting, and query expressions.
/// </remarks>
internal sealed class FullTextFilter : GraphFilter
{
    private readonly string _query;
    private readonly string? _highlightTag;
    private readonly int _boost;
    private readonly SearchOperator _searchOperator;

    public FullTextFilter(
        string query,
        string? highlightTag = null,
        int boost = 0,
        SearchOperator searchOperator = SearchOperator.Match)
    {
        // A null, empty or whitespace-only query throws here, so every instance carries a usable
        // term. The highlight tag and boost are not checked.
        ArgumentException.ThrowIfNullOrWhiteSpace(query);

        _query = query;
        _highlightTag = highlightTag;
        _boost = boost;
        _searchOperator = searchOperator;
    }

    /// <summary>
    ///     Converts this filter into a <see cref="FullTextCriteria" />.
    /// </summary>
    /// <returns>A <see cref="FullTextCriteria" /> instance.</returns>
    internal override IGraphQlCriteria ToCriteria()
    {
        // The arguments go in the order query, operator, boost, highlight tag, which differs from
        // the constructor's order. The last argument is always null here.
        return new FullTextCriteria(_query, _searchOperator, _boost, _highlightTag, null);
    }
}
