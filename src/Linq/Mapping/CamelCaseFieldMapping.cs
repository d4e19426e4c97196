/*
 * Maps member paths and type names to field names by lower-casing the first character of each
 * dotted segment, so "Author.DisplayName" becomes "author.displayName". FindConfigurationForType
 * always returns null, so ValidateField and ValidateFieldForOrderBy accept every field when this
 * mapping is used.
 */
using Dalnonix.Graph.Cms.Query.Configuration;
using System;
using System.Linq;
using System.Linq.Expressions;

namespace Dalnonix.Graph.Cms.Query.Linq.Mapping;

/// <summary>
/// Field mapping that converts C# PascalCase property names to camelCase for GraphQL field names.
/// Example: <c>Title</c> -> <c>title</c>, <c>DisplayName</c> -> <c>displayName</c>
/// </summary>
internal class CamelCaseFieldMapping : IFieldMapping
{
    public string GetFieldName(Type type, MemberExpression memberExpression)
    {
        var memberPath = ExpressionHelper.GetMemberPath(type, memberExpression);
        var pathSegments = memberPath.Split('.')
            .Select(ToCamelCase)
            .ToArray();

        return string.Join(".", pathSegments);
    }

    /// <summary>
    /// Despite its name, this method returns the camelCased path with the same per-segment
    /// transform as GetFieldName.
    /// </summary>
    public string GetMemberPath<T, TProperty>(Expression<Func<T, TProperty>> expression)
    {
        var memberPath = ExpressionHelper.GetMemberPath(expression);
        var pathSegments = memberPath.Split('.')
            .Select(ToCamelCase)
            .ToArray();

        return string.Join(".", pathSegments);
    }

    public string GetFieldName(Type type)
    {
        return ToCamelCase(type.Name);
    }

    /// <summary>
    /// propertyName keeps the original path while graphFieldName is camelCased. A null indexingType
    /// makes ResolveIndexingTypeFromMapping fall back to the property's own settings.
    /// </summary>
    public GraphFieldMapping GetMapping(Type type, MemberExpression memberExpression)
    {
        var memberPath = ExpressionHelper.GetMemberPath(type, memberExpression);
        var graphFieldName = GetFieldName(type, memberExpression);

        return new GraphFieldMapping(
            PropertyName: memberPath,
            GraphFieldName: graphFieldName,
            IndexingType: null,
            DisabledErrorMessage: null);
    }

    public ResolvedFieldConfiguration FindConfigurationForType(Type type)
    {
        // Naming-convention mapping does not carry explicit per-type configuration.
        return null;
    }

    /// <summary>
    /// Only the first character changes, so "URL" becomes "uRL", and null or empty input is
    /// returned unchanged.
    /// </summary>
    private string ToCamelCase(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return value;
        }

        if (value.Length == 1)
        {
            return char.ToLowerInvariant(value[0]).ToString();
        }

        return char.ToLowerInvariant(value[0]) + value[1..];
    }
}
