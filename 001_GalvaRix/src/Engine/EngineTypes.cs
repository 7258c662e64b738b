/*
 * Defines the data passed into and out of CEngine: the search request and per-room party, per-item
 * parameters read from the database, the room and board records returned as results, the result
 * code enum and the vacancy summary. CRoomInfo objects are cached and changed by CEngine across
 * calls. CBoardInfo derives its display texts and discounted price from its fields and language.
 * CEngine_ItemParams decides from the stay's start date whether the non-refundable discount
 * applies.
 */
using EldeTro;
using System;
using System.Collections.Generic;
using System.Data;

using RalteRia.Data.Response;
using RalteRia.Data.Types;
using RalteRia.Data.Request;
using eBoardBase_t = RalteRia.Data.Types.eBoardBase_t;

namespace GalvaRix.Engine
{
    public class CEngine_RoomsSearch_Request
    {
        public Int16 iItemId;
        public Int16 iItemBranchId;
        /// <summary>
        /// Optional filter of sub-item ids; null or empty keeps every room.
        /// </summary>
        public List<int> SubItemIds;
        public DateTime dtStart;
        public DateTime dtCheckOut;
        public List<CEngine_RoomSearch> lstUsrRequestRooms;
        public int iRoomIndex;      //Used when multiple rooms
        public Int16 iAgentId;
        /// <summary>
        /// 0 selects ILS in the search; any other value selects USD.
        /// </summary>
        public Int16 iCurrency;
        public string sSession_ish;
        /// <summary>
        /// 0 selects the Hebrew texts; any other value selects English.
        /// </summary>
        public Int16 iLang;
    }

    public class CEngine_ItemParams
    {
        /// <summary>
        /// CEngine divides prices by (1 + cVat/100). The constructor does not set it, so it stays 0
        /// unless assigned.
        /// </summary>
        public decimal cVat = 0;

        decimal _cEngineNonRefDiscountPercent;
        int _iEngineNonRef_MinNights;

        /// <summary>
        /// Read failures are swallowed and leave the defaults: min nights falls back to 14 when
        /// missing or 0, and the discount stays 0. The extension row is read outside any try, so an
        /// empty table throws.
        /// </summary>
        public CEngine_ItemParams(BCDBInterface _DBInterface, Int16 iItemId, Int16 iItemBranchId)
        {
            try
            {
                _iEngineNonRef_MinNights = Convert.ToInt32(_DBInterface.GetParam(iItemId, "iEngineNonRef_MinNights"));
            }
            catch { }

            if (_iEngineNonRef_MinNights == 0)
                _iEngineNonRef_MinNights = 14;

            DataRow _DataRowExt = _DBInterface.dsIIExt(iItemId, iItemBranchId).Tables[0].Rows[0];
            try
            {
                _cEngineNonRefDiscountPercent = Convert.ToDecimal(_DataRowExt["cEngineNonRefDiscountPercent"]);
            }
            catch { }
        }

        /// <summary>
        /// Returns the discount only for stays starting at least the minimum number of days from
        /// today. With 14, a start 20 days out gets it and one 10 days out gets 0.
        /// </summary>
        public decimal cNonRefDiscountPercent(DateTime dtStart)
        {
            if (dtStart >= DateTime.Today.AddDays(_iEngineNonRef_MinNights))
                return _cEngineNonRefDiscountPercent;
            else
                return 0;
        }
    }

    public class CEngine_RoomsSearch_Response
    {
        /// <summary>
        /// Null when the search returned no hotel or no rooms.
        /// </summary>
        public List<CRoomInfo> Results;
        /// <summary>
        /// 1 when sErr holds a message, else 0.
        /// </summary>
        public int iErr;
        public string sErr;
        public string sSession_ish;
    }

    public class CEngine_RoomSearch
    {
        public Int16 iAdults;
        public Int16 iChilds;
        public Int16 iInfants;
    }

    public class CEngine_Board_Price
    {
        public Int16 iSaleId;
        public bool bNonRef;
        public Int16 iBoardBase;
        public Int16 iPackageId;
        public string sDesc;
        public decimal cFullPrice;
        public decimal cPrice;
    }

    public class CRoomInfo
    {
        public Int16 iItemId;
        public int iSubItemId;
        public int iPriceSubItemId;
        public int iQty;
        public string sName;
        public string sName_1;
        public string sText_0;
        public string sText_1;
        public string sPic;
        public string sPicList;
        public int iMaxPersons;
        public int iDisplayMaxPersons;
        public int iAdultsIncInPrice;
        public int iMaxAdults;
        public int iMaxChilds;
        public int iMaxInfants;
        public bool bDorm;
        public bool bMngByBed;
        /// <summary>
        /// Starts true, but CEngine clears it before each search and sets it from availability.
        /// </summary>
        public bool bOK = true;
        public List<CBoardInfo> Boards = new List<CBoardInfo>();
        public int iVacancyQty = 0;

        public long iFacility_Flag = 0;
        public long iFacility_Flag_100 = 0;
    }

    public class CBoardInfo
    {
        Int16 _iLang;
        int _iSubItemId;
        public eBoardBase_t eBoardBase;

        /// <summary>
        /// Base price before any discount; read it through cPrice.
        /// </summary>
        decimal _cPrice;
        public decimal cFullPrice;
        public int iMinStay;
        public decimal cNonRefDiscountPercent;
        public int iSaleId;
        public string _sSaleDesc = "";
        

        public CBoardInfo(int iSubItemId, Int16 iLang)
        {
            _iSubItemId = iSubItemId;
            _iLang = iLang;
        }

        public int iSubItemId
        {
            get { return _iSubItemId; }
        }

        public bool bNonRef
        {
            get { return cNonRefDiscountPercent > 0; }
        }

        public string sSaleDesc
        {
            get
            {
                // Non-Hebrew languages get a fixed label instead of the sale text.
                if (!String.IsNullOrEmpty(_sSaleDesc))
                {
                    if (_iLang != 0)
                        return "Sale";
                    else
                        return "מבצע " + _sSaleDesc;
                }
                else
                    return "";
            }
            set { _sSaleDesc = value; }
        }

        public string sFullPrice
        {
            get { return cFullPrice.ToString("N2"); }
        }

        public decimal cPrice
        {
            get
            {
                // A base of 100 with a 10 percent discount gives 90.
                if (!bNonRef)
                    return _cPrice;
                else
                    return _cPrice - (_cPrice * (cNonRefDiscountPercent / 100));
            }
            set { _cPrice = value; }
        }

        public string sPrice
        {
            get { return cPrice.ToString("N2"); }
        }

        public string sDesc
        {
            get
            {
                // Board bases other than the four handled here give an empty text.
                if (eBoardBase == eBoardBase_t.RO)
                {
                    if (_iLang != 0)
                        return "Room Only";
                    else
                        return "לינה בלבד";
                }
                else if (eBoardBase == eBoardBase_t.BB)
                {
                    if (_iLang != 0)
                        return "B and B";
                    else
                        return "לינה וא. בוקר";
                }
                else if (eBoardBase == eBoardBase_t.HB)
                {
                    if (_iLang != 0)
                        return "Half Board";
                    else
                        return "חצי פנסיון";
                }
                else if (eBoardBase == eBoardBase_t.FB)
                {
                    if (_iLang != 0)
                        return "Full Board";
                    else
                        return "פנסיון מלא";
                }
                else
                    return "";
            }
        }

        public string sNonRefDesc
        {
            get
            {
                if (cNonRefDiscountPercent > 0)
                    return sDesc + ", " + ((_iLang == 0) ? "ללא החזר" : "Non Refundable");
                else
                    return "";
            }
        }

        /// <summary>
        /// Copies the private base price and raw sale text, so the copy's cPrice and sSaleDesc are
        /// computed from the same inputs.
        /// </summary>
        public CBoardInfo(CBoardInfo ToCopy)
        {
            cFullPrice = ToCopy.cFullPrice;
            cNonRefDiscountPercent = ToCopy.cNonRefDiscountPercent;
            _cPrice = ToCopy._cPrice;
            eBoardBase = ToCopy.eBoardBase;
            iMinStay = ToCopy.iMinStay;
            iSaleId = ToCopy.iSaleId;
            _iSubItemId = ToCopy._iSubItemId;
            _iLang = ToCopy._iLang;
            _sSaleDesc = ToCopy._sSaleDesc;
        }
    }

    /// <summary>
    /// Only OK means success; CEngine maps every other value to an error text, and None is never
    /// assigned there.
    /// </summary>
    public enum eSearchHotelsResult_t
    {
        None = 0,
        OK = 1,
        NoRoom = 2,
        NotEnoughRooms = 3,
        TryDifferentCombination = 4,
        NoOneRoomSequence = 5,
        DifferentBoardBases = 6,
    }

    public class ST_Check_how_many_Rooms_Available_Response
    {
        public int iRoomsAvailable;     //1st
        public int iPersonsAvailable;   //2nd
        /// <summary>
        /// Distinct board bases in first-seen order, compared by CEngine.IsOverLap.
        /// </summary>
        public List<eBoardBase_t> Available_Boards;
    }
}
