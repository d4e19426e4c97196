// Plays the CMS site: registers console logging, the stand-ins and the Graph keys, calls the start,
// then runs the three queries of src/Examples/QueryExamples.cs against recipes.json. The GraphQL
// sent is printed by the stand-in service's log.
using System.Text.Json;
using Dalnonix.Graph.Cms.Query;
using Dalnonix.Graph.Cms.Query.DependencyInjection;
using Dalnonix.Graph.Cms.Query.Examples;
using Dalnonix.Graph.Core.Client;
using Dalnonix.Graph.Core.Configuration;
using EPiServer;
using EPiServer.Core;
using EPiServer.Framework.Cache;
using EPiServer.Security;
using EPiServer.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

// Builds a service container in which a file-backed IGraphClient and an in-memory content store
// take the place of the live service and CMS. It then resolves IGraphContentClient and hands it to
// QueryExamples. Each example's result goes through Print, which writes a count and total line and
// then one line per item, using a delegate that pulls out the name.
var services = new ServiceCollection();
services.AddLogging(logging => logging.AddSimpleConsole(o => o.SingleLine = false));
services.AddSingleton<IGraphClient>(provider => new JsonFileGraphClient(
    Path.Combine(AppContext.BaseDirectory, "recipes.json"), provider.GetRequiredService<ILogger<JsonFileGraphClient>>()));
services.Configure<GraphOptions>(options =>
{
    options.SingleKey = "example-single-key";
    options.AppKey = "example-app-key";
    options.Secret = "example-secret";
});
var contentStore = new InMemoryContentStore();
// One store instance is registered under both interfaces, so content loading and link mapping
// share the same data.
services.AddSingleton<IContentLoader>(contentStore);
services.AddSingleton<IPermanentLinkMapper>(contentStore);
services.AddSingleton<IPrincipalAccessor, PrincipalAccessor>();
services.AddSingleton<IObjectInstanceCache, MemoryObjectInstanceCache>();
services.AddSingleton<IContentCacheKeyCreator, ContentCacheKeyCreator>();
services.AddGraphContentClient();

// Disposing the provider at the end of the program also disposes the disposable singletons it
// created.
await using var provider = services.BuildServiceProvider();
var examples = new QueryExamples(provider.GetRequiredService<IGraphContentClient>());

Print("TypedExample", await examples.TypedExample(), recipe => recipe.Name);
// Each item is cast to JsonElement before Name is read, and the cast throws for any other item
// type.
Print("TypedLinqExample", await examples.TypedLinqExample(), item => ((JsonElement)item).GetProperty("Name").GetString()!);
Print("UntypedExample", await examples.UntypedExample(), item => item.GetProperty("Name").GetString()!);

static void Print<T>(string name, IContentResult<T> result, Func<T, string> describe)
{
    // Lets the console logger write the query first.
    Thread.Sleep(100);
    // A null Total prints "not requested", for example when the query did not ask for a total.
    Console.WriteLine($"{name}: {result.Items.Count()} items, total {result.Total?.ToString() ?? "not requested"}");
    foreach (var item in result.Items)
    {
        Console.WriteLine($"  {describe(item)}");
    }
}
