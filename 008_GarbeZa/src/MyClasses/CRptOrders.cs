/*
 * Turns statistics lines for a date range into report DataSets, either one row per order or one
 * row per reservation line. Each of the two report methods loads the lines through CStat2 only on
 * its first call and caches them, together with extras lists per item, so later calls on the same
 * instance reuse them. The lines are folded into keyed dictionaries of accumulator objects. A
 * second pass then fills client names, and for reservation lines agent names, plus room status and
 * person counts for orders without a room, using further database queries. ToDs copies the
 * accumulators into a single StatTable with derived columns such as price, nights and checkout
 * date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using EZMisc;
using EldeTro;
using System.Data;
using GalvaRix;

namespace GarbeZa.MyClasses
{
    /// <summary>
    /// Holds the report filters given at construction plus caches that both report methods share:
    /// the raw stat lines, the extras lists per item and the dictionary each method last built.
    /// </summary>
    public class CRptOrders
    {
        #region Constants, Members and Constructiors
        private CInfoToken _Token = null;
        private EZdb.CMdb _mdb = null;
        DateTime _dtStart;
        DateTime _dtEnd;
        bool _bHeadOffice;
        short _iItemId;
        short _iItemBranchId;
        cStat2_ReportType_e _eReportType;
        bool _bRptPropOwner;
        bool _bIgnoreProfitCenters;
        bool _bIncludeCancelaed;
        bool _bByPackages;
        eLang_t _iLang;
        /// <summary>
        /// Cached stat lines; null until the first report call loads them and never cleared, so
        /// later calls on this instance reuse the same lines even if the database has changed
        /// since.
        /// </summary>
        List<CStatLine> _lstLines = null;
        /// <summary>
        /// Per-order accumulators keyed by the COrderKey string; recreated on each dsRptOrders
        /// call, so totals are not added twice across calls.
        /// </summary>
        Dictionary<string, CRptOrders_OneOrder> dicOrders;
        /// <summary>
        /// Per reservation line accumulators keyed as item~order~reservation line; recreated on
        /// each dsRptOrdersRooms call.
        /// </summary>
        Dictionary<string, CRptOrders_OneOrderRoom> dicOrdersRooms;
        /// <summary>
        /// Extras list per item id, filled by LoadExtrasList in the same step as _lstLines; every
        /// stat line's item id must be a key here or the report loops throw KeyNotFoundException.
        /// </summary>
        Dictionary<short, CExtrasList> _Items_lstExtras;

        /// <summary>
        /// Only stores the filters; no database work happens until a report method runs.
        /// </summary>
        public CRptOrders(CInfoToken a_Token, EZdb.CMdb a_mdb, bool bHeadOffice, short iItemId, short iItemBranchId,
            DateTime dtStart, DateTime dtEnd, eLang_t iLang,
            cStat2_ReportType_e eReportType, bool bRptPropOwner, bool bIgnoreProfitCenters, bool bIncludeCancelaed, bool bByPackages)
        {
            _Token = a_Token;
            _mdb = a_mdb;
            _dtStart = dtStart;
            _dtEnd = dtEnd;
            _bHeadOffice = bHeadOffice;
            _iItemId = iItemId;
            _eReportType = eReportType;
            _bRptPropOwner = bRptPropOwner;
            _bIgnoreProfitCenters = bIgnoreProfitCenters;
            _bIncludeCancelaed = bIncludeCancelaed;
            _bByPackages = bByPackages;
            _iItemBranchId = iItemBranchId;
            _iLang = iLang;

        }
        #endregion Constants, Members and Constructiors

        /// <summary>
        /// Builds one row per order. Lines are grouped by item and order, room lines add persons,
        /// room count and lodging amount, and other lines add to extras or, for the first package
        /// extra, to the lodging amount. Exceptions from loading or grouping are not caught here
        /// and reach the caller; a null return can only come from ToDs.
        /// </summary>
        public DataSet dsRptOrders(string sRptName)
        {
            CExtra extRepoExtra;

            // Loaded only once per instance; the extras lists load in the same step because the
            // grouping loop looks up each line's item in them.
            if (_lstLines == null)
            {
                // load orders
                CStat2 objStat2 = new CStat2(new EZdb.CDBInterface(_mdb), _Token.eLang);
                DataSet ds = new DataSet();
                // Every stored filter is passed to CStat2, and its lstDataAsIs list is taken as
                // the line cache without further filtering.
                objStat2.FillStatLines(eFillSource_t.Db, _iItemId, _iItemBranchId, _dtStart, _dtEnd, _eReportType, _bRptPropOwner,
                    _bIgnoreProfitCenters, _bIncludeCancelaed, _bByPackages);
                _lstLines = objStat2.lstDataAsIs;
                LoadExtrasList();
            }

            bool bRecieptsOnly; // when true we take the amount paid into account rather than the order total amount.

            dicOrders = new Dictionary<string, CRptOrders_OneOrder>();

            foreach (CStatLine l in _lstLines)
            {
                CRptOrders_OneOrder objOrder;
                // Throws if LoadExtrasList did not load the line's item; in this method the
                // exception is not caught.
                CExtrasList lstExtras = _Items_lstExtras[l.iItemId];
                // Tricky, we are sorting by item/order/line but we wanna bring the lines in grouping to order.
                COrderKey k = new COrderKey(l.iItemId, l.iOrderId, eOrderLineType_t.Reservation);

                // The first line of an item and order creates the accumulator; later lines with
                // the same key add to it.
                if (dicOrders.ContainsKey(k.sKey))
                    objOrder = dicOrders[k.sKey];
                else
                {
                    objOrder = new CRptOrders_OneOrder();
                    objOrder.iItemId = l.iItemId;
                    objOrder.iOrderId = l.iOrderId;
                    objOrder.iLineType = Convert.ToInt16(eOrderLineType_t.Reservation);

                    dicOrders.Add(k.sKey, objOrder);
                }

                // Dates and the status fields further down are overwritten by every line, so each
                // order keeps the values of its last line in list order.
                objOrder.dtStart = l.dtStart;
                objOrder.dtEnd = l.dtEnd;

                // Room lines are the only source of persons, rooms and board base; a line with any
                // other source is treated as an extra.
                if (l.iLineSource == (short)eCStat3_LineSource_t.Room)
                {
                    objOrder.iAdults += l.iAdults;
                    objOrder.iChilds += l.iChilds;
                    objOrder.iInfants += l.iInfants;
                    objOrder.cLina += l.cLina;
                    objOrder.iRooms++;
                    // Board base keeps the lowest value in iBoardBase and the highest in
                    // iMaxBoardBase. Example: rooms with board bases 2, 4, 1 give 2/2 after the
                    // first room, max 4 after the second and min 1 after the third.
                    if (objOrder.iRooms == 1)
                    {
                        objOrder.iBoardBase = objOrder.iMaxBoardBase = l.iBoardBase;
                    }
                    else
                    {
                        if (l.iBoardBase > objOrder.iMaxBoardBase)
                        {
                            objOrder.iMaxBoardBase = l.iBoardBase;
                        }
                        else if (l.iBoardBase < objOrder.iBoardBase)
                        {
                            objOrder.iBoardBase = l.iBoardBase;
                        }
                    }
                }
                else
                {
                    // The extra is looked up in the list of the line's item, and its package flag
                    // decides whether the amount counts as lodging or as extras.
                    extRepoExtra = lstExtras.GetExtraBy_iExtraId(l.iExtraId);
                    // Only the first package extra is folded into cLina, because setting
                    // sPackageName makes bHasPackage true. Example: package lines of 100 then 50
                    // give cLina += 100 and cExtras += 50, with the first package's name. If the
                    // package description is empty, bHasPackage stays false and a later package is
                    // also folded into cLina, replacing the name and id.
                    if (extRepoExtra.bIsPackage && !objOrder.bHasPackage)
                    {
                        objOrder.cLina += l.cExtras;
                        objOrder.sPackageName = extRepoExtra.sDesc;
                        objOrder.iPackageExtraId = extRepoExtra.iExtraId;
                    }
                    else
                        objOrder.cExtras += l.cExtras; // Package to be paid in Lina line will be reported as Lina and not in Extras
                }

                objOrder.iResMode = l.iResMode;
                objOrder.iSalesSegment = l.iSalesSegment;
                objOrder.iStatus = l.iStatus;
                // From Client table
                objOrder.sClientName = "";

                // From Order table
                objOrder.sItemName = _Token.GetItem(objOrder.iItemId).sName;

                // Every line resets iLineType to 0 after the Reservation value set on creation, so
                // each order ends with 0; that is the value the room-status query and
                // GetOrderPersons receive later.
                objOrder.iLineType = 0;

                // Every order is tagged with the country currency from the token, not with a
                // currency taken from the line.
                objOrder.iCurrency = _Token.iCountryCurrency;
                objOrder.iClientId = l.iClientId;
                objOrder.dtCreated = l.dtCreated;
                objOrder.dtUpdate = l.dtUpdate;
                objOrder.bPaid = l.bPaid;
            }

            bRecieptsOnly = false;
            // The parameter is read for the invoice item of the item the report was built for and
            // compared with the text that true.ToString() yields, "True"; any other returned value
            // leaves it false. The one setting applies to every order, including those of other
            // items.
            bRecieptsOnly = (_mdb.GetParam(_Token.GetItem(_iItemId).iInvoiceItemId, "bRecieptsOnly")) == true.ToString();
            // The query text is split on '~' only to pick one part; ResLines_Paid must have at
            // least 12 parts and RptOrderInvoices at least 2, or the index throws.
            string sQuery = bRecieptsOnly ? _mdb.SQLQuery("ResLines_Paid") : _mdb.SQLQuery("RptOrderInvoices");
            string[] sArgs = sQuery.Split(Convert.ToChar("~"));
            string sJoinInvoices = bRecieptsOnly ? sArgs[11] : sArgs[1];

            // Second pass over the finished orders: the lookups here cost queries, so they run
            // once per order rather than once per line.
            foreach (CRptOrders_OneOrder O in dicOrders.Values)
            {
                EZdb.CClientDetailsLight CL = new EZdb.CClientDetailsLight();
                // Client details are looked up under the parent of the order's item, not the item
                // itself.
                CL.Fill(_Token.GetItem(O.iItemId).iParentItemId, O.iClientId, _mdb);
                O.sClientName = CL.sFullName;

                // 2020-05-18 - Get housekeeping room status of orders
                if (O.iResMode == (short)FormResMode_t.WithNoRoom)
                {
                    // For orders in WithNoRoom mode, the lowest housekeeping status among activity
                    // rows of active lines (iLineStatus = 1) becomes the order's room status.
                    string sGetRoomStatus = string.Format(@"SELECT min(ACTV.iRoomStatus) as iMin, max(ACTV.iRoomStatus) as iMax " +
                        "FROM Adds as A inner join Activities as ACTV on A.iItemId = ACTV.iItemId and A.iLineId = ACTV.iAddsLineId " +
                        "WHERE A.iItemId = {0} and A.iOrderId = {1} and A.iLinetype = {2} and A.iLineStatus = 1"
                        , O.iItemId,
                        O.iOrderId,
                        O.iLineType
                        );
                    DataSet dsRoomsStatus = _mdb.ds(sGetRoomStatus);
                    try
                    {
                        // An aggregate without GROUP BY returns one row even when nothing matches,
                        // with null iMin and iMax. Converting that null throws, the empty catch
                        // swallows it, and iRoomStatus keeps its default 0.
                        if (dsRoomsStatus.Tables[0].Rows.Count > 0)
                        {
                            short iMin = Convert.ToInt16(dsRoomsStatus.Tables[0].Rows[0]["iMin"]);
                            short iMax = Convert.ToInt16(dsRoomsStatus.Tables[0].Rows[0]["iMax"]);
                            O.iRoomStatus = iMin;
                        }
                    }
                    catch { }

                    // For these orders, person counts come from GetOrderPersons and replace the
                    // totals summed from room lines; infants are forced to 0 because only the
                    // first two values are used.
                    var h = _mdb.GetOrderPersons(O.iItemId, O.iOrderId, O.iLineType);
                    O.iAdults = h.Item1;
                    O.iChilds = h.Item2;
                    O.iInfants = 0;
                }
            }

            // At this stage we have report data.
            return ToDs(dicOrders.Values.ToList());
        }

        /// <summary>
        /// Builds one row per reservation line rather than per order, with the same loading and
        /// accumulation rules as dsRptOrders plus sub-item, room, agent and custom field names. Any
        /// exception while loading or grouping makes it return null. Exceptions in the second pass
        /// are swallowed, so the rows are still returned, possibly with some names unfilled.
        /// </summary>
        public DataSet dsRptOrdersRooms(string sRptName)
        {
            try
            {
                // Set for the whole method; the first catch and the final finally both reset it to
                // false, so every exit path clears it.
                _mdb.bKeepConnOpen = true;
                CExtra extRepoExtra;

                // Shares the cache with dsRptOrders, so calling both methods on one instance loads
                // the stat lines and extras only once.
                if (_lstLines == null)
                {
                    // load orders
                    CStat2 objStat2 = new CStat2(new EZdb.CDBInterface(_mdb), _Token.eLang);
                    DataSet ds = new DataSet();
                    objStat2.FillStatLines(eFillSource_t.Db, _iItemId, _iItemBranchId, _dtStart, _dtEnd, _eReportType, _bRptPropOwner,
                        _bIgnoreProfitCenters, _bIncludeCancelaed, _bByPackages);
                    _lstLines = objStat2.lstDataAsIs;
                    LoadExtrasList();
                }

                dicOrdersRooms = new Dictionary<string, CRptOrders_OneOrderRoom>();

                // These lookups load once before the loop. dicSubItems is keyed by sub-item id,
                // dicRooms by "item~room" and dic by "item~field value", matching the keys built
                // below.
                var dicSubItems = _mdb.dicSubItemList(_bHeadOffice, _iItemId, _iItemBranchId);
                var dicRooms = _mdb.dicRoomsList(_bHeadOffice, _iItemId, _iItemBranchId);
                var dic = _mdb.dicSelfCustFld(_bHeadOffice, _iItemId, 0);


                foreach (CStatLine l in _lstLines)
                {
                    CRptOrders_OneOrderRoom objOrderRoom;
                    // Throws for an item that was not loaded; here that ends in the outer catch
                    // and a null result.
                    CExtrasList lstExtras = _Items_lstExtras[l.iItemId];
                    // Tricky, we are sorting by item/order/line but we wanna bring the lines in grouping to order.
                    // Using iReservationLineId as the line id.
                    string sKey = string.Format("{0}~{1}~{2}", l.iItemId, l.iOrderId, l.iReservationLineId);

                    if (dicOrdersRooms.ContainsKey(sKey))
                        objOrderRoom = dicOrdersRooms[sKey];
                    else
                    {
                        objOrderRoom = new CRptOrders_OneOrderRoom();
                        objOrderRoom.iItemId = l.iItemId;
                        objOrderRoom.iLineId = l.iReservationLineId;
                        objOrderRoom.iSubItemId = l.iSubItemId;
                        objOrderRoom.iRoomId = l.iRoomId;
                        // A missing sub-item id throws here. In this method that exception is
                        // caught by the outer catch, which makes the method return null.
                        objOrderRoom.sSubItemName = l.iSubItemId > 0 ? dicSubItems[l.iSubItemId].sName : "";

                        // A room id of 0 or less leaves sRoomName null, and a room missing from
                        // dicRooms is swallowed with the same result.
                        if (l.iRoomId > 0)
                        {
                            try
                            {
                                objOrderRoom.sRoomName = dicRooms[string.Format("{0}~{1}", l.iItemId, l.iRoomId)].sRoomName;
                            }
                            catch { }
                        }

                        objOrderRoom.iRoomId = l.iRoomId;

                        objOrderRoom.iOrderId = l.iOrderId;
                        objOrderRoom.iAgentId = l.iAgentId;
                        objOrderRoom.iLineType = Convert.ToInt16(eOrderLineType_t.Reservation);
                        try
                        {
                            objOrderRoom.iSelfCustFld_0 = l.iSelfCustFld_0;
                        }
                        catch { }

                        // Only custom field values above 0 are looked up; a missing key leaves
                        // sSelfCustFld_0 at its empty-string default.
                        if (objOrderRoom.iSelfCustFld_0 > 0)
                        {
                            try
                            {
                                objOrderRoom.sSelfCustFld_0 = dic[string.Format("{0}~{1}", objOrderRoom.iItemId, objOrderRoom.iSelfCustFld_0)];
                            }
                            catch { }
                        }

                        dicOrdersRooms.Add(sKey, objOrderRoom);
                    }

                    // Plain dates are taken from every line, but the AsIs dates and room client
                    // come only from room lines, so extra lines cannot overwrite them.
                    objOrderRoom.dtStart = l.dtStart;
                    objOrderRoom.dtEnd = l.dtEnd;

                    if (l.iLineSource == (short)eCStat3_LineSource_t.Room)
                    {
                        objOrderRoom.dtStart_AsIs = l.dtStart_AsIs;
                        objOrderRoom.dtEnd_AsIs = l.dtEnd_AsIs;
                        objOrderRoom.iRoomClientId = l.iRoomClientId;
                    }

                    // Keeps the largest night count among the group's lines. Example: a room line
                    // with 3 and an extra line with 1 leave 3.
                    if (objOrderRoom.iNightsInRange < l.iNightsInRange) { objOrderRoom.iNightsInRange = l.iNightsInRange; }

                    // Same room and package accumulation as in dsRptOrders, applied per
                    // reservation line instead of per order.
                    if (l.iLineSource == (short)eCStat3_LineSource_t.Room)
                    {
                        objOrderRoom.iAdults += l.iAdults;
                        objOrderRoom.iChilds += l.iChilds;
                        objOrderRoom.iInfants += l.iInfants;
                        objOrderRoom.cLina += l.cLina;
                        objOrderRoom.iRooms++;
                        if (objOrderRoom.iRooms == 1)
                        {
                            objOrderRoom.iBoardBase = objOrderRoom.iMaxBoardBase = l.iBoardBase;
                        }
                        else
                        {
                            if (l.iBoardBase > objOrderRoom.iMaxBoardBase)
                            {
                                objOrderRoom.iMaxBoardBase = l.iBoardBase;
                            }
                            else if (l.iBoardBase < objOrderRoom.iBoardBase)
                            {
                                objOrderRoom.iBoardBase = l.iBoardBase;
                            }
                        }
                    }
                    else
                    {
                        extRepoExtra = lstExtras.GetExtraBy_iExtraId(l.iExtraId);
                        if (extRepoExtra.bIsPackage && !objOrderRoom.bHasPackage)
                        {
                            objOrderRoom.cLina += l.cExtras;
                            objOrderRoom.sPackageName = extRepoExtra.sDesc;
                            objOrderRoom.iPackageExtraId = extRepoExtra.iExtraId;
                        }
                        else
                            objOrderRoom.cExtras += l.cExtras; // Package to be paid in Lina line will be reported as Lina and not in Extras
                    }

                    objOrderRoom.iResMode = l.iResMode;
                    objOrderRoom.iSalesSegment = l.iSalesSegment;
                    objOrderRoom.iStatus = l.iStatus;
                    // From Client table
                    objOrderRoom.sClientName = "";
                    objOrderRoom.sItemName = _Token.GetItem(objOrderRoom.iItemId).sName;

                    // Resets the Reservation line type set on creation, as in dsRptOrders, so
                    // every row ends with 0.
                    objOrderRoom.iLineType = 0;

                    objOrderRoom.iCurrency = _Token.iCountryCurrency;
                    objOrderRoom.iClientId = l.iClientId;
                    objOrderRoom.dtCreated = l.dtCreated;
                    objOrderRoom.dtUpdate = l.dtUpdate;
                    objOrderRoom.bPaid = l.bPaid;
                }
            }
            catch (Exception)
            {
                // Loading or grouping failed: the partial dictionary is dropped, the flag is
                // cleared and the caller gets null.
                _mdb.bKeepConnOpen = false;
                return null;
            }

            try
            {

                bool bRecieptsOnly = false; // when true we take the amount paid into account rather than the order total amount.
                bRecieptsOnly = (_mdb.GetParam(_Token.GetItem(_iItemId).iInvoiceItemId, "bRecieptsOnly")) == true.ToString();

                string sQuery = bRecieptsOnly ? _mdb.SQLQuery("ResLines_Paid") : _mdb.SQLQuery("RptOrderInvoices");
                string[] sArgs = sQuery.Split(Convert.ToChar("~"));
                string sJoinInvoices = bRecieptsOnly ? sArgs[11] : sArgs[1];

                // Caches agent names by agent id for this call, so each agent costs one scalar
                // query and one client lookup however many lines refer to it.
                Dictionary<int, string> dicAgents = new Dictionary<int, string>();
                foreach (CRptOrders_OneOrderRoom O in dicOrdersRooms.Values)
                {
                    EZdb.CClientDetailsLight CL = new EZdb.CClientDetailsLight();
                    CL.Fill(_Token.GetItem(O.iItemId).iParentItemId, O.iClientId, _mdb);
                    O.sClientName = CL.sFullName;
                    // When a room has its own client and that client differs from the order's
                    // client, both names are shown joined by " - ". Example: order client A with
                    // room client B gives "A - B".
                    if ((O.iRoomClientId > 0) &&(O.iRoomClientId!=O.iClientId))
                    {
                        CL = new EZdb.CClientDetailsLight();
                        CL.Fill(_Token.GetItem(O.iItemId).iParentItemId, O.iRoomClientId, _mdb);
                        O.sClientName = O.sClientName + " - " + CL.sFullName;
                    }

                    // Get agent fullname 
                    if (O.iAgentId > 0)
                    {
                        if (!dicAgents.ContainsKey(O.iAgentId))
                        {
                            // The agent id is first mapped to a client id in the Agents rows of
                            // the item's parent, and then that client's full name is read.
                            sQuery = string.Format("select iClientId from Agents where iItemId = {0} and iAgentId = {1}", _Token.GetItem(O.iItemId).iParentItemId, O.iAgentId);
                            int iAgentId = _mdb.ExecuteIntScalar(sQuery);
                            CL = new EZdb.CClientDetailsLight();
                            CL.Fill(_Token.GetItem(O.iItemId).iParentItemId, iAgentId, _mdb);
                            dicAgents.Add(O.iAgentId, CL.sFullName);
                        }

                        O.sAgent = dicAgents[O.iAgentId];
                    }
                    
                    // 2020-05-18 - Get housekeeping room status of orders
                    if (O.iResMode == (short)FormResMode_t.WithNoRoom)
                    {
                        // Same WithNoRoom room status and person lookup as in dsRptOrders,
                        // including the swallowed conversion of a null minimum.
                        sQuery = string.Format(@"SELECT min(ACTV.iRoomStatus) as iMin, max(ACTV.iRoomStatus) as iMax " +
                            "FROM Adds as A inner join Activities as ACTV on A.iItemId = ACTV.iItemId and A.iLineId = ACTV.iAddsLineId " +
                            "WHERE A.iItemId = {0} and A.iOrderId = {1} and A.iLinetype = {2} and A.iLineStatus = 1"
                            , O.iItemId,
                            O.iOrderId,
                            O.iLineType
                            );
                        DataSet dsRoomsStatus = _mdb.ds(sQuery);
                        try
                        {
                            if (dsRoomsStatus.Tables[0].Rows.Count > 0)
                            {
                                short iMin = Convert.ToInt16(dsRoomsStatus.Tables[0].Rows[0]["iMin"]);
                                short iMax = Convert.ToInt16(dsRoomsStatus.Tables[0].Rows[0]["iMax"]);
                                O.iRoomStatus = iMin;
                            }
                        }
                        catch { }

                        var h = _mdb.GetOrderPersons(O.iItemId, O.iOrderId, O.iLineType);
                        O.iAdults = h.Item1;
                        O.iChilds = h.Item2;
                        O.iInfants = 0;
                    }
                }

            }
            catch
            {
            }
            finally
            {
                // Runs after success and after a swallowed failure, so the connection flag is
                // cleared before the rows are built.
                _mdb.bKeepConnOpen = false;
            }
            // At this stage we have report data.
            return ToDs(dicOrdersRooms.Values.ToList());
        }

        /// <summary>
        /// Fills _Items_lstExtras. In head office mode, each item that is the given item or has it
        /// as its parent gets its own list loaded by item id. Otherwise a single list is loaded for
        /// the item together with its parent, using the two flags below.
        /// </summary>
        private void LoadExtrasList()
        {
            string sQuery;
            eItemsType_t eItemType = eItemsType_t.All;
            CExtrasList lstExtras = null;

            _Items_lstExtras = new Dictionary<short, CExtrasList>();
            if (_bHeadOffice)
            {
                // Get all items from parent item
                sQuery = "SELECT iItemId FROM Items where iItemId = " + _iItemId.ToString() + " or " +
                    " iParentItemId = " + _iItemId.ToString();
                DataSet ds = _mdb.ds(sQuery);
                // If the query returns no rows, the dictionary stays empty and the first stat line
                // lookup throws.
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    short iItemIdTemp = Convert.ToInt16(ds.Tables[0].Rows[i]["iItemId"]);
                    lstExtras = new CExtrasList(new EZdb.CDBInterface(_mdb));
                    lstExtras.LoadFromDB(Convert.ToInt16(iItemIdTemp), eItemType, _Token.eLang);
                    _Items_lstExtras.Add(iItemIdTemp, lstExtras);
                }
            }
            else
            {
                lstExtras = new CExtrasList(new EZdb.CDBInterface(_mdb));
                bool bLoadWTCOfAllItems = true;
                bool bLoadGroupPackages = false; // 2020-09-24 Only sold extras in report - we don't wanna see extras built by package only
                lstExtras.LoadFromDB(_iItemId, 0, _Token.GetItem(_iItemId).iParentItemId,
                    eItemType, bLoadWTCOfAllItems, bLoadGroupPackages, _Token.eLang);
                // The branch list is stored under _iItemId. Stat lines from any other item
                // id make the lookups above throw.
                _Items_lstExtras.Add(_iItemId, lstExtras);
            }
        }

        /// <summary>
        /// Copies each order into a new row of a single table named StatTable. A row that fails to
        /// fill does not stop the loop, but any such failure makes the method return null instead
        /// of a partial table.
        /// </summary>
        private DataSet ToDs(List<CRptOrders_OneOrder> lstOrders)
        {
            bool bRes = true;
            DataSet dsRpt = new DataSet();
            DataRow rw;
            DataTable tblRpt = new DataTable("StatTable");
            dsRpt.Tables.Add(tblRpt);
            tblRpt.Columns.Add("iStatus", typeof(short));
            tblRpt.Columns.Add("iLineType", typeof(short));
            tblRpt.Columns.Add("iItemId", typeof(short));
            tblRpt.Columns.Add("iRooms", typeof(short));
            tblRpt.Columns.Add("iOrderId", typeof(int));
            tblRpt.Columns.Add("iClientId", typeof(int));
            tblRpt.Columns.Add("iAdults", typeof(short));
            tblRpt.Columns.Add("iChilds", typeof(short));
            tblRpt.Columns.Add("iInfants", typeof(short));
            tblRpt.Columns.Add("iPackageExtraId", typeof(Int32));
            tblRpt.Columns.Add("sFullName", typeof(string));
            tblRpt.Columns.Add("sPackageName", typeof(string));
            tblRpt.Columns.Add("dtStart", typeof(DateTime));
            tblRpt.Columns.Add("dtEnd", typeof(DateTime));
            tblRpt.Columns.Add("dtCheckOut", typeof(DateTime));
            tblRpt.Columns.Add("dtCreated", typeof(DateTime));
            tblRpt.Columns.Add("dtUpdate", typeof(DateTime));
            tblRpt.Columns.Add("iNights", typeof(Int32));
            tblRpt.Columns.Add("iPersons", typeof(Int32));
            tblRpt.Columns.Add("cLina", typeof(decimal));
            tblRpt.Columns.Add("cExtras", typeof(decimal));
            tblRpt.Columns.Add("cPrice", typeof(decimal));
            tblRpt.Columns.Add("bHasPackage", typeof(bool));
            tblRpt.Columns.Add("sItemName", typeof(string));
            tblRpt.Columns.Add("iRoomStatus", typeof(short));
            tblRpt.Columns.Add("iResMode", typeof(short));
            tblRpt.Columns.Add("i1Lina7NoLina", typeof(short));
            tblRpt.Columns.Add("iCurrency", typeof(short));
            tblRpt.Columns.Add("iBoardBase", typeof(short));
            tblRpt.Columns.Add("iMaxBoardBase", typeof(short));
            tblRpt.Columns.Add("iSalesSegment", typeof(short));
            tblRpt.Columns.Add("bPaid", typeof(short));

            for (int i = 0; i < lstOrders.Count; i++)
            {
                try
                {
                    rw = dsRpt.Tables[0].NewRow();
                    rw["iStatus"] = lstOrders[i].iStatus;
                    rw["iLineType"] = lstOrders[i].iLineType;
                    rw["iItemId"] = lstOrders[i].iItemId;
                    rw["iRooms"] = lstOrders[i].iRooms;
                    rw["iOrderId"] = lstOrders[i].iOrderId;
                    rw["iClientId"] = lstOrders[i].iClientId;
                    rw["iAdults"] = lstOrders[i].iAdults;
                    rw["iChilds"] = lstOrders[i].iChilds;
                    rw["iInfants"] = lstOrders[i].iInfants;
                    rw["iPackageExtraId"] = lstOrders[i].iPackageExtraId;
                    rw["sFullName"] = lstOrders[i].sClientName;
                    rw["sPackageName"] = lstOrders[i].sPackageName;
                    rw["dtStart"] = lstOrders[i].dtStart;
                    rw["dtEnd"] = lstOrders[i].dtEnd;
                    // dtCheckOut, iNights and iPersons are computed properties, so they follow the
                    // final dates and counts of the accumulator.
                    rw["dtCheckOut"] = lstOrders[i].dtCheckOut;
                    rw["dtCreated"] = lstOrders[i].dtCreated;
                    rw["dtUpdate"] = lstOrders[i].dtUpdate;
                    rw["iNights"] = lstOrders[i].iNights;
                    rw["iPersons"] = lstOrders[i].iPersons;
                    rw["bHasPackage"] = lstOrders[i].bHasPackage;
                    rw["sItemName"] = lstOrders[i].sItemName;
                    rw["iRoomStatus"] = lstOrders[i].iRoomStatus;
                    rw["iResMode"] = lstOrders[i].iResMode;
                    // Holds the WithNoRoom value for orders without a room and 1 for every other
                    // order.
                    rw["i1Lina7NoLina"] = lstOrders[i].iResMode == (short)FormResMode_t.WithNoRoom ? (short)FormResMode_t.WithNoRoom : (short)1;
                    rw["iCurrency"] = lstOrders[i].iCurrency;
                    rw["iBoardBase"] = lstOrders[i].iBoardBase;
                    rw["iMaxBoardBase"] = lstOrders[i].iMaxBoardBase;
                    rw["cLina"] = lstOrders[i].cLina;
                    rw["cExtras"] = lstOrders[i].cExtras;
                    // cPrice is computed here, not stored on the accumulator: lodging plus extras.
                    // Example: cLina 400 and cExtras 50 give 450.
                    rw["cPrice"] = lstOrders[i].cLina + lstOrders[i].cExtras;

                    rw["iSalesSegment"] = lstOrders[i].iSalesSegment;
                    // bPaid is written as a short 1 or 0 to match the column type.
                    rw["bPaid"] = Convert.ToInt16(lstOrders[i].bPaid ? 1 : 0);

                    dsRpt.Tables[0].Rows.Add(rw);
                }
                catch
                {
                    bRes = false;
                }
            }
            if (!bRes)
                return null;

            return dsRpt;
        }

        /// <summary>
        /// Same conversion and all-or-null rule as the order version, with added columns for AsIs
        /// dates and nights, nights in range, agent, reservation line, sub-item, room and custom
        /// field.
        /// </summary>
        private DataSet ToDs(List<CRptOrders_OneOrderRoom> lstOrders)
        {
            bool bRes = true;
            DataSet dsRpt = new DataSet();
            DataRow rw;
            DataTable tblRpt = new DataTable("StatTable");
            dsRpt.Tables.Add(tblRpt);
            tblRpt.Columns.Add("iStatus", typeof(short));
            tblRpt.Columns.Add("iLineType", typeof(short));
            tblRpt.Columns.Add("iItemId", typeof(short));
            tblRpt.Columns.Add("iRooms", typeof(short));
            tblRpt.Columns.Add("iOrderId", typeof(int));
            tblRpt.Columns.Add("iClientId", typeof(int));
            tblRpt.Columns.Add("iAdults", typeof(short));
            tblRpt.Columns.Add("iChilds", typeof(short));
            tblRpt.Columns.Add("iInfants", typeof(short));
            tblRpt.Columns.Add("iPackageExtraId", typeof(Int32));
            tblRpt.Columns.Add("sFullName", typeof(string));
            tblRpt.Columns.Add("sPackageName", typeof(string));
            tblRpt.Columns.Add("dtStart", typeof(DateTime));
            tblRpt.Columns.Add("dtEnd", typeof(DateTime));
            tblRpt.Columns.Add("dtStart_AsIs", typeof(DateTime));
            tblRpt.Columns.Add("dtEnd_AsIs", typeof(DateTime));
            tblRpt.Columns.Add("dtCheckOut", typeof(DateTime));
            tblRpt.Columns.Add("dtCheckOut_AsIs", typeof(DateTime));
            tblRpt.Columns.Add("dtCreated", typeof(DateTime));
            tblRpt.Columns.Add("dtUpdate", typeof(DateTime));
            tblRpt.Columns.Add("iNights", typeof(Int32));
            tblRpt.Columns.Add("iNights_AsIs", typeof(Int32));
            tblRpt.Columns.Add("iNightsInRange", typeof(Int32));
            tblRpt.Columns.Add("iPersons", typeof(Int32));
            tblRpt.Columns.Add("cLina", typeof(decimal));
            tblRpt.Columns.Add("cExtras", typeof(decimal));
            tblRpt.Columns.Add("cPrice", typeof(decimal));
            tblRpt.Columns.Add("bHasPackage", typeof(bool));
            tblRpt.Columns.Add("sItemName", typeof(string));
            tblRpt.Columns.Add("iRoomStatus", typeof(short));
            tblRpt.Columns.Add("iResMode", typeof(short));
            tblRpt.Columns.Add("i1Lina7NoLina", typeof(short));
            tblRpt.Columns.Add("iCurrency", typeof(short));
            tblRpt.Columns.Add("iBoardBase", typeof(short));
            tblRpt.Columns.Add("iMaxBoardBase", typeof(short));
            tblRpt.Columns.Add("iSalesSegment", typeof(short));
            tblRpt.Columns.Add("bPaid", typeof(short));
            tblRpt.Columns.Add("iAgentId", typeof(int));
            tblRpt.Columns.Add("sAgent", typeof(string));
            tblRpt.Columns.Add("iLineId", typeof(int));
            tblRpt.Columns.Add("iSubItemId", typeof(int));
            tblRpt.Columns.Add("sSubItemName", typeof(string));
            tblRpt.Columns.Add("sRoomName", typeof(string));
            tblRpt.Columns.Add("iSelfCustFld_0", typeof(int));
            tblRpt.Columns.Add("sSelfCustFld_0", typeof(string));

            for (int i = 0; i < lstOrders.Count; i++)
            {
                try
                {
                    rw = dsRpt.Tables[0].NewRow();
                    rw["iStatus"] = lstOrders[i].iStatus;
                    rw["iLineType"] = lstOrders[i].iLineType;
                    rw["iItemId"] = lstOrders[i].iItemId;
                    rw["iRooms"] = lstOrders[i].iRooms;
                    rw["iOrderId"] = lstOrders[i].iOrderId;
                    rw["iClientId"] = lstOrders[i].iClientId;
                    rw["iAdults"] = lstOrders[i].iAdults;
                    rw["iChilds"] = lstOrders[i].iChilds;
                    rw["iInfants"] = lstOrders[i].iInfants;
                    rw["iPackageExtraId"] = lstOrders[i].iPackageExtraId;
                    rw["sFullName"] = lstOrders[i].sClientName;
                    rw["sPackageName"] = lstOrders[i].sPackageName;
                    rw["dtStart"] = lstOrders[i].dtStart;
                    rw["dtEnd"] = lstOrders[i].dtEnd;
                    rw["dtStart_AsIs"] = lstOrders[i].dtStart_AsIs;
                    rw["dtEnd_AsIs"] = lstOrders[i].dtEnd_AsIs;
                    rw["dtCheckOut"] = lstOrders[i].dtCheckOut;
                    // The AsIs checkout and night values are computed from the AsIs dates, which
                    // only room lines set.
                    rw["dtCheckOut_AsIs"] = lstOrders[i].dtCheckOut_AsIs;
                    rw["dtCreated"] = lstOrders[i].dtCreated;
                    rw["dtUpdate"] = lstOrders[i].dtUpdate;
                    rw["iNights"] = lstOrders[i].iNights;
                    rw["iNights_AsIs"] = lstOrders[i].iNights_AsIs;
                    rw["iNightsInRange"] = lstOrders[i].iNightsInRange;
                    rw["iPersons"] = lstOrders[i].iPersons;
                    rw["bHasPackage"] = lstOrders[i].bHasPackage;
                    rw["sItemName"] = lstOrders[i].sItemName;
                    rw["iRoomStatus"] = lstOrders[i].iRoomStatus;
                    rw["iResMode"] = lstOrders[i].iResMode;
                    rw["i1Lina7NoLina"] = lstOrders[i].iResMode == (short)FormResMode_t.WithNoRoom ? (short)FormResMode_t.WithNoRoom : (short)1;
                    rw["iCurrency"] = lstOrders[i].iCurrency;
                    rw["iBoardBase"] = lstOrders[i].iBoardBase;
                    rw["iMaxBoardBase"] = lstOrders[i].iMaxBoardBase;
                    rw["cLina"] = lstOrders[i].cLina;
                    rw["cExtras"] = lstOrders[i].cExtras;
                    rw["cPrice"] = lstOrders[i].cLina + lstOrders[i].cExtras;
                    rw["iSalesSegment"] = lstOrders[i].iSalesSegment;
                    rw["bPaid"] = Convert.ToInt16(lstOrders[i].bPaid ? 1 : 0);
                    rw["iAgentId"] = lstOrders[i].iAgentId;
                    rw["sAgent"] = lstOrders[i].sAgent;

                    rw["iLineId"] = lstOrders[i].iLineId;
                    rw["iSubItemId"] = lstOrders[i].iSubItemId;
                    rw["sSubItemName"] = lstOrders[i].sSubItemName;
                    rw["sRoomName"] = lstOrders[i].sRoomName;
                    rw["iSelfCustFld_0"] = lstOrders[i].iSelfCustFld_0;
                    rw["sSelfCustFld_0"] = lstOrders[i].sSelfCustFld_0;

                    dsRpt.Tables[0].Rows.Add(rw);
                }
                catch
                {
                    bRes = false;
                }
            }
            if (!bRes)
                return null;

            return dsRpt;
        }

    }

    /// <summary>
    /// Accumulator for one report row. Counters and amounts start at their defaults and are summed
    /// by the report loops, while nights, persons, package flag and checkout are computed from them
    /// each time they are read.
    /// </summary>
    public class CRptOrders_OneOrder
    {
        public short iItemId;
        public short iRooms;
        public short iStatus;
        public short iAdults;
        public short iChilds;
        public short iInfants;
        public short iLineType;
        public short iResMode;
        public short iRoomStatus;
        public short iCurrency;
        public int iOrderId;
        public int iClientId;
        public int iPackageExtraId;
        public int iAgentId;
        public string sClientName;
        public string sPackageName;
        public string sItemName;
        public DateTime dtStart;
        public DateTime dtEnd;
        public DateTime dtCreated;
        public DateTime dtUpdate;
        public decimal cLina;
        public decimal cExtras;
        public decimal cPaid;
        public bool bPaid;
        /// <summary>
        /// Counts both ends of the range. Example: a start on the 1st and an end on the 3rd differ
        /// by 2 days, plus 1, giving 3.
        /// </summary>
        public int iNights { get { return (dtEnd - dtStart).Days + 1; } }
        /// <summary>
        /// Infants are not counted.
        /// </summary>
        public int iPersons { get { return (iAdults + iChilds); } }
        /// <summary>
        /// True once a package name has been set; an empty description keeps it false.
        /// </summary>
        public bool bHasPackage { get { return (!string.IsNullOrEmpty(sPackageName)); } }
        public DateTime dtCheckOut 
        { 
            get 
            {
                // Orders without a room check out on dtEnd itself. Others check out the day after
                // dtEnd, unless dtStart is after dtEnd, in which case dtEnd is returned unchanged.
                // Example: dtEnd on the 3rd gives the 4th.
                if (iResMode == (short)FormResMode_t.WithNoRoom)
                    return dtEnd;
                else
                    return ((this.dtStart <= this.dtEnd) ? this.dtEnd.AddDays(1) : this.dtEnd);
            } 
        }

        public string sAgent = "";
        public int iSalesSegment;
        public int iAdvertiserId;
        public int iBoardBase;
        public int iMaxBoardBase;
    }

    /// <summary>
    /// Row for one reservation line; adds the line and room identity, AsIs dates, nights in range
    /// and custom field to the order fields.
    /// </summary>
    public class CRptOrders_OneOrderRoom : CRptOrders_OneOrder
    {
        public int iLineId;
        public int iSubItemId;
        public int iRoomId;
        public string sSubItemName;
        public string sRoomName;
        public DateTime dtStart_AsIs;
        public DateTime dtEnd_AsIs;
        public int iNightsInRange;
        public int iRoomClientId;
        public int iSelfCustFld_0;
        /// <summary>
        /// Produces the same text as the dictionary key built in dsRptOrdersRooms, because iLineId
        /// holds the reservation line id.
        /// </summary>
        public string sKey { get { return string.Format("{0}~{1}~{2}", this.iItemId,this.iOrderId,this.iLineId); } }
        /// <summary>
        /// Same inclusive count as iNights, applied to the AsIs dates.
        /// </summary>
        public int iNights_AsIs { get { return (dtEnd_AsIs - dtStart_AsIs).Days + 1; } }
        public DateTime dtCheckOut_AsIs 
        { 
            get 
            {
                // Same checkout rule as dtCheckOut, applied to the AsIs dates.
                if (iResMode == (short)FormResMode_t.WithNoRoom)
                    return dtEnd_AsIs;
                else
                    return ((this.dtStart_AsIs <= this.dtEnd_AsIs) ? this.dtEnd_AsIs.AddDays(1) : this.dtEnd_AsIs);
            } 
        }

        /// <summary>
        /// Defaults to empty, so a line without a matched custom field reports an empty string
        /// rather than null.
        /// </summary>
        public string sSelfCustFld_0 = "";
    }
}
