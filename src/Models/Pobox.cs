/*
 * Post box nested in CompanySubject; pobox_number is an int, so it stays 0 when absent and is
 * always written.
 */
namespace Brateria.OpenTunnel.Models;

public class Pobox
{
    public int pobox_number { get; set; }
    public string? zipcode { get; set; }
    public string? city { get; set; }
}
