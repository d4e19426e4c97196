/*
 * Wraps another filter so that its criteria are sent with synonym slots attached. The inner filter
 * is converted first, and the result is handed to SynonymCriteria with the chosen slots.
 */
using System;
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions;

namespace Dalnonix.Graph.Cms.Query.Filtering;

/// <summary>
///     Represents a synonym filter that wraps another filter and enables synonym expansion.
/// </summary>
/// <remarks>
///     This filter allows applying synonym slot assignments to field filters.
///     Synonym slots (_0_0 and _0_1 in Dalnonix Graph) enable comparison between documents with and without synonym expansion.
/// </remarks>
internal sealed class SynonymFilter : GraphFilter
{
    /// <summary>
    /// Never empty, because the constructor substitutes both slots when none are given.
    /// </summary>
    private readonly SynonymSlot[] _slots;

    public SynonymFilter(GraphFilter innerFilter, params SynonymSlot[] slots)
    {
        ArgumentNullException.ThrowIfNull(innerFilter);

        InnerFilter = innerFilter;
        // A call with no slot arguments makes params an empty array, and the filter then uses
        // SynonymSlot.One and SynonymSlot.Two. Passing SynonymSlot.Two alone keeps just that slot.
        _slots = slots.Length > 0 ? slots : [SynonymSlot.One, SynonymSlot.Two];
    }

    /// <summary>
    ///     Gets the inner filter that this synonym filter wraps.
    /// </summary>
    internal GraphFilter InnerFilter { get; }

    /// <summary>
    ///     Converts this filter into a <see cref="SynonymCriteria" />.
    /// </summary>
    /// <returns>A <see cref="SynonymCriteria" /> instance.</returns>
    internal override IGraphQlCriteria ToCriteria()
    {
        return new SynonymCriteria(InnerFilter.ToCriteria(), _slots);
    }
}
