using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Diagnostics;
using Albeno.Forme;
using Albeno.Windows.Controls;
using Albeno.Windows.Controls.HubieDialogs;

namespace BibliotekaKlasa
{
    /// <summary>
    /// Implements ISupportInitialize so that the designer-generated code calls EndInit after all
    /// properties are set; EndInit is where the worker handlers and the owner form's FormClosing
    /// handler get attached.
    /// </summary>
    public class EpH_MolimSacekajte_BGW : Control, ISupportInitialize
    {
        private System.ComponentModel.IContainer components = null;

        #region Promenljive i Propertyes
        /// <summary>
        /// Base color of the bottom progress strip; OnPaint derives the strip background, the bar
        /// fill and the three gradient stops from it by lightening it.
        /// </summary>
        private Color xProgressBackColor = Color.FromArgb(128, 137, 145);

        [Category("Albeno Properties"),
        Description("Boja progressbar-a"),
        DefaultValue(typeof(Color), "128, 137, 145")]
        public Color XProgressBackColor
        {
            get { return xProgressBackColor; }
            set
            {
                xProgressBackColor = value;
                // Invalidate(true) also repaints the child spinner and cancel button, not only
                // this control's surface.
                Invalidate(true);
            }
        }
        
        /// <summary>
        /// The default is read from the shared color table when the control is constructed, so
        /// later changes to that table do not affect an existing instance.
        /// </summary>
        private Color xProgressForeColor = EpAplUtilities.ASP_COLORTABLE.Text;

        [DefaultValue(typeof(Color), "59,59,59"),
        Description("Boja teksta progressbar-a"),
        Category("Albeno Properties")]
        public Color XProgressForeColor
        {
            get { return xProgressForeColor; }
            set
            {
                xProgressForeColor = value;
                Invalidate(true);
            }
        }


        /// <summary>
        /// Filled in EndInit from FindForm; used only to close the form after a close request was
        /// postponed while the worker was busy.
        /// </summary>
        private BaznaFormaApstract owner;

        [Category("Albeno Properties"),
        Description("Parent forma na kojoj se nalazi progressbar")]
        public BaznaFormaApstract XOwner
        {
            get { return owner; }
            set { owner = value; }
        }

        /// <summary>
        /// Separator used by worker_ProgressChanged to split a progress UserState string into
        /// current and total, e.g. "3~^12" gives current 3 and total 12.
        /// </summary>
        private string xDefaultProgressMessageDelimiter = "~^";

        [Category("Albeno Properties"),
        Description("Default BackgroundWorker report progress message delimiter, " +
            "po defaultu bi trebalo da vrati string u formatu 'trenutna iteracija~^ukupan broj iteracija'")]
        public string XDefaultProgressMessageDelimiter
        {
            get { return xDefaultProgressMessageDelimiter; }
            set { xDefaultProgressMessageDelimiter = value; }
        }

        /// <summary>
        /// Has no backing field, so every paint looks the text up again and always reflects the
        /// current TextID.
        /// </summary>
        private string MessageText
        {
            get
            {
                return GetMessageText();
            }
        }

        private string m_TextID = "11";

        /// <summary>
        /// A blank TextID falls back to lexeme 11; otherwise the ID is converted to an integer. The
        /// stored text may hold the two characters backslash and n, which are turned into a real
        /// line break so the WordBreak drawing in OnPaint starts a new line there.
        /// </summary>
        private string GetMessageText()
        {
            return Class1.EpH_GetTekstLekseme(
                EpExtendedMethodes.EpH_IsNullOrWhiteSpace(this.TextID) ? 11 : this.TextID.AspToInt32()).Replace("\\n", "\n");
        }



        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),
        Description("Lexem (Caption) ID"),
        Category("Albeno Properties"),
        Browsable(true)]
        public string TextID
        {
            get { return m_TextID; }
            set
            {
                m_TextID = value;
                // Only this control is repainted; the message is drawn by OnPaint, not by a child
                // control.
                Invalidate();
            }
        }

        private Font xTextFont = new Font("Verdana", 14.25F, FontStyle.Bold, GraphicsUnit.Point,
                    ((Byte)(238)));

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),
        Category("Albeno Properties"),
        Description("Font poruke"),
        Browsable(true)]
        public Font TextFont
        {
            get { return xTextFont; }
            set
            {
                xTextFont = value;
                Invalidate();
            }
        }

        private Color xTextForeColor = Color.IndianRed;
        [Category("Albeno Properties"),
        DefaultValue(typeof(Color), "IndianRed"),
        Description("Boja teksta poruke (ne koristi se za tip sa spinner-om)")]
        public Color XTextForeColor
        {
            get { return xTextForeColor; }
            set
            {
                xTextForeColor = value;
                Invalidate(true);
            }
        }

        /// <summary>
        /// Defaults to Normal, the plain message layout at 377x164 with no bar, spinner or worker
        /// run.
        /// </summary>
        private EpH_MessageBoxTip tip = EpH_MessageBoxTip.Normal;

        [Category("Albeno Properties"),
        Browsable(true),
        Description("Tip kontrole :" +
            "1. Normal - Samo poruka\n" +
            "2. OnlyProgress - Uz poruku se prikazuje progres (npr. 1 od 4 ...) koji dolazi iz procedure (BGW)\n" +
            "3. ProgressSpinner - Uz poruku se prikazuje progres koji dolazi iz procedure (BGW) i prikazuje se procenat sa spinerom\n" +
            "4. SpinnerPercent - Uz poruku se prikazuje procenat sa spinerom koji dolazi iz procedure (BGW)\n" +
            "5. ProgressSpinnerLocalCount - Uz poruku se prikazuje progres koji dolazi iz forme na kojoj se kontrola nalazi (for each ....) i prikazuje se procenat sa spinerom\n" +
            "6. OnlyProgressLocalCount - Uz poruku se prikazuje progres (npr. 1 od 4 ...) koji dolazi iz forme na kojoj se kontrola nalazi (for each ....)\n" +
            "7. SpinnerPercentLocalCount - Uz poruku se prikazuje procenat sa spinerom koji dolazi iz iz forme na kojoj se kontrola nalazi (for each ....)\n" +
            "8. OnlySpinner - Prikazuje samo spinner bez ikakvih progresa ... Koristi se za izvrsenje kracih operacija. Za duge procese koji mogu da dovedu do blokiranja UI koristiti metode kontole 'METODE ZA VRACANJE DATASET-a  EpH_MessageBoxTip.OnlySpinner'\n"),
        DefaultValue(typeof(EpH_MessageBoxTip), "Normal")]
        public EpH_MessageBoxTip XTip
        {
            get { return tip; }
            set
            {
                tip = value;
                // Changing the type resizes the control at once, because the progress layouts need
                // a taller control for the bottom bar.
                PodesiKontrolu();
            }
        }

        /// <summary>
        /// Holds a value from 0 to 100 that OnPaint scales to pixels; the setter repaints on every
        /// change, so each progress report redraws the bar.
        /// </summary>
        private float xPercentage = 0.0F;

        private float Percentage
        {
            get { return xPercentage; }
            set
            {
                xPercentage = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Text drawn centered inside the progress strip; distinct from XProgressText further down,
        /// which only stores the handler's message and does not repaint.
        /// </summary>
        private string xProgressText = "";

        private string ProgressText
        {
            get { return xProgressText; }
            set
            {
                xProgressText = value;
                Invalidate();
            }
        }
        #endregion

        #region Promenljive za progress i spinner

        private EpH_LoadingCircleNew spinner;
        /// <summary>
        /// Dataset filled on a worker thread and read later on the UI thread by the completion
        /// code; AnulirajProgress clears it at each show and hide.
        /// </summary>
        private DataSet DS_EI = null;
        private BackgroundWorker worker = new BackgroundWorker();
        private Button butCancel;
        /// <summary>
        /// Set by XOwner_FormClosing when the user closes the owner form during a run;
        /// worker_RunWorkerCompleted then closes the form and clears the flag.
        /// </summary>
        private bool closePending;
        /// <summary>
        /// Two-dimensional parameter table passed unchanged to the SQL helper; this code does not
        /// inspect its layout.
        /// </summary>
        private object[,] XParameters = null;
        /// <summary>
        /// Default database name, restored by AnulirajProgress before each run and used when the
        /// DoWork handler or the caller supplies none.
        /// </summary>
        private string XBaza = "Hubie";
        private string XProcedura = "";
        private long brojSlogovaProgresBar;
        private long XBrojSlogovaProgresBar { get { return brojSlogovaProgresBar; } set { brojSlogovaProgresBar = value; } }
        private int idLeksemeProgressText;
        private int XIdLeksemeProgressText { get { return idLeksemeProgressText; } set { idLeksemeProgressText = value; } }
        private int idLeksemeMessage;
        private int XIdLeksemeMessage { get { return idLeksemeMessage; } set { idLeksemeMessage = value; } }
        private string progressMessage;
        /// <summary>
        /// Stores the message from the DoWork or local-work event args on the worker thread;
        /// ProgressChanged passes it to EpProgressChangedEvent, and only then is the handler's
        /// message copied into the repainting ProgressText.
        /// </summary>
        private string XProgressText { get { return progressMessage; } set { progressMessage = value; } }
        /// <summary>
        /// Passed by ref to the SQL helper, so after a run it may refer to a list the helper
        /// created or filled; the short EpH_MolimSacekajte overloads also write into this field.
        /// </summary>
        private List<EpH_OutputParameter> XOUT_PARAMETERS = null;
        private string DS_ERROR_MESSAGE = "";
        /// <summary>
        /// Identifier taken from the DoWork or local-init event args and handed back in every
        /// progress and completion event, so one handler can tell which run it is serving.
        /// </summary>
        private int XIdObrada = 0;
        /// <summary>
        /// Chosen by the EpDoWorkEvent handler. When true, worker_ProgressChanged lets the
        /// EpProgressChangedEvent handler set the percentage; when false, it parses the UserState
        /// string itself.
        /// </summary>
        private bool XLocalProgressChangeHandle = false;
        /// <summary>
        /// Decides which SQL helper overload runs and whether the cancel button's click actually
        /// cancels anything; AnulirajProgress resets it to false.
        /// </summary>
        private bool XSupportCancellation = false;
        /// <summary>
        /// Filled by the SQL helper through a ref argument while a command runs, so that
        /// butCancel_Click can call SqlCommand.Cancel on it from the UI thread.
        /// </summary>
        private SqlCommand CMD_ForCancel = null;
        #endregion

        #region Events

        #region EpDoWorkEvent
        private EpH_DoWorkEventHandler doWorkHandler;
        public event EpH_DoWorkEventHandler EpDoWorkEvent
        {
            // Subscriptions are added and removed under a lock on this instance, while the On…
            // raise methods below read the delegate field without taking the lock.
            add { lock (this) { this.doWorkHandler += value; } }
            remove { lock (this) { this.doWorkHandler -= value; } }
        }
        /// <summary>
        /// Inicijalizacija progressbar-a procedura, parametri procedure ....
        /// </summary>
        /// <param name="e"></param>
        [Category("AlbeNo Events"),
         Description("Inicijalizacija progressbar-a procedura, parametri procedure ....")]
        protected virtual void OnEpDoWorkEvent(EpH_DoWorkEventArgs e)
        {
            // Raising with no subscribers does nothing, so every run still completes with the
            // defaults placed in the args.
            if (this.doWorkHandler != null)
                this.doWorkHandler(this, e);
        }
        #endregion
        #region EpProgressChangedEvent
        private EpH_ProgressChangedEventHandler progressChangedHandler;
        public event EpH_ProgressChangedEventHandler EpProgressChangedEvent
        {
            add { lock (this) { this.progressChangedHandler += value; } }
            remove { lock (this) { this.progressChangedHandler -= value; } }
        }
        /// <summary>
        /// Azurira ProgressMessage koji se prikazuje na progressbar-u. Azurira se ili u kontroli
        /// ili u izvedenoj formi sto zavisi od propertija XLocalProgressChangeHandle
        /// </summary>
        /// <param name="e"></param>
        [Category("AlbeNo Events"),
         Description("Azurira ProgressMessage koji se prikazuje na progressbar-u. Azurira se ili u kontroli ili u izvedenoj formi sto zavisi od propertija XLocalProgressChangeHandle")]
        protected virtual void OnEpProgressChangedEvent(EpH_ProgressChangedEventArgs e)
        {
            if (this.progressChangedHandler != null)
                this.progressChangedHandler(this, e);
        }
        #endregion
        #region EpRunWorkerCompletedEvent
        private EpH_RunWorkerCompletedEventHandler runWorkerCompletedHandler;
        public event EpH_RunWorkerCompletedEventHandler EpRunWorkerCompletedEvent
        {
            add { lock (this) { this.runWorkerCompletedHandler += value; } }
            remove { lock (this) { this.runWorkerCompletedHandler -= value; } }
        }
        /// <summary>
        /// Omogucava da se u parent formi izvrsi neki metod kad se procedura koja puni 
        /// progressbar izvrsi u potpunosti
        /// </summary>
        /// <param name="e"></param>
        [Category("AlbeNo Events"),
         Description("Omogucava da se u parent formi izvrsi neki metod kad se procedura koja puni progressbar izvrsi u potpunosti")]
        protected virtual void OnEpRunWorkerCompletedEvent(EpH_RunWorkerCompletedEventArgs e)
        {
            if (this.runWorkerCompletedHandler != null)
                this.runWorkerCompletedHandler(this, e);
        }
        #endregion

        #region EpLocalWorkEvent
        private EpH_LocalWorkEventHandler localWorkHandler;
        public event EpH_LocalWorkEventHandler EpLocalWorkEvent
        {
            add { lock (this) { this.localWorkHandler += value; } }
            remove { lock (this) { this.localWorkHandler -= value; } }
        }
        /// <summary>
        /// Event u kome ce se procedura izvrssavati lokalno XOwner form) ....
        /// </summary>
        /// <param name="e"></param>
        [Category("AlbeNo Events"),
         Description("Event u kome ce se procedura izvrssavati lokalno XOwner form) ....")]
        protected virtual void OnEpLocalWorkEvent(EpH_LocalWorkEventArgs e)
        {
            if (this.localWorkHandler != null)
                this.localWorkHandler(this, e);
        }
        #endregion
        #region EpH_LocalWorkInitializeEvent
        private EpH_LocalWorkInitializeEventHandler localWorkInitializeHandler;
        public event EpH_LocalWorkInitializeEventHandler EpH_LocalWorkInitializeEvent
        {
            add { lock (this) { this.localWorkInitializeHandler += value; } }
            remove { lock (this) { this.localWorkInitializeHandler -= value; } }
        }
        /// <summary>
        /// Inicijalizacija progressbar-a kada se neka procedura izvrsava lokalno (XOwner form) ....
        /// </summary>
        /// <param name="e"></param>
        [Category("AlbeNo Events"),
         Description("Inicijalizacija progressbar-a kada se neka procedura izvrsava lokalno (XOwner form) ....")]
        protected virtual void OnEpH_LocalWorkInitializeEvent(EpH_LocalWorkInitializeEventArgs e)
        {
            if (this.localWorkInitializeHandler != null)
                this.localWorkInitializeHandler(this, e);
        }
        #endregion

        #endregion

        #region Konstruktor
        /// <summary>
        /// Runs SetStyle before InitializeComponent, so double buffering and full repaint on resize
        /// apply from the first paint.
        /// </summary>
        public EpH_MolimSacekajte_BGW()
        {
            // Bez ovoga leze mi background pri resize-u
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.Selectable | ControlStyles.UserMouse | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
            // Creates the spinner and cancel button; it must come before the call that sets double
            // buffering on the spinner, which is null until then.
            InitializeComponent();

            //Samo prviput
            this.Visible = false;

            this.TabStop = false;

            // With no anchor, the control keeps its relative position in the parent when the
            // parent is resized instead of sticking to an edge.
            this.Anchor = AnchorStyles.None;

            EpExtendedMethodes.EpH_SetDoubleBuffered(spinner);
        }
        #endregion

        #region DISPOZE
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Component Designer generated code
        /// <summary>
        /// Builds the cancel button hidden and disabled and the spinner hidden and inactive. The
        /// EpH_MolimSacekajte overloads and OnVisibleChanged switch them on; minimum, maximum and
        /// current size are pinned to 377x164.
        /// </summary>
        private void InitializeComponent()
        {
            this.butCancel = new System.Windows.Forms.Button();
            this.spinner = new EpH_LoadingCircleNew();
            this.SuspendLayout();
            // 
            // butCancel
            // 
            this.butCancel.BackColor = System.Drawing.Color.FromArgb(241, 242, 243);
            this.butCancel.Enabled = false;
            this.butCancel.ForeColor = System.Drawing.Color.FromArgb(128, 137, 145);
            this.butCancel.Location = new System.Drawing.Point(0, 0);
            this.butCancel.Name = "butCancel";
            this.butCancel.Size = new System.Drawing.Size(23, 17);
            this.butCancel.TabIndex = 0;
            this.butCancel.TabStop = false;
            this.butCancel.Text = "X";
            this.butCancel.UseVisualStyleBackColor = false;
            this.butCancel.Visible = false;
            this.butCancel.MouseLeave += new System.EventHandler(this.butCancel_MouseLeave);
            this.butCancel.Paint += new System.Windows.Forms.PaintEventHandler(this.butCancel_Paint);
            this.butCancel.Click += new System.EventHandler(this.butCancel_Click);
            this.butCancel.MouseHover += new System.EventHandler(this.butCancel_MouseHover);
            this.butCancel.MouseEnter += new System.EventHandler(this.butCancel_MouseEnter);
            // 
            // spinner
            // 
            this.spinner.BackColor = System.Drawing.Color.FromArgb(128, 137, 145);
            this.spinner.ForeColor = System.Drawing.Color.White;
            this.spinner.Location = new System.Drawing.Point(25, 60);
            this.spinner.Name = "spinner";
            this.spinner.Size = new System.Drawing.Size(70, 70);
            this.spinner.TabIndex = 0;
            this.spinner.TabStop = false;
            this.spinner.Visible = false;
            this.spinner.XActivateSpinner = false;
            this.spinner.XBrojSegmenata = 12;
            this.spinner.XInterval = 150;
            this.spinner.XProgressPrcColor = System.Drawing.Color.White;
            this.spinner.XSegmentColor = System.Drawing.Color.DarkGray;
            this.spinner.XSpinnerStyle = EpH_LoadingCircleNew.EpH_SpinnerStyle.Tacke;
            this.spinner.XSpoljasnjiRadius = 29;
            this.spinner.XUnutrasnjiRadius = 28;
            this.spinner.XVelicinaSegmenta = 8;
            // 
            // EpH_MolimSacekajte_BGW
            // 
            this.Controls.Add(this.spinner);
            this.Controls.Add(this.butCancel);
            this.MaximumSize = new System.Drawing.Size(377, 164);
            this.MinimumSize = new System.Drawing.Size(377, 164);
            this.Size = new System.Drawing.Size(377, 164);
            this.ResumeLayout(false);
        }
        #endregion

        #region ISupportInitialize
        public void BeginInit()
        {
        }

        /// <summary>
        /// Runs only at run time. It attaches the worker handlers, enables progress and
        /// cancellation on the worker, hooks the owner form's FormClosing, clears state and gives
        /// the control its 377x180 progress size.
        /// </summary>
        public void EndInit()
        {
            if (!DesignMode)
            {
                // Zeroing all three sizes first drops the old minimum and maximum limits, so the
                // later 377x180 assignment is not clamped to the 164-pixel height pinned in
                // InitializeComponent.
                this.MaximumSize = this.MinimumSize = this.Size = new System.Drawing.Size(0, 0);
                // Each handler is removed before it is added again, so calling EndInit more than
                // once leaves exactly one subscription per worker event.
                worker.DoWork -= new DoWorkEventHandler(worker_DoWork);
                worker.DoWork += new DoWorkEventHandler(worker_DoWork);
                worker.ProgressChanged -= new ProgressChangedEventHandler(worker_ProgressChanged);
                worker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
                worker.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
                worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
                worker.WorkerReportsProgress = true;
                worker.WorkerSupportsCancellation = true;
                // If FindForm returns null or a form that is not a BaznaFormaApstract, the cast or
                // the subscription throws and is ignored. XOwner then stays without a FormClosing
                // hook, and the postponed-close path never gets started.
                try
                {
                    XOwner = (BaznaFormaApstract)FindForm();
                    XOwner.FormClosing += new FormClosingEventHandler(XOwner_FormClosing);
                }
                catch
                {
                }
                AnulirajProgress();
                this.Anchor = AnchorStyles.None;
                // The size is the progress-layout size whatever XTip is; PodesiKontrolu corrects
                // it when the control is shown.
                this.MaximumSize = this.MinimumSize = this.Size = new System.Drawing.Size(377, 180);
                this.Visible = false;
            }
        }
        #endregion

        /// <summary>
        /// Sizes the control for the current XTip: types with a bottom bar get 377x180, so the
        /// 17-pixel bar at Height-19 fits under the message, and the others get 377x164.
        /// </summary>
        private void PodesiKontrolu()
        {
            // Same reset as in EndInit: clearing the limits first lets the new size go either up
            // or down without being clamped by the old limits.
            this.MaximumSize = this.MinimumSize = this.Size = new System.Drawing.Size(0, 0);
            // Every enum value named in the XTip description appears in one of the two groups; any
            // other value leaves all three sizes at zero.
            switch (XTip)
            {
                case EpH_MessageBoxTip.OnlyProgress:
                case EpH_MessageBoxTip.ProgressSpinner:
                case EpH_MessageBoxTip.ProgressSpinnerLocalCount:
                case EpH_MessageBoxTip.OnlyProgressLocalCount:
                    this.MaximumSize = this.MinimumSize = this.Size = new System.Drawing.Size(377, 180);
                    break;
                case EpH_MessageBoxTip.Normal:
                case EpH_MessageBoxTip.SpinnerPercent:
                case EpH_MessageBoxTip.SpinnerPercentLocalCount:
                case EpH_MessageBoxTip.OnlySpinner:
                    this.MaximumSize = this.MinimumSize = this.Size = new System.Drawing.Size(377, 164);
                    break;
            }
            Invalidate(true);
        }

        /// <summary>
        /// Clears every per-run value, hides and stops the spinner and turns cancellation support
        /// off; it runs on every show and hide. It does not touch XLocalProgressChangeHandle,
        /// closePending or CMD_ForCancel, so those keep their last values.
        /// </summary>
        private void AnulirajProgress()
        {
            try
            {
                Percentage = 0.0F;
                angleCount = 0.0F;
                ProgressText = "";
                DS_EI = null;
                XParameters = null;
                XBaza = "Hubie";
                XProcedura = "";
                XBrojSlogovaProgresBar = 0;
                XIdLeksemeProgressText = 0;
                XIdLeksemeMessage = 0;
                XProgressText = "";
                XOUT_PARAMETERS = null;
                DS_ERROR_MESSAGE = "";
                XIdObrada = 0;
                LocalCount = 0;
                LocalCurrent = 0;
                this.spinner.XActivateSpinner = false;
                this.spinner.Visible = false;
                this.XSupportCancellation = false;
            }
            catch
            {
                // do nothing
            }
        }

        #region Paint
        /// <summary>
        /// Draws one of four layouts chosen by XTip: message with a bottom bar, message with a bar
        /// and a dark left panel for the spinner, message with only the dark left panel, or a plain
        /// message. Each branch catches its own exceptions.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

            switch (XTip)
            {
                case EpH_MessageBoxTip.OnlyProgress:
                case EpH_MessageBoxTip.OnlyProgressLocalCount:
                    try
                    {
                        Color BackColorMessageBox = ControlPaint.LightLight(ControlPaint.LightLight(Color.FromArgb(128, 137, 145)));


                        // The bar strip starts 19 pixels above the bottom and is 17 high; at
                        // height 180 it covers y=161 to 177, leaving a two-pixel margin below it.
                        int locY = this.Height - 19;
                        int locHeight = 17;
                        // Message box inset by 9 on each side and ending 6 pixels above the strip:
                        // at 377x180 it is 359 wide and 146 high (161-15).
                        Rectangle rect = new Rectangle(ClientRectangle.X + 9, ClientRectangle.Y + 9, ClientRectangle.Width - 18, locY - 15);
                        Rectangle rect2 = new Rectangle(ClientRectangle.X + 4, ClientRectangle.Y + 4, ClientRectangle.Width - 8, locY - 5);
                        Rectangle rect3 = new Rectangle(rect2.X, rect2.Bottom - 20, rect2.Width - 5, 15);

                        Color[] colorMs = new Color[1];
                        float[] blendBar = new float[3] { 0.0F, 0.4F, 1.0F };
                        colorMs = new Color[] { XProgressBackColor.EpH_ChangeLightness(0.2F),
                                    ControlPaint.LightLight(Color.FromArgb(50, XProgressBackColor)).EpH_ChangeLightness(0.0F),
                                    XProgressBackColor.EpH_ChangeLightness(0.4F)};

                        using (SolidBrush myBrush = new SolidBrush(ControlPaint.LightLight(ControlPaint.LightLight(XProgressBackColor))))
                        using (SolidBrush myBrushBar = new SolidBrush(ControlPaint.LightLight(XProgressBackColor)))
                        {
                            // Starts at full width and keeps it if the scaling below throws. With
                            // Percentage 45 and width 377 the bar becomes (int)(0.45*377) = 169
                            // pixels.
                            int w = Width;
                            try
                            {
                                w = (int)((this.Percentage / 100) * this.Width);
                            }
                            catch
                            {
                                // do nothing
                            }
                            e.Graphics.FillRectangle(myBrush, 0, locY, this.Width, locHeight);
                            e.Graphics.FillRectangle(myBrushBar, 0, locY, w, locHeight);

                            // The gradient is painted over the solid bar with the three colors
                            // placed at 0, 40% and 100% of the bar height, giving a raised look.
                            e.Graphics.FillRectangleVerticalGradient(new Rectangle(0, locY, w, locHeight), colorMs, blendBar);

                            TextRenderer.DrawText(e.Graphics, ProgressText, this.Font, new Rectangle(0, locY, Width, locHeight), this.XProgressForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordEllipsis);

                            Rectangle RectFrame = new Rectangle(this.ClientRectangle.X, locY, this.ClientRectangle.Width - 1, locHeight - 1);    //Velicina Frame-a

                            e.Graphics.DrawRectangle(EpAplUtilities.ASP_COLORTABLE.Border.EpH_PenFromColor(), RectFrame);

                            e.Graphics.FillRectangle(BackColorMessageBox.EpH_BrushFromColor(), rect);
                            // Growing the text rectangle by 15 pixels above and below lets wrapped
                            // text use more height than the filled box, while staying centered on
                            // it.
                            rect.Inflate(0, 15);
                            TextRenderer.DrawText(e.Graphics, this.MessageText, this.TextFont, rect, this.XTextForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.TextBoxControl | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);

                            TextRenderer.DrawText(e.Graphics, "Hubie (c) 2010", new Font("Microsoft Sans Serif", 8.25F), rect3, this.XTextForeColor, TextFormatFlags.Right | TextFormatFlags.VerticalCenter | TextFormatFlags.WordEllipsis);

                            e.Graphics.DrawBorder(rect2);
                            e.Graphics.DrawLockedFrame(ClientRectangle, true);
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                    finally
                    {
                    }
                    break;
                case EpH_MessageBoxTip.ProgressSpinner:
                case EpH_MessageBoxTip.ProgressSpinnerLocalCount:
                    try
                    {
                        Color BackColorMessageBox = Color.FromArgb(241, 242, 243);
                        Color ForeColorMessageBoxText = Color.FromArgb(59, 59, 59);

                        int locY = this.Height - 19;
                        int locHeight = 17;
                        // Unlike the plain progress layout this box has no left inset and is 7
                        // pixels narrower than the control; the left 94 pixels are later reserved
                        // for the spinner.
                        Rectangle rect = new Rectangle(ClientRectangle.X, ClientRectangle.Y + 6, ClientRectangle.Width - 7, locY - 10);
                        Rectangle rect2 = new Rectangle(ClientRectangle.X + 4, ClientRectangle.Y + 4, ClientRectangle.Width - 8, locY - 5);

                        // Width of the dark left panel; the spinner is placed at (15,55) with size
                        // 70x70, so it fits inside this panel.
                        const int widthOfLeftPart = 94;


                        // The message area is moved to start right after the panel: at width 377,
                        // rect goes from width 370 to x=94 and width 276.
                        Rectangle WpartRect = new Rectangle(rect.X, rect.Top, widthOfLeftPart, rect.Height);

                        e.Graphics.FillRectangle(Color.FromArgb(128, 137, 145).EpH_BrushFromColor(), this.ClientRectangle);

                        Color[] colorMs = new Color[1];
                        float[] blendBar = new float[3] { 0.0F, 0.4F, 1.0F };
                        colorMs = new Color[] { XProgressBackColor.EpH_ChangeLightness(0.2F),
                                    ControlPaint.LightLight(Color.FromArgb(50, XProgressBackColor)).EpH_ChangeLightness(0.0F),
                                    XProgressBackColor.EpH_ChangeLightness(0.4F)};
                        using (SolidBrush myBrush = new SolidBrush(ControlPaint.LightLight(ControlPaint.LightLight(XProgressBackColor))))
                        using (SolidBrush myBrushBar = new SolidBrush(ControlPaint.LightLight(XProgressBackColor)))
                        {
                            int w = Width;
                            try
                            {
                                w = (int)((this.Percentage / 100) * this.Width);
                            }
                            catch
                            {
                                // do nothing
                            }
                            e.Graphics.FillRectangle(myBrush, 0, locY, this.Width, locHeight);
                            e.Graphics.FillRectangle(myBrushBar, 0, locY, w, locHeight);

                            e.Graphics.FillRectangleVerticalGradient(new Rectangle(0, locY, w, locHeight), colorMs, blendBar);

                            TextRenderer.DrawText(e.Graphics, ProgressText, this.Font, new Rectangle(0, locY, Width, locHeight), this.XProgressForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordEllipsis);

                            Rectangle RectFrame = new Rectangle(this.ClientRectangle.X, locY, this.ClientRectangle.Width - 1, locHeight - 1);    //Velicina Frame-a

                            e.Graphics.DrawRectangle(EpAplUtilities.ASP_COLORTABLE.Border.EpH_PenFromColor(), RectFrame);

                            e.Graphics.FillRectangle(Color.FromArgb(128, 137, 145).EpH_BrushFromColor(), WpartRect);
                            // Moving X alone does not shrink the rectangle, so the width is
                            // reduced by the panel width on the next line to keep the right edge
                            // in place.
                            rect.X = WpartRect.Right;
                            rect.Width = rect.Width - WpartRect.Width;
                            e.Graphics.FillRectangle(new SolidBrush(Color.FromArgb(241, 242, 243)), rect);
                            rect.Inflate(0, 15);
                            TextRenderer.DrawText(e.Graphics, this.MessageText, this.TextFont, rect, ForeColorMessageBoxText, TextFormatFlags.HorizontalCenter | TextFormatFlags.TextBoxControl | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
                            Rectangle RectF = new Rectangle(0, 0, widthOfLeftPart, 22);
                            TextRenderer.DrawText(e.Graphics, "Hubie (c) 2010", new Font("Microsoft Sans Serif", 8.25F), RectF, Color.White, TextFormatFlags.EndEllipsis | TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);

                            e.Graphics.DrawBorder(rect2);
                            e.Graphics.DrawLockedFrame(ClientRectangle, true);
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                    finally
                    {
                    }
                    break;
                case EpH_MessageBoxTip.SpinnerPercent:
                case EpH_MessageBoxTip.SpinnerPercentLocalCount:
                case EpH_MessageBoxTip.OnlySpinner:
                    try
                    {
                        Color BackColorMessageBox = Color.FromArgb(241, 242, 243);
                        Color ForeColorMessageBoxText = Color.FromArgb(59, 59, 59);

                        // Without a progress strip the box spans the full height minus 6 pixels
                        // top and bottom.
                        Rectangle rect = new Rectangle(ClientRectangle.X, ClientRectangle.Y + 6, ClientRectangle.Width - 7, ClientRectangle.Height - 12);
                        Rectangle rect2 = new Rectangle(ClientRectangle.X + 4, ClientRectangle.Y + 4, ClientRectangle.Width - 8, ClientRectangle.Height - 8);

                        const int widthOfLeftPart = 94;

                        Rectangle WpartRect = new Rectangle(rect.X, rect.Top, widthOfLeftPart, rect.Height);

                        e.Graphics.FillRectangle(Color.FromArgb(128, 137, 145).EpH_BrushFromColor(), this.ClientRectangle);

                        e.Graphics.FillRectangle(Color.FromArgb(128, 137, 145).EpH_BrushFromColor(), WpartRect);
                        rect.X = WpartRect.Right;
                        rect.Width = rect.Width - WpartRect.Width;
                        e.Graphics.FillRectangle(new SolidBrush(Color.FromArgb(241, 242, 243)), rect);
                        rect.Inflate(0, 15);
                        TextRenderer.DrawText(e.Graphics, this.MessageText, this.TextFont, rect, ForeColorMessageBoxText, TextFormatFlags.HorizontalCenter | TextFormatFlags.TextBoxControl | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
                        Rectangle RectF = new Rectangle(0, 0, widthOfLeftPart, 22);
                        TextRenderer.DrawText(e.Graphics, "Hubie (c) 2010", new Font("Microsoft Sans Serif", 8.25F), RectF, Color.White, TextFormatFlags.EndEllipsis | TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);

                        e.Graphics.DrawBorder(rect2);
                        e.Graphics.DrawLockedFrame(ClientRectangle, true);
                    }
                    catch (Exception ex)
                    {

                    }
                    finally
                    {
                    }
                    break;
                case EpH_MessageBoxTip.Normal:
                    try
                    {
                        Color BackColorMessageBox = ControlPaint.LightLight(ControlPaint.LightLight(Color.FromArgb(128, 137, 145)));

                        // The plain layout uses the whole client area inset by 9 pixels, with the
                        // small caption in the lower right corner inside rect2.
                        Rectangle rect = new Rectangle(ClientRectangle.X + 9, ClientRectangle.Y + 9, ClientRectangle.Width - 18, ClientRectangle.Height - 18);
                        Rectangle rect2 = new Rectangle(ClientRectangle.X + 4, ClientRectangle.Y + 4, ClientRectangle.Width - 8, ClientRectangle.Height - 8);
                        Rectangle rect3 = new Rectangle(rect2.X, rect2.Bottom - 20, rect2.Width - 5, 15);

                        e.Graphics.FillRectangle(BackColorMessageBox.EpH_BrushFromColor(), rect);
                        rect.Inflate(0, 15);
                        TextRenderer.DrawText(e.Graphics, this.MessageText, this.TextFont, rect, this.XTextForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.TextBoxControl | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
                        TextRenderer.DrawText(e.Graphics, "Hubie (c) 2010", new Font("Microsoft Sans Serif", 8.25F), rect3, this.XTextForeColor, TextFormatFlags.Right | TextFormatFlags.VerticalCenter | TextFormatFlags.WordEllipsis);
                        e.Graphics.DrawBorder(rect2);
                        e.Graphics.DrawLockedFrame(ClientRectangle, true);
                    }
                    catch (Exception ex)
                    {
                        // Only this layout reports a paint failure to the user; the other three
                        // branches ignore it.
                        MessageBox.Show(ex.Message);
                    }
                    finally
                    {

                    }
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Showing the control starts a run and hiding it clears state; both are skipped in the
        /// designer so the form editor never starts a worker.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);

            if (!DesignMode)
            {
                if (Visible)
                {
                    // The reset runs before PodesiKontrolu and before the worker starts, so values
                    // from a previous run never reach the new one.
                    this.BringToFront();
                    this.AnulirajProgress();
                    XIdObrada = 0;
                    this.PodesiKontrolu();
                    // The six progress types start the shared worker, and those with a spinner set
                    // it up first. RunWorkerAsync throws if the worker is still busy from a
                    // previous run, and that exception is not caught here.
                    switch (tip)
                    {
                        case EpH_MessageBoxTip.OnlyProgressLocalCount:
                            worker.RunWorkerAsync();
                            break;
                        case EpH_MessageBoxTip.ProgressSpinnerLocalCount:
                        case EpH_MessageBoxTip.SpinnerPercentLocalCount:
                            try
                            {
                                this.spinner.Location = new System.Drawing.Point(15, 55);
                                this.spinner.Size = new System.Drawing.Size(70, 70);
                                this.spinner.Visible = true;
                                this.spinner.BringToFront();
                                this.spinner.EpH_SetSpinnerProgressBar();
                                this.spinner.XActivateSpinner = true;
                            }
                            catch { }
                            worker.RunWorkerAsync();
                            break;
                        case EpH_MessageBoxTip.OnlyProgress:
                            worker.RunWorkerAsync();
                            break;
                        case EpH_MessageBoxTip.ProgressSpinner:
                        case EpH_MessageBoxTip.SpinnerPercent:
                            try
                            {
                                this.spinner.Location = new System.Drawing.Point(15, 55);
                                this.spinner.Size = new System.Drawing.Size(70, 70);
                                this.spinner.Visible = true;
                                this.spinner.BringToFront();
                                this.spinner.EpH_SetSpinnerProgressBar();
                                this.spinner.XActivateSpinner = true;
                            }
                            catch { }
                            worker.RunWorkerAsync();
                            break;
                        // OnlySpinner only animates the spinner without a percentage and does not
                        // start the shared worker; the caller, such as EpH_MolimSacekajte, runs
                        // its own work.
                        case EpH_MessageBoxTip.OnlySpinner:
                            try
                            {
                                this.spinner.Location = new System.Drawing.Point(15, 55);
                                this.spinner.Size = new System.Drawing.Size(70, 70);
                                this.spinner.Visible = true;
                                this.spinner.BringToFront();
                                this.spinner.EpH_SetSpinnerProgressBar(false);
                                this.spinner.XActivateSpinner = true;
                                // Pumps pending messages so the panel and spinner are painted
                                // before the caller starts waiting.
                                Application.DoEvents();
                            }
                            catch { }
                            break;
                        case EpH_MessageBoxTip.Normal:
                            Application.DoEvents();
                            break;
                    }
                }
                else
                {
                    // Hiding also clears the dataset and output-parameter fields, so a completion
                    // handler must take what it needs from its event args before the control is
                    // hidden.
                    this.AnulirajProgress();
                    XIdObrada = 0;
                    SendToBack();
                }
            }
        }

        #region WORKER

        /// <summary>
        /// Written on the worker thread in worker_DoWork and read on the UI thread in
        /// worker_ProgressChanged to compute the percentage.
        /// </summary>
        private long LocalCount = 0;
        private long LocalCurrent = 0;
        /// <summary>
        /// Computed on the first progress report of a run, while it is still 0, and cleared by
        /// AnulirajProgress.
        /// </summary>
        private float angleCount = 0.0f;
        
        /// <summary>
        /// Runs on a thread-pool thread, so the event handlers it raises must not touch UI controls
        /// directly. Local types loop over items through events on the owner; the other progress
        /// types run a stored procedure through the SQL helper.
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            if (this.DesignMode) return;
            switch (this.XTip)
            {
                case EpH_MessageBoxTip.ProgressSpinnerLocalCount:
                case EpH_MessageBoxTip.OnlyProgressLocalCount:
                case EpH_MessageBoxTip.SpinnerPercentLocalCount:
                    // The handler sets the item count and run ID in the args, or sets Cancel to
                    // skip the run entirely.
                    EpH_LocalWorkInitializeEventArgs lwiEA = new EpH_LocalWorkInitializeEventArgs(false, 0, 0);
                    OnEpH_LocalWorkInitializeEvent(lwiEA);
                    // Only CancelAsync is called here and e.Cancel stays false, so
                    // worker_RunWorkerCompleted treats this run as completed, not cancelled.
                    if (lwiEA.Cancel)
                    {
                        if (worker.IsBusy)
                        {
                            worker.CancelAsync();
                        }
                    }
                    else
                    {
                        // LocalCurrent starts at 0 so the first report shows 0 of XCount, e.g. "0
                        // of 8" and 0%.
                        XIdObrada = lwiEA.XID_Obrada;
                        LocalCount = lwiEA.XCount;
                        LocalCurrent = 0;
                        // Reports at once, before the first item, so the bar shows the start state
                        // even when the first item takes long.
                        worker.ReportProgress(0);
                        Stopwatch duration = new Stopwatch();
                        duration.Start();
                        // The loop bound is the count from the init args. A handler that changes
                        // XCount in the per-item args alters the displayed total, but not the
                        // number of iterations.
                        for (int i = 0; i < lwiEA.XCount; i++)
                        {
                            try
                            {
                                // Each item gets its zero-based index, the total and the run ID;
                                // the handler may set Cancel, XCount, XCurrent and
                                // XProgressMessage.
                                EpH_LocalWorkEventArgs eDoWorkEA = new EpH_LocalWorkEventArgs(false, i, lwiEA.XCount, 0.0f, "", lwiEA.XID_Obrada);
                                OnEpLocalWorkEvent(eDoWorkEA);
                                if (eDoWorkEA.Cancel)
                                {
                                    if (worker.IsBusy)
                                    {
                                        worker.CancelAsync();
                                        break;
                                    }
                                }
                                else
                                {
                                    // CancellationPending becomes true after CancelAsync, for
                                    // example from XOwner_FormClosing. Setting e.Cancel makes
                                    // RunWorkerCompleted see the run as cancelled and skips the
                                    // final 100 report.
                                    if (worker.CancellationPending)
                                    {
                                        e.Cancel = true;
                                        break;
                                    }
                                    // XCurrent plus one counts finished items: after index 2 of 8,
                                    // LocalCurrent is 3, which ProgressChanged turns into 38%.
                                    LocalCount = eDoWorkEA.XCount;
                                    LocalCurrent = eDoWorkEA.XCurrent + 1;
                                    XProgressText = eDoWorkEA.XProgressMessage;

                                    // Progress is reported at most once per 50 ms to avoid
                                    // flooding the UI thread; the report after the loop shows the
                                    // final value.
                                    if (duration.ElapsedMilliseconds >= 50)
                                    {
                                        worker.ReportProgress(i);
                                        duration.Reset();
                                        duration.Start();
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failing item does not stop the loop; the last exception stays
                                // in e.Result, is passed on as the completion result, and its
                                // ToString becomes ProgressText.
                                e.Result = ex;
                                Debug.WriteLine("LocalWork Exception" + ex.Message);
                            }
                        }
                        // In local modes the argument value is not used for the bar; the
                        // percentage is computed from LocalCount and LocalCurrent, which equal
                        // each other after a full loop.
                        if (!e.Cancel) worker.ReportProgress(100);
                    }
                    break;
                case EpH_MessageBoxTip.OnlyProgress:
                case EpH_MessageBoxTip.ProgressSpinner:
                case EpH_MessageBoxTip.SpinnerPercent:
                    // Defaults go in the args, and the EpDoWorkEvent handler fills in procedure
                    // name, parameters, database, output list, message, run ID and the
                    // cancellation and local-progress flags; everything is copied back into fields
                    // below.
                    EpH_DoWorkEventArgs eBGWDoWorkEA = new EpH_DoWorkEventArgs(e.Argument, XIdObrada, "", null, "Hubie", null, 0, 0, "", false);
                    OnEpDoWorkEvent(eBGWDoWorkEA);
                    XProcedura = eBGWDoWorkEA.XNazivProcedure;
                    XParameters = eBGWDoWorkEA.XParametriProcedure;
                    XBaza = eBGWDoWorkEA.XImeBaze;
                    XOUT_PARAMETERS = eBGWDoWorkEA.XOUT_PARAMETER;
                    XBrojSlogovaProgresBar = eBGWDoWorkEA.XBrojSlogova;
                    XIdLeksemeMessage = eBGWDoWorkEA.XIdMessage;
                    XProgressText = eBGWDoWorkEA.XProgressMessage;
                    XLocalProgressChangeHandle = eBGWDoWorkEA.XLocalProgressChangeHandle;
                    XIdObrada = eBGWDoWorkEA.XID_Obrada;
                    this.XSupportCancellation = eBGWDoWorkEA.XSupportCancellation;
                    // With cancellation support, the overload that also fills CMD_ForCancel is
                    // used, so the running command can be cancelled from the UI thread.
                    if (this.XSupportCancellation)
                    {
                        DS_EI = EpH_SQL_For_BackGroundWorker.EpH_KreirajDataSetPodaciForBGW(worker, XProcedura, XParameters, false, false, XBaza, ref XOUT_PARAMETERS, ref DS_ERROR_MESSAGE, ref CMD_ForCancel);
                    }
                    else
                    {
                        DS_EI = EpH_SQL_For_BackGroundWorker.EpH_KreirajDataSetPodaciForBGW(worker, XProcedura, XParameters, false, false, XBaza, ref XOUT_PARAMETERS, ref DS_ERROR_MESSAGE);
                    }
                    break;
            }
        }

        /// <summary>
        /// Runs on the UI thread for each ReportProgress call. It computes a percentage, lets
        /// EpProgressChangedEvent adjust it and the message, then stores both in the repainting
        /// properties and the spinner.
        /// </summary>
        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (this.DesignMode) return;
            long ukupno = 0;
            long trenutno = 0;
            double procenat = 0.0;
            switch (XTip)
            {
                case EpH_MessageBoxTip.ProgressSpinnerLocalCount:
                case EpH_MessageBoxTip.OnlyProgressLocalCount:
                case EpH_MessageBoxTip.SpinnerPercentLocalCount:
                    // Counts come from the fields set in worker_DoWork, not from the reported
                    // ProgressPercentage.
                    ukupno = LocalCount;
                    trenutno = LocalCurrent;
                    // Equal counts give 100 only when something was done; 0 of 0 stays 0%.
                    // Otherwise the ratio is rounded to a whole percent with Math.Round's default
                    // to-even rule: 1 of 8 is 12.5, which becomes 12.
                    if (ukupno == trenutno)
                    {
                        if (trenutno > 0) procenat = 100.0;
                    }
                    else
                    {
                        try
                        {
                            double dP = ((double)trenutno / (double)ukupno) * 100.0;
                            procenat = Math.Round(dP, 0);
                            
                        }
                        catch { }
                    }
                    EpH_ProgressChangedEventArgs pceBGWA = new EpH_ProgressChangedEventArgs(e.ProgressPercentage, e.UserState, (float)procenat, XProgressText, XIdObrada, trenutno, ukupno);
                    OnEpProgressChangedEvent(pceBGWA);
                    // Computed once per run from the handler's count as 360 / XCount * 2; if that
                    // throws, for example for a zero count, 1 is used.
                    if (angleCount == 0.0f)
                    {
                        try
                        {
                            angleCount = 360 / pceBGWA.XCount * 2;
                        }
                        catch
                        {
                            angleCount = 1.0f;
                        }
                    }

                    // The handler's values win: whatever it leaves in XPercentage and
                    // XProgressMessage is what gets drawn.
                    Percentage = pceBGWA.XPercentage;
                    ProgressText = pceBGWA.XProgressMessage;
                    break;
                case EpH_MessageBoxTip.OnlyProgress:
                case EpH_MessageBoxTip.ProgressSpinner:
                case EpH_MessageBoxTip.SpinnerPercent:
                    // When the DoWork handler asked for local handling, the args start at 0% and
                    // the EpProgressChangedEvent handler must set XPercentage itself.
                    if (XLocalProgressChangeHandle)
                    {
                        EpH_ProgressChangedEventArgs pceKontrolaLocalA = new EpH_ProgressChangedEventArgs(e.ProgressPercentage, e.UserState, 0.0f, XProgressText, XIdObrada);
                        OnEpProgressChangedEvent(pceKontrolaLocalA);
                        if (angleCount == 0.0f)
                        {
                            try
                            {
                                angleCount = 360 / pceKontrolaLocalA.XCount * 2;
                            }
                            catch
                            {
                                angleCount = 1.0f;
                            }
                        }

                        Percentage = pceKontrolaLocalA.XPercentage;
                        ProgressText = pceKontrolaLocalA.XProgressMessage;
                    }
                    else
                    {
                        // A null UserState becomes an empty string here. The split then has a
                        // single part, delovi[1] throws, and both counts stay 0, giving 0%.
                        string poruka = System.Convert.ToString(e.UserState);
                        try
                        {
                            // Splits "current~^total" using the configured delimiter: "3~^12"
                            // gives trenutno 3 and ukupno 12, which means 25%.
                            string[] delovi = poruka.Split(new[] { xDefaultProgressMessageDelimiter }, StringSplitOptions.None);
                            ukupno = delovi[1].AspToInt64();
                            trenutno = delovi[0].AspToInt64();
                            if (ukupno == trenutno)
                            {
                                if (trenutno > 0) procenat = 100.0;
                            }
                            else
                            {
                                try
                                {
                                    double dP = ((double)trenutno / (double)ukupno) * 100.0;
                                    procenat = Math.Round(dP, 0);
                                }
                                catch { }
                            }
                        }
                        catch { }
                        EpH_ProgressChangedEventArgs pceKontrolaA = new EpH_ProgressChangedEventArgs(e.ProgressPercentage, e.UserState, (float)procenat, XProgressText, XIdObrada, trenutno, ukupno);
                        OnEpProgressChangedEvent(pceKontrolaA);
                        if (angleCount == 0.0f)
                        {
                            try
                            {
                                angleCount = 360 / pceKontrolaA.XCount * 2;
                            }
                            catch
                            {
                                angleCount = 1.0f;
                            }
                        }

                        Percentage = pceKontrolaA.XPercentage;
                        ProgressText = pceKontrolaA.XProgressMessage;
                    }
                    break;
            }
            // The spinner receives the whole percentage, so any fraction is dropped by the cast.
            spinner.EpH_SetProgress((long)Percentage);
        }

        /// <summary>
        /// Runs on the UI thread after worker_DoWork returns. It first carries out a postponed
        /// close of the owner form, then raises EpRunWorkerCompletedEvent with the dataset, error
        /// text and run ID.
        /// </summary>
        void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (this.DesignMode) return;
            try
            {
                // IsBusy is already false when this handler runs, so the FormClosing handler lets
                // this Close go through instead of postponing it again.
                if (closePending)
                {
                    XOwner.Close();
                    closePending = false;
                }
            }
            catch
            {
            }
            // On an error or a cancellation the handler gets an empty result. DS_ERROR_MESSAGE is
            // set to "Canceled" only after the event, so handlers still see the message from the
            // run.
            if (e.Error != null)
            {
                object sRes = "";
                EpH_RunWorkerCompletedEventArgs erwcEA = new EpH_RunWorkerCompletedEventArgs(sRes, e.Error, e.Cancelled, DS_EI, DS_ERROR_MESSAGE, XIdObrada);
                OnEpRunWorkerCompletedEvent(erwcEA);

                DS_ERROR_MESSAGE = "Canceled";
            }
            else if (e.Cancelled)
            {
                object sRes = "";
                EpH_RunWorkerCompletedEventArgs erwcEA = new EpH_RunWorkerCompletedEventArgs(sRes, e.Error, e.Cancelled, DS_EI, DS_ERROR_MESSAGE, XIdObrada);
                OnEpRunWorkerCompletedEvent(erwcEA);
                DS_ERROR_MESSAGE = "Canceled";
                Debug.WriteLine("Operation was cancelled - RunWorkerCompleted" + sRes.ToString());
            }
            else
            {
                // On success, e.Result is shown as the progress text; in local modes this may be
                // an exception stored by a failing item.
                EpH_RunWorkerCompletedEventArgs erwcEA = new EpH_RunWorkerCompletedEventArgs(e.Result, e.Error, e.Cancelled, DS_EI, DS_ERROR_MESSAGE, XIdObrada);
                OnEpRunWorkerCompletedEvent(erwcEA);
                if (e.Result != null) ProgressText = e.Result.ToString();
            }
        }

        /// <summary>
        /// Closing the owner during a run is refused once. The worker is asked to stop, and
        /// worker_RunWorkerCompleted closes the form when the worker actually finishes.
        /// </summary>
        private void XOwner_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (this.DesignMode) return;
            // When the worker is idle the close proceeds normally and nothing is recorded.
            if (worker.IsBusy)
            {
                closePending = true;
                worker.CancelAsync();
                e.Cancel = true;
            }
        }
        #endregion

        /// <summary>
        /// The short overloads fill in defaults and call the seven-argument version: no message,
        /// empty tables dropped, the default database name and no cancellation unless given.
        /// Without an outParList, the output parameters go into the XOUT_PARAMETERS field.
        /// </summary>
        public EpH_SQLReturnValue EpH_MolimSacekajte(string StoredProcedure, object[,] parameters)
        {
            EpH_SQLReturnValue returnValue = new EpH_SQLReturnValue();
            try
            {
                return returnValue = EpH_MolimSacekajte(StoredProcedure, parameters, false, true, "Hubie", ref XOUT_PARAMETERS, false);
            }
            catch { }
            return returnValue;
        }
        public EpH_SQLReturnValue EpH_MolimSacekajte(string StoredProcedure, object[,] parameters, string imeBaze)
        {
            EpH_SQLReturnValue returnValue = new EpH_SQLReturnValue();
            try
            {
                return returnValue = EpH_MolimSacekajte(StoredProcedure, parameters, false, true, imeBaze, ref XOUT_PARAMETERS, false);
            }
            catch { }
            return returnValue;
        }
        public EpH_SQLReturnValue EpH_MolimSacekajte(string StoredProcedure, object[,] parameters, ref List<EpH_OutputParameter> outParList)
        {
            EpH_SQLReturnValue returnValue = new EpH_SQLReturnValue();
            try
            {
                return returnValue = EpH_MolimSacekajte(StoredProcedure, parameters, false, true, "Hubie", ref outParList, false);
            }
            catch { }
            return returnValue;
        }
        public EpH_SQLReturnValue EpH_MolimSacekajte(string StoredProcedure, object[,] parameters, string imeBaze, ref List<EpH_OutputParameter> outParList)
        {
            EpH_SQLReturnValue returnValue = new EpH_SQLReturnValue();
            try
            {
                return returnValue = EpH_MolimSacekajte(StoredProcedure, parameters, false, true, imeBaze, ref outParList, false);
            }
            catch { }
            return returnValue;
        }


        public EpH_SQLReturnValue EpH_MolimSacekajte(string StoredProcedure, object[,] parameters, bool supportCancellation)
        {
            EpH_SQLReturnValue returnValue = new EpH_SQLReturnValue();
            try
            {
                return returnValue = EpH_MolimSacekajte(StoredProcedure, parameters, false, true, "Hubie", ref XOUT_PARAMETERS, supportCancellation);
            }
            catch { }
            return returnValue;
        }

        public EpH_SQLReturnValue EpH_MolimSacekajte(string StoredProcedure, object[,] parameters, string imeBaze, bool supportCancellation)
        {
            EpH_SQLReturnValue returnValue = new EpH_SQLReturnValue();
            try
            {
                return returnValue = EpH_MolimSacekajte(StoredProcedure, parameters, false, true, imeBaze, ref XOUT_PARAMETERS, supportCancellation);
            }
            catch { }
            return returnValue;
        }

        public EpH_SQLReturnValue EpH_MolimSacekajte(string StoredProcedure, object[,] parameters, ref List<EpH_OutputParameter> outParList, bool supportCancellation)
        {
            EpH_SQLReturnValue returnValue = new EpH_SQLReturnValue();
            try
            {
                return returnValue = EpH_MolimSacekajte(StoredProcedure, parameters, false, true, "Hubie", ref outParList, supportCancellation);
            }
            catch { }
            return returnValue;
        }
        public EpH_SQLReturnValue EpH_MolimSacekajte(string StoredProcedure, object[,] parameters, string imeBaze, ref List<EpH_OutputParameter> outParList, bool supportCancellation)
        {
            EpH_SQLReturnValue returnValue = new EpH_SQLReturnValue();
            try
            {
                return returnValue = EpH_MolimSacekajte(StoredProcedure, parameters, false, true, imeBaze, ref outParList, supportCancellation);
            }
            catch { }
            return returnValue;
        }

        /// <summary>
        /// Prikazuje spinner dok se procedura izvrsava u pozadini i vraca rezultat procedure
        /// </summary>
        /// <param name="StoredProcedure">Procedura koja se izvrsava</param>
        /// <param name="parameters">Parametri procedure</param>
        /// <param name="xDaliPrikazujemPoruku">Da li se prikazuje MessageBox nakon poziva procedure, da se nebi izazivalo zbunjivanje kod korisnika jer ovde vracamo dataset koji treba 
        /// samo uzeti i koristiti </param>
        /// <param name="xPraznimDataSet">Da li se u DataSet-u zadrzavaju prazne tabele, ako se radi o upitu koja ima par selecta koji se koriste u nastavku procedure 
        /// a vrsi se spajanje DataSet-ova sa UpitTableConcat , ne treba prazniti jer ce se izgubiti</param>
        /// <param name="imeBaze">Baza iz koje se povlaci procedura</param>
        /// <param name="outParList">Lista output parametara kod store procedure</param>
        /// <param name="supportCancellation">Da li se prikazuje dugme za prekid izvrsavanja procedure</param>
        /// <returns></returns>
        public EpH_SQLReturnValue EpH_MolimSacekajte(string StoredProcedure, object[,] parameters, bool xDaliPrikazujemPoruku, bool xPraznimDataSet, string imeBaze, ref List<EpH_OutputParameter> outParList, bool supportCancellation)
        {
            // XTip is switched to OnlySpinner before Visible is set, so OnVisibleChanged shows
            // only the spinner and does not start the shared worker; the old type is restored in
            // finally.
            EpH_MessageBoxTip tipKontrole = XTip;
            this.XTip = EpH_MessageBoxTip.OnlySpinner;
            // Showing the control runs AnulirajProgress, which clears the procedure fields and
            // cancellation flag. That is why they are assigned only after this line.
            this.Visible = true;
            EpH_SQLReturnValue returnValue = new EpH_SQLReturnValue();

            try
            {
                XProcedura = StoredProcedure;
                XParameters = parameters;
                XBaza = imeBaze;
                XOUT_PARAMETERS = outParList;
                this.XSupportCancellation = supportCancellation;
                // The cancel button appears and reacts only when the caller asked for cancellation
                // support.
                butCancel.Visible = butCancel.Enabled = supportCancellation;
                // Places the 23-pixel button in the top right corner: at width 377 it starts at
                // x=346 and ends at 369.
                butCancel.Location = new Point(Width - 31, 8);

                int loop = 0;
                // A private worker is used so this call does not depend on the shared worker or
                // its handlers; it is disposed when the using block ends.
                using (BackgroundWorker localw = new BackgroundWorker())
                {
                    // Runs the procedure on a pool thread and writes the dataset, output list,
                    // error text and command into the shared fields through ref arguments.
                    localw.DoWork += (senderX, eX) =>
                    {
                        DS_EI = EpH_SQL_For_BackGroundWorker.EpH_VratiDataSetPodaci(XProcedura, XParameters, false, false, XBaza, ref XOUT_PARAMETERS, ref DS_ERROR_MESSAGE, ref CMD_ForCancel);

                    };

                    // Copies the shared fields into the result on the UI thread once the procedure
                    // has finished.
                    localw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
                        delegate(object senderX, RunWorkerCompletedEventArgs eX)
                        {
                            try
                            {
                                returnValue.DATA_SET = DS_EI;
                                returnValue.OUT_PARAMETERS = XOUT_PARAMETERS;
                                returnValue.ERROR_MESSAGE = DS_ERROR_MESSAGE;
                            }
                            catch
                            {
                            }
                        }
                   );

                    localw.RunWorkerAsync();
                    // Waits without blocking the message loop, so the spinner keeps animating and
                    // the cancel button stays clickable. When called on the UI thread, IsBusy
                    // turns false in the same posted callback that raises RunWorkerCompleted, so
                    // returnValue is filled by the time the loop exits.
                    while (localw.IsBusy)
                    {
                        Application.DoEvents();
                        loop++;
                    }
                }

            }
            catch (Exception)
            {
            }
            finally
            {
                // Restoring XTip resizes the control through PodesiKontrolu; setting Visible to
                // false then clears the per-run state through OnVisibleChanged.
                XTip = tipKontrole;
                this.butCancel.Visible = this.butCancel.Enabled = false;
                // Hiding clears DS_EI and XOUT_PARAMETERS, but returnValue already holds
                // references to the dataset and output list.
                Visible = false;
            }
            return returnValue;
        }
        /// <summary>
        /// Izvrsava proceduru u pozadini bez prikazivanja kontrole i vraca rezultat procedure
        /// </summary>
        /// <param name="StoredProcedure">Procedura koja se izvrsava</param>
        /// <param name="parameters">Parametri procedure</param>
        /// <param name="imeBaze">Baza iz koje se povlaci procedura</param>
        /// <returns></returns>
        public EpH_SQLReturnValue EpH_MolimSacekajteSilent(string StoredProcedure, object[,] parameters, string imeBaze)
        {
            // The control is never shown here, so OnVisibleChanged does not run its reset; the
            // reset is called directly instead.
            AnulirajProgress();
            XIdObrada = 0;

            EpH_SQLReturnValue returnValue = new EpH_SQLReturnValue();
            EpH_MessageBoxTip tipKontrole = XTip;
            // The type change resizes the control through PodesiKontrolu even though it stays
            // hidden, and finally switches back to the original type.
            this.XTip = EpH_MessageBoxTip.OnlySpinner;
            try
            {

                XProcedura = StoredProcedure;
                XParameters = parameters;
                XBaza = imeBaze;
                // Each silent call starts from a new empty output list, so output parameters from
                // earlier calls are not mixed in.
                XOUT_PARAMETERS = new List<EpH_OutputParameter>();
                this.XSupportCancellation = false;
                butCancel.Visible = butCancel.Enabled = false;
                butCancel.Location = new Point(Width - 31, 8);

                int loop = 0;
                using (BackgroundWorker localw = new BackgroundWorker())
                {
                    localw.DoWork += (senderX, eX) =>
                    {
                        DS_EI = EpH_SQL_For_BackGroundWorker.EpH_VratiDataSetPodaci(XProcedura, XParameters, false, false, XBaza, ref XOUT_PARAMETERS, ref DS_ERROR_MESSAGE, ref CMD_ForCancel);

                    };

                    localw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
                        delegate(object senderX, RunWorkerCompletedEventArgs eX)
                        {
                            try
                            {
                                returnValue.DATA_SET = DS_EI;
                                returnValue.OUT_PARAMETERS = XOUT_PARAMETERS;
                                returnValue.ERROR_MESSAGE = DS_ERROR_MESSAGE;
                            }
                            catch
                            {
                            }
                        }
                   );

                    localw.RunWorkerAsync();

                    // The same message-pumping wait as in EpH_MolimSacekajte, but with no spinner
                    // or message shown to the user.
                    while (localw.IsBusy)
                    {
                        Application.DoEvents();
                        loop++;
                    }
                }

            }
            catch (Exception)
            {
            }
            finally
            {
                // Visible is not changed, because this method never showed the control.
                XTip = tipKontrole;
                this.butCancel.Visible = this.butCancel.Enabled = false;
            }
            return returnValue;
        }

        /// <summary>
        /// Hover and enter both switch the button to the highlighted colors; leave and click switch
        /// back to the resting colors.
        /// </summary>
        private void butCancel_MouseHover(object sender, EventArgs e)
        {
            butCancel.BackColor = Color.Crimson;
            butCancel.ForeColor = Color.White;
            butCancel.Invalidate();
        }

        private void butCancel_MouseEnter(object sender, EventArgs e)
        {
            butCancel.BackColor = Color.Crimson;
            butCancel.ForeColor = Color.White;
            butCancel.Invalidate();
        }
        private void butCancel_MouseLeave(object sender, EventArgs e)
        {
            butCancel.BackColor = Color.FromArgb(241, 242, 243);
            butCancel.ForeColor = Color.FromArgb(128, 137, 145);
            butCancel.Invalidate();
        }

        /// <summary>
        /// The button is painted by hand: background in the current BackColor, a bold centered X
        /// and a border, so the hover colors set above are what appear.
        /// </summary>
        private void butCancel_Paint(object sender, PaintEventArgs e)
        {
            Rectangle rect = new Rectangle(butCancel.ClientRectangle.X, butCancel.ClientRectangle.Y, butCancel.ClientRectangle.Width, butCancel.ClientRectangle.Height);
            e.Graphics.FillRectangle(butCancel.BackColor.EpH_BrushFromColor(), butCancel.ClientRectangle);
            TextRenderer.DrawText(e.Graphics, " X ", new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold), butCancel.ClientRectangle, butCancel.ForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordEllipsis);
            e.Graphics.DrawBorder(rect);
            return;
        }

        /// <summary>
        /// The colors are reset first, because the confirmation dialog takes the focus and the
        /// mouse-leave handler may not run.
        /// </summary>
        private void butCancel_Click(object sender, EventArgs e)
        {
            butCancel.BackColor = Color.FromArgb(241, 242, 243);
            butCancel.ForeColor = Color.FromArgb(128, 137, 145);
            try
            {
                // Clicks do nothing unless the current run was started with cancellation support.
                if (this.XSupportCancellation)
                {
                    // After the user confirms the yes/no question, the command captured in
                    // CMD_ForCancel is cancelled; SqlCommand.Cancel may be called from a thread
                    // other than the one executing the command.
                    if (PorukaDlg.PrikaziDialogPitanjeDaNe(Class1.EpH_GetTekstPoruke(3865)) == DialogResult.Yes)
                    {
                        // The command is known only after the helper has set it; a click before
                        // that point has no effect.
                        if (this.CMD_ForCancel != null)
                        {
                            CMD_ForCancel.Cancel();
                        }
                    }
                }
            }
            catch {}
        }
    }
}
