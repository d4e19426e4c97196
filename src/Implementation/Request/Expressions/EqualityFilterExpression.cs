/*
 * Models an equality filter on one field and dispatches to VisitEquals. The optional Boost stays
 * on the record; Criteria passes only field and value.
 */
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;

namespace Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions;

internal record EqualityFilterExpression(string FieldName, object Value, int? Boost = default) : FilterExpression(FieldName)
{
    public override IGraphQlCriteria Criteria => new EqualsCriteria(this.FieldName, this.Value);

    public override void Accept(IQueryExpressionVisitor visitor)
        => visitor.VisitEquals(this);
}
