/*
 * Subject for P-dossier create requests; it does not derive from Subject, so it is serialized as a
 * plain object whose type is always "person".
 */
namespace Brateria.OpenTunnel.Models;

public class PdossierSubject
{
    public string type => "person";
    public string? bsn { get; set; }
}
