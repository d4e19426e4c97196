/*
 * Shared base for comparison criteria: subclasses render their filter through one helper that
 * nests dotted field paths and formats the value by its runtime type.
 */
using System.Globalization;
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Utilities;

namespace Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;

internal abstract record BaseCriteria : IGraphQlCriteria
{
    public abstract string ToGraphQlFilter();

    protected string ToGraphQlFilterInternal(string comparison, string field, object? value)
    {
        // Dotted paths nest from the inside out: a.b with eq and 5 gives a: { b: { eq: 5 } }.
        if (field.Contains('.'))
        {
            var fieldParts = field.Split('.');
            var lastPart = $"{fieldParts[fieldParts.Length - 1]}: {{ {comparison}: {FormatValue(value)} }}";

            for (int i = fieldParts.Length - 2; i >= 0; i--)
            {
                lastPart = fieldParts[i] + ": { " + lastPart + " }";
            }
            return lastPart;
        }

        return $"{field}: {{ {comparison}: {FormatValue(value)} }}";
    }

    protected virtual string FormatValue(object? value)
    {
        // Case order matters: DateTime is also IFormattable, so it must match first. Strings and
        // dates are escaped and quoted, and a DateTimeOffset is turned to UTC first. Guids become
        // lowercase hex without hyphens. Numbers use the invariant culture, so 1.5 never becomes
        // 1,5.
        return value switch
        {
            string s => $"\"{s.EscapeGraphQLString()}\"",
            true => "true",
            false => "false",
            DateTime dt => $"\"{FormatHelper.FormatGraphQLDateTime(dt).EscapeGraphQLString()}\"",
            DateTimeOffset dto => $"\"{FormatHelper.FormatGraphQLDateTime(dto.UtcDateTime).EscapeGraphQLString()}\"",
            Guid guid => $"\"{guid.ToString("N").ToLowerInvariant()}\"",
            var v when v is IFormattable formattable => formattable.ToString(null, CultureInfo.InvariantCulture),
            null => "null",
            _ => value.ToString() ?? "null"
        };
    }
}
