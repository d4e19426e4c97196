/*
 * Reads a content object from JSON and pairs it with the linked items found under its _link
 * property. Read first scans the object once to find _link, then descends through ReadLinkBlock
 * into ReadJoinedTypeBlock, which deserializes the items array under the property carrying the
 * configured object name. It then rewinds to the saved start and deserializes the whole object as
 * the parent using the inner options. Unrelated properties are skipped at every level. Writing is
 * not supported.
 */
using Dalnonix.Graph.Cms.Query.ContentTypes;
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dalnonix.Graph.Cms.Query.Implementation.Serialization;

/// <summary>
/// Deserializes Dalnonix Graph content joined with linked content from the _link metadata block.
/// </summary>
/// <typeparam name="TParent">Parent content type.</typeparam>
/// <typeparam name="TJoined">Joined content type.</typeparam>
internal class JoinedContentJsonConverter<TParent, TJoined> : JsonConverter<JoinedContent<TParent, TJoined>>
    where TParent : class
    where TJoined : class
{
    private readonly string _joinedGraphObjectName;
    /// <summary>
    /// The object name is encoded to UTF-8 once, so ValueTextEquals can compare each property name
    /// without allocating a string per token.
    /// </summary>
    private readonly byte[] _joinedGraphObjectNameUtf8;
    /// <summary>
    /// Used for the parent and for the items instead of the options passed to Read, so those nested
    /// deserializations resolve their converters from this separate set.
    /// </summary>
    private readonly JsonSerializerOptions _innerOptions;

    public JoinedContentJsonConverter(string joinedGraphObjectName, JsonSerializerOptions innerOptions)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(joinedGraphObjectName);
        ArgumentNullException.ThrowIfNull(innerOptions);

        _joinedGraphObjectName = joinedGraphObjectName;
        _joinedGraphObjectNameUtf8 = Encoding.UTF8.GetBytes(joinedGraphObjectName);
        _innerOptions = innerOptions;
    }

    public override JoinedContent<TParent, TJoined>? Read(
        ref Utf8JsonReader reader,
        Type typeToConvert,
        JsonSerializerOptions options)
    {
        if (reader.TokenType != JsonTokenType.StartObject)
        {
            throw new JsonException("Expected StartObject token");
        }

        // Utf8JsonReader is a struct, so this copy records the position at StartObject; restoring
        // it later lets the same object be read a second time as the parent.
        var startReader = reader;
        TJoined[]? children = null;
        var hasLinkBlock = false;

        while (reader.Read())
        {
            if (reader.TokenType == JsonTokenType.EndObject)
            {
                break;
            }

            if (reader.TokenType != JsonTokenType.PropertyName)
            {
                throw new JsonException("Expected PropertyName token");
            }

            // Only a top-level _link is examined; any _link nested inside another property is
            // skipped along with that property's value.
            if (reader.ValueTextEquals("_link"u8))
            {
                hasLinkBlock = true;
                children = ReadLinkBlock(ref reader);
            }
            else
            {
                // Moves onto the value and skips it whole, so the next Read lands on the following
                // property name or on the closing brace.
                reader.Read();
                reader.Skip();
            }
        }

        // Rewinds to StartObject; Deserialize then consumes the full object, including _link, and
        // leaves the reader on its EndObject, which is where a converter's Read must finish.
        reader = startReader;

        var parent = JsonSerializer.Deserialize<TParent?>(ref reader, _innerOptions)
            ?? throw new JsonException($"Failed to deserialize parent type {typeof(TParent).Name}");

        // A missing _link yields an empty array, but a _link that produced null throws.
        // ReadLinkBlock returns null only for an empty _link object, because a block holding other
        // properties has already thrown. For example, "_link": {} throws here, while no _link at
        // all gives [].
        return new JoinedContent<TParent, TJoined>
        {
            Parent = parent,
            Children = children ?? (hasLinkBlock
                ? throw new JsonException($"The _link block was present but did not contain the expected joined type '{_joinedGraphObjectName}'. Verify that the GraphQL object name matches the query.")
                : [])
        };
    }

    /// <summary>
    /// Reads the value of _link, which must be an object, and returns the items of the configured
    /// type; it returns null only when that object has no properties.
    /// </summary>
    private TJoined[]? ReadLinkBlock(ref Utf8JsonReader reader)
    {
        reader.Read(); // Move to start of link object

        if (reader.TokenType != JsonTokenType.StartObject)
        {
            throw new JsonException("Expected StartObject for _link block");
        }

        TJoined[]? result = null;
        var siblingPropertyNames = new List<string>();

        while (reader.Read())
        {
            if (reader.TokenType == JsonTokenType.EndObject)
            {
                break;
            }

            if (reader.TokenType != JsonTokenType.PropertyName)
            {
                throw new JsonException("Expected PropertyName in _link block");
            }

            if (reader.ValueTextEquals(_joinedGraphObjectNameUtf8))
            {
                result = ReadJoinedTypeBlock(ref reader);
            }
            else
            {
                // Other names are collected only so the error below can list them; a property-name
                // token always yields a string.
                siblingPropertyNames.Add(reader.GetString()!);
                reader.Read();
                reader.Skip();
            }
        }

        // Only throw on mismatch when the _link block contained other content but not the expected type
        if (result is null && siblingPropertyNames.Count > 0)
        {
            // For example, a _link holding only a differently named type throws here and names
            // that type, so a mismatch is reported instead of being read as having no children.
            throw new JsonException(
                $"The _link block contained [{string.Join(", ", siblingPropertyNames)}] " +
                $"but the expected joined type '{_joinedGraphObjectName}' was not found. " +
                $"Check that the GraphQL object name matches the schema.");
        }

        return result;
    }

    /// <summary>
    /// Returns the items array of the configured type. When items is absent or JSON null, it
    /// returns an empty array instead, so a type that was found is never mistaken for a missing
    /// one.
    /// </summary>
    private TJoined[]? ReadJoinedTypeBlock(ref Utf8JsonReader reader)
    {
        reader.Read(); // Move to start of type object

        if (reader.TokenType != JsonTokenType.StartObject)
        {
            throw new JsonException($"Expected StartObject for '{_joinedGraphObjectName}' block");
        }

        TJoined[]? items = null;

        while (reader.Read())
        {
            if (reader.TokenType == JsonTokenType.EndObject)
            {
                break;
            }

            if (reader.TokenType != JsonTokenType.PropertyName)
            {
                throw new JsonException("Expected PropertyName in joined type block");
            }

            if (reader.ValueTextEquals("items"u8))
            {
                // After this Read the reader sits on the array start, and Deserialize consumes the
                // array through its EndArray.
                reader.Read(); // Move to start of array
                items = JsonSerializer.Deserialize<TJoined[]>(ref reader, _innerOptions) ?? [];
            }
            else
            {
                reader.Read();
                reader.Skip();
            }
        }

        return items ?? [];
    }

    public override void Write(Utf8JsonWriter writer, JoinedContent<TParent, TJoined> value, JsonSerializerOptions options)
    {
        // Always throws, because this converter only reads.
        throw new NotSupportedException("Writing JoinedContent is not supported.");
    }
}
