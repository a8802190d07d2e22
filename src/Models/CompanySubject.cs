/*
 * Subject variant whose type discriminator is always "company", fixed by a read-only override
 * rather than set by callers.
 */
namespace Brateria.OpenTunnel.Models;

public class CompanySubject : Subject
{
    public override string type => "company";
    public string? kvk { get; set; }
    public string? company_name { get; set; }
    public string? establishment_number { get; set; }
    public Pobox? pobox { get; set; }
    public CompanyAddress? company_address { get; set; }
}
