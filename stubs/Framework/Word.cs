// Stand-in of Microsoft Word driven through Office interop (Microsoft.Office.Interop.Word): opens a
// .dotx/.docx package (ZIP + XML), gives its custom document properties (docProps/custom.xml) as
// plain .NET objects that late binding reaches (InvokeMember "Item", "Value", "Add"), updates
// DOCPROPERTY fields (simple and complex) with the property values and exports the document's text
// as a plain PDF (PDFsharp, standard Helvetica font). The document is never saved back.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using PdfSharp.Pdf;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// Mimics the Word interop calls used to open a template, fill DOCPROPERTY fields from custom
    /// properties and export a PDF. Documents.Open builds a Document from the package, Fields reads
    /// the property list through that Document, and ExportAsFixedFormat writes the text. Each enum
    /// has only the one member passed.
    /// </summary>
    public enum WdExportFormat { wdExportFormatPDF = 17 }
    public enum WdExportOptimizeFor { wdExportOptimizeForPrint = 0 }
    public enum WdExportRange { wdExportAllDocument = 0 }
    public enum WdExportItem { wdExportDocumentContent = 0 }
    public enum WdExportCreateBookmarks { wdExportCreateNoBookmarks = 0 }
    public enum WdSaveOptions { wdDoNotSaveChanges = 0 }

    public class Application
    {
        public Documents Documents { get; } = new Documents();

        /// <summary>
        /// Does nothing and ignores its arguments, whereas Word's Quit closes the application.
        /// </summary>
        public void Quit(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument) { }
    }

    public class Documents
    {
        public Document Open(ref object FileName, ref object ConfirmConversions, ref object ReadOnly, ref object AddToRecentFiles,
            ref object PasswordDocument, ref object PasswordTemplate, ref object Revert, ref object WritePasswordDocument,
            ref object WritePasswordTemplate, ref object Format, ref object Encoding, ref object Visible, ref object OpenAndRepair,
            ref object DocumentDirection, ref object NoEncodingDialog, ref object XMLTransform)
        {
            // Ignores every argument except FileName, so read-only, password and visibility
            // options have no effect, unlike in Word.
            return new Document(FileName.ToString());
        }
    }

    public class Document
    {
        internal static readonly XNamespace W = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
        static readonly XNamespace Cp = "http://schemas.openxmlformats.org/officeDocument/2006/custom-properties";

        internal readonly XDocument Telo;
        readonly DocumentProperties svojstva = new DocumentProperties();

        internal Document(string putanja)
        {
            using (ZipArchive zip = ZipFile.OpenRead(putanja))
            {
                Telo = Procitaj(zip, "word/document.xml") ?? throw new InvalidDataException("Not a Word document: " + putanja);
                XDocument custom = Procitaj(zip, "docProps/custom.xml");
                if (custom != null)
                    foreach (XElement p in custom.Root.Elements(Cp + "property"))
                        svojstva.Add((string)p.Attribute("name"), false, null, p.Elements().FirstOrDefault()?.Value);
            }
            Fields = new Fields(this);
        }

        static XDocument Procitaj(ZipArchive zip, string ime)
        {
            ZipArchiveEntry e = zip.GetEntry(ime);
            if (e == null) return null;
            using (Stream s = e.Open()) return XDocument.Load(s);
        }

        /// <summary>Reached by late binding: Item[name] (throws for an unknown name) and Add(...).</summary>
        public object CustomDocumentProperties { get { return svojstva; } }

        public Fields Fields { get; }

        internal string Svojstvo(string ime)
        {
            DocumentProperty p = svojstva.Nadji(ime);
            return p == null ? null : Convert.ToString(p.Value);
        }

        /// <summary>Writes the document's paragraphs as lines of a PDF.</summary>
        public void ExportAsFixedFormat(string OutputFileName, WdExportFormat ExportFormat, bool OpenAfterExport, WdExportOptimizeFor OptimizeFor,
            WdExportRange Range, int From, int To, WdExportItem Item, bool IncludeDocProps, bool KeepIRM, WdExportCreateBookmarks CreateBookmarks,
            bool DocStructureTags, bool BitmapMissingFonts, bool UseISO19005_1, ref object FixedFormatExtClassPtr)
        {
            // Ignores the format, range, item and all options and writes only each paragraph's
            // text as one line. Word renders the document's full layout.
            List<string> redovi = Telo.Descendants(W + "p").Select(p => string.Concat(p.Descendants().Select(e =>
                e.Name == W + "t" ? e.Value : e.Name == W + "tab" ? "\t" : ""))).ToList();
            Encoding ansi = Encoding.GetEncoding(1252);
            using (PdfDocument pdf = new PdfDocument())
            {
                PdfDictionary font = new PdfDictionary(pdf);
                font.Elements.SetName("/Type", "/Font");
                font.Elements.SetName("/Subtype", "/Type1");
                font.Elements.SetName("/BaseFont", "/Helvetica");
                font.Elements.SetName("/Encoding", "/WinAnsiEncoding");
                pdf.Internals.AddObject(font);
                for (int i = 0; i == 0 || i < redovi.Count; i += 50)
                {
                    PdfPage strana = pdf.AddPage();
                    PdfDictionary fontovi = new PdfDictionary(pdf);
                    fontovi.Elements.SetReference("/F1", font);
                    strana.Resources.Elements["/Font"] = fontovi;
                    StringBuilder sb = new StringBuilder("BT /F1 11 Tf 14 TL 50 790 Td\n");
                    foreach (string red in redovi.Skip(i).Take(50))
                        sb.Append('(').Append(red.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")).Append(") Tj T*\n");
                    strana.Contents.AppendContent().CreateStream(ansi.GetBytes(sb.Append("ET\n").ToString()));
                }
                pdf.Save(OutputFileName);
            }
        }

        /// <summary>
        /// Does nothing; in Word, Close closes the document and removes it from Documents.
        /// </summary>
        public void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument) { }
    }

    /// <summary>Custom document properties; Item is the indexer that InvokeMember("Item") reaches.</summary>
    public class DocumentProperties
    {
        readonly List<DocumentProperty> lista = new List<DocumentProperty>();

        public DocumentProperty this[string Name]
        {
            get { return Nadji(Name) ?? throw new ArgumentException("Unknown document property " + Name); }
        }

        public DocumentProperty Add(string Name, bool LinkToContent, object Type, object Value)
        {
            DocumentProperty p = new DocumentProperty { Name = Name, Value = Value };
            lista.Add(p);
            return p;
        }

        internal DocumentProperty Nadji(string ime)
        {
            return lista.FirstOrDefault(p => string.Equals(p.Name, ime, StringComparison.OrdinalIgnoreCase));
        }
    }

    public class DocumentProperty
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }

    public class Fields
    {
        static readonly Regex DocProperty = new Regex(@"^\s*DOCPROPERTY\s+""?([^""\s\\]+)", RegexOptions.IgnoreCase);
        readonly Document doc;

        internal Fields(Document doc) { this.doc = doc; }

        /// <summary>Puts the property values into the results of the DOCPROPERTY fields.</summary>
        public int Update()
        {
            XNamespace w = Document.W;
            foreach (XElement f in doc.Telo.Descendants(w + "fldSimple").ToList())
                Upisi(f.Descendants(w + "t"), (string)f.Attribute(w + "instr"));
            // Complex fields: begin, instruction text, separate, result runs, end.
            string instr = null;
            List<XElement> rezultat = null;
            foreach (XElement e in doc.Telo.Descendants().Where(e => e.Name == w + "fldChar" || e.Name == w + "instrText" || e.Name == w + "t").ToList())
            {
                string vrsta = (string)e.Attribute(w + "fldCharType");
                if (vrsta == "begin") { instr = ""; rezultat = null; }
                else if (vrsta == "separate") rezultat = new List<XElement>();
                else if (vrsta == "end") { if (rezultat != null) Upisi(rezultat, instr); instr = null; rezultat = null; }
                else if (e.Name == w + "instrText" && instr != null) instr += e.Value;
                else if (e.Name == w + "t") rezultat?.Add(e);
            }
            // Always returns 0, whereas Word returns the index of the first field that failed to
            // update and returns 0 only when none failed.
            return 0;
        }

        void Upisi(IEnumerable<XElement> tekstovi, string instr)
        {
            Match m = DocProperty.Match(instr ?? "");
            string vrednost = m.Success ? doc.Svojstvo(m.Groups[1].Value) : null;
            if (vrednost == null) return;
            List<XElement> t = tekstovi.ToList();
            for (int i = 0; i < t.Count; i++) t[i].Value = i == 0 ? vrednost : "";
        }
    }
}
