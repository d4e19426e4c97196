/*
 * Lets System.Text.Json handle every FacetResult<X> by building a FacetResultJsonConverter<X>
 * through reflection, with X taken as the single type argument.
 */
using System.Text.Json;
using System.Text.Json.Serialization;


namespace Dalnonix.Graph.Cms.Query.Implementation;

/// <summary>
/// Converter factory for all derived FacetResult&lt;T&gt;
/// </summary>
internal class FacetResultJsonConverterFactory : JsonConverterFactory
{
    public override bool CanConvert(Type typeToConvert)
    {
        if (!typeToConvert.IsGenericType)
        {
            return false;
        }

        var genericTypeDefinition = typeToConvert.GetGenericTypeDefinition();
        // Only a constructed FacetResult<X> matches; a subclass, generic or not, has a different
        // definition and returns false.
        return genericTypeDefinition == typeof(FacetResult<>);
    }

    public override JsonConverter CreateConverter(Type typeToConvert, JsonSerializerOptions options)
    {
        var type = typeToConvert.GetGenericArguments()[0];

        var converterType = typeof(FacetResultJsonConverter<>).MakeGenericType(type);
        return (JsonConverter)Activator.CreateInstance(converterType)!;
    }
}
