/*
 * A custom Extension-type expression node carrying a field name, its CLR type and a computed flag.
 * The static helpers use reflection to recognise any GraphQlField<T> and read its Name and
 * FieldType without knowing T.
 */
using System.Linq.Expressions;
using System.Reflection;

namespace Dalnonix.Graph.Cms.Query.Linq.Request;

/// <summary>
/// Custom expression for representing GraphQL field references in LINQ expression trees
/// </summary>
internal class GraphQlFieldExpression : Expression
{
    public string FieldName { get; }
    public Type FieldType { get; }
    public bool IsComputed { get; }

    public GraphQlFieldExpression(string fieldName, Type fieldType, bool isComputed = false)
    {
        FieldName = fieldName;
        FieldType = fieldType;
        IsComputed = isComputed;
    }

    /// <summary>
    /// ExpressionVisitor passes Extension nodes to VisitExtension. This node does not override
    /// CanReduce, so a visitor that does not override VisitExtension throws when it reaches one.
    /// </summary>
    public override ExpressionType NodeType => ExpressionType.Extension;
    public override Type Type => FieldType;

    /// <summary>
    /// Helper method to check if a type is GraphQlField&lt;T&gt;
    /// </summary>
    public static bool IsGraphQlField(Type type)
    {
        // Compares only the generic definition, so every GraphQlField<T> matches regardless of T.
        // A non-generic subclass of a closed GraphQlField does not match.
        return type.IsGenericType &&
               type.GetGenericTypeDefinition() == typeof(GraphQlField<>);
    }

    /// <summary>
    /// Extract field name from GraphQlField&lt;T&gt; instance
    /// </summary>
    public static string GetFieldName(object graphQlField)
    {
        var nameProperty = graphQlField.GetType().GetProperty("Name") ?? throw new InvalidOperationException($"The object of type '{graphQlField.GetType().FullName}' does not have a 'Name' property.");

        // A Name that is null, not a string, or blank raises InvalidOperationException, so callers
        // only ever receive non-empty names.
        string? value = (nameProperty.GetValue(graphQlField) ?? throw new InvalidOperationException($"The 'Name' property on object of type '{graphQlField.GetType().FullName}' is null.")) as string;
        if (value == null || string.IsNullOrWhiteSpace(value))
        {
            throw new InvalidOperationException($"The 'Name' property on object of type '{graphQlField.GetType().FullName}' must be a non-empty string.");
        }

        return value;
    }

    /// <summary>
    /// Extract field type from GraphQlField&lt;T&gt; instance
    /// </summary>
    public static Type GetFieldType(object graphQlField)
    {
        var fieldTypeProperty = graphQlField.GetType().GetProperty("FieldType") ?? throw new InvalidOperationException($"The object of type '{graphQlField.GetType().FullName}' does not have a 'FieldType' property.");

        return (Type)(fieldTypeProperty.GetValue(graphQlField)
            ?? throw new InvalidOperationException($"The 'FieldType' property on object of type '{graphQlField.GetType().FullName}' is null."));
    }
}
