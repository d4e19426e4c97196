/*
 * Describes autocomplete on one field, holding the typed text and an optional limit, and it can be
 * reached only through the block that contains it.
 */
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;
using System;

namespace Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions;

internal record AutocompleteExpression(string FieldName, string Value, int? Limit = null) : IQueryExpression
{
    /// <summary>
    /// Computed once at construction, so "seo.title" becomes ["seo", "title"], while a name without
    /// dots gives a one-element array.
    /// </summary>
    public string[] FieldNameParts { get; } = FieldName.Split('.');

    public IGraphQlCriteria Criteria =>
        new AutocompleteCriteria(FieldName, Value, Limit);

    /// <summary>
    /// Always throws, because the containing AutocompleteBlockExpression is visited in its place.
    /// </summary>
    public void Accept(IQueryExpressionVisitor visitor) =>
        throw new NotSupportedException("AutocompleteExpression should not be visited directly. It is handled by AutocompleteBlockExpression.");
}
