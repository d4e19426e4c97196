/*
 * Wraps a boostable criterion so that rendering it always produces the boosted form, with the
 * boost checked at render time rather than at construction.
 */
using System;
using Dalnonix.Graph.Cms.Query.Abstractions;

namespace Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;

/// <summary>
/// The router class for boosted filter operations in the criteria pattern.
/// </summary>
/// <param name="InnerCriteria">The inner criteria to be boosted, must implement IBoostableGraphQlCriteria.</param>
/// <param name="Boost">The boost value to apply to the inner criteria's GraphQL filter.</param>
internal sealed record BoostedCriteria(IBoostableGraphQlCriteria InnerCriteria, int Boost) : IGraphQlCriteria
{
    public string ToGraphQlFilter()
    {
        // Zero and negative boosts are rejected here, so no boost entry below 1 is ever emitted;
        // the record can still be built with such a value and only fails once it is rendered.
        if (Boost <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(Boost), Boost, "Boost value must be greater than 0");
        }

        return InnerCriteria.ToGraphQlFilterWithBoost(Boost);
    }
}
