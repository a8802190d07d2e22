/*
 * Reply of GetCloseResultsAsync and GetPdossierCloseResultsAsync: a list of CloseResult entries.
 */
namespace Brateria.OpenTunnel.Models;

public class CloseCaseResultsResponse
{
    public List<CloseResult>? results { get; set; }
}
