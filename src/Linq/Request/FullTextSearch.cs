/*
 * Holds a full-text search term with its operator, boost and highlight tag so it can appear as a
 * boolean condition inside a LINQ predicate, while its values stay internal to the library.
 */
using System;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions;

namespace Dalnonix.Graph.Cms.Query.Linq.Request
{
    /// <summary>
    /// Represents a full-text search query
    /// </summary>
    public class FullTextSearch
    {
        public FullTextSearch(string query, SearchOperator searchOperator = SearchOperator.Match, int boost = 0, string highlightTag = null)
        {
            Query = query;
            SearchOperator = searchOperator;
            Boost = boost;
            HighlightTag = highlightTag;
        }

        internal string Query { get; }
        internal SearchOperator SearchOperator { get; }
        internal int Boost { get; }
        internal string HighlightTag { get; }

        /// <summary>
        /// The bool conversion and the == and != overloads let a predicate compile whether the
        /// search stands alone or is compared with true; running any of them directly throws.
        /// </summary>
        public static implicit operator bool(FullTextSearch search)
        {
            throw new NotSupportedException("This operator is only for use in LINQ expressions");
        }

        public static bool operator ==(FullTextSearch field, bool value)
        {
            throw new NotSupportedException("This operator is only for use in LINQ expressions");
        }

        public static bool operator !=(FullTextSearch field, bool value)
        {
            throw new NotSupportedException("This operator is only for use in LINQ expressions");
        }

        public override bool Equals(object obj)
        {
            throw new NotSupportedException("This method is only for use in LINQ expressions");
        }

        public override int GetHashCode()
        {
            // Combines all four values, so equal settings give equal hash codes even though Equals
            // throws.
            return HashCode.Combine(Query, SearchOperator, Boost, HighlightTag);
        }
    }
}
