/*
 * Reply read from a successful close case call, holding status and message text.
 */
namespace Brateria.OpenTunnel.Models;

public class CloseCaseResponse
{
    public string? message { get; set; }
    public string? status { get; set; }
}
