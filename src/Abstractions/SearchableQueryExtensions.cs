/*
 * Adds search to general Graph queries, both typed and untyped. SearchFor turns a searchable query
 * into a search-field query, and UsingField adds fields to it. Each first checks that the receiver
 * is Implementation.Query<T> or Implementation.Query, then calls its SearchForWithOptions or
 * UsingFieldWithOptions. Unlike the content-query extensions, every UsingField call here hands a
 * SearchOperator to the query class: Match, unless the untyped overload with an explicit operator
 * is used. Receivers of any other type throw InvalidOperationException naming their runtime type.
 * Results are returned as the search-field interface so further UsingField calls can chain.
 */
using System;
using System.Runtime.CompilerServices;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions;
using Dalnonix.Graph.Cms.Query.Implementation;

namespace Dalnonix.Graph.Cms.Query.Abstractions;

/// <summary>
/// Extension methods for ISearchableQuery to support search operations.
/// </summary>
public static class SearchableQueryExtensions
{
    /// <summary>
    /// Enables search mode for the query, allowing specification of the search term and optional result highlighting.
    /// Extension method for ISearchableQuery.
    /// </summary>
    /// <typeparam name="T">The content type being queried.</typeparam>
    /// <param name="query">The searchable query.</param>
    /// <param name="searchQuery">The search term used to match CMS content fields.</param>
    /// <param name="highlightTag">Optional HTML tag for highlighting matched terms in search results. If null, no highlighting is applied. Ignored when using a boost array, just define highlight tag be using direct query.SearchFor(queryString, highlightTag) call.</param>
    /// <param name="boost">Relevance boost for match part of the query. If boost is not defined or zero, then it is not used.</param>
    /// <returns>A query for field selection and continued chaining.</returns>
    [OverloadResolutionPriority(1)]
    public static ISearchFieldQuery<T> SearchFor<T>(this ISearchableQuery<T> query, string searchQuery, string highlightTag = null, int boost = 0, params SynonymSlot[] synonymSlots)
        where T : class
    {
        // The arguments go across as searchQuery, highlightTag, boost, then synonym slots, with
        // true appended as a fixed last argument. For example, SearchFor("shoes", "em", 3)
        // forwards ("shoes", "em", 3, an empty SynonymSlot array, true). A null receiver fails the
        // type test, and query.GetType() in the message then throws NullReferenceException.
        return query is not Implementation.Query<T> coreQuery
            ? throw new InvalidOperationException($"{nameof(SearchFor)} extension is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}")
            : coreQuery.SearchForWithOptions(searchQuery, highlightTag, boost, synonymSlots, true);
    }

    /// <summary>
    /// Specifies the content fields to be used in a search operation. This method is useful when a search is needed across multiple fields.
    /// Extension method for ISearchFieldQuery{T}.
    /// </summary>
    /// <typeparam name="T">The content type being queried.</typeparam>
    /// <param name="query">The search field query.</param>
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
    /// <returns>A query for continued field selection or result retrieval.</returns>
    [OverloadResolutionPriority(1)]
    public static ISearchFieldQuery<T> UsingField<T>(this ISearchFieldQuery<T> query, string fieldName, int boost = 0, string highlightTag = null, params SynonymSlot[] synonymSlots)
        where T : class
    {
        // SearchOperator.Match is fixed here because this typed overload has no operator
        // parameter, and this class has no typed overload that takes one. boost and highlightTag
        // swap places compared with SearchFor, so UsingField("title", 2, "b") means boost 2 and
        // tag "b".
        return query is not Implementation.Query<T> coreQuery
            ? throw new InvalidOperationException($"{nameof(UsingField)} extension is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}")
            : coreQuery.UsingFieldWithOptions(fieldName, SearchOperator.Match, boost, highlightTag, synonymSlots);
    }

    /// <summary>
    /// Enables search mode for the query (non-generic version).
    /// Extension method for ISearchableQuery.
    /// </summary>
    /// <param name="query">The searchable query.</param>
    /// <param name="searchQuery">The search term used to match CMS content fields.</param>
    /// <param name="highlightTag">Optional HTML tag for highlighting matched terms in search results. If null, no highlighting is applied. Ignored when using a boost array, just define highlight tag be using direct query.SearchFor(queryString, highlightTag) call.</param>
    /// <param name="boost">Relevance boost for match part of the query. If boost is not defined or zero, then it is not used.</param>
    /// <returns>A query for field selection and continued chaining.</returns>
    [OverloadResolutionPriority(1)]
    public static ISearchFieldQuery SearchFor(this ISearchableQuery query, string searchQuery, string highlightTag = null, int boost = 0, params SynonymSlot[] synonymSlots)
    {
        // This untyped counterpart of SearchFor keeps the same argument order and the same
        // constant true. Implementation. is spelled out because a bare Query here would bind to
        // the enclosing Dalnonix.Graph.Cms.Query namespace. An untyped query from
        // IGraphContentClient.Query(string) must be an Implementation.Query to pass the check.
        return query is not Implementation.Query coreQuery
            ? throw new InvalidOperationException($"{nameof(SearchFor)} extension is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}")
            : coreQuery.SearchForWithOptions(searchQuery, highlightTag, boost, synonymSlots, true);
    }

    /// <summary>
    /// Specifies the content fields to be used in a search operation (non-generic version).
    /// This method is useful when a search is needed across multiple fields.
    /// Extension method for ISearchFieldQuery.
    /// </summary>
    /// <param name="query">The search field query.</param>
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
    /// <returns>A query for continued field selection or result retrieval.</returns>
    [OverloadResolutionPriority(1)]
    public static ISearchFieldQuery UsingField(this ISearchFieldQuery query, string fieldName, int boost = 0, string highlightTag = null, params SynonymSlot[] synonymSlots)
    {
        // A literal 0 in third position binds to this overload's boost, not to the operator
        // overload below. Both accept it, because 0 converts implicitly to any enum, but the exact
        // int match is the better conversion. So UsingField("title", 0) searches with Match and
        // boost 0.
        return query is not Implementation.Query coreQuery
            ? throw new InvalidOperationException($"{nameof(UsingField)} extension is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}")
            : coreQuery.UsingFieldWithOptions(fieldName, SearchOperator.Match, boost, highlightTag, synonymSlots);
    }

    /// <summary>
    /// Specifies the content field with custom search operator to be used in a search operation (non-generic version).
    /// </summary>
    /// <param name="query">The search field query.</param>
    /// <param name="fieldName">The name of the CMS content field to be searched.</param>
    /// <param name="searchOperator">The search operator to use (And, Or, Phrase, Match, Prefix, or Fuzzy).</param>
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
    /// <returns>A query for continued field selection or result retrieval.</returns>
    [OverloadResolutionPriority(1)]
    public static ISearchFieldQuery UsingField(this ISearchFieldQuery query, string fieldName, SearchOperator searchOperator, int boost = 0, string highlightTag = null, params SynonymSlot[] synonymSlots)
    {
        // The caller's operator is passed through as given, while the other UsingField overloads
        // in this class send Match to the same UsingFieldWithOptions. To reach this overload, the
        // operator must be written out, as in UsingField("title", SearchOperator.Match, 5). An int
        // other than a literal 0 does not convert to SearchOperator.
        return query is not Implementation.Query coreQuery
            ? throw new InvalidOperationException($"{nameof(UsingField)} extension is only supported on queries created by IGraphClient. Received type: {query.GetType().Name}")
            : coreQuery.UsingFieldWithOptions(fieldName, searchOperator, boost, highlightTag, synonymSlots);
    }
}
