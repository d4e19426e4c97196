/*
 * Tells whether a field name equals a path or sits under it after a dot: "Author.Name" counts
 * under "Author", but "Authors" does not.
 */
namespace Dalnonix.Graph.Cms.Query.Configuration;

internal static class FieldConfigurationExtensions
{
    public static bool IsPathOrSubPath(this string fieldName, string path)
    {
        return fieldName == path
            || (fieldName.Length > path.Length
                && fieldName[path.Length] == '.'
                && fieldName.StartsWith(path, StringComparison.Ordinal));
    }
}
