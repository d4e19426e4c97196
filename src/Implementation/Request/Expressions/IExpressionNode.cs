/*
 * Appends an expression node's GraphQL text to a shared StringBuilder at a given depth.
 */
using System.Text;

namespace Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions;

interface IExpressionNode<T>
    where T : IQueryExpression
{
    void AppendGraphQl(StringBuilder builder, int depth);
}
