/*
 * Sends empty POST requests to the EDI API at PutanjaAPI and reports each outcome to the user in a
 * dialog. Each method builds its URL from query parameters: the active user's ID, the connection
 * ID, and either an optional date range or a tax number. It then runs the request with RestSharp
 * and returns true only on HTTP 200. Error responses and exceptions are shown to the user and
 * turned into false, so a caller sees nothing but the bool. The nested ExportDataDto pairs a
 * nullable header ID with an error text.
 */
using System;
using System.Windows.Forms;
using Albeno.Kontroleri;
using Albeno.PoslovneKlase;
using Albeno;
using Albeno.Windows.Controls.HubieDialogs;
using StampeDokumenata;
using Albeno.Systems.Configurations;

namespace BibliotekaKlasa
{
    public sealed partial class EDIConnectHelper
    {
        public bool GetStatusFaktureZahtevEFMKD(GetFakture_Filteri filteri, int fk_Konekcija)
        {
            try
            {
                // With filteri null, the route group is "Export" and no dates are sent. Otherwise
                // the group comes from getGetAPIGroup, and each date is added only when it has a
                // value, as yyyy-MM-dd. For example, with only datum_do set and connection 5, the
                // query ends in "&dateTo=…&connection_id=5".
                var klijent = new RestSharp.RestClient(PutanjaAPI + "/api/" + (filteri != null ? filteri.getGetAPIGroup() : "Export") + "/RequestStatusSalesEFMKD?user_id=" + Albeno.Init.AktivanKorisnik.ID.ToString() + (filteri != null ? (filteri.datum_od != null ? "&dateFrom=" + filteri.datum_od.Value.ToString("yyyy-MM-dd") : "") + (filteri.datum_do != null ? "&dateTo=" + filteri.datum_do.Value.ToString("yyyy-MM-dd") : "") : "") + "&connection_id=" + fk_Konekcija.ToString());
                // int.MaxValue milliseconds keeps the client from giving up on a long
                // synchronization.
                klijent.Timeout = int.MaxValue;
                var zahtev = new RestSharp.RestRequest(RestSharp.Method.POST);
                var odgovor = klijent.Execute(zahtev);
                // Any other status, including other 2xx codes, falls into the error branch.
                if (odgovor.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    Albeno.Windows.Controls.HubieDialogs.PorukaDlg.PrikaziInfoPoruku("Sinhronizacija dokumenata u periodu uspešno završena.");
                    return true;
                }
                else
                {
                    // The error text adds ErrorMessage on its own line only when it is non-empty,
                    // then the raw response body.
                    Albeno.Windows.Controls.HubieDialogs.PorukaDlg.PrikaziGresku("Greška prilikom sinhronizacije dokumenata u periodu: " + odgovor.StatusDescription + "\n" + ( odgovor.ErrorMessage != null && odgovor.ErrorMessage.Length > 0 ? odgovor.ErrorMessage + "\n" : "") + odgovor.Content);
                    return false;
                }
            }


            catch (Exception ex)
            {
                // Failures while building the URL or executing the call end here, with only the
                // exception message shown.
                Albeno.Windows.Controls.HubieDialogs.PorukaDlg.PrikaziGresku("Greška prilikom sinhronizacije dokumenata u periodu:\n" + ex.Message);
                return false;

            }
        }

        public bool GetCompaniesMKD(EpH_CustomPodatak cp, int fk_Konekcija)
        {
            try
            {
                // The tax number is taken from cp.DodatniPodatak1 and appended as it is. A null cp
                // throws, and the catch below reports it.
                var klijent = new RestSharp.RestClient(PutanjaAPI + "/api/Import/GetCompaniesMKD?user_id=" + Albeno.Init.AktivanKorisnik.ID.ToString() + "&pib=" + cp.DodatniPodatak1 + "&connection_id=" + fk_Konekcija.ToString());
                klijent.Timeout = int.MaxValue;
                var zahtev = new RestSharp.RestRequest(RestSharp.Method.POST);
                var odgovor = klijent.Execute(zahtev);
                if (odgovor.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    Albeno.Windows.Controls.HubieDialogs.PorukaDlg.PrikaziInfoPoruku("Sinhronizacija podataka u periodu uspešno završena.");
                    return true;
                }
                else
                {
                    Albeno.Windows.Controls.HubieDialogs.PorukaDlg.PrikaziGresku("Greška prilikom sinhronizacije podataka u periodu: " + odgovor.StatusDescription + "\n" + (odgovor.ErrorMessage != null && odgovor.ErrorMessage.Length > 0 ? odgovor.ErrorMessage + "\n" : "") + odgovor.Content);
                    return false;
                }
            }
            catch (Exception ex)
            {
                Albeno.Windows.Controls.HubieDialogs.PorukaDlg.PrikaziGresku("Greška prilikom sinhronizacije dokumenata u periodu:\n" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Holds a nullable header ID and an error text.
        /// </summary>
        public class ExportDataDto
        {
            public long? header_id { get; set; }
            public string error { get; set; }
        }
    }
}
