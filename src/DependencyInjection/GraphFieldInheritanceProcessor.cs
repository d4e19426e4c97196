/*
 * Fills each entry's GraphFieldNameMappings with keys it lacks, taken from the entry for its
 * InheritedObjectType and from entries for the interfaces its ObjectType implements. It repeats
 * whole passes over the list until a pass adds nothing. Keys are only ever added, never replaced,
 * so an entry's own mappings win over inherited ones. The list is changed in place. ObjectType and
 * InheritedObjectType must already be set, because entries that hold only type names are skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dalnonix.Graph.Cms.Query.DependencyInjection
{
    /// <summary>
    /// Processes inheritance for graph field configurations
    /// </summary>
    internal static class GraphFieldInheritanceProcessor
    {
        /// <summary>
        /// Processes configuration inheritance until no more changes occur.
        /// Iterates until convergence (repeated passes that propagate mappings from
        /// InheritedObjectType/interfaces), since a child may inherit from another
        /// child that itself has InheritedObjectType set — a depth-capped single pass
        /// would silently leave such chains incomplete.
        /// </summary>
        /// <param name="configurations">The list of configurations to process</param>
        public static void ProcessInheritance(List<GraphFieldConfiguration> configurations)
        {
            // For the twelve default entries alone the cap is 24 passes; five or fewer entries
            // still get 10.
            int maxPasses = Math.Max(configurations.Count * 2, 10);
            int pass = 0;
            bool hasChanges = true;

            while (hasChanges && pass < maxPasses)
            {
                hasChanges = false;
                pass++;

                foreach (var config in configurations)
                {
                    if (config.InheritedObjectType != null)
                    {
                        if (InheritFromParent(config, configurations))
                        {
                            hasChanges = true;
                        }
                    }

                    if (InheritFromInterfaces(config, configurations))
                    {
                        hasChanges = true;
                    }
                }
            }

            // The exception is thrown only when the cap is reached and the last pass still added a
            // key; a pass that adds nothing ends the loop earlier. A chain such as ExperienceData
            // to PageData to IChangeTrackable needs an extra pass for each link where the child
            // comes before its parent in the list, plus a final pass that finds no change.
            if (hasChanges && pass >= maxPasses)
            {
                throw new InvalidOperationException(
                    $"Graph field inheritance processing did not converge after {maxPasses} passes " +
                    $"({configurations.Count} configurations). This indicates either a circular " +
                    "inheritance dependency (e.g., type A inherits from B which inherits from A) " +
                    "or an unexpectedly deep inheritance hierarchy. Check your GraphFieldConfiguration " +
                    "for circular InheritedObjectType references or reduce inheritance depth.");
            }
        }

        private static bool InheritFromParent(GraphFieldConfiguration config, List<GraphFieldConfiguration> configurations)
        {
            // Only the first entry with that ObjectType is used, so when ObjectType values repeat,
            // the later entries never act as a parent.
            var parentConfig = configurations.FirstOrDefault(o => o.ObjectType == config.InheritedObjectType);
            if (parentConfig?.GraphFieldNameMappings == null)
            {
                return false;
            }

            config.GraphFieldNameMappings ??= [];
            return AddMappingsFromSource(config.GraphFieldNameMappings, parentConfig.GraphFieldNameMappings);
        }

        private static bool InheritFromInterfaces(GraphFieldConfiguration config, List<GraphFieldConfiguration> configurations)
        {
            // Interface entries do not receive their base interfaces' keys here; they can gain
            // keys only through InheritedObjectType.
            if (config.ObjectType == null || config.ObjectType.IsInterface)
            {
                return false;
            }

            bool hasChanges = false;
            var interfaces = config.ObjectType.GetInterfaces();
            foreach (var interfaceType in interfaces)
            {
                var interfaceConfig = configurations.FirstOrDefault(o => o.ObjectType == interfaceType);
                if (interfaceConfig?.GraphFieldNameMappings == null)
                {
                    continue;
                }

                config.GraphFieldNameMappings ??= [];
                if (AddMappingsFromSource(config.GraphFieldNameMappings, interfaceConfig.GraphFieldNameMappings))
                {
                    hasChanges = true;
                }
            }

            return hasChanges;
        }

        private static bool AddMappingsFromSource(Dictionary<string, string> targetMappings, Dictionary<string, string> sourceMappings)
        {
            bool hasChanges = false;

            foreach (var mapping in sourceMappings)
            {
                // An existing key keeps its value, so a child that maps ChangedBy itself is not
                // overwritten by a parent's ChangedBy.
                if (!targetMappings.ContainsKey(mapping.Key))
                {
                    targetMappings[mapping.Key] = mapping.Value;
                    hasChanges = true;
                }
            }

            return hasChanges;
        }

    }
}
