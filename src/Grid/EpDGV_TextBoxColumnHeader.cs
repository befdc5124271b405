using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace BibliotekaKlasa
{
    /// <summary>
    /// Kolona koja može da bude glava grupe kolona koja se skuplja i širi klikom na kutiju u
    /// zaglavlju (EpH_DGV_ColumnCollapseExpandBoxMouseClick) i koja nosi boje svog zaglavlja.
    /// </summary>
    public interface IEpDGV_TextBoxColumnHeader
    {
        /// <summary>Indeks kolone u gridu.</summary>
        int Column_ID { get; }
        /// <summary>Da li je kolona glava grupe (crta kutiju za skupljanje).</summary>
        bool CollapseExpandBox { get; set; }
        bool IsCollapsed { get; set; }
        /// <summary>Broj kolona posle glave koje pripadaju grupi.</summary>
        int GroupColumnCount { get; set; }
        /// <summary>Indeksi kolona koje se sakrivaju kada se grupa skupi.</summary>
        List<int> COLLAPSE_FROM_TO_LIST { get; }
        Color GroupColor { get; set; }
        /// <summary>Tri boje gradijenta zaglavlja ili null (podrazumevana paleta).</summary>
        Color[] HEADER_COLORS { get; set; }
        void EpDGV_TextBoxColumnHeader_SetGroupHeaderColor(Color color);
    }

    /// <summary>
    /// Tekstualna kolona sa zaglavljem grupe: kolona-glava (CollapseExpandBox) i GroupColumnCount
    /// kolona iza nje čine grupu; kutija 10x10 na (4,4) u zaglavlju glave pokazuje + (skupljeno) ili -.
    /// </summary>
    public class EpDGV_TextBoxColumnHeader : DataGridViewTextBoxColumn, IEpDGV_TextBoxColumnHeader
    {
        private DataGridView grid;

        public int Column_ID { get { return Index; } }
        public bool CollapseExpandBox { get; set; }
        public bool IsCollapsed { get; set; }
        public int GroupColumnCount { get; set; }
        public Color GroupColor { get; set; } = Color.Empty;
        public Color[] HEADER_COLORS { get; set; }

        public List<int> COLLAPSE_FROM_TO_LIST
        {
            get { return Enumerable.Range(Index + 1, GroupColumnCount > 0 ? GroupColumnCount : 0).ToList(); }
        }

        /// <summary>
        /// Boji zaglavlje bojom grupe: gradijent od najsvetlije do zadate boje.
        /// </summary>
        public void EpDGV_TextBoxColumnHeader_SetGroupHeaderColor(Color color)
        {
            HEADER_COLORS = new Color[] { ControlPaint.LightLight(color), ControlPaint.Light(color), color };
            HeaderCell.Style.BackColor = color;
        }

        public override object Clone()
        {
            EpDGV_TextBoxColumnHeader c = (EpDGV_TextBoxColumnHeader)base.Clone();
            c.CollapseExpandBox = CollapseExpandBox;
            c.IsCollapsed = IsCollapsed;
            c.GroupColumnCount = GroupColumnCount;
            c.GroupColor = GroupColor;
            c.HEADER_COLORS = HEADER_COLORS;
            return c;
        }

        /// <summary>
        /// Kutija se crta posle celog grida (događaj Paint), pa ostaje vidljiva i kada zaglavlje
        /// iscrta neki od EpH_CustomPaint* postupaka.
        /// </summary>
        protected override void OnDataGridViewChanged()
        {
            base.OnDataGridViewChanged();
            if (grid != null)
                grid.Paint -= NacrtajKutiju;
            grid = DataGridView;
            if (grid != null)
                grid.Paint += NacrtajKutiju;
        }

        private void NacrtajKutiju(object sender, PaintEventArgs e)
        {
            if (!CollapseExpandBox || !Visible || grid == null || !grid.ColumnHeadersVisible)
                return;
            Rectangle zaglavlje = grid.GetCellDisplayRectangle(Index, -1, false);
            if (zaglavlje.Width < 14)
                return;
            Rectangle R = new Rectangle(zaglavlje.X + 4, zaglavlje.Y + 4, 10, 10);
            e.Graphics.FillRectangle(Brushes.White, R);
            e.Graphics.DrawRectangle(Pens.DimGray, R);
            e.Graphics.DrawLine(Pens.Black, R.Left + 2, R.Top + 5, R.Right - 2, R.Top + 5);
            if (IsCollapsed)
                e.Graphics.DrawLine(Pens.Black, R.Left + 5, R.Top + 2, R.Left + 5, R.Bottom - 2);
        }
    }
}
