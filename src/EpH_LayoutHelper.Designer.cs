using System.ComponentModel;
using System.Windows.Forms;
using Europos.Forme;
using Europos.Init;

namespace BibliotekaKlasa
{
    partial class EpH_LayoutHelper
    {
        #region Component Designer generated code

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The container is created in InitializeComponent; disposing it releases every
            // component added to it before the base cleanup runs.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        #endregion
    }
}
