/*
 * Records one mapping problem as a type label, a message, the column it concerns and a row index,
 * and renders it as a single line of report text. A negative row index marks a problem that
 * belongs to a column and not to a particular row.
 */
using System;

namespace BibliotekaKlasa
{
    [Serializable]
    public class EpH_TableColumnMappingError
    {
        private string errorType;
        private string message;
        private string columnName;
        /// <summary>
        /// Zero or above identifies a row; any negative value makes ToString use the column-only
        /// form.
        /// </summary>
        private int rowIndex;

        public string ErrorType
        {
            get { return errorType; }
            set { errorType = value; }
        }

        public string Message
        {
            get { return message; }
            set { message = value; }
        }

        public string ColumnName
        {
            get { return columnName; }
            set { columnName = value; }
        }

        public int RowIndex
        {
            get { return rowIndex; }
            set { rowIndex = value; }
        }

        /// <summary>
        /// Stores the values as given without checks; a null string prints as empty in ToString.
        /// </summary>
        public EpH_TableColumnMappingError(string errorType, string message, string columnName, int rowIndex)
        {
            this.errorType = errorType;
            this.message = message;
            this.columnName = columnName;
            this.rowIndex = rowIndex;
        }

        public override string ToString()
        {
            // For example, ("Conversion", "bad value", "Price", 3) gives "[Conversion] Red 3,
            // Kolona 'Price': bad value", and with rowIndex -1 the row part is dropped.
            if (rowIndex >= 0)
            {
                return string.Format("[{0}] Red {1}, Kolona '{2}': {3}", errorType, rowIndex, columnName, message);
            }
            else
            {
                return string.Format("[{0}] Kolona '{1}': {2}", errorType, columnName, message);
            }
        }
    }
}
