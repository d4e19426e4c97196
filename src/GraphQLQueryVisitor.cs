using System;
using System.Text;
using Dalnonix.Graph.Cms.Query.Implementation;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions;
using Dalnonix.Graph.Cms.Query.Visitors;

namespace Dalnonix.Graph.Cms.Query;

/// <summary>
/// This class visits a graph QL query expression and produce a textual query based on visitor
/// </summary>
internal class GraphQLQueryVisitor : IQueryExpressionVisitor
{
    private int _indentLevel = 0;
    private readonly StringBuilder _output = new();

    public GraphQLQueryVisitor()
    {
    }
    
    public void Clear()
    {
        _indentLevel = 0;
        _output.Clear();
    }

    public string GetQuery()
    {
        return _output.ToString();
    }

    public virtual void VisitQueryCollection(QueryExpressionCollection expressionCollection)
    {
        foreach (var expression in expressionCollection)
        {
            VisitQuery(expression);
        }
    }

    public virtual void VisitQuery(QueryExpression expression)
    {
        _output.AppendLine($"query {expression.TypeName}Query {{");
        _indentLevel++;

        WriteIndented(expression.TypeName ?? "");

        var args = new List<string>();
        
        // Handle where expressions
        var whereClauseVisitor = new WhereClauseVisitor();
        if (expression.Expressions.Any(o => o is QueryExpression))
        {
            throw new NotSupportedException($"Unsupported expression types: {string.Join(", ", expression.Expressions.Where(o => o is QueryExpression).Select(o => o.GetType().Name))}");
        }
        
        // Root expression of a query should be implicit AndExpression
        var exp = new AndExpression(expression.Expressions);
        exp.Accept(whereClauseVisitor);
        
        var where = whereClauseVisitor.GetQuery();
        if (!string.IsNullOrEmpty(where))
        {
            args.Add("where:{" + where + "}");
        }

        // Handle take
        if (expression.Limit.HasValue)
        {
            args.Add($"limit:{expression.Limit}");
        }

        if (expression.Skip.HasValue)
        {
            args.Add($"skip:{expression.Skip}");
        }

        if (args.Count > 0)
        {
            _output.Append($"({string.Join(" ", args)})");
        }

        _output.AppendLine(" {");
        _indentLevel++;

        if (expression.Fields.Count > 0)
        {
            WriteIndented("items {");
            _indentLevel++;

            foreach (var field in expression.Fields)
            {
                field.Accept(this);
            }

            _indentLevel--;
            WriteIndented("}");
        }
        else
        {
            WriteIndented("items { _id _metadata { key version locale } }");
        }

        _indentLevel--;
        WriteIndented("}");
        _indentLevel--;
        _output.AppendLine("}");
    }

    public virtual void VisitField(FieldExpression expression)
    {
        WriteIndentedLine(expression.Criteria.ToGraphQlFilter());
    }

    public void VisitFullText(FullTextSearchExpression expression)
    {
        var searchOption = expression.Operator switch
        {
            SearchOperator.Match => "match",
            SearchOperator.Phrase => "phrase",
            SearchOperator.Fuzzy => "fuzzy",
            SearchOperator.Wildcard => "wildcard",
            _ => "match"
        };

        _output.Append($"_fulltext: {{ {searchOption}: \"{EscapeString(expression.Query)}\"");

        if (expression.Boost > 0)
        {
            _output.Append($", boost: {expression.Boost}");
        }

        if (!string.IsNullOrEmpty(expression.HighlightTag))
        {
            _output.Append($", highlight: \"{EscapeString(expression.HighlightTag)}\"");
        }

        _output.Append(" }");
    }

    public void VisitEquals(EqualityFilterExpression expression)
    {
        var formattedValue = Utilities.FormatHelper.FormatValue(expression.Value);
        _output.Append($"{expression.FieldName}: {{ eq: {formattedValue} }}");
    }

    public void VisitComparison(ComparisonFilterExpression expression)
    {
        var operator_str = expression.Operator switch
        {
            ComparisonOperator.GreaterThan => "gt",
            ComparisonOperator.GreaterThanOrEqual => "gte",
            ComparisonOperator.LessThan => "lt",
            ComparisonOperator.LessThanOrEqual => "lte",
            _ => throw new ArgumentException($"Unknown comparison operator: {expression.Operator}")
        };

        var formattedValue = Utilities.FormatHelper.FormatValue(expression.Value);
        _output.Append($"{expression.FieldName}: {{ {operator_str}: {formattedValue} }}");
    }

    public void VisitContains(ContainsFilterExpression expression)
    {
        _output.Append($"{expression.FieldName}: {{ contains: \"{EscapeString(expression.Value?.ToString())}\" }}");
    }

    public void VisitIn(InFilterExpression expression)
    {
        _output.Append(expression.Criteria.ToGraphQlFilter());
    }

    public void VisitStartsWith(StartsWithFilterExpression expression)
    {
        _output.Append(expression.Criteria.ToGraphQlFilter());
    }

    public void VisitEndsWith(EndsWithFilterExpression expression)
    {
        _output.Append(expression.Criteria.ToGraphQlFilter());
    }

    public void VisitNot(NotFilterExpression filter)
    {
        _output.Append("not: { ");
        filter.InnerExpression.Accept(this);
        _output.Append(" }");
    }

    public void VisitAnd(AndExpression expression)
    {
        // Special case for single expression.
        if (expression.Expressions.Count() == 1)
        {
            expression.Expressions.First().Accept(this);
            return;
        }

        _output.Append("_and: [ ");
        foreach (var childExpression in expression.Expressions)
        {
            _output.Append("{ ");
            childExpression.Accept(this);
            _output.Append(" } ");
        }

        _output.Append(" ]");
    }

    public void VisitOr(OrExpression expression)
    {
        // Special case for single expression.
        if (expression.Expressions.Count() == 1)
        {
            expression.Expressions.First().Accept(this);
            return;
        }

        _output.Append("_or: [");
        foreach (var childExpression in expression.Expressions)
        {
            _output.Append("{ ");
            childExpression.Accept(this);
            _output.Append(" } ");
        }

        _output.Append(']');
    }

    public void VisitVerbatim(VerbatimExpression expression)
    {
        _output.Append(expression.Criteria.ToGraphQlFilter());
    }

    public void VisitOrderBy(OrderByExpression expression)
    {
        var dir = expression.Direction == OrderDirection.Ascending ? "ASC" : "DESC";
        _output.Append($"{expression.FieldName}: {dir}");
    }

    private void WriteIndented(string text)
    {
        _output.Append(new string(' ', _indentLevel * 2)).Append(text);
    }

    private void WriteIndentedLine(string text)
    {
        WriteIndented(text);
        _output.AppendLine();
    }

    private static string? EscapeString(string? value)
    {
        return value?.Replace("\\", "\\\\").Replace("\"", "\\\"");
    }
}
