/*
 * Sets out how query members and types become service field names, with default bodies so that
 * implementers only need to supply the name and configuration lookups.
 */
using System.Linq.Expressions;
using Dalnonix.Graph.Cms.Query.Configuration;

namespace Dalnonix.Graph.Cms.Query.Linq.Mapping;

internal interface IFieldMapping
{
    string GetFieldName(Type type, MemberExpression memberExpression);
    /// <summary>
    /// Resolves the object name for a whole type, as opposed to a member path.
    /// </summary>
    string GetFieldName(Type type);
    ResolvedFieldConfiguration FindConfigurationForType(Type type);

    /// <summary>
    /// Returns the full field mapping for a selected member.
    /// Only mappings that implement this (e.g. <see cref="GraphFieldConfigurationMapping"/>) return a
    /// mapping; other mappings raise <see cref="NotImplementedException"/>.
    /// </summary>
    GraphFieldMapping GetMapping(Type type, MemberExpression memberExpression)
        => throw new NotImplementedException($"{GetType().Name} does not implement {nameof(GetMapping)}.");

    // Default to the raw path; GraphFieldConfigurationMapping
    // (which consults the configuration mappings) overrides this.
    public string GetComputedFieldName(Type type, string computedFieldPath) => computedFieldPath;
}
