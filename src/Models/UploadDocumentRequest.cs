/*
 * Body for UploadDocumentAsync and UploadPdossierDocumentAsync. document_file is a string, so the
 * caller supplies file contents as text. confidentiality passes through
 * ConfidentialityStringConverter, and the nullable document_accepting is omitted unless set.
 */
using System.Text.Json.Serialization;

namespace Brateria.OpenTunnel.Models;

public class UploadDocumentRequest
{
    public string? case_uuid { get; set; }
    public string? document_file { get; set; }
    public string? document_content_type { get; set; }
    public string? file_name { get; set; }
    public string? title { get; set; }
    public string? description { get; set; }
    public string? type_id { get; set; }
    public string? origin { get; set; }
    public string? date { get; set; }
    [JsonConverter(typeof(Converters.ConfidentialityStringConverter))]
    public string? confidentiality { get; set; }
    public bool? document_accepting { get; set; }
}
