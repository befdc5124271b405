// Imena domaćina kako ih EDI fajlovi zovu bez punog imenskog prostora: sesija (Albeno.Init, isto što
// i Europos.Init) kao Init ("Init.AktivanKorisnik.ID" uz using Albeno / using Europos), dijalozi kao
// HubieDialogs ("HubieDialogs.PorukaDlg") i podešavanja kao AppSettingsHelper.
global using Init = Albeno.Init;
global using HubieDialogs = Albeno.Windows.Controls.HubieDialogs;
global using AppSettingsHelper = Albeno.Systems.Configurations.AppSettingsHelper;
