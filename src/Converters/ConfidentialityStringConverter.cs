using System.Text.Json;
using System.Text.Json.Serialization;

namespace Brateria.OpenTunnel.Converters;

/// <summary>
/// Writes a confidentiality level in the gateway's code form: trimmed, lower-case, with spaces as
/// underscores ("Beperkt openbaar" becomes "beperkt_openbaar"); reads a string as it is.
/// </summary>
public class ConfidentialityStringConverter : JsonConverter<string>
{
    public override string? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        return reader.GetString();
    }

    public override void Write(Utf8JsonWriter writer, string value, JsonSerializerOptions options)
    {
        writer.WriteStringValue(value.Trim().ToLowerInvariant().Replace(' ', '_'));
    }
}
