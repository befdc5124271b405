/*
 * Holds the settings of one row as many public fields and flags, copied from a DataRow or from a
 * grid row bound to a DataRowView. Every constructor ends in DataRowInicijalizacija. It first
 * resets all fields through Inicijalizacija and then reads columns by name. Columns wrapped in
 * their own try keep the reset default when absent or of an unexpected type, while a failure on
 * any unwrapped column resets the whole object again. GrupePlacanja rebuilds a list of positive
 * numbers from the comma-separated DozvoljeneGrupePlacanja each time it is read, and DaliSveGrupe
 * reports whether that list is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Data;

namespace BibliotekaKlasa
{
    public class EpDok6_VSL
    {
        public int ID;
        public string Sifra_Prikaz;
        public string Naziv;
        public int Fk_ID_Tab;
        /// <summary>
        /// Optional column: stays false when it is missing, DBNull or not stored as a bool.
        /// </summary>
        public bool DaliDefault;
        public string DodatniPodatak1;
        public string DodatniPodatak2;
        public string DodatniPodatak3;
        /// <summary>
        /// Optional column: stays 0 when missing or not an int.
        /// </summary>
        public int ZaSortInt;
        /// <summary>
        /// This block and the five _TreciNosilac strings below are read as required columns. A
        /// DBNull value becomes an empty string, but a missing column resets the whole object.
        /// </summary>
        public string BwsForma_DrugiNosilac;
        public string ProceduraVratiNaziv_DrugiNosilac;
        public string TabelaVratiNaziv_DrugiNosilac;
        public string DodatniParametar1VratiNaziv_DrugiNosilac;
        public string DodatniParametar2VratiNaziv_DrugiNosilac;
        public string BwsForma_TreciNosilac;
        public string ProceduraVratiNaziv_TreciNosilac;
        public string TabelaVratiNaziv_TreciNosilac;
        public string DodatniParametar1VratiNaziv_TreciNosilac;
        public string DodatniParametar2VratiNaziv_TreciNosilac;
        public bool DaliPrikazujemKumulativneVrednosti;
        /// <summary>
        /// Default slot 1: def_fk_st_28_1 and its name are required. The remaining slot 1 fields
        /// and all of slots 2 and 3 are optional and keep 0 or an empty string when unreadable.
        /// </summary>
        public int def_fk_st_28_1;
        public string naziv_def_fk_st_28_1;
        public int Def_Fk_Id_Nosioc_1;
        public string Sifra_Fk_Id_Nosioc_1;
        public string Naziv_Fk_Id_Nosioc_1;
        public int Def_Fk_St_28_2;
        public int Def_Fk_Id_Nosioc_2;
        public string Sifra_Fk_Id_Nosioc_2;
        public string Naziv_Fk_Id_Nosioc_2;
        public int Def_Fk_St_28_3;
        public int Def_Fk_Id_Nosioc_3;
        public string Sifra_Fk_Id_Nosioc_3;
        public string Naziv_Fk_Id_Nosioc_3;
        /// <summary>
        /// The _Prompt ints from here through NalogServis_Prompt are required columns and must
        /// unbox as int.
        /// </summary>
        public int NosiocZaliha1_Prompt;
        public int NosiocZaliha2_Prompt;
        public int NosiocZaliha3_Prompt;
        public int Radnik1_Prompt;
        public int Radnik2_Prompt;
        public int Radnik3_Prompt;
        public int BrojDostavnice_Prompt;
        public int DatumDostavnice_Prompt;
        public int NalogProizvodnja_Prompt;
        public int NalogServis_Prompt;
        public string ZnakPromene1;
        public string SmerPromene1;
        public int fk_VrstaNaloga;
        public bool unosi_komentar;
        public int DatumValute_Prompt;
        public bool UnosiSe;
        public bool NikadAktivan;
        public bool UnosRabata;
        public bool DaLiBrisemStavkeKodDeazuriranja;
        public bool DaLiSeFakturiseKupcu;
        public bool DaLiZaProfakturu;
        public bool DaLiUnosCena;
        public bool DaLiUticeNaLager;
        public bool DaLiKontrolaZaliha;
        public bool DaLiPrekucavamVP;
        public bool DaLiPrekucavamMP;
        public bool DaLiDokumentProdaje;
        public bool DaLiDokumentNabavke;
        public int Fk_DokumentPovracajaStorno;
        public int Fk_VrstaDokumentaTipObjekta;
        public int fk_st_22;
        public bool daliprekucavamporez;
        public bool DaliUnosUValuti;
        public bool Da_Li_Veza_Nalog_Utovar;
        public int DatumCenaPovracajaPrompt;
        public bool DaLiRucniUnosVezaDok;
        /// <summary>
        /// These five flags are stored as int rather than bool, matching the (int) casts used when
        /// reading them.
        /// </summary>
        public int DaLiUnosVrednosti;
        public int DaLiUnosRegBrVozila;
        public int DaLiUnosBrDatumRacuna;
        public int UnosVanPeriodaZakljucavanja;
        public int DodatneStavkeZaduzenjeFrizidera;
        public bool ZabranaUnosaAnalitikaOjSwissLog;
        public bool IzuzetakUnosUticeNaZaliheGlavnoWmsSkladiste;
        public bool ForsiranaEvidencijaAmbalaze;
        public bool ImaShemu;
        public bool PrikazujemBrojDanaIsporuke;
        /// <summary>
        /// Optional: keeps 0 when the column is missing or not an int.
        /// </summary>
        public int PartnerIsporuka_Prompt;
        public string KlasaDokumentaProdaje;
        public bool ZabranaUnosaDrugeFkST22;
        public bool DalimozeNula;
        public bool DalimoguNegKolicine;
        public bool Da_Li_Popis;
        /// <summary>
        /// Optional: set to 0 when the column is missing or not an int.
        /// </summary>
        public int DaliRealizovanost;
        public string BwsFormaArtikli;
        //26.03.2019.
        public string DozvoljeneGrupePlacanja;
        /// <summary>
        /// Rebuilt on every get from DozvoljeneGrupePlacanja. The text is split on commas, empty
        /// pieces are dropped and repeated text is removed. Each piece is parsed as Int16, and only
        /// positive values are kept, without repeats and in first-seen order. For example, "3,1,,3,
        /// 3,x,-2,0" gives [3, 1]: "x" fails to parse, -2 and 0 are not positive, and " 3" parses
        /// to a 3 already present.
        /// </summary>
        public List<Int16>GrupePlacanja
        {
            get
            {
                List<Int16> lista = new List<Int16>();
                // A null DozvoljeneGrupePlacanja makes Split throw. This catch turns that into an
                // empty list, the same result as an empty string.
                try
                {
                    // Distinct compares text, so pieces such as "3" and " 3" both pass it. They
                    // are caught by the numeric duplicate check below.
                    foreach (String s in DozvoljeneGrupePlacanja.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).Distinct().ToArray())
                    {
                        // broj stays 0 when Int16.Parse rejects the piece, such as letters or
                        // values outside -32768..32767. That 0 is then skipped by the positive
                        // test.
                        Int16 broj = 0;
                        try
                        {
                            broj = Int16.Parse(s);
                        }
                        catch
                        {
                        }

                        if (broj > 0)
                        {
                            // Numeric duplicate check: a value parsed from differently written
                            // text is added only once.
                            if (lista.Where(b => b == broj).Count() < 1)
                            {
                                lista.Add(broj);
                            }
                        }

                    }
                }
                catch
                {
                }
                return lista;
            }
        }
        /// <summary>
        /// True when no positive group was parsed, for example for "", ",," or "0,x". The list is
        /// rebuilt on each call.
        /// </summary>
        public bool DaliSveGrupe
        {
            get { return GrupePlacanja.Count < 1; }
           
        }
        public string BwsFormaArtikliDobavljaca;
        public string Naziv_Fk_St_42;
        public int Da_Li_VisakManjak;
        public EpDok6_VSL()
        {
            Inicijalizacija();
            

        }
        /// <summary>
        /// A grid row not bound to a DataRowView yields null from the as-cast. Reading Row then
        /// throws, and the object falls back to its defaults.
        /// </summary>
        public EpDok6_VSL(DataGridViewRow red)
        {
            try
            {
                DataRow r = (red.DataBoundItem as DataRowView).Row;
                DataRowInicijalizacija(r);
            }
            catch
            {
                Inicijalizacija();
            }
            
        }
        public EpDok6_VSL(DataRow red)
        {
            try
            {
                DataRowInicijalizacija(red);
            }
            catch
            {
                Inicijalizacija();
            }

        }

        /// <summary>
        /// Resetting first is what lets the empty catch blocks below work: a skipped optional
        /// column keeps its reset default instead of a value left from an earlier state. The outer
        /// catch resets again, so a row that fails on a required column never keeps partial data.
        /// </summary>
        private void DataRowInicijalizacija(DataRow r)
        {
            Inicijalizacija();
            try
            {
                ID = (int)r["ID"];
                // ID, Sifra_Prikaz, Naziv and Fk_ID_Tab are required; a missing column or a
                // non-int ID resets everything.
                Sifra_Prikaz = r["Sifra_Prikaz"].ToString();
                Naziv = r["Naziv"].ToString();
                Fk_ID_Tab = (int)r["Fk_ID_Tab"];
                try
                {
                    DaliDefault = (bool)r["DaliDefault"];
                }
                catch { }

                DodatniPodatak1 = r["DodatniPodatak1"].ToString();
                DodatniPodatak2 = r["DodatniPodatak2"].ToString();
                DodatniPodatak3 = r["DodatniPodatak3"].ToString();

                try
                {
                    ZaSortInt = (int)r["ZaSortInt"];
                }
                catch { }


                BwsForma_DrugiNosilac = r["BwsForma_DrugiNosilac"].ToString();
                ProceduraVratiNaziv_DrugiNosilac = r["ProceduraVratiNaziv_DrugiNosilac"].ToString();
                TabelaVratiNaziv_DrugiNosilac = r["TabelaVratiNaziv_DrugiNosilac"].ToString();
                DodatniParametar1VratiNaziv_DrugiNosilac = r["DodatniParametar1VratiNaziv_DrugiNosilac"].ToString();
                DodatniParametar2VratiNaziv_DrugiNosilac = r["DodatniParametar2VratiNaziv_DrugiNosilac"].ToString();

                BwsForma_TreciNosilac = r["BwsForma_TreciNosilac"].ToString();
                ProceduraVratiNaziv_TreciNosilac = r["ProceduraVratiNaziv_TreciNosilac"].ToString();
                TabelaVratiNaziv_TreciNosilac = r["TabelaVratiNaziv_TreciNosilac"].ToString();
                DodatniParametar1VratiNaziv_TreciNosilac = r["DodatniParametar1VratiNaziv_TreciNosilac"].ToString();
                DodatniParametar2VratiNaziv_TreciNosilac = r["DodatniParametar2VratiNaziv_TreciNosilac"].ToString();

                DaliPrikazujemKumulativneVrednosti = (bool)r["DaliPrikazujemKumulativneVrednosti"];
                def_fk_st_28_1 = (int)r["def_fk_st_28_1"];
                naziv_def_fk_st_28_1 = r["naziv_def_fk_st_28_1"].ToString();

                // Within this group, the id is assigned before the two strings. If
                // Def_Fk_Id_Nosioc_1 reads but a later column is missing, the id is kept while the
                // strings stay empty from the reset. The same holds for slots 2 and 3.
                try
                {
                    Def_Fk_Id_Nosioc_1 = (int)r["Def_Fk_Id_Nosioc_1"];
                    Sifra_Fk_Id_Nosioc_1 = r["Sifra_Fk_Id_Nosioc_1"].ToString();
                    Naziv_Fk_Id_Nosioc_1 = r["Naziv_Fk_Id_Nosioc_1"].ToString();
                }
                catch { }

                try
                {
                    Def_Fk_St_28_2 = (int)r["Def_Fk_St_28_2"];
                }
                catch { }

                try
                {
                    Def_Fk_Id_Nosioc_2 = (int)r["Def_Fk_Id_Nosioc_2"];
                    Sifra_Fk_Id_Nosioc_2 = r["Sifra_Fk_Id_Nosioc_2"].ToString();
                    Naziv_Fk_Id_Nosioc_2 = r["Naziv_Fk_Id_Nosioc_2"].ToString();                
                }
                catch { }

                try
                {
                    Def_Fk_St_28_3 = (int)r["Def_Fk_St_28_3"];
                }
                catch { }

                try
                {
                    Def_Fk_Id_Nosioc_3 = (int)r["Def_Fk_Id_Nosioc_3"];
                    Sifra_Fk_Id_Nosioc_3 = r["Sifra_Fk_Id_Nosioc_3"].ToString();
                    Naziv_Fk_Id_Nosioc_3 = r["Naziv_Fk_Id_Nosioc_3"].ToString();
                }
                catch { }

                // Required ints: any DBNull or non-int value here aborts the read through the
                // outer catch.
                NosiocZaliha1_Prompt = (int)r["NosiocZaliha1_Prompt"];
                NosiocZaliha2_Prompt = (int)r["NosiocZaliha2_Prompt"];
                NosiocZaliha3_Prompt = (int)r["NosiocZaliha3_Prompt"];
                Radnik1_Prompt = (int)r["Radnik1_Prompt"];
                Radnik2_Prompt = (int)r["Radnik2_Prompt"];
                Radnik3_Prompt = (int)r["Radnik3_Prompt"];
                BrojDostavnice_Prompt = (int)r["BrojDostavnice_Prompt"];
                DatumDostavnice_Prompt = (int)r["DatumDostavnice_Prompt"];
                NalogProizvodnja_Prompt = (int)r["NalogProizvodnja_Prompt"];
                NalogServis_Prompt = (int)r["NalogServis_Prompt"];
                ZnakPromene1 = r["ZnakPromene1"].ToString();
                SmerPromene1 = r["SmerPromene1"].ToString();
                fk_VrstaNaloga = (int)r["fk_VrstaNaloga"];
                // The bool flags from here on must be stored as bool. A column holding 0 or 1 as
                // an int fails the unboxing cast and resets the whole object.
                unosi_komentar = (bool)r["unosi_komentar"];
                DatumValute_Prompt = (int)r["DatumValute_Prompt"];
                UnosiSe = (bool)r["UnosiSe"];
                NikadAktivan = (bool)r["NikadAktivan"];
                UnosRabata = (bool)r["UnosRabata"];
                DaLiBrisemStavkeKodDeazuriranja = (bool)r["DaLiBrisemStavkeKodDeazuriranja"];
                DaLiSeFakturiseKupcu = (bool)r["DaLiSeFakturiseKupcu"];
                DaLiZaProfakturu = (bool)r["DaLiZaProfakturu"];
                DaLiUnosCena = (bool)r["DaLiUnosCena"];
                DaLiUticeNaLager = (bool)r["DaLiUticeNaLager"];
                DaLiKontrolaZaliha = (bool)r["DaLiKontrolaZaliha"];
                DaLiPrekucavamVP = (bool)r["DaLiPrekucavamVP"];
                DaLiPrekucavamMP = (bool)r["DaLiPrekucavamMP"];
                DaLiDokumentProdaje = (bool)r["DaLiDokumentProdaje"];
                DaLiDokumentNabavke = (bool)r["DaLiDokumentNabavke"];
                Fk_DokumentPovracajaStorno = (int)r["Fk_DokumentPovracajaStorno"];
                Fk_VrstaDokumentaTipObjekta = (int)r["Fk_VrstaDokumentaTipObjekta"];
                fk_st_22 = (int)r["fk_st_22"];
                daliprekucavamporez = (bool)r["daliprekucavamporez"];
                DaliUnosUValuti = (bool)r["DaliUnosUValuti"];
                Da_Li_Veza_Nalog_Utovar = (bool)r["Da_Li_Veza_Nalog_Utovar"];
                DatumCenaPovracajaPrompt = (int)r["DatumCenaPovracajaPrompt"];
                DaLiRucniUnosVezaDok = (bool)r["DaLiRucniUnosVezaDok"];
                DaLiUnosVrednosti = (int)r["DaLiUnosVrednosti"];
                DaLiUnosRegBrVozila = (int)r["DaLiUnosRegBrVozila"];
                DaLiUnosBrDatumRacuna = (int)r["DaLiUnosBrDatumRacuna"];
                UnosVanPeriodaZakljucavanja = (int)r["UnosVanPeriodaZakljucavanja"];
                DodatneStavkeZaduzenjeFrizidera = (int)r["DodatneStavkeZaduzenjeFrizidera"];
                ZabranaUnosaAnalitikaOjSwissLog = (bool)r["ZabranaUnosaAnalitikaOjSwissLog"];
                IzuzetakUnosUticeNaZaliheGlavnoWmsSkladiste = (bool)r["IzuzetakUnosUticeNaZaliheGlavnoWmsSkladiste"];
                ForsiranaEvidencijaAmbalaze = (bool)r["ForsiranaEvidencijaAmbalaze"];
                ImaShemu = (bool)r["ImaShemu"];
                PrikazujemBrojDanaIsporuke = (bool)r["PrikazujemBrojDanaIsporuke"];
                // Optional: on failure the empty catch leaves the 0 set by the initial reset.
                try
                {
                    PartnerIsporuka_Prompt = (int)r["PartnerIsporuka_Prompt"];
                }
                catch
                {
                }

                // Optional: set explicitly to an empty string when the column is missing.
                try
                {
                    KlasaDokumentaProdaje = r["KlasaDokumentaProdaje"].ToString();
                }
                catch
                {
                    KlasaDokumentaProdaje = string.Empty;
                }
                
                
                // Required bool columns, read with the same strict unboxing as the flags above.
                ZabranaUnosaDrugeFkST22 = (bool)r["ZabranaUnosaDrugeFkST22"];
                DalimozeNula = (bool)r["DalimozeNula"];
                DalimoguNegKolicine = (bool)r["DalimoguNegKolicine"];
                Da_Li_Popis = (bool)r["Da_Li_Popis"];

                try
                {
                    DaliRealizovanost = (int)r["DaliRealizovanost"];
                }
                catch
                {
                    DaliRealizovanost = 0;
                }
                // Both columns are required. DozvoljeneGrupePlacanja is the text that
                // GrupePlacanja parses, and a DBNull here becomes an empty string and therefore an
                // empty group list.
                BwsFormaArtikli= r["BwsFormaArtikli"].ToString();
                DozvoljeneGrupePlacanja = r["DozvoljeneGrupePlacanja"].ToString();

                // Optional: set to an empty string when the column is missing.
                try
                {
                    Naziv_Fk_St_42 = r["Naziv_Fk_St_42"].ToString();
                }
                catch
                {
                    Naziv_Fk_St_42 = string.Empty;
                }

                // Optional: set to an empty string when the column is missing.
                try
                {
                    BwsFormaArtikliDobavljaca = r["BwsFormaArtikliDobavljaca"].ToString();
                }
                catch
                {
                    BwsFormaArtikliDobavljaca = string.Empty;
                }

                try
                {
                    // The lower-case name still matches a differently cased column, because
                    // DataRow lookup by name falls back to a case-insensitive match. The value
                    // goes through AspExt.AspToInt32 instead of an unboxing cast, and any
                    // exception leaves 0.
                    Da_Li_VisakManjak = AspExt.AspToInt32(r["da_li_visakmanjak"]);
                }
                catch
                {
                    Da_Li_VisakManjak = 0;
                }
                
            }
            catch
            {
                // Any required column that is missing or of the wrong type lands here and clears
                // everything. The object then has ID 0 and an empty ToString.
                Inicijalizacija();
            }
        }
        /// <summary>
        /// Resets all fields to 0, false or an empty string. DozvoljeneGrupePlacanja becomes empty
        /// rather than null, so GrupePlacanja yields an empty list and DaliSveGrupe is true.
        /// </summary>
        private void Inicijalizacija()
        {
            ID = 0;
            Sifra_Prikaz = string.Empty;
            Naziv = string.Empty;
            Fk_ID_Tab = 0;
            DaliDefault = false;
            DodatniPodatak1 = string.Empty;
            DodatniPodatak2 = string.Empty;
            DodatniPodatak3 = string.Empty;
            ZaSortInt = 0;
            BwsForma_DrugiNosilac = string.Empty;
            ProceduraVratiNaziv_DrugiNosilac = string.Empty;
            TabelaVratiNaziv_DrugiNosilac = string.Empty;
            DodatniParametar1VratiNaziv_DrugiNosilac = string.Empty;
            DodatniParametar2VratiNaziv_DrugiNosilac = string.Empty;
            BwsForma_TreciNosilac = string.Empty;
            ProceduraVratiNaziv_TreciNosilac = string.Empty;
            TabelaVratiNaziv_TreciNosilac = string.Empty;
            DodatniParametar1VratiNaziv_TreciNosilac = string.Empty;
            DodatniParametar2VratiNaziv_TreciNosilac = string.Empty;
            DaliPrikazujemKumulativneVrednosti = false;
            def_fk_st_28_1 = 0;
            naziv_def_fk_st_28_1 = string.Empty;
            Def_Fk_Id_Nosioc_1 = 0;
            Sifra_Fk_Id_Nosioc_1 = string.Empty;
            Naziv_Fk_Id_Nosioc_1 = string.Empty;
            Def_Fk_St_28_2 = 0;
            Def_Fk_Id_Nosioc_2 = 0;
            Sifra_Fk_Id_Nosioc_2 = string.Empty;
            Naziv_Fk_Id_Nosioc_2 = string.Empty;
            Def_Fk_St_28_3 = 0;
            Def_Fk_Id_Nosioc_3 = 0;
            Sifra_Fk_Id_Nosioc_3 = string.Empty;
            Naziv_Fk_Id_Nosioc_3 = string.Empty;
            NosiocZaliha1_Prompt = 0;
            NosiocZaliha2_Prompt = 0;
            NosiocZaliha3_Prompt = 0;
            Radnik1_Prompt = 0;
            Radnik2_Prompt = 0;
            Radnik3_Prompt = 0;
            BrojDostavnice_Prompt = 0;
            DatumDostavnice_Prompt = 0;
            NalogProizvodnja_Prompt = 0;
            NalogServis_Prompt = 0;
            ZnakPromene1 = string.Empty;
            SmerPromene1 = string.Empty;
            fk_VrstaNaloga = 0;
            unosi_komentar = false;
            DatumValute_Prompt = 0;
            UnosiSe = false;
            NikadAktivan = false;
            UnosRabata = false;
            DaLiBrisemStavkeKodDeazuriranja = false;
            DaLiSeFakturiseKupcu = false;
            DaLiZaProfakturu = false;
            DaLiUnosCena = false;
            DaLiUticeNaLager = false;
            DaLiKontrolaZaliha = false;
            DaLiPrekucavamVP = false;
            DaLiPrekucavamMP = false;
            DaLiDokumentProdaje = false;
            DaLiDokumentNabavke = false;
            Fk_DokumentPovracajaStorno = 0;
            Fk_VrstaDokumentaTipObjekta = 0;
            fk_st_22 = 0;
            daliprekucavamporez = false;
            DaliUnosUValuti = false;
            Da_Li_Veza_Nalog_Utovar = false;
            DatumCenaPovracajaPrompt = 0;
            DaLiRucniUnosVezaDok = false;
            DaLiUnosVrednosti = 0;
            DaLiUnosRegBrVozila = 0;
            DaLiUnosBrDatumRacuna = 0;
            UnosVanPeriodaZakljucavanja = 0;
            DodatneStavkeZaduzenjeFrizidera = 0;
            ZabranaUnosaAnalitikaOjSwissLog = false;
            IzuzetakUnosUticeNaZaliheGlavnoWmsSkladiste = false;
            ForsiranaEvidencijaAmbalaze = false;
            ImaShemu = false;
            PrikazujemBrojDanaIsporuke = false;
            PartnerIsporuka_Prompt = 0;
            KlasaDokumentaProdaje = string.Empty;
            ZabranaUnosaDrugeFkST22 = false;
            DalimozeNula = false;
            DalimoguNegKolicine = false;
            Da_Li_Popis = false;
            DaliRealizovanost = 0;
            BwsFormaArtikli = string.Empty;
            DozvoljeneGrupePlacanja = string.Empty;
            Naziv_Fk_St_42 = string.Empty;
            BwsFormaArtikliDobavljaca = string.Empty;
            Da_Li_VisakManjak = 0;
        }

        /// <summary>
        /// For example, Sifra_Prikaz "A1" and Naziv "Xyz" give "[A1] Xyz". A default or failed
        /// object with ID 0 shows as an empty string.
        /// </summary>
        public override string ToString()
        {
            if (ID > 0)
            {
                return "[" + Sifra_Prikaz + "] " + Naziv;
            }
            else
            {
                return string.Empty;
            }
        }
    }
}
