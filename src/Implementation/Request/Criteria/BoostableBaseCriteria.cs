/*
 * Abstract base record for criteria that can render a boosted filter. Each subclass passes an
 * operator name, field and value to the inherited ToGraphQlFilterInternal for the plain form, and
 * to WithBoost for the boosted form. WithBoost builds the same plain string and splices a boost
 * entry into it, so the two forms differ only by that entry. BoostedCriteria reaches the boosted
 * form through the IBoostableGraphQlCriteria interface.
 */
using Dalnonix.Graph.Cms.Query.Abstractions;

namespace Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria
{
    /// <summary>
    /// Base class for all boost-capable criteria.
    /// Extends BaseCriteria with a focused boosting mechanism via WithBoost.
    /// Serves as the foundation for: EqualsCriteria, ContainsCriteria, EndsWithCriteria, ExistCriteria.
    /// </summary>
    internal abstract record BoostableBaseCriteria : BaseCriteria, IBoostableGraphQlCriteria
    {
        /// <summary>
        /// Generates the GraphQL filter expression without boost information.
        /// This method must be implemented by all derived classes to return the base filter format.
        /// For example: "fieldName: { eq: value }" for EqualsCriteria.
        /// </summary>
        public abstract override string ToGraphQlFilter();

        /// <summary>
        /// Generates the GraphQL filter expression with boost information.
        /// This method must be implemented by all derived classes to include boost information in the filter format.
        /// For example: "fieldName: { eq: value, boost: X }" for EqualsCriteria.
        /// </summary>
        /// <param name="boost">The boost value to apply.</param>
        /// <returns>A formatted GraphQL filter expression with boost.</returns>
        public abstract string ToGraphQlFilterWithBoost(int boost);

        /// <summary>
        /// Protected constructor for derived classes.
        /// </summary>
        protected BoostableBaseCriteria() { }

        /// <summary>
        /// Protected copy constructor for derived classes.
        /// </summary>
        /// <param name="original">The criteria instance to copy values from.</param>
        protected BoostableBaseCriteria(BoostableBaseCriteria original) : base(original) { }

        /// <summary>
        /// Adds a boost to a base criteria by wrapping @field/value.
        /// Handles inserting the boost after other GraphQL operators like eq, contains, and exists.
        /// 
        /// For example, the boosting would be {fieldName: {eq: "value", boost: 2}}
        /// 
        /// </summary>
        protected string WithBoost(string comparison, string field, object value, int boost)
    {
        // Get the base filter string from the derived class
        string baseFilter = ToGraphQlFilterInternal(comparison, field, value);

        // An empty plain filter is passed through unchanged, so a criterion that renders nothing
        // never turns into a lone boost entry.
        if (string.IsNullOrEmpty(baseFilter))
        {
            return baseFilter;
        }

        // Find the first "}" outside a quoted value, which should be the end of the innermost braces
        var firstBraceIndex = IndexOfFirstUnquotedBrace(baseFilter);
        // The first closing brace closes whichever object was opened last, so the boost sits
        // beside the operator inside it; with no brace at all, the filter comes back without a
        // boost.
        if (firstBraceIndex == -1)
        {
            // If no braces found, return the original filter (shouldn't happen with proper implementation)
            return baseFilter;
        }

        // Insert the boost before the closing brace
        // Example: "{eq: \"value\"}" becomes "{eq: \"value\", boost: 2}"
        var filterWithBoost = baseFilter.Insert(firstBraceIndex, $", boost: {boost}");

        // Insert keeps every character from the brace onward, so the closing braces of any
        // enclosing objects still follow the boost; for a boost of 3, text ending in "eq: 1}" ends
        // in "eq: 1, boost: 3}".
        return filterWithBoost;
    }

        internal static int IndexOfFirstUnquotedBrace(string text)
        {
            var inString = false;
            for (var i = 0; i < text.Length; i++)
            {
                var c = text[i];
                if (inString)
                {
                    if (c == '\\') i++;
                    else if (c == '"') inString = false;
                }
                else if (c == '"') inString = true;
                else if (c == '}') return i;
            }
            return -1;
        }
}
} 
