/*
 * Address nested in PersonSubject, with the same fields as CompanyAddress; all are nullable
 * strings, left out of request JSON when null.
 */
namespace Brateria.OpenTunnel.Models;

public class ResidenceAddress
{
    public string? country { get; set; }
    public string? city { get; set; }
    public string? street { get; set; }
    public string? street_number { get; set; }
    public string? street_number_letter { get; set; }
    public string? street_number_suffix { get; set; }
    public string? zipcode { get; set; }
}
