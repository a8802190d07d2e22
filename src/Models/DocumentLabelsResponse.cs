/*
 * Document label list returned by both document label lookups; each DocumentLabel is read and
 * written through DocumentLabelConverter.
 */
using System.Text.Json.Serialization;

namespace Brateria.OpenTunnel.Models;

[JsonConverter(typeof(Converters.DocumentLabelConverter))]
public class DocumentLabel
{
    public string? name { get; set; }
    public string? type_id { get; set; }
    /// <summary>
    /// Reading returns name; setting writes one value into both name and type_id, e.g. public_name
    /// = "X" leaves name and type_id both "X".
    /// </summary>
    public string? public_name { get => name; set => name = type_id = value; }
}

public class DocumentLabelsResponse
{
    public List<DocumentLabel>? documentlabels { get; set; }
}
