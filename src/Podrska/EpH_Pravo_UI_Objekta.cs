using System;
using System.Data;

namespace BibliotekaKlasa
{
    /// <summary>
    /// Jedno pravo grupe na UI objekat (statička stavka 765 je vrsta prava).
    /// </summary>
    [Serializable()]
    public class EpH_Pravo_UI_Objekta
    {
        public int fk_St_765 { get; set; }

        public EpH_Pravo_UI_Objekta(DataRow dr)
        {
            if (dr != null && dr.Table.Columns.Contains("fk_St_765"))
                fk_St_765 = dr["fk_St_765"].AspToInt32();
        }
    }

    /// <summary>
    /// Kultura aplikacije zadata LCID-om.
    /// </summary>
    public class EpH_CultureInfo
    {
        public System.Globalization.CultureInfo AspCurrentCulture { get; private set; }

        public EpH_CultureInfo(int lcid)
        {
            AspCurrentCulture = new System.Globalization.CultureInfo(lcid);
        }
    }

    /// <summary>
    /// Podaci o aktivnoj formi domaćina (ID forme se koristi za čuvanje rasporeda kolona).
    /// </summary>
    public class EpH_ActiveFormData
    {
        public int FORM_ID { get; set; }
    }
}
