/*
 * Stands for a named remote search field inside a filter lambda. The constructor records a
 * non-blank name and typeof(T). Every comparison operator and Equals exist only so that a lambda
 * such as x => field >= 5 type-checks. When that lambda is converted to an expression tree, the
 * compiler records the operator's method as a node instead of calling it. Running any operator or
 * Equals throws NotSupportedException; only Name, FieldType and GetHashCode return values.
 */
namespace Dalnonix.Graph.Cms.Query.Linq.Request;

/// <summary>
/// Represents a reference to a GraphQL field in LINQ expression trees.
/// This class is used exclusively for expression parsing and is not intended for direct instantiation or runtime use.
/// </summary>
/// <typeparam name="T">The type of the GraphQL field</typeparam>
/// <example>
/// // Used in LINQ expressions like:
/// query.Where(x => field == "value")
/// query.Where(x => field.Contains("test"))
/// </example>
public class GraphQlField<T>
{
    /// <summary>
    /// Gets the GraphQL field name.
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// Gets the field type.
    /// </summary>
    public Type FieldType { get; }

    /// <summary>
    /// Initializes a new instance of the GraphQlField class.
    /// </summary>
    /// <param name="fieldName">The GraphQL field name</param>
    /// <exception cref="ArgumentNullException">Thrown when fieldName is null</exception>
    /// <exception cref="ArgumentException">Thrown when fieldName is empty or whitespace</exception>
    public GraphQlField(string fieldName)
    {
        // Null is rejected first so that it raises ArgumentNullException; the whitespace check
        // below would also catch null but would report ArgumentException instead.
        ArgumentNullException.ThrowIfNull(fieldName);
        // A name that is empty or blank, such as " ", is refused, so every constructed field has
        // at least one non-whitespace character in Name.
        if (string.IsNullOrWhiteSpace(fieldName))
        {
            throw new ArgumentException("GraphQL field name cannot be empty or whitespace.", nameof(fieldName));
        }

        Name = fieldName;
        // FieldType is always the closed type argument and nothing changes it after construction,
        // so GraphQlField<int?> reports Nullable<int>, not int.
        FieldType = typeof(T);
    }

    /// <summary>
    /// Equality operator for GraphQL field and value comparisons.
    /// Only used in expression parsing - throws NotSupportedException if called directly.
    /// </summary>
    /// <param name="field">The GraphQL field</param>
    /// <param name="value">The value to compare against</param>
    /// <returns>Never returns - throws NotSupportedException</returns>
    /// <exception cref="NotSupportedException">Always thrown - for expression parsing only</exception>
    public static bool operator ==(GraphQlField<T> field, T value)
    {
        // Throws whenever it is executed. Inside an expression lambda the compiler does not call
        // it; it emits a binary node whose Method is this operator, which is how field == "a" is
        // represented.
        throw new NotSupportedException("This operator is only for use in LINQ expressions");
    }

    /// <summary>
    /// Inequality operator for GraphQL field and value comparisons.
    /// Only used in expression parsing - throws NotSupportedException if called directly.
    /// </summary>
    /// <param name="field">The GraphQL field</param>
    /// <param name="value">The value to compare against</param>
    /// <returns>Never returns - throws NotSupportedException</returns>
    /// <exception cref="NotSupportedException">Always thrown - for expression parsing only</exception>
    public static bool operator !=(GraphQlField<T> field, T value)
    {
        // Same contract as ==: it becomes a NotEqual node in an expression tree and throws if run.
        // C# requires == and != to be declared together, so neither can be removed alone.
        throw new NotSupportedException("This operator is only for use in LINQ expressions");
    }

    /// <summary>
    /// Reverse equality operator for value and GraphQL field comparisons.
    /// This handles the case where the user writes: value == field
    /// Only used in expression parsing - throws NotSupportedException if called directly.
    /// </summary>
    /// <param name="value">The value to compare against</param>
    /// <param name="field">The GraphQL field</param>
    /// <returns>Never returns - throws NotSupportedException</returns>
    /// <exception cref="NotSupportedException">Always thrown - for expression parsing only</exception>
    public static bool operator ==(T value, GraphQlField<T> field)
    {
        // Mirror overload so that value-first comparisons such as "a" == field compile; the
        // resulting node has the value as its left operand and the field on the right.
        throw new NotSupportedException("This operator is only for use in LINQ expressions");
    }

    /// <summary>
    /// Reverse inequality operator for value and GraphQL field comparisons.
    /// This handles the case where the user writes: value != field
    /// Only used in expression parsing - throws NotSupportedException if called directly.
    /// </summary>
    /// <param name="value">The value to compare against</param>
    /// <param name="field">The GraphQL field</param>
    /// <returns>Never returns - throws NotSupportedException</returns>
    /// <exception cref="NotSupportedException">Always thrown - for expression parsing only</exception>
    public static bool operator !=(T value, GraphQlField<T> field)
    {
        // Value-first partner of the != operator; C# requires it to accompany the value-first ==.
        throw new NotSupportedException("This operator is only for use in LINQ expressions");
    }

    /// <summary>
    /// Less than operator for GraphQL field and value comparisons.
    /// Only used in expression parsing - throws NotSupportedException if called directly.
    /// </summary>
    /// <param name="field">The GraphQL field</param>
    /// <param name="value">The value to compare against</param>
    /// <returns>Never returns - throws NotSupportedException</returns>
    /// <exception cref="NotSupportedException">Always thrown - for expression parsing only</exception>
    public static bool operator <(GraphQlField<T> field, T value)
    {
        // T is unconstrained, so ordering operators compile for any T, including string or bool;
        // the exception only guards against direct execution.
        throw new NotSupportedException("This operator is only for use in LINQ expressions");
    }

    /// <summary>
    /// Greater than operator for GraphQL field and value comparisons.
    /// Only used in expression parsing - throws NotSupportedException if called directly.
    /// </summary>
    /// <param name="field">The GraphQL field</param>
    /// <param name="value">The value to compare against</param>
    /// <returns>Never returns - throws NotSupportedException</returns>
    /// <exception cref="NotSupportedException">Always thrown - for expression parsing only</exception>
    public static bool operator >(GraphQlField<T> field, T value)
    {
        // C# requires < and > to be declared as a pair, so this operator exists alongside < even
        // where only one is used.
        throw new NotSupportedException("This operator is only for use in LINQ expressions");
    }

    /// <summary>
    /// Less than or equal operator for GraphQL field and value comparisons.
    /// Only used in expression parsing - throws NotSupportedException if called directly.
    /// </summary>
    /// <param name="field">The GraphQL field</param>
    /// <param name="value">The value to compare against</param>
    /// <returns>Never returns - throws NotSupportedException</returns>
    /// <exception cref="NotSupportedException">Always thrown - for expression parsing only</exception>
    public static bool operator <=(GraphQlField<T> field, T value)
    {
        // Pairs with >=, as the language requires; in a tree this becomes a LessThanOrEqual node
        // carrying this method.
        throw new NotSupportedException("This operator is only for use in LINQ expressions");
    }

    /// <summary>
    /// Greater than or equal operator for GraphQL field and value comparisons.
    /// Only used in expression parsing - throws NotSupportedException if called directly.
    /// </summary>
    /// <param name="field">The GraphQL field</param>
    /// <param name="value">The value to compare against</param>
    /// <returns>Never returns - throws NotSupportedException</returns>
    /// <exception cref="NotSupportedException">Always thrown - for expression parsing only</exception>
    public static bool operator >=(GraphQlField<T> field, T value)
    {
        // Field-first greater-or-equal form; it throws at run time like every other operator here.
        throw new NotSupportedException("This operator is only for use in LINQ expressions");
    }

    /// <summary>
    /// Reverse less than operator for value and GraphQL field comparisons.
    /// This handles the case where the user writes: value &lt; field
    /// Only used in expression parsing - throws NotSupportedException if called directly.
    /// </summary>
    /// <param name="value">The value to compare against</param>
    /// <param name="field">The GraphQL field</param>
    /// <returns>Never returns - throws NotSupportedException</returns>
    /// <exception cref="NotSupportedException">Always thrown - for expression parsing only</exception>
    public static bool operator <(T value, GraphQlField<T> field)
    {
        // Value-first forms read in reverse: 5 < field means the field is greater than 5. Code
        // that swaps the operands to put the field first must also flip the comparison.
        throw new NotSupportedException("This operator is only for use in LINQ expressions");
    }

    /// <summary>
    /// Reverse greater than operator for value and GraphQL field comparisons.
    /// This handles the case where the user writes: value &gt; field
    /// Only used in expression parsing - throws NotSupportedException if called directly.
    /// </summary>
    /// <param name="value">The value to compare against</param>
    /// <param name="field">The GraphQL field</param>
    /// <returns>Never returns - throws NotSupportedException</returns>
    /// <exception cref="NotSupportedException">Always thrown - for expression parsing only</exception>
    public static bool operator >(T value, GraphQlField<T> field)
    {
        // Value-first partner of <; by the same reversal, 5 > field means the field is less than
        // 5.
        throw new NotSupportedException("This operator is only for use in LINQ expressions");
    }

    /// <summary>
    /// Reverse less than or equal operator for value and GraphQL field comparisons.
    /// This handles the case where the user writes: value &lt;= field
    /// Only used in expression parsing - throws NotSupportedException if called directly.
    /// </summary>
    /// <param name="value">The value to compare against</param>
    /// <param name="field">The GraphQL field</param>
    /// <returns>Never returns - throws NotSupportedException</returns>
    /// <exception cref="NotSupportedException">Always thrown - for expression parsing only</exception>
    public static bool operator <=(T value, GraphQlField<T> field)
    {
        // 5 <= field means the field is at least 5; swapping operands turns this into field >= 5.
        throw new NotSupportedException("This operator is only for use in LINQ expressions");
    }

    /// <summary>
    /// Reverse greater than or equal operator for value and GraphQL field comparisons.
    /// This handles the case where the user writes: value &gt;= field
    /// Only used in expression parsing - throws NotSupportedException if called directly.
    /// </summary>
    /// <param name="value">The value to compare against</param>
    /// <param name="field">The GraphQL field</param>
    /// <returns>Never returns - throws NotSupportedException</returns>
    /// <exception cref="NotSupportedException">Always thrown - for expression parsing only</exception>
    public static bool operator >=(T value, GraphQlField<T> field)
    {
        // 5 >= field means the field is at most 5; swapping operands turns this into field <= 5.
        throw new NotSupportedException("This operator is only for use in LINQ expressions");
    }

    /// <summary>
    /// Object equality for GraphQL field comparisons like field.Equals() (C# equivalent of eq:).
    /// Only used in expression parsing - throws NotSupportedException if called directly.
    /// </summary>
    /// <param name="obj">The object to compare against</param>
    /// <returns>Never returns - throws NotSupportedException</returns>
    /// <exception cref="NotSupportedException">Always thrown - for expression parsing only</exception>
    public override bool Equals(object? obj)
    {
        // Because Equals throws, a Dictionary or HashSet lookup throws as soon as it meets a key
        // with the same hash code, even the same instance. List.Contains and IndexOf also throw on
        // their first comparison. field.Equals("x") binds here, not to any extension method.
        throw new NotSupportedException("This method is only for use in LINQ expressions");
    }

    /// <summary>
    /// Gets the hash code for this GraphQL field reference.
    /// </summary>
    /// <returns>The hash code based on the field name and type</returns>
    public override int GetHashCode()
    {
        // XOR of the string hash of the name and the hash of the Type, so two fields with the same
        // name and T hash alike. String hashes are randomized per process in .NET, so the value
        // differs between runs.
        return Name.GetHashCode() ^ FieldType.GetHashCode();
    }
}
