/*
 * Caches reservation order headers. bxOrders declares the header fields and a Fill contract,
 * xOrders fills them from a DataRow or copies them from another header, and BCCache_Orders
 * declares the store and the lookups over it. Fill turns database nulls into defaults column by
 * column and tolerates a few columns that only some queries return. It requires iItemId, iOrderId
 * and iLineType to be present and non-null. BCCache_Orders keeps its data, a date index and a
 * locker, each in a dictionary keyed by the short iItemId that every one of its abstract members
 * takes first.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace EldeTro.Cache
{
    /// <summary>
    /// A flat record of public fields for one order header. Every amount is decimal except
    /// cPropertyOwnerFixed, which is an int.
    /// </summary>
    public abstract class bxOrders
    {
        public short iItemId;
        public int iOrderId;
        public short iLineType;

        public short iStatus;
        public int iClientId;
        public decimal cPrice;
        public decimal cCommission;
        public bool bIsManualOrder;
        public DateTime dtStart;
        public String sRemark;
        public DateTime dtCreated;
        public DateTime dtUpdate;
        public decimal cAdds;
        public String sRemark2;
        public String sAdds;
        public decimal cVat;
        public decimal cDiscount;
        public short iPriceLevel;
        public short iAgentId;
        public decimal cAgent;
        public decimal cTax_0;
        public decimal cTax_1;
        public decimal cTax_2;
        public bool bMonthly;
        public short iCurrency;
        public short iResMode;
        public int iPayClientId;
        public decimal cExchangeRate;
        public bool bPriceWithNoVat;
        public short iClerkId;
        public String sPrivateRemark;
        public short iUpdateBy;
        public short iAdvertiserId;
        public short iNights;
        public string sAgentOrderId;
        public string sCheckInTime;
        public int iAgentContact;
        public short iOTH_HU;
        public short iTariffType;

        public short iActiveDays;
        public int iContactId;
        public short iMarketingLineId;
        public short iSelfCustFld_0;
        public short iSelfCustFld_1;
        public short iSelfCustFld_2;
        public short iSalesSegment;
        public short iBoardBase;
        public int cPropertyOwnerFixed;
        public decimal cAgentFixed;
        public short iRoomStatus;
        public decimal cCPI;
        public short iRooms;
        public int iFlag;
        public int iCompanyId;
        public string sCCard;
        public decimal cExchangeRate_StatAuto;
        public bool bPaid;
        public string sChnlRemark;
        public string sChnlInfoExt;
        public String sSeats;



        public abstract void Fill(DataRow dr);
    }

    public class xOrders : bxOrders
    {
        public xOrders()
        {
        }
        /// <summary>
        /// Copies all sixty fields of ToCopy one by one. A field added to bxOrders has to be added
        /// here and in Fill too, or copies and loaded rows will hold its default.
        /// </summary>
        public xOrders(bxOrders ToCopy)
        {
            this.bIsManualOrder = ToCopy.bIsManualOrder;
            this.bMonthly = ToCopy.bMonthly;
            this.bPaid = ToCopy.bPaid;
            this.bPriceWithNoVat = ToCopy.bPriceWithNoVat;
            this.cAdds = ToCopy.cAdds;
            this.cAgent = ToCopy.cAgent;
            this.cAgentFixed = ToCopy.cAgentFixed;
            this.cCommission = ToCopy.cCommission;
            this.cCPI = ToCopy.cCPI;
            this.cDiscount = ToCopy.cDiscount;
            this.cExchangeRate = ToCopy.cExchangeRate;
            this.cExchangeRate_StatAuto = ToCopy.cExchangeRate_StatAuto;
            this.cPrice = ToCopy.cPrice;
            this.cPropertyOwnerFixed = ToCopy.cPropertyOwnerFixed;
            this.cTax_0 = ToCopy.cTax_0;
            this.cTax_1 = ToCopy.cTax_1;
            this.cTax_2 = ToCopy.cTax_2;
            this.cVat = ToCopy.cVat;
            this.dtCreated = ToCopy.dtCreated;
            this.dtStart = ToCopy.dtStart;
            this.dtUpdate = ToCopy.dtUpdate;
            this.iActiveDays = ToCopy.iActiveDays;
            this.iAdvertiserId = ToCopy.iAdvertiserId;
            this.iAgentContact = ToCopy.iAgentContact;
            this.iAgentId = ToCopy.iAgentId;
            this.iBoardBase = ToCopy.iBoardBase;
            this.iClerkId = ToCopy.iClerkId;
            this.iClientId = ToCopy.iClientId;
            this.iCompanyId = ToCopy.iCompanyId;
            this.iContactId = ToCopy.iContactId;
            this.iCurrency = ToCopy.iCurrency;
            this.iFlag = ToCopy.iFlag;
            this.iItemId = ToCopy.iItemId;
            this.iLineType = ToCopy.iLineType;
            this.iMarketingLineId = ToCopy.iMarketingLineId;
            this.iNights = ToCopy.iNights;
            this.iOrderId = ToCopy.iOrderId;
            this.iOTH_HU = ToCopy.iOTH_HU;
            this.iPayClientId = ToCopy.iPayClientId;
            this.iPriceLevel = ToCopy.iPriceLevel;
            this.iResMode = ToCopy.iResMode;
            this.iRooms = ToCopy.iRooms;
            this.iRoomStatus = ToCopy.iRoomStatus;
            this.iSalesSegment = ToCopy.iSalesSegment;
            this.iSelfCustFld_0 = ToCopy.iSelfCustFld_0;
            this.iSelfCustFld_1 = ToCopy.iSelfCustFld_1;
            this.iSelfCustFld_2 = ToCopy.iSelfCustFld_2;
            this.iStatus = ToCopy.iStatus;
            this.iTariffType = ToCopy.iTariffType;
            this.iUpdateBy = ToCopy.iUpdateBy;
            this.sAdds = ToCopy.sAdds;
            this.sAgentOrderId = ToCopy.sAgentOrderId;
            this.sCCard = ToCopy.sCCard;
            this.sCheckInTime = ToCopy.sCheckInTime;
            this.sChnlInfoExt = ToCopy.sChnlInfoExt;
            this.sChnlRemark = ToCopy.sChnlRemark;
            this.sPrivateRemark = ToCopy.sPrivateRemark;
            this.sRemark = ToCopy.sRemark;
            this.sRemark2 = ToCopy.sRemark2;
            this.sSeats = ToCopy.sSeats;
        }

        public override void Fill(DataRow dr)
        {
            try
            {
                if (dr != null)
                {
                    // Boolean columns rely on short-circuit &&, so a null column gives false
                    // without calling Convert.ToBoolean, which throws InvalidCastException on
                    // DBNull.
                    this.bMonthly = dr.IsNull("bMonthly") == false && Convert.ToBoolean(dr["bMonthly"]) == true;
                    this.bPriceWithNoVat = dr.IsNull("bPriceWithNoVat") == false && Convert.ToBoolean(dr["bPriceWithNoVat"]) == true;
                    this.bPaid = dr.IsNull("bPaid") == false && Convert.ToBoolean(dr["bPaid"]) == true;
                    // Only some order queries return bIsManualOrder, cExchangeRate_StatAuto and
                    // sRemark2; a missing column gives the default.
                    this.bIsManualOrder = dr.Table.Columns.Contains("bIsManualOrder") && dr.IsNull("bIsManualOrder") == false && Convert.ToBoolean(dr["bIsManualOrder"]) == true;
                    this.cAdds = dr.IsNull("cAdds") == true ? 0 : Convert.ToDecimal(dr["cAdds"]);
                    this.cAgent = dr.IsNull("cAgent") == true ? 0 : Convert.ToDecimal(dr["cAgent"]);
                    this.cAgentFixed = dr.IsNull("cAgentFixed") == true ? 0 : Convert.ToDecimal(dr["cAgentFixed"]);
                    this.cCommission = dr.IsNull("cCommission") == true ? 0 : Convert.ToDecimal(dr["cCommission"]);
                    this.cCPI = dr.IsNull("cCPI") == true ? 0 : Convert.ToDecimal(dr["cCPI"]);
                    this.cDiscount = dr.IsNull("cDiscount") == true ? 0 : Convert.ToDecimal(dr["cDiscount"]);
                    // A null exchange rate defaults to 1, not the 0 the other decimal columns use.
                    // cExchangeRate_StatAuto on the next line still defaults to 0 when it is null
                    // or missing.
                    this.cExchangeRate = dr.IsNull("cExchangeRate") == true ? 1 : Convert.ToDecimal(dr["cExchangeRate"]);
                    this.cExchangeRate_StatAuto = !dr.Table.Columns.Contains("cExchangeRate_StatAuto") || dr.IsNull("cExchangeRate_StatAuto") == true ? 0 : Convert.ToDecimal(dr["cExchangeRate_StatAuto"]);
                    this.cPrice = dr.IsNull("cPrice") == true ? 0 : Convert.ToDecimal(dr["cPrice"]);
                    // Convert.ToInt32 rounds a fractional value to the nearest even integer, so
                    // 12.5 is stored as 12 and 13.5 as 14.
                    this.cPropertyOwnerFixed = dr.IsNull("cPropertyOwnerFixed") == true ? 0 : Convert.ToInt32(dr["cPropertyOwnerFixed"]);
                    this.cTax_0 = dr.IsNull("cTax_0") == true ? 0 : Convert.ToDecimal(dr["cTax_0"]);
                    this.cTax_1 = dr.IsNull("cTax_1") == true ? 0 : Convert.ToDecimal(dr["cTax_1"]);
                    this.cTax_2 = dr.IsNull("cTax_2") == true ? 0 : Convert.ToDecimal(dr["cTax_2"]);
                    this.cVat = dr.IsNull("cVat") == true ? 0 : Convert.ToDecimal(dr["cVat"]);
                    this.dtCreated = dr.IsNull("dtCreated") == true ? Convert.ToDateTime("2001-01-01") : Convert.ToDateTime(dr["dtCreated"]);
                    this.dtUpdate = dr.IsNull("dtUpdate") == true ? Convert.ToDateTime("2001-01-01") : Convert.ToDateTime(dr["dtUpdate"]);
                    this.dtStart = dr.IsNull("dtStart") == true ? Convert.ToDateTime("2001-01-01") : Convert.ToDateTime(dr["dtStart"]);
                    this.iActiveDays = dr.IsNull("iActiveDays") == true ? Convert.ToInt16(0) : Convert.ToInt16(dr["iActiveDays"]);
                    this.iAdvertiserId = dr.IsNull("iAdvertiserId") == true ? Convert.ToInt16(0) : Convert.ToInt16(dr["iAdvertiserId"]);
                    this.iAgentContact = dr.IsNull("iAgentContact") == true ? 0 : Convert.ToInt32(dr["iAgentContact"]);
                    this.iAgentId = dr.IsNull("iAgentId") == true ? Convert.ToInt16(0) : Convert.ToInt16(dr["iAgentId"]);
                    this.iBoardBase = dr.IsNull("iBoardBase") == true ? Convert.ToInt16(0) : Convert.ToInt16(dr["iBoardBase"]);
                    this.iClerkId = dr.IsNull("iClerkId") == true ? Convert.ToInt16(0) : Convert.ToInt16(dr["iClerkId"]);
                    // The null branch produces a short 0 that widens implicitly to int, so
                    // iClientId, and iFlag below, end up 0 just like the Int32 defaults.
                    this.iClientId = dr.IsNull("iClientId") == true ? Convert.ToInt16(0) : Convert.ToInt32(dr["iClientId"]);
                    this.iCompanyId = dr.IsNull("iCompanyId") == true ? 0 : Convert.ToInt32(dr["iCompanyId"]);
                    this.iContactId = dr.IsNull("iContactId") == true ? 0 : Convert.ToInt32(dr["iContactId"]);
                    this.iCurrency = dr.IsNull("iCurrency") == true ? Convert.ToInt16(0) : Convert.ToInt16(dr["iCurrency"]);
                    this.iFlag = dr.IsNull("iFlag") == true ? Convert.ToInt16(0) : Convert.ToInt32(dr["iFlag"]);
                    // iItemId, iOrderId and iLineType have no null check. They are the three
                    // values the single-order Get and MarkDirty overloads take. A DBNull in any of
                    // them makes the conversion throw InvalidCastException, which ends the fill
                    // with the earlier fields already assigned.
                    this.iItemId = Convert.ToInt16(dr["iItemId"]);
                    this.iOrderId = Convert.ToInt32(dr["iOrderId"]);
                    this.iLineType = Convert.ToInt16(dr["iLineType"]);
                    this.iMarketingLineId = dr.IsNull("iMarketingLineId") == true ? Convert.ToInt16(0) : Convert.ToInt16(dr["iMarketingLineId"]);
                    this.iNights = dr.IsNull("iNights") == true ? Convert.ToInt16(0) : Convert.ToInt16(dr["iNights"]);
                    this.iOTH_HU = dr.IsNull("iOTH_HU") == true ? Convert.ToInt16(0) : Convert.ToInt16(dr["iOTH_HU"]);
                    this.iPayClientId = dr.IsNull("iPayClientId") == true ? 0 : Convert.ToInt32(dr["iPayClientId"]);
                    this.iPriceLevel = dr.IsNull("iPriceLevel") == true ? Convert.ToInt16(0) : Convert.ToInt16(dr["iPriceLevel"]);
                    this.iResMode = dr.IsNull("iResMode") == true ? Convert.ToInt16(0) : Convert.ToInt16(dr["iResMode"]);
                    this.iRooms = dr.IsNull("iRooms") == true ? Convert.ToInt16(0) : Convert.ToInt16(dr["iRooms"]);
                    this.iRoomStatus = dr.IsNull("iRoomStatus") == true ? Convert.ToInt16(0) : Convert.ToInt16(dr["iRoomStatus"]);
                    this.iSalesSegment = dr.IsNull("iSalesSegment") == true ? Convert.ToInt16(0) : Convert.ToInt16(dr["iSalesSegment"]);
                    this.iSelfCustFld_0 = dr.IsNull("iSelfCustFld_0") == true ? Convert.ToInt16(0) : Convert.ToInt16(dr["iSelfCustFld_0"]);
                    this.iSelfCustFld_1 = dr.IsNull("iSelfCustFld_1") == true ? Convert.ToInt16(0) : Convert.ToInt16(dr["iSelfCustFld_1"]);
                    this.iSelfCustFld_2 = dr.IsNull("iSelfCustFld_2") == true ? Convert.ToInt16(0) : Convert.ToInt16(dr["iSelfCustFld_2"]);
                    this.iStatus = dr.IsNull("iStatus") == true ? Convert.ToInt16(0) : Convert.ToInt16(dr["iStatus"]);
                    this.iTariffType = dr.IsNull("iTariffType") == true ? Convert.ToInt16(0) : Convert.ToInt16(dr["iTariffType"]);
                    this.iUpdateBy = dr.IsNull("iUpdateBy") == true ? Convert.ToInt16(0) : Convert.ToInt16(dr["iUpdateBy"]);
                    this.sAdds = dr.IsNull("sAdds") == true ? "" : dr["sAdds"].ToString();
                    this.sAgentOrderId = dr.IsNull("sAgentOrderId") == true ? "" : dr["sAgentOrderId"].ToString();
                    this.sCCard = dr.IsNull("sCCard") == true ? "" : dr["sCCard"].ToString();
                    this.sCheckInTime = dr.IsNull("sCheckInTime") == true ? "" : dr["sCheckInTime"].ToString();
                    this.sChnlInfoExt = dr.IsNull("sChnlInfoExt") == true ? "" : dr["sChnlInfoExt"].ToString();
                    this.sChnlRemark = dr.IsNull("sChnlRemark") == true ? "" : dr["sChnlRemark"].ToString();
                    this.sPrivateRemark = dr.IsNull("sPrivateRemark") == true ? "" : dr["sPrivateRemark"].ToString();
                    this.sRemark = dr.IsNull("sRemark") == true ? "" : dr["sRemark"].ToString();
                    this.sRemark2 = !dr.Table.Columns.Contains("sRemark2") || dr.IsNull("sRemark2") == true ? "" : dr["sRemark2"].ToString();
                    // A row without sSeats makes IsNull throw, and the exception is caught here,
                    // so the row still loads. sSeats then keeps its prior value, null on a new
                    // instance, not the empty string.
                    try
                    {
                        this.sSeats = dr.IsNull("sSeats") == true ? "" : dr["sSeats"].ToString();
                    }
                    catch (Exception ex)
                    {
                        //not exist column
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }

    /// <summary>
    /// The abstract order store. A subclass supplies lookup by item, order id and line type, by a
    /// single date, and by a date range, plus MarkDirty with or without a date.
    /// </summary>
    public abstract class BCCache_Orders : BCCache_Table
    {
        /// <summary>
        /// Maps each iItemId to that item's headers, keyed by COrderKeyLight.
        /// </summary>
        protected Dictionary<short, Dictionary<COrderKeyLight, bxOrders>> _Data = new Dictionary<short, Dictionary<COrderKeyLight, bxOrders>>();
        /// <summary>
        /// A per-item index keyed by DateTime, where each entry is a CCache_dicIndex holding
        /// headers under the same COrderKeyLight key type as _Data.
        /// </summary>
        protected Dictionary<short, Dictionary<DateTime, CCache_dicIndex<COrderKeyLight, bxOrders>>> _Ix_dtDate = new Dictionary<short, Dictionary<DateTime, CCache_dicIndex<COrderKeyLight, bxOrders>>>();
        /// <summary>
        /// One CCache_Locker per iItemId, so each item's dictionaries get their own lock object.
        /// </summary>
        protected Dictionary<short, CCache_Locker> _Locker = new Dictionary<short, CCache_Locker>();

        public abstract bxOrders Get(short iItemId, int iOrderId, short iLineType);
        public abstract List<bxOrders> Get(short iItemId, DateTime dtValue);
        public abstract List<bxOrders> Get(short iItemId, DateTime dtStart, DateTime dtEnd);
        public abstract void MarkDirty(short iItemId, int iOrderId, short iLineType, DateTime dtValue);
        public abstract void MarkDirty(short iItemId, int iOrderId, short iLineType);
    }
}
