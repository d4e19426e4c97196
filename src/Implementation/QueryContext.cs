/*
 * Formats query values through the shared format helper and indents text by two spaces per
 * IndentLevel, so level 3 prefixes six spaces.
 */
namespace Dalnonix.Graph.Cms.Query.Implementation
{
    internal class QueryContext : IQueryContext
    {
        public int IndentLevel { get; init; }

        public string FormatValue(object value) => Dalnonix.Graph.Cms.Query.Utilities.FormatHelper.FormatValue(value);

        public string Indent(string text)
        {
            return new string(' ', IndentLevel * 2) + text;
        }
    }
}
