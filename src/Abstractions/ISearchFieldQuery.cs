/*
 * Declares the contracts for search queries against the Graph service. The generic form picks
 * fields with typed member expressions, and the non-generic form addresses fields by name. Both
 * let a caller choose full-text or per-field matching with a boost and a highlight tag, promote
 * pinned results and request excerpts, and each of these returns the search interface so calls can
 * be chained. Track returns the plain query interface instead, so after it no search-specific
 * method can follow in the same chain.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions;

namespace Dalnonix.Graph.Cms.Query.Abstractions;

/// <summary>
/// Generic search contract. T is only constrained to a class, unlike the content variant, so any
/// type the client maps can be searched. The three WithPinned overloads pair an optional phrase
/// with either one optional Guid collection id, any number of ids given as strings, or a sequence
/// of Guids. The generic UsingFullText takes highlightTag before boost, so positional arguments
/// mean different things here than in the non-generic form below.
/// </summary>
public interface ISearchFieldQuery<T> : IQuery<T>, IToGraphQLString, IFacetQuery<T>, IOutputFields<T> where T : class
{
    /// <summary>
    /// Adds a full text expression to the search request
    /// </summary>
    /// <param name="highlightTag">The HTML tag that surrounded the matched portion of query</param>
    /// <param name="boost">The boost factor. The bigger boost the higher ranking in the search result</param>
    [Obsolete("Use SearchFor(query, highlightTag, boost, synonymSlots) extension method instead. This method will be removed in a future version. Example: .SearchFor(\"search text\", highlightTag: \"mark\", boost: 5, SynonymSlot.One)")]
    ISearchFieldQuery<T> UsingFullText(string? highlightTag = null, int boost = 1);

    /// <summary>
    /// Specifies a field to search within for the query.
    /// </summary>
    /// <param name="field">An expression that is used to create the field name</param>
    /// <param name="boost">The boost factor. The bigger boost the higher ranking in the search result</param>
    /// <param name="highlightTag">The HTML tag that surrounded the matched portion of query</param>
    ISearchFieldQuery<T> UsingField(Expression<Func<T, object>> field, int boost = 0, string? highlightTag = null);

    /// <summary>
    /// Specifies a field to search within for the query.
    /// </summary>
    /// <param name="fieldName">The name of the field to search in</param>
    /// <param name="boost">The boost factor. The bigger boost the higher ranking in the search result</param>
    /// <param name="highlightTag">The HTML tag that surrounded the matched portion of query</param>
    ISearchFieldQuery<T> UsingField(string fieldName, int boost = 0, string? highlightTag = null);

    /// <summary>
    /// Specifies pinned results for promotion
    /// </summary>
    /// <param name="phrase">An optional phrase to filter pinned result. Optional</param>
    /// <param name="collectionId">Id of a pinned result collection. Optional</param>
    ISearchFieldQuery<T> WithPinned(string? phrase = null, Guid? collectionId = null);

    /// <summary>
    /// Specifies pinned results for promotion
    /// </summary>
    /// <param name="phrase">An optional phrase to filter pinned result. Optional</param>
    /// <param name="collectionIds">The ids of the pinned result collections. Optional</param>
    ISearchFieldQuery<T> WithPinned(string phrase, params string[] collectionIds);

    /// <summary>
    /// Specifies pinned results for promotion
    /// </summary>
    /// <param name="phrase">An optional phrase to filter pinned result. Optional</param>
    /// <param name="collectionIds">The ids of the pinned result collections. Optional</param>
    ISearchFieldQuery<T> WithPinned(string phrase, IEnumerable<Guid> collectionIds);

    /// <summary>
    /// Tracks the results in Graph to be used with Dynamic Content and personalization
    /// </summary>
    IQuery<T> Track();

    /// <summary>
    /// Requests that the response excerpt be the best matching snippet around the match location.
    /// </summary>
    /// <param name="options">Optional configuration for high-priority term emphasis and snippet position.</param>
    ISearchFieldQuery<T> WithExcerpts(ExcerptOptions? options = null)
    {
        // Default implementation for compatibility - does nothing
        return this;
    }
}

/// <summary>
/// Non-generic search contract for queries that have no CLR type, so its expression overload of
/// UsingField is typed over string rather than a content type. Its UsingFullText puts boost first
/// and highlightTag second, the reverse of the generic interface. A positional call such as
/// UsingFullText(5, "mark") compiles only here, so porting code between the two forms means
/// swapping the arguments. Field boosts default to 0, while the full-text boost defaults to 1.
/// </summary>
public interface ISearchFieldQuery : IQuery, IToGraphQLString, IFacetQuery, IOutputFields
{
    /// <summary>
    /// Adds a full text expression to the search request
    /// </summary>
    /// <param name="highlightTag">The HTML tag that surrounded the matched portion of query</param>
    /// <param name="boost">The boost factor. The bigger boost the higher ranking in the search result</param>
    [Obsolete("Use SearchFor(query, highlightTag, boost, synonymSlots) extension method instead. Note: SearchFor uses consistent parameter order (highlightTag first, then boost) across all overloads. This method will be removed in a future version. Example: .SearchFor(\"search text\", highlightTag: \"mark\", boost: 5, SynonymSlot.One)")]
    ISearchFieldQuery UsingFullText(int boost = 1, string? highlightTag = null);

    /// <summary>
    /// Specifies a field to search within for the query.
    /// </summary>
    /// <param name="field">An expression that is used to create the field name</param>
    /// <param name="boost">The boost factor. The bigger boost the higher ranking in the search result</param>
    /// <param name="highlightTag">The HTML tag that surrounded the matched portion of query</param>
    ISearchFieldQuery UsingField(Expression<Func<string, object>> field, int boost = 0, string? highlightTag = null);

    /// <summary>
    /// Specifies a field to search within for the query.
    /// </summary>
    /// <param name="fieldName">The name of the field to search in</param>
    /// <param name="boost">The boost factor. The bigger boost the higher ranking in the search result</param>
    /// <param name="highlightTag">The HTML tag that surrounded the matched portion of query</param>
    ISearchFieldQuery UsingField(string fieldName, int boost = 0, string? highlightTag = null);

    /// <summary>
    /// Specifies a field to search within using a specific search operator for the query.
    /// </summary>
    ISearchFieldQuery UsingField(string fieldName, SearchOperator searchOperator, int boost = 0, string? highlightTag = null)
    {
        // Default interface implementation. Unless the implementing class supplies its own, the
        // field name, operator, boost and highlight tag are all ignored and the same instance is
        // returned unchanged, so a call through this overload alone adds nothing to the request.
        return this;
    }

    /// <summary>
    /// Specifies pinned results for promotion
    /// </summary>
    /// <param name="phrase">An optional phrase to filter pinned result. Optional</param>
    /// <param name="collectionId">Id of a pinned result collection. Optional</param>
    ISearchFieldQuery WithPinned(string? phrase = null, Guid? collectionId = null);

    /// <summary>
    /// Specifies pinned results for promotion
    /// </summary>
    /// <param name="phrase">An optional phrase to filter pinned result. Optional</param>
    /// <param name="collectionIds">The ids of the pinned result collections. Optional</param>
    ISearchFieldQuery WithPinned(string phrase, params string[] collectionIds);

    /// <summary>
    /// Specifies pinned results for promotion
    /// </summary>
    /// <param name="phrase">An optional phrase to filter pinned result. Optional</param>
    /// <param name="collectionIds">The ids of the pinned result collections. Optional</param>
    ISearchFieldQuery WithPinned(string phrase, IEnumerable<Guid> collectionIds);

    /// <summary>
    /// Tracks the results in Graph to be used with Dynamic Content and personalization
    /// </summary>
    IQuery Track();

    /// <summary>
    /// Requests that the response excerpt be the best matching snippet around the match location.
    /// </summary>
    /// <param name="options">Optional configuration for high-priority term emphasis and snippet position.</param>
    ISearchFieldQuery WithExcerpts(ExcerptOptions? options = null)
    {
        // Default implementation for compatibility - does nothing
        return this;
    }
}
