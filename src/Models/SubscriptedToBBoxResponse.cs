/*
 * Reply of CheckIfSubscriptedToBBox; abonnee is a bool and reads as false when missing.
 */
namespace Brateria.OpenTunnel.Models;

public class SubscriptedToBBoxResponse
{
    public string? key { get; set; }
    public string? rol { get; set; }
    public bool abonnee { get; set; }
}
