/*
 * Holds a field name and a LIKE pattern and turns them into a LikeCriteria.
 */
using System;
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;

namespace Dalnonix.Graph.Cms.Query.Filtering.StringFilters;

/// <summary>
///     Represents a filter that checks if a string field matches a pattern using SQL LIKE syntax.
/// </summary>
/// <remarks>
///     Supports wildcards: % (many chars) and _ (single char).
/// </remarks>
internal sealed class LikeFilter : GraphFilter
{
    private readonly string _fieldName;
    private readonly string _pattern;

    public LikeFilter(string fieldName, string pattern)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(fieldName);
        // A blank pattern throws. Any % and _ characters stay in the pattern as passed, because
        // nothing is escaped or translated here.
        ArgumentException.ThrowIfNullOrWhiteSpace(pattern);

        _fieldName = fieldName;
        _pattern = pattern;
    }

    /// <summary>
    ///     Converts this filter into a <see cref="LikeCriteria" />.
    /// </summary>
    /// <returns>A <see cref="LikeCriteria" /> instance.</returns>
    internal override IGraphQlCriteria ToCriteria()
    {
        return new LikeCriteria(_fieldName, _pattern);
    }
}
