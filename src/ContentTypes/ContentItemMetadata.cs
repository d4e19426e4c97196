/*
 * Metadata block deserialised from each content item. Every member except Key is nullable, so
 * fields missing from a response stay null instead of causing a failure.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Dalnonix.Graph.Cms.Query.Utilities;

namespace Dalnonix.Graph.Cms.Query.ContentTypes;

/// <summary>
///     Represents the base async element for Metadata.
///     Contains minimum field requirements for the metadata element on an item.
/// </summary>
internal class ContentItemMetadata
{
    /// <summary>
    /// FlexibleGuidConverter reads this property in place of the default Guid handling in
    /// System.Text.Json.
    /// </summary>
    [JsonConverter(typeof(FlexibleGuidConverter))]
    public Guid Key { get; set; } // Dalnonix Graph guid is not a valid guid, obvious error = converter needed

    public string? Version { get; set; }
    public string? Locale { get; set; }
    public string? FallbackForLocale { get; set; }
    public string? DisplayName { get; set; }
    public string? Url { get; set; }
    /// <summary>
    /// Types, Path and Locales are exposed only as IEnumerable&lt;string&gt;, and each is null when
    /// the response has no such array.
    /// </summary>
    public IEnumerable<string>? Types { get; set; }
    public DateTime? Published { get; set; }
    public string? Status { get; set; }
    public string? Changeset { get; set; }
    public DateTime? Created { get; set; }
    public DateTime? LastModified { get; set; }
    public string? LastModifiedBy { get; set; }
    public string? CreatedBy { get; set; }
    public IEnumerable<string>? Path { get; set; }
    public string? Container { get; set; }
    public IEnumerable<string>? Locales { get; set; }
    public DateTime? Expired { get; set; }
    public int? SortOrder { get; set; }
    public string? Variation { get; set; }
}
