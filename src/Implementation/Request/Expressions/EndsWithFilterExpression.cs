/*
 * Models an ends-with filter on one field; each read of Criteria builds a new EndsWithCriteria
 * from field and value, and Accept calls VisitEndsWith.
 */
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;

namespace Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions;

internal record EndsWithFilterExpression(string FieldName, string Value) : FilterExpression(FieldName)
{
    public override IGraphQlCriteria Criteria => new EndsWithCriteria(this.FieldName, this.Value);

    public override void Accept(IQueryExpressionVisitor visitor)
        => visitor.VisitEndsWith(this);
}
