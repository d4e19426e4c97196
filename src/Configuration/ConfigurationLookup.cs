/*
 * Picks the field-mapping configuration that applies to a CLR type from a set of resolved
 * configurations. An exact ObjectType match wins outright. Otherwise the nearest base class with a
 * matching configuration is found, interface configurations are merged separately, and when both
 * exist the base class entries take priority. Merged results are new ResolvedFieldConfiguration
 * objects bound to the requested type, so the inputs are left unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dalnonix.Graph.Cms.Query.Configuration;

/// <summary>
///     Helper class for looking up configurations with interface inheritance support.
/// </summary>
internal static class ConfigurationLookup
{
    /// <summary>
    /// configurations is enumerated several times, so a lazily built sequence runs again on each
    /// pass.
    /// </summary>
    public static ResolvedFieldConfiguration? FindMostSpecificConfiguration(
        Type type,
        IEnumerable<ResolvedFieldConfiguration> configurations)
    {
        // 1. Exact type match (highest priority)
        foreach (ResolvedFieldConfiguration config in configurations)
        {
            // Returns the first exact match without merging, even when base classes or interfaces
            // also have configurations.
            if (config.ObjectType == type)
            {
                return config;
            }
        }

        // 2. Check base classes
        Type? currentType = type.BaseType;
        ResolvedFieldConfiguration? baseClassConfig = null;

        // Walks up from the immediate base class and stops before object, so a configuration for
        // object is never used here. The nearest ancestor wins: for C : B : A with configurations
        // covering both B and A, B is chosen.
        while (currentType is not null && currentType != typeof(object))
        {
            foreach (ResolvedFieldConfiguration config in configurations)
            {
                // Base classes are matched through ApplicableTypes, whereas exact and interface
                // matches compare ObjectType.
                if (config.ApplicableTypes.Contains(currentType))
                {
                    baseClassConfig = config;
                    break;
                }
            }

            if (baseClassConfig is not null)
            {
                break;
            }

            currentType = currentType.BaseType;
        }

        // 3. Check interfaces and merge configurations from multiple interfaces
        ResolvedFieldConfiguration? interfaceConfig = MergeInterfaceConfigurations(type, configurations);

        // 4. Merge base class and interface configurations if both exist
        if (baseClassConfig is not null && interfaceConfig is not null)
        {
            // Base class config should override interface config for conflicting properties
            return MergeBaseAndInterfaceConfigurations(baseClassConfig, interfaceConfig, type);
        }

        // When only one kind is found, that one is returned. A base class configuration comes back
        // as stored, with its own ObjectType, whereas an interface result is already a copy bound
        // to type. If neither is found, the result is null.
        return baseClassConfig ?? interfaceConfig;
    }

    private static ResolvedFieldConfiguration MergeBaseAndInterfaceConfigurations(
        ResolvedFieldConfiguration baseConfig,
        ResolvedFieldConfiguration interfaceConfig,
        Type type)
    {
        // Base class config takes precedence for conflicting properties
        Dictionary<string, GraphFieldMapping> mergedMappings = new(baseConfig.FieldMappingsByProperty);

        // Add interface mappings that don't conflict with base class
        foreach (KeyValuePair<string, GraphFieldMapping> kvp in interfaceConfig.FieldMappingsByProperty)
        {
            // For example, base {Title=A} and interface {Title=B, Summary=C} merge to {Title=A,
            // Summary=C}.
            if (!mergedMappings.ContainsKey(kvp.Key))
            {
                mergedMappings[kvp.Key] = kvp.Value;
            }
        }

        return new ResolvedFieldConfiguration
        {
            ObjectType = type,
            ObjectGraphName = null, // Will be set by GraphValueCache
            FieldMappingsByProperty = mergedMappings,
            ApplicableTypes = [type]
        };
    }

    private static ResolvedFieldConfiguration? MergeInterfaceConfigurations(
        Type type,
        IEnumerable<ResolvedFieldConfiguration> configurations)
    {
        List<ResolvedFieldConfiguration> interfaceConfigs = [];

        // Find all configurations for interfaces that this type implements
        foreach (Type interfaceType in type.GetInterfaces())
        {
            foreach (ResolvedFieldConfiguration config in configurations)
            {
                // GetInterfaces also returns interfaces inherited from base classes and other
                // interfaces. Only the first configuration per interface is taken, and "first
                // interface" below means first in the order GetInterfaces returns them.
                if (config.ObjectType == interfaceType)
                {
                    interfaceConfigs.Add(config);

                    break;
                }
            }
        }

        if (interfaceConfigs.Count == 0)
        {
            return null;
        }

        // Even a single interface result gets a fresh dictionary, so later edits to it do not
        // reach the source configuration.
        if (interfaceConfigs.Count == 1)
        {
            // Single interface - return a copy with the actual type
            ResolvedFieldConfiguration source = interfaceConfigs[0];

            return new ResolvedFieldConfiguration
            {
                ObjectType = type,
                ObjectGraphName = null, // Will be set by GraphValueCache
                FieldMappingsByProperty = new Dictionary<string, GraphFieldMapping>(source.FieldMappingsByProperty),
                ApplicableTypes = [type]
            };
        }

        // Multiple interfaces - merge configurations
        // Union merge: combine all field mappings from all interfaces
        Dictionary<string, GraphFieldMapping> mergedMappings = [];

        foreach (ResolvedFieldConfiguration config in interfaceConfigs)
        {
            foreach (KeyValuePair<string, GraphFieldMapping> kvp in config.FieldMappingsByProperty)
            {
                // For example, IA {Title=x} and IB {Title=y, Body=z} give {Title=x, Body=z}.
                if (!mergedMappings.ContainsKey(kvp.Key))
                {
                    mergedMappings[kvp.Key] = kvp.Value;

                    continue;
                }

                // Conflict detected - first interface wins
            }
        }

        return new ResolvedFieldConfiguration
        {
            ObjectType = type,
            ObjectGraphName = null, // Will be set by GraphValueCache
            FieldMappingsByProperty = mergedMappings,
            ApplicableTypes = [type]
        };
    }
}
