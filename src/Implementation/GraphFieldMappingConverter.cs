/*
 * Deserializes a type that has configured field mappings in two passes. The first is a normal pass
 * with this converter's factory removed. Then comes one pass per mapping, which copies a value
 * from a dotted JSON path onto a dotted property path. NavigateJsonPath finds the source value,
 * and SetPropertyValue walks the property path by reflection, creating empty intermediate objects
 * as needed. With the mapping Seo.Title to seo_meta.title, root.seo_meta.title is read and written
 * to instance.Seo.Title, and Seo is created if it was null.
 */
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

using Dalnonix.Graph.Cms.Query.Configuration;

namespace Dalnonix.Graph.Cms.Query.Implementation;

/// <summary>
/// A JsonConverter that uses field mapping configurations to correctly map Graph API response fields
/// to C# model properties when defined using <see cref="Dalnonix.Graph.Cms.Query.Linq.Mapping.FieldConfiguration{T}" />.
/// </summary>
/// <typeparam name="T"></typeparam>
internal class GraphFieldMappingConverter<T> : JsonConverter<T>
    where T : class
{
    private readonly ResolvedFieldConfiguration _configuration;

    public GraphFieldMappingConverter(ResolvedFieldConfiguration configuration)
    {
        _configuration = configuration;
    }

    public override T? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType != JsonTokenType.StartObject)
        {
            throw new JsonException("Expected StartObject token");
        }

        // If no field mappings are configured, deserialize normally (fallback)
        if (_configuration?.FieldMappingsByProperty == null || _configuration.FieldMappingsByProperty.Count == 0)
        {
            // Without mappings the object is read using the caller's options unchanged.
            return JsonSerializer.Deserialize<T>(ref reader, options);
        }

        // First, deserialize to a JsonElement to inspect the raw JSON
        using var jsonDocument = JsonDocument.ParseValue(ref reader);
        var root = jsonDocument.RootElement;

        // Deserialize normally first
        var jsonString = root.GetRawText();
        // The same options are used for every mapped value.
        var nonFactoryOptions = WithoutFactory(options);

        var result = JsonSerializer.Deserialize<T>(jsonString, nonFactoryOptions);

        if (result == null)
        {
            return default;
        }

        // Apply field mappings from resolved configuration
        foreach (var kvp in _configuration.FieldMappingsByProperty)
        {
            var propertyName = kvp.Key;
            var graphFieldName = kvp.Value.GraphFieldName;
            SetPropertyValue(result, propertyName, root, graphFieldName, nonFactoryOptions);
        }

        return result;
    }

    private void SetPropertyValue(
        T instance,
        string propertyPath,
        JsonElement jsonRoot,
        string jsonPath,
        JsonSerializerOptions options)
    {
        // Navigate JSON to get the value at the specified path
        var jsonValue = NavigateJsonPath(jsonRoot, jsonPath);
        if (jsonValue == null)
        {
            return;
        }

        // Navigate the property path to find the target property
        var propertyParts = propertyPath.Split('.');
        var currentInstance = (object)instance;
        PropertyInfo? targetProperty = null;

        for (var i = 0; i < propertyParts.Length; i++)
        {
            var part = propertyParts[i];
            // Looks up public instance properties by exact, case-sensitive name on the runtime
            // type of each object; an unknown name ends the mapping silently.
            var property = currentInstance.GetType().GetProperty(part, BindingFlags.Public | BindingFlags.Instance);

            if (property == null)
            {
                return;
            }

            if (i == propertyParts.Length - 1)
            {
                // Last part - this is our target property
                targetProperty = property;
            }
            else
            {
                // Intermediate property - navigate deeper
                var intermediateValue = property.GetValue(currentInstance);
                if (intermediateValue == null)
                {
                    // Initialize the intermediate object using parameterless constructor
                    var intermediateType = property.PropertyType;

                    // Verify the type has a parameterless constructor before attempting to create it
                    if (intermediateType.IsAbstract || intermediateType.IsInterface ||
                        intermediateType.GetConstructor(Type.EmptyTypes) == null)
                    {
                        throw new JsonException(
                            $"Cannot create an instance of '{intermediateType.FullName}' for property '{property.Name}'. " +
                            "The type must be a non-abstract class with a public parameterless constructor.");
                    }

                    try
                    {
                        intermediateValue = Activator.CreateInstance(intermediateType);
                    }
                    catch (MissingMethodException ex)
                    {
                        throw new JsonException(
                            $"Failed to create an instance of '{intermediateType.FullName}' for property '{property.Name}'. " +
                            "Ensure the type has a public parameterless constructor.",
                            ex);
                    }

                    // The new object is assigned before going deeper, so it remains on the
                    // instance even if a later path segment is not found.
                    property.SetValue(currentInstance, intermediateValue);
                }

                currentInstance = intermediateValue;
            }
        }

        // Set the final value
        if (targetProperty != null && currentInstance != null)
        {
            // The JSON value is parsed again from raw text into the declared property type;
            // because the factory is absent from these options, nested mapped types are not
            // remapped.
            var convertedValue = JsonSerializer.Deserialize(jsonValue.Value.GetRawText(), targetProperty.PropertyType, options);
            targetProperty.SetValue(currentInstance, convertedValue);
        }
    }

    private JsonElement? NavigateJsonPath(JsonElement root, string path)
    {
        // Each segment needs an object at the current level; an array or scalar along the way, or
        // a missing name, gives null. Names match case-sensitively.
        var parts = path.Split('.');
        var current = root;

        foreach (var part in parts)
        {
            if (current.ValueKind != JsonValueKind.Object)
            {
                return null;
            }

            if (!current.TryGetProperty(part, out var next))
            {
                return null;
            }

            current = next;
        }

        return current;
    }

    public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options)
    {
        // Writes with the caller's options minus the factory; no mapping is applied in reverse.
        JsonSerializer.Serialize(writer, value, WithoutFactory(options));
    }

    private static JsonSerializerOptions WithoutFactory(JsonSerializerOptions options)
    {
        var nonFactoryOptions = new JsonSerializerOptions(options);
        // The factory is removed because it would pick this converter again for T and recurse
        // without end. All other converters are kept.
        nonFactoryOptions.Converters.Clear();

        // Copy non-factory converters
        foreach (var converter in options.Converters)
        {
            if (converter is not GraphFieldMappingConverterFactory)
            {
                nonFactoryOptions.Converters.Add(converter);
            }
        }

        return nonFactoryOptions;
    }
}
