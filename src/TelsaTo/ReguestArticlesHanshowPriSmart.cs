/*
 * Holds the data of one request: two store codes, a batch number, a callback URL and a list of
 * item records. It is marked serializable for serializers that honour that attribute. Each
 * property reads and writes its backing field directly, with no validation or defaults.
 */
using System;
using System.Collections.Generic;

namespace BibliotekaKlasa.TelsaTo
{
    [Serializable]
    public class ReguestArticlesHanshowPriSmart
    {
        #region PropertyMembers

        private string _customerStoreCode;
        public string customerStoreCode
        {
            get
            {
                return _customerStoreCode;
            }
            set
            {
                _customerStoreCode = value;
            }
        }

        private string _storeCode;
        public string storeCode
        {
            get
            {
                return _storeCode;
            }
            set
            {
                _storeCode = value;
            }
        }

        private string _batchNo;
        public string batchNo
        {
            get
            {
                return _batchNo;
            }
            set
            {
                _batchNo = value;
            }
        }

        private string _callbackUrl;
        public string callbackUrl
        {
            get
            {
                return _callbackUrl;
            }
            set
            {
                _callbackUrl = value;
            }
        }

        /// <summary>
        /// Stays null until a caller assigns a list, since nothing here creates one, so code adding
        /// items must set it first.
        /// </summary>
        private List<RequestArticlesDataHanshowPriSmart> _items;
        public List<RequestArticlesDataHanshowPriSmart> items
        {
            get
            {
                return _items;
            }
            set
            {
                _items = value;
            }
        }

        #endregion

        #region Constructor
        /// <summary>
        /// Leaves every field at its default of null, so all properties read null until set.
        /// </summary>
        public ReguestArticlesHanshowPriSmart()
        {

        }
        #endregion
    }
}
