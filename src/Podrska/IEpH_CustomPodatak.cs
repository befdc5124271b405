/*
 * Defines the common record shape for combo boxes and lists, and one serializable implementation
 * that fills itself from a DataRow. It takes only the columns the row's table has and converts
 * them tolerantly through AspExt.
 */
using System;
using System.Data;

namespace BibliotekaKlasa
{
    /// <summary>
    /// Zajednički oblik podatka za kombo i liste: ID, šifra, naziv i dodatni podaci.
    /// </summary>
    public interface IEpH_CustomPodatak
    {
        int ID { get; set; }
        string Sifra { get; set; }
        string Naziv { get; set; }
        string DodatniPodatak1 { get; set; }
        string DodatniPodatak2 { get; set; }
        string DodatniPodatak3 { get; set; }
        bool DaliDefault { get; set; }
        int FkSt_1 { get; set; }
        int FkSt_2 { get; set; }
        void SetCustomPodatak(DataRow dr);
    }

    /// <summary>
    /// Opšti podatak za kombo i liste (isti oblik kao EpH_PartnerOsnovno).
    /// </summary>
    [Serializable]
    public class EpH_CustomPodatak : IEpH_CustomPodatak
    {
        /// <summary>
        /// Text fields start empty, not null, so a record built without a row still displays and
        /// compares as text.
        /// </summary>
        public EpH_CustomPodatak() { Sifra = ""; Naziv = ""; DodatniPodatak1 = ""; DodatniPodatak2 = ""; DodatniPodatak3 = ""; }

        public int ID { get; set; }
        public string Sifra { get; set; }
        public string Naziv { get; set; }
        public string DodatniPodatak1 { get; set; }
        public string DodatniPodatak2 { get; set; }
        public string DodatniPodatak3 { get; set; }
        public bool DaliDefault { get; set; }
        public int FkSt_1 { get; set; }
        public int FkSt_2 { get; set; }

        /// <summary>
        /// Puni podatak iz reda: kolone id, sifra, naziv (ostale ako postoje).
        /// </summary>
        public void SetCustomPodatak(DataRow dr)
        {
            // A null row leaves every property as it was.
            if (dr == null)
                return;
            DataColumnCollection c = dr.Table.Columns;
            // Each property is set only when its column exists, and absent columns keep the
            // previous value, so one instance can be filled from tables with different column
            // sets.
            if (c.Contains("id")) ID = dr["id"].AspToInt32();
            if (c.Contains("sifra")) Sifra = dr["sifra"].ToString();
            // ToString on a DBNull cell gives an empty string, so a null name shows blank.
            if (c.Contains("naziv")) Naziv = dr["naziv"].ToString();
            // AspToInt32 turns DBNull or non-numeric cells into 0 instead of throwing.
            if (c.Contains("FkSt_1")) FkSt_1 = dr["FkSt_1"].AspToInt32();
            if (c.Contains("FkSt_2")) FkSt_2 = dr["FkSt_2"].AspToInt32();
            if (c.Contains("DodatniPodatak1")) DodatniPodatak1 = dr["DodatniPodatak1"].ToString();
            if (c.Contains("DodatniPodatak2")) DodatniPodatak2 = dr["DodatniPodatak2"].ToString();
            if (c.Contains("DodatniPodatak3")) DodatniPodatak3 = dr["DodatniPodatak3"].ToString();
            // AspToBoolean accepts bool, "true"/"false" text and numbers, so a bit column or a 0/1
            // integer column both work.
            if (c.Contains("DaliDefault")) DaliDefault = dr["DaliDefault"].AspToBoolean();
        }

        /// <summary>
        /// Lists and combos that show items through ToString display the name.
        /// </summary>
        public override string ToString() { return Naziv; }
    }
}
