/// <summary>
/// Holds one item of a BBoxMessageRequest's Bijlagen list: three text fields and an integer
/// Volgorde.
/// </summary>
public class BBoxBijlages
{
    public string? Inhoud { get; set; }
    public string? BijlageType { get; set; }
    public string? Omschrijving { get; set; }
    public int Volgorde { get; set; }
}
