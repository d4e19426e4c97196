/*
 * Holds a caller-supplied filter string and returns it unchanged as the criteria text, with no
 * parsing, field mapping or validation applied.
 */
using Dalnonix.Graph.Cms.Query.Abstractions;

namespace Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;

/// <summary>
/// Criteria that emits a raw GraphQL filter argument string (e.g. <c>filter: { ... }</c>), bypassing
/// the internal filter type system entirely.
/// </summary>
internal class VerbatimCriteria : IGraphQlCriteria
{
    private readonly string _value;

    public VerbatimCriteria(string value) => _value = value;

    public string ToGraphQlFilter() => _value;
}
