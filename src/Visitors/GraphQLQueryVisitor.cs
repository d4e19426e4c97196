/*
 * Renders a structured query expression as the text of a GraphQL query and collects it in the
 * shared Output buffer. VisitQuery is the entry point. It names the operation, splits search from
 * filter expressions, has a WhereClauseVisitor render the combined condition, then writes the
 * projection block: items, cursor, total, facets, autocomplete and linked children. The per-filter
 * Visit methods append inline filter text when an expression tree is accepted by this visitor. The
 * field and facet helpers turn dotted paths into nested selection blocks, changing the indentation
 * level as they go. Call Clear before reusing an instance, because output accumulates across
 * visits.
 */
using System.Globalization;
using System.Linq;
using System.Text;
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Implementation;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions;

namespace Dalnonix.Graph.Cms.Query.Visitors;

/// <summary>
/// Stateful visitor whose only product is the text in Output. The indentation level set by the
/// Increase and Decrease calls must stay balanced within each block it writes.
/// </summary>
internal class GraphQLQueryVisitor : QueryExpressionVisitorBase
{

	/// <summary>
	/// Initializes a new instance of the <see cref="GraphQLQueryVisitor" /> class.
	/// </summary>
	public GraphQLQueryVisitor()
	{
	}

	/// <summary>
	/// Clears this instance.
	/// </summary>
	public void Clear()
	{
		// Resetting both the buffer and the indent lets one instance build another query from a
		// clean start.
		Output.Clear();
		IndentLevel = 0;
	}

	/// <summary>
	/// Gets the query.
	/// </summary>
	/// <returns>System.String.</returns>
	public virtual string GetQuery()
	{
		// Returns everything written since construction or the last Clear, so several VisitQuery
		// calls produce several concatenated operations.
		return Output.ToString();
	}

	/// <summary>
	/// Visits the query collection.
	/// </summary>
	/// <param name="expressionCollection">The expression collection.</param>
	public override void VisitQueryCollection(QueryExpressionCollection expressionCollection)
	{
		foreach (Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions.QueryExpression expression in expressionCollection)
		{
			// Each expression becomes its own "query" operation, appended to the same buffer in
			// collection order.
			VisitQuery(expression);
		}
	}

	/// <summary>
	/// Visits the query.
	/// </summary>
	/// <param name="expression">The expression.</param>
	/// <exception cref="NotSupportedException">Unsupported expression types: {string.Join(", ", unsupported)}</exception>
	public override void VisitQuery(Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions.QueryExpression expression)
	{

		// QueryName wins when present; otherwise the graph object name gets a "Query" suffix, so
		// "Article" becomes "ArticleQuery" before sanitizing.
		string operationName = SanitizeOperationName(!string.IsNullOrEmpty(expression.QueryName) ? expression.QueryName : expression.GraphObjectName + "Query");

		Output.AppendLine(CultureInfo.InvariantCulture, $"query {operationName} {{");
		IncreaseIndent();

		// Query opening
		WriteIndented(expression.GraphObjectName ?? "");

		// Build where clauses
		var whereVisitor = new WhereClauseVisitor(expression);

		// Check for unsupported expression types on the query
		var unsupported = expression.Expressions
			.Where(o => o is Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions.QueryExpression)
			.Select(o => o.GetType().Name)
			.ToList();

		// Nested query expressions cannot appear as conditions; any found are named in the
		// exception before anything past the object name is written.
		if (unsupported.Any())
			throw new NotSupportedException($"Unsupported expression types: {string.Join(", ", unsupported)}");

		// Prepare a working list of expressions so we can inject SearchQuery when necessary
		var workingExpressions = expression.Expressions.ToList();
		// A bare SearchQuery becomes a Match full-text search only when no explicit full-text or
		// field search exists, so explicit searches take precedence and the text is never searched
		// twice.
		if (!string.IsNullOrEmpty(expression.SearchQuery))
		{
			// If there is no full-text or field search already present, add a full-text search
			bool hasFts = workingExpressions.Any(e => e is Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions.FullTextSearchExpression || e is Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions.FieldSearchExpression);
			if (!hasFts)
			{
				// Use the Match operator for bare SearchQuery
				workingExpressions.Add(new Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions.FullTextSearchExpression(expression.SearchQuery, Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions.SearchOperator.Match, 0, null, null));
			}
		}

		// Search and non-search expressions are partitioned so that the searches can be OR'd
		// together while the filters stay AND'd.
		var searchExpressions = workingExpressions.Where(e => e is Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions.FullTextSearchExpression || e is Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions.FieldSearchExpression).ToList();
		var nonSearchExpressions = workingExpressions.Where(e => e is not Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions.FullTextSearchExpression && e is not Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions.FieldSearchExpression).ToList();

		// Auto-generate FullTextHighlight from FullTextSearchExpression.HighlightTag if not already set
		if (expression.FullTextHighlight == null)
		{
			// The first non-blank HighlightTag among the full-text searches is used; later tags
			// are ignored.
			var highlightTag = searchExpressions.OfType<Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions.FullTextSearchExpression>()
				.Select(fts => fts.HighlightTag)
				.FirstOrDefault(tag => !string.IsNullOrWhiteSpace(tag));

			if (!string.IsNullOrWhiteSpace(highlightTag))
			{
				// This assigns to the caller's expression, so the derived highlight stays on it
				// after this call and a second visit sees it as already set.
				expression.FullTextHighlight = new Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria.FullTextHighlightOptions(highlightTag);
			}
		}

		// If user defined an excerpt but no highlight, automatically apply simple highlight
		if (expression.FullTextHighlight == null && expression.ExcerptOptions is not null)
		{
			// With an excerpt requested and no highlight from either source, a default highlight
			// is created so the excerpt can be projected through it.
			expression.FullTextHighlight = new Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria.FullTextHighlightOptions();
		}

		// Result shape: two searches plus one filter give AND(OR(search1, search2), filter); a
		// single search is added without an OR wrapper.
		var combined = new List<IQueryExpression>();
		if (searchExpressions.Count > 0)
		{
			if (searchExpressions.Count == 1)
				combined.Add(searchExpressions[0]);
			else
				combined.Add(new Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions.OrExpression(searchExpressions));
		}

		combined.AddRange(nonSearchExpressions);

		// The AND wrapper collapses to its lone child when only one expression remains and writes
		// nothing when there are none (see VisitAnd).
		var combinedExpression = new Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions.AndExpression(combined);
		combinedExpression.Accept(whereVisitor);
		// The where visitor's text is written right after the graph object name, before the
		// selection block is opened.
		WriteIndented(whereVisitor.GetQuery());

		// Projection
		Output.AppendLine(" {");
		IncreaseIndent();
		// Explicit or raw fields get a multi-line items block; with neither, the compact default
		// projection in the else branch is used.
		if (expression.Fields.Count != 0 || expression.RawFields.Count != 0)
		{
			WriteIndented("items {");
			IncreaseIndent();

			if (expression.Fields.Count != 0)
			{
				// Add _id and _metadata when QueryRelated is used
				if (expression.Join != null)
				{
					WriteIndentedLine("_id");
					WriteIndentedLine("_metadata { key version locale }");
				}

				// When extracting an excerpt, filter out _fulltext from being added once from specific fields;
				// it should be added once at the end with all extract options as fulltext(...)
				var effectiveFields = expression.ExcerptOptions is not null
					? expression.Fields.Where(f => !f.Name.Equals("_fulltext", StringComparison.Ordinal))
					: expression.Fields;

				// Dotted field paths are merged into a tree first, so "a.b" and "a.c" share one "a
				// { }" block; highlights are matched per full path.
				var fieldHierarchy = BuildFieldHierarchy(effectiveFields);
				WriteFieldHierarchy(fieldHierarchy, expression.FieldHighlights);
			}
			else if (expression.RawFields.Count != 0)
			{
				// Add _id and _metadata when there are no specific fields, but raw fields are present
				WriteIndentedLine("_id _metadata { key version locale }");
			}

			// Add raw fields
			foreach (var raw in expression.RawFields)
			{
				// Skip raw fulltext artifacts when we are extracting excerpts; we'll add once at the end
				if (expression.ExcerptOptions is not null && IsRawFulltextField(raw))
					continue;

				WriteIndentedLine(raw);
			}

			// NOTE: Current workaround to handle multiple times defined _fulltext projections
			// It will not fix if you are defining multiple _fulltext() criteria manually inside fields.
			var hasRawFulltext = expression.ExcerptOptions == null && expression.RawFields.Any(IsRawFulltextField);
			// The highlight is written here only for raw-field-only projections; the
			// explicit-field case projects it in the excerpt branch below.
			if (expression.Fields.Count == 0 && expression.RawFields.Count != 0 && expression.FullTextHighlight != null && !hasRawFulltext)
				WriteIndentedLine(expression.FullTextHighlight.ToGraphQl());

			// _track is added only when tracking is on and the query actually searches (see
			// ShouldIncludeTrackField).
			if (ShouldIncludeTrackField(expression))
				WriteIndentedLine("_track");

			// If fields AND fulltext are requested separately, project the extract object for _fulltext
			if (expression.Fields.Count > 0 && expression.ExcerptOptions is not null && !hasRawFulltext)
			{
				// When user provided highlight markup (e.g., _styled), include it in the extract block
				if (expression.FullTextHighlight != null)
					WriteIndentedLine(expression.FullTextHighlight.ToGraphQl());
				else
					WriteIndentedLine("_fulltext");
			}
			else if (expression.Fields.Count == 0 && expression.ExcerptOptions is not null && expression.FullTextHighlight == null && !hasRawFulltext)
			{
				// If only fulltext/extract requested without a highlight method, still project the fulltext (extract) field at item level
				WriteIndentedLine("_fulltext");
			}

			// Add QueryRelated AFTER fields so it's inside items {}
			if (expression.Join != null)
			{
				// The link block is written last so that it sits inside items, after every field.
				WriteJoinBlock(expression.Join);
			}

			DecreaseIndent();
			WriteIndentedLine("}");
		}
		else
		{
			// Default projection includes _id and _metadata always.
			var fieldProjection = "_id _metadata { key version locale }";
			if (ShouldIncludeTrackField(expression))
				fieldProjection += " _track";
			// If highlight set, add fulltext with highlight; else if excerpt set but no highlight, add _fulltext for extract
			if (expression.FullTextHighlight != null)
				fieldProjection += " " + expression.FullTextHighlight.ToGraphQl();
			else if (expression.ExcerptOptions is not null)
				fieldProjection += " _fulltext";

			// Add join block
			if (expression.Join != null)
			{
				// A join needs nested lines, so the compact single-line form is used only when
				// there is no join.
				WriteIndentedLine("items {");
				IncreaseIndent();
				WriteIndentedLine(fieldProjection);
				WriteJoinBlock(expression.Join);
				DecreaseIndent();
				WriteIndentedLine("}");

			}
			else
			{
				WriteIndentedLine($"items {{ {fieldProjection} }}");
			}


		}

		if (expression.IncludeCursor)
		{
			WriteIndentedLine("cursor");
		}

		if (expression.IncludeTotal)
		{
			// all: true is always passed; there is no option here to request a different total.
			WriteIndentedLine("total(all: true)");
		}

		if (expression.Facets.Count > 0)
		{
			// Facets are grouped by their dotted paths into nested blocks; an empty result writes
			// no facets line at all.
			var facets = ProcessFacetPath(expression.Facets);
			if (!string.IsNullOrEmpty(facets))
			{
				WriteIndentedLine($"facets {{ {facets} }}");
			}
		}

		// Autocomplete renders through VisitAutocomplete as a single indented line of its
		// criteria's filter text.
		expression.Autocomplete?.Accept(this);

		DecreaseIndent();
		WriteIndented("}");

		DecreaseIndent();
		Output.AppendLine("}");
	}

	/// <summary>
	/// Produces a GraphQL-safe name: leading characters are dropped until a letter, underscore or
	/// digit appears, a leading digit gets an underscore prefix, and later invalid characters
	/// become underscores. Example: "9 lives!" becomes "_9_lives_", and "--x" becomes "x".
	/// </summary>
	private static string SanitizeOperationName(string rawName)
	{
		if (string.IsNullOrWhiteSpace(rawName))
			return "Query"; 
		var sb = new StringBuilder(rawName.Length);
		int i = 0;
		// The first loop stops as soon as one character has been accepted; the second loop
		// continues from that index.
		for (; i < rawName.Length && sb.Length == 0; i++)
		{
			char c = rawName[i];
			if (char.IsLetter(c) || c == '_')
				sb.Append(c);
			else if (char.IsDigit(c))
			{
				sb.Append('_'); 
				sb.Append(c);
			}
		}
		for (; i < rawName.Length; i++)
		{
			char c = rawName[i];
			if (char.IsLetterOrDigit(c) || c == '_')
				sb.Append(c);
			else
				sb.Append('_');
		}
		// Input with no letters, digits or underscores at all, such as "!!", ends empty and falls
		// back to "Query".
		return sb.Length == 0 ? "Query" : sb.ToString();
	}

	private static bool IsRawFulltextField(string rawField)
	{
		// Detect if the provided raw (non-classified) field is part of the fulltext system.
		// We only want to hide legacy raw fulltext artifacts when EXTRACT api is used.
		// This is purely string based because raw fields are unparsed.

		// Cases we treat as fulltext artifacts:
		// 1. _fulltext alone
		// 2. _fulltext(...) / _fulltext ( ... ) variations
		// All those artifacts get replaced by the new unified _fulltext(extract: ...) form.

		var trimmed = rawField.AsSpan().TrimStart();

		if (!trimmed.StartsWith("_fulltext".AsSpan(), StringComparison.Ordinal)) return false;

		// After prefix either end, or a parenthesis begin.
		var remainder = trimmed[("_fulltext".Length)..];
		// Examples: "_fulltext", "  _fulltext(extract: x)" and "_fulltext (x)" return true;
		// "_fulltextX" and "_fulltext " return false, because the first non-space character after
		// the prefix must be '('.
		var afterSpaces = remainder.TrimStart();
		return remainder.IsEmpty || (!afterSpaces.IsEmpty && afterSpaces[0] == '(');
	}

	/// <summary>
	/// Writes "_link(type: T) { Child&lt;where params&gt; { items {...} } }". The child's limit,
	/// skip and ordering go into a temporary query used only for building the where parameters, and
	/// child fields get no highlight options.
	/// </summary>
	private void WriteJoinBlock(JoinQueryExpression child)
	{
		// Build where clauses for the child query
		var childWhereVisitor = new WhereClauseVisitor(new Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions.QueryExpression
		{
			Limit = child.Limit,
			Skip = child.Skip,
			OrderBy = child.OrderBy,
			Expressions = child.Expressions
		});
		// The child's conditions are always AND'd; a single condition is written unwrapped and
		// none yields no filter text.
		var childExpression = new Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions.AndExpression(child.Expressions);
		childExpression.Accept(childWhereVisitor);

		var childParams = childWhereVisitor.GetQuery();

		WriteIndentedLine("_link(type: " + child.LinkType + ") {");
		IncreaseIndent();

		WriteIndentedLine(child.ChildGraphObjectName + childParams + " {");
		IncreaseIndent();

		if (child.Fields.Count > 0)
		{
			// Request fields for child query
			WriteIndentedLine("items {");
			IncreaseIndent();
			WriteIndentedLine("_id");
			WriteIndentedLine("_metadata { key version locale }");

			var childHierarchy = BuildFieldHierarchy(child.Fields);
			WriteFieldHierarchy(childHierarchy);
			DecreaseIndent();
			WriteIndentedLine("}");
		}
		else
		{
			// Request minimal fields for child query
			WriteIndentedLine("items { _id _metadata { key version locale } }");
		}

		DecreaseIndent();
		WriteIndentedLine("}");

		DecreaseIndent();
		WriteIndentedLine("}");
	}

	private static bool ShouldIncludeTrackField(Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions.QueryExpression expression)
	{
		// Requires Track plus some search: a SearchQuery, a full-text search or a field search.
		// Tracking alone, with only filters, adds nothing.
		return expression.Track && ((!string.IsNullOrEmpty(expression.SearchQuery) || expression.Expressions.OfType<Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions.FullTextSearchExpression>().Any()) ||
			expression.Expressions.OfType<Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions.FieldSearchExpression>().Any());
	}

	/// <inheritdoc />
	public override void VisitField(Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions.FieldExpression expression)
	{
		// Unlike the filter visits, this writes a whole indented line rather than appending
		// inline.
		WriteIndentedLine(expression.Criteria.ToGraphQlFilter());
	}

	/// <inheritdoc />
	public override void VisitAutocomplete(Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions.AutocompleteBlockExpression expression)
	{
		WriteIndentedLine(expression.Criteria.ToGraphQlFilter());
	}

	/// <inheritdoc />
	public override void VisitEquals(EqualityFilterExpression expression)
	{
		// A boost is applied only when it is greater than zero; zero or negative boosts render the
		// criteria unboosted.
		if (expression.Boost.HasValue && expression.Boost.Value > 0)
		{
			var boosted = new BoostedCriteria((IBoostableGraphQlCriteria)expression.Criteria, expression.Boost.Value);
			Output.Append(boosted.ToGraphQlFilter());
		}
		else
		{
			Output.Append(expression.Criteria.ToGraphQlFilter());
		}
	}

	/// <inheritdoc />
	public override void VisitMatch(MatchFilterExpression expression)
	{
		if (expression.Boost.HasValue && expression.Boost.Value > 0)
		{
			var boosted = new BoostedCriteria((IBoostableGraphQlCriteria)expression.Criteria, expression.Boost.Value);
			Output.Append(boosted.ToGraphQlFilter());
		}
		else
		{
			Output.Append(expression.Criteria.ToGraphQlFilter());
		}
	}

	/// <inheritdoc />
	public override void VisitComparison(ComparisonFilterExpression expression)
	{
		if (expression.Boost.HasValue && expression.Boost.Value > 0)
		{
			var boosted = new BoostedCriteria((IBoostableGraphQlCriteria)expression.Criteria, expression.Boost.Value);
			Output.Append(boosted.ToGraphQlFilter());
		}
		else
		{
			Output.Append(expression.Criteria.ToGraphQlFilter());
		}
	}

	/// <inheritdoc />
	public override void VisitContains(ContainsFilterExpression expression)
	{
		Output.Append(expression.Criteria.ToGraphQlFilter());
	}

	/// <inheritdoc />
	public override void VisitIn(InFilterExpression expression)
	{
		Output.Append(expression.Criteria.ToGraphQlFilter());
	}

	/// <inheritdoc />
	public override void VisitStartsWith(StartsWithFilterExpression expression)
	{
		Output.Append(expression.Criteria.ToGraphQlFilter());
	}

	/// <inheritdoc />
	public override void VisitEndsWith(EndsWithFilterExpression expression)
	{
		Output.Append(expression.Criteria.ToGraphQlFilter());
	}

	/// <inheritdoc />
	public override void VisitDecay(DecayFilterExpression expression)
	{
		Output.Append(expression.Criteria.ToGraphQlFilter());
	}

	/// <inheritdoc />
	public override void VisitFactor(FactorFilterExpression expression)
	{
		Output.Append(expression.Criteria.ToGraphQlFilter());
	}

	/// <inheritdoc />
	public override void VisitLike(LikeFilterExpression expression)
	{
		Output.Append(expression.Criteria.ToGraphQlFilter());
	}

	/// <inheritdoc />
	public override void VisitExist(ExistFilterExpression expression)
	{
		Output.Append(expression.Criteria.ToGraphQlFilter());
	}

	/// <inheritdoc />
	public override void VisitNot(NotFilterExpression filter)
	{
		// The inner expression is written inline between the braces, giving "not: { <inner> }".
		Output.Append("not: { ");
		filter.InnerExpression.Accept(this);
		Output.Append(" }");
	}



	/// <inheritdoc />
	public override void VisitAnd(AndExpression expression)
	{
		// An empty AND writes nothing, so the caller's surrounding text stays as it is.
		if (!expression.Expressions.Any()) return;

		// Only 1 clause resides in the AND, no need to render.
		if (expression.Expressions.Count.Equals(1))
		{
			expression.Expressions.First().Accept(this);
			return;
		}

		// Two clauses a and b render as "_and: [ { a } , { b }  ]", with a comma only between
		// items.
		Output.Append("_and: [ ");

		for (var index = 0; index < expression.Expressions.Count; index++)
		{
			var operand = expression.Expressions[index];
			Output.Append("{ ");
			operand.Accept(this);
			Output.Append(" } ");

			if (index + 1 != expression.Expressions.Count)
			{
				Output.Append(", ");
			}
		}

		Output.Append(" ]");
	}

	/// <inheritdoc />
	public override void VisitOr(OrExpression expression)
	{

		if (!expression.Expressions.Any())
			return;

		// A single clause is written unwrapped, exactly as for AND.
		if (expression.Expressions.Count() == 1)
		{
			expression.Expressions.First().Accept(this);
			return;
		}

		// Items are separated by spaces only, giving "_or: [{ a } { b }]"; GraphQL treats commas
		// as optional, so both forms are list syntax.
		Output.Append("_or: [");
		var list = expression.Expressions.ToList();
		for (var index = 0; index < list.Count; index++)
		{
			var operand = list[index];
			Output.Append("{ ");
			operand.Accept(this);
			Output.Append(" }");

			if (index + 1 != list.Count)
			{
				Output.Append(' ');
			}
		}
		Output.Append(']');
	}

	/// <inheritdoc />
	public override void VisitVerbatim(VerbatimExpression expression)
	{
		Output.Append(expression.Criteria.ToGraphQlFilter());
	}

	/// <inheritdoc />
	/// <exception cref="InvalidOperationException">FullTextSearchExpression should not be visited in this context</exception>
	public override void VisitFullText(FullTextSearchExpression expression)
	{
		// VisitQuery passes search expressions only to the WhereClauseVisitor, so any full-text
		// search accepted by this visitor throws.
		throw new InvalidOperationException("FullTextSearchExpression should not be visited in this context");
	}

	/// <summary>
	/// Processes the facet path.
	/// </summary>
	/// <param name="facets">The facets.</param>
	/// <param name="parentPath">The parent path.</param>
	/// <returns>A string of all facets joined.</returns>
	private string ProcessFacetPath(List<Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions.IFacetExpression> facets, string? parentPath = null)
	{
		// Facets are grouped by their first path segment relative to parentPath; an empty key
		// marks a leaf. Example: "a.b" and "c" give a leaf "c" and a group "a", which recurses
		// with parentPath "a".
		var groups = facets.GroupBy(f => GetParentPath(f.FieldName, parentPath));
		var builder = new StringBuilder();
		foreach (var group in groups)
		{
			if (string.IsNullOrEmpty(group.Key))
			{
				// Leaf level, just append facets

				foreach (var facet in group)
				{
					// The leaf text is cut from facet.ToGraphQL() at the position after the field
					// name's last dot, and each leaf asks for name and count.
					var lastDot = facet.FieldName.LastIndexOf('.');
					var facetGraphQl = facet.ToGraphQL();
					var leaf = lastDot >= 0
						? facetGraphQl[(lastDot + 1) ..]
						: facetGraphQl;

					builder.Append(CultureInfo.InvariantCulture, $"{leaf} {{ name count }} ");
				}

			}
			else
			{
				var nextPath = parentPath == null
					? group.Key
					: $"{parentPath}.{group.Key}";

				builder.Append(CultureInfo.InvariantCulture, $"{group.Key} {{");
				// Recursion extends the path, so the group "b" under "a" is resolved with
				// parentPath "a.b".
				builder.Append(ProcessFacetPath([.. group], nextPath));
				builder.Append(CultureInfo.InvariantCulture, $"}} ");
			}
		}

		return builder.ToString();
	}

	/// <summary>
	/// Gets the parent path.
	/// </summary>
	/// <param name="input">The input.</param>
	/// <param name="startingPath">The starting path.</param>
	/// <returns>A string.</returns>
	private static string GetParentPath(string input, string? startingPath = null)
	{
		// A null or empty field name counts as a leaf.
		if (string.IsNullOrEmpty(input)) return string.Empty;

		if (!string.IsNullOrEmpty(startingPath))
		{
			// The prefix is removed by an ordinal match, then one leading dot. Example: "a.b.c"
			// with startingPath "a" becomes "b.c" and returns "b"; "a.b" with "a" becomes "b" and
			// returns empty, meaning a leaf.
			input = input.StartsWith(startingPath, StringComparison.Ordinal) ? input[startingPath.Length..] : input;
			if (input.StartsWith('.')) input = input[1..];
		}

		var dotIndex = input.IndexOf('.');
		return dotIndex != -1 ? input[..dotIndex] : string.Empty;
	}

	/// <summary>
	/// Builds the field hierarchy.
	/// </summary>
	/// <param name="fields">The fields.</param>
	/// <returns>A Dictionary&lt;System.String, System.Object?&gt; with all fields as a GraphQL query.</returns>
	private Dictionary<string, object?> BuildFieldHierarchy(IEnumerable<Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions.FieldExpression> fields)
	{
		// Each key maps to null for a leaf or to a child dictionary for a nested block. Example:
		// "a.b", "a.c" and "d" give {a: {b, c}, d: null}.
		var root = new Dictionary<string, object?>();

		foreach (var field in fields)
		{
			// First, split the string
			// We do not parse the entire filter; simple split logic will work
			var parts = field.Criteria.ToGraphQlFilter().Split('.');
			var currentLevel = root;

			for (int i = 0; i < parts.Length; i++)
			{
				var part = parts[i];

				// If it's the last part, set its value to null unless there's an existing object
				if (i == parts.Length - 1)
				{
					// A leaf never overwrites an existing entry, so "a.b" followed by "a" keeps
					// a's children.
					if (!currentLevel.ContainsKey(part))
						currentLevel[part] = null;
				}
				else
				{
					if (!currentLevel.TryGetValue(part, out var existingPart))
					{
						currentLevel[part] = new Dictionary<string, object?>();
					}
					else
					{
						// If the existing part is null, replace it with a new dictionary
						if (existingPart == null)
							currentLevel[part] = new Dictionary<string, object?>();
					}

					// The value is always a dictionary at this point, because both branches above
					// guarantee it.
					currentLevel = (Dictionary<string, object?>)currentLevel[part]!;
				}
			}
		}

		return root;
	}

	/// <summary>
	/// Writes the field hierarchy.
	/// </summary>
	/// <param name="hierarchy">The hierarchy.</param>
	/// <param name="fieldHighlights">The field highlights.</param>
	/// <param name="parentPath">The parent path.</param>
	private void WriteFieldHierarchy(Dictionary<string, object?> hierarchy, Dictionary<string, Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria.FullTextHighlightOptions>? fieldHighlights = null, string? parentPath = null)
	{
		foreach (var kvp in hierarchy)
		{
			// currentPath rebuilds the full dotted path, for example "body.text", because
			// fieldHighlights is keyed by full paths, not by leaf names.
			var currentPath = string.IsNullOrEmpty(parentPath) ? kvp.Key : $"{parentPath}.{kvp.Key}";

			// Just a single value, no sub-values (leaf level)
			if (kvp.Value == null)
			{
				// Check if this leaf field has highlight options
				if (fieldHighlights != null && fieldHighlights.TryGetValue(currentPath, out var options))
				{
					// Highlight arguments are appended directly to the leaf name with no
					// separator.
					WriteIndentedLine($"{kvp.Key}{options.ToHighlightArgument()}");
				}
				else
				{
					WriteIndentedLine(kvp.Key);
				}
			}
			else
			{
				// This key has nested values
				WriteIndentedLine($"{kvp.Key} {{");
				IncreaseIndent();
				// Nested blocks carry the highlights and the extended path down, and the indent
				// returns to its old level after the closing brace.
				WriteFieldHierarchy((Dictionary<string, object?>)kvp.Value, fieldHighlights, currentPath); // Recursively process nested fields
				DecreaseIndent();
				WriteIndentedLine("}");
			}
		}
	}
}
