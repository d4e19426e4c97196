/*
 * Holds the highlight settings for _fulltext results and renders them as a highlight argument;
 * with the defaults, ToGraphQl gives _fulltext(highlight: { enabled: true, startToken: "<em>",
 * endToken: "</em>" }).
 */
using Dalnonix.Graph.Cms.Query.Utilities;

namespace Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;

internal class FullTextHighlightOptions
{
    /// <summary>
    /// When true, requests highlighting information for _fulltext searches.
    /// </summary>
    public bool Enabled { get; set; } = true;

    /// <summary>
    /// The opening tag used when highlighting matched content (e.g. &lt;em&gt;).
    /// </summary>
    public string StartToken { get; set; } = "<em>";

    /// <summary>
    /// The closing tag used when highlighting matched content (e.g. &lt;/em&gt;).
    /// </summary>
    public string EndToken { get; set; } = "</em>";

    public FullTextHighlightOptions()
    {
    }

    /// <summary>
    /// A tag such as mark becomes &lt;mark&gt; and &lt;/mark&gt;; a null, empty or whitespace tag
    /// throws.
    /// </summary>
    public FullTextHighlightOptions(string highlightTag)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(highlightTag);

        StartToken = $"<{highlightTag}>";
        EndToken = $"</{highlightTag}>";
    }

    public string ToGraphQl()
        => "_fulltext" + ToHighlightArgument();

    public string ToHighlightArgument()
    {
        // Both tokens are escaped and still sent when Enabled is false.
        var arguments = new List<string>
        {
            Enabled ? "enabled: true" : "enabled: false",
            $"startToken: \"{FormatHelper.EscapeGraphQLString(StartToken)}\"",
            $"endToken: \"{FormatHelper.EscapeGraphQLString(EndToken)}\""
        };

        return $"(highlight: {{ {string.Join(", ", arguments)} }})";
    }
}
