/*
 * Filter record that matches a field against a pattern string. Criteria wraps the field and the
 * pattern in a new LikeCriteria each time it is read.
 */
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;

namespace Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions;

/// <summary>
/// Represents a LIKE filter expression.
/// </summary>
internal record LikeFilterExpression(string FieldName, string Pattern)
	: FilterExpression(FieldName)
{
	/// <summary>
	/// Gets the criteria.
	/// </summary>
	public override IGraphQlCriteria Criteria => new LikeCriteria(this.FieldName, this.Pattern);

	/// <summary>
	/// Accepts the visitor.
	/// </summary>
	/// <param name="visitor">The visitor.</param>
	public override void Accept(IQueryExpressionVisitor visitor)
	{
		visitor.VisitLike(this);
	}

	/// <summary>
	/// Prints the members.
	/// </summary>
	/// <param name="builder">The builder.</param>
	/// <returns>True if successful; otherwise, false.</returns>
	protected override bool PrintMembers(System.Text.StringBuilder builder)
	{
		// The base always returns true after writing FieldName and Criteria, so the separator is
		// always added, giving output such as FieldName = title, Criteria = ..., Pattern = abc*
		// inside the record braces.
		if (base.PrintMembers(builder))
		{
			builder.Append(", ");
		}

		builder.Append("Pattern = ");
		builder.Append((object?)this.Pattern);
		return true;
	}
}
