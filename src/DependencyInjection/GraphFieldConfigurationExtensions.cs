/*
 * Decides whether an entry's ObjectType covers a model type: by exact type, by any class in the
 * model type's base chain, or by an implemented interface. IsPathOrSubPath compares dotted
 * property paths on segment boundaries. One model type usually matches several entries; a PageData
 * subclass matches the PageData entry through its base chain and interface entries such as
 * IContent through IsAssignableFrom.
 */
using System;

namespace Dalnonix.Graph.Cms.Query.DependencyInjection
{
    /// <summary>
    /// Extension methods for GraphFieldConfiguration
    /// </summary>
    internal static class GraphFieldConfigurationExtensions
    {
        /// <summary>
        /// Checks if this configuration applies to the given .NET type
        /// Checks if parameter type implements or inherits from config.ObjectType
        /// </summary>
        /// <param name="config">GraphFieldConfiguration</param>
        /// <param name="type">.NET type</param>
        public static bool AppliesTo(this GraphFieldConfiguration config, Type type)
        {
            // Entries whose names have not yet been resolved into a Type match nothing.
            if (config.ObjectType == null)
            {
                return false;
            }

            // Direct match
            if (config.ObjectType == type)
            {
                return true;
            }

            // Check inheritance chain
            var baseType = type.BaseType;
            // The walk starts at the direct base class and goes up to object. For a class deriving
            // from ImageData, the first step already reaches the ImageData entry.
            while (baseType != null)
            {
                if (config.ObjectType == baseType)
                {
                    return true;
                }
                baseType = baseType.BaseType;
            }

            // Check interfaces
            if (config.ObjectType.IsInterface && config.ObjectType.IsAssignableFrom(type))
            {
                // A base-class chain never contains interfaces, so interface entries such as
                // IContent can only match here.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true if <paramref name="fieldName"/> is exactly equal to, or a
        /// dotted sub-path of, <paramref name="path"/>.
        ///
        /// Examples:
        ///   IsPathOrSubPath("MetaData", "MetaData")               → true  (exact)
        ///   IsPathOrSubPath("MetaData.Description", "MetaData")   → true  (sub-path)
        ///   IsPathOrSubPath("MetaDataFoo", "MetaData")            → false (not a dot boundary)
        /// </summary>
        public static bool IsPathOrSubPath(string fieldName, string path) =>
            fieldName == path
            || (fieldName.Length > path.Length
                && fieldName[path.Length] == '.'
                && fieldName.StartsWith(path, StringComparison.Ordinal));
    }
}
