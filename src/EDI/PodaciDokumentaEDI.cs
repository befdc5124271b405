using System;
using System.Data;

namespace BibliotekaKlasa
{
    /// <summary>
    /// EDI stanje jednog dokumenta kako ga čuva baza: ključevi (ID, 666, 667, 706, 707, GUID),
    /// konekcija, status razmene, eksterni ID i zaglavlje na servisu, storno veze (izvorni i
    /// stornirajući dokument sa njihovim eksternim podacima) i podaci za štampu. Puni se procedurom
    /// sp_GetPodaciDokumentaEDI; kada dokument ne postoji, ključevi ostaju prazni (null).
    /// </summary>
    public class PodaciDokumentaEDI
    {
        public long? fk_dokument { get; set; }
        public int? fk_st_666 { get; set; }
        public int? fk_st_667 { get; set; }
        public int? fk_st_706 { get; set; }
        public int? fk_st_707 { get; set; }
        public Guid? pk_guid { get; set; }
        public int? fk_Konekcija { get; set; }
        public string status_ext { get; set; }
        public string IDext { get; set; }
        public long? fk_header { get; set; }
        public StornoStatus? storno { get; set; }
        public long? fk_dokument_storniran { get; set; }
        public long? fk_dokument_stornirajuci { get; set; }
        public string IDext_izvorni { get; set; }
        public long? fk_header_izvorni { get; set; }
        public string komentar_storno { get; set; }
        public string zaEvidenciju { get; set; }
        public DateTime? datum_dok { get; set; }
        public int? fk_tip { get; set; }
        public string naziv_tip { get; set; }
        public int? fk_orgJed { get; set; }

        public PodaciDokumentaEDI(long fk_id, int fk_st_666, int fk_st_667, int fk_st_706) : this(fk_id, fk_st_666, fk_st_667, fk_st_706, false)
        {
        }

        /// <summary>
        /// sampleType: podaci se čitaju preko HO toolbox-a (slanje sa BO koji nije head office, uz
        /// podešen HO toolbox - konfiguracija 8966), inače iz lokalne baze.
        /// </summary>
        public PodaciDokumentaEDI(long fk_id, int fk_st_666, int fk_st_667, int fk_st_706, bool sampleType)
        {
            object[,] par =
                {
                    {"@sifra_preduzeca", Albeno.Init.AktivnoPreduzece.Sifra},
                    {"@jezik_id", Albeno.Init.AktivanJezik.ID},
                    {"@fk_id", fk_id},
                    {"@fk_st_666", fk_st_666},
                    {"@fk_st_667", fk_st_667},
                    {"@fk_st_706", fk_st_706}
                };
            string greska = "";
            DataSet ds = sampleType
                ? HOToolboxHelper.API.G_ExecDataAdapterProcedure("sp_GetPodaciDokumentaEDI", par, TipDizanjaGreske.Silent, ref greska)
                : EpH_SQL_For_BackGroundWorker.EpH_VratiDataSetPodaci("sp_GetPodaciDokumentaEDI", par, false, true, "", ref greska);
            if (greska == "" && ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                EpUtil.EpPopuniPropertijeKlase(typeof(PodaciDokumentaEDI), ds.Tables[0].Rows[0], this);
        }
    }
}
