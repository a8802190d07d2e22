using System.Text.Json;
using System.Text.Json.Serialization;
using Brateria.OpenTunnel.Models;

namespace Brateria.OpenTunnel.Converters;

/// <summary>
/// Reads a document label from a bare string, taken as its public_name, or from an object with
/// name, type_id and public_name, of which public_name is set last; writes name and type_id.
/// </summary>
public class DocumentLabelConverter : JsonConverter<DocumentLabel>
{
    public override DocumentLabel? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType == JsonTokenType.String)
        {
            return new DocumentLabel { public_name = reader.GetString() };
        }
        using var document = JsonDocument.ParseValue(ref reader);
        var root = document.RootElement;
        if (root.ValueKind != JsonValueKind.Object)
        {
            throw new JsonException("A document label is a string or an object.");
        }
        var label = new DocumentLabel
        {
            name = ReadString(root, "name"),
            type_id = ReadString(root, "type_id")
        };
        if (root.TryGetProperty("public_name", out var publicName))
        {
            label.public_name = publicName.GetString();
        }
        return label;
    }

    public override void Write(Utf8JsonWriter writer, DocumentLabel value, JsonSerializerOptions options)
    {
        writer.WriteStartObject();
        writer.WriteString("name", value.name);
        writer.WriteString("type_id", value.type_id);
        writer.WriteEndObject();
    }

    private static string? ReadString(JsonElement element, string name)
    {
        return element.TryGetProperty(name, out var value) ? value.GetString() : null;
    }
}
