/*
 * Filter record that requires a field's value to be one of a set of values. Criteria builds a new
 * InCriteria from the field and the array on each read.
 */
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;

namespace Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions;

/// <summary>
/// Represents an IN filter expression.
/// </summary>
internal record InFilterExpression(string FieldName, object[] Values)
	: FilterExpression(FieldName)
{
	/// <summary>
	/// Gets the criteria.
	/// </summary>
	public override IGraphQlCriteria Criteria => new InCriteria(this.FieldName, this.Values);

	/// <summary>
	/// Accepts the visitor.
	/// </summary>
	/// <param name="visitor">The visitor.</param>
	public override void Accept(IQueryExpressionVisitor visitor)
	{
		visitor.VisitIn(this);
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

		builder.Append("Values = ");
		// Append(object) calls the array's ToString, which prints its type name, not its elements.
		// Record equality also compares Values by reference, so two filters holding equal contents
		// in separate arrays are unequal.
		builder.Append((object?)this.Values);
		return true;
	}
}
