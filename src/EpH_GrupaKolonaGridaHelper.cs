/*
 * Builds column groups for a DataGridView from configuration rows. Each row names a grid column by
 * COLUMN_NAME and carries a group key; the grid column is found by DataPropertyName, and columns
 * sharing a key are collected in row order. Each group is then reduced to an EpH_GrupaKolonaGrida
 * holding its key and its first, second and last column. The two overloads differ in the source:
 * EpH_TabelaZaImport rows are keyed by DodatniPodatak1, while EpH_GridKonfiguracija rows are keyed
 * by NadredjenaKolona and also carry a group ID.
 */
using System.Windows.Forms;
using System.Collections.Generic;

namespace BibliotekaKlasa
{
    public static class EpH_GrupaKolonaGridaHelper
    {
        /// <summary>
        /// Vraca kolonu DataGrida ciji je DataPropertyName jednak <paramref name="dataPropertyName"/>
        /// </summary>
        /// <param name="listaKolona"></param>
        /// <param name="dataPropertyName"></param>
        /// <returns></returns>
        private static DataGridViewColumn GetKolonaIzListe (DataGridViewColumnCollection listaKolona, string dataPropertyName )
        {
            // A null collection yields null, so callers treat it like a name that matches no
            // column and skip the row.
            if (listaKolona == null)
                return null;

            // Returns the first match in collection order, comparing with case-sensitive ordinal
            // equality; a later column with the same DataPropertyName is never returned.
            foreach (DataGridViewColumn dgvKol in listaKolona) {
                if (dgvKol == null)
                    continue;
                if (dgvKol.DataPropertyName == dataPropertyName)
                    return dgvKol;

            }

            return null;
        }


        /// <summary>
        /// Formira i vraca listu grupa kolona DataGrida na osnovu tabele za import <param name="tabelaZaImport"></param>
        /// </summary>
        /// <param name="tabelaZaImport"></param>
        /// <param name="listaKolona"></param>
        /// <returns></returns>
        public static List<EpH_GrupaKolonaGrida> EpH_FormirajGrupeKolonaGrida(EpH_TabelaZaImport tabelaZaImport, DataGridViewColumnCollection listaKolona)
        {
            // An empty list, never null, is returned when the source or its rows are missing, so
            // callers can iterate the result without a check.
            List<EpH_GrupaKolonaGrida> grupeKolonaGrida = new List<EpH_GrupaKolonaGrida>();
            Dictionary<string, List<DataGridViewColumn>> dictGrupe = new Dictionary<string, List<DataGridViewColumn>>();
            
            if (tabelaZaImport == null)
                return grupeKolonaGrida;
            if (tabelaZaImport.PODACI_MS == null)
                return grupeKolonaGrida;

            //grupisem kolone grida po EpH_TabelaZaImportPodatak.DodatniPodatak1 polju
            foreach (EpH_TabelaZaImportPodatak tabMaster in tabelaZaImport.PODACI_MS) {
                // The foreach casts every PODACI_MS element to EpH_TabelaZaImportPodatak, so the
                // list must hold only that type. Rows with a null or empty DodatniPodatak1 join no
                // group.
                string key = "";
                if (tabMaster.DodatniPodatak1 != null)
                    key = tabMaster.DodatniPodatak1.ToString();
                if (key == "")
                    continue;

                // Rows whose COLUMN_NAME has no grid column are dropped, so a group holds only
                // columns present in listaKolona.
                DataGridViewColumn dgvKol = GetKolonaIzListe(listaKolona, tabMaster.COLUMN_NAME);
                if (dgvKol == null)
                    continue;

                if (dictGrupe.ContainsKey(key) == false)
                    dictGrupe.Add(key, new List<DataGridViewColumn>());

                // Columns are appended in PODACI_MS order, not grid display order, and that order
                // decides which columns become first, second and last below.
                dictGrupe[key].Add(dgvKol);
            }
            
            //pravim liste grupa kolon grida
            foreach (KeyValuePair<string, List<DataGridViewColumn>> keyValue in dictGrupe) {
                List<DataGridViewColumn> spisakKolona = keyValue.Value;
                if (spisakKolona.Count == 0)
                    continue;

                EpH_GrupaKolonaGrida grupa = new EpH_GrupaKolonaGrida();
                grupa.DodatniPodatak1 = keyValue.Key;
                grupa.PrvaKolona = spisakKolona[0];
                // Example: a group with columns A, B, C gives PrvaKolona A, DrugaKolona B and
                // PoslednjaKolona C. A single-column group A sets all three to A, so none is null.
                grupa.DrugaKolona = spisakKolona.Count >= 2 ? spisakKolona[1] : spisakKolona[0];
                grupa.PoslednjaKolona = spisakKolona[spisakKolona.Count - 1];
                grupeKolonaGrida.Add(grupa);
            }

            return grupeKolonaGrida;
        }


        /// <summary>
        /// Formira i vraca listu grupa kolona DataGrida na osnovu tabele za import <param name="tabelaZaImport"></param>
        /// </summary>
        /// <param name="tabelaZaImport"></param>
        /// <param name="listaKolona"></param>
        /// <returns></returns>
        public static List<EpH_GrupaKolonaGrida> EpH_FormirajGrupeKolonaGrida(EpH_GridKonfiguracija tabelaZaImport, DataGridViewColumnCollection listaKolona)
        {
            List<EpH_GrupaKolonaGrida> grupeKolonaGrida = new List<EpH_GrupaKolonaGrida>();
            Dictionary<string, List<DataGridViewColumn>> dictGrupe = new Dictionary<string, List<DataGridViewColumn>>();
            Dictionary<string, int> dictIdGrupe = new Dictionary<string, int>();
            if (tabelaZaImport == null)
                return grupeKolonaGrida;
            if (tabelaZaImport.PODACI_MS == null)
                return grupeKolonaGrida;

            //grupisem kolone grida po EpH_GridKonfiguracijaPodatak.NadredjenaKolona polju
            foreach (EpH_GridKonfiguracijaPodatak tabMaster in tabelaZaImport.PODACI_MS)
            {
                // Same grouping as the other overload, but keyed by NadredjenaKolona, with every
                // element cast to EpH_GridKonfiguracijaPodatak.
                string key = "";
                if (tabMaster.NadredjenaKolona != null)
                    key = tabMaster.NadredjenaKolona.ToString();
                if (key == "")
                    continue;

                DataGridViewColumn dgvKol = GetKolonaIzListe(listaKolona, tabMaster.COLUMN_NAME);
                if (dgvKol == null)
                    continue;

                if (dictGrupe.ContainsKey(key) == false)
                {
                    dictGrupe.Add(key, new List<DataGridViewColumn>());
                    // The group ID is stored only when the key is first seen. It therefore comes
                    // from the first row with that key that also matched a grid column, and a
                    // different ID_lex_nadredjena on later rows is ignored.
                    dictIdGrupe.Add(key, tabMaster.ID_lex_nadredjena);
                }

                dictGrupe[key].Add(dgvKol);
            }

            //pravim liste grupa kolon grida
            foreach (KeyValuePair<string, List<DataGridViewColumn>> keyValue in dictGrupe)
            {
                List<DataGridViewColumn> spisakKolona = keyValue.Value;
                if (spisakKolona.Count == 0)
                    continue;

                EpH_GrupaKolonaGrida grupa = new EpH_GrupaKolonaGrida();
                grupa.DodatniPodatak1 = keyValue.Key;
                // This lookup always finds the key, because dictIdGrupe receives it in the same
                // step as dictGrupe.
                grupa.ID_Lex_Grupe = dictIdGrupe[keyValue.Key];
                grupa.PrvaKolona = spisakKolona[0];
                grupa.DrugaKolona = spisakKolona.Count >= 2 ? spisakKolona[1] : spisakKolona[0];
                grupa.PoslednjaKolona = spisakKolona[spisakKolona.Count - 1];
                grupeKolonaGrida.Add(grupa);
            }

            return grupeKolonaGrida;
        }
    }
}
