/*
 * Splits the two operands of a comparison into one constant side and one member side, so a caller
 * can read the compared value and its member without caring which operand came first. Create hands
 * both operands to TryGetConstantAndMember, which first looks for a literal constant beside a
 * member, then falls back to compiling and running one operand with TryEvaluateToConstant while
 * the other must be a member. Any missing half makes Create return null instead of a pair, so
 * every instance holds both expressions.
 */
using System;
using System.Linq.Expressions;

namespace Dalnonix.Graph.Cms.Query.Linq.Utility;

/// <summary>
/// Represents a pair of a constant expression and a member expression, typically from a comparison operation.
/// </summary>
/// <remarks>This class is useful for scenarios where you need to compare a member of an object to a constant
/// value, such as in expression tree parsing or dynamic LINQ queries. The order of the constant and member expressions
/// is not enforced, so you can use this pair regardless of which appears first, as long as their types are
/// compatible.</remarks>
internal class ConstantMemberPair
{
    /// <summary>
    /// Gets the constant expression instance.
    /// </summary>
    /// <remarks>Use this property to access the constant expression when working with expression trees that
    /// involve constant values. The returned instance can be used for evaluation, inspection, or manipulation of
    /// constant expressions within a larger expression tree.</remarks>
    public ConstantExpression ConstantExpression { get; }
    /// <summary>
    /// Gets the member expression instance.
    /// </summary>
    public MemberExpression MemberExpression { get; }

    /// <summary>
    /// Initializes a new instance of the ConstantMemberPair class with the specified constant and member expressions.
    /// </summary>
    /// <param name="constantExpression">The constant expression to store. Cannot be null.</param>
    /// <param name="memberExpression">The member expression to store. Cannot be null.</param>
    private ConstantMemberPair(ConstantExpression constantExpression, MemberExpression memberExpression)
    {
        // Neither value is null here, because the constructor is private and Create calls it only
        // after checking both.
        ConstantExpression = constantExpression;
        MemberExpression = memberExpression;
    }

    /// <summary>
    /// Creates a new instance of ConstantMemberPair from two expressions if one is a constant and the other is a
    /// member.
    /// </summary>
    /// <remarks>The method checks both expressions to determine if one is a constant
    /// (System.Linq.Expressions.ConstantExpression) and the other is a member expression
    /// (System.Linq.Expressions.MemberExpression). If one expression is neither a constant nor a member, but the other
    /// is, the non-constant one will be evaluated to a constant expression if possible. The order of the arguments does
    /// not matter; the returned instance will always have the constant and member expressions assigned independently of
    /// their order in the parameters.</remarks>
    /// <param name="a">The expression to evaluate. Cannot be null.</param>
    /// <param name="b">The expression to evaluate. Cannot be null.</param>
    /// <returns>A ConstantMemberPair containing the constant and member expressions if both are present in the arguments; otherwise, null.</returns>
    public static ConstantMemberPair Create(Expression a, Expression b)
    {
        var (constant, member) = TryGetConstantAndMember(a, b);

        // A null result, not an exception, means the operands do not fit the constant-member
        // shape, for example x.A == x.B with both sides on the parameter, or two literals.
        return constant is null || member is null
            ? null
            : new ConstantMemberPair(constant, member);
    }

    /// <summary>
    /// Attempts to extract a constant expression and a member expression from the provided pair of expressions.
    /// </summary>
    /// <remarks>If one expression is neither a constant nor a member, but the other is, the non-constant
    /// expression will be evaluated to a constant if possible. This method supports scenarios where constants may be
    /// wrapped in arithmetic or conversion operations. The returned expressions can be used for further analysis, such
    /// as building expression trees or evaluating constant values.</remarks>
    /// <param name="a">The first expression to evaluate for constant or member expression content. Cannot be null.</param>
    /// <param name="b">The second expression to evaluate for constant or member expression content. Cannot be null.</param>
    /// <returns>A tuple containing the constant expression and the member expression extracted from the input expressions. If
    /// one expression is constant and the other is a member, they are returned in order. If neither expression matches,
    /// both elements of the tuple will be null.</returns>
    private static (ConstantExpression, MemberExpression) TryGetConstantAndMember(Expression a, Expression b)
    {
        // Normal case
        var constant = a as ConstantExpression ?? b as ConstantExpression;
        // Each ?? tries the left operand first, so when both operands are members, member is a and
        // constant stays null, which sends control to the fallback below.
        var member = a as MemberExpression ?? b as MemberExpression;

        if (constant is not null && member is not null)
            return (constant, member);

        // Non-normal case: constant value is wrapped or arithmetic
        if (TryEvaluateToConstant(a, out var constantFromA)
            && b is MemberExpression memberB)
        {
            // Reached for localVar == x.Name: a is a member on a captured object, compiles without
            // parameters and becomes the constant, while b stays the member.
            return (constantFromA, memberB);
        }

        if (TryEvaluateToConstant(b, out var constantFromB)
            && a is MemberExpression memberA)
        {
            // For x.Name == localVar the attempt on a fails because x is an unbound parameter, so
            // b is evaluated instead and a is kept as the member.
            return (constantFromB, memberA);
        }

        return (null, null);
    }

    /// <summary>
    /// Attempts to evaluate an expression as a constant value and returns a constant expression if successful.
    /// </summary>
    /// <remarks>This method uses a try-and-fallback strategy: it first checks whether the input is already a
    /// constant expression, then attempts to evaluate it by compiling and invoking it. If evaluation fails, the method
    /// returns false and the output parameter is null.</remarks>
    /// <param name="expression">The expression to evaluate as a constant. Cannot be null.</param>
    /// <param name="constantExpression">When this method returns, contains a constant expression representing the evaluated value if the evaluation
    /// succeeds; otherwise, null. This parameter is passed uninitialized.</param>
    /// <returns>true if the expression was successfully evaluated to a constant expression; otherwise, false.</returns>
    private static bool TryEvaluateToConstant(
        Expression expression,
        out ConstantExpression constantExpression)
    {
        constantExpression = null;

        // A literal is returned as is and keeps its own Type, without compiling anything.
        if (expression is ConstantExpression c)
        {
            constantExpression = c;
            return true;
        }

        // Converting to object boxes value types so one Func<object> shape fits any operand;
        // compiling and invoking runs the operand's code on every call.
        try
        {
            // Compile and evaluate the expression once.
            var value = Expression
                .Lambda<Func<object>>(
                    Expression.Convert(expression, typeof(object)))
                .Compile()
                .Invoke();

            // Expression.Constant(object) takes the runtime type of the value, so a boxed int
            // gives an Int32 constant, while a null value gives a constant typed as object.
            constantExpression = Expression.Constant(value);
            return true;
        }
        catch
        {
            // Any exception, whether from compiling over an unbound parameter or from running the
            // operand, counts as not constant.
            return false;
        }
    }
}
