/*
 * Renders a full-text search in one of two shapes. When field matches were added and rendering
 * starts at depth 0, it emits an _or list. That list holds one _fulltext object with this
 * criterion's operator and every chained criterion's operator, followed by one object per field
 * match collected along the whole InnerCriteria chain. Otherwise it emits a single _fulltext
 * object, whose body is this operator, its boost and the chained criteria rendered without braces
 * at growing depth. Boosts that are null, zero or negative are omitted.
 */
using System.Globalization;
using System.Text;
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions;
using Dalnonix.Graph.Cms.Query.Utilities;

namespace Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;

internal class FullTextCriteria : IGraphQlCriteria
{
    public string? Query { get; init; }

    public SearchOperator SearchOperator { get; init; }

    public int Boost { get; init; }

    public string? HighlightTag { get; init; }

    /// <summary>
    /// Gets the list of field-specific matches to include in the query.
    /// Each tuple contains the field name and optional boost value.
    /// </summary>
    public List<(string FieldName, int? Boost)> FieldMatches { get; } = [];

    public FullTextCriteria? InnerCriteria { get; set; }

    public FullTextCriteria(
        string? query,
        SearchOperator searchOperator,
        int boost,
        string? highlight,
        FullTextCriteria? criteria = null)
    {
        Query = query;
        SearchOperator = searchOperator;
        Boost = boost;
        HighlightTag = highlight;
        InnerCriteria = criteria;
    }

    /// <summary>
    /// Adds a field-specific match to the query.
    /// </summary>
    /// <param name="fieldName">The field to search within.</param>
    /// <param name="boost">Optional boost value for this field.</param>
    public void AddFieldMatch(string fieldName, int? boost)
    {
        FieldMatches.Add((fieldName, boost));
    }

    private string ToGraphQl(int depth = 0, bool includeContainingBraces = true)
    {
        // For field-specific criteria with _or wrapping
        var builder = new StringBuilder();

        // Only the root's own FieldMatches can select the _or shape; if only a chained criterion
        // has field matches, the standard shape is used and those matches are not rendered.
        if (FieldMatches.Count > 0 && depth == 0)
        {
            BuildFieldSpecificSearch(builder);
        }
        else
        {
            BuildStandardFullTextSearch(builder, depth, includeContainingBraces);
        }

        return builder.ToString();
    }

    /// <summary>
    /// Builds a field-specific search with an _or structure when FieldMatches are present.
    /// </summary>
    private void BuildFieldSpecificSearch(StringBuilder builder)
    {
        // Every field entry reuses this root operator fragment, so chained criteria add operators
        // only to the _fulltext entry.
        var operatorFragment = BuildOperatorFragment();

        builder.Append(" _or: [ ");

        // Add the base search on _fulltext field
        builder.Append($"{{ _fulltext: {{ {operatorFragment}");
        AppendBoost(builder, Boost);

        // Process inner criteria for the base fulltext field
        var inner = InnerCriteria;
        while (inner is not null)
        {
            builder.Append(", ");
            builder.Append(inner.BuildOperatorFragment());
            AppendBoost(builder, inner.Boost);
            inner = inner.InnerCriteria;
        }

        builder.Append(" } }");

        // Add each field-specific match with its own object, including nested fields
        foreach (var (fieldName, fieldBoost) in GetAllFieldMatches())
        {
            // Example: query cat with Match, boost 3 and field match (Title, 2) gives " _or: [ {
            // _fulltext: { match: "cat", boost: 3 } }, { Title: { match: "cat", boost: 2 } } ]".
            builder.Append($", {{ {fieldName}: {{ {operatorFragment}");
            AppendBoost(builder, fieldBoost);
            builder.Append(" } }");
        }

        builder.Append(" ]");
    }

    /// <summary>
    /// Traverses through InnerCriteria chain to collect all field matches.
    /// </summary>
    private IEnumerable<(string FieldName, int? Boost)> GetAllFieldMatches()
    {
        // Starts with this instance, so the root's matches come first, then each chained
        // criterion's matches in chain order.
        var current = this;
        while (current is not null)
        {
            foreach (var fieldMatch in current.FieldMatches)
            {
                yield return fieldMatch;
            }

            current = current.InnerCriteria;
        }
    }

    /// <summary>
    /// Builds a standard _fulltext search.
    /// </summary>
    private void BuildStandardFullTextSearch(StringBuilder builder, int depth, bool includeContainingBraces)
    {
        if (depth == 0)
        {
            builder.Append(" _fulltext: ");
        }

        // When braces are not wanted, only a space comes before the operator.
        var operatorFragment = $"{(includeContainingBraces ? "{" : "")} {BuildOperatorFragment()}";

        builder.Append(operatorFragment);
        AppendBoost(builder, Boost);

        var inner = InnerCriteria;
        if (inner is not null)
        {
            // Chained criteria render at depth 1 or more, so they write neither the _fulltext key
            // nor their own field matches. The chained criterion renders the rest of the chain.
            depth++;
            builder.Append(", ");
            builder.Append(inner.ToGraphQl(depth, includeContainingBraces: false));
        }

        if (includeContainingBraces)
        {
            builder.Append(" }");
        }
    }

    private string BuildOperatorFragment()
    {
        var escapedQuery = FormatHelper.EscapeGraphQLString(Query ?? string.Empty);
        // Only Phrase, Fuzzy and Wildcard have their own keyword here; StartsWith, Eq and any
        // other operator render as match.
        string operatorFragment = SearchOperator switch
        {
            SearchOperator.Phrase => $"phrase: \"{escapedQuery}\"",
            SearchOperator.Fuzzy => $"contains: \"{escapedQuery}\", fuzzy: true",
            SearchOperator.Wildcard => $"like: \"{escapedQuery}\"",
            _ => $"match: \"{escapedQuery}\""
        };

        return operatorFragment;
    }

    private static void AppendBoost(StringBuilder builder, int? boost)
    {
        // Null, zero and negative boosts are all left out.
        if (boost.HasValue && boost.Value > 0)
        {
            builder.Append(CultureInfo.InvariantCulture, $", boost: {boost.Value}");
        }
    }

    public string ToGraphQlFilter()
    {
        return ToGraphQl();
    }
}
