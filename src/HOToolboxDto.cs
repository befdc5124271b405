using System;
using System.Collections.Generic;
using System.Net.Mail;
using System.Data;
using System.Xml;

namespace BibliotekaKlasa
{
    [Serializable]
    public class ParametriSPDto
    {
        public string Naziv { get; set; }

        // SP tipizacija 
        public string SqlTip { get; set; }
        public string CustomTip { get; set; }
        public int? Len { get; set; } // moze biti Null

        // DATI Tip
        public int? VrednostInt32 { get; set; }
        public long? VrednostInt64 { get; set; }
        public short? VrednostInt16 { get; set; }
        public DateTime? VrednostDateTime { get; set; }
        public string VrednostString { get; set; }
        public bool? VrednostBool { get; set; }
        public decimal? VrednostDecimal { get; set; }
        public Guid? VrednostGuid { get; set; }
        public String VrednostB64ByteArray { get; set; } // Tip nnarnary se konvertuje u Base64 String, JasonSerializer

        // XmlDocument
        public XmlDocument VrednostXML { get; set; } // OuterXML ce se koristiti za SP-a.

        // DataTable
        public String VrednostDataTable { get; set; }
    }
    [Serializable]
    public class IzvrsenjeZadatkaParamDto
    {
        public int? jezik_id { get; set; }
        public int? kor_id { get; set; }

        public long? fk_event { get; set; }
        public Guid? guid_event { get; set; }
        public int? fk_OJ { get; set; }
    }
    /// <summary>
    /// Deskriptor izvrsenja operacije
    /// Za upotrebu se mora proslediti u SP Toolbox-a, koji ce ga izvrsiti i popuniti Fk_ID osnovne operacije
    /// </summary>
    public class Operacija_Wizard_Dto
    {
        public System.Nullable<long> Fk_Id { get; set; }
        public bool DaLiNovi { get; set; }
        public bool DaLiZakljucan { get; set; }

        // osnovni procedura
        public long Fk_ID_Novi { get; set; }
        public string NazivFkIdNoviParam { get; set; }
        public string NazivFkIdParam { get; set; }

        public bool DaLiOdgovor { get; set; }
        public ElementiProcedure_Dto ElementiProcedureStart { get; set; }
        public List<KorakOperacije_Wizard_Dto> Koraci { get; set; }
        public ElementiProcedure_Dto ElementiProcedureFinish { get; set; }
    }
    [Serializable]
    public class KorakOperacije_Wizard_Dto
    {
        public int ID { get; set; }
        public string Naziv { get; set; }
        public ElementiProcedure_Dto ElementiSP { get; set; }
    }
    public class ElementiProcedure_Dto
    {
        public string Procedura { get; set; }
        public List<ParametriSPDto> ParametriProcedure { get; set; }
        public List<string> OutParametri { get; set; } // Lista parametara koji vracaju outpute

        public void FormirajElementeProcedure(string xNazivProc, object[,] xParametri, List<EpH_OutputParameter> xOutParametri)
        {
            // Both lists are rebuilt on every call, so a second call replaces the earlier
            // parameters instead of appending to them.
            ParametriProcedure = new List<ParametriSPDto>();

            this.Procedura = xNazivProc;
            // xParametri.Length counts every cell of the two-dimensional array. Halving it gives
            // the row count only when the array has two columns, so 3 rows give Length 6 and 3
            // iterations.
            for (int i = 0; i < xParametri.Length / 2; i++)
            {
                // Column 0 holds the parameter name and column 1 its value, and FormirajParam
                // takes the value first. A null name cell throws on ToString.
                ParametriSPDto ppar = HOToolboxHelper.FormirajParam(xParametri[i, 1], xParametri[i, 0].ToString());
                ParametriProcedure.Add(ppar);
            }

            this.OutParametri = new List<string>();
            // Only PARAMETER_NAME is kept from each output parameter. A null xOutParametri throws
            // here.
            foreach (EpH_OutputParameter item in xOutParametri)
            {
                this.OutParametri.Add(item.PARAMETER_NAME);
            }
        }

    }

    public class IR_RetVal_Dto
    {
        public long? ID_64 { get; set; }
        public int? ID_32 { get; set; }
        public string Name { get; set; }
    }
    public class IR_Mail_Dto
    {
        public int sifra_preduzeca { get; set; }
        public int jezik_id { get; set; }
        public int kor_id { get; set; }
        public bool DaLiZakljucan { get; set; }
        public bool DaLiOdgovor { get; set; }
        public long Fk_Id { get; set; }

      }

     
    #region Slanje Azu poruke
   
    public class RetValAzu : Dictionary<string, RetValValue>
    {
        public RetValAzu()
        {
            this.Clear();
            // The constructor always seeds the @RETVAL entry, so the indexer in setRetval finds it
            // unless a caller removes that key.
            this.Add("@RETVAL", new RetValValue(SqlDbType.Int, null));
        }

        public void setRetval(int retval)
        {
            this["@RETVAL"].val = retval;
        }

        public int getRetval()
        {
            try
            {
                // Any exception, including a missing key or a value that fails to convert, returns
                // 0. A stored 0 and a failed read therefore look the same to the caller.
                return base["@RETVAL"].val.AspToInt32();
            }
            catch
            {
                return 0;
            }
        }
    }
   
    public class RetValValue
    {
        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="_type">Tip koji odgovara tipu podatka u bazi</param>
        /// <param name="_len">Ako je null, umece se veliki broj za varchar i nvarchar </param>
        public RetValValue(SqlDbType _type, int? _len)
        {
            this.type = _type;
            // When _len is null, len keeps its default of 0.
            if (_len.HasValue) this.len = _len.Value;
            // The value starts as DBNull rather than null, so a value that was never set stands
            // for SQL NULL.
            this.val = Convert.DBNull;
        }

        public SqlDbType type{get; set;}
        public int len { get; set; }
        public object val { get; set; }
    }
    #endregion
    /// <summary>
    /// Request model za import kursne liste zemalja od NBS-a posle potvrde korisnika u UI-ju.
    /// </summary>
    [Serializable]
    public class KursnaListaNBSImportRequestDto
    {
        public int SifraPreduzeca { get; set; }
        public int JezikId { get; set; }
        public int KorId { get; set; }
        public DateTime? Datum { get; set; }
    }

    /// <summary>
    /// Response model za import kursne liste zemalja od NBS-a.
    /// Obuhvata statistiku uvoza, status operacije i greske za logovanje u service sloju.
    /// </summary>
    [Serializable]
    public class KursnaListaNBSImportResultDto
    {
        public KursnaListaNBSImportResultDto()
        {
            // The text fields start empty, so a new result never carries null messages.
            this.Poruka = string.Empty;
            this.GreskaDetalji = string.Empty;
            this.RawOdgovorNBS = string.Empty;
        }

        public bool Uspesno { get; set; }
        public int BrojUvezenihValuta { get; set; }
        public int BrojPronadjenihValuta { get; set; }
        public string Poruka { get; set; }
        public string GreskaDetalji { get; set; }
        public DateTime DatumKursneListe { get; set; }
        public string RawOdgovorNBS { get; set; }
        public int BrojVecPostojecihValuta { get; set; }
    }

    /// <summary>
    /// Request model za preview valutnih kurseva u periodu.
    /// </summary>
    [Serializable]
    public class NBSPreviewValutaPeriodRequestDto
    {
        public NBSPreviewValutaPeriodRequestDto()
        {
            // SifraAlfa starts empty, not null, until the caller sets a currency code.
            this.SifraAlfa = string.Empty;
        }

        public int SifraPreduzeca { get; set; }
        public int JezikId { get; set; }
        public string SifraAlfa { get; set; }
        public DateTime DatumOd { get; set; }
        public DateTime DatumDo { get; set; }
    }

    /// <summary>
    /// Jedan red kursa za prikaz u preview prozoru.
    /// </summary>
    [Serializable]
    public class NBSPreviewValutaRedDto
    {
        public DateTime Datum { get; set; }
        public double Kupovni { get; set; }
        public double Srednji { get; set; }
        public double Prodajni { get; set; }
    }

    /// <summary>
    /// Response model za preview valute u periodu.
    /// </summary>
    [Serializable]
    public class NBSPreviewValutaPeriodResultDto
    {
        public NBSPreviewValutaPeriodResultDto()
        {
            this.GreskaDetalji = string.Empty;
            this.SifraAlfa = string.Empty;
            // Redovi starts as an empty list, so callers can iterate it even when no rows were
            // added.
            this.Redovi = new List<NBSPreviewValutaRedDto>();
        }

        public bool Uspesno { get; set; }
        public string GreskaDetalji { get; set; }
        public string SifraAlfa { get; set; }
        public List<NBSPreviewValutaRedDto> Redovi { get; set; }
    }

    /// <summary>
    /// Request model za upload cenovnika iz AdvanceToolbox-a ka API-ju.
    /// </summary>
    [Serializable]
    public class UploadCenovnikaRequestDto
    {
        public string FileName { get; set; }
        public byte[] FileBytes { get; set; }
        public DataTable Data { get; set; }
        public int SifraPreduzeca { get; set; }
        public string NazivPreduzeca { get; set; }
        public int JezikId { get; set; }
        public int KorisnikId { get; set; }
        public int FkSt876 { get; set; }
    }

    /// <summary>
    /// Response model za upload cenovnika iz AdvanceToolbox-a ka API-ju.
    /// </summary>
    [Serializable]
    public class UploadCenovnikaResultDto
    {
        public UploadCenovnikaResultDto()
        {
            this.Poruka = string.Empty;
            this.GreskaDetalji = string.Empty;
        }

        public bool Uspesno { get; set; }
        public int StatusCode { get; set; }
        public string Poruka { get; set; }
        public string GreskaDetalji { get; set; }
    }
}
