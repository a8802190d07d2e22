/*
 * One entry of CloseCaseResultsResponse.results, carrying only its name.
 */
namespace Brateria.OpenTunnel.Models;

public class CloseResult
{
    public string? name { get; set; }
}
