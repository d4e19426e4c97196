/*
 * Holds a full-text query across all indexed fields and builds a FullTextCriteria from it on each
 * read of Criteria. An optional InnerExpression chain is resolved recursively: each inner
 * expression builds its own criteria, and the FullTextCriteria found in that result is attached as
 * the InnerCriteria of the outer one. Synonym slots wrap the outer result last, so the wrapper
 * encloses the criteria together with its attached inner criteria. Visitors receive the expression
 * through VisitFullText.
 */
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;

namespace Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions;

/// <summary>
/// Represents a full-text search expression that performs a search across all indexed fields
/// with configurable query operator, boost, and highlight options.
/// </summary>
internal class FullTextSearchExpression : IQueryExpression
{
	/// <summary>
	/// The search query string.
	/// </summary>
	private readonly string _query;

	/// <summary>
	/// The search operator (Match or MatchPhrase).
	/// </summary>
	private readonly SearchOperator _operator;

	/// <summary>
	/// The boost value to apply to this search.
	/// </summary>
	private readonly int _boost;

	/// <summary>
	/// The HTML tag(s) to use for highlighting.
	/// </summary>
	private readonly string? _highlightTag;

	/// <summary>
	/// Synonym slots that represent synonym clusters.
	/// </summary>
	private readonly SynonymSlot[]? _synonymSlots;

	/// <summary>
	/// Initializes a new instance of the <see cref="FullTextSearchExpression"/> class.
	/// </summary>
	/// <param name="query">The search query string.</param>
	/// <param name="searchOperator">The search operator (Match or MatchPhrase).</param>
	/// <param name="boost">The boost value to apply to this search.</param>
	/// <param name="highlightTag">The HTML tag(s) to use for highlighting.</param>
	/// <param name="synonymSlots">Synonym slots that represent synonym clusters.</param>
	public FullTextSearchExpression(
		string query,
		SearchOperator searchOperator = SearchOperator.Match,
		int boost = 0,
		string? highlightTag = null,
		SynonymSlot[]? synonymSlots = null)
	{
		// Values are kept without checks. Only InnerExpression can change after construction, and
		// because Criteria is rebuilt on each read, a later change appears in the next build.
		_query = query;
		_operator = searchOperator;
		_boost = boost;
		_highlightTag = highlightTag;
		_synonymSlots = synonymSlots;
	}

	/// <summary>
	/// Gets the search query string.
	/// </summary>
	public string Query => _query;

	/// <summary>
	/// Gets the search operator (Match or MatchPhrase).
	/// </summary>
	public SearchOperator Operator => _operator;

	/// <summary>
	/// Gets the boost value to apply to this search.
	/// </summary>
	public int Boost => _boost;

	/// <summary>
	/// Gets the HTML tag(s) to use for highlighting.
	/// </summary>
	public string? HighlightTag => _highlightTag;

	/// <summary>
	/// Gets the synonym slots that represent synonym clusters.
	/// </summary>
	public SynonymSlot[]? SynonymSlots => _synonymSlots;

	/// <summary>
	/// Gets or sets an inner search expression. When set, <see cref="BuildCriteria"/> attaches
	/// its full-text criteria as the <see cref="FullTextCriteria"/> inner criteria of this expression.
	/// </summary>
	public FullTextSearchExpression? InnerExpression { get; set; }

	/// <summary>
	/// Gets the internal criteria represented by this expression.
	/// </summary>
	public IGraphQlCriteria Criteria => BuildCriteria();

	/// <summary>
	/// Builds the appropriate criteria, wrapping with synonym unpacking if needed.
	/// </summary>
	private IGraphQlCriteria BuildCriteria()
	{
		var criteria = new FullTextCriteria(
			query: _query,
			searchOperator: _operator,
			boost: _boost,
			highlight: _highlightTag);

		// The inner criteria may already be wrapped with synonym unpacking; the wrapped
		// full-text criteria is used in that case.
		if (InnerExpression is not null)
		{
			// Calling the private BuildCriteria on another instance is allowed within the same
			// class, and the recursion goes as deep as the InnerExpression chain is long.
			var innerCriteria = InnerExpression.BuildCriteria();

			// The property pattern matches only a SynonymCriteria whose Inner is a
			// FullTextCriteria and binds that Inner to synonymInner in the same step. An inner
			// expression without synonym slots falls through to the next branch.
			if (innerCriteria is SynonymCriteria { Inner: FullTextCriteria synonymInner })
			{
				criteria.InnerCriteria = synonymInner;
			}
			else if (innerCriteria is FullTextCriteria fullTextInner)
			{
				criteria.InnerCriteria = fullTextInner;
			}
		}

		// Wrapping happens after the inner criteria is attached, so for slots [s1] the result is
		// SynonymCriteria(FullTextCriteria with InnerCriteria set, [s1]). Null or empty slots
		// return the FullTextCriteria itself.
		if (_synonymSlots?.Length > 0)
		{
			return new SynonymCriteria(criteria, _synonymSlots);
		}

		return criteria;
	}

	/// <summary>
	/// Accepts a visitor for the visitor pattern.
	/// </summary>
	/// <param name="visitor">The expression visitor.</param>
	public void Accept(IQueryExpressionVisitor visitor)
	{
		visitor.VisitFullText(this);
	}
}
