/*
 * Lets System.Text.Json create a typed autocomplete converter for any closed
 * AutocompleteResult<T>.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dalnonix.Graph.Cms.Query.Implementation;

/// <summary>
/// JSON converter factory for AutocompleteResult&lt;T&gt;
/// </summary>
internal class AutocompleteResultJsonConverterFactory : JsonConverterFactory
{
    public override bool CanConvert(Type typeToConvert)
    {
        if (!typeToConvert.IsGenericType)
        {
            return false;
        }

        return typeToConvert.GetGenericTypeDefinition() == typeof(AutocompleteResult<>);
    }

    public override JsonConverter CreateConverter(Type typeToConvert, JsonSerializerOptions options)
    {
        var contentType = typeToConvert.GetGenericArguments()[0];
        // Builds AutocompleteResultJsonConverter<T> for the T of the requested type through
        // reflection, since T is known only at run time.
        return (JsonConverter)Activator.CreateInstance(typeof(AutocompleteResultJsonConverter<>).MakeGenericType(contentType));
    }
}
