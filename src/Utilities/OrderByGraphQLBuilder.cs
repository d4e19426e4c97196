/*
 * Turns an ordered list of sort criteria into the body of a GraphQL orderBy object. Build walks
 * the criteria once and turns each into either a flat segment (a field, _ranking, _minimumScore or
 * _semanticWeight with its value) or a nested group for a dotted path. A set of seen paths rejects
 * any name used both as a leaf and as a parent. Reserved fields keep only their latest occurrence,
 * which moves to the end. The segments are then rendered in order, with BuildNestedSegment
 * expanding nested groups into braces, and joined with commas.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Dalnonix.Graph.Cms.Query.Implementation;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;

namespace Dalnonix.Graph.Cms.Query.Utilities;

/// <summary>
/// Shared utility for building GraphQL orderBy clauses from OrderByCriteria.
/// Used by query visitors such as WhereClauseVisitor.
/// </summary>
internal static class OrderByGraphQLBuilder
{
	/// <summary>
	/// A segment holds either a flat FieldName/Value pair or, when IsNested is set, a ParentPath
	/// with its child fields. The other half stays null.
	/// </summary>
	private class OrderBySegment
	{
		public string FieldName { get; set; }
		public string Value { get; set; }
		public bool IsNested { get; set; }
		public string ParentPath { get; set; }
		public List<(string FieldName, string Value)> NestedFields { get; set; }
	}

	/// <summary>
	/// Builds the orderBy object from orderBy criteria.
	/// </summary>
	/// <param name="orderByCriteria">The list of orderBy criteria.</param>
	/// <returns>The orderBy object content (without braces).</returns>
	internal static string Build(List<OrderByCriteria> orderByCriteria)
	{
		var segments = new List<OrderBySegment>();
		// Records every field path and reserved name already used. It drives both the
		// leaf-versus-parent conflict checks and the replacement of repeated reserved fields.
		var seenFieldPaths = new HashSet<string>();

		for (int i = 0; i < orderByCriteria.Count; i++)
		{
			var criteria = orderByCriteria[i];
			string fieldName = criteria.FieldName;

			// Handle ranking mode - add extra _ranking segment
			if (criteria.RankingMode.HasValue)
			{
				string rankingValue = ConvertRankingModeToGraphQL(criteria.RankingMode.Value);

				if (fieldName == "_ranking")
				{
					// HashSet.Add returns false on a repeat. The earlier _ranking segment is then
					// removed and the new one appended, so the last ranking criterion wins.
					if (!seenFieldPaths.Add("_ranking"))
					{
						RemoveReservedFieldSegment(segments, "_ranking");
					}

					// Just _ranking field itself
					segments.Add(new OrderBySegment { FieldName = "_ranking", Value = rankingValue });
				}
				else
				{
					// Regular field with ranking mode - add the field first, then _ranking
					if (!fieldName.Contains('.'))
					{
						// Top-level field
						if (seenFieldPaths.Any(p => p.StartsWith(fieldName + ".", StringComparison.Ordinal)))
						{
							// Example: once "seo.title" has been seen, ordering by "seo" throws,
							// because seo would be both a leaf and an object.
							throw new InvalidOperationException(
								$"Cannot order by '{fieldName}' as both a simple field and a parent path. " +
								$"Field '{fieldName}' conflicts with nested field(s) already specified.");
						}
						seenFieldPaths.Add(fieldName);
						// A field that carries a ranking mode is always sorted ascending;
						// criteria.Direction is not read on this path.
						segments.Add(new OrderBySegment { FieldName = fieldName, Value = "ASC" });
					}
					else
					{
						// Nested field
						string[] parts = fieldName.Split('.');
						// Example: "a.b.c" gives the parent path "a.b" and the child field "c".
						string parentPath = string.Join(".", parts.Take(parts.Length - 1));
						string childField = parts[parts.Length - 1];

						// Check for conflicts
						var parentComponents = parts.Take(parts.Length - 1);
						string currentPath = "";
						// Every prefix of the parent path is checked, so for "a.b.c" neither "a"
						// nor "a.b" may already be a leaf field.
						foreach (var comp in parentComponents)
						{
							currentPath = string.IsNullOrEmpty(currentPath) ? comp : currentPath + "." + comp;
							if (seenFieldPaths.Contains(currentPath))
							{
								throw new InvalidOperationException(
									$"Cannot order by '{fieldName}' because '{currentPath}' is already used as a simple field. " +
									$"A field cannot be both a leaf value and a parent object.");
							}
						}

						seenFieldPaths.Add(fieldName);

						// Check if last segment is a nested group with same parent
						if (segments.Count > 0 &&
							segments[segments.Count - 1].IsNested &&
							segments[segments.Count - 1].ParentPath == parentPath)
						{
							// Only the immediately preceding segment is merged into. So "a.x" then
							// "a.y" yield one group, a: { x: ASC, y: ASC }, while "a.x", "b",
							// "a.y" yield two separate "a" groups.
							segments[segments.Count - 1].NestedFields.Add((childField, "ASC"));
						}
						else
						{
							// Create new nested group
							segments.Add(new OrderBySegment
							{
								ParentPath = parentPath,
								IsNested = true,
								NestedFields = new List<(string, string)> { (childField, "ASC") }
							});
						}
					}

					// Add _ranking field as a top-level field
					if (!seenFieldPaths.Add("_ranking"))
					{
						RemoveReservedFieldSegment(segments, "_ranking");
					}

					// _ranking is appended right after the field it was requested with, unless a
					// later ranking criterion replaces it.
					segments.Add(new OrderBySegment { FieldName = "_ranking", Value = rankingValue });
				}
			}
			// Handle special ranking parameters
			else if (criteria.MinimumScore.HasValue)
			{
				if (!seenFieldPaths.Add("_minimumScore"))
				{
					RemoveReservedFieldSegment(segments, "_minimumScore");
				}

				// The score and weight go through FormatFloat, e.g. a minimum score of 0.5 renders
				// as "_minimumScore: 0.5".
				segments.Add(new OrderBySegment { FieldName = "_minimumScore", Value = FormatFloat(criteria.MinimumScore.Value) });
			}
			else if (criteria.SemanticWeight.HasValue)
			{
				if (!seenFieldPaths.Add("_semanticWeight"))
				{
					RemoveReservedFieldSegment(segments, "_semanticWeight");
				}

				segments.Add(new OrderBySegment { FieldName = "_semanticWeight", Value = FormatFloat(criteria.SemanticWeight.Value) });
			}
			else
			{
				// Regular field
				string direction = criteria.Direction == OrderDirection.Ascending || criteria.Direction == null ? "ASC" : "DESC";

				if (!fieldName.Contains('.'))
				{
					// Top-level field
					if (seenFieldPaths.Any(p => p.StartsWith(fieldName + ".", StringComparison.Ordinal)))
					{
						throw new InvalidOperationException(
							$"Cannot order by '{fieldName}' as both a simple field and a parent path. " +
							$"Field '{fieldName}' conflicts with nested field(s) already specified.");
					}
					seenFieldPaths.Add(fieldName);
					segments.Add(new OrderBySegment { FieldName = fieldName, Value = direction });
				}
				else
				{
					// Nested field
					string[] parts = fieldName.Split('.');
					string parentPath = string.Join(".", parts.Take(parts.Length - 1));
					string childField = parts[parts.Length - 1];

					// Check for conflicts with parent
					if (seenFieldPaths.Any(p => p.StartsWith(fieldName + ".", StringComparison.Ordinal)))
					{
						throw new InvalidOperationException(
							$"Cannot order by '{fieldName}' as both a simple field and a parent path. " +
							$"Field '{fieldName}' conflicts with nested field(s) already specified.");
					}
					var parentComponents = parts.Take(parts.Length - 1);
					string currentPath = "";
					foreach (var comp in parentComponents)
					{
						currentPath = string.IsNullOrEmpty(currentPath) ? comp : currentPath + "." + comp;
						if (seenFieldPaths.Contains(currentPath))
						{
							throw new InvalidOperationException(
								$"Cannot order by '{fieldName}' because '{currentPath}' is already used as a simple field. " +
								$"A field cannot be both a leaf value and a parent object.");
						}
					}

					seenFieldPaths.Add(fieldName);

					// Check if last segment is a nested group with same parent
					if (segments.Count > 0 &&
						segments[segments.Count - 1].IsNested &&
						segments[segments.Count - 1].ParentPath == parentPath)
					{
						// Merge into existing segment
						segments[segments.Count - 1].NestedFields.Add((childField, direction));
					}
					else
					{
						// Create new nested group
						segments.Add(new OrderBySegment
						{
							ParentPath = parentPath,
							IsNested = true,
							NestedFields = new List<(string, string)> { (childField, direction) }
						});
					}
				}
			}
		}

		// Build the final GraphQL string
		var graphqlSegments = new List<string>();

		// Segments are emitted in list order, so the sort keys keep the order in which the
		// criteria were given, except for reserved fields that were moved to the end.
		foreach (var segment in segments)
		{
			if (segment.IsNested)
			{
				graphqlSegments.Add(BuildNestedSegment(segment.ParentPath, segment.NestedFields));
			}
			else
			{
				graphqlSegments.Add($"{segment.FieldName}: {segment.Value}");
			}
		}

		return string.Join(", ", graphqlSegments);
	}

	/// <summary>
	/// Builds a nested GraphQL object from a parent path and child fields.
	/// Example: "facets", [("type", "ASC"), ("count", "DESC")] → "facets: { type: ASC, count: DESC }"
	/// </summary>
	private static string BuildNestedSegment(string parentPath, List<(string FieldName, string Value)> fields)
	{
		string[] pathComponents = parentPath.Split('.');
		string fieldsContent = string.Join(", ", fields.Select(f => $"{f.FieldName}: {f.Value}"));

		// Build nested structure from inside out
		// For "personalizedContent.variants" with fields "type" and "count":
		// Start: "type: ASC, count: DESC"
		// Step 1: "variants: { type: ASC, count: DESC }"
		// Step 2: "personalizedContent: { variants: { type: ASC, count: DESC } }"
		for (int i = pathComponents.Length - 1; i >= 0; i--)
		{
			// The doubled braces in the interpolated string produce literal braces, and each pass
			// wraps the content in one more level, from the innermost path component outward.
			fieldsContent = $"{pathComponents[i]}: {{ {fieldsContent} }}";
		}

		return fieldsContent;
	}

	/// <summary>
	/// Converts RankingMode enum to GraphQL string representation.
	/// </summary>
	private static string ConvertRankingModeToGraphQL(RankingMode mode)
	{
		// An unmapped RankingMode value throws ArgumentOutOfRangeException, which ends the whole
		// Build call.
		return mode switch
		{
			RankingMode.Relevance => "RELEVANCE",
			RankingMode.Semantic => "SEMANTIC",
			RankingMode.BoostOnly => "BOOST_ONLY",
			RankingMode.Doc => "DOC",
			_ => throw new ArgumentOutOfRangeException(nameof(mode), mode, "Unknown ranking mode")
		};
	}

	/// <summary>
	/// Formats a float value with consistent decimal places.
	/// Uses "0.0###" format which supports up to 4 decimal places while trimming trailing zeros.
	/// </summary>
	private static string FormatFloat(float value)
	{
		// Examples: 0.25f gives "0.25"; 2f gives "2.0", which is trimmed to "2"; 0.123456f is
		// rounded to "0.1235".
		string formatted = value.ToString("0.0###", CultureInfo.InvariantCulture);

		// Remove trailing ".0" to normalize whole numbers
		if (formatted.EndsWith(".0", StringComparison.Ordinal))
		{
			formatted = formatted[..^2];
		}

		return formatted;
	}

	private static void RemoveReservedFieldSegment(List<OrderBySegment> segments, string reservedFieldName)
	{
		// Searches from the end and removes only the most recent match. Nested segments have a
		// null FieldName and never match.
		for (int i = segments.Count - 1; i >= 0; i--)
		{
			if (segments[i].FieldName == reservedFieldName)
			{
				segments.RemoveAt(i);
				break;
			}
		}
	}
}
