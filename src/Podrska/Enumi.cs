using System.ComponentModel;

namespace BibliotekaKlasa
{
    /// <summary>
    /// Statusi dokumenta u SEOP-u (sistem e-otpremnica), kako ih vraća servis.
    /// </summary>
    public enum EpH_SeopStatus
    {
        [Description("Nacrt")] Draft,
        [Description("Poslat")] Sent,
        [Description("Isporučen")] Delivered,
        [Description("Viđen")] Seen,
        [Description("Prihvaćen")] Accepted,
        [Description("Odbijen")] Rejected,
        [Description("Otkazan")] Cancelled,
        [Description("Storniran")] Storno,
        [Description("Greška")] Error
    }

    /// <summary>
    /// Odakle je fajl za uvoz pronađen.
    /// </summary>
    public enum EpH_ImportFajlIzvor
    {
        RootFolderFile = 0,
        ChildFolderFile = 1,
        ConcreteChildFolderFile = 2
    }

    /// <summary>
    /// Vrsta zadatka/događaja planera (kolona t1_int_0 / t1_int_1 dodatnih podataka).
    /// </summary>
    public enum EpH_EventVrstaZadatka
    {
        None = 0,
        [EpH_LeksemaId(9371)] EksternoTrebovanjePredlogom = 1,
        [EpH_LeksemaId(9372)] EksternoTrebovanjePredlogom_Dobavljac = 101,
        [EpH_LeksemaId(9373)] EksternoTrebovanjePredlogom_Varhouse = 102
    }

    /// <summary>
    /// Status plana zadatka (statička stavka 714).
    /// </summary>
    public enum EpH_PlanZadatakPoslovnapartnerstatus
    {
        None = 0,
        Aktivan = 1,
        Neaktivan = 2
    }
}
