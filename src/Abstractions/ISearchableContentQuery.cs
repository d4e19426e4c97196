using EPiServer.Core;
using EPiServer.DataAbstraction;
using Dalnonix.Graph.Cms.Query.Filtering;
using Dalnonix.Graph.Cms.Query.Implementation;
using System.Linq.Expressions;
using System.Security.Principal;

namespace Dalnonix.Graph.Cms.Query.Abstractions;

/// <summary>
/// GraphQueryable interface for creating queries scoped to a specific content type with search capabilities.
/// </summary>
/// <typeparam name="T"></typeparam>
public interface ISearchableContentQuery<T> : IContentQuery<T>
    where T : class, IContentData
{
    /// <summary>
    /// Search content.
    /// </summary>
    /// <param name="query"></param>
    /// <returns></returns>
    ISearchFieldContentQuery<T> SearchFor(string query);
}
