/*
 * Checks how EpH_FileZaImportCollector finds import files, both by scanning a root folder and by
 * resolving an inventory list it is given. The constructor builds a throwaway temp tree for each
 * test, and Dispose deletes it. The tree holds a main file in the root and two subfolders: "A" has
 * a file and "b" has none, so each query can hit a found file and a missing one. Errors are
 * compared with the texts from Class1.EpH_GetTekstPoruke rather than with literal strings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace BibliotekaKlasa.Tests
{
    public class ImportFilesTests : IDisposable
    {
        /// <summary>
        /// A fresh GUID for each test instance keeps parallel runs or leftover folders from sharing
        /// a directory.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "import_" + Guid.NewGuid().ToString("N"));

        public ImportFilesTests()
        {
            Directory.CreateDirectory(Path.Combine(root, "b"));
            Directory.CreateDirectory(Path.Combine(root, "A"));
            File.WriteAllText(Path.Combine(root, "glavni.xlsx"), "");
            // The tests ask for "pt.xlsx", so only the base name matches this ".xls" file.
            File.WriteAllText(Path.Combine(root, "A", "pt.xls"), "");
        }

        /// <summary>
        /// The recursive delete removes the whole tree, including the empty files.
        /// </summary>
        public void Dispose() { Directory.Delete(root, true); }

        [Fact]
        public void FindsMainAndSubfolderFilesOnDisk()
        {
            var c = new EpH_FileZaImportCollector(root, "glavni", "pt.xlsx");
            Assert.True(c.IsValid);

            var glavni = c.VratiFajloveZaImport(EpH_ImportFajlIzvor.RootFolderFile, null);
            Assert.Equal("glavni.xlsx", Assert.Single(glavni).NazivFajla);
            Assert.True(glavni[0].GlavniFajl);

            var svi = c.VratiFajloveZaImport(EpH_ImportFajlIzvor.ChildFolderFile, null);
            // Both subfolders are listed even when the file is missing, with "A" expected before
            // "b".
            Assert.Equal(new[] { "A", "b" }, svi.ConvertAll(x => x.OznakaIzvora));
            Assert.True(svi[0].Postoji);
            Assert.Equal(Path.Combine(root, "A", "pt.xls"), svi[0].PutanjaFajla);
            // The entry for "b" is kept but flagged missing, and its path falls back to the
            // requested name "pt.xlsx".
            Assert.False(svi[1].Postoji);
            Assert.Equal(Path.Combine(root, "b", "pt.xlsx"), svi[1].PutanjaFajla);

            var konkretan = c.VratiFajloveZaImport(EpH_ImportFajlIzvor.ConcreteChildFolderFile, "b");
            // "b" has no file, so the concrete lookup returns nothing and sets LastError instead.
            Assert.Empty(konkretan);
            Assert.Equal(Class1.EpH_GetTekstPoruke(8848), c.LastError);
        }

        [Fact]
        public void MissingFolderOrNamesLeaveTheCollectorInvalid()
        {
            var c = new EpH_FileZaImportCollector(Path.Combine(root, "nema"), "glavni", "pt");
            Assert.False(c.IsValid);
            Assert.Equal(Class1.EpH_GetTekstPoruke(8870), c.LastError);
            Assert.Empty(c.VratiFajloveZaImport(EpH_ImportFajlIzvor.RootFolderFile, null));

            // An empty main-file name is rejected even though the folder exists.
            c = new EpH_FileZaImportCollector(root, "", "pt");
            Assert.Equal(Class1.EpH_GetTekstPoruke(8868), c.LastError);

            c = new EpH_FileZaImportCollector(root, "glavni", "pt");
            Assert.Empty(c.VratiFajloveZaImport(EpH_ImportFajlIzvor.ConcreteChildFolderFile, "nepostoji"));
            Assert.Equal(Class1.EpH_GetTekstPoruke(8874), c.LastError);
        }

        [Fact]
        public void InventoryListIsResolvedAgainstTheDisk()
        {
            var inventar = new List<EpH_FileZaImport>
            {
                new EpH_FileZaImport("", "glavni.xls", root, "", true, false),
                new EpH_FileZaImport("", "pt", Path.Combine(root, "A"), "Prodavnica A", false, false)
            };
            var c = new EpH_FileZaImportCollector(inventar);

            var glavni = c.VratiFajloveZaImportIzListe(EpH_ImportFajlIzvor.RootFolderFile, null);
            // The inventory named "glavni.xls", but the resolved path points at the "glavni.xlsx"
            // found on disk.
            Assert.Equal(Path.Combine(root, "glavni.xlsx"), Assert.Single(glavni).PutanjaFajla);

            // The padding and lower case show that the source label is matched trimmed and
            // regardless of case.
            var konkretan = c.VratiFajloveZaImportIzListe(EpH_ImportFajlIzvor.ConcreteChildFolderFile, " prodavnica a ");
            Assert.Equal("Prodavnica A", Assert.Single(konkretan).OznakaIzvora);
            Assert.True(konkretan[0].Postoji);

            // An empty inventory leaves nothing to resolve, so the collector reports itself
            // invalid.
            Assert.False(new EpH_FileZaImportCollector(new List<EpH_FileZaImport>()).IsValid);
        }
    }
}
