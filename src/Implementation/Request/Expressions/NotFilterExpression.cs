/*
 * Negates one wrapped expression and hands itself to VisitNot. FieldName borrows the inner
 * filter's field name, and is empty when the inner expression is not an IFilterExpression, for
 * example a full-text search.
 */
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;

namespace Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions;

/// <summary>
/// Represents a NOT filter expression.
/// </summary>
internal partial record NotFilterExpression(IQueryExpression InnerExpression) : IFilterExpression
{
	/// <summary>
	/// Gets the field name.
	/// </summary>
	public string FieldName => (this.InnerExpression as IFilterExpression)?.FieldName ?? string.Empty;

	public IGraphQlCriteria? Criteria => InnerExpression.Criteria is { } inner ? new NotCriteria(inner) : null;

	/// <summary>
	/// Accepts the visitor.
	/// </summary>
	/// <param name="visitor">The visitor.</param>
	public void Accept(IQueryExpressionVisitor visitor)
	{
		// The inner expression is not visited here.
		visitor.VisitNot(this);
	}
}
