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

-- Business partners (sp_GetPartner_NazivPIBRegBrojPDVMBR). sifra_preduzeca NULL = every company.
CREATE TABLE IF NOT EXISTS Partner (
    id               INTEGER PRIMARY KEY,
    sifra            NVARCHAR(50),
    naziv            NVARCHAR(200),
    poreski_broj     NVARCHAR(20),
    registarski_broj NVARCHAR(20),
    pdv_broj         NVARCHAR(20),
    maticni_broj     NVARCHAR(20),
    sifra_preduzeca  INTEGER
);
