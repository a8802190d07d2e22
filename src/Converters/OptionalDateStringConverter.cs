using System.Text.Json;
using System.Text.Json.Serialization;

namespace Brateria.OpenTunnel.Converters;

/// <summary>
/// Lets a date be absent: writes an empty or blank string as JSON null and any other value as it
/// is; reads null and "" as null.
/// </summary>
public class OptionalDateStringConverter : JsonConverter<string>
{
    public override string? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        var value = reader.GetString();
        return string.IsNullOrEmpty(value) ? null : value;
    }

    public override void Write(Utf8JsonWriter writer, string value, JsonSerializerOptions options)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            writer.WriteNullValue();
        }
        else
        {
            writer.WriteStringValue(value);
        }
    }
}
