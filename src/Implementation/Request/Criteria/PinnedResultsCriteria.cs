/*
 * Renders the pinned-results argument object for a phrase. The phrase is escaped and quoted. When
 * identifiers are given, a collections value is added: a single quoted string for one id, or a
 * bracketed list for several.
 */
using System.Collections.Generic;
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Utilities;

namespace Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;

/// <summary>
/// Criteria that represents the pinned results clause containing a required phrase and optional collection item identifiers.
/// This is used to generate a contentQuery argument entry of the form:
/// <code>{ phrase: "Lorem", collections: "page-64" }</code>
/// </summary>
/// <param name="Phrase">The phrase to search pinned results against (required).</param>
/// <param name="CollectionIds">Optional collection item identifiers to restrict pinned results to specific collection items.</param>
internal record PinnedResultsCriteria(string Phrase, IReadOnlyList<string>? CollectionIds = null) : IGraphQlCriteria
{
    /// <summary>
    /// Gets the phrase to search pinned results against.
    /// </summary>
    public string Phrase { get; init; } = Phrase;

    /// <summary>
    /// Gets the collection item identifiers to match pinned results to specific collection items.
    /// </summary>
    public IReadOnlyList<string>? CollectionIds { get; init; } = CollectionIds;

    /// <summary>
    /// Converts the criteria to a GraphQL filter string.
    /// </summary>
    /// <returns>A formatted GraphQL filter string.</returns>
    public string ToGraphQlFilter()
    {            
        // The phrase goes through the shared escape helper before it is wrapped in quotes, and
        // each id below gets the same treatment.
        var phraseEscaped = FormatHelper.EscapeGraphQLString(Phrase);
        var phraseClause = $"phrase: \"{phraseEscaped}\"";

        // A null or empty list leaves collections out entirely, giving { phrase: "Lorem" }.
        if (CollectionIds != null && CollectionIds.Count > 0)
        {
            var collectionsItems = string.Join(", ", CollectionIds.Select(id => $"\"{FormatHelper.EscapeGraphQLString(id)}\""));
            // One id renders bare, as collections: "page-64", while two render as collections:
            // ["a", "b"].
            var collectionsClause = CollectionIds.Count > 1
                ? $"[{collectionsItems}]"
                : collectionsItems;
            phraseClause += $", collections: {collectionsClause}";
        }

        // The doubled braces produce literal braces, with a space inside each.
        return $"{{ {phraseClause} }}";
    }
}
