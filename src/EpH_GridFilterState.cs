using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace BibliotekaKlasa
{
    // --------------------------------------------
    // Za svaku kolonu u Grid-u Podaci za vrednost filtera 
    // --------------------------------------------
    [Serializable]
    public class EpH_GridFilterState  // razred za pamćenje svakog za sebe jednog DGV i svih kolona(column-e) tog istog koji imaju filter
    {
        /// <summary>
        /// DGV and Column are set when the state is created on the first right click. Column is
        /// matched by reference.
        /// </summary>
        public DataGridView DGV = null;                 // pristup gridu
        public DataGridViewColumn Column = null;        // kolona grida

        public bool HasFilter = false;                  // Ova kolona filtrira grid
        public bool SortAsc = false;                    //     |
        public bool SortDesc = false;                   //     |Sortiranje prema koloni
        /// <summary>
        /// Lets the filter include NULL and DBNull.Value values.
        /// </summary>
        public bool AllowNull = false;                  // pokazuje dali ispunjen filter dozvoljava NULL/DBNull.Value

        public EpDataTypes ValueType;


        private bool _isRangeActive = false;                // flag za IsRangeActive
        public bool IsRangeActive
        {
            get => _isRangeActive;
            set => _isRangeActive = value;
        }

        public object RangeFrom = null;
        public object RangeTo = null;

        // NOVO: cache poslednjeg poznatog RangeFrom - RangeTo da se nebi resetovao range Kada se prikazuje modalna forma za filter 
        private object _lastRangeFrom = null;

        public object LastRangeFrom
        {
            get => _lastRangeFrom;
            set => _lastRangeFrom = value;
        }

        private object _lastRangeTo = null;

        public object LastRangeTo
        {
            get => _lastRangeTo;
            set => _lastRangeTo = value;
        }

        // NOVO: ime interne šeme kolone (npr. "EpH_ISO_sat")
        public string InternalColumnName = null;

        // NOVO: tekst - filter
        public bool HasTextFilter = false;          // da li je aktivan text filter
        /// <summary>
        /// Reset to null, and HasTextFilter to false, on grid reset.
        /// </summary>
        public string TextValue = null;           // šta korisnik upisuje za filter
        public EpH_Sort_FilterComponentTipFiltriranja TextMode = EpH_Sort_FilterComponentTipFiltriranja.None;          // kako filtrira tekst

        /// <summary>
        /// Lista vrednosti koje su označene u filter formi.
        /// </summary>
        public List<object> CheckedValues = new List<object>();

        /// <summary>
        /// This default of 10 stays for Time columns. Date, DateTime and other types get 10, 19 and
        /// 0.
        /// </summary>
        public int SubstringValueForDateTime = 10;                     // broj znakova datuma/vremena koji se koristi pri filtriranju
        
    }

}
