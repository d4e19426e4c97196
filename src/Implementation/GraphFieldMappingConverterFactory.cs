/*
 * Selects GraphFieldMappingConverter for any concrete class whose mapping configuration has at
 * least one field mapping. It also exposes the mapping so that other converters, such as the facet
 * converter, can read it from the options.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

using Dalnonix.Graph.Cms.Query.Linq.Mapping;

namespace Dalnonix.Graph.Cms.Query.Implementation;

/// <summary>
/// Converter factory for GraphFieldMappingConverter that handles types using a field mapping resolver 
/// to apply custom field mapping logic when deserializing JSON to C# objects. Otherwise just use
/// the default deserialization.
/// </summary>
internal class GraphFieldMappingConverterFactory : JsonConverterFactory
{
    internal IFieldMapping FieldMapping { get; }

    public GraphFieldMappingConverterFactory(IFieldMapping fieldMapping)
    {
        // A null mapping fails at construction rather than on the first lookup.
        FieldMapping = fieldMapping ?? throw new ArgumentNullException(nameof(fieldMapping));
    }

    public override bool CanConvert(Type typeToConvert)
    {
        if (!typeToConvert.IsClass || typeToConvert.IsAbstract)
        {
            return false;
        }

        var resolvedConfig = FieldMapping.FindConfigurationForType(typeToConvert);
        return resolvedConfig != null && resolvedConfig.FieldMappingsByProperty.Count > 0;
    }

    public override JsonConverter CreateConverter(Type typeToConvert, JsonSerializerOptions options)
    {
        // Resolves the configuration again instead of reusing the one found in CanConvert; the
        // converter is built through reflection with that configuration as its only constructor
        // argument.
        var resolvedConfig = FieldMapping.FindConfigurationForType(typeToConvert);

        var converterType = typeof(GraphFieldMappingConverter<>).MakeGenericType(typeToConvert);
        return (JsonConverter)Activator.CreateInstance(converterType, resolvedConfig)!;
    }
}
