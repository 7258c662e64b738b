/*
 * Defines the in-memory data holders for orders and rooms and converts them to and from integers,
 * strings, images and database rows. ExtFlags packs eleven optional flags into an integer bit mask
 * and reads them back. BCRateConfig and OrderKeyPlus write their fields to a delimited string and
 * read them back in the same order. BCSIPriceLine derives per-occupancy prices from its stored
 * rates. RoomingList fills itself from two database queries, groups its lines into bulks by shared
 * start and end date, and sums totals across those bulks. The meal-report classes and
 * CRoomingList_BulkLine only hold fields.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Web;
using EldeTro.Cache;
using RalteRia.Data.Types;

namespace EldeTro
{
    /// <summary>
    /// Holds eleven tri-state flags where null means the flag was never set. The Int32 constructor
    /// reads them from bits 1 to 11 of a mask, and BitsFlag writes them back to the same bits.
    /// </summary>
    public class ExtFlags
    {
        private bool? _bNeedSendConfirmLink = null;
        private bool? _bClientConfirmed = null;
        private bool? _bMadeByCashRegister = null;
        private bool? _bPayOnOtherSystem = null;
        private bool? _bNotRefundable = null;
        private bool? _bCallBoxUpdate = null;
        private bool? _bClientConfirmed_Arrival = null;
        private bool? _bSurveyFilled = null;
        private bool? _bEngine = null;
        private bool? _bChnlMgr = null;
        private bool? _bDirectChnlMgr = null;

        public ExtFlags()
        { }

        /// <summary>
        /// Bit 0 picks the decoding mode. When bit 0 is clear, every flag is assigned true or false
        /// from its bit. When bit 0 is set, only flags whose bit is 1 become true and the rest stay
        /// null. For example, 4 gives ClientConfirmed true and every other flag false, while 5
        /// gives ClientConfirmed true and every other flag null.
        /// </summary>
        public ExtFlags(Int32 iFlag)
        {
            Int32 J = 0;
            bool b = (iFlag & (1 << J)) != 0;
            J = 1; bool b1 = (iFlag & (1 << J)) != 0; if (b1 || !b)
                NeedSendConfirmLink = b1;

            J = 2; bool b2 = (iFlag & (1 << J)) != 0; if (b2 || !b)
                ClientConfirmed = b2;
            J = 3; bool b3 = (iFlag & (1 << J)) != 0; if (b3 || !b)
                MadeByCashRegister = b3;
            J = 4; bool b4 = (iFlag & (1 << J)) != 0; if (b4 || !b)
                PayOnOtherSystem = b4;
            J = 5; bool b5 = (iFlag & (1 << J)) != 0; if (b5 || !b)
                NotRefundable = b5;
            J = 6; bool b6 = (iFlag & (1 << J)) != 0; if (b6 || !b)
                CallBoxUpdate = b6;
            J = 7; bool b7 = (iFlag & (1 << J)) != 0; if (b7 || !b)
                ClientConfirmed_Arrival = b7;
            J = 8; bool b8 = (iFlag & (1 << J)) != 0; if (b8 || !b)
                SurveyFilled = b8;
            J = 9; bool b9 = (iFlag & (1 << J)) != 0; if (b9 || !b)
                Engine = b9;
            J = 10; bool b10 = (iFlag & (1 << J)) != 0; if (b10 || !b)
                ChnlMgr = b10;
            J = 11; bool b11 = (iFlag & (1 << J)) != 0; if (b11 || !b)
                DirectChnlMgr = b11;
        }

        public bool? NeedSendConfirmLink { get { return _bNeedSendConfirmLink; } set { _bNeedSendConfirmLink = value; } }
        public bool? ClientConfirmed { get { return _bClientConfirmed; } set { _bClientConfirmed = value; } }
        public bool? MadeByCashRegister { get { return _bMadeByCashRegister; } set { _bMadeByCashRegister = value; } }
        public bool? PayOnOtherSystem { get { return _bPayOnOtherSystem; } set { _bPayOnOtherSystem = value; } }
        public bool? NotRefundable { get { return _bNotRefundable; } set { _bNotRefundable = value; } }
        public bool? CallBoxUpdate { get { return _bCallBoxUpdate; } set { _bCallBoxUpdate = value; } }
        public bool? ClientConfirmed_Arrival { get { return _bClientConfirmed_Arrival; } set { _bClientConfirmed_Arrival = value; } }
        public bool? SurveyFilled { get { return _bSurveyFilled; } set { _bSurveyFilled = value; } }
        public bool? Engine { get { return _bEngine; } set { _bEngine = value; } }
        public bool? ChnlMgr { get { return _bChnlMgr; } set { _bChnlMgr = value; } }
        public bool? DirectChnlMgr { get { return _bDirectChnlMgr; } set { _bDirectChnlMgr = value; } }

        /// <summary>
        /// Compares all eleven nullable flags, so null and false count as different. Obj must be an
        /// ExtFlags: a different type throws on the cast, and a null Obj throws on the first
        /// property read.
        /// </summary>
        public override bool Equals(object Obj)
        {
            ExtFlags _ExtFlags = (ExtFlags)Obj;
            if (_ExtFlags.ClientConfirmed != ClientConfirmed)
                return false;
            if (_ExtFlags.MadeByCashRegister != MadeByCashRegister)
                return false;
            if (_ExtFlags.NeedSendConfirmLink != NeedSendConfirmLink)
                return false;
            if (_ExtFlags.NotRefundable != NotRefundable)
                return false;
            if (_ExtFlags.PayOnOtherSystem != PayOnOtherSystem)
                return false;
            if (_ExtFlags.CallBoxUpdate != CallBoxUpdate)
                return false;
            if (_ExtFlags.ClientConfirmed_Arrival != ClientConfirmed_Arrival)
                return false;
            if (_ExtFlags.SurveyFilled != SurveyFilled)
                return false;
            if (_ExtFlags.Engine != Engine)
                return false;
            if (_ExtFlags.ChnlMgr != ChnlMgr)
                return false;
            if (_ExtFlags.DirectChnlMgr != DirectChnlMgr)
                return false;
            return true;
        }

        /// <summary>
        /// Sets bit J only for flags that are exactly true, so null and false both give 0. Bit 0 is
        /// never set. Feeding the result back into the constructor therefore turns every null into
        /// false. For example, ClientConfirmed true with all other flags null gives 1 &lt;&lt; 2 =
        /// 4.
        /// </summary>
        public Int32 BitsFlag
        {
            get
            {
                Int32 BitsFlag = 0;
                Int32 J = 1;

                if (NeedSendConfirmLink != null)
                    if (NeedSendConfirmLink == true)
                        BitsFlag |= 1 << J;

                J = 2;
                if (ClientConfirmed != null)
                    if (ClientConfirmed == true)
                        BitsFlag |= 1 << J;

                J = 3;
                if (MadeByCashRegister != null)
                    if (MadeByCashRegister == true)
                        BitsFlag |= 1 << J;

                J = 4;
                if (PayOnOtherSystem != null)
                    if (PayOnOtherSystem == true)
                        BitsFlag |= 1 << J;

                J = 5;
                if (NotRefundable != null)
                    if (NotRefundable == true)
                        BitsFlag |= 1 << J;

                J = 6;
                if (CallBoxUpdate != null)
                    if (CallBoxUpdate == true)
                        BitsFlag |= 1 << J;

                J = 7;
                if (ClientConfirmed_Arrival != null)
                    if (ClientConfirmed_Arrival == true)
                        BitsFlag |= 1 << J;

                J = 8;
                if (SurveyFilled != null)
                    if (SurveyFilled == true)
                        BitsFlag |= 1 << J;

                J = 9;
                if (Engine != null)
                    if (Engine == true)
                        BitsFlag |= 1 << J;


                J = 10;
                if (ChnlMgr != null)
                    if (ChnlMgr == true)
                        BitsFlag |= 1 << J;

                J = 11;
                if (DirectChnlMgr != null)
                    if (DirectChnlMgr == true)
                        BitsFlag |= 1 << J;

                return BitsFlag;
            }
        }
    }

    /// <summary>
    /// Builds a QR code bitmap from text and can return it as base64-encoded JPEG bytes.
    /// </summary>
    public class EzBarcode
    {
        private System.Drawing.Bitmap _Image;

        /// <summary>
        /// Encodes the text with error-correction level Q and renders each QR module as 20 pixels.
        /// The bitmap replaces any previous Image.
        /// </summary>
        public void Generate(string Text)
        {
            var generator = new QRCoder.QRCodeGenerator();
            var qrCodeData = generator.CreateQrCode(Text, QRCoder.QRCodeGenerator.ECCLevel.Q);
            var qrCode = new QRCoder.QRCode(qrCodeData);
            Image = qrCode.GetGraphic(20);
        }

        public System.Drawing.Bitmap Image { get { return _Image; } set { _Image = value; } }

        /// <summary>
        /// Image must already be set, either by Generate or directly. The bitmap is encoded as JPEG
        /// in memory and then converted to a base64 string, which is returned without a data-URI
        /// prefix.
        /// </summary>
        public string ImageAsString()
        {
            using (MemoryStream m = new MemoryStream())
            {
                Image.Save(m, ImageFormat.Jpeg);
                byte[] imageBytes = m.ToArray();
                return Convert.ToBase64String(imageBytes);
            }
        }
    }

    /// <summary>
    /// Event payload pairing a table name with its rows as a DataTable.
    /// </summary>
    public class TableReplicationEventArgs : EventArgs
    {
        public string Table { get; set; }
        public DataTable Data { get; set; }
    }

    /// <summary>
    /// Root of a three-level meal report: a list of days, each day holding rooms in a string-keyed
    /// dictionary, and each room holding a list of meals.
    /// </summary>
    public class CMealsRpt
    {
        public List<CMealsRpt_Day> lstDays = new List<CMealsRpt_Day>();
    }

    public class CMealsRpt_Day
    {
        public DateTime dtDate;
        public Dictionary<string, CMealsRpt_Room> dicRooms = new Dictionary<string, CMealsRpt_Room>();

        public CMealsRpt_Day(DateTime a_dtDate)
        {
            dtDate = a_dtDate;
        }
    }

    public class CMealsRpt_Room
    {
        public Int32 iSubItemId;
        public Int16 iRoomId;
        public String sSubItemName;
        public String sRoomName;
        public Int32 iOrderId;
        public Int32 iClientId;
        public String sClientName;
        /// <summary>
        /// Joins order, sub item and room with '~'. For example, order 120, sub item 7 and room 3
        /// give "120~7~3".
        /// </summary>
        public string sKey { get { return String.Format("{0}~{1}~{2}", iOrderId, iSubItemId, iRoomId); } }
        public String sKitchenRemark = "";
        public String sORemark = "";
        public String sOPrivateRemark = "";
        public List<CMealRpt_Meal> lstMeals = new List<CMealRpt_Meal>();
    }

    public class CMealRpt_Meal
    {
        public Int16 iMealId;
        public String sMealDesc;
        public Int16 iAdults;
        public Int16 iChilds;
        public Int16 iInfants;
        public String sRemark = "";
    }

    /// <summary>
    /// Rate settings for rooms and extras that round-trip through a '*'-separated string in the
    /// fixed order rooms level, rooms diff, extras level, extras diff, reservation discount.
    /// </summary>
    public class BCRateConfig
    {
        public Int32 iPriceLevel_Rooms;
        public decimal cDiff_Rooms;

        public Int32 iPriceLevel_Extras;
        public decimal cDiff_Extras;

        public decimal cResDiscount; //percent
        /// <summary>
        /// Produces for example "2*10.5*3*0*5". Decimals are formatted with the current culture, so
        /// FromString should parse under the same culture.
        /// </summary>
        public override string ToString()
        {
            string s = "";
            try
            {
                s+= iPriceLevel_Rooms;
                s += "*";
                s += cDiff_Rooms;
                s += "*";
                s += iPriceLevel_Extras;
                s += "*";
                s += cDiff_Extras;
                s += "*";
                s += this.cResDiscount;
            }
            catch (Exception)
            {
                s = "";
            }
            return s;
        }

        /// <summary>
        /// Parses the five '*'-separated parts in the order ToString writes them. Every exception
        /// is swallowed. Fields assigned before the failing part keep their new values, and later
        /// fields keep their old ones. Fewer than five parts fails at the first missing index.
        /// </summary>
        public void FromString(string sValue)
        {
            try
            {
                string[] s = sValue.Split(Convert.ToChar("*"));
                iPriceLevel_Rooms = Convert.ToInt32(s[0]);
                cDiff_Rooms = Convert.ToDecimal(s[1]);
                iPriceLevel_Extras = Convert.ToInt32(s[2]);
                cDiff_Extras = Convert.ToDecimal(s[3]);
                cResDiscount = Convert.ToDecimal(s[4]);

            }
            catch (Exception)
            {

            }
        }
    }
    /// <summary>
    /// One price-list line for a sub item, with stored base rates and read-only properties that
    /// combine them into prices for each occupancy.
    /// </summary>
    public class BCSIPriceLine
    {
        public Int16 iItemId;
        public Int32 iSubItemId;
        public Int32 iLineId;
        public DateTime dtStart = Convert.ToDateTime("2001-01-01");
        public DateTime dtEnd = Convert.ToDateTime("2001-01-01");
        public Boolean bActive = true;
        public Int16 iPriceLevel;
        public Int16 iCurrency;

        public eBoardBase_t eBoardBase = eBoardBase_t.RoomOnly; //Room Only,BB,HB,FB,AllInclusive,UltraAllInclusive
        public Int16 iSpeciaBoardBase = Convert.ToInt16(eBoardBase_t.SpecialBoard);
        public String sSpeciaBoardBase = "";

        // currency, dblMidWeek, dblWeekEnd, dblAddAdult(*Unit to be saved and Adult price will be calcuclated*)
        // dblChild, dblInfant, dblOneNightMidWeek, dblOneNightWeekend
        //SngleWeekEnd, sngleMidWeek, SingleOneNight
        public decimal cWeekEnd;
        public decimal cMidWeek;
        public decimal cAddAdult;
        public decimal cAddAdult_Weekend;
        public decimal cChild;
        public decimal cChild_Weekend;
        public decimal cInfant;
        public decimal cOneNightMidWeek;
        public decimal cOneNightWeekend;
        public decimal cSingle_MidWeek;
        public decimal cSingle_MidWeek_OneNight;
        public decimal cSingle_WeekEnd;
        public decimal cSingle_WeekEnd_OneNight;

        //Daily Residence Sigle, Daily Residence
        public decimal cDailyRes_Single;
        public decimal cDailyRes;

        public decimal cMonthlyRate;
        public decimal cPersonRate;
        public decimal cSecondExtraAdult_MidWeek;
        public decimal cSecondExtraAdult_Weekend;
        public decimal cSaparateRoom_3Childs;
        public decimal cSaparateRoom_3Childs_Weekend;

        public Int16 iAdultsIncInPrice;
        public Int32 iUpdateBy;
        public Boolean bHolidayPriceList;

        public decimal cDbl_MidWeek { get { return cMidWeek; } }
        /// <summary>
        /// A single price of zero or below falls back to the double price. For example,
        /// cSingle_MidWeek 0 and cMidWeek 400 give 400.
        /// </summary>
        public decimal cSngl_MidWeek { get { return (cSingle_MidWeek > 0) ? cSingle_MidWeek : cMidWeek; } }
        public decimal cTriple_MidWeek { get { return cMidWeek + cAddAdult; } }
        /// <summary>
        /// The fourth adult uses the second-extra-adult price when it is positive, otherwise the
        /// ordinary extra-adult price again. For example, cMidWeek 400 and cAddAdult 100 give 600,
        /// and with cSecondExtraAdult_MidWeek 80 they give 580.
        /// </summary>
        public decimal cQuatro_MidWeek { get { return cMidWeek + cAddAdult + ((cSecondExtraAdult_MidWeek > 0) ? cSecondExtraAdult_MidWeek : cAddAdult); } }

        public decimal cDbl_1Child_MidWeek { get { return cMidWeek + cChild; } }
        /// <summary>
        /// For example, cMidWeek 400 and cChild 50 give 500.
        /// </summary>
        public decimal cDbl_2Child_MidWeek { get { return cMidWeek + (2 * cChild); } }

        public decimal cDbl_WeekEnd { get { return cWeekEnd; } }
        public decimal cSngl_WeekEnd { get { return (cSingle_WeekEnd > 0) ? cSingle_WeekEnd : cWeekEnd; } }
        /// <summary>
        /// Weekend combinations use the weekend-specific extra-adult and child rates, not the
        /// midweek ones.
        /// </summary>
        public decimal cTriple_WeekEnd { get { return cWeekEnd + cAddAdult_Weekend; } }
        public decimal cQuatro_WeekEnd { get { return cWeekEnd + cAddAdult_Weekend + ((cSecondExtraAdult_Weekend > 0) ? cSecondExtraAdult_Weekend : cAddAdult_Weekend); } }

        public decimal cDbl_1Child_WeekEnd { get { return cWeekEnd + cChild_Weekend; } }
        public decimal cDbl_2Child_WeekEnd { get { return cWeekEnd + (2 * cChild_Weekend); } }


        /// <summary>
        /// Zeroes the ids, currency, price level, included adults and all stored rates except the
        /// monthly and person rates, and resets the board base to RoomOnly. iItemId, the dates,
        /// bActive, the special board fields, iUpdateBy and bHolidayPriceList are left unchanged.
        /// </summary>
        public void Clear()
        {
            iLineId = iSubItemId = 0; iCurrency = iPriceLevel = iAdultsIncInPrice = 0; eBoardBase = eBoardBase_t.RoomOnly;
            cSingle_MidWeek_OneNight = cSingle_WeekEnd_OneNight = cWeekEnd = cMidWeek = cAddAdult = cChild = cInfant = cOneNightMidWeek = cOneNightWeekend = cSingle_MidWeek = cSingle_WeekEnd = cDailyRes_Single = cDailyRes = cAddAdult_Weekend = cChild_Weekend = Convert.ToDecimal(0);
            cSecondExtraAdult_MidWeek = cSecondExtraAdult_Weekend = cSaparateRoom_3Childs = cSaparateRoom_3Childs_Weekend = Convert.ToDecimal(0);
        }

        /// <summary>
        /// Two lines are equal when their midweek and weekend rates match. All other fields are
        /// ignored. The argument must be a BCSIPriceLine, or the cast throws.
        /// </summary>
        public override bool Equals(Object PriceLine) 
        { 
            Boolean bEqual = true;
            if (cMidWeek != ((BCSIPriceLine)PriceLine).cMidWeek) bEqual = false;
            if (bEqual && cWeekEnd != ((BCSIPriceLine)PriceLine).cWeekEnd) bEqual = false;
            return bEqual; 
        }


        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    /// <summary>
    /// Rooming list for a single order line: header values plus lines grouped into bulks by date,
    /// with totals summed across all bulks.
    /// </summary>
    public class RoomingList
    {
        public Int16 iItemId;
        public Int32 iOrderId;
        public eOrderLineType_t eLineType;
        public Int16 iPriceLevel;
        public eTariffType_t eTariffType;
        public eBoardBase_t eBoardBase;
        public string sSeats;
        public Int16 iCurrency;
        public Int32 iClientId;
        public Boolean bClientNoVat;
        public Boolean bPriceWithNoVat;

        public List<CRoomingList_BulkLine> lstBulks;

        /// <summary>
        /// Seeded from the lines of the first bulk, then lowered by any earlier line in later
        /// bulks. An empty lstBulks returns 2001-01-01, and lstBulks must not be null, as
        /// LoadFromDB ensures once it has started.
        /// </summary>
        public DateTime dtStart
        {
            get
            {
                DateTime _dtStart = Convert.ToDateTime("2001-01-01");
                for (int I = 0; I < lstBulks.Count; I++)
                {
                    CRoomingList_BulkLine B = lstBulks[I];
                    for (int J = 0; J < B.lstLines.Count; J++)
                    {
                        CRoomingListLine L = B.lstLines[J];
                        if (I == 0)
                            _dtStart = L.dtStart;
                        else
                            if (_dtStart > L.dtStart)
                            _dtStart = L.dtStart;
                    }
                }
                return _dtStart;
            }
        }

        /// <summary>
        /// Mirror of dtStart: seeded from the first bulk, then raised by any later end date. An
        /// empty list returns 2001-01-01.
        /// </summary>
        public DateTime dtEnd
        {
            get
            {
                DateTime _dtEnd = Convert.ToDateTime("2001-01-01");
                for (int I = 0; I < lstBulks.Count; I++)
                {
                    CRoomingList_BulkLine B = lstBulks[I];
                    for (int J = 0; J < B.lstLines.Count; J++)
                    {
                        CRoomingListLine L = B.lstLines[J];
                        if (I == 0)
                            _dtEnd = L.dtEnd;
                        else
                            if (_dtEnd < L.dtEnd)
                            _dtEnd = L.dtEnd;
                    }
                }
                return _dtEnd;
            }
        }

        /// <summary>
        /// Sums adults over every line of every bulk into an Int16. Unless compiled as checked, a
        /// total above 32767 wraps around. iChilds and iInfants follow the same pattern.
        /// </summary>
        public Int16 iAdults
        {
            get
            {
                Int16 _iAdults = 0;
                foreach (CRoomingList_BulkLine B in lstBulks)
                    for (int J = 0; J < B.lstLines.Count; J++)
                    {
                        CRoomingListLine L = B.lstLines[J];
                        _iAdults += L.iAdults;
                    }
                return _iAdults;
            }
        }

        public Int16 iChilds
        {
            get
            {
                Int16 _iChilds = 0;
                foreach (CRoomingList_BulkLine B in lstBulks)
                    for (int J = 0; J < B.lstLines.Count; J++)
                    {
                        CRoomingListLine L = B.lstLines[J];
                        _iChilds += L.iChilds;
                    }
                return _iChilds;
            }
        }

        public Int16 iInfants
        {
            get
            {
                Int16 _iInfants = 0;
                foreach (CRoomingList_BulkLine B in lstBulks)
                    for (int J = 0; J < B.lstLines.Count; J++)
                    {
                        CRoomingListLine L = B.lstLines[J];
                        _iInfants += L.iInfants;
                    }
                return _iInfants;
            }
        }

        /// <summary>
        /// Total of the stored line prices. It does not recompute anything from unit price or
        /// discount.
        /// </summary>
        public decimal cPrice
        {
            get
            {
                decimal _cPrice = new decimal();
                foreach (CRoomingList_BulkLine B in lstBulks)
                    for (int J = 0; J < B.lstLines.Count; J++)
                    {
                        CRoomingListLine L = B.lstLines[J];
                        _cPrice += L.cPrice;
                    }
                return _cPrice;
            }
        }

        public string sGroupName = "";

        /// <summary>
        /// Loads the header, then the lines, then the night-price text for each line, and returns
        /// false if any step throws. After a failure, lstBulks keeps whatever bulks were built
        /// before the error.
        /// </summary>
        public bool LoadFromDB(BCDBInterface Data, Int16 a_iItemId, Int32 a_iOrderId, eOrderLineType_t a_eLineType)
        {
            iItemId = a_iItemId; iOrderId = a_iOrderId; eLineType = a_eLineType; lstBulks = null;
            CRoomingListLine _L;
            CRoomingList_BulkLine _B = null;
            DateTime _dtStart = Convert.ToDateTime("2001-01-01");
            DateTime _dtEnd = Convert.ToDateTime("2001-01-01");
            bool bOk = true;
            try
            {
                lstBulks = new List<CRoomingList_BulkLine>();
                // Only the first header row is used. An empty result throws and is caught below.
                DataRow R = Data.dsRoomingListHeader(a_iItemId, a_iOrderId, a_eLineType).Tables[0].Rows[0];
                iPriceLevel = Convert.ToInt16(R["iPriceLevel"]);
                // The stored value 255 is mapped to -1 in the Int16 field.
                if (iPriceLevel == 255) iPriceLevel = -1;
                eBoardBase = (eBoardBase_t)Convert.ToInt32(R["iBoardBase"]);
                sSeats = R["sSeats"].ToString();
                eTariffType = (eTariffType_t)Convert.ToInt32(R["iTariffType"]);
                iCurrency = Convert.ToInt16(R["iCurrency"]);
                bClientNoVat = Convert.ToBoolean(R["bNoVat"]);
                iClientId = Convert.ToInt32(R["iClientId"]);
                sGroupName = R["sGroupName"].ToString();
                // An empty group name falls back to the client's full name, looked up under the
                // parent item of this item.
                if (sGroupName == "") sGroupName = Data.ClientLight(Data.Item(a_iItemId).iParentItemId, iClientId).sFullName;
                bPriceWithNoVat = Convert.ToBoolean(R["bPriceWithNoVat"]);
                DataView DV = Data.dsRoomingList(a_iItemId, a_iOrderId, a_eLineType).Tables[0].DefaultView;
                // Sorting by dtStart and dtEnd first places every line with the same date pair
                // next to each other. The bulk grouping below depends on that order.
                DV.Sort = "dtStart, dtEnd, iSort2, iBlockSort, iSubItemId, iResLineId";
                DataRowView DR; CResNightPriceList _CResNightPriceList;
                for (int J = 0; J < DV.Count; J++)
                {
                    DR = DV[J];
                    _L = new CRoomingListLine();
                    _L.iItemId = Convert.ToInt16(DR["iItemId"]);
                    _L.iReservationsLineId = Convert.ToInt32(DR["iLineId"]);
                    _L.iResLineId = Convert.ToInt16(DR["iResLineId"]);
                    _L.iSubItemId = Convert.ToInt32(DR["iSubItemId"]);
                    _L.iRoomId = Convert.ToInt16(DR["iRoomId"]);
                    _L.bBlock = Convert.ToBoolean(DR["bBlock"]);
                    _L.eBoardBase = (eBoardBase_t)Convert.ToInt32(DR["iBoardBase"]);
                    _L.sSeats = DR["sSeats"].ToString();
                    _L.iAdults = Convert.ToInt16(DR["iAdults"]);
                    _L.iChilds = Convert.ToInt16(DR["iChilds"]);
                    _L.iInfants = Convert.ToInt16(DR["iInfants"]);
                    _L.cUnitPrice = Convert.ToDecimal(DR["cUnitPrice"]);
                    _L.cDiscount = Convert.ToDecimal(DR["cDiscount"]);
                    _L.cPrice = Convert.ToDecimal(DR["cPrice"]);
                    _L.sClientName = DR["sClientName"].ToString();
                    _L.bStaff = Convert.ToBoolean(DR["bStaff"]);
                    _L.eNoVat = (eNoVat_t)Convert.ToInt32(DR["iNoVat"]);
                    _L.sSubItemName = DR["sSubItemName"].ToString();
                    _L.sRoomName = DR["sRoomName"].ToString();
                    _L.dtStart = Convert.ToDateTime(DR["dtStart"]);
                    _L.dtEnd = Convert.ToDateTime(DR["dtEnd"]);
                    _L.bCoupon = Convert.ToBoolean(DR["bCoupon"]);
                    _L.iRoomStatus = Convert.ToInt16(DR["iRoomStatus"]);
                    _L.iClientId = Convert.ToInt32(DR["iClientId"]);
                    _L.sRemark = DR["sRemark"].ToString();
                    _L.sOperationRemark = DR["sOperationRemark"].ToString();
                    _L.bNightPrice = Convert.ToInt32(DR["iNightPrice"]) > 0;
                    _L.bPaid = Convert.ToBoolean(DR["bPaid"]);
                    #region Check-in + Check-Out times
                    // The check-in and check-out columns are read separately, so if one is missing
                    // or unreadable the line keeps its default time and loading continues.
                    try
                    {
                        _L.sCheckInTime = DR["sCheckInTime"].ToString();
                    }
                    catch (Exception) { }
                    try
                    {
                        _L.sCheckOutTime = DR["sCheckOutTime"].ToString();
                    }
                    catch (Exception) { }
                    #endregion Check-in + Check-Out times
                    // A new bulk opens whenever the date pair changes from the previous row. For
                    // example, sorted rows dated 1–3, 1–3 and 1–5 produce two bulks, holding two
                    // lines and one line.
                    if (_L.dtStart != _dtStart || _L.dtEnd != _dtEnd)
                    {
                        _B = new CRoomingList_BulkLine();
                        _B.lstLines = new List<CRoomingListLine>();
                        lstBulks.Add(_B);
                        _dtStart = _B.dtStart = _L.dtStart;
                        _dtEnd = _B.dtEnd = _L.dtEnd;
                    }

                    _B.lstLines.Add(_L);
                }

                // A single list object is reused for every night-priced line and cleared before
                // each one, so each line's text reflects only its own nights.
                _CResNightPriceList = new CResNightPriceList(Data); _CResNightPriceList.lst = new List<CResNightPrice>();
                foreach (CRoomingList_BulkLine _CRoomingList_BulkLine in lstBulks)
                    foreach (CRoomingListLine _CRoomingListLine in _CRoomingList_BulkLine.lstLines)
                        if (_CRoomingListLine.bNightPrice)
                        {
                            _CResNightPriceList.lst.Clear();
                            // Only active night entries are included, ordered by night index so
                            // the resulting text follows the order of the nights.
                            foreach (bxResNightPrice _bxResNightPrice in Data.ResNightPrice(_CRoomingListLine.iItemId, _CRoomingListLine.iReservationsLineId).Where(N => N.bActive).OrderBy(N => N.iNightIndex).ToList())
                            {
                                CResNightPrice _CResNightPrice = new CResNightPrice();
                                _CResNightPrice.iItemId = (Int16)_bxResNightPrice.iItemId;
                                _CResNightPrice.iReservationsLineId = _bxResNightPrice.iReservationsLineId;
                                _CResNightPrice.iIndex = _bxResNightPrice.iNightIndex;
                                _CResNightPrice.iAdults = _bxResNightPrice.iAdults;
                                _CResNightPrice.iChilds = _bxResNightPrice.iChilds;
                                _CResNightPrice.iInfants = _bxResNightPrice.iInfants;
                                _CResNightPrice.cPrice = _bxResNightPrice.cPrice;
                                _CResNightPrice.eBoardBase = (eBoardBase_t)_bxResNightPrice.iBoardBase;
                                try { _CResNightPrice.sSeats = _bxResNightPrice.sSeats; }
                                catch (Exception) { }
                                _CResNightPriceList.lst.Add(_CResNightPrice);
                            }
                            // Stores the list's string form on the line. Lines without night
                            // pricing keep their default sNightPrice.
                            _CRoomingListLine.sNightPrice = _CResNightPriceList.ToString();
                        }

            }
            catch (Exception _eErr)
            {
                bOk = false;
                // The error is logged under the name CRoomingList.LoadFromDB rather than this
                // class name.
                CLogger.LogErr("CRoomingList.LoadFromDB", _eErr);
            }
            return bOk;
        }

        #region Group filters

        public String sFilter_sClientName = "";
        public String sFilter_Adults = "";
        public String sFilter_Childs = "";
        public Int32 iFilter_SubItemId;
        public Int32 iFilter_RoomId;

        #endregion Group filters

    }

    /// <summary>
    /// Group of rooming lines that share one start and end date, as built by
    /// RoomingList.LoadFromDB.
    /// </summary>
    public class CRoomingList_BulkLine
    {
        public DateTime dtStart;
        public DateTime dtEnd;
        public List<CRoomingListLine> lstLines;
    }

    /// <summary>
    /// Compact key for an order line with a signature flag, converted to and from a string through
    /// CStringFactory and CStringReader.
    /// </summary>
    public class OrderKeyPlus
    {
        public Int16 iItemId;
        public Int32 iOrderId;
        public Int16 iLineType;
        public Int32 iReservationLineId;
        public bool bSignature;

        /// <summary>
        /// Fields are pushed in a fixed order: item, order, line type, reservation line, signature.
        /// FromString must pop them in the same order and with matching types.
        /// </summary>
        public override string ToString()
        {
            var RV = new CStringFactory();
            RV.Push(iItemId);
            RV.Push(iOrderId);
            RV.Push(iLineType);
            RV.Push(iReservationLineId);
            RV.Push(bSignature);
            return RV.GetString();
        }

        /// <summary>
        /// Pops short, int, short, int and bool in the order ToString pushes them. Changing either
        /// method alone breaks the round trip.
        /// </summary>
        public static OrderKeyPlus FromString(string Value)
        {
            CStringReader _CStringReader = new CStringReader(Value);
            return new OrderKeyPlus { iItemId = _CStringReader.Pop_Short(), iOrderId = _CStringReader.Pop_Int(), iLineType = _CStringReader.Pop_Short(), iReservationLineId = _CStringReader.Pop_Int(), bSignature = _CStringReader.Pop_Bool() };
        }

    }
}
