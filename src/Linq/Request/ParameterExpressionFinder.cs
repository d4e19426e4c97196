/*
 * Visits an expression and sets FoundParameter once any ParameterExpression is reached; the flag
 * is never reset.
 */
using System.Linq.Expressions;

namespace Dalnonix.Graph.Cms.Query.Linq.Request;

internal class ParameterExpressionFinder : ExpressionVisitor
{
    public bool FoundParameter { get; private set; }

    protected override Expression VisitParameter(ParameterExpression node)
    {
        FoundParameter = true;
        return base.VisitParameter(node);
    }
}
