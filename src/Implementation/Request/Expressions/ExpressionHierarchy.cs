/*
 * Groups expressions by dotted field path into a tree, so expressions that share a prefix are
 * written inside one nested block. AddExpression walks or creates a branch for each segment except
 * the last, and stores the expression in a leaf under the last segment. Repeating a path appends
 * to that leaf. AppendGraphQl hands the root to the recursive branch renderer. Within one branch,
 * a name cannot be both a leaf and a branch, and adding a path that needs both throws.
 */
using System.Globalization;
using System.Text;

namespace Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions;

/// <summary>
/// Tree model of GraphQL query expressions built from paths like Content.Title.Humanities.Value
/// </summary>
internal class ExpressionHierarchy<T> where T : IQueryExpression
{
    private ExpressionBranch<T> Root { get; } = new ExpressionBranch<T>();

    /// <summary>
    /// Counts top-level keys only, not expressions: paths "A.B" and "A.C" give a count of 1.
    /// </summary>
    public int Count => this.Root.Count;

    public void AddExpression(string key, T expression)
    {
        if (!key.Contains('.'))
        {
            // Root-level expression, not multi key, index directly under the key
            // Such query may include a non object
            // Example : where: { Link : { GUID : { eq : ...
            // Example : where: { ContentType : { eqs :
            // Example : where: { Guid : { eq :...
            // ContentLink is an object but fields can not be selected directly under it
            if (this.Root.TryGetValue(key, out IExpressionNode<T>? existing))
            {
                if (existing is ExpressionLeaf<T> leaf)
                {
                    leaf.Expressions.Add(expression);
                    return;
                }

                throw new InvalidOperationException(
                    $"Cannot add field '{key}' as a leaf because it is already defined as a branch with nested fields. " +
                    $"GraphQL does not allow selecting the same field as both a scalar and an object.");
            }

            this.Root[key] = new ExpressionLeaf<T>(expression);

            return;
        }

        // For "Content.Title.Value", the loop walks or creates the branches Content and Title, and
        // Value becomes the leaf key.
        var parts = key.Split('.');
        var current = this.Root;

        // Traverse/Create nested branches
        for (var i = 0; i < parts.Length - 1; i++)
        {
            var part = parts[i];

            if (!current.TryGetValue(part, out IExpressionNode<T>? value))
            {
                var newBranch = new ExpressionBranch<T>();
                current[part] = newBranch;
                current = newBranch;
            }
            else if (value is ExpressionBranch<T> existingBranch)
            {
                current = existingBranch;
            }
            else
            {
                // Reached when a prefix segment was earlier added as a full path. For example,
                // "Content" added first makes "Content.Title" throw here.
                if (value is ExpressionLeaf<T>)
                {
                    throw new InvalidOperationException(
                        $"Cannot add field '{key}' because '{part}' is already defined as a leaf field. " +
                        $"GraphQL does not allow selecting the same field as both a scalar and an object.");
                }

                throw new InvalidOperationException(
                    $"Cannot add field '{key}' because '{part}' is already defined.");
            }
        }

        var lastPart = parts[parts.Length - 1];

        // Two filters on "A.B" share one leaf and are written as two lines inside A's block.
        if (current.TryGetValue(lastPart, out IExpressionNode<T>? existingNode))
        {
            if (existingNode is ExpressionLeaf<T> leaf)
            {
                leaf.Expressions.Add(expression);
            }
            else if (existingNode is ExpressionBranch<T>)
            {
                // Adding "A" after "A.B" throws here, because "A" already holds nested fields.
                throw new InvalidOperationException(
                    $"Cannot add field '{key}' as a leaf because it is already defined as a branch with nested fields. " +
                    $"GraphQL does not allow selecting the same field as both a scalar and an object.");
            }
        }
        else
        {
            current[lastPart] = new ExpressionLeaf<T>(expression);
        }
    }

    /// <summary>
    /// The depth argument sets the starting indent for root-level lines.
    /// </summary>
    public void AppendGraphQl(StringBuilder builder, int depth) => this.Root.AppendGraphQl(builder, depth);
}

/// <summary>
/// Holds every expression added for one exact path. The list starts with the constructor's
/// expression, so it is never empty.
/// </summary>
internal class ExpressionLeaf<T>(T expression) : IExpressionNode<T> where T : IQueryExpression
{
    public List<T> Expressions { get; } = [expression];

    public void AppendGraphQl(StringBuilder builder, int depth)
    {
        var indent = new string(' ', depth * 2);

        foreach (var item in this.Expressions)
        {
            // Each expression gets its own line, in the order it was added, at depth times two
            // spaces.
            _ = builder.AppendLine(CultureInfo.InvariantCulture, $"{indent}{item.Criteria.ToGraphQlFilter()}");
        }
    }
}
