/*
 * Accepts a facet selector only when the selected member resolves to Queryable or Searchable
 * indexing, and otherwise throws InvalidFacetFieldException. IsFacetable handles ordinary members,
 * taking the indexing type from the supplied mapping when it sets one and otherwise from the
 * property's attributes. ValidateComputedFieldIndexingType handles computed fields by looking up
 * their path in the mapping configuration for the source type.
 */
using System.Linq.Expressions;
using System.Reflection;
using EPiServer.DataAbstraction;
using Dalnonix.Graph.Cms.Query.Configuration;
using Dalnonix.Graph.Cms.Query.Linq.Mapping;

namespace Dalnonix.Graph.Cms.Query.Utilities.Validators;

internal sealed class FacetValidator
{
    public FacetValidator IsFacetable<T, TProperty>(Expression<Func<T, TProperty>> selector, GraphFieldMapping fieldMapping)
    {
        ArgumentNullException.ThrowIfNull(selector);
        ArgumentNullException.ThrowIfNull(fieldMapping);

        var property = ExpressionHelper.ResolveMember(selector);
        // An explicit mapping value overrides the attributes; a field rather than a property, with
        // no mapping value, yields null and is refused.
        var indexingType = fieldMapping.IndexingType ??
                           (property.Member is PropertyInfo propertyInfo ? ExpressionHelper.ResolveEffectiveIndexingType(propertyInfo, null) : null);

        if (indexingType is IndexingType.Queryable or IndexingType.Searchable)
        {
            return this;
        }

        // The declaring type names the class that defines the member and falls back to T.
        throw new InvalidFacetFieldException(
            property.Member.Name,
            property.Member.DeclaringType ?? typeof(T)
        );
    }

    /// <summary>
    /// Validates that the computed field's explicit FieldMapping IndexingType is Queryable or Searchable.
    /// Computed fields are projected (not indexed), so only Queryable and Searchable make sense semantically.
    /// </summary>
    /// <param name="computedFieldPath">The C# property name of the computed field</param>
    /// <param name="sourceType">The source type containing the computed field</param>
    /// <param name="fieldMapping">Field mapping to look up configuration</param>
    /// <returns>The validator for chaining</returns>
    internal FacetValidator ValidateComputedFieldIndexingType(string computedFieldPath, Type sourceType, IFieldMapping fieldMapping)
    {
        var fieldConfig = fieldMapping.FindConfigurationForType(sourceType);
        // No configuration for the type, or no entry for the path, lets the computed field pass
        // unchecked.
        if (fieldConfig == null)
        {
            return this;
        }

        if (!fieldConfig.FieldMappingsByProperty.TryGetValue(computedFieldPath, out var computedFieldMapping))
        {
            return this;
        }

        // An unset IndexingType becomes the enum default and passes only if that default is one of
        // the two accepted values.
        var effectiveIndexingType = computedFieldMapping.IndexingType.GetValueOrDefault();
        if (effectiveIndexingType is not (IndexingType.Queryable or IndexingType.Searchable))
        {
            throw new InvalidFacetFieldException(
                $"Computed field '{computedFieldPath}' on type '{sourceType.Name}' cannot be used with Facet(). " +
                $"Facet requires IndexingType.Queryable or IndexingType.Searchable, but this field is registered with IndexingType.{effectiveIndexingType}.",
                computedFieldPath, sourceType);
        }

        return this;
    }
}
