/*
 * Collects per-type field configurations. ConfigureType wraps the existing entry for T or a newly
 * added one, so repeated calls for a type edit one configuration.
 */
namespace Dalnonix.Graph.Cms.Query.Configuration;

public class GraphContentClientOptions
{
    public List<GraphTypeConfiguration> Configurations { get; } = [];

    public IGraphTypeConfigurationBuilder<T> ConfigureType<T>()
        where T : class
    {
        var graphTypeConfig = Configurations.FirstOrDefault(c => c.ObjectType == typeof(T));
        if (graphTypeConfig is null)
        {
            graphTypeConfig = new GraphTypeConfiguration() { ObjectType = typeof(T) };
            Configurations.Add(graphTypeConfig);
        }

        return new TypeConfigurationBuilder<T>(graphTypeConfig);
    }
}
