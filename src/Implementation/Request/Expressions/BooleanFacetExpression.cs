/*
 * Describes a facet on a true/false field with an optional selected value and an optional limit.
 * ToGraphQL renders the facet selection and adds only the arguments that are set, and
 * GetRequestMetadata reports the same selection.
 */
using System;
using System.Collections.Generic;

namespace Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions;

internal class BooleanFacetExpression : IFacetExpression
{
    public string FieldName { get; }

    public bool? Selected { get; }

    public int? Limit { get; }

    public BooleanFacetExpression(string fieldName, bool? selected = null, int? limit = null)
    {
        FieldName = fieldName;
        Selected = selected;
        Limit = limit;
    }

    public string ToGraphQL()
    {
        // With neither option set, only the bare field name is returned.
        if (!Selected.HasValue && !Limit.HasValue)
        {
            return FieldName;
        }

        var arguments = new List<string>();

        if (Selected.HasValue)
        {
            // For example, Selected false with Limit 5 on field Featured gives Featured(filters:
            // ["false"], limit: 5).
            arguments.Add($$"""filters: ["{{FilterValue(Selected.Value)}}"]""");
        }

        if (Limit.HasValue)
        {
            arguments.Add($"limit: {Limit.Value}");
        }

        return FieldName + "(" + string.Join(", ", arguments) + ")";
    }

    /// <summary>
    /// Selected here is true only for a true selection; a false selection still counts as a filter,
    /// with the value "false".
    /// </summary>
    public FacetRequestMetadata GetRequestMetadata() => new(
        HasFilter: Selected.HasValue,
        Selected: Selected != null && Selected.Value,
        Filters: Selected is null ? Array.Empty<string>() : new[] { FilterValue(Selected.Value) },
        Limit: Limit
    );

    private static string FilterValue(bool selected) => selected ? "true" : "false";
}
