/*
 * Subject variant with fixed type "person". authentic is held as a string, but its JSON reading
 * and writing go through BooleanStringConverter rather than default string handling.
 */
using System.Text.Json.Serialization;

namespace Brateria.OpenTunnel.Models;

public class PersonSubject : Subject
{
    public override string type => "person";
    public string? bsn { get; set; }
    public string? last_name { get; set; }
    public string? insertions { get; set; }
    public string? initials { get; set; }
    [JsonConverter(typeof(Converters.BooleanStringConverter))]
    public string? authentic { get; set; }
    public ResidenceAddress? residence_address { get; set; }
}
