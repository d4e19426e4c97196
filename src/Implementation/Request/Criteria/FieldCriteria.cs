/*
 * Renders just the field name, or an empty string when Name is null; Alias is not rendered.
 */
using Dalnonix.Graph.Cms.Query.Abstractions;

namespace Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;

internal record FieldCriteria(string Name, string? Alias = null) : IGraphQlCriteria
{
    public string ToGraphQlFilter()
        => Name ?? "";
}
