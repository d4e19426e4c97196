/*
 * Groups several query expressions into one mutable list that itself acts as a single expression.
 * Items keep insertion order, and duplicates are allowed because the list never checks for them. A
 * visitor reaches the whole group at once through VisitQueryCollection, which receives the
 * collection itself rather than each member in turn.
 */
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Dalnonix.Graph.Cms.Query.Implementation
{
    internal class QueryExpressionCollection : IQueryExpression, ICollection<QueryExpression>
    {
        private readonly List<QueryExpression> _expressions = [];

        /// <summary>
        /// Reading this always throws NotSupportedException, so the group can be handled only
        /// through Accept and the visitor, never turned into criteria directly.
        /// </summary>
        public IGraphQlCriteria Criteria => throw new NotSupportedException();

        public int Count => _expressions.Count;

        public bool IsReadOnly => false;

        public void Accept(IQueryExpressionVisitor visitor) => visitor.VisitQueryCollection(this);

        public void Add(QueryExpression item) => _expressions.Add(item);

        public void Clear() => _expressions.Clear();

        public bool Contains(QueryExpression item) => _expressions.Contains(item);

        public void CopyTo(QueryExpression[] array, int arrayIndex) => _expressions.CopyTo(array, arrayIndex);

        public IEnumerator<QueryExpression> GetEnumerator() => _expressions.GetEnumerator();

        public bool Remove(QueryExpression item) => _expressions.Remove(item);

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
