namespace Dalnonix.Graph.Cms.Query.Abstractions;

/// <summary>
/// Opt‑in analytics metadata sent to the content delivery pipeline. Always intended for analytics if provided.
/// </summary>
/// <param name="Source">Optional analytics source identifier. If provided, stable names enable query performance aggregation.</param>
public sealed record TrackingOptions(string Source = default);
