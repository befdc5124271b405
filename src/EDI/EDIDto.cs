using System;

namespace BibliotekaKlasa
{
    /// <summary>
    /// Status dokumenta kako ga vraća EDI servis (Global/GetStatusEDI).
    /// </summary>
    public class InvoiceStatusDto
    {
        public bool isError { get; set; }
        public string error { get; set; }
        /// <summary>Status razmene koji se upisuje dokumentu (npr. HubieExportedEDI).</summary>
        public string StatusExt { get; set; }
        /// <summary>ID statusa dokumenta na stranom sistemu (SEF).</summary>
        public int? StatusID { get; set; }
        public long? HeaderID { get; set; }
    }

    /// <summary>
    /// Dan za sinhronizaciju: koliko puta su izlazi i ulazi sinhronizovani (0 nije, negativno greška).
    /// </summary>
    public class DayForSync
    {
        public DateTime day { get; set; }
        public int synced_OUT { get; set; }
        public int synced_IN { get; set; }
        public string subscribe_key { get; set; }
    }

    /// <summary>
    /// Šta dnevna rutina radi za dan: sinhronizacija izlaza, ulaza i pretplata.
    /// </summary>
    public class SegmentiDnevneRutine
    {
        public DateTime dan { get; set; }
        public bool Sinhronizacija_Izlaz { get; set; }
        public bool Sinhronizacija_Ulaz { get; set; }
        public bool Subscribe { get; set; }
    }

    /// <summary>
    /// Dodatni podaci dokumenta koji se pre slanja upisuju u bazu (ugovor, narudžbenica, CRF).
    /// Neupisana vrednost (null) znači da procedura uzima svoju podrazumevanu.
    /// </summary>
    public class DodatniPodaci
    {
        public string BrojUgovora { get; set; }
        public string BrojNarudzbenice { get; set; }
        public bool? ideNaCRF { get; set; }
    }

    /// <summary>
    /// Filteri za dohvatanje faktura sa servisa: period, status, samo nove i smer (6120 izlazne, 6121 ulazne).
    /// </summary>
    public class GetFakture_Filteri
    {
        public DateTime? datum_od { get; set; }
        public DateTime? datum_do { get; set; }
        public bool? samo_nove { get; set; }
        /// <summary>Status fakture na sistemu e-faktura; null su sve.</summary>
        public StatusFaktureEF? status { get; set; }
        public int fk_st_667 { get; set; }

        /// <summary>Naziv statusa za upit; null kada nije zadat.</summary>
        public string getStatusStr()
        {
            return status.HasValue ? status.Value.ToString() : null;
        }

        /// <summary>Grupa ruta servisa: Export za izlazne (6120), inače Import.</summary>
        public string getGetAPIGroup()
        {
            return fk_st_667 == 6120 ? "Export" : "Import";
        }
    }

    /// <summary>
    /// Fajl priložen uz eDokument (podatak je sadržaj u zadatom kodiranju, npr. base64).
    /// </summary>
    public class EpH_eDokument_Fajl
    {
        public string Broj { get; set; }
        public string Naziv { get; set; }
        public string MimeCode { get; set; }
        public string Encoding { get; set; }
        public string Data { get; set; }
    }

    /// <summary>
    /// Zahtev za promenu statusa dokumenta (application response): vrsta, komentar i fajl (base64).
    /// </summary>
    public class Application_Response_Data
    {
        public App_Response_Type type { get; set; }
        public string comment { get; set; }
        public string base64file { get; set; }
    }

    /// <summary>
    /// Prihvatanje/odbijanje ulazne fakture i njegov ishod (isError, message).
    /// </summary>
    public class AcceptRejectInvoiceSummary
    {
        public bool accepted { get; set; }
        public string comment { get; set; }
        public string rejectReasonCode { get; set; }
        public long invoiceId { get; set; }
        public string euid { get; set; }
        public long headerId { get; set; }
        public int connectionID { get; set; }
        /// <summary>Nivo likvidature na kome se odlučuje.</summary>
        public NivoLikvidature level { get; set; }
        public long fk_delovodnikEDI { get; set; }
        public AcceptRejectDodatneAktivnosti dodatneAktivnostiLikvidatura { get; set; }
        public bool isError { get; set; }
        public string message { get; set; }
    }
}
