using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using HtmlAgilityPack;

namespace EpH_RacunQRScraper
{
    /// <summary>
    /// Fiskalizovani račun kako ga prikazuje stranica za proveru računa poreske uprave (link iz QR koda).
    /// </summary>
    public class FiskalizovaniRacun
    {
        public string Pib { get; set; }
        public string Prodavac { get; set; }
        public string BrojRacuna { get; set; }
        public DateTime Vreme { get; set; }
        public decimal Ukupno { get; set; }
        public List<StavkaRacuna> Stavke { get; set; }
    }

    public class StavkaRacuna
    {
        public string Naziv { get; set; }
        public decimal Kolicina { get; set; }
        public decimal Cena { get; set; }
        public decimal Iznos { get; set; }
    }

    /// <summary>
    /// Čita račun sa stranice za proveru: polja po id-u (pib, prodavac, brojRacuna, vreme
    /// "dd.MM.yyyy. HH:mm:ss", ukupno) i redove tabele stavke (naziv, količina, cena, iznos);
    /// iznosi su u obliku 1.234,50.
    /// </summary>
    public static class RacunQRScraper
    {
        /// <summary>
        /// Račun sa stranice; null kada stranica nema račun (npr. nepoznat račun). WebException kada
        /// stranica nije dostupna (nema odgovora ili greška servera 5xx).
        /// </summary>
        public static FiskalizovaniRacun Procitaj(string verifyUrl)
        {
            HtmlWeb web = new HtmlWeb();
            HtmlDocument doc = web.Load(verifyUrl);
            if ((int)web.StatusCode >= 500)
                throw new WebException(((int)web.StatusCode).ToString() + " " + web.StatusCode, WebExceptionStatus.ProtocolError);
            HtmlNode broj = doc.GetElementbyId("brojRacuna");
            if (web.StatusCode != HttpStatusCode.OK || broj == null)
                return null;

            FiskalizovaniRacun racun = new FiskalizovaniRacun
            {
                Pib = Tekst(doc, "pib"),
                Prodavac = Tekst(doc, "prodavac"),
                BrojRacuna = HtmlEntity.DeEntitize(broj.InnerText).Trim(),
                Vreme = DateTime.ParseExact(Tekst(doc, "vreme"), "dd.MM.yyyy. HH:mm:ss", CultureInfo.InvariantCulture),
                Ukupno = Iznos(Tekst(doc, "ukupno")),
                Stavke = new List<StavkaRacuna>()
            };
            HtmlNodeCollection redovi = doc.DocumentNode.SelectNodes("//table[@id='stavke']//tr[td]");
            if (redovi != null)
            {
                foreach (HtmlNode red in redovi)
                {
                    HtmlNodeCollection td = red.SelectNodes("td");
                    racun.Stavke.Add(new StavkaRacuna
                    {
                        Naziv = HtmlEntity.DeEntitize(td[0].InnerText).Trim(),
                        Kolicina = Iznos(td[1].InnerText),
                        Cena = Iznos(td[2].InnerText),
                        Iznos = Iznos(td[3].InnerText)
                    });
                }
            }
            return racun;
        }

        private static string Tekst(HtmlDocument doc, string id)
        {
            HtmlNode n = doc.GetElementbyId(id);
            return n == null ? string.Empty : HtmlEntity.DeEntitize(n.InnerText).Trim();
        }

        private static decimal Iznos(string tekst)
        {
            return decimal.Parse(tekst.Trim().Replace(".", "").Replace(",", "."), NumberStyles.Number, CultureInfo.InvariantCulture);
        }
    }
}
