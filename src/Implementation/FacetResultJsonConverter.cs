/*
 * Reads a facets object whose properties are either arrays of facet values or nested objects, and
 * flattens the nesting into dotted field names on one FacetResult. Read checks the opening token
 * and copies the field mapping from the first GraphFieldMappingConverterFactory in the options. It
 * then hands the reader to the recursive ProcessFacetObject. For example, {"a":{"b":[...]}} yields
 * the field "a.b". Write emits each field as a flat property under its dotted name, so it does not
 * rebuild the nested shape.
 */
using System.Text.Json;
using System.Text.Json.Serialization;


namespace Dalnonix.Graph.Cms.Query.Implementation;

/// <summary>
/// Custom JSON converter for FacetResult&lt;T&gt;. Supports
/// multiple response formats including hierarchical objects and flat arrays.
/// </summary>
/// <typeparam name="T">Source document type</typeparam>
internal class FacetResultJsonConverter<T> : JsonConverter<FacetResult<T>>
{
    /// <summary>
    /// Reads the facets object of a response.
    /// </summary>
    /// <exception cref="JsonException"></exception>
    public override FacetResult<T>? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType == JsonTokenType.Null)
        {
            return null;
        }

        if (reader.TokenType != JsonTokenType.StartObject)
        {
            throw new JsonException("Expected start of object for facets");
        }

        // This is null when no such factory is registered, and the result is then built without a
        // mapping.
        var fieldMapping = (options.Converters.OfType<GraphFieldMappingConverterFactory>().FirstOrDefault())?.FieldMapping;
        var result = new FacetResult<T>
        {
            FieldMapping = fieldMapping
        };

        ProcessFacetObject(ref reader, result, string.Empty, options);

        // An object with no facet fields at all, including '{}', deserializes to null rather than
        // to an empty result.
        return result.FieldNames.Count > 0 ? result : null;
    }

    private void ProcessFacetObject(ref Utf8JsonReader reader, FacetResult<T> result, string currentPath, JsonSerializerOptions options)
    {
        // Each call consumes one object up to its EndObject, which leaves the reader where the
        // caller expects it. The outer loop resumes after a nested object, and Read ends on the
        // closing token of the whole facets object.
        while (reader.Read())
        {
            if (reader.TokenType == JsonTokenType.EndObject)
            {
                break;
            }

            if (reader.TokenType != JsonTokenType.PropertyName)
            {
                throw new JsonException("Expected property name for facet field");
            }

            var propertyName = reader.GetString();
            if (string.IsNullOrEmpty(propertyName))
            {
                throw new JsonException("Facet field name cannot be null or empty");
            }

            var fieldPath = string.IsNullOrEmpty(currentPath) ? propertyName : $"{currentPath}.{propertyName}";

            reader.Read(); // Read the property value
            if (reader.TokenType == JsonTokenType.StartArray)
            {
                // Array format - this is a direct facet field with values
                var facetValues = new List<FacetValue>();
                bool hasArrayContent = false;

                while (reader.Read())
                {
                    if (reader.TokenType == JsonTokenType.EndArray)
                    {
                        break;
                    }

                    hasArrayContent = true;

                    if (reader.TokenType != JsonTokenType.StartObject)
                    {
                        throw new JsonException($"Expected start of object for facet value in field '{fieldPath}'");
                    }

                    // Deserialize consumes the whole value object and leaves the reader on its
                    // EndObject, so the next Read moves to the next array item; values with an
                    // empty Name are dropped.
                    var facetValue = JsonSerializer.Deserialize<FacetValue>(ref reader, options);
                    if (facetValue != null && !string.IsNullOrEmpty(facetValue.Name))
                    {
                        facetValues.Add(facetValue);
                    }
                }

                // Add empty facet if array is empty (no filter results)
                if (!hasArrayContent || facetValues.Count > 0)
                {
                    result.AddFacet(fieldPath, facetValues);
                }
            }
            else if (reader.TokenType == JsonTokenType.StartObject)
            {
                // Object format - recursively process nested facet objects
                ProcessFacetObject(ref reader, result, fieldPath, options);
            }
            else
            {
                // Strings, numbers and other scalars under a facet field are rejected rather than
                // skipped.
                throw new JsonException($"Expected array or object for facet field '{fieldPath}', but got {reader.TokenType}");
            }
        }
    }

    /// <summary>
    /// Writes response back to JSON, nice for debugging or if we want some custom behaviour for JSON response in the future.
    /// </summary>
    public override void Write(Utf8JsonWriter writer, FacetResult<T>? value, JsonSerializerOptions options)
    {
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartObject();

        foreach (var fieldName in value.FieldNames)
        {
            writer.WritePropertyName(fieldName);
            writer.WriteStartArray();

            foreach (var facetValue in value.GetFacet(fieldName))
            {
                JsonSerializer.Serialize(writer, facetValue, options);
            }

            writer.WriteEndArray();
        }

        writer.WriteEndObject();
    }
}
