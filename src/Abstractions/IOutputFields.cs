/*
 * Declares how a query picks the fields it returns, by selector lambdas or by field names.
 */
using System.Linq.Expressions;

namespace Dalnonix.Graph.Cms.Query.Abstractions
{
    public interface IOutputFields : IToGraphQLString
    {
        IGetAsync Fields(params Expression<Func<string, object>>[] selectors);

        /// <summary>
        /// Select multiple fields from the Graph using their exact string name values.
        /// </summary>
        IGetAsync Fields(params string[] fieldNames)
        {
            // Implementers that don't override this string overload make it throw
            // NotSupportedException when called.
            throw new NotSupportedException($"{nameof(Fields)}(string[]) must be overridden by the implementing class.");
        }

        IGetAsync Fields<TProjection>(params string[] fieldNames);
    }
}
