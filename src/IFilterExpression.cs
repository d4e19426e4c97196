/*
 * Query expression that also names the field its filter targets.
 */
namespace Dalnonix.Graph.Cms.Query;

/// <summary>
/// Represents a filter expression that can be applied to a field.
/// This interface is used to define filter conditions in queries.
/// </summary>
internal interface IFilterExpression : IQueryExpression
{
    string FieldName { get; }
}
