/*
 * Reads loosely typed JSON into a bool but always writes a real JSON boolean, so files holding
 * either form load alike.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Shared.Core;

/// <summary>
/// Reads a JSON boolean or its string form ("true", "false", "1", "0").
/// </summary>
public class JsonBooleanConverter : JsonConverter<bool>
{
    public override bool Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        switch (reader.TokenType)
        {
            case JsonTokenType.True:
                return true;
            case JsonTokenType.False:
                return false;
            case JsonTokenType.Number:
                // Any nonzero integer is true, so 2 reads as true and 0 as false.
                return reader.GetInt64() != 0;
            case JsonTokenType.String:
                var text = reader.GetString();
                if (bool.TryParse(text, out var flag)) return flag;
                // bool.TryParse ignores case, so "True" works; a string such as "5" then falls to
                // the number rule and reads true, while "yes" reaches the throw.
                if (long.TryParse(text, out var number)) return number != 0;
                break;
        }
        throw new JsonException($"Cannot read {reader.TokenType} as a boolean.");
    }

    public override void Write(Utf8JsonWriter writer, bool value, JsonSerializerOptions options) => writer.WriteBooleanValue(value);
}
