/*
 * Copies field mappings from configured ancestors into each configuration in place, repeating
 * passes until one adds nothing. Classes draw from every configured base class, nearest first, and
 * then from every interface they implement. Interfaces draw from the interfaces they extend. A
 * type's own mappings always win. On a name clash the first source visited wins, so a nearer base
 * class beats a farther one and any base class beats an interface.
 */
using System.Reflection;

namespace Dalnonix.Graph.Cms.Query.Configuration;

internal static class FieldInheritanceProcessor
{
    public static void ProcessInheritance(List<GraphTypeConfiguration> configurations)
    {
        // Maximum iterations is proportional to the total number of configurations,
        // with a generous multiplier to cover complex inheritance trees.
        var maxIterations = Math.Max(configurations.Count * 2, 10);
        var iteration = 0;
        var hasChanges = true;

        while (hasChanges && iteration < maxIterations)
        {
            hasChanges = false;
            iteration++;

            foreach (var config in configurations)
            {
                if (InheritFromParentTypes(config, configurations))
                {
                    hasChanges = true;
                }
            }
        }

        // Throws only when the last allowed pass still changed something. Example: 3
        // configurations allow max(6, 10) = 10 passes.
        if (hasChanges && iteration >= maxIterations)
        {
            throw new InvalidOperationException(
                $"Graph field inheritance processing did not converge after {maxIterations} passes " +
                $"({configurations.Count} configurations). This indicates either a circular " +
                "inheritance dependency or an unexpectedly deep inheritance hierarchy.");
        }
    }

    /// <summary>
    /// Only ancestors with their own configuration contribute. The walk continues past unconfigured
    /// ones, so a grandparent's mappings still reach a grandchild.
    /// </summary>
    private static List<GraphTypeConfiguration> CollectInheritanceSources(
        Type type,
        List<GraphTypeConfiguration> configurations)
    {
        var sources = new List<GraphTypeConfiguration>();

        // base class chain
        var baseType = type.BaseType;
        while (baseType is not null && baseType != typeof(object))
        {
            var baseConfig = configurations.FirstOrDefault(c => c.ObjectType == baseType);
            if (baseConfig?.FieldMappings is not null)
            {
                sources.Add(baseConfig);
            }

            baseType = baseType.BaseType;
        }

        // interfaces
        var interfaces = type.GetInterfaces();
        for (var i = 0; i < interfaces.Length; i++)
        {
            var interfaceType = interfaces[i];
            var interfaceConfig = configurations.FirstOrDefault(c => c.ObjectType == interfaceType);
            if (interfaceConfig?.FieldMappings is not null)
            {
                sources.Add(interfaceConfig);
            }
        }

        return sources;
    }

    private static List<GraphTypeConfiguration> CollectInterfaceInheritanceSources(
        Type interfaceType,
        List<GraphTypeConfiguration> configurations)
    {
        var sources = new List<GraphTypeConfiguration>();
        // GetInterfaces on an interface returns every interface it inherits, directly or
        // indirectly, so the whole chain is covered.
        var parentInterfaces = interfaceType.GetInterfaces();

        for (var i = 0; i < parentInterfaces.Length; i++)
        {
            var parentInterface = parentInterfaces[i];
            var parentConfig = configurations.FirstOrDefault(c => c.ObjectType == parentInterface);
            if (parentConfig?.FieldMappings is not null)
            {
                sources.Add(parentConfig);
            }
        }

        return sources;
    }

    private static bool InheritFromParentTypes(GraphTypeConfiguration config, List<GraphTypeConfiguration> configurations)
    {
        var changed = false;

        // interfaces extend other interfaces - walk the interface inheritance chain
        var inheritanceSources = config.ObjectType.IsInterface
            ? CollectInterfaceInheritanceSources(config.ObjectType, configurations)
            : CollectInheritanceSources(config.ObjectType, configurations);

        foreach (var sourceConfig in inheritanceSources)
        {
            if (AddFieldMappingsFromSource(config, sourceConfig))
            {
                changed = true;
            }
        }

        return changed;
    }

    /// <summary>
    /// Adds the source mappings whose PropertyName the target lacks, sharing the same record
    /// instances. Names are compared ordinally and case-sensitively. The returned flag tells the
    /// outer loop to run another pass.
    /// </summary>
    private static bool AddFieldMappingsFromSource(GraphTypeConfiguration targetConfig, GraphTypeConfiguration sourceConfig)
    {
        var addedAny = false;

        foreach (var sourceMapping in sourceConfig.FieldMappings)
        {
            // only add if target doesn't already have this property
            if (targetConfig.FieldMappings.Any(m => m.PropertyName == sourceMapping.PropertyName))
            {
                continue;
            }

            targetConfig.FieldMappings.Add(sourceMapping);
            addedAny = true;
        }

        return addedAny;
    }
}
