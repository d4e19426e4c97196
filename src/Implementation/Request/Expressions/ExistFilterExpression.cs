/*
 * Models a field-existence filter. Criteria builds a new ExistCriteria from the field and the
 * Exists flag, and Accept calls VisitExist.
 */
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;

namespace Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions;

internal record ExistFilterExpression(string FieldName, bool Exists) : FilterExpression(FieldName)
{
    public override IGraphQlCriteria Criteria => new ExistCriteria(this.FieldName, this.Exists);

    public override void Accept(IQueryExpressionVisitor visitor)
        => visitor.VisitExist(this);
}
