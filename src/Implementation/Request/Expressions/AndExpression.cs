/*
 * Combines several expressions with logical AND. Each read of Criteria wraps the children's
 * criteria, taken through a deferred Select, in a new AndCriteria, and visitors handle it through
 * VisitAnd.
 */
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;
using System.Collections.Generic;
using System.Linq;

namespace Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions;

internal record AndExpression(IList<IQueryExpression> Expressions) : IQueryExpression
{
    public IGraphQlCriteria Criteria => new AndCriteria(Expressions.Select(c => c.Criteria));

    public void Accept(IQueryExpressionVisitor visitor) => visitor.VisitAnd(this);
}
