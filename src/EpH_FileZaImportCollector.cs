using System;
using System.Collections.Generic;
using System.IO;

namespace BibliotekaKlasa
{   
    /// <summary>
    /// Skenira foldere i daje povratne informacije o postojećim fajlovima za import.
    /// Radi ili nad glavnim folderom (konstruktor sa putanjom i nazivima fajlova) ili nad
    ///  listom ranije evidentiranih fajlova za import (konstruktor sa inventarom).
    /// </summary>
    public class EpH_FileZaImportCollector
    {
        #region ----- DEBUG TRACE -----
        /// <summary>
        /// Static, so one switch covers all instances. When it is false, DBG writes nothing, but
        /// callers still build their message strings.
        /// </summary>
        public static bool DEBUG_LOG = false;
        private static void DBG(string poruka)
        {
            if (!DEBUG_LOG) { return; }
            System.Diagnostics.Debug.WriteLine("[Collector] " + poruka);
        }
        #endregion
        /// <summary>
        /// Putanja do glavnog foldera. Npr. D:/ProjekatSoftwer/Kupac
        /// </summary>
        public string PutanjaGlavnogFoldera
        {
            get
            {
                return putanjaGlavnogFoldera;
            }
        }

        /// <summary>
        /// Ime glavnog fajla za import. Npr. namjestaj.xlsx
        /// </summary>
        public string NazivGlavnogFajla
        {
            get
            {
                return nazivGlavnogFajla;
            }
        }

        /// <summary>
        /// Ime fajla u podfolderu koji sadrži podatke za import. Npr. pt.xlsx
        /// </summary>
        public string NazivFajlaPoFolderu
        {
            get
            {
                return nazivFajlaPoFolderu;
            }
        }

        /// <summary>
        /// True ukoliko je instanca klase validna da se može iskoristiti za sken i popunu EpH_FileZaImport objekata.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return isValid;
            }
        }

        /// <summary>
        /// Sadrži poruku o zadnjoj eventualnoj grešci ukoliko se desi, ili ""
        /// </summary>
        public string LastError
        {
            get
            {
                return lastError;
            }
        }

        #region PRIVATE FIELDS:

        private string putanjaGlavnogFoldera = "";
        private string nazivGlavnogFajla = "";
        private string nazivFajlaPoFolderu = "";
        private bool isValid = false;
        private string lastError = "";
        private List<EpH_FileZaImport> inventar = null;
        private static readonly string[] DOZVOLJENE_EKSTENZIJE = new string[] { ".xls", ".xlsx" };

        #endregion

        /// <summary>
        /// Postavlja zadane argumente; ukoliko putanja NE POSTOJI, LastError sadrži poruku, a IsValid je false.
        /// </summary>
        /// <param name="putanjaGlavnogFoldera"> Putanja do glavnog foldera. Npr. D:/ProjekatSoftwer/Kupac </param>
        /// <param name="nazivGlavnogFajla"> Ime glavnog fajla za import. Npr. namjestaj.xlsx </param>
        /// <param name="nazivFajlaPoFolderu"> Ime fajla u podfolderu koji sadrži podatke za import. Npr. pt.xlsx </param>
        public EpH_FileZaImportCollector(string putanjaGlavnogFoldera, string nazivGlavnogFajla, string nazivFajlaPoFolderu)
        {
            // Both are reset first so that each failing branch below leaves IsValid false with
            // exactly one message.
            isValid = false;
            lastError = "";

            // Checks run in argument order and only the first missing value is reported.
            if (string.IsNullOrEmpty(putanjaGlavnogFoldera))
            {
                lastError = Class1.EpH_GetTekstPoruke(8867); //"Putanja glavnog foldera mora biti definisana.";
            }
            else if (string.IsNullOrEmpty(nazivGlavnogFajla))
            {
                lastError = Class1.EpH_GetTekstPoruke(8868); //"Naziv glavnog fajla mora biti definisan.";
            }
            else if (string.IsNullOrEmpty(nazivFajlaPoFolderu))
            {
                lastError = Class1.EpH_GetTekstPoruke(8869); //"Naziv fajla po folderu mora biti definisan.";
            }
            else
            {
                // Trimming happens after the null/empty checks, so a whitespace-only file name
                // passes them and is stored as "".
                this.putanjaGlavnogFoldera = putanjaGlavnogFoldera.Trim();
                this.nazivGlavnogFajla = nazivGlavnogFajla.Trim();
                this.nazivFajlaPoFolderu = nazivFajlaPoFolderu.Trim();

                // The folder is checked here and again on every scan, because it can disappear
                // between construction and the scan.
                if (!Directory.Exists(this.putanjaGlavnogFoldera))
                {
                    lastError = Class1.EpH_GetTekstPoruke(8870); // "Navedena glavna putanja ne postoji na disku.";
                }
                else
                    isValid = true;
            }
        }

        /// <summary>
        /// Kreira listu fajlova za import na disku za dati tip izvora.
        /// </summary>
        /// <param name="tip">Tip folderskog fajla (Glavni, Bilo koji unutar glavnog(podfolder) ili konkretan unutar glavnog (konkretan podfolder)) </param>
        /// <param name="nazivPodfoldera"> Samo kad je tip = ConcreteChildFolderFile, specificira konkretan podfolder </param>
        /// <returns>Lista fajlova za import za datu oznaku</returns>
        public List<EpH_FileZaImport> VratiFajloveZaImport(EpH_ImportFajlIzvor tip, string nazivPodfoldera)
        {
            // Every failure returns an empty list, never null. LastError tells a failure apart
            // from a folder with no subfolders.
            List<EpH_FileZaImport> result = new List<EpH_FileZaImport>();
            // Cleared on each call so it describes only this scan.
            lastError = "";
       
            if (!isValid)
            {
                return result;
            }

            if (!Directory.Exists(putanjaGlavnogFoldera))
            {
                lastError = Class1.EpH_GetTekstPoruke(8870); // "Navedena glavna putanja ne postoji na disku.";
                return result;
            }

            try
            {
                bool postoji;
                string putanjaFajla;

                // RootFolderFile yields at most one item, and only when the file exists. A missing
                // file is an error here, whereas the ChildFolderFile scan lists it with Postoji
                // false.
                if (tip == EpH_ImportFajlIzvor.RootFolderFile)
                {
                    putanjaFajla = VratiPutanjuExcelFajla(putanjaGlavnogFoldera, nazivGlavnogFajla, out postoji);

                    if (!postoji)
                    {
                        lastError = Class1.EpH_GetTekstPoruke(8848); // "Traženi excel fajl ne postoji!"
                        return result;
                    }

                    // oznakaIzvora "" and glavniFajl true mark the main file.
                    result.Add(new EpH_FileZaImport(putanjaFajla, Path.GetFileName(putanjaFajla), putanjaGlavnogFoldera, "", true, postoji));
                    return result;
                }

                string podfolder;
                DirectoryInfo diPodfolder;

                if (tip == EpH_ImportFajlIzvor.ConcreteChildFolderFile)
                {
                    if (string.IsNullOrEmpty(nazivPodfoldera))
                    {
                        lastError = Class1.EpH_GetTekstPoruke(8875); //"Konkretan naziv podfoldera mora biti definisan."
                        return result;
                    }

                    podfolder = Path.Combine(putanjaGlavnogFoldera, nazivPodfoldera.Trim());
                    if (!Directory.Exists(podfolder))
                    {
                        lastError = Class1.EpH_GetTekstPoruke(8874); // "Traženi podfolder ne postoji."
                        return result;
                    }

                    // Its Name becomes the source label, e.g. D:/ProjekatSoftwer/Kupac/A gives
                    // "A".
                    diPodfolder = new DirectoryInfo(podfolder);
                    putanjaFajla = VratiPutanjuExcelFajla(podfolder, nazivFajlaPoFolderu, out postoji);

                    if (!postoji)
                    {
                        lastError = Class1.EpH_GetTekstPoruke(8848); // "Traženi excel fajl ne postoji!"
                        return result;
                    }

                    result.Add(new EpH_FileZaImport(putanjaFajla, Path.GetFileName(putanjaFajla), podfolder, diPodfolder.Name, false, postoji));
                    return result;
                }

                //default == EpH_ImportFajlIzvor.ChildFolderFile
                string[] svasubfolderi = Directory.GetDirectories(putanjaGlavnogFoldera, "*", SearchOption.TopDirectoryOnly);
                // Only direct subfolders are scanned. The case-insensitive sort makes the result
                // order independent of the order in which the file system lists folders.
                Array.Sort(svasubfolderi, StringComparer.OrdinalIgnoreCase);

                foreach (var putanjaPodfoldera in svasubfolderi)
                {
                    podfolder = putanjaPodfoldera;
                    diPodfolder = new DirectoryInfo(podfolder);

                    // Every subfolder gets an item even when its file is missing. Such an item has
                    // Postoji false and carries the expected path.
                    putanjaFajla = VratiPutanjuExcelFajla(podfolder, nazivFajlaPoFolderu, out postoji);
                    result.Add(new EpH_FileZaImport(putanjaFajla, Path.GetFileName(putanjaFajla), podfolder, diPodfolder.Name, false, postoji));
                }
            }
            catch
            {
                // Any exception, e.g. when listing a folder without access, drops the partial
                // results so the caller never gets a half-filled list.
                lastError = Class1.EpH_GetTekstPoruke(8871); // "Došlo je do greške tokom pretrage foldera za import podataka.";
                result.Clear();
            }

            return result;
        }

        /// <summary>
        /// Vraća putanju do excel fajla; traži se prvo .xls pa .xlsx,
        /// a ukoliko naziv fajla sadrži dozvoljenu ekstenziju, ona je primarna.
        /// </summary>
        /// <param name="folder">Folder fajla</param>
        /// <param name="nazivFajla">Naziv fajla sa ili bez ekstenzije .xls ili .xlsx</param>
        /// <param name="postoji">Ukoliko postoji fajl</param>
        /// <returns>Putanja do fajla; ako fajl ne postoji, očekivana putanja.</returns>
        private string VratiPutanjuExcelFajla(string folder, string nazivFajla, out bool postoji)
        {
            // An out parameter must be assigned on every path; it stays false until a candidate is
            // found on disk.
            postoji = false;

            // Example: "pt.xlsx" gives nazivBezExt "pt" and ext ".xlsx", so the candidates are
            // "pt.xlsx" then "pt.xls". A bare "pt" gives "pt.xls" then "pt.xlsx".
            string nazivBezExt = Path.GetFileNameWithoutExtension(nazivFajla);
            string ext = Path.GetExtension(nazivFajla);

            List<string> kandidati = new List<string>();

            bool imaEkstenziju = false;

            for (int i = 0; i < DOZVOLJENE_EKSTENZIJE.Length; i++)
            {
                // The comparison ignores case, so "PT.XLSX" counts as having an allowed extension.
                if (string.Equals(ext, DOZVOLJENE_EKSTENZIJE[i], StringComparison.OrdinalIgnoreCase))
                {
                    imaEkstenziju = true;
                    break;
                }
            }

            // A given allowed extension is tried first, then the other allowed ones. Any other
            // extension is kept and extended, e.g. "pt.csv" gives "pt.csv.xls" and "pt.csv.xlsx".
            if (imaEkstenziju)
            {
                kandidati.Add(nazivFajla);

                for (int i = 0; i < DOZVOLJENE_EKSTENZIJE.Length; i++)
                {
                    if (!string.Equals(ext, DOZVOLJENE_EKSTENZIJE[i], StringComparison.OrdinalIgnoreCase))
                    {
                        kandidati.Add(nazivBezExt + DOZVOLJENE_EKSTENZIJE[i]);
                    }
                }
            }
            else
            {
                for (int i = 0; i < DOZVOLJENE_EKSTENZIJE.Length; i++)
                {
                    kandidati.Add(nazivFajla + DOZVOLJENE_EKSTENZIJE[i]);
                }
            }

            // default ako ne nađemo ništa
            string result = Path.Combine(folder, kandidati[0]);

            // kandidati always has at least one entry, so kandidati[0] is a valid fallback. The
            // first existing candidate wins, and this order decides between .xls and .xlsx when
            // both exist.
            for (int i = 0; i < kandidati.Count; i++)
            {
                string putanjaKandidata = Path.Combine(folder, kandidati[i]);

                // File.Exists returns false instead of throwing for invalid paths or missing
                // permission, so such a candidate just counts as absent.
                bool existsFile = File.Exists(putanjaKandidata);
                DBG("  kandidat: '" + putanjaKandidata + "' -> File.Exists=" + existsFile);

                if (existsFile)
                {
                    postoji = true;
                    return putanjaKandidata;
                }
            }

            DBG("  nijedan kandidat ne postoji, vracam ocekivanu: '" + result + "'");
            // postoji=false => ovo je samo ocekivana putanja
            return result;
        }

        /// <summary>
        /// Radi nad listom ranije evidentiranih fajlova za import (glavni fajl i fajlovi po podfolderima).
        /// </summary>
        /// <param name="inventar">Lista konkretnih fajlova za import sa folderima, nazivima i oznakama izvora</param>
        public EpH_FileZaImportCollector(List<EpH_FileZaImport> inventar)
        {
            // The list is kept by reference, not copied, so later changes the caller makes to it
            // are seen by the scans.
            isValid = false;
            lastError = "";
            this.inventar = inventar;

            // A null or empty inventory leaves IsValid false. Null items inside a non-empty list
            // are only logged and are allowed.
            if (this.inventar == null || this.inventar.Count == 0)
            {
                DBG("Konstruktor(inventar): inventar prazan ili NULL");
                lastError = Class1.EpH_GetTekstPoruke(8876);
            }
            else
            {
                DBG("Konstruktor(inventar): stavki = " + this.inventar.Count);

                for (int i = 0; i < this.inventar.Count; i++)
                {
                    EpH_FileZaImport s = this.inventar[i];
                    if (s == null)
                    {
                        DBG("  [" + i + "] NULL");
                        continue;
                    }

                    DBG("  [" + i + "] Folder='" + s.PutanjaFoldera
                        + "' Naziv='" + s.NazivFajla
                        + "' Oznaka='" + s.OznakaIzvora
                        + "' Glavni=" + s.GlavniFajl);
                }

                // The instance is valid as soon as the list has one entry, even if every entry is
                // null. The scans then find no matching items.
                isValid = true;
            }
        }

        /// <summary>
        /// Kreira listu fajlova za import iz liste inventara i za svaku stavku traži excel fajl na disku
        /// </summary>
        /// <param name="tip"></param>
        /// <param name="nazivPodfoldera"></param>
        /// <returns></returns>
        public List<EpH_FileZaImport> VratiFajloveZaImportIzListe(EpH_ImportFajlIzvor tip, string nazivPodfoldera)
        {
            List<EpH_FileZaImport> result = new List<EpH_FileZaImport>();
            lastError = "";
            DBG("VratiFajloveZaImportIzListe: tip=" + tip + " podfolder='" + (nazivPodfoldera ?? "") + "'");

            if (!isValid)
            {
                DBG("  ABORT: isValid=false");
                return result;
            }

            if (inventar == null)
            {
                DBG("  ABORT: inventar == null");
                lastError = Class1.EpH_GetTekstPoruke(8876);
                return result;
            }

            try
            {
                string putanjaFajla;
                bool postoji;

                if (tip == EpH_ImportFajlIzvor.RootFolderFile)
                {
                    EpH_FileZaImport glavni = null;

                    // The first non-null item with GlavniFajl set is used; any further main items
                    // are ignored.
                    for (int i = 0; i < inventar.Count; i++)
                    {
                        if (inventar[i] != null && inventar[i].GlavniFajl)
                        {
                            glavni = inventar[i];
                            break;
                        }
                    }

                    if (glavni == null)
                    {
                        DBG("  ROOT: nema stavke sa GlavniFajl=1");
                        lastError = Class1.EpH_GetTekstPoruke(8848); // "Traženi excel fajl ne postoji!"
                        return result;
                    }

                    DBG("  ROOT: trazim u folderu '" + glavni.PutanjaFoldera + "' naziv '" + glavni.NazivFajla + "'");
                    // The stored name goes through the same .xls/.xlsx candidate search, so the
                    // file found may have a different extension than the saved name.
                    putanjaFajla = VratiPutanjuExcelFajla(glavni.PutanjaFoldera, glavni.NazivFajla, out postoji);
                    DBG("  ROOT: razresen '" + putanjaFajla + "' postoji=" + postoji);

                    if (!postoji)
                    {
                        lastError = Class1.EpH_GetTekstPoruke(8848); // "Traženi excel fajl ne postoji!"
                        return result;
                    }

                    result.Add(new EpH_FileZaImport(
                        putanjaFajla,
                        Path.GetFileName(putanjaFajla),
                        glavni.PutanjaFoldera,
                        "",
                        true,
                        postoji));

                    return result;
                }

                if (tip == EpH_ImportFajlIzvor.ConcreteChildFolderFile)
                {
                    if (string.IsNullOrEmpty(nazivPodfoldera))
                    {
                        DBG("  CONCRETE: nazivPodfoldera prazan");
                        lastError = Class1.EpH_GetTekstPoruke(8875); //"Konkretan naziv podfoldera mora biti definisan."
                        return result;
                    }

                    // Both the requested label and each item's OznakaIzvora are trimmed and
                    // compared case-insensitively. Main-file items are skipped even if their label
                    // matches.
                    string trazenaOznaka = nazivPodfoldera.Trim();

                    EpH_FileZaImport izvor = null;

                    for (int i = 0; i < inventar.Count; i++)
                    {
                        if (inventar[i] == null || inventar[i].GlavniFajl)
                            continue;

                        string oznaka = (inventar[i].OznakaIzvora ?? "").Trim();

                        if (string.Equals(oznaka, trazenaOznaka, StringComparison.OrdinalIgnoreCase))
                        {
                            izvor = inventar[i];
                            break;
                        }
                    }

                    // An unknown label gets the same message as a missing subfolder in the folder
                    // scan.
                    if (izvor == null)
                    {
                        DBG("  CONCRETE: nema stavke za oznaku '" + trazenaOznaka + "'");
                        lastError = Class1.EpH_GetTekstPoruke(8874); // "Traženi podfolder ne postoji."
                        return result;
                    }

                    DBG("  CONCRETE: trazim u folderu '" + izvor.PutanjaFoldera + "' naziv '" + izvor.NazivFajla + "'");
                    putanjaFajla = VratiPutanjuExcelFajla(izvor.PutanjaFoldera, izvor.NazivFajla, out postoji);
                    DBG("  CONCRETE: razresen '" + putanjaFajla + "' postoji=" + postoji);

                    if (!postoji)
                    {
                        lastError = Class1.EpH_GetTekstPoruke(8848); // "Traženi excel fajl ne postoji!"
                        return result;
                    }

                    result.Add(new EpH_FileZaImport(
                        putanjaFajla,
                        Path.GetFileName(putanjaFajla),
                        izvor.PutanjaFoldera,
                        izvor.OznakaIzvora,
                        false,
                        postoji));

                    return result;
                }

                //default - ChildFolderFile

                for (int i = 0; i < inventar.Count; i++)
                {
                    // As in the folder scan, each non-main item yields an entry even when its file
                    // is missing, and Postoji tells them apart. Items keep inventory order, with
                    // no sorting.
                    if (inventar[i] == null || inventar[i].GlavniFajl)
                        continue;

                    DBG("  CHILD: trazim u folderu '" + inventar[i].PutanjaFoldera + "' naziv '" + inventar[i].NazivFajla + "'");
                    putanjaFajla = VratiPutanjuExcelFajla(inventar[i].PutanjaFoldera, inventar[i].NazivFajla, out postoji);
                    DBG("  CHILD: razresen '" + putanjaFajla + "' postoji=" + postoji);

                    result.Add(new EpH_FileZaImport(
                        putanjaFajla,
                        Path.GetFileName(putanjaFajla),
                        inventar[i].PutanjaFoldera,
                        inventar[i].OznakaIzvora,
                        false,
                        postoji));
                }
            }
            catch (Exception ex)
            {
                // Partial results are dropped on any exception, as in VratiFajloveZaImport.
                DBG("  EXCEPTION: " + ex.Message);
                lastError = Class1.EpH_GetTekstPoruke(8871); // "Došlo je do greške tokom pretrage foldera za import podataka.";
                result.Clear();
            }

            DBG("VratiFajloveZaImportIzListe: vracam " + result.Count + " stavki");
            return result;
        }
    }
}
