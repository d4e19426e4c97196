/*
 * The start: registers IGraphContentClient and what it needs from this library. The default type
 * configurations are seeded first and the caller's ConfigureType<T>() settings laid over them; the
 * resolved list feeds both the registry and the field mapping. The host registers the CMS services,
 * the core client's IGraphClient and IOptions<GraphOptions>.
 */
using Dalnonix.Graph.Cms.Query.Abstractions;
using Dalnonix.Graph.Cms.Query.Authentication;
using Dalnonix.Graph.Cms.Query.Configuration;
using Dalnonix.Graph.Cms.Query.Implementation;
using Dalnonix.Graph.Cms.Query.Linq.Mapping;
using Dalnonix.Graph.Core.Configuration;
using EPiServer.DataAbstraction;
using Microsoft.Extensions.DependencyInjection;

namespace Dalnonix.Graph.Cms.Query.DependencyInjection;

public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddGraphContentClient(this IServiceCollection services,
        Action<GraphContentClientOptions>? configure = null)
    {
        var clientOptions = new GraphContentClientOptions();
        configure?.Invoke(clientOptions);

        var fieldOptions = new GraphFieldConfigurationOptions();
        foreach (var configuration in GraphFieldConfigurationOptions.DefaultTypeConfigurations.Concat(clientOptions.Configurations))
        {
            fieldOptions.TypeConfigurations[configuration.ObjectType] = configuration;
        }

        var resolvedConfigurations = ConfigurationResolver.ResolveConfigurations(fieldOptions);
        services.AddSingleton(new ResolvedFieldConfigurationRegistry(resolvedConfigurations));
        services.AddSingleton<IFieldMapping>(provider => new GraphFieldConfigurationMapping(resolvedConfigurations,
            provider.GetService<IContentTypeRepository>(), provider.GetService<IGraphConventionsProvider>()));
        services.AddSingleton<IAuthenticationProvider, AuthenticationProvider>();
        services.AddSingleton<IGraphResultCache, DefaultGraphResultCache>();
        services.AddSingleton<IGraphContentClient, GraphContentClient>();
        return services;
    }
}
