/*
 * Example model holding one recipe and its ingredients, both non-null by default.
 */
namespace Dalnonix.Graph.Cms.Query.Examples;

internal class Dinner
{
    public Recipe Recipe { get; set; } = new();

    public List<Ingredient> Ingredients { get; set; } = [];
}
