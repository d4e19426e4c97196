using Dalnonix.Graph.Cms.Query.Filtering;
using Dalnonix.Graph.Cms.Query.Implementation;
using System.Linq.Expressions;

namespace Dalnonix.Graph.Cms.Query.Abstractions;

/// <summary>
/// Queryable interface allows simple queries for custom types.
/// </summary>
public interface ISearchableQuery : IQuery
{
    /// <summary>
    /// Search content.
    /// </summary>
    /// <param name="query"></param>
    /// <returns></returns>
    ISearchFieldQuery SearchFor(string query);
}

/// <summary>
/// Queryable interface allows simple queries for custom types.
/// </summary>
/// <typeparam name="T"></typeparam>
public interface ISearchableQuery<T> : IQuery<T>
    where T : class
{
    /// <summary>
    /// Search content.
    /// </summary>
    /// <param name="query"></param>
    /// <returns></returns>
    ISearchFieldQuery<T> SearchFor(string query);
}
