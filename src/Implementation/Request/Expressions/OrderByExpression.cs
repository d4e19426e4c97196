/*
 * Holds a field name and a sort direction; through Accept, GraphQLQueryVisitor writes it as the
 * field name followed by ASC or DESC.
 */
namespace Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions;

/// <summary>
/// Represents an order by expression in a GraphQL query
/// </summary>
/// <param name="FieldName">Gets the field name to order by</param>
/// <param name="Direction">Gets the order direction (asc or desc)</param>
internal record OrderByExpression(string FieldName, OrderDirection Direction) : IQueryExpression
{
    /// <inheritdoc />
    public Abstractions.IGraphQlCriteria Criteria => throw new NotImplementedException();

    /// <inheritdoc />
    public void Accept(IQueryExpressionVisitor visitor)
    {
        visitor.VisitOrderBy(this);
    }
}
