-- Stand-in for the ERP database schema: the tables the stand-in procedures use. Run at every start
-- (CREATE ... IF NOT EXISTS); tests put rows in with plain INSERT over TDS or a --seed script.

-- Configuration rows of static items (sp_PageStaticneStavkeKonfiguracija).
-- sifra_preduzeca NULL = valid for every company.
CREATE TABLE IF NOT EXISTS StaticneStavkeKonfiguracija (
    id                INTEGER PRIMARY KEY,
    fk_StaticneStavke INTEGER NOT NULL,
    parametar1        NVARCHAR(4000),
    sifra_preduzeca   INTEGER
);

-- Items done by sp_ObradiStavkeSaNapretkom.
CREATE TABLE IF NOT EXISTS ObradjeneStavke (
    redni_broj INTEGER PRIMARY KEY,
    id         INTEGER,
    obradjeno  DATETIME
);

-- Planner: task specifications, their events in users' calendars, and the extra data of a task
-- (sp_ProveraDaLiImaNestoZakazano_ZadatakEvent, sp_GetDodatniPodaciZadatak_Tabela).
-- tip / deo are EpH_EventVrstaZadatka values (1 = requisition by proposal; 101 supplier, 102 warehouse).
CREATE TABLE IF NOT EXISTS ZadatakSpecifikacija (
    id              INTEGER PRIMARY KEY,
    tip             INTEGER NOT NULL,
    sifra_preduzeca INTEGER
);
CREATE TABLE IF NOT EXISTS ZadatakEvent (
    id                    INTEGER PRIMARY KEY,
    fk_ZadatakSpecifikacija INTEGER,
    kor_id                INTEGER NOT NULL,
    sifra_preduzeca       INTEGER,
    NazivEventa           NVARCHAR(200),
    Start                 DATETIME NOT NULL,
    [End]                 DATETIME NOT NULL,
    Zavrsen               BIT DEFAULT 0
);
CREATE TABLE IF NOT EXISTS ZadatakDodatniPodatak (
    fk_ZadatakSpecifikacija INTEGER NOT NULL,
    deo                   INTEGER NOT NULL,
    fk                    INTEGER,
    sifra                 NVARCHAR(50),
    naziv                 NVARCHAR(200),
    fk_st_22              INTEGER,
    naziv_fk_st_22        NVARCHAR(200)
);

-- Automation events by type (sp_GetEventNameByType_Automatika) and the events / calendar tasks the
-- HO Toolbox API was asked to run (routes Global/WakeUpAuto, Global/IzvrsiZadatak_Kalendar).
CREATE TABLE IF NOT EXISTS AutomatikaEvent (
    tip   NVARCHAR(50) PRIMARY KEY,
    naziv NVARCHAR(100)
);
CREATE TABLE IF NOT EXISTS AutomatikaPokretanja (
    id         INTEGER PRIMARY KEY,
    EventName  NVARCHAR(100),
    fk_event   BIGINT,
    guid_event NVARCHAR(36),
    fk_OJ      INTEGER,
    kor_id     INTEGER,
    vreme      DATETIME
);

-- Connections (fn_GetIdKonekcije: code -> id) and their parameters (sp_VratiParametreKonekcije):
-- Fk_Stat_Stavke says which parameter a row holds (6999: Azure blob container SAS URL).
CREATE TABLE IF NOT EXISTS Konekcija (
    id    INTEGER PRIMARY KEY,
    sifra INTEGER,
    naziv NVARCHAR(100)
);
CREATE TABLE IF NOT EXISTS KonekcijaParametar (
    id             INTEGER PRIMARY KEY,
    fk_Konekcija   INTEGER,
    fk_st_708      INTEGER,
    Fk_Stat_Stavke INTEGER,
    Podatak        NVARCHAR(4000)
);

-- Contracts' Word templates and custom property values (sp_GetUgovorPropertiesAndWordTemp_VFP).
CREATE TABLE IF NOT EXISTS UgovorWordTemplate (
    fk_ugovor    BIGINT PRIMARY KEY,
    WordTempFile VARBINARY(MAX),
    FileName     NVARCHAR(260)
);
CREATE TABLE IF NOT EXISTS UgovorProperty (
    id            INTEGER PRIMARY KEY,
    fk_ugovor     BIGINT,
    PropertyName  NVARCHAR(100),
    PropertyValue NVARCHAR(4000)
);

-- SEOP outgoing delivery notes and their items (sp_SEOP_VratiPodatkeIzlazneOtpremnice_BO).
CREATE TABLE IF NOT EXISTS SEOP_Otpremnica (
    pk_id           INTEGER PRIMARY KEY,
    guid_dokumenta  NVARCHAR(36),
    sifra_preduzeca INTEGER,
    fk_OJ           INTEGER,
    broj_dokumenta  NVARCHAR(50),
    datum           DATETIME,
    partner_pib     NVARCHAR(20),
    status          NVARCHAR(20)
);
CREATE TABLE IF NOT EXISTS SEOP_OtpremnicaStavka (
    id            INTEGER PRIMARY KEY,
    fk_otpremnica INTEGER,
    rb            INTEGER,
    sifra_artikla NVARCHAR(50),
    naziv         NVARCHAR(200),
    kolicina      DECIMAL(18,3),
    jm            NVARCHAR(10)
);

-- Internal complaints (sp_IR_*): documents of kind fk_st_448 (2487 receipt, 2488 answer,
-- 2489 complaint; fk_veza: the receipt of a complaint, the complaint of an answer), their items,
-- follow-up documents and the mails sent about them.
CREATE TABLE IF NOT EXISTS IR_Dokument (
    pk_id           INTEGER PRIMARY KEY,
    pk_guid_id      NVARCHAR(36),
    fk_st_448       INTEGER,
    fk_veza         BIGINT,
    sifra_preduzeca INTEGER,
    kor_id          INTEGER,
    datum           DATETIME,
    napomena        NVARCHAR(4000),
    zakljucan       BIT DEFAULT 0,
    storniran       BIT DEFAULT 0
);
CREATE TABLE IF NOT EXISTS IR_Stavka (
    pk_id         INTEGER PRIMARY KEY,
    fk_dokument   BIGINT,
    sifra_artikla NVARCHAR(50),
    kolicina      DECIMAL(18,3),
    opis          NVARCHAR(4000)
);
CREATE TABLE IF NOT EXISTS IR_PosledicniDokument (
    pk_id          INTEGER PRIMARY KEY,
    fk_dokument    BIGINT,
    guid_dokumenta NVARCHAR(36),
    vrsta          NVARCHAR(50),
    datum          DATETIME
);
CREATE TABLE IF NOT EXISTS IR_Mail (
    pk_id       INTEGER PRIMARY KEY,
    fk_dokument BIGINT,
    kor_id      INTEGER,
    zakljucan   BIT,
    odgovor     BIT,
    poslato     DATETIME
);

-- Exchange rates as the National Bank (NBS) publishes them, and the companies' lists imported from
-- them through the HO Toolbox API (KursnaListaNBS routes).
CREATE TABLE IF NOT EXISTS NBS_Kursevi (
    datum      DATE,
    sifra_alfa NVARCHAR(3),
    kupovni    DECIMAL(18,4),
    srednji    DECIMAL(18,4),
    prodajni   DECIMAL(18,4)
);
CREATE TABLE IF NOT EXISTS KursnaLista (
    sifra_preduzeca INTEGER,
    datum           DATE,
    sifra_alfa      NVARCHAR(3),
    kupovni         DECIMAL(18,4),
    srednji         DECIMAL(18,4),
    prodajni        DECIMAL(18,4),
    kor_id          INTEGER,
    PRIMARY KEY (sifra_preduzeca, datum, sifra_alfa)
);

-- Saved grid column layouts (templates) per company, form and user (sp_PageDataGridColumnsLayout):
-- one row per column a template shows.
CREATE TABLE IF NOT EXISTS DataGridColumnsLayout (
    id              INTEGER NOT NULL,
    sifra_preduzeca INTEGER,
    fk_forma        INTEGER,
    kor_id          INTEGER,
    DataGridName    NVARCHAR(128),
    DataGridIndex   INTEGER,
    TemplateName    NVARCHAR(128),
    DaLiDefault     BIT DEFAULT 0,
    ColumnName      NVARCHAR(128)
);

-- Business partners (sp_GetPartner_NazivPIBRegBrojPDVMBR; address, place and JBKJS for the EDI
-- documents). sifra_preduzeca NULL = every company.
CREATE TABLE IF NOT EXISTS Partner (
    id               INTEGER PRIMARY KEY,
    sifra            NVARCHAR(50),
    naziv            NVARCHAR(200),
    poreski_broj     NVARCHAR(20),
    registarski_broj NVARCHAR(20),
    pdv_broj         NVARCHAR(20),
    maticni_broj     NVARCHAR(20),
    sifra_preduzeca  INTEGER,
    adresa           NVARCHAR(200),
    mesto            NVARCHAR(100),
    jbkjs            NVARCHAR(20)
);

-- E-invoicing (EDI): the documents the client sends, with their partners, items and print
-- attachments; the company's own data; EDI connections per provider (fk_st_706).
-- Dokument.fk_storniran: on a reversing (storno) document, the id of the original it reverses.
CREATE TABLE IF NOT EXISTS Preduzece (
    sifra        INTEGER PRIMARY KEY,
    naziv        NVARCHAR(200),
    pib          NVARCHAR(20),
    maticni_broj NVARCHAR(20),
    adresa       NVARCHAR(200),
    mesto        NVARCHAR(100),
    racun        NVARCHAR(50)
);
CREATE TABLE IF NOT EXISTS Dokument (
    id              INTEGER PRIMARY KEY,
    fk_st_666       INTEGER NOT NULL,
    sifra_preduzeca INTEGER,
    broj            NVARCHAR(50),
    datum           DATETIME,
    fk_partner      INTEGER,
    guid            UNIQUEIDENTIFIER,
    fk_tip          INTEGER,
    naziv_tip       NVARCHAR(100),
    fk_st_707       INTEGER,
    fk_orgJed       INTEGER,
    zaEvidenciju    NVARCHAR(10),
    fk_storniran    INTEGER,
    komentar_storno NVARCHAR(500),
    napomena        NVARCHAR(500)
);
CREATE TABLE IF NOT EXISTS DokumentStavka (
    fk_dokument INTEGER NOT NULL,
    rb          INTEGER,
    naziv       NVARCHAR(200),
    jm          NVARCHAR(10),
    kolicina    DECIMAL(18,3),
    cena        DECIMAL(18,2),
    rabat       DECIMAL(18,2) DEFAULT 0,
    pdv_stopa   DECIMAL(5,2)
);
CREATE TABLE IF NOT EXISTS DokumentPrilog (
    guid        UNIQUEIDENTIFIER,
    fk_dokument INTEGER,
    fk_st_666   INTEGER,
    naziv       NVARCHAR(200),
    mime        NVARCHAR(100),
    sadrzaj     NVARCHAR(4000),
    vreme       DATETIME DEFAULT CURRENT_TIMESTAMP
);
CREATE TABLE IF NOT EXISTS EDIKonekcija (
    id              INTEGER PRIMARY KEY,
    fk_st_706       INTEGER NOT NULL,
    sifra_preduzeca INTEGER
);
-- EDI state of a document (fk_id, fk_st_666 kind, fk_st_667 direction 6120 out / 6121 in):
-- exchange status, foreign (SEF) status, header on the EDI service, last error; u_toku = 1 while
-- a communication is started (sp_ZapocniKomunikacijuEDI) and not yet recorded.
CREATE TABLE IF NOT EXISTS EDIDokument (
    id              INTEGER PRIMARY KEY,
    fk_id           INTEGER NOT NULL,
    fk_st_666       INTEGER NOT NULL,
    fk_st_667       INTEGER NOT NULL,
    fk_st_706       INTEGER,
    guid            UNIQUEIDENTIFIER,
    fk_Konekcija    INTEGER,
    status          NVARCHAR(50),
    fk_stranistatus INTEGER,
    fk_header       INTEGER,
    VremeRazmene    DATETIME,
    error           NVARCHAR(4000),
    Code            INTEGER,
    JSON_Zahteva    NVARCHAR(4000),
    podatak         NVARCHAR(100),
    fk_id_veza      INTEGER,
    u_toku          BIT DEFAULT 0,
    kor_id          INTEGER
);
CREATE TABLE IF NOT EXISTS EDILog (
    rb               INTEGER PRIMARY KEY,
    Tabela           NVARCHAR(50),
    fk_GUID          UNIQUEIDENTIFIER,
    ID               INTEGER,
    Analitika        INTEGER,
    DodatnaAnalitika INTEGER,
    Aktivnost        NVARCHAR(200),
    Opis             NVARCHAR(4000),
    DodatniPodatak   NVARCHAR(50),
    DodatniPodatak1  NVARCHAR(100),
    DodatniPodatak2  NVARCHAR(100),
    kor_id           INTEGER,
    vreme            DATETIME DEFAULT CURRENT_TIMESTAMP
);
CREATE TABLE IF NOT EXISTS EDIDodatniPodaci (
    fk_id        INTEGER NOT NULL,
    fk_st_666    INTEGER NOT NULL,
    ugovor       NVARCHAR(100),
    narudzbenica NVARCHAR(100),
    IdeNaCRF     BIT
);
-- VAT records: summary records (fk_st_666 8448) and EPP records (8846), with their lines.
CREATE TABLE IF NOT EXISTS Evidencija (
    id                  INTEGER PRIMARY KEY,
    fk_st_666           INTEGER NOT NULL,
    broj                NVARCHAR(50),
    period_od           DATETIME,
    period_do           DATETIME,
    osnovica            DECIMAL(18,2),
    pdv                 DECIMAL(18,2),
    osnovica_bez_naknade DECIMAL(18,2) DEFAULT 0,
    avans               DECIMAL(18,2) DEFAULT 0
);
CREATE TABLE IF NOT EXISTS EvidencijaStavka (
    fk_evidencija INTEGER NOT NULL,
    rb            INTEGER,
    opis          NVARCHAR(200),
    osnovica      DECIMAL(18,2),
    pdv           DECIMAL(18,2)
);
-- Other e-documents (fk_st_666 8919), among them the VAT notices about incoming invoices
-- (fk_racun, fk_header_IN), and the incoming invoices that may get a notice.
CREATE TABLE IF NOT EXISTS EDokumentOstalo (
    id                   INTEGER PRIMARY KEY,
    broj                 NVARCHAR(50),
    naziv                NVARCHAR(200),
    datum                DATETIME,
    fk_partner           INTEGER,
    fk_st_706            INTEGER,
    fk_racun             INTEGER,
    fk_header_IN         INTEGER,
    Porez                DECIMAL(18,2),
    Komentar             NVARCHAR(500),
    Izvor                INTEGER,
    Osnova               INTEGER,
    TipIzvornogDokumenta INTEGER,
    fk_st_666            INTEGER,
    fk_st_645            INTEGER,
    fk_id                INTEGER,
    PeriodDatumOd        DATETIME,
    PeriodDatumDo        DATETIME,
    kor_id               INTEGER
);
CREATE TABLE IF NOT EXISTS UlaznaFaktura (
    id              INTEGER PRIMARY KEY,
    broj            NVARCHAR(50),
    datum           DATETIME,
    BrojEvidencije  INTEGER,
    DatumEvidencije DATETIME,
    fk_pg           INTEGER,
    fk_partner      INTEGER,
    fk_header_IN    INTEGER,
    Porez           DECIMAL(18,2),
    LikvidiranCeo   BIT DEFAULT 0,
    LikvidiranTrans BIT DEFAULT 0,
    TransCnt        INTEGER DEFAULT 0,
    LikTransCnt     INTEGER DEFAULT 0
);

-- Received e-documents as the EDI service writes them into the ERP (EDI registry, "delovodnik"):
-- the tax system's header, external id, supplier, amount and status of each incoming invoice or
-- delivery note, and whether its liquidation is finished; the decisions recorded on them
-- (nivo: liquidation level 1-3, NULL when decided directly).
CREATE TABLE IF NOT EXISTS DelovodnikEDI (
    id              INTEGER PRIMARY KEY,
    fk_header       INTEGER,
    id_ext          NVARCHAR(50),
    connection_id   INTEGER,
    vrsta           NVARCHAR(20),
    broj            NVARCHAR(50),
    datum           DATETIME,
    pib             NVARCHAR(20),
    naziv           NVARCHAR(200),
    iznos           DECIMAL(18,2),
    status          NVARCHAR(20),
    fk_stranistatus INTEGER,
    komentar        NVARCHAR(500),
    likvidiran      BIT DEFAULT 0,
    vreme           DATETIME
);
CREATE TABLE IF NOT EXISTS DelovodnikEDIOdobrenje (
    id               INTEGER PRIMARY KEY,
    fk_delovodnikEDI INTEGER,
    nivo             INTEGER,
    odobreno         BIT,
    komentar         NVARCHAR(500),
    kor_id           INTEGER,
    vreme            DATETIME
);

-- The EDI Connect service's own data (its "EDI database"), kept by the HTTP stand-in under /edi:
-- the documents it was given and those the tax system holds for the company (one header each,
-- smer OUT sent / IN received, with the external id the tax system gave it, the document's date,
-- partner, amount and status there) and its activities (requests executed later, daily syncs).
-- Tests put received documents in as rows with smer 'IN' (vrsta Faktura, Obavestenje, Otpremnica,
-- Prijemnica; status New).
CREATE TABLE IF NOT EXISTS EDI_Header (
    header_id        INTEGER PRIMARY KEY,
    id_ext           NVARCHAR(50),
    vrsta            NVARCHAR(20),
    smer             NVARCHAR(3) DEFAULT 'OUT',
    datum            NVARCHAR(10),
    pib              NVARCHAR(20),
    naziv            NVARCHAR(200),
    iznos            DECIMAL(18,2),
    fk_dokument      INTEGER,
    fk_st_666        INTEGER,
    guid             NVARCHAR(36),
    connection_id    INTEGER,
    broj             NVARCHAR(50),
    status           NVARCHAR(20),
    storno_broj      NVARCHAR(50),
    komentar         NVARCHAR(500),
    verzija          NVARCHAR(10),
    sadrzaj          NVARCHAR(4000),
    kor_id           INTEGER,
    vreme            DATETIME,
    osvezeno         DATETIME,
    broj_osvezavanja INTEGER DEFAULT 0
);
CREATE TABLE IF NOT EXISTS EDI_Aktivnost (
    id            INTEGER PRIMARY KEY,
    tip           NVARCHAR(50),
    header_id     INTEGER,
    connection_id INTEGER,
    podatak       NVARCHAR(4000),
    status        NVARCHAR(20),
    kor_id        INTEGER,
    vreme         DATETIME,
    zavrseno      DATETIME
);
