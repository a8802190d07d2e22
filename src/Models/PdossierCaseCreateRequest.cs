/*
 * Body for CreatePdossierCaseAsync, which rejects it unless subject.bsn is non-empty and made only
 * of ASCII digits. Null strings are dropped when serialized, but hazardous_substances_contact is a
 * bool and is always sent, false by default.
 */
namespace Brateria.OpenTunnel.Models;

public class PdossierCaseCreateRequest
{
    public string? department { get; set; }
    public string? case_type_code { get; set; }
    public string? contact_channel { get; set; }
    public string? case_subject { get; set; }
    public string? case_explanation { get; set; }
    public string? start_date { get; set; }
    public PdossierSubject? subject { get; set; }
    public string? personnel_number { get; set; }
    public string? employment_start_date { get; set; }
    public string? employment_end_date { get; set; }
    public bool hazardous_substances_contact { get; set; }
}
