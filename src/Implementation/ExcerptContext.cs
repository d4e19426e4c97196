using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;

namespace Dalnonix.Graph.Cms.Query.Implementation;

/// <summary>
/// Immutable excerpt metadata attached to a query.
/// </summary>
/// <param name="Highlight">Full-text highlight options that produce the excerpt snippet.</param>
/// <param name="Excerpt">Excerpt options of the query.</param>
internal record ExcerptContext(
    FullTextHighlightOptions Highlight,
    ExcerptOptions Excerpt);
