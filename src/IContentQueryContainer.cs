using System.Collections.Generic;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using EPiServer.Core;
using Dalnonix.Graph.Cms.Query.Abstractions;

namespace Dalnonix.Graph.Cms.Query;

/// <summary>
/// Defines the public contract for CMS query builders with CMS-specific features.
/// Supports fluent chaining and typed or JSON query execution.
/// </summary>
public interface IContentQueryContainer
{
    /// <summary>
    /// Adds a new strongly-typed CMS content query to the container and returns it for chaining.
    /// </summary>
    /// <typeparam name="T">Type of content data.</typeparam>
    /// <returns>Type-specific query for chaining.</returns>
    ISearchableContentQuery<T> AddContentQuery<T>()
        where T : class, IContentData;

    /// <summary>
    /// Adds a strongly-typed query to the container and returns it for chaining.
    /// </summary>
    /// <typeparam name="T">Type of object.</typeparam>
    /// <returns>Type-specific query for chaining.</returns>
    ISearchableQuery<T> AddQuery<T>()
        where T : class;

    /// <summary>
    /// Adds a string-typed query to the container and returns it for chaining.
    /// </summary>
    /// <param name="graphObjectName">Name of the graph object.</param>
    /// <returns>Type-specific query for chaining.</returns>
    ISearchableQuery AddQuery(string graphObjectName);

    /// <summary>
    /// Executes the query using default authentication and returns a collection of strongly-typed CMS content items.
    /// </summary>
    /// <typeparam name="T">Type of content data.</typeparam>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Content result containing typed CMS items.</returns>
    Task<IContentResult<T>> GetAsync<T>(CancellationToken cancellationToken = default) where T : class;

    /// <summary>
    /// Executes the query using specified authentication options and returns a collection of strongly-typed CMS content items.
    /// </summary>
    /// <typeparam name="T">Type of content data.</typeparam>
    /// <param name="authOptions">Authentication options for the query.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Content result containing typed CMS items.</returns>
    Task<IContentResult<T>> GetAsync<T>(QueryAuthOptions authOptions, CancellationToken cancellationToken = default) where T : class;

    /// <summary>
    /// Executes the query using specified request options (auth + cache) and returns a collection of strongly-typed CMS content items.
    /// </summary>
    Task<IContentResult<T>> GetAsync<T>(QueryAuthOptions authOptions, QueryCacheOptions cacheOptions, CancellationToken cancellationToken = default) where T : class;

    /// <summary>
    /// Executes the query using default authentication options and returns a single strongly-typed CMS content item.
    /// </summary>
    /// <typeparam name="T">Type of content data (must be Dalnonix CMS content).</typeparam>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Single content result that contains a single CMS service content item.</returns>
    Task<ISingleContentResult<T>> GetSingleAsync<T>(CancellationToken cancellationToken = default) where T : class;

    /// <summary>
    /// Executes a query using specified authentication options and returns a single strongly-typed CMS content item.
    /// </summary>
    /// <typeparam name="T">Type of content data (must be Dalnonix CMS content).</typeparam>
    /// <param name="authOptions">Authentication options for the query.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Single content result that contains a single CMS service content item.</returns>
    Task<ISingleContentResult<T>> GetSingleAsync<T>(QueryAuthOptions authOptions, CancellationToken cancellationToken = default) where T : class;

    /// <summary>
    /// Executes a query using the specified authentication and cache options and returns a single strongly-typed CMS content item.
    /// </summary>
    Task<ISingleContentResult<T>> GetSingleAsync<T>(QueryAuthOptions authOptions, QueryCacheOptions cacheOptions, CancellationToken cancellationToken = default) where T : class;

    /// <summary>
    /// Executes the query using default authentication options and return a single strongly-typed CMS content item, or null if no content found.
    /// </summary>
    /// <typeparam name="T">Type of content data (must be Dalnonix CMS content).</typeparam>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Single content result that contains a single CMS service content item or null if not found.</returns>
    Task<ISingleContentResult<T>> GetSingleOrDefaultAsync<T>(CancellationToken cancellationToken = default) where T : class;

    /// <summary>
    /// Executes a query using specified authentication options and return a single strongly-typed CMS content item, or null if no content found.
    /// </summary>
    /// <typeparam name="T">Type of content data (must be Dalnonix CMS content).</typeparam>
    /// <param name="authOptions">Authentication options for the query.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Single content result that contains a single CMS service content item or null if not found.</returns>
    Task<ISingleContentResult<T>> GetSingleOrDefaultAsync<T>(QueryAuthOptions authOptions, CancellationToken cancellationToken = default) where T : class;

    /// <summary>
    /// Executes a query using the specified authentication and cache options and return a single strongly-typed CMS content item, or null if no content found.
    /// </summary>
    Task<ISingleContentResult<T>> GetSingleOrDefaultAsync<T>(QueryAuthOptions authOptions, QueryCacheOptions cacheOptions, CancellationToken cancellationToken = default) where T : class;

    /// <summary>
    /// Executes the query using specified authentication options and returns results as raw JSON.
    /// </summary>
    /// <param name="authOptions">Authentication options for the query.</param>
    /// <param name="cacheOptions">Options for caching the query result.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Content result containing JSON data.</returns>
    Task<IContentResult<JsonElement>> GetAsync(QueryAuthOptions authOptions, QueryCacheOptions cacheOptions, CancellationToken cancellationToken = default);

    /// <summary>
    /// Executes the query using specified authentication options and return a single item result as raw JSON.
    /// </summary>
    /// <param name="authOptions">Authentication options for the query.</param>
    /// <param name="cacheOptions">Options for caching the query result.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Single content result containing JSON data of item.</returns>
    Task<ISingleContentResult<JsonElement>> GetSingleAsync(QueryAuthOptions authOptions, QueryCacheOptions cacheOptions, CancellationToken cancellationToken = default);

    /// <summary>
    /// Executes the query using specified authentication options and return a single item result as raw JSON, or null if item not found.
    /// </summary>
    /// <param name="authOptions">Authentication options for the query.</param>
    /// <param name="cacheOptions">Options for caching the query result.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Single content result containing JSON data of item.</returns>
    Task<ISingleContentResult<JsonElement>> GetSingleOrDefaultAsync(QueryAuthOptions authOptions, QueryCacheOptions cacheOptions, CancellationToken cancellationToken = default);

    /// <summary>
    /// Executes the query using default auth configuration and returns results in as IContent.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Content result containing ResultData as IContent[].</returns>
    Task<IGetAsContentResult<IContent>> GetAsContentAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Executes the query using specified authentication options and returns results in as IContent.
    /// </summary>
    /// <param name="authOptions">Authentication options for the query.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Content result containing ResultData as IContent[].</returns>
    Task<IGetAsContentResult<IContent>> GetAsContentAsync(QueryAuthOptions authOptions, CancellationToken cancellationToken = default);

    /// <summary>
    /// Executes the query using specified authentication options and returns results in as IContent.
    /// </summary>
    /// <param name="authOptions">Authentication options for the query.</param>
    /// <param name="cacheOptions">Options for caching the query result.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Content result containing ResultData as IContent[].</returns>
    Task<IGetAsContentResult<IContent>> GetAsContentAsync(QueryAuthOptions authOptions, QueryCacheOptions cacheOptions, CancellationToken cancellationToken = default);

    /// <summary>
    /// Executes the query using specified authentication options and returns as asynchronous sequence of JSON results.
    /// </summary>
    /// <param name="authOptions">Authentication options for the query.</param>
    /// <param name="pageSize">The number of items to fetch per page.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Async enumerable of JSON data.</returns>
    IAsyncEnumerable<JsonElement> GetAsyncEnumerable(QueryAuthOptions authOptions, int pageSize = Utilities.Defaults.PageSize, CancellationToken cancellationToken = default);

    /// <summary>
    /// Executes the query using default auth options and returns results as asynchronous sequence of strongly typed CMS results.
    /// </summary>
    /// <typeparam name="T">Type of CMS result list.</typeparam>
    /// <param name="pageSize">The number of items to fetch per page.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Async enumerable of typed CMS items.</returns>
    IAsyncEnumerable<T> GetAsyncEnumerable<T>(int pageSize = Utilities.Defaults.PageSize, CancellationToken cancellationToken = default) where T : class;

    /// <summary>
    /// Executes the query using specified authentication options and returns results as asynchronous sequence of strongly typed CMS results.
    /// </summary>
    /// <typeparam name="T">Type of CMS result list.</typeparam>
    /// <param name="authOptions">Authentication options for the query.</param>
    /// <param name="pageSize">The number of items to fetch per page.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Async enumerable of typed CMS items.</returns>
    IAsyncEnumerable<T> GetAsyncEnumerable<T>(QueryAuthOptions authOptions, int pageSize = Utilities.Defaults.PageSize, CancellationToken cancellationToken = default) where T : class;

    /// <summary>
    /// Executes the query using default auth configuration and returns results as asynchronous sequence casting them into IContent.
    /// </summary>
    /// <param name="pageSize">The number of items to fetch per page.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Async enumerable of IContent items.</returns>
    IAsyncEnumerable<IContent> GetAsContentAsyncEnumerable(int pageSize = Utilities.Defaults.PageSize, CancellationToken cancellationToken = default);

    /// <summary>
    /// Executes the query using specified authentication options and returns results as asynchronous sequence of IContent.
    /// </summary>
    /// <param name="authOptions">Authentication options for the query.</param>
    /// <param name="pageSize">The number of items to fetch per page.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Async enumerable of IContent items.</returns>
    IAsyncEnumerable<IContent> GetAsContentAsyncEnumerable(QueryAuthOptions authOptions, int pageSize = Utilities.Defaults.PageSize, CancellationToken cancellationToken = default);

    /// <summary>
    /// Enescapes the valid GraphQL query string that can be used with the Content Graph API.
    /// </summary>
    /// <returns>Unescaped GraphQL query string.</returns>
    string ToGraphQL();
}
