/*
 * Common content fields read from responses. The attributes give the underscore-prefixed names
 * used in queries and in JSON.
 */
using System;
using System.Text.Json.Serialization;
using Dalnonix.Graph.Cms.Query.Attributes;

namespace Dalnonix.Graph.Cms.Query.ContentTypes;

/// <summary>
///     Represents the base async element for retrieved async items.
///     Contains minimum field requirements for an item.
/// </summary>
internal class BaseContentItem
{
    [GraphName("_modified")]
    [JsonPropertyName("_modified")]
    public DateTime? Modified { get; set; }

    [GraphName("_metadata")]
    [JsonPropertyName("_metadata")]
    public ContentItemMetadata? Metadata { get; set; }

    /// <summary>
    /// Has only a JSON name, with no GraphName attribute. Starts as an empty string.
    /// </summary>
    [JsonPropertyName("_id")]
    public string Id { get; set; } = string.Empty;
}
