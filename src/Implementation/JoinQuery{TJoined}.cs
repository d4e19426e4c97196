/*
 * Builds a joined sub-query from lambdas over TJoined, which are resolved to service field names
 * through an IFieldMapping and written into a shared JoinQueryExpression. Where sends the
 * predicate body through GraphQLExpressionVisitor, checks the fields it references with
 * WhereClauseValidator and converts the criteria into a filter expression. OrderBy and Fields
 * resolve member-access or computed-field selectors to mapped names and expand nested paths with
 * ExpressionHelper. Fields moves the builder to a projection type but keeps the same expression
 * and mapping, so filters and paging set earlier stay in effect. Each builder call returns an
 * instance for further chaining.
 */
using System;
using System.Linq.Expressions;
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions;
using Dalnonix.Graph.Cms.Query.Linq.Mapping;
using Dalnonix.Graph.Cms.Query.Linq.Request;
using Dalnonix.Graph.Cms.Query.Utilities.Validators;
using LinkType = Dalnonix.Graph.Cms.Query.Abstractions.LinkType;

namespace Dalnonix.Graph.Cms.Query.Implementation;

internal class JoinQuery<TJoined> : IJoinQuery<TJoined>
    where TJoined : class
{
    /// <summary>
    /// Builders returned by Fields share this instance, so changes made through either builder land
    /// in one expression.
    /// </summary>
    private readonly JoinQueryExpression _expression;
    private readonly IFieldMapping _fieldMapping;

    public JoinQuery(JoinQueryExpression expression, IFieldMapping fieldMapping)
    {
        _expression = expression;
        _fieldMapping = fieldMapping;
    }

    public IJoinQuery<TJoined> Where(Expression<Func<TJoined, bool>> predicate)
    {
        ArgumentNullException.ThrowIfNull(predicate);

        // Only the predicate body is visited, and the visitor is given TJoined so that member
        // accesses resolve against the mapping for that type.
        Expression translatedExpression = new GraphQLExpressionVisitor(_fieldMapping, typeof(TJoined)).Visit(predicate.Body);

        // Any other result, including null, means the visitor did not turn the predicate into
        // criteria. An exception is thrown and nothing is added.
        if (translatedExpression is not GraphQLCriteriaExpression graphQlCriteriaExpression)
            throw new InvalidOperationException("LINQ expression translation failed. Expected GraphQLCriteriaExpression but got " +
                (translatedExpression?.GetType().Name ?? "null"));

        // Perform semantic validation of the referenced fields
        WhereClauseValidator.ValidateAllFields(graphQlCriteriaExpression.Criteria, typeof(TJoined), _fieldMapping);

        // This runs only after translation and field validation have both succeeded. Each Where
        // call appends one expression.
        _expression.Expressions.Add(
            ExpressionHelper.ConvertLinqExpressionToGraphQlExpression(graphQlCriteriaExpression.Criteria));
        return this;
    }

    public IJoinQuery<TJoined> Limit(int limit)
    {
        // The new limit is checked against the current skip before it is stored.
        Validate.Pagination
            .LimitIsValidValue(limit)
            .LimitAndSkipWithinRange(limit, _expression.Skip);

        _expression.Limit = limit;
        return this;
    }

    public IJoinQuery<TJoined> Skip(int skip)
    {
        // The new skip is checked together with the current limit before it is stored.
        Validate.Pagination
            .SkipIsValidValue(skip)
            .LimitAndSkipWithinRange(_expression.Limit, skip);

        _expression.Skip = skip;
        return this;
    }

    public IJoinQuery<TJoined> OrderBy<TKey>(Expression<Func<TJoined, TKey>> selector, OrderDirection direction = OrderDirection.Ascending)
    {
        ArgumentNullException.ThrowIfNull(selector);

        // Two names come back: the mapped name that goes into the request, and a name used only
        // for the single-field check.
        string mappedFieldName = GetMappedFieldName(selector, out string validationFieldName);

        // Both names are expanded from the same selector body, so nested member paths appear both
        // in the stored ordering and in the validation.
        mappedFieldName = ExpressionHelper.ExpandComplexFieldName(mappedFieldName, selector.Body);

        // Validate that we're ordering by a single field
        WhereClauseValidator.ValidateSingleFieldForOrderBy(ExpressionHelper.ExpandComplexFieldName(validationFieldName, selector.Body),
            typeof(TJoined), _fieldMapping);

        _expression.OrderBy.Add(new Request.Criteria.OrderByCriteria(mappedFieldName, direction));

        return this;
    }

    public IJoinQuery<TProjection> Fields<TProjection>(params Expression<Func<TProjection, object>>[] selectors)
        where TProjection : class
    {
        ArgumentNullException.ThrowIfNull(selectors);

        foreach (Expression<Func<TProjection, object>> selector in selectors)
        {
            // Only a plain member access, or one wrapped in a conversion, is accepted. The
            // conversion arm covers bodies that the compiler wraps in a conversion to object, such
            // as boxed value-type members.
            string mappedFieldName = selector.Body switch
            {
                MemberExpression memberExpression => _fieldMapping.GetFieldName(typeof(TProjection), memberExpression),

                // Handle unary expressions like cat => cat.Title where Title is a string
                // The expression is: Convert(cat.Title, Object) -> cat.Title
                UnaryExpression
                {
                    Operand: MemberExpression convertedMemberExpression
                } =>
                    _fieldMapping.GetFieldName(typeof(TProjection), convertedMemberExpression),

                _ => throw new ArgumentException("Expression must be a member access", nameof(selectors))
            };

            // Each mapped name is expanded with the selector body before it is added as a field.
            mappedFieldName = ExpressionHelper.ExpandComplexFieldName(mappedFieldName, selector.Body);

            _expression.Fields.Add(new FieldExpression(mappedFieldName));
        }

        // The returned builder is typed to TProjection, so later lookups use that type, but it
        // writes into the same expression as this builder.
        return new JoinQuery<TProjection>(_expression, _fieldMapping);
    }

    public IJoinQuery<TJoined> LinkType(LinkType linkType)
    {
        if (linkType.IsEmpty)
            throw new ArgumentException("LinkType must not be empty. Use LinkType.Default or provide a valid link type value.", nameof(linkType));

        _expression.LinkType = linkType;
        return this;
    }

    /// <summary>
    /// Gives internal code the same expression instance that all builder calls have written into.
    /// </summary>
    internal JoinQueryExpression GetExpression() => _expression;

    /// <summary>
    /// Gets the mapped field name from a lambda selector, handling both member expressions and computed fields.
    /// </summary>
    /// <typeparam name="TProperty">The property type being selected.</typeparam>
    /// <param name="selector">The lambda expression selector.</param>
    /// <param name="validationFieldName">Output parameter containing the field name for validation purposes.</param>
    /// <returns>The mapped field name suitable for the Graph API request.</returns>
    private string GetMappedFieldName<TProperty>(Expression<Func<TJoined, TProperty>> selector, out string validationFieldName)
    {
        // Check if this is a computed field expression (e.g., x => x.Content["Alteration"])
        string? computedFieldPath = ComputedFieldPathBuilder.TryGetComputedFieldPath(selector.Body);
        // When a computed path is found, the registration check runs first, so an unregistered
        // path throws before any mapping lookup.
        if (computedFieldPath != null)
        {
            GraphQLExpressionVisitor.ThrowIfUnregisteredComputedField(computedFieldPath, typeof(TJoined), _fieldMapping);
            validationFieldName = computedFieldPath!;
            // The request gets the mapped computed name, while validation gets the raw path.
            return _fieldMapping.GetComputedFieldName(typeof(TJoined), computedFieldPath!);
        }

        // Handle regular member expressions
        validationFieldName = selector.Body switch
        {
            MemberExpression memberExpression => _fieldMapping.GetFieldName(typeof(TJoined), memberExpression),

            // Handle unary expressions like x => (object)x.Title where the selector is Func<TJoined, TProperty>
            UnaryExpression
            {
                Operand: MemberExpression convertedMemberExpression
            } =>
                _fieldMapping.GetFieldName(typeof(TJoined), convertedMemberExpression),

            _ => throw new ArgumentException("Expression must be a member access", nameof(selector))
        };

        return validationFieldName;
    }
}
