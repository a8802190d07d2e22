/*
 * Successful reply of GetCaseTypesAsync: the department plus its list of case types.
 */
namespace Brateria.OpenTunnel.Models;

public class CaseTypesResponse
{
    public string? department { get; set; }
    public List<CaseType>? casetypes { get; set; }
}
