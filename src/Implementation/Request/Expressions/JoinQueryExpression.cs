using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;

namespace Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions;

/// <summary>
/// Represents a join query expression for aggregation.
/// </summary>
internal class JoinQueryExpression
{
	/// <summary>
	/// Gets or sets the maximum number of items.
	/// </summary>
	public int? Limit { get; set; }

	/// <summary>
	/// Gets or sets the skip count.
	/// </summary>
	public int? Skip { get; set; }

	/// <summary>
	/// Gets or sets the link type.
	/// </summary>
	public LinkType LinkType { get; set; } = LinkType.Default;

	/// <summary>
	/// Gets or sets the child graph object name.
	/// </summary>
	public string ChildGraphObjectName { get; set; } = string.Empty;

	/// <summary>
	/// Gets or sets the expressions.
	/// </summary>
	public List<IQueryExpression> Expressions { get; set; } = [];

	/// <summary>
	/// Gets or sets the fields.
	/// </summary>
	public List<FieldExpression> Fields { get; set; } = [];

	/// <summary>
	/// Gets or sets the order by criteria.
	/// </summary>
	public List<OrderByCriteria> OrderBy { get; set; } = [];
}
