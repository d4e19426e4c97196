/*
 * Filters one field by comparing it with a value under the given operator. It builds a new
 * ComparisonCriteria on each read and dispatches to VisitComparison.
 */
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;

namespace Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions;

internal record ComparisonFilterExpression(string FieldName, ComparisonOperator Operator, object Value, int? Boost = null)
    : FilterExpression(FieldName)
{
    public override IGraphQlCriteria Criteria =>
        new ComparisonCriteria(FieldName, Operator, Value);

    public override void Accept(IQueryExpressionVisitor visitor) => visitor.VisitComparison(this);
}
