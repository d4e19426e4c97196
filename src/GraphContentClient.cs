/*
 * Serves as the entry point for building Graph queries. The constructor checks and stores the
 * graph client, CMS content loader, permanent-link mapper, field mapping and resolved field
 * configurations, plus an optional authentication provider, result cache and logger. Each query
 * method builds a fresh ContentQueryContainer from those same dependencies and asks it for a typed
 * content query, a class-typed query or a query by graph object name. The field mapping and
 * configuration list are also exposed through the two provider interfaces, so expression builders
 * see exactly what the queries use.
 */
using System.Text.Json;
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Authentication;
using Dalnonix.Graph.Cms.Query.Configuration;
using Dalnonix.Graph.Cms.Query.Linq.Mapping;
using EPiServer;
using EPiServer.Core;
using EPiServer.Web;
using Microsoft.Extensions.Logging;
using Dalnonix.Graph.Core.Client;


namespace Dalnonix.Graph.Cms.Query
{
    /// <summary>
    /// Main <see cref="IGraphContentClient"/> implementation
    /// </summary>
    internal class GraphContentClient : IGraphContentClient, IFieldMappingProvider, IFieldConfigurationProvider
    {
        private readonly IGraphClient _graphClient;
        private readonly IContentLoader _contentLoader;
        private readonly IPermanentLinkMapper _permanentLinkMapper;
        private readonly IFieldMapping _fieldMapping;
        /// <summary>
        /// Holds the list the registry exposed at construction; if the registry later exposes a
        /// different list, this field keeps the old one.
        /// </summary>
        private readonly IReadOnlyList<ResolvedFieldConfiguration> _graphFieldConfigurations;
        /// <summary>
        /// The authentication provider, result cache and logger may be null and are passed on
        /// unchecked to every container.
        /// </summary>
        private readonly IAuthenticationProvider? _authProvider;
        private readonly IGraphResultCache? _resultCache;
        private readonly ILogger<ContentQueryContainer>? _queryContainerLogger;

        /// <inheritdoc />
        IFieldMapping IFieldMappingProvider.FieldMapping => _fieldMapping;

        /// <inheritdoc />
        IReadOnlyList<ResolvedFieldConfiguration> IFieldConfigurationProvider.FieldConfigurations =>
            _graphFieldConfigurations;

        /// <summary>
        /// Creates an instance of <see cref="GraphContentClient" />
        /// </summary>
        /// <param name="graphClient"><see cref="IGraphClient"/>, manually constructed GraphQL client</param>
        /// <param name="contentLoader"><see cref="IContentLoader"/>, dependency to load content by id</param>
        /// <param name="permanentLinkMapper"><see cref="IPermanentLinkMapper"/>, dependency to retrieve URL path</param>
        /// <param name="fieldMapping"><see cref="IFieldMapping"/>, dependency to find field mapping for language condition</param>
        /// <param name="fieldConfigurationRegistry">Registry holding the resolved field configurations.</param>
        /// <param name="authProvider">Optional authentication provider</param>
        /// <param name="resultCache">Optional result-cache provider</param>
        /// <param name="queryContainerLogger">Optional logger for query-container diagnostics.</param>
        /// <exception cref="ArgumentNullException"></exception>
        public GraphContentClient(IGraphClient graphClient, IContentLoader contentLoader,
            IPermanentLinkMapper permanentLinkMapper, IFieldMapping fieldMapping,
            ResolvedFieldConfigurationRegistry fieldConfigurationRegistry,
            IAuthenticationProvider? authProvider = null,
            IGraphResultCache? resultCache = null,
            ILogger<ContentQueryContainer>? queryContainerLogger = null)
        {
            // Required dependencies fail fast here with ArgumentNullException rather than later,
            // inside a query.
            _graphClient = graphClient ?? throw new ArgumentNullException(nameof(graphClient));
            _contentLoader = contentLoader ?? throw new ArgumentNullException(nameof(contentLoader));
            _permanentLinkMapper = permanentLinkMapper ?? throw new ArgumentNullException(nameof(permanentLinkMapper));
            _fieldMapping = fieldMapping ?? throw new ArgumentNullException(nameof(fieldMapping));
            // The null-conditional lets a null registry fall through to the throw, so a null
            // registry and one whose Configurations is null both fail with the registry's
            // parameter name.
            _graphFieldConfigurations = fieldConfigurationRegistry?.Configurations ??
                                        throw new ArgumentNullException(nameof(fieldConfigurationRegistry));
            _authProvider = authProvider;
            _resultCache = resultCache;
            _queryContainerLogger = queryContainerLogger;
        }

        /// <summary>
        /// Provides an entry point to <see cref="ISearchableQuery{T}"/> for CMS Content types
        /// that are registered in the Graph Schema (are part of the searchable schema)
        /// </summary>
        /// <typeparam name="T">CMS Content type that is part of the searchable schema (indexed in the Graph)</typeparam>
        /// <returns>Constructs a searchable content query <see cref="ISearchableContentQuery{T}"/>></returns>
        public ISearchableContentQuery<T> QueryContent<T>() where T : class, IContentData
        {
            // A new container per call means two queries built from this client share no query
            // state, only the injected services.
            var queryContainer = new ContentQueryContainer(_graphClient, _contentLoader,
                _permanentLinkMapper, _fieldMapping, _graphFieldConfigurations, _authProvider, _resultCache,
                _queryContainerLogger);

            // The IContentData constraint limits this path to CMS content models; plain classes go
            // through Query<T>() instead.
            return queryContainer.AddContentQuery<T>();
        }

        /// <summary>
        /// Creates a searchable query that is not tied to typed structure.
        /// Use this method when you are not using model classes that were code-first generated 
        /// </summary>
        /// <returns><see cref="ISearchableQuery{T}"/> untyped searchable query</returns>
        public ISearchableQuery<T> Query<T>() where T : class
        {
            var queryContainer = new ContentQueryContainer(_graphClient, _contentLoader,
                _permanentLinkMapper, _fieldMapping, _graphFieldConfigurations, _authProvider, _resultCache,
                _queryContainerLogger);

            // Here T only has to be a class, so any result shape can be requested.
            return queryContainer.AddQuery<T>();
        }

        /// <summary>
        /// Creates a searchable query that is not tied to typed structure.
        /// Use this method when you are not using model classes that were code-first generated 
        /// </summary>
        /// <param name="graphObjectName">Name of the object in the graph</param>
        /// <returns><see cref="ISearchableQuery"/> untyped searchable query</returns>
        public ISearchableQuery Query(string graphObjectName)
        {
            // An empty or whitespace name throws before any container is built, because it would
            // name no graph object.
            ArgumentException.ThrowIfNullOrWhiteSpace(graphObjectName);

            var queryContainer = new ContentQueryContainer(_graphClient, _contentLoader,
                _permanentLinkMapper, _fieldMapping, _graphFieldConfigurations, _authProvider, _resultCache,
                _queryContainerLogger);

            // The container wiring is the same as on the typed paths; only the entry call differs,
            // taking the object name instead of a type.
            return queryContainer.AddQuery(graphObjectName);
        }
    }
}
