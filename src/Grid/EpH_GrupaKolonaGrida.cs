using System.Windows.Forms;

namespace BibliotekaKlasa
{
    /// <summary>
    /// Grupa kolona grida pod jednim nadređenim zaglavljem: naziv grupe (DodatniPodatak1), ID leksema
    /// naziva grupe i prva, druga i poslednja kolona grupe.
    /// </summary>
    public class EpH_GrupaKolonaGrida
    {
        public string DodatniPodatak1 { get; set; } = "";
        public int ID_Lex_Grupe { get; set; }
        public DataGridViewColumn PrvaKolona { get; set; }
        public DataGridViewColumn DrugaKolona { get; set; }
        public DataGridViewColumn PoslednjaKolona { get; set; }
    }
}
