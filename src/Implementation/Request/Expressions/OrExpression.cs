/*
 * Holds alternative query expressions that a visitor renders as an or group through VisitOr; the
 * factories build one from exactly two operands or from any number, keeping their order.
 */
using Dalnonix.Graph.Cms.Query.Abstractions;

namespace Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions;

internal record OrExpression(IEnumerable<IQueryExpression> Expressions) : IQueryExpression
{
    public IGraphQlCriteria Criteria => throw new NotImplementedException();

    public void Accept(IQueryExpressionVisitor visitor)
    {
        visitor.VisitOr(this);
    }

    public static OrExpression Create(IQueryExpression left, IQueryExpression right)
    {
        return new OrExpression(new[] { left, right });
    }

    public static OrExpression Create(params IQueryExpression[] expressions)
    {
        return new OrExpression(expressions);
    }
}
