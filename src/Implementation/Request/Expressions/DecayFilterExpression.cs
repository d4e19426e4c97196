/*
 * Models a decay filter on one field; each read of Criteria builds a new DecayCriteria from
 * origin, scale and rate, and Accept calls VisitDecay.
 */
using System;
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;

namespace Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions;

internal record DecayFilterExpression(string FieldName, DateTime Origin, int Scale, float Rate) : FilterExpression(FieldName)
{
    public override IGraphQlCriteria Criteria => new DecayCriteria(this.FieldName, this.Origin, this.Scale, this.Rate);

    public override void Accept(IQueryExpressionVisitor visitor)
        => visitor.VisitDecay(this);
}
