global using TipDizanjaGreske = Europos.Fiscal.Common.TipDizanjaGreske;
