/*
 * Builds the XML for a worker scheduling board: one row per day between a start and an end date,
 * each split into time slots of a set number of minutes within working hours. Bookings read from a
 * database query are placed into those slots. In the field-driven path, callers use the write-only
 * setters, then call sXml(), which rebuilds the empty grid in _lstBoardLines, fills it from the
 * query and serializes it; sXmlHeader(DataSet) serializes the dates, language, workers and slot
 * columns. The overloads that take a WorkerSchedule produce XML of the same shape from that object
 * alone, reading none of the board settings fields. Set iStartWorkingHours before iDayDuration,
 * because the latter derives the end hour from the current start hour.
 */
using System;
using GalvaRix;
using System.Data;
using System.Collections;
using System.Xml;
using System.Windows.Forms;
using EZdb;
using EZMisc;
using CalvoNix;


namespace MidaLia
{
    class CWorkersSchedulerBoard
    {
        /// <summary>
        /// Supplies the head-office flag substituted into the query, the language code written by
        /// both header methods, and the owner for the booking-conflict message.
        /// </summary>
        private CInfoToken _Token;
        /// <summary>
        /// Provides the named query text through SQLQuery and runs the finished SQL through ds.
        /// </summary>
        private CMdb _mdb;
        /// <summary>
        /// First day of the board; row i of _lstBoardLines is this day plus i days, which
        /// FillDataStruct relies on when it maps a booking to its row.
        /// </summary>
        private DateTime _dtStart;
        /// <summary>
        /// Last day of the board, inclusive: FillDataStruct_Empty adds a row for it, and the query
        /// receives the day after it.
        /// </summary>
        private DateTime _dtEnd;
        /// <summary>
        /// Hour, counted from the start of each day, at which the first slot begins.
        /// </summary>
        private int _iWorkingHoursStart = 10;
        /// <summary>
        /// Exclusive end hour of the slots; the iDayDuration setter recomputes it as start hour
        /// plus duration, so the defaults 10 and 10 give 20.
        /// </summary>
        private int _iWorkingHoursEnd = 20;
        /// <summary>
        /// Slot length in minutes. Each slot loop advances by this value and FillDataStruct divides
        /// by it, so it must be positive.
        /// </summary>
        private int _iActvInterval = 60;
        /// <summary>
        /// Length of the working day in hours; only used to derive _iWorkingHoursEnd.
        /// </summary>
        private int _iDayDuration = 10;

        private short _iWorkerItemId;
        private int _iWorkerId;

        /// <summary>
        /// Holds one CWorkerSchudelerBoardLine per day, indexed by the number of days since
        /// _dtStart; created on the first sXml call and cleared on later ones.
        /// </summary>
        ArrayList _lstBoardLines;

        /// <summary>
        /// Only stores its dependencies; no query runs until sXml() is called.
        /// </summary>
        public CWorkersSchedulerBoard(CInfoToken a_Token, CMdb a_mdb)
        {
            _Token = a_Token;
            _mdb = a_mdb;
        }

        public DateTime dtStart
        {
            set {
                _dtStart = value;
                
            }
        }

        public DateTime dtEnd
        {
            set
            {
                _dtEnd = value;
            }
        }

		/// <summary>
		/// Changing this after iDayDuration leaves _iWorkingHoursEnd at its old value: with the
		/// default start 10, setting duration 9 gives end 19, and a later start of 8 still ends at
		/// 19 rather than 17.
		/// </summary>
		public int iStartWorkingHours
		{
			set
			{
                _iWorkingHoursStart = value;
			}
		}

        /// <summary>
        /// Reads _iWorkingHoursStart at the moment of assignment, e.g. start 8 and duration 9 give
        /// an end hour of 17.
        /// </summary>
        public int iDayDuration{
            set{
                _iDayDuration = value;
                _iWorkingHoursEnd = _iWorkingHoursStart + _iDayDuration;
            }
        }

		/// <summary>
		/// Used by both the grid builder and the header, so both must see the same value for their
		/// columns to line up.
		/// </summary>
		public int iActvInterval
		{
			set
			{
                _iActvInterval = value;
			}
		}

        public short iWorkerItemId{
            set
            {
                _iWorkerItemId = value;
            }
        }

        public int iWorkerId
        {
            set
            {
                _iWorkerId = value;
            }
        }

        void SetdtStart_dtEnd(DateTime dtDate, ref DateTime dtStart, ref DateTime dtEnd)
        {
            // Drops the time of day by formatting the date as yyyy-MM-dd and parsing it back.
            dtDate = Convert.ToDateTime(dtDate.ToString("yyyy-MM-dd"));
            // Builds the first slot time of that day as a text such as "date 10:00" and parses it.
            dtStart = Convert.ToDateTime(dtDate.ToString("yyyy-MM-dd") + " " + _iWorkingHoursStart.ToString() + ":00");
            dtEnd = _dtStart.AddHours(_iDayDuration);
            _iWorkingHoursEnd = _dtEnd.Hour;
        }

        /// <summary>
        /// FillDataStruct_Empty must run first, since FillDataStruct writes into cells of the rows
        /// it creates. Neither bool result is read, so if the query fails the output is still the
        /// empty grid, and if the grid fails the output holds whatever rows were built.
        /// </summary>
        public string sXml()
        {
            
            FillDataStruct_Empty();
            FillDataStruct(_iWorkerItemId,_iWorkerId);
            XmlDocument xmldoc = new XmlDocument();
            XmlDeclaration xmldecl;
            xmldecl = xmldoc.CreateXmlDeclaration("1.0", "utf-8", null);
            XmlElement root ;
            root = xmldoc.CreateElement("root");

            // DocumentElement is still null here, so InsertBefore appends the declaration, and the
            // root appended next follows it.
            xmldoc.InsertBefore(xmldecl, xmldoc.DocumentElement);
            xmldoc.AppendChild(root);

            for (int i = 0; i < _lstBoardLines.Count; i++)
            {
                CWorkerSchudelerBoardLine oBoardLine = (CWorkerSchudelerBoardLine)_lstBoardLines[i];
                XmlElement oTable = xmldoc.CreateElement("Table");
                root.AppendChild(oTable);
                XmlElement ele1 = xmldoc.CreateElement("iItemId");
                XmlText text1 = xmldoc.CreateTextNode(oBoardLine.iItemId.ToString());
                ele1.AppendChild(text1);
                oTable.AppendChild(ele1);
                XmlElement ele2 = xmldoc.CreateElement("iWorkerId");
                XmlText text2 = xmldoc.CreateTextNode(oBoardLine.iWorkerId.ToString());
                ele2.AppendChild(text2);
                oTable.AppendChild(ele2);
                XmlElement ele3 = xmldoc.CreateElement("dtDate");
                // ToShortDateString follows the current culture, so the date text differs between
                // machines with different regional settings.
                XmlText text3 = xmldoc.CreateTextNode(oBoardLine.dtDate.ToShortDateString());
                ele3.AppendChild(text3);
                oTable.AppendChild(ele3);
                XmlElement ele4 = xmldoc.CreateElement("iWeekDay");
                // DayOfWeek casts to 0 for Sunday through 6 for Saturday.
                XmlText text4 = xmldoc.CreateTextNode(((int)oBoardLine.dtDate.DayOfWeek).ToString());
                ele4.AppendChild(text4);
                oTable.AppendChild(ele4);
                XmlElement ele5 = xmldoc.CreateElement("bIsEven");
                // Booleans are written as "1" or "0" throughout this XML.
                XmlText text5 = xmldoc.CreateTextNode(oBoardLine.bIsEven ? "1" : "0");
                ele5.AppendChild(text5);
                oTable.AppendChild(ele5);
                XmlElement ele6 = xmldoc.CreateElement("iActvInterval");
                // The slot interval is repeated on every Table element.
                XmlText text6 = xmldoc.CreateTextNode(_iActvInterval.ToString());
                ele6.AppendChild(text6);
                oTable.AppendChild(ele6);
                
                // Each Hour element follows the six day fields inside its Table, in slot order.
                for(int j=0;j<oBoardLine.lstCells.Count;j++){
                    CWorkerSchudelerBoardCell oCell = (CWorkerSchudelerBoardCell)oBoardLine.lstCells[j];
                    

                    // A cell whose skip flag is set produces no Hour element at all.
                    if(!oCell.bSkipThisCellOnXmlCreate)
                    {
                        XmlElement hourEle = xmldoc.CreateElement("Hour");
                        oTable.AppendChild(hourEle);

                        XmlElement eleh1 = xmldoc.CreateElement("dtDate");
                        XmlText texth1 = xmldoc.CreateTextNode(oCell.dtDate.ToShortDateString());
                        eleh1.AppendChild(texth1);
                        hourEle.AppendChild(eleh1);
                        XmlElement eleh2 = xmldoc.CreateElement("iHour");
                        XmlText texth2 = xmldoc.CreateTextNode(oCell.iHour.ToString());
                        eleh2.AppendChild(texth2);
                        hourEle.AppendChild(eleh2);
                        XmlElement eleh3 = xmldoc.CreateElement("iMinutes");
                        XmlText texth3 = xmldoc.CreateTextNode(oCell.iMinutes.ToString());
                        eleh3.AppendChild(texth3);
                        hourEle.AppendChild(eleh3);
                        XmlElement eleh4 = xmldoc.CreateElement("bIsEmpty");
                        XmlText texth4 = xmldoc.CreateTextNode(oCell.bIsEmpty ? "1" : "0");
                        eleh4.AppendChild(texth4);
                        hourEle.AppendChild(eleh4);
                        XmlElement eleh5 = xmldoc.CreateElement("iColspan");
                        XmlText texth5 = xmldoc.CreateTextNode(oCell.iColspan.ToString());
                        eleh5.AppendChild(texth5);
                        hourEle.AppendChild(eleh5);

                        // Booking details are written only for cells that are not empty; empty
                        // cells carry just date, time, emptiness and column span.
                        if (!oCell.bIsEmpty)
                        {
                            XmlElement elea1 = xmldoc.CreateElement("iItemId");
                            XmlText texta1 = xmldoc.CreateTextNode(oCell.iItemId.ToString());
                            elea1.AppendChild(texta1);
                            hourEle.AppendChild(elea1);

                            XmlElement elea2 = xmldoc.CreateElement("iLineId");
                            XmlText texta2 = xmldoc.CreateTextNode(oCell.iLineId.ToString());
                            elea2.AppendChild(texta2);
                            hourEle.AppendChild(elea2);

                            XmlElement elea3 = xmldoc.CreateElement("dtStart");
                            // Start and end are written as short date plus short time, both in the
                            // current culture.
                            XmlText texta3 = xmldoc.CreateTextNode(oCell.dtStart.ToShortDateString() + " " + oCell.dtStart.ToShortTimeString());
                            elea3.AppendChild(texta3);
                            hourEle.AppendChild(elea3);

                            XmlElement elea5 = xmldoc.CreateElement("dtEnd");
                            XmlText texta5 = xmldoc.CreateTextNode(oCell.dtEnd.ToShortDateString() + " " + oCell.dtEnd.ToShortTimeString());
                            elea5.AppendChild(texta5);
                            hourEle.AppendChild(elea5);
                        }

                    }
                }
            }

            return xmldoc.OuterXml;        
        }

        /// <summary>
        /// Writes the same root/Table/Hour layout as sXml() from a prebuilt WorkerSchedule, without
        /// touching _lstBoardLines or the database. Row 0 and column 0 of each row are skipped;
        /// sXmlHeader(WorkerSchedule) reads its slot columns from row 0.
        /// </summary>
        public string sXml(GalvaRix.Settings.WorkerSchedule Schedule)
        {
            XmlDocument xmldoc = new XmlDocument();
            XmlDeclaration xmldecl;
            xmldecl = xmldoc.CreateXmlDeclaration("1.0", "utf-8", null);
            XmlElement root;

            root = xmldoc.CreateElement("root");
            xmldoc.InsertBefore(xmldecl, xmldoc.DocumentElement);
            xmldoc.AppendChild(root);

            for (int i = 1; i < Schedule.Board.Rows.Count; i++)
            {
                RalteRia.Data.Entity.ScheduleRow oBoardLine = Schedule.Board.Rows[i];
                XmlElement oTable = xmldoc.CreateElement("Table");
                root.AppendChild(oTable);
                XmlElement ele1 = xmldoc.CreateElement("iItemId");
                XmlText text1 = xmldoc.CreateTextNode(oBoardLine.ItemId.ToString());
                ele1.AppendChild(text1);
                oTable.AppendChild(ele1);
                XmlElement ele2 = xmldoc.CreateElement("iWorkerId");
                XmlText text2 = xmldoc.CreateTextNode(oBoardLine.WorkerId.ToString());
                ele2.AppendChild(text2);
                oTable.AppendChild(ele2);
                XmlElement ele3 = xmldoc.CreateElement("dtDate");
                // Schedule.ToDateTime converts the schedule's stored date value before formatting.
                XmlText text3 = xmldoc.CreateTextNode(Schedule.ToDateTime(oBoardLine.Date).ToShortDateString());
                ele3.AppendChild(text3);
                oTable.AppendChild(ele3);
                XmlElement ele4 = xmldoc.CreateElement("iWeekDay");
                XmlText text4 = xmldoc.CreateTextNode(((int)Schedule.ToDateTime(oBoardLine.Date).DayOfWeek).ToString());
                ele4.AppendChild(text4);
                oTable.AppendChild(ele4);
                XmlElement ele5 = xmldoc.CreateElement("bIsEven");
                XmlText text5 = xmldoc.CreateTextNode(oBoardLine.Even ? "1" : "0");
                ele5.AppendChild(text5);
                oTable.AppendChild(ele5);
                XmlElement ele6 = xmldoc.CreateElement("iActvInterval");
                // The interval comes from Schedule.Board.Interval here, while the header overload
                // writes Schedule.ActvInterval.
                XmlText text6 = xmldoc.CreateTextNode(Schedule.Board.Interval.ToString());
                ele6.AppendChild(text6);
                oTable.AppendChild(ele6);

                // Every column from index 1 becomes an Hour element; there is no skip flag in this
                // path.
                for (int j = 1; j < oBoardLine.Cols.Count; j++)
                {
                    RalteRia.Data.Entity.ScheduleCol oCell = oBoardLine.Cols[j];

                    {
                        XmlElement hourEle = xmldoc.CreateElement("Hour");
                        oTable.AppendChild(hourEle);

                        XmlElement eleh1 = xmldoc.CreateElement("dtDate");
                        XmlText texth1 = xmldoc.CreateTextNode(Schedule.ToDateTime(oCell.Date).ToShortDateString());
                        eleh1.AppendChild(texth1);
                        hourEle.AppendChild(eleh1);
                        XmlElement eleh2 = xmldoc.CreateElement("iHour");
                        XmlText texth2 = xmldoc.CreateTextNode(oCell.Hour.ToString());
                        eleh2.AppendChild(texth2);
                        hourEle.AppendChild(eleh2);
                        XmlElement eleh3 = xmldoc.CreateElement("iMinutes");
                        XmlText texth3 = xmldoc.CreateTextNode(oCell.Minute.ToString());
                        eleh3.AppendChild(texth3);
                        hourEle.AppendChild(eleh3);
                        XmlElement eleh4 = xmldoc.CreateElement("bIsEmpty");
                        // A cell counts as empty when its LineId is 0.
                        XmlText texth4 = xmldoc.CreateTextNode(oCell.LineId == 0 ? "1" : "0");
                        eleh4.AppendChild(texth4);
                        hourEle.AppendChild(eleh4);
                        XmlElement eleh5 = xmldoc.CreateElement("iColspan");
                        // Column span is always written as 1 in this path.
                        XmlText texth5 = xmldoc.CreateTextNode((1).ToString());
                        eleh5.AppendChild(texth5);
                        hourEle.AppendChild(eleh5);

                        // Details need LineId above 0, so a negative LineId is written as not
                        // empty but without details.
                        if (oCell.LineId > 0)
                        {
                            XmlElement elea1 = xmldoc.CreateElement("iItemId");
                            XmlText texta1 = xmldoc.CreateTextNode(oCell.ItemId.ToString());
                            elea1.AppendChild(texta1);
                            hourEle.AppendChild(elea1);

                            XmlElement elea2 = xmldoc.CreateElement("iLineId");
                            XmlText texta2 = xmldoc.CreateTextNode(oCell.LineId.ToString());
                            elea2.AppendChild(texta2);
                            hourEle.AppendChild(elea2);

                            XmlElement elea3 = xmldoc.CreateElement("dtStart");
                            XmlText texta3 = xmldoc.CreateTextNode(Schedule.ToDateTime(oCell.Start).ToShortDateString() + " " + Schedule.ToDateTime(oCell.Start).ToShortTimeString());
                            elea3.AppendChild(texta3);
                            hourEle.AppendChild(elea3);

                            XmlElement elea5 = xmldoc.CreateElement("dtEnd");
                            XmlText texta5 = xmldoc.CreateTextNode(Schedule.ToDateTime(oCell.End).ToShortDateString() + " " + Schedule.ToDateTime(oCell.End).ToShortTimeString());
                            elea5.AppendChild(texta5);
                            hourEle.AppendChild(elea5);
                        }

                    }
                }
            }
            return xmldoc.OuterXml;
            
        }

        
        /// <summary>
        /// Rebuilds _lstBoardLines as an empty grid: one line per day from _dtStart to _dtEnd
        /// inclusive, each with one cell per slot. Returns false if building throws, leaving the
        /// rows added so far in place.
        /// </summary>
        private bool FillDataStruct_Empty()
        {
            bool bRetVal=true;
            if (_lstBoardLines == null)
            {
                _lstBoardLines = new ArrayList();
            }
            else
            {
                _lstBoardLines.Clear();
            }
            try
            {
                int iRowIndex = 0;
                // The loop compares full DateTime values, so a time on _dtEnd earlier than that on
                // _dtStart drops the last day.
                for (DateTime dt = _dtStart; dt <= _dtEnd; dt = dt.AddDays(1))
                {
                    int iEven=0;
                     // Math.DivRem returns the quotient and puts the remainder in iEven, so
                     // bIsEven is true for rows 0, 2, 4 and false for rows 1, 3, 5.
                     int iRest = Math.DivRem(iRowIndex,2, out iEven);
                    bool bIsEven = (iEven == 0);
                    CWorkerSchudelerBoardLine oBoardLine = new CWorkerSchudelerBoardLine();
                    oBoardLine.lstCells = new ArrayList();
                    oBoardLine.iItemId = _iWorkerItemId;
                    oBoardLine.iWorkerId = _iWorkerId;
                    oBoardLine.dtDate = dt;
                    oBoardLine.bIsEven = bIsEven;
                    _lstBoardLines.Add(oBoardLine);
                    // Slots run from the start hour up to, but not including, the end hour: start
                    // 10, end 20 and interval 60 give ten cells, 10:00 to 19:00; interval 30 gives
                    // twenty.
                    DateTime dtTime = dt.AddHours(_iWorkingHoursStart);
                    while (dtTime < dt.AddHours(_iWorkingHoursEnd))
                    {
                        CWorkerSchudelerBoardCell oDataCell = new CWorkerSchudelerBoardCell();
                        oBoardLine.lstCells.Add(oDataCell);
                        oDataCell.dtDate = dt;
                        // Each cell keeps its own hour and minute, which sXml writes as iHour and
                        // iMinutes.
                        oDataCell.iHour = dtTime.Hour;
                        oDataCell.iMinutes = dtTime.Minute;
                        dtTime = dtTime.AddMinutes(_iActvInterval);
                    }
                    iRowIndex++;
                }
            }
            catch
            {
                bRetVal = false;
            }
            return bRetVal;
        }

        /// <summary>
        /// Marks query bookings on the grid that FillDataStruct_Empty built. It does nothing when
        /// iWorkerId is 0 or negative and returns true. Any exception from the query or from
        /// mapping a row ends processing and returns false; cells already filled stay filled.
        /// </summary>
        private bool FillDataStruct(short iItemId, int iWorkerId)
        {
            // Overwrites the fields, so later calls that read them see these ids.
            _iWorkerItemId = iItemId;
            _iWorkerId = iWorkerId;
            string strQuery;
            DataSet oData;
            bool bRetVal = true;
            if (iWorkerId > 0)
            {
                try
                {
                    strQuery = _mdb.SQLQuery("WorkerSchedulerBoard");
                    // The stored query text holds segments separated by '~', and only the second
                    // one is used; text without a '~' makes this throw, and the outer catch
                    // returns false.
                    strQuery = strQuery.Split(Convert.ToChar("~"))[1];

                    // Values are placed into the SQL by plain text replacement of the @
                    // placeholders, not by command parameters.
                    strQuery = strQuery.Replace("@bHeadOffice", _Token.bHeadOffice ? "1" : "0");
                    strQuery = strQuery.Replace("@iItemId", _iWorkerItemId.ToString());
                    strQuery = strQuery.Replace("@iWorkerId", _iWorkerId.ToString());

                    strQuery = strQuery.Replace("@dtStart", _dtStart.ToString("yyyy-MM-dd")); 
                    // Passes the day after _dtEnd, so the last board day is covered up to
                    // midnight.
                    strQuery = strQuery.Replace("@dtEnd", _dtEnd.AddDays(1).ToString("yyyy-MM-dd"));
                   
                    oData = _mdb.ds(strQuery);


                    for (int i = 0; i < oData.Tables[0].Rows.Count; i++)
                    {
                        DataRow oRow = oData.Tables[0].Rows[i];
                        // Reuses the parameter for each row's own item id, which is then stored in
                        // the booked cells.
                        iItemId = Convert.ToInt16(oRow["iItemId"]);
                        int iLineId = Convert.ToInt32(oRow["iLineId"]);
                        DateTime dtStart = Convert.ToDateTime(oRow["dtStart"]);
                        DateTime dtEnd = Convert.ToDateTime(oRow["dtEnd"]);
                        // Midnight of the booking's day, made by subtracting its hour and minute;
                        // e.g. 14:30 becomes 00:00 of the same day.
                        DateTime dtDayStart = dtStart.AddHours(-1 * (dtStart.Hour)).AddMinutes(-1 * dtStart.Minute);

                        CWorkerSchudelerBoardLine oBoardLine;
                        CWorkerSchudelerBoardCell oCell=null;
                        bool bDouble;
                        // Whole days from _dtStart give the row. A booking before _dtStart gives a
                        // negative index and one after _dtEnd an index past the end; both make the
                        // indexer throw, which stops all remaining rows through the outer catch.
                        int iDayIndex = (dtStart - _dtStart).Days;
                        oBoardLine = (CWorkerSchudelerBoardLine)_lstBoardLines[iDayIndex];
                        // Walks the booking in interval steps from its start until its end,
                        // marking every slot it touches.
                        for (DateTime dtTime = dtStart; dtTime < dtEnd; dtTime = dtTime.AddMinutes(_iActvInterval))
                        {
                            bDouble = false;
                            TimeSpan ts = dtTime - dtDayStart.AddHours(_iWorkingHoursStart);
                            // Offset from the first slot in minutes divided by the interval: start
                            // 10, interval 30, a booking 11:00 to 12:30 visits 11:00, 11:30 and
                            // 12:00, giving indexes 2, 3 and 4.
                            int iIndex = (ts.Hours*60 + ts.Minutes) / _iActvInterval;
                            try
                            {
                                // A slot past the last cell leaves oCell null and bDouble false,
                                // so neither branch below runs and that part of the booking is
                                // ignored.
                                if (iIndex < oBoardLine.lstCells.Count)
                                {
                                    oCell = (CWorkerSchudelerBoardCell)oBoardLine.lstCells[iIndex];
                                }
                                else
                                {
                                    oCell = null;
                                }
                            }
                            catch (Exception)
                            {
                                oCell = null;
                                bDouble = true;
                            }


                            // A cell already holding a line id counts as a double booking, and the
                            // first booking written keeps the cell.
                            if (oCell != null && oCell.iLineId != 0)
                            {
                                bDouble = true;
                            }
                            if (!bDouble && oCell != null)
                            {
                                oCell.iItemId = iItemId;
                                oCell.iLineId = iLineId;
                                oCell.dtStart = dtStart;
                                oCell.dtEnd = dtEnd;
                            }
                            else if (bDouble || oCell != null)
                            {
                                CMsg.Show(_Token, "Double Booking!!!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }

                        }
                    }

                }
                catch (Exception)
                {
                    bRetVal = false;
                }
            }
            return bRetVal;
        }

        /// <summary>
        /// Builds the header XML from the fields and the given workers table: dates, year, month,
        /// day, weekday, language, interval, one Workers element per row, then slot and whole-hour
        /// columns. It reads only the fields, so it does not depend on sXml() having run.
        /// </summary>
        public string sXmlHeader(DataSet dsWorkers)
        {
            XmlDocument xmldoc = new XmlDocument();
            XmlDeclaration xmldecl;
            xmldecl = xmldoc.CreateXmlDeclaration("1.0", "utf-8", null);
            XmlElement root;

            root = xmldoc.CreateElement("root");
            xmldoc.InsertBefore(xmldecl, xmldoc.DocumentElement);
            xmldoc.AppendChild(root);

            XmlElement xmlStart = xmldoc.CreateElement("dtStart");
            XmlText textStart = xmldoc.CreateTextNode(_dtStart.ToShortDateString());
            xmlStart.AppendChild(textStart);
            root.AppendChild(xmlStart);

            XmlElement xmlEnd = xmldoc.CreateElement("dtEnd");
            XmlText textEnd = xmldoc.CreateTextNode(_dtEnd.ToShortDateString());
            xmlEnd.AppendChild(textEnd);
            root.AppendChild(xmlEnd);

            // dtDate repeats the start date.
            XmlElement xmlDate = xmldoc.CreateElement("dtDate");
            XmlText textDate = xmldoc.CreateTextNode(_dtStart.ToShortDateString());
            xmlDate.AppendChild(textDate);
            root.AppendChild(xmlDate);

            XmlElement xmlYear = xmldoc.CreateElement("iYear");
            XmlText textYear = xmldoc.CreateTextNode(_dtStart.Year.ToString());
            xmlYear.AppendChild(textYear);
            root.AppendChild(xmlYear);

            XmlElement xmlMonth = xmldoc.CreateElement("iMonth");
            XmlText textMonth = xmldoc.CreateTextNode(_dtStart.Month.ToString());
            xmlMonth.AppendChild(textMonth);
            root.AppendChild(xmlMonth);

            XmlElement xmlDay = xmldoc.CreateElement("iDay");
            XmlText textDay = xmldoc.CreateTextNode(_dtStart.Day.ToString());
            xmlDay.AppendChild(textDay);
            root.AppendChild(xmlDay);

            XmlElement xmlWeekDay = xmldoc.CreateElement("wd");
            XmlText textWeekDay = xmldoc.CreateTextNode(((int)_dtStart.DayOfWeek).ToString());
            xmlWeekDay.AppendChild(textWeekDay);
            root.AppendChild(xmlWeekDay);

            XmlElement xmlLang = xmldoc.CreateElement("iLang");
            XmlText textLang = xmldoc.CreateTextNode(((int)_Token.eLang).ToString());
            xmlLang.AppendChild(textLang);
            root.AppendChild(xmlLang);

            XmlElement xmlInterval = xmldoc.CreateElement("iActvInterval");
            XmlText textInterval = xmldoc.CreateTextNode(_iActvInterval.ToString());
            xmlInterval.AppendChild(textInterval);
            root.AppendChild(xmlInterval);

            // Expects table 0 to have iWorkerId and sName columns; the values are written in row
            // order.
            for (int i = 0; i < dsWorkers.Tables[0].Rows.Count; i++)
            {
                XmlElement oWorker = xmldoc.CreateElement("Workers");
                root.AppendChild(oWorker);

                XmlElement xmlWorkerID = xmldoc.CreateElement("iWorkerId");
                XmlText textWorkerID = xmldoc.CreateTextNode(dsWorkers.Tables[0].Rows[i]["iWorkerId"].ToString());
                xmlWorkerID.AppendChild(textWorkerID);
                oWorker.AppendChild(xmlWorkerID);

                XmlElement xmlWorkerName = xmldoc.CreateElement("sName");
                XmlText textWorkerName = xmldoc.CreateTextNode(dsWorkers.Tables[0].Rows[i]["sName"].ToString());
                xmlWorkerName.AppendChild(textWorkerName);
                oWorker.AppendChild(xmlWorkerName);
            }
 
            // One Hour element per slot, using the same start, end and interval as the grid rows,
            // so with start 10, end 20 and interval 30 there are twenty.
            for (DateTime dtTime = _dtStart.AddHours(_iWorkingHoursStart); dtTime < _dtStart.AddHours(_iWorkingHoursEnd); dtTime = dtTime.AddMinutes(_iActvInterval))
            {
                XmlElement oHour = xmldoc.CreateElement("Hour");
                root.AppendChild(oHour);

                XmlElement xmlHour = xmldoc.CreateElement("iHour");
                XmlText textHour = xmldoc.CreateTextNode(dtTime.Hour.ToString());
                xmlHour.AppendChild(textHour);
                oHour.AppendChild(xmlHour);

                XmlElement xmlMinutes = xmldoc.CreateElement("iMinutes");
                XmlText textMinutes = xmldoc.CreateTextNode(dtTime.Minute.ToString());
                xmlMinutes.AppendChild(textMinutes);
                oHour.AppendChild(xmlMinutes);
                
            }

            // One FullHour element per whole hour in the same span, ten for start 10 and end 20,
            // whatever the interval.
            for (DateTime dtTime = _dtStart.AddHours(_iWorkingHoursStart); dtTime < _dtStart.AddHours(_iWorkingHoursEnd); dtTime = dtTime.AddHours(1))
            {
                XmlElement oHour = xmldoc.CreateElement("FullHour");
                root.AppendChild(oHour);

                XmlElement xmlHour = xmldoc.CreateElement("iHour");
                XmlText textHour = xmldoc.CreateTextNode(dtTime.Hour.ToString());
                xmlHour.AppendChild(textHour);
                oHour.AppendChild(xmlHour);
            }


            return xmldoc.OuterXml;
        }

        /// <summary>
        /// Builds the same header from a WorkerSchedule. Date parts come from Schedule.Board.Start
        /// and the worker list from Schedule.Workers. Slot columns are taken from row 0 starting at
        /// column 1, matching the columns sXml(WorkerSchedule) writes.
        /// </summary>
        public string sXmlHeader(GalvaRix.Settings.WorkerSchedule Schedule)
        {
            XmlDocument xmldoc = new XmlDocument();
            XmlDeclaration xmldecl;
            xmldecl = xmldoc.CreateXmlDeclaration("1.0", "utf-8", null);
            XmlElement root;

            root = xmldoc.CreateElement("root");
            xmldoc.InsertBefore(xmldecl, xmldoc.DocumentElement);
            xmldoc.AppendChild(root);

            XmlElement xmlStart = xmldoc.CreateElement("dtStart");
            XmlText textStart = xmldoc.CreateTextNode(Schedule.ToDateTime(Schedule.Board.Start).ToShortDateString());
            xmlStart.AppendChild(textStart);
            root.AppendChild(xmlStart);

            XmlElement xmlEnd = xmldoc.CreateElement("dtEnd");
            XmlText textEnd = xmldoc.CreateTextNode(Schedule.ToDateTime(Schedule.Board.End).ToShortDateString());
            xmlEnd.AppendChild(textEnd);
            root.AppendChild(xmlEnd);

            XmlElement xmlDate = xmldoc.CreateElement("dtDate");
            XmlText textDate = xmldoc.CreateTextNode(Schedule.ToDateTime(Schedule.Board.Start).ToShortDateString());
            xmlDate.AppendChild(textDate);
            root.AppendChild(xmlDate);

            XmlElement xmlYear = xmldoc.CreateElement("iYear");
            XmlText textYear = xmldoc.CreateTextNode(Schedule.ToDateTime(Schedule.Board.Start).Year.ToString());
            xmlYear.AppendChild(textYear);
            root.AppendChild(xmlYear);

            XmlElement xmlMonth = xmldoc.CreateElement("iMonth");
            XmlText textMonth = xmldoc.CreateTextNode(Schedule.ToDateTime(Schedule.Board.Start).Month.ToString());
            xmlMonth.AppendChild(textMonth);
            root.AppendChild(xmlMonth);

            XmlElement xmlDay = xmldoc.CreateElement("iDay");
            XmlText textDay = xmldoc.CreateTextNode(Schedule.ToDateTime(Schedule.Board.Start).Day.ToString());
            xmlDay.AppendChild(textDay);
            root.AppendChild(xmlDay);

            XmlElement xmlWeekDay = xmldoc.CreateElement("wd");
            XmlText textWeekDay = xmldoc.CreateTextNode(((int)Schedule.ToDateTime(Schedule.Board.Start).DayOfWeek).ToString());
            xmlWeekDay.AppendChild(textWeekDay);
            root.AppendChild(xmlWeekDay);

            XmlElement xmlLang = xmldoc.CreateElement("iLang");
            XmlText textLang = xmldoc.CreateTextNode(((int)_Token.eLang).ToString());
            xmlLang.AppendChild(textLang);
            root.AppendChild(xmlLang);

            XmlElement xmlInterval = xmldoc.CreateElement("iActvInterval");
            XmlText textInterval = xmldoc.CreateTextNode(Schedule.ActvInterval.ToString());
            xmlInterval.AppendChild(textInterval);
            root.AppendChild(xmlInterval);

            for (int i = 0; i < Schedule.Workers.Count; i++)
            {
                XmlElement oWorker = xmldoc.CreateElement("Workers");
                root.AppendChild(oWorker);

                XmlElement xmlWorkerID = xmldoc.CreateElement("iWorkerId");
                XmlText textWorkerID = xmldoc.CreateTextNode(Schedule.Workers[i].iWorkerId.ToString());
                xmlWorkerID.AppendChild(textWorkerID);
                oWorker.AppendChild(xmlWorkerID);

                XmlElement xmlWorkerName = xmldoc.CreateElement("sName");
                XmlText textWorkerName = xmldoc.CreateTextNode(Schedule.Workers[i].sName);
                xmlWorkerName.AppendChild(textWorkerName);
                oWorker.AppendChild(xmlWorkerName);
            }

            for (int c = 1; c < Schedule.Board.Rows[0].Cols.Count; c++)
            {
                // Unlike the DataSet overload, only one kind of column is written: Hour with
                // minutes when the interval is 30 or more, otherwise FullHour with the hour only.
                XmlElement oHour = (Schedule.Board.Interval >= 30 ? xmldoc.CreateElement("Hour") : xmldoc.CreateElement("FullHour"));

                root.AppendChild(oHour);

                XmlElement xmlHour = xmldoc.CreateElement("iHour");
                XmlText textHour = xmldoc.CreateTextNode(Schedule.Board.Rows[0].Cols[c].Hour.ToString());
                xmlHour.AppendChild(textHour);
                oHour.AppendChild(xmlHour);

                if (Schedule.Board.Interval >= 30)
                {
                    XmlElement xmlMinutes = xmldoc.CreateElement("iMinutes");
                    XmlText textMinutes = xmldoc.CreateTextNode(Schedule.Board.Rows[0].Cols[c].Minute.ToString());
                    xmlMinutes.AppendChild(textMinutes);
                    oHour.AppendChild(xmlMinutes);
                }
            }

            return xmldoc.OuterXml;
        }

        /// <summary>
        /// Treats two cells as alike when both are empty or both are booked; item and line ids are
        /// not compared.
        /// </summary>
        bool IsSameActivityCell(CWorkerSchudelerBoardCell Cell1, CWorkerSchudelerBoardCell Cell2)
        {
            return Cell1.bIsEmpty == Cell2.bIsEmpty;
        }

    }

 
}
