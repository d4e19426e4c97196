/*
 * Models a factor filter on one field; Criteria builds a new FactorCriteria from the value and
 * modifier, and Accept dispatches to VisitFactor.
 */
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;

namespace Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions;

internal record FactorFilterExpression(string FieldName, float Value, FactorModifier Modifier) : FilterExpression(FieldName)
{
    public override IGraphQlCriteria Criteria => new FactorCriteria(this.FieldName, this.Value, this.Modifier);

    public override void Accept(IQueryExpressionVisitor visitor)
        => visitor.VisitFactor(this);
}
