/*
 * Turns one day's bookings of active service workers into XML for a time-slot board, plus a
 * separate XML header describing the date, departments and hour columns. Setting dtDate,
 * iStartWorkingHours or iDayDuration recomputes the working window (_dtStart to _dtEnd), and that
 * window, stepped by _iActvInterval minutes, defines the column slots used by every builder. sXml
 * fetches the worker lines through the GalvaRix workers board and emits one Table per worker with
 * its slot cells, then day remarks and not-scheduled activities. The FillDataStruct_* methods
 * build the same _lstBoardWorkers grid locally: Empty creates blank lines and cells, SchedActv
 * places activity bookings and merges runs, and WorkersScheduler marks scheduled working slots as
 * usable.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Sql;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Linq;
using EZMisc;
using EZdb;
using EldeTro;
using EldeTro.Cache;
using RalteRia.Data.Response;
using GalvaRix.ActivitiesBoard;

namespace MidaLia
{
    /// <summary>
    /// Holds the query context, the current day window and the per-worker line grid shared between
    /// the XML builder and the fill methods.
    /// </summary>
    class CWorkersBoard
    {
        /// <summary>
        /// Session context used for item ids, language, caches, app mode and head-office flags.
        /// </summary>
        CInfoToken _Token;
        /// <summary>
        /// Database access used for parameters, stored query text, translations and raw queries.
        /// </summary>
        CMdb _mdb;
        BCDBInterface _DBInterface;
        DateTime _dtDate;
        DateTime _dtStart;
        DateTime _dtEnd;
        DataSet _dsDepartments;
        /// <summary>
        /// Board lines keyed by worker id; each line's lstCells holds one cell per time slot from
        /// _dtStart to _dtEnd.
        /// </summary>
        Dictionary<int, CWorkersBoard_LineHeader> _lstBoardWorkers;
        /// <summary>
        /// When true, FillDataStruct_Empty starts every cell as not in use, so only slots covered
        /// by an active scheduler entry become usable.
        /// </summary>
        bool _bUseWorkersScheduler;
        /// <summary>
        /// Hour of the day at which the board's first slot starts.
        /// </summary>
        int _iWorkingHoursStart = 10;
        /// <summary>
        /// Length of the board in hours; 10 with a start of 10 gives slots from 10:00 up to, but
        /// not including, 20:00.
        /// </summary>
        int _iDayDuration = 10;
        /// <summary>
        /// Slot width in minutes; it divides the time offset to find a cell index, so it must be
        /// positive.
        /// </summary>
        int _iActvInterval = 60;
        /// <summary>
        /// Lazily created by FillDataStruct_SchedActv in offline mode and later read by sXml for
        /// the not-scheduled list.
        /// </summary>
        public CActivitiesBoard_InMemoryList _InMemoryList;
        //---------------------------------------------------------
        public CWorkersBoard(CInfoToken a_Token, CMdb a_mdb)
        {
            // The token and database must be stored before the DB interface is built from them.
            _Token = a_Token;
            _mdb = a_mdb;
            _DBInterface = new CDBInterface(_mdb, null, _Token.Cache);

            // A foreign item always uses the scheduler; otherwise the parameter decides.
            if (_Token.Item.bForeignItem)
            {
                _bUseWorkersScheduler = true;
            }
            else
                if (_Token.bHeadOfficeStation)
                {
                    // A head-office station turns the scheduler on if any of its items has the
                    // parameter set.
                    try
                    {
                        // Stops at the first item whose bUseWorkersScheduler parameter equals
                        // "True"; items after it are not read.
                        for (int i = 0; ((!_bUseWorkersScheduler) && i < _Token.lstItems.Count); i++)
                            _bUseWorkersScheduler = _mdb.GetParam(((CItem)_Token.lstItems[i]).iItemId, "bUseWorkersScheduler") == true.ToString();
                    }
                    catch
                    {
                        // If the item list lookup or cast throws, falls back to the parameter of
                        // the station's own item.
                        _bUseWorkersScheduler = _mdb.GetParam(_Token.iItemId, "bUseWorkersScheduler") == true.ToString();
                    }
                }
                else
                    _bUseWorkersScheduler = _mdb.GetParam(_Token.iItemId, "bUseWorkersScheduler") == true.ToString();
        }

        /// <summary>
        /// Each of these setters recomputes the window, so the last one set wins; iActvInterval
        /// does not, since the window bounds don't depend on it.
        /// </summary>
        public DateTime dtDate { set { _dtDate = value; SetdtStart_dtEnd(); } }
        public int iStartWorkingHours { set { _iWorkingHoursStart = value; SetdtStart_dtEnd(); } }
        public int iDayDuration { set { _iDayDuration = value; SetdtStart_dtEnd(); } }
        public int iActvInterval { set { _iActvInterval = value; } }

        /// <summary>
        /// Derives the slot window from the date, start hour and duration.
        /// </summary>
        void SetdtStart_dtEnd()
        {
            // Round-trips through a yyyy-MM-dd string to drop the time of day, leaving midnight of
            // the same date; the fill methods rely on this when they add hours to _dtDate.
            _dtDate = Convert.ToDateTime(_dtDate.ToString("yyyy-MM-dd"));
            // Builds "date hour:00", for example hour 9 gives 09:00 on that date; minutes are
            // always zero.
            _dtStart = Convert.ToDateTime(_dtDate.ToString("yyyy-MM-dd") + " " + _iWorkingHoursStart.ToString() + ":00");
            // With start 9 and duration 10 the window ends at 19:00, exclusive.
            _dtEnd = _dtStart.AddHours(_iDayDuration);
        }
        /// <summary>
        /// Builds the full board XML for the current date; iDeptId only affects the not-scheduled
        /// section, and Force is not read here.
        /// </summary>
        public string sXml(Int16 iDeptId,
            bool bActivityBoard, 
            int iGridLineHeight, bool Force)
        {
            // True only when line data arrived without warnings; it gates both the day remarks and
            // the not-scheduled section.
            bool bFillDataStruct_HasData;

            XmlDocument xmlDoc;
            XmlDeclaration xmldecl;
            XmlElement root, clogsElement, idElement, hourElement;
            XmlText tblValue;
            string sQuery;
            string sResult;

            // The lines come from the GalvaRix workers board rather than from the local
            // FillDataStruct_* methods.
            GalvaRix.ActivitiesBoard.CWorkersBoard workers = new GalvaRix.ActivitiesBoard.CWorkersBoard(_DBInterface, _Token.eLang);
            _lstBoardWorkers = workers.Get(_Token.iItemId, _dtDate);
            // Any warning counts as no data, even when a list was returned.
            bFillDataStruct_HasData = (_lstBoardWorkers != null) && (workers.Warnings.Count == 0);
            // Only the first warning is shown to the user.
            if(workers.Warnings.Count > 0)
            {
                CalvoNix.CMsg.Show(_Token, workers.Warnings[0], MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }

            xmlDoc = new XmlDocument();
            //Create the root element
            xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);
            root = xmlDoc.CreateElement("root");

            // The declaration is placed before the document element, then root is attached.
            xmlDoc.InsertBefore(xmldecl, xmlDoc.DocumentElement);
            xmlDoc.AppendChild(root);
            //
            //bActivityBoard
            idElement = xmlDoc.CreateElement("bActivityBoard");
            // Booleans are written as "1" or "0" throughout this XML.
            tblValue = xmlDoc.CreateTextNode(bActivityBoard ? "1" : "0");
            idElement.AppendChild(tblValue);
            root.AppendChild(idElement);
            //iGridLineHeight
            idElement = xmlDoc.CreateElement("iGridLineHeight");
            tblValue = xmlDoc.CreateTextNode(iGridLineHeight.ToString());
            idElement.AppendChild(tblValue);
            root.AppendChild(idElement);
            //bGridLineHeight
            idElement = xmlDoc.CreateElement("bGridLineHeight");
            // Flags whether the line height is exactly 27.
            tblValue = xmlDoc.CreateTextNode(iGridLineHeight == 27 ? "1" : "0");
            idElement.AppendChild(tblValue);
            root.AppendChild(idElement);
            //
            //iWorkersBoard_ClrBy
            int iWorkersBoard_ClrBy = 0;
            // A missing or non-numeric parameter leaves the value at 0.
            try { iWorkersBoard_ClrBy = Convert.ToInt32(_mdb.GetParam("iWorkersBoard_ClrBy")); } catch { }
            idElement = xmlDoc.CreateElement("iWorkersBoard_ClrBy");
            tblValue = xmlDoc.CreateTextNode(iWorkersBoard_ClrBy.ToString());
            idElement.AppendChild(tblValue);
            root.AppendChild(idElement);
            //
            for (DateTime i = _dtStart; i < _dtEnd; i = i.AddMinutes((double)_iActvInterval))
            {
                // Emits one Hour column per slot; 10:00–20:00 at 60 minutes gives 10 columns, at
                // 30 minutes 20.
                hourElement = xmlDoc.CreateElement("Hour");

                root.AppendChild(hourElement);

                idElement = xmlDoc.CreateElement("iHour");
                tblValue = xmlDoc.CreateTextNode(i.Hour.ToString());
                idElement.AppendChild(tblValue);
                hourElement.AppendChild(idElement);

                idElement = xmlDoc.CreateElement("iMinutes");
                tblValue = xmlDoc.CreateTextNode(i.Minute.ToString());
                idElement.AppendChild(tblValue);
                hourElement.AppendChild(idElement);
            }
            // Counts worker lines that have at least one used or booked cell.
            int iInUseToday = 0;
            // With no lines, no Table elements are written and iInUseToday stays 0.
            if (_lstBoardWorkers != null)
            foreach (CWorkersBoard_LineHeader LineHeader in _lstBoardWorkers.Values)
            {
                // Each worker line becomes one Table element under root.
                clogsElement = xmlDoc.CreateElement("Table");
                root.AppendChild(clogsElement);

                //item Id
                idElement = xmlDoc.CreateElement("iItemId");
                tblValue = xmlDoc.CreateTextNode(LineHeader.iItemId.ToString());
                idElement.AppendChild(tblValue);
                clogsElement.AppendChild(idElement);
                //worker id
                idElement = xmlDoc.CreateElement("iWorkerId");
                tblValue = xmlDoc.CreateTextNode(LineHeader.iWorkerId.ToString());
                idElement.AppendChild(tblValue);
                clogsElement.AppendChild(idElement);                
                //worker Name
                idElement = xmlDoc.CreateElement("sName");
                tblValue = xmlDoc.CreateTextNode(LineHeader.sName);
                idElement.AppendChild(tblValue);
                clogsElement.AppendChild(idElement);
                //worker color
                idElement = xmlDoc.CreateElement("sColor");
                tblValue = xmlDoc.CreateTextNode(LineHeader.sColor);
                idElement.AppendChild(tblValue);
                clogsElement.AppendChild(idElement);
                //has worker color
                idElement = xmlDoc.CreateElement("bColor");
                // bColor is "1" for any non-empty worker color.
                tblValue = xmlDoc.CreateTextNode(LineHeader.sColor.Length == 0 ? "0" : "1");
                idElement.AppendChild(tblValue);
                clogsElement.AppendChild(idElement);
                //bIsEven
                idElement = xmlDoc.CreateElement("bIsEven");
                tblValue = xmlDoc.CreateTextNode(LineHeader.bIsEven ? "1" : "0");
                idElement.AppendChild(tblValue);
                clogsElement.AppendChild(idElement);
                //iGender
                idElement = xmlDoc.CreateElement("iGender");
                tblValue = xmlDoc.CreateTextNode(LineHeader.iGender.ToString());
                idElement.AppendChild(tblValue);
                clogsElement.AppendChild(idElement);
                //sBorder
                string sBorder = "";
                // Gender 1 gets a blue border, 2 pink, any other value red.
                switch (LineHeader.iGender)
                {
                    case 1: sBorder = "2px solid blue"; break;
                    case 2: sBorder = "2px solid pink"; break;
                    default: sBorder = "2px solid red"; break;
                }
                idElement = xmlDoc.CreateElement("sBorder");
                tblValue = xmlDoc.CreateTextNode(sBorder);
                idElement.AppendChild(tblValue);
                clogsElement.AppendChild(idElement);
                //


                bool bInUseToday = false;
                //
                for (int i = 0; i < LineHeader.lstCells.Count; i++)
                {
                    var cell = LineHeader.lstCells[i];
                    // Cells merged into an earlier cell's colspan produce no Hour element, so the
                    // visible cells' colspans add up to the slot count.
                    if (cell.bSkipThisCellOnXmlCreate)
                        continue;

                    hourElement = xmlDoc.CreateElement("Hour");
                    clogsElement.AppendChild(hourElement);
                    //cell in use?
                    if (!cell.bNotInUse)
                        bInUseToday = true;
                    idElement = xmlDoc.CreateElement("bNotInUse");
                    tblValue = xmlDoc.CreateTextNode(cell.bNotInUse ? "1" : "0");
                    idElement.AppendChild(tblValue);
                    hourElement.AppendChild(idElement);
                    //hour
                    idElement = xmlDoc.CreateElement("iHour");
                    tblValue = xmlDoc.CreateTextNode(cell.iHour.ToString());
                    idElement.AppendChild(tblValue);
                    hourElement.AppendChild(idElement);
                    //minutes
                    idElement = xmlDoc.CreateElement("iMinutes");
                    tblValue = xmlDoc.CreateTextNode(cell.iMinutes.ToString());
                    idElement.AppendChild(tblValue);
                    hourElement.AppendChild(idElement);
                    //colspan
                    idElement = xmlDoc.CreateElement("iColspan");
                    tblValue = xmlDoc.CreateTextNode(cell.iColspan.ToString());
                    idElement.AppendChild(tblValue);
                    hourElement.AppendChild(idElement);
                    //
                    //ItemId
                    idElement = xmlDoc.CreateElement("iItemId");
                    tblValue = xmlDoc.CreateTextNode(cell.iItemId.ToString());
                    idElement.AppendChild(tblValue);
                    hourElement.AppendChild(idElement);
                    //
                    if (cell.iItemId > 0)
                    {
                        bInUseToday = true;
                        //
                        //order Id
                        idElement = xmlDoc.CreateElement("iOrderId");
                        tblValue = xmlDoc.CreateTextNode(cell.iOrderId.ToString());
                        idElement.AppendChild(tblValue);
                        hourElement.AppendChild(idElement);
                        //
                        //line Id
                        idElement = xmlDoc.CreateElement("iAddsLineId");
                        tblValue = xmlDoc.CreateTextNode(cell.iAddsLineId.ToString());
                        idElement.AppendChild(tblValue);
                        hourElement.AppendChild(idElement);
                        //
                        //Index
                        idElement = xmlDoc.CreateElement("iIndex");
                        tblValue = xmlDoc.CreateTextNode(cell.iIndex.ToString());
                        idElement.AppendChild(tblValue);
                        hourElement.AppendChild(idElement);
                        //
                        //Activity ITem Id
                        idElement = xmlDoc.CreateElement("iActivityItemId");
                        tblValue = xmlDoc.CreateTextNode(cell.iActivityItemId.ToString());
                        idElement.AppendChild(tblValue);
                        hourElement.AppendChild(idElement);
                        //
                        //activity Id
                        idElement = xmlDoc.CreateElement("iActivityId");
                        tblValue = xmlDoc.CreateTextNode(cell.iActivityId.ToString());
                        idElement.AppendChild(tblValue);
                        hourElement.AppendChild(idElement);
                        //
                        //Extra Id
                        idElement = xmlDoc.CreateElement("iExtraId");
                        tblValue = xmlDoc.CreateTextNode(cell.iExtraId.ToString());
                        idElement.AppendChild(tblValue);
                        hourElement.AppendChild(idElement);
                        //
                        //Qty
                        idElement = xmlDoc.CreateElement("iAddsQty");
                        tblValue = xmlDoc.CreateTextNode(cell.iAddsQty.ToString());
                        idElement.AppendChild(tblValue);
                        hourElement.AppendChild(idElement);
                        //
                        //start time
                        idElement = xmlDoc.CreateElement("dtStart");
                        // Date and time are concatenated with no separator, in the current
                        // culture's short formats.
                        tblValue = xmlDoc.CreateTextNode(Convert.ToDateTime(cell.sdtStart).ToShortDateString() + Convert.ToDateTime(cell.sdtStart).ToShortTimeString());
                        idElement.AppendChild(tblValue);
                        hourElement.AppendChild(idElement);
                        //end time
                        idElement = xmlDoc.CreateElement("dtEnd");
                        tblValue = xmlDoc.CreateTextNode(Convert.ToDateTime(cell.sdtEnd).ToShortDateString() + Convert.ToDateTime(cell.sdtEnd).ToShortTimeString());
                        idElement.AppendChild(tblValue);
                        hourElement.AppendChild(idElement);
                        //treatment class desc
                        idElement = xmlDoc.CreateElement("sTreatDesc");
                        tblValue = xmlDoc.CreateTextNode(cell.sTreatDesc);
                        idElement.AppendChild(tblValue);
                        hourElement.AppendChild(idElement);
                        //activity class desc
                        idElement = xmlDoc.CreateElement("sActivityDesc");
                        tblValue = xmlDoc.CreateTextNode(cell.sActivityDesc);
                        idElement.AppendChild(tblValue);
                        hourElement.AppendChild(idElement);
                        //treattment Id
                        idElement = xmlDoc.CreateElement("iTreatId");
                        tblValue = xmlDoc.CreateTextNode(cell.iTreatId.ToString());
                        idElement.AppendChild(tblValue);
                        hourElement.AppendChild(idElement);
                        //treattment color
                        idElement = xmlDoc.CreateElement("sTreatColor");
                        // A missing treatment color becomes pink when a treatment is set and black
                        // when it isn't.
                        tblValue = xmlDoc.CreateTextNode(string.IsNullOrEmpty(cell.sTreatColor) ? (cell.iTreatId > 0 ? "pink" : "black") : cell.sTreatColor);
                        idElement.AppendChild(tblValue);
                        hourElement.AppendChild(idElement);
                        //sClientName
                        idElement = xmlDoc.CreateElement("sClientName");
                        tblValue = xmlDoc.CreateTextNode(cell.sClientName);
                        idElement.AppendChild(tblValue);
                        hourElement.AppendChild(idElement);
                        //iRoomStatus
                        idElement = xmlDoc.CreateElement("iRoomStatus");
                        tblValue = xmlDoc.CreateTextNode(cell.iRoomStatus.ToString());
                        idElement.AppendChild(tblValue);
                        hourElement.AppendChild(idElement);
                        //bCoupon
                        idElement = xmlDoc.CreateElement("bCoupon");
                        tblValue = xmlDoc.CreateTextNode(cell.bCoupon ? "1" : "0");
                        idElement.AppendChild(tblValue);
                        hourElement.AppendChild(idElement);
                        //bCouponRecieved
                        idElement = xmlDoc.CreateElement("bCouponRecieved");
                        tblValue = xmlDoc.CreateTextNode(cell.bCouponRecieved ? "1" : "0");
                        idElement.AppendChild(tblValue);
                        hourElement.AppendChild(idElement);
                        //bPaid
                        idElement = xmlDoc.CreateElement("bPaid");
                        tblValue = xmlDoc.CreateTextNode(cell.bPaid ? "1" : "0");
                        idElement.AppendChild(tblValue);
                        hourElement.AppendChild(idElement);
                        //bHasRemark
                        idElement = xmlDoc.CreateElement("bHasRemark");
                        // Either the activity remark or the line remark sets the flag.
                        tblValue = xmlDoc.CreateTextNode((cell.sRemark.Length > 0) || (cell.sAddsRemark.Length > 0) ? "1" : "0");
                        idElement.AppendChild(tblValue);
                        hourElement.AppendChild(idElement);
                        //iAgentId
                        idElement = xmlDoc.CreateElement("iAgentId");
                        tblValue = xmlDoc.CreateTextNode(cell.iAgentId.ToString());
                        idElement.AppendChild(tblValue);
                        hourElement.AppendChild(idElement);

                        //sTitle
                        string sTitle = cell.sClientName + "\n" + cell.sTreatDesc + "\n" + cell.sActivityDesc;
                        idElement = xmlDoc.CreateElement("sTitle");
                        tblValue = xmlDoc.CreateTextNode(sTitle);
                        idElement.AppendChild(tblValue);
                        hourElement.AppendChild(idElement);
                        //
                        //sColor
                        int iColor = 0;
                        // The color code is the order id modulo 50, zero-padded to two digits:
                        // order 1237 gives "37", order 105 gives "05".
                        Math.DivRem(cell.iOrderId, 50, out iColor);
                        string sColor = iColor.ToString();
                        if (sColor.Length == 1)
                            sColor = "0" + sColor;
                        idElement = xmlDoc.CreateElement("sColor");
                        tblValue = xmlDoc.CreateTextNode(sColor);
                        idElement.AppendChild(tblValue);
                        hourElement.AppendChild(idElement);
                        //
                        //bMarkMissing
                        bool bMarkMissing = false;
                        // A cell with a worker but a zero treatment or activity id is flagged as
                        // missing data.
                        if (cell.iWorkerId > 0)
                            if (cell.iTreatId == 0 || cell.iActivityId == 0)
                                bMarkMissing = true;

                        idElement = xmlDoc.CreateElement("bMarkMissing");
                        tblValue = xmlDoc.CreateTextNode(bMarkMissing ? "1" : "0");
                        idElement.AppendChild(tblValue);
                        hourElement.AppendChild(idElement);
                    }
                }
                // Counted after all cells so each line adds at most one.
                if (bInUseToday)
                    iInUseToday++;
                //iInUseToday
                idElement = xmlDoc.CreateElement("bInUseToday");
                tblValue = xmlDoc.CreateTextNode(bInUseToday ? "1" : "0");
                idElement.AppendChild(tblValue);
                clogsElement.AppendChild(idElement);
                //
            }

            idElement = xmlDoc.CreateElement("iInUseToday");
            tblValue = xmlDoc.CreateTextNode(iInUseToday.ToString());
            idElement.AppendChild(tblValue);
            root.AppendChild(idElement);
            //
            if (bFillDataStruct_HasData & bActivityBoard)
            {
                //Add remarks
                string s = "";
                // Newlines are mapped to this separator before splitting, so any "~" already in
                // the remark also starts a new line.
                string sSep = "~";
                string[] arrRemarks;

                try
                {
                    // The count tells whether any remark exists; max picks one remark text when
                    // several match.
                    sQuery = "select count(sRemark) as iCount, max(sRemark) from tblRemarks where iItemId = @iItemId and iRefType = " + ((int)etblTextRefType_t.DayRemark).ToString() + " and iRefId = @idt";
                    // Head office reads remarks stored under the parent item.
                    Int16 iItemId = _Token.bHeadOffice ? _Token.iParentItemId : _Token.iItemId;

                    sQuery = sQuery.Replace("@iItemId", iItemId.ToString());
                    // The date is passed through CMisc.ToInt32 to form the reference id.
                    sQuery = sQuery.Replace("@idt", EZMisc.CMisc.ToInt32(_dtDate).ToString());

                    DataSet ds = _mdb.ds(sQuery);

                    // Any query failure leaves s empty and the board is still produced.
                    if (Convert.ToInt32(ds.Tables[0].Rows[0][0]) > 0)
                        s = ds.Tables[0].Rows[0][1].ToString();
                }
                catch
                {
                }

                if (s == null)
                    s = "";

                s = s.Replace("\n", sSep);
                // An empty remark still yields one DayRemark with an empty Line.
                arrRemarks = s.Split(Convert.ToChar(sSep));

                for (int i = 0; i < arrRemarks.Length; i++)
                {
                    root.AppendChild(xmlDoc.CreateElement("DayRemark"));
                    // The just-appended DayRemark is last in document order, so the last match is
                    // the one to fill.
                    var lst = xmlDoc.GetElementsByTagName("DayRemark");

                    //Line
                    idElement = xmlDoc.CreateElement("Line");
                    tblValue = xmlDoc.CreateTextNode(arrRemarks[i]);
                    idElement.AppendChild(tblValue);
                    lst[lst.Count - 1].AppendChild(idElement);
                }
                //
            }
            //
            sResult = xmlDoc.OuterXml;

            if (bFillDataStruct_HasData & bActivityBoard)
            {
                DataSet ds1;

                if (_Token.eAppMode == AppMode.OffLine)
                {
                    // Offline mode reads not-scheduled activities from the in-memory list.
                    ds1 = _InMemoryList.dvNotScheduled(_Token.bHeadOffice, _Token.iItemId, _dtDate, iDeptId);
                }
                else
                {
                    sQuery = _mdb.SQLQuery("ActivityMgr");
                    // Uses the third "~"-separated segment of the stored ActivityMgr query text.
                    sQuery = sQuery.Split('~')[2];
                    // Placeholders are replaced as plain text; values are numbers or yyyy-MM-dd
                    // dates.
                    sQuery = sQuery.Replace("@bHeadOffice", (_Token.bHeadOffice ? '1' : '0').ToString());
                    sQuery = sQuery.Replace("@iItemId", _Token.iItemId.ToString());
                    // @dtNow gets one day before dt.Now(), formatted as yyyy-MM-dd.
                    sQuery = sQuery.Replace("@dtNow", dt.Now().AddDays(-1).ToString("yyyy-MM-dd"));
                    sQuery = sQuery.Replace("@dtStart", _dtDate.ToString("yyyy-MM-dd"));
                    // The end date is the next day, so the range covers the whole board date.
                    sQuery = sQuery.Replace("@dtEnd", (_dtDate.AddDays(1)).ToString("yyyy-MM-dd"));
                    sQuery = sQuery.Replace("@iDeptId", iDeptId.ToString());
                    // The walk-in customer placeholder is always 0.
                    sQuery = sQuery.Replace("@iWalkInCustomer", 0.ToString());

                    ds1 = _mdb.ds(sQuery);

                    //Add CLient name
                    for (var i = 0; i < ds1.Tables[0].Rows.Count; i++)
                    {
                        // Rows without a client name get name and phone from a client lookup under
                        // the parent item.
                        if (ds1.Tables[0].Rows[i]["sClientName"].ToString() == "")
                        {
                            int iClientId = Convert.ToInt32(ds1.Tables[0].Rows[i]["iClientId"]);
                            // A new client object is built per row; setting iClientId and then
                            // reading sFullName and sTel1 fills the row.
                            var clnt = new GalvaRix.CClientLight(_Token.iParentItemId, new CDBInterface(_mdb));
                            clnt.iClientId = iClientId;
                            ds1.Tables[0].Rows[i]["sClientName"] = clnt.sFullName;
                            ds1.Tables[0].Rows[i]["sTels"] = clnt.sTel1;
                        }
                    }
                }

                string s1 = null;
                s1 = ds1.GetXml();

                StringBuilder sb = new StringBuilder();
                sb.Append(sResult);
                // Removes the closing root tag, appends the DataSet XML, and closes root again, so
                // the not-scheduled data ends up inside root.
                sb.Replace("</root>", "");
                sb.Append(s1);
                sb.Append("</root>");

                return (sb.ToString());

            }

            return (sResult);
        }

        /// <summary>
        /// Rebuilds the worker grid with one line per active type-1 service worker and an empty
        /// cell for every slot.
        /// </summary>
        bool FillDataStruct_Empty()
        {
            // The dictionary is reused between calls, so any earlier lines are cleared first.
            if (_lstBoardWorkers == null)
                _lstBoardWorkers = new Dictionary<int, CWorkersBoard_LineHeader>();
            else
                _lstBoardWorkers.Clear();

            bool bResult = true;
            try
            {
                // Workers are read from the parent of the token's item.
                bxItemx item = _DBInterface.Item(_Token.iItemId);

                //get active & service workers
                List<bxServiceWorkers> lst = _DBInterface.ServiceWorkers(item.iParentItemId).Values.Where(t => t.bActive && t.iWorkerType == 1).OrderBy(t => t.iItemId).ThenBy(t => t.sName).ToList();
                for (int i = 0; i < lst.Count; i++)
                {
                    bxServiceWorkers wrk = lst[i];
                    bool bIsEven;
                    int iRem;
                    // Lines alternate by position: index 0 is even, 1 odd, 2 even.
                    Math.DivRem(i, 2, out iRem);
                    bIsEven = iRem == 0;

                    CWorkersBoard_LineHeader h = new CWorkersBoard_LineHeader();
                    h.lstCells = new List<BCActvBoardCell>();
                    h.iItemId = wrk.iItemId;
                    h.iWorkerId = wrk.iWorkerId;
                    h.sName = wrk.sName;
                    h.sColor = wrk.sColor;
                    h.bIsEven = bIsEven;
                    h.iGender = wrk.iGender;
                    // A repeated worker id would throw here and the method would return false.
                    _lstBoardWorkers.Add(h.iWorkerId, h);

                    // Same slot stepping as the Hour columns, so every line has exactly one cell
                    // per column.
                    for (DateTime j = _dtStart; j < _dtEnd; j = j.AddMinutes((double)_iActvInterval))
                    {
                        CActvBoardCell C = new CActvBoardCell();
                        h.lstCells.Add(C);

                        C.iHour = j.Hour;
                        C.iMinutes = j.Minute;

                        if (_bUseWorkersScheduler)
                        {
                            // With the scheduler on, cells start unusable;
                            // FillDataStruct_WorkersScheduler later clears this for scheduled
                            // slots.
                            C.bNotInUse = true;
                        }
                    }
                }
            }
            catch
            {
                // Any failure returns false, leaving whatever lines were already added.
                bResult = false;
            }
            return (bResult);
        }
        /// <summary>
        /// Places each active order's activity bookings onto the worker cells, merges runs of the
        /// same booking into one colspan, and reports overbookings; the grid from
        /// FillDataStruct_Empty must exist first.
        /// </summary>
        bool FillDataStruct_SchedActv(bool Force)
        {
            bool bResult = true;
            string s;
            DataView dv;
            DataRowView dr;
            int i = 0;
            // -1 is passed as the department to both data sources.
            short iDeptId = -1;
            // Fixed to Daily, so the period check below is always true.
            ePeriod_t ePeriod = ePeriod_t.Daily;
            

            try
            {
                // The first day of the month before today, e.g. a Today on the 15th gives the 1st
                // of the previous month.
                DateTime dtMonthFistOfDay = Convert.ToDateTime(DateTime.Today.AddMonths(-1).ToString("yyyy-MM-01"));
                // Offline dates from that day onward come from the in-memory list; everything else
                // is queried directly.
                if ((_dtDate >= dtMonthFistOfDay) && (ePeriod == ePeriod_t.Daily) && (_Token.eAppMode == AppMode.OffLine))
                {
                    // Created once per instance and kept for later calls and for sXml.
                    if (_InMemoryList == null)
                    {
                        _InMemoryList = new CActivitiesBoard_InMemoryList(_Token, _mdb);
                    }

                    // A trusted activity cache fills only this day from the cache; otherwise
                    // Fill(Force) reloads the list.
                    if (_Token.Cache.Activities.bTrustCache)
                    {
                        bResult= _InMemoryList.FillByCash(_dtDate, _dtDate);
                    }
                    else
                        _InMemoryList.Fill(Force);

                    // Filters to the token's item and the one-day range from the board date to the
                    // next day.
                    dv = _InMemoryList.dv(_Token.bHeadOffice, _Token.iItemId, _dtDate, _dtDate.AddDays(1), iDeptId, 0);
                }
                else
                {
                    s = _mdb.SQLQuery("ActivityMgr");
                    // Uses the thirteenth "~"-separated segment of the stored ActivityMgr query
                    // text.
                    s = s.Split('~')[12];

                    // Removing both comment markers enables the SQL section wrapped in
                    // ForWorkersBoard.
                    s = s.Replace("/*ForWorkersBoard", "");
                    s = s.Replace("ForWorkersBoard*/", "");

                    s = s.Replace("@bHeadOffice", (_Token.bHeadOffice ? '1' : '0').ToString());
                    s = s.Replace("@iItemId", _Token.iItemId.ToString());
                    s = s.Replace("@dtStart", _dtDate.ToString("yyyy-MM-dd"));
                    s = s.Replace("@dtEnd", (_dtDate.AddDays(1)).ToString("yyyy-MM-dd"));
                    s = s.Replace("@iDeptId", iDeptId.ToString());

                    dv = _mdb.ds(s).Tables[0].DefaultView;
                }

                string sRemark, sAddsRemark;
                bool bClientWarning = false;
                // These three lists stay aligned: entry n holds the order, the worker it clashed
                // on and that order's start time.
                List<Int16> lstBusyWorkerIds = new List<Int16>();
                List<int> lstBusyOrderIds = new List<int>();
                List<DateTime> lstBusyTimes = new List<DateTime>();

                for (i = 0; i < dv.Count; i++)
                {
                    dr = dv[i];
                    Int16 iItemId = Convert.ToInt16(dr["iItemId"]);
                    int iOrderId = Convert.ToInt32(dr["iOrderId"]);

                    bxOrders order = null;

                    try
                    {
                        // A cache failure leaves order null.
                        order = _Token.Cache.Orders.Get(iItemId, iOrderId, 0);
                    }
                    catch
                    {

                    }

                    // Only orders with active status are placed on the board.
                    if (order.iStatus == (int)EldeTro.eDbRowStatus_t.Active)
                    {
                        int iAddsLineId = Convert.ToInt32(dr["iAddsLineId"]);
                        Int16 iIndex = Convert.ToInt16(dr["iIndex"]);

                        Int16 iActivityItemId = Convert.ToInt16(dr["iActivityItemId"]);
                        Int16 iActivityId = Convert.ToInt16(dr["iActivityId"]);
                        long iTreatmentId = Convert.ToInt64(dr["iTreatId"]);
                        Int16 iWorkerId = Convert.ToInt16(dr["iWorkerId"]);
                        Int16 iExtraId = Convert.ToInt16(dr["iExtraId"]);
                        Int16 iQty = Convert.ToInt16(dr["iQty"]);
                        Int16 iAddsQty = Convert.ToInt16(dr["iAddsQty"]);
                        DateTime dtStart = Convert.ToDateTime(dr["dtStart"]);
                        DateTime dtEnd = Convert.ToDateTime(dr["dtEnd"]);
                        Int16 iRoomStatus = Convert.ToInt16(dr["iRoomStatus"]);
                        bool bCoupon = Convert.ToBoolean(dr["bCoupon"]);
                        bool bCouponReceived = Convert.ToBoolean(dr["bCouponRecieved"]);
                        bool bPaid = Convert.ToBoolean(dr["bPaid"]);
                        sRemark = sAddsRemark = "";
                        // Remark columns are optional; when missing both stay empty.
                        try
                        {
                            sRemark = dr["sRemark"].ToString();
                            sAddsRemark = dr["sAddsRemark"].ToString();
                        }
                        catch
                        {
                        }
                        Int16 iAgentId;
                        try
                        {
                            iAgentId = order.iAgentId;
                        }
                        catch
                        {
                            iAgentId = 0;
                        }

                        int iClientId_Temp = 0;
                        // A reservation line supplies its own client; otherwise the order's client
                        // is used.
                        if (Convert.ToInt32(dr["iReservationLineId"]) > 0)
                        {
                            iClientId_Temp = Convert.ToInt32(dr["iClientId"]);
                        }

                        if (iClientId_Temp == 0)
                            iClientId_Temp = order.iClientId;

                        bxClientLight clnt;
                        
                        // A trusted shared client cache is used; otherwise the local cache.
                        if (_Token.Cache.Clients.bTrustCache)
                        {
                            clnt = _Token.Cache.Clients.Get(_Token.GetItem(iItemId).iParentItemId, iClientId_Temp);
                        }
                        else
                        {
                            clnt = _Token.LocalCache.Clients.Get(_Token.GetItem(iItemId).iParentItemId, iClientId_Temp);
                        }

                        string sClientName = clnt.sFullName;
                        // Coupon bookings get a "#" before the client name.
                        if (bCoupon) sClientName = "#" + sClientName;

                        //
                        string sTreatDesc = dr["sTreatDesc"].ToString();
                        string sTreatColor;
                        try
                        {
                            sTreatColor = dr["sTreatColor"].ToString();
                        }
                        catch
                        {
                            sTreatColor = "";
                        }
                        string sDescription = dr["sActivityDesc"].ToString();
                        // An activity description of "-1" is shown as the translated "Guest Room".
                        if (sDescription == "-1")
                            sDescription = _mdb.Translate("Guest Room", _Token.eLang);

                        Int16 iActvType = Convert.ToInt16(dr["iActivityType"]);

                        CWorkersBoard_LineHeader line;

                        // The slot placement runs iQty times over the same time range.
                        for (int j = 0; j < iQty; j++)
                        {
                            int iDayEndHour = (_iWorkingHoursStart + _iDayDuration);
                            // Clamps the booking to the working window: k starts at the later of
                            // day start and booking start and stops before the earlier of booking
                            // end and day end.
                            for (DateTime k = (_dtDate.AddHours(_iWorkingHoursStart) < dtStart) ? dtStart : _dtDate.AddHours(_iWorkingHoursStart);
                                    k < ((dtEnd < (_dtDate.AddHours(iDayEndHour))) ? dtEnd : (_dtDate.AddHours(iDayEndHour)));
                                    k = k.AddMinutes(_iActvInterval))
                            {
                                // Bookings without a worker, or for a worker not on the board, are
                                // skipped.
                                if (iWorkerId > 0)
                                {
                                    if (_lstBoardWorkers.ContainsKey(iWorkerId))
                                    {
                                        line = _lstBoardWorkers[iWorkerId];
                                        // Offset from day start, valid because _dtDate is at
                                        // midnight.
                                        TimeSpan ts = k - _dtDate.AddHours(_iWorkingHoursStart);
                                        int iIndx = -1;
                                        // With start 10 and a 30-minute interval, k at 11:30 gives
                                        // 90/30 = index 3.
                                        iIndx = (ts.Hours * 60 + ts.Minutes) / _iActvInterval;
                                        if (iIndx >= 0)
                                        {
                                            CActvBoardCell Cell = (CActvBoardCell)line.lstCells[iIndx];
                                            // A cell already holding a booking line means an
                                            // overbooking; the cell keeps its first booking.
                                            if (Cell.iAddsLineId > 0)
                                            {
                                                //stop and tell of overbooking
                                                bClientWarning = true;
                                                // Each order is listed once, with the first worker
                                                // it clashed on.
                                                if (!lstBusyOrderIds.Contains(iOrderId))
                                                {
                                                    lstBusyOrderIds.Add(iOrderId);
                                                    lstBusyWorkerIds.Add(iWorkerId);
                                                    lstBusyTimes.Add(dtStart);
                                                }
                                            }
                                            else
                                            {
                                                Cell.iItemId = iItemId;
                                                Cell.iOrderId = iOrderId;
                                                Cell.iWorkerId = iWorkerId;
                                                Cell.iAddsLineId = iAddsLineId;
                                                Cell.iIndex = iIndex;
                                                Cell.iActivityItemId = iActivityItemId;
                                                Cell.iActivityId = iActivityId;
                                                Cell.iExtraId = iExtraId;
                                                Cell.iQty = iQty;
                                                Cell.iAddsQty = iAddsQty;
                                                Cell.dtStart = dtStart;
                                                Cell.dtEnd = dtEnd;
                                                Cell.sTreatDesc = sTreatDesc;
                                                Cell.sTreatColor = sTreatColor;
                                                Cell.sClientName = sClientName;
                                                Cell.iTreatId = iTreatmentId;
                                                Cell.sActivityDesc = sDescription;
                                                Cell.iRoomStatus = iRoomStatus;
                                                Cell.bCoupon = bCoupon;
                                                Cell.bCouponRecieved = bCouponReceived;
                                                Cell.bPaid = bPaid;
                                                Cell.sRemark = sRemark;
                                                Cell.sAddsRemark = sAddsRemark;
                                                Cell.iAgentId = iAgentId;

                                                CActvBoardCell prevCell = null;
                                                // Walks back past merged cells to the nearest
                                                // visible cell, which is the head of any run the new
                                                // cell could extend.
                                                for (int m = iIndx; m > 0 && prevCell == null; m--)
                                                {
                                                    if (!line.lstCells[m - 1].bSkipThisCellOnXmlCreate)
                                                    {
                                                        prevCell = (CActvBoardCell)line.lstCells[m - 1];
                                                    }
                                                }

                                                // A 10:00–11:30 booking at 30 minutes fills cells 0,
                                                // 1 and 2: cell 1 merges into cell 0, then cell 2
                                                // finds cell 0 and merges too, giving cell 0 two
                                                // extra colspan steps.
                                                if ((!(prevCell == null)) && IsSameWorkersBoardCell(Cell, prevCell))
                                                {
                                                    prevCell.iColspan++;
                                                    Cell.bSkipThisCellOnXmlCreate = true;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // A negative index marks the whole fill as failed and
                                            // shows the order id.
                                            bResult = false;

                                            CalvoNix.CMsg.Show(_Token, "Out of Working Houres, Order:" + iOrderId.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }


                if (bClientWarning)
                {
                    // One message lists every clashing order with its worker name and start time.
                    string sMsg = _Token.Dictionary.Translate("OverBooking") + "!";
                    for (int j = 0; j < lstBusyOrderIds.Count; j++)
                    {
                        sMsg += "\n:";
                        sMsg += _Token.Dictionary.Translate("ReservationNo") + " " + lstBusyOrderIds[j].ToString();
                        sMsg += ", " + _Token.Dictionary.Translate("attendant") + ": " + _Token.Cache.ServiceWorkers.Get(_Token.GetItem(_Token.iItemId).iParentItemId, (short)lstBusyWorkerIds[j]).sName;
                        sMsg += ", " + _Token.Dictionary.Translate("dtStart") + ": " + lstBusyTimes[j].ToString("HH:mm");
                    }

                    CalvoNix.CMsg.Show(_Token, sMsg, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception e)
            {
                // The log text includes the row index reached when the failure happened.
                CLogger.LogErr("FillDataSrtuct_workers" + i.ToString(), e);
                bResult = false;
            }
            return (bResult);
        }
        /// <summary>
        /// Marks as usable the slots covered by each active scheduler entry for the board date;
        /// meaningful only after FillDataStruct_Empty set cells unusable.
        /// </summary>
        bool FillDataStruct_WorkersScheduler()
        {
            bool bResult = true;
            int i = 0;
            try
            {
                DateTime dtStart, dtEnd;
                Int16 iWorkerId;
                // Fixed at 1, so each entry is walked once.
                Int16 iQty = 1;
                // Only active scheduler entries for the token's item and date are used.
                List<bxWorkersScheduler> List = _DBInterface.WorkersScheduler(_Token.iItemId, _dtDate).ToList().Where(item => item.bActive).ToList();
                for (i = 0; i < List.Count; i++)
                {
                    bxWorkersScheduler item = (bxWorkersScheduler)List[i];
                    Int16 iItemId = item.iItemId;
                    iWorkerId = item.iWorkerId;
                    dtStart = item.dtStart;
                    dtEnd = item.dtEnd;

                    CWorkersBoard_LineHeader line;

                    for (int j = 0; j < iQty; j++)
                    {
                        int iDayEndHour = (_iWorkingHoursStart + _iDayDuration);
                        // The start is compared with midnight, not with day start, so an entry
                        // starting before the window starts k early; those steps give negative
                        // offsets, filtered below.
                        for (DateTime k = (_dtDate < dtStart) ? dtStart : _dtDate.AddHours(_iWorkingHoursStart);
                                    k < ((dtEnd < (_dtDate.AddHours(iDayEndHour))) ? dtEnd : (_dtDate.AddHours(iDayEndHour)));
                                    k = k.AddMinutes(_iActvInterval))
                        {

                            if (iWorkerId > 0)
                            {
                                if (_lstBoardWorkers.ContainsKey(iWorkerId))
                                {
                                    line = _lstBoardWorkers[iWorkerId];

                                    TimeSpan ts = k - _dtDate.AddHours(_iWorkingHoursStart);
                                    // Skips steps before day start: 08:00 with start 10 gives
                                    // Hours -2, and 09:30 gives Minutes -30.
                                    if (ts.Hours >= 0 && ts.Minutes >= 0)
                                    {
                                        // Same slot formula as for bookings, e.g. 12:00 with start
                                        // 10 and 60 minutes gives index 2.
                                        int iIndx = (ts.Hours * 60 + ts.Minutes) / _iActvInterval;

                                        ((CActvBoardCell)line.lstCells[iIndx]).bNotInUse = false;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                CLogger.LogErr("FillDataSrtuct_workers", e);
                bResult = false;
            }
            return (bResult);
        }

        /// <summary>
        /// Two cells are one booking when item, activity item, activity, booking line and index all
        /// match; worker and order are not compared since both cells lie on one worker line.
        /// </summary>
        private bool IsSameWorkersBoardCell(CActvBoardCell Cell1, CActvBoardCell Cell2)
        {
            return Cell1.iItemId == Cell2.iItemId
                && Cell1.iActivityItemId == Cell2.iActivityItemId
                && Cell1.iActivityId == Cell2.iActivityId
                && Cell1.iAddsLineId == Cell2.iAddsLineId
                && Cell1.iIndex == Cell2.iIndex;
        }

        /// <summary>
        /// Builds the header XML: date parts, language, slot width, departments, and Hour and
        /// FullHour columns from the GalvaRix header list.
        /// </summary>
        public string sXmlHeader(bool bActivityBoard)
        {

            // The header entries come from GalvaRix for the token's item and the board date, for a
            // daily period.
            List<BCActvBoard_Header> Header = (new GalvaRix.ActivitiesBoard.CWorkersBoard(_DBInterface, _Token.eLang)).GetHeader(_Token.iItemId, _dtDate, ePeriod_t.Daily);

            XmlDocument xmlDocument = new XmlDocument();
            //Create the root element
            XmlDeclaration xmldecl = xmlDocument.CreateXmlDeclaration("1.0", "utf-8", null);
            XmlElement xmlElementRoot, xmlElement, tmpXmlElement;
            XmlText xmlText;
            xmlElementRoot = xmlDocument.CreateElement("root");

            xmlDocument.InsertBefore(xmldecl, xmlDocument.DocumentElement);
            xmlDocument.AppendChild(xmlElementRoot);

            xmlElement = xmlDocument.CreateElement("dtDate");
            // The short date uses the current culture's format.
            xmlText = xmlDocument.CreateTextNode(_dtDate.ToShortDateString());
            xmlElement.AppendChild(xmlText);
            xmlElementRoot.AppendChild(xmlElement);

            xmlElement = xmlDocument.CreateElement("iYear");
            xmlText = xmlDocument.CreateTextNode(_dtDate.Year.ToString());
            xmlElement.AppendChild(xmlText);
            xmlElementRoot.AppendChild(xmlElement);

            xmlElement = xmlDocument.CreateElement("iMonth");
            xmlText = xmlDocument.CreateTextNode(_dtDate.Month.ToString());
            xmlElement.AppendChild(xmlText);
            xmlElementRoot.AppendChild(xmlElement);

            xmlElement = xmlDocument.CreateElement("iDay");
            xmlText = xmlDocument.CreateTextNode(_dtDate.Day.ToString());
            xmlElement.AppendChild(xmlText);
            xmlElementRoot.AppendChild(xmlElement);

            xmlElement = xmlDocument.CreateElement("wd");
            // DayOfWeek as a number, 0 for Sunday through 6 for Saturday; WeekDay below repeats
            // the same value.
            xmlText = xmlDocument.CreateTextNode(((int)_dtDate.DayOfWeek).ToString());
            xmlElement.AppendChild(xmlText);
            xmlElementRoot.AppendChild(xmlElement);

            xmlElement = xmlDocument.CreateElement("iLang");
            xmlText = xmlDocument.CreateTextNode(((int)_Token.eLang).ToString());
            xmlElement.AppendChild(xmlText);
            xmlElementRoot.AppendChild(xmlElement);

            xmlElement = xmlDocument.CreateElement("WeekDay");
            xmlText = xmlDocument.CreateTextNode(((int)_dtDate.DayOfWeek).ToString());
            xmlElement.AppendChild(xmlText);
            xmlElementRoot.AppendChild(xmlElement);

            xmlElement = xmlDocument.CreateElement("iActvInterval");
            xmlText = xmlDocument.CreateTextNode(_iActvInterval.ToString());
            xmlElement.AppendChild(xmlText);
            xmlElementRoot.AppendChild(xmlElement);

            xmlElement = xmlDocument.CreateElement("bActivityBoard");
            xmlText = xmlDocument.CreateTextNode(bActivityBoard ? "1" : "0");
            xmlElement.AppendChild(xmlText);
            xmlElementRoot.AppendChild(xmlElement);

            // Departments are loaded once per instance and reused by later header calls.
            if (_dsDepartments == null)
                _dsDepartments = _mdb.ds("select iDeptId, sDesc from ExtrasDepartments");

            for (int i = 0; i < _dsDepartments.Tables[0].Rows.Count; i++)
            {
                xmlElement = xmlDocument.CreateElement("Department");
                xmlElementRoot.AppendChild(xmlElement);

                tmpXmlElement = xmlDocument.CreateElement("iDeptId");
                xmlText = xmlDocument.CreateTextNode(_dsDepartments.Tables[0].Rows[i]["iDeptId"].ToString());
                tmpXmlElement.AppendChild(xmlText);
                xmlElement.AppendChild(tmpXmlElement);

                tmpXmlElement = xmlDocument.CreateElement("sDesc");
                xmlText = xmlDocument.CreateTextNode(_dsDepartments.Tables[0].Rows[i]["sDesc"].ToString());
                tmpXmlElement.AppendChild(xmlText);
                xmlElement.AppendChild(tmpXmlElement);
            }

            foreach (BCActvBoard_Header LinesHeader in Header)
            {

                // One Hour element per minute entry of each header hour, giving the slot columns.
                foreach (string s in LinesHeader.Minutes)
                {
                    xmlElement = xmlDocument.CreateElement("Hour");
                    xmlElementRoot.AppendChild(xmlElement);

                    tmpXmlElement = xmlDocument.CreateElement("iHour");
                    xmlText = xmlDocument.CreateTextNode(LinesHeader.sHour.ToString());
                    tmpXmlElement.AppendChild(xmlText);
                    xmlElement.AppendChild(tmpXmlElement);

                    tmpXmlElement = xmlDocument.CreateElement("iMinutes");
                    xmlText = xmlDocument.CreateTextNode(s.ToString());
                    tmpXmlElement.AppendChild(xmlText);
                    xmlElement.AppendChild(tmpXmlElement);
                }
            }

            // A second pass adds one FullHour element per header hour, for the hour-level header
            // row.
            foreach (BCActvBoard_Header LinesHeader in Header)
            {
                xmlElement = xmlDocument.CreateElement("FullHour");
                xmlElementRoot.AppendChild(xmlElement);

                tmpXmlElement = xmlDocument.CreateElement("iHour");
                xmlText = xmlDocument.CreateTextNode(LinesHeader.sHour.ToString());
                tmpXmlElement.AppendChild(xmlText);
                xmlElement.AppendChild(tmpXmlElement);

            }
            return xmlDocument.OuterXml;
        }
    }
}
