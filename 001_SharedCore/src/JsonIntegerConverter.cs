/*
 * Reads a JSON number or a numeric string into an int, and always writes a plain JSON number.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Shared.Core;

/// <summary>
/// Reads a JSON number or its string form ("1").
/// </summary>
public class JsonIntegerConverter : JsonConverter<int>
{
    public override int Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType == JsonTokenType.Number)
        {
            return reader.GetInt32();
        }
        // A string such as "12" reads as 12, while "12.5" or an empty string fails TryParse and
        // reaches the throw.
        if (reader.TokenType == JsonTokenType.String && int.TryParse(reader.GetString(), out var number))
        {
            return number;
        }
        throw new JsonException($"Cannot read {reader.TokenType} as an integer.");
    }

    public override void Write(Utf8JsonWriter writer, int value, JsonSerializerOptions options) => writer.WriteNumberValue(value);
}
