/*
 * Body posted to close a case; completion_date is read and written through
 * OptionalDateStringConverter, unlike the plain string fields.
 */
using System.Text.Json.Serialization;

namespace Brateria.OpenTunnel.Models;

public class CloseCaseRequest
{
    public string? case_uuid { get; set; }
    public string? closeresult { get; set; }
    [JsonConverter(typeof(Converters.OptionalDateStringConverter))]
    public string? completion_date { get; set; }
}
