using System.Text.Json.Serialization;

namespace Dalnonix.Graph.Cms.Query.Implementation;

/// <summary>
/// Ranking mode to replace ranking value in search results.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum RankingMode
{
    /// <summary>
    /// Return relevance as ranking value. This is the default ranking mode.
    /// </summary>
    Relevance,

    /// <summary>
    /// Use semantic ranking using configured semantic ranking model.
    /// </summary>
    Semantic,

    /// <summary>
    /// Ignore actual rank and use boost only.
    /// </summary>
    BoostOnly,

    /// <summary>
    /// Ignore actual rank and use document value impact only.
    /// </summary>
    Doc
}
