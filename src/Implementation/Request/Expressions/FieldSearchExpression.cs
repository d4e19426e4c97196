/*
 * Holds one search term aimed at a single indexed field and turns it into criteria on demand. Each
 * read of Criteria builds a new FieldSearchCriteria from the stored values and wraps it in a
 * SynonymCriteria when synonym slots are present. Accept hands the expression to VisitFieldSearch,
 * and visitors then read the same values through the public properties.
 */
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;

namespace Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions;

/// <summary>
/// Represents a field-scoped search expression that targets a specific indexed field
/// with query operator, boost, and highlight options.
/// </summary>
internal class FieldSearchExpression : IQueryExpression
{
	/// <summary>
	/// The name of the field to search within.
	/// </summary>
	private readonly string _fieldName;

	/// <summary>
	/// The search query string.
	/// </summary>
	private readonly string _query;

	/// <summary>
	/// The search operator (Match or MatchPhrase).
	/// </summary>
	private readonly SearchOperator _operator;

	/// <summary>
	/// The boost value to apply to this field.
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
	/// Initializes a new instance of the <see cref="FieldSearchExpression"/> class.
	/// </summary>
	/// <param name="fieldName">The name of the field to search within.</param>
	/// <param name="query">The search query string.</param>
	/// <param name="searchOperator">The search operator (Match or MatchPhrase).</param>
	/// <param name="boost">The boost value to apply to this field.</param>
	/// <param name="highlightTag">The HTML tag(s) to use for highlighting.</param>
	/// <param name="synonymSlots">Synonym slots that represent synonym clusters.</param>
	public FieldSearchExpression(
		string fieldName,
		string query,
		SearchOperator searchOperator = SearchOperator.Match,
		int boost = 0,
		string? highlightTag = null,
		SynonymSlot[]? synonymSlots = null)
	{
		// All values are stored as given and none is checked for null or range here, so an empty
		// field name or query passes unchanged into the criteria.
		_fieldName = fieldName;
		_query = query;
		_operator = searchOperator;
		_boost = boost;
		_highlightTag = highlightTag;
		_synonymSlots = synonymSlots;
	}

	/// <summary>
	/// Gets the name of the field to search within.
	/// </summary>
	public string FieldName => _fieldName;

	/// <summary>
	/// Gets the search query string.
	/// </summary>
	public string Query => _query;

	/// <summary>
	/// Gets the search operator (Match or MatchPhrase).
	/// </summary>
	public SearchOperator Operator => _operator;

	/// <summary>
	/// Gets the boost value to apply to this field.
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
	/// Gets the internal criteria represented by this expression.
	/// </summary>
	public IGraphQlCriteria Criteria => BuildCriteria();

	/// <summary>
	/// Builds the appropriate criteria, wrapping with synonym unpacking if needed.
	/// </summary>
	private IGraphQlCriteria BuildCriteria()
	{
		// Named arguments bind each stored value to its matching criteria parameter, so the query
		// string and the field name cannot be swapped by position.
		var criteria = new FieldSearchCriteria(
			fieldName: _fieldName,
			query: _query,
			searchOperator: _operator,
			boost: _boost,
			highlight: _highlightTag);

		// With a null array the lifted comparison null > 0 is false, so a null or empty slot array
		// returns the bare criteria, and one or more slots add the synonym wrapper.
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
		// Double dispatch selects the visitor's VisitFieldSearch overload here, so visitors need
		// no type checks on IQueryExpression.
		visitor.VisitFieldSearch(this);
	}
}
