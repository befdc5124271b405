/*
 * Holds one column pairing as a mutable serializable value: a source column name, a destination
 * column name and a force-convert flag. Nothing here validates the names, so null or empty strings
 * are stored as given.
 */
using System;

namespace BibliotekaKlasa
{
    [Serializable]
    public class EpH_TableColumnMapping
    {
        #region Properties

        private string destinationColumn;
        private string sourceColumn;
        private bool forceConvert;

        /// <summary>
        /// Naziv kolone u ciljanoj tabeli
        /// </summary>
        public string DestinationColumn
        {
            get { return destinationColumn; }
            set { destinationColumn = value; }
        }

        /// <summary>
        /// Naziv kolone u izvornoj tabeli
        /// </summary>
        public string SourceColumn
        {
            get { return sourceColumn; }
            set { sourceColumn = value; }
        }

        /// <summary>
        /// Da li forsirati konverziju čak i ako tipovi nisu identični
        /// </summary>
        public bool ForceConvert
        {
            get { return forceConvert; }
            set { forceConvert = value; }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Chains to the parameterless constructor first, then assigns all three fields directly
        /// rather than through the property setters.
        /// </summary>
        public EpH_TableColumnMapping(string destination, string source, bool forceConvert)
            : this()
        {
            this.destinationColumn = destination;
            this.sourceColumn = source;
            this.forceConvert = forceConvert;
        }

        /// <summary>
        /// The two-argument form always sets ForceConvert to false, so forced conversion must be
        /// requested explicitly.
        /// </summary>
        public EpH_TableColumnMapping(string destination, string source)
            : this(destination, source, false)
        {
        }

        /// <summary>
        /// Leaves both names null and the flag false until the properties are assigned.
        /// </summary>
        public EpH_TableColumnMapping()
        {
        }

        #endregion
    }
}
