/*
 * Holds one ordering entry for a query: a field with a direction, a field with a ranking mode, or
 * one of three reserved entries (_ranking, _minimumScore, _semanticWeight) that carries a ranking
 * mode or a float. The public field-name constructors reject reserved names. Reserved entries
 * therefore come only from the ranking-mode-only constructor and the two static factories. Each
 * constructor sets exactly one of the four optional settings and leaves the rest null, so a reader
 * can tell the kind of entry by which getter is non-null. ToGraphQlFilter always throws, so
 * rendering has to read FieldName and these getters instead.
 */
using Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions;

namespace Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;

/// <summary>
/// Defines ordering criteria for sorting query results.
/// </summary>
internal class OrderByCriteria
{
    /// <summary>
    /// All four are nullable so the one setting an instance was built with is the only non-null
    /// value.
    /// </summary>
    private readonly OrderDirection? _direction;
    private readonly RankingMode? _rankingMode;
    private readonly float? _minimumScore;
    private readonly float? _semanticWeight;

    /// <summary>
    /// Gets the name of the field used for ordering.
    /// </summary>
    public string FieldName { get; }

    /// <summary>
    /// Gets the direction of ordering (ascending or descending).
    /// </summary>
    public OrderDirection? Direction => _direction;

    /// <summary>
    /// Gets the ranking mode used for ordering.
    /// </summary>
    public RankingMode? RankingMode => _rankingMode;

    /// <summary>
    /// Gets the minimum score used for ordering.
    /// </summary>
    public float? MinimumScore => _minimumScore;

    /// <summary>
    /// Gets the semantic weight used for ordering.
    /// </summary>
    public float? SemanticWeight => _semanticWeight;

    /// <summary>
    /// Initializes a new instance of the <see cref="OrderByCriteria"/> class with the specified field name and direction.
    /// </summary>
    /// <param name="fieldName">The field name to order by.</param>
    /// <param name="direction">The direction to order by.</param>
    public OrderByCriteria(string fieldName, OrderDirection direction)
    {
        // Validation runs before any assignment, so a reserved name never ends up paired with a
        // direction.
        ValidateFieldName(fieldName);
        FieldName = fieldName;
        _direction = direction;
        // The remaining settings stay null, marking this as a plain direction ordering.
        _rankingMode = default;
        _minimumScore = default;
        _semanticWeight = default;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="OrderByCriteria"/> class with the specified field name and ranking mode.
    /// </summary>
    /// <param name="fieldName">The field name to order by.</param>
    /// <param name="rankingMode">The ranking mode to order by.</param>
    public OrderByCriteria(string fieldName, RankingMode rankingMode)
    {
        // Same reserved-name check as the direction constructor, so a field ranking mode cannot
        // target _ranking, _minimumScore or _semanticWeight.
        ValidateFieldName(fieldName);
        FieldName = fieldName;
        _direction = default;
        // Only the ranking mode is set, and Direction stays null.
        _rankingMode = rankingMode;
        _minimumScore = default;
        _semanticWeight = default;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="OrderByCriteria"/> class with reserved ranking field and ranking mode.
    /// </summary>
    /// <param name="rankingMode">The ranking mode to order by.</param>
    public OrderByCriteria(RankingMode rankingMode)
    {
        // Skips validation on purpose, since this constructor is the only route to an entry named
        // _ranking.
        FieldName = "_ranking";
        _direction = default;
        _rankingMode = rankingMode;
        _minimumScore = default;
        _semanticWeight = default;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="OrderByCriteria"/> class with reserved minimum score field.
    /// </summary>
    /// <param name="minimumScore">The minimum score value to order by.</param>
    /// <returns>An <see cref="OrderByCriteria"/> instance configured with the reserved minimum score field.</returns>
    public static OrderByCriteria ForMinimumScore(float minimumScore)
    {
        // For example, ForMinimumScore(0.5f) yields FieldName _minimumScore, MinimumScore 0.5, and
        // null for Direction, RankingMode and SemanticWeight.
        return new OrderByCriteria("_minimumScore", minimumScore);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="OrderByCriteria"/> class with reserved semantic weight field.
    /// </summary>
    /// <param name="semanticWeight">The semantic weight value to order by.</param>
    /// <returns>An <see cref="OrderByCriteria"/> instance configured with the reserved semantic weight field.</returns>
    public static OrderByCriteria ForSemanticWeight(float semanticWeight)
    {
        // Same pattern as ForMinimumScore, but only SemanticWeight is set.
        return new OrderByCriteria("_semanticWeight", semanticWeight);
    }

    /// <summary>
    /// Private, so only the two factories can call it, and the reserved name decides which float
    /// field receives the value.
    /// </summary>
    private OrderByCriteria(string reservedFieldName, float value)
    {
        FieldName = reservedFieldName;
        _direction = default;
        _rankingMode = default;

        // An ordinal match on the exact name, so a differently cased name falls through to the
        // exception.
        if (reservedFieldName == "_minimumScore")
        {
            _minimumScore = value;
            _semanticWeight = default;
            return;
        }

        // The second recognised name puts the value in _semanticWeight instead.
        if (reservedFieldName == "_semanticWeight")
        {
            _minimumScore = default;
            _semanticWeight = value;
            return;
        }

        // Any name other than the two recognised ones throws here. The factories never pass one.
        throw new ArgumentException(
            $"Invalid reserved field name: {reservedFieldName}",
            nameof(reservedFieldName));
    }

    /// <summary>
    /// Shared by both public field-name constructors, and it throws before FieldName is assigned.
    /// </summary>
    private static void ValidateFieldName(string fieldName)
    {
        // Reserved field names used by SearchAndRankingOptions are not valid
        // to be used directly with OrderByCriteria and should be specified in the
        // ranking request instead.
        if (fieldName == "_ranking" ||
            fieldName == "_minimumScore" ||
            fieldName == "_semanticWeight")
        {
            throw new InvalidOrderByFieldException(fieldName);
        }
    }

    /// <summary>
    /// Returns a GraphQL filter representation of the criteria.
    /// </summary>
    /// <returns>A string that represents the GraphQL filter.</returns>
    public string ToGraphQlFilter()
    {
        // Always throws, so an OrderByCriteria must never be rendered through this method.
        throw new NotImplementedException("Order-by GraphQL generation is handled by OrderByGraphQLBuilder.Build(...).");
    }
}
