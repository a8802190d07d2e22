using System.Text.Json;
using System.Text.Json.Serialization;

namespace Brateria.OpenTunnel.Converters;

/// <summary>
/// Writes a string that parses as a boolean as JSON true or false, and any other string as it
/// is; reads true and false as "true" and "false", and a string as it is.
/// </summary>
public class BooleanStringConverter : JsonConverter<string>
{
    public override string? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        return reader.TokenType switch
        {
            JsonTokenType.True => "true",
            JsonTokenType.False => "false",
            _ => reader.GetString()
        };
    }

    public override void Write(Utf8JsonWriter writer, string value, JsonSerializerOptions options)
    {
        if (bool.TryParse(value, out var flag))
        {
            writer.WriteBooleanValue(flag);
        }
        else
        {
            writer.WriteStringValue(value);
        }
    }
}
