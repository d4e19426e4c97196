/*
 * Turns a selector expression whose chain contains a method call into a dotted field path. It
 * walks from the outermost member inward, pushing each name onto a stack. Convert nodes and
 * Task<T>.Result accesses add nothing to the path. The walk succeeds only when it reaches a method
 * whose receiver is the lambda parameter; every other ending returns null.
 */
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Dalnonix.Graph.Cms.Query;

/// <summary>
/// Builds field paths from expressions that contain computed property getters (object-returning method calls)
/// instead of simple property member expressions. For example:
/// x.GetMarketingBlocks().Title => "GetMarketingBlocks.Title"
/// </summary>
internal static class ComputedFieldPathBuilder
{
    internal static string? TryGetComputedFieldPath(Expression? expression)
    {
        // The stack reverses the inward walk so that string.Join gives root-first order. For
        // x.GetMarketingBlocks().Title, 'Title' and then 'GetMarketingBlocks' are pushed, and the
        // result is 'GetMarketingBlocks.Title'.
        var segments = new Stack<string>();
        Expression? current = expression;

        while (current != null)
        {
            switch (current)
            {
                case UnaryExpression convertExpression
                    when convertExpression.NodeType == ExpressionType.Convert:
                    current = convertExpression.Operand;
                    break;

                case MemberExpression memberExpression:
                    // Reading .Result on a Task<T> adds no segment, so
                    // x.GetItemsAsync().Result.Title gives 'GetItemsAsync.Title'.
                    if (memberExpression.Member.Name == "Result" && IsTaskType(memberExpression.Expression?.Type))
                    {
                        current = memberExpression.Expression;
                        break;
                    }

                    segments.Push(memberExpression.Member.Name);
                    current = memberExpression.Expression;
                    break;

                case MethodCallExpression methodCall:
                    // Methods declared on object, such as ToString, never form a path.
                    if (methodCall.Method.DeclaringType == typeof(object))
                    {
                        return null;
                    }

                    segments.Push(methodCall.Method.Name);

                    var receiver = GetMethodReceiver(methodCall);
                    // Only the first method met from the outside counts; if its receiver is
                    // another call or a member, the result is null.
                    if (receiver is ParameterExpression)
                    {
                        return segments.Count > 0 ? string.Join(".", segments) : null;
                    }

                    return null;

                // A plain member chain with no method call reaches the parameter and yields null.
                case ParameterExpression:
                    return null;

                default:
                    return null;
            }
        }

        return null;
    }

    internal static Expression? GetMethodReceiver(MethodCallExpression methodCall)
    {
        if (methodCall.Object != null)
        {
            return methodCall.Object;
        }

        // For an extension method the receiver is the first argument; other static methods have no
        // receiver and give null.
        if (methodCall.Arguments.Count > 0 && IsExtensionMethod(methodCall.Method))
        {
            return methodCall.Arguments[0];
        }

        return null;
    }

    /// <summary>
    /// Only Task&lt;T&gt; qualifies; ValueTask&lt;T&gt; and the non-generic Task do not.
    /// </summary>
    internal static bool IsTaskType(Type? type) =>
        type != null && type.IsGenericType &&
        type.GetGenericTypeDefinition() == typeof(Task<>);

    private static bool IsExtensionMethod(MethodInfo method) =>
        method.IsDefined(typeof(ExtensionAttribute), false);
}
