/*
 * Renders one level of the expression tree as GraphQL text, indenting two spaces per depth level.
 */
using System.Globalization;
using System.Text;

namespace Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions;

internal class ExpressionBranch<T> : Dictionary<string, IExpressionNode<T>>, IExpressionNode<T> where T : IQueryExpression
{
    public void AppendGraphQl(StringBuilder builder, int depth)
    {
        var indent = new string(' ', depth * 2);

        foreach ((var key, IExpressionNode<T> node) in this)
        {
            switch (node)
            {
                // A leaf's dictionary key is not written here; only the leaf's criteria lines are.
                case ExpressionLeaf<T> leaf:
                    leaf.AppendGraphQl(builder, depth);
                    break;

                // For key "Content" at depth 1, this writes "  Content {", renders the children at
                // depth 2 (four spaces), then writes "  }".
                case ExpressionBranch<T> branch:
                    _ = builder.AppendLine(CultureInfo.InvariantCulture, $"{indent}{key} {{");
                    branch.AppendGraphQl(builder, depth + 1);
                    _ = builder.AppendLine(CultureInfo.InvariantCulture, $"{indent}}}");
                    break;
            }
        }
    }
}
