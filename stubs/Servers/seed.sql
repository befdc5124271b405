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
