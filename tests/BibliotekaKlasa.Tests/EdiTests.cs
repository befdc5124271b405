/*
 * Drives the e-invoicing client end to end. Each test seeds rows with SQL through the shared
 * server fixture and calls the client's send, status, storno, cancel, delete, annul, activity and
 * notice methods. It then reads the service's tables and the local EDIDokument row back with
 * single-value queries. xUnit builds a new class instance per test, so the constructor reseeds
 * company, partners, connections and configuration and resets the client address before every
 * test. The client is one static instance shared by the whole collection, so tests that change its
 * address or configuration put it back in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Albeno.Systems.Configurations;
using Albeno.Windows.Controls.HubieDialogs;
using Xunit;
using TipDizanjaGreske = Europos.Fiscal.Common.TipDizanjaGreske;

namespace BibliotekaKlasa.Tests
{
    /// <summary>
    /// E-invoicing client (EDIConnectHelper.API) against the EDI Connect stand-in (/edi) and the
    /// database stand-in: documents are put in with SQL, results read from the service's tables
    /// (EDI_Header, EDI_Aktivnost) and the document's EDI state (EDIDokument).
    /// </summary>
    [Collection("Servers")]
    public partial class EdiTests
    {
        /// <summary>
        /// Shared "Servers" collection fixture: Sql runs statements against the database and
        /// HttpUrl is the base address the client is pointed at.
        /// </summary>
        private readonly ServersFixture srv;
        /// <summary>
        /// Every access returns the same static EDIConnectHelper.API. Settings made through it,
        /// such as the address, outlive the test that made them.
        /// </summary>
        private EDIConnectHelper api { get { return EDIConnectHelper.API; } }

        /// <summary>
        /// Runs before each test. The deletes come first so that the inserts with fixed ids never
        /// collide with rows left by an earlier test.
        /// </summary>
        public EdiTests(ServersFixture srv)
        {
            this.srv = srv;
            // Company, partners (71 with a PIB, 72 without) and connections; the local database,
            // not the head-office toolbox (no configuration 8966).
            srv.Sql("DELETE FROM StaticneStavkeKonfiguracija WHERE fk_StaticneStavke IN (1736, 8966); DELETE FROM Preduzece; DELETE FROM Partner WHERE id IN (71, 72); DELETE FROM EDIKonekcija;"
                + "INSERT INTO StaticneStavkeKonfiguracija (id, fk_StaticneStavke, parametar1, sifra_preduzeca) VALUES (7002, 1736, N'688', NULL);"
                + "INSERT INTO Preduzece (sifra, naziv, pib, maticni_broj, adresa, mesto, racun) VALUES (1, N'Preduzeće d.o.o.', N'100000001', N'20000001', N'Glavna 1', N'Beograd', N'160-1-11');"
                + "INSERT INTO Partner (id, naziv, poreski_broj, maticni_broj, adresa, mesto) VALUES (71, N'Kupac d.o.o.', N'100000002', N'20000002', N'Druga 2', N'Novi Sad'), (72, N'Bez PIB-a', N'', N'', N'Treća 3', N'Niš');"
                + "INSERT INTO EDIKonekcija (id, fk_st_706, sifra_preduzeca) VALUES (1, 7592, 1), (2, 9233, 1);");
            // The address of configuration 8013, set as the host does when it changes.
            api.SetujPutanjuAPI(srv.HttpUrl + "/edi");
        }

        // ---------- data ----------

        private void Dok(long id, int vrsta = 6119, int partner = 71, long? storniran = null)
        {
            // Inserts a dated document for company 1 with a fresh GUID and number F-{id}. With
            // storniran, fk_storniran points at that id and a fixed storno comment is set;
            // otherwise both columns are NULL. The two items are 2 x 100 at 20 % and 1 x 50 at 10
            // %: net 250, VAT 40 + 5, total 295.
            srv.Sql($"INSERT INTO Dokument (id, fk_st_666, sifra_preduzeca, broj, datum, fk_partner, guid, naziv_tip, fk_storniran, komentar_storno) VALUES ({id}, {vrsta}, 1, N'F-{id}', '2026-03-05', {partner}, '{Guid.NewGuid()}', N'Faktura', {(storniran.HasValue ? storniran.ToString() : "NULL")}, {(storniran.HasValue ? "N'greška u ceni'" : "NULL")});"
                + $"INSERT INTO DokumentStavka (fk_dokument, rb, naziv, jm, kolicina, cena, pdv_stopa) VALUES ({id}, 1, N'Roba', N'kom', 2, 100, 20), ({id}, 2, N'Usluga', N'h', 1, 50, 10);");
        }

        /// <summary>
        /// Seeds a document and sends it through provider 7592. An empty message means success; any
        /// other text fails the assert before the header is read.
        /// </summary>
        private long Poslat(long id, int vrsta = 6119)
        {
            Dok(id, vrsta);
            // Starts as null; SendEDI fills it through the ref parameter when a header is created
            // on the service.
            long? header = null;
            // If SendEDI returned "" but left the header null, header.Value on the next line would
            // throw InvalidOperationException.
            Assert.Equal("", api.SendEDI(ref header, id, vrsta, 7592));
            return header.Value;
        }

        /// <summary>
        /// Opens a new connection for every call with the application's own connection string, not
        /// through the fixture. ExecuteScalar returns the first column of the first row, or null
        /// when no row matches.
        /// </summary>
        private object Vrednost(string sql)
        {
            using (var cn = new SqlConnection(AppSettingsHelper.KonekcioniStringSaUserIDIPassword))
            using (var cmd = new SqlCommand(sql, cn))
            {
                cn.Open();
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// Convert.ToInt64(null) gives 0, so a missing row reads as 0. That is why COUNT and code
        /// checks can expect 0 or 1 directly.
        /// </summary>
        private long Broj(string sql) { return Convert.ToInt64(Vrednost(sql)); }
        /// <summary>
        /// Reads the local EDI state of one document and kind. Convert.ToString(null) gives "", so
        /// a document with no EDIDokument row yields "".
        /// </summary>
        private string Status(long id, int vrsta = 6119) { return Convert.ToString(Vrednost($"SELECT status FROM EDIDokument WHERE fk_id = {id} AND fk_st_666 = {vrsta}")); }
        /// <summary>
        /// Orders by header_id descending and keeps one row, so after a resend or a second header
        /// the newest service status is the one returned.
        /// </summary>
        private string StatusNaServisu(long id, int vrsta = 6119) { return Convert.ToString(Vrednost($"SELECT status FROM EDI_Header WHERE fk_dokument = {id} AND fk_st_666 = {vrsta} ORDER BY header_id DESC LIMIT 1")); }
        /// <summary>
        /// Builds a new data object on each call, with kind 6120 and provider 7592. Tests can
        /// change fk_st_706 or fk_Konekcija on it without affecting other calls.
        /// </summary>
        private static PodaciDokumentaEDI Podaci(long id, int vrsta = 6119) { return new PodaciDokumentaEDI(id, vrsta, 6120, 7592); }

        // ---------- E1 ----------

        [Fact]
        public void E1_AddressAvailabilityAndConfigRefresh()
        {
            // An empty address must count as unreachable without any network call succeeding.
            api.SetujPutanjuAPI("");
            Assert.False(api.ProveriDostupnost());
            api.SetujPutanjuAPI(srv.HttpUrl + "/edi");
            Assert.True(api.ProveriDostupnost());

            // A service that takes the connection and never answers counts as unreachable.
            var tih = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            // Port 0 lets the operating system pick a free loopback port. AcceptSocketAsync
            // accepts the client's connection, so the TCP connect succeeds but no HTTP answer is
            // ever written.
            tih.Start();
            var primljen = tih.AcceptSocketAsync();
            try
            {
                api.SetujPutanjuAPI("http://localhost:" + ((System.Net.IPEndPoint)tih.LocalEndpoint).Port);
                // The check runs on a worker task so the test can bound it. Wait(30000) returns
                // false if the call hangs, which fails the first assert instead of blocking the
                // test run.
                var provera = System.Threading.Tasks.Task.Run(() => api.ProveriDostupnost());
                Assert.True(provera.Wait(30000));
                Assert.False(provera.Result);
            }
            finally
            {
                // Restores the working address first, so the rest of the test and later tests
                // reach /edi even if an assert above failed. The accepted socket is closed only
                // when a connection actually arrived, since Result would otherwise block.
                api.SetujPutanjuAPI(srv.HttpUrl + "/edi");
                if (primljen.IsCompleted) primljen.Result.Close();
                tih.Stop();
            }

            // PorukaDlg.Poruke collects the texts the client would show. Clearing it makes indexes
            // 0 and 1 belong to the two refreshes below, in call order.
            PorukaDlg.Poruke.Clear();
            // Connection 1 exists and refreshes; connection 0 is answered with Bad Request. Only
            // the successful call leaves a RefreshConfig activity, counted below for connection 1.
            api.OsveziKonfiguraciju(1);
            api.OsveziKonfiguraciju(0);
            Assert.Equal("INFO: Konfiguracija je osvežena.", PorukaDlg.Poruke[0]);
            Assert.StartsWith("GRESKA: Greška prilikom osvežavanja konfiguracije: Bad Request", PorukaDlg.Poruke[1]);
            Assert.Equal(1L, Broj("SELECT COUNT(*) FROM EDI_Aktivnost WHERE tip = 'RefreshConfig' AND connection_id = 1"));
        }

        // ---------- E2 ----------

        [Fact]
        public void E2_InterruptedCommunicationIsResolvedFromTheService()
        {
            // The document is already sent, so the service holds its header. Starting
            // communication then marks the local row as in progress (u_toku = 1) without finishing
            // it.
            long header = Poslat(2001);
            string g = "";
            // g is the caller's error text. It stays "" when the communication could be started.
            api.ZapocniKomunikaciju(2001, 6119, 6120, "HubieExportedEDI", null, ref g, 7592);
            Assert.Equal("", g);
            Assert.Equal(1L, Broj("SELECT u_toku FROM EDIDokument WHERE fk_id = 2001"));

            // The lookup is by provider: another provider has nothing undefined.
            Assert.False(api.OsvezavanjeEDIStatusa(2001, null, 6119, 6120, 9233));
            // With the matching provider the client finds the open communication and takes the
            // status and foreign status from the service's header. It clears u_toku and returns
            // true.
            Assert.True(api.OsvezavanjeEDIStatusa(2001, null, 6119, 6120, 7592));
            Assert.Equal("HubieExportedEDI", Status(2001));
            Assert.Equal(0L, Broj("SELECT u_toku FROM EDIDokument WHERE fk_id = 2001"));
            Assert.Equal(2L, Broj("SELECT fk_stranistatus FROM EDIDokument WHERE fk_id = 2001"));
            // Nothing left undefined: no question to the service.
            Assert.False(api.OsvezavanjeEDIStatusa(2001, null, 6119, 6120, 7592));

            // The status lookup returns the header the send created. For an id the service does
            // not know, it returns an object with isError and a message instead of throwing.
            var st = api.GetStatusEDI(2001, null, 6119, 6120);
            Assert.Equal(header, st.HeaderID);
            var nepoznat = api.GetStatusEDI(2999, null, 6119, 6120);
            Assert.True(nepoznat.isError);
            Assert.Contains("nije poznat EDI servisu", nepoznat.error);
        }

        [Fact]
        public void E2_StatusOverloadsAndLog()
        {
            // The document is seeded but never sent, so every EDIDokument value below comes only
            // from the AzurirajEDIStatus overloads.
            Dok(2101);
            // The overloads are chosen by argument types. Here the provider comes last; the int 5
            // in the next call sets fk_stranistatus. The long 2102L writes the status onto that
            // other document. The longest form carries provider 9233, a flag, the code 400 and a
            // body.
            Assert.True(api.AzurirajEDIStatus(2101, 6119, 6120, "HubieErrorExport", DateTime.Now, null, "x", 7592));
            Assert.True(api.AzurirajEDIStatus(2101, 6119, 6120, "HubieExportedEDI", DateTime.Now, 77, "", 5, 7592));
            Assert.Equal(5L, Broj("SELECT fk_stranistatus FROM EDIDokument WHERE fk_id = 2101"));
            Assert.True(api.AzurirajEDIStatus(2101, 6119, 6120, "HubieStorno", DateTime.Now, null, "", 2102L, 7592));
            Assert.Equal("HubieStorno", Status(2102));
            Assert.True(api.AzurirajEDIStatus(2101, 6119, 6120, "ReadyEDI", DateTime.Now, null, "", 9233, "", false, 400, "{}"));
            Assert.Equal(400L, Broj("SELECT Code FROM EDIDokument WHERE fk_id = 2101"));
            // Header 77 comes from the second call. The later calls pass null for the header and
            // leave it in place.
            Assert.Equal(77L, Broj("SELECT fk_header FROM EDIDokument WHERE fk_id = 2101"));

            PorukaDlg.Poruke.Clear();
            // Id 0 is refused. The call returns false and reports exactly one message rather than
            // throwing.
            Assert.False(api.AzurirajEDIStatus(0, 6119, 6120, "ReadyEDI", DateTime.Now, null, "", 7592));
            Assert.Contains("Promena statusa EDI dokumenta nije uspela", PorukaDlg.Poruke.Single());

            // The provider is logged as text in DodatniPodatak2. The row is found by the document
            // id stored in ID and the activity name.
            api.Loguj(2101, 6119, 6120, "Test loga", "opis", "info", null, "", 7592);
            Assert.Equal("7592", Vrednost("SELECT DodatniPodatak2 FROM EDILog WHERE ID = 2101 AND Aktivnost = 'Test loga'"));
        }

        // ---------- E3 ----------

        [Fact]
        public void E3_SendInvoiceWithPrintAttachment()
        {
            long header = Poslat(3001);
            Assert.Equal("HubieExportedEDI", Status(3001));
            Assert.Equal(header, Broj("SELECT fk_header FROM EDIDokument WHERE fk_id = 3001"));
            Assert.Equal("Sent", StatusNaServisu(3001));
            // sadrzaj holds the JSON the client sent, so the payment amounts and attachment list
            // can be read back from it.
            string poslato = Convert.ToString(Vrednost($"SELECT sadrzaj FROM EDI_Header WHERE header_id = {header}"));
            // Items 2 x 100 at 20 % and 50 at 10 %: the amount to pay carries both rates.
            var iznosi = Newtonsoft.Json.Linq.JObject.Parse(poslato);
            // 2 x 100 = 200, plus 20 %, is 240; 50 plus 10 % is 55; 240 + 55 = 295.
            Assert.Equal(295m, (decimal)iznosi["NaciniPlacanja"][0]["iznos"]);
            Assert.Contains("\"Attachmenti\"", poslato);
            Assert.Contains("Dokument_F-3001.pdf", poslato);
            // The print is stored as base64. Decoding it and reading the first four bytes as ASCII
            // checks for the PDF signature.
            string pdf = Convert.ToString(Vrednost("SELECT sadrzaj FROM DokumentPrilog WHERE fk_dokument = 3001"));
            Assert.StartsWith("%PDF", System.Text.Encoding.ASCII.GetString(Convert.FromBase64String(pdf), 0, 4));

            // Sent again: refused by the service, recorded as an error of the document.
            long? h2 = null;
            // A new null header is used so the refused send cannot reuse the first header. The
            // refusal also moves the local state to HubieErrorExport.
            Assert.Contains("Dokument je već poslat", api.SendEDI(ref h2, 3001, 6119, 7592));
            Assert.Equal("HubieErrorExport", Status(3001));
        }

        [Fact]
        public void E3_RefusedUploadReversingDocumentAndRequest()
        {
            // Partner 72 has an empty PIB. The upload is refused before any header exists, so h
            // stays null, while the additional data (contract U-1) is still saved.
            Dok(3101, partner: 72);
            long? h = null;
            string poruka = api.SendEDI(ref h, 3101, 6119, new DodatniPodaci { BrojUgovora = "U-1" }, 7592);
            Assert.Contains("Kupac nema PIB", poruka);
            Assert.Null(h);
            Assert.Equal("HubieErrorExport", Status(3101));
            Assert.Equal("U-1", Vrednost("SELECT ugovor FROM EDIDodatniPodaci WHERE fk_id = 3101"));

            // A reversing document: SendEDI annuls the pair instead (the original was never sent),
            // the upload itself refuses it.
            Dok(3102, storniran: 3101);
            // h is reused from the refused send above. For a reversing document whose original was
            // never sent, SendEDI annuls the pair and marks the original not for sending instead
            // of uploading.
            Assert.Equal("Dokument je proglašen da nije za slanje", api.SendEDI(ref h, 3102, 6119, 7592));
            Assert.Equal("HubieNotForSending", Status(3101));
            // The same refusal is returned as text in Silent mode and raised as Exception in
            // ThrowException mode.
            Assert.Equal("Ne možete slati storno dokument kao fakturu!", api.UploadFakture(ref h, 3102, 6119, new StampeDokumenata.ParametriZaStampu(), TipDizanjaGreske.Silent, 7592));
            Assert.Throws<Exception>(() => api.UploadFakture(ref h, 3102, 6119, new StampeDokumenata.ParametriZaStampu(), TipDizanjaGreske.ThrowException, 7592));

            // Provider 9233: the document goes as a request.
            Dok(3103);
            // With provider 9233 the document goes out as a request (vrsta Zahtev), and the local
            // row gets code 200.
            Assert.Equal("", api.SendEDI(ref h, 3103, 6119, 9233));
            Assert.Equal("Zahtev", Vrednost("SELECT vrsta FROM EDI_Header WHERE fk_dokument = 3103"));
            Assert.Equal(200L, Broj("SELECT Code FROM EDIDokument WHERE fk_id = 3103"));

            // Data without a provider: the invoice goes as 7592, the request as 9233.
            Dok(3104); Dok(3105);
            // Each upload gets its own data object with the provider cleared, so the fallback
            // provider is chosen by the method called, not by the data.
            var bez = Podaci(3104);
            bez.fk_st_706 = null;
            // The print parameters name the document and company, so the attachment can be
            // rendered for 3104.
            Assert.Equal("", api.UploadFakture(ref h, bez, new StampeDokumenata.ParametriZaStampu { Fk_Dokument = 3104, SifraPreduzeca = 1 }, TipDizanjaGreske.Silent));
            Assert.Equal("Sent", StatusNaServisu(3104));
            bez = Podaci(3105);
            bez.fk_st_706 = null;
            Assert.Equal("", api.UploadRequest(bez, new StampeDokumenata.ParametriZaStampu { Fk_Dokument = 3105, SifraPreduzeca = 1 }, TipDizanjaGreske.Silent, true));
            Assert.Equal("Zahtev", Vrednost("SELECT vrsta FROM EDI_Header WHERE fk_dokument = 3105"));
        }

        // ---------- E4 ----------

        [Fact]
        public void E4_RecordsAndOtherDocuments()
        {
            // Three records and one other document. 4001 has an advance of 100 and 4002 none; 4003
            // has a different kind and one item; 4004 carries provider 7592.
            srv.Sql("INSERT INTO Evidencija (id, fk_st_666, broj, period_od, period_do, osnovica, pdv, avans) VALUES (4001, 8448, N'ZE-1', '2026-02-01', '2026-02-28', 1000, 200, 100), (4002, 8448, N'ZE-2', '2026-03-01', '2026-03-31', 500, 100, 0), (4003, 8846, N'EPP-1', '2026-02-01', '2026-02-28', 300, 60, 0);"
                + "INSERT INTO EvidencijaStavka (fk_evidencija, rb, opis, osnovica, pdv) VALUES (4003, 1, N'Promet', 300, 60);"
                + "INSERT INTO EDokumentOstalo (id, broj, naziv, datum, fk_partner, fk_st_706) VALUES (4004, N'ED-1', N'Ugovor', '2026-03-01', 71, 7592);");
            long? h = null;
            // h is overwritten by each upload, so each following query reads the header of the
            // call just made. The record with a non-zero advance sends IznosiAvansa.
            Assert.Equal("", api.UploadZbirneEvidencijeEF(ref h, 4001, TipDizanjaGreske.Silent, null));
            Assert.Contains("IznosiAvansa", Convert.ToString(Vrednost($"SELECT sadrzaj FROM EDI_Header WHERE header_id = {h}")));
            // Passing "2" adds StornoPrimalac to the payload. The same value is stored in podatak
            // of the record's EDIDokument row under kind 8448.
            Assert.Equal("", api.UploadZbirneEvidencijeEF(ref h, 4002, TipDizanjaGreske.Silent, "2"));
            Assert.Contains("StornoPrimalac", Convert.ToString(Vrednost($"SELECT sadrzaj FROM EDI_Header WHERE header_id = {h}")));
            Assert.Equal("2", Vrednost("SELECT podatak FROM EDIDokument WHERE fk_id = 4002 AND fk_st_666 = 8448"));
            Assert.Equal("", api.Upload_EPP_EF(ref h, 4003, TipDizanjaGreske.Silent));
            Assert.Equal("EPP", Vrednost($"SELECT vrsta FROM EDI_Header WHERE header_id = {h}"));
            // The other document's local state is kept under kind 8919, not under the document's
            // own kind.
            Assert.Equal("", api.UploadEDokumentOstalo(ref h, 4004, TipDizanjaGreske.Silent, 7592));
            Assert.Equal("EDokument", Vrednost($"SELECT vrsta FROM EDI_Header WHERE header_id = {h}"));
            Assert.Equal("HubieExportedEDI", Status(4004, 8919));

            // A record that does not exist.
            Assert.Contains("ne postoji", api.Upload_EPP_EF(ref h, 4999, TipDizanjaGreske.Silent));
            // A missing record returns a message containing "ne postoji" in Silent mode and throws
            // Exception in ThrowException mode.
            Assert.Throws<Exception>(() => api.UploadZbirneEvidencijeEF(ref h, 4999, TipDizanjaGreske.ThrowException, null));
        }

        // ---------- E5 ----------

        [Fact]
        public void E5_StornoCancelDeleteAnnul()
        {
            // The original must be sent first. Storno works through the reversing document 5002,
            // which points at 5001 via fk_storniran.
            Poslat(5001);
            Dok(5002, storniran: 5001);
            // The storno number is stored on the original's service header. Both the original and
            // the reversing document end in HubieStorno locally.
            Assert.True(api.StornirajFakturuEF("ST-1", 5002, 6119, 7592));
            Assert.Equal("Storno", StatusNaServisu(5001));
            Assert.Equal("ST-1", Vrednost("SELECT storno_broj FROM EDI_Header WHERE fk_dokument = 5001"));
            Assert.Equal("HubieStorno", Status(5001));
            Assert.Equal("HubieStorno", Status(5002));
            string greska = "";
            // A second storno of the same pair returns false and puts the refusal in greska, with
            // no exception in Silent mode.
            Assert.False(api.StornirajFakturuEF("ST-1", Podaci(5002), ref greska, TipDizanjaGreske.Silent));
            Assert.Equal("Dokument je već storniran!", greska);

            // Kind 7066 is passed through every call. After the cancel the local state goes back
            // to ReadyEDI while the service header reads Cancelled.
            Poslat(5003, 7066);
            Assert.True(api.OtkaziFakturuEF(5003, 7066, 7592));
            Assert.Equal("Cancelled", StatusNaServisu(5003, 7066));
            Assert.Equal("ReadyEDI", Status(5003, 7066));

            Poslat(5004);
            // The delete overload takes the kind and an error ref. It returns true and the service
            // header becomes Deleted.
            Assert.True(api.ObrisiFakturuEF(5004, 6119, ref greska, TipDizanjaGreske.Silent));
            Assert.Equal("Deleted", StatusNaServisu(5004));

            Poslat(5005);
            Dok(5006, storniran: 5005);
            // Annul is called with the reversing document 5006 and acts on the header of the
            // original 5005.
            Assert.True(api.PonistiFakturuEF(5006, 6119, 7592));
            Assert.Equal("Annulled", StatusNaServisu(5005));
        }

        [Fact]
        public void E5_AfterARefreshStornoAndAnnulRunAgainThemselves()
        {
            // Each pair leaves an open HubieStorno communication on the reversing document (u_toku
            // set, never finished). The operations below must first resolve it and still carry out
            // their own call.
            foreach (long id in new long[] { 5101, 5103 })
            {
                Poslat(id);
                Dok(id + 1, storniran: id);
                string g = "";
                api.ZapocniKomunikaciju(id + 1, 6119, 6120, "HubieStorno", null, ref g, 7592);
            }
            string greska = "";
            // Returns true and the original's header ends in Storno, so the pending communication
            // does not block the storno.
            Assert.True(api.StornirajFakturuEF("ST-2", Podaci(5102), ref greska, TipDizanjaGreske.Silent));
            Assert.Equal("Storno", StatusNaServisu(5101));
            Assert.True(api.PonistiFakturuEF(Podaci(5104), ref greska, TipDizanjaGreske.Silent));
            Assert.Equal("Annulled", StatusNaServisu(5103));
        }

        [Fact]
        public void E5_RequestsBlockedCasesAndNotSentDocuments()
        {
            Poslat(5201);
            Dok(5202, storniran: 5201);
            // The request form only records an activity and returns its id (> 0). The service
            // header stays Sent until IzvrsiAktivnost runs it, which returns "" on success.
            long akt = api.StornirajFakturuEFZahtev("ST-3", 5202, 6119, 7592);
            Assert.True(akt > 0);
            Assert.Equal("Sent", StatusNaServisu(5201));
            Assert.Equal("", api.IzvrsiAktivnost(akt));
            Assert.Equal("Storno", StatusNaServisu(5201));

            // Not reversed (cancel refused, delete request runs), never sent, annul forbidden by configuration 9692.
            Poslat(5203);
            string greska = "";
            // After a refresh of an interrupted communication the caller's mode and error stay.
            api.ZapocniKomunikaciju(5203, 6119, 6120, "ReadyEDI", null, ref greska, 7592);
            PorukaDlg.Poruke.Clear();
            // 5203 has no reversing document, so cancel returns false with that error. In Silent
            // mode no dialog message is added.
            Assert.False(api.OtkaziFakturuEF(Podaci(5203), ref greska, TipDizanjaGreske.Silent));
            Assert.Equal("Dokument nije storniran.", greska);
            Assert.Empty(PorukaDlg.Poruke);
            // The delete request is still accepted for an unreversed document and, once run, marks
            // the header Deleted.
            long brisanje = api.ObrisiFakturuEFZahtev(5203, 6119, ref greska, TipDizanjaGreske.Silent);
            Assert.True(brisanje > 0);
            Assert.Equal("", api.IzvrsiAktivnost(brisanje));
            Assert.Equal("Deleted", StatusNaServisu(5203));
            Dok(5204); Dok(5205, storniran: 5204);
            // 5204 was never sent. Storno returns true but leaves a message in greska and marks
            // the original HubieNotForSending.
            Assert.True(api.StornirajFakturuEF("", Podaci(5205), ref greska, TipDizanjaGreske.Silent));
            Assert.Equal("Dokument je proglašen da nije za slanje", greska);
            Assert.Equal("HubieNotForSending", Status(5204));
            // A row for configuration 9692 with value 1 makes annul throw in ThrowException mode.
            // It is deleted in finally so later tests never see it.
            srv.Sql("INSERT INTO StaticneStavkeKonfiguracija (id, fk_StaticneStavke, parametar1, sifra_preduzeca) VALUES (7003, 9692, N'1', NULL)");
            try
            {
                Assert.Throws<Exception>(() => api.PonistiFakturuEF(Podaci(5202), ref greska, TipDizanjaGreske.ThrowException));
            }
            finally { srv.Sql("DELETE FROM StaticneStavkeKonfiguracija WHERE id = 7003"); }
        }

        // ---------- E6 ----------

        [Fact]
        public void E6_StatusRefreshInEachErrorMode()
        {
            long header = Poslat(6001);
            // The service status is changed directly. The refresh then maps Approved to
            // fk_stranistatus 4 and stores the passed version "2" on the header.
            srv.Sql($"UPDATE EDI_Header SET status = 'Approved' WHERE header_id = {header}");
            string greska = "";
            api.OsveziStatusFaktureEF(Podaci(6001), ref greska, TipDizanjaGreske.Silent, "2");
            Assert.Equal("", greska);
            Assert.Equal(4L, Broj("SELECT fk_stranistatus FROM EDIDokument WHERE fk_id = 6001"));
            Assert.Equal("2", Vrednost($"SELECT verzija FROM EDI_Header WHERE header_id = {header}"));
            // The MKD variant refreshes the same header. After the two refreshes so far,
            // broj_osvezavanja reads 2.
            api.OsveziStatusFaktureEFMKD(Podaci(6001), ref greska, TipDizanjaGreske.Silent);
            Assert.Equal(2L, Broj($"SELECT broj_osvezavanja FROM EDI_Header WHERE header_id = {header}"));

            // The request variant records a RefreshStatus activity and returns its id. A subscribe
            // request made afterwards gets a higher id.
            long akt = api.OsveziStatusFaktureEFZahtev(Podaci(6001));
            Assert.Equal("RefreshStatus", Vrednost($"SELECT tip FROM EDI_Aktivnost WHERE id = {akt}"));
            Assert.True(api.SubscribeEFZahtev(1) > akt);

            // Another connection does not know the document: 404 in each mode.
            var tudji = Podaci(6001);
            // The constructor seeds only connections 1 and 2, so with connection 9 the service
            // answers Not Found.
            tudji.fk_Konekcija = 9;
            foreach (TipDizanjaGreske mod in new[] { TipDizanjaGreske.HubieDialog, TipDizanjaGreske.Silent, TipDizanjaGreske.ThrowException })
            {
                PorukaDlg.Poruke.Clear();
                greska = "";
                api.OsveziStatusFaktureEF(tudji, ref greska, mod);
                Assert.StartsWith("Greška prilikom osvežavanja statusa: Not Found", greska);
                // Every mode fills greska the same way. Only HubieDialog adds a dialog message,
                // and even ThrowException returns normally here.
                Assert.Equal(mod == TipDizanjaGreske.HubieDialog ? 1 : 0, PorukaDlg.Poruke.Count);
                // On failure the request variant returns 0 instead of an activity id.
                Assert.Equal(0, api.OsveziStatusFaktureEFZahtev(tudji, ref greska, mod));
            }
            PorukaDlg.Poruke.Clear();
            // Subscribing for connection 0 fails and leaves exactly one message containing "Greška
            // prilikom pretplate".
            api.SubscribeEF(0, true);
            Assert.Contains("Greška prilikom pretplate", PorukaDlg.Poruke.Single());
        }

        // ---------- E7 ----------

        [Fact]
        public void E7_TrafficDataAndActivities()
        {
            // A valid range is stored as one TrafficData activity whose podatak is "from..to" in
            // yyyy-MM-dd. A reversed range comes back starting with Bad Request.
            Assert.Equal("", api.PosaljiEvidencijuSaobracaja(new DateTime(2026, 3, 1), new DateTime(2026, 3, 31)));
            Assert.Equal(1L, Broj("SELECT COUNT(*) FROM EDI_Aktivnost WHERE tip = 'TrafficData' AND podatak = '2026-03-01..2026-03-31'"));
            Assert.StartsWith("Bad Request", api.PosaljiEvidencijuSaobracaja(new DateTime(2026, 3, 31), new DateTime(2026, 3, 1)));
            // Month 3 passes. Month 13 returns a message and leaves an EDILog row whose
            // DodatniPodatak is "error".
            Assert.Equal("", api.PosaljiKontoluSaobracaja(3, 2026));
            Assert.Contains("Mesec ili godina", api.PosaljiKontoluSaobracaja(13, 2026));
            Assert.Equal("error", Vrednost("SELECT DodatniPodatak FROM EDILog WHERE Aktivnost LIKE 'Kontrolno slanje%mesec 13%' AND DodatniPodatak = 'error'"));

            // Two sent invoices, each with a reversing document, give one cancel request (a1) and
            // one delete request (a2) to run later.
            long h1 = Poslat(7001), h2 = Poslat(7002);
            Dok(7003, storniran: 7001);
            Dok(7004, storniran: 7002);
            long a1 = api.OtkaziFakturuEFZahtev(Podaci(7003));
            // A ref argument needs a variable, so the static Prazno is passed.
            long a2 = api.ObrisiFakturuEFZahtev(7004, 6119, ref Prazno, TipDizanjaGreske.Silent);
            long a3 = api.SubscribeEFZahtev(1);
            // The subscribe activity is marked finished by hand before the batch run, and "" means
            // it was accepted.
            Assert.Equal("", api.ForsiranoProglasenjeAktivnostiZavrsenim(new List<long> { a3 }));
            PorukaDlg.Poruke.Clear();
            // Runs all ready activities in one batch, which applies the cancel and delete to the
            // two headers and reports completion.
            api.IzvrsiSpremneAktivnosti();
            Assert.Contains("INFO: Sve spremne aktivnosti su izvršene.", PorukaDlg.Poruke);
            Assert.Equal("Cancelled", StatusNaServisu(7001));
            Assert.Equal("Deleted", StatusNaServisu(7002));
            // Running a1 again is refused with a message, because the batch already executed it.
            Assert.Contains("je već izvršena", api.IzvrsiAktivnost(a1));
            // An unknown activity id throws with ThrowException handling. With the default
            // handling it adds a message that names the id.
            Assert.Throws<Exception>(() => api.ForsiranoProglasenjeAktivnostiZavrsenim(new List<long> { 999999 }, EDIConnectHelper.ErrorHandling.ThrowException));
            api.ForsiranoProglasenjeAktivnostiZavrsenim(new List<long> { 999999 });
            Assert.Contains("999999", PorukaDlg.Poruke.Last());
        }

        /// <summary>
        /// Static so it can be passed by ref. It keeps whatever error text the last call wrote and
        /// is shared by every test that uses it.
        /// </summary>
        private static string Prazno = "";

        // ---------- E12 ----------

        [Fact]
        public void E12_CandidatesAndVatNotice()
        {
            // Two incoming invoices with headers 9001 and 9002. The first carries VAT 200 and the
            // second VAT 0.
            srv.Sql("INSERT INTO UlaznaFaktura (id, broj, datum, BrojEvidencije, DatumEvidencije, fk_pg, fk_partner, fk_header_IN, Porez) VALUES (12001, N'UF-1', '2026-02-10', 501, '2026-02-12', 1, 71, 9001, 200), (12002, N'UF-2', '2026-02-11', 502, '2026-02-12', 1, 71, 9002, 0)");
            // The candidate list is built from the rows of this table, one per fk_racun, in row
            // order.
            var kandidati = new DataTable("Kandidati");
            kandidati.Columns.Add("fk_racun", typeof(long));
            kandidati.Rows.Add(12001L);
            kandidati.Rows.Add(12002L);
            var lista = new EpH_RacuniKandidate_Obavestenja_LIK(kandidati);
            // Only 12001 is a candidate, and 12002 is given reason 1.
            Assert.Equal(new[] { true, false }, lista.Select(r => r.da_li_kandidat));
            Assert.Equal(1, lista[1].razlog);

            // Creating the notice returns "" on success, sets OBAVESTENJE_KREIRANO and fills
            // fk_Obavestenje. The service header is then found under that id with kind 8919.
            var ob = new EpH_Obavestenje_LIK { fk_Header_UlazneFakture = 9001, Porez = 200, Komentar = "PDV", Izvor = 1, Osnova = 1, TipIzvornogDokumenta = 1, fk_st_666 = 6121, fk_st_645 = 1, fk_id = 12001 };
            Assert.Equal("", ob.KreirajObavestenje());
            Assert.True(ob.OBAVESTENJE_KREIRANO);
            Assert.Equal("Obavestenje", Vrednost($"SELECT vrsta FROM EDI_Header WHERE fk_dokument = {ob.fk_Obavestenje} AND fk_st_666 = 8919"));

            // The list is rebuilt from the same table. Once a notice is sent, the invoice is no
            // longer a candidate and its notice shows the sent state.
            var posle = new EpH_RacuniKandidate_Obavestenja_LIK(kandidati);
            Assert.False(posle[0].da_li_kandidat);
            var poslato = posle[0].OBAVESTENJA.Single();
            Assert.True(poslato.OBAVESTENJE_POSLATO);
            Assert.Equal("HubieExportedEDI", poslato.StatusEDI);

            // A notice made but not sent: created, not sent.
            srv.Sql("INSERT INTO EDokumentOstalo (id, broj, fk_racun, fk_header_IN, Porez, Osnova) VALUES (12100, N'OB-X', 12002, 9002, 10, 2)");
            // The notice row is inserted directly with no header, so it reads as created but not
            // sent.
            var neposlato = new EpH_RacuniKandidate_Obavestenja_LIK(kandidati)[1].OBAVESTENJA.Single();
            Assert.True(neposlato.OBAVESTENJE_KREIRANO);
            Assert.False(neposlato.OBAVESTENJE_POSLATO);
            // Osnova 3 with no Porez set is refused with the "must be greater than zero" text.
            Assert.Contains("mora biti veći od nule", new EpH_Obavestenje_LIK { fk_Header_UlazneFakture = 9002, Osnova = 3, fk_id = 12002 }.KreirajObavestenje());
            // Sending a notice that has no id is an error, not an empty message.
            Assert.NotEqual("", new EpH_Obavestenje_LIK().PosaljiObavestenje());
        }

        // ---------- A11 ----------

        [Fact]
        public void A11_ProceduresInOneTransaction()
        {
            // One incoming invoice with header 9101 and VAT 50. Every notice below refers to it.
            srv.Sql("INSERT INTO UlaznaFaktura (id, broj, fk_partner, fk_header_IN, Porez) VALUES (11001, N'UF-11', 71, 9101, 50)");
            // Each call builds a new sp_KreirajObavestenje call from name/value pairs. Only osnova
            // and porez change, and porez 0 makes the procedure fail.
            Func<int, decimal, EpH_SqlProcedureCall> obavestenje = (osnova, porez) => new EpH_SqlProcedureCall("sp_KreirajObavestenje", new object[,]
            {
                {"@sifra_preduzeca", 1}, {"@jezik_id", 1}, {"@Kor_id", 1}, {"@fk_header_IN", 9101L}, {"@Porez", porez}, {"@Komentar", "A11"},
                {"@Izvor", 1}, {"@Osnova", osnova}, {"@TipIzvornogDokumenta", 1}, {"@fk_edokument", 0L}, {"@fk_St_666", 6121}, {"@fk_st_645", 1}, {"@fk_id", 11001L}
            }, true);
            // Counts the notices for invoice 11001 to see what each transaction left committed.
            Func<long> broj = () => Broj("SELECT COUNT(*) FROM EDokumentOstalo WHERE fk_racun = 11001");
            var tx = new EpH_SqlTransactionHelper();

            // An error in the second call undoes the first.
            Assert.False(tx.EpH_IzvrsiProcedurePodTransakcijom(new List<EpH_SqlProcedureCall> { obavestenje(1, 50), obavestenje(2, 0) }));
            // The helper keeps the error of the failed call, and the count shows the first call
            // was rolled back too.
            Assert.Contains("mora biti veći od nule", tx.EpH_ErrorMessage);
            Assert.Equal(0L, broj());

            // The first call's @fk_edokument becomes an output parameter. The OUTPAR_LIST entry
            // with the same name receives its value once the batch succeeds.
            var prvi = obavestenje(1, 50);
            prvi.XParameters.Single(p => p.ParameterName == "@fk_edokument").Direction = ParameterDirection.Output;
            prvi.OUTPAR_LIST = new List<EpH_OutputParameter> { new EpH_OutputParameter { PARAMETER_NAME = "@fk_edokument" } };
            // Both calls succeed and commit, giving two notices, and the first call's output id is
            // positive.
            Assert.True(tx.EpH_IzvrsiProcedurePodTransakcijom(new List<EpH_SqlProcedureCall> { prvi, obavestenje(2, 50) }));
            Assert.Equal(2L, broj());
            Assert.True(Convert.ToInt64(prvi.OUTPAR_LIST[0].OUTPUT_VALUE) > 0);

            // A non-zero return value (the notice exists) rolls back what came before.
            Assert.False(tx.EpH_IzvrsiProcedurePodTransakcijom(new List<EpH_SqlProcedureCall> { obavestenje(3, 50), obavestenje(1, 50) }));
            // The second call returns 1, so the message is text 4102 joined with " : 1". The count
            // stays 2, so the osnova 3 notice made before it is undone.
            Assert.Equal(Class1.EpH_GetTekstPoruke(4102) + " : 1", tx.EpH_ErrorMessage);
            Assert.Equal(2L, broj());
        }

        // ---------- head office ----------

        [Fact]
        public void HeadOfficeRoutingOfRequestsAndLog()
        {
            // Sets the head-office address for configuration 8966. The row is deleted in finally.
            srv.Sql("INSERT INTO StaticneStavkeKonfiguracija (id, fk_StaticneStavke, parametar1, sifra_preduzeca) VALUES (7004, 8966, N'" + srv.HttpUrl + "/hotoolbox', NULL)");
            try
            {
                // The toolbox client reads configuration 8966 when it is made, as when the host starts.
                typeof(HOToolboxHelper).GetField("_instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
                // With provider 9233 through head office, the document goes out as a request with
                // code 200 and no print is stored locally.
                Dok(8001);
                long? h = null;
                Assert.Equal("", api.SendEDI(ref h, 8001, 6119, 9233));
                Assert.Equal("Zahtev", Vrednost("SELECT vrsta FROM EDI_Header WHERE fk_dokument = 8001"));
                Assert.Equal(200L, Broj("SELECT Code FROM EDIDokument WHERE fk_id = 8001"));
                // Through head office no print is made here.
                Assert.Equal(0L, Broj("SELECT COUNT(*) FROM DokumentPrilog WHERE fk_dokument = 8001"));

                // The trailing true routes the log entry through head office, and exactly one
                // EDILog row is still found for it.
                api.Loguj(8001, 6119, 6120, "Preko HO", "opis", "info", null, "", null, true);
                Assert.Equal(1L, Broj("SELECT COUNT(*) FROM EDILog WHERE ID = 8001 AND Aktivnost = 'Preko HO'"));
                string g = "x";
                // Id 0 is refused through head office too, and g is overwritten from "x" with the
                // "Dokument nije zadat" error.
                api.ZapocniKomunikaciju(0, 6119, 6120, "HubieExportedEDI", null, ref g, 9233, "", true);
                Assert.Contains("Dokument nije zadat", g);
            }
            finally { srv.Sql("DELETE FROM StaticneStavkeKonfiguracija WHERE id = 7004"); }
        }
    }
}
