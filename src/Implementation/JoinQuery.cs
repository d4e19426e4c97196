/*
 * Builds a joined sub-query from string field names by writing each call into one
 * JoinQueryExpression supplied at construction. Every method changes that expression in place and
 * returns the same instance, so chained calls add up in call order. Each input is checked before
 * anything is stored, so a rejected call leaves the expression unchanged.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions;
using Dalnonix.Graph.Cms.Query.Linq.Request;
using Dalnonix.Graph.Cms.Query.Utilities.Validators;
using System.Collections;
using LinkType = Dalnonix.Graph.Cms.Query.Abstractions.LinkType;

namespace Dalnonix.Graph.Cms.Query.Implementation;

internal sealed class JoinQuery : IJoinQuery
{
    /// <summary>
    /// The caller that constructed this builder holds the same instance, so it sees every change
    /// without a separate build step.
    /// </summary>
    private readonly JoinQueryExpression _expression;

    public JoinQuery(JoinQueryExpression expression)
    {
        _expression = expression;
    }

    /// <summary>
    /// Unlike the operator overload, this overload does not null-check value, so a null value goes
    /// into the equality filter as it is.
    /// </summary>
    public IJoinQuery Where(string fieldName, object value)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(fieldName);

        _expression.Expressions.Add(new EqualityFilterExpression(fieldName, value));

        return this;
    }

    public IJoinQuery Where(string fieldName, ComparisonOperator comparisonOperator, object value)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(fieldName);
        // Null is rejected for every operator, including Equals, before the switch runs.
        ArgumentNullException.ThrowIfNull(value);

        // The arms are tried from top to bottom, so each guarded arm, such as value is string,
        // must come before the unguarded arm that throws for the same operator. For example,
        // Contains with the value 5 skips the string arm and reaches the Contains throw arm.
        // Equals and the four range operators take any non-null value, and In leaves its check to
        // ToInValues.
        IQueryExpression expression = comparisonOperator switch
        {
            ComparisonOperator.Contains when value is string stringValue => new ContainsFilterExpression(fieldName, stringValue),
            ComparisonOperator.Like when value is string stringValue => new LikeFilterExpression(fieldName, stringValue),
            ComparisonOperator.StartsWith when value is string stringValue => new StartsWithFilterExpression(fieldName, stringValue),
            ComparisonOperator.EndsWith when value is string stringValue => new EndsWithFilterExpression(fieldName, stringValue),
            ComparisonOperator.Match when value is string stringValue => new MatchFilterExpression(fieldName, stringValue),
            ComparisonOperator.Match => throw new ArgumentException("Value must be a string when using Match.", nameof(value)),
            ComparisonOperator.Equals => new EqualityFilterExpression(fieldName, value),
            ComparisonOperator.Contains => throw new ArgumentException($"Value must be a string when using {comparisonOperator}.", nameof(value)),
            ComparisonOperator.Like => throw new ArgumentException($"Value must be a string when using {comparisonOperator}.", nameof(value)),
            ComparisonOperator.StartsWith => throw new ArgumentException($"Value must be a string when using {comparisonOperator}.", nameof(value)),
            ComparisonOperator.EndsWith => throw new ArgumentException($"Value must be a string when using {comparisonOperator}.", nameof(value)),
            ComparisonOperator.Exists when value is bool existsValue => new ExistFilterExpression(fieldName, existsValue),
            ComparisonOperator.Exists => throw new ArgumentException("Value must be a boolean when using Exists.", nameof(value)),
            ComparisonOperator.In => new InFilterExpression(fieldName, ToInValues(value)),
            ComparisonOperator.Decay when value is DecayOptions decayOptions => new DecayFilterExpression(fieldName, decayOptions.Origin,
                decayOptions.Scale, decayOptions.Rate),
            ComparisonOperator.Decay => throw new ArgumentException("Value must be DecayOptions when using Decay.", nameof(value)),
            ComparisonOperator.Factor when value is FactorOptions factorOptions => new FactorFilterExpression(fieldName, factorOptions.Value,
                factorOptions.Modifier),
            ComparisonOperator.Factor => throw new ArgumentException("Value must be FactorOptions when using Factor.", nameof(value)),
            ComparisonOperator.GreaterThan or ComparisonOperator.GreaterThanOrEqual or ComparisonOperator.LessThan or ComparisonOperator.LessThanOrEqual =>
                new ComparisonFilterExpression(fieldName, comparisonOperator, value),
            _ => throw new ArgumentOutOfRangeException(nameof(comparisonOperator), comparisonOperator, null)
        };

        _expression.Expressions.Add(expression);

        return this;
    }

    public IJoinQuery Limit(int limit)
    {
        // The new limit is checked against the skip that is already set, and it is stored only
        // after both checks pass.
        Validate.Pagination
            .LimitIsValidValue(limit)
            .LimitAndSkipWithinRange(limit, _expression.Skip);

        _expression.Limit = limit;
        return this;
    }

    public IJoinQuery Skip(int skip)
    {
        // The new skip is checked together with the current limit before it replaces the old
        // value.
        Validate.Pagination
            .SkipIsValidValue(skip)
            .LimitAndSkipWithinRange(_expression.Limit, skip);

        _expression.Skip = skip;
        return this;
    }

    public IJoinQuery OrderBy(string fieldName, OrderDirection direction = OrderDirection.Ascending)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(fieldName);

        // Each call appends, so repeated calls add secondary sort keys in call order and do not
        // replace the first key.
        _expression.OrderBy.Add(new Request.Criteria.OrderByCriteria(fieldName, direction));
        return this;
    }

    public IJoinQuery Fields(params string[] fieldNames)
    {
        // Only the array is null-checked. The names themselves are added without checks, and an
        // empty array adds nothing.
        ArgumentNullException.ThrowIfNull(fieldNames);

        foreach (string fieldName in fieldNames)
        {
            _expression.Fields.Add(new FieldExpression(fieldName));
        }

        return this;
    }

    public IJoinQuery LinkType(LinkType linkType)
    {
        if (linkType.IsEmpty)
            throw new ArgumentException("LinkType must not be empty. Use LinkType.Default or provide a valid link type value.", nameof(linkType));

        // A later call replaces any link type set earlier.
        _expression.LinkType = linkType;
        return this;
    }

    /// <summary>
    /// A string is refused first because it is itself IEnumerable and would otherwise be split into
    /// characters. For example, new[] { 1, 2 } becomes an object array of two boxed ints, while
    /// "ab" throws.
    /// </summary>
    private static object[] ToInValues(object value)
    {
        if (value is string)
            throw new ArgumentException("Value must be a collection when using In, not a string.", nameof(value));

        return value is not IEnumerable enumerable
            ? throw new ArgumentException("Value must be an IEnumerable when using In.", nameof(value))
            : enumerable.Cast<object>().ToArray();
    }
}
