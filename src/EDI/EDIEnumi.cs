namespace BibliotekaKlasa
{
    /// <summary>
    /// Storno stanje dokumenta u EDI razmeni. NEMA, NijeStorniran i NijeStorno su isto stanje:
    /// dokument nije storniran niti stornira drugi. Storniran je izvorni dokument koji je storniran
    /// (status 7034), Stornirajuc je dokument koji stornira izvorni (status 7035).
    /// </summary>
    public enum StornoStatus
    {
        NijeStorniran = 0,
        NEMA = NijeStorniran,
        NijeStorno = NijeStorniran,
        Storniran = 7034,
        Stornirajuc = 7035
    }

    /// <summary>
    /// Koje se ulazne fakture dohvataju dnevnim osvežavanjem (određuje naziv rute na servisu).
    /// </summary>
    public enum TipDohvatanjaUlaznihFaktura
    {
        Sve = 0,
        SamoNove = 1,
        SamoPromene = 2
    }

    /// <summary>
    /// Strana koja je izdala dokument u SEOP razmeni.
    /// </summary>
    public enum TipIzdavaoca
    {
        Prodavac = 1,
        Kupac = 2
    }

    /// <summary>
    /// Vrsta zahteva za promenu statusa dokumenta (application response) u SEOP-u.
    /// </summary>
    public enum App_Response_Type
    {
        Storno = 1
    }

    /// <summary>
    /// Dodatna aktivnost posle prihvatanja/odbijanja fakture iz likvidature (vrednost ide proceduri).
    /// </summary>
    public enum AcceptRejectDodatneAktivnosti
    {
        Nista = 0
    }
}
