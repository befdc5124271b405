using System;

namespace BibliotekaKlasa
{
    public class EpGetPartner_NBS_Data_StopEventArtument : EventArgs
    {
        /// <summary>
        /// Poslovni partner koji je odabran
        /// </summary>
        public Object[] RETURN_VALUE_FROM_NBS { get; private set; }

        /// <summary>
        /// Property koji ukazuje da je prekinuta logika iza dogadjaja startovanja sync. dokumenata
        /// </summary>
        public bool Cancel { get; private set; }

        /// <summary>
        /// vratio may be null, for example when the dialog returned nothing. The caller passes the
        /// start argument's Cancel.
        /// </summary>
        public EpGetPartner_NBS_Data_StopEventArtument (Object[] vratio, bool cancel)
        {
            this.RETURN_VALUE_FROM_NBS = vratio;
            this.Cancel = cancel;
        }
    }
}
