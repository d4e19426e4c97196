using Dalnonix.Graph.Cms.Query.Implementation;
using System;
using System.Linq.Expressions;

namespace Dalnonix.Graph.Cms.Query.Abstractions;

/// <summary>
/// Ordered Queryable interface allows stacking of ordering operations.
/// </summary>
/// <typeparam name="T"></typeparam>
public interface IOrderedQuery<T> : IOutputFields<T>, IToGraphQLString, IGetAsync<T>
    where T : class
{
    /// <summary>
    /// Order search results.
    /// </summary>
    /// <param name="fieldName"></param>
    /// <param name="direction"></param>
    /// <returns></returns>
    IOrderedQuery<T> ThenBy(string fieldName, OrderDirection direction);

    /// <summary>
    /// Order search results.
    /// </summary>
    /// <typeparam name="TProperty"></typeparam>
    /// <param name="selector"></param>
    /// <param name="direction"></param>
    /// <returns></returns>
    IOrderedQuery<T> ThenBy<TProperty>(Expression<Func<T, TProperty>> selector, OrderDirection direction);
}
