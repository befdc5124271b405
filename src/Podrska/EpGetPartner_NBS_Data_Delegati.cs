namespace BibliotekaKlasa
{
    /// <summary>
    /// Okida se pre podizanja forme NBS partnera; rukovalac može da postavi FK_PARTNER, parametre forme ili Cancel.
    /// </summary>
    public delegate void EpGetPartner_NBS_Data_StartEventHandler(object sender, EpGetPartner_NBS_Data_StartEventArtument e);

    /// <summary>
    /// Okida se posle forme NBS partnera sa partnerom koga je forma vratila.
    /// </summary>
    public delegate void EpGetPartner_NBS_Data_StopEventHandler(object sender, EpGetPartner_NBS_Data_StopEventArtument e);
}
