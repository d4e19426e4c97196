using EPiServer.Core;
using Dalnonix.Graph.Cms.Query.Abstractions;

namespace Dalnonix.Graph.Cms.Query;

/// <summary>
/// Defines the public API for constructing Dalnonix Graph queries targeting both CMS content and global objects.
/// </summary>
/// <remarks>
/// Type-safe methods use Graph mapper conventions for object names; untyped methods access Graph objects directly by name.
/// </remarks>
public interface IGraphContentClient
{
    /// <summary>
    /// Builds a Graph query for type-safe CMS content, inferring GraphQL object names using mapper conventions.
    /// </summary>
    /// <typeparam name="T">The expected CMS content type. Drives response deserialization.</typeparam>
    /// <remarks>
    /// - Returns <see cref="ISearchableContentQuery{T}"/> - the entry point for CMS-specific search operations.<br />
    /// - Works with <b>mapped</b> types: requires classes like <c>ArticlePage : PageData</c> and the query object to be pre-registered in Graph schema mappings (see <c>Schema:Queries</c>).<br />
    /// - Enables full chaining with <c>SearchFor()</c>, <c>UsingField()</c>, field selection (<c>Select()</c>), CMS-specific filtering, language and preview targeting.<br />
    /// - Best suited when working within the CMS content model domain, e.g., querying BasePage, SimplePage, ArticlePage, or SectionPage.<br />
    /// -  The generic type <typeparamref name="T"/> determines both the GraphQL query target name and the resulting deserialized object type.
    /// </remarks>
    ISearchableContentQuery<T> QueryContent<T>() where T : class, IContentData;

    /// <summary>
    /// Builds a Graph query for non-CMS or auxiliary object types, inferring GraphQL object names using mapper conventions.
    /// </summary>
    /// <typeparam name="T">The expected object type (typically non-IContent). Drives GraphQL target generation and deserialization.</typeparam>
    /// <remarks>
    /// - Returns <see cref="ISearchableQuery{T}"/> - the entry point for general Graph queries that do not target CMS content.<br />
    /// - Ideal for querying everything except CMS pages: products, catalogs, custom metadata, schedules, or identity objects.<br />
    /// - Supports search-mode chaining via <c>SearchFor()</c> and field targeting via <c>UsingField()</c>.<br />
    /// - Does not include CMS-specific logic such as preview mode or ContentApprovedDate semantics.<br />
    /// - The generic type <typeparamref name="T"/> guides GraphQL object name generation and deserialization.<br /><br />
    /// <b>For example:</b> If queried type is <c>ExternalProduct</c>, results are parsed directly into <c>ExternalProduct</c>.
    /// </remarks>
    ISearchableQuery<T> Query<T>() where T : class;

    /// <summary>
    /// Builds a Graph query for untyped or explicitly named object types. Does not require a mapped object type in code.
    /// </summary>
    /// <param name="graphObjectName">The literal Graph object name to query (e.g., "ArticlePage", "ExternalProduct").</param>
    /// <remarks>
    /// - Returns <see cref="ISearchableQuery"/> - supports dynamic Graph queries without mapping constraints.<br />
    /// - Ideal when working with object types only known at runtime, or not registered in Graph schema mappings.<br />
    /// - Useful for experimental queries, debugging scenarios, or admin tools that introspect content dynamically.<br />
    /// - Supports fluent chaining (<c>Select()</c>, <c>SearchFor()</c>, <c>UsingField()</c>) but deserializes results into generic <see cref="System.Text.Json.JsonElement"/> types just as other queries in untyped calls.
    /// </remarks>
    ISearchableQuery Query(string graphObjectName);
}
