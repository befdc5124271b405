using System;

namespace BibliotekaKlasa
{
    /// <summary>
    /// Fajl (excel) za import tabela. Sadrži info o tome odakle je, tj. njegovoj lokaciji.
    /// </summary>
    [Serializable()]
    public class EpH_FileZaImport
    {
        /// <summary>
        /// Putanja do excel fajla sa nazivom u koji je svrstan
        /// </summary>
        public string PutanjaFajla
        {
            get
            {
                return putanjaFajla;
            }
            set
            {
                putanjaFajla = value;
            }
        }

        /// <summary>
        /// Naziv fajla sa ekstenzijom
        /// </summary>
        public string NazivFajla
        {
            get
            {
                return nazivFajla;
            }
            set
            {
                nazivFajla = value;
            }
        }

        /// <summary>
        /// Putanja do foldera u kojem se nalazi 
        /// </summary>
        public string PutanjaFoldera
        {
            get
            {
                return putanjaFoldera;
            }
            set
            {
                putanjaFoldera = value;
            }
        }

        /// <summary>
        /// Pozadinski dio protokola
        ///     iz kog importa dolazi ovaj fajl/folder?
        /// </summary>
        public string OznakaIzvora
        {
            // For subfolder files the collector puts the subfolder name (DirectoryInfo.Name) or
            // the inventory item's own label here. For the main file it puts "".
            get
            {
                return oznakaIzvora;
            }
            set
            {
                oznakaIzvora = value;
            }
        }

        /// <summary>
        /// Pozadinski dio protokola
        ///     da li je ovo glavni fajl (u glavnom folderu) ili fajl iz podfoldera?
        /// </summary>
        public bool GlavniFajl
        {
            get
            {
                return glavniFajl;
            }
            set
            {
                glavniFajl = value;
            }
        }

        /// <summary>
        /// Da li taj fajl POSTOJI u tom folderu?
        /// </summary>
        public bool Postoji
        {
            // False means PutanjaFajla is only the expected path built from the first candidate
            // name, not a file found on disk.
            get
            {
                return postoji;
            }
            set
            {
                postoji = value;
            }
        }

        #region PRIVATE FIELDS:

        private string putanjaFajla = "";
        private string nazivFajla = "";
        private string putanjaFoldera = "";
        private string oznakaIzvora = "";
        private bool glavniFajl = false;
        /// <summary>
        /// Unlike the other flags this defaults to true, so an object made with the parameterless
        /// constructor reports an existing file until told otherwise.
        /// </summary>
        private bool postoji = true;

        #endregion

        /// <summary>
        /// Used by serialization; every field keeps its declared default.
        /// </summary>
        public EpH_FileZaImport()
        {
        }

        /// <summary>
        ///  Prikazuje stanje jednog mogućeg izvora fajla koji će se importovati
        /// </summary>
        /// <param name="putanjaFajla"> Puna putanja do fajla, folder/file.ext </param>
        /// <param name="nazivFajla">    Samo naziv fajla sa ekstenzijom </param>
        /// <param name="putanjaFoldera">   Putanja do foldera u kojem se nalazi fajl Putanjafajla/Nazivfajla</param>
        /// <param name="oznakaIzvora"> Naziv podfoldera u kojem se nalazi ili oznaka posebne prirode folderskog importa. Ako je u pitanju glavni folder, obavezno je ove vrijednosti biti u ""</param>
        /// <param name="glavniFajl">    glavniFajl, false ukoliko je fajl u subfolderu</param>
        /// <param name="postoji">  Ukoliko konkretan folder i fajl postoji</param>
        public EpH_FileZaImport(string putanjaFajla, string nazivFajla, string putanjaFoldera, string oznakaIzvora, bool glavniFajl, bool postoji)
        {
            // Values are stored as given, with no trimming or checks. The collector passes the
            // resolved path, Path.GetFileName of it, and "" as oznakaIzvora for the main file.
            this.putanjaFajla = putanjaFajla;
            this.nazivFajla = nazivFajla;
            this.putanjaFoldera = putanjaFoldera;
            this.oznakaIzvora = oznakaIzvora;
            this.glavniFajl = glavniFajl;
            this.postoji = postoji;
        }
    }
}
