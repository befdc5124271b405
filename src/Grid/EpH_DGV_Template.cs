using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace BibliotekaKlasa
{
    /// <summary>
    /// Sačuvan raspored kolona (template) jednog grida forme: naziv, da li je podrazumevan i
    /// DataPropertyName kolona koje prikazuje.
    /// </summary>
    [Serializable]
    public class EpH_DGV_Template
    {
        public int ID { get; set; }
        public string TemplateName { get; set; } = "";
        public string DataGridName { get; set; } = "";
        public int? DataGridIndex { get; set; }
        public bool DaliDefault { get; set; }
        public List<string> KOLONE { get; } = new List<string>();
        /// <summary>Podrazumevani template je već primenjen na grid (ne primenjuje se ponovo).</summary>
        public bool POPUNIO_IF_DEFAULT { get; set; }

        public override string ToString()
        {
            return TemplateName;
        }
    }

    /// <summary>
    /// Template-i forme kako ih vraća sp_PageDataGridColumnsLayout: jedan red po koloni template-a
    /// (id, DataGridName, DataGridIndex, TemplateName, DaLiDefault, ColumnName).
    /// </summary>
    [Serializable]
    public class EpH_DGV_TemplateList : List<EpH_DGV_Template>
    {
        /// <summary>
        /// Puni listu iz redova procedure. Podrazumevani template grida koji je već u listi gridova
        /// pomoćnika smatra se primenjenim.
        /// </summary>
        public void FillTemplateList(DataTable dt, EpH_DGV_ItemList gridovi)
        {
            Clear();
            if (dt == null) return;
            foreach (DataRow r in dt.Rows)
            {
                int id = r["id"].AspToInt32();
                EpH_DGV_Template t = this.FirstOrDefault(p => p.ID == id);
                if (t == null)
                {
                    t = new EpH_DGV_Template
                    {
                        ID = id,
                        DataGridName = r["DataGridName"].ToString(),
                        DataGridIndex = r["DataGridIndex"] == DBNull.Value ? (int?)null : r["DataGridIndex"].AspToInt32(),
                        TemplateName = r["TemplateName"].ToString(),
                        DaliDefault = r["DaLiDefault"].AspToBoolean()
                    };
                    t.POPUNIO_IF_DEFAULT = gridovi != null && gridovi.Any(g => g.XDataGridView != null
                        && Isti(g.XDataGridView.Name, t.DataGridName) && g.XIndex == t.DataGridIndex);
                    Add(t);
                }
                string kolona = r["ColumnName"].ToString();
                if (kolona.Length > 0 && !t.KOLONE.Contains(kolona))
                    t.KOLONE.Add(kolona);
            }
        }

        public List<EpH_DGV_Template> Get_DGV_Templates(string dgvName, int? index)
        {
            return this.Where(p => Isti(p.DataGridName, dgvName) && p.DataGridIndex == index).ToList();
        }

        /// <summary>Podrazumevani template grida; kada ga nema, prazan template (bez kolona).</summary>
        public EpH_DGV_Template Get_DefaultTemplate(string dgvName, int? index)
        {
            return Get_DGV_Templates(dgvName, index).FirstOrDefault(p => p.DaliDefault) ?? new EpH_DGV_Template();
        }

        private static bool Isti(string a, string b)
        {
            return (a ?? "").Trim().Equals((b ?? "").Trim(), StringComparison.OrdinalIgnoreCase);
        }
    }
}
