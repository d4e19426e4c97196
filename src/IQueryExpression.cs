using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Implementation;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions;

namespace Dalnonix.Graph.Cms.Query;

/// <summary>
/// Base interface for all query expressions that participate in GraphQL query generation.
/// Supports the visitor pattern for traversing and processing expression trees.
/// </summary>
internal interface IQueryExpression
{
    /// <summary>
    /// Gets criteria associated with this expression if any (filter, search or boost criteria, otherwise null).
    /// </summary>
    IGraphQlCriteria? Criteria { get; }

    /// <summary>
    /// Accepts a visitor for expression tree traversal and processing.
    /// </summary>
    /// <param name="visitor">The visitor that will process this expression.</param>
    void Accept(IQueryExpressionVisitor visitor);
}

/// <summary>
/// Defines the interface for visitors that process the expression tree.
/// </summary>
internal interface IQueryExpressionVisitor
{
    /// <summary>
    /// Visits a collection of expressions.
    /// </summary>
    /// <param name="expression">The collection being visited.</param>
    void VisitQueryCollection(QueryExpressionCollection expression);

    /// <summary>
    /// Visits a query expression.
    /// </summary>
    /// <param name="expression">The query being visited.</param>
    void VisitQuery(QueryExpression expression);

    /// <summary>
    /// Visits a field expression.
    /// </summary>
    /// <param name="expression">The field being visited.</param>
    void VisitField(FieldExpression expression);

    /// <summary>
    /// Visits an autocomplete expression.
    /// </summary>
    /// <param name="expression">The autocomplete being visited.</param>
    void VisitAutocomplete(AutocompleteBlockExpression expression);

    /// <summary>
    /// Visits an equality filter expression.
    /// </summary>
    /// <param name="expression">The expression being visited.</param>
    void VisitEquals(EqualityFilterExpression expression);

    /// <summary>
    /// Visits a match filter expression.
    /// </summary>
    /// <param name="expression">The expression being visited.</param>
    void VisitMatch(MatchFilterExpression expression);

    /// <summary>
    /// Visits a not filter expression.
    /// </summary>
    /// <param name="expression">The expression being visited.</param>
    void VisitNot(NotFilterExpression expression);

    /// <summary>
    /// Visits a comparison filter expression.
    /// </summary>
    /// <param name="expression">The expression being visited.</param>
    void VisitComparison(ComparisonFilterExpression expression);

    /// <summary>
    /// Visits a contains filter expression.
    /// </summary>
    /// <param name="expression">The expression being visited.</param>
    void VisitContains(ContainsFilterExpression expression);

    /// <summary>
    /// Visits an in filter expression.
    /// </summary>
    /// <param name="expression">The expression being visited.</param>
    void VisitIn(InFilterExpression expression);

    /// <summary>
    /// Visits a starts with filter expression.
    /// </summary>
    /// <param name="expression">The expression being visited.</param>
    void VisitStartsWith(StartsWithFilterExpression expression);

    /// <summary>
    /// Visits an ends with filter expression.
    /// </summary>
    /// <param name="expression">The expression being visited.</param>
    void VisitEndsWith(EndsWithFilterExpression expression);

    /// <summary>
    /// Visits an and expression.
    /// </summary>
    /// <param name="expression">The expression being visited.</param>
    void VisitAnd(AndExpression expression);

    /// <summary>
    /// Visits an or expression.
    /// </summary>
    /// <param name="expression">The expression being visited.</param>
    void VisitOr(OrExpression expression);

    /// <summary>
    /// Visits a verbatim expression.
    /// </summary>
    /// <param name="expression">The expression being visited.</param>
    void VisitVerbatim(VerbatimExpression expression);

    /// <summary>
    /// Visits a full text search expression.
    /// </summary>
    /// <param name="expression">The expression being visited.</param>
    void VisitFullText(FullTextSearchExpression expression);

    /// <summary>
    /// Visits a decay filter expression.
    /// </summary>
    /// <param name="expression">The expression being visited.</param>
    void VisitDecay(DecayFilterExpression expression);

    /// <summary>
    /// Visits a field search expression.
    /// </summary>
    /// <param name="expression">The expression being visited.</param>
    void VisitFieldSearch(FieldSearchExpression expression);

    /// <summary>
    /// Visits a factor filter expression.
    /// </summary>
    /// <param name="expression">The expression being visited.</param>
    void VisitFactor(FactorFilterExpression expression);

    /// <summary>
    /// Visits a like filter expression.
    /// </summary>
    /// <param name="expression">The expression being visited.</param>
    void VisitLike(LikeFilterExpression expression);

    /// <summary>
    /// Visits an exist filter expression.
    /// </summary>
    /// <param name="expression">The expression being visited.</param>
    void VisitExist(ExistFilterExpression expression);
}
