/*
 * A designer component that lets a form's grids show and hide columns through a picker dialog,
 * with initial choices seeded from layout templates stored in the database. Setting XOwner hooks
 * the form's Load event, which loads the templates when the form opts in. EpH_SetDGVList registers
 * each grid and optional index the first time it is used, building picker items from its columns,
 * any handler-supplied extra columns and the default template, and then makes it the current DGV,
 * DGV_INDEX and ITEMS. EpH_ShowPickerList and EpH_SetDGVColumns both go through it before copying
 * each item's XSelected onto column visibility.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Europos.Forme;
using Europos.Init;
using Europos.SistemskeOperacije;
using Europos.Factory;

namespace BibliotekaKlasa
{
    public partial class EpH_LayoutHelper : Component, ISupportInitialize
    {
        /// <summary>
        /// Shared by every instance; when false DbgLog writes nothing, though callers still build
        /// their message strings.
        /// </summary>
        public static bool DEBUG_MODE = false;

        /// <summary>
        /// Writes through Debug.WriteLine, whose calls the compiler keeps only in builds with DEBUG
        /// defined.
        /// </summary>
        private static void DbgLog(string poruka)
        {
            if (DEBUG_MODE)
                Debug.WriteLine("[EpH_LayoutHelper] " + poruka);
        }

        #region Events

        /// <summary>
        /// Backing delegate for EpAlternateLayoutColumnsList; the explicit accessors add and remove
        /// handlers on it directly.
        /// </summary>
        private EpH_LayoutAlternateColumnsListEventHandler EpAlternateLayoutColumnsListEvent;

        public event EpH_LayoutAlternateColumnsListEventHandler EpAlternateLayoutColumnsList
        {
            add { EpAlternateLayoutColumnsListEvent += value; }
            remove { EpAlternateLayoutColumnsListEvent -= value; }
        }

        /// <summary>
        /// Raised once, when a grid is first registered; handlers may add columns to COLUMN_LIST or
        /// set BEZ_DODATNIH_KOLONA, and EpH_SetDGVList reads both after this returns.
        /// </summary>
        [Category("EuroPos Events")]
        [Description("Omogucava formiranje liste alternativnih kolona.Ukoliko se lista ne formira sve Visible = false kolone se smatraju aternativnim")]
        protected virtual void OnEpAlternateLayoutColumnsList(EpH_LayoutAlternateColumnsListEventArgs e)
        {
            if (EpAlternateLayoutColumnsListEvent != null)
                EpAlternateLayoutColumnsListEvent(this, e);
        }

        private EpH_LayoutColumnsAppliedEventHandler EpLayoutColumnsAppliedEvent;

        public event EpH_LayoutColumnsAppliedEventHandler EpLayoutColumnsApplied
        {
            add { EpLayoutColumnsAppliedEvent += value; }
            remove { EpLayoutColumnsAppliedEvent -= value; }
        }

        /// <summary>
        /// Raised only after the user confirms with DialogResult.Yes and the selections are
        /// applied; it carries DGV_INDEX as resolved by EpH_SetDGVList, which can differ from the
        /// index passed to EpH_ShowPickerList when that was null.
        /// </summary>
        [Category("EuroPos Events")]
        [Description("Okida se kada korisnik potvrdi izbor kolona u pickeru i kolone budu primenjene na grid.")]
        protected virtual void OnEpLayoutColumnsApplied(EpH_LayoutColumnsAppliedEventArgs e)
        {
            if (EpLayoutColumnsAppliedEvent != null)
                EpLayoutColumnsAppliedEvent(this, e);
        }

        #endregion

        #region ---------------------PROPERTIES------------------

        private BaznaFormaApstract _parentForm;

        [Category("EuroPos")]
        [Description("Forma na kojoj se komponenta nalazi")]
        public BaznaFormaApstract XOwner
        {
            get { return _parentForm; }
            // The form is stored on every set, but SetParentForm attaches the Load handler only
            // the first time a non-null form is given outside design mode.
            set
            {
                _parentForm = value;
                SetParentForm(value);
            }
        }

        private bool noLayoutSave = false;

        [Description("Da li je useru dozvoljno da cuva Layout")]
        [Category("EuroPos")]
        public bool NoLayoutSave
        {
            get { return noLayoutSave; }
            set { noLayoutSave = value; }
        }

        private DataGridView dgv;

        [Description("DataGridView na kome se izvrsava operacija (trenutno aktivni grid komponente)")]
        [Category("EuroPos")]
        [Browsable(false)]
        public DataGridView DGV
        {
            get { return dgv; }
            set { dgv = value; }
        }

        /// <summary>
        /// Index of the current item as found or registered by EpH_SetDGVList, the only place that
        /// sets it.
        /// </summary>
        private int? dgv_INDEX;

        [Description("INDEX DataGridView-a na kome se izvrsava operacija ukoliko postoji vise razlicitih setova kolona za gid sa istim imenom. Grid ostaje isti a kolone se menjaju u zavisnosti od uslova. Taj uslov treba pretociti u ZeroBase Index")]
        [Category("EuroPos")]
        [Browsable(false)]
        public int? DGV_INDEX
        {
            get { return dgv_INDEX; }
            private set { dgv_INDEX = value; }
        }

        #endregion

        #region ----------VARIABLES-----------

        /// <summary>
        /// Picker items of the current grid. EpH_SetDGVList replaces this reference with the
        /// registered item's own XITEMS, so changes made through ITEMS land in that item.
        /// </summary>
        private EpH_ColumnPickerItemList ITEMS = new EpH_ColumnPickerItemList();
        /// <summary>
        /// Every grid and index combination registered so far; this class adds entries and never
        /// removes them.
        /// </summary>
        private EpH_DGV_ItemList DGV_BLIST = new EpH_DGV_ItemList();
        /// <summary>
        /// Templates loaded from the database; FillLayoutDGV replaces the whole list on each load.
        /// </summary>
        private EpH_DGV_TemplateList TEMPLATES = new EpH_DGV_TemplateList();

        #endregion

        #region -----------INIT--------------

        /// <summary>
        /// Set once Load has been hooked, so the handler is never attached twice.
        /// </summary>
        private bool parentShown = false;

        public EpH_LayoutHelper()
        {
            InitializeComponent();
        }

        public EpH_LayoutHelper(IContainer container)
        {
            // Adding itself to the container makes the container dispose this component along with
            // it.
            container.Add(this);
            InitializeComponent();
        }

        #endregion

        /**
         * Poziva se za trenutno aktivni grid
        */
        public void EpH_ShowPickerList()
        {
            // Uses the current grid, the one last resolved by EpH_SetDGVList.
            EpH_ShowPickerList(dgv);
        }

        public void EpH_ShowPickerList(DataGridView dgv)
        {
            int? index = null;

            // Takes the index of the first registered item with this grid's name; if none is
            // registered the lookup throws, index stays null, and the grid is then handled without
            // an index.
            try
            {
                EpH_DGV_Item item = DGV_BLIST.EpH_GetItem(dgv);
                index = item.XIndex;
                DbgLog("EpH_ShowPickerList (auto index) --- DGV: " + (dgv?.Name ?? "NULL") + " | Index pronadjen u BLIST: " + (index?.ToString() ?? "NULL"));
            }
            catch
            {
                DbgLog("EpH_ShowPickerList (auto index) --- DGV: " + (dgv?.Name ?? "NULL") + " | Index NIJE pronadjen u BLIST. Koristim null.");
            }

            EpH_ShowPickerList(dgv, index);
        }

        /**
         * Poziva se za bilo koji grid
        */
        public void EpH_ShowPickerList(DataGridView dgv, int? index)
        {
            DbgLog("EpH_ShowPickerList POCETAK --- DGV: " + (dgv?.Name ?? "NULL") + " | Index: " + (index?.ToString() ?? "NULL"));

            // postavka liste
            EpH_SetDGVList(dgv, index);

            // azuriranje liste kolona koje treba prikazati

            foreach (EpH_ColumnPickerItem item in ITEMS)
            {
                try
                {
                    // Syncs the picker with the grid's present visibility so the dialog starts
                    // from what the user sees; an item whose column name the grid lacks, or a null
                    // DGV, throws here and that item is skipped.
                    item.XSelected = DGV.Columns[item.XColumnName].Visible;
                }
                catch { }
            }

            try
            {
                // DGV stays null until some grid is registered or assigned; if registration was
                // skipped but an earlier grid exists, that earlier grid is still current here.
                if (DGV != null)
                {
                    #region ----------DB LAYOUT----------------
                    // The dialog is created by name from these two strings and receives, by
                    // position, ITEMS (the same object, so the selections it stores there are what
                    // gets applied below), the save flag, this grid's templates filtered by the
                    // index argument rather than DGV_INDEX, the active form's ID, the grid name,
                    // the index and this helper.
                    var _form = "epKontroleNew";
                    var _class = "EpH_LayoutSettings";

                    // osvezi template listu
                    List<EpH_DGV_Template> templates = TEMPLATES.Get_DGV_Templates(DGV.Name, index);

                    DbgLog("EpH_ShowPickerList --- Broj templejta za DGV '" + DGV.Name + "' index=" + (index?.ToString() ?? "NULL") + " : " + templates.Count);
                    for (int tdbg = 0; tdbg < templates.Count; tdbg++)
                    {
                        DbgLog("  TEMPLATE[" + tdbg + "] ID=" + templates[tdbg].ID
                            + " Naziv='" + templates[tdbg].TemplateName + "'"
                            + " DaliDefault=" + templates[tdbg].DaliDefault
                            + " DataGridIndex=" + (templates[tdbg].DataGridIndex?.ToString() ?? "NULL"));
                    }

                    // INSTANCIRANJE FORME

                    var _args = new object[] {
                        ITEMS,                              // 0
                        NoLayoutSave,                       // 1
                        templates,                          // 2
                        EpAplUtilities.ACTIVEFORM_DATA.FORM_ID, // 3
                        DGV.Name,                           // 4
                        index,                              // 5
                        this                                // 6
                    };

                    // Gives the type name passed to the factory:
                    // 'epKontroleNew.EpH_LayoutSettings'.
                    string _namespace = _form.ToString().Trim() + "." + _class.ToString().Trim();

                    if (_args == null)
                        _args = new object[] { };

                    // The dialog is disposed when the using block ends; if the factory result is
                    // not a BaznaFormaApstract the cast yields null, ShowDialog throws, and the
                    // catch below shows the message.
                    using (BaznaFormaApstract _picker = FormFactory.KreirajFormu
                        (_form, _namespace, _args) as BaznaFormaApstract)
                    {
                        // Modal, owned by whichever form is active at this moment.
                        _picker.ShowDialog(Form.ActiveForm);

                        // Only Yes applies the selections; any other result leaves column
                        // visibility untouched.
                        if (_picker.DialogResult == DialogResult.Yes)
                        {
                            DbgLog("EpH_ShowPickerList --- Korisnik potvrdio. Primenjujem kolone.");
                            foreach (EpH_ColumnPickerItem item in ITEMS)
                            {
                                // Unlike the sync above, there is no per-item catch: a missing
                                // column throws to the outer catch, stopping the remaining items
                                // and the event.
                                DGV.Columns[item.XColumnName].Visible = item.XSelected;
                                DbgLog("  Kolona '" + item.XColumnName + "' Visible=" + item.XSelected);
                            }

                            OnEpLayoutColumnsApplied(new EpH_LayoutColumnsAppliedEventArgs(DGV, DGV_INDEX));
                        }
                        else
                        {
                            DbgLog("EpH_ShowPickerList --- Korisnik odustao. Kolone nisu promenjene.");
                        }

                        // Runs whatever the dialog result, reloading every template from the
                        // database so templates saved in the dialog are current next time; the
                        // returned list is not used here.
                        DGV.Refresh();
                        EpH_RefreshTemplateList(DGV.Name, index);
                    }

                    #endregion --PICKER LAYOUT
                }
                else
                {
                    DbgLog("EpH_ShowPickerList --- DGV je NULL. Operacija prekinuta.");
                    Europos.Windows.Controls.HubieDialogs.PorukaDlg.PrikaziGresku("DataGridView nije konfigurisan");
                }

            }
            catch (Exception ex)
            {
                // Any failure is logged and shown to the user instead of propagating to the
                // caller.
                DbgLog("EpH_ShowPickerList --- EXCEPTION: " + ex.Message);
                Europos.Windows.Controls.HubieDialogs.PorukaDlg.PrikaziGresku(ex.Message);
            }
            DbgLog("EpH_ShowPickerList KRAJ ---");
        }

        /// <summary>
        /// Reloads all templates through FillLayoutDGV, then returns those matching the grid name
        /// and index; a failed load leaves TEMPLATES emptied before the lookup.
        /// </summary>
        public List<EpH_DGV_Template> EpH_RefreshTemplateList(string DGVName, int? index)
        {
            DbgLog("EpH_RefreshTemplateList POCETAK --- DGVName: '" + DGVName + "' | Index: " + (index?.ToString() ?? "NULL"));
            List<EpH_DGV_Template> retVal = new List<EpH_DGV_Template>();

            //reload templejta
            FillLayoutDGV();

            //ponovo vucenje templejta za dati grid
            retVal = TEMPLATES.Get_DGV_Templates(DGVName, index);

            DbgLog("EpH_RefreshTemplateList --- Broj templejta posle osvezavanja: " + retVal.Count);
            DbgLog("EpH_RefreshTemplateList KRAJ ---");
            return retVal;
        }

        public void EpH_SetDGVColumns(DataGridView dgv)
        {
            DbgLog("EpH_SetDGVColumns (bez indexa) --- DGV: " + (dgv?.Name ?? "NULL"));
            // Without an index the lookup matches by name only, so an already registered grid
            // keeps whatever index it was registered with.
            EpH_SetDGVList(dgv, null);

            foreach (EpH_ColumnPickerItem item in ITEMS)
            {
                // No try here: a missing column, or a null DGV when nothing could be registered,
                // throws to the caller.
                DGV.Columns[item.XColumnName].Visible = item.XSelected;
            }
            DGV.Refresh();
        }

        /// <summary>
        /// A non-null index selects, or registers, that particular column set for the grid.
        /// </summary>
        public void EpH_SetDGVColumns(DataGridView dgv, int? index)
        {
            DbgLog("EpH_SetDGVColumns (sa indexom) --- DGV: " + (dgv?.Name ?? "NULL") + " | Index: " + (index?.ToString() ?? "NULL"));
            EpH_SetDGVList(dgv, index);

            foreach (EpH_ColumnPickerItem item in ITEMS)
            {
                DGV.Columns[item.XColumnName].Visible = item.XSelected;
            }
            DGV.Refresh();
        }

        /// <summary>
        /// Makes the given grid and index current, registering them first if needed. Registration
        /// happens only in the catch: EpH_GetItem throws when no item matches, and that exception
        /// is the signal that the grid is new.
        /// </summary>
        private void EpH_SetDGVList(DataGridView dgv, int? index)
        {
            DbgLog("EpH_SetDGVList POCETAK --- DGV: " + (dgv?.Name ?? "NULL") + " | Index: " + (index?.ToString() ?? "NULL"));
            EpH_DGV_Item item = null;

            try
            {
                // pretraga u listi
                try
                {
                    // A null index matches by name alone, giving the first registered item for the
                    // grid whatever its index.
                    if (index != null)
                        item = DGV_BLIST.EpH_GetItem(dgv, index);
                    else
                        item = DGV_BLIST.EpH_GetItem(dgv);

                    // All three fields switch together, so ITEMS, DGV and DGV_INDEX always
                    // describe the same item.
                    ITEMS = item.XITEMS;
                    DGV = item.XDataGridView;
                    DGV_INDEX = item.XIndex;
                    DbgLog("EpH_SetDGVList --- Grid pronadjen u DGV_BLIST. DGV_INDEX=" + (DGV_INDEX?.ToString() ?? "NULL"));
                }
                catch
                {
                    DbgLog("EpH_SetDGVList --- Grid NIJE u DGV_BLIST. Registrujem novi.");
                    // ako ne postoji dodati
                    if (dgv != null)
                    {
                        // A grid that is null or has no columns is not registered, and the
                        // previous current grid, index and items stay in place.
                        if (dgv.Columns.Count > 0)
                        {
                            bool vis_selected = false;
                            //prvo napraviti novi dgv item
                            item = new EpH_DGV_Item();
                            item.XDataGridView = dgv;
                            item.XIndex = index;

                            //uzima se default template za trenutne promene na dgv
                            EpH_DGV_Template template = TEMPLATES.Get_DefaultTemplate(dgv.Name, index);
                            // The default template for this name and index decides initial
                            // selections below; its KOLONE and POPUNIO_IF_DEFAULT are read
                            // directly.
                            DbgLog("EpH_SetDGVList --- Get_DefaultTemplate za '" + dgv.Name + "' index=" + (index?.ToString() ?? "NULL")
                                + " >>> ID=" + template.ID + " DaliDefault=" + template.DaliDefault
                                + " BrojKolona=" + template.KOLONE.Count
                                + " POPUNIO_IF_DEFAULT=" + template.POPUNIO_IF_DEFAULT);

                            //GetColumns
                            List<DataGridViewColumn> columns = new List<DataGridViewColumn>();

                            //CheckEvents
                            EpH_LayoutAlternateColumnsListEventArgs eventArgs =
                                new EpH_LayoutAlternateColumnsListEventArgs(columns, dgv, index, false);
                            // Handlers receive an empty list to fill before the columns are
                            // chosen.
                            OnEpAlternateLayoutColumnsList(eventArgs);

                            //obradi se lista
                            if (eventArgs.COLUMN_LIST.Count <= 0)
                            {
                                // With no extra columns, BEZ_DODATNIH_KOLONA true keeps only
                                // visible columns and false takes every column, hidden ones
                                // included. With extra columns, the visible columns come first
                                // followed by the handler's list, so hidden grid columns appear
                                // only if a handler listed them.
                                if (eventArgs.BEZ_DODATNIH_KOLONA)
                                    columns = dgv.Columns.OfType<DataGridViewColumn>().Where(p => p.Visible == true).ToList();
                                else
                                    columns = dgv.Columns.OfType<DataGridViewColumn>().ToList();
                            }
                            else
                            {
                                columns = dgv.Columns.OfType<DataGridViewColumn>().Where(p => p.Visible == true).ToList();
                                columns.AddRange(eventArgs.COLUMN_LIST);
                            }

                            DbgLog("EpH_SetDGVList --- Ukupno kolona za obradu: " + columns.Count);
                            EpH_ColumnPickerItem defaultColumn = null;

                            foreach (DataGridViewColumn c in columns)
                            {
                                // Starts from current visibility, which remains the selection when
                                // the template is empty or already used.
                                vis_selected = c.Visible;

                                if (template.KOLONE.Count > 0)
                                {
                                    // A template applies only while POPUNIO_IF_DEFAULT is false: a
                                    // column is then selected exactly when its DataPropertyName,
                                    // not its Name, is in KOLONE. Example: with KOLONE {Naziv,
                                    // Cena}, a hidden column bound to Naziv becomes selected and a
                                    // visible one bound to Kolicina is cleared.
                                    if (!template.POPUNIO_IF_DEFAULT)
                                    {
                                        //ako postoji u template listi
                                        if (template.KOLONE.Contains(c.DataPropertyName))
                                        {
                                            vis_selected = true;
                                            DbgLog("EpH_SetDGVList --- Kolona '" + c.Name + "' DataPropertyName='" + c.DataPropertyName + "' pronadjena u templateu. Selected=true.");
                                        }
                                        else
                                        {
                                            vis_selected = false;
                                            DbgLog("EpH_SetDGVList --- Kolona '" + c.Name + "' DataPropertyName='" + c.DataPropertyName + "' NIJE pronadjena u templateu. Selected=" + vis_selected);
                                        }
                                    }
                                }

                                // Each listed column gets a new picker item; a column listed both
                                // by the grid and by a handler gets two.
                                defaultColumn = new EpH_ColumnPickerItem(c);
                                defaultColumn.XSelected = vis_selected;

                                //dodavanje kolone u dgv list
                                item.XITEMS.Add(defaultColumn);
                            }

                            //oznaka da je iskoriscen default
                            if (template.KOLONE.Count > 0)
                            {
                                // Marks this template object as used, so a later registration that
                                // receives the same object keeps each column's visibility instead
                                // of reapplying KOLONE.
                                if (!template.POPUNIO_IF_DEFAULT)
                                {
                                    template.POPUNIO_IF_DEFAULT = true;
                                    DbgLog("EpH_SetDGVList --- POPUNIO_IF_DEFAULT postavljen na true.");
                                }
                            }

                            //dodaj u listu
                            DGV_BLIST.Add(item);

                            //postavi kao trenutni
                            ITEMS = item.XITEMS;
                            // The new item becomes current exactly as a found one does.
                            DGV = item.XDataGridView;
                            DGV_INDEX = item.XIndex;
                            DbgLog("EpH_SetDGVList --- Grid registrovan. DGV_INDEX=" + (DGV_INDEX?.ToString() ?? "NULL"));
                        }
                        else
                        {
                            DbgLog("EpH_SetDGVList --- DGV nema kolona. Preskacam.");
                        }
                    }
                    else
                    {
                        DbgLog("EpH_SetDGVList --- DGV je NULL. Preskacam.");
                    }
                }

            }
            finally
            {

            }
            DbgLog("EpH_SetDGVList KRAJ ---");
        }

        /// <summary>
        /// Check for design mode using DesignMode and LicenseManager.
        /// </summary>
        protected bool IsInDesignMode
        {
            get
            {
                // DesignMode is true only once a designer has sited the component, so the
                // LicenseManager check also covers code running while the designer constructs it.
                return this.DesignMode || LicenseManager.UsageMode == LicenseUsageMode.Designtime;
            }
        }

        private void SetParentForm(BaznaFormaApstract parent)
        {
            // Hooks the form's Load so templates are loaded; skipped at design time and for a null
            // form, and done at most once per helper.
            if (!IsInDesignMode)
            {
                if (parent != null)
                {
                    if (!parentShown)
                    {
                        parent.Load += new EventHandler(XOwner_Load);
                        parentShown = true;
                    }
                }
            }

        }

        #region ------HUBIE LAYOUT --------

        private void XOwner_Load(object sender, EventArgs e)
        {
            DbgLog("XOwner_Load --- Forma se ucitava. KoristimLayoutDGV_Helper=" + XOwner.KoristimLayoutDGV_Helper);
            // Loads templates at form load only when the owner opts in through
            // KoristimLayoutDGV_Helper.
            if (!IsInDesignMode)
            {
                if (XOwner.KoristimLayoutDGV_Helper)
                {
                    FillLayoutDGV();
                }
            }
        }

        private void XOwner_Shown(object sender, EventArgs e)
        {
            if (!IsInDesignMode)
            {
                if (XOwner.KoristimLayoutDGV_Helper)
                {
                    FillLayoutDGV();
                }
            }
        }

        /**
         * Vuce se iz baze~
         */
        private void FillLayoutDGV()
        {
            DbgLog("FillLayoutDGV POCETAK --- FORM_ID=" + EpAplUtilities.ACTIVEFORM_DATA.FORM_ID);
            # region --- checkDesignTime ---

            // At design time nothing is loaded and the current templates stay. Otherwise the list
            // is replaced first, so a failed or empty load leaves no templates.
            if (IsInDesignMode == false)
            {
                #region -------------EPKNEW LAYOUT

                //Ispraznjena template lista
                TEMPLATES = new EpH_DGV_TemplateList();

                // Positional parameters for the stored procedure: active company code, active
                // language ID, a literal 0, the active form's ID and the active user's ID.
                object[] parameters = new object[]{
                    AktivnoPreduzece.Sifra,
                    AktivanJezik.ID,
                    0,
                    EpAplUtilities.ACTIVEFORM_DATA.FORM_ID,
                    AktivanKorisnik.ID
                };

                try
                {

                    // The first table's rows must carry id, DataGridName, DataGridIndex,
                    // TemplateName, DaLiDefault and ColumnName, which the log lines below read.
                    DataSet ds = new BrokerPomocnaSO().IzvrsiStoredProceduru
                    ("HUBIE", "sp_PageDataGridColumnsLayout", parameters);

                    if (ds != null)
                    {
                        if (ds.Tables.Count > 0)
                        {
                            // These strings are built even when DEBUG_MODE is false, so each named
                            // field is read from every row; a missing field throws, the catch
                            // below only logs it, and TEMPLATES stays empty.
                            DbgLog("FillLayoutDGV --- Baza vratila " + ds.Tables[0].Rows.Count + " redova.");
                            if (ds.Tables[0].Rows.Count > 0)
                            {
                                DbgLog("FillLayoutDGV --- Kolone u tabeli: " + GetColumnNames(ds.Tables[0]));
                                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                                {
                                    DataRow row = ds.Tables[0].Rows[i];
                                    DbgLog("  RED[" + i + "] id=" + row["id"]
                                        + " DataGridName='" + row["DataGridName"] + "'"
                                        + " DataGridIndex=" + row["DataGridIndex"]
                                        + " TemplateName='" + row["TemplateName"] + "'"
                                        + " DaLiDefault=" + row["DaLiDefault"]
                                        + " ColumnName='" + row["ColumnName"] + "'");
                                }
                            }
                            else
                            {
                                DbgLog("FillLayoutDGV --- Baza nije vratila nijedan red. Nema sacuvanih templejta.");
                            }
                            // Builds the templates from the table, passing the registered grids
                            // along with it.
                            TEMPLATES.FillTemplateList(ds.Tables[0],DGV_BLIST);
                            DbgLog("FillLayoutDGV --- Ukupno templejta u listi posle FillTemplateList: " + this.TEMPLATES.Count);
                            for (int td = 0; td < this.TEMPLATES.Count; td++)
                            {
                                DbgLog("  TEMPLATE[" + td + "] ID=" + this.TEMPLATES[td].ID
                                    + " DataGridName='" + this.TEMPLATES[td].DataGridName + "'"
                                    + " DataGridIndex=" + (this.TEMPLATES[td].DataGridIndex?.ToString() ?? "NULL")
                                    + " DaliDefault=" + this.TEMPLATES[td].DaliDefault
                                    + " BrojKolona=" + this.TEMPLATES[td].KOLONE.Count
                                    + " POPUNIO_IF_DEFAULT=" + this.TEMPLATES[td].POPUNIO_IF_DEFAULT);
                            }
                        }
                        else
                        {
                            DbgLog("FillLayoutDGV --- DataSet ne sadrzi tabele.");
                        }
                    }
                    else
                    {
                        DbgLog("FillLayoutDGV --- DataSet je NULL.");
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged only; the form keeps working with an empty template list.
                    DbgLog("FillLayoutDGV --- EXCEPTION: " + ex.Message);
                }
                #endregion ---------EPKNEW LAYOUT

            }
            #endregion

            DbgLog("FillLayoutDGV KRAJ ---");
        }

        /// <summary>
        /// Joins the table's column names with ', ' for the log, e.g. 'id, DataGridName'.
        /// </summary>
        private string GetColumnNames(DataTable dt)
        {
            if (dt == null) return "NULL tabela";
            StringBuilder sb = new StringBuilder();
            for (int c = 0; c < dt.Columns.Count; c++)
            {
                if (c > 0) sb.Append(", ");
                sb.Append(dt.Columns[c].ColumnName);
            }
            return sb.ToString();
        }

        #endregion

        #region -------------ISUPPORT DESIGN MODE ---------

        public void BeginInit()
        {
            //intentional
        }

        public void EndInit()
        {
            try
            {
                // At design time, when no owner was set, adopts the designer's root component if
                // it derives from BaznaFormaApstract. The field is set directly, bypassing XOwner,
                // so no Load handler is attached; any exception is ignored.
                if (_parentForm == null)
                {
                    if (this.Site != null)
                    {
                        IDesignerHost service = this.Site.GetService(typeof(IDesignerHost)) as IDesignerHost;
                        if (service != null)
                        {
                            if (service.RootComponent is BaznaFormaApstract)
                                _parentForm = (BaznaFormaApstract)service.RootComponent;
                        }

                    }
                }
            }
            catch { }
        }
        #endregion
    }
}
