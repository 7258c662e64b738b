/*
 * Builds a per-day meal forecast of adults, children and infants for one item's dining room and
 * kitchen. Init fixes the date range, grouping and meal columns and creates empty day nodes. Fill
 * then reads reservation lines, night prices, meal plans, board bases and added-meal records, adds
 * counts to per-day lines through _GetLine and AddMeal, and writes XlsLines. GetXml, GetXml_2,
 * Fill_CMealsRpt and FillRptStruct afterwards read the filled aDates by day position. Each line
 * holds one meal cell per header, so a header's position indexes counts everywhere.
 */
using EldeTro;
using RalteRia.Data.Entity;
using RalteRia.Data.Types;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Xml;
using eBoardBase_t = EldeTro.eBoardBase_t;

namespace GalvaRix
{
    /// <summary>
    /// An instance carries state from call to call. The meal headers come from the first Init only.
    /// Client names and the kitchen-remark tracking live as long as the instance. Fill rebuilds the
    /// order cache but adds to the day lines it finds in _Data. The expected order is Init, then
    /// Fill, then one or more output methods. Calling Fill twice without a new Init counts the same
    /// meals twice.
    /// </summary>
    public class CDinningRoomRpt2
    {


        /// <summary>
        /// Every query in this class goes through this interface. The constructor sets it once and
        /// no method here replaces it, so the item id passed to Init must belong to the data this
        /// interface reaches.
        /// </summary>
        BCDBInterface _DBInterface;

        /// <summary>
        /// The meal columns of the report. A header's position in lstMealsHeader is the index into
        /// every line's aaMeals and into the XML Meal nodes. NewLine sizes aaMeals from this list,
        /// so the list must not change between Fill and the output methods or the indexes stop
        /// matching.
        /// </summary>
        CMealsTypes _MealsTyps;
        /// <summary>
        /// Read-only access to the meal headers, so callers can label columns in the same order in
        /// which the counts are stored and written.
        /// </summary>
        public CMealsTypes MealsTyps
        {
            get
            {
                return _MealsTyps;
            }
        }


        /// <summary>
        /// Day nodes read by position, where index 0 is _dtStart and each next index is one day
        /// later. Init fills it with empty nodes. Fill replaces it with the nodes from _Data, so
        /// before Fill has run, every node here has an empty lstValues.
        /// </summary>
        public List<CDinningRoomRpt_DateNode> aDates;
        /// <summary>
        /// Quoted comma-separated rows built at the end of Fill, with the header row first. It is
        /// null when building the rows threw, and it stays unset until Fill reaches that step.
        /// </summary>
        public List<string> XlsLines;

        /// <summary>
        /// Day nodes keyed by date; Fill writes lines only into these through _GetLine. A date that
        /// is not a key here gets no line, so meals aimed at the day before _dtStart or past the
        /// last day slot are dropped without error.
        /// </summary>
        Dictionary<DateTime, CDinningRoomRpt_DateNode> _Data;

        /// <summary>
        /// Report range. The output methods loop from _dtStart up to, but not including, _dtEnd.
        /// Init uses _dtEnd to size the day slots.
        /// </summary>
        DateTime _dtStart;
        DateTime _dtEnd;
        /// <summary>
        /// Number of day slots built by Init. ByRoom gets one more than the other groupings so that
        /// the day after the last report day exists.
        /// </summary>
        int _iDays;
        /// <summary>
        /// Grouping chosen in Init. It decides the key that _GetLine matches lines on, which client
        /// a line names, whether room names are loaded, and which XML layout GetXml writes.
        /// </summary>
        eDinningRoomGroupBy_t _eGroupBy;

        System.Collections.ArrayList _lstRooms;
        System.Data.DataSet _dsSubItems;
        System.Data.DataSet _dsRoomNames;
        /// <summary>
        /// Item whose reservations, meal codes, special boards, seat settings, rooms and kitchen
        /// remarks are read.
        /// </summary>
        short _iItemId;

        CClientLight _C;
        Reaturante_Seats.CResturante_Seats _Seats;

        /// <summary>
        /// Order headers keyed by OrderKey, so each order is read at most once per Fill. Fill
        /// starts a new dictionary on every call, so order changes between calls are seen.
        /// </summary>
        Dictionary<string, EldeTro.Cache.bxOrders> _Orders;
        /// <summary>
        /// Maps a client id to its display name for the life of the instance. The value stored the
        /// first time an id is seen is reused by every later line and every later Fill. That value
        /// is the full name, or an empty string when that Fill did not want names.
        /// </summary>
        Dictionary<int, string> _lstClienNames = new Dictionary<int, string>();
        /// <summary>
        /// Seat settings keyed by meal extra type. Init_Seat_Settings loads them the first time an
        /// output step needs a seat start time. A missing key yields an empty hour or time.
        /// </summary>
        Dictionary<short, CResturante_Seat_Settings> _Seat_Settings;

        /// <summary>
        /// Date of the last WriteKitchenRemark_To_Xml call. It starts ten years before the current
        /// time, so the first call normally sees a new date and clears the id list.
        /// </summary>
        DateTime _dtLast_WriteKitchenRemark = DateTime.Now.AddYears(-10);
        /// <summary>
        /// Order ids whose kitchen remark has already been written under
        /// _dtLast_WriteKitchenRemark. It stops the same order's remark from being written twice
        /// for one date when the order has several rows that day.
        /// </summary>
        List<int> _lstOrderIds_WriteKitchenRemark = new List<int>();

        /// <summary>
        /// Only stores the data interface. Init must run before Fill, and Fill before any output
        /// method, because those methods read _MealsTyps, _Data and aDates.
        /// </summary>
        public CDinningRoomRpt2(BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
        }

        public void Init(short iItemId, EldeTro.eLang_t eLang, eDinningRoomGroupBy_t a_eGroupBy, DateTime a_dtStart, DateTime a_dtEnd)
        {
            // Meal filter for the single-meal layout: extra type 1 with id 0, the pair that Fill's
            // board-base path uses for the breakfast column. Other groupings pass 0 and 0, and the
            // full Init reads the filter only for ByRoomSingleMeal.
            int iExtraType = a_eGroupBy == eDinningRoomGroupBy_t.ByRoomSingleMeal ? 1 : 0;
            int iExtraId = 0;
            Init(iItemId, eLang, a_eGroupBy, a_dtStart, a_dtEnd, iExtraType, iExtraId);
        }

        /// <summary>
        /// Sets the range and grouping, loads the meal headers once, and builds fresh empty day
        /// nodes. The nodes are new objects, so a new Init drops every line an earlier Fill made.
        /// </summary>
        public void Init(short iItemId, EldeTro.eLang_t eLang, eDinningRoomGroupBy_t a_eGroupBy, DateTime a_dtStart, DateTime a_dtEnd, int iExtraType, int iExtraId)
        {

            _iItemId = iItemId;
            _dtStart = a_dtStart;
            _dtEnd = a_dtEnd;
            _eGroupBy = a_eGroupBy;

            // Headers load only while _MealsTyps is null. Later Init calls keep the first headers
            // even when eLang, the grouping or the meal filter differs, which also means the
            // single-meal trimming happens only on a first Init.
            if (_MealsTyps == null)
            {
                _MealsTyps = new CMealsTypes();
                // ByRoom loads the dining-room header set and every other grouping loads the
                // kitchen set. The date passed is the current time, not the report range.
                _MealsTyps.Fill(iItemId, _DBInterface, eLang, EldeTro.dt.Now(), _eGroupBy == eDinningRoomGroupBy_t.ByRoom ? eRpt_t.DininigRoom : eRpt_t.Kitchen);

                if (_eGroupBy == eDinningRoomGroupBy_t.ByRoomSingleMeal)
                {
                    // Shrinks the headers to one. While more than one is left, the last header is
                    // removed if the first one matches the wanted type and id, otherwise the first
                    // is removed. With A, B, C where B matches: A goes, then C goes, leaving B.
                    // With no match: A goes, then B, leaving C, the last header.
                    while (_MealsTyps.lstMealsHeader.Count > 1)
                    {
                        if (_MealsTyps.lstMealsHeader[0].iExtraType == iExtraType && _MealsTyps.lstMealsHeader[0].iExtraId == iExtraId)
                        {
                            _MealsTyps.lstMealsHeader.RemoveAt(_MealsTyps.lstMealsHeader.Count - 1);
                        }
                        else
                        {
                            _MealsTyps.lstMealsHeader.RemoveAt(0);
                        }
                    }
                }
            }

            if (_eGroupBy == eDinningRoomGroupBy_t.ByRoom)
            {
                // ByRoom gets one extra slot for the day after _dtEnd. Example: start day 10 and
                // end day 12 give three slots (10, 11, 12) here and two slots (10, 11) in the else
                // branch. GetXml and Fill_CMealsRpt read breakfast for the last report day from
                // that extra slot.
                _iDays = (_dtEnd.AddDays(1) - _dtStart).Days;
            }
            else
            {
                // An end on or before the start gives zero or fewer days. The loops below then
                // build no nodes, and every later _GetLine returns null.
                _iDays = (_dtEnd - _dtStart).Days;
            }


            // aDates and _Data get separate node objects with the same dates. Only the _Data nodes
            // receive lines, and Fill copies them into aDates when it finishes the passes.
            aDates = new List<CDinningRoomRpt_DateNode>();
            for (int iDay = 0; iDay < _iDays; iDay++)
            {
                CDinningRoomRpt_DateNode n = new CDinningRoomRpt_DateNode();
                n.dtDate = _dtStart.AddDays(iDay);
                n.lstValues = new List<CDinningRoomRpt2_Line>();
                aDates.Add(n);
            }


            _Data = new Dictionary<DateTime, CDinningRoomRpt_DateNode>();
            for (int iDay = 0; iDay < _iDays; iDay++)
            {
                CDinningRoomRpt_DateNode n = new CDinningRoomRpt_DateNode();
                n.dtDate = _dtStart.AddDays(iDay);
                n.lstValues = new List<CDinningRoomRpt2_Line>();
                _Data.Add(n.dtDate, n);
            }

        }

        /// <summary>
        /// Defaults to loading client names for new lines.
        /// </summary>
        public bool Fill()
        {
            bool bNeedClientName = true;
            return Fill(bNeedClientName);
        }
        /// <summary>
        /// No order filter, no line filter and no caller name. The reservation pass therefore runs,
        /// and per-reservation meal lines are not recorded.
        /// </summary>
        public bool Fill(bool bNeedClientName)
        {
            bool bFilterByOrderId = false;
            int iFilterByOrderId = 0;
            bool bFilterByReservationsLineId = false;
            int iFilterByReservationsLineId = 0;
            string sCaller = "";
            return Fill(bFilterByOrderId, iFilterByOrderId, bFilterByReservationsLineId, iFilterByReservationsLineId, sCaller, bNeedClientName);
        }
        /// <summary>
        /// Keeps client names on while passing the filters and the caller through unchanged.
        /// </summary>
        public bool Fill(bool bFilterByOrderId, int iFilterByOrderId, bool bFilterByReservationsLineId, int iFilterByReservationsLineId, string sCaller)
        {
            bool bNeedClientName = true;
            return Fill(bFilterByOrderId, iFilterByOrderId, bFilterByReservationsLineId, iFilterByReservationsLineId, sCaller, bNeedClientName);
        }
        /// <summary>
        /// Counts meals in two passes and then writes XlsLines. The first pass takes booked meals
        /// from reservation lines through board bases, night prices and meal plans. The second
        /// takes added-meal records. It returns false and logs when something outside the inner try
        /// blocks throws. Lines added before the failure stay in _Data.
        /// </summary>
        public bool Fill(bool bFilterByOrderId, int iFilterByOrderId, bool bFilterByReservationsLineId, int iFilterByReservationsLineId, string sCaller, bool bNeedClientName)
        {

            // Result flag; only the outer catch sets it to false.
            bool b = true;

            CRoomMeal AdultsRoomMeal;

            // Meal code table. It is created and filled on first use in the meal-plan path and
            // then reused for the rest of this Fill call.
            CMealsCodes _mealcode = null;
            // Line that the next meal is added to. It is reassigned before each add and is null
            // whenever the target date has no day slot; every add checks for null first.
            CDinningRoomRpt2_Line _Line = null;

            int iLastOrderId = 0;

            short iExtraId;
            short iExtraType;
            // Special board definitions of the item. They are read only when a board base is at or
            // above SpecialBoard.
            CSpecialBoards SB = new CSpecialBoards(_iItemId, _DBInterface);


            _C = new CClientLight(_DBInterface.WhoAmI(_iItemId).iClientsItemId, _DBInterface);
            _Seats = new Reaturante_Seats.CResturante_Seats(_DBInterface);
            _Orders = new Dictionary<string, EldeTro.Cache.bxOrders>();
            // Working values for the current line and date. They are set from the reservation
            // line, with the order as fallback, and a night price for that date can then override
            // them.
            short iAdults = 0;
            short iChilds = 0;
            short iInfants = 0;
            string sSeats = "";
            int iBoardBase = 0;
            bool bisRstSched = false;

            // The caller name "Restaurant" turns on per-reservation meal lines in AddMeal. Adding
            // an order filter also sets bisRstSched, which skips the reservation pass, so only
            // that order's added meals are counted.
            bool bIsResturanteSchedual = false;
            if (sCaller == "Restaurant")
            {
                bIsResturanteSchedual = true;
                if (bFilterByOrderId)
                {
                    bisRstSched = true;
                }

            }


            try
            {
                EldeTro.Cache.bxOrders order = null;
                eDayType_t eDayType = eDayType_t.Other;

                // The window starts one day before the range, so a night before _dtStart can put
                // its breakfast on _dtStart. It also lets a line that ended the day before be
                // recognised as a check-out.
                DateTime dtDateMin0 = _dtStart.AddDays(-1);
                DateTime dtDateMax1 = _dtEnd.AddDays(1);


                // Skipped for restaurant calls filtered by order. Those calls count only the
                // added-meal records below.
                if (!bisRstSched)
                {
                    // Only line type 0 is read. The order filter is not applied in this pass; only
                    // the line-id filter is.
                    var res = _DBInterface.ResLines(_iItemId, dtDateMin0, dtDateMax1).Where(t => t.iLineType == 0).ToList();

                    if (bFilterByReservationsLineId)
                    {
                        res = res.Where(t => t.iLineId == iFilterByReservationsLineId && t.iLineType == 0).ToList();
                    }

                    // Walks every date of the window and checks every line against each date. A
                    // line of N nights is therefore handled once per date that falls inside its
                    // stay.
                    for (DateTime dtDate = dtDateMin0; bisRstSched == false && dtDate <= dtDateMax1; dtDate = dtDate.AddDays(1))
                    {
                        foreach (EldeTro.Cache.bxReservations iRes in res)
                        {

                            // A line counts only when its line status and its order status are
                            // both non-zero.
                            if (iRes.iLineStatus != 0 && iRes.iLineType == 0 && iRes.iStatus != 0)
                            {
                                // Start and end are truncated to whole days and written back into
                                // the record objects, so the equality tests below compare days.
                                // Any later reader of these same objects sees the truncated
                                // values.
                                iRes.dtStart = iRes.dtStart.Date;
                                iRes.dtEnd = iRes.dtEnd.Date;
                                // True only when the line ended the day before _dtStart and dtDate
                                // is _dtStart. Example: range from day 10, line ending day 9: day
                                // 10 is CheckOutYesturday and every other date is OutOfRange.
                                // Lines that end later are CheckIn on their first day and Other
                                // after that.
                                if ((iRes.dtEnd == _dtStart.AddDays(-1)) && ((iRes.dtEnd == dtDate.AddDays(-1))))
                                {
                                    eDayType = eDayType_t.CheckOutYesturday;
                                }
                                else if (iRes.dtEnd == _dtStart.AddDays(-1))
                                {
                                    // A line that ended the day before the range counts as
                                    // OutOfRange on every date except _dtStart.
                                    eDayType = eDayType_t.OutOfRange;
                                }
                                else if (iRes.dtStart == dtDate)
                                {
                                    // CheckIn is set but the code below treats it like Other; only
                                    // OutOfRange and CheckOutYesturday change behaviour.
                                    eDayType = eDayType_t.CheckIn;
                                }
                                else
                                {
                                    eDayType = eDayType_t.Other;
                                }


                                // A date counts when it lies between the line's start and end,
                                // both inclusive. A CheckOutYesturday date, which is the day after
                                // the end, also counts.
                                if ((iRes.dtStart <= dtDate && dtDate <= iRes.dtEnd) || ((eDayType == eDayType_t.CheckOutYesturday) && (iRes.dtEnd == _dtStart.AddDays(-1))))
                                {
                                    // Lines whose end is before their start are skipped after
                                    // truncation.
                                    if (iRes.dtStart <= iRes.dtEnd)
                                    {

                                        // The order header is read once per Fill and shared by
                                        // every line and added meal of that order.
                                        if (!_Orders.ContainsKey(OrderKey(iRes.iItemId, iRes.iOrderId, iRes.iLineType)))
                                        {
                                            _Orders.Add(OrderKey(iRes.iItemId, iRes.iOrderId, iRes.iLineType), _DBInterface.ResHeader(iRes.iItemId, iRes.iOrderId, iRes.iLineType));
                                        }
                                        order = _Orders[OrderKey(iRes.iItemId, iRes.iOrderId, iRes.iLineType)];

                                        // A positive board base on the line wins; zero or less
                                        // falls back to the order's board base.
                                        iBoardBase = iRes.iBoardBase > 0 ? iRes.iBoardBase : order.iBoardBase;

                                        iAdults = iRes.iAdults;
                                        iChilds = iRes.iChilds;
                                        iInfants = iRes.iInfants;
                                        // Seats come from the line, or from the order when the
                                        // line's seat text is null or empty.
                                        sSeats = string.IsNullOrEmpty(iRes.sSeats) ? order.sSeats : iRes.sSeats;


                                        // Active night prices of the line. The entry whose night
                                        // falls on dtDate overrides the board base when positive,
                                        // the three person counts always, and the seats when not
                                        // empty.
                                        List<EldeTro.Cache.bxResNightPrice> lstNP = (_DBInterface.ResNightPrice(iRes.iItemId, iRes.iLineId)).Where(r => r.bActive).ToList();

                                        if (lstNP.Count > 0)
                                        {
                                            foreach (EldeTro.Cache.bxResNightPrice np in lstNP)
                                            {
                                                if (np.bActive == true)
                                                {
                                                    // A night's date is the line start plus iNightIndex;
                                                    // on a CheckOutYesturday date one more day is added.
                                                    // Example: line from day 10 to day 12, range from
                                                    // day 13: index 2 gives 10 + 2 + 1 = 13, so the
                                                    // night of day 12 supplies the counts.
                                                    if (iRes.dtStart.AddDays(np.iNightIndex + (eDayType == eDayType_t.CheckOutYesturday ? 1 : 0)) == dtDate)
                                                    {

                                                        if (np.iBoardBase > 0)
                                                        {
                                                            iBoardBase = np.iBoardBase;
                                                        }

                                                        // Counts are taken as they are, including zero, so a
                                                        // night price with no adults or children stops any
                                                        // meal being counted for that date.
                                                        iAdults = np.iAdults;
                                                        iChilds = np.iChilds;
                                                        iInfants = np.iInfants;
                                                        if (!string.IsNullOrEmpty(np.sSeats))
                                                        {
                                                            sSeats = np.sSeats;
                                                        }
                                                    }


                                                }

                                            }
                                        }


                                        // A value of -1 means no plan entry matched dtDate, and
                                        // the board-base path below is used. Any other value uses
                                        // the meal-plan path. iSubMealOff holds the plan bits for
                                        // the day after dtDate.
                                        int iAddMealOff = -1;
                                        int iSubMealOff = -1;
                                        // Active meal-plan entries of the line. iMeals is a bit
                                        // mask of the meals for the day that is line start plus
                                        // iIndex.
                                        List<EldeTro.Cache.bxMealsPlan> lstMP = (_DBInterface.MealsPlan(iRes.iItemId, iRes.iLineId)).Where(m => m.bActive).ToList();

                                        if (lstMP.Count > 0)
                                        {
                                            foreach (EldeTro.Cache.bxMealsPlan iMP in lstMP)
                                            {
                                                // OutOfRange dates leave both masks at -1.
                                                if (eDayType != eDayType_t.OutOfRange)
                                                {
                                                    // On a CheckOutYesturday date any active plan sets
                                                    // the add mask to 0, which skips the board-base path
                                                    // and adds nothing for today.
                                                    if (eDayType == eDayType_t.CheckOutYesturday)
                                                    {
                                                        iAddMealOff = 0;
                                                        // Start + iIndex + 1 equals dtDate + 1 exactly when
                                                        // start + iIndex equals dtDate, so the entry for
                                                        // dtDate becomes the next-day mask.
                                                        if (iMP.bActive == true && iRes.dtStart.AddDays(iMP.iIndex + 1) == dtDate.AddDays(1))
                                                        {
                                                            iSubMealOff = iMP.iMeals;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Today's entry, where line start plus iIndex equals
                                                        // dtDate. When several entries match, the last one
                                                        // wins.
                                                        if (iMP.bActive == true && iRes.dtStart.AddDays(iMP.iIndex) == dtDate)
                                                        {
                                                            iAddMealOff = iMP.iMeals;
                                                        }
                                                        // On the line's end date, the entry for the
                                                        // following day is kept as the next-day mask.
                                                        // Example: line from day 10 to day 12: on day 12 the
                                                        // entry with iIndex 3, for day 13, is taken.
                                                        if (iRes.dtEnd == dtDate && iMP.bActive == true && iRes.dtStart.AddDays(iMP.iIndex) == dtDate.AddDays(1))
                                                        {
                                                            iSubMealOff = iMP.iMeals;
                                                        }
                                                    }
                                                }

                                            }
                                        }

                                        // A line for dtDate is found or created before any meal is
                                        // added, so a day in the stay gets a row even when no meal
                                        // lands on it. The meal-plan path adds to this line. It is
                                        // null when dtDate has no slot.
                                        _Line = _GetLine(dtDate, order, iRes, bNeedClientName);


                                        // Without adults and without children nothing is added for
                                        // this date; infants alone do not trigger meals.
                                        if (iAdults > 0 || iChilds > 0)
                                        {
                                            // Board-base path, used when no plan entry matched
                                            // dtDate.
                                            if (iAddMealOff == -1)
                                            {
                                                // Board bases at or above SpecialBoard are special boards.
                                                // Values between RoomOnly and SpecialBoard are read as
                                                // bit flags for BB, HB and BD.
                                                if (iBoardBase < (int)eBoardBase_t.SpecialBoard)
                                                {
                                                    // Board bases of RoomOnly and below add no meals.
                                                    if (iBoardBase > (int)eBoardBase_t.RoomOnly)
                                                    {
                                                        // Breakfast of extra type 1 goes on the next day's
                                                        // line, or on dtDate itself for CheckOutYesturday,
                                                        // which is _dtStart, the morning after the last
                                                        // night. Example: line from day 10 to day 11 in
                                                        // ByRoom, range 10 to 12: dates 10 and 11 add
                                                        // breakfasts on days 11 and 12.
                                                        if ((iBoardBase & (int)eBoardBase_t.BB) > 0)
                                                        {

                                                            if (iAdults > 0 || iChilds > 0)
                                                            {

                                                                switch (eDayType)
                                                                {
                                                                    case eDayType_t.OutOfRange:
                                                                        break;
                                                                    case eDayType_t.CheckOutYesturday:
                                                                        // Check-out before the range: dtDate is _dtStart, so
                                                                        // the breakfast lands on the first report day.
                                                                        _Line = _GetLine(dtDate, order, iRes, bNeedClientName);

                                                                        if (_Line != null)
                                                                        {
                                                                            // A column index of -1 skips the meal. This happens,
                                                                            // for example, when Init kept a single header of
                                                                            // another meal.
                                                                            int i = _MealsTyps.GetMealTypeIndex(1, 0);
                                                                            if (i > -1)
                                                                            {
                                                                                AdultsRoomMeal = _Line.aaMeals[i];
                                                                                AddMeal(ref AdultsRoomMeal, eExtraType_t.Breakfast, i, iAdults, iChilds, iInfants, sSeats, iRes.iLineId, bIsResturanteSchedual, true);
                                                                            }
                                                                        }
                                                                        break;
                                                                    default:
                                                                        // Outside ByRoom, dtDate + 1 has no slot on the last
                                                                        // day, so that breakfast gets a null line and is not
                                                                        // counted. Example: range day 10 to 12 has slots 10
                                                                        // and 11; the breakfast after the night of day 11
                                                                        // aims at day 12 and is dropped.
                                                                        _Line = _GetLine(dtDate.AddDays(1), order, iRes, bNeedClientName);
                                                                        if (_Line != null)
                                                                        {
                                                                            int i = _MealsTyps.GetMealTypeIndex(1, 0);
                                                                            if (i > -1)
                                                                            {
                                                                                AdultsRoomMeal = _Line.aaMeals[i];
                                                                                AddMeal(ref AdultsRoomMeal, eExtraType_t.Breakfast, i, iAdults, iChilds, iInfants, sSeats, iRes.iLineId, bIsResturanteSchedual, true);
                                                                            }
                                                                        }
                                                                        break;
                                                                }

                                                            }

                                                        }


                                                        // Lunch of extra type 2 follows the breakfast rule:
                                                        // the next day's line, or dtDate on a
                                                        // CheckOutYesturday date.
                                                        if ((iBoardBase & (int)eBoardBase_t.HB) > 0)
                                                        {

                                                            // This guard reads the line's own iAdults and
                                                            // iChilds, while the counts passed to AddMeal may
                                                            // come from a night price.
                                                            if (iRes.iAdults > 0 || iRes.iChilds > 0)
                                                            {

                                                                switch (eDayType)
                                                                {
                                                                    case eDayType_t.OutOfRange:
                                                                        break;
                                                                    case eDayType_t.CheckOutYesturday:
                                                                        _Line = _GetLine(dtDate, order, iRes, bNeedClientName);
                                                                        if (_Line != null)
                                                                        {
                                                                            int i = _MealsTyps.GetMealTypeIndex(2, 0);
                                                                            if (i > -1)
                                                                            {

                                                                                AdultsRoomMeal = _Line.aaMeals[i];
                                                                                AddMeal(ref AdultsRoomMeal, eExtraType_t.Lunch, i, iAdults, iChilds, iInfants, sSeats, iRes.iLineId, bIsResturanteSchedual, true);
                                                                            }
                                                                        }

                                                                        break;
                                                                    default:
                                                                        _Line = _GetLine(dtDate.AddDays(1), order, iRes, bNeedClientName);
                                                                        if (_Line != null)
                                                                        {
                                                                            int i = _MealsTyps.GetMealTypeIndex(2, 0);
                                                                            if (i > -1)
                                                                            {
                                                                                AdultsRoomMeal = _Line.aaMeals[i];
                                                                                AddMeal(ref AdultsRoomMeal, eExtraType_t.Lunch, i, iAdults, iChilds, iInfants, sSeats, iRes.iLineId, bIsResturanteSchedual, true);
                                                                            }
                                                                        }
                                                                        break;
                                                                }
                                                            }
                                                        }

                                                        // Dinner of extra type 3 goes on dtDate's line. It
                                                        // is not added on CheckOutYesturday or OutOfRange
                                                        // dates.
                                                        if ((iBoardBase & (int)eBoardBase_t.BD) > 0)
                                                        {
                                                            if (iRes.iAdults > 0 || iRes.iChilds > 0)
                                                            {
                                                                switch (eDayType)
                                                                {
                                                                    case eDayType_t.OutOfRange:
                                                                    case eDayType_t.CheckOutYesturday:
                                                                        break;
                                                                    default:
                                                                        _Line = _GetLine(dtDate, order, iRes, bNeedClientName);
                                                                        if (_Line != null)
                                                                        {
                                                                            int i = _MealsTyps.GetMealTypeIndex(3, 0);
                                                                            if (i > -1)
                                                                            {
                                                                                AdultsRoomMeal = _Line.aaMeals[i];
                                                                                AddMeal(ref AdultsRoomMeal, eExtraType_t.Dinner, i, iAdults, iChilds, iInfants, sSeats, iRes.iLineId, bIsResturanteSchedual, true);
                                                                            }
                                                                        }
                                                                        break;
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                                else
                                                {

                                                    // Any exception while reading the special board ends
                                                    // its meals silently; meals already added from it
                                                    // stay. Convert.ToInt16 throws for board bases above
                                                    // 32767.
                                                    try
                                                    {
                                                        // A null board adds no meals.
                                                        CSpecialBoard oSpecialBoard = SB.GetBoard(Convert.ToInt16(iBoardBase));


                                                        if (oSpecialBoard != null)
                                                        {
                                                            if (oSpecialBoard.aMeals.Count > 0)
                                                            {
                                                                for (short iMPB = 0; iMPB < oSpecialBoard.aMeals.Count; iMPB++)
                                                                {
                                                                    CMealParams oMP = ((CMealParams)oSpecialBoard.aMeals[iMPB]);
                                                                    // Entries flagged Tomorrow follow the breakfast
                                                                    // rule. Other entries go on dtDate's line and are
                                                                    // skipped on CheckOutYesturday and OutOfRange dates.
                                                                    if (oMP.iMealFlag == Convert.ToInt16(BCSpecialBoards.eMealFlag_t.Tomorrow))
                                                                    {
                                                                        switch (eDayType)
                                                                        {
                                                                            case eDayType_t.OutOfRange:
                                                                                _Line = null;
                                                                                break;
                                                                            case eDayType_t.CheckOutYesturday:
                                                                                _Line = _GetLine(dtDate, order, iRes, bNeedClientName);

                                                                                break;
                                                                            default:
                                                                                // Tomorrow meals from an in-range night go on the
                                                                                // next day's line, which is null past the last slot.
                                                                                _Line = _GetLine(dtDate.AddDays(1), order, iRes, bNeedClientName);
                                                                                break;
                                                                        }

                                                                        if (_Line != null)
                                                                        {
                                                                            // The board entry's own type and extra id pick the
                                                                            // column, so the board can use meals other than the
                                                                            // three fixed ones.
                                                                            int i = _MealsTyps.GetMealTypeIndex(oMP.iExtraType, oMP.iExtraId);
                                                                            if (i > -1)
                                                                            {
                                                                                AdultsRoomMeal = _Line.aaMeals[i];
                                                                                AddMeal(ref AdultsRoomMeal, (eExtraType_t)oMP.iExtraType, i, iAdults, iChilds, iInfants, sSeats, iRes.iLineId, bIsResturanteSchedual, true);
                                                                            }
                                                                        }

                                                                    }
                                                                    else
                                                                    {
                                                                        if (eDayType != eDayType_t.CheckOutYesturday && eDayType != eDayType_t.OutOfRange)
                                                                        {
                                                                            _Line = _GetLine(dtDate, order, iRes, bNeedClientName);

                                                                            if (_Line != null)
                                                                            {
                                                                                int i = _MealsTyps.GetMealTypeIndex(oMP.iExtraType, oMP.iExtraId);
                                                                                if (i > -1)
                                                                                {
                                                                                    AdultsRoomMeal = _Line.aaMeals[i];
                                                                                    AddMeal(ref AdultsRoomMeal, (eExtraType_t)oMP.iExtraType, i, iAdults, iChilds, iInfants, sSeats, iRes.iLineId, bIsResturanteSchedual, true);
                                                                                }
                                                                            }
                                                                        }

                                                                    }
                                                                }
                                                            }
                                                        }

                                                    }
                                                    catch
                                                    {
                                                    }


                                                }
                                            }
                                            else
                                            {

                                                // Meal-plan path. Today's bits go on the line
                                                // fetched above for dtDate, so a planned breakfast
                                                // counts on the plan day itself, unlike a board-base
                                                // breakfast.
                                                if (iAddMealOff > 0)
                                                {

                                                    // The meal code table is loaded here at most once
                                                    // per Fill.
                                                    if (_mealcode == null)
                                                    {
                                                        _mealcode = new CMealsCodes(_DBInterface);
                                                        _mealcode.Fill(_iItemId);
                                                    }
                                                    // Walks powers of two up to the mask and adds a meal
                                                    // for each set bit. Example: mask 14 (2 + 4 + 8)
                                                    // adds breakfast, lunch and dinner; mask 6 adds
                                                    // breakfast and lunch. Any other set bit maps to
                                                    // OtherMeal.
                                                    for (int iSubMealOff1 = 1; iAddMealOff > 0 && iSubMealOff1 <= iAddMealOff; iSubMealOff1 *= 2)
                                                    {
                                                        if ((iSubMealOff1 & iAddMealOff) > 0)
                                                        {
                                                            switch (iSubMealOff1)
                                                            {
                                                                case 2:
                                                                    iExtraType = (int)eExtraType_t.Breakfast;
                                                                    iExtraId = 0;
                                                                    break;
                                                                case 4:
                                                                    iExtraType = (int)eExtraType_t.Lunch;
                                                                    iExtraId = 0;
                                                                    break;
                                                                case 8:
                                                                    iExtraType = (int)eExtraType_t.Dinner;
                                                                    iExtraId = 0;
                                                                    break;
                                                                default:
                                                                    iExtraType = (int)eExtraType_t.OtherMeal;

                                                                    // Finds n, the smallest value from 1 for which 2 to
                                                                    // the n reaches the bit, then looks up the extra id
                                                                    // for meal number n. Example: bit 16 gives n = 4,
                                                                    // bit 32 gives n = 5, and bit 1 gives n = 1.
                                                                    int iMealOff = 1;
                                                                    for (; Math.Pow(2, iMealOff) < iSubMealOff1; iMealOff++)
                                                                    {

                                                                    }
                                                                    iExtraId = _mealcode.iExtraId(_iItemId, iMealOff);
                                                                    break;
                                                            }


                                                            // _Line is null when dtDate has no slot, and the
                                                            // meal is then not counted.
                                                            if (_Line != null)
                                                            {
                                                                int j = _MealsTyps.GetMealTypeIndex(iExtraType, iExtraId);
                                                                if (j > -1)
                                                                {
                                                                    AdultsRoomMeal = _Line.aaMeals[j];
                                                                    AddMeal(ref AdultsRoomMeal, (RalteRia.Data.Types.eExtraType_t)iExtraType, j, iAdults, iChilds, iInfants, sSeats, iRes.iLineId, bIsResturanteSchedual, true);
                                                                }
                                                            }

                                                        }
                                                    }

                                                }

                                                // Next-day step, reached on the line's end date or
                                                // on a CheckOutYesturday date. It runs only when the
                                                // add mask is not -1, so an end date without a plan
                                                // entry of its own never reads the next-day bits.
                                                if (iSubMealOff > 0)
                                                {
                                                    // The mask variable is reused so the loop below can
                                                    // decode the bits the same way as the loop above.
                                                    iAddMealOff = iSubMealOff;

                                                    // On a CheckOutYesturday date _Line still holds
                                                    // dtDate's line, which is _dtStart, so the next-day
                                                    // bits land on the first report day. Otherwise they
                                                    // go on dtDate + 1.
                                                    if (eDayType != eDayType_t.CheckOutYesturday)
                                                    {
                                                        _Line = _GetLine(dtDate.AddDays(1), order, iRes, bNeedClientName);
                                                    }

                                                    if (_Line != null)
                                                    {

                                                        if (_mealcode == null)
                                                        {
                                                            _mealcode = new CMealsCodes(_DBInterface);
                                                            _mealcode.Fill(_iItemId);
                                                        }
                                                        // Same bit decoding as above. Bits 2, 4 and 8 are
                                                        // breakfast, lunch and dinner, and other bits become
                                                        // OtherMeal through the meal code table.
                                                        for (int iSubMealOff1 = 1; iAddMealOff > 0 && iSubMealOff1 <= iAddMealOff; iSubMealOff1 *= 2)
                                                        {
                                                            if ((iSubMealOff1 & iAddMealOff) > 0)
                                                            {
                                                                switch (iSubMealOff1)
                                                                {
                                                                    case 2:
                                                                        iExtraType = (int)eExtraType_t.Breakfast;
                                                                        iExtraId = 0;
                                                                        break;
                                                                    case 4:
                                                                        iExtraType = (int)eExtraType_t.Lunch;
                                                                        iExtraId = 0;
                                                                        break;
                                                                    case 8:
                                                                        iExtraType = (int)eExtraType_t.Dinner;
                                                                        iExtraId = 0;
                                                                        break;
                                                                    default:
                                                                        iExtraType = (int)eExtraType_t.OtherMeal;

                                                                        int iMealOff = 1;
                                                                        for (; Math.Pow(2, iMealOff) < iSubMealOff1; iMealOff++)
                                                                        {

                                                                        }
                                                                        iExtraId = _mealcode.iExtraId(_iItemId, iMealOff);
                                                                        break;
                                                                }

                                                                if (_Line != null)
                                                                {
                                                                    int j = _MealsTyps.GetMealTypeIndex(iExtraType, iExtraId);
                                                                    if (j > -1)
                                                                    {
                                                                        AdultsRoomMeal = _Line.aaMeals[j];
                                                                        AddMeal(ref AdultsRoomMeal, (RalteRia.Data.Types.eExtraType_t)iExtraType, j, iAdults, iChilds, iInfants, sSeats, iRes.iLineId, bIsResturanteSchedual, true);
                                                                    }
                                                                }

                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }


                                }

                            }
                        }

                    }


                }


                {
                    // Added-meal records from the day before _dtStart through _dtEnd, line type 0
                    // only. This pass runs on every call, including restaurant calls that skipped
                    // the reservation pass.
                    List<EldeTro.Cache.bxAddsMealsTiming_PlusExtraType> lstAMT = _DBInterface.AddsMealsTiming_PlusExtraType(_iItemId, _dtStart.AddDays(-1), _dtEnd)
                                                            .Where(t => t.iLineType == 0).ToList();
                    // The reservation-line filter wins when both filters are set; the order filter
                    // applies only without it.
                    if (bFilterByReservationsLineId)
                    {
                        lstAMT = lstAMT.Where(t => t.iReservationLineId == iFilterByReservationsLineId).ToList();
                    }
                    else if (bFilterByOrderId)
                    {
                        lstAMT = lstAMT.Where(t => t.iOrderId == iFilterByOrderId && t.iLineType == 0).ToList();
                    }


                    EldeTro.Cache.bxReservations R;

                    foreach (EldeTro.Cache.bxAddsMealsTiming_PlusExtraType t in lstAMT)
                    {
                        EldeTro.Cache.bxAddsMealsTiming tBase = t;

                        // Records dated the day before _dtStart are kept only for breakfast, which
                        // can move onto _dtStart below.
                        if (tBase.dtDate != _dtStart.AddDays(-1) || t.eExtraType == eExtraType_t.Breakfast)
                        {

                            if (tBase.iAdults > 0 || tBase.iChilds > 0)
                            {

                                // Only records whose status and line status are both 1 count.
                                if (t.iStatus == 1 && t.iLineStatus == 1)
                                {

                                    // Records without a reservation line belong to the order alone
                                    // and are keyed by order in _GetLine.
                                    if (t.iReservationLineId > 0)
                                    {
                                        R = _DBInterface.ResLine(tBase.iItemId, t.iReservationLineId);
                                    }
                                    else
                                    {
                                        R = null;
                                    }


                                    // A linked reservation line must be active as well; records
                                    // without one pass.
                                    if (R == null || (R.iLineStatus == 1 && R.iStatus == 1))
                                    {

                                        // Shares the order cache with the reservation pass, so an
                                        // order read there is not read again.
                                        if (!_Orders.ContainsKey(OrderKey(tBase.iItemId, t.iOrderId, t.iLineType)))
                                        {
                                            _Orders.Add(OrderKey(tBase.iItemId, t.iOrderId, t.iLineType), _DBInterface.ResHeader(tBase.iItemId, t.iOrderId, t.iLineType));
                                        }

                                        order = _Orders[OrderKey(tBase.iItemId, t.iOrderId, t.iLineType)];

                                        // Only orders with status 1 count.
                                        if (order.iStatus == 1)
                                        {

                                            DateTime dtTmpDate = tBase.dtDate;
                                            // Breakfast moves to the next day, except on walk-in
                                            // orders. Example: a breakfast dated day 9 on a booked
                                            // order counts on day 10. On a walk-in order it stays
                                            // on day 9, which has no slot when the range starts on
                                            // day 10.
                                            if (order.iResMode != (int)FormResMode_t.Walkin && t.eExtraType == eExtraType_t.Breakfast)
                                            {
                                                dtTmpDate = tBase.dtDate.AddDays(1);
                                            }


                                            if (t.eExtraType == eExtraType_t.Breakfast)
                                            {
                                                // For breakfast, this call makes sure the day before
                                                // dtTmpDate also has a line for this order, adding
                                                // an empty one if needed. _Line is then replaced by
                                                // the next call.
                                                _Line = _GetLine(dtTmpDate.AddDays(-1), order, R, t.iResLineId, bNeedClientName);
                                            }
                                            // Without a reservation line, t.iResLineId becomes
                                            // part of the room-grouping key, and the sub-item key
                                            // is 100000 plus the order id.
                                            _Line = _GetLine(dtTmpDate, order, R, t.iResLineId, bNeedClientName);


                                            if (_Line != null)
                                            {
                                                // The record's extra type and extra id pick the
                                                // column, and a result of -1 drops the record.
                                                int i = _MealsTyps.GetMealTypeIndex((short)t.eExtraType, t.iExtraId);
                                                if (i > -1)
                                                {
                                                    AdultsRoomMeal = _Line.aaMeals[i];
                                                    // Added meals are not counted as included in price
                                                    // and carry no infants. They overwrite the cell's
                                                    // remark with the record's remark.
                                                    AddMeal(ref AdultsRoomMeal, t.eExtraType, i, tBase.iAdults, tBase.iChilds, 0, tBase.iSeat, R == null ? 0 : R.iLineId, bIsResturanteSchedual, false, t.sRemark);
                                                }
                                            }

                                        }
                                    }
                                }
                            }
                        }
                    }
                }


                // aDates now holds the filled nodes from _Data. The readers walk it by position,
                // one step per day from _dtStart, so they rely on it keeping the order in which
                // Init added the dates.
                aDates = _Data.Values.ToList();


                try
                {
                    // Fourteen quoted columns. iQty is adults plus children; infants have their
                    // own column.
                    string sHeader = "\"Date\",\"iSalesSegment\",\"iOrderId\",\"iSubItemId\",\"SubItemName\",\"iRoomId\",\"RoomName\",\"ClientName\",\"iSeat\",\"Hour\",\"iQty\",\"iAdults\",\"iChilds\",\"iInfants\"";

                    // Rows are rebuilt from scratch on every Fill.
                    XlsLines = new List<string>();

                    XlsLines.Add(sHeader);


                    foreach (CDinningRoomRpt_DateNode D in _Data.Values.ToList())
                    {
                        foreach (CDinningRoomRpt2_Line _DayInfo in D.lstValues)
                        {

                            // Every line with persons writes rows for every meal column, including
                            // meals with zero persons.
                            if (_DayInfo.bHasPersons)
                            {

                                foreach (CRoomMeal _R in _DayInfo.aaMeals)
                                {
                                    // The date uses the fixed yyyy-MM-dd pattern. The first eight
                                    // quoted columns are shared by every row of this line.
                                    string sFix = string.Format(
                                        "\"{0}\",\"{1}\",\"{2}\",\"{3}\",\"{4}\",\"{5}\",\"{6}\",\"{7}\",",
                                        D.dtDate.ToString("yyyy-MM-dd"), _DayInfo.iSalesSegment, _DayInfo.iOrderId, _DayInfo.iSubItemId, _DayInfo.sSubItemName, _DayInfo.iRoomId, _DayInfo.sRoomName, _DayInfo.sClientName
                                        );
                                    // A meal with no seat entries gives one row with seat 0, an
                                    // empty hour and the meal's totals.
                                    if (_R.Seats == null || _R.Seats.Count == 0)
                                    {
                                        XlsLines.Add(sFix + string.Format("\"{0}\",\"{1}\",\"{2}\",\"{3}\",\"{4}\",\"{5}\"",
                                            0, "", _R.iAdults + _R.iChilds, _R.iAdults, _R.iChilds, _R.iInfants));
                                    }
                                    else
                                    {
                                        // One row per seat, in the order the seats were added.
                                        foreach (KeyValuePair<short, CRoomMealSeat> iSeat in _R.Seats)
                                        {
                                            if (_Seat_Settings == null)
                                            {
                                                Init_Seat_Settings();
                                            }
                                            // The hour is the start time the meal type's settings
                                            // give for the seat, or empty when that type has no
                                            // settings.
                                            string sHour = _Seat_Settings.ContainsKey((short)_R.eExtraType) ? _Seat_Settings[(short)_R.eExtraType].GetSeatStartTime(iSeat.Key) : "";

                                            XlsLines.Add(sFix + string.Format("\"{0}\",\"{1}\",\"{2}\",\"{3}\",\"{4}\",\"{5}\"",
                                                iSeat.Key, sHour, iSeat.Value.iAdults + iSeat.Value.iChilds, iSeat.Value.iAdults, iSeat.Value.iChilds, iSeat.Value.iInfants));

                                        }
                                    }

                                }
                            }
                        }

                    }
                }
                catch (Exception)
                {
                    // A failure while building rows leaves XlsLines null, but Fill still returns
                    // true.
                    XlsLines = null;
                }
            }
            catch (Exception ex)
            {
                // Any other failure is logged and returns false. aDates still holds Init's empty
                // nodes if the failure came before the copy above.
                b = false;
                EldeTro.CLogger.LogErr("FillMeals iLastOrderId:" + iLastOrderId.ToString(), ex);
            }


            return b;

        }

        /// <summary>
        /// Joins item, order and line type with tildes. Example: item 3, order 1500, line type 0
        /// give "3~1500~0".
        /// </summary>
        private string OrderKey(short iItemId, int iOrderId, short iLineType)
        {
            return string.Format("{0}~{1}~{2}", iItemId, iOrderId, iLineType);
        }

        /// <summary>
        /// Seat text overload without a remark. A seat of -1 asks _AddMeal to pick the seat from
        /// the text, and the empty remark overwrites any remark already on the cell.
        /// </summary>
        private void AddMeal(ref CRoomMeal RoomMeal, eExtraType_t eExtraType, int iMealIndex, short iAdults, short iChilds, short iInfants, string sSeats, int iReservationsLineId, bool bNeedMealLines, bool bIncludeInPrice)
        {
            short iSeat = -1;
            string _sTmp = "";
            _AddMeal(ref RoomMeal, eExtraType, iMealIndex, iAdults, iChilds, iInfants, sSeats, iSeat, iReservationsLineId, bNeedMealLines, bIncludeInPrice, _sTmp);
        }

        /// <summary>
        /// Seat text overload with a remark; the seat is picked from the text.
        /// </summary>
        private void AddMeal(ref CRoomMeal RoomMeal, eExtraType_t eExtraType, int iMealIndex, short iAdults, short iChilds, short iInfants, string sSeats, int iReservationsLineId, bool bNeedMealLines, bool bIncludeInPrice, string sAddRemark)
        {
            short iSeat = -1;
            _AddMeal(ref RoomMeal, eExtraType, iMealIndex, iAdults, iChilds, iInfants, sSeats, iSeat, iReservationsLineId, bNeedMealLines, bIncludeInPrice, sAddRemark);
        }

        /// <summary>
        /// Seat number overload without a remark. The seat text is empty because the seat is
        /// already known.
        /// </summary>
        private void AddMeal(ref CRoomMeal RoomMeal, eExtraType_t eExtraType, int iMealIndex, short iAdults, short iChilds, short iInfants, short iSeat, int iReservationsLineId, bool bNeedMealLines, bool bIncludeInPrice)
        {
            string sSeats = "";
            string _sTmp = "";
            _AddMeal(ref RoomMeal, eExtraType, iMealIndex, iAdults, iChilds, iInfants, sSeats, iSeat, iReservationsLineId, bNeedMealLines, bIncludeInPrice, _sTmp);
        }

        /// <summary>
        /// Seat number overload with a remark.
        /// </summary>
        private void AddMeal(ref CRoomMeal RoomMeal, eExtraType_t eExtraType, int iMealIndex, short iAdults, short iChilds, short iInfants, short iSeat, int iReservationsLineId, bool bNeedMealLines, bool bIncludeInPrice, string sAddRemark)
        {
            string sSeats = "";
            _AddMeal(ref RoomMeal, eExtraType, iMealIndex, iAdults, iChilds, iInfants, sSeats, iSeat, iReservationsLineId, bNeedMealLines, bIncludeInPrice, sAddRemark);
        }

        /// <summary>
        /// Adds counts to the meal cell and to one seat entry. The totals go up first and the seat
        /// second, so when the seat step throws, the meal total exceeds the sum of its seats.
        /// </summary>
        private void _AddMeal(ref CRoomMeal RoomMeal, eExtraType_t eExtraType, int iMealIndex, short iAdults, short iChilds, short iInfants, string sSeats, short iSeat, int iReservationsLineId, bool bNeedMealLines, bool bIncludeInPrice, string sAddRemark)
        {
            // The cell takes the type of the last meal added to it.
            RoomMeal.eExtraType = eExtraType;
            RoomMeal.iAdults += iAdults;
            RoomMeal.iChilds += iChilds;
            RoomMeal.iInfants += iInfants;

            // Counts added from board bases, special boards and meal plans pass true; added-meal
            // records pass false. This is how the included-in-price totals leave out extras.
            if (bIncludeInPrice)
            {
                RoomMeal.iAdults_IncludeInPrice += iAdults;
                RoomMeal.iChilds_IncludeInPrice += iChilds;
                RoomMeal.iInfants_IncludeInPrice += iInfants;
            }

            try
            {

                // -1 means no seat number was given, so the seat helper picks one from the seat
                // text and meal type.
                if (iSeat == -1)
                {
                    iSeat = Reaturante_Seats.CResturante_Seats.GetSeat(sSeats, eExtraType);
                }


                // A new seat key starts at zero before the counts are added.
                if (!RoomMeal.Seats.ContainsKey(iSeat))
                {
                    RoomMeal.Seats.Add(iSeat, new CRoomMealSeat());
                }
                RoomMeal.Seats[iSeat].iAdults += iAdults;
                RoomMeal.Seats[iSeat].iChilds += iChilds;
                RoomMeal.Seats[iSeat].iInfants += iInfants;
            }
            catch
            {

            }

            try
            {
                // The remark is replaced, not appended. Every call sets it, and the overloads
                // without a remark pass an empty string, so the last call on a cell decides its
                // remark.
                RoomMeal.sRemark = sAddRemark;
            }
            catch
            {


            }


            // Meal lines record each call's adults, children and reservation line id; infants are
            // not recorded there.
            if (bNeedMealLines)
            {
                CRoomMealLines oLine = new CRoomMealLines();
                oLine.iAdults = iAdults;
                oLine.iChilds = iChilds;
                try
                {
                    oLine.iReservationsLineId = iReservationsLineId;
                }
                catch
                {
                }

                // The list is created on first use, so cells without meal lines keep a null
                // lstLines.
                if (RoomMeal.lstLines == null)
                {
                    RoomMeal.lstLines = new ArrayList();
                }
                RoomMeal.lstLines.Add(oLine);
            }

        }

        /// <summary>
        /// Builds a line for an order and an optional reservation line. It has one empty meal cell
        /// per header, so aaMeals[i] matches lstMealsHeader[i].
        /// </summary>
        private CDinningRoomRpt2_Line NewLine(EldeTro.Cache.bxOrders O, EldeTro.Cache.bxReservations R, short A_iResLineId, bool bNeedClientName)
        {
            CDinningRoomRpt2_Line _R;
            _R = new CDinningRoomRpt2_Line();
            _R.aaMeals = new List<CRoomMeal>();
            for (int i = 0; i < _MealsTyps.lstMealsHeader.Count; i++)
            {
                _R.aaMeals.Add(new CRoomMeal());
            }



            _R.iSalesSegment = O.iSalesSegment;

            _R.iOrderId = O.iOrderId;

            // Without a reservation line, the sub-item id is 100000 plus the order id, the room id
            // is 0 and the line id comes from the caller. _GetLine builds the same key.
            _R.iSubItemId = R == null ? 100000 + O.iOrderId : R.iSubItemId;

            _R.iResLineId = R == null ? A_iResLineId : R.iResLineId;


            _R.iRoomId = R == null ? Convert.ToInt16(0) : R.iRoomId;

            // Sub-item name, room name and sort order are loaded only for the room groupings.
            if (_eGroupBy == eDinningRoomGroupBy_t.ByRoom || _eGroupBy == eDinningRoomGroupBy_t.ByRoomSingleMeal)
            {
                SetSubItemName(ref _R);
            }


            // ByRes always names the order's client. Other groupings name the line's client when
            // it is set and fall back to the order's client otherwise.
            int iClient = 0;
            if (R == null)
            {
                iClient = O.iClientId;
            }
            else
            {
                if (_eGroupBy == eDinningRoomGroupBy_t.ByRes)
                {
                    iClient = O.iClientId;
                }
                else
                {
                    iClient = R.iClientId > 0 ? R.iClientId : O.iClientId;
                }
            }

            // A name is looked up only the first time a client id is seen during the instance's
            // life.
            if (!_lstClienNames.ContainsKey(iClient))
            {
                if (bNeedClientName)
                {
                    // The name is read under the parent item of this item, not under _iItemId
                    // itself.
                    var m = _DBInterface.WhoAmI(_iItemId);
                    _lstClienNames.Add(iClient, _DBInterface.ClientLight(m.iParentItemId, iClient).sFullName);
                }
                else
                {
                    _lstClienNames.Add(iClient, "");
                }
            }
            _R.sClientName = _lstClienNames[iClient];

            // Both order remarks are copied as they are onto every line of the order.
            _R.sORemark = O.sRemark;
            _R.sOPrivateRemark = O.sPrivateRemark;

            return _R;
        }

        /// <summary>
        /// Lines reached without a reservation-line id use 0 as that id.
        /// </summary>
        private CDinningRoomRpt2_Line _GetLine(DateTime dtDate, EldeTro.Cache.bxOrders O, EldeTro.Cache.bxReservations R, bool bNeedClientName)
        {
            short iResLineId = 0;
            return _GetLine(dtDate, O, R, iResLineId, bNeedClientName);
        }

        /// <summary>
        /// Finds or creates the line for a date and key. Room groupings key on sub-item, order and
        /// reservation line; other groupings key on the order alone, so all lines of an order share
        /// one row per day. Returns null when the date has no slot.
        /// </summary>
        private CDinningRoomRpt2_Line _GetLine(DateTime dtDate, EldeTro.Cache.bxOrders O, EldeTro.Cache.bxReservations R, short A_iResLineId, bool bNeedClientName)
        {
            CDinningRoomRpt2_Line _Line = null;

            if (_eGroupBy == eDinningRoomGroupBy_t.ByRoom || _eGroupBy == eDinningRoomGroupBy_t.ByRoomSingleMeal)
            {
                _Line = GetLine(dtDate, R == null ? 100000 + O.iOrderId : R.iSubItemId, O.iOrderId, R == null ? A_iResLineId : R.iResLineId);
            }
            else
            {
                _Line = GetLine(dtDate, O.iOrderId);
            }
            // New lines are appended, so the rows of a day appear in the order Fill first reaches
            // them.
            if (_Line == null && _Data.ContainsKey(dtDate))
            {
                _Line = NewLine(O, R, A_iResLineId, bNeedClientName);
                _Data[dtDate].lstValues.Add(_Line);
            }

            return _Line;
        }

        /// <summary>
        /// Linear scan that returns the first line of the order on that date, or null.
        /// </summary>
        private CDinningRoomRpt2_Line GetLine(DateTime dtDate, int iOrderId)
        {
            CDinningRoomRpt2_Line _L = null;
            if (_Data.ContainsKey(dtDate))
            {
                CDinningRoomRpt_DateNode _R = _Data[dtDate];
                for (int i = 0; i < _R.lstValues.Count; i++)
                {
                    _L = _R.lstValues[i];
                    if (_L.iOrderId == iOrderId)
                    {
                        return _L;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Linear scan that matches all three keys.
        /// </summary>
        private CDinningRoomRpt2_Line GetLine(DateTime dtDate, int iSubItemId, int iOrderId, short iResLineId)
        {
            CDinningRoomRpt2_Line _L = null;
            if (_Data.ContainsKey(dtDate))
            {
                CDinningRoomRpt_DateNode _R = _Data[dtDate];
                for (int i = 0; i < _R.lstValues.Count; i++)
                {
                    _L = _R.lstValues[i];
                    if (_L.iSubItemId == iSubItemId && _L.iOrderId == iOrderId && _L.iResLineId == iResLineId)
                    {
                        return _L;
                    }
                }
            }
            return null;
        }

        private CDinningRoomRpt2_Line GetLine(int iDayIndex, int iOrderId)
        {
            CDinningRoomRpt2_Line _L = null;
            if (iDayIndex < aDates.Count)
            {
                CDinningRoomRpt_DateNode _R = aDates[iDayIndex];
                for (int i = 0; i < _R.lstValues.Count; i++)
                {
                    _L = _R.lstValues[i];
                    if (_L.iOrderId == iOrderId)
                    {
                        return _L;
                    }
                }
            }
            return null;
        }

        private CDinningRoomRpt2_Line GetLine(int iDayIndex, int iSubItemId, int iOrderId, short iResLineId)
        {
            CDinningRoomRpt2_Line _L = null;
            if (iDayIndex < aDates.Count)
            {
                CDinningRoomRpt_DateNode _R = aDates[iDayIndex];
                for (int i = 0; i < _R.lstValues.Count; i++)
                {
                    _L = _R.lstValues[i];
                    if (_L.iSubItemId == iSubItemId && _L.iOrderId == iOrderId && _L.iResLineId == iResLineId)
                    {
                        return _L;
                    }
                }
            }
            return null;
        }

        public CDinningRoomRpt2_Line GetDinningRoomRpt_ByOrder_Line(int iLine)
        {
            int i = 0;
            // aDates[0] is read before the try, so a report with no day slots throws
            // ArgumentOutOfRangeException. An iLine out of range returns null.
            CDinningRoomRpt_DateNode _R = aDates[i];
            try
            {
                return _R.lstValues[iLine];
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Builds a CMealsRpt with one day per date from _dtStart up to _dtEnd. Each day lists the
        /// rooms that have meals with persons. Breakfast is read from the next day's matching line
        /// and other meals from the same day. An exception ends the build and returns what was made
        /// so far.
        /// </summary>
        public EldeTro.CMealsRpt Fill_CMealsRpt()
        {
            EldeTro.CMealsRpt L = new EldeTro.CMealsRpt();

            CRoomMeal _m;

            // Kitchen remark per order, loaded once per call; a null value marks an order without
            // a remark.
            Dictionary<int, CKitchenRemark> dicOrderId__Remark = new Dictionary<int, CKitchenRemark>();
            string sTmp;
            try
            {

                int iDate = 0;

                // Days run from _dtStart up to, but not including, _dtEnd. Init always gives
                // aDates at least that many slots.
                for (DateTime dtDate = _dtStart; dtDate < _dtEnd; dtDate = dtDate.AddDays(1))
                {
                    CDinningRoomRpt_DateNode DayRooms = aDates[iDate++];

                    CDinningRoomRpt_DateNode nextDayRooms = null;
                    // The next day is read when aDates holds it. On the last day that needs the
                    // extra ByRoom day slot.
                    if (iDate < aDates.Count)
                    {
                        nextDayRooms = aDates[iDate]; //iDate stil incrementing
                    }


                    EldeTro.CMealsRpt_Day D = new EldeTro.CMealsRpt_Day(DayRooms.dtDate);
                    L.lstDays.Add(D);
                    // An empty day takes its rows from the next day. Only breakfast can be filled
                    // then, because the other meals are read from the empty day.
                    int iOrders = DayRooms.lstValues.Count;
                    if (iOrders == 0 && nextDayRooms != null)
                    {
                        iOrders = nextDayRooms.lstValues.Count;
                    }
                    for (int iOrder = 0; iOrder < iOrders; iOrder++)
                    {
                        CDinningRoomRpt2_Line _Order;
                        if (DayRooms.lstValues.Count > 0)
                        {
                            _Order = DayRooms.lstValues[iOrder];
                        }
                        else
                        {
                            _Order = nextDayRooms.lstValues[iOrder];
                        }

                        EldeTro.CMealsRpt_Room R = new EldeTro.CMealsRpt_Room();

                        // Room data comes from the row; in a non-room grouping the sub-item and
                        // room names are left as NewLine made them.
                        R.iSubItemId = _Order.iSubItemId;
                        R.sSubItemName = _Order.sSubItemName;
                        R.iRoomId = _Order.iRoomId;
                        R.sRoomName = _Order.sRoomName;

                        R.iOrderId = _Order.iOrderId;
                        // Client id stays 0 here; only the name is copied.
                        R.iClientId = 0;
                        R.sClientName = _Order.sClientName;
                        R.sORemark = _Order.sORemark;
                        R.sOPrivateRemark = _Order.sOPrivateRemark;

                        // The remark keeps the date and client name of the first day on which the
                        // order is seen.
                        if (!dicOrderId__Remark.ContainsKey(_Order.iOrderId))
                        {
                            sTmp = GetKitchenRemark(_iItemId, _Order.iOrderId);
                            dicOrderId__Remark.Add(_Order.iOrderId, string.IsNullOrEmpty(sTmp) ? null : new CKitchenRemark(DayRooms.dtDate, _Order.iOrderId, _Order.iOrderId, _Order.sClientName, sTmp));
                        }

                        // The catch gives an empty remark if the lookup fails.
                        try
                        {
                            sTmp = dicOrderId__Remark[_Order.iOrderId] != null ? dicOrderId__Remark[_Order.iOrderId].sRemark : "";
                        }
                        catch
                        {
                            sTmp = "";
                        }



                        R.sKitchenRemark = sTmp;
                        // One pass per header column, in header order.
                        for (int _m1 = 0; _m1 < _MealsTyps.lstMealsHeader.Count; _m1++)
                        {
                            // Breakfast columns read the next day. On the last day without an
                            // extra slot nextDayRooms is null, so no breakfast is written.
                            if (_MealsTyps.lstMealsHeader[_m1].iExtraType == (int)eExtraType_t.Breakfast)
                            {
                                if (nextDayRooms == null)
                                {
                                    _m = null;
                                }
                                else
                                {
                                    _m = null;
                                    // The match must agree on order, sub-item and reservation
                                    // line. When the current day has no line at this index, the
                                    // next-day line at the same index is taken.
                                    for (int iNextDayOrders = 0; _m == null && iNextDayOrders < nextDayRooms.lstValues.Count; iNextDayOrders++)
                                    {
                                        if (iOrder < DayRooms.lstValues.Count)
                                        {
                                            if (nextDayRooms.lstValues[iNextDayOrders].iOrderId == DayRooms.lstValues[iOrder].iOrderId
                                            && nextDayRooms.lstValues[iNextDayOrders].iSubItemId == DayRooms.lstValues[iOrder].iSubItemId
                                            && nextDayRooms.lstValues[iNextDayOrders].iResLineId == DayRooms.lstValues[iOrder].iResLineId)
                                            {
                                                _m = nextDayRooms.lstValues[iNextDayOrders].aaMeals[_m1];
                                            }
                                        }
                                        else
                                        {
                                            _m = nextDayRooms.lstValues[iOrder].aaMeals[_m1];
                                        }
                                    }

                                }
                            }
                            else
                            {
                                // Non-breakfast meals read the same day's row, and stay null when
                                // the day's rows came from the next day.
                                if (DayRooms.lstValues.Count > 0)
                                {
                                    _m = DayRooms.lstValues[iOrder].aaMeals[_m1];
                                }
                                else
                                {
                                    _m = null;
                                }


                            }

                            // Only meals with adults or children are written; infants alone are
                            // skipped.
                            if (_m != null)
                            {
                                if (_m.iAdults > 0 || _m.iChilds > 0)
                                {
                                    EldeTro.CMealRpt_Meal M = new EldeTro.CMealRpt_Meal();
                                    M.iAdults = _m.iAdults;
                                    M.iChilds = _m.iChilds;
                                    M.iInfants = _m.iInfants;
                                    M.sRemark = _m.sRemark;


                                    // iMealId is the header's extra type, not its extra id, so two
                                    // headers of the same type get the same id here.
                                    M.iMealId = (short)_MealsTyps.lstMealsHeader[_m1].iExtraType;
                                    M.sMealDesc = _MealsTyps.lstMealsHeader[_m1].sDesc;

                                    // Rooms are merged by R.sKey. The first room object stays in
                                    // dicRooms and later rows with the same key add their meals to
                                    // it. A room without any counted meal is never added.
                                    if (!D.dicRooms.ContainsKey(R.sKey))
                                    {
                                        D.dicRooms.Add(R.sKey, R);
                                    }
                                    R = D.dicRooms[R.sKey];
                                    R.lstMeals.Add(M);
                                }
                            }
                        }
                    }
                }
            }
            catch
            {

            }

            return L;

        }

        /// <summary>
        /// Loads the item's seat settings once. All output methods share them through
        /// _Seat_Settings.
        /// </summary>
        private void Init_Seat_Settings()
        {
            Reaturante_Seats.CResturante_Seats S = new Reaturante_Seats.CResturante_Seats(_DBInterface);
            _Seat_Settings = S.Get_Seat_Settings(_iItemId);

        }

        /// <summary>
        /// Builds XML from FillRptStruct: header values, meal names, and for grouping 0 or
        /// BySalesSegment one SalesSegment node per segment with day meals, seats and totals. It
        /// then adds report totals and, for grouping 0, kitchen remarks. Other groupings get only
        /// the header and meal list.
        /// </summary>
        public string GetXml_2(string sRptName, eLang_t eLang, bool bShowSeats)
        {

            // The structure is built from aDates, so Fill must already have run.
            CRptDiningForcast RptStruct = FillRptStruct();

            // Seat settings are loaded before any seat start time is read.
            if (_Seat_Settings == null)
            {
                Init_Seat_Settings();
            }


            XmlDocument XmlDoc = new XmlDocument();
            XmlDeclaration xmldecl;
            xmldecl = XmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);


            XmlElement XmlRoot, BlackListNode, XmlOut, XmlTotal, XmlSummaryNode, XmlRemarksNode;
            XmlText XmlText;



            XmlRoot = XmlDoc.CreateElement("NewDataSet");
            // DocumentElement is still null here, so InsertBefore appends the declaration as the
            // first node, and the root is appended after it.
            XmlDoc.InsertBefore(xmldecl, XmlDoc.DocumentElement);
            XmlDoc.AppendChild(XmlRoot);

            XmlOut = XmlDoc.CreateElement("sRpt");
            XmlText = XmlDoc.CreateTextNode(sRptName.ToString());
            XmlOut.AppendChild(XmlText);
            XmlRoot.AppendChild(XmlOut);

            XmlOut = XmlDoc.CreateElement("dir");
            // Hebrew sets right-to-left, and every other language left-to-right.
            XmlText = XmlDoc.CreateTextNode(eLang == eLang_t.Heb ? "rtl" : "ltr");
            XmlOut.AppendChild(XmlText);
            XmlRoot.AppendChild(XmlOut);

            XmlOut = XmlDoc.CreateElement("iLang");
            XmlText = XmlDoc.CreateTextNode(((int)eLang).ToString());
            XmlOut.AppendChild(XmlText);
            XmlRoot.AppendChild(XmlOut);


            XmlOut = XmlDoc.CreateElement("eGroupBy");
            XmlText = XmlDoc.CreateTextNode(((int)_eGroupBy).ToString());
            XmlOut.AppendChild(XmlText);
            XmlRoot.AppendChild(XmlOut);


            XmlOut = XmlDoc.CreateElement("iMealsCount");
            XmlText = XmlDoc.CreateTextNode(_MealsTyps.lstMealsHeader.Count.ToString());
            XmlOut.AppendChild(XmlText);
            XmlRoot.AppendChild(XmlOut);


            XmlOut = XmlDoc.CreateElement("bShowSeats");
            XmlText = XmlDoc.CreateTextNode((bShowSeats ? 1 : 0).ToString());
            XmlOut.AppendChild(XmlText);
            XmlRoot.AppendChild(XmlOut);


            XmlElement MealsListNode;

            // One Meals/Meal/sName block per header, in header order, naming the columns that the
            // Meal nodes below follow.
            MealsListNode = XmlDoc.CreateElement("MealsList");
            XmlRoot.AppendChild(MealsListNode);

            for (int i = 0; i < _MealsTyps.lstMealsHeader.Count; i++)
            {
                XmlElement MealsNode, MealNode;

                MealsNode = XmlDoc.CreateElement("Meals");
                MealsListNode.AppendChild(MealsNode);

                MealNode = XmlDoc.CreateElement("Meal");
                MealsNode.AppendChild(MealNode);


                CMealHeader M = _MealsTyps.lstMealsHeader[i];


                XmlOut = XmlDoc.CreateElement("sName");
                XmlText = XmlDoc.CreateTextNode(M.sDesc);
                XmlOut.AppendChild(XmlText);
                MealNode.AppendChild(XmlOut);
            }

            Dictionary<int, string> dicSalesSegmentDescription = null;


            // Only grouping 0 and BySalesSegment get segment nodes here.
            if (_eGroupBy == 0 || _eGroupBy == eDinningRoomGroupBy_t.BySalesSegment)
            {
                foreach (KeyValuePair<int, CRptDining_Segment> L in RptStruct.Lines)
                {
                    CRptDining_Segment LSegment = L.Value;

                    BlackListNode = XmlDoc.CreateElement("SalesSegment");
                    XmlRoot.AppendChild(BlackListNode);
                    // The segment id and name are written only for BySalesSegment; grouping 0
                    // writes a single unnamed segment.
                    if (_eGroupBy == eDinningRoomGroupBy_t.BySalesSegment)
                    {
                        XmlOut = XmlDoc.CreateElement("iSalesSegment");
                        XmlText = XmlDoc.CreateTextNode(L.Key.ToString());
                        XmlOut.AppendChild(XmlText);
                        BlackListNode.AppendChild(XmlOut);

                        // Built once per call. Id 0 gets the translations of WithOut and
                        // SalesSegment joined by a space, and the other ids come from the first
                        // two columns of the status table. A segment id missing from the table
                        // throws KeyNotFoundException at the lookup below.
                        if (dicSalesSegmentDescription == null)
                        {
                            dicSalesSegmentDescription = new Dictionary<int, string>();
                            dicSalesSegmentDescription.Add(0, _DBInterface.Translate("WithOut", eLang) + " " + _DBInterface.Translate("SalesSegment", eLang));
                            DataSet dsSalesSegments = _DBInterface.dstblStatus(_iItemId, "SalesSegment");


                            for (int iss = 0; iss < dsSalesSegments.Tables[0].Rows.Count; iss++)
                            {
                                dicSalesSegmentDescription.Add(Convert.ToInt32(dsSalesSegments.Tables[0].Rows[iss][0]), dsSalesSegments.Tables[0].Rows[iss][1].ToString());

                            }

                        }


                        XmlOut = XmlDoc.CreateElement("sSalesSegment");
                        XmlText = XmlDoc.CreateTextNode(dicSalesSegmentDescription[L.Key]);
                        XmlOut.AppendChild(XmlText);
                        BlackListNode.AppendChild(XmlOut);

                    }


                    int iIndex = 0;
                    // Days follow the segment's Meals entries in the order FillRptStruct added
                    // them, from _dtStart up to _dtEnd.
                    foreach (KeyValuePair<DateTime, List<CRptDining_Meal>> D in LSegment.Meals)
                    {
                        XmlElement DayNode;
                        DayNode = XmlDoc.CreateElement("DayDevide");
                        BlackListNode.AppendChild(DayNode);

                        CDinningRoomRpt_DateNode CD = aDates[iIndex++];


                        DateTime dt = D.Key;

                        XmlOut = XmlDoc.CreateElement("dtDate");
                        XmlText = XmlDoc.CreateTextNode(dt.ToShortDateString());
                        XmlOut.AppendChild(XmlText);
                        DayNode.AppendChild(XmlOut);

                        XmlOut = XmlDoc.CreateElement("sDayWeek");
                        XmlText = XmlDoc.CreateTextNode(CMisc.sDayOfWeek((int)dt.DayOfWeek, eLang));
                        XmlOut.AppendChild(XmlText);
                        DayNode.AppendChild(XmlOut);


                        XmlTotal = XmlDoc.CreateElement("Total");
                        DayNode.AppendChild(XmlTotal);



                        // i counts meals in header order, so it also indexes lstMealsHeader for
                        // the seat times.
                        int i = -1;
                        foreach (CRptDining_Meal m in D.Value)
                        {
                            i++;

                            XmlElement MealNode;
                            MealNode = XmlDoc.CreateElement("Meal");
                            XmlTotal.AppendChild(MealNode);


                            // Persons are adults plus children; infants are written separately.
                            int iPersons = Convert.ToInt32(m.iAdults) + Convert.ToInt32(m.iChilds);

                            XmlOut = XmlDoc.CreateElement("iPersons");
                            XmlText = XmlDoc.CreateTextNode(iPersons.ToString());
                            XmlOut.AppendChild(XmlText);
                            MealNode.AppendChild(XmlOut);

                            XmlOut = XmlDoc.CreateElement("iAdults");
                            XmlText = XmlDoc.CreateTextNode(m.iAdults.ToString());
                            XmlOut.AppendChild(XmlText);
                            MealNode.AppendChild(XmlOut);

                            XmlOut = XmlDoc.CreateElement("iChilds");
                            XmlText = XmlDoc.CreateTextNode(m.iChilds.ToString());
                            XmlOut.AppendChild(XmlText);
                            MealNode.AppendChild(XmlOut);


                            XmlOut = XmlDoc.CreateElement("iInfants");
                            XmlText = XmlDoc.CreateTextNode(m.iInfants.ToString());
                            XmlOut.AppendChild(XmlText);
                            MealNode.AppendChild(XmlOut);


                            XmlElement SeatsNode;

                            SeatsNode = XmlDoc.CreateElement("Seats");
                            MealNode.AppendChild(SeatsNode);


                            // Seats are written in ascending seat order.
                            foreach (KeyValuePair<int, CRoomMealSeat> S in m.Seats.OrderBy(obj => obj.Key).ToDictionary(obj => obj.Key, obj => obj.Value))
                            {
                                XmlElement SeatNode = XmlDoc.CreateElement("Seat");
                                SeatsNode.AppendChild(SeatNode);

                                XmlOut = XmlDoc.CreateElement("iSeat");
                                XmlText = XmlDoc.CreateTextNode(S.Key.ToString());
                                XmlOut.AppendChild(XmlText);
                                SeatNode.AppendChild(XmlOut);


                                string sSeatStartTime = "";
                                // The seat start time comes from the settings for the type of
                                // column i, and is empty when that type has none.
                                if (_Seat_Settings.ContainsKey(_MealsTyps.lstMealsHeader[i].iExtraType))
                                {
                                    sSeatStartTime = _Seat_Settings[_MealsTyps.lstMealsHeader[i].iExtraType].GetSeatStartTime(S.Key);
                                }


                                XmlOut = XmlDoc.CreateElement("sSeatStartTime");
                                XmlText = XmlDoc.CreateTextNode(sSeatStartTime);
                                XmlOut.AppendChild(XmlText);
                                SeatNode.AppendChild(XmlOut);

                                XmlOut = XmlDoc.CreateElement("iAdults");
                                XmlText = XmlDoc.CreateTextNode(S.Value.iAdults.ToString());
                                XmlOut.AppendChild(XmlText);
                                SeatNode.AppendChild(XmlOut);

                                XmlOut = XmlDoc.CreateElement("iChilds");
                                XmlText = XmlDoc.CreateTextNode(S.Value.iChilds.ToString());
                                XmlOut.AppendChild(XmlText);
                                SeatNode.AppendChild(XmlOut);

                                XmlOut = XmlDoc.CreateElement("iInfants");
                                XmlText = XmlDoc.CreateTextNode(S.Value.iInfants.ToString());
                                XmlOut.AppendChild(XmlText);
                                SeatNode.AppendChild(XmlOut);

                            }


                        }
                    }

                    // Segment totals come from the segment object's Totals list.
                    XmlTotal = XmlDoc.CreateElement("Total");
                    BlackListNode.AppendChild(XmlTotal);

                    foreach (CRptDining_Meal m in LSegment.Totals)
                    {
                        XmlElement MealNode;
                        MealNode = XmlDoc.CreateElement("Meal");
                        XmlTotal.AppendChild(MealNode);

                        XmlOut = XmlDoc.CreateElement("iPersons");
                        XmlText = XmlDoc.CreateTextNode((Convert.ToInt32(m.iAdults) + Convert.ToInt32(m.iChilds)).ToString());
                        XmlOut.AppendChild(XmlText);
                        MealNode.AppendChild(XmlOut);

                        XmlOut = XmlDoc.CreateElement("iAdults");
                        XmlText = XmlDoc.CreateTextNode(m.iAdults.ToString());
                        XmlOut.AppendChild(XmlText);
                        MealNode.AppendChild(XmlOut);

                        XmlOut = XmlDoc.CreateElement("iChilds");
                        XmlText = XmlDoc.CreateTextNode(m.iChilds.ToString());
                        XmlOut.AppendChild(XmlText);
                        MealNode.AppendChild(XmlOut);

                        XmlOut = XmlDoc.CreateElement("iInfants");
                        XmlText = XmlDoc.CreateTextNode(m.iInfants.ToString());
                        XmlOut.AppendChild(XmlText);
                        MealNode.AppendChild(XmlOut);

                    }
                }


                // Report totals come from the structure's Totals list and follow all segment
                // nodes.
                XmlTotal = XmlDoc.CreateElement("Total");
                XmlRoot.AppendChild(XmlTotal);

                foreach (CRptDining_Meal m in RptStruct.Totals)
                {
                    XmlElement MealNode;
                    MealNode = XmlDoc.CreateElement("Meal");
                    XmlTotal.AppendChild(MealNode);

                    XmlOut = XmlDoc.CreateElement("iPersons");
                    XmlText = XmlDoc.CreateTextNode((m.iAdults + m.iChilds).ToString());
                    XmlOut.AppendChild(XmlText);
                    MealNode.AppendChild(XmlOut);

                    XmlOut = XmlDoc.CreateElement("iAdults");
                    XmlText = XmlDoc.CreateTextNode(m.iAdults.ToString());
                    XmlOut.AppendChild(XmlText);
                    MealNode.AppendChild(XmlOut);

                    XmlOut = XmlDoc.CreateElement("iChilds");
                    XmlText = XmlDoc.CreateTextNode(m.iChilds.ToString());
                    XmlOut.AppendChild(XmlText);
                    MealNode.AppendChild(XmlOut);

                    XmlOut = XmlDoc.CreateElement("iInfants");
                    XmlText = XmlDoc.CreateTextNode(m.iInfants.ToString());
                    XmlOut.AppendChild(XmlText);
                    MealNode.AppendChild(XmlOut);
                }

            }


            // Only grouping 0 adds the kitchen remarks of the range.
            if (_eGroupBy == 0)
            {
                // Remarks are read as table rows for the whole range, not through
                // GetKitchenRemark.
                DataSet ds = _DBInterface.dsKitchenRemarks(_iItemId, _dtStart, _dtEnd);
                XmlRemarksNode = XmlDoc.CreateElement("Remarks");
                XmlRoot.AppendChild(XmlRemarksNode);

                XmlOut = XmlDoc.CreateElement("iLinesCount");
                XmlText = XmlDoc.CreateTextNode(ds.Tables[0].Rows.Count.ToString());
                XmlOut.AppendChild(XmlText);
                XmlRemarksNode.AppendChild(XmlOut);

                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    var dr = ds.Tables[0].Rows[i];

                    XmlElement RemarkNode;
                    RemarkNode = XmlDoc.CreateElement("Remark");
                    XmlRemarksNode.AppendChild(RemarkNode);

                    DateTime dtStart = Convert.ToDateTime(dr["dtStart"]);
                    DateTime dtEnd = Convert.ToDateTime(dr["dtEnd"]);
                    XmlOut = XmlDoc.CreateElement("dtDate");
                    // A single-day remark shows one date; otherwise it shows the start and the day
                    // after the end. Example: start day 10 and end day 12 show day 10 and day 13.
                    XmlText = XmlDoc.CreateTextNode(dtStart.ToShortDateString() + (dtStart == dtEnd ? "" : " - " + dtEnd.AddDays(1).ToShortDateString()));
                    XmlOut.AppendChild(XmlText);
                    RemarkNode.AppendChild(XmlOut);

                    XmlOut = XmlDoc.CreateElement("iOrderId");
                    XmlText = XmlDoc.CreateTextNode(dr["iOrderId"].ToString());
                    XmlOut.AppendChild(XmlText);
                    RemarkNode.AppendChild(XmlOut);

                    XmlOut = XmlDoc.CreateElement("iClientId");
                    XmlText = XmlDoc.CreateTextNode(dr["iClientId"].ToString());
                    XmlOut.AppendChild(XmlText);
                    RemarkNode.AppendChild(XmlOut);


                    XmlOut = XmlDoc.CreateElement("sFullName");
                    XmlText = XmlDoc.CreateTextNode(dr["sFullName"].ToString());
                    XmlOut.AppendChild(XmlText);
                    RemarkNode.AppendChild(XmlOut);

                    // The remark is split on newline characters, and each piece becomes its own
                    // sRemark/sLine pair. A carriage return before a newline stays in the piece.
                    string[] sLines = dr["sRemark"].ToString().Split(Convert.ToChar("\n"));
                    for (int iLine = 0; iLine < sLines.Length; iLine++)
                    {
                        XmlSummaryNode = XmlDoc.CreateElement("sRemark");
                        RemarkNode.AppendChild(XmlSummaryNode);

                        XmlOut = XmlDoc.CreateElement("sLine");
                        XmlText = XmlDoc.CreateTextNode(sLines[iLine]);
                        XmlOut.AppendChild(XmlText);
                        XmlSummaryNode.AppendChild(XmlOut);
                    }
                }

            }

            // The whole document, declaration included, is returned as a string.
            return XmlDoc.OuterXml;
        }

        /// <summary>
        /// Builds XML straight from aDates and computes day, segment and report totals here, both
        /// plain and included-in-price. Grouping 0 and BySalesSegment get per-segment totals, ByRes
        /// per-order rows, ByRoom per-room rows with next-day breakfast, and ByRoomSingleMeal
        /// per-seat rows.
        /// </summary>
        public string GetXml(string sRptName, eLang_t eLang)
        {
            if (_Seat_Settings == null)
            {
                Init_Seat_Settings();
            }

            XmlDocument XmlDoc = new XmlDocument();
            XmlDeclaration xmldecl = XmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);

            XmlElement XmlRoot, XmlOut, MealsListNode, XmlMealsNode, MealNode, DayNode, RoomNode, DayInRoomNode, XmlRemarksNode,
                SeatsNode, SeatNode, ElementDayInRoom, SalesSegmentNode, XmlTotal, XmlSummaryNode;
            XmlText XmlText;
            int iIndex;
            int iPersons;
            // Kitchen remark per order, loaded once per call; null marks an order without a
            // remark.
            Dictionary<int, CKitchenRemark> dicOrderId__Remark = new Dictionary<int, CKitchenRemark>();
            string sTmp;
            CRoomMeal AdultsRoomMeal;
            CDinningRoomRpt_DateNode D;

            XmlRoot = XmlDoc.CreateElement("NewDataSet");
            XmlDoc.InsertBefore(xmldecl, XmlDoc.DocumentElement);
            XmlDoc.AppendChild(XmlRoot);

            XmlOut = XmlDoc.CreateElement("sRpt");
            XmlText = XmlDoc.CreateTextNode(sRptName.ToString());
            XmlOut.AppendChild(XmlText);
            XmlRoot.AppendChild(XmlOut);

            XmlOut = XmlDoc.CreateElement("dir");
            XmlText = XmlDoc.CreateTextNode(eLang == eLang_t.Heb ? "rtl" : "ltr");
            XmlOut.AppendChild(XmlText);
            XmlRoot.AppendChild(XmlOut);

            XmlOut = XmlDoc.CreateElement("iLang");
            XmlText = XmlDoc.CreateTextNode(((int)eLang).ToString());
            XmlOut.AppendChild(XmlText);
            XmlRoot.AppendChild(XmlOut);

            XmlOut = XmlDoc.CreateElement("eGroupBy");
            XmlText = XmlDoc.CreateTextNode(((int)_eGroupBy).ToString());
            XmlOut.AppendChild(XmlText);
            XmlRoot.AppendChild(XmlOut);

            XmlOut = XmlDoc.CreateElement("iMealsCount");
            XmlText = XmlDoc.CreateTextNode(_MealsTyps.lstMealsHeader.Count.ToString());
            XmlOut.AppendChild(XmlText);
            XmlRoot.AppendChild(XmlOut);

            // The room and reservation layouts get four flags with fixed values; the segment
            // layouts get none.
            if (_eGroupBy == eDinningRoomGroupBy_t.ByRes || _eGroupBy == eDinningRoomGroupBy_t.ByRoom || _eGroupBy == eDinningRoomGroupBy_t.ByRoomSingleMeal)
            {
                XmlOut = XmlDoc.CreateElement("iFilter");
                XmlText = XmlDoc.CreateTextNode("1");
                XmlOut.AppendChild(XmlText);
                XmlRoot.AppendChild(XmlOut);

                XmlOut = XmlDoc.CreateElement("bShowDates");
                XmlText = XmlDoc.CreateTextNode("1");
                XmlOut.AppendChild(XmlText);
                XmlRoot.AppendChild(XmlOut);

                XmlOut = XmlDoc.CreateElement("bForPrint");
                XmlText = XmlDoc.CreateTextNode("1");
                XmlOut.AppendChild(XmlText);
                XmlRoot.AppendChild(XmlOut);

                XmlOut = XmlDoc.CreateElement("ePeriod");
                XmlText = XmlDoc.CreateTextNode("2");
                XmlOut.AppendChild(XmlText);
                XmlRoot.AppendChild(XmlOut);
            }

            MealsListNode = XmlDoc.CreateElement("MealsList");
            XmlRoot.AppendChild(MealsListNode);

            for (int i = 0; i < _MealsTyps.lstMealsHeader.Count; i++)
            {
                XmlMealsNode = XmlDoc.CreateElement("Meals");
                MealsListNode.AppendChild(XmlMealsNode);

                MealNode = XmlDoc.CreateElement("Meal");
                XmlMealsNode.AppendChild(MealNode);

                CMealHeader M = _MealsTyps.lstMealsHeader[i];

                XmlOut = XmlDoc.CreateElement("sName");
                XmlText = XmlDoc.CreateTextNode(M.sDesc);
                XmlOut.AppendChild(XmlText);
                MealNode.AppendChild(XmlOut);
            }

            // Per segment and per day, one ST_MealPersons per header column; it is filled from the
            // lines below and read by the segment layouts.
            Dictionary<DateTime, List<ST_MealPersons>> dicDays = null;
            Dictionary<short, Dictionary<DateTime, List<ST_MealPersons>>> dicSegments = new Dictionary<short, Dictionary<DateTime, List<ST_MealPersons>>>();
            short iSalesSegment = 0;
            Dictionary<int, string> dicSalesSegmentDescription = null;
            List<short> lstSegments = new List<short>();

            // Segments are listed in the order they are first met among lines with persons.
            if (_eGroupBy == eDinningRoomGroupBy_t.BySalesSegment)
            {
                iIndex = 0;
                for (DateTime dtDate = _dtStart; dtDate < _dtEnd; dtDate = dtDate.AddDays(1))
                {
                    D = aDates[iIndex++];
                    for (int j = 0; j < D.lstValues.Count; j++)
                    {
                        if (D.lstValues[j].bHasPersons)
                        {
                            iSalesSegment = D.lstValues[j].iSalesSegment;
                            if (!lstSegments.Contains(iSalesSegment))
                            {
                                lstSegments.Add(iSalesSegment);
                            }
                        }
                    }
                }
            }
            else
            {
                // Every other grouping uses segment 0 alone.
                lstSegments.Add(iSalesSegment);
            }

            foreach (short iSegment in lstSegments)
            {
                iSalesSegment = iSegment;
                dicDays = new Dictionary<DateTime, List<ST_MealPersons>>();
                dicSegments.Add(iSalesSegment, dicDays);

                for (DateTime dtDate = _dtStart; dtDate < _dtEnd; dtDate = dtDate.AddDays(1))
                {
                    // Every segment gets, for each report day, one zeroed entry per header.
                    // MP.iMealType stores the header's extra id.
                    List<ST_MealPersons> lstMeals = new List<ST_MealPersons>();
                    for (int i = 0; i < _MealsTyps.lstMealsHeader.Count; i++)
                    {
                        ST_MealPersons MP = new ST_MealPersons();
                        MP.iMealType = _MealsTyps.lstMealsHeader[i].iExtraId;
                        MP.iAdults_Extras = MP.iChilds_Extras = MP.iInfants_Extras = MP.iAdults_IncludeInPrice = MP.iChilds_IncludeInPrice = MP.iInfants_IncludeInPrice = 0;
                        lstMeals.Add(MP);
                    }
                    dicDays.Add(dtDate, lstMeals);
                }
            }

            iIndex = 0;
            // Sums every line's meal cells into the entry of its segment, day and column.
            for (DateTime dtDate = _dtStart; dtDate < _dtEnd; dtDate = dtDate.AddDays(1))
            {
                D = aDates[iIndex++];
                foreach (CDinningRoomRpt2_Line Line in D.lstValues)
                {
                    int iMeal = 0;
                    foreach (CRoomMeal RM in Line.aaMeals)
                    {
                        if (_eGroupBy == eDinningRoomGroupBy_t.BySalesSegment)
                        {
                            try
                            {
                                // A line whose segment has no section is counted under segment 0.
                                // If segment 0 has no section either, the line is skipped.
                                dicDays = dicSegments[Line.iSalesSegment];
                            }
                            catch
                            {
                                if (!dicSegments.TryGetValue(0, out dicDays))
                                {
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // Outside BySalesSegment every line goes to segment 0, including lines
                            // without persons, which add zeros.
                            dicDays = dicSegments[0];
                        }

                        // The entry is read, changed and stored back, which keeps the changes if
                        // ST_MealPersons is a value type.
                        ST_MealPersons MP = dicDays[dtDate][iMeal];
                        MP.iAdults_Extras += RM.iAdults;
                        MP.iChilds_Extras += RM.iChilds;
                        MP.iInfants_Extras += RM.iInfants;
                        MP.iAdults_IncludeInPrice += RM.iAdults_IncludeInPrice;
                        MP.iChilds_IncludeInPrice += RM.iChilds_IncludeInPrice;
                        MP.iInfants_IncludeInPrice += RM.iInfants_IncludeInPrice;

                        // Seat counts are merged by seat key across all lines.
                        foreach (KeyValuePair<short, CRoomMealSeat> S in RM.Seats)
                        {
                            if (!MP.Seats.ContainsKey(S.Key))
                            {
                                MP.Seats.Add(S.Key, new CRoomMealSeat());
                            }
                            MP.Seats[S.Key].iAdults += S.Value.iAdults;
                            MP.Seats[S.Key].iChilds += S.Value.iChilds;
                            MP.Seats[S.Key].iInfants += S.Value.iInfants;
                        }

                        dicDays[dtDate][iMeal] = MP;
                        iMeal++;
                    }
                }
            }

            int iMealsCount = _MealsTyps.lstMealsHeader.Count;

            // Per-column counters at three levels: the day, cleared each day; the segment, cleared
            // each segment; and the whole report, never cleared.
            int[] aDayAdults = new int[iMealsCount];
            int[] aDayChilds = new int[iMealsCount];
            int[] aDayInfants = new int[iMealsCount];
            int[] aDayAdults_IncludeInPrice = new int[iMealsCount];
            int[] aDayChilds_IncludeInPrice = new int[iMealsCount];
            int[] aDayInfants_IncludeInPrice = new int[iMealsCount];

            int[] aSegmentAdults = new int[iMealsCount];
            int[] aSegmentChilds = new int[iMealsCount];
            int[] aSegmentInfants = new int[iMealsCount];
            int[] aSegmentAdults_IncludeInPrice = new int[iMealsCount];
            int[] aSegmentChilds_IncludeInPrice = new int[iMealsCount];
            int[] aSegmentInfants_IncludeInPrice = new int[iMealsCount];

            int[] aTotalAdults = new int[iMealsCount];
            int[] aTotalChilds = new int[iMealsCount];
            int[] aTotalInfants = new int[iMealsCount];
            int[] aTotalAdults_IncludeInPrice = new int[iMealsCount];
            int[] aTotalChilds_IncludeInPrice = new int[iMealsCount];
            int[] aTotalInfants_IncludeInPrice = new int[iMealsCount];

            // Segment layouts write day totals within each segment, then segment totals, then
            // report totals.
            if (_eGroupBy == 0 || _eGroupBy == eDinningRoomGroupBy_t.BySalesSegment)
            {
                foreach (KeyValuePair<short, Dictionary<DateTime, List<ST_MealPersons>>> Segment in dicSegments)
                {
                    dicDays = Segment.Value;

                    SalesSegmentNode = XmlDoc.CreateElement("SalesSegment");
                    XmlRoot.AppendChild(SalesSegmentNode);

                    if (_eGroupBy == eDinningRoomGroupBy_t.BySalesSegment)
                    {
                        XmlOut = XmlDoc.CreateElement("iSalesSegment");
                        XmlText = XmlDoc.CreateTextNode(Segment.Key.ToString());
                        XmlOut.AppendChild(XmlText);
                        SalesSegmentNode.AppendChild(XmlOut);

                        // Descriptions are built once per call: id 0 gets a translated label and
                        // the others come from the status table.
                        if (dicSalesSegmentDescription == null)
                        {
                            dicSalesSegmentDescription = new Dictionary<int, string>();
                            dicSalesSegmentDescription.Add(0, _DBInterface.Translate("WithOut", eLang) + " " + _DBInterface.Translate("SalesSegment", eLang));
                            DataSet dsSalesSegments = _DBInterface.dstblStatus(_iItemId, "SalesSegment");

                            for (int iss = 0; iss < dsSalesSegments.Tables[0].Rows.Count; iss++)
                            {
                                // Here the status table columns are read by name.
                                dicSalesSegmentDescription.Add(Convert.ToInt32(dsSalesSegments.Tables[0].Rows[iss]["iStatusId"]), dsSalesSegments.Tables[0].Rows[iss]["sDesc"].ToString());
                            }
                        }

                        XmlOut = XmlDoc.CreateElement("sSalesSegment");
                        XmlText = XmlDoc.CreateTextNode(dicSalesSegmentDescription[Segment.Key]);
                        XmlOut.AppendChild(XmlText);
                        SalesSegmentNode.AppendChild(XmlOut);
                    }

                    // Segment counters start again at zero for each segment.
                    Array.Clear(aSegmentAdults, 0, aSegmentAdults.Length);
                    Array.Clear(aSegmentChilds, 0, aSegmentChilds.Length);
                    Array.Clear(aSegmentInfants, 0, aSegmentInfants.Length);
                    Array.Clear(aSegmentAdults_IncludeInPrice, 0, aSegmentAdults_IncludeInPrice.Length);
                    Array.Clear(aSegmentChilds_IncludeInPrice, 0, aSegmentChilds_IncludeInPrice.Length);
                    Array.Clear(aSegmentInfants_IncludeInPrice, 0, aSegmentInfants_IncludeInPrice.Length);

                    iIndex = 0;
                    for (DateTime dtDate = _dtStart; dtDate < _dtEnd; dtDate = dtDate.AddDays(1))
                    {
                        // Day counters start again at zero for each day of the segment.
                        Array.Clear(aDayAdults, 0, aDayAdults.Length);
                        Array.Clear(aDayChilds, 0, aDayChilds.Length);
                        Array.Clear(aDayInfants, 0, aDayInfants.Length);
                        Array.Clear(aDayAdults_IncludeInPrice, 0, aDayAdults_IncludeInPrice.Length);
                        Array.Clear(aDayChilds_IncludeInPrice, 0, aDayChilds_IncludeInPrice.Length);
                        Array.Clear(aDayInfants_IncludeInPrice, 0, aDayInfants_IncludeInPrice.Length);

                        DayNode = XmlDoc.CreateElement("DayDevide");
                        SalesSegmentNode.AppendChild(DayNode);

                        // iIndex advances together with dtDate, so D is the node for dtDate.
                        D = aDates[iIndex++];
                        List<ST_MealPersons> lstMeals = dicDays[dtDate];

                        XmlOut = XmlDoc.CreateElement("dtDate");
                        XmlText = XmlDoc.CreateTextNode(dtDate.ToShortDateString());
                        XmlOut.AppendChild(XmlText);
                        DayNode.AppendChild(XmlOut);

                        XmlOut = XmlDoc.CreateElement("sDayWeek");
                        XmlText = XmlDoc.CreateTextNode(CMisc.sDayOfWeek((int)dtDate.DayOfWeek, eLang));
                        XmlOut.AppendChild(XmlText);
                        DayNode.AppendChild(XmlOut);

                        // Each column's counts go into all three levels in one step.
                        for (int i = 0; i < _MealsTyps.lstMealsHeader.Count; i++)
                        {
                            aDayAdults[i] += lstMeals[i].iAdults_Extras;
                            aDayChilds[i] += lstMeals[i].iChilds_Extras;
                            aDayInfants[i] += lstMeals[i].iInfants_Extras;
                            aDayAdults_IncludeInPrice[i] += lstMeals[i].iAdults_IncludeInPrice;
                            aDayChilds_IncludeInPrice[i] += lstMeals[i].iChilds_IncludeInPrice;
                            aDayInfants_IncludeInPrice[i] += lstMeals[i].iInfants_IncludeInPrice;

                            aSegmentAdults[i] += lstMeals[i].iAdults_Extras;
                            aSegmentChilds[i] += lstMeals[i].iChilds_Extras;
                            aSegmentInfants[i] += lstMeals[i].iInfants_Extras;
                            aSegmentAdults_IncludeInPrice[i] += lstMeals[i].iAdults_IncludeInPrice;
                            aSegmentChilds_IncludeInPrice[i] += lstMeals[i].iChilds_IncludeInPrice;
                            aSegmentInfants_IncludeInPrice[i] += lstMeals[i].iInfants_IncludeInPrice;

                            aTotalAdults[i] += lstMeals[i].iAdults_Extras;
                            aTotalChilds[i] += lstMeals[i].iChilds_Extras;
                            aTotalInfants[i] += lstMeals[i].iInfants_Extras;
                            aTotalAdults_IncludeInPrice[i] += lstMeals[i].iAdults_IncludeInPrice;
                            aTotalChilds_IncludeInPrice[i] += lstMeals[i].iChilds_IncludeInPrice;
                            aTotalInfants_IncludeInPrice[i] += lstMeals[i].iInfants_IncludeInPrice;
                        }

                        XmlTotal = XmlDoc.CreateElement("Total");
                        DayNode.AppendChild(XmlTotal);

                        for (int i = 0; i < aDayAdults.Length; i++)
                        {
                            MealNode = XmlDoc.CreateElement("Meal");
                            XmlTotal.AppendChild(MealNode);

                            // Persons are adults plus children; infants are written separately.
                            iPersons = aDayAdults[i] + aDayChilds[i];

                            XmlOut = XmlDoc.CreateElement("iPersons");
                            XmlText = XmlDoc.CreateTextNode(iPersons.ToString());
                            XmlOut.AppendChild(XmlText);
                            MealNode.AppendChild(XmlOut);

                            XmlOut = XmlDoc.CreateElement("iAdults");
                            XmlText = XmlDoc.CreateTextNode(aDayAdults[i].ToString());
                            XmlOut.AppendChild(XmlText);
                            MealNode.AppendChild(XmlOut);

                            XmlOut = XmlDoc.CreateElement("iChilds");
                            XmlText = XmlDoc.CreateTextNode(aDayChilds[i].ToString());
                            XmlOut.AppendChild(XmlText);
                            MealNode.AppendChild(XmlOut);

                            XmlOut = XmlDoc.CreateElement("iInfants");
                            XmlText = XmlDoc.CreateTextNode(aDayInfants[i].ToString());
                            XmlOut.AppendChild(XmlText);
                            MealNode.AppendChild(XmlOut);

                            // Included-in-price persons: adults plus children counted from board
                            // bases, special boards and meal plans.
                            XmlOut = XmlDoc.CreateElement("iPersons_IncludeInPrice");
                            XmlText = XmlDoc.CreateTextNode((aDayAdults_IncludeInPrice[i] + aDayChilds_IncludeInPrice[i]).ToString());
                            XmlOut.AppendChild(XmlText);
                            MealNode.AppendChild(XmlOut);

                            XmlOut = XmlDoc.CreateElement("iAdults_IncludeInPrice");
                            XmlText = XmlDoc.CreateTextNode(aDayAdults_IncludeInPrice[i].ToString());
                            XmlOut.AppendChild(XmlText);
                            MealNode.AppendChild(XmlOut);

                            XmlOut = XmlDoc.CreateElement("iChilds_IncludeInPrice");
                            XmlText = XmlDoc.CreateTextNode(aDayChilds_IncludeInPrice[i].ToString());
                            XmlOut.AppendChild(XmlText);
                            MealNode.AppendChild(XmlOut);

                            XmlOut = XmlDoc.CreateElement("iInfants_IncludeInPrice");
                            XmlText = XmlDoc.CreateTextNode(aDayInfants_IncludeInPrice[i].ToString());
                            XmlOut.AppendChild(XmlText);
                            MealNode.AppendChild(XmlOut);
                        }
                    }

                    XmlTotal = XmlDoc.CreateElement("Total");
                    SalesSegmentNode.AppendChild(XmlTotal);

                    // Segment totals. The loop bound uses the report array's length, which equals
                    // the meal count.
                    for (int i = 0; i < aTotalAdults.Length; i++)
                    {
                        MealNode = XmlDoc.CreateElement("Meal");
                        XmlTotal.AppendChild(MealNode);

                        XmlOut = XmlDoc.CreateElement("iPersons");
                        XmlText = XmlDoc.CreateTextNode((aSegmentAdults[i] + aSegmentChilds[i]).ToString());
                        XmlOut.AppendChild(XmlText);
                        MealNode.AppendChild(XmlOut);

                        XmlOut = XmlDoc.CreateElement("iAdults");
                        XmlText = XmlDoc.CreateTextNode(aSegmentAdults[i].ToString());
                        XmlOut.AppendChild(XmlText);
                        MealNode.AppendChild(XmlOut);

                        XmlOut = XmlDoc.CreateElement("iChilds");
                        XmlText = XmlDoc.CreateTextNode(aSegmentChilds[i].ToString());
                        XmlOut.AppendChild(XmlText);
                        MealNode.AppendChild(XmlOut);

                        XmlOut = XmlDoc.CreateElement("iInfants");
                        XmlText = XmlDoc.CreateTextNode(aSegmentInfants[i].ToString());
                        XmlOut.AppendChild(XmlText);
                        MealNode.AppendChild(XmlOut);

                        XmlOut = XmlDoc.CreateElement("iPersons_IncludeInPrice");
                        XmlText = XmlDoc.CreateTextNode((aSegmentAdults_IncludeInPrice[i] + aSegmentChilds_IncludeInPrice[i]).ToString());
                        XmlOut.AppendChild(XmlText);
                        MealNode.AppendChild(XmlOut);

                        XmlOut = XmlDoc.CreateElement("iAdults_IncludeInPrice");
                        XmlText = XmlDoc.CreateTextNode(aSegmentAdults_IncludeInPrice[i].ToString());
                        XmlOut.AppendChild(XmlText);
                        MealNode.AppendChild(XmlOut);

                        XmlOut = XmlDoc.CreateElement("iChilds_IncludeInPrice");
                        XmlText = XmlDoc.CreateTextNode(aSegmentChilds_IncludeInPrice[i].ToString());
                        XmlOut.AppendChild(XmlText);
                        MealNode.AppendChild(XmlOut);

                        XmlOut = XmlDoc.CreateElement("iInfants_IncludeInPrice");
                        XmlText = XmlDoc.CreateTextNode(aSegmentInfants_IncludeInPrice[i].ToString());
                        XmlOut.AppendChild(XmlText);
                        MealNode.AppendChild(XmlOut);
                    }
                }

                // Report totals over all segments, written once after the last segment.
                XmlTotal = XmlDoc.CreateElement("Total");
                XmlRoot.AppendChild(XmlTotal);

                for (int i = 0; i < aTotalAdults.Length; i++)
                {
                    MealNode = XmlDoc.CreateElement("Meal");
                    XmlTotal.AppendChild(MealNode);

                    XmlOut = XmlDoc.CreateElement("iPersons");
                    XmlText = XmlDoc.CreateTextNode((aTotalAdults[i] + aTotalChilds[i]).ToString());
                    XmlOut.AppendChild(XmlText);
                    MealNode.AppendChild(XmlOut);

                    XmlOut = XmlDoc.CreateElement("iAdults");
                    XmlText = XmlDoc.CreateTextNode(aTotalAdults[i].ToString());
                    XmlOut.AppendChild(XmlText);
                    MealNode.AppendChild(XmlOut);

                    XmlOut = XmlDoc.CreateElement("iChilds");
                    XmlText = XmlDoc.CreateTextNode(aTotalChilds[i].ToString());
                    XmlOut.AppendChild(XmlText);
                    MealNode.AppendChild(XmlOut);

                    XmlOut = XmlDoc.CreateElement("iInfants");
                    XmlText = XmlDoc.CreateTextNode(aTotalInfants[i].ToString());
                    XmlOut.AppendChild(XmlText);
                    MealNode.AppendChild(XmlOut);

                    XmlOut = XmlDoc.CreateElement("iPersons_IncludeInPrice");
                    XmlText = XmlDoc.CreateTextNode((aTotalAdults_IncludeInPrice[i] + aTotalChilds_IncludeInPrice[i]).ToString());
                    XmlOut.AppendChild(XmlText);
                    MealNode.AppendChild(XmlOut);

                    XmlOut = XmlDoc.CreateElement("iAdults_IncludeInPrice");
                    XmlText = XmlDoc.CreateTextNode(aTotalAdults_IncludeInPrice[i].ToString());
                    XmlOut.AppendChild(XmlText);
                    MealNode.AppendChild(XmlOut);

                    XmlOut = XmlDoc.CreateElement("iChilds_IncludeInPrice");
                    XmlText = XmlDoc.CreateTextNode(aTotalChilds_IncludeInPrice[i].ToString());
                    XmlOut.AppendChild(XmlText);
                    MealNode.AppendChild(XmlOut);

                    XmlOut = XmlDoc.CreateElement("iInfants_IncludeInPrice");
                    XmlText = XmlDoc.CreateTextNode(aTotalInfants_IncludeInPrice[i].ToString());
                    XmlOut.AppendChild(XmlText);
                    MealNode.AppendChild(XmlOut);
                }
            }
            else if (_eGroupBy == eDinningRoomGroupBy_t.ByRes)
            {
                // ByRes: one DayDevide per day with a row per line that has persons, the kitchen
                // remarks of those orders, day totals, and report totals at the end.
                iIndex = 0;
                for (DateTime dt = _dtStart; dt < _dtEnd; dt = dt.AddDays(1))
                {
                    Array.Clear(aDayAdults, 0, aDayAdults.Length);
                    Array.Clear(aDayChilds, 0, aDayChilds.Length);
                    Array.Clear(aDayInfants, 0, aDayInfants.Length);
                    Array.Clear(aDayAdults_IncludeInPrice, 0, aDayAdults_IncludeInPrice.Length);
                    Array.Clear(aDayChilds_IncludeInPrice, 0, aDayChilds_IncludeInPrice.Length);
                    Array.Clear(aDayInfants_IncludeInPrice, 0, aDayInfants_IncludeInPrice.Length);

                    DayNode = XmlDoc.CreateElement("DayDevide");
                    XmlRoot.AppendChild(DayNode);

                    D = aDates[iIndex++];

                    // A Remarks node with a fixed iLinesCount of 1 is added to each day, and the
                    // kitchen remarks of the day's orders are appended to it below.
                    XmlRemarksNode = XmlDoc.CreateElement("Remarks");
                    DayNode.AppendChild(XmlRemarksNode);

                    XmlOut = XmlDoc.CreateElement("iLinesCount");
                    XmlText = XmlDoc.CreateTextNode("1");
                    XmlOut.AppendChild(XmlText);
                    XmlRemarksNode.AppendChild(XmlOut);

                    XmlOut = XmlDoc.CreateElement("dtDate");
                    XmlText = XmlDoc.CreateTextNode(D.dtDate.ToShortDateString());
                    XmlOut.AppendChild(XmlText);
                    DayNode.AppendChild(XmlOut);

                    XmlOut = XmlDoc.CreateElement("sDayWeek");
                    XmlText = XmlDoc.CreateTextNode(CMisc.sDayOfWeek((int)D.dtDate.DayOfWeek, eLang));
                    XmlOut.AppendChild(XmlText);
                    DayNode.AppendChild(XmlOut);

                    for (int j = 0; j < D.lstValues.Count; j++)
                    {
                        // Only lines flagged as having persons are written.
                        if (D.lstValues[j].bHasPersons)
                        {
                            RoomNode = XmlDoc.CreateElement("Room");
                            DayNode.AppendChild(RoomNode);

                            DayInRoomNode = XmlDoc.CreateElement("Day");
                            RoomNode.AppendChild(DayInRoomNode);

                            // The remark is loaded once per order per call, with the date and
                            // client of the first day it appears.
                            if (!dicOrderId__Remark.ContainsKey(D.lstValues[j].iOrderId))
                            {
                                sTmp = GetKitchenRemark(_iItemId, D.lstValues[j].iOrderId);
                                dicOrderId__Remark.Add(D.lstValues[j].iOrderId, string.IsNullOrEmpty(sTmp) ? null : new CKitchenRemark(D.dtDate, D.lstValues[j].iOrderId, D.lstValues[j].iOrderId, D.lstValues[j].sClientName, sTmp));
                            }

                            XmlOut = XmlDoc.CreateElement("iOrderId");
                            XmlText = XmlDoc.CreateTextNode(D.lstValues[j].iOrderId.ToString());
                            XmlOut.AppendChild(XmlText);
                            DayInRoomNode.AppendChild(XmlOut);

                            XmlOut = XmlDoc.CreateElement("sClientName");
                            XmlText = XmlDoc.CreateTextNode(D.lstValues[j].sClientName);
                            XmlOut.AppendChild(XmlText);
                            DayInRoomNode.AppendChild(XmlOut);

                            // The catch gives an empty remark if the lookup fails.
                            try
                            {
                                sTmp = dicOrderId__Remark[D.lstValues[j].iOrderId] != null ? dicOrderId__Remark[D.lstValues[j].iOrderId].sRemark : "";
                            }
                            catch
                            {
                                sTmp = "";
                            }

                            // 1 when the order has a non-empty kitchen remark, otherwise 0.
                            XmlOut = XmlDoc.CreateElement("bHasKitchenRemark");
                            XmlText = XmlDoc.CreateTextNode(sTmp.Length > 0 ? "1" : "0");
                            XmlOut.AppendChild(XmlText);
                            DayInRoomNode.AppendChild(XmlOut);

                            XmlMealsNode = XmlDoc.CreateElement("Meals");
                            RoomNode.AppendChild(XmlMealsNode);

                            for (int i = 0; i < _MealsTyps.lstMealsHeader.Count; i++)
                            {
                                MealNode = XmlDoc.CreateElement("Meal");
                                XmlMealsNode.AppendChild(MealNode);

                                AdultsRoomMeal = D.lstValues[j].aaMeals[i];
                                if (AdultsRoomMeal != null)
                                {
                                    XmlOut = XmlDoc.CreateElement("iAdults");
                                    XmlText = XmlDoc.CreateTextNode(AdultsRoomMeal.iAdults.ToString());
                                    XmlOut.AppendChild(XmlText);
                                    MealNode.AppendChild(XmlOut);

                                    XmlOut = XmlDoc.CreateElement("iChilds");
                                    XmlText = XmlDoc.CreateTextNode(AdultsRoomMeal.iChilds.ToString());
                                    XmlOut.AppendChild(XmlText);
                                    MealNode.AppendChild(XmlOut);

                                    XmlOut = XmlDoc.CreateElement("iInfants");
                                    XmlText = XmlDoc.CreateTextNode(AdultsRoomMeal.iInfants.ToString());
                                    XmlOut.AppendChild(XmlText);
                                    MealNode.AppendChild(XmlOut);

                                    XmlOut = XmlDoc.CreateElement("iAdults_IncludeInPrice");
                                    XmlText = XmlDoc.CreateTextNode(AdultsRoomMeal.iAdults_IncludeInPrice.ToString());
                                    XmlOut.AppendChild(XmlText);
                                    MealNode.AppendChild(XmlOut);

                                    XmlOut = XmlDoc.CreateElement("iChilds_IncludeInPrice");
                                    XmlText = XmlDoc.CreateTextNode(AdultsRoomMeal.iChilds_IncludeInPrice.ToString());
                                    XmlOut.AppendChild(XmlText);
                                    MealNode.AppendChild(XmlOut);

                                    XmlOut = XmlDoc.CreateElement("iInfants_IncludeInPrice");
                                    XmlText = XmlDoc.CreateTextNode(AdultsRoomMeal.iInfants_IncludeInPrice.ToString());
                                    XmlOut.AppendChild(XmlText);
                                    MealNode.AppendChild(XmlOut);

                                    SeatsNode = XmlDoc.CreateElement("Seats");
                                    MealNode.AppendChild(SeatsNode);

                                    // Seats are written in the order they were added to the cell.
                                    foreach (KeyValuePair<short, CRoomMealSeat> S in AdultsRoomMeal.Seats)
                                    {
                                        SeatNode = XmlDoc.CreateElement("Seat");
                                        SeatsNode.AppendChild(SeatNode);

                                        XmlOut = XmlDoc.CreateElement("iSeat");
                                        XmlText = XmlDoc.CreateTextNode(S.Key.ToString());
                                        XmlOut.AppendChild(XmlText);
                                        SeatNode.AppendChild(XmlOut);

                                        string sSeatStartTime = "";
                                        if (_Seat_Settings.ContainsKey(_MealsTyps.lstMealsHeader[i].iExtraType))
                                        {
                                            sSeatStartTime = _Seat_Settings[_MealsTyps.lstMealsHeader[i].iExtraType].GetSeatStartTime(S.Key);
                                        }

                                        XmlOut = XmlDoc.CreateElement("sSeatStartTime");
                                        XmlText = XmlDoc.CreateTextNode(sSeatStartTime);
                                        XmlOut.AppendChild(XmlText);
                                        SeatNode.AppendChild(XmlOut);

                                        XmlOut = XmlDoc.CreateElement("iAdults");
                                        XmlText = XmlDoc.CreateTextNode(S.Value.iAdults.ToString());
                                        XmlOut.AppendChild(XmlText);
                                        SeatNode.AppendChild(XmlOut);

                                        XmlOut = XmlDoc.CreateElement("iChilds");
                                        XmlText = XmlDoc.CreateTextNode(S.Value.iChilds.ToString());
                                        XmlOut.AppendChild(XmlText);
                                        SeatNode.AppendChild(XmlOut);

                                        XmlOut = XmlDoc.CreateElement("iInfants");
                                        XmlText = XmlDoc.CreateTextNode(S.Value.iInfants.ToString());
                                        XmlOut.AppendChild(XmlText);
                                        SeatNode.AppendChild(XmlOut);
                                    }

                                    XmlOut = XmlDoc.CreateElement("sRemark");
                                    XmlText = XmlDoc.CreateTextNode(AdultsRoomMeal.sRemark);
                                    XmlOut.AppendChild(XmlText);
                                    MealNode.AppendChild(XmlOut);

                                    // iRemarkLength is the character count of the cell's remark, 0
                                    // for the empty string AddMeal stores when no remark is given.
                                    XmlOut = XmlDoc.CreateElement("iRemarkLength");
                                    XmlText = XmlDoc.CreateTextNode(AdultsRoomMeal.sRemark.Length.ToString());
                                    XmlOut.AppendChild(XmlText);
                                    MealNode.AppendChild(XmlOut);

                                    // Written cells are added to both the day counters and the
                                    // report counters.
                                    aDayAdults[i] += AdultsRoomMeal.iAdults;
                                    aDayChilds[i] += AdultsRoomMeal.iChilds;
                                    aDayInfants[i] += AdultsRoomMeal.iInfants;
                                    aDayAdults_IncludeInPrice[i] += AdultsRoomMeal.iAdults_IncludeInPrice;
                                    aDayChilds_IncludeInPrice[i] += AdultsRoomMeal.iChilds_IncludeInPrice;
                                    aDayInfants_IncludeInPrice[i] += AdultsRoomMeal.iInfants_IncludeInPrice;

                                    aTotalAdults[i] += AdultsRoomMeal.iAdults;
                                    aTotalChilds[i] += AdultsRoomMeal.iChilds;
                                    aTotalInfants[i] += AdultsRoomMeal.iInfants;
                                    aTotalAdults_IncludeInPrice[i] += AdultsRoomMeal.iAdults_IncludeInPrice;
                                    aTotalChilds_IncludeInPrice[i] += AdultsRoomMeal.iChilds_IncludeInPrice;
                                    aTotalInfants_IncludeInPrice[i] += AdultsRoomMeal.iInfants_IncludeInPrice;
                                }
                            }

                            // Each order's remark is written at most once per day, because
                            // WriteKitchenRemark_To_Xml tracks order ids per date.
                            if (sTmp.Length > 0)
                            {
                                WriteKitchenRemark_To_Xml(dicOrderId__Remark[D.lstValues[j].iOrderId], dt, XmlDoc, XmlRemarksNode);
                            }
                        }
                    }

                    // Day totals, including the included-in-price counts.
                    XmlTotal = XmlDoc.CreateElement("Total");
                    DayNode.AppendChild(XmlTotal);

                    for (int i = 0; i < aDayAdults.Length; i++)
                    {
                        MealNode = XmlDoc.CreateElement("Meal");
                        XmlTotal.AppendChild(MealNode);

                        XmlOut = XmlDoc.CreateElement("iPersons");
                        XmlText = XmlDoc.CreateTextNode((aDayAdults[i] + aDayChilds[i]).ToString());
                        XmlOut.AppendChild(XmlText);
                        MealNode.AppendChild(XmlOut);

                        XmlOut = XmlDoc.CreateElement("iAdults");
                        XmlText = XmlDoc.CreateTextNode(aDayAdults[i].ToString());
                        XmlOut.AppendChild(XmlText);
                        MealNode.AppendChild(XmlOut);

                        XmlOut = XmlDoc.CreateElement("iChilds");
                        XmlText = XmlDoc.CreateTextNode(aDayChilds[i].ToString());
                        XmlOut.AppendChild(XmlText);
                        MealNode.AppendChild(XmlOut);

                        XmlOut = XmlDoc.CreateElement("iInfants");
                        XmlText = XmlDoc.CreateTextNode(aDayInfants[i].ToString());
                        XmlOut.AppendChild(XmlText);
                        MealNode.AppendChild(XmlOut);

                        XmlOut = XmlDoc.CreateElement("iPersons_IncludeInPrice");
                        XmlText = XmlDoc.CreateTextNode((aDayAdults_IncludeInPrice[i] + aDayChilds_IncludeInPrice[i]).ToString());
                        XmlOut.AppendChild(XmlText);
                        MealNode.AppendChild(XmlOut);

                        XmlOut = XmlDoc.CreateElement("iAdults_IncludeInPrice");
                        XmlText = XmlDoc.CreateTextNode(aDayAdults_IncludeInPrice[i].ToString());
                        XmlOut.AppendChild(XmlText);
                        MealNode.AppendChild(XmlOut);

                        XmlOut = XmlDoc.CreateElement("iChilds_IncludeInPrice");
                        XmlText = XmlDoc.CreateTextNode(aDayChilds_IncludeInPrice[i].ToString());
                        XmlOut.AppendChild(XmlText);
                        MealNode.AppendChild(XmlOut);

                        XmlOut = XmlDoc.CreateElement("iInfants_IncludeInPrice");
                        XmlText = XmlDoc.CreateTextNode(aDayInfants_IncludeInPrice[i].ToString());
                        XmlOut.AppendChild(XmlText);
                        MealNode.AppendChild(XmlOut);
                    }
                }

                // Report totals over all days.
                XmlTotal = XmlDoc.CreateElement("Total");
                XmlRoot.AppendChild(XmlTotal);

                for (int i = 0; i < aTotalAdults.Length; i++)
                {
                    MealNode = XmlDoc.CreateElement("Meal");
                    XmlTotal.AppendChild(MealNode);

                    XmlOut = XmlDoc.CreateElement("iPersons");
                    XmlText = XmlDoc.CreateTextNode((aTotalAdults[i] + aTotalChilds[i]).ToString());
                    XmlOut.AppendChild(XmlText);
                    MealNode.AppendChild(XmlOut);

                    XmlOut = XmlDoc.CreateElement("iAdults");
                    XmlText = XmlDoc.CreateTextNode(aTotalAdults[i].ToString());
                    XmlOut.AppendChild(XmlText);
                    MealNode.AppendChild(XmlOut);

                    XmlOut = XmlDoc.CreateElement("iChilds");
                    XmlText = XmlDoc.CreateTextNode(aTotalChilds[i].ToString());
                    XmlOut.AppendChild(XmlText);
                    MealNode.AppendChild(XmlOut);

                    XmlOut = XmlDoc.CreateElement("iInfants");
                    XmlText = XmlDoc.CreateTextNode(aTotalInfants[i].ToString());
                    XmlOut.AppendChild(XmlText);
                    MealNode.AppendChild(XmlOut);

                    XmlOut = XmlDoc.CreateElement("iPersons_IncludeInPrice");
                    XmlText = XmlDoc.CreateTextNode((aTotalAdults_IncludeInPrice[i] + aTotalChilds_IncludeInPrice[i]).ToString());
                    XmlOut.AppendChild(XmlText);
                    MealNode.AppendChild(XmlOut);

                    XmlOut = XmlDoc.CreateElement("iAdults_IncludeInPrice");
                    XmlText = XmlDoc.CreateTextNode(aTotalAdults_IncludeInPrice[i].ToString());
                    XmlOut.AppendChild(XmlText);
                    MealNode.AppendChild(XmlOut);

                    XmlOut = XmlDoc.CreateElement("iChilds_IncludeInPrice");
                    XmlText = XmlDoc.CreateTextNode(aTotalChilds_IncludeInPrice[i].ToString());
                    XmlOut.AppendChild(XmlText);
                    MealNode.AppendChild(XmlOut);

                    XmlOut = XmlDoc.CreateElement("iInfants_IncludeInPrice");
                    XmlText = XmlDoc.CreateTextNode(aTotalInfants_IncludeInPrice[i].ToString());
                    XmlOut.AppendChild(XmlText);
                    MealNode.AppendChild(XmlOut);
                }
            }
            else if (_eGroupBy == eDinningRoomGroupBy_t.ByRoom)
            {
                // ByRoom: one DayDevide per day with a row per line. Breakfast comes from the next
                // day's matching line, and day and report totals are plain counts only.
                iIndex = 0;
                for (DateTime dt = _dtStart; dt < _dtEnd; dt = dt.AddDays(1))
                {
                    // Only the plain counters are cleared and summed here; this layout does not
                    // write included-in-price counts.
                    Array.Clear(aDayAdults, 0, aDayAdults.Length);
                    Array.Clear(aDayChilds, 0, aDayChilds.Length);
                    Array.Clear(aDayInfants, 0, aDayInfants.Length);

                    DayNode = XmlDoc.CreateElement("DayDevide");
                    XmlRoot.AppendChild(DayNode);

                    XmlRemarksNode = XmlDoc.CreateElement("Remarks");
                    DayNode.AppendChild(XmlRemarksNode);

                    XmlOut = XmlDoc.CreateElement("iLinesCount");
                    XmlText = XmlDoc.CreateTextNode("1");
                    XmlOut.AppendChild(XmlText);
                    XmlRemarksNode.AppendChild(XmlOut);

                    D = aDates[iIndex++];
                    CDinningRoomRpt_DateNode NextD = null;
                    // dt + 1 < _dtEnd + 1 holds for every dt in this loop, so NextD is always
                    // read; the extra ByRoom slot from Init keeps the index in range. Example:
                    // days 10 to 12 give slots 10, 11 and 12, and on day 11 NextD is the slot for
                    // day 12.
                    if (dt.AddDays(1) < _dtEnd.AddDays(1))
                    {
                        NextD = aDates[iIndex];
                    }

                    XmlOut = XmlDoc.CreateElement("dtDate");
                    XmlText = XmlDoc.CreateTextNode(D.dtDate.ToShortDateString());
                    XmlOut.AppendChild(XmlText);
                    DayNode.AppendChild(XmlOut);

                    XmlOut = XmlDoc.CreateElement("sDayWeek");
                    XmlText = XmlDoc.CreateTextNode(CMisc.sDayOfWeek((int)D.dtDate.DayOfWeek, eLang));
                    XmlOut.AppendChild(XmlText);
                    DayNode.AppendChild(XmlOut);

                    // An empty day takes its row count from the next day.
                    int iLinesCount = D.lstValues.Count;
                    if (iLinesCount == 0)
                    {
                        iLinesCount = NextD.lstValues.Count;
                    }

                    // The element named Seat holds every room of the day and the day total.
                    ElementDayInRoom = XmlDoc.CreateElement("Seat");
                    DayNode.AppendChild(ElementDayInRoom);

                    for (int j = 0; j < iLinesCount; j++)
                    {
                        bool bHasPersons = false;

                        RoomNode = XmlDoc.CreateElement("Room");
                        ElementDayInRoom.AppendChild(RoomNode);

                        CDinningRoomRpt2_Line _Order;
                        // Rows come from the day, or from the next day when the day has none.
                        if (D.lstValues.Count > 0)
                        {
                            _Order = D.lstValues[j];
                        }
                        else
                        {
                            _Order = NextD.lstValues[j];
                        }

                        XmlOut = XmlDoc.CreateElement("iSubItemId");
                        XmlText = XmlDoc.CreateTextNode(_Order.iSubItemId.ToString());
                        XmlOut.AppendChild(XmlText);
                        RoomNode.AppendChild(XmlOut);

                        XmlOut = XmlDoc.CreateElement("sRoomType");
                        XmlText = XmlDoc.CreateTextNode(_Order.sSubItemName);
                        XmlOut.AppendChild(XmlText);
                        RoomNode.AppendChild(XmlOut);

                        XmlOut = XmlDoc.CreateElement("iRoomId");
                        XmlText = XmlDoc.CreateTextNode(_Order.iRoomId.ToString());
                        XmlOut.AppendChild(XmlText);
                        RoomNode.AppendChild(XmlOut);

                        XmlOut = XmlDoc.CreateElement("sName");
                        XmlText = XmlDoc.CreateTextNode(_Order.sRoomName);
                        XmlOut.AppendChild(XmlText);
                        RoomNode.AppendChild(XmlOut);

                        // iSort is the room's sort value set by SetSubItemName, and 0 when no room
                        // row matched.
                        XmlOut = XmlDoc.CreateElement("iSort");
                        XmlText = XmlDoc.CreateTextNode(_Order.iSort.ToString());
                        XmlOut.AppendChild(XmlText);
                        RoomNode.AppendChild(XmlOut);

                        DayInRoomNode = XmlDoc.CreateElement("Day");
                        RoomNode.AppendChild(DayInRoomNode);

                        // The remark is loaded once per order per call.
                        if (!dicOrderId__Remark.ContainsKey(_Order.iOrderId))
                        {
                            sTmp = GetKitchenRemark(_iItemId, _Order.iOrderId);
                            dicOrderId__Remark.Add(_Order.iOrderId, string.IsNullOrEmpty(sTmp) ? null : new CKitchenRemark(D.dtDate, _Order.iOrderId, _Order.iOrderId, _Order.sClientName, sTmp));
                        }

                        XmlOut = XmlDoc.CreateElement("iOrderId");
                        XmlText = XmlDoc.CreateTextNode(_Order.iOrderId.ToString());
                        XmlOut.AppendChild(XmlText);
                        DayInRoomNode.AppendChild(XmlOut);

                        XmlOut = XmlDoc.CreateElement("sClientName");
                        XmlText = XmlDoc.CreateTextNode(_Order.sClientName);
                        XmlOut.AppendChild(XmlText);
                        DayInRoomNode.AppendChild(XmlOut);

                        try
                        {
                            sTmp = dicOrderId__Remark[_Order.iOrderId] != null ? dicOrderId__Remark[_Order.iOrderId].sRemark : "";
                        }
                        catch
                        {
                            sTmp = "";
                        }

                        // 1 when the order has a non-empty kitchen remark, otherwise 0.
                        XmlOut = XmlDoc.CreateElement("bHasKitchenRemark");
                        XmlText = XmlDoc.CreateTextNode(sTmp.Length > 0 ? "1" : "0");
                        XmlOut.AppendChild(XmlText);
                        DayInRoomNode.AppendChild(XmlOut);

                        XmlMealsNode = XmlDoc.CreateElement("Meals");
                        RoomNode.AppendChild(XmlMealsNode);

                        for (int i = 0; i < _MealsTyps.lstMealsHeader.Count; i++)
                        {
                            MealNode = XmlDoc.CreateElement("Meal");
                            XmlMealsNode.AppendChild(MealNode);

                            // Breakfast uses the same next-day matching as Fill_CMealsRpt: order,
                            // sub-item and reservation line must agree, or the same index is used
                            // when the day has fewer rows.
                            if (_MealsTyps.lstMealsHeader[i].iExtraType == (int)eExtraType_t.Breakfast)
                            {
                                if (NextD == null)
                                {
                                    AdultsRoomMeal = null;
                                }
                                else
                                {
                                    AdultsRoomMeal = null;
                                    for (int iNextDayOrders = 0; AdultsRoomMeal == null && iNextDayOrders < NextD.lstValues.Count; iNextDayOrders++)
                                    {
                                        if (j < D.lstValues.Count)
                                        {
                                            if (NextD.lstValues[iNextDayOrders].iOrderId == D.lstValues[j].iOrderId &&
                                                NextD.lstValues[iNextDayOrders].iSubItemId == D.lstValues[j].iSubItemId &&
                                                NextD.lstValues[iNextDayOrders].iResLineId == D.lstValues[j].iResLineId)
                                            {
                                                AdultsRoomMeal = NextD.lstValues[iNextDayOrders].aaMeals[i];
                                            }
                                        }
                                        else
                                        {
                                            AdultsRoomMeal = NextD.lstValues[j].aaMeals[i];
                                        }
                                    }
                                }
                            }
                            else if (D.lstValues.Count > 0)
                            {
                                // Other meals read the same day's row. With no rows on the day
                                // they stay null and the Meal node is left empty.
                                AdultsRoomMeal = D.lstValues[j].aaMeals[i];
                            }
                            else
                            {
                                AdultsRoomMeal = null;
                            }

                            if (AdultsRoomMeal != null)
                            {
                                XmlOut = XmlDoc.CreateElement("iAdults");
                                XmlText = XmlDoc.CreateTextNode(AdultsRoomMeal.iAdults.ToString());
                                XmlOut.AppendChild(XmlText);
                                MealNode.AppendChild(XmlOut);

                                XmlOut = XmlDoc.CreateElement("iChilds");
                                XmlText = XmlDoc.CreateTextNode(AdultsRoomMeal.iChilds.ToString());
                                XmlOut.AppendChild(XmlText);
                                MealNode.AppendChild(XmlOut);

                                XmlOut = XmlDoc.CreateElement("iInfants");
                                XmlText = XmlDoc.CreateTextNode(AdultsRoomMeal.iInfants.ToString());
                                XmlOut.AppendChild(XmlText);
                                MealNode.AppendChild(XmlOut);

                                // A room has persons when any of its written meals has adults or
                                // children.
                                if (AdultsRoomMeal.iAdults > 0 || AdultsRoomMeal.iChilds > 0)
                                {
                                    bHasPersons = true;
                                }

                                SeatsNode = XmlDoc.CreateElement("Seats");
                                MealNode.AppendChild(SeatsNode);

                                foreach (KeyValuePair<short, CRoomMealSeat> S in AdultsRoomMeal.Seats)
                                {
                                    SeatNode = XmlDoc.CreateElement("Seat");
                                    SeatsNode.AppendChild(SeatNode);

                                    XmlOut = XmlDoc.CreateElement("iSeat");
                                    XmlText = XmlDoc.CreateTextNode(S.Key.ToString());
                                    XmlOut.AppendChild(XmlText);
                                    SeatNode.AppendChild(XmlOut);

                                    // The seat time is looked up by the meal type of column i.
                                    string sSeatStartTime = "";
                                    if (_Seat_Settings.ContainsKey(_MealsTyps.lstMealsHeader[i].iExtraType))
                                    {
                                        sSeatStartTime = _Seat_Settings[_MealsTyps.lstMealsHeader[i].iExtraType].GetSeatStartTime(S.Key);
                                    }

                                    XmlOut = XmlDoc.CreateElement("sSeatStartTime");
                                    XmlText = XmlDoc.CreateTextNode(sSeatStartTime);
                                    XmlOut.AppendChild(XmlText);
                                    SeatNode.AppendChild(XmlOut);

                                    XmlOut = XmlDoc.CreateElement("iAdults");
                                    XmlText = XmlDoc.CreateTextNode(S.Value.iAdults.ToString());
                                    XmlOut.AppendChild(XmlText);
                                    SeatNode.AppendChild(XmlOut);

                                    XmlOut = XmlDoc.CreateElement("iChilds");
                                    XmlText = XmlDoc.CreateTextNode(S.Value.iChilds.ToString());
                                    XmlOut.AppendChild(XmlText);
                                    SeatNode.AppendChild(XmlOut);

                                    XmlOut = XmlDoc.CreateElement("iInfants");
                                    XmlText = XmlDoc.CreateTextNode(S.Value.iInfants.ToString());
                                    XmlOut.AppendChild(XmlText);
                                    SeatNode.AppendChild(XmlOut);
                                }

                                XmlOut = XmlDoc.CreateElement("sRemark");
                                XmlText = XmlDoc.CreateTextNode(AdultsRoomMeal.sRemark);
                                XmlOut.AppendChild(XmlText);
                                MealNode.AppendChild(XmlOut);

                                XmlOut = XmlDoc.CreateElement("iRemarkLength");
                                XmlText = XmlDoc.CreateTextNode(AdultsRoomMeal.sRemark.Length.ToString());
                                XmlOut.AppendChild(XmlText);
                                MealNode.AppendChild(XmlOut);

                                // Only the plain counts feed the day and report totals.
                                aDayAdults[i] += AdultsRoomMeal.iAdults;
                                aDayChilds[i] += AdultsRoomMeal.iChilds;
                                aDayInfants[i] += AdultsRoomMeal.iInfants;
                                aTotalAdults[i] += AdultsRoomMeal.iAdults;
                                aTotalChilds[i] += AdultsRoomMeal.iChilds;
                                aTotalInfants[i] += AdultsRoomMeal.iInfants;
                            }
                        }

                        // Written after all meals, so it reflects every column of the row.
                        XmlOut = XmlDoc.CreateElement("bHasPersons");
                        XmlText = XmlDoc.CreateTextNode(bHasPersons ? "1" : "0");
                        XmlOut.AppendChild(XmlText);
                        RoomNode.AppendChild(XmlOut);

                        // The remark is written only for rooms with persons. sTmp holds this
                        // order's remark from the lookup above.
                        if (sTmp.Length > 0 & bHasPersons)
                        {
                            WriteKitchenRemark_To_Xml(dicOrderId__Remark[_Order.iOrderId], dt, XmlDoc, XmlRemarksNode);
                        }
                    }

                    // Day totals go inside the Seat container, after the rooms.
                    XmlTotal = XmlDoc.CreateElement("Total");
                    ElementDayInRoom.AppendChild(XmlTotal);

                    for (int i = 0; i < aDayAdults.Length; i++)
                    {
                        MealNode = XmlDoc.CreateElement("Meal");
                        XmlTotal.AppendChild(MealNode);

                        XmlOut = XmlDoc.CreateElement("iPersons");
                        XmlText = XmlDoc.CreateTextNode((aDayAdults[i] + aDayChilds[i]).ToString());
                        XmlOut.AppendChild(XmlText);
                        MealNode.AppendChild(XmlOut);

                        XmlOut = XmlDoc.CreateElement("iAdults");
                        XmlText = XmlDoc.CreateTextNode(aDayAdults[i].ToString());
                        XmlOut.AppendChild(XmlText);
                        MealNode.AppendChild(XmlOut);

                        XmlOut = XmlDoc.CreateElement("iChilds");
                        XmlText = XmlDoc.CreateTextNode(aDayChilds[i].ToString());
                        XmlOut.AppendChild(XmlText);
                        MealNode.AppendChild(XmlOut);

                        XmlOut = XmlDoc.CreateElement("iInfants");
                        XmlText = XmlDoc.CreateTextNode(aDayInfants[i].ToString());
                        XmlOut.AppendChild(XmlText);
                        MealNode.AppendChild(XmlOut);
                    }
                }

                // Report totals over all days.
                XmlTotal = XmlDoc.CreateElement("Total");
                XmlRoot.AppendChild(XmlTotal);

                for (int i = 0; i < aTotalAdults.Length; i++)
                {
                    MealNode = XmlDoc.CreateElement("Meal");
                    XmlTotal.AppendChild(MealNode);

                    XmlOut = XmlDoc.CreateElement("iPersons");
                    XmlText = XmlDoc.CreateTextNode((aTotalAdults[i] + aTotalChilds[i]).ToString());
                    XmlOut.AppendChild(XmlText);
                    MealNode.AppendChild(XmlOut);

                    XmlOut = XmlDoc.CreateElement("iAdults");
                    XmlText = XmlDoc.CreateTextNode(aTotalAdults[i].ToString());
                    XmlOut.AppendChild(XmlText);
                    MealNode.AppendChild(XmlOut);

                    XmlOut = XmlDoc.CreateElement("iChilds");
                    XmlText = XmlDoc.CreateTextNode(aTotalChilds[i].ToString());
                    XmlOut.AppendChild(XmlText);
                    MealNode.AppendChild(XmlOut);

                    XmlOut = XmlDoc.CreateElement("iInfants");
                    XmlText = XmlDoc.CreateTextNode(aTotalInfants[i].ToString());
                    XmlOut.AppendChild(XmlText);
                    MealNode.AppendChild(XmlOut);
                }
            }
            else if (_eGroupBy == eDinningRoomGroupBy_t.ByRoomSingleMeal)
            {
                // ByRoomSingleMeal: lines are grouped per date and seat, then written seat by seat
                // with their counts for that seat.
                bool bHasPersons = false;
                // Maps each date to its seats, and each seat to its start time and the lines that
                // use it.
                CRptDinningRoom_SingleMeal oRptDinningRoom_SingleMeal = new CRptDinningRoom_SingleMeal();

                iIndex = 0;
                // A line is listed under every seat key its meals use. When Init loaded the
                // headers for this grouping it kept one, so each line has one meal and iLine stays
                // 0.
                for (DateTime dtDate = _dtStart; dtDate < _dtEnd; dtDate = dtDate.AddDays(1))
                {
                    D = aDates[iIndex++];

                    foreach (CDinningRoomRpt2_Line Line in D.lstValues)
                    {
                        // Dates without lines get no entry and so no DayDevide node.
                        if (!oRptDinningRoom_SingleMeal.lstDates.ContainsKey(dtDate))
                        {
                            oRptDinningRoom_SingleMeal.lstDates.Add(dtDate, new Dictionary<short, CRptDinningRoom_SingleMeal_Seat>());
                        }

                        int iLine = 0;
                        foreach (CRoomMeal M in Line.aaMeals)
                        {
                            foreach (KeyValuePair<short, CRoomMealSeat> S in M.Seats)
                            {
                                if (!oRptDinningRoom_SingleMeal.lstDates[dtDate].ContainsKey(S.Key))
                                {
                                    oRptDinningRoom_SingleMeal.lstDates[dtDate].Add(S.Key, new CRptDinningRoom_SingleMeal_Seat());
                                    oRptDinningRoom_SingleMeal.lstDates[dtDate][S.Key].iSeatId = S.Key;

                                    string sHour = "";
                                    // The seat time is set once per date and seat, from the meal
                                    // type that first used that seat.
                                    if (_Seat_Settings.ContainsKey(_MealsTyps.lstMealsHeader[iLine].iExtraType))
                                    {
                                        sHour = _Seat_Settings[_MealsTyps.lstMealsHeader[iLine].iExtraType].GetSeatStartTime(S.Key);
                                    }
                                    oRptDinningRoom_SingleMeal.lstDates[dtDate][S.Key].sTime = sHour;
                                }

                                // The same line can appear under several seats, once per seat its
                                // meals use.
                                oRptDinningRoom_SingleMeal.lstDates[dtDate][S.Key].Lines.Add(Line);
                            }
                            iLine++;
                        }
                    }
                }

                // Dates follow the insertion order of lstDates, and the seats within a date are
                // sorted by key.
                foreach (KeyValuePair<DateTime, Dictionary<short, CRptDinningRoom_SingleMeal_Seat>> DayRooms in oRptDinningRoom_SingleMeal.lstDates)
                {
                    DayNode = XmlDoc.CreateElement("DayDevide");
                    XmlRoot.AppendChild(DayNode);

                    XmlOut = XmlDoc.CreateElement("dtDate");
                    XmlText = XmlDoc.CreateTextNode(DayRooms.Key.ToShortDateString());
                    XmlOut.AppendChild(XmlText);
                    DayNode.AppendChild(XmlOut);

                    XmlOut = XmlDoc.CreateElement("sDayWeek");
                    XmlText = XmlDoc.CreateTextNode(CMisc.sDayOfWeek((int)DayRooms.Key.DayOfWeek, eLang));
                    XmlOut.AppendChild(XmlText);
                    DayNode.AppendChild(XmlOut);

                    foreach (KeyValuePair<short, CRptDinningRoom_SingleMeal_Seat> _SeatLines in DayRooms.Value.OrderBy(obj => obj.Key).ToDictionary(obj => obj.Key, obj => obj.Value))
                    {
                        ElementDayInRoom = XmlDoc.CreateElement("Seat");
                        DayNode.AppendChild(ElementDayInRoom);

                        XmlOut = XmlDoc.CreateElement("iSeat");
                        XmlText = XmlDoc.CreateTextNode(_SeatLines.Key.ToString());
                        XmlOut.AppendChild(XmlText);
                        ElementDayInRoom.AppendChild(XmlOut);

                        XmlOut = XmlDoc.CreateElement("sTime");
                        XmlText = XmlDoc.CreateTextNode(_SeatLines.Value.sTime);
                        XmlOut.AppendChild(XmlText);
                        ElementDayInRoom.AppendChild(XmlOut);

                        foreach (CDinningRoomRpt2_Line C in _SeatLines.Value.Lines)
                        {
                            // bHasPersons is reset for every line written under the seat.
                            bHasPersons = false;

                            RoomNode = XmlDoc.CreateElement("Room");
                            ElementDayInRoom.AppendChild(RoomNode);

                            XmlOut = XmlDoc.CreateElement("iSubItemId");
                            XmlText = XmlDoc.CreateTextNode(C.iSubItemId.ToString());
                            XmlOut.AppendChild(XmlText);
                            RoomNode.AppendChild(XmlOut);

                            XmlOut = XmlDoc.CreateElement("sRoomType");
                            XmlText = XmlDoc.CreateTextNode(C.sSubItemName);
                            XmlOut.AppendChild(XmlText);
                            RoomNode.AppendChild(XmlOut);

                            XmlOut = XmlDoc.CreateElement("iRoomId");
                            XmlText = XmlDoc.CreateTextNode(C.iRoomId.ToString());
                            XmlOut.AppendChild(XmlText);
                            RoomNode.AppendChild(XmlOut);

                            XmlOut = XmlDoc.CreateElement("sName");
                            XmlText = XmlDoc.CreateTextNode(C.sRoomName);
                            XmlOut.AppendChild(XmlText);
                            RoomNode.AppendChild(XmlOut);

                            XmlOut = XmlDoc.CreateElement("iSort");
                            XmlText = XmlDoc.CreateTextNode(C.iSort.ToString());
                            XmlOut.AppendChild(XmlText);
                            RoomNode.AppendChild(XmlOut);

                            DayInRoomNode = XmlDoc.CreateElement("Day");
                            RoomNode.AppendChild(DayInRoomNode);

                            // The remark is loaded once per order per call.
                            if (!dicOrderId__Remark.ContainsKey(C.iOrderId))
                            {
                                sTmp = GetKitchenRemark(_iItemId, C.iOrderId);
                                dicOrderId__Remark.Add(C.iOrderId, string.IsNullOrEmpty(sTmp) ? null : new CKitchenRemark(DayRooms.Key, C.iOrderId, C.iOrderId, C.sClientName, sTmp));
                            }

                            XmlOut = XmlDoc.CreateElement("iOrderId");
                            XmlText = XmlDoc.CreateTextNode(C.iOrderId.ToString());
                            XmlOut.AppendChild(XmlText);
                            DayInRoomNode.AppendChild(XmlOut);

                            XmlOut = XmlDoc.CreateElement("sClientName");
                            XmlText = XmlDoc.CreateTextNode(C.sClientName);
                            XmlOut.AppendChild(XmlText);
                            DayInRoomNode.AppendChild(XmlOut);

                            try
                            {
                                sTmp = dicOrderId__Remark[C.iOrderId] != null ? dicOrderId__Remark[C.iOrderId].sRemark : "";
                            }
                            catch
                            {
                                sTmp = "";
                            }

                            XmlOut = XmlDoc.CreateElement("bHasKitchenRemark");
                            XmlText = XmlDoc.CreateTextNode(sTmp.Length > 0 ? "1" : "0");
                            XmlOut.AppendChild(XmlText);
                            DayInRoomNode.AppendChild(XmlOut);

                            // This layout also writes the remark text itself and adds no Remarks
                            // node.
                            XmlOut = XmlDoc.CreateElement("sKitchenRemark");
                            XmlText = XmlDoc.CreateTextNode(sTmp);
                            XmlOut.AppendChild(XmlText);
                            DayInRoomNode.AppendChild(XmlOut);

                            XmlMealsNode = XmlDoc.CreateElement("Meals");
                            RoomNode.AppendChild(XmlMealsNode);

                            for (int i = 0; i < _MealsTyps.lstMealsHeader.Count; i++)
                            {
                                MealNode = XmlDoc.CreateElement("Meal");
                                XmlMealsNode.AppendChild(MealNode);

                                // Counts default to the meal totals and are replaced by the counts
                                // of the seat being written when the meal has that seat.
                                AdultsRoomMeal = C.aaMeals[i];
                                if (AdultsRoomMeal != null)
                                {
                                    int iAdults = AdultsRoomMeal.iAdults;
                                    int iChilds = AdultsRoomMeal.iChilds;
                                    int iInfants = AdultsRoomMeal.iInfants;

                                    try
                                    {
                                        foreach (KeyValuePair<short, CRoomMealSeat> S in AdultsRoomMeal.Seats)
                                        {
                                            if (S.Key == _SeatLines.Key)
                                            {
                                                iAdults = S.Value.iAdults;
                                                iChilds = S.Value.iChilds;
                                                iInfants = S.Value.iInfants;
                                            }
                                        }
                                    }
                                    catch
                                    {
                                    }

                                    XmlOut = XmlDoc.CreateElement("iAdults");
                                    XmlText = XmlDoc.CreateTextNode(iAdults.ToString());
                                    XmlOut.AppendChild(XmlText);
                                    MealNode.AppendChild(XmlOut);

                                    XmlOut = XmlDoc.CreateElement("iChilds");
                                    XmlText = XmlDoc.CreateTextNode(iChilds.ToString());
                                    XmlOut.AppendChild(XmlText);
                                    MealNode.AppendChild(XmlOut);

                                    XmlOut = XmlDoc.CreateElement("iInfants");
                                    XmlText = XmlDoc.CreateTextNode(iInfants.ToString());
                                    XmlOut.AppendChild(XmlText);
                                    MealNode.AppendChild(XmlOut);

                                    if (iAdults > 0 || iChilds > 0)
                                    {
                                        bHasPersons = true;
                                    }

                                    SeatsNode = XmlDoc.CreateElement("Seats");
                                    MealNode.AppendChild(SeatsNode);

                                    // Only the seat being written is listed under Seats.
                                    foreach (KeyValuePair<short, CRoomMealSeat> S in AdultsRoomMeal.Seats)
                                    {
                                        if (_SeatLines.Key == S.Key)
                                        {
                                            SeatNode = XmlDoc.CreateElement("Seat");
                                            SeatsNode.AppendChild(SeatNode);

                                            XmlOut = XmlDoc.CreateElement("iSeat");
                                            XmlText = XmlDoc.CreateTextNode(S.Key.ToString());
                                            XmlOut.AppendChild(XmlText);
                                            SeatNode.AppendChild(XmlOut);

                                            string sSeatStartTime = "";
                                            if (_Seat_Settings.ContainsKey(_MealsTyps.lstMealsHeader[i].iExtraType))
                                            {
                                                sSeatStartTime = _Seat_Settings[_MealsTyps.lstMealsHeader[i].iExtraType].GetSeatStartTime(S.Key);
                                            }

                                            XmlOut = XmlDoc.CreateElement("sSeatStartTime");
                                            XmlText = XmlDoc.CreateTextNode(sSeatStartTime);
                                            XmlOut.AppendChild(XmlText);
                                            SeatNode.AppendChild(XmlOut);

                                            XmlOut = XmlDoc.CreateElement("iAdults");
                                            XmlText = XmlDoc.CreateTextNode(S.Value.iAdults.ToString());
                                            XmlOut.AppendChild(XmlText);
                                            SeatNode.AppendChild(XmlOut);

                                            XmlOut = XmlDoc.CreateElement("iChilds");
                                            XmlText = XmlDoc.CreateTextNode(S.Value.iChilds.ToString());
                                            XmlOut.AppendChild(XmlText);
                                            SeatNode.AppendChild(XmlOut);

                                            XmlOut = XmlDoc.CreateElement("iInfants");
                                            XmlText = XmlDoc.CreateTextNode(S.Value.iInfants.ToString());
                                            XmlOut.AppendChild(XmlText);
                                            SeatNode.AppendChild(XmlOut);
                                        }
                                    }

                                    XmlOut = XmlDoc.CreateElement("sRemark");
                                    XmlText = XmlDoc.CreateTextNode(AdultsRoomMeal.sRemark);
                                    XmlOut.AppendChild(XmlText);
                                    MealNode.AppendChild(XmlOut);

                                    XmlOut = XmlDoc.CreateElement("iRemarkLength");
                                    XmlText = XmlDoc.CreateTextNode(AdultsRoomMeal.sRemark.Length.ToString());
                                    XmlOut.AppendChild(XmlText);
                                    MealNode.AppendChild(XmlOut);
                                }

                                // One bHasPersons node per meal column is appended to the room;
                                // with the single header this gives one.
                                XmlOut = XmlDoc.CreateElement("bHasPersons");
                                XmlText = XmlDoc.CreateTextNode(bHasPersons ? "1" : "0");
                                XmlOut.AppendChild(XmlText);
                                RoomNode.AppendChild(XmlOut);
                            }
                        }

                        XmlTotal = XmlDoc.CreateElement("Total");
                        ElementDayInRoom.AppendChild(XmlTotal);

                        // Seat totals come from the seat object's Total list.
                        List<CRoomMeal> lstTotal = _SeatLines.Value.Total;
                        for (int i = 0; i < lstTotal.Count; i++)
                        {
                            MealNode = XmlDoc.CreateElement("Meal");
                            XmlTotal.AppendChild(MealNode);

                            XmlOut = XmlDoc.CreateElement("iPersons");
                            XmlText = XmlDoc.CreateTextNode(Convert.ToInt32(lstTotal[i].iAdults + lstTotal[i].iChilds).ToString());
                            XmlOut.AppendChild(XmlText);
                            MealNode.AppendChild(XmlOut);

                            XmlOut = XmlDoc.CreateElement("iAdults");
                            XmlText = XmlDoc.CreateTextNode(lstTotal[i].iAdults.ToString());
                            XmlOut.AppendChild(XmlText);
                            MealNode.AppendChild(XmlOut);

                            XmlOut = XmlDoc.CreateElement("iChilds");
                            XmlText = XmlDoc.CreateTextNode(lstTotal[i].iChilds.ToString());
                            XmlOut.AppendChild(XmlText);
                            MealNode.AppendChild(XmlOut);

                            XmlOut = XmlDoc.CreateElement("iInfants");
                            XmlText = XmlDoc.CreateTextNode(lstTotal[i].iInfants.ToString());
                            XmlOut.AppendChild(XmlText);
                            MealNode.AppendChild(XmlOut);
                        }
                    }
                }
            }

            // Only grouping 0 adds the kitchen remarks of the range, in the same form as GetXml_2.
            if (_eGroupBy == 0)
            {
                DataSet ds = _DBInterface.dsKitchenRemarks(_iItemId, _dtStart, _dtEnd);
                XmlRemarksNode = XmlDoc.CreateElement("Remarks");
                XmlRoot.AppendChild(XmlRemarksNode);

                XmlOut = XmlDoc.CreateElement("iLinesCount");
                XmlText = XmlDoc.CreateTextNode(ds.Tables[0].Rows.Count.ToString());
                XmlOut.AppendChild(XmlText);
                XmlRemarksNode.AppendChild(XmlOut);

                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    var dr = ds.Tables[0].Rows[i];

                    XmlElement RemarkNode;
                    RemarkNode = XmlDoc.CreateElement("Remark");
                    XmlRemarksNode.AppendChild(RemarkNode);

                    DateTime dtStart = Convert.ToDateTime(dr["dtStart"]);
                    DateTime dtEnd = Convert.ToDateTime(dr["dtEnd"]);
                    XmlOut = XmlDoc.CreateElement("dtDate");
                    // A single-day remark shows one date; otherwise it shows the start and the day
                    // after the end.
                    XmlText = XmlDoc.CreateTextNode(dtStart.ToShortDateString() + (dtStart == dtEnd ? "" : " - " + dtEnd.AddDays(1).ToShortDateString()));
                    XmlOut.AppendChild(XmlText);
                    RemarkNode.AppendChild(XmlOut);

                    XmlOut = XmlDoc.CreateElement("iOrderId");
                    XmlText = XmlDoc.CreateTextNode(dr["iOrderId"].ToString());
                    XmlOut.AppendChild(XmlText);
                    RemarkNode.AppendChild(XmlOut);

                    XmlOut = XmlDoc.CreateElement("iClientId");
                    XmlText = XmlDoc.CreateTextNode(dr["iClientId"].ToString());
                    XmlOut.AppendChild(XmlText);
                    RemarkNode.AppendChild(XmlOut);

                    XmlOut = XmlDoc.CreateElement("sFullName");
                    XmlText = XmlDoc.CreateTextNode(dr["sFullName"].ToString());
                    XmlOut.AppendChild(XmlText);
                    RemarkNode.AppendChild(XmlOut);

                    // Each newline-separated piece of the remark becomes its own sRemark/sLine
                    // pair.
                    string[] sLines = dr["sRemark"].ToString().Split(Convert.ToChar("\n"));
                    for (int iLine = 0; iLine < sLines.Length; iLine++)
                    {
                        XmlSummaryNode = XmlDoc.CreateElement("sRemark");
                        RemarkNode.AppendChild(XmlSummaryNode);

                        XmlOut = XmlDoc.CreateElement("sLine");
                        XmlText = XmlDoc.CreateTextNode(sLines[iLine]);
                        XmlOut.AppendChild(XmlText);
                        XmlSummaryNode.AppendChild(XmlOut);
                    }
                }
            }

            return XmlDoc.OuterXml;
        }


        /// <summary>
        /// Sums the lines into a CRptDiningForcast. Each segment holds one entry per header for
        /// every day from _dtStart up to _dtEnd, with counts and seats added from all lines of that
        /// day. There is a single segment 0 unless the grouping is BySalesSegment.
        /// </summary>
        public CRptDiningForcast FillRptStruct()
        {
            CRptDiningForcast L = new CRptDiningForcast();


            short iSalesSegment = 0;

            int i = 0;
            // BySalesSegment creates a segment for every sales segment found on a line with
            // persons on any day.
            if (_eGroupBy == eDinningRoomGroupBy_t.BySalesSegment)
            {
                i = 0;
                for (DateTime dtDate = _dtStart; dtDate < _dtEnd; dtDate = dtDate.AddDays(1))
                {
                    CDinningRoomRpt_DateNode D = aDates[i++];

                    for (int j = 0; j < D.lstValues.Count; j++)
                    {
                        if (D.lstValues[j].bHasPersons)
                        {
                            iSalesSegment = D.lstValues[j].iSalesSegment;



                            if (!L.Lines.ContainsKey((int)iSalesSegment))
                            {
                                L.Lines.Add((int)iSalesSegment, new CRptDining_Segment());
                            }
                        }

                    }

                }

            }
            else
            {
                // Other groupings use a single segment 0, so every line counts there.
                L.Lines.Add((int)iSalesSegment, new CRptDining_Segment());
            }




            // Every segment gets the same days and one empty meal entry per header for each day.
            foreach (int iKey in L.Lines.Keys)
            {
                short iKey1 = (short)iKey;
                iSalesSegment = iKey1;

                // Dates are added in ascending order, which is the order GetXml_2 writes them.
                for (DateTime dtDate = _dtStart; dtDate < _dtEnd; dtDate = dtDate.AddDays(1))
                {
                    L.Lines[iKey1].Meals.Add(dtDate, new List<CRptDining_Meal>());

                    for (int _m1 = 0; _m1 < _MealsTyps.lstMealsHeader.Count; _m1++)
                    {
                        L.Lines[iKey1].Meals[dtDate].Add(new CRptDining_Meal());
                    }
                }



            }


            // i advances together with dt1, so D is the node for dt1.
            i = 0;
            for (DateTime dt1 = _dtStart; dt1 < _dtEnd; dt1 = dt1.AddDays(1))
            {
                CDinningRoomRpt_DateNode D = aDates[i++];


                for (int j = 0; j < D.lstValues.Count; j++)
                {

                    int iMeal = 0;
                    foreach (CRoomMeal AdultsRoomMeal in D.lstValues[j].aaMeals)
                    {
                        // Lines whose segment had no persons on any day have no entry, and they
                        // are skipped.
                        iSalesSegment = _eGroupBy == eDinningRoomGroupBy_t.BySalesSegment ? D.lstValues[j].iSalesSegment : (short)0;
                        if (!L.Lines.ContainsKey(iSalesSegment))
                        {
                            break;
                        }

                        // Counts are added as they are; lines without persons add zeros.
                        L.Lines[iSalesSegment].Meals[dt1][iMeal].iAdults += AdultsRoomMeal.iAdults;
                        L.Lines[iSalesSegment].Meals[dt1][iMeal].iChilds += AdultsRoomMeal.iChilds;
                        L.Lines[iSalesSegment].Meals[dt1][iMeal].iInfants += AdultsRoomMeal.iInfants;


                        // Seat counts are merged by seat key.
                        foreach (KeyValuePair<short, CRoomMealSeat> S in AdultsRoomMeal.Seats)
                        {
                            if (!L.Lines[iSalesSegment].Meals[dt1][iMeal].Seats.ContainsKey(S.Key))
                            {
                                L.Lines[iSalesSegment].Meals[dt1][iMeal].Seats.Add(S.Key, new CRoomMealSeat());
                            }

                            L.Lines[iSalesSegment].Meals[dt1][iMeal].Seats[S.Key].iAdults += S.Value.iAdults;
                            L.Lines[iSalesSegment].Meals[dt1][iMeal].Seats[S.Key].iChilds += S.Value.iChilds;
                            L.Lines[iSalesSegment].Meals[dt1][iMeal].Seats[S.Key].iInfants += S.Value.iInfants;

                        }



                        iMeal++;
                    }



                }
            }


            return L;
        }

        /// <summary>
        /// Writes one Remark node per order per date. The id list is cleared whenever dtDate
        /// differs from the last call's date, so an order's remark is repeated on a new date but
        /// not within one.
        /// </summary>
        private void WriteKitchenRemark_To_Xml(CKitchenRemark KitchenRemark, DateTime dtDate, XmlDocument xmlDoc, XmlElement KitchenRemarksNode)
        {

            // The date and the list are fields, so they carry over between GetXml calls. When a
            // call starts on the date the previous call ended on, the orders written then still
            // count as written.
            if (_dtLast_WriteKitchenRemark != dtDate)
            {
                _lstOrderIds_WriteKitchenRemark.Clear();
                _dtLast_WriteKitchenRemark = dtDate;
            }

            if (!_lstOrderIds_WriteKitchenRemark.Contains(KitchenRemark.iOrderId))
            {
                _lstOrderIds_WriteKitchenRemark.Add(KitchenRemark.iOrderId);

                XmlElement Node = xmlDoc.CreateElement("Remark");
                KitchenRemarksNode.AppendChild(Node);

                XmlElement XmlOut = xmlDoc.CreateElement("dtDate");
                // The date written is the remark's own date, the day on which its order was first
                // seen, not dtDate.
                XmlText XmlText = xmlDoc.CreateTextNode(KitchenRemark.dtDate.ToShortDateString());
                XmlOut.AppendChild(XmlText);
                Node.AppendChild(XmlOut);

                XmlOut = xmlDoc.CreateElement("iOrderId");
                XmlText = xmlDoc.CreateTextNode(KitchenRemark.iOrderId.ToString());
                XmlOut.AppendChild(XmlText);
                Node.AppendChild(XmlOut);

                XmlOut = xmlDoc.CreateElement("iClientId");
                XmlText = xmlDoc.CreateTextNode(KitchenRemark.iClientId.ToString());
                XmlOut.AppendChild(XmlText);
                Node.AppendChild(XmlOut);


                XmlOut = xmlDoc.CreateElement("sFullName");
                XmlText = xmlDoc.CreateTextNode(KitchenRemark.sFullName);
                XmlOut.AppendChild(XmlText);
                Node.AppendChild(XmlOut);

                // Each newline-separated piece of the remark becomes its own sRemark/sLine pair.
                string[] sLines = KitchenRemark.sRemark.Split(Convert.ToChar("\n"));
                for (int i = 0; i < sLines.Length; i++)
                {
                    XmlOut = xmlDoc.CreateElement("sRemark");
                    Node.AppendChild(XmlOut);

                    XmlElement XmlSummaryNode = xmlDoc.CreateElement("sLine");
                    XmlText = xmlDoc.CreateTextNode(sLines[i]);
                    XmlSummaryNode.AppendChild(XmlText);
                    XmlOut.AppendChild(XmlSummaryNode);
                }
            }
        }

        /// <summary>
        /// Loads the kitchen remark stored for the order under this item. It returns the loaded
        /// text, which callers test with IsNullOrEmpty, or an empty string when loading throws.
        /// </summary>
        private string GetKitchenRemark(short iItemId, int iOrderId)
        {

            try
            {
                CtblRemarkLine oRemarkLine = new CtblRemarkLine(_DBInterface);
                oRemarkLine.iItemId = iItemId;
                oRemarkLine.etblTextRefType = EldeTro.etblTextRefType_t.ResKitchenRemark;
                oRemarkLine.iRefId = iOrderId;
                oRemarkLine.LoadFromDB();
                // The loaded remark is returned as it is, without trimming.
                return oRemarkLine.sRemark;

            }
            catch
            {

            }
            return "";
        }

        /// <summary>
        /// Sets the sub-item name, room name and sort order of a line from two data sets that are
        /// loaded on first use and kept for the instance's life.
        /// </summary>
        private void SetSubItemName(ref CDinningRoomRpt2_Line Line)
        {
            bool bFind = false;
            if (_dsSubItems == null)
            {
                _dsSubItems = _DBInterface.dsSubItems(_iItemId, 0);
            }

            if (_dsRoomNames == null)
            {
                _dsRoomNames = _DBInterface.dsRooms(_iItemId);
            }


            // The first row with the line's sub-item id wins. Without a match the name stays as it
            // was.
            for (int i1 = 0; !bFind && i1 < _dsSubItems.Tables[0].Rows.Count; i1++)
            {
                if (Line.iSubItemId == Convert.ToInt32(_dsSubItems.Tables[0].Rows[i1]["iSubItemId"]))
                {
                    bFind = true;


                    Line.sSubItemName = _dsSubItems.Tables[0].Rows[i1]["sName"].ToString();
                }
            }


            bFind = false;
            // A line with a room takes its name and sort order from that room's row. A line
            // without a room takes only the sort order of the first room row of its sub-item, and
            // its room name stays unset.
            if (Line.iRoomId > 0)
            {
                int i1 = 0;
                while (!bFind && i1 < _dsRoomNames.Tables[0].Rows.Count)
                {
                    if (Line.iRoomId == Convert.ToInt32(_dsRoomNames.Tables[0].Rows[i1]["iRoomId"]))
                    {
                        bFind = true;


                        Line.sRoomName = _dsRoomNames.Tables[0].Rows[i1]["sRoomName"].ToString();
                        Line.iSort = Convert.ToInt16(_dsRoomNames.Tables[0].Rows[i1]["iSort"]);
                    }
                    i1++;
                }
            }
            else
            {
                // Stops at the first room row of the sub-item; without a match the sort order
                // stays 0.
                for (int i1 = 0; !bFind && i1 < _dsRoomNames.Tables[0].Rows.Count; i1++)
                {
                    if (Line.iSubItemId == Convert.ToInt32(_dsRoomNames.Tables[0].Rows[i1]["iSubItemId"]))
                    {
                        bFind = true;


                        Line.iSort = Convert.ToInt16(_dsRoomNames.Tables[0].Rows[i1]["iSort"]);
                    }
                }
            }
        }


    }




}
