/*
 * Represents a prefix match on one field: visitors receive it through VisitStartsWith, and its
 * Criteria builds a StartsWithCriteria with the same field and value.
 */
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;

namespace Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions;

internal record StartsWithFilterExpression(string FieldName, string Value) : FilterExpression(FieldName)
{
    public override IGraphQlCriteria Criteria => new StartsWithCriteria(FieldName, Value);

    public override void Accept(IQueryExpressionVisitor visitor)
    {
        visitor.VisitStartsWith(this);
    }
}
