/*
 * Reply of GetCaseByNumberAsync and GetPdossierCaseByNumberAsync. subject_details is the abstract
 * Subject, so its JSON is read through SubjectConverter, since the abstract type cannot be created
 * directly.
 */
namespace Brateria.OpenTunnel.Models;

public class GetCaseByNumberResponse
{
    public string? case_uuid { get; set; }
    public string? case_number { get; set; }
    public string? case_soort_uitkering { get; set; }
    public string? case_soort_mutatie { get; set; }
    public string? case_subject { get; set; }
    public string? case_explanation { get; set; }
    public string? case_type { get; set; }
    public string? case_code { get; set; }
    public string? status { get; set; }
    public string? responsible { get; set; }
    public string? role { get; set; }
    public Subject? subject_details { get; set; }
}
