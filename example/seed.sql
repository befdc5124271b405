-- Sample data of the example: static item configuration ({http} is the HTTP stand-ins' address).
INSERT INTO StaticneStavkeKonfiguracija (id, fk_StaticneStavke, parametar1, sifra_preduzeca) VALUES (1, 9378, N'0700~^2000', NULL);
-- Calendar notifications every minute; one task event of the example user later today.
INSERT INTO StaticneStavkeKonfiguracija (id, fk_StaticneStavke, parametar1, sifra_preduzeca) VALUES (2, 9370, N'1', NULL);
INSERT INTO ZadatakEvent (id, kor_id, NazivEventa, Start, [End]) VALUES (1, 1, N'Prijem robe', datetime('now', 'localtime', '+1 hour'), datetime('now', 'localtime', '+2 hours'));
INSERT INTO StaticneStavkeKonfiguracija (id, fk_StaticneStavke, parametar1, sifra_preduzeca) VALUES (3, 8966, N'{http}/hotoolbox', NULL);
-- The partner of the NBS lookup (Ctrl+Space on the window).
INSERT INTO Partner (id, sifra, naziv, poreski_broj, maticni_broj) VALUES (1, N'1001', N'Kupac d.o.o.', N'101234567', N'07654321');
