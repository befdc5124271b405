namespace EpH_RacunQRScraper { }
