/*
 * Checks the fields that filter criteria and order-by clauses use against the per-type field
 * configuration, and throws NotSupportedException when a field's resolved indexing type rules it
 * out. ValidateAllFields flattens a criteria tree into leaf and field-name pairs and checks each
 * one. Every lookup runs three passes: the exact property-path key, then the exact graph field
 * name, then the first entry whose key or graph name IsPathOrSubPath matches. The indexing type
 * comes from the mapping, then from the property through ExpressionHelper, and otherwise falls
 * back to Default. Filtering rejects Disabled and Default, while sorting rejects only Disabled.
 */
using EPiServer.DataAbstraction;
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Configuration;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;
using Dalnonix.Graph.Cms.Query.Linq.Mapping;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Dalnonix.Graph.Cms.Query.Linq.Request;

/// <summary>
/// Validates that fields used in WHERE clauses have IndexingType.Queryable.
/// Ensures fields cannot be filtered unless they are explicitly marked as queryable.
/// IndexingType.Default is only for query results, not filtering, so it's not allowed in WHERE clauses.
/// Resolves IndexingType from the field mapping or from property attributes/conventions.
/// </summary>
internal static class WhereClauseValidator
{
    /// <summary>
    /// If either criteria or sourceType is null there is nothing to check, so the method returns
    /// without error. Fields are always checked with allowComplexExpandable false, so here a
    /// Default-indexed complex-expandable property is rejected.
    /// </summary>
    public static void ValidateAllFields(
        IGraphQlCriteria criteria,
        Type sourceType,
        IFieldMapping fieldMapping,
        IReadOnlySet<IGraphQlCriteria> validatedComputedCriteria = null)
    {
        if (criteria == null || sourceType == null)
        {
            return;
        }

        var fieldReferences = ExtractFieldReferences(criteria);

        foreach (var (fieldCriteria, fieldName) in fieldReferences)
        {
            // Leaves that the caller has already validated as computed criteria are skipped. The
            // set is checked against the leaf objects that ExtractFieldReferences yields, so a
            // boosted or negated leaf is matched by its inner criteria and not by its wrapper.
            if (validatedComputedCriteria != null && validatedComputedCriteria.Contains(fieldCriteria))
            {
                continue;
            }

            ValidateField(fieldName, sourceType, fieldMapping, allowComplexExpandable: false);
        }
    }

    /// <summary>
    /// Blank names are ignored. When allowComplexExpandable is true, a Default-indexed property
    /// whose type AutocompleteTypeRegistry treats as complex-expandable is accepted.
    /// </summary>
    public static void ValidateSingleField(string fieldName, Type sourceType, IFieldMapping fieldMapping, bool allowComplexExpandable = false)
    {
        if (string.IsNullOrWhiteSpace(fieldName))
        {
            return;
        }

        ValidateField(fieldName, sourceType, fieldMapping, allowComplexExpandable);
    }

    /// <summary>
    /// Uses the looser sorting rule, under which only Disabled fields are rejected.
    /// </summary>
    public static void ValidateSingleFieldForOrderBy(string fieldName, Type sourceType, IFieldMapping fieldMapping)
    {
        if (string.IsNullOrWhiteSpace(fieldName))
        {
            return;
        }

        ValidateFieldForOrderBy(fieldName, sourceType, fieldMapping);
    }

    /// <summary>
    /// Walks the tree recursively: And and Or concatenate their children, and Not and Boosted
    /// unwrap to their inner criteria. For example, And(Equals a, Not(Range b)) yields (Equals, a)
    /// and (Range, b). Criteria types that are not listed yield nothing and so are never validated.
    /// </summary>
    private static IEnumerable<(IGraphQlCriteria Criteria, string FieldName)> ExtractFieldReferences(IGraphQlCriteria criteria)
    {
        return criteria switch
        {
            EqualsCriteria ec => new[] { (criteria, ec.Field) },
            NotEqualsCriteria nec => new[] { (criteria, nec.Field) },
            ContainsCriteria cc => new[] { (criteria, cc.Field) },
            StartsWithCriteria swc => new[] { (criteria, swc.Field) },
            EndsWithCriteria ewc => new[] { (criteria, ewc.Field) },
            LikeCriteria lc => new[] { (criteria, lc.Field) },
            RangeCriteria rc => new[] { (criteria, rc.Field) },
            InCriteria ic => new[] { (criteria, ic.Field) },
            ExistCriteria exc => new[] { (criteria, exc.Field) },
            DecayCriteria dc => new[] { (criteria, dc.FieldName) },
            FactorCriteria fc => new[] { (criteria, fc.FieldName) },
            AndCriteria and => and.Criteria.SelectMany(ExtractFieldReferences),
            OrCriteria or => or.Criteria.SelectMany(ExtractFieldReferences),
            NotCriteria not => ExtractFieldReferences(not.Inner),
            BoostedCriteria boosted => ExtractFieldReferences(boosted.InnerCriteria),
            _ => Array.Empty<(IGraphQlCriteria, string)>()
        };
    }

    private static void ValidateField(string fieldName, Type sourceType, IFieldMapping fieldMapping, bool allowComplexExpandable)
    {
        if (string.IsNullOrWhiteSpace(fieldName))
        {
            return;
        }

        // When the type has no configuration, nothing is checked and every field passes.
        var config = fieldMapping.FindConfigurationForType(sourceType);
        if (config == null)
        {
            return;
        }

        if (config.FieldMappingsByProperty.TryGetValue(fieldName, out var mapping))
        {
            ValidateIndexingType(mapping, sourceType, allowComplexExpandable);
            return;
        }

        // The second pass scans linearly for a graph name that matches exactly, so "title" finds
        // the entry keyed "Title".
        foreach (var kvp in config.FieldMappingsByProperty)
        {
            if (kvp.Value.GraphFieldName == fieldName)
            {
                ValidateIndexingType(kvp.Value, sourceType, allowComplexExpandable);
                return;
            }
        }

        // The third pass takes the first match in dictionary enumeration order, and for each entry
        // it tests the key before the graph name. A name that matches none of the three passes
        // passes silently.
        foreach (var kvp in config.FieldMappingsByProperty)
        {
            if (fieldName.IsPathOrSubPath(kvp.Key))
            {
                ValidateMatchedField(fieldName, kvp.Key, kvp.Value, sourceType, allowComplexExpandable);
                return;
            }

            if (fieldName.IsPathOrSubPath(kvp.Value.GraphFieldName))
            {
                ValidateMatchedField(fieldName, kvp.Value.GraphFieldName, kvp.Value, sourceType, allowComplexExpandable);
                return;
            }
        }
    }

    private static void ValidateMatchedField(
        string fullFieldPath,
        string matchedPath,
        GraphFieldMapping parentMapping,
        Type sourceType,
        bool allowComplexExpandable)
    {
        // Equal lengths mean the name is the matched path itself and not a sub-path, so the
        // ordinary rule applies.
        if (fullFieldPath.Length == matchedPath.Length)
        {
            ValidateIndexingType(parentMapping, sourceType, allowComplexExpandable);
            return;
        }

        var parentIndexingType = ResolveIndexingTypeFromMapping(parentMapping, sourceType);
        // A Disabled parent blocks every sub-path, so the parent's own check throws here.
        // Otherwise the parent's Default or Queryable setting does not decide, and the
        // sub-property's own setting does.
        if (parentIndexingType == IndexingType.Disabled)
        {
            ValidateIndexingType(parentMapping, sourceType, allowComplexExpandable);
            return;
        }

        ValidateSubPropertyIfRegisteredParent(fullFieldPath, matchedPath, parentMapping, sourceType, allowComplexExpandable);
    }

    /// <summary>
    /// Mirrors ValidateField's three passes. A sub-path match checks only the parent mapping, and
    /// the sub-property itself is never inspected.
    /// </summary>
    private static void ValidateFieldForOrderBy(string fieldName, Type sourceType, IFieldMapping fieldMapping)
    {
        if (string.IsNullOrWhiteSpace(fieldName))
        {
            return;
        }

        var config = fieldMapping.FindConfigurationForType(sourceType);
        if (config == null)
        {
            return;
        }

        if (config.FieldMappingsByProperty.TryGetValue(fieldName, out var mapping))
        {
            ValidateIndexingTypeForOrderBy(mapping, sourceType);
            return;
        }

        foreach (var kvp in config.FieldMappingsByProperty)
        {
            if (kvp.Value.GraphFieldName == fieldName)
            {
                ValidateIndexingTypeForOrderBy(kvp.Value, sourceType);
                return;
            }
        }

        foreach (var kvp in config.FieldMappingsByProperty)
        {
            if (fieldName.IsPathOrSubPath(kvp.Key))
            {
                ValidateIndexingTypeForOrderBy(kvp.Value, sourceType);
                return;
            }

            if (fieldName.IsPathOrSubPath(kvp.Value.GraphFieldName))
            {
                ValidateIndexingTypeForOrderBy(kvp.Value, sourceType);
                return;
            }
        }
    }

    /// <summary>
    /// Throws for Disabled, using the mapping's custom DisabledErrorMessage when it has one. Throws
    /// for Default unless the complex-expandable exemption applies. Any other indexing type passes.
    /// </summary>
    private static void ValidateIndexingType(GraphFieldMapping mapping, Type sourceType, bool allowComplexExpandable)
    {
        var effectiveIndexingType = ResolveIndexingTypeFromMapping(mapping, sourceType);

        if (effectiveIndexingType == IndexingType.Disabled)
        {
            throw new NotSupportedException(
                mapping.DisabledErrorMessage ??
                $"Property '{mapping.PropertyName}' (mapped to '{mapping.GraphFieldName}') on type '{sourceType.Name}' cannot be used in WHERE clause. " +
                $"This field has IndexingType.Disabled and is completely excluded from indexing.");
        }

        if (effectiveIndexingType == IndexingType.Default)
        {
            if (allowComplexExpandable && IsComplexExpandableProperty(mapping.PropertyName, sourceType))
            {
                return;
            }

            throw new NotSupportedException(
                $"Property '{mapping.PropertyName}' (mapped to '{mapping.GraphFieldName}') on type '{sourceType.Name}' cannot be used in WHERE clause. " +
                $"This field is only available in query results and cannot be used in filter input. " +
                $"IndexingType.Default does not support filtering.");
        }
    }

    /// <summary>
    /// Returns false when any segment of the dotted path does not resolve to a property.
    /// </summary>
    private static bool IsComplexExpandableProperty(string propertyPath, Type sourceType)
    {
        var property = FindPropertyInfo(propertyPath, sourceType);
        return property != null && AutocompleteTypeRegistry.IsComplexExpandableType(property.PropertyType);
    }

    private static void ValidateIndexingTypeForOrderBy(GraphFieldMapping mapping, Type sourceType)
    {
        var effectiveIndexingType = ResolveIndexingTypeFromMapping(mapping, sourceType);

        if (effectiveIndexingType == IndexingType.Disabled)
        {
            throw new NotSupportedException(
                mapping.DisabledErrorMessage ??
                $"Property '{mapping.PropertyName}' (mapped to '{mapping.GraphFieldName}') on type '{sourceType.Name}' cannot be used in ORDER BY clause. " +
                $"This field has IndexingType.Disabled and is completely excluded from indexing.");
        }
    }

    /// <summary>
    /// Resolves the parent's return type by reflection and checks the next property below the
    /// parent. Anything it cannot resolve is let through.
    /// </summary>
    private static void ValidateSubPropertyIfRegisteredParent(
        string fullFieldPath,
        string parentPath,
        GraphFieldMapping parentMapping,
        Type sourceType,
        bool allowComplexExpandable)
    {
        if (fullFieldPath.Length <= parentPath.Length)
        {
            return;
        }

        // Skips the parent path and one separator character. For example, with "Author.Name" and
        // parent "Author" (length 6), the slice starts at index 7 and gives "Name".
        var remainder = fullFieldPath[(parentPath.Length + 1)..];
        // The remainder is empty when the path ends with a separator, for example "Author.".
        if (string.IsNullOrEmpty(remainder))
        {
            return;
        }

        var returnType = ResolveParentReturnType(parentMapping.PropertyName, sourceType);
        if (returnType == null)
        {
            return;
        }

        // Only the first segment below the parent is checked, so "Author.Address.City" checks
        // Address and never City.
        var firstSegment = remainder.Split('.')[0];
        // Unlike FindPropertyInfo, this lookup does not fall back to interfaces. A sub-property it
        // cannot find passes.
        var subProperty = returnType.GetProperty(firstSegment, BindingFlags.Public | BindingFlags.Instance);
        if (subProperty == null)
        {
            return;
        }

        // When the property carries no indexing type, it is treated as Default, so an unannotated
        // sub-property is rejected for filtering.
        var effectiveIndexingType = ExpressionHelper.ResolveEffectiveIndexingType(subProperty, null)
            ?? IndexingType.Default;

        // Allow Default so complex-expandable types can pass; IsComplexExpandableType is the
        // gate here, not the indexing type.
        if (allowComplexExpandable
            && effectiveIndexingType == IndexingType.Default
            && AutocompleteTypeRegistry.IsComplexExpandableType(subProperty.PropertyType))
        {
            return;
        }

        if (effectiveIndexingType is IndexingType.Disabled or IndexingType.Default)
        {
            throw new NotSupportedException(
                $"Property '{remainder}' on type '{returnType.Name}' " +
                $"(accessed via '{parentMapping.PropertyName}') cannot be used in WHERE clause. " +
                $"This field has IndexingType.{effectiveIndexingType} and does not support filtering. " +
                $"Add [IndexingType(IndexingType.Queryable)] to the property to enable filtering.");
        }
    }

    /// <summary>
    /// Public instance methods are tried before properties. A Task&lt;T&gt; return type is
    /// unwrapped to T, so an async accessor exposes its result type.
    /// </summary>
    private static Type ResolveParentReturnType(string parentPropertyName, Type sourceType)
    {
        var method = sourceType.GetMethod(parentPropertyName, BindingFlags.Public | BindingFlags.Instance);
        if (method != null)
        {
            var returnType = method.ReturnType;
            if (returnType.IsGenericType
                && returnType.GetGenericTypeDefinition() == typeof(System.Threading.Tasks.Task<>))
            {
                returnType = returnType.GetGenericArguments()[0];
            }

            return returnType;
        }

        var property = sourceType.GetProperty(parentPropertyName, BindingFlags.Public | BindingFlags.Instance);
        return property?.PropertyType;
    }

    /// <summary>
    /// Priority is the explicit mapping value, then the property's own resolution through
    /// ExpressionHelper, then Default. A property that cannot be found therefore counts as Default
    /// and fails filter validation.
    /// </summary>
    private static IndexingType ResolveIndexingTypeFromMapping(GraphFieldMapping mapping, Type sourceType)
    {
        if (mapping.IndexingType.HasValue)
        {
            return mapping.IndexingType.Value;
        }

        var property = FindPropertyInfo(mapping.PropertyName, sourceType);
        if (property != null)
        {
            var resolved = ExpressionHelper.ResolveEffectiveIndexingType(property, null);
            if (resolved.HasValue)
            {
                return resolved.Value;
            }
        }

        return IndexingType.Default;
    }

    /// <summary>
    /// Walks a dotted path one segment at a time and returns the last segment's property, or null
    /// if any segment cannot be found.
    /// </summary>
    private static PropertyInfo FindPropertyInfo(string propertyPath, Type sourceType)
    {
        var parts = propertyPath.Split('.');
        var currentType = sourceType;
        PropertyInfo property = null;

        foreach (var part in parts)
        {
            property = currentType.GetProperty(part, BindingFlags.Public | BindingFlags.Instance);
            if (property == null)
            {
                // Type.GetProperty on an interface type does not search its base interfaces, so
                // those are searched explicitly.
                foreach (var iface in currentType.GetInterfaces())
                {
                    property = iface.GetProperty(part);
                    if (property != null)
                    {
                        break;
                    }
                }

                if (property == null)
                {
                    return null;
                }
            }

            // A single-segment path needs no type step. For longer paths, the current type
            // advances to each property's type in turn.
            if (parts.Length > 1)
            {
                currentType = property.PropertyType;
            }
        }

        return property;
    }
}
