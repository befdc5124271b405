// Stand-in of the host's print module (StampeDokumenata): print parameters of a document, the
// text-lookup delegates it is given, and the Crystal print step of an EDI upload
// (EDIRazneMetode.DopuniCrystalStampu). Instead of Crystal Reports it draws a one-page PDF with
// PDFsharp from the print parameters, keeps it in ParametriZaStampu (PdfPrilog, Fk_Guid) and saves
// it as the document's attachment in the database (table DokumentPrilog), where the procedure that
// forms the EDI data reads its attachments. StampeDokumenata.Opste.EDIRazneMetode names the same class.
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace StampeDokumenata
{
    /// <summary>Parameters of one print: company, document, language, user, report model.</summary>
    public class ParametriZaStampu
    {
        public int SifraPreduzeca { get; set; }
        public string NazivPreduzeca { get; set; } = "";
        public string AdresaPreduzeca { get; set; } = "";
        public string MestoPreduzeca { get; set; } = "";
        public string PIBPreduzeca { get; set; } = "";
        public int JezikID { get; set; }
        public int Kor_id { get; set; }
        public string UserName { get; set; } = "";
        public long Fk_Dokument { get; set; }
        public string DatumDokumenta { get; set; } = "";
        public int PoslovnaGodina { get; set; }
        public int Fk_poslovnaGodina { get; set; }
        public int xZemlja { get; set; }
        public string mFk_st_217 { get; set; } = "";
        public string NaslovRpt { get; set; } = "";
        public int idModelaStampe { get; set; }
        public int idPrvogNosioca { get; set; }
        public int Sort { get; set; }
        public bool xJeFaktura { get; set; }
        public bool BaciGresku { get; set; }
        public bool DaliSviBarkodovi { get; set; }
        public bool GledamBazuZaModele { get; set; }
        /// <summary>Connection string of the database; empty = the host's default.</summary>
        public string connectionString { get; set; } = "";
        /// <summary>GUID of the print (attachment) produced for the document.</summary>
        public Guid? Fk_Guid { get; set; }
        /// <summary>The PDF produced by the print.</summary>
        public byte[] PdfPrilog { get; set; }
    }

    public class EDIRazneMetode
    {
        protected EDIRazneMetode() { }

        /// <summary>
        /// Prints the document to PDF for an EDI upload and saves it as the document's attachment.
        /// Returns "" on success, otherwise the reason. xPrikazi (show the print) is never honoured:
        /// nothing waits for a person.
        /// </summary>
        public static string DopuniCrystalStampu(ref ParametriZaStampu param, int fk_st_666, int fk_st_706, bool xPrikazi, Opste.GetLexema getLex, Opste.GetPoruka getPor)
        {
            if (param == null || param.Fk_Dokument <= 0)
                return "Nije zadat dokument za štampu.";
            string cs = string.IsNullOrEmpty(param.connectionString) ? Albeno.Systems.Configurations.AppSettingsHelper.KonekcioniStringSaUserIDIPassword : param.connectionString;
            try
            {
                using (SqlConnection cn = new SqlConnection(cs))
                {
                    cn.Open();
                    string broj = null;
                    using (SqlCommand cmd = new SqlCommand("SELECT broj FROM Dokument WHERE id = @id AND fk_st_666 = @fk_st_666", cn))
                    {
                        cmd.Parameters.Add("@id", SqlDbType.BigInt).Value = param.Fk_Dokument;
                        cmd.Parameters.Add("@fk_st_666", SqlDbType.Int).Value = fk_st_666;
                        object o = cmd.ExecuteScalar();
                        if (o == null)
                            return "Dokument " + param.Fk_Dokument + " (" + fk_st_666 + ") ne postoji.";
                        broj = Convert.ToString(o);
                    }
                    string lexBroj = getLex != null ? getLex(151, param.JezikID) : "Broj";
                    byte[] pdf = NacrtajPdf(param, fk_st_666, string.IsNullOrEmpty(lexBroj) ? "Broj" : lexBroj, broj);
                    Guid guid = Guid.NewGuid();
                    using (SqlCommand cmd = new SqlCommand("INSERT INTO DokumentPrilog (guid, fk_dokument, fk_st_666, naziv, mime, sadrzaj) VALUES (@guid, @fk_dokument, @fk_st_666, @naziv, @mime, @sadrzaj)", cn))
                    {
                        cmd.Parameters.Add("@guid", SqlDbType.UniqueIdentifier).Value = guid;
                        cmd.Parameters.Add("@fk_dokument", SqlDbType.BigInt).Value = param.Fk_Dokument;
                        cmd.Parameters.Add("@fk_st_666", SqlDbType.Int).Value = fk_st_666;
                        cmd.Parameters.Add("@naziv", SqlDbType.NVarChar).Value = "Dokument_" + broj + ".pdf";
                        cmd.Parameters.Add("@mime", SqlDbType.NVarChar).Value = "application/pdf";
                        cmd.Parameters.Add("@sadrzaj", SqlDbType.NVarChar).Value = Convert.ToBase64String(pdf);
                        cmd.ExecuteNonQuery();
                    }
                    param.PdfPrilog = pdf;
                    param.Fk_Guid = guid;
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            return "";
        }

        private static byte[] NacrtajPdf(ParametriZaStampu param, int fk_st_666, string lexBroj, string broj)
        {
            if (GlobalFontSettings.FontResolver == null && GlobalFontSettings.FallbackFontResolver == null)
                try { GlobalFontSettings.FallbackFontResolver = new SistemskiFontovi(); } catch (InvalidOperationException) { }
            PdfDocument doc = new PdfDocument();
            doc.Info.Title = (param.NaslovRpt ?? "") + " " + broj;
            PdfPage strana = doc.AddPage();
            using (XGraphics g = XGraphics.FromPdfPage(strana))
            {
                XFont naslov = new XFont("DejaVu Sans", 14, XFontStyleEx.Bold);
                XFont tekst = new XFont("DejaVu Sans", 10, XFontStyleEx.Regular);
                double y = 50;
                g.DrawString(param.NazivPreduzeca ?? "", naslov, XBrushes.Black, 40, y);
                foreach (string red in new[] { param.AdresaPreduzeca + " " + param.MestoPreduzeca, "PIB " + param.PIBPreduzeca, "",
                    (string.IsNullOrEmpty(param.NaslovRpt) ? "Dokument " + fk_st_666 : param.NaslovRpt) + " - " + lexBroj + ": " + broj,
                    param.DatumDokumenta, param.UserName })
                {
                    y += 18;
                    g.DrawString(red ?? "", tekst, XBrushes.Black, 40, y);
                }
                g.DrawRectangle(XPens.Black, 30, 25, strana.Width.Point - 60, y);
            }
            using (MemoryStream ms = new MemoryStream())
            {
                doc.Save(ms, false);
                return ms.ToArray();
            }
        }

        /// <summary>Fonts of the machine (any TrueType file under /usr/share/fonts or Windows\Fonts).</summary>
        private class SistemskiFontovi : IFontResolver
        {
            private static string Nadji(bool bold)
            {
                foreach (string dir in new[] { "/usr/share/fonts", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Fonts") })
                {
                    if (!Directory.Exists(dir))
                        continue;
                    string[] f = Directory.GetFiles(dir, bold ? "DejaVuSans-Bold.ttf" : "DejaVuSans.ttf", SearchOption.AllDirectories);
                    if (f.Length == 0) f = Directory.GetFiles(dir, bold ? "arialbd.ttf" : "arial.ttf", SearchOption.AllDirectories);
                    if (f.Length == 0) f = Directory.GetFiles(dir, "*.ttf", SearchOption.AllDirectories);
                    if (f.Length > 0) return f[0];
                }
                return null;
            }

            public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
            {
                return new FontResolverInfo(bold ? "bold" : "regular");
            }

            public byte[] GetFont(string faceName)
            {
                string f = Nadji(faceName == "bold");
                return f == null ? null : File.ReadAllBytes(f);
            }
        }
    }
}

namespace StampeDokumenata.Opste
{
    public delegate string GetLexema(int LexemaId, int JezikId);

    public delegate string GetPoruka(int PorukaId, int JezikId);

    public class EDIRazneMetode : StampeDokumenata.EDIRazneMetode
    {
        protected EDIRazneMetode() { }
    }
}
