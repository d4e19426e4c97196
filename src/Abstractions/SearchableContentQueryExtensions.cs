/*
 * Lets typed CMS content queries start a text search and add fields to it. It checks that the
 * receiver is the library's ContentQuery<T>, then passes the arguments to SearchForWithOptions or
 * UsingFieldWithOptions. The result is returned as ISearchFieldContentQuery<T>, the interface that
 * offers UsingField. A search therefore begins with SearchFor, and each further UsingField call
 * chains on what the previous one returned. Any other implementation of the interfaces is rejected
 * with InvalidOperationException.
 */
using System;
using System.Runtime.CompilerServices;
using EPiServer.Core;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions;
using Dalnonix.Graph.Cms.Query.Implementation;

namespace Dalnonix.Graph.Cms.Query.Abstractions;

/// <summary>
/// Extension methods for ISearchableContentQuery to support search operations.
/// </summary>
public static class SearchableContentQueryExtensions
{
    /// <summary>
    /// Enables search mode for the query, allowing specification of the search term and optional result highlighting.
    /// Extension method for ISearchableContentQuery.
    /// </summary>
    /// <typeparam name="T">The content type being queried. Must implement IContentData.</typeparam>
    /// <param name="query">The searchable content query.</param>
    /// <param name="searchQuery">The search term used to match CMS content fields.</param>
    /// <param name="highlightTag">Optional HTML tag for highlighting matched terms in search results. If null, no highlighting is applied. Ignored when using a boost array, just define highlight tag be using direct query.SearchFor(queryString, highlightTag) call.</param>
    /// <param name="boost">Relevance boost for match part of the query. If boost is not defined or zero, then it is not used.</param>
    /// <returns>A content query for field selection and continued chaining.</returns>
    [OverloadResolutionPriority(1)]
    public static ISearchFieldContentQuery<T> SearchFor<T>(this ISearchableContentQuery<T> query, string searchQuery, string highlightTag = null, int boost = 0, params SynonymSlot[] synonymSlots)
        where T : class, IContentData
    {
        // Arguments go across in declared order with the constant true added last, so callers
        // cannot change that argument. When no synonym slots are given, params passes an empty
        // array, not null.
        return query is not ContentQuery<T> coreQuery
            ? throw new InvalidOperationException($"{nameof(SearchFor)} extension is only supported on queries created by IGraphContentClient. Received type: {query.GetType().Name}")
            : coreQuery.SearchForWithOptions(searchQuery, highlightTag, boost, synonymSlots, true);
    }

    /// <summary>
    /// Specifies the content fields to be used in a search operation. This method is useful when a search is needed across multiple fields.
    /// Extension method for ISearchFieldContentQuery.
    /// </summary>
    /// <typeparam name="T">The content type being queried. Must implement IContentData.</typeparam>
    /// <param name="query">The search field content query.</param>
    /// <param name="fieldName">The name of the CMS content field to be searched.</param>
    /// <param name="boost">Controls the relevance of results from this search field. Higher values boost relevance, while lower values reduce it. Default is 0, which is treated as 1.</param>
    /// <param name="highlightTag">Optional HTML tag to highlight the search term in results. If null, the default behavior is applied. Ignored when using a boost array.</param>
    /// <param name="synonymSlots">Optional parameters defining synonym slot mappings],
    /// Use `useSynonyms: []` to explicitly disable synonyms even if a default slot exists in configuration.
    ///
    /// Examples:
    /// `SynonymSlot("brands")` or `SynonymSlot("brands", useSynonyms: ["sugar_replace"])` -> use named slot &#8658; `"slot"`
    /// `SynonymSlot("brands", useSynonyms: [])` -> explicitly disable synonyms for a slot &#8658; `"set"`
    /// `SynonymSlot(useSynonyms: ["sugar_free"])` -> ad‑hoc slot with explicit set &#8658; `"set"`
    /// `SynonymSlot(useSynonyms: [])` -> explicitly disable synonyms using ad-hoc slot &#8658; `"set"`
    /// `SynonymSlot(useSynonyms: ["sugar_free"])` -> default slot with explicit set &#8658; `"set"`
    /// </param>
    /// <returns>A content query for continued field selection or result retrieval.</returns>
    [OverloadResolutionPriority(1)]
    public static ISearchFieldContentQuery<T> UsingField<T>(this ISearchFieldContentQuery<T> query, string fieldName, int boost = 0, string highlightTag = null, params SynonymSlot[] synonymSlots)
        where T : class, IContentData
    {
        // The parameter order differs from SearchFor: here boost comes before highlightTag, so
        // UsingField("title", 2) sets boost 2 and leaves highlightTag null. Unlike
        // SearchableQueryExtensions.UsingField, no SearchOperator is passed, and the content query
        // method gets four arguments.
        return query is not ContentQuery<T> coreQuery
            ? throw new InvalidOperationException($"{nameof(UsingField)} extension is only supported on queries created by IGraphContentClient. Received type: {query.GetType().Name}")
            : coreQuery.UsingFieldWithOptions(fieldName, boost, highlightTag, synonymSlots);
    }
}
