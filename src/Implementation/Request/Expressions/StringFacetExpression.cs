/*
 * Describes a facet request on a string field and renders it in query syntax, writing only the
 * arguments that were given. It also reports its filters and limit as request metadata. All state
 * is set once, in the constructor.
 */
using Dalnonix.Graph.Cms.Query.Abstractions;

namespace Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions;

internal class StringFacetExpression : IFacetExpression
{
    public string FieldName { get; }
    public IEnumerable<string>? Filters { get; }
    public int? Limit { get; }
    public OrderType? OrderType { get; }
    public OrderDirection? Direction { get; }

    public StringFacetExpression(
        string fieldName,
        IEnumerable<string>? filters = null,
        int? limit = null,
        OrderType? orderType = null,
        OrderDirection? direction = null)
    {
        FieldName = fieldName;
        Filters = filters;
        Limit = limit;
        OrderType = orderType;
        Direction = direction;
    }

    public string ToGraphQL()
    {
        // With no non-empty filters, no limit and no ordering, only the bare field name is
        // written, for example category.
        if (Filters?.Any() != true && Limit is null && OrderType is null && Direction is null)
            return FieldName;

        var parameters = new List<string>();

        if (Filters?.Any() == true)
        {
            // Each filter is escaped and quoted, so filters a and b with limit 5 give
            // category(filters: ["a", "b"], limit: 5).
            var quotedFilters = string.Join(", ", Filters.Select(f => $"\"{ExpressionHelper.EscapeGraphQLString(f)}\""));
            parameters.Add($"filters: [{quotedFilters}]");
        }

        if (Limit is not null)
            parameters.Add($"limit: {Limit.Value}");

        if (OrderType is not null)
            parameters.Add($"orderType: {OrderType.Value}");

        if (Direction is not null)
        {
            // Direction goes into the orderBy argument, apart from orderType.
            var orderDir = Direction.Value == OrderDirection.Ascending ? "ASC" : "DESC";
            parameters.Add($"orderBy: {orderDir}");
        }

        return $"{FieldName}({string.Join(", ", parameters)})";
    }

    public FacetRequestMetadata GetRequestMetadata()
    {
        // A null filter list becomes an empty array, so HasFilter is false for both null and empty
        // filters.
        var filters = Filters?.ToArray() ?? [];
        return new FacetRequestMetadata(
            HasFilter: filters.Length > 0,
            Selected: false,
            Filters: filters,
            Limit: Limit);
    }
}
