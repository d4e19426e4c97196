/*
 * Shared base for filter records that are bound to one field: it fixes the field name and leaves
 * each subtype to supply its criteria and its visitor dispatch.
 */
using Dalnonix.Graph.Cms.Query.Abstractions;

namespace Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions;

/// <summary>
/// Abstract base class for filter expressions.
/// </summary>
internal abstract record FilterExpression(string FieldName)
	: IFilterExpression
{
	/// <summary>
	/// Gets the criteria.
	/// </summary>
	public abstract IGraphQlCriteria Criteria { get; }

	/// <summary>
	/// Accepts the visitor.
	/// </summary>
	/// <param name="visitor">The visitor.</param>
	public abstract void Accept(IQueryExpressionVisitor visitor);

	/// <summary>
	/// Prints the members.
	/// </summary>
	/// <param name="builder">The builder.</param>
	/// <returns>True if successful; otherwise, false.</returns>
	protected virtual bool PrintMembers(System.Text.StringBuilder builder)
	{
		// Throws InsufficientExecutionStackException instead of overflowing the stack when
		// ToString recurses through deeply nested members.
		System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();

		builder.Append("FieldName = ");
		builder.Append((object?)this.FieldName);
		builder.Append(", Criteria = ");
		// Reading Criteria here builds a new criteria object on every ToString call.
		builder.Append((object?)this.Criteria);
		return true;
	}
}
