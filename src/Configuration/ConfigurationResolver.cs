/*
 * Builds the field tables used for querying. ResolveConfigurations first lets
 * FieldInheritanceProcessor copy parent mappings into each explicit configuration in place, then
 * turns each configuration into a dictionary keyed by property name. ResolveForType starts from
 * the most specific of those tables for a type. It fills gaps from one metadata source: the
 * content-type repository for content types, or reflection attributes otherwise. Computed-field
 * conventions run after that. Each later source only adds missing fields or fills a null indexing
 * type, so explicit settings always win.
 */
using System.Reflection;
using EPiServer.DataAbstraction;
using EPiServer.DataAnnotations;
using EPiServer.Core;
using Dalnonix.Graph.Core.Configuration;

namespace Dalnonix.Graph.Cms.Query.Configuration;

internal static class ConfigurationResolver
{
    /// <summary>
    /// Inheritance must run before the dictionaries are built, or child types would lack parent
    /// fields. ToDictionary throws if a configuration still holds two mappings with the same
    /// PropertyName.
    /// </summary>
    public static List<ResolvedFieldConfiguration> ResolveConfigurations(GraphFieldConfigurationOptions options)
    {
        var graphTypeConfigurations = options.TypeConfigurations.Values.ToList();

        // First, handle inheritance by merging field mappings from parent types
        FieldInheritanceProcessor.ProcessInheritance(graphTypeConfigurations);

        var resolvedConfigurations = new List<ResolvedFieldConfiguration>();

        foreach (var graphTypeConfiguration in graphTypeConfigurations)
        {
            var resolvedConfig = new ResolvedFieldConfiguration
            {
                ObjectType = graphTypeConfiguration.ObjectType,
                ObjectGraphName = graphTypeConfiguration.ObjectGraphName,
                FieldMappingsByProperty = graphTypeConfiguration.FieldMappings.ToDictionary(
                    m => m.PropertyName,
                    m => m),
                ApplicableTypes = BuildApplicableTypesSet(graphTypeConfiguration.ObjectType)
            };
            resolvedConfigurations.Add(resolvedConfig);
        }

        return resolvedConfigurations;
    }

    /// <summary>
    /// Returns null only when no configuration matches and no source adds a field. The result
    /// always names the requested type as ObjectType, even when the matched table came from a base
    /// type or interface, and it keeps the matched graph name.
    /// </summary>
    public static ResolvedFieldConfiguration? ResolveForType(
        Type type,
        IReadOnlyList<ResolvedFieldConfiguration> existingConfigurations,
        IContentTypeRepository? contentTypeRepository = null,
        IGraphConventionsProvider? conventionInfoProvider = null)
    {
        var matchedConfig = ConfigurationLookup.FindMostSpecificConfiguration(type, existingConfigurations);
        // The table is copied, so discovery below never changes the shared resolved configuration.
        var mappings = matchedConfig is not null
            ? new Dictionary<string, GraphFieldMapping>(matchedConfig.FieldMappingsByProperty)
            : new Dictionary<string, GraphFieldMapping>();

        // Only one metadata source runs. A content type with no repository passed falls back to
        // reflection.
        if (typeof(IContentData).IsAssignableFrom(type)
            && contentTypeRepository is not null)
        {
            DiscoverFromContentTypeRepository(type, contentTypeRepository, mappings);
        }
        else
        {
            DiscoverFromReflection(type, mappings);
        }

        // Conventions run last. They add fields no earlier source gave and fill indexing types
        // still left null.
        DiscoverFromConventions(type, conventionInfoProvider, mappings);

        if (matchedConfig is null && mappings.Count == 0)
        {
            return null;
        }

        return new ResolvedFieldConfiguration
        {
            ObjectType = type,
            ObjectGraphName = matchedConfig?.ObjectGraphName,
            FieldMappingsByProperty = mappings,
            ApplicableTypes = BuildApplicableTypesSet(type)
        };
    }

    /// <summary>
    /// Walks from the type up through its base classes and loads the CMS content type for each. The
    /// most derived level is visited first, so its definitions take a field name. An existing
    /// mapping keeps its settings and only takes the definition's indexing type when its own is
    /// null.
    /// </summary>
    private static void DiscoverFromContentTypeRepository(
        Type targetType,
        IContentTypeRepository contentTypeRepository,
        Dictionary<string, GraphFieldMapping> mappings)
    {
        for (var current = targetType; current is not null && current != typeof(object); current = current.BaseType)
        {
            var contentType = contentTypeRepository.Load(current);
            if (contentType is null)
            {
                continue;
            }

            foreach (var propertyDef in contentType.PropertyDefinitions)
            {
                if (string.IsNullOrEmpty(propertyDef.Name))
                {
                    continue;
                }

                if (mappings.TryGetValue(propertyDef.Name, out var existing))
                {
                    if (!existing.IndexingType.HasValue)
                    {
                        mappings[propertyDef.Name] = existing with { IndexingType = propertyDef.IndexingType };
                    }
                }
                else
                {
                    mappings[propertyDef.Name] = new GraphFieldMapping(
                        propertyDef.Name,
                        propertyDef.Name,
                        propertyDef.IndexingType);
                }
            }
        }
    }

    /// <summary>
    /// Uses the same base-class walk, but DeclaredOnly makes each level report only its own
    /// properties, so derived declarations are seen first. Only properties with
    /// IndexingTypeAttribute are added. Unlike the repository path, an already mapped property is
    /// left untouched even when its indexing type is null.
    /// </summary>
    private static void DiscoverFromReflection(
        Type targetType,
        Dictionary<string, GraphFieldMapping> mappings)
    {
        for (var current = targetType; current is not null && current != typeof(object); current = current.BaseType)
        {
            var props = current.GetProperties(
                System.Reflection.BindingFlags.Public
                | System.Reflection.BindingFlags.Instance
                | System.Reflection.BindingFlags.DeclaredOnly);

            foreach (var prop in props)
            {
                if (mappings.ContainsKey(prop.Name))
                {
                    continue;
                }

                var indexingAttr = prop.GetCustomAttributes<IndexingTypeAttribute>().FirstOrDefault();
                if (indexingAttr is not null)
                {
                    mappings[prop.Name] = new GraphFieldMapping(
                        prop.Name,
                        prop.Name,
                        indexingAttr.IndexingType);
                }
            }
        }
    }

    /// <summary>
    /// Applies computed fields registered for the target type or for any type it is assignable to,
    /// such as a base class or interface.
    /// </summary>
    private static void DiscoverFromConventions(
        Type targetType,
        IGraphConventionsProvider? provider,
        Dictionary<string, GraphFieldMapping> mappings)
    {
        if (provider is null || provider.ComputedFields.Count == 0)
        {
            return;
        }

        var parsed = ConventionFieldParser.ParseAll(provider);
        if (parsed.Count == 0)
        {
            return;
        }

        var typeMatched = new List<ParsedComputedField>();
        foreach (var field in parsed)
        {
            if (targetType.IsAssignableTo(field.SourceType))
            {
                typeMatched.Add(field);
            }
        }

        if (typeMatched.Count == 0)
        {
            return;
        }

        // When multiple conventions register the same field name for related types,
        // prefer the one whose SourceType is most specific.
        var winners = new Dictionary<string, ParsedComputedField>(StringComparer.OrdinalIgnoreCase);
        foreach (var field in typeMatched)
        {
            if (winners.TryGetValue(field.FieldName, out var existing))
            {
                // Only a strictly more derived SourceType replaces the current winner. Between
                // unrelated types, such as an interface and a base class, the first registration
                // stays. Example: if B derives from A and both register Title, resolving for B
                // keeps B's entry in either order.
                if (field.SourceType.IsAssignableTo(existing.SourceType) && field.SourceType != existing.SourceType)
                {
                    winners[field.FieldName] = field;
                }
            }
            else
            {
                winners[field.FieldName] = field;
            }
        }

        foreach (var field in winners.Values)
        {
            if (mappings.TryGetValue(field.FieldName, out var existing))
            {
                // A field that is already known only gains the convention's indexing type. Its
                // sub-properties are not added in that case.
                if (!existing.IndexingType.HasValue)
                {
                    mappings[field.FieldName] = existing with { IndexingType = field.IndexingType };
                }

                continue;
            }

            mappings[field.FieldName] = new GraphFieldMapping(
                field.FieldName,
                field.FieldName,
                field.IndexingType);

            if (field.SubProperties is { Count: > 0 } subProperties)
            {
                foreach (var sub in subProperties)
                {
                    // Example: field Author with sub-property Name gives the key Author.Name.
                    var subKey = field.FieldName + "." + sub.PropertyName;
                    if (mappings.ContainsKey(subKey))
                    {
                        continue;
                    }

                    mappings[subKey] = new GraphFieldMapping(
                        subKey,
                        subKey,
                        sub.IndexingType);
                }
            }
        }
    }

    /// <summary>
    /// The set holds the type itself plus every interface it implements. Base classes are never
    /// included. An interface gets only itself, even if it extends others.
    /// </summary>
    private static HashSet<Type> BuildApplicableTypesSet(Type objectType)
    {
        var applicableTypes = new HashSet<Type> { objectType };

        if (objectType.IsInterface)
        {
            return applicableTypes;
        }

        foreach (var interfaceType in objectType.GetInterfaces())
        {
            applicableTypes.Add(interfaceType);
        }

        return applicableTypes;
    }
}
