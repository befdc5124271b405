using System;
using System.Data;

namespace BibliotekaKlasa
{
    /// <summary>
    /// Prazne predefinisane tabele (isti oblik kao tabelarni tipovi baze zzTabela0..5) u koje se
    /// pune podaci za slanje proceduri ili servisu. Kolone: t{broj}_{tip}_{i}, tekst t{broj}_nvarchar{i}.
    /// </summary>
    public static class Table_Helper
    {
        private static DataTable Tabela(int broj, params object[] kolone)
        {
            DataTable dt = new DataTable("zzTabela" + broj);
            for (int i = 0; i < kolone.Length; i += 2)
                dt.Columns.Add("t" + broj + "_" + kolone[i], (Type)kolone[i + 1]);
            return dt;
        }

        /// <summary>Lista ID-eva.</summary>
        public static DataTable zzGetTabela0()
        {
            return Tabela(0, "int_0", typeof(int));
        }

        /// <summary>Celi brojevi i tekstovi (dodatni podaci zadatka).</summary>
        public static DataTable zzGetTabela1()
        {
            return Tabela(1, "int_0", typeof(int), "int_1", typeof(int), "int_2", typeof(int), "int_3", typeof(int),
                "nvarchar0", typeof(string), "nvarchar1", typeof(string), "nvarchar2", typeof(string));
        }

        /// <summary>Po jedna kolona svakog tipa (mapiranje redova grida).</summary>
        public static DataTable zzGetTabela4()
        {
            return Tabela(4, "smallint_0", typeof(short), "int_0", typeof(int), "bigint_0", typeof(long),
                "decimal_0", typeof(decimal), "decimal_1", typeof(decimal), "datetime_0", typeof(DateTime),
                "bit_0", typeof(bool), "time_0", typeof(TimeSpan), "nvarchar0", typeof(string), "nvarchar1", typeof(string));
        }

        /// <summary>Pet tekstova (npr. prilozi dokumenta: broj, naziv, MIME, kodiranje, sadržaj).</summary>
        public static DataTable zzGetTabela5()
        {
            return Tabela(5, "nvarchar0", typeof(string), "nvarchar1", typeof(string), "nvarchar2", typeof(string),
                "nvarchar3", typeof(string), "nvarchar4", typeof(string));
        }
    }

    public static partial class Class1
    {
        public static DataTable zzGetTabela5()
        {
            return Table_Helper.zzGetTabela5();
        }
    }
}
