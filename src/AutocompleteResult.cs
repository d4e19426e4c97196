/*
 * Stores autocomplete suggestion lists keyed by field name and answers lookups either by a string
 * name or by a property selector. Internal code fills the store through AddSuggestions and may set
 * FieldMapping and SourceType. When a mapping is present, lookups translate the requested name
 * through it; otherwise the raw member path is the key. Both string lookups share
 * TryResolveSuggestions, which tries the name as given before its mapped computed name. ConvertTo
 * re-types the result but keeps the mapping and source type, so lookups still resolve against the
 * original type.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;

using Dalnonix.Graph.Cms.Query.Linq.Mapping;

namespace Dalnonix.Graph.Cms.Query;

/// <summary>
/// Represents a result set containing autocomplete suggestions for fields of a specified
/// type.
/// </summary>
/// <remarks>Use a fluent expression to access the suggestions for the required fields. It could be a single operation:
/// <example>
/// <code>
/// using var house = graphClient.GetDataSet&lt;H&gt;();
/// var suggestions = await house.Suggest(o => o.OpenplanKitchen)
///                              .GetResultsAsync();
/// </code>
/// </example>
/// </remarks>
/// <typeparam name="T">The type of items for which autocomplete suggestions are provided.</typeparam>
public class AutocompleteResult<T>
{
    /// <summary>
    /// Keys compare with OrdinalIgnoreCase, so "Color" and "color" are one entry, and adding either
    /// replaces the other's list.
    /// </summary>
    private readonly Dictionary<string, IReadOnlyList<string>> _suggestions = new(StringComparer.OrdinalIgnoreCase);

    internal IFieldMapping? FieldMapping { get; set; }

    /// <summary>
    /// When this is null, lookups map names against T itself. ConvertTo carries the value over, so
    /// a converted result still maps against the type the data came from.
    /// </summary>
    internal Type? SourceType { get; set; }

    /// <summary>
    /// Retrieves the suggestions for the specified field name.
    /// </summary>
    /// <remarks>The method checks for suggestions using both the direct field name and, if applicable,
    /// a mapped computed field name. The lookup is case-insensitive.</remarks>
    /// <param name="fieldName">The original name of the suggested field.</param>
    /// <returns>A list of suggestions associated with the specified field. Returns an empty list if no suggestions are
    /// found.</returns>
    public IReadOnlyList<string> GetSuggestions(string fieldName)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(fieldName);

        return TryResolveSuggestions(fieldName, out IReadOnlyList<string> suggestions) ? suggestions : [];
    }

    /// <summary>
    /// Retrieves the suggestions associated with the specified field.
    /// </summary>
    /// <typeparam name="TProperty">Type of field</typeparam>
    /// <param name="selector">The member expression identifying the field for which suggestions are requested. Cannot be null.</param>
    /// <returns>The suggestions corresponding to the specified field. Returns an empty list if no suggestions are
    /// found.</returns>
    public IReadOnlyList<string> GetSuggestions<TProperty>(Expression<Func<T, TProperty>> selector)
    {
        ArgumentNullException.ThrowIfNull(selector);

        string resolved;

        // With a mapping, a selector that forms a computed-field path is named through
        // GetComputedFieldName. Any other selector is reduced to its member and named through
        // GetFieldName.
        if (FieldMapping is not null)
        {
            var type = SourceType ?? typeof(T);
            var computedPath = ComputedFieldPathBuilder.TryGetComputedFieldPath(selector.Body);
            resolved = computedPath is not null
                ? FieldMapping.GetComputedFieldName(type, computedPath)
                : FieldMapping.GetFieldName(type, ExpressionHelper.ResolveMember(selector));
        }
        else
        {
            // Without a mapping, the dotted member path itself is the key.
            resolved = ExpressionHelper.GetMemberPath(selector);
        }

        // This runs after both branches, so the lookup key is always the expanded form of
        // whichever name was resolved.
        resolved = ExpressionHelper.ExpandComplexFieldName(resolved, selector.Body);

        // On a miss, a second attempt by member path is made only when both FieldMapping and
        // SourceType are set. That string lookup tries the path directly and then again through
        // GetComputedFieldName.
        if (_suggestions.TryGetValue(resolved, out var values))
        {
            return values;
        }

        // Fall back to the member-path key.
        return FieldMapping is not null && SourceType is not null
            ? GetSuggestions(ExpressionHelper.GetMemberPath(selector))
            : [];
    }

    /// <summary>
    /// Gets the collection of unique field names contained in the suggestions.
    /// </summary>
    public IReadOnlyCollection<string> FieldNames => _suggestions.Keys;

    internal void AddSuggestions(string fieldName, IReadOnlyList<string> values)
    {
        _suggestions[fieldName] = values;
    }

    internal AutocompleteResult<TNew> ConvertTo<TNew>()
    {
        // Only the mapping and source type are carried over, not T, so a converted result keeps
        // mapping names against the source type.
        var converted = new AutocompleteResult<TNew> { FieldMapping = FieldMapping, SourceType = SourceType };

        foreach (var kvp in _suggestions)
        {
            // Each list is copied into a new collection, so the converted result does not share
            // list instances with this one.
            converted.AddSuggestions(kvp.Key, [.. kvp.Value]);
        }

        return converted;
    }

    /// <summary>
    /// Checks if there are any suggestions for the specified field name.
    /// </summary>
    /// <param name="fieldName">The name of the field to check for suggestions.</param>
    /// <returns>True if suggestions exist; otherwise, false.</returns>
    public bool HasSuggestions(string fieldName)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(fieldName);

        // Try direct field name first, then try mapped field names if available
        return TryResolveSuggestions(fieldName, out _);
    }

    private bool TryResolveSuggestions(string fieldName, [NotNullWhen(true)] out IReadOnlyList<string>? suggestions)
    {
        // The exact key is tried first and the mapped computed name only on a miss, so a stored
        // raw name shadows its mapped form.
        if (_suggestions.TryGetValue(fieldName, out suggestions))
        {
            return true;
        }

        if (FieldMapping is not null)
        {
            var type = SourceType ?? typeof(T);
            var mappedFieldName = FieldMapping.GetComputedFieldName(type, fieldName);
            if (_suggestions.TryGetValue(mappedFieldName, out suggestions))
            {
                return true;
            }
        }

        // This makes a false result carry null, matching the NotNullWhen(true) contract on the out
        // parameter.
        suggestions = null;
        return false;
    }
}
