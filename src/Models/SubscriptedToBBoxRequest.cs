/*
 * Body for CheckIfSubscriptedToBBox, serialized with default options, so null fields are sent as
 * explicit JSON nulls.
 */
namespace Brateria.OpenTunnel.Models;

public class SubscriptedToBBoxRequest
{
    public string? key { get; set; }
    public string? rol { get; set; }
    public string? BerichtType { get; set; }
}
