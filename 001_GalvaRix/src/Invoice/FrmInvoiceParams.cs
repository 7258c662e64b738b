/*
 * Loads the invoice form's settings once, in the constructor, from parameter lookups against three
 * item ids: item, invoice item and clients item. Two of the values are also keyed by machine name.
 * Sub-items, rooms and today's exchange rates are fetched lazily on first access and then cached.
 * A boolean setting is true only when the stored text equals true.ToString(). A numeric setting
 * whose lookup or conversion throws keeps its default or a stated fallback. Values are read once,
 * so later changes in the store are not seen by an existing instance.
 */
using EldeTro;
using EldeTro.Cache;
using System;
using System.Collections.Generic;
using System.Data;

namespace GalvaRix.Invoice
{

    public class FrmInvoiceParams
    {
        BCDBInterface _DBInterface;
        string _sMachineName;
        /// <summary>
        /// Copied from CWhoAmI; each setting below is read against whichever of these three ids its
        /// lookup names.
        /// </summary>
        Int16 _iItemId;
        Int16 _iInvoiceItemId;
        Int16 _iClientsItemId;

        public Int16 iItemId { get { return _iItemId; } }
        public Int16 iInvoiceItemId { get { return _iInvoiceItemId; } }
        public Int16 iClientsItemId { get { return _iClientsItemId; } }

        public bool bRecieptsOnly;
        public bool bILsDesc_RoomName;
        public bool bVatFreeArea;
        public bool bMnthlyPay_CoordinatePayments;
        public Int16 iCountryCurrency;

        Dictionary<int, RalteRia.Data.Cache.bxSubItems> _SubItems = null;
        Dictionary<int, EldeTro.Cache.bxtblSIRoomsNames> _Rooms = null;
        /// <summary>
        /// Initial value that stays in place when iDefaultInvoiceType cannot be converted.
        /// </summary>
        public EldeTro.eInvoiceType_t eDefaultInvoiceType = eInvoiceType_t.Invoice;
        public EldeTro.eLineDiscountType_t eLineDiscountType = eLineDiscountType_t.Item;
        public bool bInvLine_DetailedByNight;
        public bool bILsDesc_Detailed;
        public decimal cVat;
        public decimal cVatRooms;
        public decimal cCurrCPI;
        public bool bPrprtyMng_InvOnOperationAgentExtras;


        Dictionary<Int16, decimal> _ExchangeRates = null;
        public bool bDownPaymentOnOrder;
        public bool bPropertyManagement;
        public Int32 iWalkInCustomer;
        public bool bInvPayRes_NotAllowNewLines;
        public bool bShowClientNameOnCouponList;
        public bool bShowClientIDOnCouponList;
        public Int16 iHPIndex;
        public string sInvoiceBusinessName;
        public bool bInvAllowChngCashRegNo;
        public Int16 iCashRegistrNo;
        public decimal cNikuyMasBaMakor;
        public bool bDefaultNoNikuyMasBaMakor;

        public FrmInvoiceParams(BCDBInterface a_DBInterface, EldeTro.CWhoAmI a_Item, string sMachineName)
        {
            _DBInterface = a_DBInterface;
            _iItemId = a_Item.iItemId;
            _iInvoiceItemId = a_Item.iInvoiceItemId;
            _iClientsItemId = a_Item.iClientsItemId;

            _sMachineName = sMachineName;
            // Runs inside the constructor, so every public setting is filled before the caller
            // receives the object.
            LoadFromDB();
        }
        private void LoadFromDB()
        {

            // The comparison is ordinal and case-sensitive against "True", so a stored "true" or
            // "1" reads as false.
            bRecieptsOnly = _DBInterface.GetParam(_iInvoiceItemId, "bRecieptsOnly") == true.ToString();
            bILsDesc_RoomName = _DBInterface.GetParam(_iInvoiceItemId, "bILsDesc_RoomName") == true.ToString();
            bVatFreeArea = _DBInterface.GetParam(_iItemId, "bVatFreeArea") == true.ToString();

            // Unlike the other flags, this one defaults to on, and only an exact "0" turns it off.
            bMnthlyPay_CoordinatePayments = true;
            if (_DBInterface.GetParam(_iItemId, "MnthlyPay_CoordinatePayments") == "0")
                bMnthlyPay_CoordinatePayments = false;

            // A failed conversion leaves the field at its previous value, which is 0 on a fresh
            // instance.
            try { iCountryCurrency = Convert.ToInt16(_DBInterface.GetParam(_iInvoiceItemId, "iCountryCurrency")); }
            catch { }
            try { iHPIndex = Convert.ToInt16(_DBInterface.GetParam(_iInvoiceItemId, "iHPIndex")); }
            catch { }
            try { sInvoiceBusinessName = _DBInterface.GetParam(_iInvoiceItemId, "InvoiceBusinessName"); }
            catch { }

            bInvLine_DetailedByNight = _DBInterface.GetParam(_iInvoiceItemId, "bInvLine_DetailedByNight") == true.ToString();
            bILsDesc_Detailed = _DBInterface.GetParam(_iInvoiceItemId, "bILsDesc_Detailed") == true.ToString();

            // cVat also seeds cVatRooms, so the room rate has a fallback before its own lookup.
            try
            { cVat = cVatRooms = Convert.ToDecimal(_DBInterface.GetParam(_iInvoiceItemId, "cVat")); }
            catch { cVat = cVatRooms = 0; }

            // The room VAT falls back to cVat when its parameter is unreadable or zero. For
            // example, cVat 17 with cVatRooms "0" gives 17 for both.
            try
            { cVatRooms = Convert.ToDecimal(_DBInterface.GetParam(_iInvoiceItemId, "cVatRooms")); }
            catch { cVatRooms = cVat; }
            if (cVatRooms == 0) cVatRooms = cVat;

            // Stored under the key "cLastCPI"; an unreadable value becomes 0.
            try
            { cCurrCPI = Convert.ToDecimal(_DBInterface.GetParam(_iInvoiceItemId, "cLastCPI")); }
            catch { cCurrCPI = 0; }

            bPrprtyMng_InvOnOperationAgentExtras = _DBInterface.GetParam(_iItemId, "bPrprtyMng_InvOnOperationAgentExtras") == true.ToString();
            bDownPaymentOnOrder = _DBInterface.GetParam(_iItemId, "bDownPaymentOnOrder") == true.ToString();
            bPropertyManagement = _DBInterface.GetParam(_iItemId, "bPropertyManagement") == true.ToString();

            try { eDefaultInvoiceType = (eInvoiceType_t)Convert.ToInt32(_DBInterface.GetParam(_iInvoiceItemId, "iDefaultInvoiceType")); }
            catch { }

            try { iWalkInCustomer = Convert.ToInt32(_DBInterface.GetParam(_iClientsItemId, "iWalkInCustomer")); }
            catch { }

            bInvPayRes_NotAllowNewLines = _DBInterface.GetParam(_iItemId, "bInvPayRes_NotAllowNewLines") == true.ToString();
            bShowClientNameOnCouponList = _DBInterface.GetParam(_iItemId, "bShowClientNameOnCouponList") == true.ToString();
            bShowClientIDOnCouponList = _DBInterface.GetParam(_iItemId, "bShowClientIDOnCouponList") == true.ToString();
            try { eLineDiscountType = (eLineDiscountType_t)Convert.ToInt32(_DBInterface.GetParam(_iItemId, "eResFrmLineDiscountType")); }
            catch { }

            // Keyed also by the machine name, so these two values can differ per workstation for
            // the same item.
            bInvAllowChngCashRegNo = _DBInterface.GetParam(_iItemId, _sMachineName, "bInvAllowChngCashRegNo") == true.ToString();
            try { iCashRegistrNo = Convert.ToInt16(_DBInterface.GetParam(_iItemId, _sMachineName, "iCashRegistrNo")); }
            catch { }

            // Explicitly reset to 0 on failure rather than left at its previous value.
            try { cNikuyMasBaMakor = Convert.ToDecimal(_DBInterface.GetParam(_iInvoiceItemId, "cNikuyMasBaMakor")); }
            catch { cNikuyMasBaMakor = 0; }

            bDefaultNoNikuyMasBaMakor = _DBInterface.GetParam(_iInvoiceItemId, "bDefaultNoNikuyMasBaMakor") == true.ToString();
        }

        public Dictionary<Int32, RalteRia.Data.Cache.bxSubItems> SubItems
        {
            get
            {
                // Fetched on first read and then reused; if the lookup returns null, the next read
                // queries again.
                if (_SubItems == null)
                {
                    _SubItems = _DBInterface.SubItems(_iItemId);
                }

                return _SubItems;
            }
        }

        public Dictionary<Int32, bxtblSIRoomsNames> Rooms
        {
            get
            {
                if (_Rooms == null)
                {
                    _Rooms = _DBInterface.Rooms(_iItemId);
                }

                return _Rooms;
            }
        }

        public Dictionary<Int16, decimal> ExchangeRates
        {
            get
            {
                if (_ExchangeRates == null)
                {
                    // Takes the first row of today's rates; the row fetch is outside the try, so
                    // its failure reaches the caller.
                    DataRow drEx = _DBInterface.dsExchangeRates(DateTime.Today).Tables[0].Rows[0];

                    try
                    {
                        // Maps keys 1 to 3 to the matching cExchangeRate columns. If a column
                        // fails to convert, the entries added before it stay cached and the
                        // dictionary is never rebuilt. For example, a null column 2 leaves only
                        // key 1.
                        _ExchangeRates = new Dictionary<Int16, decimal>();
                        _ExchangeRates.Add(1, Convert.ToDecimal(drEx["cExchangeRate_1"]));
                        _ExchangeRates.Add(2, Convert.ToDecimal(drEx["cExchangeRate_2"]));
                        _ExchangeRates.Add(3, Convert.ToDecimal(drEx["cExchangeRate_3"]));
                    }
                    catch { }
                }

                return _ExchangeRates;

            }
        }

    }
}
