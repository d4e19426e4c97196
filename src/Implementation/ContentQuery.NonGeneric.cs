/*
 * Builds one query by changing a shared QueryExpression. Each filter call appends to its
 * Expressions list, Fields adds to its field list and Skip sets its offset, and every method
 * returns the same instance so calls chain. GraphQLQueryVisitor later wraps all the appended
 * filters in one implicit AND, so separate Where and SearchFor calls narrow the result together.
 * Adding more queries and fetching results are handed straight to the parent container.
 */
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions;
using System.Linq.Expressions;

namespace Dalnonix.Graph.Cms.Query.Implementation;

/// <summary>
/// A wrapper for queries that provides access to GraphQL results.
/// </summary>
/// <remarks>
/// Initializes a new instance of the ContentQuery class.
/// </remarks>
/// <param name="queryExpression">The underlying query expression</param>
/// <param name="parent">The container that holds and executes the queries</param>
internal class ContentQuery(QueryExpression queryExpression,
    IContentQueryContainer parent) : IContentQuery
{
    private readonly QueryExpression _queryExpression = queryExpression;
    private readonly IContentQueryContainer _parent = parent;
    /// <summary>
    /// One mapping instance is passed to every translation in Where, so field names from predicates
    /// resolve the same way on every call.
    /// </summary>
    private readonly Linq.Mapping.IFieldMapping _fieldMapping = new Linq.Mapping.CamelCaseFieldMapping();

    /// <summary>
    /// Test the field against the provided text.  This will result in a <code>_fulltext</code> query. 
    /// </summary>
    /// <param name="query"></param>
    /// <param name="highlightTag"></param>
    /// <param name="boost"></param>
    /// <returns></returns>
    public IContentQuery SearchFor(string query, string? highlightTag = null, int boost = 0)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(query);

        // A boost of 0 and a null or empty highlight tag are left out of the emitted _fulltext
        // clause, because the visitor writes boost only above zero.
        _queryExpression.Expressions.Add(new FullTextSearchExpression(query, SearchOperator.Match, boost, highlightTag));
        return this;
    }

    /// <summary>
    /// Used to add conditions to the query
    /// </summary>
    /// <param name="predicate"></param>
    /// <returns></returns>
    public IContentQuery Where(Expression<Func<bool>> predicate)
    {
        ArgumentNullException.ThrowIfNull(predicate);
        var visitor = new Linq.Request.GraphQLExpressionVisitor(_fieldMapping);
        // Only the body is translated, since the parameterless lambda adds nothing else.
        Expression converted = visitor.Visit(predicate.Body);
        
        // Any other result, including null, throws before the query is touched, so a failed
        // translation adds nothing.
        if (converted is not Linq.Request.GraphQLCriteriaExpression graphQlCriteriaExpr)
        {
            throw new InvalidOperationException("LINQ expression translation failed. Expected GraphQLCriteriaExpression but got " + (converted?.GetType().Name ?? "null"));
        }

        _queryExpression.Expressions.Add(ExpressionHelper.ConvertLinqExpressionToGraphQlExpression(graphQlCriteriaExpr.Criteria));
        
        return this;
    }
    
    /// <summary>
    /// Used to add conditions to the query
    /// </summary>
    /// <param name="fieldName"></param>
    /// <param name="value"></param>
    /// <returns></returns>
    public IContentQuery Where(string fieldName, object value)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(fieldName);
        // The value is not checked and may be null; it is formatted only when the query text is
        // written.
        var expression = new EqualityFilterExpression(fieldName, value);
        _queryExpression.Expressions.Add(expression);
        return this;
    }

        /// <summary>
    /// Test the field using the provided comparison operator and value.
    /// </summary>
    /// <param name="comparisonOperator"></param>
    /// <param name="value"></param>
    /// <returns></returns>
    public IContentQuery Where(string fieldName, ComparisonOperator comparisonOperator, object value)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(fieldName);
        // The operator is not checked here; a value outside the four comparisons throws only
        // later, when GraphQLQueryVisitor writes the query.
        var expression = new ComparisonFilterExpression(fieldName, comparisonOperator, value);
        _queryExpression.Expressions.Add(expression);
        return this;
    }
    
    /// <summary>
    /// Include a limited number of fields in the results
    /// </summary>
    public IContentQuery Fields(params Expression<Func<string, object>>[] selectors)
    {
        ArgumentNullException.ThrowIfNull(selectors);
        // ToArray resolves every selector before AddRange, so if resolving one throws, no field is
        // added.
        var fields = selectors.Select(s => new FieldExpression(ExpressionHelper.GetMemberName(s))).ToArray();
        _queryExpression.Fields.AddRange(fields);
        return this;
    }

    public IContentQuery Fields(params string[] fieldNames)
    {
        ArgumentNullException.ThrowIfNull(fieldNames);
        var fields = fieldNames.Select(name => new FieldExpression(name)).ToArray();
        _queryExpression.Fields.AddRange(fields);
        return this;
    }
    
    /// <summary>
    /// Skip the first count content records.  This is useful for paging
    /// </summary>
    /// <param name="count"></param>
    /// <returns></returns>
    public IContentQuery Skip(int count)
    {
        // Zero is accepted and is still written as skip:0, because the visitor tests only
        // HasValue; a later call replaces the earlier value.
        if (count < 0)
            throw new ArgumentException("Skip count must be non-negative", nameof(count));

        _queryExpression.Skip = count;
        return this;
    }

    /// <summary>
    /// These return whatever the parent returns; this query takes part only through the expression
    /// it has changed.
    /// </summary>
    public IContentQuery<T> AddQuery<T>() where T : class => _parent.AddQuery<T>();
    public IContentQuery AddQuery(string typeName) => _parent.AddQuery(typeName);
    public Task<IContentResult<object?>> GetAsync(CancellationToken cancellationToken = default) => _parent.GetAsync<object>(cancellationToken);
    public Task<IContentResult<TOut>> GetAsync<TOut>(CancellationToken cancellationToken = default) where TOut : class => _parent.GetAsync<TOut>(cancellationToken);
}
