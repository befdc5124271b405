/*
 * Loads the configuration parameters of a static item through the stored procedure
 * sp_PageStaticneStavkeKonfiguracija and wraps each returned row as an
 * EpH_ParametarKonfiguracijeSS. The two typed getters use only the first row's Naziv, which holds
 * its parametar1 text. Each method swallows exceptions and falls back to an empty list, 0 or an
 * empty string.
 */
using Albeno.Init;
using Albeno.Systems.Configurations;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System;

namespace BibliotekaKlasa
{
    public static class EpH_StaticneStavkeKonfiguracija
    {
        public static List<IEpH_CustomPodatak> EpH_GetKonfiguracijaStaticneStavke(int fk_staticneStavke)
        {
            List<IEpH_CustomPodatak> parametri = new List<IEpH_CustomPodatak>();
            try
            {
                SqlCommand com = new SqlCommand();
                com.CommandText = "sp_PageStaticneStavkeKonfiguracija";

                com.Connection = new SqlConnection(AppSettingsHelper.KonekcioniStringSaUserIDIPassword);
                com.CommandType = CommandType.StoredProcedure;

                // The active company and language IDs are sent with fixed paging values; only
                // fk_staticneStavke changes between calls.
                com.Parameters.Add("@sifra_preduzeca", SqlDbType.Int).Value = AktivnoPreduzece.ID;
                com.Parameters.Add("@jezik_id", SqlDbType.Int).Value = AktivanJezik.ID;
                com.Parameters.Add("@id", SqlDbType.Int).Value = 0;
                com.Parameters.Add("@parametar1", SqlDbType.NVarChar).Value = "";
                com.Parameters.Add("@smer", SqlDbType.Char).Value = Convert.ToChar("D");
                com.Parameters.Add("@broj", SqlDbType.Int).Value = 0;
                com.Parameters.Add("@FK_StaticneStavke", SqlDbType.Int).Value = fk_staticneStavke;

                SqlDataAdapter adapter = new SqlDataAdapter(com);
                DataSet dset = new DataSet();
                adapter.Fill(dset);

                if (dset != null)
                {
                    if (dset.Tables != null)
                    {
                        // Only the first result table is read. If no table comes back, Tables[0]
                        // throws and the catch returns the list empty.
                        if (dset.Tables[0].Rows.Count > 0)
                        {
                            foreach (DataRow row in dset.Tables[0].Rows)
                            {
                                // Each row needs id and parametar1 columns. If an exception occurs
                                // partway through, the rows already added are kept, so the caller
                                // may get a partial list.
                                parametri.Add(new EpH_ParametarKonfiguracijeSS(AspExt.AspToInt32(row["id"]), row["parametar1"].ToString(), fk_staticneStavke));
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return parametri;
        }

        public static int EpH_GetStaticnaStavkaKonfiguracijaInt(int fk_staticneStavke)
        {
            try
            {
                // An empty list makes the [0] index throw, and the catch turns that into 0.
                return AspExt.AspToInt32(EpH_GetKonfiguracijaStaticneStavke(fk_staticneStavke)[0].Naziv);
            }
            catch
            {
                return 0;
            }
        }
        public static string EpH_GetStaticnaStavkaKonfiguracijaString(int fk_staticneStavke)
        {
            try
            {
                // Uses the same first-row rule as the Int getter; an empty list returns an empty
                // string.
                return EpH_GetKonfiguracijaStaticneStavke(fk_staticneStavke)[0].Naziv;
            }
            catch
            {
                return "";
            }
        }
    }
}
