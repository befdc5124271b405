/*
 * Collects EpH_Pravo_UI_Objekta entries built one per DataTable row and lets callers pick out the
 * entries whose fk_St_765 matches a given value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

namespace BibliotekaKlasa
{
    /// <summary>
    /// Pomoćna klasa za čuvanje svih mogućih prava grupe na UI objekat
    /// </summary>
    [Serializable()]
    public class EpH_ListaPrava_UI_Objekata: List<EpH_Pravo_UI_Objekta>
    {
        public EpH_ListaPrava_UI_Objekata() : base()
        {            
        }

        /// <summary>
        /// A null table adds nothing. Existing items are never cleared, so filling twice from the
        /// same table gives every row twice.
        /// </summary>
        public void FillListaPrava_UI_Objekata(DataTable dt)
        {
            if (dt != null)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    Add(new EpH_Pravo_UI_Objekta(dr));
                }
            }
        }

        /// <summary>
        /// Returns a new list, not a view of this one. When nothing matches, the list is empty.
        /// </summary>
        public List<EpH_Pravo_UI_Objekta> Get_fk_St_765_List(int fk_St_765)
        {
            List<EpH_Pravo_UI_Objekta> result = new List<EpH_Pravo_UI_Objekta>();
            try
            {
                result = (from p in this where p.fk_St_765 == fk_St_765 select p).ToList();
            }
            catch { }

            return result;
        }
    }
}
