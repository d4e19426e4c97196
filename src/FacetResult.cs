/*
 * Holds facet value counts per field, keyed case-insensitively, with optional per-field request
 * metadata kept in a separate dictionary under the same keys. Internal code fills both through
 * AddFacet and SetFacetMetadata. Readers look up values by name or by property selector, or
 * enumerate Items to get each field joined with its metadata. Lookups by name try the name as
 * given and then, when FieldMapping is set, its computed field name against SourceType or T.
 * ConvertTo re-types the result and carries over the mapping, the source type, copies of the value
 * lists and the metadata entries.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;

using Dalnonix.Graph.Cms.Query.Linq.Mapping;

namespace Dalnonix.Graph.Cms.Query;

/// <summary>
/// Represents the result of a facet query, containing aggregated facet values organized by field name.
/// </summary>
/// <typeparam name="T">The type of items associated with the facet values (such as CMS pages or products).</typeparam>
/// <remarks>A facet query groups and counts items by shared field attributes, such as content path,
/// tags, etc. Use a fluent expression to retrieve facet values:
/// <example>
/// To facet a specific field in CMS content:
/// <code>
/// using var products = graphClient.GetDataSet&lt;Product&gt;();
/// var colorFacets = await products.Facet(o => o.Color).GetResultsAsync();
/// </code>
/// 
/// To retrieve facet results for all fields in the index, use <see cref="FacetQueryExtensions.AllFacetFields{T}"/>:
/// <code>
/// using var content = graphClient.GetDataSet&lt;IContent&gt;();
/// var allFacets = await content.Facet(c => c.AllFacetFields()).GetResultsAsync();
/// var allFacetFields = allFacets.FieldNames;
/// </code>
/// </example>
/// </remarks>
public class FacetResult<T>
{
    /// <summary>
    /// Case-insensitive keys mean "Color" and "color" share one entry, and AddFacet replaces the
    /// list when a field is added again.
    /// </summary>
    private readonly Dictionary<string, List<FacetValue>> _facets = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// This dictionary may hold keys with no matching facet entry. Such metadata is never reported,
    /// because Items enumerates only _facets.
    /// </summary>
    private readonly Dictionary<string, Implementation.FacetRequestMetadata> _metadata = new(StringComparer.OrdinalIgnoreCase);
    internal IFieldMapping? FieldMapping { get; set; }

    internal Type? SourceType { get; set; }

    /// <summary>
    /// Retrieves a list of <see cref="FacetValue"/> objects associated with the specified field.
    /// </summary>
    /// <param name="fieldName">The name of the field for which to retrieve facet values. Cannot be null or empty.</param>
    /// <returns>A read-only list of <see cref="FacetValue"/> objects corresponding to the specified field. Returns an
    /// empty list if no facets are found.</returns>
    public IReadOnlyList<FacetValue> GetFacet(string fieldName)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(fieldName);

        return TryResolveFacets(fieldName, out var values) ? values : [];
    }

    /// <summary>
    /// Retrieves a list of <see cref="FacetValue"/> objects associated with the specified field.
    /// </summary>
    /// <typeparam name="TProperty">Type of field</typeparam>
    /// <param name="selector">The member expression identifying the field for which facets are requested. Cannot be null.</param>
    /// <returns>A read-only list of <see cref="FacetValue"/> objects corresponding to the specified field. Returns an
    /// empty list if no facets are found.</returns>
    public IReadOnlyList<FacetValue> GetFacet<TProperty>(Expression<Func<T, TProperty>> selector)
    {
        ArgumentNullException.ThrowIfNull(selector);

        // With a mapping, the selector is named through GetComputedFieldName when it forms a
        // computed-field path, and otherwise through GetFieldName on its resolved member. A hit on
        // that name returns at once.
        if (this.FieldMapping is not null)
        {
            var type = this.SourceType ?? typeof(T);
            var computedPath = ComputedFieldPathBuilder.TryGetComputedFieldPath(selector.Body);
            var computedFieldName = computedPath is not null
                ? this.FieldMapping.GetComputedFieldName(type, computedPath)
                : this.FieldMapping.GetFieldName(type, ExpressionHelper.ResolveMember<T, TProperty>(selector));
            if (_facets.TryGetValue(computedFieldName, out var mappedValues))
            {
                return mappedValues;
            }
        }

        // This line is reached when there is no mapping or the mapped name misses. The member path
        // then goes through GetFacet(string), which tries it directly and, when a mapping is set,
        // as a computed name.
        return GetFacet(ExpressionHelper.GetMemberPath<T, TProperty>(selector));
    }

    /// <summary>
    /// Gets the collection of unique field names contained in the facets.
    /// </summary>
    public IReadOnlyCollection<string> FieldNames => _facets.Keys;

    /// <summary>
    /// Gets the facet results with their per-field metadata.
    /// </summary>
    public IReadOnlyList<FacetFieldResult> Items
    {
        get
        {
            // A new list is built on every read, sized to the facet count, and follows the
            // dictionary's enumeration order.
            var fieldResults = new List<FacetFieldResult>(this._facets.Count);
            foreach (var pair in this._facets)
            {
                // A field with no recorded metadata gets FacetRequestMetadata.None, so every facet
                // field appears in Items whether or not metadata was set for it.
                var fieldMetadata = _metadata.TryGetValue(pair.Key, out var requestMetadata)
                    ? requestMetadata
                    : Implementation.FacetRequestMetadata.None;

                fieldResults.Add(new FacetFieldResult(pair.Key, pair.Value, fieldMetadata));
            }

            return fieldResults;
        }
    }

    internal void AddFacet(string fieldName, List<FacetValue> values)
    {
        _facets[fieldName] = values;
    }

    internal void SetFacetMetadata(string fieldName, Implementation.FacetRequestMetadata metadata)
    {
        this._metadata[fieldName] = metadata;
    }

    internal FacetResult<TNew> ConvertTo<TNew>()
    {
        var converted = new FacetResult<TNew> { FieldMapping = this.FieldMapping, SourceType = this.SourceType };
        foreach (var pair in _facets)
        {
            // Value lists are copied, so the two results hold separate lists. The FacetValue
            // instances inside are shared, since only the list is rebuilt.
            converted.AddFacet(pair.Key, [.. pair.Value]);
        }

        // Metadata is copied for every key, including keys that have no facet entry.
        foreach (var pair in _metadata)
        {
            converted.SetFacetMetadata(pair.Key, pair.Value);
        }

        return converted;
    }

    /// <summary>
    /// Checks if there are any facets for the specified field name.
    /// </summary>
    /// <param name="fieldName">The name of the field to check for facets.</param>
    /// <returns>True if facets exist; otherwise, false.</returns>
    public bool HasFacet(string fieldName)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(fieldName);

        return TryResolveFacets(fieldName, out _);
    }

    private bool TryResolveFacets(string fieldName, [NotNullWhen(true)] out List<FacetValue>? values)
    {
        // The exact key is tried first, so a stored raw name takes precedence over its mapped
        // computed name.
        if (_facets.TryGetValue(fieldName, out values))
        {
            return true;
        }

        if (this.FieldMapping is not null)
        {
            // SourceType, when set, is preferred over T. After ConvertTo, T is the new type while
            // SourceType still names the original one.
            var type = this.SourceType ?? typeof(T);
            var mappedFieldName = this.FieldMapping.GetComputedFieldName(type, fieldName);
            if (_facets.TryGetValue(mappedFieldName, out values))
            {
                return true;
            }
        }

        values = null;
        return false;
    }
}
