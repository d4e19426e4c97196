/*
 * Wraps a FullTextSearch as a custom extension node, copying its query, operator, boost and
 * highlight tag into a FullTextCriteria once, at construction.
 */
using System;
using System.Linq.Expressions;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;

namespace Dalnonix.Graph.Cms.Query.Linq.Request
{
    /// <summary>
    /// Represents an expression that can be used to query a full text search index
    /// </summary>
    internal class FullTextSearchExpression : Expression
    {
        public FullTextCriteria Criteria { get; }

        public override ExpressionType NodeType => ExpressionType.Extension;

        /// <summary>
        /// Typing the node as bool lets it sit in a predicate wherever a condition is expected.
        /// </summary>
        public override Type Type => typeof(bool);

        #region Constructors

        public FullTextSearchExpression(FullTextSearch search)
        {
            Criteria = new FullTextCriteria(search.Query, search.SearchOperator, search.Boost, search.HighlightTag, null);
        }

        #endregion
    }
}
