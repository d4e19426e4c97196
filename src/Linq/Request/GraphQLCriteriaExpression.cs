/*
 * Carries a ready-made IGraphQlCriteria inside an expression tree as a bool-typed extension node,
 * so a prebuilt filter fragment can be combined with other conditions.
 */
using System;
using System.Linq.Expressions;
using Dalnonix.Graph.Cms.Query.Abstractions;

namespace Dalnonix.Graph.Cms.Query.Linq.Request
{
    /// <summary>
    /// Represents an already-built fragment of GraphQL filter (IGraphQlCriteria output)
    /// that can be composed with other expressions.
    /// </summary>
    internal sealed class GraphQLCriteriaExpression : Expression
    {
        public GraphQLCriteriaExpression(IGraphQlCriteria criteria)
        {
            Criteria = criteria;
        }

        public IGraphQlCriteria Criteria { get; }

        public override ExpressionType NodeType => ExpressionType.Extension;

        public override Type Type => typeof(bool);

        /// <summary>
        /// Returns the filter text itself, so printing or inspecting the tree shows the fragment's
        /// filter rather than a node name.
        /// </summary>
        public override string ToString()
            => Criteria.ToGraphQlFilter();
    }
}
