namespace BibliotekaKlasa
{
    partial class EpH_KalendarNotifikator
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.ComponentModel.BackgroundWorker _bgWorker;
        private System.ComponentModel.BackgroundWorker _bgWorker_notify;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this._bgWorker = new System.ComponentModel.BackgroundWorker();
            this._bgWorker_notify = new System.ComponentModel.BackgroundWorker();
            // 
            // _bgWorker
            // 
            this._bgWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.BgWorker_DoWork);
            this._bgWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.BgWorker_RunWorkerCompleted);
            // 
            // _bgWorker_notify
            // 
            this._bgWorker_notify.WorkerSupportsCancellation = true;
            this._bgWorker_notify.DoWork += new System.ComponentModel.DoWorkEventHandler(this.NotifBgWorker_DoWork);
            this._bgWorker_notify.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.NotifBgWorker_RunWorkerCompleted);
        }
        #endregion
    }
}
