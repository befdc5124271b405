using System;
using System.Data;
using System.Reflection;

namespace BibliotekaKlasa
{
    public static class EpUtil
    {
        /// <summary>
        /// Puni javne upisive propertije objekta iz kolona reda istog imena (bez obzira na velika slova).
        /// DBNull i kolone kojih nema preskaču se; vrednost se konvertuje u tip propertija.
        /// </summary>
        public static void EpPopuniPropertijeKlase(Type tip, DataRow dr, object objekat)
        {
            foreach (PropertyInfo pi in tip.GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                if (!pi.CanWrite || !dr.Table.Columns.Contains(pi.Name))
                    continue;
                object v = dr[pi.Name];
                if (v == DBNull.Value)
                    continue;
                Type cilj = Nullable.GetUnderlyingType(pi.PropertyType) ?? pi.PropertyType;
                pi.SetValue(objekat, cilj.IsEnum ? Enum.ToObject(cilj, v) : Convert.ChangeType(v, cilj), null);
            }
        }
    }
}
