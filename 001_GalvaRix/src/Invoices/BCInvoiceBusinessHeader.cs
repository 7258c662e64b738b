/*
 * Loads the business details for an invoice from item parameters and from the item record through
 * BCDBInterface. Fill with only an item id first reads that item's iHPIndex. The two-argument Fill
 * then reads each parameter under a name suffixed with that index. Read failures are swallowed, so
 * fields keep whatever they held before.
 */
using EldeTro;
using EldeTro.Cache;
using System;
namespace GalvaRix.Invoices
{
    public class BCInvoiceBusinessHeader
    {
        protected BCDBInterface _DBInterface;
        protected Int16 _iInvoiceItemId;
        protected Int16 _iHPIndex;

        protected string _sBusinessName;
        protected string _sAddress;
        protected string _sTel1 = "";
        protected string _sTel2 = "";
        protected string _sFax = "";
        protected string _sHPNumber = "";

        protected eBussinessType_t _eBussinessType;

        public string sBusinessName
        {
            get { return _sBusinessName; }
            set { _sBusinessName = value; }
        }
        public string sAddress
        {
            get { return _sAddress; }
            set { _sAddress = value; }
        }
        public string sTel1
        {
            get { return _sTel1; }
            set { _sTel1 = value; }
        }
        public string sTel2
        {
            get { return _sTel2; }
            set { _sTel2 = value; }
        }
        public string sFax
        {
            get { return _sFax; }
            set { _sFax = value; }
        }
        public string sHPNumber
        {
            get { return _sHPNumber; }
            set { _sHPNumber = value; }
        }
        public eBussinessType_t eBussinessType
        {
            get { return _eBussinessType; }
            set { _eBussinessType = value; }
        }
        public Int16 iHPIndex
        {
            get { return _iHPIndex; }
        }



        /// <summary>
        /// Leaves the database interface null, so Fill then changes only the stored item id and
        /// index.
        /// </summary>
        public BCInvoiceBusinessHeader()
        {
        }

        public BCInvoiceBusinessHeader(BCDBInterface DBInterface)
        {
            _DBInterface = DBInterface;
        }


        public void Fill(Int16 iInvoiceItemId)
        {
            Int16 iHPIndex = 0;
            try
            {
                // A missing or non-numeric parameter leaves the index at 0.
                iHPIndex = Convert.ToInt16(_DBInterface.GetParam(iInvoiceItemId, "iHPIndex"));
            }
            catch
            { }
            Fill(iInvoiceItemId, iHPIndex);
        }

        public void Fill(Int16 iInvoiceItemId, Int16 iHPIndex)
        {
            // Any exception, e.g. a null item record, ends Fill early; fields read so far are kept
            // and the rest stay unchanged.
            try
            {
                _iInvoiceItemId = iInvoiceItemId;
                _iHPIndex = iHPIndex;
                // Index 0 reads the plain name, while index 2 reads InvoiceBusinessName2. A null
                // reply becomes an empty string.
                string sValue = _DBInterface.GetParam(_iInvoiceItemId, "InvoiceBusinessName" + (iHPIndex > 0 ? iHPIndex.ToString() : ""));
                if (sValue == null)
                    sValue = "";
                _sBusinessName = sValue;
                sValue = _DBInterface.GetParam(_iInvoiceItemId, "InvoiceSelfAddress" + (iHPIndex > 0 ? iHPIndex.ToString() : ""));
                if (sValue == null)
                    sValue = "";
                _sAddress = sValue;

                // Phone and fax come from the item record whatever the index; an empty value
                // becomes an empty string.
                bxItemx item= _DBInterface.Item(iInvoiceItemId);
                _sTel1 = string.IsNullOrEmpty(item.sTel1) ? "" : item.sTel1;
                _sTel2 = string.IsNullOrEmpty(item.sTel2) ? "" : item.sTel2;
                _sFax = string.IsNullOrEmpty(item.sFax) ? "" : item.sFax;

                sValue = _DBInterface.GetParam(_iInvoiceItemId, "sHPNumber" + (iHPIndex > 0 ? iHPIndex.ToString() : ""));
                if (sValue == null)
                    sValue = "";
                _sHPNumber = sValue;
                // An empty value is read as 0, and a non-numeric one becomes NotSet.
                sValue = _DBInterface.GetParam(_iInvoiceItemId, "eBussinessType" + (iHPIndex > 0 ? iHPIndex.ToString() : ""));
                if (sValue == null)
                    sValue = "";
                if (sValue.Length == 0)
                    sValue = "0";
                try
                {
                    _eBussinessType = (eBussinessType_t)Convert.ToInt32(sValue);
                }
                catch
                {
                    _eBussinessType = eBussinessType_t.NotSet;
                }
                // When no type is set, two boolean parameters compared to "True" decide it.
                // Association is checked second, so it wins when both are set.
                if (_eBussinessType == eBussinessType_t.NotSet)
                {
                    if (_DBInterface.GetParam(iInvoiceItemId, "bPrivateCompany") == true.ToString())
                        _eBussinessType = eBussinessType_t.PrivateCompany;
                    if (_DBInterface.GetParam(iInvoiceItemId, "bAssociation") == true.ToString())
                        _eBussinessType = eBussinessType_t.Association;
                }
            }
            catch { }
        }
    }
}
