/*
 * Close request for ClosePdossierCaseAsync, which requires destruction_date to be a valid
 * yyyy-MM-dd date.
 */
namespace Brateria.OpenTunnel.Models;

public class PdossierCloseCaseRequest : CloseCaseRequest
{
    public string? destruction_date { get; set; }
}
