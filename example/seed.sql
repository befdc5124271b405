-- Sample data of the example: static item configuration ({http} is the HTTP stand-ins' address).
INSERT INTO StaticneStavkeKonfiguracija (id, fk_StaticneStavke, parametar1, sifra_preduzeca) VALUES (1, 9378, N'0700~^2000', NULL);
-- Calendar notifications every minute; one task event of the example user later today.
INSERT INTO StaticneStavkeKonfiguracija (id, fk_StaticneStavke, parametar1, sifra_preduzeca) VALUES (2, 9370, N'1', NULL);
INSERT INTO ZadatakEvent (id, kor_id, NazivEventa, Start, [End]) VALUES (1, 1, N'Prijem robe', datetime('now', 'localtime', '+1 hour'), datetime('now', 'localtime', '+2 hours'));
INSERT INTO StaticneStavkeKonfiguracija (id, fk_StaticneStavke, parametar1, sifra_preduzeca) VALUES (3, 8966, N'{http}/hotoolbox', NULL);
-- The partner of the NBS lookup (Ctrl+Space on the window).
INSERT INTO Partner (id, sifra, naziv, poreski_broj, maticni_broj) VALUES (1, N'1001', N'Kupac d.o.o.', N'101234567', N'07654321');
-- E-invoicing: EDI Connect API at the stand-in (8013), country for the print (1736), 429 replies only
-- logged (9409), annulment allowed (9692), and one invoice to partner 1 (sent through the HO toolbox, 8966).
INSERT INTO StaticneStavkeKonfiguracija (id, fk_StaticneStavke, parametar1, sifra_preduzeca) VALUES (10, 8013, N'{http}/edi', NULL), (11, 1736, N'688', NULL), (12, 9409, N'1', NULL), (13, 9692, N'0', NULL);
INSERT INTO Preduzece (sifra, naziv, pib, maticni_broj, adresa, mesto, racun) VALUES (1, N'Primer d.o.o.', N'100000001', N'20000001', N'Glavna 1', N'Beograd', N'160-1-11');
INSERT INTO EDIKonekcija (id, fk_st_706, sifra_preduzeca) VALUES (1, 7592, 1);
INSERT INTO Dokument (id, fk_st_666, sifra_preduzeca, broj, datum, fk_partner, naziv_tip) VALUES (1, 6119, 1, N'F-1', datetime('now', 'localtime'), 1, N'Faktura');
INSERT INTO DokumentStavka (fk_dokument, rb, naziv, jm, kolicina, cena, pdv_stopa) VALUES (1, 1, N'Roba', N'kom', 2, 100, 20);
