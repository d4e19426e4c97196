/*
 * Maps a property to its graph field name. A null IndexingType means unset, so later discovery
 * sources may fill it.
 */
using System.Diagnostics;
using EPiServer.DataAbstraction;
using EPiServer.DataAnnotations;

namespace Dalnonix.Graph.Cms.Query.Configuration;

[DebuggerDisplay("{PropertyName}, GraphField: {GraphFieldName}, IndexingType: {IndexingType}")]
public record GraphFieldMapping(
    string PropertyName,
    string GraphFieldName,
    IndexingType? IndexingType = null,
    string? DisabledErrorMessage = null);
