/*
 * Builds XML for an activities board of one department over a chosen period, plus a header
 * document and a month summary calendar. The property setters store the date, period and working
 * hours and call SetdtStart_dtEnd, which derives the _dtStart/_dtEnd window that the header loops
 * and the cell builders read, so those values should be set before sXmlHeader or xmlBoard is
 * called. xmlBoard has Fill load rows into the _lstBoardActivities dictionary, then turns each
 * row's public fields into XML by reflection through xmlFields. FillDataStruct_Empty lays out
 * empty lines and cells for each active activity type, and FillDataStruct_SchedActv then writes
 * scheduled order lines into those cells, read either from an in-memory list or from a query.
 * xmlBoard_MonthSummary runs its own queries and counts distinct orders and persons for each day
 * of the month.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Collections;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

using EZMisc;
using EldeTro;
using EldeTro.Cache;
using EZdb;
using CalvoNix;
using RalteRia.Data.Response;

namespace MidaLia
{
    /// <summary>
    /// Keeps the selected period and the last built board between calls, so one instance serves
    /// repeated renders of the same screen; every setter except iActvInterval rederives the window
    /// at once.
    /// </summary>
    class CActivitiesBoard
    {
        /// <summary>
        /// Session token: supplies the item ids, language, cache, app mode and head-office flag
        /// used by every query and lookup.
        /// </summary>
        CInfoToken _Token;
        /// <summary>
        /// Database access object: query text, parameters, data sets, scalars and messages all come
        /// through it.
        /// </summary>
        CMdb _mdb;
        BCDBInterface _DBInterface;
        /// <summary>
        /// _dtDate is the selected day; _dtStart and _dtEnd are the board window derived from it by
        /// SetdtStart_dtEnd. For Daily they carry clock times, for Weekly and Monthly they fall at
        /// midnight and both ends are inclusive.
        /// </summary>
        DateTime _dtDate, _dtStart, _dtEnd;
        /// <summary>
        /// Hours counted from midnight of _dtDate. Only the Daily case rewrites _iWorkingHoursEnd,
        /// and the result can pass 24 when the working day crosses midnight.
        /// </summary>
        int _iWorkingHoursStart = 10, _iWorkingHoursEnd = 20;
        /// <summary>
        /// Top-level departments, loaded on the first sXmlHeader call and reused for the life of
        /// the instance.
        /// </summary>
        DataSet _dsDepartments;
        /// <summary>
        /// _iActvInterval is the minutes per daily slot and _iDayDuration the hours in a daily
        /// board; with the defaults 10 hours / 15 minutes give 40 slots.
        /// </summary>
        int _iActvInterval = 15, _iDayDuration = 10;
        ePeriod_t _ePeriod = ePeriod_t.Daily;
        /// <summary>
        /// Board rows keyed by (activity item id, activity id) when the activity id is positive,
        /// otherwise by (room id, sub item id).
        /// </summary>
        Dictionary<ActvKey, CActvBoardLineHeader> _lstBoardActivities;
        /// <summary>
        /// Created on first need in FillDataStruct_SchedActv and reused by later fills, so its
        /// cached rows last as long as this board.
        /// </summary>
        public CActivitiesBoard_InMemoryList _InMemoryList;
        /// <summary>
        /// Active activity types of the department in board order, as FillDataStruct_Empty left
        /// them.
        /// </summary>
        List<bxActivitiesTypes> _ActivitiesTypes;

        public CActivitiesBoard(CInfoToken a_Token,
                                CMdb a_mdb
                                )
        {
            _Token = a_Token;
            _mdb = a_mdb;
            // The interface shares the token's cache and is handed to the ActivitiesBoard builder
            // in Fill.
            _DBInterface = new CDBInterface(_mdb, null, _Token.Cache);
        }

        /// <summary>
        /// Write-only; each assignment rederives _dtStart/_dtEnd from the current period, start
        /// hour and duration, so the last value set of each wins whatever the order of assignment.
        /// </summary>
        public DateTime dtDate
        {
            set
            {
                _dtDate = value;
                SetdtStart_dtEnd();
            }
        }
        /// <summary>
        /// Whole hour that the daily board starts at, written as "H:00" when the start time is
        /// built; it affects only the Daily window.
        /// </summary>
        public int iStartWorkingHours
        {
            set
            {
                _iWorkingHoursStart = value;
                SetdtStart_dtEnd();
            }
        }
        /// <summary>
        /// Length of the daily board in hours, added to _dtStart; Weekly and Monthly windows ignore
        /// it.
        /// </summary>
        public int iDayDuration
        {
            set
            {
                _iDayDuration = value;
                SetdtStart_dtEnd();
            }
        }
        /// <summary>
        /// A period with no case in SetdtStart_dtEnd, such as MonthSummary, leaves the window as
        /// the previous period set it.
        /// </summary>
        public ePeriod_t ePeriod
        {
            set
            {
                _ePeriod = value;
                SetdtStart_dtEnd();
            }
        }
        /// <summary>
        /// Does not rederive the window; the new slot length is used the next time the header or
        /// cells are built.
        /// </summary>
        public int iActvInterval 
        { 
            set
            {
                _iActvInterval = value;
            }
        }

        /// <summary>
        /// Two cells belong to one booking when item, adds line and index agree; the order id is
        /// not compared. Used to merge neighbouring slots into one cell with a colspan.
        /// </summary>
        bool IsSameActivityCell(CActvBoardCell Cell1, CActvBoardCell Cell2)
        {
            return Cell1.iItemId == Cell2.iItemId &&
                        Cell1.iAddsLineId == Cell2.iAddsLineId &&
                            Cell1.iIndex == Cell2.iIndex;
        }

        /// <summary>
        /// An element named sName with one child per public field of o; a list field gives one
        /// child per item, named after the item's type.
        /// </summary>
        private static XmlElement xmlFields(XmlDocument doc, string sName, object o)
        {
            XmlElement el = doc.CreateElement(sName);
            // Only public instance fields are read; properties and non-public fields of the row
            // objects never appear in the XML.
            foreach (System.Reflection.FieldInfo f in o.GetType().GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance))
            {
                object v = f.GetValue(o);
                // Strings are not IList, so they take the plain branch; arrays and generic lists
                // take this branch and become a wrapper element.
                if (v is IList)
                {
                    XmlElement lst = doc.CreateElement(f.Name);
                    // Null items are left out, so the number of children can be less than the
                    // list's Count.
                    foreach (object item in (IList)v)
                        if (item != null)
                            lst.AppendChild(xmlFields(doc, item.GetType().Name, item));
                    el.AppendChild(lst);
                }
                else
                {
                    XmlElement fe = doc.CreateElement(f.Name);
                    // Null gives empty text and bools give "1" or "0"; everything else goes
                    // through Convert.ToString, so numbers and dates follow the current culture.
                    fe.InnerText = v == null ? "" : (v is bool ? ((bool)v ? "1" : "0") : Convert.ToString(v));
                    el.AppendChild(fe);
                }
            }
            return el;
        }

        /// <summary>
        /// Drops the rows of the former department; the next fill builds a fresh dictionary because
        /// FillDataStruct_Empty creates one when the field is null.
        /// </summary>
        public void Clear_AfterDeptChanged()
        {
            _lstBoardActivities = null;
        }

        /// <summary>
        /// The board of the department for the period, as Fill builds it: its activity rows with
        /// their lines and cells, as XML under the root "Board" (empty when it cannot be filled).
        /// </summary>
        public string xmlBoard(short iDeptId, bool bForce)
        {
            try
            {
                // Fill can succeed and still leave the field null when the builder returns
                // nothing, hence both checks before rows are read.
                if (!Fill(iDeptId, bForce) || _lstBoardActivities == null)
                    return "<Board />";
                XmlDocument doc = new XmlDocument();
                XmlElement root = doc.CreateElement("Board");
                doc.AppendChild(root);
                // One Activity element per row, in the dictionary's enumeration order; each
                // carries its lines and their cells as nested elements.
                foreach (CActvBoardLineHeader Header in _lstBoardActivities.Values)
                    root.AppendChild(xmlFields(doc, "Activity", Header));
                return doc.OuterXml;
            }
            catch (Exception e)
            {
                // Any failure is logged and the empty board returned, so callers get a string and
                // never an exception.
                CLogger.LogErr("CActvBoard.xmlBoard", e);
                return "<Board />";
            }
        }

        /// <summary>
        /// Derives the board window from _dtDate, the period and the working-hours settings; the
        /// property setters call it after each change.
        /// </summary>
        void SetdtStart_dtEnd() 
        {
            switch(_ePeriod)
            {
                case ePeriod_t.Daily:
                    // Formatting to yyyy-MM-dd and parsing back drops the time of day, leaving
                    // _dtDate at midnight.
                    _dtDate = Convert.ToDateTime(_dtDate.ToString("yyyy-MM-dd"));
                    // With start hour 10 and duration 10, _dtStart is 10:00 and _dtEnd 20:00 of
                    // the same day; the hour is written unpadded, e.g. "9:00".
                    _dtStart = Convert.ToDateTime(_dtDate.ToString("yyyy-MM-dd") + " " + _iWorkingHoursStart.ToString() + ":00");
                    _dtEnd = _dtStart.AddHours(_iDayDuration);
                    // Days between the two calendar dates times 24 plus the end hour: start 10 and
                    // duration 10 give 20; start 18 and duration 10 end at 04:00 next day, giving
                    // 1*24+4 = 28.
                    _iWorkingHoursEnd = (Convert.ToDateTime(_dtEnd.ToShortDateString()) - Convert.ToDateTime(_dtStart.ToShortDateString())).Days * 24 + _dtEnd.Hour;
                    break;
                // The week starts on _dtDate itself, not on a fixed weekday, and spans seven dates
                // because the day loops run up to _dtEnd inclusive.
                case ePeriod_t.Weekly:
                    _dtDate = Convert.ToDateTime(_dtDate.ToString("yyyy-MM-dd"));
                    _dtStart = _dtDate;
                    _dtEnd = _dtStart.AddDays(6);
                    break;
                // _dtStart comes from CDateTime after SetFirstDayOfMonth, and _dtEnd is one month
                // later less one day, so a 30-day month spans day 1 to day 30 inclusive.
                case ePeriod_t.Monthly:
                    CDateTime objDateTime = new CDateTime();
                    objDateTime.SetDate(_dtDate);
                    objDateTime.SetFirstDayOfMonth();
                    _dtStart = objDateTime.dtDate;
                    _dtEnd = _dtStart.AddMonths(1).AddDays(-1);
                    break;
            }
        }

        /// <summary>
        /// Returns false when any step throws; the dictionary may then hold whatever was assigned
        /// before the failure.
        /// </summary>
        private bool Fill(short iDeptId, bool bForce)
        {
            bool bRes = true;
            try
            {
                if (1 > 0 || _Token.iItemId == 1002 )
                {
                    // The builder gets the shared DB interface and the token's language.
                    GalvaRix.ActivitiesBoard.ActivitiesBoard O = new GalvaRix.ActivitiesBoard.ActivitiesBoard(_DBInterface, _Token.eLang);
                    // Replaces the whole dictionary with the builder's result for the token's
                    // item, the selected date, the current period and the department.
                    _lstBoardActivities = O.Get(_Token.iItemId, _dtDate, _ePeriod, iDeptId);
                    // Only the first warning reaches the user, in a blocking message box.
                    if(O.Warnings != null && O.Warnings.Count > 0)
                    {
                        CMsg.Show(_Token, O.Warnings[0], MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }
                }
                else 
                {
                    bRes = FillDataStruct_Empty(iDeptId, _ePeriod);
                    if (bRes)
                    {
                        bRes = FillDataStruct_SchedActv(iDeptId, _ePeriod, bForce);
                    }
                }
            }
            catch
            {
                // Any exception is turned into a false result; xmlBoard then falls back to the
                // empty board.
                bRes = false;
            }
            return bRes;
        }


        /// <summary>
        /// Builds a month calendar as XML: leading days from the week start marked bThisMonth 0,
        /// then one Day per date of the month with order and person counts from queries 16, 17 and
        /// 18 of the ActivityMgr text.
        /// </summary>
        public string xmlBoard_MonthSummary(short iDeptId, bool bShowGrid, int iGridLineHeight)
        { 
            string sSql;

            CDateTime objDateTime = new CDateTime();
            objDateTime.SetDate(_dtDate);
            objDateTime.SetFirstDayOfMonth();
            // First of the month holding _dtDate; all per-day arrays are indexed from this date.
            DateTime dt_FirstDateTime = objDateTime.dtDate;
            DateTime dt_LastDateTime = objDateTime.dtDate;
            // First of the next month; used as the exclusive end for the queries and to stop the
            // leading-days loop.
            dt_LastDateTime = dt_LastDateTime.AddMonths(1);

            // The ActivityMgr text holds several queries separated by "~"; this method takes
            // entries 16, 17 and 18 and fills their @-placeholders by plain text replacement.
            sSql = _mdb.SQLQuery("ActivityMgr");
            string[] sArray = sSql.Split(Convert.ToChar("~"));

            sSql = sArray[16];
            sSql = sSql.Replace("@bHeadOffice", _Token.bHeadOffice ? "1" : "0");
            sSql = sSql.Replace("@iItemId", _Token.iItemId.ToString());
            sSql = sSql.Replace("@dtStart", dt_FirstDateTime.ToString("yyyy-MM-dd"));
            sSql = sSql.Replace("@dtEnd", dt_LastDateTime.AddDays(0).ToString("yyyy-MM-dd"));
            sSql = sSql.Replace("@iDeptId", iDeptId.ToString());
            DataView dvRentedRooms = _mdb.ds(sSql).Tables[0].DefaultView;
            // Days in the month, e.g. 31 for a 31-day month; it sizes every per-day array, indexed
            // by day of month less one.
            TimeSpan tsDays = (dt_FirstDateTime.AddMonths(1) - dt_FirstDateTime.AddMonths(0));
            int iDays = tsDays.Days;

            bool bColour = true;
            int iColour = 1;
            try
            {
                // FirstDayOfWeek decides the week layout: 1 gives a Sunday start, anything else a
                // Monday start; a read or conversion failure falls back to 1.
                iColour = Convert.ToInt32(_mdb.GetParam(_Token.iParentItemId, "FirstDayOfWeek"));
            }
            catch
            {
                iColour = 1;
            }
            if (iColour == 1)
                objDateTime.SetSunday();
            else
                objDateTime.SetMonday();

            // From here dt_FirstDateTime is the week start on or before the first of the month.
            // Query 17 and query 18 take the first of the month as @dtStart, so they return only
            // days inside the month.
            dt_FirstDateTime = objDateTime.dtDate;

            // Three groups of per-day arrays: the plain ones gather queries 16 and 17, the _Q ones
            // rows of query 18 with iLineType 1, and the WL ones all other rows of query 18. Int
            // arrays start at zero from CreateInstance.
            Array arr_WkOrdersCount = Array.CreateInstance(typeof(int), iDays);
            Array arr_WkOrders = Array.CreateInstance(typeof(System.Collections.ArrayList), iDays);
            Array arr_WkClientsQty = Array.CreateInstance(typeof(int), iDays);
            Array arr_WkWLOrdersCount = Array.CreateInstance(typeof(int), iDays);
            Array arr_WkWLOrders = Array.CreateInstance(typeof(System.Collections.ArrayList), iDays);
            Array arr_WkWLClientsQty = Array.CreateInstance(typeof(int), iDays);
            Array arr_WkOrdersCount_Q = Array.CreateInstance(typeof(int), iDays);
            Array arr_WkOrders_Q = Array.CreateInstance(typeof(System.Collections.ArrayList), iDays);
            Array arr_WkClientsQty_Q = Array.CreateInstance(typeof(int), iDays);

            // Only the three lists used for de-duplication need objects; the counters already hold
            // zero.
            for (int i = 0; i < arr_WkOrdersCount.Length; i++)
            {
                arr_WkOrdersCount.SetValue(0, i);
                arr_WkClientsQty.SetValue(0, i);
                arr_WkOrders.SetValue(new ArrayList(), i);
                arr_WkOrders_Q.SetValue(new ArrayList(), i);
                arr_WkWLOrders.SetValue(new ArrayList(), i);
            }
            // Sorting by start time decides which row of a repeated order is met first and
            // therefore whose quantity is added.
            dvRentedRooms.Sort = "dtStart";
            for (int i = 0; i < dvRentedRooms.Count; i++)
            {
                DataRowView dr = dvRentedRooms[i];

                int iOrderItemId = Convert.ToInt32(dr["iItemId"]);
                int iOrderId = Convert.ToInt32(dr["iOrderId"]);
                int iClientsQty = Convert.ToInt32(dr["iQty"]);
                DateTime tmp_dt = Convert.ToDateTime(dr["dtStart"]);
                tmp_dt = Convert.ToDateTime(tmp_dt.ToShortDateString());
                // The slot is the day of month less one, e.g. a start on day 15 lands at index 14,
                // so each row must start inside the month.
                int iDay = tmp_dt.Day - 1;
                ArrayList alCurrValue = (ArrayList)arr_WkOrders.GetValue(iDay);
                // The key "item;order" counts each order once per day: two rows of one order on
                // day 5 with quantities 2 and 4 add 1 to the count and only the first row's 2 to
                // persons.
                if (alCurrValue.IndexOf(iOrderItemId.ToString() + ";" + iOrderId.ToString()) == -1)
                {
                    alCurrValue.Add(iOrderItemId.ToString() + ";" + iOrderId.ToString());
                    arr_WkOrdersCount.SetValue(Convert.ToInt32(arr_WkOrdersCount.GetValue(iDay)) + 1, iDay);
                    arr_WkClientsQty.SetValue(Convert.ToInt32(arr_WkClientsQty.GetValue(iDay)) + iClientsQty, iDay);
                }
            }
            try
            {
                // Query 17 feeds the same arrays and lists as query 16, so an order already
                // counted for a day is not counted again; @dtStart here is again the first of the
                // month.
                sSql = sArray[17];

                sSql = sSql.Replace("@bHeadOffice", _Token.bHeadOffice ? "1" : "0");
                sSql = sSql.Replace("@iItemId", _Token.iItemId.ToString());
                sSql = sSql.Replace("@dtStart", dt_LastDateTime.AddMonths(-1).ToString("yyyy-MM-dd"));
                sSql = sSql.Replace("@dtEnd", dt_LastDateTime.AddDays(0).ToString("yyyy-MM-dd"));
                sSql = sSql.Replace("@iDeptId", iDeptId.ToString());

                dvRentedRooms = _mdb.ds(sSql).Tables[0].DefaultView;
                // Sorting by quantity descending makes the row with the largest quantity the one
                // that counts when an order repeats on a day.
                dvRentedRooms.Sort = "iQty desc";
                for (int i = 0; i < dvRentedRooms.Count; i++)
                {
                    DataRowView dr = dvRentedRooms[i];

                    int iOrderItemId = Convert.ToInt32(dr["iItemId"]);
                    int iOrderId = Convert.ToInt32(dr["iOrderId"]);
                    int iClientsQty = Convert.ToInt32(dr["iQty"]);
                    DateTime tmp_dt = Convert.ToDateTime(dr["dtStart"]);
                    tmp_dt = Convert.ToDateTime(tmp_dt.ToShortDateString());
                    int iDay = tmp_dt.Day - 1;
                    ArrayList alCurrValue = (ArrayList)arr_WkOrders.GetValue(iDay);
                    if (alCurrValue.IndexOf(iOrderItemId.ToString() + ";" + iOrderId.ToString()) == -1)
                    {
                        alCurrValue.Add(iOrderItemId.ToString() + ";" + iOrderId.ToString());
                        arr_WkOrdersCount.SetValue(Convert.ToInt32(arr_WkOrdersCount.GetValue(iDay)) + 1, iDay);
                        arr_WkClientsQty.SetValue(Convert.ToInt32(arr_WkClientsQty.GetValue(iDay)) + iClientsQty, iDay);
                    }
                }
            }
            catch (Exception exc)
            {
            }
            try
            {
                sSql = sArray[18];

                sSql = sSql.Replace("@bHeadOffice", _Token.bHeadOffice ? "1" : "0");
                sSql = sSql.Replace("@iItemId", _Token.iItemId.ToString());
                sSql = sSql.Replace("@dtStart", dt_LastDateTime.AddMonths(-1).ToString("yyyy-MM-dd"));
                sSql = sSql.Replace("@dtEnd", dt_LastDateTime.AddDays(0).ToString("yyyy-MM-dd"));
                sSql = sSql.Replace("@iDeptId", iDeptId.ToString());

                dvRentedRooms = _mdb.ds(sSql).Tables[0].DefaultView;
                dvRentedRooms.Sort = "iQty desc";
                for (int i = 0; i < dvRentedRooms.Count; i++)
                {
                    DataRowView dr = dvRentedRooms[i];

                    // Line type 1 goes to the _Q group and any other type to the WL group; each
                    // group keeps its own key list, so one order can count in both on the same
                    // day.
                    int iLineType = Convert.ToInt16(dr["iLineType"]);
                    int iOrderItemId = Convert.ToInt32(dr["iItemId"]);
                    int iOrderId = Convert.ToInt32(dr["iOrderId"]);
                    int iClientsQty = Convert.ToInt32(dr["iQty"]);
                    DateTime tmp_dt = Convert.ToDateTime(dr["dtStart"]);
                    tmp_dt = Convert.ToDateTime(tmp_dt.ToShortDateString());
                    int iDay = tmp_dt.Day - 1;
                    if (iLineType == 1)
                    {
                        ArrayList alCurrValue = (ArrayList)arr_WkOrders_Q.GetValue(iDay);
                        if (alCurrValue.IndexOf(iOrderItemId.ToString() + ";" + iOrderId.ToString()) == -1)
                        {
                            alCurrValue.Add(iOrderItemId.ToString() + ";" + iOrderId.ToString());
                            arr_WkOrdersCount_Q.SetValue(Convert.ToInt32(arr_WkOrdersCount_Q.GetValue(iDay)) + 1, iDay);
                            arr_WkClientsQty_Q.SetValue(Convert.ToInt32(arr_WkClientsQty_Q.GetValue(iDay)) + iClientsQty, iDay);
                        }
                    }
                    else
                    {
                        ArrayList alCurrValue = (ArrayList)arr_WkWLOrders.GetValue(iDay);
                        if (alCurrValue.IndexOf(iOrderItemId.ToString() + ";" + iOrderId.ToString()) == -1)
                        {
                            alCurrValue.Add(iOrderItemId.ToString() + ";" + iOrderId.ToString());
                            arr_WkWLOrdersCount.SetValue(Convert.ToInt32(arr_WkWLOrdersCount.GetValue(iDay)) + 1, iDay);
                            arr_WkWLClientsQty.SetValue(Convert.ToInt32(arr_WkWLClientsQty.GetValue(iDay)) + iClientsQty, iDay);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
            }

            #region Build The Xml
            // The XML is built even when a query above failed, so the page always gets a calendar,
            // possibly with zero counts.
            XmlDocument doc = new XmlDocument();
            XmlDeclaration docDeclaration = doc.CreateXmlDeclaration("1.0", "utf-8", null);
            XmlElement xmlWeek = null;

            XmlElement elem = doc.CreateElement("root");
            doc.InsertBefore(docDeclaration, doc.DocumentElement);
            doc.AppendChild(elem);

            XmlElement elemChild = doc.CreateElement("ePeriod");
            // The period is written as MonthSummary whatever _ePeriod holds, so the page chooses
            // its month layout from this value.
            XmlText text_ePeriod = doc.CreateTextNode(Convert.ToInt32(ePeriod_t.MonthSummary).ToString());
            elemChild.AppendChild(text_ePeriod);
            elem.AppendChild(elemChild);
            // The first Week element is opened before any day, so leading days and the first days
            // of the month share it.
            xmlWeek = doc.CreateElement("Week");
            elem.AppendChild(xmlWeek);

            int iCount = 0;
            // Emits the dates from the week start up to the day before the first of the month: a
            // date still in the prior month, moved one month on, differs from the next month's
            // first, so the loop goes on. When the week start is the first itself, nothing is
            // emitted.
            for (DateTime currDate = dt_FirstDateTime; currDate.AddMonths(1).Month != dt_LastDateTime.Month; currDate = currDate.AddDays(1))
            {
                XmlElement xmlDay = doc.CreateElement("Day");
                xmlWeek.AppendChild(xmlDay);

                XmlElement elemDate = doc.CreateElement("dtDate");
                XmlText xml_dtDate = doc.CreateTextNode(currDate.ToShortDateString());
                elemDate.AppendChild(xml_dtDate);
                xmlDay.AppendChild(elemDate);

                elemDate = doc.CreateElement("bThisMonth");
                xml_dtDate = doc.CreateTextNode("0");
                elemDate.AppendChild(xml_dtDate);
                xmlDay.AppendChild(elemDate);
                // iCount counts every Day already emitted, and dt_FirstDateTime is moved along
                // with it, ending at the first of the month.
                iCount++;
                dt_FirstDateTime = dt_FirstDateTime.AddDays(1);
            }

            // After the leading loop dt_FirstDateTime is the first of the month, so AddDays(i)
            // below is day i+1.
            int Mod = 1;
            for (int i = 0; i < arr_WkOrdersCount.Length; i++)
            {
                // A new Week opens whenever seven Day elements precede this one; with 3 leading
                // days, index 4 (day 5) meets iCount 7 and starts the second week, and bIsEven
                // flips for it.
                if (iCount > 0)
                {
                    Math.DivRem(iCount, 7, out Mod);
                    if (Mod == 0)
                    {
                        xmlWeek = doc.CreateElement("Week");
                        elem.AppendChild(xmlWeek);
                        bColour = !bColour;
                    }
                }

                XmlElement xmlDay = doc.CreateElement("Day");
                xmlWeek.AppendChild(xmlDay);

                XmlElement elemDate = doc.CreateElement("dtDate");
                XmlText xml_dtDate = doc.CreateTextNode(dt_FirstDateTime.AddDays(i).ToShortDateString());
                elemDate.AppendChild(xml_dtDate);
                xmlDay.AppendChild(elemDate);

                elemDate = doc.CreateElement("bIsEven");
                xml_dtDate = doc.CreateTextNode(bColour ? "1" : "0");
                elemDate.AppendChild(xml_dtDate);
                xmlDay.AppendChild(elemDate);

                elemDate = doc.CreateElement("iDay");
                xml_dtDate = doc.CreateTextNode(dt_FirstDateTime.AddDays(i).Day.ToString());
                elemDate.AppendChild(xml_dtDate);
                xmlDay.AppendChild(elemDate);

                elemDate = doc.CreateElement("wd");
                xml_dtDate = doc.CreateTextNode(dt_FirstDateTime.AddDays(i).DayOfWeek.ToString());
                elemDate.AppendChild(xml_dtDate);
                elem.AppendChild(elemDate);

                elemDate = doc.CreateElement("bThisMonth");
                xml_dtDate = doc.CreateTextNode("1");
                elemDate.AppendChild(xml_dtDate);
                xmlDay.AppendChild(elemDate);

                elemDate = doc.CreateElement("iOrdersCount");
                xml_dtDate = doc.CreateTextNode(arr_WkOrdersCount.GetValue(i).ToString());
                elemDate.AppendChild(xml_dtDate);
                xmlDay.AppendChild(elemDate);

                elemDate = doc.CreateElement("iPersons");
                xml_dtDate = doc.CreateTextNode(arr_WkClientsQty.GetValue(i).ToString());
                elemDate.AppendChild(xml_dtDate);
                xmlDay.AppendChild(elemDate);

                elemDate = doc.CreateElement("bIsToday");
                // Today is found by comparing short date strings in the current culture.
                xml_dtDate = doc.CreateTextNode(dt_FirstDateTime.AddDays(i).ToShortDateString() == DateTime.Now.ToShortDateString() ? "1" : "0");
                elemDate.AppendChild(xml_dtDate);
                xmlDay.AppendChild(elemDate);

                elemDate = doc.CreateElement("iOrdersCount_Q");
                xml_dtDate = doc.CreateTextNode(arr_WkOrdersCount_Q.GetValue(i).ToString());
                elemDate.AppendChild(xml_dtDate);
                xmlDay.AppendChild(elemDate);

                elemDate = doc.CreateElement("iPersons_Q");
                xml_dtDate = doc.CreateTextNode(arr_WkClientsQty_Q.GetValue(i).ToString());
                elemDate.AppendChild(xml_dtDate);
                xmlDay.AppendChild(elemDate);

                elemDate = doc.CreateElement("iOrdersCount_WL");
                xml_dtDate = doc.CreateTextNode(arr_WkWLOrdersCount.GetValue(i).ToString());
                elemDate.AppendChild(xml_dtDate);
                xmlDay.AppendChild(elemDate);

                elemDate = doc.CreateElement("iPersons_WL");
                xml_dtDate = doc.CreateTextNode(arr_WkWLClientsQty.GetValue(i).ToString());
                elemDate.AppendChild(xml_dtDate);
                xmlDay.AppendChild(elemDate);

                // Keeps the running count across both loops so week breaks stay aligned with the
                // leading days.
                iCount++;
            }
            #endregion
            return doc.OuterXml;
        }

        /// <summary>
        /// Lays out the empty grid: one header per active activity type, each with iQty lines of
        /// empty cells spanning the window. Daily lines get one cell per slot; other periods one
        /// cell per date.
        /// </summary>
        private bool FillDataStruct_Empty(short iDeptId, ePeriod_t ePeriod)
        {
            // The dictionary is reused and cleared rather than replaced when it already exists.
            if (_lstBoardActivities == null)
                _lstBoardActivities = new Dictionary<ActvKey, CActvBoardLineHeader>();
            else
                _lstBoardActivities.Clear();

            bool bRes = true;
            try
            {
                _ActivitiesTypes = _Token.Cache.ActivitiesTypes.Get(_Token.iItemId);
                // Department -1 takes active types from all departments; any other value keeps
                // only that department's types.
                if( iDeptId == -1)
                    _ActivitiesTypes = _ActivitiesTypes.Where(t => t.bActive).ToList();
                else
                    _ActivitiesTypes = _ActivitiesTypes.Where(t => t.bActive && t.iDeptId == iDeptId).ToList();
                // Board order is iSort first, then description for equal sort values.
                _ActivitiesTypes = _ActivitiesTypes.OrderBy(t => t.iSort).ThenBy(t => t.sDesc).ToList();

                int i=0, iMod = 0;
                foreach (bxActivitiesTypes AT in _ActivitiesTypes)
                {
                    bool Even;
                    // Alternating stripe flag: the first type gets true, the second false, and so
                    // on.
                    Math.DivRem(i++, 2, out iMod);
                    Even = iMod == 0;
                    CActvBoardLineHeader ActvBoardLineHeader = new CActvBoardLineHeader();
                    ActvBoardLineHeader.lstLines = new List<CActvBoardLine>();
                    ActvBoardLineHeader.iItemId = AT.iItemId;
                    ActvBoardLineHeader.iActivityItemId = AT.iItemId;
                    ActvBoardLineHeader.iActivityId = AT.iActivityId;
                    ActvBoardLineHeader.sDesc = AT.sDesc;
                    ActvBoardLineHeader.iQty = AT.iQty;
                    ActvBoardLineHeader.iSubItemId = 0;
                    ActvBoardLineHeader.iRoomId =0;
                    ActvBoardLineHeader.bIsEven = Even;
                    // Types with a positive activity id are keyed by it; all others get key (0,
                    // 0), so a second such type makes Add throw and the method return false with
                    // the rows built so far.
                    if (ActvBoardLineHeader.iActivityId > 0)
                        _lstBoardActivities.Add(new ActvKey(ActvBoardLineHeader.iActivityItemId, (int)ActvBoardLineHeader.iActivityId), ActvBoardLineHeader);
                    else
                        _lstBoardActivities.Add(new ActvKey(ActvBoardLineHeader.iRoomId, ActvBoardLineHeader.iSubItemId), ActvBoardLineHeader);

                    //Each Activity space its lines by its Qty 
                    for (int l = 0; l < AT.iQty; l++)
                    {
                        CActvBoardLine ActvBoardLine = new CActvBoardLine();
                        ActvBoardLine.lstActvBoardCells = new List<BCActvBoardCell>();
                        ActvBoardLine.iQtyLine = Convert.ToInt16(l);
                        ActvBoardLineHeader.lstLines.Add(ActvBoardLine);

                        //Empty Cells are pseudocells that will be ffor Activiteis table.
                        //Day as columns.
                        if (ePeriod == ePeriod_t.Daily)
                            for (DateTime t = _dtStart; t < _dtEnd; t = t.AddMinutes(_iActvInterval))
                            {
                                CActvBoardCell ActvBoardCell = new CActvBoardCell();
                                ActvBoardLine.lstActvBoardCells.Add(ActvBoardCell);
                                ActvBoardCell.iHour = (short)t.Hour;
                                ActvBoardCell.iMinutes = (short)t.Minute;
                            }
                        else
                            //Day and weeks columns
                            for (DateTime t = _dtStart; t <= _dtEnd; t = t.AddDays(1))
                            {
                                CActvBoardCell ActvBoardCell = new CActvBoardCell();
                                ActvBoardLine.lstActvBoardCells.Add(ActvBoardCell);
                                ActvBoardCell.iHour = (short)t.Hour;
                                ActvBoardCell.iMinutes = (short)t.Minute;
                            }

                    }
                }
            }
            catch (Exception e)
            {
                // A failure leaves a partly built dictionary and a false result.
                bRes = false;
            }
            return bRes;
        }

        /// <summary>
        /// Places the scheduled lines of the window into the grid built by FillDataStruct_Empty, so
        /// the dictionary must hold the empty rows first. Daily rows fill slot cells on free lines
        /// and merge neighbours; other periods add counts and quotation ids per date on the first
        /// line.
        /// </summary>
        private bool FillDataStruct_SchedActv(short iDeptId, ePeriod_t ePeriod, bool Force)
        {
            string sSql;
            bool bRes = true;
            int iDebugStep = 0;
            try
            {
                {
                    DataView dvActv;
                    // First day of the current month; dates from it on are read from the in-memory
                    // list when online, earlier dates always go to the database.
                    DateTime dtPresentMonth = Convert.ToDateTime(DateTime.Now.Year.ToString() + "-" + DateTime.Now.Month.ToString() + "-01");
                    if (_dtDate >= dtPresentMonth && _Token.eAppMode == AppMode.OnLine)
                    {
                        if (_InMemoryList == null)
                        {
                            _InMemoryList = new CActivitiesBoard_InMemoryList(_Token, _mdb);
                        }
                        // With a trusted cache the list is filled for the window only (for Daily
                        // just _dtDate); otherwise it is filled as a whole, Force being passed on.
                        if (_Token.Cache.Activities.bTrustCache)
                        {
                            if (ePeriod == ePeriod_t.Daily)
                                bRes = _InMemoryList.FillByCash(_dtDate, _dtDate);
                            else
                                bRes = _InMemoryList.FillByCash(_dtStart, _dtEnd);
                        }
                        else
                        {
                            _InMemoryList.Fill(Force);
                        }
                        // Daily rows cover [_dtDate, next midnight); other periods use the window
                        // as is.
                        if (ePeriod == ePeriod_t.Daily)
                            dvActv = _InMemoryList.dv(_Token.bHeadOffice, _Token.iItemId, _dtDate, _dtDate.AddDays(1), iDeptId, 0);
                        else
                            dvActv = _InMemoryList.dv(_Token.bHeadOffice, _Token.iItemId, _dtStart, _dtEnd, iDeptId, 0);
                        
                    }
                    else
                    {
                        sSql = _mdb.SQLQuery("ActivityMgr");
                        sSql = sSql.Split(Convert.ToChar("~"))[12];
                        sSql = sSql.Replace("@bHeadOffice", _Token.bHeadOffice ? "1" : "0");
                        sSql = sSql.Replace("@iItemId", _Token.iItemId.ToString());
                        if (ePeriod == ePeriod_t.Daily)
                        {
                            // Removing both markers activates the section of query 12 wrapped in
                            // them, which only the daily board uses.
                            sSql = sSql.Replace("/*ForBoardOnly", "");
                            sSql = sSql.Replace("ForBoardOnly*/", "");
                            sSql = sSql.Replace("@dtStart", _dtDate.ToString("yyyy-MM-dd"));
                            sSql = sSql.Replace("@dtEnd", _dtDate.AddDays(1).ToString("yyyy-MM-dd"));
                            
                        }
                        else
                        {
                            sSql = sSql.Replace("@dtStart", _dtStart.ToString("yyyy-MM-dd"));
                            // _dtEnd is midnight of the last day, so one day is added to include
                            // that day's rows.
                            sSql = sSql.Replace("@dtEnd", _dtEnd.AddDays(1).ToString("yyyy-MM-dd"));
                            // Widens the line type filter to include type 1 lines; it works only
                            // while query 12 holds that exact text.
                            sSql = sSql.Replace("O.iLineType = 0", "(O.iLineType = 0 or O.iLineType = 1)");
                        }
                        sSql = sSql.Replace("@iDeptId", iDeptId.ToString());
                        dvActv = _mdb.ds(sSql).Tables[0].DefaultView;
                    }
                    DateTime dt_Start, dt_End, dtOrderStart, dtOrderEnd;
                    short iItemId = 0, iExtraId = 0, Qty = 0, iAddsQty = 0, iRoomId = 0, iRoomStatus = 0;
                    int iSubItemId = 0, iODay = 0;
                    long iTreatId;
                    string sClientName = "",
                        sExtraDesc = "", sTreatDesc = "", sWorkerName ="", sWorkerColor = "", sRemark = "", sAddsRemark = "";
                    bool bCoupon = false, bCouponRecieved = false, bPaid = false, bIsStorge = false, bVIP = false;
                    short iActivityType, iWorkerId;
                    // Rows with a larger iHourDiff are placed first, so they claim the top lines
                    // before others are read.
                    dvActv.Sort = "iHourDiff desc";
                    iDebugStep = 1;
                    bool bCrappyOrder = false;
                    int iLastRowIndex = 0;
                    try
                    {
                        for (int i = 0; i < dvActv.Count; i++)
                        {
                            iLastRowIndex = i;
                            iDebugStep = i;
                            DataRowView drv = dvActv[i];

                            iItemId = Convert.ToInt16(drv["iItemId"]);
                            int iOrderId = Convert.ToInt32(drv["iOrderId"]);
                            // Rows without an order id get it from the Adds table by item and adds
                            // line.
                            if( iOrderId == 0)
                            {
                                int iAddsLineId1 = Convert.ToInt32(drv["iAddsLineId"]);
                                iOrderId = _mdb.ExecuteIntScalar(string.Format("select iOrderId from Adds where iItemId = {0} and iLineId = {1}",iItemId,iAddsLineId1));
                            }
                            bxOrders OrderHeader = null;
                            bCrappyOrder = false;
                            try
                            {
                                OrderHeader = _Token.Cache.Orders.Get(iItemId, iOrderId, 0);
                                if (OrderHeader == null)
                                    bCrappyOrder = true;
                            }
                            catch
                            {
                                bCrappyOrder = true;
                            }
                            if (bCrappyOrder)
                            {
                                CLogger.LogErr("ActivitiesBoard.unexpected error. FillDataStruct_SchedActv  " + iItemId.ToString() + " " + iOrderId.ToString());
                            }
                            // Rows whose order is missing from the cache are logged and skipped;
                            // rows of orders not in Active status are skipped silently.
                            if (bCrappyOrder || OrderHeader.iStatus != (short)eDbRowStatus_t.Active)
                                continue;

                            iDebugStep = 3;
                            int iAddsLineId = Convert.ToInt32(drv["iAddsLineId"]);
                            int iReservationLineId = Convert.ToInt32(drv["iReservationLineId"]);
                            short iIndex = Convert.ToInt16(drv["iIndex"]);
                            short iActivityItemId = Convert.ToInt16(drv["iActivityItemId"]);
                            short iActivityId = Convert.ToInt16(drv["iActivityId"]);
                            iTreatId = Convert.ToInt64(drv["iTreatId"]);
                            iWorkerId = Convert.ToInt16(drv["iWorkerId"]);
                            iExtraId = Convert.ToInt16(drv["iExtraId"]);
                            Qty = Convert.ToInt16(drv["iQty"]);
                            iAddsQty = Convert.ToInt16(drv["iAddsQty"]);

                            // Quotation lines are marked here; on weekly and monthly boards they
                            // are listed by order id instead of counted.
                            bIsStorge = Convert.ToInt16(drv["iLineType"]) == (short)EldeTro.eOrderLineType_t.Quotation;
                            if (ePeriod == ePeriod_t.Daily)
                            {
                                dt_Start = Convert.ToDateTime(drv["dtStart"]);
                                dt_End = Convert.ToDateTime(drv["dtEnd"]);
                                // For 10 or 15 minute slots, a start off the slot grid moves 5
                                // minutes later and an end 5 minutes earlier; 10:10–10:20 at 15
                                // minutes becomes 10:15–10:15, and the equal ends are then widened
                                // to 10:15–10:30.
                                if (_iActvInterval == 10 || _iActvInterval == 15)
                                {
                                    int iMod;
                                    Math.DivRem(dt_Start.Minute, _iActvInterval, out iMod);
                                    if( iMod > 0 )
                                        dt_Start = dt_Start.AddMinutes(5);
                                    Math.DivRem(dt_End.Minute, _iActvInterval, out iMod);
                                    if (iMod > 0)
                                        dt_End = dt_End.AddMinutes(-5);
                                    if(dt_Start == dt_End)
                                        dt_End = dt_End.AddMinutes(_iActvInterval);
                                }
                            }
                            else
                            {
                                // Other periods place by calendar date, so times are dropped from
                                // both ends.
                                dt_Start = Convert.ToDateTime(drv["dtStart"]);
                                dt_Start = Convert.ToDateTime(dt_Start.ToShortDateString());
                                dt_End = Convert.ToDateTime(drv["dtEnd"]);
                                dt_End = Convert.ToDateTime(dt_End.ToShortDateString());
                            }

                            // Lines without a reservation line take the order's stay: from its
                            // start to start plus iNights less one day, e.g. 3 nights cover the
                            // start day and the two days after.
                            if (iReservationLineId == 0)
                            {
                                dtOrderStart = OrderHeader.dtStart;
                                dtOrderEnd = OrderHeader.dtStart.AddDays(OrderHeader.iNights-1);
                            }
                            else
                            {
                                dtOrderStart = Convert.ToDateTime(drv["dtOrderStart"]);
                                dtOrderEnd = Convert.ToDateTime(drv["dtOrderEnd"]);
                            }

                            // The row's client is used only for reservation lines; otherwise, or
                            // when it is 0, the order's client; with no client the translated
                            // walk-in label is shown and VIP is false.
                            int iClientId = 0;
                            int iOrderFlag = OrderHeader.iFlag;
                            if (iReservationLineId > 0)
                                iClientId = Convert.ToInt32(drv["iClientId"]);
                            if (iClientId == 0)
                                iClientId = OrderHeader.iClientId;

                            if (iClientId > 0)
                            {
                                // The client is looked up under the parent item of the row's item.
                                bxClientLight Client = _Token.Cache.Clients.Get(_Token.GetItem(iItemId).iParentItemId, iClientId);
                                sClientName = Client.sFullName;
                                bVIP = Client.bVIP;
                            }
                            else
                            {
                                sClientName = _Token.Dictionary.Translate("WalkInCustomer");
                                bVIP = false;
                            }

                            iActivityType = Convert.ToInt16(drv["iActivityType"]);
                            iRoomStatus = Convert.ToInt16(drv["iRoomStatus"]);

                            sRemark = drv["sRemark"].ToString();
                            try
                            {
                                sAddsRemark = drv["sAddsRemark"].ToString();
                            }
                            catch { }

                            // Extra, room, coupon, payment, treatment and worker details are read
                            // only for the daily board.
                            if (ePeriod == ePeriod_t.Daily)
                            {
                                sExtraDesc = drv["sExtraDesc"].ToString();
                                iSubItemId = Convert.ToInt32(drv["iSubItemId"]);
                                iRoomId = Convert.ToInt16(drv["iRoomId"]);
                                bCoupon = Convert.ToBoolean(drv["bCoupon"]);
                                bCouponRecieved = Convert.ToBoolean(drv["bCouponRecieved"]);
                                bPaid = Convert.ToBoolean(drv["bPaid"]);
                                sTreatDesc = "";
                                sWorkerName = "";
                                sWorkerColor = "";
                                // A "#" before the name marks coupon bookings on the board.
                                if (bCoupon)
                                    sClientName = "#" + sClientName;

                                try
                                {
                                    // A failed treatment lookup leaves an empty description rather
                                    // than stopping the fill.
                                    if (iTreatId > 0)
                                        sTreatDesc = ((BCCache_KeyValueTbl<long, bxActvTreatTypes>)_Token.Cache.ActvTreatTypes).Get(iItemId, iTreatId).sDesc;
                                }
                                catch
                                {
                                    sTreatDesc = "";
                                }
                                try
                                {
                                    if (iWorkerId > 0)
                                        sWorkerName = ((BCCache_KeyValueTbl<short, bxServiceWorkers>)_Token.Cache.ServiceWorkers).Get(iItemId, iWorkerId).sName;
                                }
                                catch
                                {
                                    sWorkerName = "";
                                }
                                try
                                {
                                    if (iWorkerId > 0)
                                        sWorkerColor = ((BCCache_KeyValueTbl<short, bxServiceWorkers>)_Token.Cache.ServiceWorkers).Get(iItemId, iWorkerId).sColor;
                                    // Worker without a colour shows "pink", no worker "red"; a
                                    // failed lookup leaves the colour empty.
                                    if (string.IsNullOrEmpty(sWorkerColor))
                                        sWorkerColor = iWorkerId > 0 ? "pink" : "red";
                                }
                                catch
                                {
                                    sWorkerColor = "";
                                }
                            }
                            if (ePeriod == ePeriod_t.Daily)
                            {
                                int iLine = 0;
                                CActvBoardLineHeader SETheader;
                                try
                                {
                                    // Finds the row for this line by the same key rule
                                    // FillDataStruct_Empty used; a missing key ends in message 361
                                    // with the order id.
                                    if(iActivityId>0)
                                        SETheader = _lstBoardActivities[new ActvKey(iActivityItemId, (int)iActivityId)];
                                    else
                                        SETheader = _lstBoardActivities[new ActvKey(iRoomId, iSubItemId)];
                                }
                                catch
                                {
                                    SETheader = null;
                                }
                                if (SETheader != null)
                                {
                                    for (int j = 0; j < Qty; j++)
                                    {
                                        // Only treatment-type lines repeat once per unit of Qty;
                                        // every other type is placed once whatever its quantity.
                                        if (iActivityType != (short)eActivityType_t.TreatType && j > 0)
                                            break;
                                        bool bCellsFound = false;
                                        // Placing starts at the line's own start, or at the
                                        // working-day start when the line starts at or before
                                        // midnight of _dtDate.
                                        DateTime currentHour = _dtDate < dt_Start ? dt_Start : _dtDate.AddHours(_iWorkingHoursStart);
                                        while ( !bCellsFound &&  
                                            currentHour < (dt_End < _dtDate.AddHours(_iWorkingHoursEnd) ? dt_End :  _dtDate.AddHours(_iWorkingHoursEnd)) )
                                        {
                                            TimeSpan diffResult = currentHour - _dtDate.AddHours(_iWorkingHoursStart);//Time Diff is CEll Management daily sched Slot 
                                            // Slot index is the minutes since the working-day
                                            // start divided by the slot length, e.g. 11:30 with
                                            // start 10 and 15 minutes gives 90/15 = 6.
                                            int iSlot = (diffResult.Hours * 60 + diffResult.Minutes) / _iActvInterval;
                                            // iLine carries on from earlier slots of the same line
                                            // and Qty units, so a second unit of a treatment
                                            // starts looking on the line the first unit ended on.
                                            bCellsFound = iLine >= SETheader.lstLines.Count;
                                            if(!bCellsFound)
                                            {
                                                CActvBoardLine ActvBoardLine = SETheader.lstLines[iLine];
                                                CActvBoardCell ActvBoardCell = (CActvBoardCell)ActvBoardLine.lstActvBoardCells[iSlot];
                                                // Moves down to the first line whose cell at this
                                                // slot is still free; running past the last line
                                                // sets bCellsFound, which leads to the double
                                                // booking message.
                                                while (ActvBoardCell.iActivityId != 0 && !bCellsFound)
                                                {
                                                    iLine++;
                                                    try
                                                    {
                                                        ActvBoardLine = SETheader.lstLines[iLine];
                                                        ActvBoardCell = (CActvBoardCell)ActvBoardLine.lstActvBoardCells[iSlot];

                                                    }
                                                    catch { bCellsFound = true; }
                                                }

                                                if(!bCellsFound)
                                                {
                                                    // Marks the line as used and copies every detail of
                                                    // the booking into the free cell.
                                                    ActvBoardLine.bEmpty = false;
                                                    ActvBoardCell.iItemId = iItemId;
                                                    ActvBoardCell.iOrderId = iOrderId;
                                                    ActvBoardCell.iAddsLineId = iAddsLineId;
                                                    ActvBoardCell.iReservationLineId = iReservationLineId;
                                                    ActvBoardCell.iIndex = iIndex;
                                                    ActvBoardCell.iActivityItemId = iActivityItemId;
                                                    ActvBoardCell.iActivityId = iActivityId;
                                                    ActvBoardCell.iExtraId = iExtraId;
                                                    ActvBoardCell.iQty = Qty;
                                                    ActvBoardCell.iAddsQty = iAddsQty;
                                                    ActvBoardCell.dtStart = dt_Start;
                                                    ActvBoardCell.dtEnd = dt_End;
                                                    ActvBoardCell.dtOrderStart = dtOrderStart;
                                                    ActvBoardCell.dtOrderEnd = dtOrderEnd;
                                                    ActvBoardCell.sClientName = sClientName;
                                                    ActvBoardCell.iOrderFlag = iOrderFlag;
                                                    ActvBoardCell.bVIP = bVIP;
                                                    ActvBoardCell.sExtraDesc = sExtraDesc;
                                                    ActvBoardCell.sTreatDesc = sTreatDesc;
                                                    ActvBoardCell.sWorkerName = sWorkerName;
                                                    ActvBoardCell.sWorkerColor = sWorkerColor;
                                                    ActvBoardCell.iActivityType = iActivityType;
                                                    ActvBoardCell.iTreatId = iTreatId;
                                                    ActvBoardCell.iWorkerId = iWorkerId;
                                                    ActvBoardCell.bCoupon = bCoupon;
                                                    ActvBoardCell.bCouponRecieved = bCouponRecieved;
                                                    ActvBoardCell.bPaid = bPaid;
                                                    ActvBoardCell.iRoomStatus = iRoomStatus;
                                                    ActvBoardCell.sRemark = sRemark;
                                                    ActvBoardCell.sAddsRemark = sAddsRemark;

                                                    CActvBoardCell Cell = null;
                                                    // Walks back to the nearest earlier cell that was
                                                    // not folded into a neighbour, which is where a
                                                    // colspan run starts.
                                                    for (int k = iSlot; k > 0 && Cell==null; k--)
                                                        if (!((CActvBoardCell)ActvBoardLine.lstActvBoardCells[k - 1]).bSkipThisCellOnXmlCreate)
                                                            Cell = (CActvBoardCell)ActvBoardLine.lstActvBoardCells[k - 1];

                                                    // Slots 6, 7 and 8 of one booking: 7 finds 6, 8
                                                    // skips 7 and finds 6 again, so cell 6 gains two
                                                    // colspans and 7 and 8 are skipped in the XML.
                                                    if (Cell != null && IsSameActivityCell(ActvBoardCell, Cell))
                                                    {
                                                        Cell.iColspan++;
                                                        ActvBoardCell.bSkipThisCellOnXmlCreate = true;
                                                    }

                                                }
                                                else
                                                {
                                                    // All lines are taken at this slot, so the booking
                                                    // cannot be shown and the order number is reported.
                                                    CMsg.Show(_Token,"Double Booking!!!, Reservation No.:" + iOrderId.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                                }
                                            }
                                            else
                                            {
                                                CMsg.Show(_Token, "Double Booking!!!, Reservation No.:" + iOrderId.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                            }

                                            // Moves to the next slot; the loop also ends at the
                                            // first slot with no free line.
                                            currentHour = currentHour.AddMinutes(_iActvInterval);
                                        }

                                    }
                                }
                                else
                                {
                                    string sMsg = _mdb.Msg(361, _Token.eLang);
                                    sMsg = sMsg.Replace("@iOrderId", iOrderId.ToString());
                                    CMsg.Show(_Token, sMsg, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                }
        
                            }
                            else	//Period == Period_t.Week or Month
                            {
                                // Weekly and monthly bookings are all gathered on the first line
                                // of the row; iLine stays 0.
                                int iLine = 0;
                                CActvBoardLineHeader SETheader;
                                try
                                {
                                    if (iActivityId > 0)
                                        SETheader = _lstBoardActivities[new ActvKey(iActivityItemId, (int)iActivityId)];
                                    else
                                        SETheader = _lstBoardActivities[new ActvKey(iRoomId, iSubItemId)];
                                }
                                catch
                                {
                                    SETheader = null;
                                }

                                if (SETheader != null)
                                {
                                    for (int j = 0; j < Qty; j++)
                                    {
                                        // Covers the overlap of the booking and the window, both
                                        // ends included, one date at a time.
                                        for (DateTime currentHour = _dtStart < dt_Start ? dt_Start : _dtStart;
                                                currentHour <= (dt_End <= _dtEnd ? dt_End : _dtEnd);
                                                currentHour = currentHour.AddDays(1))
                                        {
                                            TimeSpan diffResult = currentHour - _dtStart;
                                            // Whole days since the window start give the cell
                                            // index, e.g. the third date of the week is index 2.
                                            int iReservationDay = diffResult.Days;
                                            CActvBoardCell Cell = (CActvBoardCell)SETheader.lstLines[iLine].lstActvBoardCells[iReservationDay];

                                            if (0 == 0)
                                            {
                                                //Only Schedualled Activities,showen on board,This is by option, are reserved for activities
                                                //	other Order Lines appended to cell CActvBoardCell.sQuotationOrderIds
                                                if (!bIsStorge)
                                                {
                                                    Cell.iItemId = iItemId;
                                                    Cell.iActivityItemId = iActivityItemId;
                                                    Cell.iActivityId = iActivityId;
                                                    // Each non-quotation line adds one to the cell per
                                                    // unit of Qty, so a line with Qty 2 adds 2.
                                                    Cell.iQty = (short)(Cell.iQty + 1);
                                                    if (Cell.iQty == 1)//First Line in this Cell, Status is accepted.
                                                    {
                                                        Cell.iRoomStatus = iRoomStatus;
                                                    }
                                                    else
                                                    {
                                                        // Later lines keep the lowest room status seen;
                                                        // statuses 3 then 1 leave 1.
                                                        Cell.iRoomStatus = iRoomStatus < Cell.iRoomStatus ? iRoomStatus : Cell.iRoomStatus;
                                                    }
                                                }
                                                else
                                                {
                                                    Cell.bHasQuptation = true;
                                                    // Quotation order ids are joined with ";", e.g.
                                                    // "12;15", and the cell is flagged as holding
                                                    // quotations.
                                                    if(Cell.sQuotationOrderIds.Length > 0)
                                                        Cell.sQuotationOrderIds += ";";
                                                    Cell.sQuotationOrderIds += iOrderId.ToString();
                                                }

                                            }
                                            else
                                            {
                                                CMsg.Show(_Token, "Double Booking!!!" + iOrderId.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // The same message 361 as on the daily board reports rows with
                                    // no matching board row.
                                    string sMsg = _mdb.Msg(361, _Token.eLang);
                                    sMsg = sMsg.Replace("@iOrderId", iOrderId.ToString());
                                    CMsg.Show(_Token, sMsg, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                }
                            }
                        }
                    }
                    catch(Exception e)
                    {
                        // A failure on a row stops the loop; rows placed before it stay in the
                        // grid and the result is false.
                        bRes = false;
                        CLogger.LogErr("CActvBoard.FillDataStruct_SchedActv.2", e);
                    }
                }
            }
            catch (Exception e)
            {
                bRes = false;
                CLogger.LogErr("CActvBoard.FillDataStruct_SchedActv",e);
            }
            return bRes;
        }

        /// <summary>
        /// Builds the header XML for the period given: selected date parts, departments, and per
        /// period the slot hours, the day columns or the week start setting; Daily headers also get
        /// the holiday name and the day remark split into lines.
        /// </summary>
        public string sXmlHeader(ePeriod_t ePeriod)
        {
            try
            {
                XmlDocument docXml = new XmlDocument();
                XmlDeclaration docDeclaration = docXml.CreateXmlDeclaration("1.0", "utf-8", null);
                XmlElement xmlChild = null;
                XmlElement xmlAct = null;
                XmlElement xmlTmp = null;
                XmlText xml_Node;
                string sTxt;
                int iFirstDayOfWeek = 1;
                try
                {
                    // Same setting as in xmlBoard_MonthSummary: 1 means weeks start on Sunday;
                    // failure falls back to 1.
                    iFirstDayOfWeek = Convert.ToInt32(_mdb.GetParam(_Token.iParentItemId, "FirstDayOfWeek"));
                }catch
                {
                    iFirstDayOfWeek = 1;
                }

                XmlElement xmlRoot = docXml.CreateElement("root");
                docXml.InsertBefore(docDeclaration, docXml.DocumentElement);
                docXml.AppendChild(xmlRoot);

                xmlChild = docXml.CreateElement("ePeriod");
                xml_Node = docXml.CreateTextNode(Convert.ToInt32(ePeriod).ToString());
                xmlChild.AppendChild(xml_Node);
                xmlRoot.AppendChild(xmlChild);

                xmlChild = docXml.CreateElement("iLang");
                xml_Node = docXml.CreateTextNode(((int)_Token.eLang).ToString());
                xmlChild.AppendChild(xml_Node);
                xmlRoot.AppendChild(xmlChild);

                xmlChild = docXml.CreateElement("iMonth");
                xml_Node = docXml.CreateTextNode(_dtDate.Month.ToString());
                xmlChild.AppendChild(xml_Node);
                xmlRoot.AppendChild(xmlChild);

                xmlChild = docXml.CreateElement("iYear");
                xml_Node = docXml.CreateTextNode(_dtDate.Year.ToString());
                xmlChild.AppendChild(xml_Node);
                xmlRoot.AppendChild(xmlChild);

                xmlChild = docXml.CreateElement("iDay");
                xml_Node = docXml.CreateTextNode(_dtDate.Day.ToString());
                xmlChild.AppendChild(xml_Node);
                xmlRoot.AppendChild(xmlChild);

                xmlChild = docXml.CreateElement("wd");
                // Weekday as a number from DayOfWeek, 0 for Sunday up to 6 for Saturday.
                xml_Node = docXml.CreateTextNode(((int)_dtDate.DayOfWeek).ToString());
                xmlChild.AppendChild(xml_Node);
                xmlRoot.AppendChild(xmlChild);

                // Loaded once per instance with top-level departments by description; later calls
                // reuse it.
                if (_dsDepartments == null)
                    _dsDepartments = _mdb.ds("select iDeptId, sDesc from ExtrasDepartments where iParentDeptId = -1 ORDER BY sDesc");

                if (ePeriod == ePeriod_t.Daily)
                {
                    xmlChild = docXml.CreateElement("dtDate");
                    xml_Node = docXml.CreateTextNode(_dtDate.ToShortDateString());
                    xmlChild.AppendChild(xml_Node);
                    xmlRoot.AppendChild(xmlChild);

                    xmlChild = docXml.CreateElement("WeekDay");
                    xml_Node = docXml.CreateTextNode(((int)_dtDate.DayOfWeek).ToString());
                    xmlChild.AppendChild(xml_Node);
                    xmlRoot.AppendChild(xmlChild);

                    xmlChild = docXml.CreateElement("iActvInterval");
                    xml_Node = docXml.CreateTextNode(_iActvInterval.ToString());
                    xmlChild.AppendChild(xml_Node);
                    xmlRoot.AppendChild(xmlChild);
                }
                else if (ePeriod == ePeriod_t.Weekly)
                {
                    xmlChild = docXml.CreateElement("dtStart");
                    xml_Node = docXml.CreateTextNode(_dtStart.ToShortDateString());
                    xmlChild.AppendChild(xml_Node);
                    xmlRoot.AppendChild(xmlChild);

                    xmlChild = docXml.CreateElement("dtEnd");
                    // The Week header end is the board's own end.
                    xml_Node = docXml.CreateTextNode(_dtEnd.ToShortDateString());
                    xmlChild.AppendChild(xml_Node);
                    xmlRoot.AppendChild(xmlChild);
                }

                string sRemark;
                string[] sRemarkArray;

                if (ePeriod == ePeriod_t.Daily)
                {
                    // A holiday name for the day adds bHoliday and sHoliday; an empty or null name
                    // adds neither.
                    sTxt = _mdb.HolidayName(_Token.bHeadOffice, _Token.iParentItemId, _dtDate);
                    if (sTxt != null && sTxt.Length > 0)
                    {
                        xmlChild = docXml.CreateElement("bHoliday");
                        xml_Node = docXml.CreateTextNode("1");
                        xmlChild.AppendChild(xml_Node);
                        xmlRoot.AppendChild(xmlChild);

                        xmlChild = docXml.CreateElement("sHoliday");
                        xml_Node = docXml.CreateTextNode(sTxt);
                        xmlChild.AppendChild(xml_Node);
                        xmlRoot.AppendChild(xmlChild);
                    }

                    for (int i = 0; i < _dsDepartments.Tables[0].Rows.Count; i++)
                    {
                        xmlTmp = docXml.CreateElement("Department");
                        xmlRoot.AppendChild(xmlTmp);

                        xmlChild = docXml.CreateElement("iDeptId");
                        xml_Node = docXml.CreateTextNode(_dsDepartments.Tables[0].Rows[i]["iDeptId"].ToString());
                        xmlChild.AppendChild(xml_Node);
                        xmlTmp.AppendChild(xmlChild);

                        xmlChild = docXml.CreateElement("sDesc");
                        xml_Node = docXml.CreateTextNode(_dsDepartments.Tables[0].Rows[i]["sDesc"].ToString());
                        xmlChild.AppendChild(xml_Node);
                        xmlTmp.AppendChild(xmlChild);
                    }

                    // One Hour per slot of the window, e.g. 40 for a 10-hour day of 15-minute
                    // slots, matching the cells built by FillDataStruct_Empty.
                    for (DateTime t = _dtStart; t < _dtEnd; t = t.AddMinutes(_iActvInterval))
                    {
                        xmlAct = docXml.CreateElement("Hour");
                        xmlRoot.AppendChild(xmlAct);

                        xmlChild = docXml.CreateElement("iHour");
                        xml_Node = docXml.CreateTextNode(t.Hour.ToString());
                        xmlChild.AppendChild(xml_Node);
                        xmlAct.AppendChild(xmlChild);

                        xmlChild = docXml.CreateElement("iMinutes");
                        xml_Node = docXml.CreateTextNode(t.Minute.ToString());
                        xmlChild.AppendChild(xml_Node);
                        xmlAct.AppendChild(xmlChild);
                    }

                    // One FullHour per whole hour of the window, e.g. 10 for a 10-hour day.
                    for (DateTime t = _dtStart; t < _dtEnd; t = t.AddHours(1))
                    {
                        xmlAct = docXml.CreateElement("FullHour");
                        xmlRoot.AppendChild(xmlAct);

                        xmlChild = docXml.CreateElement("iHour");
                        xml_Node = docXml.CreateTextNode(t.Hour.ToString());
                        xmlChild.AppendChild(xml_Node);
                        xmlAct.AppendChild(xmlChild);
                    }
                }
                else if(ePeriod == ePeriod_t.MonthSummary)
                {
                    xmlChild = docXml.CreateElement("iFirstDayOfWeek");
                    xml_Node = docXml.CreateTextNode(iFirstDayOfWeek.ToString());
                    xmlChild.AppendChild(xml_Node);
                    xmlRoot.AppendChild(xmlChild);

                    for (int i = 0; i < _dsDepartments.Tables[0].Rows.Count; i++)
                    {
                        xmlTmp = docXml.CreateElement("Department");
                        xmlRoot.AppendChild(xmlTmp);

                        xmlChild = docXml.CreateElement("iDeptId");
                        xml_Node = docXml.CreateTextNode(_dsDepartments.Tables[0].Rows[i]["iDeptId"].ToString());
                        xmlChild.AppendChild(xml_Node);
                        xmlTmp.AppendChild(xmlChild);

                        xmlChild = docXml.CreateElement("sDesc");
                        xml_Node = docXml.CreateTextNode(_dsDepartments.Tables[0].Rows[i]["sDesc"].ToString());
                        xmlChild.AppendChild(xml_Node);
                        xmlTmp.AppendChild(xmlChild);
                    }
                }
                else
                {
                    // Weekly, Monthly and any other period fall here: one Day per date of the
                    // window, ends included.
                    for (DateTime t = _dtStart; t <= _dtEnd; t = t.AddDays(1))
                    {
                        xmlAct = docXml.CreateElement("Day");
                        xmlRoot.AppendChild(xmlAct);

                        xmlChild = docXml.CreateElement("D");
                        if (ePeriod == ePeriod_t.Monthly)
                            xml_Node = docXml.CreateTextNode(t.Day.ToString().Length < 2 ? "0" + t.Day.ToString() : t.Day.ToString());
                        else
                            xml_Node = docXml.CreateTextNode(t.ToShortDateString());
                        xmlChild.AppendChild(xml_Node);
                        xmlAct.AppendChild(xmlChild);

                        xmlChild = docXml.CreateElement("WD");
                        // Localized weekday name in the token's language.
                        xml_Node = docXml.CreateTextNode(EldeTro.CMisc.sDayOfWeek(Convert.ToInt32(t.DayOfWeek), _Token.eLang));
                        xmlChild.AppendChild(xml_Node);
                        xmlAct.AppendChild(xmlChild);

                        // A second WD element with "1" marks Thursday and Friday when the setting
                        // is 1, and Friday and Saturday when it is 2; other settings mark no day.
                        if((iFirstDayOfWeek == 1 && (t.DayOfWeek == DayOfWeek.Thursday || t.DayOfWeek == DayOfWeek.Friday)) ||
                            (iFirstDayOfWeek == 2 && (t.DayOfWeek == DayOfWeek.Saturday || t.DayOfWeek == DayOfWeek.Friday)))
                        {
                            xmlChild = docXml.CreateElement("WD");
                            xml_Node = docXml.CreateTextNode("1");
                            xmlChild.AppendChild(xml_Node);
                            xmlAct.AppendChild(xmlChild);
                        }

                        sTxt = _mdb.HolidayName(_Token.bHeadOffice, _Token.iParentItemId, t);
                        if (sTxt != null && sTxt.Length > 0)
                        {
                            xmlChild = docXml.CreateElement("bHoliday");
                            xml_Node = docXml.CreateTextNode("1");
                            xmlChild.AppendChild(xml_Node);
                            xmlAct.AppendChild(xmlChild);

                            xmlChild = docXml.CreateElement("sHoliday");
                            xml_Node = docXml.CreateTextNode(sTxt);
                            xmlChild.AppendChild(xml_Node);
                            xmlAct.AppendChild(xmlChild);

                        }
                        if (t.ToShortDateString() ==  System.DateTime.Now.ToShortDateString())
                        {
                            xmlChild = docXml.CreateElement("bToday");
                            xml_Node = docXml.CreateTextNode("1");
                            xmlChild.AppendChild(xml_Node);
                            xmlAct.AppendChild(xmlChild);
                        }
                        // The t == _dtStart condition lists the departments only once, on the
                        // first date.
                        for (int i = 0; t == _dtStart && i < _dsDepartments.Tables[0].Rows.Count; i++)
                        {
                            xmlTmp = docXml.CreateElement("Department");
                            xmlRoot.AppendChild(xmlTmp);

                            xmlChild = docXml.CreateElement("iDeptId");
                            xml_Node = docXml.CreateTextNode(_dsDepartments.Tables[0].Rows[i]["iDeptId"].ToString());
                            xmlChild.AppendChild(xml_Node);
                            xmlTmp.AppendChild(xmlChild);

                            xmlChild = docXml.CreateElement("sDesc");
                            xml_Node = docXml.CreateTextNode(_dsDepartments.Tables[0].Rows[i]["sDesc"].ToString());
                            xmlChild.AppendChild(xml_Node);
                            xmlTmp.AppendChild(xmlChild);
                        }
                    }
                }

                sRemark = "";
                // This block follows the _ePeriod field set through the property, while the blocks
                // above follow the ePeriod argument.
                if (_ePeriod == EldeTro.ePeriod_t.Daily)
                {
                    string sqRemark = "select sRemark from tblRemarks where iItemId = @iItemId and iRefType = " + ((int)etblTextRefType_t.DayRemark).ToString() + " and iRefId = @idt";
                    // Head-office users read remarks under the parent item, others under their own
                    // item.
                    Int16 iAccount = _Token.bHeadOffice ? _Token.iParentItemId : _Token.iItemId;
                    sqRemark = sqRemark.Replace("@iItemId", iAccount.ToString());
                    sqRemark = sqRemark.Replace("@idt", EZMisc.CMisc.ToInt32(_dtDate).ToString());
                    // The count query runs first, so the remark text is read only when a row
                    // exists.
                    if (_mdb.ExecuteIntScalar(sqRemark.Replace("sRemark", "count(*)")) > 0)
                    {
                        sRemark = _mdb.ExecuteScaler(sqRemark);
                    }
                    if (sRemark == null)
                        sRemark = "";
                    // Length of the whole remark text, before it is split into lines.
                    xmlChild = docXml.CreateElement("iLen_sDayRemark");
                    xml_Node = docXml.CreateTextNode(sRemark.Length.ToString());
                    xmlChild.AppendChild(xml_Node);
                    xmlRoot.AppendChild(xmlChild);
                    string sRem = "";
                    // Newlines become "~" before the split, so an existing "~" in the remark also
                    // starts a new line; "a\nb" gives two Line elements and the title "a\nb".
                    sRemark = sRemark.Replace("\n", "~");
                    sRemarkArray = sRemark.Split(Convert.ToChar("~"));

                    for (int i = 0; i < sRemarkArray.Length; i++)
                    {
                        xmlTmp = docXml.CreateElement("DayRemark");
                        xmlRoot.AppendChild(xmlTmp);

                        xmlChild = docXml.CreateElement("Line");
                        xml_Node = docXml.CreateTextNode(sRemarkArray[i]);
                        xmlChild.AppendChild(xml_Node);
                        xmlTmp.AppendChild(xmlChild);
                        if (i > 0)
                            sRem += "\n";
                        sRem += sRemarkArray[i];
                    }
                    xmlChild = docXml.CreateElement("sDayRemark_Title");
                    xml_Node = docXml.CreateTextNode(sRem);
                    xmlChild.AppendChild(xml_Node);
                    xmlRoot.AppendChild(xmlChild);                    
                }
                return docXml.OuterXml;
            }
            catch (Exception e)
            {
                // Any failure is logged and an empty string is returned in place of the header.
                CLogger.LogErr("CActvBoard.XmlHeader", e);
            }
            return "";
        }

        /// <summary>
        /// Stored as the text of a bool in a global parameter; missing or unreadable values read as
        /// false.
        /// </summary>
        public bool bActvBoard_ShowNonSched
        {
            get
            {
                try
                {
                    string s = _mdb.GetParam("bActvBoard_ShowNonSched");
                    bool b = true;
                    // Exact match with true.ToString(), i.e. "True"; any other text, such as
                    // "true" or "1", gives false.
                    b = s == b.ToString();
                    return b;
                }
                catch { }

                return false;
                
            }
            set
            {
                // Writes "True" or "False", the same form the getter compares against.
                _mdb.SetParam("bActvBoard_ShowNonSched", value.ToString());
            }
        }
    }
}
