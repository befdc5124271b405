using Albeno.Windows.Controls.HubieDialogs;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using DataGridView = System.Windows.Forms.DataGridView;
using HorizontalAlignment = System.Windows.Forms.HorizontalAlignment;
using MessageBox = System.Windows.Forms.MessageBox;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;


namespace BibliotekaKlasa
{
    // Component + Extender:
    //  - XEnableDGVFilter : omogućava Sort & Filter (Excel-like)
    //  - XIsMasterDetailMode : omogućava Master-Detail režim filtriranja

    [ProvideProperty("XEnableDGVFilter", typeof(DataGridView))]
    [ProvideProperty("XIsMasterDetailMode", typeof(DataGridView))]
    public class EpH_DGV_Sort_Filter_Component : Component, IExtenderProvider
    {
        // Event koji ide u filter formu - koji grid i rowscount
        public event EventHandler<EpH_FilterAppliedEventArgs> FilterApplied;
        /// <summary>
        /// Public raiser, callable from the filter form with whatever grid and row count it
        /// reports. It does nothing when there are no subscribers.
        /// </summary>
        [Category("AlbeNo Events")]
        [Description("Okida se kada filter bude promenjen (koji grid i rowscount)")]
        public void OnFilterApplied(EpH_FilterAppliedEventArgs e)
        {
            FilterApplied?.Invoke(this, e);
        }

        /// <summary>
        /// Used by the static event below. The sender is the DataGridView, not the component.
        /// </summary>
        public delegate void RowFilterChangedEventHandler(object sender, EventArgs e);

        /// <summary>
        /// Okida se kada grid promeni filter. 
        /// Sender je onaj DataGridView kome pripada filter.
        /// </summary>
        public static event RowFilterChangedEventHandler StaticRowFilterChanged;

        /// <summary>
        /// This event is static, so it reaches every component instance. Each instance subscribes
        /// once (remove before add) and ignores grids missing from _gridMappings.
        /// </summary>
        internal static void OnStaticRowFilterChanged(DataGridView dgv)
        {
            StaticRowFilterChanged?.Invoke(dgv, EventArgs.Empty);
        }

        /// <summary>
        /// Okida se kada se inicijaju  master-detail reference za grid u master-detail režimu.
        /// Sender je onaj DataGridView kome pripada.
        /// </summary>
        public delegate void MasterDetailInitializeEventHandler(object sender, EpH_DatagridViewExtensions.EpH_MasterDetailInitializeEventArgs e);
        /// <summary>
        /// Static like StaticRowFilterChanged. The handler only stores the latest args on the
        /// grid's state, replacing any earlier ones.
        /// </summary>
        public static event MasterDetailInitializeEventHandler MasterDetailInitialize;

        internal static void OnMasterDetailInitialize(DataGridView dgv, EpH_DatagridViewExtensions.EpH_MasterDetailInitializeEventArgs e)
        {
            MasterDetailInitialize?.Invoke(dgv, e);
        }

        //kad je grid passivan false kada je aktivan true
        private void EpH_DGV_Sort_Filter_Component_StaticLocSleepChanged(DataGridView dgv, bool sleep)
        {
            if (dgv == null) return;
            if (!_gridMappings.ContainsKey(dgv)) return;

            EpH_DGV_State gridState = GetGridState(dgv);
            if (gridState == null) return;

            // The old value is read before it is overwritten, so only a sleep-to-awake change
            // reapplies filters. Every other change just stores the flag.
            bool wasSleeping = gridState.IsInSleepMode;
            gridState.IsInSleepMode = sleep;

            if (wasSleeping && !sleep)
            {
                try
                {
                    if (gridState.IsMasterDetailMode)
                        EpH_FilterConditionBuilder.ApplyAllFilters_MasterDetail(dgv, gridState);
                    else
                        EpH_FilterConditionBuilder.ApplyAllFilters(dgv, gridState);
                }
                catch { }
            }
        }

        /// <summary>
        /// Re-entrancy guard. It is set while StaticRowFilterChanged applies filters, and
        /// OnGridSorted skips sorts raised during that time.
        /// </summary>
        private bool _isUpdating = false;

        /// <summary>
        /// Dal je sistem u fazi programatskog ažuriranja filtera (prevencija rekurzije).
        /// </summary>
        [Browsable(false)]
        [Category("Albeno")]
        public bool IsUpdating
        {
            get { return _isUpdating; }
            set { _isUpdating = value; }
        }

        /// <summary>
        /// While true, a right click on a header opens no filter form. A left click is still
        /// handled.
        /// </summary>
        private bool _isFilerSuspended = false;
        /// <summary>
        /// Dal je filterCHaged event registrovan
        /// </summary>
        [Browsable(false)]
        [Category("Albeno")]
        public bool XIsFilerSuspended
        {
            get { return _isFilerSuspended; }
            set { _isFilerSuspended = value; }
        }

        private System.ComponentModel.IContainer components = null;

        public EpH_DGV_Sort_Filter_Component()
        {
            InitializeComponent();
            // This icon is what PaintHeaderIcon draws on filtered column headers.
            this._filterImage = BibliotekaKlasa.Properties.Resources.AspFilterWhite;
        }

        public EpH_DGV_Sort_Filter_Component(System.ComponentModel.IContainer container)
        {
            // Registering with the container lets the container dispose the component.
            container.Add(this);

            InitializeComponent();
            this._filterImage = BibliotekaKlasa.Properties.Resources.AspFilterWhite;
        }

        public bool CanExtend(object extendee)
        {
            // Only DataGridView gets the two extender properties.
            return extendee is DataGridView;
        }

        [DisplayName("XEnableDGVFilter")]
        [Category("Albeno")]
        [Description("Omogucava filtriranje po kolonama grida na kome je porperty postavljen na vrednost true")]
        public bool GetXEnableDGVFilter(DataGridView dgv)
        {
            // _gridMappings is static, so this reads true for a grid enabled by any component
            // instance.
            return _gridMappings.ContainsKey(dgv);
        }

        public void SetXEnableDGVFilter(DataGridView dgv, bool value)
        {
            if (value)
            {
                // Enabling an already mapped grid is a no-op, so its filter state is created only
                // once.
                if (!_gridMappings.ContainsKey(dgv))
                {
                    var gridState = new EpH_DGV_State();
                    _gridMappings.Add(dgv, gridState);
                    AttachEvents(dgv);

                    // Removing before adding keeps exactly one Disposed handler per grid.
                    dgv.Disposed -= OnDgvDisposed;
                    dgv.Disposed += OnDgvDisposed;
                    // NOVO - samo statičke reference koje komponenta drži za svoj poziv
                    StaticRowFilterChanged -= EpH_DGV_Sort_Filter_Component_StaticRowFilterChanged;
                    // Each static subscription is removed before it is added, so one component
                    // keeps a single handler however many grids it enables.
                    StaticRowFilterChanged += EpH_DGV_Sort_Filter_Component_StaticRowFilterChanged;
                    EpH_DatagridViewExtensions.EpH_DGV_TriggerSleepBroker.StaticTriggerSleepChanged -= EpH_DGV_Sort_Filter_Component_StaticLocSleepChanged;
                    EpH_DatagridViewExtensions.EpH_DGV_TriggerSleepBroker.StaticTriggerSleepChanged += EpH_DGV_Sort_Filter_Component_StaticLocSleepChanged;
                    MasterDetailInitialize -= EpH_DGV_Sort_Filter_Component_MasterDetailInitialize;
                    MasterDetailInitialize += EpH_DGV_Sort_Filter_Component_MasterDetailInitialize;


                }
            }
            else
            {
                // Teardown mirrors enabling. Handlers are detached before the state is removed; the
                // static ones serve every mapped grid, so they go only with the last grid.
                if (_gridMappings.ContainsKey(dgv))
                {
                    // NOVO - uklanjanje statičkih reference
                    if (_gridMappings.Count == 1)
                    {
                        StaticRowFilterChanged -= EpH_DGV_Sort_Filter_Component_StaticRowFilterChanged;
                        MasterDetailInitialize -= EpH_DGV_Sort_Filter_Component_MasterDetailInitialize;
                        EpH_DatagridViewExtensions.EpH_DGV_TriggerSleepBroker.StaticTriggerSleepChanged -= EpH_DGV_Sort_Filter_Component_StaticLocSleepChanged;
                    }
                    dgv.Disposed -= OnDgvDisposed;
                    DetachEvents(dgv);
                    _gridMappings.Remove(dgv);
                }
            }
        }

        [Description("Omogucava Master-detail sortiranje i filtrianje grida na kome je porperty postavljen na vrednost true")]
        [DisplayName("XIsMasterDetailMode")]
        [Category("Albeno")]
        public bool GetXIsMasterDetailMode(DataGridView dgv)
        {
            // The flag lives on the grid state. Until XEnableDGVFilter is true this reads false,
            // and a set is silently dropped.
            EpH_DGV_State gridState = GetGridState(dgv);
            return gridState != null ? gridState.IsMasterDetailMode : false;
        }

        public void SetXIsMasterDetailMode(DataGridView dgv, bool value)
        {
            EpH_DGV_State gridState = GetGridState(dgv);
            if (gridState != null)
            {
                gridState.IsMasterDetailMode = value;
            }
        }

        /// <summary>
        /// Čisti resurse kada grid bude uništen.
        /// </summary>
        private void OnDgvDisposed(object sender, EventArgs e)
        {
            // Removing the entry stops the static dictionary from keeping a disposed grid
            // reachable.
            var dgv = sender as DataGridView;
            if (dgv != null)
            {
                if (_gridMappings.ContainsKey(dgv))
                {
                    // NOVO - cleanup statičkih reference (only with the last mapped grid)
                    if (_gridMappings.Count == 1)
                    {
                        StaticRowFilterChanged -= EpH_DGV_Sort_Filter_Component_StaticRowFilterChanged;
                        MasterDetailInitialize -= EpH_DGV_Sort_Filter_Component_MasterDetailInitialize;
                        EpH_DatagridViewExtensions.EpH_DGV_TriggerSleepBroker.StaticTriggerSleepChanged -= EpH_DGV_Sort_Filter_Component_StaticLocSleepChanged;
                    }
                    DetachEvents(dgv);
                   _gridMappings.Remove(dgv);
                }
                // Runs even for an unmapped grid, so the handler never outlives the grid.
                dgv.Disposed -= OnDgvDisposed;
            }
        }

        private void AttachEvents(DataGridView dgv)
        {
            // Detaching first makes repeated calls safe. CellPainting is not attached here but in
            // OnGridVisibleChanged.
            DetachEvents(dgv);

            dgv.DataSourceChanged += OnDataSourceChanged;
            dgv.ColumnHeaderMouseClick += ColumnHeaderMouseClick;
            dgv.Sorted += OnGridSorted;
            dgv.VisibleChanged += OnGridVisibleChanged;
        }

        private void DetachEvents(DataGridView dgv)
        {
            if (dgv == null) return;

            dgv.DataSourceChanged -= OnDataSourceChanged;
            dgv.ColumnHeaderMouseClick -= ColumnHeaderMouseClick;
            dgv.Sorted -= OnGridSorted;
            dgv.VisibleChanged -= OnGridVisibleChanged;
            // CellPainting is detached here too, even though OnGridVisibleChanged is what attaches
            // it.
            dgv.CellPainting -= PaintHeaderIcon;
        }

        private void OnGridVisibleChanged(object sender, EventArgs e)
        {
            var dgv = (DataGridView)sender;

            // Hiding the grid leaves painting attached. Each show re-attaches it without
            // duplicating.
            if (dgv.Visible)
            {
                // uklanjamo pre dodavanja (da ne dupliramo prilikom sakrij/prikaži)
                dgv.CellPainting -= PaintHeaderIcon;
                dgv.CellPainting += PaintHeaderIcon;
            }
        }

        private void EpH_DGV_Sort_Filter_Component_MasterDetailInitialize(object sender, EpH_DatagridViewExtensions.EpH_MasterDetailInitializeEventArgs e)
        {
            var dgv = sender as DataGridView;
            if (dgv == null) return;

            if (_gridMappings.ContainsKey(dgv))
            {
                EpH_DGV_State gridState = GetGridState(dgv);
                if (gridState == null) return;

                gridState.MD_ARGS = e;
            }
        }

        private void ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {

           // A right click opens the filter form. A left click only matters in master-detail mode.
           if (e.Button == MouseButtons.Right)
            {
                if (_isFilerSuspended) return;
                if (e.ColumnIndex < 0) return;

                var dgv = sender as DataGridView;
                if (dgv == null) return;
                // A DataSet with a DataMember is rejected with a message before any filter state
                // is created.
                if (dgv.DataSource is DataSet && !String.IsNullOrEmpty(dgv.DataMember)) { PorukaDlg.PrikaziGresku("Nedozvoljen DataSource grida"); return; }

                EpH_DGV_State gridState = GetGridState(dgv);
                if (gridState == null) return;

                DataGridViewColumn col = dgv.Columns[e.ColumnIndex];
                // Columns without DataPropertyName, or absent from the source table, get no filter
                // form.
                if (string.IsNullOrEmpty(col.DataPropertyName)) return;

                DataTable sourceTable = EpH_DatagridViewExtensions.EpH_GetDataTableFromDataSource(dgv);
                if (sourceTable == null || !sourceTable.Columns.Contains(col.DataPropertyName)) return;

                Debug.WriteLine("----- start ColumnHeaderMouseClick -----");
                EpDataTypes colType = EpH_FilterConditionBuilder.EpH_GetDataTypeOfFilterString(sourceTable.Columns[col.DataPropertyName].DataType, dgv, col);
                string isoName = "";
                // A Time column gets a computed string column on the source table. For example,
                // column "Sat" gets "EpH_ISO_Sat" with expression Convert(Sat, 'System.String').
                // It is added once per table and stays there.
                if (colType == EpDataTypes.Time)
                {
                    isoName = "EpH_ISO_" + col.DataPropertyName;
                    if (!sourceTable.Columns.Contains(isoName))
                    {
                        // Formiramo DataTable expression: vrednost kolone kao string
                        sourceTable.Columns.Add(isoName, typeof(string), "Convert([" + col.DataPropertyName + "], 'System.String')");
                    }
                }

                // There is one filter state per column, matched by reference and created on the
                // first right click.
                var colFilter = gridState.ColumnFilters.Find(f => f.Column == col);
                if (colFilter == null)
                {
                    colFilter = new EpH_GridFilterState
                    {
                        DGV = dgv,
                        Column = col,
                        ValueType = colType
                    };
                    
                    
                    // Date uses 10 and DateTime uses 19, others 0. Time keeps the field's default
                    // of 10 and records the computed column name instead.
                    if (colFilter.ValueType == EpDataTypes.Date)
                        colFilter.SubstringValueForDateTime = 10;
                    else if (colFilter.ValueType == EpDataTypes.DateTime)
                        colFilter.SubstringValueForDateTime = 19;
                    else if (colFilter.ValueType == EpDataTypes.Time)
                        colFilter.InternalColumnName = isoName;
                    else
                        colFilter.SubstringValueForDateTime = 0;
                    
                    gridState.ColumnFilters.Add(colFilter);
                }

                // Sync sort stanja
                if (dgv.SortedColumn == col)
                {
                    // The form should open showing the grid's current sort. Only the grid's
                    // SortedColumn gets a flag.
                    colFilter.SortAsc = dgv.SortOrder == SortOrder.Ascending;
                    colFilter.SortDesc = dgv.SortOrder == SortOrder.Descending;
                }
                else
                {
                    colFilter.SortAsc = false;
                    colFilter.SortDesc = false;
                }

                // Row -1 is the header cell. The form anchors below its bottom-left corner, in
                // screen coordinates.
                Rectangle rect = dgv.GetCellDisplayRectangle(e.ColumnIndex, -1, true);
                Point location = dgv.PointToScreen(new Point(rect.Left, rect.Bottom)); //ispod

                // The form is built by name from another assembly, here
                // "epKontroleNew.EpH_DGV_Sort_Filter_Form". Its constructor must take the
                // arguments in this order: grid, column, table, column state, grid state,
                // component.
                string assemblyName = "epKontroleNew";
                string typeName = "EpH_DGV_Sort_Filter_Form";
                object[] args = new object[]{dgv, col, sourceTable, colFilter, gridState, this};
                string fullTypeName = assemblyName.ToString().Trim() + "."+typeName.ToString().Trim();

                if (args == null)
                {
                    args = new object[] { };
                }

                try
                {
                    // Any failure creating, placing or showing the form, including a result that
                    // is not a Form, ends in the message box below.
                    var fltForm = Albeno.Factory.FormFactory.KreirajFormu(assemblyName, fullTypeName, args) as Form;
                    fltForm.StartPosition = FormStartPosition.Manual;

                    // Ispravi koordinate ovde <------ koordinata forme koja javlja filter
                    location = AdjustFormLocationToScreen(location, fltForm.Size);

                    // Nakon predefinisanja lokacije setuj lokaciju fltForm-a
                    fltForm.Location = location;

                    // KLJUČNA IZMENA: Auto-close ako se klikne van forme
                    fltForm.Deactivate += (s, ev) =>
                    {
                        // Auto-close when focus leaves. The check is deferred with BeginInvoke
                        // until a popup that is just opening has taken focus. The form stays open
                        // if it is disposed, has focus back, reports an open popup, or
                        // IsCalendarActive is true.
                        var statusForm = s as IEpH_DGV_Sort_Filter;
                        var f = s as Form;
                        if (f == null) return;

                        // jedan tick kasnije, da private-popup ima vremena da se otvori pre automatskog zatvaranja
                        f.BeginInvoke(new Action(() =>
                        {
                            if (f.IsDisposed) return;
                            if (f.ContainsFocus) return;

                            // 1) drugi popup možda otvoren iz forme
                            bool isPopupOpen = statusForm != null && statusForm.IsPopupOpen;

                            // AKO JE BILO KOJI OD NJIH OTVOREN> ne zatvaramo formu
                            if (isPopupOpen) return;

                            // 2) privremeno otvoren Excel forms kalendar
                            if (IsCalendarActive()) return;

                            f.Close();
                        }));
                    };

                    // Modeless, so execution continues below while the form is still open.
                    fltForm.Show(dgv); // NE ShowDialog
                }

                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }

                //Primenivši invalidate osveziće se filter slika
                dgv.InvalidateCell(e.ColumnIndex, -1);

                Debug.WriteLine("----- Stop ColumnHeaderMouseClick -----");
            }
            else if (e.Button == MouseButtons.Left)
            {
                var dgv = sender as DataGridView;
                if (dgv == null) return;
                if (dgv.DataSource is DataSet && !String.IsNullOrEmpty(dgv.DataMember)) { PorukaDlg.PrikaziGresku("Nedozvoljen DataSource grida"); return; }

                EpH_DGV_State gridState = GetGridState(dgv);
                if (gridState == null) return;
                                
                // In master-detail mode the next DataSourceChanged then reapplies the column
                // filters instead of resetting them.
                if (gridState.IsMasterDetailMode)
                {
                    // master - detail
                    gridState.PokrenuoSamFilterForm = true;
                }
            }
        }

        /// <summary>
        /// Vraća koordinatu tako da se forma koja nastaje iz grid-a 100% vidi unutar ekrana,
        /// izbegava crossing multiple monitors problem i failover kada je forma van granica ekrana.
        /// </summary>
        private Point AdjustFormLocationToScreen(Point desiredLocation, Size formSize)
        {
             // Određujemo kom ekranu pripada desiredLocation
             var screen = Screen.FromPoint(desiredLocation);

              // Working area je onaj deo ekrana gde prozor može bez skrolovanja biti 100% vidljiv
             Rectangle workingArea = screen.WorkingArea;

            // Inicijalizujemo ciljnu lokaciju na korisnikovu željenu lokaciju
            Point adjusted = desiredLocation;

            // ----------------------------------------------------------
            // --- FAILOVER 1: Desna ivica ekrana ---
            // Ako desiredLocation.X + širina forme premašuje desnu ivicu ekrana
            if (desiredLocation.X + formSize.Width > workingArea.Right)
            {
                // Pomeramo formu ulevo da stane u workingArea
                adjusted.X = workingArea.Right - formSize.Width;

                // Takođe proveravamo da se ne odseče sa leve ivice ekrana
                if (adjusted.X < workingArea.Left)
                {
                    // A form wider than the working area is pinned to its left edge.
                    adjusted.X = workingArea.Left;
                }
            }

            // ----------------------------------------------------------
            // --- FAILOVER 2: Leva ivica ekrana ---
            // Ovaj fallback služi ako desiredLocation bude uneseno previše levo,
            // van workingArea (npr. suštinski negativne X vrednosti)
            if (adjusted.X < workingArea.Left)
            {
                adjusted.X = workingArea.Left;
            }

            // ----------------------------------------------------------
            // --- FAILOVER 3: Donja ivica ekrana ---

            if (desiredLocation.Y + formSize.Height > workingArea.Bottom)
            {
                // Both edge checks use the original point. Example: working area 1920x1040, form
                // 300x400, desired (1800, 900). X becomes 1920-300 = 1620. Y flips above the
                // anchor with a 20 px gap: 900-400-20 = 480.
                adjusted.Y = desiredLocation.Y - formSize.Height - 20;

                if (adjusted.Y < workingArea.Top)
                {
                    adjusted.Y = workingArea.Top;
                }
            }

            // ----------------------------------------------------------
            // --- FAILOVER 4: Gornja ivica ekrana ---
            // Ako se desiredLocation suštinski negativna vrednost,
            // odnosno destkop header
            if (adjusted.Y < workingArea.Top)
            {
                adjusted.Y = workingArea.Top;
            }

            // Rezultat: adjusted je tačka koja osigurava da forma nikada neće izaći van ekrana
            return adjusted;
        }

        // Ikonica za filtriranj
        private void PaintHeaderIcon(object sender, DataGridViewCellPaintingEventArgs e)
        {
            // Only header cells are handled. Row -1 is the header, and column -1 is the top-left
            // corner cell.
            if (e.RowIndex != -1 || e.ColumnIndex < 0)
                return;

            var dgv = sender as DataGridView;
            if (dgv == null) return;

            var filters = GetFiltersForGrid(dgv);
            if (filters == null || filters.Count == 0) return;
            var col = dgv.Columns[e.ColumnIndex];
            var colFilter = filters.FirstOrDefault(f => f.Column == col);

            if (colFilter == null || !colFilter.HasFilter)
            {
                return;
            }

            // The icon is 14x14 at the cell's left edge, 18 px above its bottom, so 4 px from the
            // bottom edge. It is drawn only for columns with HasFilter.
            e.Graphics.DrawImage(_filterImage, new Rectangle(e.CellBounds.Left, e.CellBounds.Bottom - 18, 14, 14));
        }

        private void OnDataSourceChanged(object sender, EventArgs e)
        {
            var dgv = sender as DataGridView;
            if (dgv == null) return;

            Debug.WriteLine("----- start OnDataSourceChanged -----");

            EpH_DGV_State gridState = GetGridState(dgv);  
            if (gridState == null) return;


            Debug.WriteLine("SF OnDataSourceChanged dgv=" + dgv.GetHashCode() + " gridState=" + (gridState == null ? "NULL" : "OK") + " sleep=" + (gridState != null ? gridState.IsInSleepMode.ToString() : "N/A"));


            //ako je u sleep modu preskoči ignoriši promene (dok suspendLayout počiva)
            if (gridState.IsInSleepMode) return;


            // Snimanje default filter-a i sorta da se sačublo sve sve što ne menja korisnički filter
            
            // 1) Snimi default filter i sort
            string defFilter = string.Empty;
            string defSort = string.Empty;

            // A BindingSource takes precedence over the DataTable's DefaultView. A null filter or
            // sort becomes an empty string.
            var bs = dgv.DataSource as BindingSource;
            if (bs != null)
            {
                defFilter = bs.Filter != null ? bs.Filter : string.Empty;
                defSort = bs.Sort != null ? bs.Sort : string.Empty;

            }
            else
            {
                var dt = EpH_DatagridViewExtensions.EpH_GetDataTableFromDataSource(dgv);

                if (dt != null && dt.DefaultView != null)
                {
                    defFilter = dt.DefaultView.RowFilter != null ? dt.DefaultView.RowFilter : string.Empty;
                    defSort = dt.DefaultView.Sort != null ? dt.DefaultView.Sort : string.Empty;
                }
            }

            // The defaults are stored on every awake source change, whether or not a reset
            // follows.
            gridState.DefaultFilterString = defFilter;
            gridState.DefaultSortString = defSort;

            // 2) Resetuj samo ako još nisu primenjeni korisnički filteri
            // (da ne brišemo stanje koje je upravo ušlo)
            bool hasUserFilters = false;

            if (gridState.ColumnFilters != null && gridState.ColumnFilters.Count > 0)
            {
                foreach (EpH_GridFilterState f in gridState.ColumnFilters)
                {
                    if (f.HasFilter)
                    {
                        hasUserFilters = true;
                        break;
                    }
                }
            }

            // When the flag is set, the column states survive and are reapplied if any column
            // filters. Otherwise everything is reset.
            if (gridState.PokrenuoSamFilterForm) //ovdje se ne resetuje zato sto je tu pozvao filter form
            {
                if(hasUserFilters == true)
                {
                    if (gridState.IsMasterDetailMode)
                    {
                        EpH_FilterConditionBuilder.ApplyAllFilters_MasterDetail(dgv, gridState);
                    }
                    else
                    {
                        EpH_FilterConditionBuilder.ApplyAllFilters(dgv, gridState);

                    }

                }

                Debug.WriteLine("Reset preskocen, primenjen auto-apply: Korisnik je u formi.");
            }
            else
            {
                ResetGridFilterState(dgv, gridState);      //ova linija resetuje sve filtere i sortova
                dgv.Invalidate();
                Debug.WriteLine("----- OnDataSourceChanged -----");
            }
        }

        /// <summary>
        /// Potpuno resetuje grid filter stanje za taj grid ali ostavlja generalni filter koji je default sa povratkom filtera koji je bio default prvo. 
        /// </summary>  
        private void ResetGridFilterState(DataGridView dgv, EpH_DGV_State gridState)
        {
            if (dgv == null || gridState == null) return;

            // Clearing the flag means the next source change resets again unless something sets it
            // first.
            gridState.LastUserFilterString = String.Empty;
            gridState.PokrenuoSamFilterForm = false;  // ← KRUCIJALNA LINIJA ovde je na novi data source triger u gridu
                                             // kroz master detail i bez master detail u svakom slucaju on restruje pokrenuto sa iz forme <---
                                             // ovde sede kad se postavlja u template form != false onda da filter bude restrovan rezerno pokrenuto se postavlja na true
                                             // da idu dalje filteri da ne bi prevremeno bili opozvani
            if (gridState.ColumnFilters != null)
            {
                for (int i = 0; i < gridState.ColumnFilters.Count; i++)
                {
                    EpH_GridFilterState fs = gridState.ColumnFilters[i];
                    if (fs == null) continue;

                    // Fields are cleared before the list is cleared, so any state object still
                    // held elsewhere sees empty values.
                    if (fs.CheckedValues != null) fs.CheckedValues.Clear();

                    fs.HasFilter = false;
                    fs.SortAsc = false;
                    fs.SortDesc = false;

                    // Text filter reset
                    fs.HasTextFilter = false;
                    fs.TextValue = null;

                    // Range reset
                    fs.RangeFrom = null;
                    fs.RangeTo = null;

                    fs.LastRangeFrom = null;
                    fs.LastRangeTo = null;

                    fs.IsRangeActive = false;
                }

                // Ovo pomaže: uklanja sve filterstate (i orphan) da više ništa ne krene pri idu dalje u da se nzna kako bi se filter state restovao.
                gridState.ColumnFilters.Clear();
            }

            dgv.Invalidate();
        }


        private void EpH_DGV_Sort_Filter_Component_StaticRowFilterChanged(object sender, EventArgs e)
        {
            var dgv = sender as DataGridView;
            if (dgv == null) return;

            if (_gridMappings.ContainsKey(dgv))
            {
                EpH_DGV_State gridState = GetGridState(dgv);
                if (gridState == null) return;

                // The flag is per instance. Every instance gets the static event, but only mapped
                // grids reach this point.
                if (IsUpdating)
                    return;

                IsUpdating = true;

                try
                {
                    //Zajednička logika: nije forma  bitna ovdje.
                    if (gridState.IsMasterDetailMode)
                    {
                        EpH_FilterConditionBuilder.ApplyAllFilters_MasterDetail(dgv, gridState);
                    }
                    else
                    {
                        EpH_FilterConditionBuilder.ApplyAllFilters(dgv, gridState);
                    }
                }
                finally
                {
                    // This runs in finally, so even a failed apply leaves the next source change
                    // resetting.
                    gridState.PokrenuoSamFilterForm = false; // ← OVO JE KRUCIJALNO!
                                                             // zbog bidnaj data source odmah ukide pre nego stigne bind da se ispuni ovde je za non master -detail
                                                             // za master detail on bude ponovo na true
                    
                    IsUpdating = false;
                }

            }
        }


        private void OnGridSorted(object sender, EventArgs e)
        {
            // Sorts raised while filters are being applied leave the flags untouched.
            if (IsUpdating) return;

            var dgv = sender as DataGridView;
            if (dgv == null || dgv.SortedColumn == null) return;

            // Here we only visualize the sorting state, 
            // the actual apply happens in ApplyAll...
            List<EpH_GridFilterState> colFilters = GetFiltersForGrid(dgv);
            if (colFilters == null) return;

            Debug.WriteLine("----- start OnGridSorted -----");

            // Reset all sort states visually
            foreach (EpH_GridFilterState cf in colFilters)
            {
                // After this at most one column has a sort flag, the grid's SortedColumn.
                cf.SortAsc = false;
                cf.SortDesc = false;
            }

            // Find and set current sort column
            EpH_GridFilterState sortedCol = colFilters.Find(f => f.Column == dgv.SortedColumn);
            if (sortedCol != null)
            {
                sortedCol.SortAsc = dgv.SortOrder == SortOrder.Ascending;
                sortedCol.SortDesc = dgv.SortOrder == SortOrder.Descending;
            }

            Debug.WriteLine("----- OnGridSorted -----");
        }

        /// <summary>
        /// Pomoćna funkcija za dohvat filtera proseđow koji je grid. 
        /// </summary>
        public static List<EpH_GridFilterState> GetFiltersForGrid(DataGridView dgv)
        {
            EpH_DGV_State gridState = GetGridState(dgv);
            if (gridState != null)
            {
                return gridState.ColumnFilters;
            }
            return null;
        }

        public static EpH_DGV_State GetGridState(DataGridView dgv)
        {
            if (dgv != null && _gridMappings.ContainsKey(dgv))
            {
                return _gridMappings[dgv];
            }

            return null;
        }

        /// <summary>
        /// Ponovo primenjuje aktivne filtere na grid
        /// </summary>
        public static void EpH_ReApplyLastFilter(DataGridView dgv)
        {
            // Returns without doing anything when the grid is unmapped or no column has HasFilter.
            if (dgv == null) return;
            if (!_gridMappings.ContainsKey(dgv)) return;

            EpH_DGV_State gridState = GetGridState(dgv);
            if (gridState == null) return;


            bool hasActiveFilter = false;

            foreach (var cf in gridState.ColumnFilters)
            {
                if (cf != null && cf.HasFilter)
                {
                    hasActiveFilter = true;
                    break;
                }
            }

            if (!hasActiveFilter)
            {
                // nema filtera,nico ne radi
                return;
            }

            try
            {
                if (gridState.IsMasterDetailMode)
                    EpH_FilterConditionBuilder.ApplyAllFilters_MasterDetail(dgv, gridState);
                else
                    EpH_FilterConditionBuilder.ApplyAllFilters(dgv, gridState);
            }
            catch
            {
            }
        }

        /// <summary>
        /// This is static and shared by all component instances, keyed by grid reference. Entries
        /// leave only on disable or grid dispose.
        /// </summary>
        private static Dictionary<DataGridView, EpH_DGV_State> _gridMappings = new Dictionary<DataGridView, EpH_DGV_State>();

        private Image _filterImage;

        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int GetClassName(IntPtr hWnd, System.Text.StringBuilder lpClassName, int nMaxCount);

        /// <summary>
        /// Returns false when there is no foreground window. Otherwise it is true only when that
        /// window's class name equals the literal below. The class name is read into a
        /// 256-character buffer.
        /// </summary>
        private bool IsCalendarActive()
        {
            // Uzimamo koji prozor trenutno ima fokus u celom Windows OS-u
            IntPtr hwnd = GetForegroundWindow();
            if (hwnd == IntPtr.Zero) return false;

            // Čitamo ime klase tog prozora
            System.Text.StringBuilder className = new System.Text.StringBuilder(256);
            GetClassName(hwnd, className, className.Capacity);

            // Vraćamo true ako je to sistemski popup prozor (klasa #32768)
             return className.ToString() == "#32768";
        }

        /// <summary>
        /// Čisti resurse ove komponente.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Inicijalizuje komponentu.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
    }
}
