/*
 * Gathers autocomplete field requests into a single block with an optional source type. The block
 * is what gets visited, and its criteria is built from Fields as they stand when read.
 */
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;
using System;
using System.Collections.Generic;

namespace Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions;

internal class AutocompleteBlockExpression : IQueryExpression
{
    public Type? SourceType { get; set; }

    public List<AutocompleteExpression> Fields { get; } = [];

    public IGraphQlCriteria Criteria => new AutocompleteBlockCriteria(Fields);

    public void Accept(IQueryExpressionVisitor visitor) => visitor.VisitAutocomplete(this);
}
