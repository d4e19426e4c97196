/*
 * Exposes each validator as a property that builds a new instance on every access.
 */
namespace Dalnonix.Graph.Cms.Query.Utilities.Validators;

internal static class Validate
{
    public static AutocompleteValidator Autocomplete => new();
    public static PaginationValidator Pagination => new();
    public static FacetValidator Facet => new();
}
