using System;
using System.Linq.Expressions;
using EPiServer.Core;

namespace Dalnonix.Graph.Cms.Query.Abstractions;

/// <summary>
/// Strongly-typed content search that supports free-text queries, field-targeted ranking, and result tracking in Graph.
/// </summary>
/// <typeparam name="T">CMS content type returned by the search pipeline.</typeparam>
public interface ISearchFieldContentQuery<T> : IContentQuery<T>, IGetAsContentAsync<T>, IToGraphQLString,
    IContentFacetQuery<T>, IFacetQuery<T>, IOutputFields<T> where T : class, IContentData
{
    /// <summary>
    /// Adds a full text expression to the search request
    /// </summary>
    /// <param name="highlightTag">The HTML tag that surrounded the matched portion of query</param>
    /// <param name="boost">The boost factor. The bigger boost the higher ranking in the search result</param>
    [Obsolete("Use SearchFor(query, highlightTag, boost, synonymSlots) extension method instead. This method will be removed in a future version. Example: .SearchFor(\"search text\", highlightTag: \"mark\", boost: 5, SynonymSlot.One)")]
    ISearchFieldContentQuery<T> UsingFullText(string? highlightTag = null, int boost = 1);

    /// <summary>
    /// Specifies a field to search within for the query.
    /// </summary>
    /// <param name="field">An expression that is used to create the field name</param>
    /// <param name="boost">The boost factor. The bigger boost the higher ranking in the search result</param>
    /// <param name="highlightTag">The HTML tag that surrounded the matched portion of query</param>
    ISearchFieldContentQuery<T> UsingField(Expression<Func<T, object>> field, int boost = 0, string? highlightTag = null);

    /// <summary>
    /// Specifies a field to search within for the query.
    /// </summary>
    /// <param name="fieldName">The name of the field to search in</param>
    /// <param name="boost">The boost factor. The bigger boost the higher ranking in the search result</param>
    /// <param name="highlightTag">The HTML tag that surrounded the matched portion of query</param>
    ISearchFieldContentQuery<T> UsingField(string fieldName, int boost = 0, string? highlightTag = null);

    /// <summary>
    /// Tracks the results in Graph to be used with Dynamic Content and personalization
    /// </summary>
    IContentQuery<T> Track();

    /// <summary>
    /// Requests that the response excerpt be the best matching snippet around the match location.
    /// </summary>
    /// <param name="options">Optional configuration for high-priority term emphasis and snippet position.</param>
    ISearchFieldContentQuery<T> WithExcerpts(ExcerptOptions? options = null)
    {
        // Default implementation for compatibility - does nothing
        return this;
    }
}
