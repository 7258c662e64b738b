/*
 * Builds flat report lines for the activities of one item. The lines cover either a date range,
 * optionally for one worker, or a single addition line. Each public Get records the item, drops
 * the per-item lookup tables when the item changes, and runs Fill. Fill reads the activities and
 * joins each one with its addition, order header, optional reservation line, activity type,
 * treatment, worker, extra and client into a CRptActivities_Line. The worker, type, treatment and
 * extra tables load lazily on first use and are kept between calls for the same item. Each Get
 * returns the class's one line list, or null when Fill throws.
 */
using EldeTro.Cache;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalvaRix.Reports
{
    public class CRptActivities
    {
        //*****************************************
        //
        private EldeTro.BCDBInterface _DBInterface;
        /// <summary>
        /// Item whose tables are currently held. ClearIfOtherItem compares against it before each
        /// Get overwrites it, and Item loads its record from it.
        /// </summary>
        private short _iItemId;
        private bxItemx _Item;
        private Dictionary<short, bxServiceWorkers> __dicServiceWorkers;

        /// <summary>
        /// Loaded on first access from _iItemId. Its iParentItemId keys the worker, activity-type,
        /// treatment and client lookups, so _iItemId must be set before Fill runs.
        /// </summary>
        private bxItemx Item { get { if (_Item == null) { _Item = _DBInterface.Item(this._iItemId); } return _Item; } }
        //
        //*****************************************
        public CRptActivities(EldeTro.BCDBInterface DBInterface)
        {
            this._DBInterface = DBInterface;
        }
        /// <summary>
        /// A call for another item drops the tables loaded for the previous one.
        /// </summary>
        private void ClearIfOtherItem(short iItemId)
        {
            // Setting these to null makes each lazy getter reload on next use. The comparison
            // needs the previous _iItemId, so every Get calls this before assigning the new id.
            if (iItemId != _iItemId) { _Item = null; __dicServiceWorkers = null; __dicActivitiesTypes = null; __TreatTypes = null; __Extras = null; }
        }
        public List<CRptActivities_Line> Get(short iItemId, DateTime dtStart, DateTime dtEnd)
        {
            ClearIfOtherItem(iItemId);
            this._iItemId = iItemId;
            short iWorkerId = 0;
            List<CRptActivities_Line> lst = null;
            if (Fill(iItemId, iWorkerId, dtStart, dtEnd, 0))
            {
                // This is the same list instance Fill clears at the start of every later call, so
                // a caller that keeps it sees it emptied and refilled by the next Get.
                lst = this._lstLines;
            }
            return lst;
        }
        public List<CRptActivities_Line> Get(short iItemId, short iWorkerId, DateTime dtStart, DateTime dtEnd)
        {
            List<CRptActivities_Line> lst = null;
            ClearIfOtherItem(iItemId);
            this._iItemId = iItemId;
            if (Fill(iItemId, iWorkerId, dtStart, dtEnd, 0))
            {
                lst = this._lstLines;
            }
            return lst;
        }
        public List<CRptActivities_Line> Get(short iItemId, int iAddsLineId)
        {
            ClearIfOtherItem(iItemId);
            this._iItemId = iItemId;
            short iWorkerId = 0;
            List<CRptActivities_Line> lst = null;
            // When iAddsLineId is positive, Fill selects activities by that line and its day loop
            // does not run, so these dates take no part in the result.
            if (Fill(iItemId, iWorkerId, Convert.ToDateTime("2001-01-01"), Convert.ToDateTime("2001-01-01"), iAddsLineId))
            {
                lst = this._lstLines;
            }
            return lst;
        }
        //----------------------------------------
        //----------------------------------------
        //----------------------------------------
        private bool Fill(short iItemId, short iWorkerId, DateTime dtStart, DateTime dtEnd, int iAddsLineId)
        {
            bool bRet = true;
            try
            {
                // Activities come from the addition-line query when iAddsLineId is positive, else
                // from the item, worker and date query. Only in the second case does the loop
                // below call Adds for each date from dtStart to dtEnd inclusive, discarding the
                // results, so only the call's effect on the interface matters.
                _lstLines.Clear();
                //
                List<bxActivities> lst = (iAddsLineId > 0)
                    ? _DBInterface.Activities(iItemId, iAddsLineId)
                    : _DBInterface.Activities(iItemId, iWorkerId, dtStart, dtEnd);
                //
                for (DateTime dt = dtStart; (iAddsLineId == 0 && dt <= dtEnd); dt = dt.AddDays(1))
                {
                    // preload
                    this._DBInterface.Adds(iItemId, dt);
                }
                //
                foreach (bxActivities cActivity in lst)
                {
                    // Values
                    CRptActivities_Line cLine = new CRptActivities_Line();
                    // The line joins the list before its fields are set, so after an exception the
                    // list holds the lines built so far while Get returns null.
                    this._lstLines.Add(cLine);
                    cLine.iItemId = cActivity.iItemId;
                    //
                    bxAdds cAdd = _DBInterface.Adds(cActivity.iItemId, cActivity.iAddsLineId);
                    bxOrders cOrder = _DBInterface.ResHeader(cAdd.iItemId, cAdd.iOrderId, cAdd.iLineType);
                    // Bit 256 of the order header flags sets bHasSurveys: iFlag 260 (256 + 4)
                    // gives true, 4 gives false.
                    cLine.bHasSurveys = (cOrder.iFlag & 256) == 256;

                    // A reservation line is fetched only when the addition points at one (id above
                    // 0). Otherwise the start date and client come from the order header.
                    bxReservations cReservation = cAdd.iReservationLineId > 0
                        ? _DBInterface.ResLine(iItemId, cAdd.iReservationLineId)
                        : null;

                    cLine.iOrderId = cAdd.iOrderId;
                    cLine.iAddsLineId = cActivity.iAddsLineId;
                    // addition from order line
                    cLine.iExtraId = cAdd.iExtraId;
                    cLine.iAddsQty = cAdd.iQty;
                    // Remarks join addition then activity: "A" and "B" give "A + B", an empty
                    // addition remark gives just "B", and both empty give "".
                    cLine.sRemark = (string.IsNullOrEmpty(cAdd.sRemark) ? "" : cAdd.sRemark);
                    if (string.IsNullOrEmpty(cActivity.sRemark) == false)
                    {
                        if (cLine.sRemark.Length > 0) { cLine.sRemark += " + "; }
                        cLine.sRemark += cActivity.sRemark;
                    }
                    //
                    cLine.dtOrderStart = (cReservation == null ? cOrder.dtStart : cReservation.dtStart);
                    cLine.dtOrderEnd = (cReservation == null ? cOrder.dtStart : cReservation.dtEnd).AddDays(1);
                    // The reservation's client is used only when a reservation exists and its
                    // client id is positive; otherwise the order's client is used.
                    cLine.iClientId = (cReservation != null && cReservation.iClientId > 0 ? cReservation.iClientId : cOrder.iClientId);
                    //
                    cLine.iLineStatus = cActivity.iStatus;
                    //
                    if (_DBInterface.eWhichDB() == EldeTro.eWhichDB_t.LocalDB)
                    {
                        cLine.iLineStatus = cActivity.iStatus;
                        // Only on the local database, the status becomes Deleted when either
                        // status field of the addition, or the reservation line, is Deleted.
                        // Elsewhere the activity's own status stands.
                        if (cAdd.iLineStatus == (short)EldeTro.eDbRowStatus_t.Deleted || cAdd.iStatus == (short)EldeTro.eDbRowStatus_t.Deleted)
                        {
                            cLine.iLineStatus = (short)EldeTro.eDbRowStatus_t.Deleted;
                        }
                        if(cReservation != null && cReservation.iLineStatus == (short)EldeTro.eDbRowStatus_t.Deleted)
                        {
                            cLine.iLineStatus = (short)EldeTro.eDbRowStatus_t.Deleted;
                        }
                    }
                    //
                    cLine.iIndex = cActivity.iIndex;
                    cLine.iActivityItemId = cActivity.iActivityItemId;
                    cLine.iActivityId = cActivity.iActivityId;
                    cLine.iTreat = cActivity.iTreatId;
                    cLine.iWorkerId = cActivity.iWorkerId;
                    cLine.dtStart = cActivity.dtStart;
                    cLine.sdtStart = cLine.dtStart.ToShortDateString();
                    cLine.dtEnd = cActivity.dtEnd;
                    cLine.iQty = cActivity.iQty;
                    // TimeSpan.Hours is the hours component only, so whole days and minutes are
                    // dropped: 1 h 45 min gives 1, and 26 h gives 2.
                    cLine.iHourDif = (cLine.dtEnd - cLine.dtStart).Hours;
                    cLine.sGuestName = cActivity.sGuestName;
                    //
                    if (cActivity.iActivityId > 0)
                    {
                        // Indexing throws when the type is missing from the parent item's table,
                        // which fails the whole Fill.
                        bxActivitiesTypes cType = dicActivitiesTypes[cActivity.iActivityId];
                        cLine.iActivityType = cType.iType;
                        cLine.iDeptId = cType.iType;
                        cLine.iActivityQty = cType.iQty;
                        cLine.sActivityDesc = cType.sDesc;
                        cLine.iSort = cType.iSort;
                    }
                    else
                    {
                        // Activity ids of 0 or below are shown as a location: the sub-item name
                        // plus the room name. This needs a reservation line, since cReservation is
                        // dereferenced here and a null one fails Fill.
                        cLine.iActivityType = (short)EldeTro.eActivityType_t.LocationOnly;
                        cLine.iDeptId = (short)EldeTro.eActivityType_t.LocationOnly;
                        cLine.iActivityQty = 0;
                        cLine.sActivityDesc = _DBInterface.SubItems(cReservation.iItemId, cReservation.iSubItemId).sName;
                        // The first room-name record is read before the room check, but its name
                        // is appended only when the reservation's room id is above 0.
                        bxtblSIRoomsNames cR = _DBInterface.tblSIRoomsNames(cReservation.iItemId, cReservation.iRoomId).Values.First();

                        if (cReservation.iRoomId > 0)
                        {
                            cLine.sActivityDesc += " - " + cR.sRoomName;
                        }
                        //
                        cLine.iSort = 99;
                    }
                    //
                    cLine.sTreatDesc = cLine.iTreat > 0 ? TreatTypes[cLine.iTreat].sDesc : "";
                    //
                    if (cLine.iWorkerId > 0)
                    {
                        // Worker 0 leaves the attendant name and colour null and bAttendantColor
                        // false. A positive id missing from the worker table throws and fails
                        // Fill.
                        bxServiceWorkers cW = dicServiceWorkers[cLine.iWorkerId];
                        cLine.sAttendantColor = (string.IsNullOrEmpty(cW.sColor) ? "" : cW.sColor);
                        cLine.sAttendantName = cW.sName;
                        cLine.bAttendantColor = cLine.sAttendantColor.Length > 0;
                    }
                    //
                    cLine.sExtraDesc = GetExtra(cLine.iItemId, cLine.iExtraId).sDesc;
                    //
                    try
                    {
                        // The client lookup goes through the parent item. Any failure here is
                        // swallowed, so the line keeps a null client name and phone instead of
                        // failing the report.
                        bxClientLight cL = _DBInterface.ClientLight(Item.iParentItemId, cLine.iClientId);
                        cLine.sClientName = cL.sFullName;
                        cLine.sTel = cL.sTel1;
                    }
                    catch { }
                }
            }
            catch (Exception)
            {
                // Any other exception abandons the report, and Get returns null rather than the
                // lines built so far.
                bRet = false;
            }
            return bRet;
        }

        /// <summary>
        /// Worker, activity type and treatment tables are loaded from the parent item of the item
        /// used, and Get clears them when a later call passes another item.
        /// </summary>
        private Dictionary<short, bxServiceWorkers> dicServiceWorkers
        {
            get
            {
                if (__dicServiceWorkers == null) { __dicServiceWorkers = _DBInterface.ServiceWorkers(Item.iParentItemId); }
                return __dicServiceWorkers;
            }
        }

        private Dictionary<int, bxActivitiesTypes> __dicActivitiesTypes;
        private Dictionary<int, bxActivitiesTypes> dicActivitiesTypes
        {
            get
            {
                if (__dicActivitiesTypes == null) { __dicActivitiesTypes = _DBInterface.ActivitiesTypes(Item.iParentItemId); }
                return __dicActivitiesTypes;
            }
        }

        private Dictionary<long, bxActvTreatTypes> __TreatTypes;
        private Dictionary<long, bxActvTreatTypes> TreatTypes
        {
            get
            {
                if (__TreatTypes == null)
                {
                    __TreatTypes = new Dictionary<long, bxActvTreatTypes>();
                    // Add throws on a repeated iTreatId, which would fail the first Fill that
                    // needs a treatment description.
                    foreach (bxActvTreatTypes cT in _DBInterface.ActvTreatTypes(Item.iParentItemId)) { __TreatTypes.Add(cT.iTreatId, cT); }
                }
                return __TreatTypes;
            }
        }

        private Dictionary<short, bxItemExtrasPriceList> __Extras;
        /// <summary>
        /// Caches price-list entries by extra id alone, not by item. The item id only reaches the
        /// first lookup for each id, and ClearIfOtherItem empties the cache when the item changes.
        /// Extra id 0 is looked up like any other.
        /// </summary>
        private bxItemExtrasPriceList GetExtra(short iItemId, short iExtraId)
        {
            if (__Extras == null) { __Extras = new Dictionary<short, bxItemExtrasPriceList>(); }
            if (!__Extras.ContainsKey(iExtraId))
            {
                bxItemExtrasPriceList xS = _DBInterface.ItemExtrasPriceList(iItemId, iExtraId);
                __Extras.Add(iExtraId, xS);
            }
            return __Extras[iExtraId];
        }
        //
        //
        List<CRptActivities_Line> _lstLines = new List<CRptActivities_Line>();
    }
    //-----------------------------
    //-----------------------------
    //-----------------------------
    public class CRptActivities_Line
    {
        public short iItemId;
        public int iOrderId;
        public bool bHasSurveys;
        public int iAddsLineId;
        public short iExtraId;
        public short iAddsQty;
        public string sRemark;
        public DateTime dtOrderStart;
        public DateTime dtOrderEnd;
        public int iClientId;
        public short iLineStatus;
        public short iIndex;
        public short iActivityItemId;
        public short iActivityId;
        public long iTreat;
        public short iWorkerId;
        public DateTime dtStart;
        public DateTime dtEnd;
        /// <summary>
        /// Short date form of dtStart in the current culture.
        /// </summary>
        public string sdtStart;
        public short iQty;
        public int iHourDif;
        public string sGuestName;
        /// <summary>
        /// Quantity from the activity type; 0 for location lines.
        /// </summary>
        public short iActivityQty;
        public short iActivityType;
        public short iDeptId;
        public string sActivityDesc;
        /// <summary>
        /// From the activity type, or 99 for location lines.
        /// </summary>
        public short iSort;
        public string sExtraDesc;
        public string sClientName;
        public string sTel;
        public string sTreatDesc;
        public string sAttendantName;
        public string sAttendantColor;
        /// <summary>
        /// True when sAttendantColor is non-empty.
        /// </summary>
        public bool bAttendantColor;
    }
}
