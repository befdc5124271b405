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
    /// Strana koja je izdala dokument u SEOP razmeni (nezadata vrednost 0 se odbija pre poziva servisa).
    /// </summary>
    public enum TipIzdavaoca
    {
        Prodavac = 1,
        Kupac = 2
    }

    /// <summary>
    /// Vrsta zahteva za promenu statusa dokumenta (application response) u SEOP-u: storno
    /// storniranog dokumenta, prihvatanje ili odbijanje primljenog dokumenta (vrednost ide proceduri).
    /// </summary>
    public enum App_Response_Type
    {
        Storno = 1,
        Prihvatanje = 2,
        Odbijanje = 3
    }

    /// <summary>
    /// Dodatna aktivnost posle prihvatanja/odbijanja fakture iz likvidature (vrednost ide proceduri):
    /// ZavrsiLikvidaturu zaključuje likvidaturu fakture o kojoj je odluka poslata.
    /// </summary>
    public enum AcceptRejectDodatneAktivnosti
    {
        Nista = 0,
        ZavrsiLikvidaturu = 1
    }

    /// <summary>
    /// Nivo likvidature ulazne fakture na kome se donosi odluka: formalna, računska i suštinska kontrola.
    /// </summary>
    public enum NivoLikvidature
    {
        Formalna = 1,
        Racunska = 2,
        Sustinska = 3
    }

    /// <summary>
    /// Status fakture na sistemu e-faktura (naziv ide servisu kao filter).
    /// </summary>
    public enum StatusFaktureEF
    {
        New,
        Sent,
        Seen,
        Approved,
        Rejected,
        Cancelled,
        Storno
    }
}
