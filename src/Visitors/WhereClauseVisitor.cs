/*
 * Renders filter expressions into a buffer and then wraps them, together with the request's
 * settings, into the parenthesized argument list of a GraphQL query. Full-text and field search
 * expressions append their criteria's filter text as they are visited. Query, collection, field
 * and autocomplete expressions are refused. GetQuery must be called after visiting: it passes the
 * accumulated filter text to BuildWhere, which reads locales, variations, paging, sort order,
 * pinned results and tracking from the QueryExpression given to the constructor and adds each
 * present argument in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Implementation;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions;
using Dalnonix.Graph.Cms.Query.Utilities;

namespace Dalnonix.Graph.Cms.Query.Visitors;

/// <summary>
/// A visitor that produces GraphQL queries for the where clause.
/// </summary>
internal class WhereClauseVisitor : GraphQLQueryVisitor
{
	private readonly QueryExpression _queryExpression;

	public WhereClauseVisitor(QueryExpression? queryExpression = null)
	{
		// A null argument is replaced by a new QueryExpression, so the field is never null after
		// construction.
		_queryExpression = (queryExpression ?? new());
	}

	public override void VisitFullText(FullTextSearchExpression expression)
	{
		// Only the filter text is appended here. BuildWhere later reads the search phrase again,
		// from the expression list, for the tracking argument.
		Output.Append(expression.Criteria.ToGraphQlFilter());
	}

	public override void VisitQueryCollection(QueryExpressionCollection expressionCollection)
	{
		// These overrides throw with messages that name the WHERE context, instead of the base
		// message that names the visitor type.
		throw new NotSupportedException("Query collection expressions are not valid in WHERE clause context.");
	}

	public override void VisitQuery(QueryExpression expression)
	{
		throw new NotSupportedException("Query expressions are not valid in WHERE clause context.");
	}

	public override void VisitField(FieldExpression expression)
	{
		throw new NotSupportedException("Field expressions are not valid in WHERE clause context.");
	}

	public override void VisitAutocomplete(AutocompleteBlockExpression expression)
	{
		throw new NotSupportedException("Autocomplete expressions are not valid in WHERE clause context.");
	}

	/// <summary>
	/// Visits a field search (_fulltext) expression in the WHERE clause.
	/// Renders the expression's criteria as a filter.
	/// </summary>
	public override void VisitFieldSearch(FieldSearchExpression expression)
	{
		Output.Append(expression.Criteria.ToGraphQlFilter());
	}

	/// <summary>
	/// Returns the accumulated GraphQL where clause.
	/// </summary>
	/// <returns>The full GraphQL where clause string, including query transformations like sorting, paging, locales, etc.</returns>
	public override string GetQuery()
	{
		// Output holds only the bare filter text. BuildWhere adds the "where: {...}" wrapper and
		// every other argument.
		return BuildWhere(Output.ToString());
	}

	/// <summary>
	/// Builds the complete where clause with query transformations (sorting, paging, locales, etc.).
	/// </summary>
	/// <param name="output">The generated filter criteria output.</param>
	/// <returns>The complete where clause with transformations.</returns>
	private string BuildWhere(string output)
	{
		if (_queryExpression == null)
		{
			return output;
		}

		List<string> arguments = [];

		// An empty filter adds no where argument at all, rather than an empty "where: {}".
		if (output.Length > 0)
		{
			arguments.Add("where: {" + output + "}");
		}

		if (_queryExpression.Locales.Count > 0)
		{
			// A single locale is written bare, e.g. "locale: en". Two or more become a list such
			// as "locale: [en, sv]". Locale values are cast to string and emitted unquoted.
			if (_queryExpression.Locales.Count == 1)
			{
				arguments.Add($"locale: {_queryExpression.Locales[0]}");
			}
			else
			{
				// For multi-locale queries, use GraphQL array syntax: locale: [ar, tr]
				var localeArray = string.Join(", ", _queryExpression.Locales.Select(l => (string)l));
				arguments.Add($"locale: [{localeArray}]");
			}
		}

		// Add variation argument
		if (_queryExpression.Variations != null)
		{
			List<string> variationParts = [];

			// Any enum value outside the three mapped scopes stops query building with
			// InvalidOperationException.
			var include = _queryExpression.Variations.Include switch
			{
				VariationScope.All => "ALL",
				VariationScope.Some => "SOME",
				VariationScope.None => "NONE",
				_ => throw new InvalidOperationException($"Unsupported VariationScope: {_queryExpression.Variations.Include}")
			};

			variationParts.Add("include: " + include);

			// When include is Some: add value and includeOriginal only when value has items
			if (_queryExpression.Variations.Include == VariationScope.Some && _queryExpression.Variations.Value.Count > 0)
			{
				var valueList = string.Join(", ", _queryExpression.Variations.Value.Select(v => "\"" + FormatHelper.EscapeGraphQLString(v) + "\""));
				variationParts.Add("value: [" + valueList + "]");
				variationParts.Add("includeOriginal: " + (_queryExpression.Variations.IncludeOriginal ? "true" : "false"));
			}

			arguments.Add("variation: { " + string.Join(", ", variationParts) + " }");
		}

		// Add limit argument
		if (_queryExpression.Limit.HasValue)
		{
			// Limit, skip and cursor are each added on their own whenever present. Limit and skip
			// are written as plain numbers.
			arguments.Add($"limit: {_queryExpression.Limit}");
		}

		// Add skip argument for offset-based pagination
		if (_queryExpression.Skip.HasValue)
		{
			arguments.Add($"skip: {_queryExpression.Skip}");
		}

		// Add cursor argument for cursor-based pagination
		if (!string.IsNullOrEmpty(_queryExpression.Cursor))
		{
			// The cursor is escaped and quoted as a string literal. A null or empty cursor is
			// treated as absent.
			arguments.Add($"cursor: \"{FormatHelper.EscapeGraphQLString(_queryExpression.Cursor)}\"");
		}

		// Add orderBy argument
		if (_queryExpression.OrderBy.Count > 0)
		{
			var orderBy = BuildOrderByObject(_queryExpression.OrderBy);
			// The builder returns the object body without braces, so the braces are added here.
			arguments.Add("orderBy: { " + orderBy + " }");
		}

		// Add pinned filter argument
		if (_queryExpression.Pinned != null)
		{
			// The pinned text comes from its own filter formatter and is inserted without further
			// escaping or wrapping.
			arguments.Add("pinned: " + _queryExpression.Pinned.ToGraphQlFilter());
		}

		// Add tracking argument (for search analytics)
		if (_queryExpression.Tracking is { } tracking)
		{
			// Find any search query from FullTextSearchExpression or FieldSearchExpression in the expressions
			string? trackingSearchQuery = null;

			// First check for FullTextSearchExpression, then for FieldSearchExpression
			FullTextSearchExpression? fullTextExpression = _queryExpression.Expressions.OfType<FullTextSearchExpression>().FirstOrDefault();
			// The phrase comes from the first full-text expression. Failing that, it comes from
			// the first field search expression, and failing both, from the request-level
			// SearchQuery.
			if (fullTextExpression != null)
			{
				trackingSearchQuery = fullTextExpression.Query;
			}
			else
			{
				FieldSearchExpression? fieldSearchExpression = _queryExpression.Expressions.OfType<FieldSearchExpression>().FirstOrDefault();
				if (fieldSearchExpression != null)
				{
					trackingSearchQuery = fieldSearchExpression.Query;
				}
				else if (!string.IsNullOrEmpty(_queryExpression.SearchQuery))
				{
					// Fall back to _queryExpression.SearchQuery if no FullTextSearchExpression or FieldSearchExpression found
					trackingSearchQuery = _queryExpression.SearchQuery;
				}
			}

			// Without a phrase the tracking argument is dropped entirely, even when a Source is
			// set, because phrase is the one part always written.
			if (!string.IsNullOrEmpty(trackingSearchQuery))
			{
				List<string> trackingParts =
				[
					"phrase: \"" + FormatHelper.EscapeGraphQLString(trackingSearchQuery) + "\""
				];
				if (!string.IsNullOrEmpty(tracking.Source))
				{
					trackingParts.Add("source: \"" + FormatHelper.EscapeGraphQLString(tracking.Source) + "\"");
				}

				arguments.Add("tracking: { " + string.Join(", ", trackingParts) + " }");
			}
		}

		// Check if there are any arguments to add
		if (arguments.Count > 0)
		{
			// Example: filter text "a: { eq: 1 }", one locale en and Limit 10 give: (where: {a: {
			// eq: 1 }}, locale: en, limit: 10).
			return "(" + string.Join(", ", arguments) + ")";
		}

		// No arguments; return the output unchanged
		return output;
	}

	/// <summary>
	/// Builds the orderBy object from orderBy criteria using the shared implementation.
	/// </summary>
	/// <param name="orderByCriteria">The list of orderBy criteria.</param>
	/// <returns>The orderBy object content.</returns>
	private static string BuildOrderByObject(List<OrderByCriteria> orderByCriteria)
	{
		return OrderByGraphQLBuilder.Build(orderByCriteria);
	}
}
