/*
 * Extension entry points that turn a typed or name-based query into a joined query, and then
 * narrow which parent fields the joined result carries. Each JoinWith overload checks that the
 * receiver is the library's own concrete query class and passes the optional configure callback to
 * that class's internal join method. Fields must be called on the object JoinWith returned,
 * because it casts back to the joined query type before it records any parent fields. A receiver
 * of any other implementation fails with InvalidOperationException rather than being ignored.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using EPiServer.Core;
using Dalnonix.Graph.Cms.Query.ContentTypes;
using Dalnonix.Graph.Cms.Query.Implementation;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions;

namespace Dalnonix.Graph.Cms.Query.Abstractions;
using Query = Dalnonix.Graph.Cms.Query.Implementation.Query;

/// <summary>
/// Provides the <see cref="JoinWith{TParent,TJoined}(IContentQuery{TParent},System.Action{IJoinQuery{TJoined}}?)"/> extension method that
/// is only available on queries produced by <c>IGraphContentClient</c>, along with the
/// <see cref="Fields{TParent,TJoined}(IGetAsync{Dalnonix.Graph.Cms.Query.ContentTypes.JoinedContent{TParent,TJoined}},System.Linq.Expressions.Expression{System.Func{TParent,object}}[])"/> extension used to select specific fields
/// from the parent object when executing a joined query.
/// </summary>
public static class JoinQueryExtensions
{
    /// <summary>
    /// Creates a join with content of the joined type, returning a <see cref="IGetAsync{TResult}"/>.
    /// </summary>
    /// <typeparam name="TParent">The type of parent content.</typeparam>
    /// <param name="query">The root content query.</param>
    /// <param name="configure">An optional action to configure the join query.</param>
    /// <returns>An <see cref="IGetAsync{TResult}"/> containing the joined content.</returns>
    public static IGetAsync<JoinedContent<TParent, TJoined>> JoinWith<TParent, TJoined>(
        this IContentQuery<TParent> query,
        Action<IJoinQuery<TJoined>>? configure = default)
        where TParent : class, IContentData
        where TJoined : class, IContentData
    {
        // The interface alone cannot perform a join; only the concrete ContentQuery<TParent>
        // exposes JoinWithInternal, so the receiver is narrowed with a type pattern.
        if (query is not ContentQuery<TParent> contentQuery)
        {
            // The runtime type name goes into the message so the caller can see which
            // implementation reached this method.
            throw new InvalidOperationException(
                $"JoinWith is only supported on queries created by IGraphContentClient. Received type: {query.GetType().Name}");
        }

        // configure may be null and is passed through as is; JoinWithInternal decides what the
        // join looks like without it.
        return contentQuery.JoinWithInternal<TJoined>(configure);
    }

    /// <summary>
    /// Creates a join with content of the joined type, returning a <see cref="IGetAsync{TResult}"/>.
    /// </summary>
    /// <typeparam name="TParent">The type of parent content.</typeparam>
    /// <param name="query">The root content query.</param>
    /// <param name="configure">An optional action to configure the join query.</param>
    /// <returns>An <see cref="IGetAsync{TResult}"/> containing the joined content.</returns>
    public static IGetAsync<JoinedContent<TParent, TJoined>> JoinWith<TParent, TJoined>(
        this IQuery<TParent> query,
        Action<IJoinQuery<TJoined>>? configure = default)
        where TParent : class, IContentData
        where TJoined : class, IContentData
    {
        // Same narrowing as the content-query overload, but the receiver must be the general
        // Query<TParent> class.
        if (query is not Query<TParent> contentQuery)
        {
            throw new InvalidOperationException(
                $"JoinWith is only supported on queries created by IGraphContentClient. Received type: {query.GetType().Name}");
        }

        return contentQuery.JoinWithInternal<TJoined>(configure);
    }

    /// <summary>
    /// Creates a join with the specified graph item name, returning an <see cref="IGetAsync"/>.
    /// </summary>
    /// <param name="query">The root query.</param>
    /// <param name="joinedGraphObjectName">The joined graph item (table) name.</param>
    /// <param name="configure">An optional action to configure the join query.</param>
    /// <returns>An <see cref="IGetAsync"/> containing dynamic join data.</returns>
    public static IGetAsync JoinWith(
        this IQuery query,
        string joinedGraphObjectName,
        Action<IJoinQuery>? configure = null)
    {
        // The name-based overload takes the joined object's Graph name as a string instead of a
        // type parameter and yields an untyped IGetAsync. The name is forwarded here without any
        // check.
        if (query is not Query contentQuery)
        {
            throw new InvalidOperationException(
                $"JoinWith is only supported on queries created by IGraphContentClient. Received type: {query.GetType().Name}");
        }

        return contentQuery.JoinWithInternal(joinedGraphObjectName, configure);
    }

    /// <summary>
    /// Restricts the parent object of a JoinWith query to only include the specified fields.
    /// </summary>
    /// <typeparam name="TParent">The type of the parent content.</typeparam>
    /// <typeparam name="TJoined">The type of the joined content.</typeparam>
    /// <param name="query">The joined query returned by <see cref="JoinWith{TParent,TJoined}(IContentQuery{TParent},System.Action{IJoinQuery{TJoined}}?)"/>.</param>
    /// <param name="selectors">Expressions identifying the parent fields to include.</param>
    /// <returns>The same <see cref="IGetAsync{JoinedContent{TParent,TJoined}}"/> instance, to allow chaining.</returns>
    public static IGetAsync<JoinedContent<TParent, TJoined>>
        Fields<TParent, TJoined>(
            this IGetAsync<JoinedContent<TParent, TJoined>> query,
            params Expression<Func<TParent, object>>[] selectors)
        where TParent : class
        where TJoined : class
    {
        // A null array, for example from an explicit null argument, throws ArgumentNullException.
        // An empty array passes this check and leads to AddParentFields being called with no
        // fields.
        ArgumentNullException.ThrowIfNull(selectors);

        // Fails before any selector is examined if the query did not come from a join.
        var contentQuery = AsContentQueryWithJoin(query);
        // The joined query's field mapping turns a member of TParent into the field name it uses,
        // so the selectors resolve to the same names that query will send.
        var fieldMapping = contentQuery.FieldMapping;
        // ToArray resolves every selector before AddParentFields runs. If the second of three
        // selectors is invalid, the exception is thrown and none of the three are added.
        var parentFields = selectors
            .Select(s =>
            {
                MemberExpression member;
                // A reference-typed property such as x => x.Name compiles to a plain member access
                // body.
                if (s.Body is MemberExpression direct)
                {
                    member = direct;
                }
                else if (s.Body is UnaryExpression { Operand: MemberExpression operand })
                {
                    // A value-typed property such as x => x.Id, returned as object, compiles to a
                    // Convert node around the member access, so the member is taken from its
                    // operand.
                    member = operand;
                }
                else
                {
                    // Anything else, such as a method call, an indexer or the parameter itself (x
                    // => x), has no single member to map and is rejected.
                    throw new ArgumentException($"Expression must be a member access", nameof(selectors));
                }

                // The mapped name and the member go to ExpandComplexFieldName, and the result is
                // wrapped in a FieldExpression for the parent selection.
                return new FieldExpression(ExpressionHelper.ExpandComplexFieldName(fieldMapping.GetFieldName(typeof(TParent), member), member));
            })
            .ToArray();

        // The fields are recorded on the joined query instance itself, so they apply when this
        // same object is executed later.
        contentQuery.AddParentFields(parentFields);
        // Returns the caller's reference unchanged so that further Fields calls can be chained.
        return query;
    }

    /// <summary>
    /// Restricts the parent object of a JoinWith query to only include the specified fields.
    /// </summary>
    /// <typeparam name="TParent">The type of the parent content.</typeparam>
    /// <typeparam name="TJoined">The type of the joined content.</typeparam>
    /// <param name="query">The joined query returned by <see cref="JoinWith{TParent,TJoined}(IContentQuery{TParent},System.Action{IJoinQuery{TJoined}}?)"/>.</param>
    /// <param name="fieldNames">The parent field names to include.</param>
    /// <returns>The same <see cref="IGetAsync{JoinedContent{TParent,TJoined}}"/> instance, to allow chaining.</returns>
    public static IGetAsync<JoinedContent<TParent, TJoined>>
        Fields<TParent, TJoined>(
            this IGetAsync<JoinedContent<TParent, TJoined>> query,
            params string[] fieldNames)
        where TParent : class
        where TJoined : class
    {
        ArgumentNullException.ThrowIfNull(fieldNames);

        var contentQuery = AsContentQueryWithJoin(query);
        // String names are wrapped as given, without the field-mapping lookup used by the
        // expression overload, so they must already be the field names the joined query expects.
        var parentFields = fieldNames
            .Select(name => new FieldExpression(name))
            .ToArray();

        contentQuery.AddParentFields(parentFields);
        return query;
    }

    /// <summary>
    /// Shared narrowing for both Fields overloads.
    /// </summary>
    private static ContentQueryWithJoin<TParent, TJoined> AsContentQueryWithJoin<TParent, TJoined>(
        IGetAsync<JoinedContent<TParent, TJoined>> query)
        where TParent : class
        where TJoined : class
    {
        // Only ContentQueryWithJoin<TParent, TJoined> exposes FieldMapping and AddParentFields;
        // any other IGetAsync of joined content is rejected.
        if (query is not ContentQueryWithJoin<TParent, TJoined> joinedQuery)
        {
            throw new InvalidOperationException(
                $"Fields is only supported on queries produced by JoinWith. Received type: {query.GetType().Name}");
        }

        return joinedQuery;
    }
}
