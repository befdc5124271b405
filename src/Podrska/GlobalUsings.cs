// TipDizanjaGreske je tip domaćina (Europos.Fiscal.Common); fajlovi biblioteke ga navode bez
// prostora imena, pa ga ovaj alias čini dostupnim u celom sklopu kao isti tip.
global using TipDizanjaGreske = Europos.Fiscal.Common.TipDizanjaGreske;
