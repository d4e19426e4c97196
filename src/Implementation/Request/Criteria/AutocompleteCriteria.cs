/*
 * Renders the argument list for one autocomplete field, with the value escaped and quoted and the
 * limit added only when it has a value.
 */
using System.Globalization;
using System.Text;
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Utilities;

namespace Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;

internal record AutocompleteCriteria(string FieldName, string Value, int? Limit = null) : IGraphQlCriteria
{
    public string ToGraphQlFilter()
    {
        var stringBuilder = new StringBuilder();

        // Only the last dotted segment is kept, so author.name with value x gives name(value:
        // "x").
        var field = this.FieldName.Split(".").LastOrDefault() ?? FieldName;
        stringBuilder.Append(field);

        var escapedValue = Value.EscapeGraphQLString();
        stringBuilder.Append(
            CultureInfo.InvariantCulture, $"(value: \"{escapedValue}\"");
        if (Limit.HasValue)
            stringBuilder.Append(CultureInfo.InvariantCulture, $", limit: {Limit.Value}");
        stringBuilder.Append(')');

        return stringBuilder.ToString();
    }
}
