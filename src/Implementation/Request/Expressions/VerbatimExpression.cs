/*
 * Wraps a raw fragment of query text; visitors receive it through VisitVerbatim, and its Criteria
 * wraps the same value in a VerbatimCriteria.
 */
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;

namespace Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions;

internal sealed record VerbatimExpression(string Value) : IQueryExpression
{
    public IGraphQlCriteria Criteria => new VerbatimCriteria(this.Value);

    public void Accept(IQueryExpressionVisitor visitor)
    {
        visitor.VisitVerbatim(this);
    }
}
