/*
 * Negates any criterion by wrapping its fragment: FieldCriteria("Title") gives _not: { Title }.
 */
using Dalnonix.Graph.Cms.Query.Abstractions;

namespace Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;

internal sealed record NotCriteria(IGraphQlCriteria Inner) : IGraphQlCriteria
{
    public string ToGraphQlFilter() => $"_not: {{ {Inner.ToGraphQlFilter()} }}";
}
