/*
 * Accumulates a filter for content type T as an immutable chain. Each And or Or call parses a
 * lambda into a filter, combines it with the filter held so far, and returns a new builder that
 * carries the same client and field mapping. The field mapping and the source type given to the
 * parser decide how member names become field names and which pattern operations are allowed. The
 * builder converts implicitly to its combined filter, which is null until the first expression is
 * added.
 */
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Linq.Mapping;
using System.ComponentModel;
using System.Linq.Expressions;
using Dalnonix.Graph.Cms.Query.Filtering.FieldFilters;

namespace Dalnonix.Graph.Cms.Query.Filtering;

/// <summary>
/// FilterBuilder for constructing filters based on a type.
/// </summary>
public class FilterBuilder<T>
{
    /// <summary>
    /// Initializes a new instance of <see cref="FilterBuilder{T}"/> class.
    /// </summary>
    /// <param name="client"><see cref="IGraphContentClient"/></param>
    /// <exception cref="ArgumentNullException"></exception>
    [EditorBrowsable(EditorBrowsableState.Never)]
    [Obsolete("Use IGraphContentClient.BuildFilter<T>() extension method to ensure field mappings are applied.", false)]
    public FilterBuilder(IGraphContentClient client)
    {
        ArgumentNullException.ThrowIfNull(client);
        Client = client;
    }

    /// <summary>
    /// Gets <see cref="IGraphContentClient"/>
    /// </summary>
    public IGraphContentClient Client { get; }

    /// <summary>
    /// Mappings for match content type property name by configured property name or default convention.
    /// </summary>
    internal IFieldMapping? FieldMapping { get; init; }

    /// <summary>
    /// Null until the first And or Or; the first parsed expression becomes the filter as is, since
    /// there is nothing yet to combine it with.
    /// </summary>
    private GraphFilter? Filter { get; init; }

    /// <summary>
    /// Initializes a new instance of <see cref="FilterBuilder{T}"/> class.
    /// </summary>
    /// <param name="client"><see cref="IGraphContentClient"/></param>
    /// <param name="filter"><see cref="GraphFilter"/></param>
    /// <exception cref="ArgumentNullException"></exception>
    [EditorBrowsable(EditorBrowsableState.Never)]
    [Obsolete("Use IGraphContentClient.BuildFilter<T>() extension method to ensure field mappings are applied.", false)]
    public FilterBuilder(IGraphContentClient client, GraphFilter filter) : this(client) => Filter = filter;

    /// <summary>
    /// Build filter from the passed filter expression and merge with the existing filter using the OR operation.
    /// </summary>
    /// <param name="filterExpression">The filter expression to evaluate<see cref="Expression"/></param>
    /// <exception cref="ArgumentNullException">Thrown when filter expression is null.</exception>
    /// <returns>Returns a new FilterBuilder instance.</returns>
    public FilterBuilder<T> Or(Expression<Func<T, GraphFilter>> filterExpression)
    {
        ArgumentNullException.ThrowIfNull(filterExpression);

        // Or and And differ only in the combiner they pass on; both leave this builder unchanged
        // and return a new one.
        return CreateNew(filterExpression, (original, newFilter) => original | newFilter);
    }

    /// <summary>
    /// Build filter from the passed filter expression and merge with the existing filter using the AND operation.
    /// </summary>
    /// <param name="filterExpression">The filter expression to evaluate<see cref="Expression"/></param>
    /// <exception cref="ArgumentNullException">Thrown when filter expression is null.</exception>
    /// <returns>Returns a new FilterBuilder instance.</returns>
    public FilterBuilder<T> And(Expression<Func<T, GraphFilter>> filterExpression)
    {
        ArgumentNullException.ThrowIfNull(filterExpression);

        return CreateNew(filterExpression, (original, newFilter) => original & newFilter);
    }

    /// <summary>
    /// Build filter from the passed filter expression and merge with the existing filter using the AND operation.
    /// </summary>
    /// <param name="filterExpression">The filter expression to evaluate<see cref="Expression"/></param>
    /// <typeparam name="TSource">Type of the resulting filter builder.</typeparam>
    /// <typeparam name="TOther">Type the filter expression is evaluated against.</typeparam>
    /// <exception cref="ArgumentNullException">Thrown when filter expression is null.</exception>
    /// <returns>Returns a new FilterBuilder instance.</returns>
    public FilterBuilder<TSource> And<TSource, TOther>(Expression<Func<TOther, GraphFilter>> filterExpression)
    {
        ArgumentNullException.ThrowIfNull(filterExpression);

        return CreateNew<TSource, TOther>(filterExpression, (original, newFilter) => original & newFilter);
    }

    private FilterBuilder<T> CreateNew(
        Expression<Func<T, GraphFilter>> filterExpression,
        Func<GraphFilter, GraphFilter, GraphFilter> combiner) =>
        CreateNew<T, T>(filterExpression, combiner);

    /// <summary>
    /// Uses a fresh parser per call, and the combiner receives the existing filter first, so
    /// starting empty, And(f1) then Or(f2) yields f1 | f2, built left to right. The new builder is
    /// created through the constructor that does not set FieldMapping, so the mapping is copied
    /// explicitly in the initializer.
    /// </summary>
    private FilterBuilder<TSource> CreateNew<TSource, TOther>(
        Expression<Func<TOther, GraphFilter>> filterExpression,
        Func<GraphFilter, GraphFilter, GraphFilter> combiner)
    {
        var parser = new FilterExpressionParser(FieldMapping, typeof(TOther));
        var newFilter = parser.GetFilter(filterExpression);

        if (Filter != null)
        {
            newFilter = combiner(Filter, newFilter);
        }

        return new FilterBuilder<TSource>(Client, newFilter) { FieldMapping = FieldMapping };
    }

    public bool HasFilter => Filter != null;

    /// <summary>
    /// A null builder and a builder without expressions both convert to null, so callers must
    /// handle a missing filter.
    /// </summary>
    public static implicit operator GraphFilter?(FilterBuilder<T>? filterBuilder) => filterBuilder?.Filter;
}
