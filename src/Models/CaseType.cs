/*
 * One entry of CaseTypesResponse.casetypes, read from the case types lookup.
 */
namespace Brateria.OpenTunnel.Models;

public class CaseType
{
    public string? name { get; set; }
    public string? case_code { get; set; }
    public string? case_type { get; set; }
}
