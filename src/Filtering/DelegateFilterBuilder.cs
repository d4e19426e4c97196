/*
 * Acts as a placeholder filter that extension methods return. It carries a function from a field
 * name to the real filter, plus a function that turns the filtered member expression into that
 * field name. The parser invokes the extension method, resolves the field name with
 * FieldNameMethod, and then calls GetFilter to obtain the concrete filter. Converting the
 * placeholder itself to criteria always throws.
 */
using System.Linq.Expressions;
using Dalnonix.Graph.Cms.Query.Abstractions;

namespace Dalnonix.Graph.Cms.Query.Filtering;

/// <summary>
/// Represents a filter builder that uses a delegate to construct filters.
/// The actual IGraphQlCriteria will be built later using the FilterExpressionParser.
/// </summary>
/// <param name="filterDelegate">Delegate that builds the filter</param>
public class DelegateFilterBuilder(Func<string, GraphFilter>? filterDelegate = null) : GraphFilter
{
    private readonly Func<string, GraphFilter>? _filterDelegate = filterDelegate;

    /// <summary>
    /// Builds a filter from the passed field name by invoking the _filterDelegate
    /// </summary>
    /// <param name="fieldName"></param>
    /// <returns></returns>
    /// <exception cref="InvalidOperationException"></exception>
    public virtual GraphFilter GetFilter(string fieldName) =>
        _filterDelegate == null
            ? throw new InvalidOperationException("Filter delegate is not set.")
            : _filterDelegate(fieldName);

    /// <summary>
    /// method used to evaluate the field name from the expression
    /// </summary>
    public Func<Expression, string> FieldNameMethod { get; set; } = GetDefaultFieldName;

    internal override Dalnonix.Graph.Cms.Query.Abstractions.IGraphQlCriteria ToCriteria()
    {
        // This should not be called directly - the DelegateFilterBuilder gets replaced
        // by the actual filter builders during expression parsing
        throw new InvalidOperationException("DelegateFilterBuilder must be processed by FilterExpressionParser before conversion to criteria. Use FilterBuilder<T> to build filters.");
    }

    /// <summary>
    /// Walks from the outermost member inward and inserts each name at the front, so x =&gt;
    /// x.Author.Name yields "Author.Name"; the loop stops at the lambda parameter because it is not
    /// a member access.
    /// </summary>
    private static string GetDefaultFieldName(Expression expression)
    {
        if (expression is MemberExpression memberExpression)
        {
            var parts = new List<string>();
            Expression? current = memberExpression;

            // Walk up the expression tree collecting member names
            while (current is MemberExpression member)
            {
                parts.Insert(0, member.Member.Name);
                current = member.Expression;
            }

            return string.Join(".", parts);
        }

        // A method call, a unary conversion or a constant is rejected here rather than producing a
        // partial path.
        throw new ArgumentException("Cannot extract field name from expression. Expression must be a member access.", nameof(expression));
    }
}
