/*
 * Pairs an error message with a flag saying whether the error is critical. The constructor resets
 * both through the properties to an empty message and false, the same as the field initializers,
 * so a new instance reports nothing.
 */
using System;

namespace BibliotekaKlasa
{
    /// <summary>
    /// Class that presents error message and flag whether the error is critical.
    /// </summary>
    [Serializable]
    public class EpH_ErrorObject
    {
        public string ErrorMessage
        {
            get
            {
                return error_msg;
            }
            set
            {
                error_msg = value;
            }
        }
        public bool IsCritical
        {
            get
            {
                return isCritical;
            }
            set
            {
                isCritical = value;
            }
        }
        #region PRIVATE FIELDS:

        private string error_msg = "";
        private bool isCritical = false;
        #endregion

        public EpH_ErrorObject()
        {
            Anuliraj();
        }

        private void Anuliraj()
        {
            IsCritical = false;
            ErrorMessage = "";
        }
    }
}
