/*
 * Collects everything one query against a named graph object needs: nested conditions, selected
 * fields, ordering, locales, paging, facets, highlighting, pinning and joins, all as settable
 * state. The object is filled in first, and a visitor then reads this state through Accept to
 * produce the query text.
 */
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;

namespace Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions;

internal class QueryExpression : IQueryExpression
{
    /// <summary>
    /// Stays empty until set by the one-argument constructor or by the setter.
    /// </summary>
    public string GraphObjectName { get; set; } = string.Empty;
    public List<IQueryExpression> Expressions { get; set; } = [];
    public List<FieldExpression> Fields { get; set; } = [];
    public List<string> RawFields { get; set; } = [];
    public List<OrderByCriteria> OrderBy { get; set; } = [];
    public List<QueryLocale> Locales { get; set; } = [];
    public AutocompleteBlockExpression? Autocomplete { get; set; } = null;
    /// <summary>
    /// Derived, not stored: giving Tracking any value turns tracking on, and setting it back to
    /// null turns it off.
    /// </summary>
    public bool Track => Tracking != null;
    public List<IFacetExpression> Facets { get; set; } = [];

    public IGraphQlCriteria Criteria => throw new NotImplementedException();
    /// <summary>
    /// Limit, Skip and Cursor stay null when unset, so an unset value is kept apart from an
    /// explicit zero.
    /// </summary>
    public int? Limit { get; set; }
    public int? Skip { get; set; }
    public string? Cursor { get; set; }
    public bool IncludeCursor { get; set; }
    public bool IncludeTotal { get; set; }
    public TrackingOptions? Tracking { get; set; }
    public string? QueryName { get; set; }
    public string? SearchQuery { get; set; }
    public VariationOptions? Variations { get; set; } = null;
    public Type? FacetSourceType { get; set; }
    public PinnedResultsCriteria? Pinned { get; set; } = null;
    public FullTextHighlightOptions? FullTextHighlight { get; set; } = null;
    public Dictionary<string, FullTextHighlightOptions> FieldHighlights { get; set; } = [];
    public ExcerptOptions? ExcerptOptions { get; set; } = null;
    public JoinQueryExpression? Join { get; set; } = null;

    public QueryExpression()
    {
    }

    public QueryExpression(string graphObjectName)
    {
        GraphObjectName = graphObjectName;
    }

    /// <summary>
    /// Hands the whole query to the visitor's query-level method, which reads this object's state.
    /// </summary>
    public void Accept(IQueryExpressionVisitor visitor)
    {
        visitor.VisitQuery(this);
    }
}
