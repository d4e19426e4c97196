/*
 * Declares the untyped query builder: filters, autocomplete, paging, totals, cursor, ordering,
 * locale and variation, auth, display filters, naming and caching. Most members return IQuery, so
 * calls chain.
 */
using System.Linq.Expressions;
using System.Security.Principal;
using Dalnonix.Graph.Cms.Query.Implementation;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions;

namespace Dalnonix.Graph.Cms.Query.Abstractions
{
    public interface IQuery : IToGraphQLString, IFacetQuery, IOutputFields
    {
        /// <summary>
        /// Add fields from a cursored query. From the second cursor.
        /// </summary>
        IQuery AddRawField(string rawField)
        {
            // The default body ignores rawField and returns this query, so implementers that don't
            // override it add nothing.
            return this;
        }

        IQuery Where(Expression<Func<bool>> predicate);

        IQuery Where(string fieldName, object value);

        IQuery Where(string fieldName, ComparisonOperator comparisonOperator, object value);

        /// <summary>
        /// Redeclared without a body, which hides the throwing default in IOutputFields, so every
        /// IQuery implementer must supply it.
        /// </summary>
        IGetAsync Fields(params string[] fieldNames);

        IQuery Autocomplete(string fieldName, string value, int? limit = null);

        IQuery Skip(int count);
        IQuery Limit(int count);

        IQuery IncludeTotal();

        IQuery SetCursor(string cursor)
        {
            // By default the cursor is ignored and the same query is returned unchanged.
            return this;
        }
        /// <summary>
        /// Ordering moves the chain to IOrderedQuery, which the auth, cache and autocomplete
        /// extensions also accept.
        /// </summary>
        IOrderedQuery OrderBy(string fieldName, OrderDirection direction);

        IQuery SetLocale(params QueryLocale[] locales);

        [Obsolete("Use SetVariation(bool includeOriginal, params QueryVariation[] variations) to query specific variations, or SetVariation(Action<VariationOptions> configure) for full control.")]
        IQuery SetVariation(bool includeOriginal = true);
        IQuery SetVariation(bool includeOriginal = false, params QueryVariation[] variations);
        IQuery SetVariation(Action<VariationOptions> configure);

        IQuery WithAuth(Action<QueryAuthOptions> configure);

        IQuery AsUser(IPrincipal principal);

        IQuery WithDisplayFilters();
        IQuery WithName(string name);

        IQuery WithoutCache();
        IQuery WithCacheOptions(Action<QueryCacheOptions> configure);
    }
}
