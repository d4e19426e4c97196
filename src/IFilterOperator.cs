namespace Dalnonix.Graph.Cms.Query;

/// <summary>
/// Defines the interface for filter operators that can generate filter expressions for a field.
/// </summary>
/// <typeparam name="T">The type of value this operator applies to.</typeparam>
internal interface IFilterOperator<T>
{
    /// <summary>
    /// Creates an filter expression based on this operator.
    /// </summary>
    /// <param name="fieldName">Name of the field to filter on.</param>
    /// <returns>A filter expression that can be applied to the specified field.</returns>
    IFilterExpression ToFilterExpression(string fieldName);
}
