/*
 * Builds one search request by changing a single shared QueryExpression through chained calls,
 * then hands execution to the parent container along with the current auth and cache settings. The
 * search phrase and synonym slots are set by SearchFor and read later by UsingFullText, UsingField
 * and WithPinned, so SearchFor must come first for those calls to see a phrase. Lambda selectors
 * are turned into Graph field names through the field mapping, and computed fields get their own
 * validation, before filters, facets, orderings or autocomplete entries are appended. Projection
 * and join calls return new query objects that share the same QueryExpression. Results fetched as
 * IContent are cast back to T, and their per-item metadata is rekeyed to the cast items.
 */
using System.Globalization;
using System.Linq.Expressions;
using System.Security.Principal;
using EPiServer.Core;
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.ContentTypes;
using Dalnonix.Graph.Cms.Query.Filtering;
using Dalnonix.Graph.Cms.Query.Filtering.FieldFilters;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions;
using Dalnonix.Graph.Cms.Query.Linq.Mapping;
using Dalnonix.Graph.Cms.Query.Linq.Request;
using Dalnonix.Graph.Cms.Query.Utilities.Validators;
using Dalnonix.Graph.Cms.Query.Implementation.Serialization;
using FullTextSearchExpression = Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions.FullTextSearchExpression;

namespace Dalnonix.Graph.Cms.Query.Implementation;

/// <summary>
/// Mutable builder: every fluent method changes _queryExpression or a private setting and returns
/// this same instance, so chained calls are not independent copies and one instance describes one
/// request.
/// </summary>
internal class ContentQuery<T> : ISearchableContentQuery<T>, ISearchFieldContentQuery<T>, IOrderedContentQuery<T>, IGetAsync<T> where T : class, IContentData
{
    /// <summary>
    /// The request being built. It is passed to the queries created by Fields and JoinWithInternal,
    /// so later calls on either instance change what both of them send.
    /// </summary>
    private readonly QueryExpression _queryExpression;
    /// <summary>
    /// Runs the request: every GetAsync-style method and ToGraphQL delegates here, passing only
    /// auth and cache settings.
    /// </summary>
    private readonly IContentQueryContainer _parent;
    private readonly IFieldMapping _fieldMapping;
    /// <summary>
    /// Created lazily by the first WithAuth or AsUser-style call; null means no per-query auth
    /// settings are passed. The same object reference is handed to projection and join queries, so
    /// later changes made through this instance reach them too.
    /// </summary>
    private QueryAuthOptions? _authOptions;
    /// <summary>
    /// Defaults to an absolute expiration of QueryCacheOptions.DefaultExpiration. The field
    /// initializer runs in every constructor, but the full-state constructor overwrites it with its
    /// argument, which may be null.
    /// </summary>
    private QueryCacheOptions? _cacheOptions = new() { AbsoluteExpiration = QueryCacheOptions.DefaultExpiration };
    /// <summary>
    /// When true, GetCacheOptions yields null whatever _cacheOptions holds; WithCacheOptions sets
    /// it back to false.
    /// </summary>
    private bool _cachingDisabled;
    /// <summary>
    /// Phrase from the last SearchFor call. It stays empty until then, which makes UsingFullText
    /// throw and leaves WithPinned with no fallback phrase.
    /// </summary>
    private string _searchQuery = string.Empty;

    // Synonym slots passed to SearchForWithOptions or UsingFieldWithOptions. Applied to the
    // FullTextSearchExpression created in explicit search mode and to the FieldSearchExpression
    // emitted for a field search.
    private SynonymSlot[]? _synonymSlots;

    /// <summary>
    /// Fresh query: auth is unset and caching is on with the default expiration from the field
    /// initializer.
    /// </summary>
    public ContentQuery(QueryExpression queryExpression, IContentQueryContainer parent, IFieldMapping fieldMapping)
    {
        _queryExpression = queryExpression;
        _parent = parent;
        _fieldMapping = fieldMapping;
    }

    /// <summary>
    /// Carries over another query's state, as Fields and the DTO projections do when they switch
    /// the item type. Arguments are stored as given, so a null cacheOptions means GetCacheOptions
    /// returns null even when cachingDisabled is false.
    /// </summary>
    public ContentQuery(QueryExpression queryExpression, IContentQueryContainer parent, IFieldMapping fieldMapping, QueryAuthOptions? authOptions, QueryCacheOptions? cacheOptions, bool cachingDisabled)
    {
        _queryExpression = queryExpression;
        _parent = parent;
        _fieldMapping = fieldMapping;
        _authOptions = authOptions;
        _cacheOptions = cacheOptions;
        _cachingDisabled = cachingDisabled;
    }

    /// <summary>
    /// Wraps a single expression in a new root QueryExpression, so the given expression becomes the
    /// root's first child rather than the root itself.
    /// </summary>
    public ContentQuery(IQueryExpression queryExpression, IContentQueryContainer parent, IFieldMapping fieldMapping)
    {
        ArgumentNullException.ThrowIfNull(queryExpression);
        ArgumentNullException.ThrowIfNull(parent);

        _parent = parent;
        _queryExpression = new QueryExpression();
        _queryExpression.Expressions.Add(queryExpression);
        _fieldMapping = fieldMapping;
    }

    /// <summary>
    /// Non-explicit search: only the root SearchQuery is set, with boost 0, no highlight tag and no
    /// synonym slots, which also clears any slots stored earlier.
    /// </summary>
    public ISearchFieldContentQuery<T> SearchFor(string query)
    {
        _ = SearchForWithOptions(query, null, 0, null);
        return this;
    }

    /// <summary>
    /// Full-control version of <see cref="SearchFor"/>. When <paramref name="isExplicit"/> is false,
    /// the phrase is set as the root search query; when true, a <see cref="FullTextSearchExpression"/>
    /// is added to the query root instead.
    /// </summary>
    internal ISearchFieldContentQuery<T> SearchForWithOptions(string query, string? highlightTag = null, int boost = 0, SynonymSlot[]? synonymSlots = null, bool isExplicit = false)
    {
        // Blank input throws before any state changes, so a failed call leaves the previous phrase
        // and slots in place.
        ArgumentException.ThrowIfNullOrWhiteSpace(query);
        _searchQuery = query;
        // Overwritten even with null, so a later search without slots drops the slots from an
        // earlier one.
        _synonymSlots = synonymSlots;

        if (isExplicit)
        {
            // Explicit mode carries the caller's boost, tag and slots on a root expression; for
            // example boost 3 with tag em gives a Match expression weighted 3 with that tag.
            var fullTextSearchExpression = new FullTextSearchExpression(query, SearchOperator.Match, boost, highlightTag, synonymSlots);
            _queryExpression.Expressions.Add(fullTextSearchExpression);

            // Clear SearchQuery to avoid conflict - explicit mode uses query root instead
            _queryExpression.SearchQuery = null;

            // If highlight tag is provided, setup highlighting at root level since SearchQuery is null
            if (!string.IsNullOrWhiteSpace(highlightTag))
            {
                _queryExpression.FullTextHighlight = new FullTextHighlightOptions(highlightTag);
            }
        }
        else
        {
            // Non-explicit mode adds no expression and leaves any existing FullTextHighlight or
            // full-text expression untouched.
            _queryExpression.SearchQuery = query;
        }

        return this;
    }

    /// <summary>
    /// Turns the phrase from a preceding SearchFor into an explicit full-text expression. The
    /// default boost here is 1, against 0 for SearchFor.
    /// </summary>
    public ISearchFieldContentQuery<T> UsingFullText(string? highlightTag = null, int boost = 1)
    {
        // Throws ArgumentException when SearchFor was never called, because _searchQuery starts
        // out empty.
        ArgumentException.ThrowIfNullOrWhiteSpace(_searchQuery);

        // Built without synonym slots, even when the preceding search supplied some.
        var fullTextSearchExpression = new FullTextSearchExpression(_searchQuery, SearchOperator.Match, boost, highlightTag);

        // Remove any existing FullTextSearchExpression to avoid duplicates
        var existingExpression = _queryExpression.Expressions.FirstOrDefault(o => o is FullTextSearchExpression) as FullTextSearchExpression;
        // Only the first full-text expression found is removed, so one call swaps out at most one
        // earlier expression.
        if (existingExpression != null)
        {
            _ = _queryExpression.Expressions.Remove(existingExpression);
        }

        _queryExpression.Expressions.Add(fullTextSearchExpression);

        // Clear SearchQuery to avoid conflict - explicit mode uses query root instead
        _queryExpression.SearchQuery = null;

        // If highlight tag is provided, setup highlighting at root level since SearchQuery is null
        if (!string.IsNullOrWhiteSpace(highlightTag))
        {
            _queryExpression.FullTextHighlight = new FullTextHighlightOptions(highlightTag);
        }

        return this;
    }

    /// <summary>
    /// Selector overload: checks that the member is searchable, maps it to its Graph name, expands
    /// complex field names from the selector body, then continues through the string overload.
    /// </summary>
    public ISearchFieldContentQuery<T> UsingField(Expression<Func<T, object?>> field, int boost = 0, string? highlightTag = null)
    {
        ArgumentNullException.ThrowIfNull(field);

        // Validate field is searchable before mapping
        ExpressionHelper.ValidateSearchableProperty(field, _fieldMapping);

        var mappedFieldName = GetMappedFieldName(field);
        var expandedFieldName = ExpressionHelper.ExpandComplexFieldName(mappedFieldName, field.Body);

        return UsingField(expandedFieldName, boost, highlightTag);
    }

    /// <summary>
    /// The plain string overload passes no slots, so any slots stored by the preceding search still
    /// apply to this field search.
    /// </summary>
    public ISearchFieldContentQuery<T> UsingField(string fieldName, int boost = 0, string? highlightTag = null)
    {
        return UsingFieldWithOptions(fieldName, boost, highlightTag, null);
    }

    /// <summary>
    /// Full-control version of <see cref="UsingField(string,int,string?)"/>. Non-empty
    /// <paramref name="synonymSlots"/> replace the synonym slots set by the preceding search.
    /// </summary>
    internal ISearchFieldContentQuery<T> UsingFieldWithOptions(string fieldName, int boost, string? highlightTag, SynonymSlot[]? synonymSlots)
    {
        // Blank field names throw before any synonym or expression state changes.
        ArgumentException.ThrowIfNullOrWhiteSpace(fieldName);

        // Explicit synonym slots supplied by the caller override any synonyms from the preceding search.
        if (synonymSlots is { Length: > 0 })
        {
            _synonymSlots = synonymSlots;
        }

        // When synonym slots are in use, remove any root-level FullTextSearchExpression and its
        // highlight so that only the field search carries the phrase.
        if (_synonymSlots is { Length: > 0 })
        {
            var existingFullText = _queryExpression.Expressions.FirstOrDefault(o => o is FullTextSearchExpression) as FullTextSearchExpression;
            if (existingFullText != null)
            {
                _ = _queryExpression.Expressions.Remove(existingFullText);
            }

            // Cleared whether or not a full-text expression was found, so a root tag set by
            // SearchForWithOptions or UsingFullText is lost once slots apply.
            _queryExpression.FullTextHighlight = null;
        }

        // Uses the phrase stored by SearchFor. Calling UsingField several times adds one field
        // expression per call, and all of them carry the same phrase.
        var fieldSearchExpression = new FieldSearchExpression(fieldName, _searchQuery, SearchOperator.Match, boost, highlightTag, _synonymSlots);

        _queryExpression.Expressions.Add(fieldSearchExpression);

        // Clear SearchQuery to avoid conflict - explicit mode uses query root instead
        _queryExpression.SearchQuery = null;

        // Add field-specific highlight options if provided
        if (!string.IsNullOrWhiteSpace(highlightTag))
        {
            // Keyed by field name, so a second tagged call for the same field replaces the earlier
            // tag.
            _queryExpression.FieldHighlights[fieldName] = new FullTextHighlightOptions(highlightTag);
        }

        return this;
    }

    /// <summary>
    /// Replaces the whole locale list rather than adding to it; for example SetLocale(a) followed
    /// by SetLocale(b) leaves only b.
    /// </summary>
    public IContentQuery<T> SetLocale(params QueryLocale[] locales)
    {
        ArgumentNullException.ThrowIfNull(locales);
        if (locales.Length == 0)
        {
            throw new ArgumentException("At least one locale must be specified.", nameof(locales));
        }

        _queryExpression.Locales.Clear();
        _queryExpression.Locales.AddRange(locales);
        return this;
    }

    // DEPRECATED: Use SetVariation(bool includeOriginal, params QueryVariation[] variations)
    [Obsolete("Use SetVariation(bool includeOriginal, params QueryVariation[] variations) to query specific variations, or SetVariation(Action<VariationOptions> configure) for full control.")]
    public IContentQuery<T> SetVariation(bool includeOriginal = true)
    {
        // Selects every variation, and the original as well when includeOriginal is true.
        _queryExpression.Variations = VariationOptions.All(includeOriginal);
        return this;
    }

    /// <summary>
    /// Restricts the query to the listed variations; the original is left out unless
    /// includeOriginal is true.
    /// </summary>
    public IContentQuery<T> SetVariation(bool includeOriginal = false, params QueryVariation[] variations)
    {
        ArgumentNullException.ThrowIfNull(variations);

        if (variations.Length == 0)
        {
            throw new ArgumentException("At least one variation must be specified.", nameof(variations));
        }

        _queryExpression.Variations = VariationOptions.Some(variations, includeOriginal);
        return this;
    }

    public IContentQuery<T> SetVariation(Action<VariationOptions> configure)
    {
        ArgumentNullException.ThrowIfNull(configure);

        // Starts from fresh options, so settings from earlier SetVariation calls are not
        // inherited.
        var options = new VariationOptions();
        configure(options);

        // Validate: if Some is selected, there must be at least one variation
        if (options.Include == VariationScope.Some && options.Value.Count == 0)
        {
            throw new InvalidOperationException("When using VariationScope.Some, at least one variation must be specified in the Value collection.");
        }

        // Stored only after validation passes, so a rejected configuration leaves the previous
        // variations in place.
        _queryExpression.Variations = options;
        return this;
    }

    /// <summary>
    /// Projects into another content type. Selectors are mapped through the field mapping like
    /// other lambdas, the fields are appended to the shared expression, and a new
    /// ContentQuery&lt;TProjection&gt; carrying this query's auth and cache state is returned.
    /// </summary>
    public IGetAsync<TProjection> Fields<TProjection>(params Expression<Func<T, object?>>[] selectors)
        where TProjection : class, IContentData
    {
        ArgumentNullException.ThrowIfNull(selectors);

        var fields = selectors.Select(s =>
        {
            var mappedFieldName = GetMappedFieldName(s);
            var expandedFieldName = ExpressionHelper.ExpandComplexFieldName(mappedFieldName, s.Body);
            return new FieldExpression(expandedFieldName);
        }).ToArray();

        // Appended, not replaced, so repeated projections on the same expression accumulate
        // fields.
        _queryExpression.Fields.AddRange(fields);

        // The new instance shares _queryExpression, the _authOptions object and the _cacheOptions
        // object. _cachingDisabled is copied as a value, so a later WithoutCache on this instance
        // does not reach it.
        return new ContentQuery<TProjection>(_queryExpression, _parent, _fieldMapping, _authOptions, _cacheOptions, _cachingDisabled);
    }

    /// <summary>
    /// Names are used as given, with no mapping, expansion or validation.
    /// </summary>
    public IGetAsync<TProjection> Fields<TProjection>(params string[] fieldNames)
        where TProjection : class, IContentData
    {
        ArgumentNullException.ThrowIfNull(fieldNames);

        var fields = fieldNames.Select(name => new FieldExpression(name)).ToArray();

        _queryExpression.Fields.AddRange(fields);

        return new ContentQuery<TProjection>(_queryExpression, _parent, _fieldMapping, _authOptions, _cacheOptions, _cachingDisabled);
    }

    // Explicit interface implementation for IOutputFields<T>: projects into non-content DTO types.
    IGetAsync<TProjection> IOutputFields<T>.Fields<TProjection>(
        params Expression<Func<TProjection, object?>>[] selectors)
    {
        // DTO projection: rejected for content types, otherwise member paths are resolved against
        // TProjection itself and the request is handed to a Query<TProjection>.
        ArgumentNullException.ThrowIfNull(selectors);

        // Detect if caller is using Fields<TProjection> to select content types
        if (typeof(IContentData).IsAssignableFrom(typeof(TProjection)))
        {
            throw new InvalidOperationException(
                $"Type '{typeof(TProjection).Name}' cannot be used as a projection type because it implements {nameof(IContentData)}. " +
                $"This method is for scenarios requiring direct Graph deserialization into DTOs only. " +
                $"For content types, use ContentQuery<T> without calling Fields<TProjection>().");
        }

        // Paths come from TProjection's own members through GetMemberPath, not through
        // _fieldMapping, so the DTO's member names decide the Graph field names.
        var fields = selectors.Select(s =>
        {
            string graphFieldName;
            // A selector typed to object? wraps a value-type member in a Convert node, for example
            // x => x.Count, so that operand is unwrapped before the member is read.
            var unary = s.Body as UnaryExpression;
            var memberExpr = unary != null
                ? unary.Operand as MemberExpression
                : s.Body as MemberExpression;

            if (memberExpr != null)
            {
                graphFieldName = ExpressionHelper.GetMemberPath(typeof(TProjection), memberExpr);
                graphFieldName = ExpressionHelper.ExpandComplexFieldName(graphFieldName, memberExpr);
            }
            else
            {
                // Method calls, constants and other bodies that are not member accesses are
                // rejected; the exception surfaces when ToArray forces the Select.
                throw new ArgumentException("Expression must be a member access", nameof(selectors));
            }

            return new FieldExpression(graphFieldName, null);
        }).ToArray();

        _queryExpression.Fields.AddRange(fields);

        // Returns a Query<TProjection> rather than a ContentQuery, built on the same shared
        // expression, auth and cache state.
        return new Query<TProjection>(_queryExpression, _parent, _fieldMapping, _authOptions, _cacheOptions, _cachingDisabled);
    }

    // Explicit interface implementation for IOutputFields<T>: projects into non-content DTO types.
    IGetAsync<TProjection> IOutputFields<T>.Fields<TProjection>(params string[] fieldNames)
    {
        ArgumentNullException.ThrowIfNull(fieldNames);

        // Detect if caller is using Fields<TProjection> to select content types
        if (typeof(IContentData).IsAssignableFrom(typeof(TProjection)))
        {
            throw new InvalidOperationException(
                $"Type '{typeof(TProjection).Name}' cannot be used as a projection type because it implements {nameof(IContentData)}. " +
                $"This method is for scenarios requiring direct Graph deserialization into DTOs only. " +
                $"For content types, use ContentQuery<T> without calling Fields<TProjection>().");
        }

        // Names are passed through unchanged, as in the content-type string overload.
        var fields = fieldNames.Select(name => new FieldExpression(name)).ToArray();

        _queryExpression.Fields.AddRange(fields);

        return new Query<TProjection>(_queryExpression, _parent, _fieldMapping, _authOptions, _cacheOptions, _cachingDisabled);
    }

    /// <inheritdoc />
    public IContentQuery<T> Autocomplete<TProperty>(Expression<Func<T, TProperty>> selector, string? value, int? limit = null)
    {
        ArgumentNullException.ThrowIfNull(selector);
        ArgumentNullException.ThrowIfNull(value);

        // Checks the limit range and that the property type is supported before any mapping, so an
        // invalid selector fails without touching the query.
        _ = Validate.Autocomplete.LimitWithinRange(limit)
            .PropertyIsSupportedType(selector, _fieldMapping);

        // validationFieldName holds the computed path for a computed field and the mapped name
        // otherwise; it feeds the metadata check below.
        var mappedFieldName = GetMappedFieldName(selector, out var validationFieldName);

        // Computed fields also need their indexing type checked for autocomplete use.
        if (ComputedFieldPathBuilder.TryGetComputedFieldPath(selector.Body) is { } computedFieldPath)
        {
            Validate.Autocomplete.ValidateComputedFieldIndexingType(computedFieldPath, typeof(T), _fieldMapping);
        }

        // Metadata properties that cannot be queried are rejected here, as for Where/Facet/OrderBy.
        Validate.Autocomplete.IsNotNonQueryableMetadataProperty(validationFieldName, _fieldMapping, "selector");

        var expandedName = ExpressionHelper.ExpandComplexFieldName(mappedFieldName, selector.Body);
        // The block is created on first use and SourceType is set only once, so later calls only
        // add fields. Each call appends one entry, even for a field that is already present.
        _queryExpression.Autocomplete ??= new AutocompleteBlockExpression();
        _queryExpression.Autocomplete.SourceType ??= typeof(T);
        _queryExpression.Autocomplete.Fields.Add(new AutocompleteExpression(expandedName, value, limit));

        return this;
    }

    /// <summary>
    /// String overload: the name is used as given and is checked only for the limit range and for
    /// non-queryable metadata; no type or computed-field checks run.
    /// </summary>
    public IContentQuery<T> Autocomplete(string fieldName, string? value, int? limit = null)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(fieldName);
        ArgumentNullException.ThrowIfNull(value);
        _ = Validate.Autocomplete.LimitWithinRange(limit)
            .IsNotNonQueryableMetadataProperty(fieldName, _fieldMapping, "fieldName");

        _queryExpression.Autocomplete ??= new AutocompleteBlockExpression();
        _queryExpression.Autocomplete.SourceType ??= typeof(T);
        _queryExpression.Autocomplete.Fields.Add(new AutocompleteExpression(fieldName, value, limit));

        return this;
    }

    /// <summary>
    /// Translates a boolean lambda into Graph criteria with a visitor, checks every referenced
    /// field, including computed fields the visitor collected, and appends the converted
    /// expression.
    /// </summary>
    public IContentQuery<T> Where(Expression<Func<T, bool>> predicate)
    {
        ArgumentNullException.ThrowIfNull(predicate);

        var visitor = new GraphQLExpressionVisitor(_fieldMapping, typeof(T));
        var graphQLExpression = visitor.Visit(predicate.Body);

        // A null result or a node that is not a criteria expression means the lambda used
        // something the visitor could not translate.
        if (graphQLExpression is not GraphQLCriteriaExpression criteriaExpression)
        {
            throw new InvalidOperationException(
                "LINQ expression translation failed. Expected GraphQLCriteriaExpression but got " +
                (graphQLExpression?.GetType().Name ?? "null"));
        }

        // Runs after translation because it needs both the criteria tree and the computed-field
        // criteria the visitor gathered while visiting.
        WhereClauseValidator.ValidateAllFields(criteriaExpression.Criteria, typeof(T), _fieldMapping, visitor.ComputedFieldCriteria);

        // Each Where call appends, so several calls all apply to the same request.
        _queryExpression.Expressions.Add(ExpressionHelper.ConvertLinqExpressionToGraphQlExpression(criteriaExpression.Criteria));

        return this;
    }

    /// <summary>
    /// Equality shortcut: maps the selector and adds an equality filter that carries the value
    /// unchanged.
    /// </summary>
    public IContentQuery<T> Where<TProperty>(Expression<Func<T, TProperty>> selector, TProperty value)
    {
        ArgumentNullException.ThrowIfNull(selector);

        var mappedFieldName = GetMappedFieldName(selector, out var mappingPath);

        // Validated with mappingPath, which is the computed path for a computed field rather than
        // its Graph name.
        WhereClauseValidator.ValidateSingleField(mappingPath, typeof(T), _fieldMapping);

        var equalityFilter = new EqualityFilterExpression(mappedFieldName, value);

        _queryExpression.Expressions.Add(equalityFilter);

        return this;
    }

    /// <summary>
    /// Operator overload: the operator builds its own filter expression for the mapped field name.
    /// </summary>
    public IContentQuery<T> Where<TProperty>(Expression<Func<T, TProperty>> selector, IFilterOperator<TProperty> filterOperator)
    {
        ArgumentNullException.ThrowIfNull(selector);
        ArgumentNullException.ThrowIfNull(filterOperator);

        var mappedFieldName = GetMappedFieldName(selector, out var mappingPath);

        WhereClauseValidator.ValidateSingleField(mappingPath, typeof(T), _fieldMapping);

        var filterExpression = filterOperator.ToFilterExpression(mappedFieldName);

        _queryExpression.Expressions.Add(filterExpression);

        return this;
    }

    /// <summary>
    /// Adds a prebuilt filter tree after converting it into a Graph expression.
    /// </summary>
    public IContentQuery<T> Where(GraphFilter filter)
    {
        ArgumentNullException.ThrowIfNull(filter);

        var criteria = filter.ToCriteria();
        _queryExpression.Expressions.Add(ExpressionHelper.ConvertLinqExpressionToGraphQlExpression(criteria));

        // Promote any highlight tag carried by a full-text filter to the query root.
        if (criteria is FullTextCriteria fullTextCriteria && !string.IsNullOrWhiteSpace(fullTextCriteria.HighlightTag))
        {
            // Only a full-text filter at the top of the tree is checked, so one nested inside a
            // combined filter leaves the root highlight as it was. An earlier root highlight is
            // overwritten.
            _queryExpression.FullTextHighlight = new FullTextHighlightOptions(fullTextCriteria.HighlightTag);
        }

        return this;
    }

    /// <summary>
    /// Parses a lambda that returns a GraphFilter into a concrete filter, then reuses the
    /// GraphFilter overload, including its highlight promotion.
    /// </summary>
    public IContentQuery<T> Where(Expression<Func<T, GraphFilter>> filterExpression)
    {
        ArgumentNullException.ThrowIfNull(filterExpression);

        var parser = new FilterExpressionParser(_fieldMapping, typeof(T));
        var graphFilter = parser.GetFilter(filterExpression);

        return Where(graphFilter);
    }

    public IContentQuery<T> Filter(FilterBuilder<T> filterBuilder)
    {
        // A null builder, or one with no filter, is a no-op, so an optional builder can be passed
        // unconditionally.
        if (filterBuilder?.HasFilter == true)
        {
            // The assignment goes through the builder's conversion to GraphFilter, and its result
            // is checked for null before use.
            GraphFilter? filter = filterBuilder;

            if (filter != null)
            {
                _ = Where(filter);
            }
        }

        return this;
    }

    public IContentQuery<T> Skip(int count)
    {
        // Checked against the limit stored so far. For example, Limit(10).Skip(5) validates the
        // pair 10 and 5, while Skip(5) called first validates 5 against whatever limit is already
        // set.
        _ = Validate.Pagination.SkipIsValidValue(count)
            .LimitAndSkipWithinRange(_queryExpression.Limit, count);
        _queryExpression.Skip = count;
        return this;
    }

    public IContentQuery<T> Limit(int count)
    {
        // Mirror of Skip: the new limit is checked together with the skip already stored.
        _ = Validate.Pagination.LimitIsValidValue(count)
            .LimitAndSkipWithinRange(count, _queryExpression.Skip);
        _queryExpression.Limit = count;
        return this;
    }

    public IOrderedContentQuery<T> OrderBy<TProperty>(Expression<Func<T, TProperty>> selector, OrderDirection direction)
    {
        // Maps the selector; for a computed field, fieldName becomes its Graph name and
        // validationFieldName keeps the computed path.
        var fieldName = GetMappedFieldName(selector, out var validationFieldName);

        fieldName = ExpressionHelper.ExpandComplexFieldName(fieldName, selector.Body);

        // The validation path is expanded separately so that computed fields are checked as
        // computed rather than by their Graph name.
        WhereClauseValidator.ValidateSingleFieldForOrderBy(ExpressionHelper.ExpandComplexFieldName(validationFieldName, selector.Body), typeof(T), _fieldMapping);

        var orderByCriteria = new OrderByCriteria(fieldName, direction);

        // Entries are kept in call order; ThenBy appends to the same list.
        _queryExpression.OrderBy.Add(orderByCriteria);

        return this;
    }

    public IOrderedContentQuery<T> OrderBy(string fieldName, OrderDirection direction)
    {
        // String overload: the field name is used as given, with no mapping, expansion or
        // validation.
        ArgumentException.ThrowIfNullOrWhiteSpace(fieldName);

        var orderByCriteria = new OrderByCriteria(fieldName, direction);

        _queryExpression.OrderBy.Add(orderByCriteria);

        return this;
    }

    public IOrderedContentQuery<T> WithRankingMode(RankingMode rankingMode)
    {
        // Replaces any entry named _ranking, so only the latest ranking mode is sent.
        ReplaceOrderByCriteria("_ranking", new OrderByCriteria(rankingMode));
        return this;
    }

    public IOrderedContentQuery<T> WithMinimumScore(float minimumScore)
    {
        // Zero is accepted; any negative value throws before the ordering list changes.
        if (minimumScore < 0)
        {
            throw new ArgumentException("Minimum score must be non-negative", nameof(minimumScore));
        }

        ReplaceOrderByCriteria("_minimumScore", OrderByCriteria.ForMinimumScore(minimumScore));
        return this;
    }

    public IOrderedContentQuery<T> WithSemanticWeight(float semanticWeight)
    {
        // Both bounds are inclusive: 0 and 1 pass, while 1.2 or -0.1 throw.
        if (semanticWeight < 0 || semanticWeight > 1)
        {
            throw new ArgumentException("Semantic weight must be between 0 and 1", nameof(semanticWeight));
        }

        ReplaceOrderByCriteria("_semanticWeight", OrderByCriteria.ForSemanticWeight(semanticWeight));
        return this;
    }

    // Replace rather than append: calling a setter twice keeps a single entry for the reserved
    // field, so the most recent value takes effect.
    private void ReplaceOrderByCriteria(string reservedFieldName, OrderByCriteria newCriteria)
    {
        // Removes every entry with the reserved name, not only the first, then adds the new entry
        // at the end of the list.
        _ = _queryExpression.OrderBy.RemoveAll(c => c.FieldName == reservedFieldName);
        _queryExpression.OrderBy.Add(newCriteria);
    }

    /// <summary>
    /// The fieldName argument is never read; the call behaves exactly like WithRankingMode.
    /// </summary>
    [Obsolete("This method is deprecated and will be removed in a future version. Use WithRankingMode(rankingMode) instead. The fieldName parameter is ignored - ranking mode is always applied to the '_ranking' field. Example: Instead of .OrderBy(\"_ranking\", RankingMode.Semantic), use .WithRankingMode(RankingMode.Semantic)")]
    public IOrderedContentQuery<T> OrderBy(string fieldName, RankingMode rankingMode)
    {
        // For backward compatibility, still works but delegates to new method
        return WithRankingMode(rankingMode);
    }

    /// <summary>
    /// Identical to OrderBy with a selector: it appends an entry and does not require an earlier
    /// OrderBy.
    /// </summary>
    public IOrderedContentQuery<T> ThenBy<TProperty>(Expression<Func<T, TProperty>> selector, OrderDirection direction)
    {
        return OrderBy(selector, direction);
    }

    /// <summary>
    /// Identical to the string OrderBy, including the lack of mapping for the name.
    /// </summary>
    public IOrderedContentQuery<T> ThenBy(string fieldName, OrderDirection direction)
    {
        return OrderBy(fieldName, direction);
    }

    public ISearchFieldContentQuery<T> WithExcerpts(ExcerptOptions? options = null)
    {
        // Null selects default ExcerptOptions, and each call replaces the previous options.
        _queryExpression.ExcerptOptions = options ?? new ExcerptOptions();
        return this;
    }

    public IContentQuery<T> Track()
    {
        // Turns tracking on without a source label.
        return Track(null);
    }

    public IContentQuery<T> Track(string? source)
    {
        // Each call replaces the tracking options, so the last source given wins.
        _queryExpression.Tracking = new TrackingOptions(source);
        return this;
    }

    public IContentQuery<T> IncludeTotal()
    {
        // Only ever switches the total on; nothing in this builder turns it off again.
        _queryExpression.IncludeTotal = true;
        return this;
    }

    public IContentQuery<T> WithAuth(Action<QueryAuthOptions> configure)
    {
        ArgumentNullException.ThrowIfNull(configure);
        // Reuses the existing options object when there is one, so configure sees and may keep
        // values set by earlier AsUser or WithAuth calls.
        _authOptions ??= new QueryAuthOptions();
        configure(_authOptions);
        return this;
    }

    public IContentQuery<T> AsUser(IPrincipal principal)
    {
        ArgumentNullException.ThrowIfNull(principal);
        _authOptions ??= new QueryAuthOptions();
        // Targets one principal; username and roles are cleared so that only the principal
        // identifies the user.
        _authOptions.AuthenticationMode = AuthenticationMode.SpecificUser;
        _authOptions.Principal = principal;
        _authOptions.Username = null;
        _authOptions.Roles = [];
        return this;
    }

    internal IContentQuery<T> AsUser(string username, IEnumerable<string> roles)
    {
        _authOptions ??= new QueryAuthOptions();
        // Counterpart that identifies the user by name and roles, clearing any principal set
        // earlier.
        _authOptions.AuthenticationMode = AuthenticationMode.SpecificUser;
        _authOptions.Principal = null;
        _authOptions.Username = username;
        _authOptions.Roles = roles;
        return this;
    }

    public IContentQuery<T> AsCurrentUser()
    {
        _authOptions ??= new QueryAuthOptions();
        // Switches to the current user and clears any principal, username or roles left by an
        // earlier AsUser.
        _authOptions.AuthenticationMode = AuthenticationMode.CurrentUser;
        _authOptions.Principal = null;
        _authOptions.Username = null;
        _authOptions.Roles = [];
        return this;
    }

    public IContentQuery<T> WithDisplayFilters()
    {
        // Current-user auth plus a filter requiring _metadata.status to equal Published, appended
        // like any other Where.
        return AsCurrentUser()
            .Where(new EqualsFilter<string>("_metadata.status", "Published"));
    }

    internal QueryCacheOptions? GetCacheOptions()
    {
        // Resolved on every call: null when caching is disabled, otherwise the stored options,
        // which can also be null after the full-state constructor.
        if (_cachingDisabled)
        {
            return null;
        }

        return _cacheOptions;
    }


    /// <summary>
    /// Builds a join on TJoined, stores it as the request's join and returns a query that reads
    /// joined results.
    /// </summary>
    internal IGetAsync<ContentTypes.JoinedContent<T, TJoined>> JoinWithInternal<TJoined>(
        Action<IJoinQuery<TJoined>>? configure) where TJoined : class
    {
        // A null configuration joins without any child filters
        configure ??= _ => { };

        // The child object name comes from the type mapping of TJoined, not from a selector.
        var childGraphName = _fieldMapping.GetFieldName(typeof(TJoined));

        var joinExpression = new Request.Expressions.JoinQueryExpression
        {
            ChildGraphObjectName = childGraphName
        };

        var joinQuery = new JoinQuery<TJoined>(joinExpression, _fieldMapping);

        // configure runs before GetExpression so that the join filters it adds are included in the
        // stored expression.
        configure(joinQuery);

        // Assigned, not appended, so a second join call replaces the first.
        _queryExpression.Join = joinQuery.GetExpression();

        // Cache options are resolved here, so WithoutCache or WithCacheOptions called on this
        // instance afterwards do not affect the returned query; the expression and the auth object
        // are shared.
        return new ContentQueryWithJoin<T, TJoined>(_parent, _queryExpression, _fieldMapping, _authOptions, GetCacheOptions());
    }

    /// <summary>
    /// Disables caching for this query. The query will always execute against the Dalnonix Graph API.
    /// </summary>
    /// <returns>The same query instance for fluent chaining.</returns>
    public IContentQuery<T> WithoutCache()
    {
        // The stored options are kept and only the flag changes, so order decides the outcome:
        // WithoutCache after WithCacheOptions disables caching, and the reverse order re-enables
        // it with the new options.
        _cachingDisabled = true;
        return this;
    }

    /// <summary>
    /// Sets custom cache options for this query, overriding the default caching behavior.
    /// </summary>
    /// <param name="configure">An action to configure the cache options for this query.</param>
    /// <returns>The same query instance for fluent chaining.</returns>
    public IContentQuery<T> WithCacheOptions(Action<QueryCacheOptions> configure)
    {
        ArgumentNullException.ThrowIfNull(configure);

        // Starts from a blank options object, so the default expiration from the field initializer
        // is not carried over unless configure sets it again.
        var options = new QueryCacheOptions();
        configure(options);
        _cacheOptions = options;
        _cachingDisabled = false;
        return this;
    }

    #region IGetAsync<T> - Introspection

    public Task<IContentResult<T>> GetAsync(CancellationToken cancellationToken = default)
    {
        // Execution goes through _parent with the current auth options and the cache options
        // resolved at call time.
        return _parent.GetAsync<T>(_authOptions, GetCacheOptions(), cancellationToken);
    }

    public Task<IContentResult<TOut>> GetAsync<TOut>(CancellationToken cancellationToken = default)
        where TOut : class
    {
        // Same call with a caller-chosen result type TOut instead of T.
        return _parent.GetAsync<TOut>(_authOptions, GetCacheOptions(), cancellationToken);
    }

    public Task<ISingleContentResult<T>> GetSingleAsync(CancellationToken cancellationToken = default)
    {
        // Single-result variant; how zero or several matches are handled is decided by the parent.
        return _parent.GetSingleAsync<T>(_authOptions, GetCacheOptions(), cancellationToken);
    }

    public Task<ISingleContentResult<TOut>> GetSingleAsync<TOut>(CancellationToken cancellationToken = default)
        where TOut : class
    {
        return _parent.GetSingleAsync<TOut>(_authOptions, GetCacheOptions(), cancellationToken);
    }

    public Task<ISingleContentResult<T>> GetSingleOrDefaultAsync(CancellationToken cancellationToken = default)
    {
        // Lenient single-result variant, delegated to the parent in the same way.
        return _parent.GetSingleOrDefaultAsync<T>(_authOptions, GetCacheOptions(), cancellationToken);
    }

    public Task<ISingleContentResult<TOut>> GetSingleOrDefaultAsync<TOut>(CancellationToken cancellationToken = default)
        where TOut : class
    {
        return _parent.GetSingleOrDefaultAsync<TOut>(_authOptions, GetCacheOptions(), cancellationToken);
    }

    public IAsyncEnumerable<TOut> GetAsyncEnumerable<TOut>(int pageSize = Utilities.Defaults.PageSize, CancellationToken cancellationToken = default)
        where TOut : class
    {
        // Paged enumeration with a default page size of 20; only auth, page size and the token are
        // passed, with no cache options.
        return _parent.GetAsyncEnumerable<TOut>(_authOptions, pageSize, cancellationToken);
    }
    #endregion

    #region IGetAsContentAsync - Getting content as IContent

    public IAsyncEnumerable<T> GetAsContentAsyncEnumerable(int pageSize = Utilities.Defaults.PageSize, CancellationToken cancellationToken = default)
    {
        // Items arrive as content and are cast to T; an item of another type makes Cast throw
        // InvalidCastException when it is reached.
        return _parent.GetAsContentAsyncEnumerable(_authOptions, pageSize, cancellationToken).Cast<T>();
    }

    public async Task<IGetAsContentResult<T>> GetAsContentAsync(CancellationToken cancellationToken = default)
    {
        // Fetches results as IContent, then rebuilds them as a typed result and rekeys per-item
        // data to the cast items.
        var response = await _parent.GetAsContentAsync(_authOptions, GetCacheOptions(), cancellationToken)
            .ConfigureAwait(false);

        // Materialize items first so dictionary keys reference the deserialized instances.
        var items = response.Cast<T>().ToList();

        // Convert Facets from IGetAsContentResult<IContent> to FacetResult<T>
        var convertedFacets = response.Facets?.ConvertTo<T>();

        // Project per-item metadata into dictionaries keyed by the converted items
        // so callers can correlate values without round-tripping back to IContent.
        var trackUrls = ResultDictionaryConverter.Convert<T, string?>(response.TrackUrls, items);
        // Both conversions use the same items list, so a track URL and an excerpt for one hit are
        // keyed by the same instance.
        var excerpts = ResultDictionaryConverter.Convert<T, IReadOnlyList<string>>(response.Excerpts, items);

        // Convert Autocomplete from IGetAsContentResult<IContent>.Autocomplete to AutocompleteResult<T>
        var convertedAutocomplete = response.Autocomplete != null
            ? ConvertAutocomplete<IContent, T>(response.Autocomplete)
            : null;

        // Total, cursor and correlation id pass through unchanged from the content response.
        return new GetAsContentResult<T>(items, convertedFacets, response.Total, response.Cursor, trackUrls, response.CorrelationId, convertedAutocomplete, excerpts);
    }

    /// <summary>
    /// Copies the field mapping, the source type and each field's suggestions into a result typed
    /// for TOut; a null input gives null.
    /// </summary>
    private static AutocompleteResult<TOut>? ConvertAutocomplete<TIn, TOut>(AutocompleteResult<TIn>? autocomplete)
    {
        if (autocomplete == null)
        {
            return null;
        }

        var convertedResult = new AutocompleteResult<TOut>
        {
            FieldMapping = autocomplete.FieldMapping,
            SourceType = autocomplete.SourceType
        };

        // Copy suggestions for each field
        foreach (var fieldName in autocomplete.FieldNames)
        {
            var suggestions = autocomplete.GetSuggestions(fieldName);
            // ToList gives the new result its own list rather than the source sequence.
            convertedResult.AddSuggestions(fieldName, suggestions.ToList());
        }

        return convertedResult;
    }
    #endregion

    #region IToGraphQLString - Query watching subscriptions
    /// <summary>
    /// Rendering is delegated to the parent; no state from this instance is passed along.
    /// </summary>
    public string ToGraphQL() => _parent.ToGraphQL();
    #endregion

    #region Query Metadata Methods
    public IContentQuery<T> WithName(string name)
    {
        // Blank names throw, and each call replaces the previous name.
        ArgumentException.ThrowIfNullOrWhiteSpace(name);

        _queryExpression.QueryName = name;
        return this;
    }
    #endregion

    #region Pinned Results

    public IContentQuery<T> WithPinned(string? phrase = null, Guid? collectionId = null)
    {
        // With no explicit phrase, the SearchFor phrase is used; if neither is set the call
        // throws, naming phrase as the argument.
        var effectivePhrase = phrase ?? _searchQuery;
        ArgumentException.ThrowIfNullOrWhiteSpace(effectivePhrase, nameof(phrase));

        // Note: Graph expects pinned as a single object, not an array
        var collectionIds = collectionId.HasValue && collectionId.Value != Guid.Empty
            ? new[] { collectionId.Value.ToString() }
            : null;

        // An empty Guid counts as no collection: collectionId Guid.Empty gives null ids. Each call
        // replaces the previous pinned settings.
        _queryExpression.Pinned = new PinnedResultsCriteria(effectivePhrase, collectionIds);

        return this;
    }

    /// <summary>
    /// String ids: blank entries are dropped, so ["", "a1"] keeps only "a1", and if nothing remains
    /// the ids become null.
    /// </summary>
    public IContentQuery<T> WithPinned(string phrase, params string[] collectionIds)
    {
        var effectivePhrase = phrase ?? _searchQuery;
        ArgumentException.ThrowIfNullOrWhiteSpace(effectivePhrase, nameof(phrase));

        var validIds = collectionIds?
            .Where(id => !string.IsNullOrWhiteSpace(id))
            .ToArray();

        // Note: Graph expects pinned as a single object, not an array
        _queryExpression.Pinned = new PinnedResultsCriteria(
            effectivePhrase,
            validIds?.Length > 0 ? validIds : null);

        return this;
    }

    /// <summary>
    /// Guid ids: empty Guids are dropped and the rest are converted with Guid.ToString, which gives
    /// the hyphenated 32-digit form.
    /// </summary>
    public IContentQuery<T> WithPinned(string phrase, IEnumerable<Guid> collectionIds)
    {
        var effectivePhrase = phrase ?? _searchQuery;
        ArgumentException.ThrowIfNullOrWhiteSpace(effectivePhrase, nameof(phrase));

        var validIds = collectionIds?
            .Where(id => id != Guid.Empty)
            .Select(id => id.ToString())
            .ToArray();

        // Note: Graph expects pinned as a single object, not an array
        _queryExpression.Pinned = new PinnedResultsCriteria(
            effectivePhrase,
            validIds?.Length > 0 ? validIds : null);

        return this;
    }

    #endregion

    #region Faceting

    /// <summary>
    /// String facet: each Facet call appends one entry to the request's facet list, with filters,
    /// limit and ordering passed through unchanged.
    /// </summary>
    public IContentFacetQuery<T> Facet(Expression<Func<T, string?>> selector,
        IEnumerable<string>? filters = null,
        int? limit = null,
        OrderType? orderType = null,
        OrderDirection? direction = null)
    {
        ArgumentNullException.ThrowIfNull(selector);

        // Also records T as the facet source type if this is the first facet call.
        var mappedFieldName = GetFacetFieldName(selector);

        var facet = new StringFacetExpression(mappedFieldName, filters, limit, orderType, direction);

        _queryExpression.Facets.Add(facet);

        return this;
    }

    public IContentFacetQuery<T> Facet(Expression<Func<T, DateTime?>> selector,
        FacetDateTimeUnit? unit = null,
        int? value = null)
    {
        ArgumentNullException.ThrowIfNull(selector);

        // DateTime facets don't support filters/orderBy/limit per API contract
        var mappedFieldName = GetFacetFieldName(selector);

        // Date facet: only the bucket unit and value are carried.
        var facet = new DateTimeFacetExpression(mappedFieldName, unit, value);

        _queryExpression.Facets.Add(facet);

        return this;
    }

    /// <summary>
    /// Integer facet; ranges, when given, are passed along with the other options.
    /// </summary>
    public IContentFacetQuery<T> Facet(Expression<Func<T, int?>> selector,
        IEnumerable<int>? filters = null,
        int? limit = null,
        OrderType? orderType = null,
        OrderDirection? direction = null,
        IEnumerable<RangeFacetInput<int>>? ranges = null)
    {
        ArgumentNullException.ThrowIfNull(selector);

        var mappedFieldName = GetFacetFieldName(selector);

        var facet = new NumberFacetExpression<int>(mappedFieldName, filters, limit, orderType, direction, ranges);

        _queryExpression.Facets.Add(facet);

        return this;
    }

    /// <summary>
    /// Double counterpart of the integer facet, with ranges of doubles.
    /// </summary>
    public IContentFacetQuery<T> Facet(Expression<Func<T, double?>> selector,
        IEnumerable<double>? filters = null,
        int? limit = null,
        OrderType? orderType = null,
        OrderDirection? direction = null,
        IEnumerable<RangeFacetInput<double>>? ranges = null)
    {
        ArgumentNullException.ThrowIfNull(selector);

        var mappedFieldName = GetFacetFieldName(selector);

        var facet = new NumberFacetExpression<double>(mappedFieldName, filters, limit, orderType, direction, ranges);

        _queryExpression.Facets.Add(facet);

        return this;
    }

    [Obsolete("Use FacetSelected instead. This overload cannot filter on the false value, because selected: false is indistinguishable from an unset value.")]
    public IContentFacetQuery<T> Facet(Expression<Func<T, bool>> selector,
        bool selected = false,
        int? limit = null)
    {
        // Maps true to selected true and false to null, so selected false behaves as if no
        // selection were given.
        return FacetSelected(selector, selected ? true : null, limit);
    }

    /// <summary>
    /// Nullable selection: true, false and null are passed as given, so false can be filtered on
    /// here.
    /// </summary>
    public IContentFacetQuery<T> FacetSelected(Expression<Func<T, bool>> selector,
        bool? selected,
        int? limit = null)
    {
        ArgumentNullException.ThrowIfNull(selector);

        var mappedFieldName = GetFacetFieldName(selector);

        var facet = new BooleanFacetExpression(mappedFieldName, selected, limit);

        _queryExpression.Facets.Add(facet);

        return this;
    }

    /// <summary>
    /// Enum facets are sent as integer facets, and this overload offers no ranges.
    /// </summary>
    public IContentFacetQuery<T> Facet<TEnum>(Expression<Func<T, TEnum>> selector,
        IEnumerable<TEnum>? filters = null,
        int? limit = null,
        OrderType? orderType = null,
        OrderDirection? direction = null) where TEnum : struct, Enum
    {
        ArgumentNullException.ThrowIfNull(selector);

        var mappedFieldName = GetFacetFieldName(selector);

        // Graph API doesn't support the enum type - convert to int for faceting
        var intFilters = filters?.Select(f => Convert.ToInt32(f, CultureInfo.InvariantCulture));

        // Convert.ToInt32 uses each filter's numeric value, so a member declared as 3 becomes 3; a
        // value outside the int range throws OverflowException once the filters are enumerated.
        var facet = new NumberFacetExpression<int>(mappedFieldName, intFilters, limit, orderType, direction);

        _queryExpression.Facets.Add(facet);

        return this;
    }

    /// <summary>
    /// Nullable-enum selector; filters are converted exactly as in the non-nullable overload.
    /// </summary>
    public IContentFacetQuery<T> Facet<TEnum>(Expression<Func<T, TEnum?>> selector,
        IEnumerable<TEnum>? filters = null,
        int? limit = null,
        OrderType? orderType = null,
        OrderDirection? direction = null) where TEnum : struct, Enum
    {
        ArgumentNullException.ThrowIfNull(selector);

        var mappedFieldName = GetFacetFieldName(selector);

        // Graph API doesn't support the enum type - convert to int for faceting
        var intFilters = filters?.Select(f => Convert.ToInt32(f, CultureInfo.InvariantCulture));

        var facet = new NumberFacetExpression<int>(mappedFieldName, intFilters, limit, orderType, direction);

        _queryExpression.Facets.Add(facet);

        return this;
    }

    // Collection overloads for faceting
    public IContentFacetQuery<T> Facet(Expression<Func<T, IList<string>?>> selector,
        IEnumerable<string>? filters = null,
        int? limit = null,
        OrderType? orderType = null,
        OrderDirection? direction = null)
    {
        ArgumentNullException.ThrowIfNull(selector);

        // List-valued string fields use the same string facet as single string values.
        var mappedFieldName = GetFacetFieldName(selector);

        var facet = new StringFacetExpression(mappedFieldName, filters, limit, orderType, direction);

        _queryExpression.Facets.Add(facet);

        return this;
    }

    public IContentFacetQuery<T> Facet(Expression<Func<T, IEnumerable<string>?>> selector,
        IEnumerable<string>? filters = null,
        int? limit = null,
        OrderType? orderType = null,
        OrderDirection? direction = null)
    {
        ArgumentNullException.ThrowIfNull(selector);

        // Sequence-valued string fields are treated the same way as lists.
        var mappedFieldName = GetFacetFieldName(selector);

        var facet = new StringFacetExpression(mappedFieldName, filters, limit, orderType, direction);

        _queryExpression.Facets.Add(facet);

        return this;
    }

    public IContentFacetQuery<T> Facet(Expression<Func<T, IList<int>?>> selector,
        IEnumerable<int>? filters = null,
        int? limit = null,
        OrderType? orderType = null,
        OrderDirection? direction = null,
        IEnumerable<RangeFacetInput<int>>? ranges = null)
    {
        ArgumentNullException.ThrowIfNull(selector);

        // List-valued integer fields map to the same integer facet as a single int, ranges
        // included.
        var mappedFieldName = GetFacetFieldName(selector);

        var facet = new NumberFacetExpression<int>(mappedFieldName, filters, limit, orderType, direction, ranges);

        _queryExpression.Facets.Add(facet);

        return this;
    }

    public IContentFacetQuery<T> Facet(Expression<Func<T, IEnumerable<int>?>> selector,
        IEnumerable<int>? filters = null,
        int? limit = null,
        OrderType? orderType = null,
        OrderDirection? direction = null,
        IEnumerable<RangeFacetInput<int>>? ranges = null)
    {
        ArgumentNullException.ThrowIfNull(selector);

        // Sequence-valued integer fields are treated the same way as lists.
        var mappedFieldName = GetFacetFieldName(selector);

        var facet = new NumberFacetExpression<int>(mappedFieldName, filters, limit, orderType, direction, ranges);

        _queryExpression.Facets.Add(facet);

        return this;
    }

    public IContentFacetQuery<T> Facet(Expression<Func<T, IList<double>?>> selector,
        IEnumerable<double>? filters = null,
        int? limit = null,
        OrderType? orderType = null,
        OrderDirection? direction = null,
        IEnumerable<RangeFacetInput<double>>? ranges = null)
    {
        ArgumentNullException.ThrowIfNull(selector);

        // List-valued double fields map to the same double facet as a single double.
        var mappedFieldName = GetFacetFieldName(selector);

        var facet = new NumberFacetExpression<double>(mappedFieldName, filters, limit, orderType, direction, ranges);

        _queryExpression.Facets.Add(facet);

        return this;
    }

    public IContentFacetQuery<T> Facet(Expression<Func<T, IEnumerable<double>?>> selector,
        IEnumerable<double>? filters = null,
        int? limit = null,
        OrderType? orderType = null,
        OrderDirection? direction = null,
        IEnumerable<RangeFacetInput<double>>? ranges = null)
    {
        ArgumentNullException.ThrowIfNull(selector);

        // Sequence-valued double fields are treated the same way as lists.
        var mappedFieldName = GetFacetFieldName(selector);

        var facet = new NumberFacetExpression<double>(mappedFieldName, filters, limit, orderType, direction, ranges);

        _queryExpression.Facets.Add(facet);

        return this;
    }

    public IContentFacetQuery<T> Facet(Expression<Func<T, IList<DateTime>?>> selector,
        FacetDateTimeUnit? unit = null,
        int? value = null)
    {
        ArgumentNullException.ThrowIfNull(selector);

        // DateTime facets don't support filters/orderBy/limit per API contract
        var mappedFieldName = GetFacetFieldName(selector);

        // List-valued dates use the same unit and value bucketing as a single DateTime.
        var facet = new DateTimeFacetExpression(mappedFieldName, unit, value);

        _queryExpression.Facets.Add(facet);

        return this;
    }

    public IContentFacetQuery<T> Facet(Expression<Func<T, IEnumerable<DateTime>?>> selector,
        FacetDateTimeUnit? unit = null,
        int? value = null)
    {
        ArgumentNullException.ThrowIfNull(selector);

        // DateTime facets don't support filters/orderBy/limit per API contract
        var mappedFieldName = GetFacetFieldName(selector);

        // Sequence-valued dates are treated the same way as lists.
        var facet = new DateTimeFacetExpression(mappedFieldName, unit, value);

        _queryExpression.Facets.Add(facet);

        return this;
    }

    // Explicit interface implementations to match overloads with different nullability
    IContentFacetQuery<T> IContentFacetQuery<T>.Facet(Expression<Func<T, string?>> selector,
        IEnumerable<string>? filters, int? limit,
        OrderType? orderType, OrderDirection? direction)
        => Facet(selector, filters, limit, orderType, direction);

    /// <summary>
    /// Each explicit implementation only forwards to the public overload with the same selector
    /// type, so calls made through IContentFacetQuery&lt;T&gt; behave exactly as described above.
    /// </summary>
    IContentFacetQuery<T> IContentFacetQuery<T>.Facet(Expression<Func<T, DateTime?>> selector,
        FacetDateTimeUnit? unit, int? value)
        => Facet(selector, unit, value);

    IContentFacetQuery<T> IContentFacetQuery<T>.Facet(Expression<Func<T, int?>> selector,
        IEnumerable<int>? filters, int? limit,
        OrderType? orderType, OrderDirection? direction,
        IEnumerable<RangeFacetInput<int>>? ranges)
        => Facet(selector, filters, limit, orderType, direction, ranges);

    IContentFacetQuery<T> IContentFacetQuery<T>.Facet(Expression<Func<T, double?>> selector,
        IEnumerable<double>? filters, int? limit,
        OrderType? orderType, OrderDirection? direction,
        IEnumerable<RangeFacetInput<double>>? ranges)
        => Facet(selector, filters, limit, orderType, direction, ranges);

    /// <summary>
    /// Same true-or-null mapping as the public obsolete overload.
    /// </summary>
    [Obsolete("Use FacetSelected instead. This overload cannot filter on the false value, because selected: false is indistinguishable from an unset value.")]
    IContentFacetQuery<T> IContentFacetQuery<T>.Facet(Expression<Func<T, bool>> selector,
        bool selected, int? limit)
        => FacetSelected(selector, selected ? true : null, limit);

    IContentFacetQuery<T> IContentFacetQuery<T>.Facet(Expression<Func<T, IList<string>?>> selector,
        IEnumerable<string>? filters, int? limit,
        OrderType? orderType, OrderDirection? direction)
        => Facet(selector, filters, limit, orderType, direction);

    IContentFacetQuery<T> IContentFacetQuery<T>.Facet(Expression<Func<T, IEnumerable<string>?>> selector,
        IEnumerable<string>? filters, int? limit,
        OrderType? orderType, OrderDirection? direction)
        => Facet(selector, filters, limit, orderType, direction);

    IContentFacetQuery<T> IContentFacetQuery<T>.Facet(Expression<Func<T, IList<int>?>> selector,
        IEnumerable<int>? filters, int? limit,
        OrderType? orderType, OrderDirection? direction,
        IEnumerable<RangeFacetInput<int>>? ranges)
        => Facet(selector, filters, limit, orderType, direction, ranges);

    IContentFacetQuery<T> IContentFacetQuery<T>.Facet(Expression<Func<T, IEnumerable<int>?>> selector,
        IEnumerable<int>? filters, int? limit,
        OrderType? orderType, OrderDirection? direction,
        IEnumerable<RangeFacetInput<int>>? ranges)
        => Facet(selector, filters, limit, orderType, direction, ranges);

    IContentFacetQuery<T> IContentFacetQuery<T>.Facet(Expression<Func<T, IList<double>?>> selector,
        IEnumerable<double>? filters, int? limit,
        OrderType? orderType, OrderDirection? direction,
        IEnumerable<RangeFacetInput<double>>? ranges)
        => Facet(selector, filters, limit, orderType, direction, ranges);

    IContentFacetQuery<T> IContentFacetQuery<T>.Facet(Expression<Func<T, IEnumerable<double>?>> selector,
        IEnumerable<double>? filters, int? limit,
        OrderType? orderType, OrderDirection? direction,
        IEnumerable<RangeFacetInput<double>>? ranges)
        => Facet(selector, filters, limit, orderType, direction, ranges);

    IContentFacetQuery<T> IContentFacetQuery<T>.Facet(Expression<Func<T, IList<DateTime>?>> selector,
        FacetDateTimeUnit? unit, int? value)
        => Facet(selector, unit, value);

    IContentFacetQuery<T> IContentFacetQuery<T>.Facet(Expression<Func<T, IEnumerable<DateTime>?>> selector,
        FacetDateTimeUnit? unit, int? value)
        => Facet(selector, unit, value);

    IContentFacetQuery<T> IContentFacetQuery<T>.Facet<TEnum>(Expression<Func<T, TEnum>> selector,
        IEnumerable<TEnum>? filters, int? limit,
        OrderType? orderType, OrderDirection? direction)
        => Facet(selector, filters, limit, orderType, direction);

    IContentFacetQuery<T> IContentFacetQuery<T>.Facet<TEnum>(Expression<Func<T, TEnum?>> selector,
        IEnumerable<TEnum>? filters, int? limit,
        OrderType? orderType, OrderDirection? direction)
        => Facet(selector, filters, limit, orderType, direction);

    /// <summary>
    /// The IFacetQuery&lt;T&gt; implementations forward to the same public overloads and return
    /// this instance through the narrower interface.
    /// </summary>
    IFacetQuery<T> IFacetQuery<T>.Facet(Expression<Func<T, string?>> selector,
        IEnumerable<string>? filters, int? limit,
        OrderType? orderType, OrderDirection? direction)
        => Facet(selector, filters, limit, orderType, direction);

    IFacetQuery<T> IFacetQuery<T>.Facet(Expression<Func<T, DateTime?>> selector,
        FacetDateTimeUnit? unit, int? value)
        => Facet(selector, unit, value);

    IFacetQuery<T> IFacetQuery<T>.Facet(Expression<Func<T, int?>> selector,
        IEnumerable<int>? filters, int? limit,
        OrderType? orderType, OrderDirection? direction,
        IEnumerable<RangeFacetInput<int>>? ranges)
        => Facet(selector, filters, limit, orderType, direction, ranges);

    IFacetQuery<T> IFacetQuery<T>.Facet(Expression<Func<T, double?>> selector,
        IEnumerable<double>? filters, int? limit,
        OrderType? orderType, OrderDirection? direction,
        IEnumerable<RangeFacetInput<double>>? ranges)
        => Facet(selector, filters, limit, orderType, direction, ranges);

    /// <summary>
    /// Same true-or-null mapping as the public obsolete overload.
    /// </summary>
    [Obsolete("Use FacetSelected instead. This overload cannot filter on the false value, because selected: false is indistinguishable from an unset value.")]
    IFacetQuery<T> IFacetQuery<T>.Facet(Expression<Func<T, bool>> selector,
        bool selected, int? limit)
        => FacetSelected(selector, selected ? true : null, limit);

    IFacetQuery<T> IFacetQuery<T>.Facet<TEnum>(Expression<Func<T, TEnum>> selector,
        IEnumerable<TEnum>? filters, int? limit,
        OrderType? orderType, OrderDirection? direction)
        => Facet(selector, filters, limit, orderType, direction);

    IFacetQuery<T> IFacetQuery<T>.Facet<TEnum>(Expression<Func<T, TEnum?>> selector,
        IEnumerable<TEnum>? filters, int? limit,
        OrderType? orderType, OrderDirection? direction)
        => Facet(selector, filters, limit, orderType, direction);

    IFacetQuery<T> IFacetQuery<T>.Facet(Expression<Func<T, IList<string>?>> selector,
        IEnumerable<string>? filters, int? limit,
        OrderType? orderType, OrderDirection? direction)
        => Facet(selector, filters, limit, orderType, direction);

    IFacetQuery<T> IFacetQuery<T>.Facet(Expression<Func<T, IEnumerable<string>?>> selector,
        IEnumerable<string>? filters, int? limit,
        OrderType? orderType, OrderDirection? direction)
        => Facet(selector, filters, limit, orderType, direction);

    IFacetQuery<T> IFacetQuery<T>.Facet(Expression<Func<T, IList<int>?>> selector,
        IEnumerable<int>? filters, int? limit,
        OrderType? orderType, OrderDirection? direction,
        IEnumerable<RangeFacetInput<int>>? ranges)
        => Facet(selector, filters, limit, orderType, direction, ranges);

    IFacetQuery<T> IFacetQuery<T>.Facet(Expression<Func<T, IEnumerable<int>?>> selector,
        IEnumerable<int>? filters, int? limit,
        OrderType? orderType, OrderDirection? direction,
        IEnumerable<RangeFacetInput<int>>? ranges)
        => Facet(selector, filters, limit, orderType, direction, ranges);

    IFacetQuery<T> IFacetQuery<T>.Facet(Expression<Func<T, IList<double>?>> selector,
        IEnumerable<double>? filters, int? limit,
        OrderType? orderType, OrderDirection? direction,
        IEnumerable<RangeFacetInput<double>>? ranges)
        => Facet(selector, filters, limit, orderType, direction, ranges);

    IFacetQuery<T> IFacetQuery<T>.Facet(Expression<Func<T, IEnumerable<double>?>> selector,
        IEnumerable<double>? filters, int? limit,
        OrderType? orderType, OrderDirection? direction,
        IEnumerable<RangeFacetInput<double>>? ranges)
        => Facet(selector, filters, limit, orderType, direction, ranges);

    IFacetQuery<T> IFacetQuery<T>.Facet(Expression<Func<T, IList<DateTime>?>> selector,
        FacetDateTimeUnit? unit, int? value)
        => Facet(selector, unit, value);

    IFacetQuery<T> IFacetQuery<T>.Facet(Expression<Func<T, IEnumerable<DateTime>?>> selector,
        FacetDateTimeUnit? unit, int? value)
        => Facet(selector, unit, value);


    #endregion

    #region Helper Methods

    /// <summary>
    /// Shortcut that discards the validation name.
    /// </summary>
    private string GetMappedFieldName<TProperty>(Expression<Func<T, TProperty>> selector)
        => GetMappedFieldName(selector, out _);

    /// <summary>
    /// Resolves the Graph field name backing <paramref name="selector"/>.
    /// When the selector references a computed field, the computed field path is returned via
    /// <paramref name="validationFieldName"/> so validators keep treating it as computed.
    /// </summary>
    private string GetMappedFieldName<TProperty>(Expression<Func<T, TProperty>> selector, out string validationFieldName)
    {
        // Computed-field selectors are checked for registration first, so an unregistered path
        // throws before any name lookup.
        if (ComputedFieldPathBuilder.TryGetComputedFieldPath(selector.Body) is { } computedFieldPath)
        {
            ThrowIfUnregisteredComputedField(computedFieldPath);
            validationFieldName = computedFieldPath;
            return _fieldMapping.GetComputedFieldName(typeof(T), computedFieldPath);
        }

        // For ordinary members, the validation name and the returned name are the same mapped
        // Graph name.
        validationFieldName = _fieldMapping.GetFieldName(typeof(T), ExpressionHelper.ResolveMember(selector));
        return validationFieldName;
    }

    /// <summary>
    /// Resolves a faceted-field selector to its Graph field name and records the selector's
    /// source type for serialization. Computed fields are validated for registration and
    /// indexing type; other members must be facetable.
    /// </summary>
    private string GetFacetFieldName<TProperty>(Expression<Func<T, TProperty>> selector)
    {
        // Set once, by the first facet call, and left unchanged afterwards.
        _queryExpression.FacetSourceType ??= typeof(T);

        if (ComputedFieldPathBuilder.TryGetComputedFieldPath(selector.Body) is { } computedFieldPath)
        {
            ThrowIfUnregisteredComputedField(computedFieldPath);
            // Computed fields skip the member facetability check and are validated by their
            // indexing type instead.
            Validate.Facet.ValidateComputedFieldIndexingType(computedFieldPath, typeof(T), _fieldMapping);

            return _fieldMapping.GetComputedFieldName(typeof(T), computedFieldPath);
        }

        var member = ExpressionHelper.ResolveMember(selector);
        // The full mapping is fetched, not just the name, because the facetability check needs it.
        var fieldMapping = _fieldMapping.GetMapping(typeof(T), member);
        Validate.Facet.IsFacetable(selector, fieldMapping);

        return fieldMapping.GraphFieldName;
    }

    private void ThrowIfUnregisteredComputedField(string computedFieldPath)
    {
        // Uses T as the owning type for the registration check shared with the LINQ visitor.
        GraphQLExpressionVisitor.ThrowIfUnregisteredComputedField(computedFieldPath, typeof(T), _fieldMapping);
    }
    #endregion
}
