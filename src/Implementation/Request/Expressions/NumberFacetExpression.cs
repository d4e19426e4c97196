/*
 * Describes one numeric aggregation field, renders it as GraphQL argument text and supplies the
 * metadata needed to read the response. ToGraphQL emits the bare field name when no option is set.
 * Otherwise it emits the name followed by arguments in a fixed order: filters, limit, orderType,
 * orderBy, ranges. All values use the invariant culture, so 1.5 renders as 1.5 in every locale.
 */
using System.Globalization;

using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;

namespace Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions;

/// <summary>
/// Expression for a strongly-typed <c>number</c> GraphQL aggregation field.
/// Renders arguments in GraphQL syntax (unquoted keys, <c>[...]</c> for filters and ranges).
/// </summary>
internal class NumberFacetExpression<T> : IFacetExpression where T : struct
{
	/// <summary>
	/// Gets the name of the field.
	/// </summary>
	public string FieldName { get; }

	/// <summary>
	/// Gets the exact-match filter values.
	/// </summary>
	public IEnumerable<T>? Filters { get; }

	/// <summary>
	/// Gets the maximum number of buckets.
	/// </summary>
	public int? Limit { get; }

	/// <summary>
	/// Gets the routing type hint.
	/// </summary>
	public OrderType? OrderType { get; }

	/// <summary>
	/// Gets the sort direction.
	/// </summary>
	public OrderDirection? Direction { get; }

	/// <summary>
	/// Gets the manual range bins.
	/// </summary>
	public IEnumerable<RangeFacetInput<T>>? Ranges { get; }

	/// <summary>
	/// Initializes a new instance of the <see cref="NumberFacetExpression{T}"/> class.
	/// </summary>
	/// <param name="fieldName">The field name.</param>
	/// <param name="filters">The filter values.</param>
	/// <param name="limit">The maximum number of buckets.</param>
	/// <param name="orderType">The routing type hint.</param>
	/// <param name="direction">The sort direction.</param>
	/// <param name="ranges">The manual range bins.</param>
	public NumberFacetExpression(
		string fieldName,
		IEnumerable<T>? filters = null,
		int? limit = null,
		OrderType? orderType = null,
		OrderDirection? direction = null,
		IEnumerable<RangeFacetInput<T>>? ranges = null)
	{
		this.FieldName = fieldName;
		this.Filters = filters;
		this.Limit = limit;
		this.OrderType = orderType;
		this.Direction = direction;
		this.Ranges = ranges;
	}

	/// <summary>
	/// Converts to GraphQL aggregation string using unquoted keys and list syntax.
	/// </summary>
	/// <returns>The GraphQL aggregation string.</returns>
	public string ToGraphQL()
	{
		// A null Filters or Ranges sequence and an empty one both count as no option, while a
		// Limit of 0 still counts because only HasValue is tested.
		bool hasOptions =
			this.Filters?.Any() == true ||
			this.Limit.HasValue ||
			this.OrderType.HasValue ||
			this.Direction.HasValue ||
			this.Ranges?.Any() == true;

		if (!hasOptions)
		{
			return this.FieldName;
		}

		List<string> options = [];

		if (this.Filters?.Any() == true)
		{
			// Each filter value is escaped and then quoted as a string even though it is a number,
			// so filters 5 and 10 on price give price(filters: ["5", "10"]).
			var values = string.Join(", ", this.Filters.Select(f => $"\"{ExpressionHelper.EscapeGraphQLString(Convert.ToString(f, CultureInfo.InvariantCulture) ?? "")}\""));
			options.Add($"filters: [{values}]");
		}

		if (this.Limit.HasValue)
		{
			options.Add($"limit: {this.Limit.Value}");
		}

		if (this.OrderType.HasValue)
		{
			// The enum member name is written unquoted, as a GraphQL enum literal.
			options.Add($"orderType: {this.OrderType.Value}");
		}

		if (this.Direction.HasValue)
		{
			// Any direction other than Asc renders as DESC.
			var dir = this.Direction.Value == OrderDirection.Ascending ? "ASC" : "DESC";
			options.Add($"orderBy: {dir}");
		}

		if (this.Ranges?.Any() == true)
		{
			// An unbounded side is emitted explicitly as `null` to mean open/unbounded.
			var ranges = string.Join(", ", this.Ranges.Select(r =>
			{
				List<string> side = [];
				// A missing bound is written as the literal null, not left out. A range from 0 to
				// 100 and one with no lower bound up to 50 give ranges: [{ from: 0, to: 100 }, {
				// from: null, to: 50 }].
				if (!EqualityComparer<T?>.Default.Equals(r.From, null))
				{
					side.Add($"from: {Convert.ToString(r.From, CultureInfo.InvariantCulture)}");
				}
				else
				{
					side.Add("from: null");
				}

				if (!EqualityComparer<T?>.Default.Equals(r.To, null))
				{
					side.Add($"to: {Convert.ToString(r.To, CultureInfo.InvariantCulture)}");
				}
				else
				{
					side.Add("to: null");
				}

				return $"{{ {string.Join(", ", side)} }}";
			}));
			options.Add($"ranges: [{ranges}]");
		}

		// With only Limit 3 and Direction Desc set, the result is price(limit: 3, orderBy: DESC).
		return $"{this.FieldName}({string.Join(", ", options)})";
	}

	/// <summary>
	/// Gets the request metadata for aggregation response parsing.
	/// </summary>
	/// <returns>The facet request metadata.</returns>
	public FacetRequestMetadata GetRequestMetadata()
	{
		// Filter values are converted here without quoting or escaping. The flag passed as
		// HasFilter is true when at least one filter exists, and Selected is always
		// false here.
		var filters = this.Filters?.Select(f => Convert.ToString(f, CultureInfo.InvariantCulture) ?? string.Empty).ToArray() ?? [];
		var hasFilter = filters.Length != 0;

		return new FacetRequestMetadata(
			HasFilter: hasFilter,
			Selected: false,
			Filters: filters,
			Limit: this.Limit);
	}
}
