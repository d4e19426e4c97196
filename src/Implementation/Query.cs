/*
 * Builds one content search request by letting fluent calls change a shared QueryExpression, then
 * hands execution to the parent container together with per-query auth and cache settings. Search
 * calls store the term in _searchQuery so that later UsingFullText, UsingField and WithPinned
 * calls can reuse it, which means SearchFor has to run first. Where, Autocomplete, OrderBy and
 * Facet resolve lambda selectors to graph field names through the field mapping, check them when a
 * mapping exists, and append criteria to lists on the expression. Fields returns a new Query for
 * the projection type over the same expression and parent, so criteria added before or after the
 * switch end up in one request. The Get methods pass only auth and resolved cache options, not the
 * expression itself.
 */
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
using Dalnonix.Graph.Cms.Query.Implementation.Serialization;
using FullTextSearchExpression = Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions.FullTextSearchExpression;
using Dalnonix.Graph.Cms.Query.Utilities.Validators;

namespace Dalnonix.Graph.Cms.Query.Implementation;

/// <summary>
/// Every builder method changes _queryExpression or the auth and cache fields in place and returns
/// this, so a chained call and a separate statement on the same instance have the same effect.
/// </summary>
internal class Query<T> : ISearchableQuery<T>, ISearchFieldQuery<T>,
    IOrderedQuery<T> where T : class
{
    /// <summary>
    /// Shared with every Query created by Fields and with the parent passed in beside it; criteria,
    /// facets, sort entries, fields and options all build up here.
    /// </summary>
    private readonly QueryExpression _queryExpression;
    private readonly IContentQueryContainer _parent;
    /// <summary>
    /// Every constructor assigns this field from its fieldMapping argument, so the initializer
    /// value is replaced. Several methods still test for null: with a null mapping, validation is
    /// skipped and plain member paths are used as field names.
    /// </summary>
    private readonly IFieldMapping _fieldMapping = new CamelCaseFieldMapping();
    /// <summary>
    /// Null until WithAuth, AsUser or AsCurrentUser creates it on first use. It is passed as is to
    /// every execution call, so null means no per-query auth settings were made.
    /// </summary>
    private QueryAuthOptions? _authOptions;
    /// <summary>
    /// Keeps the default absolute expiration when the first or third constructor is used. The
    /// second constructor overwrites it with the value it receives, and WithCacheOptions replaces
    /// it with a freshly configured instance.
    /// </summary>
    private QueryCacheOptions _cacheOptions = new() { AbsoluteExpiration = QueryCacheOptions.DefaultExpiration };
    /// <summary>
    /// While true, GetCacheOptions returns null instead of _cacheOptions, so execution calls and
    /// joins receive no cache options. WithCacheOptions sets it back to false.
    /// </summary>
    private bool _cachingDisabled;
    /// <summary>
    /// SearchForWithOptions assigns this on every call, even when the value is null.
    /// UsingFieldWithOptions assigns it only when it is given non-empty slots, so slots from the
    /// search call carry into later field searches.
    /// </summary>
    private SynonymSlot[]? _synonymSlots;

    // Store search query for use in UsingFullText()
    private string _searchQuery = string.Empty;

    /// <summary>
    /// Used when the caller already has a QueryExpression. Auth options start as null, and caching
    /// stays enabled with the default expiration.
    /// </summary>
    public Query(
        QueryExpression queryExpression,
        IContentQueryContainer parent,
        IFieldMapping fieldMapping)
    {
        _queryExpression = queryExpression;
        _parent = parent;
        _fieldMapping = fieldMapping;
    }

    /// <summary>
    /// Used by Fields to carry the current auth and cache state over to a projected query on the
    /// same expression. The caching flag is copied by value, so a later WithoutCache on one query
    /// does not change the other.
    /// </summary>
    public Query(
        QueryExpression queryExpression,
        IContentQueryContainer parent,
        IFieldMapping fieldMapping,
        QueryAuthOptions? authOptions,
        QueryCacheOptions? cacheOptions,
        bool cachingDisabled)
    {
        _queryExpression = queryExpression;
        _parent = parent;
        _fieldMapping = fieldMapping;
        _authOptions = authOptions;
        _cacheOptions = cacheOptions;
        _cachingDisabled = cachingDisabled;
    }

    /// <summary>
    /// Wraps a single expression in a new, otherwise empty QueryExpression. Unlike the other
    /// constructors, it rejects a null expression or parent up front.
    /// </summary>
    public Query(
       IQueryExpression queryExpression,
       IContentQueryContainer parent,
       IFieldMapping fieldMapping)
    {
        ArgumentNullException.ThrowIfNull(queryExpression);
        ArgumentNullException.ThrowIfNull(parent);

        _parent = parent;
        _queryExpression = new QueryExpression();
        _queryExpression.Expressions.Add(queryExpression);
        _fieldMapping = fieldMapping;
    }

    public ISearchFieldQuery<T> SearchFor(string query)
    {
        // Takes the non-explicit path with no boost, highlight or synonym slots, so the term only
        // becomes the shared SearchQuery until UsingFullText or UsingField turns it into explicit
        // expressions. Passing null also clears slots stored by an earlier search.
        SearchForWithOptions(query, null, 0, null, false);
        return this;
    }

    /// <summary>
    /// Internal method that supports all full-text search options including variation synonym slots.
    /// </summary>
    internal ISearchFieldQuery<T> SearchForWithOptions(
        string query,
        string? highlightTag = null,
        int boost = 0,
        SynonymSlot[]? synonymSlots = null,
        bool isExplicit = false)
    {
        // Throws on null, empty or whitespace before any state changes, so a failed call leaves
        // the earlier term and slots in place.
        ArgumentException.ThrowIfNullOrWhiteSpace(query);

        _searchQuery = query;
        // Overwrites earlier slots even with null, so a plain SearchFor call drops slots set by a
        // previous search.
        _synonymSlots = synonymSlots;

        // Explicit mode builds the full-text expression right away. Non-explicit mode only stores
        // the term as the shared SearchQuery, which the Using methods clear when they add their
        // own expressions.
        if (isExplicit)
        {
            var fullTextExpression = new FullTextSearchExpression(
                query,
                SearchOperator.Match,
                boost,
                highlightTag,
                synonymSlots);
            // Appended next to any expressions already present. Only UsingFullText, and field
            // searches with synonym slots, remove a FullTextSearchExpression.
            _queryExpression.Expressions.Add(fullTextExpression);

            // Set shared query to null so only explicit search field is used
            _queryExpression.SearchQuery = null;

            // Add highlight tag if provided
            if (!string.IsNullOrWhiteSpace(highlightTag))
            {
                // With no tag, FullTextHighlight is left as it was, so a tag from an earlier call
                // is kept.
                _queryExpression.FullTextHighlight = new Request.Criteria.FullTextHighlightOptions(highlightTag);
            }
        }
        else
        {
            // searchQuery is a field of QueryExpression.
            // It is re-used whenever query does not have or supply a special parameter such as UsingFullText etc.
            _queryExpression.SearchQuery = query;
        }

        return this;
    }

    /// <summary>
    /// Turns the stored term into an explicit full-text expression with boost 1 by default, unlike
    /// the boost 0 used by SearchFor and UsingField. Stored synonym slots are not passed to this
    /// expression.
    /// </summary>
    public ISearchFieldQuery<T> UsingFullText(string? highlightTag = null, int boost = 1)
    {
        // Throws unless a search method has already stored a non-blank term, so SearchFor must
        // come before UsingFullText.
        ArgumentException.ThrowIfNullOrWhiteSpace(_searchQuery);

        //Remove existing explicit search expressions
        var existingFullTextSearch = _queryExpression.Expressions
            .FirstOrDefault(o => o is FullTextSearchExpression) as FullTextSearchExpression;
        // Removes only the first FullTextSearchExpression. Calling UsingFullText twice after
        // SearchFor therefore leaves a single expression with the latest boost and tag.
        if (existingFullTextSearch != null)
        {
            _queryExpression.Expressions.Remove(existingFullTextSearch);
        }

        var fullTextExpression = new FullTextSearchExpression(_searchQuery, SearchOperator.Match, boost, highlightTag);
        _queryExpression.Expressions.Add(fullTextExpression);

        // Set shared query to null so only explicit search field is used
        _queryExpression.SearchQuery = null;

        // Add highlight tag
        if (!string.IsNullOrWhiteSpace(highlightTag))
        {
            // With no tag, any earlier FullTextHighlight stays set.
            _queryExpression.FullTextHighlight = new Request.Criteria.FullTextHighlightOptions(highlightTag);
        }

        return this;
    }

    public ISearchFieldQuery<T> UsingField(
        Expression<Func<T, object>> field,
        int boost = 0,
        string? highlightTag = null)
    {
        ArgumentNullException.ThrowIfNull(field);
        // Resolves the lambda to a mapped field name and expands nested complex members from the
        // selector body before delegating. The string overload gets no such expansion.
        return UsingField(this.GetFieldName(field).ExpandComplexFieldName(field.Body), boost, highlightTag);
    }

    public ISearchFieldQuery<T> UsingField(
        string fieldName,
        int boost = 0,
        string? highlightTag = null)
    {
        // Uses the Match operator and passes no synonym slots of its own. Slots stored by an
        // earlier search still apply inside UsingFieldWithOptions.
        return UsingFieldWithOptions(fieldName, SearchOperator.Match, boost, highlightTag, null);
    }

    /// <summary>
    /// Internal method that supports all search operator options including variation synonym slots.
    /// </summary>
    internal ISearchFieldQuery<T> UsingFieldWithOptions(
        string fieldName,
        SearchOperator searchOperator,
        int boost,
        string? highlightTag,
        SynonymSlot[]? synonymSlots)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(fieldName);
        // Only non-empty slots replace the stored ones; null or an empty array keeps whatever the
        // search call stored.
        if (synonymSlots is { Length: > 0 })
        {
            _synonymSlots = synonymSlots;
        }


        // When synonym slots are in effect, the field search replaces full-text search: the first
        // FullTextSearchExpression is removed and the shared full-text highlight is cleared.
        if (_synonymSlots is { Length: > 0 })
        {
            var existingFullTextSearch = _queryExpression.Expressions
                .FirstOrDefault(o => o is FullTextSearchExpression) as FullTextSearchExpression;
            if (existingFullTextSearch != null)
            {
                _queryExpression.Expressions.Remove(existingFullTextSearch);
            }

            _queryExpression.FullTextHighlight = null;
        }

        // Uses the stored term, so a field search depends on SearchFor having run first. Each call
        // appends another expression: UsingField("title", 2).UsingField("body") gives two field
        // expressions for the same term.
        var expression = new FieldSearchExpression(fieldName, _searchQuery, searchOperator, boost, highlightTag, _synonymSlots);
        _queryExpression.Expressions.Add(expression);

        // Set shared query to null so only explicit search field is used
        _queryExpression.SearchQuery = null;

        // Add highlight tag for the specific field
        if (!string.IsNullOrWhiteSpace(highlightTag))
        {
            // Keyed by field name, so a second call for the same field overwrites that field's
            // highlight tag while other fields keep theirs.
            _queryExpression.FieldHighlights[fieldName] = new Request.Criteria.FullTextHighlightOptions(highlightTag);
        }

        return this;
    }

    public IQuery<T> SetLocale(params QueryLocale[] locales)
    {
        ArgumentNullException.ThrowIfNull(locales);
        // Throws before the list is cleared, so earlier locales survive a failed call. A valid
        // call replaces the list rather than merging into it.
        if (locales.Length == 0)
        {
            throw new ArgumentException("At least one locale must be specified.", nameof(locales));
        }

        _queryExpression.Locales.Clear();
        _queryExpression.Locales.AddRange(locales);
        return this;
    }

    [Obsolete("Use SetVariation(bool includeOriginal, params QueryVariation[] variations) to query specific variations, or SetVariation(Action<VariationOptions> configure) for full control.")]
    public IQuery<T> SetVariation(bool includeOriginal = true)
    {
        // Selects every variation, with the original included unless false is passed.
        _queryExpression.Variations = VariationOptions.All(includeOriginal);
        return this;
    }

    /// <summary>
    /// includeOriginal defaults to false here, the opposite of the obsolete overload. An empty list
    /// throws; it does not mean all variations.
    /// </summary>
    public IQuery<T> SetVariation(bool includeOriginal = false, params QueryVariation[] variations)
    {
        ArgumentNullException.ThrowIfNull(variations);
        if (variations.Length == 0)
        {
            throw new ArgumentException("At least one variation must be specified.", nameof(variations));
        }

        _queryExpression.Variations = VariationOptions.Some(variations, includeOriginal);
        return this;
    }

    public IQuery<T> SetVariation(Action<VariationOptions> configure)
    {
        ArgumentNullException.ThrowIfNull(configure);

        var options = new VariationOptions();
        // The callback fills a fresh options object, so settings from earlier SetVariation calls
        // are not carried over.
        configure(options);

        // Validate: when using Some scope, at least one variation must be specified
        if (options.Include == VariationScope.Some && options.Value.Count == 0)
        {
            // Checked after configure runs, so the callback may set Include and Value in any
            // order. The options are stored only when this check passes.
            throw new InvalidOperationException("When using VariationScope.Some, at least one variation must be specified in the Value collection.");
        }

        _queryExpression.Variations = options;
        return this;
    }

    /// <summary>
    /// Switches the result type to a projection. Each selector becomes a field name on TProjection
    /// and is added to the shared field list, then a new Query over the same expression is
    /// returned.
    /// </summary>
    public IOutputFields<TProjection> Fields<TProjection>(
        params Expression<Func<TProjection, object>>[] selectors)
        where TProjection : class
    {
        ArgumentNullException.ThrowIfNull(selectors);

        var fieldExpressions = selectors
            .Select(s =>
            {
                // Casting a value-typed member to object wraps it in a Convert node, so the member
                // access is unwrapped from the UnaryExpression. Any other body shape falls through
                // to GetMemberName.
                var memberExpr = s.Body switch
                {
                    UnaryExpression { Operand: MemberExpression m } => m,
                    MemberExpression m => m,
                    _ => null,
                };

                string fieldName;
                if (memberExpr is not null)
                {
                    // Member accesses resolve through GetMemberPath with TProjection as the root
                    // type, then through ExpandComplexFieldName with the member expression. Other
                    // bodies use GetMemberName on the whole lambda.
                    fieldName = ExpressionHelper.GetMemberPath(typeof(TProjection), memberExpr);
                    fieldName = fieldName.ExpandComplexFieldName(memberExpr);
                }
                else
                {
                    fieldName = ExpressionHelper.GetMemberName(s).ExpandComplexFieldName(s.Body);
                }
                return new FieldExpression(fieldName);
            })
            .ToArray();

        // Added to the shared expression before the new Query exists, so the projection's fields
        // belong to the same request. Repeated calls append, and duplicates are not removed.
        _queryExpression.Fields.AddRange(fieldExpressions);

        // The new query receives the current auth and cache state. The caching flag is copied, so
        // later cache calls on one instance leave the other's flag unchanged.
        return new Query<TProjection>(_queryExpression, _parent, _fieldMapping, _authOptions, _cacheOptions, _cachingDisabled);
    }

    public IOutputFields<TProjection> Fields<TProjection>(params string[] fieldNames)
        where TProjection : class
    {
        ArgumentNullException.ThrowIfNull(fieldNames);

        // String names are added as given, with no mapping, expansion or validation.
        var fieldExpressions = fieldNames
            .Select(name => new FieldExpression(name))
            .ToArray();

        _queryExpression.Fields.AddRange(fieldExpressions);

        return new Query<TProjection>(_queryExpression, _parent, _fieldMapping, _authOptions, _cacheOptions, _cachingDisabled);
    }

    /// <summary>
    /// These explicit interface members forward to the public overloads, so both return types share
    /// one implementation.
    /// </summary>
    IGetAsync<TProjection> IOutputFields<T>.Fields<TProjection>(
        params Expression<Func<TProjection, object>>[] selectors)
    {
        return (IGetAsync<TProjection>)this.Fields(selectors);
    }

    IGetAsync<TProjection> IOutputFields<T>.Fields<TProjection>(params string[] fieldNames)
    {
        return (IGetAsync<TProjection>)this.Fields<TProjection>(fieldNames);
    }

    /// <summary>
    /// Translates the predicate body into criteria with a visitor bound to the mapping and T,
    /// checks every referenced field, then appends the converted expression. Each Where call
    /// appends one more expression.
    /// </summary>
    public IQuery<T> Where(Expression<Func<T, bool>> predicate)
    {
        ArgumentNullException.ThrowIfNull(predicate);

        // Visit the expression to create a GraphQLCriteriaExpression
        var visitor = new GraphQLExpressionVisitor(_fieldMapping, typeof(T));
        var visitedExpression = visitor.Visit(predicate.Body);

        // Extract the GraphQLCriteriaExpression
        if (visitedExpression is not GraphQLCriteriaExpression graphQLCriteria)
        {
            // Thrown when the body translates to anything other than a criteria expression; the
            // message names the node type received, or null.
            throw new InvalidOperationException(
                "LINQ expression translation failed. Expected GraphQLCriteriaExpression but got " +
                (visitedExpression?.GetType().Name ?? "null"));
        }

        // Validate all property references in the criteria before committing to the query.
        if (_fieldMapping is not null)
        {
            // Runs before anything is appended, so a predicate with an unknown field leaves the
            // query unchanged. The computed-field criteria collected by the visitor are passed in
            // as well.
            WhereClauseValidator.ValidateAllFields(graphQLCriteria.Criteria, typeof(T), _fieldMapping, visitor.ComputedFieldCriteria);
        }

        _queryExpression.Expressions.Add(ExpressionHelper.ConvertLinqExpressionToGraphQlExpression(graphQLCriteria.Criteria));
        return this;
    }

    public IQuery<T> Where<TProperty>(
        Expression<Func<T, TProperty>> selector,
        TProperty value)
    {
        ArgumentNullException.ThrowIfNull(selector);
        // validationFieldName holds the raw computed path for computed fields and the mapped name
        // otherwise. fieldName is the value that goes into the filter.
        var fieldName = this.GetFieldName(selector, out var validationFieldName);
        // Validate field exists when mapping is available (allows query building in tests without full mapping)
        if (_fieldMapping is not null)
        {
            WhereClauseValidator.ValidateSingleField(validationFieldName, typeof(T), _fieldMapping);
        }
        // Compares the field with value exactly as given; a null value is not rejected here.
        var filter =
            new EqualityFilterExpression(fieldName, value);
        _queryExpression.Expressions.Add(filter);
        return this;
    }

    public IQuery<T> Where(
        GraphFilter filter)
    {
        ArgumentNullException.ThrowIfNull(filter);
        // Converted once and reused for both the appended expression and the highlight check.
        var criteria = filter.ToCriteria();
        _queryExpression.Expressions.Add(ExpressionHelper.ConvertLinqExpressionToGraphQlExpression(criteria));
        if (criteria is FullTextCriteria fullTextCriteria
            && !string.IsNullOrWhiteSpace(fullTextCriteria.HighlightTag))
        {
            // A full-text filter that carries a highlight tag also sets the shared full-text
            // highlight, replacing any tag set earlier by a search call.
            _queryExpression.FullTextHighlight = new Request.Criteria.FullTextHighlightOptions(
                fullTextCriteria.HighlightTag);
        }
        return this;
    }

    public IQuery<T> Where(Expression<Func<T, GraphFilter>> filterExpression)
    {
        ArgumentNullException.ThrowIfNull(filterExpression);

        var filterExpressionParser = new FilterExpressionParser(_fieldMapping, typeof(T));
        // Parsing the lambda with the mapping and T yields a GraphFilter. That filter then takes
        // the same path as one passed directly, including the highlight handling.
        var filter = filterExpressionParser.GetFilter(filterExpression);
        return this.Where(filter);
    }

    public IQuery<T> Where<TProperty>(Expression<Func<T, TProperty>> selector, IFilterOperator<TProperty> filterOperator)
    {
        ArgumentNullException.ThrowIfNull(selector);
        ArgumentNullException.ThrowIfNull(filterOperator);
        var fieldName = this.GetFieldName(selector, out var validationFieldName);
        if (_fieldMapping is not null)
        {
            WhereClauseValidator.ValidateSingleField(validationFieldName, typeof(T), _fieldMapping);
        }
        // The operator builds its own filter expression from the resolved field name.
        var filter = filterOperator.ToFilterExpression(fieldName);
        _queryExpression.Expressions.Add(filter);

        return this;
    }

    public IQuery<T> Autocomplete<TProperty>(Expression<Func<T, TProperty>> selector, string value, int? limit = null)
    {
        ArgumentNullException.ThrowIfNull(selector);
        ArgumentNullException.ThrowIfNull(value);

        // The limit range is checked first, then whether the selected property type supports
        // autocomplete. Both checks throw before any state changes.
        Validate.Autocomplete.LimitWithinRange(limit).PropertyIsSupportedType<T, TProperty>(selector, _fieldMapping, "selector");

        var fieldName = this.GetFieldName(selector, out var validationFieldName);
        if (fieldName is not null)
        {
            // Validate computed field indexing type at query construction time
            var computedFieldPath = ComputedFieldPathBuilder.TryGetComputedFieldPath(selector.Body);
            if (computedFieldPath is not null && _fieldMapping is not null)
            {
                // Only computed fields get the indexing-type check, and only when a mapping is
                // present.
                Validate.Autocomplete.ValidateComputedFieldIndexingType(computedFieldPath, typeof(T), _fieldMapping);
            }

            // Checked against the unexpanded validation name, before the field name is expanded.
            Validate.Autocomplete.IsNotNonQueryableMetadataProperty(validationFieldName, _fieldMapping, "selector");

            // For complex nested properties (Content, Properties), expand to full path
            var expandedFieldName = fieldName.ExpandComplexFieldName(selector.Body);
            // Created on first use and shared by all autocomplete calls. SourceType is set only
            // once, so the first query type to add a field wins: after Fields switches to a
            // projection, later autocomplete fields still report the original T.
            _queryExpression.Autocomplete ??= new AutocompleteBlockExpression();
            _queryExpression.Autocomplete.SourceType ??= typeof(T);
            _queryExpression.Autocomplete.Fields.Add(
                new AutocompleteExpression(expandedFieldName, value, limit));
        }

        return this;
    }

    public IQuery<T> Autocomplete(string fieldName, string value, int? limit = null)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(fieldName);
        ArgumentNullException.ThrowIfNull(value);

        // The string overload checks only the limit and the metadata rule. The field is not
        // resolved or mapped, so the caller must pass the graph field name.
        Validate.Autocomplete.LimitWithinRange(limit).IsNotNonQueryableMetadataProperty(fieldName, _fieldMapping, "fieldName");

        _queryExpression.Autocomplete ??= new AutocompleteBlockExpression();
        _queryExpression.Autocomplete.SourceType ??= typeof(T);
        _queryExpression.Autocomplete.Fields.Add(
            new AutocompleteExpression(fieldName, value, limit));

        return this;
    }

    public IQuery<T> Skip(int count)
    {
        // Checked together with the current limit, so whichever of Skip or Limit runs second
        // performs the combined check. The returned validator is discarded because only its
        // exceptions matter, and they fire before the assignment.
        _ = Validate.Pagination.SkipIsValidValue(count).LimitAndSkipWithinRange(_queryExpression.Limit, count);

        _queryExpression.Skip = count;
        return this;
    }

    public IQuery<T> Limit(int count)
    {
        // Mirrors Skip by checking the new limit against the skip already set. Skip(100).Limit(20)
        // checks the pair limit 20, skip 100 when Limit runs.
        _ = Validate.Pagination.LimitIsValidValue(count).LimitAndSkipWithinRange(count, _queryExpression.Skip);

        _queryExpression.Limit = count;
        return this;
    }

    public IOrderedQuery<T> OrderBy<TProperty>(Expression<Func<T, TProperty>> selector, OrderDirection direction)
    {
        ArgumentNullException.ThrowIfNull(selector);
        // mappedFieldName is the mapped name used in the request, and validationFieldName is the
        // name checked for sortability. Both are expanded with the same selector body.
        var mappedFieldName = this.GetFieldName(selector, out var validationFieldName);
        var fieldName = mappedFieldName.ExpandComplexFieldName(selector.Body);

        // Validate field is sortable when mapping is available (allows query building in tests without full mapping)
        if (_fieldMapping is not null)
        {
            var expanded = validationFieldName.ExpandComplexFieldName(selector.Body);
            WhereClauseValidator.ValidateSingleFieldForOrderBy(expanded, typeof(T), _fieldMapping);
        }

        // Appended, so sort priority follows call order. OrderBy never clears earlier entries,
        // which is why ThenBy can simply forward here.
        _queryExpression.OrderBy.Add(new OrderByCriteria(fieldName, direction));
        return this;
    }

    public IOrderedQuery<T> OrderBy(string fieldName, OrderDirection direction)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(fieldName);
        // Unlike the selector overload, a string name is not checked for sortability.
        _queryExpression.OrderBy.Add(new OrderByCriteria(fieldName, direction));
        return this;
    }

    public IOrderedQuery<T> ThenBy<TProperty>(Expression<Func<T, TProperty>> selector, OrderDirection direction)
    {
        // Behaves exactly like OrderBy; the IOrderedQuery return type only limits where ThenBy can
        // be called.
        return OrderBy(selector, direction);
    }

    public IOrderedQuery<T> ThenBy(string fieldName, OrderDirection direction)
    {
        return OrderBy(fieldName, direction);
    }

    public IOrderedQuery<T> WithRankingMode(RankingMode rankingMode)
    {
        // Drops earlier entries named _ranking, so repeated calls replace the setting instead of
        // stacking it. The new entry goes to the end of the sort list.
        RemoveExistingReservedOrderBy("_ranking");
        _queryExpression.OrderBy.Add(new OrderByCriteria(rankingMode));
        return this;
    }

    public IOrderedQuery<T> WithMinimumScore(float minimumScore)
    {
        // Zero is allowed; only negative values throw.
        if (minimumScore < 0f)
        {
            throw new ArgumentException("Minimum score must be non-negative", nameof(minimumScore));
        }

        RemoveExistingReservedOrderBy("_minimumScore");
        _queryExpression.OrderBy.Add(OrderByCriteria.ForMinimumScore(minimumScore));
        return this;
    }

    public IOrderedQuery<T> WithSemanticWeight(float semanticWeight)
    {
        // Both bounds are inclusive: 0 and 1 pass, while 1.5 or -0.1 throw.
        if (semanticWeight is < 0f or > 1f)
        {
            throw new ArgumentException("Semantic weight must be between 0 and 1", nameof(semanticWeight));
        }

        RemoveExistingReservedOrderBy("_semanticWeight");
        _queryExpression.OrderBy.Add(OrderByCriteria.ForSemanticWeight(semanticWeight));
        return this;
    }

    /// <summary>
    /// Removes any existing OrderByCriteria with the specified reserved field name.
    /// This ensures only one instance of each reserved field is present.
    /// </summary>
    private void RemoveExistingReservedOrderBy(string reservedFieldName)
    {
        // Matches on FieldName alone, so an OrderBy entry given the same name through the string
        // overload is removed too.
        _queryExpression.OrderBy.RemoveAll(c => c.FieldName == reservedFieldName);
    }

    /// <summary>
    /// Creates the options on first use and hands the existing instance to later callbacks, so
    /// successive WithAuth calls build on each other. AsUser and AsCurrentUser work on the same
    /// instance.
    /// </summary>
    public IQuery<T> WithAuth(Action<QueryAuthOptions> configure)
    {
        ArgumentNullException.ThrowIfNull(configure);

        // Create options if not already set
        _authOptions ??= new QueryAuthOptions();

        // Configure the options
        configure(_authOptions);

        return this;
    }

    /// <summary>
    /// Each identity method overwrites the mode and the identity fields, so the last call among
    /// AsUser and AsCurrentUser decides which identity the query runs as.
    /// </summary>
    public IQuery<T> AsUser(IPrincipal principal)
    {
        ArgumentNullException.ThrowIfNull(principal);

        // Create options if not already set
        _authOptions ??= new QueryAuthOptions();

        // Set authentication mode to specific user
        _authOptions.AuthenticationMode = AuthenticationMode.SpecificUser;

        // Clear Username and Roles, set Principal only
        _authOptions.Principal = principal;
        _authOptions.Username = null;
        _authOptions.Roles = [];

        return this;
    }

    /// <summary>
    /// Sets the authentication mode to impersonate a user by username with specific roles.
    /// </summary>
    internal IQuery<T> AsUser(string username, IEnumerable<string>? roles)
    {
        // Create options if not already set
        _authOptions ??= new QueryAuthOptions();

        // Set authentication mode to specific user
        _authOptions.AuthenticationMode = AuthenticationMode.SpecificUser;

        // Clear Principal, set Username and Roles
        _authOptions.Principal = null;
        _authOptions.Username = username;
        // Roles are stored as passed, including null, while the other identity methods set an
        // empty collection. The username is not checked for null or blank.
        _authOptions.Roles = roles;

        return this;
    }

    /// <summary>
    /// Resets every identity field, so nothing from an earlier AsUser call carries into a
    /// current-user query.
    /// </summary>
    public IQuery<T> AsCurrentUser()
    {
        // Create options if not already set
        _authOptions ??= new QueryAuthOptions();

        // Set authentication mode to current user
        _authOptions.AuthenticationMode = AuthenticationMode.CurrentUser;

        // Clear Principal, Username and Roles
        _authOptions.Principal = null;
        _authOptions.Username = null;
        _authOptions.Roles = [];

        return this;
    }

    /// <summary>
    /// Overrides any earlier AsUser choice with the current user and appends a status filter
    /// through Where. Each call adds one more copy of that filter.
    /// </summary>
    public IQuery<T> WithDisplayFilters()
    {
        // Set to current user mode for security
        AsCurrentUser();

        // Add filter for published status - required to exclude unpublished/draft content
        Where(new EqualsFilter<string?>("_metadata.status", "Published"));

        return this;
    }

    /// <summary>
    /// Internal method to retrieve the authentication options configured for this query.
    /// </summary>
    internal QueryAuthOptions? GetAuthOptions()
    {
        // Null until one of the auth methods has been called.
        return _authOptions;
    }

    /// <summary>
    /// Internal method to retrieve the resolved cache options.
    /// Returns null if caching is disabled.
    /// </summary>
    internal QueryCacheOptions? GetCacheOptions()
    {
        // Disabled caching takes priority over any stored options until WithCacheOptions turns
        // caching back on.
        if (_cachingDisabled)
        {
            return null;
        }

        return _cacheOptions;
    }

    /// <summary>
    /// Builds the join expression and returns a ContentQueryWithJoin that fetches both parent and child in one request.
    /// </summary>
    internal IGetAsync<JoinedContent<T, TJoined>> JoinWithInternal<TJoined>(
        Action<IJoinQuery<TJoined>>? configure) where TJoined : class
    {
        // A null callback becomes a no-op, so the join is still built with default settings.
        configure ??= _ => { };

        // The joined type's graph name comes from the mapping. Without a mapping, this throws
        // before the expression is touched.
        var childTypeName = _fieldMapping is not null
            ? _fieldMapping.GetFieldName(typeof(TJoined))
            : throw new InvalidOperationException("JoinWith requires a field mapping. Use a typed query created by IGraphContentClient.");

        var joinQuery = new JoinQuery<TJoined>(
            new JoinQueryExpression { ChildGraphObjectName = childTypeName },
            _fieldMapping);

        // The caller configures the join query before its expression is read, so every setting
        // made in the callback is captured.
        configure(joinQuery);

        // Build the JoinExpression
        _queryExpression.Join = joinQuery.GetExpression();

        // The join on the shared expression replaces any earlier one. The returned object gets the
        // cache options resolved at this moment, so later WithoutCache or WithCacheOptions calls
        // on this query do not affect it.
        return new ContentQueryWithJoin<T, TJoined>(_parent, _queryExpression, _fieldMapping, _authOptions, GetCacheOptions());
    }

    public IQuery<T> WithoutCache()
    {
        // The stored options are kept but ignored while this flag is set.
        _cachingDisabled = true;
        return this;
    }

    public IQuery<T> WithCacheOptions(Action<QueryCacheOptions> configure)
    {
        ArgumentNullException.ThrowIfNull(configure);

        // Starts from a new options object, so earlier settings and the AbsoluteExpiration from
        // the field initializer are not carried over unless configure sets them again.
        var cacheOptions = new QueryCacheOptions();
        configure(cacheOptions);
        _cacheOptions = cacheOptions;
        _cachingDisabled = false;
        return this;
    }

    public Task<IContentResult<T>> GetAsync(CancellationToken cancellationToken = default)
    {
        // Cache options are resolved at call time, so null is passed when caching is disabled. The
        // query expression is not an argument.
        return _parent.GetAsync<T>(_authOptions, GetCacheOptions(), cancellationToken);
    }

    public Task<IContentResult<TOut>> GetAsync<TOut>(CancellationToken cancellationToken = default) where TOut : class
    {
        // Same request, but the results are typed as TOut, which need not match T.
        return _parent.GetAsync<TOut>(_authOptions, GetCacheOptions(), cancellationToken);
    }

    public Task<ISingleContentResult<T>> GetSingleAsync(CancellationToken cancellationToken = default)
    {
        // The single-result variants follow the same pattern. How zero or several matches are
        // handled is decided by the parent.
        return _parent.GetSingleAsync<T>(_authOptions, GetCacheOptions(), cancellationToken);
    }

    public Task<ISingleContentResult<TOut>> GetSingleAsync<TOut>(CancellationToken cancellationToken = default) where TOut : class
    {
        return _parent.GetSingleAsync<TOut>(_authOptions, GetCacheOptions(), cancellationToken);
    }

    public Task<ISingleContentResult<T>> GetSingleOrDefaultAsync(CancellationToken cancellationToken = default)
    {
        return _parent.GetSingleOrDefaultAsync<T>(_authOptions, GetCacheOptions(), cancellationToken);
    }

    public Task<ISingleContentResult<TOut>> GetSingleOrDefaultAsync<TOut>(CancellationToken cancellationToken = default) where TOut : class
    {
        return _parent.GetSingleOrDefaultAsync<TOut>(_authOptions, GetCacheOptions(), cancellationToken);
    }

    public IAsyncEnumerable<TOut> GetAsyncEnumerable<TOut>(int pageSize = Utilities.Defaults.PageSize, CancellationToken cancellationToken = default) where TOut : class
    {
        // Unlike the other execution methods, this passes no cache options. pageSize defaults to
        // 20.
        return _parent.GetAsyncEnumerable<TOut>(_authOptions, pageSize, cancellationToken);
    }

    public async Task<IGetAsContentResult<T>> GetAsContentAsync(CancellationToken cancellationToken = default)
    {
        // ConfigureAwait(false) skips returning to the caller's context, since the rest of the
        // method only converts the result.
        var result = await _parent.GetAsContentAsync(_authOptions, GetCacheOptions(), cancellationToken).ConfigureAwait(false);
        // Cast throws InvalidCastException at the first item that is not a T. ToList forces that
        // cast for every item before the dictionaries are built from the list.
        var items = result.Cast<T>().ToList();

        var facets = result.Facets?.ConvertTo<T>();
        // Track URLs and excerpts are converted using the typed item list, so the list must exist
        // before these conversions run.
        var trackUrls = ResultDictionaryConverter.Convert<T, string?>(result.TrackUrls, items);
        var excerpts = ResultDictionaryConverter.Convert<T, IReadOnlyList<string>?>(result.Excerpts, items);
        // Autocomplete suggestions are copied into a result typed for T; a null value stays null.
        var autocomplete = result.Autocomplete is not null
            ? ConvertAutocomplete<IContent, T>(result.Autocomplete)
            : null;

        return new GetAsContentResult<T>(
            items,
            facets,
            result.Total,
            result.Cursor,
            trackUrls,
            result.CorrelationId,
            autocomplete,
            excerpts);
    }

    /// <summary>
    /// Copies the field mapping, the source type and each field's suggestions into a new result of
    /// the target type. Suggestions are materialized into new lists, so the copy does not go back
    /// to the source later.
    /// </summary>
    private static AutocompleteResult<TOut>? ConvertAutocomplete<TIn, TOut>(AutocompleteResult<TIn> autocomplete)
    {
        if (autocomplete is null)
        {
            return null;
        }

        var result = new AutocompleteResult<TOut>
        {
            FieldMapping = autocomplete.FieldMapping,
            SourceType = autocomplete.SourceType,
        };

        // Copy all suggestions from the source autocomplete result
        foreach (var fieldName in autocomplete.FieldNames)
        {
            var suggestions = autocomplete.GetSuggestions(fieldName);
            result.AddSuggestions(fieldName, suggestions.ToList());
        }

        return result;
    }

    public string ToGraphQL()
    {
        // Delegates entirely to the parent; nothing from this instance, such as auth or cache
        // options, is passed.
        return _parent.ToGraphQL();
    }

    public IQuery<T> WithName(string name)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(name);
        // Replaces any earlier query name.
        _queryExpression.QueryName = name;
        return this;
    }

    public ISearchFieldQuery<T> WithExcerpts(ExcerptOptions? options = null)
    {
        // Null selects default excerpt options; it does not turn excerpts off.
        _queryExpression.ExcerptOptions = options ?? new ExcerptOptions();
        return this;
    }

    public ISearchFieldQuery<T> WithPinned(string? phrase = null, Guid? collectionId = null)
    {
        // Falls back to the stored search term, so SearchFor("shoes").WithPinned() pins on shoes.
        // If neither a phrase nor a term is present, the check throws with phrase as the parameter
        // name.
        var actualPhrase = phrase ?? _searchQuery;
        ArgumentException.ThrowIfNullOrWhiteSpace(actualPhrase, nameof(phrase));

        // Guid.Empty counts as no collection, so WithPinned("x", Guid.Empty) sends null collection
        // ids.
        string[]? collectionIds = collectionId.HasValue && collectionId.Value != Guid.Empty
            ? [collectionId.Value.ToString()]
            : null;

        // Each WithPinned call replaces the previous pinned criteria instead of adding to them.
        _queryExpression.Pinned = new Request.Criteria.PinnedResultsCriteria(actualPhrase, collectionIds);
        return this;
    }

    public ISearchFieldQuery<T> WithPinned(string phrase, params string[] collectionIds)
    {
        // phrase is declared non-nullable but can still arrive as null, in which case the stored
        // term is used.
        var actualPhrase = phrase ?? _searchQuery;
        ArgumentException.ThrowIfNullOrWhiteSpace(actualPhrase, nameof(phrase));

        // Blank ids are dropped. If none remain, or collectionIds is null, null is passed instead
        // of an empty array: ("x", "", " ") yields null.
        var validIds = collectionIds?.Where(id => !string.IsNullOrWhiteSpace(id)).ToArray();
        _queryExpression.Pinned = new Request.Criteria.PinnedResultsCriteria(
            actualPhrase,
            validIds is { Length: > 0 } ? validIds : null);
        return this;
    }

    public ISearchFieldQuery<T> WithPinned(string phrase, IEnumerable<Guid> collectionIds)
    {
        var actualPhrase = phrase ?? _searchQuery;
        ArgumentException.ThrowIfNullOrWhiteSpace(actualPhrase, nameof(phrase));

        // Empty GUIDs are dropped and the rest formatted with ToString's default hyphenated form.
        // A null list, or one with only empty GUIDs, becomes null, as in the string overload.
        var validIds = collectionIds?
            .Where(id => id != Guid.Empty)
            .Select(id => id.ToString())
            .ToArray();
        _queryExpression.Pinned = new Request.Criteria.PinnedResultsCriteria(
            actualPhrase,
            validIds is { Length: > 0 } ? validIds : null);
        return this;
    }

    private string GetFieldName<TProperty>(Expression<Func<T, TProperty>> selector)
    {
        // Discards the validation name for callers that only need the request field name.
        return this.GetFieldName(selector, out _);
    }

    private string GetFieldName<TProperty>(Expression<Func<T, TProperty>> selector, out string validationFieldName)
    {
        // Check for computed field expression first
        var computedFieldPath = ComputedFieldPathBuilder.TryGetComputedFieldPath(selector.Body);
        // Computed selectors are handled first so they never reach the member-access switch, which
        // throws for any other body shape.
        if (computedFieldPath is not null)
        {
            ThrowIfUnregisteredComputedField(computedFieldPath);
            validationFieldName = computedFieldPath;
            // The raw path is returned when there is no mapping or the mapping returns null.
            return _fieldMapping?.GetComputedFieldName(typeof(T), computedFieldPath) ?? computedFieldPath;
        }

        // A value-typed member arrives wrapped in a Convert node when TProperty is object or
        // nullable, so both shapes are accepted. Method calls or constants throw
        // ArgumentException.
        var memberExpression = selector.Body switch
        {
            MemberExpression m => m,
            UnaryExpression { Operand: MemberExpression m } => m,
            _ => throw new ArgumentException("Expression must be a member access", nameof(selector))
        };

        // Without a mapping, the plain member path serves as both the request name and the
        // validation name.
        var result = _fieldMapping is not null
            ? _fieldMapping.GetFieldName(typeof(T), memberExpression)
            : ExpressionHelper.GetMemberPath(typeof(T), memberExpression);

        validationFieldName = result;
        return result;
    }

    private string GetFacetFieldName<TProperty>(Expression<Func<T, TProperty>> selector)
    {
        // Records T as the facet source type on the first facet call only, even if a later call
        // fails validation.
        _queryExpression.FacetSourceType ??= typeof(T);

        // Check for computed field expression first
        var computedFieldPath = ComputedFieldPathBuilder.TryGetComputedFieldPath(selector.Body);
        if (computedFieldPath is not null)
        {
            ThrowIfUnregisteredComputedField(computedFieldPath);
            if (_fieldMapping is not null)
            {
                // Check that the computed field's indexing type is facetable
                Validate.Facet.ValidateComputedFieldIndexingType(computedFieldPath, typeof(T), _fieldMapping);
                return _fieldMapping.GetComputedFieldName(typeof(T), computedFieldPath);
            }
            // Without a mapping, the raw computed path is returned without any facetability check.
            return computedFieldPath;
        }

        var memberInfo = selector.ResolveMember<T, TProperty>();
        // Without a mapping, the plain member path is returned without any facetability check.
        if (_fieldMapping is null)
        {
            return GetFieldName(selector);
        }

        // Regular members resolve through GetMapping. Its field info drives both the facetability
        // check and the returned graph field name.
        var graphFieldInfo = _fieldMapping.GetMapping(typeof(T), memberInfo);

        // Throws for members that may not be faceted, before any facet is added.
        Validate.Facet.IsFacetable(selector, graphFieldInfo);

        return graphFieldInfo.GraphFieldName;
    }

    /// <summary>
    /// Each Facet overload resolves the field through GetFacetFieldName and appends one facet
    /// expression that fits the selector type. Nothing removes duplicate facets on the same field.
    /// </summary>
    public IFacetQuery<T> Facet(
        Expression<Func<T, string?>> selector,
        IEnumerable<string>? filters = null,
        int? limit = null,
        OrderType? orderType = null,
        OrderDirection? direction = null)
    {
        ArgumentNullException.ThrowIfNull(selector);

        var fieldName = GetFacetFieldName(selector);
        var facetExpression = new StringFacetExpression(fieldName, filters, limit, orderType, direction);
        _queryExpression.Facets.Add(facetExpression);

        return this;
    }

    public IFacetQuery<T> Facet(
        Expression<Func<T, DateTime?>> selector,
        FacetDateTimeUnit? unit = null,
        int? value = null)
    {
        ArgumentNullException.ThrowIfNull(selector);

        var fieldName = GetFacetFieldName(selector);
        // Unit and value are passed through exactly as given.
        var facetExpression = new DateTimeFacetExpression(fieldName, unit, value);
        _queryExpression.Facets.Add(facetExpression);

        return this;
    }

    public IFacetQuery<T> Facet(
        Expression<Func<T, int?>> selector,
        IEnumerable<int>? filters = null,
        int? limit = null,
        OrderType? orderType = null,
        OrderDirection? direction = null,
        IEnumerable<RangeFacetInput<int>>? ranges = null)
    {
        ArgumentNullException.ThrowIfNull(selector);

        var fieldName = GetFacetFieldName(selector);
        // Ranges travel together with filters, so one facet can carry both explicit values and
        // range buckets.
        var facetExpression = new NumberFacetExpression<int>(fieldName, filters, limit, orderType, direction, ranges);
        _queryExpression.Facets.Add(facetExpression);

        return this;
    }

    public IFacetQuery<T> Facet(
        Expression<Func<T, double?>> selector,
        IEnumerable<double>? filters = null,
        int? limit = null,
        OrderType? orderType = null,
        OrderDirection? direction = null,
        IEnumerable<RangeFacetInput<double>>? ranges = null)
    {
        ArgumentNullException.ThrowIfNull(selector);

        var fieldName = GetFacetFieldName(selector);
        var facetExpression = new NumberFacetExpression<double>(fieldName, filters, limit, orderType, direction, ranges);
        _queryExpression.Facets.Add(facetExpression);

        return this;
    }

    [Obsolete("Use FacetSelected instead. This overload cannot filter on the false value, because selected: false is indistinguishable from an unset value.")]
    public IFacetQuery<T> Facet(
        Expression<Func<T, bool>> selector,
        bool selected = false,
        int? limit = null)
    {
        // Maps false to null, so Facet(x => x.IsNew, false) behaves like an unset filter; only
        // true filters.
        return FacetSelected(selector, selected ? true : null, limit);
    }

    public IFacetQuery<T> FacetSelected(
        Expression<Func<T, bool>> selector,
        bool? selected,
        int? limit = null)
    {
        ArgumentNullException.ThrowIfNull(selector);

        var fieldName = GetFacetFieldName(selector);
        // null leaves the facet unfiltered, while true or false filters on that value.
        var facetExpression = new BooleanFacetExpression(fieldName, selected, limit);
        _queryExpression.Facets.Add(facetExpression);

        return this;
    }

    public IFacetQuery<T> Facet<TEnum>(
        Expression<Func<T, TEnum>> selector,
        IEnumerable<TEnum>? filters = null,
        int? limit = null,
        OrderType? orderType = null,
        OrderDirection? direction = null)
        where TEnum : struct, Enum
    {
        ArgumentNullException.ThrowIfNull(selector);

        var fieldName = GetFacetFieldName(selector);
        // Enum facets use numeric (int) facet filters. Use int-union facet syntax, not (Float) scalar syntax.
        var intFilters = filters?.Select(f => Convert.ToInt32(f, System.Globalization.CultureInfo.InvariantCulture));
        // Enum filters are converted to their numeric value, so a member with value 2 becomes 2.
        // The Select is deferred, so conversion, and the OverflowException for underlying values
        // outside the int range, happen when the filters are enumerated.
        var facetExpression = new NumberFacetExpression<int>(fieldName, intFilters, limit, orderType, direction, null);
        _queryExpression.Facets.Add(facetExpression);

        return this;
    }

    public IFacetQuery<T> Facet<TEnum>(
        Expression<Func<T, TEnum?>> selector,
        IEnumerable<TEnum>? filters = null,
        int? limit = null,
        OrderType? orderType = null,
        OrderDirection? direction = null)
        where TEnum : struct, Enum
    {
        ArgumentNullException.ThrowIfNull(selector);

        var fieldName = GetFacetFieldName(selector);
        var intFilters = filters?.Select(f => Convert.ToInt32(f, System.Globalization.CultureInfo.InvariantCulture));
        // Uses the same conversion for nullable enum selectors. Enum facets get no ranges, so null
        // is passed.
        var facetExpression = new NumberFacetExpression<int>(fieldName, intFilters, limit, orderType, direction, null);
        _queryExpression.Facets.Add(facetExpression);

        return this;
    }

    public IFacetQuery<T> Facet(
        Expression<Func<T, IList<string>?>> selector,
        IEnumerable<string>? filters = null,
        int? limit = null,
        OrderType? orderType = null,
        OrderDirection? direction = null)
    {
        ArgumentNullException.ThrowIfNull(selector);

        var fieldName = GetFacetFieldName(selector);
        // List and enumerable selectors produce the same string facet as a single string field.
        var facetExpression = new StringFacetExpression(fieldName, filters, limit, orderType, direction);
        _queryExpression.Facets.Add(facetExpression);

        return this;
    }

    public IFacetQuery<T> Facet(
        Expression<Func<T, IEnumerable<string>?>> selector,
        IEnumerable<string>? filters = null,
        int? limit = null,
        OrderType? orderType = null,
        OrderDirection? direction = null)
    {
        ArgumentNullException.ThrowIfNull(selector);

        var fieldName = GetFacetFieldName(selector);
        var facetExpression = new StringFacetExpression(fieldName, filters, limit, orderType, direction);
        _queryExpression.Facets.Add(facetExpression);

        return this;
    }

    public IFacetQuery<T> Facet(
        Expression<Func<T, IList<int>?>> selector,
        IEnumerable<int>? filters = null,
        int? limit = null,
        OrderType? orderType = null,
        OrderDirection? direction = null,
        IEnumerable<RangeFacetInput<int>>? ranges = null)
    {
        ArgumentNullException.ThrowIfNull(selector);

        var fieldName = GetFacetFieldName(selector);
        // Collection-of-int selectors map to the same int facet as a single int field, ranges
        // included.
        var facetExpression = new NumberFacetExpression<int>(fieldName, filters, limit, orderType, direction, ranges);
        _queryExpression.Facets.Add(facetExpression);

        return this;
    }

    public IFacetQuery<T> Facet(
        Expression<Func<T, IEnumerable<int>?>> selector,
        IEnumerable<int>? filters = null,
        int? limit = null,
        OrderType? orderType = null,
        OrderDirection? direction = null,
        IEnumerable<RangeFacetInput<int>>? ranges = null)
    {
        ArgumentNullException.ThrowIfNull(selector);

        var fieldName = GetFacetFieldName(selector);
        var facetExpression = new NumberFacetExpression<int>(fieldName, filters, limit, orderType, direction, ranges);
        _queryExpression.Facets.Add(facetExpression);

        return this;
    }

    public IFacetQuery<T> Facet(
        Expression<Func<T, IList<double>?>> selector,
        IEnumerable<double>? filters = null,
        int? limit = null,
        OrderType? orderType = null,
        OrderDirection? direction = null,
        IEnumerable<RangeFacetInput<double>>? ranges = null)
    {
        ArgumentNullException.ThrowIfNull(selector);

        var fieldName = GetFacetFieldName(selector);
        // Collection-of-double selectors map to the same double facet as a single double field.
        var facetExpression = new NumberFacetExpression<double>(fieldName, filters, limit, orderType, direction, ranges);
        _queryExpression.Facets.Add(facetExpression);

        return this;
    }

    public IFacetQuery<T> Facet(
        Expression<Func<T, IEnumerable<double>?>> selector,
        IEnumerable<double>? filters = null,
        int? limit = null,
        OrderType? orderType = null,
        OrderDirection? direction = null,
        IEnumerable<RangeFacetInput<double>>? ranges = null)
    {
        ArgumentNullException.ThrowIfNull(selector);

        var fieldName = GetFacetFieldName(selector);
        var facetExpression = new NumberFacetExpression<double>(fieldName, filters, limit, orderType, direction, ranges);
        _queryExpression.Facets.Add(facetExpression);

        return this;
    }

    public IFacetQuery<T> Facet(
        Expression<Func<T, IList<DateTime>?>> selector,
        FacetDateTimeUnit? unit = null,
        int? value = null)
    {
        ArgumentNullException.ThrowIfNull(selector);

        var fieldName = GetFacetFieldName(selector);
        // Collection-of-DateTime selectors map to the same date facet as a single DateTime field.
        var facetExpression = new DateTimeFacetExpression(fieldName, unit, value);
        _queryExpression.Facets.Add(facetExpression);

        return this;
    }

    public IFacetQuery<T> Facet(
        Expression<Func<T, IEnumerable<DateTime>?>> selector,
        FacetDateTimeUnit? unit = null,
        int? value = null)
    {
        ArgumentNullException.ThrowIfNull(selector);

        var fieldName = GetFacetFieldName(selector);
        var facetExpression = new DateTimeFacetExpression(fieldName, unit, value);
        _queryExpression.Facets.Add(facetExpression);

        return this;
    }

    public IQuery<T> Track()
    {
        // Enables tracking with no source label.
        return Track(null);
    }

    public IQuery<T> Track(string? source)
    {
        // Replaces any earlier tracking settings.
        _queryExpression.Tracking = new TrackingOptions(source);
        return this;
    }

    public IQuery<T> IncludeTotal()
    {
        // Only ever sets the flag; no method here turns it off again.
        _queryExpression.IncludeTotal = true;
        return this;
    }

    /// <summary>
    /// Throws if the computed field path has not been registered on the field mapping.
    /// </summary>
    private void ThrowIfUnregisteredComputedField(string computedFieldPath)
    {
        // Skipped when there is no mapping, since there is nothing to check the registration
        // against.
        if (_fieldMapping is not null)
        {
            GraphQLExpressionVisitor.ThrowIfUnregisteredComputedField(computedFieldPath, typeof(T), _fieldMapping);
        }
    }
}
