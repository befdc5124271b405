using System;
using System.Collections.Generic;

namespace BibliotekaKlasa
{
    /// <summary>
    /// Definicija tabele za uvoz (isti oblik kao konfiguracija grida): podaci su kolone tabele.
    /// </summary>
    [Serializable]
    public class EpH_TabelaZaImport : EpH_CustomPodatak
    {
        public List<IEpH_CustomPodatak> PODACI_MS { get; } = new List<IEpH_CustomPodatak>();
    }

    /// <summary>
    /// Kolona tabele za uvoz; DodatniPodatak1 je naziv grupe kolona kojoj pripada.
    /// </summary>
    [Serializable]
    public class EpH_TabelaZaImportPodatak : EpH_CustomPodatak
    {
        public string COLUMN_NAME { get; set; } = "";
    }
}
