// Builds the host a CMS site would: the stand-ins, Graph keys and the library's start, with the
// Graph service answering from the given JSON documents.
using Dalnonix.Graph.Cms.Query.Configuration;
using Dalnonix.Graph.Cms.Query.DependencyInjection;
using Dalnonix.Graph.Core.Client;
using Dalnonix.Graph.Core.Configuration;
using EPiServer;
using EPiServer.Core;
using EPiServer.Framework.Cache;
using EPiServer.Security;
using EPiServer.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Dalnonix.Graph.Cms.Query.Tests;

/// <summary>
/// Each test creates a host in a using block. Dispose releases the provider and the services it
/// created.
/// </summary>
internal sealed class TestHost : IDisposable
{
    private readonly ServiceProvider _provider;

    /// <summary>
    /// configure is handed to AddGraphContentClient. The services callback runs just before that
    /// call, after the built-in registrations.
    /// </summary>
    public TestHost(string dataFile, Action<GraphContentClientOptions>? configure = null,
        Action<IServiceCollection>? services = null)
    {
        var collection = new ServiceCollection();
        // Log is created by a property initializer, so it already exists here. Every logger in the
        // container records into its one list.
        collection.AddLogging(logging => logging.AddProvider(Log));
        // The factory builds the client on first resolution and reads the named file from the Data
        // folder under the test output directory.
        collection.AddSingleton<IGraphClient>(provider => new JsonFileGraphClient(
            Path.Combine(AppContext.BaseDirectory, "Data", dataFile), provider.GetRequiredService<ILogger<JsonFileGraphClient>>()));
        // The Graph options get fixed key values for the single key, the app key and the secret.
        collection.Configure<GraphOptions>(options =>
        {
            options.SingleKey = "test-single-key";
            options.AppKey = "test-app-key";
            options.Secret = "test-secret";
        });
        // One Store object is registered for both IContentLoader and IPermanentLinkMapper, so
        // content added to Store is visible through either.
        collection.AddSingleton<IContentLoader>(Store);
        collection.AddSingleton<IPermanentLinkMapper>(Store);
        collection.AddSingleton<IPrincipalAccessor>(Principals);
        collection.AddSingleton<IObjectInstanceCache, MemoryObjectInstanceCache>();
        collection.AddSingleton<IContentCacheKeyCreator, ContentCacheKeyCreator>();
        services?.Invoke(collection);
        collection.AddGraphContentClient(configure);
        _provider = collection.BuildServiceProvider();
        // The client is resolved here, so a registration error throws in the constructor rather
        // than in the test body.
        Client = _provider.GetRequiredService<IGraphContentClient>();
    }

    public IGraphContentClient Client { get; }

    public InMemoryContentStore Store { get; } = new();

    public PrincipalAccessor Principals { get; } = new();

    /// <summary>What the stand-in service logged: each query with its headers.</summary>
    public RecordingLoggerProvider Log { get; } = new();

    /// <summary>
    /// The provider disposes only the services it created. Store, Principals and Log are registered
    /// as instances and are left alone.
    /// </summary>
    public void Dispose() => _provider.Dispose();
}

/// <summary>
/// One object acts as both provider and logger. CreateLogger returns itself for every category, so
/// all messages land in one list in arrival order.
/// </summary>
internal sealed class RecordingLoggerProvider : ILoggerProvider, ILogger
{
    public List<string> Messages { get; } = [];

    public ILogger CreateLogger(string categoryName) => this;

    /// <summary>
    /// Scopes are not tracked, so there is nothing to end.
    /// </summary>
    public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

    public bool IsEnabled(LogLevel logLevel) => true;

    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception,
        Func<TState, Exception?, string> formatter)
    {
        // The lock keeps concurrent log calls from corrupting the list. Tests read Messages after
        // the awaited call has finished.
        lock (Messages)
        {
            Messages.Add(formatter(state, exception));
        }
    }

    /// <summary>
    /// There is nothing to release. The list lives as long as the host.
    /// </summary>
    public void Dispose()
    {
    }
}
