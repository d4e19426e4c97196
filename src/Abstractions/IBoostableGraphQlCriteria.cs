namespace Dalnonix.Graph.Cms.Query.Abstractions;

/// <summary>
/// Extended interface for filter expressions that support relevance boosting.
/// Allows optional boost parameter without changing the base IFilterExpression signature.
/// </summary>
internal interface IBoostableGraphQlCriteria : IGraphQlCriteria
{
    /// <summary>
    /// Generates filter expression with optional boost parameter.
    /// </summary>
    /// <param name="boost">Boost value (0 = omit boost parameter).</param>
    /// <returns>Filter expression with or without boost.</returns>
    string ToGraphQlFilterWithBoost(int boost);
}
