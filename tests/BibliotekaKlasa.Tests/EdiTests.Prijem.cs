/*
 * Drives the EDI client api through received-document flows. A test seeds an incoming header with
 * Primljen, then calls either a direct method or a request method. A request method queues an
 * activity whose id is later run by IzvrsiAktivnost, or picked up by IzvrsiSpremneAktivnosti.
 * Results are checked in the registry status, in the dialog log PorukaDlg.Poruke, or in the error
 * string passed by ref. The tests mostly use distinct connection numbers and external ids, which
 * keeps their seeded rows apart.
 */
using System;
using System.Data;
using System.Linq;
using Albeno.Windows.Controls.HubieDialogs;
using Xunit;
using TipDizanjaGreske = Europos.Fiscal.Common.TipDizanjaGreske;

namespace BibliotekaKlasa.Tests
{
    /// <summary>
    /// E-invoicing client, part 2: daily routines, received invoices, VAT notices and SEOP. Received
    /// documents are put into the EDI Connect stand-in as rows of its EDI_Header (smer 'IN'); what
    /// the service writes into the ERP is read from the EDI registry (DelovodnikEDI) and EDIDokument.
    /// </summary>
    public partial class EdiTests
    {
        // A document the tax system holds for the company (from partner 71 unless pib is given).
        private long Primljen(string idExt, string datum, int konekcija, string vrsta = "Faktura", string pib = "100000002")
        {
            // Seeds one header with status 'New', amount 1200 and number "UF-" plus the id, then
            // returns its header_id.
            srv.Sql($"INSERT INTO EDI_Header (id_ext, vrsta, smer, datum, pib, naziv, iznos, status, connection_id, broj) VALUES ('{idExt}', '{vrsta}', 'IN', '{datum}', '{pib}', N'Dobavljač {pib}', 1200, 'New', {konekcija}, 'UF-{idExt}')");
            return Broj($"SELECT header_id FROM EDI_Header WHERE id_ext = '{idExt}'");
        }

        private static PodaciDokumentaEDI Primljena(string idExt, int konekcija)
        {
            // Identifies an incoming invoice only by its external id and connection, leaving the
            // document fields at 0.
            return new PodaciDokumentaEDI(0, 0, 6121, 7592) { IDext = idExt, fk_Konekcija = konekcija, fk_st_667 = 6121 };
        }

        /// <summary>
        /// Reads one registry column of the row with this id_ext; Convert.ToString turns null or
        /// DBNull into "".
        /// </summary>
        private string UDelovodniku(string idExt, string kolona = "status") { return Convert.ToString(Vrednost($"SELECT {kolona} FROM DelovodnikEDI WHERE id_ext = '{idExt}'")); }
        /// <summary>
        /// PDFs come back as base64; ASCII decoding makes their plain text searchable.
        /// </summary>
        private static string Pdf(string base64) { return System.Text.Encoding.ASCII.GetString(Convert.FromBase64String(base64)); }
        /// <summary>
        /// The "dan" column of each row of a day table.
        /// </summary>
        private static DateTime[] DaniU(DataTable t) { return t.Rows.Cast<DataRow>().Select(r => (DateTime)r["dan"]).ToArray(); }
        private static readonly DateTime D2 = new DateTime(2026, 3, 2), D3 = new DateTime(2026, 3, 3), D4 = new DateTime(2026, 3, 4);

        // ---------- E8 ----------

        [Fact]
        public void E8_DaysToSyncAndDailyRoutines()
        {
            // One invoice on D2 and one on D3, both on connection 5, so both days are due before
            // D4.
            Primljen("900801", "2026-03-02", 5);
            Primljen("900802", "2026-03-03", 5);
            DataSet ds = api.DaniZaSinhronizacijuEF(D4, 5, false);
            Assert.Equal(new[] { D2, D3 }, DaniU(ds.Tables["ZaSinhronizaciju"]));

            // Refreshing D2 moves only that day's invoice to Seen; D3 stays unsynced, and D2
            // becomes the last synced day.
            api.DnevnoOsvezavanjeEF(D2, 5, TipDohvatanjaUlaznihFaktura.Sve, false);
            Assert.Equal("Seen", UDelovodniku("900801"));
            ds = api.NesinhronizovanUlazDaniEF(D4, 5);
            Assert.Equal(new[] { D3 }, DaniU(ds.Tables["Nesinhronizovano"]));
            Assert.Equal(D2, ds.Tables["PoslednjaSinhronizacija"].Rows[0]["DatumPoslednjeSinh"]);

            // The routine of the 4th syncs the 3rd both ways and subscribes.
            Assert.True(api.PonavljanjeDnevneRutine(new SegmentiDnevneRutine { dan = D4, Sinhronizacija_Izlaz = true, Sinhronizacija_Ulaz = true, Subscribe = true }, 5));
            Assert.Equal("Seen", UDelovodniku("900802"));
            // D2 is listed again even though its incoming side is done, and the message below
            // points to its outgoing side.
            ds = api.DaniZaSinhronizacijuEF(D4, 5, false);
            Assert.Equal(new[] { D2 }, DaniU(ds.Tables["ZaSinhronizaciju"]));
            Assert.Contains("nesinhronizovani izlazi", (string)ds.Tables["PoslednjaSinhronizacija"].Rows[0]["PorukaNesinhronizovano_Izlaz"]);
            ds = api.NesinhronizovanIzlazDaniEF(D4, 5);
            Assert.Equal(new[] { D2 }, DaniU(ds.Tables["Nesinhronizovano"]));
            Assert.StartsWith("Postoje nesinhronizovani dani", (string)ds.Tables["PoslednjaSinhronizacija"].Rows[0]["PorukaNesinhronizovano"]);

            // Sales of the 2nd twice (MKD and a request), purchases as a request and in MKD form.
            api.DnevnoOsvezavanjeIzlazEFMKD(D2, 5, false);
            // Request methods return an activity id, and IzvrsiAktivnost returns "" when the
            // activity succeeds.
            Assert.Equal("", api.IzvrsiAktivnost(api.DnevnoOsvezavanjeIzlazEFZahtev(D2, 5)));
            Assert.Equal("", api.IzvrsiAktivnost(api.DnevnoOsvezavanjeEFZahtev(D3, 5, TipDohvatanjaUlaznihFaktura.SamoPromene)));
            api.DnevnoOsvezavanjeEFMKD(D3, 5, false);
            // With true the day rows carry repetition counters: D2 was synced out twice (MKD and
            // request) and in once (the first refresh).
            DataRow dan2 = api.DaniZaSinhronizacijuEF(D4, 5, true).Tables["ZaSinhronizaciju"].Rows[0];
            Assert.Equal(new object[] { 2, 1 }, new[] { dan2["ponavljanja_OUT"], dan2["ponavljanja_IN"] });

            // Purchases until a day: the 4th's invoice comes in.
            Primljen("900803", "2026-03-04", 5);
            // Clearing the log first lets Single assert exactly one message from this call.
            PorukaDlg.Poruke.Clear();
            api.SinhronizacijaUlazaEF(D4, 5);
            Assert.Equal("INFO: Završena sinhronizacija do dana " + D4.ToShortDateString(), PorukaDlg.Poruke.Single());
            Assert.Equal("Seen", UDelovodniku("900803"));

            // Sales of a day: the statuses of the day's sent invoices reach the documents.
            long header = Poslat(8801);
            srv.Sql($"UPDATE EDI_Header SET status = 'Approved' WHERE header_id = {header}");
            api.DnevnoOsvezavanjeIzlazEF(new DateTime(2026, 3, 5), 1, true);
            // The Approved status reaches EDIDokument as fk_stranistatus 4.
            Assert.Equal(4L, Broj("SELECT fk_stranistatus FROM EDIDokument WHERE fk_id = 8801"));
        }

        [Fact]
        public void E8_FailedDayAndUnreachableService()
        {
            // A supplier that is not a partner: the day fails and is listed with its error.
            Primljen("900811", "2026-03-02", 15, pib: "199999999");
            PorukaDlg.Poruke.Clear();
            // With the last argument true, the day's error is also written to PorukaDlg.Poruke.
            api.DnevnoOsvezavanjeEF(D2, 15, TipDohvatanjaUlaznihFaktura.SamoNove, true);
            Assert.Contains("nije u šifarniku partnera", PorukaDlg.Poruke.Single());
            // The failed day is listed with its saGreskom flag set.
            Assert.True((bool)api.NesinhronizovanUlazDaniEF(D4, 15).Tables["Nesinhronizovano"].Rows[0]["saGreskom"]);

            // Once the client points at an endpoint nothing answers, the listing calls return
            // null, the request call returns 0 instead of an activity id, and each logs one
            // "Greška prilikom" error.
            api.SetujPutanjuAPI("http://127.0.0.1:1/edi");
            PorukaDlg.Poruke.Clear();
            Assert.Null(api.DaniZaSinhronizacijuEF(D4, 15, true));
            Assert.Null(api.NesinhronizovanIzlazDaniEF(D4, 15));
            Assert.Equal(0, api.DnevnoOsvezavanjeEFZahtev(D2, 15, TipDohvatanjaUlaznihFaktura.Sve));
            Assert.Equal(3, PorukaDlg.Poruke.Count(p => p.StartsWith("GRESKA: Greška prilikom")));
        }

        // ---------- E9 ----------

        [Fact]
        public void E9_DownloadPdfAndInvoicesInAPeriod()
        {
            Primljen("900901", "2026-04-01", 6);
            Primljen("900902", "2026-04-02", 6);
            PorukaDlg.Poruke.Clear();
            // A download moves the invoice to Seen and reports a single info message.
            api.DownloadFaktureEF(Primljena("900901", 6));
            Assert.Equal("INFO: Faktura je preuzeta.", PorukaDlg.Poruke.Single());
            Assert.Equal("Seen", UDelovodniku("900901"));
            Assert.Contains("UF-900901", Pdf(api.GetPDF_EF(Primljena("900901", 6))));
            Assert.Contains("Izdavalac: Dobavljac 100000002", Pdf(api.GetPDF_EFMKD(Primljena("900901", 6))));
            // The request form only queues the download, and running it gives the same Seen
            // status.
            Assert.Equal("", api.IzvrsiAktivnost(api.DownloadFaktureEFZahtev(Primljena("900902", 6))));
            Assert.Equal("Seen", UDelovodniku("900902"));
            // A sent invoice's PDF comes from the Export side.
            Poslat(9101);
            Assert.Contains("Primalac: Kupac d.o.o.", Pdf(api.GetPDF_EF(Podaci(9101))));

            // In a period, new ones only; without filters every invoice of the connection, which
            // fails on an unknown supplier until the company is fetched into the partners.
            Primljen("900903", "2026-04-03", 6);
            // A single day, status New, and new invoices only.
            var period = new GetFakture_Filteri { fk_st_667 = 6121, datum_od = new DateTime(2026, 4, 3), datum_do = new DateTime(2026, 4, 3), status = StatusFaktureEF.New, samo_nove = true };
            Assert.True(api.GetFaktureEF(period, 6));
            Assert.Equal("Seen", UDelovodniku("900903"));
            Assert.True(api.GetFaktureEFMKD(period, 6));
            Primljen("900904", "2026-04-04", 6, pib: "100000099");
            // An empty filter takes every invoice of connection 6, including the one from the
            // unknown tax number, so the call fails and the message names that number.
            Assert.False(api.GetFaktureEF(new GetFakture_Filteri(), 6));
            Assert.Contains("100000099", PorukaDlg.Poruke.Last());
            // GetCompaniesMKD fetches the company whose tax number is in DodatniPodatak1 into
            // Partner; after that the unfiltered fetch succeeds.
            Assert.True(api.GetCompaniesMKD(new EpH_CustomPodatak { DodatniPodatak1 = "100000099" }, 6));
            Assert.Equal("Dobavljač 100000099", Vrednost("SELECT naziv FROM Partner WHERE poreski_broj = '100000099'"));
            Assert.True(api.GetFaktureEF(new GetFakture_Filteri(), 6));

            // An unknown invoice and company.
            PorukaDlg.Poruke.Clear();
            // Each of the three calls on an unknown id logs one Not Found error, and GetPDF_EF
            // returns "".
            api.DownloadFaktureEF(Primljena("999999", 6));
            Assert.Equal("", api.GetPDF_EF(Primljena("999999", 6)));
            Assert.False(api.GetCompaniesMKD(new EpH_CustomPodatak { DodatniPodatak1 = "555" }, 6));
            Assert.Equal(3, PorukaDlg.Poruke.Count(p => p.StartsWith("GRESKA: Greška prilikom") && p.Contains("Not Found")));
            // Unlike GetFaktureEF, the MKD form with an empty filter throws
            // InvalidOperationException instead of returning false.
            Assert.Throws<InvalidOperationException>(() => api.GetFaktureEFMKD(new GetFakture_Filteri(), 6));
        }

        [Fact]
        public void E9_AcceptAndRejectIncomingInvoices()
        {
            Primljen("900911", "2026-04-11", 8);
            long h2 = Primljen("900912", "2026-04-11", 8);
            Primljen("900913", "2026-04-11", 8);
            Primljen("900914", "2026-04-11", 8);
            // Fetching the invoices first creates the registry rows that the later decisions
            // update.
            Assert.True(api.GetFaktureEF(new GetFakture_Filteri { fk_st_667 = 6121, datum_od = new DateTime(2026, 4, 11) }, 8));

            PorukaDlg.Poruke.Clear();
            // Acceptance is allowed with an empty comment.
            api.PrihvatiOdbijFakturuEF(true, "", Primljena("900911", 8), true);
            Assert.Equal("INFO: Faktura uspešno prihvaćena", PorukaDlg.Poruke.Single());
            Assert.Equal("Approved", UDelovodniku("900911"));

            // Rejected with a reason through the database; then it cannot be accepted, nor an
            // invoice rejected without a comment.
            var s = new AcceptRejectInvoiceSummary { accepted = false, comment = "Pogrešna cena", headerId = h2, connectionID = 8 };
            // The direct path finds the invoice by header id and reports through isError and
            // message on the summary passed by ref.
            api.PrihvatiOdbijFakturuEF_Direktno(ref s);
            Assert.False(s.isError, s.message);
            Assert.Equal("Rejected", UDelovodniku("900912"));
            Assert.Equal("Pogrešna cena", UDelovodniku("900912", "komentar"));
            s = new AcceptRejectInvoiceSummary { accepted = true, comment = "", headerId = h2, connectionID = 8 };
            api.PrihvatiOdbijFakturuEF_Direktno(ref s);
            Assert.True(s.isError);
            Assert.Contains("odluka o njoj je već doneta", s.message);
            // This summary addresses the invoice by invoiceId instead of headerId; a rejection
            // with an empty comment is refused.
            s = new AcceptRejectInvoiceSummary { accepted = false, comment = "", invoiceId = 900913, connectionID = 8 };
            api.PrihvatiOdbijFakturuEF(ref s);
            Assert.Contains("obavezan komentar", s.message);

            // From the substantive liquidation level, with the liquidation finished after it.
            long dok = Broj("SELECT id FROM DelovodnikEDI WHERE id_ext = '900913'");
            var l = new AcceptRejectInvoiceSummary { accepted = true, comment = "", level = NivoLikvidature.Sustinska, fk_delovodnikEDI = dok, dodatneAktivnostiLikvidatura = AcceptRejectDodatneAktivnosti.ZavrsiLikvidaturu };
            api.PrihvatiOdbijFakturuEF_IzLikvidature(ref l);
            Assert.False(l.isError, l.message);
            Assert.Equal("Approved", UDelovodniku("900913"));
            Assert.Equal("True", UDelovodniku("900913", "likvidiran"));
            // The approval row records nivo 3 for the Sustinska level.
            Assert.Equal(3L, Broj($"SELECT nivo FROM DelovodnikEDIOdobrenje WHERE fk_delovodnikEDI = {dok}"));

            // The liquidation of an undecided invoice cannot be finished; a request decides later.
            long dok4 = Broj("SELECT id FROM DelovodnikEDI WHERE id_ext = '900914'");
            // Only the registry id and the requested activity are set; no decision is made.
            var d = new AcceptRejectInvoiceSummary { fk_delovodnikEDI = dok4, dodatneAktivnostiLikvidatura = AcceptRejectDodatneAktivnosti.ZavrsiLikvidaturu };
            api.AcceptRejectDodatneAktivnosti_Likvidatura(ref d);
            Assert.True(d.isError);
            Assert.Contains("nije ni prihvaćena ni odbijena", d.message);
            // The request leaves the status at Seen until IzvrsiAktivnost runs it, and only then
            // does it become Rejected.
            long akt = api.PrihvatiOdbijFakturuEFZahtev(false, "Nije naručeno", Primljena("900914", 8), false);
            Assert.Equal("Seen", UDelovodniku("900914"));
            Assert.Equal("", api.IzvrsiAktivnost(akt));
            Assert.Equal("Rejected", UDelovodniku("900914"));
        }

        [Fact]
        public void E9_MkdFormsAndStatusRequests()
        {
            Primljen("MK-0001", "2026-04-21", 9, pib: "4030000000001");
            Primljen("MK-0002", "2026-04-21", 9, pib: "4030000000001");
            // Fetching the supplier company first makes the MKD invoices of that tax number
            // acceptable.
            Assert.True(api.GetCompaniesMKD(new EpH_CustomPodatak { DodatniPodatak1 = "4030000000001" }, 9));
            api.DnevnoOsvezavanjeEFMKD(new DateTime(2026, 4, 21), 9, false);

            PorukaDlg.Poruke.Clear();
            // An MKD rejection needs a reason code; without one it is refused, and with "R2" the
            // registry stores "R2: " followed by the comment.
            api.PrihvatiOdbijFakturuEFMKD(false, "Oštećena roba", "", Primljena("MK-0001", 9), true);
            Assert.Contains("obavezna šifra razloga", PorukaDlg.Poruke.Single());
            api.PrihvatiOdbijFakturuEFMKD(false, "Oštećena roba", "R2", Primljena("MK-0001", 9), true);
            Assert.Equal("INFO: Faktura uspešno odbijena", PorukaDlg.Poruke.Last());
            Assert.Equal("R2: Oštećena roba", UDelovodniku("MK-0001", "komentar"));

            var l = new AcceptRejectInvoiceSummary { accepted = true, comment = "", level = NivoLikvidature.Formalna, fk_delovodnikEDI = Broj("SELECT id FROM DelovodnikEDI WHERE id_ext = 'MK-0002'") };
            // The formal level accepts the invoice and returns its euid, equal to the id_ext.
            api.PrihvatiOdbijFakturuEFMKD_IzLikvidature(ref l);
            Assert.False(l.isError, l.message);
            Assert.Equal("MK-0002", l.euid);
            Assert.Equal("Approved", UDelovodniku("MK-0002"));
            // Deciding again through the MKD summary overload is refused because a decision
            // already exists.
            api.PrihvatiOdbijFakturuEFMKD(ref l);
            Assert.Contains("već doneta", l.message);

            // Statuses in a period: the supplier cancels an invoice, the refresh brings it in later.
            var period = new GetFakture_Filteri { fk_st_667 = 6121, datum_od = new DateTime(2026, 4, 21), datum_do = new DateTime(2026, 4, 21) };
            Assert.True(api.GetStatusFaktureEFMKD(period, 9));
            srv.Sql("UPDATE EDI_Header SET status = 'Cancelled' WHERE id_ext = 'MK-0002'");
            // IzvrsiSpremneAktivnosti runs the activities that are due, and these pick up the
            // Cancelled status from the service.
            api.IzvrsiSpremneAktivnosti();
            Assert.Equal("Cancelled", UDelovodniku("MK-0002"));
            period.fk_st_667 = 6120;
            // With the other fk_st_667 value, the request form queues exactly one
            // RefreshStatusPeriodSales activity whose podatak is the period as "from..to", while
            // the direct form returns false.
            Assert.True(api.GetStatusFaktureZahtevEFMKD(period, 9));
            Assert.Equal(1L, Broj("SELECT COUNT(*) FROM EDI_Aktivnost WHERE tip = 'RefreshStatusPeriodSales' AND connection_id = 9 AND podatak = '2026-04-21..2026-04-21'"));
            Assert.False(api.GetStatusFaktureEFMKD(period, 9));
        }

        // ---------- E10 ----------

        [Fact]
        public void E10_VatNoticeStatusAndPdf()
        {
            // An incoming invoice linked to header 9201 with tax 300, which the notice below
            // refers to.
            srv.Sql("INSERT INTO UlaznaFaktura (id, broj, fk_partner, fk_header_IN, Porez) VALUES (10001, N'UF-10', 71, 9201, 300)");
            var ob = new EpH_Obavestenje_LIK { fk_Header_UlazneFakture = 9201, Porez = 300, Komentar = "PDV", Izvor = 1, Osnova = 1, TipIzvornogDokumenta = 1, fk_st_666 = 6121, fk_st_645 = 1, fk_id = 10001 };
            // KreirajObavestenje returns "" on success and sets fk_Obavestenje, under which the
            // notice's header is found.
            Assert.Equal("", ob.KreirajObavestenje());
            long header = Broj($"SELECT header_id FROM EDI_Header WHERE fk_dokument = {ob.fk_Obavestenje} AND fk_st_666 = 8919");
            srv.Sql($"UPDATE EDI_Header SET status = 'Seen' WHERE header_id = {header}");
            string greska = "";
            Assert.True(api.GetObavestenjaEF(DateTime.Today, DateTime.Today, 1, 6121, ref greska, TipDizanjaGreske.Silent));
            // The service status Seen reaches EDIDokument as fk_stranistatus 3, against 4 for
            // Approved.
            Assert.Equal(3L, Broj($"SELECT fk_stranistatus FROM EDIDokument WHERE fk_id = {ob.fk_Obavestenje} AND fk_st_666 = 8919"));
            var podaci = new PodaciDokumentaEDI(0, 0, 6121, 7592) { fk_st_667 = 6121, fk_Konekcija = 1, fk_header = header, IDext = Convert.ToString(Vrednost($"SELECT id_ext FROM EDI_Header WHERE header_id = {header}")) };
            Assert.Contains("Obavestenje OB-" + ob.fk_Obavestenje, Pdf(api.PreuzmiPDFObavestenja(podaci, ref greska, TipDizanjaGreske.Silent)));
            Assert.Equal("", greska);

            // Other direction, a notice not given, an unknown notice: error set, nothing thrown.
            Assert.False(api.GetObavestenjaEF(DateTime.Today, DateTime.Today, 1, 6120, ref greska, TipDizanjaGreske.ThrowException));
            Assert.Equal("Metoda još nije implementirana!", greska);
            // Without an IDext the download fails with the pdf error prefix and returns "".
            Assert.Equal("", api.PreuzmiPDFObavestenja(new PodaciDokumentaEDI(0, 0, 6121, 7592) { fk_Konekcija = 1 }, ref greska, TipDizanjaGreske.Silent));
            Assert.StartsWith("Greška prilikom preuzimanja pdf-a:", greska);
            podaci.IDext = "999999";
            PorukaDlg.Poruke.Clear();
            // In ThrowException mode the Not Found error is only stored in greska; nothing reaches
            // the dialog log.
            Assert.Equal("", api.PreuzmiPDFObavestenja(podaci, ref greska, TipDizanjaGreske.ThrowException));
            Assert.Contains("Not Found", greska);
            Assert.Empty(PorukaDlg.Poruke);
        }

        // ---------- E11 ----------

        [Fact]
        public void E11_SeopDespatchAdviceStatusPdfAndStornoRequest()
        {
            Dok(8101);
            srv.Sql("UPDATE Dokument SET fk_st_707 = 8539 WHERE id = 8101");
            long? h = null;
            // Sending with a null header id returns "" when it succeeds.
            Assert.Equal("", api.SendEDI(ref h, 8101, 6119, 9233));
            srv.Sql("UPDATE EDI_Header SET status = 'Approved' WHERE fk_dokument = 8101");
            string greska = "";
            // The Approved status of the sent document reaches EDIDokument as 4, and its PDF can
            // then be fetched.
            api.SEOP_OsveziStatusPojedinacnogDokumenta(Podaci8101(), ref greska, TipDizanjaGreske.Silent);
            Assert.Equal("", greska);
            Assert.Equal(4L, Broj("SELECT fk_stranistatus FROM EDIDokument WHERE fk_id = 8101"));
            Assert.Contains("Zahtev F-8101", Pdf(api.SEOP_PreuzmiPDFDokumenta(Podaci8101(), ref greska, TipDizanjaGreske.Silent)));

            // Changes of the day: on the supplier side the buyer has seen it, on the customer side a
            // received despatch advice goes to the EDI registry.
            srv.Sql("UPDATE EDI_Header SET status = 'Seen' WHERE fk_dokument = 8101");
            Primljen("908101", "2026-03-05", 2, "Otpremnica");
            // The day is refreshed once on the supplier side and once on the customer side; the
            // first brings Seen in as 3, the second registers the received despatch advice.
            api.SEOP_OsvezavanjeStatusaDokumenata(new DateTime(2026, 3, 5), false, 2, false, TipIzdavaoca.Prodavac, ref greska, TipDizanjaGreske.Silent);
            api.SEOP_OsvezavanjeStatusaDokumenata(new DateTime(2026, 3, 5), true, 2, false, TipIzdavaoca.Kupac, ref greska, TipDizanjaGreske.Silent);
            Assert.Equal("", greska);
            Assert.Equal(3L, Broj("SELECT fk_stranistatus FROM EDIDokument WHERE fk_id = 8101"));
            Assert.Equal("Seen", UDelovodniku("908101"));

            // Reversed in the ERP: the storno request (from head office) is done when the day's
            // requests are refreshed.
            Dok(8102, storniran: 8101);
            var param = new StampeDokumenata.ParametriZaStampu { SifraPreduzeca = 1, JezikID = 1, Kor_id = 1, Fk_Dokument = 8101 };
            // The static head-office flag is set for this block and cleared in finally, so later
            // tests run as a non-head-office client.
            EpAplUtilities.EpDaLiSamHeadOffice = true;
            try
            {
                Assert.Equal("", api.UploadDocChangeRequest(Podaci8101(), param, new Application_Response_Data { type = App_Response_Type.Storno, comment = "Pogrešna količina" }, TipDizanjaGreske.Silent));
                // While the storno request is pending, u_toku is 1; refreshing the day's requests
                // sets the service status to Storno, changes the local status and clears u_toku.
                Assert.Equal(1L, Broj("SELECT u_toku FROM EDIDokument WHERE fk_id = 8101"));
                api.SEOP_OsvezavanjeStatusaZahteva(DateTime.Today, true, 2, false, ref greska, TipDizanjaGreske.Silent);
                Assert.Equal("Storno", StatusNaServisu(8101));
                Assert.Equal("HubieStorno", Status(8101));
                Assert.Equal(0L, Broj("SELECT u_toku FROM EDIDokument WHERE fk_id = 8101"));
                // In ThrowException mode a failed acceptance request throws a plain Exception.
                Assert.Throws<Exception>(() => api.UploadDocChangeRequest(Podaci8101(), param, new Application_Response_Data { type = App_Response_Type.Prihvatanje }, TipDizanjaGreske.ThrowException));
            }
            finally { EpAplUtilities.EpDaLiSamHeadOffice = false; }
            // Outside head office, the storno request is refused with a message before anything is
            // sent.
            Assert.StartsWith("Sa BO se zahtevi moraju slati", api.UploadDocChangeRequest(Podaci8101(), param, new Application_Response_Data { type = App_Response_Type.Storno }, TipDizanjaGreske.Silent));
        }

        private static PodaciDokumentaEDI Podaci8101() { return new PodaciDokumentaEDI(8101, 6119, 6120, 9233); }

        [Fact]
        public void E11_SeopErrorModes()
        {
            string greska = "";
            // The default TipIzdavaoca is refused with a fixed message.
            api.SEOP_OsvezavanjeStatusaDokumenata(D2, true, 2, false, default(TipIzdavaoca), ref greska, TipDizanjaGreske.Silent);
            Assert.Equal("Izdavalac mora biti prosleđen!", greska);

            // An unknown despatch advice: silent and throwing modes only set the error, the
            // dialog mode shows it once.
            var nepoznat = new PodaciDokumentaEDI(0, 0, 6121, 9233) { fk_st_667 = 6121, fk_st_707 = 8539, fk_Konekcija = 2, IDext = "999999" };
            foreach (TipDizanjaGreske mod in new[] { TipDizanjaGreske.Silent, TipDizanjaGreske.ThrowException, TipDizanjaGreske.HubieDialog })
            {
                PorukaDlg.Poruke.Clear();
                greska = "";
                Assert.Equal("", api.SEOP_PreuzmiPDFDokumenta(nepoznat, ref greska, mod));
                Assert.StartsWith("Greška prilikom preuzimanja pdf-a: Not Found", greska);
                api.SEOP_OsveziStatusPojedinacnogDokumenta(nepoznat, ref greska, mod);
                Assert.StartsWith("Greška prilikom osvežavanja statusa: Not Found", greska);
                // The dialog mode logs one message per failed call, so two; the other modes log
                // none.
                Assert.Equal(mod == TipDizanjaGreske.HubieDialog ? 2 : 0, PorukaDlg.Poruke.Count);
            }
            // With this fk_st_707 value, the download is refused with the "nisu dobro definisani"
            // message.
            nepoznat.fk_st_707 = 1;
            Assert.Equal("", api.SEOP_PreuzmiPDFDokumenta(nepoznat, ref greska, TipDizanjaGreske.Silent));
            Assert.Contains("nisu dobro definisani", greska);
        }
    }
}
