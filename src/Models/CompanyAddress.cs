/*
 * Address nested in CompanySubject; each part, street number included, is a nullable string left
 * out of request JSON when null.
 */
namespace Brateria.OpenTunnel.Models;

public class CompanyAddress
{
    public string? country { get; set; }
    public string? city { get; set; }
    public string? street { get; set; }
    public string? street_number { get; set; }
    public string? street_number_letter { get; set; }
    public string? street_number_suffix { get; set; }
    public string? zipcode { get; set; }
}
