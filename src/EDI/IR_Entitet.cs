namespace BibliotekaKlasa
{
    /// <summary>
    /// Entitet internih reklamacija za koji se traže podaci sa HO toolbox-a.
    /// </summary>
    public enum IR_Entitet
    {
        Reklamacija = 0,
        Prijem = 1,
        Odgovor = 2
    }
}
