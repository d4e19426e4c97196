/*
 * Reads a nested autocomplete response object into flat dotted field paths, each holding its list
 * of suggestion strings, and writes those paths back as a single flat object. Reading recurses
 * once per nested object and builds the path along the way. The field mapping is taken from a
 * GraphFieldMappingConverterFactory found in the serializer options, when one is registered.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dalnonix.Graph.Cms.Query.Implementation;

/// <summary>
/// JSON converter for AutocompleteResult&lt;T&gt; that handles nested field names
/// </summary>
internal class AutocompleteResultJsonConverter<T> : JsonConverter<AutocompleteResult<T>>
{
    public override AutocompleteResult<T> Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType == JsonTokenType.Null)
        {
            return null;
        }

        if (reader.TokenType != JsonTokenType.StartObject)
        {
            throw new JsonException("Expected start of object for autocomplete");
        }

        // Take the field mapping from the registered converter factory if available
        var fieldMappingFactory = options.Converters.OfType<GraphFieldMappingConverterFactory>().FirstOrDefault();
        var result = new AutocompleteResult<T>
        {
            FieldMapping = fieldMappingFactory?.FieldMapping
        };

        // Recursive parsing to handle nested objects
        ProcessAutocompleteObject(ref reader, result, string.Empty);

        // An object that yields no field paths, such as {}, is returned as null rather than as an
        // empty result.
        return result.FieldNames.Count > 0 ? result : null;
    }

    /// <summary>
    /// Recursively processes nested objects to build proper autocomplete field paths
    /// </summary>
    private void ProcessAutocompleteObject(ref Utf8JsonReader reader, AutocompleteResult<T> result, string currentPath)
    {
        // The loop consumes the matching EndObject before leaving. At top level this leaves the
        // reader on the object's last token, which a JsonConverter must do.
        while (reader.Read())
        {
            if (reader.TokenType == JsonTokenType.EndObject)
            {
                break;
            }

            if (reader.TokenType != JsonTokenType.PropertyName)
            {
                throw new JsonException("Expected property name for autocomplete field");
            }

            var propertyName = reader.GetString();
            if (string.IsNullOrEmpty(propertyName))
            {
                throw new JsonException("Autocomplete field name cannot be null or empty");
            }

            // For {"author":{"name":["x"]}} the inner call receives "author", and the suggestion
            // is stored under "author.name".
            var fieldPath = string.IsNullOrEmpty(currentPath)
                ? propertyName
                : $"{currentPath}.{propertyName}";

            reader.Read();
            if (reader.TokenType == JsonTokenType.StartArray)
            {
                // This is a leaf array containing autocomplete suggestions
                var suggestions = new List<string>();
                while (reader.Read())
                {
                    if (reader.TokenType == JsonTokenType.EndArray)
                    {
                        break;
                    }

                    // Numbers, booleans and nulls inside the array are skipped, and empty strings
                    // are dropped. So ["a","",1] yields just "a".
                    if (reader.TokenType == JsonTokenType.String)
                    {
                        var suggestion = reader.GetString();
                        if (!string.IsNullOrEmpty(suggestion))
                        {
                            suggestions.Add(suggestion);
                        }
                    }
                }

                result.AddSuggestions(fieldPath, suggestions);
            }
            else if (reader.TokenType == JsonTokenType.StartObject)
            {
                // This is a nested object, recursively process it with the current path
                ProcessAutocompleteObject(ref reader, result, fieldPath);
            }
            else
            {
                throw new JsonException($"Expected array or object for autocomplete field '{fieldPath}', but got {reader.TokenType}");
            }
        }
    }

    public override void Write(Utf8JsonWriter writer, AutocompleteResult<T> value, JsonSerializerOptions options)
    {
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartObject();

        // Dotted paths are written as single property names, not re-nested. Reading this output
        // back still yields the same paths, because a top-level property name becomes the path
        // unchanged.
        foreach (var fieldName in value.FieldNames)
        {
            writer.WritePropertyName(fieldName);
            writer.WriteStartArray();

            var suggestions = value.GetSuggestions(fieldName);
            foreach (var suggestion in suggestions)
            {
                writer.WriteStringValue(suggestion);
            }

            writer.WriteEndArray();
        }

        writer.WriteEndObject();
    }
}
