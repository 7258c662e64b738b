/*
 * Data shapes for a full reservation. wsReservationDetails holds one wsCalrarexClientReservation,
 * which groups an order header, room lines, a grouped room summary, order extras, and rooms and
 * extras to delete. Room lines nest their own extras, per-night prices and typed sub-lines; extras
 * nest meal timings and activity lines. Nearly everything is a public field; the only logic is a
 * few computed read-only properties and the coupon sub-line's mapping onto generic fields. A
 * second group returns a booking result with short per-order summaries.
 */
using System;
using RalteRia.Data.Request;
using RalteRia.Data.Types;

namespace RalteRia.Data.Response
{
    #region wsReservationDetails
    public class wsReservationDetails
    {
        public wsCalrarexClientReservation Res;
    }

    /// <summary>
    /// The delete arrays reuse the line types of aLines and aResExtras, so a deletion is sent as a
    /// full line record. None of the arrays has an initializer, so each is null until assigned.
    /// </summary>
    public class wsCalrarexClientReservation
    {
        public wsRes_Header Header;
        public wsRes_Room[] aLines;
        public wsRes_RoomGroupBy[] aLinesGroupBy;
        public wsRes_Extra[] aResExtras;
        public wsRes_Room[] aRoomsToDelete;
        public wsRes_Extra[] aExtrasToDelete;
    }

    public class wsRes_ItemHeader
    {
        public short iItemId;
        public short iItemBranchId;
        public string sItemName;
        public string sTel1;
        public string sTel2;
        public string sFax;
        public string sEmailAdd;
        public string sLogoFileName;
        public bool bLogoExists;
        public string sHeaderFileName;
        public bool bHeaderExists;
        public bool bDisplayHeader;
    }

    /// <summary>
    /// Order-level record: origin and channel data, ids, status, money totals (price, VAT,
    /// commission, discount, agent, three tax slots), currency with exchange rate, and flags. Money
    /// fields are decimal, so totals keep exact cents.
    /// </summary>
    public class wsRes_Header
    {
        public eOrderOrigion_t eOrderOrigion;
        public bool bChnlMgr;
        public short iChnlMgrId;
        public string sChnlReservationCode;
        public int iChnlAgentId;
        public string sChnlAgentName;
        public short iItemId;
        public int iOrderId;
        public eOrderLineType_t eLineType;
        public int iUserId;
        public short iStatus;
        public DateTime dtCreated;
        public DateTime dtUpdate;
        public int iItemClientId;
        public int iPayClientId;
        public decimal cPrice;
        public decimal cVat;
        public decimal cCommission;
        public decimal cDiscount;
        public DateTime dtDate;
        public short iRooms;
        public string sRemark;
        public string sChnlRemark;
        public short iPriceLevel;
        public short iAgentId;
        public short iClerkId;
        public decimal cAgent;
        public decimal cTax_0;
        public decimal cTax_1;
        public decimal cTax_2;
        public bool bMonthly;
        public short iOTH_HU;
        public short iCurrency;
        public decimal cExchangeRate;
        public bool bPriceWithNoVat;
        public string sPrivateRemark;
        public short iAdvertiserId;
        public bool bSaveHistory;
        public short iNights;
        public short eResMode;
        public string sCheckinTime;
        public string sAgentOrderId;
        public int iAgentContact;
        public short eOTH_HU;
        public short eTariffType;
        public short iActiveDays;
        public int iContactId;
        public int iMarketingLineId;
        public int iSelfCustFld_0;
        public int iSelfCustFld_1;
        public int iSelfCustFld_2;
        public short iSalesSegment;
        public short iBoardBase;
        public decimal cPropertyOwnerFixed;
        public decimal cAgentFixed;
        public short iCallCntr_ItemId;
        public int iCallCntr_ClientId;
        public short iCallCntr_ClerkId;
        public decimal cCPI;
        public int iFlag;
        public string sGroupName;
        public string sCCard;
        public int iCompanyId;
        public string sChnlResId;
        public string sChnlInfoExt;
        public bool bPaid;
        public string sSeats;
    }



    /// <summary>
    /// One room line with its own dates, guests, prices and status. Its arrays of extras, per-night
    /// prices and sub-lines have no initializer and are null until set.
    /// </summary>
    public class wsRes_Room
    {
        public int iLineId;
        public int iSubItemId;
        public DateTime dtStart;
        public DateTime dtEnd;
        public decimal cPrice;
        public int iSaleId;
        public short iAdults;
        public short iChilds;
        public short iInfants;
        public bool bCoupon;
        public short iLineStatus;
        public decimal cMidaliaCommission;
        public short iResLineId = 0;

        public int iClientId;
        public string sRemark;
        public string sOperationRemark;

        public decimal cUnitPrice;
        public decimal cDiscount;
        public short iRoomId;

        public bool bPaid;
        public short iChangeLevel;
        public short iRoomStatus;
        public string sCheckInTime;
        public string sCheckOutTime;
        public short iPackageId;
        public bool bBlock;
        public short eBoardBase;
        public string sSeats;

        public wsRes_Extra[] aRoomExtras;
        public wsRes_NightPrice[] aNightPrices;
        public wsRes_ResLinesLines[] aResLinesLines;
        public bool? bSmoking;
        public bool bVilla;
    }

    public class wsRes_RoomGroupBy
    {
        public int iSubItemId;
        public DateTime dtCheckIn;
        public DateTime dtCheckOut;
        public short iRooms;
    }




    /// <summary>
    /// A new entry starts with iIndex -1 and bActive true instead of the type defaults 0 and false.
    /// </summary>
    public class wsRes_NightPrice
    {
        public short iIndex = -1;
        public bool bActive = true;

        public short iAdults;
        public short iChilds;
        public short iInfants;
        public decimal cPrice;
        public short eBoardBase;
        public string sChnlRate;
        public string sSeats;
    }

    /// <summary>
    /// One extra line, on the order in aResExtras or under a room in aRoomExtras. It keeps quantity
    /// and unit price overall and split into adult and child parts, plus coupon data, package links
    /// and meal timing and activity lines.
    /// </summary>
    public class wsRes_Extra
    {
        public short iUpdateBy;
        public short iItemId;

        public short iChangeLevel;
        public bool bSaveHistory;
        public int iOrderId;
        public short iLineType;
        public short iResLineId = 0;
        public int iReservationLineId;
        public short iExtraId;
        public int iLineId;
        public string sDesc;

        public decimal cPrice;
        public short iQty;
        public decimal cUnitPrice;
        public decimal cDiscount;
        public short iLineStatus;

        public short iQty_Adult;
        public decimal cUnitPrice_Adult;
        public short iQty_Child;
        public decimal cUnitPrice_Child;

        public short iDebitType;
        public short iCurrency;
        public DateTime dtValue;
        public string sRemark;

        public bool bCoupon;
        public short iCouponItemId;
        public short iCouponId;
        public string sCouponNo;

        public bool bIsPackageHeader;
        public short iPackageId;
        public int iPackageParentLineId;
        public int iSubItemId;
        public short iRoomId;

        public decimal cMidaliaCommission;
        public short iPriceCategory;
        public bool bBonPrinted;
        public int iClientId;

        public short iChildIndex = 0;

        /// <summary>
        /// Both arrays start null, not empty, so check for null before iterating.
        /// </summary>
        public wsRes_MealTimingLine[] aMealTiming = null;
        public wsRes_ActivityLine[] aActivityLines = null;

        /// <summary>
        /// True for a line inside a package but not the package's own header: iPackageId 4 with
        /// bIsPackageHeader false gives true; header true, or iPackageId 0, gives false.
        /// </summary>
        public bool bIsPackageLine
        {
            get
            {
                return ((iPackageId > 0) && (!bIsPackageHeader));
            }
        }

        /// <summary>
        /// Computed on each read from unit price and quantity, not from cPrice: 12.50 with
        /// iQty_Adult 2 gives 25.00.
        /// </summary>
        public decimal cPrice_Adults
        {
            get
            {
                return cUnitPrice_Adult * Convert.ToDecimal(iQty_Adult);
            }
        }

        /// <summary>
        /// Same rule for children: 8.00 with iQty_Child 3 gives 24.00.
        /// </summary>
        public decimal cPrice_Child
        {
            get
            {
                return cUnitPrice_Child * Convert.ToDecimal(iQty_Child);
            }
        }
    }

    public class wsRes_MealTimingLine
    {
        public DateTime dtDate;
        public short iAdults;
        public short iChilds;
        public short iSeat;
    }

    /// <summary>
    /// One scheduled activity under an extra: item, activity, worker, treatment, start and end,
    /// guest name and remark. iQty defaults to 1 and both strings to empty, not null.
    /// </summary>
    public class wsRes_ActivityLine
    {

        public short iIndex;
        public short iActivityItemId;
        public short iActivityId;
        public short iQty = 1;
        public short iExtraId;
        public long iTreatId;
        public short iWorkerId;
        public short iChangeLevel;
        public DateTime dtStart;
        public DateTime dtEnd;
        public String sRemark = "";
        public String sGuestName = "";

        public short iRoomStatus;
        public byte iGender;
        /// <summary>
        /// Derived on each read: 0 when the slot has no length, no quantity or no activity,
        /// otherwise 1. A new instance gives 0 because dtStart and dtEnd both default to
        /// DateTime.MinValue; iActivityId 5, iQty 1 and 10:00 to 11:00 gives 1.
        /// </summary>
        public short iStatus
        {
            get
            {
                return (dtStart == dtEnd || iQty == 0 || iActivityId == 0) ? (short)0 : (short)1;
            }
        }
    }


    /// <summary>
    /// Same fields, defaults and status rule as wsRes_ActivityLine, but a separate type that does
    /// not derive from it, so neither changes with the other.
    /// </summary>
    public class wsRes_ActivityLine_2
    {

        public short iIndex;
        public short iActivityItemId;
        public short iActivityId;
        public short iQty = 1;
        public short iExtraId;
        public long iTreatId;
        public short iWorkerId;
        public short iChangeLevel;
        public DateTime dtStart;
        public DateTime dtEnd;
        public String sRemark = "";
        public String sGuestName = "";

        public short iRoomStatus;
        public byte iGender;
        public short iStatus
        {
            get
            {
                return (dtStart == dtEnd || iQty == 0 || iActivityId == 0) ? (short)0 : (short)1;
            }
        }

    }
    

    /// <summary>
    /// Generic room sub-line: an id, a type code, and integer and string values. The coupon
    /// subclass fixes the type and gives iValue and sValue2 named meanings.
    /// </summary>
    public class wsRes_ResLinesLines
    {
        public short iLineId;
        public short iLineType;
        public int iValue;
        public String sValue;
        public short iCouponItemId;
        public string sValue2;
    }

    public class wsRes_ResLinesLines_Coupon : wsRes_ResLinesLines
    {
        /// <summary>
        /// Sets iLineType to 1 on construction; the field stays public and writable afterwards.
        /// </summary>
        public wsRes_ResLinesLines_Coupon()
        {
            iLineType = 1;
        }

        /// <summary>
        /// Plain wrapper over its own private field, which starts at 0; it shares no storage with
        /// the base fields.
        /// </summary>
        public int iReservationsLineId
        {
            get { return _iReservationsLineId; }
            set { _iReservationsLineId = value; }
        }

        private int _iReservationsLineId = 0;

        /// <summary>
        /// Alias for the base iValue: setting iCouponId to 7 also makes iValue 7, and the reverse.
        /// </summary>
        public int iCouponId
        {
            get { return iValue; }
            set { iValue = value; }
        }

        /// <summary>
        /// Reads sValue2 as a decimal. Convert.ToDecimal gives 0 for a null string, and any parse
        /// exception, as for "abc", is swallowed and also yields 0, so a real zero and bad text
        /// look the same.
        /// </summary>
        public decimal cValue
        {
            get
            {
                try
                {
                    return Convert.ToDecimal(sValue2);
                }
                catch
                {
                }
                return decimal.Zero;
            }
            // Writes value.ToString() in the current culture, as the read parses, so 12.5 written
            // and read under one culture comes back as 12.5.
            set { sValue2 = value.ToString(); }
        }
    }
    #endregion wsReservationDetails
    #region wsReservationInfo


    public class wsReservationInfoResponse
    {
        public wsBookResult Result;
        public wsReservationInfo[] Info;
    }

    /// <summary>
    /// Summary of one order: hotel id, order id, a byte status and its creation date.
    /// </summary>
    public class wsReservationInfo
    {
        public short Id_Hotel;
        public int Id_Order;
        public byte Status;
        public Request.wsDate Date_Created;

    }

    #endregion wsReservationInfo
}
