/*
 * Tests HOToolboxHelper against the servers of ServersFixture. Api rewrites configuration 8966 in
 * the database and clears the helper's cached instance, so every test starts from a client built
 * from that row. Each test seeds tables with SQL, calls the helper and checks the returned data
 * and the rows written on the server. Error modes are checked too: Silent returns or fills error
 * text, HubieDialog also adds a "GRESKA: " entry to PorukaDlg.Poruke, and ThrowException throws.
 * Tests that change the path call Api() in finally so later tests see the normal path.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Xml;
using Albeno.Dokumenti.ReferentneTabele.domen;
using Albeno.Systems;
using Albeno.Windows.Controls.HubieDialogs;
using Xunit;
using TDG = Europos.Fiscal.Common.TipDizanjaGreske;

namespace BibliotekaKlasa.Tests
{
    /// <summary>
    /// Classes in the "Servers" collection share one fixture and do not run in parallel, so the
    /// database and the static helper instance are never touched by two tests at once.
    /// </summary>
    [Collection("Servers")]
    public class HOToolboxTests
    {
        private readonly ServersFixture srv;
        public HOToolboxTests(ServersFixture srv) { this.srv = srv; }

        /// <summary>Configuration 8966 points at the HO Toolbox stand-in (or is left out) and the
        /// client is made anew, as when the host starts.</summary>
        private HOToolboxHelper Api(bool saPutanjom = true, string putanja = "/hotoolbox")
        {
            // The DELETE always runs, so Api(false) leaves no configuration row at all; the path
            // is appended to the server's HTTP address.
            srv.Sql("DELETE FROM StaticneStavkeKonfiguracija WHERE fk_StaticneStavke = 8966" + (saPutanjom
                ? "; INSERT INTO StaticneStavkeKonfiguracija (id, fk_StaticneStavke, parametar1) VALUES (8966, 8966, N'" + srv.HttpUrl + putanja + "')" : ""));
            // Clears the private static _instance, so that HOToolboxHelper.API builds a new client
            // that reads the row just written instead of reusing the previous one.
            typeof(HOToolboxHelper).GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            return HOToolboxHelper.API;
        }

        /// <summary>
        /// Returns one column's values in row order, as stored, so expected values must have the
        /// same type, such as 7001L for a long.
        /// </summary>
        private static object[] Kolona(DataTable t, string kolona) { return t.AsEnumerable().Select(r => r[kolona]).ToArray(); }

        [Fact]
        public void H1_RemoteSqlTextAndProcedures()
        {
            HOToolboxHelper api = Api();
            // Connection 41 has sifra 15, which is why fn_GetIdKonekcije with @sifra_konekcije 15
            // must return 41 below.
            srv.Sql("INSERT INTO Konekcija (id, sifra, naziv) VALUES (41, 15, N'EDI')");
            Assert.True(api.ProveriDostupnost());
            string error = "";
            // error is passed by ref through every call and is checked at the end to be still
            // empty after all the successful calls.
            DataSet ds = api.G_GetDatasetExecText("SELECT id, parametar1 FROM StaticneStavkeKonfiguracija WHERE fk_StaticneStavke = 8966", TDG.ThrowException, ref error);
            Assert.Equal(new object[] { 8966 }, Kolona(ds.Tables[0], "id"));
            Assert.Equal(srv.HttpUrl + "/hotoolbox", ds.Tables[0].Rows[0]["parametar1"]);

            var stavke = new DataTable("ListaId");
            stavke.Columns.Add("id", typeof(int));
            stavke.Rows.Add(5);
            stavke.Rows.Add(7);
            // The DataTable named ListaId goes as a table parameter; the first result table
            // returns ids 5 and 7, and the second reports ukupno 2, one per row.
            ds = api.G_ExecDataAdapterProcedure("sp_ObradiStavkeSaNapretkom", new object[,] { { "@stavke", stavke }, { "@kasnjenje_ms", 0 } }, TDG.ThrowException, ref error);
            Assert.Equal(new object[] { 5, 7 }, Kolona(ds.Tables[0], "id"));
            Assert.Equal(2, ds.Tables[1].Rows[0]["ukupno"]);
            // G_ExecProcedure returns an empty string on success.
            Assert.Equal("", api.G_ExecProcedure("sp_ObradiStavkeSaNapretkom", new object[,] { { "@broj", 3 }, { "@kasnjenje_ms", 0 } }, TDG.ThrowException));

            var elementi = new ElementiProcedure_Dto();
            elementi.FormirajElementeProcedure("sp_ObradiStavkeSaNapretkom", new object[,] { { "@broj", 4 }, { "@kasnjenje_ms", 0 } },
                new List<EpH_OutputParameter> { new EpH_OutputParameter { PARAMETER_NAME = "@obradjeno" } });
            // With @broj 4, the output parameter @obradjeno comes back as 4.
            RetValAzu rv = api.G_ExecProcedureRetVal(elementi, null, TDG.ThrowException, ref error);
            Assert.Equal(4, rv["@obradjeno"].val.AspToInt32());
            elementi.FormirajElementeProcedure("fn_GetIdKonekcije", new object[,] { { "@sifra_konekcije", 15 } }, new List<EpH_OutputParameter>());
            Assert.Equal(41, api.G_ExecProcedureRetVal(elementi, "Hubie", TDG.ThrowException, ref error).getRetval());
            Assert.Equal("", error);
        }

        [Fact]
        public void H2_AutomationEventAndCalendarTask()
        {
            HOToolboxHelper api = Api();
            // The event row names HubieBudjenje as the name sent for WakeEventName, which is the
            // first EventName expected below.
            srv.Sql("INSERT INTO AutomatikaEvent (tip, naziv) VALUES (N'WakeEventName', N'HubieBudjenje')");
            Assert.Equal("", api.G_SendEventAutomatika(Automatika_Event.WakeEventName, TDG.ThrowException));
            Assert.Equal("", api.G_ExecEventAutomatika(new IzvrsenjeZadatkaParamDto { jezik_id = 1, kor_id = 1, fk_event = 77, fk_OJ = 28 }, TDG.ThrowException));
            string error = "";
            // Ordered by id, the row from the send comes first and the calendar task (fk_event 77)
            // second.
            DataTable t = api.G_GetDatasetExecText("SELECT EventName, fk_event FROM AutomatikaPokretanja ORDER BY id", TDG.ThrowException, ref error).Tables[0];
            Assert.Equal(new object[] { "HubieBudjenje", "IzvrsiZadatak_Kalendar" }, Kolona(t, "EventName"));
            Assert.Equal(77L, t.Rows[1]["fk_event"]);
            // Without fk_event, Silent returns an error text containing "Nije zadat" instead of
            // throwing.
            Assert.Contains("Nije zadat", api.G_ExecEventAutomatika(new IzvrsenjeZadatkaParamDto { kor_id = 1 }, TDG.Silent));
        }

        [Fact]
        public void H3_OutgoingDeliveryNoteOfAnOffice()
        {
            HOToolboxHelper api = Api();
            var guid = Guid.NewGuid();
            // The two items are inserted with rb 2 before rb 1, and the quantities come back as
            // 12.5 then 3, so the items are returned in rb order.
            srv.Sql("INSERT INTO SEOP_Otpremnica (pk_id, guid_dokumenta, sifra_preduzeca, fk_OJ, broj_dokumenta, datum, partner_pib, status) VALUES (1, N'"
                + guid + "', 1, 28, N'OTP-17', '2026-03-02', N'100200300', N'Sent');"
                + "INSERT INTO SEOP_OtpremnicaStavka (fk_otpremnica, rb, sifra_artikla, naziv, kolicina, jm) VALUES (1, 2, N'A2', N'Hleb', 3, N'kom'), (1, 1, N'A1', N'Mleko', 12.5, N'l')");
            object[,] filteri = { { "@p_sifra_preduzeca", 1 }, { "@p_jezik_id", 1 }, { "@p_guid_dokumenta", guid } };
            string error = "";
            DataSet ds = api.SEOP_VratiPodatkeIzlazneOtpremnice_BO(28, filteri, TDG.ThrowException, ref error);
            Assert.Equal("OTP-17", ds.Tables[0].Rows[0]["broj_dokumenta"]);
            Assert.Equal(new DateTime(2026, 3, 2), ds.Tables[0].Rows[0]["datum"]);
            Assert.Equal(new object[] { 12.5m, 3m }, Kolona(ds.Tables[1], "kolicina"));
            // The same filters with office 29 instead of 28 return an empty header table.
            Assert.Empty(api.SEOP_VratiPodatkeIzlazneOtpremnice_BO(29, filteri, TDG.ThrowException, ref error).Tables[0].Rows);
        }

        [Fact]
        public void H4_ComplaintThroughTheWizardReadFollowedUpMailedAndCancelled()
        {
            HOToolboxHelper api = Api();
            // Receipt 7001 is already locked and holds A1 and A2; the complaint created below
            // links to it through @fk_veza.
            srv.Sql("INSERT INTO IR_Dokument (pk_id, pk_guid_id, fk_st_448, sifra_preduzeca, kor_id, datum, zakljucan) VALUES (7001, N'PRIJEM-7001', 2487, 1, 1, '2026-03-01', 1);"
                + "INSERT INTO IR_Stavka (fk_dokument, sifra_artikla, kolicina) VALUES (7001, N'A1', 10), (7001, N'A2', 5)");
            string error = "";
            DataTable op = api.IR_GetOperacijaPodaci(IR_Entitet.Reklamacija, new object[,] { { "@p_kljuc_operacije", 1 }, { "@fk_st_891", 1 }, { "@kor_id", 1 } },
                TDG.ThrowException, ref error).Tables[0];
            // Picks the procedure name of the first operation row whose uloga matches, such as
            // Start, Korak or Finish.
            Func<string, string> procedura = uloga => op.Select("uloga = '" + uloga + "'")[0]["procedura"].ToString();
            var bez = new List<EpH_OutputParameter>();
            var operacija = new Operacija_Wizard_Dto
            {
                DaLiNovi = true, NazivFkIdParam = "@fk_id", NazivFkIdNoviParam = "@fk_id_novi",
                ElementiProcedureStart = new ElementiProcedure_Dto(), ElementiProcedureFinish = new ElementiProcedure_Dto(), Koraci = new List<KorakOperacije_Wizard_Dto>()
            };
            operacija.ElementiProcedureStart.FormirajElementeProcedure(procedura("Start"), new object[,] { { "@sifra_preduzeca", 1 }, { "@kor_id", 1 },
                { "@fk_st_448", op.Rows[0]["fk_st_448"] }, { "@fk_veza", 7001L }, { "@napomena", "Oštećena ambalaža" } },
                new List<EpH_OutputParameter> { new EpH_OutputParameter { PARAMETER_NAME = "@fk_id_novi" } });
            // One step per item: A2 is on receipt 7001 and B9 is not, so only B9 is expected from
            // IR_VratiArtikalNijeNaPrijemu.
            foreach (var s in new[] { Tuple.Create("A2", 2m), Tuple.Create("B9", 1m) })
            {
                var korak = new KorakOperacije_Wizard_Dto { ElementiSP = new ElementiProcedure_Dto() };
                korak.ElementiSP.FormirajElementeProcedure(procedura("Korak"), new object[,] { { "@sifra_artikla", s.Item1 }, { "@kolicina", s.Item2 } }, bez);
                operacija.Koraci.Add(korak);
            }
            // A 0x2 array gives the finish procedure no parameters.
            operacija.ElementiProcedureFinish.FormirajElementeProcedure(procedura("Finish"), new object[0, 2], bez);
            IR_RetVal_Dto ret = api.IR_IzvrsiOperaciju_Reklamacija(operacija, TDG.ThrowException, ref error);
            // ID_64 holds the new complaint's id, and Name holds its guid, which is compared with
            // pk_guid_id below.
            long id = ret.ID_64.Value;

            object[,] lista = { { "@p_sifra_preduzeca", 1 }, { "@p_jezik_id", 1 }, { "@kor_id", 1 }, { "@Prikaz", 6494 } };
            DataRow z = api.IR_VratiPodatke_Prikaz(IR_Entitet.Reklamacija, lista, TDG.ThrowException, ref error).Tables[0].Select("pk_id = " + id)[0];
            Assert.Equal(ret.Name, z["pk_guid_id"]);
            // broj_stavki is 2 because two steps ran, and zakljucan is true after Finish.
            Assert.Equal(new object[] { 7001L, 2, true, "Oštećena ambalaža" }, new[] { z["fk_veza"], z["broj_stavki"], z["zakljucan"], z["napomena"] });
            Assert.Contains(7001L, Kolona(api.IR_VratiPodatke_Prikaz(IR_Entitet.Prijem, lista, TDG.ThrowException, ref error).Tables[0], "pk_id"));
            object[,] kljuc = { { "@sifra_preduzeca", 1 }, { "@jezik_id", 1 }, { "@kor_id", 1 }, { "@fk_id", id } };
            Assert.Equal(new object[] { "A2", "B9" }, Kolona(api.IR_VratiDetalje_Prikaz(IR_Entitet.Reklamacija, kljuc, TDG.ThrowException, ref error).Tables[1], "sifra_artikla"));
            Assert.Equal(new object[] { "B9" }, Kolona(api.IR_VratiArtikalNijeNaPrijemu(kljuc, TDG.ThrowException, ref error).Tables[0], "sifra_artikla"));

            string dokument = api.IR_KreirajPosledicnaDokumenta(new object[,] { { "@sifra_preduzeca", 1 }, { "@kor_id", 1 }, { "@fk_id", id }, { "@vrsta", "Povratnica" } },
                TDG.ThrowException, ref error).Tables[0].Rows[0]["guid_dokumenta"].ToString();
            // The follow-up document is found from the complaint and the complaint from the
            // document, so the link is checked both ways.
            Assert.Equal(new object[] { dokument }, Kolona(api.IR_VratiReklamacijaPosledicnaDokumenta(2489, id, ret.Name, TDG.ThrowException, ref error).Tables[0], "guid_dokumenta"));
            Assert.Equal(new object[] { id }, Kolona(api.IR_VratiPovezanaDokumenta(2489, null, dokument, TDG.ThrowException, ref error).Tables[0], "pk_id"));
            Assert.Equal("", api.IR_SlanjeMaila(2489, id, true, TDG.ThrowException));
            Assert.Equal("", api.IR_Storniranje(2489, id, ret.Name, TDG.ThrowException));
            // A second cancellation of the same complaint fails, and in Silent mode the text
            // containing "već storniran" is returned.
            Assert.Contains("već storniran", api.IR_Storniranje(2489, id, ret.Name, TDG.Silent));
            Assert.Equal("", error);
        }

        [Fact]
        public void H5_NbsRatesImportedCheckedAndPreviewed()
        {
            HOToolboxHelper api = Api();
            // The first day has EUR and USD and the next day only EUR, which gives the counts
            // asserted below.
            srv.Sql("INSERT INTO NBS_Kursevi (datum, sifra_alfa, kupovni, srednji, prodajni) VALUES ('2026-03-02', N'EUR', 116.8, 117.15, 117.5), "
                + "('2026-03-02', N'USD', 100.1, 100.4, 100.7), ('2026-03-03', N'EUR', 116.9, 117.2, 117.5)");
            string error = "";
            DateTime dan = new DateTime(2026, 3, 2);
            Assert.False(api.NBS_DaLiVecUvezeno(dan, TDG.ThrowException, ref error));
            KursnaListaNBSImportResultDto r = api.NBS_UvozKursneListe(dan, TDG.ThrowException, ref error);
            Assert.True(r.Uspesno);
            Assert.Equal(new[] { 2, 2, 0 }, new[] { r.BrojPronadjenihValuta, r.BrojUvezenihValuta, r.BrojVecPostojecihValuta });
            Assert.True(api.NBS_DaLiVecUvezeno(dan, TDG.ThrowException, ref error));
            r = api.NBS_UvozKursneListe(dan, TDG.ThrowException, ref error);
            // Importing the same day again adds nothing and reports both currencies as already
            // present.
            Assert.Equal(new[] { 0, 2 }, new[] { r.BrojUvezenihValuta, r.BrojVecPostojecihValuta });
            Assert.Equal(1, api.NBS_UvozKursneListe(dan.AddDays(1), TDG.ThrowException, ref error).BrojUvezenihValuta);

            // The range runs from the day before to five days after, but only the two days with
            // EUR rows come back, each with its srednji value.
            NBSPreviewValutaPeriodResultDto p = api.NBS_PreviewValutaPeriod("EUR", dan.AddDays(-1), dan.AddDays(5), TDG.ThrowException, ref error);
            Assert.Equal(new[] { dan, dan.AddDays(1) }, p.Redovi.Select(x => x.Datum));
            Assert.Equal(new[] { 117.15, 117.2 }, p.Redovi.Select(x => x.Srednji));
            Assert.Equal("", error);
            // Six days later has no rates: Silent returns Uspesno false and puts text containing
            // "nije objavila" into error.
            Assert.False(api.NBS_UvozKursneListe(dan.AddDays(6), TDG.Silent, ref error).Uspesno);
            Assert.Contains("nije objavila", error);
        }

        [Fact]
        public void H6_PriceListUploadedThreeWays()
        {
            HOToolboxHelper api = Api();
            // parametar1 "16" equals the sifra of connection 42; that connection's parameter row
            // holds a blob address whose query string the direct upload keeps.
            srv.Sql("INSERT INTO StaticneStavkeKonfiguracija (id, fk_StaticneStavke, parametar1) VALUES (9664, 9664, N'16');"
                + "INSERT INTO Konekcija (id, sifra, naziv) VALUES (42, 16, N'Azure blob');"
                + "INSERT INTO KonekcijaParametar (fk_Konekcija, fk_st_708, Fk_Stat_Stavke, Podatak) VALUES (42, 9689, 6999, N'"
                + srv.HttpUrl + "/blob/ministarstvo?sv=2024&sig=abc')");
            byte[] csv = Encoding.UTF8.GetBytes("sifra;cena\nA1;120,50\n");
            string error = "";
            UploadCenovnikaResultDto[] r =
            {
                api.ExportCenovnika_UploadToAzure(csv, "cenovnik1.csv", 876, TDG.ThrowException, ref error),
                api.ExportCenovnika_UploadAsFileToAzure(csv, "cenovnik2.csv", 876, TDG.ThrowException, ref error),
                api.ExportCenovnika_UploadDirectToAzure(csv, "cenovnik3.csv", 876, TDG.ThrowException, ref error)
            };
            Assert.Equal("", error);
            // The first two methods write under /blob/cenovnici/1/, while the direct upload writes
            // into the configured address and keeps its query.
            Assert.Equal(new[] { srv.HttpUrl + "/blob/cenovnici/1/cenovnik1.csv", srv.HttpUrl + "/blob/cenovnici/1/cenovnik2.csv",
                srv.HttpUrl + "/blob/ministarstvo/cenovnik3.csv?sv=2024&sig=abc" }, r.Select(x => x.Poruka));
            // Each returned address is downloaded and must give back exactly the bytes uploaded.
            Assert.All(r, x => Assert.Equal(csv, new WebClient().DownloadData(x.Poruka)));
            Assert.Equal(200, r[2].StatusCode);
            // An empty byte array is rejected, and in Silent mode the reason, containing "prazan",
            // lands in error.
            api.ExportCenovnika_UploadToAzure(new byte[0], "prazan.csv", 876, TDG.Silent, ref error);
            Assert.Contains("prazan", error);
        }

        [Fact]
        public void EmptyServicePathInEachMode()
        {
            // With no configuration row the helper has no service path, so every call fails before
            // sending anything.
            HOToolboxHelper api = Api(false);
            try
            {
                Assert.False(api.ProveriDostupnost());
                string error = "";
                Assert.Null(api.G_GetDatasetExecText("SELECT 1", TDG.Silent, ref error));
                Assert.Equal("Putanja servisa nije inicijalizovana!", error);
                // HubieDialog returns the same text as Silent and also records it, prefixed with
                // "GRESKA: ", in PorukaDlg.Poruke.
                Assert.Equal(error, api.G_ExecProcedure("sp_ObradiStavkeSaNapretkom", new object[0, 2], TDG.HubieDialog));
                Assert.Contains("GRESKA: " + error, PorukaDlg.Poruke);
                // In ThrowException mode the exception message is the text of message 8807.
                Assert.Equal(Class1.EpH_GetTekstPoruke(8807), Assert.Throws<Exception>(() => api.NBS_UvozKursneListe(null, TDG.ThrowException, ref error)).Message);
            }
            finally { Api(); }
        }

        [Fact]
        public void ErrorAnswerInEachMode()
        {
            HOToolboxHelper api = Api();
            object[,] los = { { "@nepoznat", 1 } };
            string error = "";
            // Silent mode gives back a DataSet with no tables and puts the server's complaint
            // about @nepoznat into error.
            Assert.Empty(api.SEOP_VratiPodatkeIzlazneOtpremnice_BO(null, los, TDG.Silent, ref error).Tables);
            Assert.Contains("@nepoznat is not a parameter", error);
            // Silent mode must not record a dialog message.
            Assert.DoesNotContain("GRESKA: " + error, PorukaDlg.Poruke);
            api.SEOP_VratiPodatkeIzlazneOtpremnice_BO(null, los, TDG.HubieDialog, ref error);
            Assert.Contains("GRESKA: " + error, PorukaDlg.Poruke);
            // Exception is the older name of ThrowException.
            Assert.Contains("@nepoznat", Assert.Throws<Exception>(() => api.SEOP_VratiPodatkeIzlazneOtpremnice_BO(null, los, TDG.Exception, ref error)).Message);

            // An address that answers 404 with an empty body: each call reports it in its mode.
            srv.Sql("INSERT INTO AutomatikaEvent (tip, naziv) SELECT N'WakeEventName', N'HubieBudjenje' WHERE NOT EXISTS (SELECT 1 FROM AutomatikaEvent WHERE tip = N'WakeEventName')");
            api = Api(putanja: "/nema");
            try
            {
                Assert.NotEqual("", api.G_SendEventAutomatika(Automatika_Event.WakeEventName, TDG.Silent));
                Assert.Throws<Exception>(() => api.G_GetDatasetExecText("SELECT 1", TDG.ThrowException, ref error));
                Assert.Throws<Exception>(() => api.G_ExecDataAdapterProcedure("sp_ObradiStavkeSaNapretkom", los, TDG.ThrowException, ref error));
                var elementi = new ElementiProcedure_Dto();
                elementi.FormirajElementeProcedure("sp_ObradiStavkeSaNapretkom", los, new List<EpH_OutputParameter>());
                Assert.Throws<Exception>(() => api.G_ExecProcedureRetVal(elementi, null, TDG.ThrowException, ref error));
                byte[] csv = Encoding.UTF8.GetBytes("sifra;cena\n");
                // error is cleared before each upload so the check sees only that call's text, the
                // text of message 8899.
                error = "";
                api.ExportCenovnika_UploadToAzure(csv, "c.csv", 876, TDG.Silent, ref error);
                Assert.Equal(Class1.EpH_GetTekstPoruke(8899), error);
                error = "";
                api.ExportCenovnika_UploadAsFileToAzure(csv, "c.csv", 876, TDG.Silent, ref error);
                Assert.Equal(Class1.EpH_GetTekstPoruke(8899), error);
            }
            finally { Api(); }
        }

        [Fact]
        public void FormirajParamTakesEachType()
        {
            // Builds a parameter named @p from v and checks its SqlTip and the typed property that
            // vrednost reads.
            Action<object, string, Func<ParametriSPDto, object>, object> proveri = (v, tip, vrednost, ocekivano) =>
            {
                ParametriSPDto p = HOToolboxHelper.FormirajParam(v, "@p");
                Assert.Equal("@p", p.Naziv);
                Assert.Equal(tip, p.SqlTip);
                Assert.Equal(ocekivano, vrednost(p));
            };
            var guid = Guid.NewGuid();
            var xml = new XmlDocument();
            xml.LoadXml("<a>1</a>");
            var tabela = new DataTable("ListaId");
            tabela.Columns.Add("id", typeof(int));
            // An empty table still maps to Structured, but VrednostDataTable is null until the
            // table has rows.
            proveri(tabela, "Structured", p => p.VrednostDataTable, null);
            tabela.Rows.Add(5);
            // With one row the table becomes the JSON [{"id":5}], and CustomTip is dbo. followed
            // by the table name.
            proveri(tabela, "Structured", p => p.VrednostDataTable + " " + p.CustomTip, "[{\"id\":5}] dbo.ListaId");
            proveri(5, "Int", p => p.VrednostInt32, 5);
            proveri(5L, "BigInt", p => p.VrednostInt64, 5L);
            proveri((short)5, "SmallInt", p => p.VrednostInt16, (short)5);
            // A byte maps to TinyInt but is carried as the string "5".
            proveri((byte)5, "TinyInt", p => p.VrednostString, "5");
            proveri(new DateTime(2026, 3, 2), "DateTime", p => p.VrednostDateTime, new DateTime(2026, 3, 2));
            proveri(true, "Bit", p => p.VrednostBool, true);
            proveri(1.5m, "Decimal", p => p.VrednostDecimal, 1.5m);
            proveri(guid, "UniqueIdentifier", p => p.VrednostGuid, guid);
            // A byte array is carried as Base64, so { 1, 2 } becomes "AQI=".
            proveri(new byte[] { 1, 2 }, "Image", p => p.VrednostB64ByteArray, "AQI=");
            proveri(xml, "Xml", p => p.VrednostXML, xml);
            proveri("tekst", "NVarChar", p => p.VrednostString, "tekst");
            proveri('c', "NVarChar", p => p.VrednostString, "c");
            // DBNull maps to NVarChar with a null string value, and a char maps to a one-character
            // string.
            proveri(DBNull.Value, "NVarChar", p => p.VrednostString, null);
        }
    }
}
