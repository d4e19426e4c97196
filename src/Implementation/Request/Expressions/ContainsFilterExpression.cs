/*
 * Pairs a field with a text value for a contains filter, building a new ContainsCriteria on each
 * read and dispatching to VisitContains.
 */
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;

namespace Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions;

internal record ContainsFilterExpression(string FieldName, string Value)
    : FilterExpression(FieldName)
{
    public override IGraphQlCriteria Criteria =>
        new ContainsCriteria(FieldName, Value);

    public override void Accept(IQueryExpressionVisitor visitor) => visitor.VisitContains(this);
}
