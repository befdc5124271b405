using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using Albeno;
using Albeno.Systems.Configurations;
using System.Data;

namespace BibliotekaKlasa
{
    /// <summary>
    /// Klasa sluzi za podiznase inicijalizacije forme u cilju realizacije validacije. Validacija poslovnog partnera pod uslovom servisa NBS API
    /// </summary>
    public class EpH_GetPartnerDataFromNBS : System.ComponentModel.Component, ISupportInitialize
    {
        public event EpGetPartner_NBS_Data_StartEventHandler EpGetPartner_NBS_Data_Start;
        public void OnEpGetPartner_NBS_Data_Start(System.Object sender, EpGetPartner_NBS_Data_StartEventArtument e)
        {
            if (EpGetPartner_NBS_Data_Start != null)
                EpGetPartner_NBS_Data_Start(sender , e);
        }

        public event EpGetPartner_NBS_Data_StopEventHandler EpGetPartner_NBS_Data_Stop;
        public void OnEpGetPartner_NBS_Data_Stop(System.Object sender, EpGetPartner_NBS_Data_StopEventArtument e)
        {
            if (EpGetPartner_NBS_Data_Stop != null)
                EpGetPartner_NBS_Data_Stop(sender, e);
        }


        #region Konstruktorske

        public EpH_GetPartnerDataFromNBS()
        {
            InitializeComponent();
        }

        public EpH_GetPartnerDataFromNBS(IContainer container)
        {
            container.Add(this);

            InitializeComponent();
        }

        #endregion


        #region Public metodske

        public void Partner_NBS_DataStart()
        {
            if (!DesignMode)
            {
                if (XOwner != null)
                {
                    //0.0. Proverim da form i namespace om postoje u asemblji

                    string formaClassCube = "EpPoslovniPartner_B2B_NBS";
                    string xNSForme = string.Empty;
                    string xClasaForme = string.Empty;
                    object[] vratio = null;
                    try
                    {
                        var xInfoForme = Albeno.Kontroleri.Administracija.NadjiFormuPoNazivu(formaClassCube);
                        if (xInfoForme != null)
                        {
                            xNSForme = xInfoForme.NamespaceForme;
                            xClasaForme = xNSForme.Trim() + "." + formaClassCube.Trim();

                            //0.1. Kreiram i okidam startni dogadjaj
                            var startArg = new EpGetPartner_NBS_Data_StartEventArtument(new Object[] { }, false , 0);
                            OnEpGetPartner_NBS_Data_Start( this, startArg );
                            //
                            //0.2. Ako je okidanje dogadjaja uspesno nastavljam dalje:
                            if (startArg.Cancel == false)
                            {
                                //0.2.1. obezbedjenje inicijalne postavke parametra ukoliko svesnro nije poslat
                                if (startArg.XParametriZaPodizanjeInfoForme == null)
                                    startArg.XParametriZaPodizanjeInfoForme = new object[] { };
                                //0.2.2. Ako postoji ukoliko je zadato da validator radi za onaj fk_partner koji mu je za to poslat 
                                if (startArg.FK_PARTNER > 0)
                                {
                                    //0.2.2.1. Na osnvu zadatog FK_Partner proveravam da li postoje podaci u bazi
                                    EpH_PartnerOsnovno partner = GetPartnerByID(startArg.FK_PARTNER);
                                    if ( partner.ID > 0 )
                                    {
                                        if (AspExt.AspToInt32( partner.Poreski_Broj ) > 0)
                                            startArg.XParametriZaPodizanjeInfoForme = new object[] { EpB2B_Helper.EpB2B_TipForme_Cube.ProveraPostojeceKompanije, AspExt.AspToInt32(partner.Poreski_Broj) , AspExt.AspToInt32(partner.Sifra), partner.ID };
                                        else if ( !EpExtendedMethodes.EpH_IsNullOrWhiteSpace( partner.Maticni_Broj) )
                                            startArg.XParametriZaPodizanjeInfoForme = new object[] { EpB2B_Helper.EpB2B_TipForme_Cube.ProveraPostojeceKompanije, partner.Maticni_Broj, AspExt.AspToInt32(partner.Sifra), partner.ID };
                                        else 
                                            //0.2.2.2. Ukoliko ne postoji matbroj, nema smisla startovati jer je to jedini mogući preduslov za izabir partnera
                                            startArg.XParametriZaPodizanjeInfoForme = new Object[] { };
                                    }
                                }
                                    
                                //1. Kreiram formu
                                var form = Albeno.Factory.FormFactory.KreirajFormu(xNSForme, xClasaForme, startArg.XParametriZaPodizanjeInfoForme) as Albeno.Forme.BaznaFormaApstract;

                                //2. Startanje forme samo ako je ispunjen preduslov za start
                                if (form.IspunjenPreduslovZaStartovanje)
                                {
                                    form.ShowDialog(XOwner);
                                    form.BringToFront();

                                    if (form.RETURN_VALUE != null)
                                    {
                                        vratio = form.RETURN_VALUE as Object[];
                                    }
                                    form.Dispose();
                                }
                            }

                            //2.
                            var stopArgs = new EpGetPartner_NBS_Data_StopEventArtument(vratio, startArg.Cancel);
                            OnEpGetPartner_NBS_Data_Stop(this, stopArgs );
                        }
                    }
                    catch (Exception ex)
                    {
                        Albeno.Windows.Controls.HubieDialogs.PorukaDlg.PrikaziGresku(ex.Message);
                    }
                }
                else
                {
                    Albeno.Windows.Controls.HubieDialogs.PorukaDlg.PrikaziGresku("XOwner" + Class1.EpH_GetTekstLekseme(18300));
                }
            }
        }

        /// <summary>
        /// Metoda sluzi za pretragu poslovnog partnera na osnovu primarnog kljuca
        /// </summary>
        /// <param name="fk_partner"></param>
        /// <returns></returns>
        private EpH_PartnerOsnovno GetPartnerByID(int fk_partner)
        {
            EpH_PartnerOsnovno result = new EpH_PartnerOsnovno();
            try
            {
                if (fk_partner > 0)
                {
                    DataSet dataset = null;
                    try
                    {
                        string storedName = "sp_GetPartner_NazivPIBRegBrojPDVMBR";
                        object[,] parametarSPreduzece = new object[3, 2];
                        parametarSPreduzece[0, 0] = "@sifra_preduzeca";
                        parametarSPreduzece[0, 1] = Albeno.Init.AktivnoPreduzece.Sifra;
                        parametarSPreduzece[1, 0] = "@jezik_id";
                        parametarSPreduzece[1, 1] = Albeno.Init.AktivanJezik.ID;
                        parametarSPreduzece[2, 0] = "@Fk_Partner";
                        parametarSPreduzece[2, 1] = fk_partner;

                        //Datasource
                        dataset = EpB2B_Helper.KreirajDataset(storedName, parametarSPreduzece, AppSettingsHelper.FormirajKonekcioniStringZaBazu("Hubie"));

                        if (dataset != null)
                        {
                            if (dataset.Tables.Count > 0)
                            {
                                if (dataset.Tables[0] != null)
                                {
                                    if (dataset.Tables[0].Rows.Count > 0)
                                    {
                                        try
                                        {
                                            result = new EpH_PartnerOsnovno()
                                            {
                                                ID = AspExt.AspToInt32(dataset.Tables[0].Rows[0]["Id"]),
                                                Sifra = dataset.Tables[0].Rows[0]["Sifra"].ToString(),
                                                Naziv = dataset.Tables[0].Rows[0]["Naziv"].ToString(),
                                                Poreski_Broj = dataset.Tables[0].Rows[0]["Poreski_Broj"].ToString(),
                                                Registarski_Broj = dataset.Tables[0].Rows[0]["Registarski_Broj"].ToString(),
                                                PDV_Broj = dataset.Tables[0].Rows[0]["PDV_Broj"].ToString(),
                                                Maticni_Broj = dataset.Tables[0].Rows[0]["Maticni_Broj"].ToString(),
                                            };
                                        }
                                        catch { }
                                    }
                                }
                            }
                        }
                    }
                    catch { }
                
                    finally
                    {
                        if (dataset != null) dataset.Dispose();
                    }
                }
            }
            catch { }
            return result;

        }

        #endregion


        #region Public Get(Set)

        /// <summary>
        /// Parent forma. Obavezna je za izvrsenje validacije u formi
        /// </summary>
        public Albeno.Forme.BaznaFormaApstract XOwner
        {
            get 
            {
                return _parentForm;
            }
            set 
            {
                if (_parentForm != null)
                    _parentForm.KeyDown -= _parentForm_KeyDown;
                _parentForm = value;
                if (_parentForm != null)
                {
                    _parentForm.KeyDown += new System.Windows.Forms.KeyEventHandler(_parentForm_KeyDown);
                }
            }
        }


        #endregion

        #region Dogadjaji
        

        private void _parentForm_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            if (e.KeyCode == Keys.Space && e.Modifiers == Keys.Control) 
            {
                Partner_NBS_DataStart();
            }
        }

        private void _parentForm_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Space && e.Modifiers == Keys.Control)
            {
                Partner_NBS_DataStart();
            }
        }

        private void _parentForm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Space && e.Modifiers == Keys.Control)
            {
                Partner_NBS_DataStart();
            }
        }

        #endregion

        #region IsiSupportInitialize Members

        public void BeginInit()
        {

        }

        public void EndInit()
        {
            if (_parentForm == null)
            {
                if (this.Site != null)
                {
                    IDesignerHost designerHost = this.Site.GetService(typeof(IDesignerHost)) as IDesignerHost;
                    if (designerHost != null)
                    {

                        if (designerHost.RootComponent is Albeno.Forme.BaznaFormaApstract)
                        {
                            _parentForm = (Albeno.Forme.BaznaFormaApstract)designerHost.RootComponent;
                        }
                    }
                }
            }
        }

        #endregion


        #region Clean up


        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Nonpublic Members

        /// <summary>
        /// Internal parent form
        /// </summary>
        private Albeno.Forme.BaznaFormaApstract _parentForm;

        #endregion

        #region Component Designer generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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
