/*
 * Runs a parent content query and pairs each parent it returns with the related items listed under
 * its link field, as loaded CMS content rather than raw JSON. GetAsContentAsync fetches the raw
 * JSON rows and reads the key, version and locale of each parent and child. It keeps the highest
 * version of each item per locale and loads every locale in one batch through the parent
 * ContentQueryContainer. It then rebuilds the parent/children pairs from that lookup. The
 * single-result methods briefly lower the limit on the shared parent expression and always put it
 * back.
 */
using EPiServer;
using EPiServer.Core;
using EPiServer.ServiceLocation;
using EPiServer.Web;
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.ContentTypes;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;



namespace Dalnonix.Graph.Cms.Query.Implementation;

/// <summary>
/// Query builder that supports joining related content based on relational field querying.
/// </summary>
/// <typeparam name="TParent">Parent content type (main content type being queried from)</typeparam>
/// <typeparam name="TJoined">Joined content type (related content being queried)</typeparam>
internal sealed class ContentQueryWithJoin<TParent, TJoined> : IGetAsync<JoinedContent<TParent, TJoined>>, IToGraphQLString
    where TParent : class
    where TJoined : class
{
    // Original query container (retains all relational field information)
    private readonly IContentQueryContainer _parent;
    // Parent query expression (to modify for joining)
    private readonly Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions.QueryExpression _parentExpression;
    // Authorization options passed on to the parent query and content loading
    private readonly QueryAuthOptions _authOptions;
    /// <summary>
    /// Cache options go only to the raw JSON query on the parent container; the later batch load of
    /// content uses only the authorization options.
    /// </summary>
    private readonly QueryCacheOptions _cacheOptions;

    #pragma warning disable S107 // Methods should not have too many parameters
    /// <summary>
    /// Stores its arguments without null checks, so a null parent or expression fails only when a
    /// query runs.
    /// </summary>
    public ContentQueryWithJoin(
        IContentQueryContainer parent,
        Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions.QueryExpression parentExpression,
        Dalnonix.Graph.Cms.Query.Linq.Mapping.IFieldMapping fieldMapping,
        QueryAuthOptions authOptions,
        QueryCacheOptions cacheOptions)
    {
        _parent = parent;
        _parentExpression = parentExpression;
        FieldMapping = fieldMapping;
        _authOptions = authOptions;
        _cacheOptions = cacheOptions;
    }
    #pragma warning restore S107

    /// <summary>
    /// Adds additional fields to the parent query expression.
    /// Used by JoinQueryFactory to ensure filter fields are included.
    /// </summary>
    internal void AddParentFields(IEnumerable<Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions.FieldExpression> fields)
    {
        // Appends to the same field list the parent query sends, so it only has an effect when
        // called before execution; duplicate fields are not filtered out.
        _parentExpression.Fields.AddRange(fields);
    }

    /// <summary>
    /// Gets the field mapping used to determine GraphQL field names for the joined type.
    /// </summary>
    internal Dalnonix.Graph.Cms.Query.Linq.Mapping.IFieldMapping FieldMapping { get; }

    /// <summary>
    /// Executes query and returns joined content results.
    /// Each parent result is paired with the list of its loaded children.
    /// </summary>
    public async Task<IContentResult<JoinedContent<TParent, TJoined>>> GetAsContentAsync(CancellationToken cancellationToken = default)
    {
        // Execute join query. _parent.GetAsync() returns IContentResult<JsonElement>
        // where each element retains the full JSON structure including _metadata and _link fields
        var result = await _parent.GetAsync(_authOptions, _cacheOptions, cancellationToken).ConfigureAwait(false);

        // Gives the property name under `_link` that holds the joined items for TJoined; the same
        // name is used when the parent query is built.
        var joinFieldName = FieldMapping.GetFieldName(typeof(TJoined));

        // Extract parent metadata (with locale) and child metadata from raw JSON
        var parentChildPairs = new List<(
            (Guid key, string? version, string? locale)? parent,
            List<(Guid key, string? version, string? locale)> children
        )>();

        foreach (var element in result.Items)
        {
            // Can be null when the row has no valid `_metadata.key`; the pair is still recorded,
            // and that parent is dropped in the pairing loop.
            var parentMeta = ExtractMetadataFromJson(element);
            var childMetas = new List<(Guid key, string? version, string? locale)>();

            // Each check guards the next one, so a row with no link, a link that is not an object,
            // or items that are not an array just gets an empty child list instead of throwing.
            if (element.TryGetProperty("_link", out var linkProp) &&
                linkProp.ValueKind == JsonValueKind.Object &&
                linkProp.TryGetProperty(joinFieldName, out var linked) &&
                linked.ValueKind == JsonValueKind.Object &&
                linked.TryGetProperty("items", out var items) &&
                items.ValueKind == JsonValueKind.Array)
            {
                foreach (var item in items.EnumerateArray())
                {
                    var meta = ExtractMetadataFromJson(item);
                    if (meta.HasValue)
                    {
                        childMetas.Add(meta.Value);
                    }
                }
            }

            // The list keeps the server's row order, and the final results follow that order.
            parentChildPairs.Add((parentMeta, childMetas));
        }

        // Group IDs by locale so the content of each locale is loaded in a single call
        var allMetaByLocale = new Dictionary<string, Dictionary<Guid, int>>();

        // Collects the parents and children of all rows into one map per locale, so an item
        // referenced from several rows is loaded once.
        foreach (var pair in parentChildPairs)
        {
            if (pair.parent != null)
                AddMetaToLocaleGroup(allMetaByLocale, pair.parent.Value);
            foreach (var child in pair.children)
                AddMetaToLocaleGroup(allMetaByLocale, child);
        }

        // Batch-load content by GUID and version through the query container,
        // applying the query's authorization options.
        var allContent = new Dictionary<(Guid, string), IContent>();

        // This check runs after the remote query has already executed, because loading content
        // needs the container's PermanentLinkMapper and LoadContentItems.
        if (_parent is not ContentQueryContainer queryContainer)
        {
            throw new System.InvalidOperationException(
                $"Join materialization requires a {nameof(ContentQueryContainer)} parent; received {_parent.GetType().Name}.");
        }

        foreach (var (locale, guidVersions) in allMetaByLocale)
        {
            CultureInfo culture;
            try
            {
                // An empty locale bucket, built from metadata with no locale, loads with the
                // invariant culture. An unknown culture name skips its whole bucket, so those
                // parents and children are left out.
                culture = !string.IsNullOrEmpty(locale)
                    ? CultureInfo.GetCultureInfo(locale)
                    : CultureInfo.InvariantCulture;
            }
            catch (CultureNotFoundException)
            {
                // Skip invalid locales
                continue;
            }

            // Map GUIDs to ContentReference using the metadata version.
            // PermanentLinkMap only stores the latest version, so references are built
            // directly from metadata so that every distinct version gets a correct reference.
            var references = queryContainer.PermanentLinkMapper.Find(guidVersions.Keys)
                .Where(i => guidVersions.ContainsKey(i.Guid))
                .Select(i => new ContentReference(i.ContentReference.ID, guidVersions[i.Guid], i.ContentReference.ProviderName));

            // Each reference carries the highest parsed version as its work ID. GUIDs that Find
            // cannot resolve, or whose version did not parse, are never requested.
            var results = queryContainer.LoadContentItems(references, culture, _authOptions);
            foreach (var content in results)
            {
                // The key uses the bucket's locale string, not the loaded content's culture, so
                // lookups below must use the same `locale ?? ""` form. A later item with the same
                // GUID in the same bucket overwrites an earlier one.
                allContent[(content.ContentGuid, locale)] = content;
            }
        }

        var joinedItems = new List<JoinedContent<TParent, TJoined>>();

        foreach (var (parentMeta, childMetas) in parentChildPairs)
        {
            // A row with no metadata, an item that failed to load, or content that is not a
            // TParent is silently dropped. That makes Items shorter than the number of rows
            // returned.
            if (parentMeta == null)
                continue;

            var parentLocale = parentMeta.Value.locale ?? string.Empty;
            if (!allContent.TryGetValue((parentMeta.Value.key, parentLocale), out var parentContent) ||
                parentContent is not TParent parent)
                continue;

            var children = new List<TJoined>();
            foreach (var childMeta in childMetas)
            {
                var childLocale = childMeta.locale ?? string.Empty;
                // Missing children, or children of the wrong type, are skipped. The parent is
                // still returned, possibly with an empty Children list.
                if (allContent.TryGetValue((childMeta.key, childLocale), out var childContent) &&
                    childContent is TJoined child)
                {
                    children.Add(child);
                }
            }

            joinedItems.Add(new JoinedContent<TParent, TJoined>
            {
                Parent = parent,
                Children = children
            });
        }

        // Total and Cursor come from the raw query, so they count rows before any were dropped. A
        // missing skip or limit is reported as 0.
        return new ContentResult<JoinedContent<TParent, TJoined>>(
            joinedItems, result.Total, _parentExpression.Skip ?? 0, _parentExpression.Limit ?? 0, result.Cursor,
            null, null, result.CorrelationId);
    }

    /// <summary>
    /// Interface implementation for GetAsync (delegates to GetAsContentAsync).
    /// </summary>
    public Task<IContentResult<JoinedContent<TParent, TJoined>>> GetAsync(CancellationToken cancellationToken = default)
    {
        // Same materialization as GetAsContentAsync.
        return GetAsContentAsync(cancellationToken);
    }

    /// <summary>
    /// Retrieves joined content as a specific type (bypassing join materialization).
    /// </summary>
    public Task<IContentResult<TOut>> GetAsync<TOut>(CancellationToken cancellationToken = default)
        where TOut : class
    {
        // Returns the parent query's rows deserialized as TOut, with no child loading or pairing.
        return _parent.GetAsync<TOut>(_authOptions, _cacheOptions, cancellationToken);
    }

    /// <summary>
    /// Returns an async enumerable over joined content results.
    /// Note: Streaming enumeration is not supported for joined content queries.
    /// </summary>
    public IAsyncEnumerable<TOut> GetAsyncEnumerable<TOut>(int pageSize = Utilities.Defaults.PageSize, CancellationToken cancellationToken = default)
        where TOut : class
    {
        // Always throws, whatever the arguments.
        throw new System.NotSupportedException("Streaming enumeration is not supported for joined content queries. Use GetAsync() instead.");
    }

    /// <summary>
    /// Retrieves a single joined content result.
    /// </summary>
    #pragma warning disable S3776
    public async Task<ISingleContentResult<JoinedContent<TParent, TJoined>>> GetSingleAsync(CancellationToken cancellationToken = default)
    #pragma warning restore S3776
    {
        // Set limit to 2 to optimize performance while allowing us to detect multiple results
        var originalLimit = SetEffectiveLimit(2);
        try
        {
            var result = await GetAsContentAsync(cancellationToken).ConfigureAwait(false);
            // Counting happens after materialization, so if the server returns one row but its
            // parent cannot be loaded, this reports no elements.
            var materializedResults = result.Items.Take(2).ToList();

            return materializedResults.Count switch
            {
                0 => throw new InvalidOperationException("Sequence contains no elements"),
                1 => new SingleContentResult<JoinedContent<TParent, TJoined>>(materializedResults[0]),
                _ => throw new InvalidOperationException("Sequence contains more than one element")
            };
        }
        finally
        {
            // Runs even when the query or the count check throws, so the caller's limit survives;
            // until then, other uses of the same expression see the lowered limit.
            RestoreLimit(originalLimit);
        }
    }

    /// <summary>
    /// Retrieves a single joined content result as a specific type (bypassing join materialization).
    /// </summary>
    public Task<ISingleContentResult<TOut>> GetSingleAsync<TOut>(CancellationToken cancellationToken = default)
        where TOut : class
    {
        // Delegates straight to the parent without lowering the limit, unlike the joined overload.
        return _parent.GetSingleAsync<TOut>(_authOptions, _cacheOptions, cancellationToken);
    }

    /// <summary>
    /// Retrieves a single joined content result or null if no results found.
    /// </summary>
    #pragma warning disable S3776
    public async Task<ISingleContentResult<JoinedContent<TParent, TJoined>>> GetSingleOrDefaultAsync(CancellationToken cancellationToken = default)
    #pragma warning restore S3776
    {
        // Set limit to 2 to optimize performance while allowing us to detect multiple results
        var originalLimit = SetEffectiveLimit(2);
        try
        {
            var result = await GetAsContentAsync(cancellationToken).ConfigureAwait(false);
            var materializedResults = result.Items.Take(2).ToList();

            // Same as GetSingleAsync, except that zero results give a result wrapping null instead
            // of throwing.
            return materializedResults.Count switch
            {
                0 => new SingleContentResult<JoinedContent<TParent, TJoined>>(null),
                1 => new SingleContentResult<JoinedContent<TParent, TJoined>>(materializedResults[0]),
                _ => throw new InvalidOperationException("Sequence contains more than one element")
            };
        }
        finally
        {
            RestoreLimit(originalLimit);
        }
    }

    /// <summary>
    /// Retrieves a single joined content result or null as a specific type (bypassing join materialization).
    /// </summary>
    public Task<ISingleContentResult<TOut>> GetSingleOrDefaultAsync<TOut>(CancellationToken cancellationToken = default)
        where TOut : class
    {
        return _parent.GetSingleOrDefaultAsync<TOut>(_authOptions, _cacheOptions, cancellationToken);
    }

    /// <summary>
    /// Returns the parent's query text, which already requests the nested linked items, so no
    /// join-specific text is added.
    /// </summary>
    public string ToGraphQL()
    {
        // Return the GraphQL with original structure (will include nested joined items)
        return _parent.ToGraphQL();
    }

    /// <summary>
    /// Sets an effective limit on the query expression, returning the original limit for restoration.
    /// </summary>
    private int? SetEffectiveLimit(int effectiveLimit)
    {
        var parentQuery = _parentExpression;
        var originalLimit = parentQuery.Limit;

        // Only lowers the limit. For example, a limit of 10 or no limit becomes 2, while a limit
        // of 1 stays 1. In every case the original value is returned for RestoreLimit.
        if (!parentQuery.Limit.HasValue || parentQuery.Limit.Value > effectiveLimit)
        {
            parentQuery.Limit = effectiveLimit;
        }

        return originalLimit;
    }

    /// <summary>
    /// Restores the original limit on the query expression.
    /// </summary>
    private void RestoreLimit(int? originalLimit)
    {
        _parentExpression.Limit = originalLimit;
    }

    /// <summary>
    /// Extracts content metadata (key, version, locale) from a raw JSON element.
    /// Returns null if the element has no valid _metadata.key.
    /// </summary>
    private static (Guid key, string? version, string? locale)? ExtractMetadataFromJson(JsonElement element)
    {
        if (!element.TryGetProperty("_metadata", out var metadata))
            return null;

        if (!metadata.TryGetProperty("key", out var keyProp))
            return null;

        // A key that is missing or not a GUID makes the whole item unusable, because content is
        // matched by GUID later.
        if (!Guid.TryParse(keyProp.GetString(), out var key))
            return null;

        // A missing version or locale stays null. A null version later stops the item from being
        // loaded, and a null locale puts it in the empty-locale bucket.
        var version = metadata.TryGetProperty("version", out var versionProp)
            ? versionProp.GetString()
            : null;
        var locale = metadata.TryGetProperty("locale", out var localeProp)
            ? localeProp.GetString()
            : null;

        return (key, version, locale);
    }

    /// <summary>
    /// Adds a GUID-version pair to the highest-version map for its locale bucket.
    /// </summary>
    private static void AddMetaToLocaleGroup(
        Dictionary<string, Dictionary<Guid, int>> allMetaByLocale,
        (Guid key, string? version, string? locale) meta)
    {
        // Null locales share the empty-string bucket, which matches the `?? string.Empty` lookups
        // used when pairing.
        var localeKey = meta.locale ?? string.Empty;
        if (!allMetaByLocale.TryGetValue(localeKey, out var localeGroup))
        {
            localeGroup = new Dictionary<Guid, int>();
            allMetaByLocale[localeKey] = localeGroup;
        }

        // The locale bucket has already been created at this point, but an item whose version is
        // not an integer is not added, so it never loads.
        if (!int.TryParse(meta.version, out var versionNum))
            return;

        // Keeps the highest version seen. For example, child B seen as "5" under one parent and
        // "7" under another, both in "en", is loaded once at 7 and attached to both parents.
        if (!localeGroup.TryGetValue(meta.key, out var existing) || versionNum > existing)
            localeGroup[meta.key] = versionNum;
    }
}
