/*
 * Renders a metadata filter as a braced block that holds an optional key line and an optional
 * nested full-text filter, and ToString returns the same text.
 */
using System.Globalization;
using System.Text;
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;
using Dalnonix.Graph.Cms.Query.Linq.Request;

namespace Dalnonix.Graph.Cms.Query.Implementation;

internal class MetadataCriteria : IGraphQlCriteria
{
    public string? Key { get; set; }
    public FullTextCriteria? FullText { get; set; }

    public override string ToString()
    {
        return ToGraphQlFilter();
    }

    public string ToGraphQlFilter()
    {
        // The opening brace shares its line with the first entry. With only Key set to abc, the
        // output is {, a tab, key: abc, and a newline, followed by } and a newline.
        var sb = new StringBuilder("{");

        if (Key is not null)
            sb.AppendLine(CultureInfo.InvariantCulture, $"\tkey: {Key},");

        if (FullText is not null)
            sb.AppendLine(CultureInfo.InvariantCulture, $"\tfulltext: {FullText.ToGraphQlFilter()},");

        sb.AppendLine("}");

        return sb.ToString();
    }
}
