/*
 * Fills named placeholders in templates and returns the result as PDF bytes, by one of three
 * routes. A PDF template has literal or hex string operands of the form "@Name" swapped inside
 * each page's content stream. A .dotx template, or a .docx template loaded with its property
 * values from SQL Server for a contract id, is opened in Word through COM automation: matching
 * custom document properties are set, fields are updated and the document is exported as PDF. Work
 * is done on GUID-named copies in the temp folder, which are deleted afterwards. Most failures
 * come back as an ErrorMessage in a Response object rather than as an exception.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;

using System.Collections.Generic;
using System.Text;
using System.Reflection;
using PdfSharp.Pdf.IO;
using PdfSharp.Pdf.Content;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;
using PdfSharp.Pdf.Content.Objects;
using System.Windows.Forms;
using System.Linq;
using Albeno.Systems.Configurations;


namespace BibliotekaKlasa
{
    /// <summary>
    /// Static helper with no instance state; each public method starts and quits its own Word
    /// instance when it needs one, so calls do not share Word or files.
    /// </summary>
    public static class WordCustomPropertyHelper
    {
        /// <summary>
        /// Type codes for the Office custom property Add call; only the string code (4) is passed,
        /// in AddDocumentProperty.
        /// </summary>
        public enum MsoDocProperties
        {
            msoPropertyTypeNumber = 1,
            msoPropertyTypeBoolean = 2,
            msoPropertyTypeDate = 3,
            msoPropertyTypeString = 4,
            msoPropertyTypeFloat = 5
        }

        /// <summary>
        /// Result carriers: an empty or null ErrorMessage means success, and Podatak holds the main
        /// payload (PDF bytes or a DataSet).
        /// </summary>
        public class Response<T1>
        {
            public T1 ErrorMessage { get; set; }
        }
        public class Response<T1, T2> : Response<T1>
        {
            public T2 Podatak { get; set; }
        }
        public class Response<T1, T2, T3> : Response<T1, T2>
        {
            public T3 FileName { get; set; }
        }

        /// <summary>
        /// Derives from the two-argument form, not the three-argument one, so here FileName is the
        /// fourth type argument and WordTempFile the third.
        /// </summary>
        public class Response<T1, T2, T3, T4> : Response<T1, T2>
        {
            public T3 WordTempFile { get; set; }
            public T4 FileName { get; set; }
        }

        public static Response<string, byte[], string> GeneratePDFFromTemplate(string templateFilename, Dictionary<string, string> customPropertyDictionary, bool keepDestinationPdf)
        {
            Response<string, byte[], string> result = new Response<string, byte[], string>();

            // Extension checks are exact and case-sensitive, so "x.PDF" or "x.DOTX" falls through
            // to the not-a-template message.
            if (!string.IsNullOrEmpty(templateFilename) && System.IO.File.Exists(templateFilename))
            {
                if (Path.GetExtension(templateFilename) == ".pdf")
                {
                    object tempFilename = null;
                    string pdfFilename = null;
                    
                    try
                    {
                        tempFilename = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + ".pdf");
                        System.IO.File.Copy(templateFilename, tempFilename.ToString(), true);
                        // ORs Archive into whatever attributes the copy already has, leaving the
                        // others in place.
                        System.IO.File.SetAttributes(tempFilename.ToString(), File.GetAttributes(tempFilename.ToString()) | FileAttributes.Archive);
                        // The temp name already ends in .pdf, so ChangeExtension returns the same
                        // path: "...\{guid}.pdf" stays "...\{guid}.pdf", and Save overwrites the
                        // copy.
                        pdfFilename = Path.ChangeExtension(tempFilename.ToString(), "pdf");
                        PdfDocument document = PdfReader.Open(tempFilename.ToString(), PdfDocumentOpenMode.Modify);

                        foreach (PdfPage page in document.Pages)
                        {
                            ModifyPageContentStream(page, customPropertyDictionary);
                        }
                        document.Save(pdfFilename);

                        result.Podatak = File.ReadAllBytes(pdfFilename);
                        result.FileName = pdfFilename;
                        // With keepDestinationPdf the file at FileName stays on disk and the
                        // caller owns it; otherwise FileName points to a deleted file.
                        if(!keepDestinationPdf)
                        {
                            File.Delete(pdfFilename);
                        }
                        // The two paths are equal on this route, so this delete is skipped and a
                        // kept PDF is not removed.
                        if (!string.Equals(pdfFilename, tempFilename.ToString(), StringComparison.OrdinalIgnoreCase))
                        {
                            File.Delete(tempFilename.ToString());
                        }
                    }
                    catch (Exception ex)
                    {
                        result.ErrorMessage = ex.Message;
                        // File.Delete does not throw when the file does not exist, so this also
                        // runs cleanly when the copy was never made.
                        if (tempFilename != null) File.Delete(tempFilename.ToString());
                    }
                }
                else if (Path.GetExtension(templateFilename) == ".dotx")
                {
                    object tempFilename = null;
                    object pdfFilename = null;

                    try
                    {
                        // Created inside the outer try, so a failure to start Word becomes the
                        // ErrorMessage rather than an exception.
                        Microsoft.Office.Interop.Word.Application wordApp = new Microsoft.Office.Interop.Word.Application();
                        object missing = Missing.Value;
                        object readOnly = false;

                        try
                        {
                            tempFilename = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + ".dotx");
                            pdfFilename = Path.ChangeExtension(tempFilename.ToString(), "pdf");
                            System.IO.File.Copy(templateFilename, tempFilename.ToString(), true);
                            System.IO.File.SetAttributes(tempFilename.ToString(), File.GetAttributes(tempFilename.ToString()) | FileAttributes.Archive);
                            Microsoft.Office.Interop.Word.Document doc = wordApp.Documents.Open(ref tempFilename, ref missing, ref readOnly,
                                ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing,
                                ref missing, ref missing, ref missing, ref missing, ref missing, ref missing);

                            // SetDocumentProperty swallows its own errors, so a key with no
                            // matching custom property is skipped and the loop goes on.
                            foreach (string key in customPropertyDictionary.Keys)
                            {
                                string value = customPropertyDictionary[key];
                                try
                                {
                                    WordCustomPropertyHelper.SetDocumentProperty(doc, key, value);
                                }
                                catch (Exception ex)
                                {
                                }
                            }

                            // Property values reach the page only through fields that show them,
                            // so fields are refreshed before the export.
                            doc.Fields.Update();
                            doc.ExportAsFixedFormat(pdfFilename.ToString(), Microsoft.Office.Interop.Word.WdExportFormat.wdExportFormatPDF, false, Microsoft.Office.Interop.Word.WdExportOptimizeFor.wdExportOptimizeForPrint,
                                Microsoft.Office.Interop.Word.WdExportRange.wdExportAllDocument, 1, 1, Microsoft.Office.Interop.Word.WdExportItem.wdExportDocumentContent, false, true, Microsoft.Office.Interop.Word.WdExportCreateBookmarks.wdExportCreateNoBookmarks,
                                true, true, false, ref missing);
                            result.Podatak = File.ReadAllBytes(pdfFilename.ToString());
                            object saveChanges = Microsoft.Office.Interop.Word.WdSaveOptions.wdDoNotSaveChanges;
                            // Closing without saving leaves the temp copy unchanged; it is deleted
                            // below either way.
                            doc.Close(ref saveChanges, ref missing, ref missing);
                        }
                        catch (Exception ex)
                        {
                            result.ErrorMessage = ex.Message;
                        }
                        // Placed after the inner catch so Word is quit even when opening,
                        // exporting or reading failed.
                        wordApp.Quit(ref missing, ref missing, ref missing);
                    }
                    catch (Exception ex)
                    {
                        result.ErrorMessage = ex.Message;
                    }

                    try
                    {
                        // If Word could not be started, both names are still null; ToString then
                        // throws, the empty catch absorbs it and FileName stays unset. Otherwise
                        // FileName is the full temp path, set even after a failed export.
                        result.FileName = pdfFilename.ToString();
                        if (!keepDestinationPdf)
                        {
                            File.Delete(pdfFilename.ToString()); 
                        }
                        File.Delete(tempFilename.ToString());
                    }
                    catch
                    { }
                }
                else
                {
                    result.ErrorMessage = "Fajl nije word template(docx)";
                }
            }
            else
            {
                result.ErrorMessage = "Template ne postoji;";
            }
            return result;
        }

        static void ModifyPageContentStream(PdfPage page, Dictionary<string, string> replacements)
        {
            // Merges the page's content streams into one new content, not yet on the page, so each
            // placeholder is searched in a single text; the end puts it on the page in their place.
            PdfContent content = page.Contents.CreateSingleContent();

            // A page without content gives nothing to replace and is left as it is.
            if (content == null) return;

            if (content.Stream == null) return;

            // Get the content.
            Encoding encoding = Encoding.GetEncoding("iso-8859-1");
            // ISO-8859-1 maps each byte to exactly one char and back, so operators and binary data
            // in the unfiltered stream survive the round trip unchanged.
            string contentAsText = encoding.GetString(content.Stream.UnfilteredValue);

            foreach (string property in replacements.Keys)
            {
                string value = replacements[property];
                
                // A placeholder matches only when a whole string operand is exactly "@Name", in
                // literal "(@Name)" or hex "<...>" form. Text split across several operands or
                // array items is not found.
                // In the literal form a backslash or parenthesis of the value is escaped.
                contentAsText = contentAsText.Replace("(@" + property + ")", "(" + value.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)") + ")");
                // For example "@A" becomes "4041". Matching is case-sensitive, so a hex string
                // written with lower-case digits in the stream is not found.
                string propertyString = StringToHex("@" + property);
                string valueString = StringToHex(value);
                contentAsText = contentAsText.Replace("<" + propertyString + ">", "<" + valueString + ">");
            }

            // Characters in a value that Latin-1 cannot hold have no single byte and are written
            // as replacement characters.
            content.Stream.Value = (encoding.GetBytes(contentAsText));
            // Registering the content as an indirect object gives it the reference used next, so
            // this call must come first.
            page.Owner.Internals.AddObject(content);
            // The page's old stream list is swapped for the one merged stream, so the original
            // pieces are no longer drawn.
            page.Contents.Elements.Clear();
            page.Contents.Elements.Add(content.Reference);
        }

        /// <summary>
        /// Each char becomes its code in upper-case hex, at least two digits: 'A' gives "41", 'é'
        /// (0xE9) gives "E9", and a char above 0xFF such as 0x10C gives three digits, "10C".
        /// </summary>
        static string StringToHex(string text)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in text)
                sb.Append(((int)c).ToString("X2"));

            return sb.ToString();
        }


        /// <summary>
        /// Builds a PDF for one contract id: the stored procedure supplies a .docx template and a
        /// table of property names and values, Word sets the matching custom properties and
        /// exports, and both temp files are then deleted. FileName is only a suggested download
        /// name here, not a path.
        /// </summary>
        public static Response<string, byte[], string> GeneratePDFFromWordTemplate(long fk_ugovor)
        {
            Response<string, byte[], string> result = new Response<string, byte[], string>();
            Response<string, System.Data.DataSet, byte[], string> sqlResult = GetTemplateAndCustomProperties(fk_ugovor);

            if (string.IsNullOrEmpty(sqlResult.ErrorMessage) && sqlResult.WordTempFile != null)
            {
                // Validation runs only when the database returned a file name; the length test
                // comes first, so IsDocxFile never reads past a shorter array.
                if (!string.IsNullOrEmpty(sqlResult.FileName) && (Path.GetExtension(sqlResult.FileName) != ".docx" || sqlResult.WordTempFile.Length < 4 || !IsDocxFile(sqlResult.WordTempFile)))
                {
                    result.ErrorMessage = "Fajl nije word template(docx)";
                    return result;
                }

                // Runs outside any try: an empty result set list, a null PropertyName or two rows
                // with the same name throws out of this method instead of setting ErrorMessage.
                Dictionary<string,string> customPropertyDictionary =
                    sqlResult.Podatak.Tables[0].AsEnumerable().
                        Select(p => new { Name = p.Field<string>("PropertyName").ToString(),
                            Value = p.Field<string>("PropertyValue") })
                        .ToDictionary(k => k.Name, v => v.Value);
                        
                Microsoft.Office.Interop.Word.Application wordApp = new Microsoft.Office.Interop.Word.Application();
                object missing =  System.Reflection.Missing.Value;
                object readOnly = false;
                // A GUID name in the temp folder keeps concurrent exports apart, and the export
                // lands beside it: ...\{guid}.docx gives ...\{guid}.pdf. Both are deleted after Quit.
                object tempFilename = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString() + ".docx");
                object pdfFilename = System.IO.Path.ChangeExtension(tempFilename.ToString(), "pdf");
                // WriteAllBytes is inside the try, so a temp folder write failure is reported like
                // an export failure and Word is still quit.
                try
                {
                    System.IO.File.WriteAllBytes(tempFilename.ToString(), sqlResult.WordTempFile);
                    Microsoft.Office.Interop.Word.Document doc = wordApp.Documents.Open(ref tempFilename, ref missing, ref readOnly,
                        ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing,
                        ref missing, ref missing, ref missing, ref missing, ref missing, ref missing);

                    foreach (string key in customPropertyDictionary.Keys)
                    {
                        string value = customPropertyDictionary[key];
                        try
                        {
                            WordCustomPropertyHelper.SetDocumentProperty(doc, key, value);
                        }
                        catch (Exception ex)
                        {
                        }
                    }

                    doc.Fields.Update();
                    doc.ExportAsFixedFormat(pdfFilename.ToString(), Microsoft.Office.Interop.Word.WdExportFormat.wdExportFormatPDF, false, Microsoft.Office.Interop.Word.WdExportOptimizeFor.wdExportOptimizeForPrint, 
                        Microsoft.Office.Interop.Word.WdExportRange.wdExportAllDocument, 1, 1, Microsoft.Office.Interop.Word.WdExportItem.wdExportDocumentContent, false, true, Microsoft.Office.Interop.Word.WdExportCreateBookmarks.wdExportCreateNoBookmarks, 
                        true, true, false, ref missing);
                    result.Podatak = System.IO.File.ReadAllBytes(pdfFilename.ToString());
                    object saveChanges =  Microsoft.Office.Interop.Word.WdSaveOptions.wdDoNotSaveChanges;
                    doc.Close(ref saveChanges, ref  missing, ref missing);
                    // The name comes from the param_BrUgv value with slashes and backslashes
                    // replaced: "45/A" gives "Ugovor_45_A.pdf"; a missing or empty value gives
                    // "Ugovor_.pdf".
                    if (customPropertyDictionary.ContainsKey("param_BrUgv"))
                    {
                        if (!string.IsNullOrEmpty(customPropertyDictionary["param_BrUgv"]))
                        {
                            result.FileName = string.Format("Ugovor_{0}.pdf", customPropertyDictionary["param_BrUgv"].Replace("\\", "_").Replace("/", "_"));
                        }
                        else
                        {
                            result.FileName = "Ugovor_.pdf";
                        }
                    }
                    else
                    {
                        result.FileName = "Ugovor_.pdf";
                    }
                }
                catch (Exception ex)
                {
                    result.ErrorMessage = ex.Message;
                }
                // Quit runs after both success and failure; the deletes that follow ignore any
                // error, such as a PDF that was never written.
                wordApp.Quit(ref missing, ref missing, ref missing);
                try
                {
                    System.IO.File.Delete(pdfFilename.ToString());
                    System.IO.File.Delete(tempFilename.ToString());
                }
                catch
                { }
            }
            else
            {
                // No template and no error means the procedure found nothing; a database error is
                // passed on as it is.
                if (sqlResult.WordTempFile == null && string.IsNullOrEmpty(sqlResult.ErrorMessage))
                {
                    result.ErrorMessage = "Word template ne postoji;";
                }
                else if (!string.IsNullOrEmpty(sqlResult.ErrorMessage))
                {
                    result.ErrorMessage = sqlResult.ErrorMessage;
                }
            }
            return result;
        }

        /// <summary>
        /// Calls the stored procedure with the contract id and returns its first result sets in
        /// Podatak, the template bytes in WordTempFile and its name in FileName, or only an
        /// ErrorMessage when the call fails.
        /// </summary>
        private static Response<string, System.Data.DataSet, byte[], string> GetTemplateAndCustomProperties(long fk_ugovor)
        {
            using (SqlConnection conn = new SqlConnection(AppSettingsHelper.KonekcioniStringSaUserIDIPassword))
            {
                using (SqlCommand cmd = new SqlCommand("sp_GetUgovorPropertiesAndWordTemp_VFP", conn))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.Add(new SqlParameter("@fk_ugovor", fk_ugovor));
                    // Size -1 declares VARBINARY(MAX), so a template of any length fits the output
                    // parameter; NVARCHAR below uses the same size for MAX.
                    cmd.Parameters.Add(new SqlParameter("@WordTempFile", SqlDbType.VarBinary, -1));
                    cmd.Parameters["@WordTempFile"].Direction = ParameterDirection.Output;
                    cmd.Parameters.Add(new SqlParameter("@FileName", SqlDbType.NVarChar, -1));
                    cmd.Parameters["@FileName"].Direction = ParameterDirection.Output;
                    using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
                    {
                        DataSet dataSet = new DataSet();
                        try
                        {
                            // Fill opens the connection itself when it is closed and closes it
                            // again afterwards.
                            adapter.Fill(dataSet);
                            // Output parameters can only be read after the result sets are
                            // consumed, which Fill does. A NULL @WordTempFile arrives as DBNull and
                            // gives no template; a database error comes back as the error.
                            return new Response<string, DataSet,byte[],string> { Podatak = dataSet, WordTempFile = cmd.Parameters["@WordTempFile"].Value as byte[], FileName = cmd.Parameters["@FileName"].Value as string };
                        }
                        catch (Exception ex)
                        {
                            // Fill may leave the connection open after a failure, so it is closed
                            // here; the using block would dispose it anyway.
                            if (conn.State != ConnectionState.Closed)
                            {
                                conn.Close();
                            }
                            return new Response<string, DataSet, byte[], string> { ErrorMessage = ex.Message };
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Compares the first four bytes with a fixed four-byte signature and returns true only
        /// when all four match. The array must hold at least four bytes, or the indexing throws;
        /// the one caller checks that first.
        /// </summary>
        private static bool IsDocxFile(byte[] fileBytes)
        {
            byte[] docxSignature = new byte[] { 0x50, 0x4B, 0x03, 0x04 }; // signature for .docx file

            bool isDocxFile = true;
            for (int i = 0; i < docxSignature.Length; i++)
            {
                if (docxSignature[i] != fileBytes[i])
                {
                    isDocxFile = false;
                    break;
                }
            }

            return isDocxFile;
        }

        /// <summary>
        /// Adds a custom property through late binding, because CustomDocumentProperties is only
        /// reachable as a COM object. The arguments are name, LinkToContent false, string type and
        /// value; Office rejects a name that already exists.
        /// </summary>
        private static void AddDocumentProperty(Microsoft.Office.Interop.Word.Document oWordDoc, string propertyName, string propertyValue)
        {
            object oDocCustomProps = oWordDoc.CustomDocumentProperties;
            Type typeDocCustomProps = oDocCustomProps.GetType();
            object propertyType = MsoDocProperties.msoPropertyTypeString;
            object[] oParam = { propertyName, false, propertyType, propertyValue };
            typeDocCustomProps.InvokeMember("Add", BindingFlags.InvokeMethod, null, oDocCustomProps, oParam);
        }

        /// <summary>
        /// Reads the property's Value through late binding and returns it as a string; the type
        /// argument has no effect on the result. A name the document lacks makes Item throw, and
        /// this method does not catch it.
        /// </summary>
        private static object GetDocumentProperty(Microsoft.Office.Interop.Word.Document oWordDoc, string propertyName, MsoDocProperties type)
        {
            object propertyValue = null;
            object oDocCustomProps = oWordDoc.CustomDocumentProperties;
            Type typeDocCustomProps = oDocCustomProps.GetType();
            object oCustProp = typeDocCustomProps.InvokeMember("Item", BindingFlags.GetProperty, null, oDocCustomProps, new object[] { propertyName });
            Type typeCustProp = oCustProp.GetType();
            propertyValue = typeCustProp.InvokeMember("Value", BindingFlags.GetProperty, null, oCustProp, new object[] { }).ToString();
            return (propertyValue);
        }

        /// <summary>
        /// Changes only a property that already exists in the document; it never adds one. Every
        /// error, such as an unknown name, is swallowed, so callers cannot tell a skipped property
        /// from a set one.
        /// </summary>
        private static void SetDocumentProperty(Microsoft.Office.Interop.Word.Document oWordDoc, string propertyName, object value)
        {
            object oDocCustomProps = oWordDoc.CustomDocumentProperties;
            Type typeDocCustomProps = oDocCustomProps.GetType();
            try
            {
                object oCustProp = typeDocCustomProps.InvokeMember("Item", BindingFlags.GetProperty,
                                                                   null, oDocCustomProps, new object[] { propertyName });
                if (oCustProp != null)
                {
                    Type typeCustProp = oCustProp.GetType();
                    typeCustProp.InvokeMember("Value", BindingFlags.SetProperty, null, oCustProp, new object[] { value });

                    // Fields are refreshed after every single property, and the callers refresh
                    // them once more before exporting.
                    oWordDoc.Fields.Update();
                }
            }
            catch
            {
            }
        }
    }
}
