using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Data;
using System.Diagnostics;
using Albeno;
using Albeno.Systems;
using Albeno.Factory;
using Albeno.PoslovneKlase;
using Albeno.Init;
using Albeno.Kontroleri;
using Albeno.Windows.Controls.HubieDialogs;
using Albeno.Systems.Configurations;

namespace BibliotekaKlasa
{
    /// <summary>
    /// Notifikator komponenta za otvaranje kalendara
    /// </summary>
    [ToolboxItem(true)]
    public partial class EpH_KalendarNotifikator : Component, ISupportInitialize
    {
        #region private members
        private bool _calendarIsShowing = false;

        /// <summary>
        /// Da li je forma za kalendar vec otvarana danas
        /// Resetuje se svakog dana
        /// </summary>
        private bool _calendarShownForToday = false;

        /// <summary>
        /// Datum poslednjeg otvaranja kalendara
        /// </summary>
        private DateTime _calendarShownDate = DateTime.MinValue;

        /// <summary>
        /// Glavna forma
        /// </summary>
        private Form _mainForm = null;

        /// <summary>
        /// Da li je Notifikator komponenta aktivna
        /// </summary>
        private bool _enabled = true;

        /// <summary>
        /// Da li je Dispose vec pozvan
        /// </summary>
        private bool _disposed = false;

        /// <summary>
        /// Timer za povremenu proveru notifikacija
        /// </summary>
        private System.Windows.Forms.Timer _notifTimer = null;

        /// <summary>
        /// Interval provere u ms
        /// </summary>
        private int _notifInterval = 30000;

        /// <summary>
        /// Broj trenutno otvorenih toast forma
        /// </summary>
        private int _openToastCount = 0;
        #endregion

        #region Properties
        /// <summary>
        /// da li je komponenta aktivna (da se pokrene BW i da proveri datum)
        /// </summary>
        [System.ComponentModel.Description("Da li je komponenta aktivna"), System.ComponentModel.DefaultValue(true)]
        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        /// <summary>
        /// glavna forma (vlasnik)
        /// </summary>
        [System.ComponentModel.Description("Glavna forma vlasnik komponente")]
        public System.Windows.Forms.Form MainForm
        {
            get { return _mainForm; }
            set { _mainForm = value; }
        }

        [System.ComponentModel.DefaultValue(60000), System.ComponentModel.Description("Interval provere notifikacija u milisekundama (default 30s)")]
        private int NotificationInterval
        {
            get { return _notifInterval; }
            set
            {
                _notifInterval = value;
                // A change is applied to a running timer immediately.
                if (_notifTimer != null) _notifTimer.Interval = value;
            }
        }

        #endregion

        #region Constructor
        public EpH_KalendarNotifikator()
        {
            InitializeComponent();

            Disposed += new EventHandler(KalendarNotifikator_Disposed);
        }

        public EpH_KalendarNotifikator(IContainer container)
        {
            // Adding to the container lets the container's disposal dispose this component and
            // raise Disposed.
            container.Add(this);

            InitializeComponent();

            Disposed += new EventHandler(KalendarNotifikator_Disposed);
        }
        #endregion

        #region BeginInit/EndInit

        public void BeginInit()
        {
        }

        public void EndInit()
        {
            // ne pokretati u DesignMode (Visual Studio)
            if (DesignMode) return;

            // provjera aktivnosti
            if (!_enabled) return;

            // mainform mora biti proslijedjen
            if (_mainForm == null) return;

            // interval mora biti podesen da bi se notifikacije pokretale
            if (GetNotifInterval() <= 0) return;

            // korisnik mora imati pravo na notifikacije
            if (!KorisnikImaPravoNaNotifikacije()) return;

            // zakaci se na MainForm eventove
            ZakactiSeNaMainFormu();

            // pokreni timer
            InitNotifTimer();
        }
        #endregion

        #region GetNotifInterval / KorisnikImaPravoNaNotifikacije

        private int GetNotifInterval()
        {
            // Resetting to 0 first means any config failure leaves 0, and EndInit then keeps the
            // component inactive. This also replaces the field's 30000 default.
            _notifInterval = 0;
            try
            {
                int intervalMinuta = AspExt.AspToInt32(EpH_StaticneStavkeKonfiguracija.EpH_GetKonfiguracijaStaticneStavke(9370)[0].Naziv);
                if (intervalMinuta > 0)
                {
                    // The config value is in minutes, so 5 becomes 5 * 60 * 1000 = 300000 ms.
                    _notifInterval = intervalMinuta * 60 * 1000;
                }
            }
            catch
            {
                // ignorisati - _notifInterval ostaje 0 i notifikacije se ne pokrecu
            }
            return _notifInterval;
        }

        private bool KorisnikImaPravoNaNotifikacije()
        {
            try
            {
                // Any exception, for example no active user yet, counts as no permission.
                return AktivanKorisnik.ID > 0 && AktivanKorisnik.GetAktivniKorisnik.ImaPravo(509);
            }
            catch
            {
                // bez logovanja - tiha greska 
                return false;
            }
        }
        #endregion

        #region MainForm event handlers

        private void ZakactiSeNaMainFormu()
        {
            _mainForm.Shown += new EventHandler(MainForm_Shown);
            _mainForm.Activated += new EventHandler(MainForm_Activated);
            _mainForm.Disposed += new EventHandler(MainForm_Disposed);
        }

        private void OdkaciSeOdMainForme()
        {
            if (_mainForm == null) return;
            // Removing with a new delegate works because delegates compare equal by target and
            // method.
            _mainForm.Shown -= new EventHandler(MainForm_Shown);
            _mainForm.Activated -= new EventHandler(MainForm_Activated);
            _mainForm.Disposed -= new EventHandler(MainForm_Disposed);
        }

        private void MainForm_Shown(object sender, EventArgs e)
        {
            PokrenuBgWorkerAkoNijeBusy(_bgWorker);
        }

        private void MainForm_Activated(object sender, EventArgs e)
        {
            OnMainFormActivated();
        }

        /// <summary>
        /// The main form is going away, so the component detaches and stops polling. Any query
        /// still running ends in PrikaziToast's own IsDisposed check.
        /// </summary>
        private void MainForm_Disposed(object sender, EventArgs e)
        {
            OdkaciSeOdMainForme();
            StopNotifTimer();
        }

        private void KalendarNotifikator_Disposed(object sender, EventArgs e)
        {
            // This guard makes the cleanup run once even if Disposed is raised again.
            if (_disposed) return;
            _disposed = true;

            // prekini vezu komponente sa MainFormom
            OdkaciSeOdMainForme(); 

            // zaustavi timer
            StopNotifTimer();
        }

        /// <summary>
        /// Kada se glavna forma ponovo aktivira (alt-tab, klik), proveri da li je danas vec pokazana
        /// </summary>
        private void OnMainFormActivated()
        {
            if (!_enabled) return;
            if (_disposed) return;

            // ako je bilo koja forma modalna, preskoci
            if (IsModalFormActive()) return;

            // ako background worker radi, preskoci
            if (_bgWorker.IsBusy) return;

            // ako je proslog dana pokazan kalendar, resetuj flag i proveri ponovo
            if (_calendarShownForToday && _calendarShownDate.Date < DateTime.Today)
                _calendarShownForToday = false;

            // ako je danas vec pokazan, preskoci
            if (_calendarShownForToday) return;

            // proveri da li ima notifikacija
            PokrenuBgWorkerAkoNijeBusy(_bgWorker);
        }

        /// <summary>
        /// Otvara formu za rad sa kalendarom konkretnih zadataka
        /// </summary>
        public void ShowCalendar()
        {
            // provera da se forma ne otvori dva puta
            if (_calendarIsShowing) return;

            // ne otvarati ako je Dispose pozvan
            if (_disposed) return;

            if (_mainForm == null || _mainForm.IsDisposed)
            {
                // nema smisla ostalo znaciti kao da je otvarana danas
                _calendarShownForToday = false;
                return;
            }

            // MainForm mora imati handle
            if (!_mainForm.IsHandleCreated)
            {
                _calendarShownForToday = false;
                return;
            }

            // The flags are set before the dialog opens. ShowDialog pumps messages and Activated
            // can fire meanwhile, and _calendarIsShowing blocks a second calendar until the
            // finally resets it.
            _calendarShownForToday = true;
            _calendarShownDate = DateTime.Today;
            _calendarIsShowing = true;

            // ne pokrecati u DesignMode (Visual Studio)
            if (DesignMode) return;

            string nazivForme = "EpH_KalendarKonkretnihZadataka";
            string prostorImenaForme = string.Empty;
            string tipForme = string.Empty;
            object[] parametri = null;

            try
            {
                // preuzmi masinski naziv forme
                FormaHubie forma = Administracija.NadjiFormuPoNazivu(nazivForme);
                if (forma != null)
                {
                    prostorImenaForme = forma.NamespaceForme;
                    tipForme = prostorImenaForme.Trim() + "." + nazivForme.Trim();

                    object[] parameteriFreeForm = new object[] { true };
                    var kreiranaForma = FormFactory.KreirajFormu(prostorImenaForme, tipForme, parameteriFreeForm) as Albeno.Forme.BaznaFormaApstract;
                    if (kreiranaForma != null && kreiranaForma.IspunjenPreduslovZaStartovanje)
                    {
                        kreiranaForma.ShowDialog(_mainForm);
                        kreiranaForma.BringToFront();

                        if (kreiranaForma.RETURN_VALUE != null)
                            parametri = kreiranaForma.RETURN_VALUE as object[];
                        kreiranaForma.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                PorukaDlg.PrikaziGresku(ex.Message);
            }
            finally
            {
                _calendarIsShowing = false;
            }
        }

        /// <summary>
        /// Proverava da li je neka od otvorenih forma modalna
        /// </summary>
        private bool IsModalFormActive()
        {
            foreach (Form f in Application.OpenForms)
            {
                if (f != _mainForm && f.Visible && f.Modal)
                    return true;
            }
            return false;
        }
        #endregion

        #region background worker

        private void BgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            e.Result = GetNotifikacija();
        }

        private void BgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (_disposed) return;

            if (e.Error != null) return;

            var notif = e.Result as EpH_Notifikacija;
            if (notif == null) return;

            // A result with nothing scheduled marks today as done, so later activations skip the
            // query. A result that opens the calendar leaves the flag false; ShowCalendar then
            // sets it once the form can open.
            _calendarShownForToday = !notif.PodigniFormuKalendar;

            if (notif.PodigniFormuKalendar && !_calendarIsShowing)
            {
                // The timer is started only on the else branch, so a check that opens the calendar
                // leaves polling stopped. BeginInvoke posts ShowCalendar so that its modal
                // ShowDialog runs after this handler has returned.
                _mainForm.BeginInvoke((MethodInvoker)ShowCalendar);
            }
            else
                // pocni notifikacije
                StartNotifTimerAkoNijeStartovan();
        }
        #endregion

        #region Timer i Toast

        /// <summary>
        /// Pokreni timer na UI thread-u
        /// </summary>
        private void InitNotifTimer()
        {
            // This timer ticks on the UI thread, so the Tick handler can check IsBusy and start
            // the worker without marshaling.
            _notifTimer = new System.Windows.Forms.Timer();
            _notifTimer.Interval = _notifInterval;
            _notifTimer.Tick += new EventHandler(NotifTimer_Tick);
        }

        private void StartNotifTimerAkoNijeStartovan()
        {
            if (_notifTimer != null && !_notifTimer.Enabled)
                _notifTimer.Start();
        }

        /// <summary>
        /// Prvo zaustavi timer na UI threadu, zatim otkazati BgWorker
        /// Sprecava da se NotifTimer_Tick izvrsi nakon sto je _notifTimer dispose
        /// </summary>
        private void StopNotifTimer()
        {
            // zaustavi timer na UI threadu pre nego sto se radi o BgWorker
            // tako se sprecava da se NotifTimer_Tick izvrsi nakon Dispose
            if (_notifTimer != null)
            {
                // Stop, unhook and dispose come before the null, and the null makes
                // StartNotifTimerAkoNijeStartovan a no-op, so the timer cannot restart.
                // CancelAsync only sets CancellationPending, which DoWork checks before the query,
                // so a query already running still completes.
                _notifTimer.Stop();
                _notifTimer.Tick -= new EventHandler(NotifTimer_Tick);
                _notifTimer.Dispose();
                _notifTimer = null;
            }

            // BackgroundWorker otkaz ostane na kraju
            if (_bgWorker_notify != null && _bgWorker_notify.IsBusy)
                _bgWorker_notify.CancelAsync();
        }
        #endregion

        #region Timer - BackgroundWorker

        /// <summary>
        /// Timer Tick - ne poziva DB direktno iz Tick-a, vec pokrece BackgroundWorker
        /// </summary>
        private void NotifTimer_Tick(object sender, EventArgs e)
        {
            if (_disposed) return;
            // A tick that arrives while the previous query is still running is dropped, not
            // queued, so slow queries never overlap.
            if (_bgWorker_notify.IsBusy) return;

            PokrenuBgWorkerAkoNijeBusy(_bgWorker_notify);
        }

        /// <summary>
        /// DoWork za notifikacije - checkuje notifikacije bez otvaranja kalendara
        /// </summary>
        private void NotifBgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // provera otkaza od strane UI thread-a
            if (((BackgroundWorker)sender).CancellationPending)
            {
                // Setting Cancel makes e.Cancelled true in the completed handler, which then
                // returns before reading Result.
                e.Cancel = true;
                return;
            }

            e.Result = GetNotifikacija();
        }

        /// <summary>
        /// Završna provera notifikacija - prikazuje samo toast (ne otvara kalendar)
        /// </summary>
        private void NotifBgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (_disposed) return;

            // BackgroundWorker je otkazan
            if (e.Cancelled) return;

            if (e.Error != null) return; // tiha greska

            var notif = e.Result as EpH_Notifikacija;
            if (notif == null) return;

            // The timer path only shows a toast and never opens the calendar.
            if (notif.PodigniFormuKalendar)
                PrikaziToast(notif);
        }

        /// <summary>
        /// Forma za ToastNotifikacija
        /// </summary>
        private void PrikaziToast(EpH_Notifikacija notif)
        {
            // ne otvarati novi toast ako je komponenta u Dispose fazi
            if (_disposed) return;

            // ne prikazivati toast ako MainForm nije spreman ili je disposed
            if (_mainForm == null || _mainForm.IsDisposed || !_mainForm.IsHandleCreated) return;

            string prostorImenaForme = "epKontroleNew";
            string nazivKlase = "EpH_ToastNotifikacija";
            string tipForme = prostorImenaForme.Trim() + "." + nazivKlase.Trim();

            // prosledi indeks forme da se ne preklapa sa prethodnom
            object[] parameteriFreeForm = new object[] { notif, _openToastCount };

            try
            {
                var forma = FormFactory.KreirajFormu(prostorImenaForme, tipForme, parameteriFreeForm) as System.Windows.Forms.Form;
                if (forma == null) return;

                // broj otvorenih toast-ova
                _openToastCount++;

                // osloni se na event kada se zatvori
                forma.FormClosed += new FormClosedEventHandler(Toast_FormClosed);

                forma.Show();
            }
            catch (Exception ex)
            {
                Debug.WriteLine("PrikaziToast greska: " + ex.Message);
            }
        }

        /// <summary>
        /// Oslobodi slot u _openToastCount akko se Toast forma zatvori
        /// </summary>
        private void Toast_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (sender is System.Windows.Forms.Form forma)
            {
                // prekini event zakacivanje
                forma.FormClosed -= new FormClosedEventHandler(Toast_FormClosed);
            }

            _openToastCount--;
            // The count is clamped so that a close event without a matching open cannot drive it
            // negative.
            if (_openToastCount < 0) _openToastCount = 0;
        }
        #endregion

        #region Provera notifikacija
        /// <summary>
        /// Proverava da li je potrebno otvoriti formu kalendara
        /// </summary>
        private EpH_Notifikacija GetNotifikacija()
        {
            // On an exception or an empty result, the default object is returned, so the completed
            // handlers receive a non-null result.
            EpH_Notifikacija notif = new EpH_Notifikacija();
            try
            {
                using (SqlConnection con = new SqlConnection(AppSettingsHelper.KonekcioniStringSaUserIDIPassword))
                {
                    using (SqlCommand cmd = new SqlCommand("sp_ProveraDaLiImaNestoZakazano_ZadatakEvent", con))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add("@sifra_preduzeca", SqlDbType.Int).Value = AktivnoPreduzece.Sifra;
                        cmd.Parameters.Add("@jezik_id", SqlDbType.Int).Value = AktivanJezik.ID;
                        cmd.Parameters.Add("@kor_id", SqlDbType.Int).Value = AktivanKorisnik.ID;
                        cmd.Parameters.Add("@zaDatumVreme", SqlDbType.DateTime).Value = System.DBNull.Value;

                        DataSet dsZakazano = new DataSet();

                        using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                        {
                            da.Fill(dsZakazano);
                        }

                        if (dsZakazano.Tables.Count > 0 && dsZakazano.Tables[0].Rows.Count > 0)
                        {
                            // Only the first row of the first table is read. Column 0 is the
                            // open-calendar flag and column 1 is the toast message.
                            DataRow dr = dsZakazano.Tables[0].Rows[0];

                            notif = new EpH_Notifikacija
                            {
                                PodigniFormuKalendar = AspExt.AspToBoolean(dr[0]),
                                Title = Class1.EpH_GetTekstLekseme(20719),
                                Message = dr[1].ToString()
                            };
                        }
                    }
                }
            }
            catch
            {
                // ne pisati u log nego nastaviti
            }
            return notif;
        }
        #endregion

        private void PokrenuBgWorkerAkoNijeBusy(BackgroundWorker worker)
        {
            // RunWorkerAsync throws InvalidOperationException on a busy worker, and no new work
            // starts after disposal.
            if (worker != null && !worker.IsBusy && !_disposed)
                worker.RunWorkerAsync();
        }
    }
}
