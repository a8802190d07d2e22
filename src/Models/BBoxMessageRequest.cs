/*
 * Request body that OpenTunnelClient.SendBBoxMessage serializes to JSON and posts, leaving out
 * null properties. Every scalar field is a string, including the date fields, so no date format is
 * enforced here.
 */
namespace Brateria.OpenTunnel.Models;

public class BBoxMessageRequest
{
    public string? BatchID { get; set; }
    public string? AanmaakDatum { get; set; }
    public string? BerichtID { get; set; }
    public string? BerichtType { get; set; }
    public string? PublicatieDatum { get; set; }
    public string? Onderwerp { get; set; }
    public string? BerichtTekst { get; set; }
    public string? Referentie { get; set; }
    public string? GebruikerID { get; set; }
    public string? SoortGebruiker { get; set; }
    /// <summary>
    /// Written as a JSON array of BBoxBijlages objects, or omitted entirely when null.
    /// </summary>
    public List<BBoxBijlages>? Bijlagen { get; set; }
}
