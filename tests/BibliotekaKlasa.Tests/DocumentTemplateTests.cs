/*
 * Tests WordCustomPropertyHelper's PDF generation from three sources. A PDF template gets its
 * @Name placeholders replaced, a Word .dotx gets its DOCPROPERTY fields filled from custom
 * properties, and a contract's Word template and property rows are read from the database. The
 * helpers build minimal Word packages as in-memory zip archives and write them to temporary files.
 * The output is checked by extracting raw text from the PDF page content streams with PdfSharp.
 * PDF templates are themselves made by running a Word template through the same helper, so the PDF
 * tests rely on the Word path.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Albeno.Systems.Configurations;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Xunit;

namespace BibliotekaKlasa.Tests
{
    [Collection("Servers")]
    public class DocumentTemplateTests
    {
        private readonly ServersFixture srv;
        public DocumentTemplateTests(ServersFixture srv) { this.srv = srv; }

        /// <summary>
        /// Namespace URI of the WordprocessingML main part, bound to the w prefix.
        /// </summary>
        private const string W = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";

        /// <summary>A Word template: custom properties (all "-") and paragraphs (inner XML of w:p).</summary>
        private static byte[] WordSablon(string[] svojstva, params string[] paragrafi)
        {
            using (var ms = new MemoryStream())
            {
                // The archive must be disposed before ms.ToArray so its central directory is
                // written; hence this inner using closes first.
                using (var zip = new ZipArchive(ms, ZipArchiveMode.Create))
                {
                    Action<string, string> upisi = (ime, xml) =>
                    {
                        using (var w = new StreamWriter(zip.CreateEntry(ime).Open())) w.Write(xml);
                    };
                    // Each paragraph string is wrapped in its own w:p inside the body.
                    upisi("word/document.xml", "<w:document xmlns:w=\"" + W + "\"><w:body>" + string.Concat(paragrafi.Select(p => "<w:p>" + p + "</w:p>")) + "</w:body></w:document>");
                    // Every named property gets the value "-" and a pid counting from 2, so the
                    // fields show a placeholder until they are filled.
                    upisi("docProps/custom.xml", "<Properties xmlns=\"http://schemas.openxmlformats.org/officeDocument/2006/custom-properties\" "
                        + "xmlns:vt=\"http://schemas.openxmlformats.org/officeDocument/2006/docPropsVTypes\">"
                        + string.Concat(svojstva.Select((s, i) => "<property fmtid=\"{D5CDD505-2E9C-101B-9397-08002B2CF9AE}\" pid=\"" + (i + 2) + "\" name=\"" + s + "\"><vt:lpwstr>-</vt:lpwstr></property>"))
                        + "</Properties>");
                }
                return ms.ToArray();
            }
        }

        /// <summary>
        /// The text is inserted as is, so callers pass strings without XML markup characters.
        /// </summary>
        private static string Tekst(string t) { return "<w:r><w:t>" + t + "</w:t></w:r>"; }
        /// <summary>
        /// A simple field: the DOCPROPERTY instruction sits in w:instr, and its current result is
        /// one "-" run.
        /// </summary>
        private static string PoljeJednostavno(string svojstvo) { return "<w:fldSimple w:instr=\" DOCPROPERTY " + svojstvo + " \\* MERGEFORMAT \">" + Tekst("-") + "</w:fldSimple>"; }
        private static string PoljeSlozeno(string svojstvo)
        {
            // A complex field: begin, the quoted property name in instrText, separate, an old
            // result made of two runs, end; filling it must replace the whole multi-run result
            // with one value.
            return "<w:r><w:fldChar w:fldCharType=\"begin\"/></w:r><w:r><w:instrText xml:space=\"preserve\"> DOCPROPERTY \"" + svojstvo + "\" </w:instrText></w:r>"
                + "<w:r><w:fldChar w:fldCharType=\"separate\"/></w:r>" + Tekst("-") + Tekst("-") + "<w:r><w:fldChar w:fldCharType=\"end\"/></w:r>";
        }

        private static string Fajl(string ekstenzija, byte[] sadrzaj)
        {
            // A Guid name gives each call its own file; these temporary files are left in place.
            string putanja = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ekstenzija);
            File.WriteAllBytes(putanja, sadrzaj);
            return putanja;
        }

        /// <summary>The text of the PDF's page content streams.</summary>
        private static string PdfTekst(byte[] pdf)
        {
            // Import mode is enough for reading; ISO-8859-1 maps each byte to one char, so the
            // text stays in PDF literal-string form "(…)" with a parenthesis inside a value
            // escaped as \(.
            using (PdfDocument d = PdfReader.Open(new MemoryStream(pdf), PdfDocumentOpenMode.Import))
                return string.Concat(d.Pages.Cast<PdfPage>().Select(p => Encoding.GetEncoding("iso-8859-1").GetString(p.Contents.CreateSingleContent().Stream.UnfilteredValue)));
        }

        /// <summary>A PDF template with one line per text, made from a Word template.</summary>
        private static string PdfSablon(params string[] redovi)
        {
            // No properties and no values, so the Word lines simply become PDF text lines; false
            // means no output file is kept, and only the bytes are used.
            return Fajl(".pdf", WordCustomPropertyHelper.GeneratePDFFromTemplate(Fajl(".dotx", WordSablon(new string[0], redovi.Select(Tekst).ToArray())),
                new Dictionary<string, string>(), false).Podatak);
        }

        [Fact]
        public void P1_PdfTemplatePlaceholdersAreReplaced()
        {
            string sablon = PdfSablon("Kupac:", "@Kupac", "@Iznos");
            // With true, the PDF is also written to r.FileName, whose bytes equal Podatak; the
            // test deletes it afterwards.
            var r = WordCustomPropertyHelper.GeneratePDFFromTemplate(sablon, new Dictionary<string, string> { { "Kupac", "Pera (Peric" }, { "Iznos", "1.250,00" } }, true);
            Assert.Null(r.ErrorMessage);
            Assert.Equal(r.Podatak, File.ReadAllBytes(r.FileName));
            string t = PdfTekst(r.Podatak);
            Assert.Contains("(Kupac:)", t);
            // The "(" inside the replacement value shows up escaped in the content stream.
            Assert.Contains("(Pera \\(Peric)", t);
            Assert.Contains("(1.250,00)", t);
            Assert.DoesNotContain("@", t);
            File.Delete(r.FileName);
        }

        [Fact]
        public void P2_WordTemplateAndContractTemplateFromTheDatabaseGivePdf()
        {
            string dotx = Fajl(".dotx", WordSablon(new[] { "Kupac", "BrUgv" }, Tekst("Ugovor sa kupcem:"), PoljeJednostavno("Kupac"), PoljeSlozeno("BrUgv")));
            // The key "Nema" has no matching property and is ignored without an error.
            var r = WordCustomPropertyHelper.GeneratePDFFromTemplate(dotx, new Dictionary<string, string> { { "Kupac", "Pera Peric" }, { "BrUgv", "7/2026" }, { "Nema", "x" } }, false);
            Assert.Null(r.ErrorMessage);
            // With false, no file exists at the returned name.
            Assert.False(File.Exists(r.FileName));
            string t = PdfTekst(r.Podatak);
            Assert.Contains("(Ugovor sa kupcem:)", t);
            Assert.Contains("(Pera Peric)", t);
            Assert.Contains("(7/2026)", t);

            using (var cn = new SqlConnection(AppSettingsHelper.KonekcioniStringSaUserIDIPassword))
            using (var cmd = new SqlCommand("INSERT INTO UgovorWordTemplate (fk_ugovor, WordTempFile, FileName) VALUES (300, @sablon, N'Ugovor.docx')", cn))
            {
                // Size -1 makes the parameter varbinary(max), so the whole package is stored.
                cmd.Parameters.Add("@sablon", SqlDbType.VarBinary, -1).Value = WordSablon(new[] { "param_BrUgv", "param_Kupac" }, PoljeSlozeno("param_BrUgv"), PoljeJednostavno("param_Kupac"));
                cn.Open();
                cmd.ExecuteNonQuery();
            }
            srv.Sql("INSERT INTO UgovorProperty (fk_ugovor, PropertyName, PropertyValue) VALUES (300, N'param_BrUgv', N'12/2026'), (300, N'param_Kupac', N'Mika Mikic')");
            // Loads contract 300's template and property rows; the file name is built from the
            // param_BrUgv value with its slash turned into an underscore.
            r = WordCustomPropertyHelper.GeneratePDFFromWordTemplate(300);
            Assert.Null(r.ErrorMessage);
            Assert.Equal("Ugovor_12_2026.pdf", r.FileName);
            t = PdfTekst(r.Podatak);
            Assert.Contains("(12/2026)", t);
            Assert.Contains("(Mika Mikic)", t);
            // A contract without a template row returns error text instead of throwing.
            Assert.Equal("Word template ne postoji;", WordCustomPropertyHelper.GeneratePDFFromWordTemplate(301).ErrorMessage);
        }

        [Fact]
        public void TemplateWithoutAPlaceholderOrMissing()
        {
            string sablon = PdfSablon("@Kupac");
            // A placeholder with no matching key stays as written, and a key with no placeholder
            // adds nothing.
            var r = WordCustomPropertyHelper.GeneratePDFFromTemplate(sablon, new Dictionary<string, string> { { "Iznos", "100" } }, false);
            Assert.Null(r.ErrorMessage);
            Assert.Contains("(@Kupac)", PdfTekst(r.Podatak));
            Assert.DoesNotContain("(100)", PdfTekst(r.Podatak));
            // A missing file and a one-byte .docx file are refused with two different messages.
            Assert.Equal("Template ne postoji;", WordCustomPropertyHelper.GeneratePDFFromTemplate(sablon + ".nema", new Dictionary<string, string>(), false).ErrorMessage);
            Assert.Equal("Fajl nije word template(docx)", WordCustomPropertyHelper.GeneratePDFFromTemplate(Fajl(".docx", new byte[1]), new Dictionary<string, string>(), false).ErrorMessage);
        }
    }
}
