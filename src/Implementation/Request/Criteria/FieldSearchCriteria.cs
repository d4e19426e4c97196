/*
 * Renders a text search on one field as a filter fragment. ToGraphQlFilter starts at depth 0.
 * There a dotted field name is expanded into nested objects, and a plain name is written as Name:
 * { ... }. The object body is the operator fragment, an optional boost, and then each criterion in
 * the InnerCriteria chain. Each of those is rendered without braces at a growing depth, so from
 * depth 1 on only its operator and boost appear.
 */
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions;
using Dalnonix.Graph.Cms.Query.Utilities;
using System.Globalization;
using System.Text;

namespace Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;

internal class FieldSearchCriteria : IGraphQlCriteria
{
    public string? FieldName { get; init; }

    public string? Query { get; init; }

    public SearchOperator SearchOperator { get; init; }

    public int Boost { get; init; }

    public string? HighlightTag { get; init; }

    public FieldSearchCriteria? InnerCriteria { get; set; }

    public FieldSearchCriteria(string? fieldName,
        string? query,
        SearchOperator searchOperator,
        int boost,
        string? highlight,
        FieldSearchCriteria? criteria = null)
    {
        FieldName = fieldName;
        Query = query;
        SearchOperator = searchOperator;
        Boost = boost;
        HighlightTag = highlight;
        InnerCriteria = criteria;
    }

    /// <summary>
    /// Only depth 0 writes the field name; deeper calls come from a parent's chain and add only
    /// search content, with braces only when the caller asks for them.
    /// </summary>
    private string ToGraphQl(int depth = 0, bool includeContainingBraces = true)
    {
        // Build proper nested structure from the beginning for nested fields
        if (depth == 0 && FieldName != null && FieldName.Contains('.'))
        {
            return BuildNestedFilter();
        }

        var builder = new StringBuilder();

        if (depth == 0)
        {
            // Single field - use traditional format
            builder.Append(CultureInfo.InvariantCulture, $" {FieldName}: ");
        }

        if (includeContainingBraces)
            builder.Append("{ ");

        builder.Append(BuildSearchContent(depth));

        if (includeContainingBraces)
            builder.Append(" }");

        return builder.ToString();
    }

    private string BuildNestedFilter()
    {
        if (FieldName == null)
        {
            return string.Empty;
        }

        // Example: "Content.Title" with Phrase and query x gives " Content: { Title: { phrase: "x"
        // } }"; starting at depth 1 keeps chained criteria from repeating a field name.
        var fieldParts = FieldName.Split('.');

        //build up the nest from the inside, and out
        var depth = 1;
        var searchContent = BuildSearchContent(depth);

        // Build from deepest field up to root
        var nestedContent = fieldParts[^1] + ": { " + searchContent + " }";

        for (var i = fieldParts.Length - 2; i >= 0; i--)
        {
            nestedContent = fieldParts[i] + ": { " + nestedContent + " }";
        }

        return " " + nestedContent;
    }

    private string BuildOperatorFragment()
    {
        // The query is escaped before it is quoted; a null query renders as an empty quoted
        // string.
        var escapedQuery = FormatHelper.EscapeGraphQLString(Query ?? string.Empty);
        // Fuzzy adds fuzzy: true next to contains, and any operator not listed renders as match.
        string operatorFragment = SearchOperator switch
        {
            SearchOperator.Phrase => $"phrase: \"{escapedQuery}\"",
            SearchOperator.Fuzzy => $"contains: \"{escapedQuery}\", fuzzy: true",
            SearchOperator.Wildcard => $"like: \"{escapedQuery}\"",
            SearchOperator.StartsWith => $"startsWith: \"{escapedQuery}\"",
            SearchOperator.Eq => $"eq: \"{escapedQuery}\"",
            _ => $"match: \"{escapedQuery}\""
        };

        return operatorFragment;
    }

    private string BuildSearchContent(int depth)
    {
        var builder = new StringBuilder();

        builder.Append(BuildOperatorFragment());

        // A boost of zero or less is left out.
        if (Boost > 0)
        {
            builder.Append(CultureInfo.InvariantCulture, $", boost: {Boost}");
        }

        var inner = InnerCriteria;
        if (inner is not null)
        {
            builder.Append(", ");
            builder.Append(inner.ToGraphQl(depth + 1, includeContainingBraces: false));
        }

        return builder.ToString();
    }

    public string ToGraphQlFilter()
    {
        return ToGraphQl();
    }
}
