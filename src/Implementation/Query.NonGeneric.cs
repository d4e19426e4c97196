/*
 * Builds a search query by changing a QueryExpression passed in at construction, then hands
 * execution and GraphQL rendering to the parent container. Each fluent method checks its input,
 * adds or replaces one part of the expression (search, filters, facets, sorting, paging, locales,
 * variations, pinned results, autocomplete, tracking) and returns the same instance, so calls
 * chain. The text from SearchFor is kept in a field, and UsingFullText, UsingField and WithPinned
 * build on it, so SearchFor has to come first. Auth and cache settings stay on this object and are
 * passed to the parent on each Get call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Principal;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Implementation.Request;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions;
using Dalnonix.Graph.Cms.Query.Linq.Mapping;
using Dalnonix.Graph.Cms.Query.Linq.Request;
using Dalnonix.Graph.Cms.Query.Utilities.Validators;
using FullTextSearchExpression = Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions.FullTextSearchExpression;

namespace Dalnonix.Graph.Cms.Query.Implementation;

/// <summary>
/// Implements every fluent stage interface on one class, so each method returns this through
/// whichever interface limits what may be called next.
/// </summary>
internal class Query : ISearchableQuery, IQuery, IToGraphQLString, IFacetQuery, IOutputFields, ISearchFieldQuery, IOrderedQuery, IGetAsync
{
    /// <summary>
    /// The expression tree that every builder call changes; the reference is never replaced, only
    /// its lists and properties.
    /// </summary>
    private readonly QueryExpression _queryExpression;
    private readonly IContentQueryContainer _parent;
    /// <summary>
    /// The constructor replaces this default with the supplied mapping, which Where and
    /// Autocomplete then use.
    /// </summary>
    private readonly IFieldMapping _fieldMapping = new CamelCaseFieldMapping();
    /// <summary>
    /// Created on the first auth-related call and left null if none is made, in which case null is
    /// passed to the parent.
    /// </summary>
    private QueryAuthOptions _authOptions;
    /// <summary>
    /// Caching is on by default with the standard absolute expiration; WithCacheOptions replaces
    /// this whole object.
    /// </summary>
    private QueryCacheOptions _cacheOptions = new() { AbsoluteExpiration = QueryCacheOptions.DefaultExpiration };
    /// <summary>
    /// Kept apart from _cacheOptions so WithoutCache can switch caching off without dropping
    /// configured options; GetCacheOptions turns the flag into null.
    /// </summary>
    private bool _cachingDisabled;
    /// <summary>
    /// Text from the last SearchFor; UsingFullText and UsingField throw while it is still empty.
    /// </summary>
    private string _searchQuery = string.Empty;
    /// <summary>
    /// Slots from SearchFor or from the latest UsingField that supplied some; when non-empty they
    /// make UsingField drop any full-text expression.
    /// </summary>
    private SynonymSlot[] _synonymSlots;

    public Query
    (
        QueryExpression queryExpression,
        IContentQueryContainer parent,
        IFieldMapping fieldMapping
    )
    {
        _queryExpression = queryExpression;
        _parent = parent;
        _fieldMapping = fieldMapping;
    }

    /// <summary>
    /// Starts a plain search: the text goes into SearchQuery until a UsingFullText or UsingField
    /// call turns it into explicit expressions.
    /// </summary>
    public ISearchFieldQuery SearchFor(string query)
    {
        SearchForWithOptions(query);
        return this;
    }

    /// <summary>
    /// With isExplicit false only SearchQuery is set, and boost and highlightTag are ignored; with
    /// true a full-text match is added at once and SearchQuery is cleared, so the text is sent one
    /// way, never both.
    /// </summary>
    internal ISearchFieldQuery SearchForWithOptions
    (
        string query,
        string? highlightTag = null,
        int boost = 0,
        SynonymSlot[]? synonymSlots = null,
        bool isExplicit = false)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(query);

        // Overwrites the earlier text and slots, so later UsingField calls use the new text while
        // expressions already added keep the old one.
        _searchQuery = query;
        _synonymSlots = synonymSlots;

        if (isExplicit)
        {
            var fullTextExpr = new FullTextSearchExpression(
                query: query,
                searchOperator: SearchOperator.Match,
                boost: boost,
                highlightTag: highlightTag,
                synonymSlots: synonymSlots);
            _queryExpression.Expressions.Add(fullTextExpr);
            // Cleared so the plain query and the explicit full-text expression do not both carry
            // the same text.
            _queryExpression.SearchQuery = null;

            // A blank tag leaves any earlier highlight in place.
            if (!string.IsNullOrWhiteSpace(highlightTag))
            {
                _queryExpression.FullTextHighlight = new FullTextHighlightOptions(highlightTag);
            }
        } else
        {
            _queryExpression.SearchQuery = query;
        }

        return this;
    }

    /// <summary>
    /// Builds one full-text match over the stored text; a second call leaves only the newest
    /// expression, with its own boost and tag. The default boost is 1 here but 0 in UsingField.
    /// </summary>
    public ISearchFieldQuery UsingFullText(int boost = 1, string? highlightTag = null)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(_searchQuery);

        // Only the first full-text expression is removed, and its replacement is appended at the
        // end of the list.
        if (_queryExpression.Expressions.FirstOrDefault(o => o is FullTextSearchExpression) is FullTextSearchExpression existing)
        {
            _queryExpression.Expressions.Remove(existing);
        }

        // No synonym slots are passed, even if SearchFor stored some.
        var expression = new FullTextSearchExpression(
            query: _searchQuery,
            searchOperator: SearchOperator.Match,
            boost: boost,
            highlightTag: highlightTag,
            synonymSlots: null);

        _queryExpression.Expressions.Add(expression);

        // Moves the query from plain SearchQuery mode to explicit expressions.
        _queryExpression.SearchQuery = null;

        if (!string.IsNullOrWhiteSpace(highlightTag))
        {
            _queryExpression.FullTextHighlight = new FullTextHighlightOptions(highlightTag);
        }

        return this;
    }

    /// <summary>
    /// Reads the member name out of the selector lambda through ExpressionHelper and then follows
    /// the string overload, with Match as the operator.
    /// </summary>
    public ISearchFieldQuery UsingField(Expression<Func<string, object?>> field, int boost = 0, string? highlightTag = null)
    {
        ArgumentNullException.ThrowIfNull(field);
        string fieldName = ExpressionHelper.GetMemberName(field);
        return UsingField(fieldName, boost, highlightTag);
    }

    public ISearchFieldQuery UsingField(string fieldName, int boost = 0, string? highlightTag = null)
    {
        return UsingFieldWithOptions(fieldName, SearchOperator.Match, boost, highlightTag, null);
    }

    public ISearchFieldQuery UsingField(string fieldName, SearchOperator searchOperator, int boost = 0, string? highlightTag = null)
    {
        return UsingFieldWithOptions(fieldName, searchOperator, boost, highlightTag, null);
    }

    /// <summary>
    /// Adds one field search per call, each using the stored text with its own operator, boost and
    /// highlight, so several calls give several field expressions.
    /// </summary>
    internal ISearchFieldQuery UsingFieldWithOptions
    (
        string fieldName,
        SearchOperator searchOperator,
        int boost,
        string? highlightTag,
        SynonymSlot[]? synonymSlots)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(fieldName);
        ArgumentException.ThrowIfNullOrWhiteSpace(_searchQuery);

        // Empty arrays are ignored, so a call without slots keeps those from SearchFor or an
        // earlier call.
        if (synonymSlots is { Length: > 0 })
        {
            _synonymSlots = synonymSlots;
        }

        // Any slots, new or stored, put the search into field-only form: the full-text expression
        // and its highlight are removed, so a later field with slots undoes an earlier
        // UsingFullText.
        if (_synonymSlots is { Length: > 0 })
        {
            if (_queryExpression.Expressions.FirstOrDefault(o => o is FullTextSearchExpression) is FullTextSearchExpression existing)
            {
                _queryExpression.Expressions.Remove(existing);
            }

            _queryExpression.FullTextHighlight = null;
        }

        var fieldExpression = new FieldSearchExpression(
                                fieldName: fieldName,
                                query: _searchQuery,
                                searchOperator: searchOperator,
                                boost: boost,
                                highlightTag: highlightTag,
                                synonymSlots: _synonymSlots);

        _queryExpression.Expressions.Add(fieldExpression);
        // Cleared on every call so the plain query from SearchFor is not sent alongside the field
        // search.
        _queryExpression.SearchQuery = null;

        if (!string.IsNullOrWhiteSpace(highlightTag))
        {
            // Keyed by field name, so a repeated field with a tag replaces its earlier highlight.
            _queryExpression.FieldHighlights[fieldName] = new FullTextHighlightOptions(highlightTag);
        }

        return this;
    }

    /// <summary>
    /// Turns a parameterless boolean lambda into a filter: the visitor walks the body with the
    /// field mapping and must yield a criteria node, which ExpressionHelper then converts and
    /// appends.
    /// </summary>
    public IQuery Where(Expression<Func<bool>> predicate)
    {
        ArgumentNullException.ThrowIfNull(predicate);
        var converted = new GraphQLExpressionVisitor(_fieldMapping, null).Visit(predicate.Body);
        // Any other result, null included, means the lambda used a construct the visitor does not
        // translate, so the call throws rather than adding nothing.
        if (converted is not GraphQLCriteriaExpression criteriaExpression)
        {
            throw new InvalidOperationException($"LINQ expression translation failed. Expected GraphQLCriteriaExpression but got {converted?.GetType().Name ?? "null"}");
        }

        var operatorExpression = ExpressionHelper.ConvertLinqExpressionToGraphQlExpression(criteriaExpression.Criteria);
        _queryExpression.Expressions.Add(operatorExpression);

        return this;
    }

    /// <summary>
    /// Shortcut for an Equals filter; unlike the three-argument overload, value is not null-checked
    /// here.
    /// </summary>
    public IQuery Where(string fieldName, object value)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(fieldName);

        var filterTerm = new EqualityFilterExpression(fieldName, value);
        _queryExpression.Expressions.Add(filterTerm);

        return this;
    }

    /// <summary>
    /// Picks the filter type from the operator and checks the value type it needs: the text
    /// operators need a string, Exists a bool, In a non-string collection, Decay and Factor their
    /// option records, while Equals and the comparisons take any value. A mismatch throws
    /// ArgumentException and nothing is added. Example: Where("price", GreaterThanOrEqual, 10)
    /// appends one ComparisonFilterExpression.
    /// </summary>
    public IQuery Where(string fieldName, ComparisonOperator comparisonOperator, object value)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(fieldName);
        ArgumentNullException.ThrowIfNull(value);

        IQueryExpression expression = comparisonOperator switch
        {
            ComparisonOperator.Contains => value is string containsValue
                ? new ContainsFilterExpression(fieldName, containsValue)
                : throw new ArgumentException(
                    $"Value must be a string when using {comparisonOperator}.", nameof(value)),
            ComparisonOperator.Like => value is string likeValue
                ? new LikeFilterExpression(fieldName, likeValue)
                : throw new ArgumentException(
                    $"Value must be a string when using {comparisonOperator}.", nameof(value)),
            ComparisonOperator.StartsWith => value is string startsWithValue
                ? new StartsWithFilterExpression(fieldName, startsWithValue)
                : throw new ArgumentException(
                    $"Value must be a string when using {comparisonOperator}.", nameof(value)),
            ComparisonOperator.EndsWith => value is string endsWithValue
                ? new EndsWithFilterExpression(fieldName, endsWithValue)
                : throw new ArgumentException(
                    $"Value must be a string when using {comparisonOperator}.", nameof(value)),
            ComparisonOperator.Match => value is string matchValue
                ? new MatchFilterExpression(fieldName, matchValue)
                : throw new ArgumentException(
                    $"Value must be a string when using {ComparisonOperator.Match}.", nameof(value)),
            ComparisonOperator.Equals => new EqualityFilterExpression(fieldName, value),
            ComparisonOperator.Exists => value is bool existsValue
                ? new ExistFilterExpression(fieldName, existsValue)
                : throw new ArgumentException(
                    $"Value must be a boolean when using {ComparisonOperator.Exists}.", nameof(value)),
            ComparisonOperator.In => new InFilterExpression(fieldName, ToInValues(value)),
            ComparisonOperator.Decay => value is DecayOptions decayOptions
                ? new DecayFilterExpression(
                    fieldName,
                    decayOptions.Origin,
                    decayOptions.Scale,
                    decayOptions.Rate)
                : throw new ArgumentException(
                    $"Value must be {nameof(DecayOptions)} when using {ComparisonOperator.Decay}.", nameof(value)),
            ComparisonOperator.Factor => value is FactorOptions factorOptions
                ? new FactorFilterExpression(
                    fieldName,
                    factorOptions.Value,
                    factorOptions.Modifier)
                : throw new ArgumentException(
                    $"Value must be {nameof(FactorOptions)} when using {ComparisonOperator.Factor}.", nameof(value)),
            ComparisonOperator.GreaterThan
            or ComparisonOperator.GreaterThanOrEqual
            or ComparisonOperator.LessThan
            or ComparisonOperator.LessThanOrEqual => new ComparisonFilterExpression(fieldName, comparisonOperator,
                value),
            _ => throw new ArgumentOutOfRangeException(nameof(comparisonOperator), comparisonOperator, null)
        };

        // Each filter is appended, so repeated calls add separate filters.
        _queryExpression.Expressions.Add(expression);
        return this;
    }

    /// <summary>
    /// Flattens the In value into an object array. A string is refused first because it is itself
    /// an IEnumerable of chars and would otherwise give one value per character, so "ab" would
    /// become 'a' and 'b'.
    /// </summary>
    private static object[] ToInValues(object value)
    {
        if (value is string)
        {
            throw new ArgumentException("Value must be a collection when using In, not a string.", nameof(value));
        }

        if (value is IEnumerable enumerable)
        {
            // Boxes every item; an empty collection gives an empty array and is not rejected.
            return enumerable.Cast<object>().ToArray();
        }

        throw new ArgumentException("Value must be an IEnumerable when using In.", nameof(value));
    }

    /// <summary>
    /// Each selector adds one output field; calls add up and duplicates are kept.
    /// </summary>
    public IGetAsync Fields(params Expression<Func<string, object?>>[] selectors)
    {
        ArgumentNullException.ThrowIfNull(selectors);
        var expressions = selectors.Select(s => new FieldExpression(ExpressionHelper.GetMemberName(s), null)).ToArray();
        _queryExpression.Fields.AddRange(expressions);
        return this;
    }

    public IGetAsync Fields(params string[] fieldNames)
    {
        ArgumentNullException.ThrowIfNull(fieldNames);
        var expressions = fieldNames.Select(name => new FieldExpression(name, null)).ToArray();
        _queryExpression.Fields.AddRange(expressions);
        return this;
    }

    /// <summary>
    /// The projection type parameter plays no part in building the fields; the names are added just
    /// as in the string overload.
    /// </summary>
    IGetAsync IOutputFields.Fields<TProjection>(params string[] fieldNames)
    {
        ArgumentNullException.ThrowIfNull(fieldNames);
        var expressions = fieldNames.Select(name => new FieldExpression(name, null)).ToArray();
        _queryExpression.Fields.AddRange(expressions);
        return this;
    }

    /// <summary>
    /// Checks the skip value and also its sum with the current limit, so Skip and Limit are checked
    /// against each other whichever is called last.
    /// </summary>
    public IQuery Skip(int count)
    {
        Validate.Pagination
            .SkipIsValidValue(count, "count")
            .LimitAndSkipWithinRange(_queryExpression.Limit, count, "count");

        // Replaced, not added to: calling twice keeps the last value.
        _queryExpression.Skip = count;

        return this;
    }

    public IQuery Limit(int count)
    {
        Validate.Pagination
            .LimitIsValidValue(count, "count")
            .LimitAndSkipWithinRange(count, _queryExpression.Skip, "count");

        _queryExpression.Limit = count;

        return this;
    }

    /// <summary>
    /// Each call appends one sort criterion, so call order sets sort precedence; ThenBy appends in
    /// the same way.
    /// </summary>
    public IOrderedQuery OrderBy(string fieldName, OrderDirection direction)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(fieldName);
        _queryExpression.OrderBy.Add(new OrderByCriteria(fieldName, direction));
        return this;
    }

    public IOrderedQuery ThenBy(string fieldName, OrderDirection direction)
    {
        return OrderBy(fieldName, direction);
    }

    /// <summary>
    /// Ranking mode, minimum score and semantic weight go into the same OrderBy list as field
    /// sorts, so their place among them follows call order.
    /// </summary>
    public IOrderedQuery WithRankingMode(RankingMode rankingMode)
    {
        _queryExpression.OrderBy.Add(new OrderByCriteria(rankingMode));
        return this;
    }

    public IOrderedQuery WithMinimumScore(float minimumScore)
    {
        // Zero is accepted.
        if (minimumScore < 0)
        {
            throw new ArgumentException("Minimum score must be non-negative", nameof(minimumScore));
        }

        _queryExpression.OrderBy.Add(OrderByCriteria.ForMinimumScore(minimumScore));
        return this;
    }

    public IOrderedQuery WithSemanticWeight(float semanticWeight)
    {
        // The range is inclusive: 0 and 1 pass, 1.5 throws.
        if (semanticWeight < 0 || semanticWeight > 1)
        {
            throw new ArgumentException("Semantic weight must be between 0 and 1", nameof(semanticWeight));
        }

        _queryExpression.OrderBy.Add(OrderByCriteria.ForSemanticWeight(semanticWeight));
        return this;
    }

    /// <summary>
    /// Replaces rather than adds, so SetLocale(a) then SetLocale(b) leaves only b. An empty array
    /// throws before the clear, so a failed call keeps the old locales.
    /// </summary>
    public IQuery SetLocale(params QueryLocale[] locales)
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

    [Obsolete(
        "Use SetVariation(bool includeOriginal, params QueryVariation[] variations) to query specific variations, or SetVariation(Action<VariationOptions> configure) for full control.")]
    public IQuery SetVariation(bool includeOriginal = true)
    {
        // Selects every variation, with the original included by default.
        _queryExpression.Variations = VariationOptions.All(includeOriginal);
        return this;
    }

    /// <summary>
    /// Selects only the listed variations; unlike the obsolete overload, the original is left out
    /// by default.
    /// </summary>
    public IQuery SetVariation(bool includeOriginal = false, params QueryVariation[] variations)
    {
        ArgumentNullException.ThrowIfNull(variations);
        if (variations.Length == 0)
        {
            throw new ArgumentException("At least one variation must be specified.", nameof(variations));
        }

        _queryExpression.Variations = VariationOptions.Some(variations, includeOriginal);
        return this;
    }

    /// <summary>
    /// The callback fills a fresh VariationOptions that replaces any earlier setting. A Some scope
    /// with no values is refused after the callback runs, so the earlier setting survives a failed
    /// call.
    /// </summary>
    public IQuery SetVariation(Action<VariationOptions> configure)
    {
        ArgumentNullException.ThrowIfNull(configure);

        var variationOptions = new VariationOptions();
        configure(variationOptions);

        if (variationOptions.Include == VariationScope.Some && variationOptions.Value.Count == 0)
        {
            throw new InvalidOperationException("When using VariationScope.Some, at least one variation must be specified in the Value collection.");
        }

        _queryExpression.Variations = variationOptions;

        return this;
    }

    /// <summary>
    /// Changes any existing auth options in place, so settings from AsUser or AsCurrentUser stay
    /// unless the callback changes them.
    /// </summary>
    public IQuery WithAuth(Action<QueryAuthOptions> configure)
    {
        ArgumentNullException.ThrowIfNull(configure);

        _authOptions ??= new QueryAuthOptions();
        configure(_authOptions);

        return this;
    }

    /// <summary>
    /// Switches to a specific principal and clears the username and roles of any earlier AsUser
    /// call, so only one source of identity stays set.
    /// </summary>
    public IQuery AsUser(IPrincipal principal)
    {
        ArgumentNullException.ThrowIfNull(principal);

        _authOptions ??= new QueryAuthOptions();
        _authOptions.AuthenticationMode = AuthenticationMode.SpecificUser;
        _authOptions.Principal = principal;
        _authOptions.Username = null;
        _authOptions.Roles = [];

        return this;
    }

    /// <summary>
    /// Identifies the user by name and roles instead and clears the principal; roles is stored as
    /// given and not null-checked here.
    /// </summary>
    internal IQuery AsUser(string username, IEnumerable<string> roles)
    {
        _authOptions ??= new QueryAuthOptions();
        _authOptions.AuthenticationMode = AuthenticationMode.SpecificUser;
        _authOptions.Principal = null;
        _authOptions.Username = username;
        _authOptions.Roles = roles;

        return this;
    }

    /// <summary>
    /// Current-user mode clears the principal, username and roles.
    /// </summary>
    public IQuery AsCurrentUser()
    {
        _authOptions ??= new QueryAuthOptions();
        _authOptions.AuthenticationMode = AuthenticationMode.CurrentUser;
        _authOptions.Principal = null;
        _authOptions.Username = null;
        _authOptions.Roles = [];

        return this;
    }

    /// <summary>
    /// Combines current-user access with an equality filter on published status.
    /// </summary>
    public IQuery WithDisplayFilters()
    {
        return AsCurrentUser()
            .Where("_metadata.status", "Published");
    }

    /// <summary>
    /// Null when no auth method was called.
    /// </summary>
    internal QueryAuthOptions? GetAuthOptions()
    {
        return _authOptions;
    }

    /// <summary>
    /// Null tells the parent call to skip caching.
    /// </summary>
    internal QueryCacheOptions? GetCacheOptions()
    {
        return _cachingDisabled ? null : _cacheOptions;
    }

    /// <summary>
    /// Builds one join to the named child object, lets the optional callback configure it through a
    /// JoinQuery wrapper, then stores it. Join holds a single value, so a later call replaces the
    /// earlier join.
    /// </summary>
    internal IGetAsync JoinWithInternal(string joinedGraphObjectName,
        Action<IJoinQuery>? configure = null)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(joinedGraphObjectName);

        var joinQueryExpression = new JoinQueryExpression()
        {
            ChildGraphObjectName = joinedGraphObjectName
        };

        configure?.Invoke(new JoinQuery(joinQueryExpression));

        _queryExpression.Join = joinQueryExpression;

        return this;
    }

    /// <summary>
    /// Only sets the flag; a later WithCacheOptions turns caching back on.
    /// </summary>
    public IQuery WithoutCache()
    {
        _cachingDisabled = true;
        return this;
    }

    public IQuery WithCacheOptions(Action<QueryCacheOptions> configure)
    {
        ArgumentNullException.ThrowIfNull(configure);

        // Starts from a fresh QueryCacheOptions rather than the current one, so the expiration set
        // by the field initializer is not carried over by this code.
        var cacheOptions = new QueryCacheOptions();
        configure(cacheOptions);
        _cacheOptions = cacheOptions;
        // Configuring cache options re-enables caching after WithoutCache.
        _cachingDisabled = false;
        return this;
    }

    /// <summary>
    /// Runs the query through the parent with the auth options and the effective cache options; the
    /// two single-result methods below do the same.
    /// </summary>
    public Task<IContentResult<JsonElement>> GetAsync(CancellationToken cancellationToken = default)
    {
        return _parent.GetAsync(_authOptions, GetCacheOptions(), cancellationToken);
    }

    public Task<ISingleContentResult<JsonElement>> GetSingleAsync(CancellationToken cancellationToken = default)
    {
        return _parent.GetSingleAsync(_authOptions, GetCacheOptions(), cancellationToken);
    }

    public Task<ISingleContentResult<JsonElement>> GetSingleOrDefaultAsync(CancellationToken cancellationToken = default)
    {
        return _parent.GetSingleOrDefaultAsync(_authOptions, GetCacheOptions(), cancellationToken);
    }

    /// <summary>
    /// Only the auth options and page size go to the parent here; no cache options are passed.
    /// </summary>
    public IAsyncEnumerable<JsonElement> GetAsyncEnumerable(int pageSize = Utilities.Defaults.PageSize, CancellationToken cancellationToken = default)
    {
        return _parent.GetAsyncEnumerable(_authOptions, pageSize, cancellationToken);
    }

    /// <summary>
    /// Rendering is left entirely to the parent, and this instance passes it no state.
    /// </summary>
    public string ToGraphQL()
    {
        return _parent.ToGraphQL();
    }

    public IQuery WithName(string name)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(name);
        _queryExpression.QueryName = name;
        return this;
    }

    /// <summary>
    /// Null options give defaults, and each call replaces the previous excerpt settings.
    /// </summary>
    public ISearchFieldQuery WithExcerpts(ExcerptOptions? options = null)
    {
        _queryExpression.ExcerptOptions = options ?? new ExcerptOptions();
        return this;
    }

    /// <summary>
    /// The phrase falls back to the stored search text, so WithPinned() after SearchFor("x") pins
    /// "x"; with neither, it throws with phrase as the parameter name. An empty Guid counts as no
    /// collection.
    /// </summary>
    public ISearchFieldQuery WithPinned(string? phrase = null, Guid? collectionId = null)
    {
        var resolvedPhrase = phrase ?? _searchQuery;
        ArgumentException.ThrowIfNullOrWhiteSpace(resolvedPhrase, nameof(phrase));

        var collectionIds = collectionId.HasValue && collectionId.Value != Guid.Empty
            ? new[] { collectionId.Value.ToString() }
            : null;

        _queryExpression.Pinned = new PinnedResultsCriteria(resolvedPhrase, collectionIds);
        return this;
    }

    /// <summary>
    /// Blank ids are dropped, and if none remain null is stored instead of an empty array.
    /// </summary>
    public ISearchFieldQuery WithPinned(string? phrase, params string[]? collectionIds)
    {
        var resolvedPhrase = phrase ?? _searchQuery;
        ArgumentException.ThrowIfNullOrWhiteSpace(resolvedPhrase, nameof(phrase));

        var ids = collectionIds?.Where(id => !string.IsNullOrWhiteSpace(id)).ToArray();
        _queryExpression.Pinned = new PinnedResultsCriteria(resolvedPhrase, ids is { Length: > 0 } ? ids : null);
        return this;
    }

    /// <summary>
    /// Empty Guids are dropped and the rest are formatted with the default Guid string format; an
    /// empty result becomes null.
    /// </summary>
    public ISearchFieldQuery WithPinned(string? phrase, IEnumerable<Guid>? collectionIds)
    {
        var resolvedPhrase = phrase ?? _searchQuery;
        ArgumentException.ThrowIfNullOrWhiteSpace(resolvedPhrase, nameof(phrase));

        var ids = collectionIds?
            .Where(id => id != Guid.Empty)
            .Select(id => id.ToString())
            .ToArray();

        _queryExpression.Pinned = new PinnedResultsCriteria(resolvedPhrase, ids is { Length: > 0 } ? ids : null);
        return this;
    }

    /// <summary>
    /// Each Facet overload appends one facet whose type matches its filters, so several facets on
    /// one field are allowed; only the field name is checked here.
    /// </summary>
    public IFacetQuery Facet(
        string fieldName,
        IEnumerable<string>? filters = null,
        int? limit = null,
        OrderType? orderType = null,
        OrderDirection? direction = null)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(fieldName);

        var expression = new StringFacetExpression(fieldName, filters, limit, orderType, direction);
        _queryExpression.Facets.Add(expression);

        return this;
    }

    public IFacetQuery Facet(string fieldName, FacetDateTimeUnit? unit = null, int? value = null)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(fieldName);

        var expression = new DateTimeFacetExpression(fieldName, unit, value);
        _queryExpression.Facets.Add(expression);

        return this;
    }

    /// <summary>
    /// The int and double overloads both accept ranges, and the numeric type follows the filters
    /// argument.
    /// </summary>
    public IFacetQuery Facet(
        string fieldName,
        IEnumerable<int>? filters = null,
        int? limit = null,
        OrderType? orderType = null,
        OrderDirection? direction = null,
        IEnumerable<RangeFacetInput<int>>? ranges = null)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(fieldName);

        var expression = new NumberFacetExpression<int>(fieldName, filters, limit, orderType, direction, ranges);
        _queryExpression.Facets.Add(expression);

        return this;
    }

    public IFacetQuery Facet(
        string fieldName,
        IEnumerable<double>? filters = null,
        int? limit = null,
        OrderType? orderType = null,
        OrderDirection? direction = null,
        IEnumerable<RangeFacetInput<double>>? ranges = null)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(fieldName);

        var expression = new NumberFacetExpression<double>(fieldName, filters, limit, orderType, direction, ranges);
        _queryExpression.Facets.Add(expression);

        return this;
    }

    /// <summary>
    /// Maps false to null, so this overload can only request true or no selection.
    /// </summary>
    [Obsolete("Use FacetSelected instead. This overload cannot filter on the false value, because selected: false is indistinguishable from an unset value.")]
    public IFacetQuery Facet(string fieldName, bool selected = false, int? limit = null)
        => FacetSelected(fieldName, selected ? true : null, limit);

    /// <summary>
    /// Three states: true, false, or null for no selection.
    /// </summary>
    public IFacetQuery FacetSelected(string fieldName, bool? selected, int? limit = null)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(fieldName);

        var expression = new BooleanFacetExpression(fieldName, selected, limit);
        _queryExpression.Facets.Add(expression);

        return this;
    }

    /// <summary>
    /// Checks the limit range and refuses metadata properties that cannot be queried, resolved
    /// through the field mapping. The value may be empty but not null.
    /// </summary>
    public IQuery Autocomplete(string fieldName, string value, int? limit = null)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(fieldName);
        ArgumentNullException.ThrowIfNull(value);

        Validate.Autocomplete
            .LimitWithinRange(limit)
            .IsNotNonQueryableMetadataProperty(fieldName, _fieldMapping, nameof(fieldName));

        // The block is created on the first call, and the fields of later calls collect in it.
        _queryExpression.Autocomplete ??= new AutocompleteBlockExpression();
        _queryExpression.Autocomplete.Fields.Add(new AutocompleteExpression(fieldName, value, limit));

        return this;
    }

    public IQuery Track()
    {
        return Track(null);
    }

    public IQuery Track(string? source)
    {
        // Replaces any earlier tracking setting; Track() stores a null source.
        _queryExpression.Tracking = new TrackingOptions(source);
        return this;
    }

    public IQuery IncludeTotal()
    {
        _queryExpression.IncludeTotal = true;
        return this;
    }

    public IQuery SetCursor(string? cursor)
    {
        // Set even for a null cursor, so a null value still turns cursor paging on.
        _queryExpression.IncludeCursor = true;
        _queryExpression.Cursor = cursor;
        return this;
    }

    public IQuery AddRawField(string rawField)
    {
        // Blank raw fields are ignored; others are appended exactly as given.
        if (!string.IsNullOrWhiteSpace(rawField))
        {
            _queryExpression.RawFields.Add(rawField);
        }

        return this;
    }
}
