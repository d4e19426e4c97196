using System.Collections.Generic;

namespace Dalnonix.Graph.Cms.Query.Configuration;

/// <summary>
/// Provides field configurations.
/// </summary>
interface IFieldConfigurationProvider
{
    /// <summary>
    /// Gets the list of resolved field configurations.
    /// </summary>
    IReadOnlyList<ResolvedFieldConfiguration> FieldConfigurations { get; }
}
