/*
 * Gives predicates a typed field handle. Its comparison operators and string methods exist only so
 * that a field compared with a value compiles inside an Expression<Func<bool>>. In an expression
 * tree these operators and calls are recorded as nodes naming the method and are never run, which
 * lets ContentQuery.Where pass the tree to its translator. Run as ordinary code, every operator,
 * Equals and the string extensions throw NotSupportedException. The type parameter fixes which
 * values a field can be compared with and is kept as FieldType.
 */
using System;

namespace Dalnonix.Graph.Cms.Query.Implementation;

/// <summary>
/// Represents a GraphQL field with equality comparison operators
/// </summary>
/// <typeparam name="T">The type of the field</typeparam>
public class GraphQlField<T>
{
    /// <summary>
    /// Gets the field name
    /// </summary>
    public string Name { get; }
    
    /// <summary>
    /// Gets the field type
    /// </summary>
    public Type FieldType { get; }
    
    /// <summary>
    /// Initializes a new GraphQL field
    /// </summary>
    /// <param name="fieldName">The name of the field</param>
    public GraphQlField(string fieldName)
    {
        Name = fieldName;
        // FieldType comes from T, not from the name, so GraphQlField<int> reports typeof(int)
        // whatever the field is called.
        FieldType = typeof(T);
    }
    
    /// <summary>
    /// Static operator for equality comparison (GraphQLField == value)
    /// </summary>
    public static bool operator ==(GraphQlField<T> field, T value)
    {
        // Because this overload returns bool, field == value in a predicate is a bool expression
        // that fits Func<bool>; the call only appears as a node in the tree.
        throw new NotSupportedException("This operator is only for use in LINQ expressions");
    }
    
    /// <summary>
    /// Static operator for inequality comparison (GraphQLField != value)
    /// </summary>
    public static bool operator !=(GraphQlField<T> field, T value)
    {
        // C# requires == and != to be declared in pairs, so each equality overload has a matching
        // inequality.
        throw new NotSupportedException("This operator is only for use in LINQ expressions");
    }
    
    /// <summary>
    /// Static operator for equality comparison (value == GraphQLField)
    /// </summary>
    public static bool operator ==(T value, GraphQlField<T> field)
    {
        // The reversed parameter order lets a value be written on the left, as in 5 == field; the
        // tree then records this overload with the value as its left operand.
        throw new NotSupportedException("This operator is only for use in LINQ expressions");
    }
    
    /// <summary>
    /// Static operator for inequality comparison (value != GraphQLField)
    /// </summary>
    public static bool operator !=(T value, GraphQlField<T> field)
    {
        throw new NotSupportedException("This operator is only for use in LINQ expressions");
    }
    
    /// <summary>
    /// Static operator for less than comparison (GraphQLField < value)
    /// </summary>
    public static bool operator <(GraphQlField<T> field, T value)
    {
        // C# also requires ordering operators in pairs, so < and > are declared together, as are
        // <= and >=.
        throw new NotSupportedException("This operator is only for use in LINQ expressions");
    }
    
    /// <summary>
    /// Static operator for greater than comparison (GraphQLField > value)
    /// </summary>
    public static bool operator >(GraphQlField<T> field, T value)
    {
        throw new NotSupportedException("This operator is only for use in LINQ expressions");
    }
    
    /// <summary>
    /// Static operator for less than or equal comparison (GraphQLField <= value)
    /// </summary>
    public static bool operator <=(GraphQlField<T> field, T value)
    {
        throw new NotSupportedException("This operator is only for use in LINQ expressions");
    }
    
    /// <summary>
    /// Static operator for greater than or equal comparison (GraphQLField >= value)
    /// </summary>
    public static bool operator >=(GraphQlField<T> field, T value)
    {
        throw new NotSupportedException("This operator is only for use in LINQ expressions");
    }
    
    /// <summary>
    /// Static operator for less than comparison (value < GraphQLField) - reverse order
    /// </summary>
    public static bool operator <(T value, GraphQlField<T> field)
    {
        // A reversed form such as 10 < field means the field is greater than 10, but the recorded
        // node keeps the value on the left and the field on the right.
        throw new NotSupportedException("This operator is only for use in LINQ expressions");
    }
    
    /// <summary>
    /// Static operator for greater than comparison (value > GraphQLField) - reverse order
    /// </summary>
    public static bool operator >(T value, GraphQlField<T> field)
    {
        throw new NotSupportedException("This operator is only for use in LINQ expressions");
    }
    
    /// <summary>
    /// Static operator for less than or equal comparison (value <= GraphQLField) - reverse order
    /// </summary>
    public static bool operator <=(T value, GraphQlField<T> field)
    {
        throw new NotSupportedException("This operator is only for use in LINQ expressions");
    }
    
    /// <summary>
    /// Static operator for greater than or equal comparison (value >= GraphQLField) - reverse order
    /// </summary>
    public static bool operator >=(T value, GraphQlField<T> field)
    {
        throw new NotSupportedException("This operator is only for use in LINQ expressions");
    }

    /// <summary>
    /// Override Equals - operators take precedence in LINQ expressions
    /// </summary>
    public override bool Equals(object? obj)
    {
        // Throwing here means any comparison of field objects outside an expression, such as a
        // List.Contains lookup, fails at once.
        throw new NotSupportedException("This method is only for use in LINQ expressions");
    }

    /// <summary>
    /// Override GetHashCode to maintain consistency with Equals
    /// </summary>
    public override int GetHashCode()
    {
        // XORs the name and type hashes, so two fields with the same name and T hash alike; a null
        // name makes this throw.
        return Name.GetHashCode() ^ FieldType.GetHashCode();
    }
}

/// <summary>
/// Extension methods for string GraphQL fields to support string-specific operations
/// </summary>
public static class StringGraphQlFieldExtensions
{
    /// <summary>
    /// Used to determine if the field contains the specified string
    /// </summary>
    /// <param name="field">The field to check</param>
    /// <param name="value">The string value to search for</param>
    /// <returns>Never returns - this method is for LINQ expression translation only</returns>
    /// <exception cref="NotSupportedException">Always thrown - must be used within LINQ expressions</exception>
    public static bool Contains(this GraphQlField<string> field, string value)
    {
        // Declared only on GraphQlField<string>, so text matching is offered just for string
        // fields; inside a predicate the call is recorded, not executed.
        throw new NotSupportedException("This method is only for use in LINQ expressions");
    }

    /// <summary>
    /// Used to determine if the field starts with the specified string
    /// </summary>
    /// <param name="field">The field to check</param>
    /// <param name="value">The string value to search for at the beginning</param>
    /// <returns>Never returns - this method is for LINQ expression translation only</returns>
    /// <exception cref="NotSupportedException">Always thrown - must be used within LINQ expressions</exception>
    public static bool StartsWith(this GraphQlField<string> field, string value)
    {
        // Like Contains, this exists only to be recorded by name in an expression tree.
        throw new NotSupportedException("This method is only for use in LINQ expressions");
    }

    /// <summary>
    /// Used to determine if the field ends with the specified string
    /// </summary>
    /// <param name="field">The field to check</param>
    /// <param name="value">The string value to search for at the end</param>
    /// <returns>Never returns - this method is for LINQ expression translation only</returns>
    /// <exception cref="NotSupportedException">Always thrown - must be used within LINQ expressions</exception>
    public static bool EndsWith(this GraphQlField<string> field, string value)
    {
        throw new NotSupportedException("This method is only for use in LINQ expressions");
    }
}
