/*
 * Reply read from a successful SendBBoxMessage call, matching JSON names case-insensitively.
 */
namespace Brateria.OpenTunnel.Models;

public class BBoxMessageResponse
{
    public string? status { get; set; }
    public string? message { get; set; }
    public string? BerichtID { get; set; }
}
