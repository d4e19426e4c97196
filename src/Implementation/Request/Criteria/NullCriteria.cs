/*
 * Tests a field for null by emitting an eq or notEq filter against a null value.
 */
namespace Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;

/// <summary>
/// A field to test against a null property.  There are multiple types of nulls in Graph:
/// <br/> - Empty lists are not null, but they are empty.
/// <br/> - Missing fields are different from null properties too.
/// </summary>
/// <param name="Field"></param>
/// <param name="IsNull">If true, then assert the field is null.  If false, then test the field is not null.</param>
internal sealed record NullCriteria(string Field, bool IsNull) : BaseCriteria
{
    public override string ToGraphQlFilter()
    {
        // IsNull true selects eq and false selects notEq; the value passed is always null.
        return ToGraphQlFilterInternal(IsNull ? "eq" : "notEq", Field, null);
    }
}
