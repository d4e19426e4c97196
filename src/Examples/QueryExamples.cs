/*
 * Shows three ways to query content through an injected IGraphContentClient. The first uses a
 * typed class with a property-selector filter, the second a typed class with full-text search and
 * a LINQ predicate, and the third a type name string with results returned as JsonElement. Each
 * example chains conditions and a field list onto the query and ends with GetAsync.
 */
using System.Text.Json;
using System.Threading.Tasks;
using Dalnonix.Graph.Cms.Query.Implementation.Request.Expressions;

namespace Dalnonix.Graph.Cms.Query.Examples;

/// <summary>
///     Provides sample queries using the IGraphContentClient abstraction.
/// </summary>
internal class QueryExamples(IGraphContentClient graphClient)
{
    /// <summary>
    ///     Demonstrates a query for a specific type with the type itself specified as IQuery type argument
    /// </summary>
    /// <returns></returns>
    public async Task<IContentResult<Recipe>> TypedExample()
    {
        // Pairs a property selector for Category with a value, then requests only Name and
        // Description, typed as Recipe.
        return await graphClient.Query<Recipe>()
            .Where(x => x.Category, "Dessert")
            .Fields<Recipe>("Name", "Description")
            .GetAsync();
    }

    /// <summary>
    ///     Demonstrates a query for a specific type with the type itself specified as IQuery type argument and by using LINQ
    /// </summary>
    /// <returns></returns>
    public async Task<IContentResult<object>> TypedLinqExample()
    {
        // The predicate joins three conditions with &&. Rating is a double, so the int literal 4
        // is widened before the comparison. The projection type is object, which is why the result
        // is IContentResult<object>.
        return await graphClient.Query<Recipe>()
            .SearchFor("Cookies")
            .Where(recipe => recipe.Category == "Dessert" && recipe.Rating > 4 && recipe.IsPublished)
            .Fields<object>("Name", "Description")
            .GetAsync();
    }

    /// <summary>
    ///     Demonstrates a query for a specific type as a string, which returns the result as json
    /// </summary>
    /// <returns></returns>
    /// <remarks>
    ///     Use extension method Query(string) to obtain an 'untyped' query
    /// </remarks>
    public async Task<IContentResult<JsonElement>> UntypedExample()
    {
        // With no CLR type available, the field name is a string and the operator an enum. Here
        // the filter keeps items whose CookingTime is below 30.
        return await graphClient.Query("Recipe")
            .SearchFor("Chocolate Cake") // term to use for FullText search
            .Where("CookingTime", ComparisonOperator.LessThan, 30)
            .Fields("Name", "Description")
            .GetAsync();
    }
}

// Represents a recipe, a typed representation of "Recipe" added to GraphType.
internal class Recipe
{
    public string Name { get; set; } = string.Empty;

    public string Description { get; set; } = string.Empty;

    public string Category { get; set; } = string.Empty;

    public double Rating { get; set; }

    public int CookingTime { get; set; }

    public bool IsPublished { get; set; }

    public bool IsFeatured { get; set; }
}

internal class Ingredient
{
    public string Name { get; set; } = string.Empty;

    public int Quantity { get; set; } = 0;
}
