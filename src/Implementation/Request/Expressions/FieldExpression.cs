/*
 * Models a field selection with an optional alias. Criteria builds a FieldCriteria from both, and
 * Accept calls VisitField.
 */
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;

namespace Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions;

internal record FieldExpression(string Name, string? Alias = null) : IQueryExpression
{
    public IGraphQlCriteria Criteria => new FieldCriteria(this.Name, this.Alias);

    public void Accept(IQueryExpressionVisitor visitor)
        => visitor.VisitField(this);
}
