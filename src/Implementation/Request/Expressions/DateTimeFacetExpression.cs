/*
 * Describes a date facet on one field with an optional unit and value. It renders as the field
 * name followed by only the arguments that are set, in unit-then-value order.
 */
using System.Collections.Generic;

namespace Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions;

internal class DateTimeFacetExpression : IFacetExpression
{
    public string FieldName { get; }

    public FacetDateTimeUnit? Unit { get; }

    public int? Value { get; }

    public DateTimeFacetExpression(string fieldName, FacetDateTimeUnit? unit = null, int? value = null)
    {
        FieldName = fieldName;
        Unit = unit;
        Value = value;
    }

    public string ToGraphQL()
    {
        if (!Unit.HasValue && !Value.HasValue)
        {
            return FieldName;
        }

        var arguments = new List<string>();

        if (Unit.HasValue)
        {
            // The unit is written unquoted, using its enum member name, while a value alone gives,
            // for example, FieldName(value: 7).
            arguments.Add($"unit: {Unit.Value}");
        }

        if (Value.HasValue)
        {
            arguments.Add($"value: {Value.Value}");
        }

        return FieldName + "(" + string.Join(", ", arguments) + ")";
    }

    /// <summary>
    /// Always reports no request metadata, so unlike the boolean facet it records no filter
    /// selection.
    /// </summary>
    public FacetRequestMetadata GetRequestMetadata() => FacetRequestMetadata.None;
}
