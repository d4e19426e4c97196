using EPiServer.Core;
using Dalnonix.Graph.Cms.Query.Implementation;
using System;
using System.Linq.Expressions;

namespace Dalnonix.Graph.Cms.Query.Abstractions;

/// <summary>
/// Queryable interface for creating queries scoped to a specific content type with ordering capabilities.
/// </summary>
/// <typeparam name="T"></typeparam>
public interface IOrderedContentQuery<T> : IContentQuery<T>
    where T : class, IContentData
{
    /// <summary>
    /// Order search results.
    /// </summary>
    /// <param name="fieldName"></param>
    /// <param name="direction"></param>
    /// <returns></returns>
    IOrderedContentQuery<T> ThenBy(string fieldName, OrderDirection direction);

    /// <summary>
    /// Order search results.
    /// </summary>
    /// <param name="selector"></param>
    /// <param name="direction"></param>
    /// <typeparam name="TProperty"></typeparam>
    /// <returns></returns>
    IOrderedContentQuery<T> ThenBy<TProperty>(Expression<Func<T, TProperty>> selector, OrderDirection direction);
}
