using System.Collections.Generic;
using System.Linq;

namespace RalteRia.Data.Response
{
    /// <summary>
    /// Room type search result with its boards and prices.
    /// </summary>
    public class CRoomInfo
    {
        public short iItemId;
        public int iSubItemId;
        public int iPriceSubItemId;
        public int iQty;
        public string sName;
        public string sText;
        public string sPic;
        public string sPicList;
        public List<string> Pics;
        public int iMaxPersons;
        public int iDisplayMaxPersons;
        public int iAdultsIncInPrice;
        public int iMaxAdults;
        public int iMaxChilds;
        public int iMaxInfants;
        public bool bDorm;
        public bool bMngByBed;
        public int iVacancyQty;
        public long iFacility_Flag;
        // Used to extract flag from iFacility_Flag
        public long iFacility_Flag_100;
        // For WS return nill
        public bool bOK = true;
        /// <summary>
        /// Starts as an empty list, so callers can add boards without a null check.
        /// </summary>
        public List<bxBoardInfo> Boards = new List<bxBoardInfo>() { };
    }

    public class CRoomVacancyInfo
    {
        public int iSubItemId;
        public bool bDormitory;
        public string sName;
        public int iAvailable;
        public int iMaxPersons;
        public int iMaxAdults;
        public int iMaxChilds;
        public int iMaxInfants;

        public CRoomVacancyInfo() { }

        /// <summary>
        /// Copies every field, so the copy can change iAvailable without touching the source.
        /// </summary>
        public CRoomVacancyInfo(CRoomVacancyInfo ToCopy)
        {
            bDormitory = ToCopy.bDormitory;
            iAvailable = ToCopy.iAvailable;
            iMaxAdults = ToCopy.iMaxAdults;
            iMaxChilds = ToCopy.iMaxChilds;
            iMaxInfants = ToCopy.iMaxInfants;
            iMaxPersons = ToCopy.iMaxPersons;
            iSubItemId = ToCopy.iSubItemId;
            sName = ToCopy.sName;
        }
    }

    /// <summary>
    /// Price of one board basis for a room.
    /// </summary>
    public class bxBoardInfo
    {
        public short _iLang;
        public int _iSubItemId;
        public Data.Types.eBoardBase_t eBoardBase;
        public decimal _cPrice;
        public decimal cFullPrice;
        public int iMinStay;
        /// <summary>
        /// Used for non refund strategy
        /// this holds a percent of dicount
        /// that will be extracted from the
        /// total payment. NOTE!!!!: This value
        /// only holds for 'Full' payment and
        /// client must deny it.
        /// </summary>
        public decimal cNonRefDiscountPercent;
        public int iSaleId;
        public string _sSaleDesc = "";
    }
}
