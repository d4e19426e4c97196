/*
 * Decides which property types Autocomplete accepts and, for CMS value types, which nested GraphQL
 * subfield holds their matchable text. Types fall into two groups: scalar strings, which need no
 * expansion, and expandable CMS types, which need a subfield. Compatibility is the union of the
 * two. Every check uses assignability, so subclasses behave like their base type. GetSubfieldPath
 * tests types in a fixed order and returns the first match.
 */
namespace Dalnonix.Graph.Cms.Query;

/// <summary>
/// Static registry for type compatibility and metadata with Autocomplete.
/// Defines which property types can be used with the Autocomplete method and which expandable fields to request from the Graph.
/// </summary>
internal static class AutocompleteTypeRegistry
{
    /// <summary>
    /// Determines if a type is compatible with Autocomplete method.
    /// </summary>
    /// <param name="type">The type to check</param>
    /// <returns>True if the type is compatible, false otherwise</returns>
    public static bool IsCompatibleType(Type type) =>
        IsSimpleStringType(type) || IsComplexExpandableType(type);

    /// <summary>
    /// Determines if a type is a simple string type (scalar).
    /// These types don't require field expansion.
    /// </summary>
    /// <param name="type">The type to check</param>
    /// <returns>True if it's a simple string type, false otherwise</returns>
    public static bool IsSimpleStringType(Type type)
    {
        // Direct string types
        if (type == typeof(string) || type == typeof(string[]))
            return true;

        // IEnumerable<string> and similar
        if (type.IsGenericType)
        {
            // Only single-argument generics are considered, so a type such as Dictionary<string,
            // string> is rejected here.
            var genericArgs = type.GetGenericArguments();
            if (genericArgs.Length == 1 && genericArgs[0] == typeof(string))
            {
                // A string type argument alone is not enough. List<string> and
                // IReadOnlyList<string> pass because they implement IEnumerable<string>, while
                // Task<string> or Lazy<string> fail.
                return typeof(IEnumerable<>).MakeGenericType(typeof(string)).IsAssignableFrom(type);
            }
        }

        // string[] was matched earlier, because arrays are not generic types and would never reach
        // the generic check. Non-generic collections and generics over other element types end
        // here.
        return false;
    }

    /// <summary>
    /// Determines if a type is a complex expandable type that requires field expansion.
    /// These types need specific subfields to be requested from the Graph.
    /// </summary>
    /// <param name="type">The type to check</param>
    /// <returns>True if it's a complex expandable type, false otherwise</returns>
    public static bool IsComplexExpandableType(Type type) =>
        typeof(EPiServer.Core.XhtmlString).IsAssignableFrom(type) ||
        typeof(EPiServer.Url).IsAssignableFrom(type) ||
        typeof(EPiServer.Core.ContentReference).IsAssignableFrom(type) ||
        typeof(EPiServer.SpecializedProperties.LinkItem).IsAssignableFrom(type) ||
        typeof(EPiServer.SpecializedProperties.LinkItemCollection).IsAssignableFrom(type) ||
        typeof(EPiServer.Core.ContentArea).IsAssignableFrom(type) ||
        typeof(EPiServer.Core.ContentAreaItem).IsAssignableFrom(type);

    /// <summary>
    /// Gets the field path suffix to use when constructing GraphQL PartialMatch with nested types.
    /// Maps declared C# types to the appropriate subfield path for querying.
    /// </summary>
    /// <param name="type">The type to check</param>
    /// <param name="operatorName">Optional operator name (e.g., "Exists") to use a specific nested field</param>
    /// <returns>The nested field path suffix (e.g., ".default", ".html", ".url.default"), or null if not a nested type</returns>
    public static string? GetSubfieldPath(Type type, string? operatorName = null)
    {
        // XhtmlString is matched through its html subfield.
        if (typeof(EPiServer.Core.XhtmlString).IsAssignableFrom(type))
        {
            return ".html";
        }

        if (typeof(EPiServer.Url).IsAssignableFrom(type))
        {
            return ".default";
        }

        // ContentReference, LinkItem and LinkItemCollection all resolve to the same url.default
        // subfield.
        if (typeof(EPiServer.Core.ContentReference).IsAssignableFrom(type))
        {
            return ".url.default";
        }

        if (typeof(EPiServer.SpecializedProperties.LinkItem).IsAssignableFrom(type))
        {
            return ".url.default";
        }

        if (typeof(EPiServer.SpecializedProperties.LinkItemCollection).IsAssignableFrom(type))
        {
            return ".url.default";
        }

        // Content areas have no text subfield. Exists checks '._metadata.created', and every other
        // operator, including a null operator, uses '._metadata.key'.
        if (typeof(EPiServer.Core.ContentArea).IsAssignableFrom(type) ||
            typeof(EPiServer.Core.ContentAreaItem).IsAssignableFrom(type))
        {
            // For Exists operator, query _metadata.created; otherwise _metadata.key
            return operatorName == "Exists" ? "._metadata.created" : "._metadata.key";
        }


        // Null is returned for plain strings and string collections too, since those scalars have
        // no subfield.
        return null;
    }
}
