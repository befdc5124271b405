using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;

namespace BibliotekaKlasa
{
    /// <summary>
    /// Tip kontrole EpH_MolimSacekajte_BGW (redosled kao u opisu propertija XTip).
    /// </summary>
    public enum EpH_MessageBoxTip
    {
        Normal,
        OnlyProgress,
        ProgressSpinner,
        SpinnerPercent,
        ProgressSpinnerLocalCount,
        OnlyProgressLocalCount,
        SpinnerPercentLocalCount,
        OnlySpinner
    }

    /// <summary>
    /// Rezultat procedure izvršene iza "Molim sačekajte": podaci, izlazni parametri i tekst greške.
    /// </summary>
    public class EpH_SQLReturnValue
    {
        public DataSet DATA_SET { get; set; }
        public List<EpH_OutputParameter> OUT_PARAMETERS { get; set; }
        public string ERROR_MESSAGE { get; set; } = "";
    }

    public delegate void EpH_DoWorkEventHandler(object sender, EpH_DoWorkEventArgs e);
    public delegate void EpH_ProgressChangedEventHandler(object sender, EpH_ProgressChangedEventArgs e);
    public delegate void EpH_RunWorkerCompletedEventHandler(object sender, EpH_RunWorkerCompletedEventArgs e);
    public delegate void EpH_LocalWorkEventHandler(object sender, EpH_LocalWorkEventArgs e);
    public delegate void EpH_LocalWorkInitializeEventHandler(object sender, EpH_LocalWorkInitializeEventArgs e);

    /// <summary>
    /// Forma u ovom eventu zadaje proceduru, njene parametre, bazu i izlazne parametre koje kontrola izvršava.
    /// </summary>
    public class EpH_DoWorkEventArgs : DoWorkEventArgs
    {
        public int XID_Obrada { get; set; }
        public string XNazivProcedure { get; set; }
        public object[,] XParametriProcedure { get; set; }
        public string XImeBaze { get; set; }
        public List<EpH_OutputParameter> XOUT_PARAMETER { get; set; }
        public long XBrojSlogova { get; set; }
        public int XIdMessage { get; set; }
        public string XProgressMessage { get; set; }
        public bool XLocalProgressChangeHandle { get; set; }
        public bool XSupportCancellation { get; set; }

        public EpH_DoWorkEventArgs(object argument, int idObrada, string nazivProcedure, object[,] parametriProcedure, string imeBaze,
            List<EpH_OutputParameter> outParametri, long brojSlogova, int idMessage, string progressMessage, bool localProgressChangeHandle)
            : base(argument)
        {
            XID_Obrada = idObrada;
            XNazivProcedure = nazivProcedure;
            XParametriProcedure = parametriProcedure;
            XImeBaze = imeBaze;
            XOUT_PARAMETER = outParametri;
            XBrojSlogova = brojSlogova;
            XIdMessage = idMessage;
            XProgressMessage = progressMessage;
            XLocalProgressChangeHandle = localProgressChangeHandle;
        }
    }

    /// <summary>
    /// Napredak: procenat i poruka koje kontrola prikazuje (forma ih može promeniti u eventu).
    /// Bez poruke, poruka je "trenutni / ukupno" kada je ukupan broj poznat.
    /// </summary>
    public class EpH_ProgressChangedEventArgs : ProgressChangedEventArgs
    {
        public float XPercentage { get; set; }
        public string XProgressMessage { get; set; }
        public int XID_Obrada { get; private set; }
        public long XCurrent { get; private set; }
        public long XCount { get; private set; }

        public EpH_ProgressChangedEventArgs(int progressPercentage, object userState, float percentage, string progressMessage, int idObrada)
            : this(progressPercentage, userState, percentage, progressMessage, idObrada, 0, 0)
        {
        }

        public EpH_ProgressChangedEventArgs(int progressPercentage, object userState, float percentage, string progressMessage, int idObrada, long current, long count)
            : base(progressPercentage, userState)
        {
            XPercentage = percentage;
            XID_Obrada = idObrada;
            XCurrent = current;
            XCount = count;
            XProgressMessage = string.IsNullOrEmpty(progressMessage) && count > 0 ? current + " / " + count : progressMessage;
        }
    }

    /// <summary>
    /// Završetak rada: pored rezultata BackgroundWorker-a nosi podatke procedure i tekst greške.
    /// </summary>
    public class EpH_RunWorkerCompletedEventArgs : RunWorkerCompletedEventArgs
    {
        public DataSet XDATA_SET { get; private set; }
        public string XERROR_MESSAGE { get; private set; }
        public int XID_Obrada { get; private set; }

        public EpH_RunWorkerCompletedEventArgs(object result, Exception error, bool cancelled, DataSet dataSet, string errorMessage, int idObrada)
            : base(result, error, cancelled)
        {
            XDATA_SET = dataSet;
            XERROR_MESSAGE = errorMessage;
            XID_Obrada = idObrada;
        }
    }

    /// <summary>
    /// Jedan korak lokalne obrade forme: indeks, ukupan broj (forma ga može promeniti) i poruka napretka.
    /// </summary>
    public class EpH_LocalWorkEventArgs : CancelEventArgs
    {
        public int XCurrent { get; private set; }
        public long XCount { get; set; }
        public float XPercentage { get; set; }
        public string XProgressMessage { get; set; }
        public int XID_Obrada { get; private set; }

        public EpH_LocalWorkEventArgs(bool cancel, int current, long count, float percentage, string progressMessage, int idObrada)
            : base(cancel)
        {
            XCurrent = current;
            XCount = count;
            XPercentage = percentage;
            XProgressMessage = progressMessage;
            XID_Obrada = idObrada;
        }
    }

    /// <summary>
    /// Početak lokalne obrade: forma zadaje broj iteracija i ID obrade, ili otkazuje.
    /// </summary>
    public class EpH_LocalWorkInitializeEventArgs : CancelEventArgs
    {
        public long XCount { get; set; }
        public int XID_Obrada { get; set; }

        public EpH_LocalWorkInitializeEventArgs(bool cancel, long count, int idObrada)
            : base(cancel)
        {
            XCount = count;
            XID_Obrada = idObrada;
        }
    }
}
