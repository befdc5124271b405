/*
 * Collects the outcome of a table mapping run: the resulting DataTable, a success flag, row and
 * field counters, and separate lists of errors and warnings. A text report and a one-line summary
 * are built from this state. Code that fills the result sets the flag and counters through
 * properties and appends problems with AddError and AddWarning. Both report methods only read the
 * state, so they reflect whatever has been filled in at the moment they are called.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace BibliotekaKlasa
{
    [Serializable]
    public class EpH_TableColumnMappingResult
    {
        #region Properties

        /// <summary>
        /// Starts as an empty DataTable, but the setter accepts any value, including null.
        /// </summary>
        private DataTable resultTable;
        /// <summary>
        /// Stays false until a caller sets it, and both report methods treat false as failure
        /// whatever the counters say.
        /// </summary>
        private bool success;
        /// <summary>
        /// Empty by default; GetDetailedReport prints the main-error block only when this is
        /// non-empty.
        /// </summary>
        private string errorMessage;
        private int processedRows;
        private int skippedRows;
        private int totalMappedFields;
        private int totalSkippedFields;
        /// <summary>
        /// Both lists are created once in the constructor and have no setter, so they are never
        /// replaced, though callers can still add to or clear them through the getters.
        /// </summary>
        private List<EpH_TableColumnMappingError> errors;
        private List<EpH_TableColumnMappingError> warnings;

        /// <summary>
        /// Rezultujuća mapirana tabela
        /// </summary>
        public DataTable ResultTable
        {
            get { return resultTable; }
            set { resultTable = value; }
        }

        /// <summary>
        /// Da li je operacija uspešno završena
        /// </summary>
        public bool Success
        {
            get { return success; }
            set { success = value; }
        }

        /// <summary>
        /// Poruka o grešci u slučaju neuspešne operacije
        /// </summary>
        public string ErrorMessage
        {
            get { return errorMessage; }
            set { errorMessage = value; }
        }

        /// <summary>
        /// Broj uspešno procesiranih redova
        /// </summary>
        public int ProcessedRows
        {
            get { return processedRows; }
            set { processedRows = value; }
        }

        /// <summary>
        /// Broj preskočenih redova (npr. zbog grešaka u konverziji)
        /// </summary>
        public int SkippedRows
        {
            get { return skippedRows; }
            set { skippedRows = value; }
        }

        /// <summary>
        /// Ukupan broj uspešno mapiranih polja
        /// </summary>
        public int TotalMappedFields
        {
            get { return totalMappedFields; }
            set { totalMappedFields = value; }
        }

        /// <summary>
        /// Ukupan broj preskočenih polja (zbog grešaka u konverziji)
        /// </summary>
        public int TotalSkippedFields
        {
            get { return totalSkippedFields; }
            set { totalSkippedFields = value; }
        }

        /// <summary>
        /// Lista svih grešaka koje su se desile tokom mapiranja
        /// </summary>
        public List<EpH_TableColumnMappingError> Errors
        {
            get { return errors; }
        }

        /// <summary>
        /// Lista upozorenja (npr. optional kolone koje fale)
        /// </summary>
        public List<EpH_TableColumnMappingError> Warnings
        {
            get { return warnings; }
        }

        /// <summary>
        /// Da li ima bilo kakvih upozorenja
        /// </summary>
        public bool HasWarnings
        {
            // The count is read live, so it includes items added directly to Warnings as well as
            // those added through AddWarning.
            get { return warnings.Count > 0; }
        }

        /// <summary>
        /// Da li ima bilo kakvih grešaka
        /// </summary>
        public bool HasErrors
        {
            get { return errors.Count > 0; }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Sets every field explicitly, so a fresh result reads as failed, with zero counts, empty
        /// lists and an empty table.
        /// </summary>
        public EpH_TableColumnMappingResult()
        {
            resultTable = new DataTable();
            success = false;
            errorMessage = string.Empty;
            processedRows = 0;
            skippedRows = 0;
            totalMappedFields = 0;
            totalSkippedFields = 0;
            errors = new List<EpH_TableColumnMappingError>();
            warnings = new List<EpH_TableColumnMappingError>();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Dodaje upozorenje u rezultat
        /// </summary>
        public void AddWarning(string errorType, string message, string columnName, int rowIndex)
        {
            // Wraps the four values in a new record; a rowIndex below zero makes it print without
            // a row number.
            warnings.Add(new EpH_TableColumnMappingError(errorType, message, columnName, rowIndex));
        }

        /// <summary>
        /// Dodaje grešku u rezultat
        /// </summary>
        public void AddError(string errorType, string message, string columnName, int rowIndex)
        {
            errors.Add(new EpH_TableColumnMappingError(errorType, message, columnName, rowIndex));
        }

        /// <summary>
        /// Generiše detaljan izveštaj sa svim greškama i upozorenjima
        /// </summary>
        public string GetDetailedReport()
        {
            // Sections follow a fixed order: counters, then errors, then warnings, then the main
            // error message. An empty section is left out entirely and is not printed with a zero
            // count.
            StringBuilder report = new StringBuilder();

            report.AppendLine("=== IZVEŠTAJ O MAPIRANJU ===");
            report.AppendLine(string.Format("Status: {0}", success ? "USPEŠNO" : "NEUSPEŠNO"));
            report.AppendLine(string.Format("Procesiranih redova: {0}", processedRows));
            report.AppendLine(string.Format("Preskočenih redova: {0}", skippedRows));
            report.AppendLine(string.Format("Uspešno mapiranih polja: {0}", totalMappedFields));
            report.AppendLine(string.Format("Preskočenih polja: {0}", totalSkippedFields));
            report.AppendLine();

            if (HasErrors)
            {
                report.AppendLine(string.Format("GREŠKE ({0}):", errors.Count));
                foreach (var error in errors)
                {
                    report.AppendLine("  " + error.ToString());
                }
                report.AppendLine();
            }

            if (HasWarnings)
            {
                report.AppendLine(string.Format("UPOZORENJA ({0}):", warnings.Count));
                foreach (var warning in warnings)
                {
                    report.AppendLine("  " + warning.ToString());
                }
                report.AppendLine();
            }

            if (!string.IsNullOrEmpty(errorMessage))
            {
                report.AppendLine("GLAVNA GREŠKA:");
                report.AppendLine("  " + errorMessage);
            }

            return report.ToString();
        }

        /// <summary>
        /// Generiše kratak sažetak rezultata
        /// </summary>
        public string GetSummary()
        {
            // Failure takes priority: when Success is false, only the error message is returned
            // even if the counters and lists are filled, and an empty message yields just the
            // prefix.
            if (!success)
                return "Greška: " + errorMessage;

            // For example, 10 rows and 40 fields with no warnings or errors gives "Uspešno
            // mapirano 10 redova (40 polja)".
            if (!HasWarnings && !HasErrors)
                return string.Format("Uspešno mapirano {0} redova ({1} polja)", processedRows, totalMappedFields);

            // Any warning or error leads to this form, which reports both list counts and the
            // skipped-field total but not SkippedRows.
            return string.Format("Mapirano {0} redova sa {1} upozorenja i {2} greške. {3} polja preskočeno.", 
                processedRows, warnings.Count, errors.Count, totalSkippedFields);
        }

        #endregion
    }
}
