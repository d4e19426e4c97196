// The start and the example: the three queries of src/Examples/QueryExamples.cs through
// AddGraphContentClient and the stand-ins, on the example's recipes.json.
using System.Text.Json;
using Dalnonix.Graph.Cms.Query.Examples;
using Xunit;

namespace Dalnonix.Graph.Cms.Query.Tests;

public class StartTests
{
    [Fact]
    public async Task TypedExample_ReturnsOnlyDesserts()
    {
        // Each test builds its own host over the example's recipes.json, so no state is shared
        // between tests.
        using var host = new TestHost("recipes.json");

        var result = await new QueryExamples(host.Client).TypedExample();

        // The titles are compared in the order the query returns them, so both membership and
        // order are checked.
        Assert.Equal(
            ["Chocolate Chip Cookies", "Oatmeal Cookies", "Sugar Cookies", "Chocolate Cake", "Mug Chocolate Cake", "Lemon Tart"],
            result.Items.Select(r => r.Name));
    }

    [Fact]
    public async Task TypedLinqExample_ReturnsPublishedDessertsRatedAboveFourMatchingCookies()
    {
        using var host = new TestHost("recipes.json");

        var result = await new QueryExamples(host.Client).TypedLinqExample();

        // These items are read as JsonElement through a cast before Name is taken, while the
        // untyped example below already yields JsonElement items.
        Assert.Equal(["Chocolate Chip Cookies"], result.Items.Select(r => ((JsonElement)r).GetProperty("Name").GetString()));
    }

    [Fact]
    public async Task UntypedExample_ReturnsQuickRecipesMatchingChocolateCake()
    {
        using var host = new TestHost("recipes.json");

        var result = await new QueryExamples(host.Client).UntypedExample();

        Assert.Equal(["Chocolate Chip Cookies", "Mug Chocolate Cake"], result.Items.Select(r => r.GetProperty("Name").GetString()));
    }

    [Fact]
    public async Task ObjectNameTheServiceDoesNotHold_EndsInTheServersMessage()
    {
        // ObjectGraphName maps Dish to a GraphQL name the data does not hold. The failure
        // therefore reaches GetAsync as an InvalidOperationException whose message carries the
        // server's error text.
        using var host = new TestHost("recipes.json", options => options.ConfigureType<Dish>().ObjectGraphName("Dish"));

        var error = await Assert.ThrowsAsync<InvalidOperationException>(() => host.Client.Query<Dish>().GetAsync());

        Assert.Contains("Cannot query field \"Dish\" on type \"Query\"", error.Message);
    }

    /// <summary>
    /// This class is used only to trigger the missing-type error.
    /// </summary>
    private sealed class Dish
    {
        public string Name { get; set; } = "";
    }
}
