/*
 * Filter record that requires a field to equal one value. Criteria builds a new MatchCriteria from
 * FieldName and Value on each read, while Boost stays on the record and appears in its ToString.
 */
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;

namespace Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions;

/// <summary>
/// Represents a match filter expression.
/// </summary>
internal record MatchFilterExpression(string FieldName, object Value, int? Boost = null)
	: FilterExpression(FieldName)
{
	/// <summary>
	/// Gets the criteria.
	/// </summary>
	public override IGraphQlCriteria Criteria => new MatchCriteria(this.FieldName, this.Value);

	/// <summary>
	/// Accepts the visitor.
	/// </summary>
	/// <param name="visitor">The visitor.</param>
	public override void Accept(IQueryExpressionVisitor visitor)
	{
		visitor.VisitMatch(this);
	}

	/// <summary>
	/// Prints the members.
	/// </summary>
	/// <param name="builder">The builder.</param>
	/// <returns>True if successful; otherwise, false.</returns>
	protected override bool PrintMembers(System.Text.StringBuilder builder)
	{
		if (base.PrintMembers(builder))
		{
			builder.Append(", ");
		}

		builder.Append("Value = ");
		builder.Append((object?)this.Value);
		builder.Append(", Boost = ");
		// A null Boost appends nothing, which leaves Boost = with no value after it, while a Boost
		// of 2 prints Boost = 2.
		builder.Append((object?)this.Boost);
		return true;
	}
}
