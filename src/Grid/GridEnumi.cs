namespace BibliotekaKlasa
{
    /// <summary>
    /// Tipovi podataka kolona. Celobrojne vrednosti su kodovi koje vraća baza u konfiguraciji grida
    /// (EpH_GridKonfiguracijaPodatak.SetDataType); kod 11 (bit) nema svoj tip i daje None.
    /// </summary>
    public enum EpDataTypes
    {
        None = 0,
        Int16 = 1,
        Int32 = 2,
        Int64 = 3,
        Decimal = 4,
        Byte = 5,
        Date = 6,
        DateTime = 7,
        Time = 8,
        TimeDuration = 9,
        Text = 10
    }

    /// <summary>
    /// Oznaka u Tag-u stila ćelije po kojoj izvoz (Excel i sl.) prepoznaje posebno formatirane kolone.
    /// </summary>
    public enum EpH_ExportToAnyTagState
    {
        None = 0,
        CustomDecimalFormat = 1,
        Font3Of9 = 2
    }

    /// <summary>
    /// Predefinisane (tabelarne) tabele baze: vrednost je broj tabele (zzTabela0 ... zzTabela5).
    /// </summary>
    public enum EpH_zzTabele
    {
        zzTabela0 = 0,
        zzTabela1 = 1,
        zzTabela2 = 2,
        zzTabela3 = 3,
        zzTabela4 = 4,
        zzTabela5 = 5
    }

    /// <summary>
    /// Način na koji tekstualni filter kolone poredi vrednost (None se tretira kao "sadrži").
    /// </summary>
    public enum EpH_Sort_FilterComponentTipFiltriranja
    {
        None = 0,
        Sadrzi = 1,
        PocinjeSa = 2,
        ZavrsavaSa = 3,
        Jednako = 4,
        NeSadrzi = 5
    }
}
