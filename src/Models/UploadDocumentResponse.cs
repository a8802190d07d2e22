namespace Brateria.OpenTunnel.Models;

/// <summary>
/// Result of uploading a document to a case.
/// </summary>
public class UploadDocumentResponse
{
    public string? message { get; set; }
    public string? status { get; set; }
}
