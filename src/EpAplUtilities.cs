/*
 * Defines an attribute that tags fields with an integer id, and a class of process-wide static
 * state built when the class is first used, shared by all callers without locking.
 */
using System;
using System.Management;
using Albeno.CrossSectionLink;
using Albeno.Systems.Configurations;
using Albeno.Prodaja;

namespace BibliotekaKlasa
{
    /// <summary>
    /// Applies only to fields, and since AllowMultiple defaults to false, each field carries at
    /// most one id.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class EpH_LeksemaIdAttribute : Attribute
    {
        private int id;
        public int Id
        {
            get => this.id;
            // The private setter means the id is fixed only through the constructor.
            private set => this.id = value;
        }
        public EpH_LeksemaIdAttribute(int id)
        {
            Id = id;
        }
    }

    public class EpAplUtilities
    {
        public static AlbeNoVerzijeBazaAplikacija AlbeNoVerzije = new AlbeNoVerzijeBazaAplikacija();
        public static EpEventLog AlbeNoLogEvent = new EpEventLog();
        public static bool EpDaLiSamHeadOffice = false;
        public static bool EpDaLiKoristimHubieIzvestavanje = false;
        public static EpMachineProperties EpUserMachine = new EpMachineProperties();
        public static Albeno.Systems.Enums.EpColorStyle ASP_STYLE = AppSettingsHelper.ApplicationVisualStyle;
        /// <summary>
        /// Static initializers run in source order, so ASP_STYLE is already set when this picker is
        /// built; placed above it, the picker would get the enum's default value.
        /// </summary>
        public static EpColorStyleEntity.EpColorTablePicker ASP_COLORTABLE = new EpColorStyleEntity.EpColorTablePicker(ASP_STYLE);
        /// <summary>
        /// Captures the culture of whichever thread first touches this class, not of later threads.
        /// </summary>
        public static EpH_CultureInfo CULTURE = new EpH_CultureInfo(System.Threading.Thread.CurrentThread.CurrentCulture.LCID);
        public static EpB2B_Helper CUBE = new EpB2B_Helper();
        /// <summary>
        /// Starts null, so reads before any assignment yield null.
        /// </summary>
        public static EpSystemEventsHelper SYS_EVENTS_HELPER = null;
        public static EpH_ActiveFormData ACTIVEFORM_DATA = new EpH_ActiveFormData();

        //kraj inicijalizacije

        public static bool DA_LI_MENJAM_INPUT_LANGUAGE = false;

    }
}
