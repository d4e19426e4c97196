/*
 * Groups autocomplete requests by field path and renders them as one indented autocomplete block,
 * leaving the nested field output to the hierarchy one level deeper. The filter form is the same
 * text rendered at depth zero.
 */
using System.Globalization;
using System.Text;
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions;

namespace Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;

internal class AutocompleteBlockCriteria : IGraphQlCriteria
{
    private readonly ExpressionHierarchy<AutocompleteExpression> _fields = new();

    public AutocompleteBlockCriteria(List<AutocompleteExpression> fields)
    {
        foreach (var field in fields)
        {
            _fields.AddExpression(field.FieldName, field);
        }
    }

    public string ToGraphQl(int depth = 0)
    {
        // With no fields the whole block is left out, rather than written as empty braces.
        if (_fields.Count == 0)
            return string.Empty;

        var builder = new StringBuilder();

        WriteIndent(builder, depth);
        builder.AppendLine(CultureInfo.InvariantCulture, $"autocomplete {{");

        _fields.AppendGraphQl(builder, depth + 1);

        WriteIndent(builder, depth);
        builder.Append(CultureInfo.InvariantCulture, $"}}");

        return builder.ToString();
    }

    public string ToGraphQlFilter()
    {
        return ToGraphQl();
    }

    /// <summary>
    /// Writes two spaces per level, so depth 2 gives four spaces.
    /// </summary>
    private void WriteIndent(StringBuilder builder, int depth)
    {
        for (int i = 0; i < depth; i++)
        {
            builder.Append("  ");
        }
    }
}
