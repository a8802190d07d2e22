using System.Text.Json;
using System.Text.Json.Serialization;
using Brateria.OpenTunnel.Models;

namespace Brateria.OpenTunnel.Converters;

/// <summary>
/// Reads a subject as the subtype that its "type" member names (person, company or employee) and
/// writes it as its runtime subtype, so "type" is always written.
/// </summary>
public class SubjectConverter : JsonConverter<Subject>
{
    public override Subject? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        using var document = JsonDocument.ParseValue(ref reader);
        var root = document.RootElement;
        var type = root.ValueKind == JsonValueKind.Object && root.TryGetProperty("type", out var member) && member.ValueKind == JsonValueKind.String
            ? member.GetString()
            : null;
        Type subtype = type switch
        {
            "person" => typeof(PersonSubject),
            "company" => typeof(CompanySubject),
            "employee" => typeof(EmployeeSubject),
            _ => throw new JsonException("Unknown subject type: " + (type ?? "(none)") + ".")
        };
        return (Subject?)root.Deserialize(subtype, options);
    }

    public override void Write(Utf8JsonWriter writer, Subject value, JsonSerializerOptions options)
    {
        JsonSerializer.Serialize(writer, value, value.GetType(), options);
    }
}
