/*
 * Request and reply types for CreateCaseAsync. The request's subject is typed as the abstract
 * Subject, so its JSON goes through SubjectConverter for whichever subclass is assigned. The reply
 * type is also returned by CreatePdossierCaseAsync.
 */
namespace Brateria.OpenTunnel.Models;

public class CreateCaseRequest
{
    public string? department { get; set; }
    public string? case_type_code { get; set; }
    public string? contact_channel { get; set; }
    public string? case_subject { get; set; }
    public string? case_explanation { get; set; }
    public string? case_soort_uitkering { get; set; }
    public string? case_soort_mutatie { get; set; }
    public string? start_date { get; set; }
    public string? registration_date { get; set; }
    public Subject? subject { get; set; }
}

public class CreateCaseResponse
{
    public string? case_number { get; set; }
    public string? case_uuid { get; set; }
    public string? role_name { get; set; }
    public string? status { get; set; }
    public string? role_id { get; set; }
}
