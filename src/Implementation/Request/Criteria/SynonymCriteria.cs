/*
 * Wraps another criteria and adds a synonyms argument to its rendered text. Both render methods
 * first check the innermost criteria, looking through boost and not wrappers, against the
 * supported kinds, and throw if it does not match. The inner criteria is then rendered, with a
 * boost when it accepts one. The slot list is spliced in as plain text just before the first
 * closing brace, so it relies on that brace closing the operator object.
 */
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions;

namespace Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;

/// <summary>
/// Internal criteria that wraps an inner criteria and inserts a GraphQL synonyms argument
/// into the rendered filter. This allows synonym expansion to be applied to any criteria
/// type that inherits from <see cref="BoostableBaseCriteria"/> without modifying each
/// criteria class individually.
/// </summary>
internal sealed record SynonymCriteria(IGraphQlCriteria Inner, SynonymSlot[] Slots) : IGraphQlCriteria, IBoostableGraphQlCriteria
{
    /// <inheritdoc/>
    public string ToGraphQlFilter()
    {
        // The check comes before rendering, so an unsupported inner criteria throws rather than
        // producing text.
        ValidateInner();
        var innerFilter = Inner.ToGraphQlFilter();
        return InsertSynonyms(innerFilter);
    }

    /// <inheritdoc/>
    public string ToGraphQlFilterWithBoost(int boost)
    {
        ValidateInner();
        // If Inner cannot take a boost, the boost value is dropped and the plain filter is used.
        var innerFilter = Inner is IBoostableGraphQlCriteria boostable
            ? boostable.ToGraphQlFilterWithBoost(boost)
            : Inner.ToGraphQlFilter();
        // Both paths share the same splice, so boosted and plain output get identical synonym
        // placement.
        return InsertSynonyms(innerFilter);
    }

    /// <summary>
    /// Determines whether the specified criteria type supports synonym expansion.
    /// </summary>
    /// <param name="criteria">The criteria type to check.</param>
    /// <returns><c>true</c> if the criteria supports synonym expansion; otherwise, <c>false</c>.</returns>
    /// <remarks>
    /// Only the following Content Graph operators are valid for <c>_synonyms</c>:
    /// contains, eq/notEq, in, like, startsWith, endsWith, match, and fulltext.
    /// Numeric range, date range, comparison (gt/gte/lt/lte), ends (suffix), equals
    /// (phrase match), and null checks are NOT valid and will throw at mapping time.
    /// </remarks>
    internal static bool IsSupportedCriteria(IGraphQlCriteria criteria) => criteria switch
    {
        BoostedCriteria boosted => IsSupportedCriteria(boosted.InnerCriteria),
        NotCriteria notCriteria => IsSupportedCriteria(notCriteria.Inner),
        ContainsCriteria => true,
        EqualsCriteria => true,
        NotEqualsCriteria => true,
        InCriteria => true,
        LikeCriteria => true,
        StartsWithCriteria => true,
        EndsWithCriteria => true,
        MatchCriteria => true,
        FullTextCriteria => true,
        FieldSearchCriteria fieldSearch => fieldSearch.SearchOperator is
            Request.Expressions.SearchOperator.Fuzzy or
            Request.Expressions.SearchOperator.Wildcard or
            Request.Expressions.SearchOperator.Match,
        _ => false
    };

    /// <summary>
    /// Validates that the Inner criteria supports synonym expansion and throws if not.
    /// </summary>
    private void ValidateInner()
    {
        // IsSupportedCriteria recurses through BoostedCriteria and NotCriteria. A negated
        // ContainsCriteria passes, while a RangeCriteria wrapped in a boost fails.
        if (!IsSupportedCriteria(Inner))
        {
            // The message names the leaf type, such as RangeCriteria, rather than the wrapper
            // around it.
            throw new InvalidOperationException(
                $"Synonym expansion is not supported with {GetLeafCriteriaName(Inner)}. " +
                $"Synonyms can only be applied to contains, eq, notEq, in, like, startsWith, endsWith, match, and fulltext operators.");
        }
    }

    /// <summary>
    /// Gets the name of the leaf (non-modifier) criteria for error messages.
    /// </summary>
    internal static string GetLeafCriteriaName(IGraphQlCriteria criteria) => criteria switch
    {
        BoostedCriteria boosted => GetLeafCriteriaName(boosted.InnerCriteria),
        NotCriteria notCriteria => GetLeafCriteriaName(notCriteria.Inner),
        _ => criteria.GetType().Name
    };

    /// <summary>
    /// Inserts the <c>synonyms: ["A", "B"]</c> argument into the rendered filter string
    /// before the first closing brace.
    /// </summary>
    private string InsertSynonyms(string filter)
    {
        // Each slot's ToString text is upper-cased and written without quotes, so a slot whose
        // text is One becomes ONE. Empty Slots gives synonyms: [].
        var slotNames = string.Join(", ", Slots.Select(s => s.ToString().ToUpperInvariant()));
        var synonymsArg = $", synonyms: [{slotNames}]";

        // Insert before the first closing "}" of the filter, outside any quoted value
        var braceIndex = BoostableBaseCriteria.IndexOfFirstUnquotedBrace(filter);
        // With no closing brace the filter comes back unchanged, and the synonyms are left out.
        if (braceIndex < 0) return filter;

        // Walk backwards past any whitespace before the closing brace
        var insertIndex = braceIndex;
        // The whitespace just before the brace is trimmed so the argument follows the last value.
        // For example, a: { b: 1 } becomes a: { b: 1, synonyms: [ONE]}.
        while (insertIndex > 0 && char.IsWhiteSpace(filter[insertIndex - 1]))
            insertIndex--;

        // Remove deletes that whitespace run, then Insert places the argument at the same index,
        // directly ahead of the brace.
        var result = filter.Remove(insertIndex, braceIndex - insertIndex);
        result = result.Insert(insertIndex, synonymsArg);
        return result;
    }
}
