-- Sample data of the example: static item configuration ({http} is the HTTP stand-ins' address).
INSERT INTO StaticneStavkeKonfiguracija (id, fk_StaticneStavke, parametar1, sifra_preduzeca) VALUES (1, 9378, N'0700~^2000', NULL);
-- Calendar notifications every minute; one task event of the example user later today.
INSERT INTO StaticneStavkeKonfiguracija (id, fk_StaticneStavke, parametar1, sifra_preduzeca) VALUES (2, 9370, N'1', NULL);
INSERT INTO ZadatakEvent (id, kor_id, NazivEventa, Start, [End]) VALUES (1, 1, N'Prijem robe', datetime('now', 'localtime', '+1 hour'), datetime('now', 'localtime', '+2 hours'));
-- E-invoicing: EDI Connect API at the stand-in (8013), no head-office toolbox (8966 empty), country
-- for the print (1736), 429 replies only logged (9409), annulment allowed (9692), and one invoice.
INSERT INTO StaticneStavkeKonfiguracija (id, fk_StaticneStavke, parametar1, sifra_preduzeca) VALUES (3, 8013, N'{http}/edi', NULL), (4, 8966, N'', NULL), (5, 1736, N'688', NULL), (6, 9409, N'1', NULL), (7, 9692, N'0', NULL);
INSERT INTO Preduzece (sifra, naziv, pib, maticni_broj, adresa, mesto, racun) VALUES (1, N'Primer d.o.o.', N'100000001', N'20000001', N'Glavna 1', N'Beograd', N'160-1-11');
INSERT INTO Partner (id, naziv, pib, maticni_broj, adresa, mesto) VALUES (1, N'Kupac d.o.o.', N'100000002', N'20000002', N'Druga 2', N'Novi Sad');
INSERT INTO EDIKonekcija (id, fk_st_706, sifra_preduzeca) VALUES (1, 7592, 1);
INSERT INTO Dokument (id, fk_st_666, sifra_preduzeca, broj, datum, fk_partner, naziv_tip) VALUES (1, 6119, 1, N'F-1', datetime('now', 'localtime'), 1, N'Faktura');
INSERT INTO DokumentStavka (fk_dokument, rb, naziv, jm, kolicina, cena, pdv_stopa) VALUES (1, 1, N'Roba', N'kom', 2, 100, 20);
