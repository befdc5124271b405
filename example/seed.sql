-- Sample data of the example: static item configuration ({http} is the HTTP stand-ins' address).
INSERT INTO StaticneStavkeKonfiguracija (id, fk_StaticneStavke, parametar1, sifra_preduzeca) VALUES (1, 9378, N'0700~^2000', NULL);
INSERT INTO StaticneStavkeKonfiguracija (id, fk_StaticneStavke, parametar1, sifra_preduzeca) VALUES (2, 8966, N'{http}/hotoolbox', NULL);
