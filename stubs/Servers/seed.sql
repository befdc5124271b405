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
