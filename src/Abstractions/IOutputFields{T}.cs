using System;
using System.Linq.Expressions;

namespace Dalnonix.Graph.Cms.Query.Abstractions;

/// <summary>
/// Output field selection interface for specifying which fields to return in the query results.
/// </summary>
/// <typeparam name="T">The source type containing the fields.</typeparam>
public interface IOutputFields<T> : IToGraphQLString
    where T : class
{
    /// <summary>
    /// Project the output fields to a different type.
    /// </summary>
    /// <param name="selectors"></param>
    /// <typeparam name="TProjection"></typeparam>
    /// <returns></returns>
    IGetAsync<TProjection> Fields<TProjection>(params Expression<Func<TProjection, object>>[] selectors)
        where TProjection : class;

    /// <summary>
    /// Specify cms source fields or properties directly to be returned in the results to reduce resource usage.
    /// </summary>
    /// <param name="fieldNames"></param>
    /// <typeparam name="TProjection"></typeparam>
    /// <returns></returns>
    IGetAsync<TProjection> Fields<TProjection>(params string[] fieldNames)
        where TProjection : class;
}
