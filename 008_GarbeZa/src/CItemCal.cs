/*
 * Draws a month calendar of room occupancy into the host WebBrowser and keeps a highlighted
 * current date on it. _LoadPeriod builds XML in one of two ways: from CCalendarRooms_InMemoryList
 * occupancy figures through xmlCalendar, or from a database DataSet. It runs that XML through an
 * XSL stylesheet and writes the HTML into the "Calendar" element, then refreshes the "Months"
 * element and the filter headline. The public period methods call _LoadPeriod first and SetDate
 * afterwards, because SetDate restyles cells that exist only once the new HTML is in place.
 * m_cdtDate holds the current date that all of these share, and FilterBySubItem and
 * RemoveFilterBySubItem only change state that the next load reads.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Data;
using System.Xml;
using System.Xml.Xsl;
using System.IO;

using EZdb;
using EldeTro;
using EZMisc;
using CalvoNix;
using GarbeZa.MyClasses;

namespace GarbeZa
{
	/// <summary>
	/// Handles item calendar
	/// </summary>
	public class CItemCal
	{
		/// <summary>
		/// Read from the token on each access, so a change of item in _Token shows up on the next
		/// load without rebuilding this object.
		/// </summary>
		short _iItemId { get{ return _Token.iItemId; } }
        public bool bFilterBySubItem { get { return _bFilterBySubItem; } }
        public int iFilterBySubItem { get { return _iFilterBySubItem; } }

		private CDateTime m_cdtDate;
		/// <summary>
		/// Scratch holder reused by SetDate(string) to turn text into a DateTime.
		/// </summary>
		private CDateTime _cdtTmp;
		private WebBrowser m_WebBrowser;
		private CInfoToken _Token;
        private CMdb _mdb;
        private string _sXmlXslDir = "";
		private string _sImagesDir = "";
        /// <summary>
        /// Sub-item id used to narrow occupancy; 0 means no filter, since _LoadPeriod only narrows
        /// the room count when this is above 0.
        /// </summary>
        private int _iFilterBySubItem;
        private bool _bFilterBySubItem;
        /// <summary>
        /// Created on first use in _LoadPeriod and kept for later loads; it is refilled on each
        /// load.
        /// </summary>
        private CCalendarRooms_InMemoryList _InMemoryList;
        private EldeTro.eLang_t _eLang;
        private CSubItemList _lstSubItems;

		/// <summary>
		/// Private so that callers must supply the browser, token and database objects.
		/// </summary>
		private CItemCal()
		{ }

		public CItemCal(WebBrowser a_WebBrowser, CInfoToken a_Token, CMdb a_mdb, CSubItemList lstSubItems)
		{
			m_WebBrowser = a_WebBrowser;
			m_cdtDate = new CDateTime();
			_cdtTmp = new CDateTime();
            _Token = a_Token;
            _mdb = a_mdb;
			_sXmlXslDir = a_Token.sXmlXsl_Dir(_Token.eLang);
			_sImagesDir =a_Token.sImagesDir ;
            _eLang = a_Token.eLang;
            // Starts on the current day; nothing is drawn until one of the load methods runs.
            m_cdtDate.SetDate(dt.Now());
            _lstSubItems = lstSubItems;
            
        }
        
        public void LoadPrevPeriod(bool bHeadOffice)
		{
			DateTime dtDate = m_cdtDate.dtDate.AddMonths(-1);
            if (_Token.eUserPermission == eUserPermission_t.Clerk)
            {
                // Applies to a clerk whose parent item has this parameter set to the text "True":
                // a target more than eight days before now is replaced by today. For example,
                // stepping back from a date two months ahead stays in the future and is left
                // alone.
                if (_mdb.GetParam(_Token.iParentItemId, "bClerkCanNotSeeBackwards") == "True")
                {
                    if (dtDate < DateTime.Now.AddDays(-8))
                        dtDate = Convert.ToDateTime(DateTime.Now.ToShortDateString());
                }
            }
			// Drawing comes before SetDate, because SetDate looks up cells in the HTML just
			// produced.
			_LoadPeriod(bHeadOffice, dtDate);
            SetDate(dtDate);
        }
        
        public void LoadNextPeriod(bool bHeadOffice)
		{
			// No clerk limit applies when moving forward.
			DateTime dtDate = m_cdtDate.dtDate.AddMonths(1);
			_LoadPeriod(bHeadOffice, dtDate);
            SetDate(dtDate);
        }
        
        public void LoadPeriod(bool bHeadOffice, DateTime dt)
        { _LoadPeriod(bHeadOffice, dt); SetDate(dt); }

        public void Refresh(bool bHeadOffice)
        { _LoadPeriod(bHeadOffice, m_cdtDate.dtDate); SetDate(dtDate); }

        /// <summary>
        /// Moves the highlight: the old current cell loses its border, today's cell gets one border
        /// colour and the new current cell another. Cells are found by the id "Cell;" plus the date
        /// text, and a cell that is not on the page is skipped.
        /// </summary>
        public void SetDate(DateTime dtDate)
		{
			HtmlElement oCell;
            string sStyle,sDate;
			string sBorder = "";

			// Return Back On Time Picture
			sDate = CMyDate.Format(this.dtDate);
			oCell = m_WebBrowser.Document.GetElementById("Cell;" + sDate);
			if(oCell != null)
			{
				sStyle = oCell.Style;
				// The replace is case-sensitive and renames each "BORDER" so that declaration is
				// no longer a known CSS property, and the old highlight stops showing.
				sStyle = sStyle.Replace("BORDER", "BORDERxxx"); // Change "BORDER:..." to "BORDERxxx"
                oCell.Style = sStyle;
			}
            
            // Set Picture Of Today
            CDateTime cdt = new CDateTime();
            cdt.SetDate(System.DateTime.Now);
            // Today's cell id text comes from CDateTime.sDate, while the current-date cells use
            // CMyDate.Format; a cell is found only when that text equals the date part of its id.
            string sDateDD_MM_YY = cdt.sDate;
            oCell = m_WebBrowser.Document.GetElementById("Cell;" + sDateDD_MM_YY);
            if(oCell != null)
            {
                sStyle = oCell.Style;
                sBorder = ";border:3px solid #c7ebeb";
                // Appended rather than replaced, so the cell keeps its other styles; if today is
                // also the current date, both borders are appended and the later one applies.
                sStyle += sBorder;
                oCell.Style = sStyle;
            }

            // Set Picture Of Current Date
            sBorder = ";border:3px solid #ded5ff";
			// From here on, this.dtDate returns the new date.
			m_cdtDate.SetDate(dtDate);
			sDate = CMyDate.Format(this.dtDate);
			oCell = m_WebBrowser.Document.GetElementById("Cell;" + sDate);
			if(oCell != null)
			{
				sStyle = oCell.Style;
				sStyle += sBorder;
                oCell.Style = sStyle;
			}
		}

		/// <summary>
		/// Parses the text through _cdtTmp and then highlights as in the DateTime overload; the
		/// text must be in a form that CDateTime.SetDate(string) accepts.
		/// </summary>
		public void SetDate(string sDate)
		{
			_cdtTmp.SetDate(sDate);
			SetDate(_cdtTmp.dtDate);
		}
		
		public string sDate 
		{
			get { return m_cdtDate.sDate; }
		}

		public DateTime dtDate 
		{
			get { return m_cdtDate.dtDate; }
		}

		/// <summary>
		/// Redraws the current month without moving the highlight.
		/// </summary>
		public void LoadItem(bool bHeadOffice)
		{
			_LoadPeriod(bHeadOffice, m_cdtDate.dtDate);
		}
        
        private void _LoadPeriod(bool bHeadOffice, DateTime dtDate)
		{
            string sPath;
            string sCalendar;
            string sXml = "";
            StringWriter sw = new StringWriter(new StringBuilder());
            CDateTime cdt = new CDateTime();

            cdt.SetDate(dtDate);

			XmlDataDocument xmlDoc;
			int iRoomQty = 0;
            int iFirstDayOfWeek = 1;
            
            try
            {
                // FirstDayOfWeek comes from the parent item's parameters; a missing or non-numeric
                // value falls into the catch, and the week then uses 1.
                iFirstDayOfWeek = System.Convert.ToInt32(_mdb.GetParam(
                    _Token.GetItem(_iItemId).iParentItemId,
                     "FirstDayOfWeek"));
            }
            catch
            {
                iFirstDayOfWeek = 1; // Available values 1 or 2
            }
                            

            try
            {
                // Keeps the database connection open across the queries below; the finally block
                // turns this off even when a step throws.
                _mdb.bKeepConnOpen = true;
                sPath = XslFactory.XmlXslPath(_Token, _mdb, _Token.eLang, "ItemCalendar.xsl");
				xmlDoc = new XmlDataDocument();

                // ------------ Build DataSet For Specified _iItemId, Month, Year, RoomQty
                dt.Now();
                // First day of the current month, so any date in the current or a later month can
                // take the in-memory path, while earlier months read from the database.
                DateTime dtToday = Convert.ToDateTime(DateTime.Now.Year + "-" + DateTime.Now.Month + "-01");
                
                // Bit 1 of the license type selects the in-memory occupancy list.
                if ((_Token.iLicenseType & 1) > 0 && dtDate >= dtToday)
                {
                    if (_InMemoryList == null)
                        _InMemoryList = new CCalendarRooms_InMemoryList(_Token, _mdb, _lstSubItems);
                    CRoomsBoardFilter filter;
                    Array aMonthOcc;
                    try
                    {
                        // Refilled on every load, so the figures reflect the database at the time
                        // of drawing.
                        _InMemoryList.Fill();

                        filter = new CRoomsBoardFilter();
                        filter.iItemBranchId = _Token.iItemBranchId;
                        filter.iSubItemId = _iFilterBySubItem;
                        aMonthOcc = _InMemoryList.aCalendar(bHeadOffice,_iItemId, dtDate, filter);

                        // If this block fails, sXml stays empty; LoadXml below then throws and the
                        // outer handler logs the error.
                        sXml = xmlCalendar(aMonthOcc, dtDate, iFirstDayOfWeek);
                    }
                    catch (Exception ex)
                    {
                        CLogger.LogErr("CItemCal.LoadCal", ex);
                    }
                }
                else
                {
                    // A sub-item filter counts only that sub-item's rooms; otherwise head office
                    // passes item 0 together with the branch.
                    if(_iFilterBySubItem > 0)
                        iRoomQty = _mdb.RoomQty(_iFilterBySubItem);
                    else
                        iRoomQty = _mdb.RoomQty(_Token.bHeadOffice ? Convert.ToInt16(0) : _iItemId, _Token.iItemBranchId); // Hotel RoomQty
                    DataSet ds = _mdb.dsItemCalendar(_Token.bHeadOffice, (int)_iItemId, dtDate, iRoomQty, iFirstDayOfWeek, _Token.iItemBranchId, _iFilterBySubItem);
                    sXml = CData.xmlCalendar(_mdb, _Token.bHeadOffice, ds, dtDate, iFirstDayOfWeek, _Token.eLang);
                }
			
				// This second count ignores the sub-item filter; for an item with no rooms, a
				// bActivitiesOnly flag is inserted right after the root tag for the stylesheet.
				iRoomQty = _mdb.RoomQty(_Token.bHeadOffice ? Convert.ToInt16(0) : _Token.iItemId);
				if(iRoomQty == 0)
					sXml = sXml.Replace("<root>", "<root><bActivitiesOnly>1</bActivitiesOnly>");
				xmlDoc.LoadXml(sXml);
						
				XslCompiledTransform objXsl = new XslCompiledTransform();
				dt.Now();
				objXsl.Load(sPath);
				objXsl.Transform(xmlDoc, null, sw);
                sCalendar = sw.ToString();

                // Script hooks in the stylesheet output are rewritten to call the host application
                // through window.external.
                sCalendar = sCalendar.Replace("Item_Click(this)", "window.external.Item_Click(this.id)");
                sCalendar = sCalendar.Replace("bt_Click(", "window.external.bt_Click(");
                //Images/
                sCalendar = sCalendar.Replace("Images", _sImagesDir);

                m_WebBrowser.Document.GetElementById("Calendar").InnerHtml = sCalendar;
            }
            catch (Exception ex)
            {                
                // The XML is logged with the error to show what the stylesheet received.
                CLogger.LogErr("_LoadPeriod, sXML: " + sXml, ex);
            }
            finally
            {
                _mdb.bKeepConnOpen = false;
            }


            // ---------- Load Calendar Months
            LoadMonths(dtDate);
            SetFilterByHeadLine();
        }

        /// <param name="dtDate">Calendar Month And Year</param>
        /// <param name="iFirstDayOfWeek">If 1 then the week starts on Sunday, otherwise on Monday</param>
        private string xmlCalendar(Array aMonthOcc, DateTime dtDate, int iFirstDayOfWeek)
        {
            // Builds the XML for the calendar stylesheet: one DayWeek per cell, grouped seven to a
            // week, with padding days before the 1st followed by one cell per entry in aMonthOcc.
            DataView dv;
            DateTime dtFirstDay, dtLastDayInMonth;
            DateTime dtMonthFirstDay;

            CDateTime cdt = new CDateTime();
            // Midnight on the first of the requested month; dtLastDayInMonth is the day before the
            // next first, for example the 30th for a 30-day month.
            dtMonthFirstDay = Convert.ToDateTime(dtDate.ToString("yyyy-MM-01"));
            dtLastDayInMonth = dtMonthFirstDay.AddMonths(1).AddDays(-1);

            cdt.SetDate(dtDate);
            cdt.SetFirstDayOfMonth();
            dtFirstDay = cdt.dtDate;
            dtFirstDay = dtFirstDay.AddMonths(1);

            if (iFirstDayOfWeek == 1)
            {
                cdt.SetSunday();
            }
            else
            {
                // The grid starts at the day cdt reports after moving to Sunday or Monday
                // according to iFirstDayOfWeek; the days from there up to the 1st become padding
                // cells.
                cdt.SetMonday();
            }
            dtFirstDay = cdt.dtDate;

            // ------ Catch All Holidays In This Month
            dv = _mdb.dvHolidays(_Token, _iItemId, dtMonthFirstDay, dtLastDayInMonth);

            // One slot per entry of aMonthOcc, preset to "-", which means no holiday.
            Array aMonthHoliday = Array.CreateInstance(typeof(string), aMonthOcc.Length);
            for (int i = 0; i < aMonthHoliday.Length; i++)
                aMonthHoliday.SetValue("-", i);
            for (int i = 0; i < dv.Count; i++)
            {
                DateTime dtHolidayStart = Convert.ToDateTime(dv[i]["dtStart"]);
                DateTime dtHolidayEnd = Convert.ToDateTime(dv[i]["dtEnd"]);
                // Each holiday is walked day by day, and only days inside the requested month are
                // kept, so a holiday crossing a month edge is clipped; idx is the number of days
                // since the 1st, so the 15th gives 14.
                for (DateTime dt = dtHolidayStart; dt <= dtHolidayEnd; dt = dt.AddDays(1))
                {
                    if (dt.Month == dtDate.Month && dt.Year == dtDate.Year)
                    {
                        int idx = (dt - dtMonthFirstDay).Days;
                        string sHolidayDesc = dv[i]["sDesc"].ToString();
                        // Empty descriptions leave "-", so such a day is not flagged; where
                        // holidays overlap, the later row wins.
                        if (sHolidayDesc.Length > 0)
                            aMonthHoliday.SetValue(sHolidayDesc, idx);
                    }
                }
            }


            StringBuilder sb;

            int iIdx = 0;
            int iRemainder = 0;
            string sYearMonth = "";
            sb = new StringBuilder();
            try
            {                
                //--  Start Building Xml For XSL
                iIdx = 0;
                iRemainder = 0;

                sb.Append("<root>");
                //-- Add <dir> Bit (1 Is Left To Right) (0 Is Right To Left(Hebrew))
                sb.Append("<dir>");
                sb.Append((_Token.eLang == EldeTro.eLang_t.Heb) ? "0" : "1");
                sb.Append("</dir>");
                //-- Add <iLang> Bit (1 Is English) (0 Is Hebrew)
                sb.Append("<iLang>");
                sb.Append(((int)(_Token.eLang)).ToString());
                sb.Append("</iLang>");

                // -------  Add Today Date To Make It Possible To Set Calendar To Today
                sb.Append("<dtDate>");
                // ToShortDateString follows the current culture, so the stylesheet receives the
                // date in the local format.
                sb.Append(dtDate.ToShortDateString());
                sb.Append("</dtDate>");
                // ---  Add Previous month And Next Month
                sb.Append("<iMonth>");
                sb.Append(dtDate.Month.ToString());
                sb.Append("</iMonth>");
                sb.Append("<iYear>");
                sb.Append(dtDate.Year.ToString());
                sb.Append("</iYear>");

                sb.Append("<iFirstDayOfWeek>");
                sb.Append(iFirstDayOfWeek.ToString());
                sb.Append("</iFirstDayOfWeek>");

                // ------------ Add Previous Days (In Several Weeks)
                for (DateTime dt = dtFirstDay; dt < Convert.ToDateTime(dtDate.ToString("yyyy-MM-01")); dt = dt.AddDays(1))
                {
                    iIdx += 1;
                    // iIdx counts cells from 1; remainder 1 opens a week and 0 closes it, so cells
                    // 1 to 7 form the first week and 8 to 14 the second.
                    Math.DivRem(iIdx, 7, out iRemainder);
                    if (iRemainder == 1)
                        sb.Append("<week>");
                    sb.Append("<DayWeek>");
                    sb.Append("<dtShort>"); sb.Append(dt.ToShortDateString() + "</dtShort>");
                    sb.Append("<dtMDY>"); sb.Append(dt.ToString("MM/dd/yyyy") + "</dtMDY>");
                    sYearMonth = dt.ToString("dd/MM/yyyy");
                    // Pads a single-digit day (slash at index 1) and then a single-digit month
                    // (second slash at index 4) with a zero, so d/M/yyyy text becomes dd/MM/yyyy.
                    if (sYearMonth.Length < 10)
                    {
                        int i = sYearMonth.IndexOf("/");
                        if (i == 1)
                            sYearMonth = "0" + sYearMonth;
                        i = sYearMonth.IndexOf("/", i + 1);
                        if (i == 4)
                            sYearMonth = sYearMonth.Substring(0, 3) + "0" + sYearMonth.Substring(3);
                    }
                    sb.Append("<dtDMY>"); sb.Append(sYearMonth); sb.Append("</dtDMY>");
                    // Padding cells carry vacancy 0, day 0 and no holiday; iDayMonth 0 is what
                    // sets them apart from real days.
                    sb.Append("<iVacancy>"); sb.Append(0.ToString()); sb.Append("</iVacancy>");
                    sb.Append("<iDayMonth>"); sb.Append(0.ToString()); sb.Append("</iDayMonth>");
                    bool bIsHoliday = false;
                    sb.Append("<bHoliday>"); sb.Append((bIsHoliday) ? 1.ToString() : 0.ToString()); sb.Append("</bHoliday>");
                    sb.Append("<sHoliday>"); sb.Append(""); sb.Append("</sHoliday>");
                    // Set bit To Convert Date Format In <dt></dt> Element According To <iLang>
                    sb.Append("<iLang>"); sb.Append(((int)_Token.eLang).ToString()); sb.Append("</iLang>");

                    sb.Append("</DayWeek>");
                    if (iRemainder == 0)
                        sb.Append("</week>");
                }

                // ------------ Add Days For Specified Month
                for (int idx = 0; idx < aMonthOcc.Length; idx++)
                {
                    // Entry idx is day idx+1 of the month, and its value in aMonthOcc becomes
                    // iVacancy.
                    DateTime dt = Convert.ToDateTime(dtDate.ToString("yyyy-MM-01")).AddDays(idx);
                    iIdx += 1;
                    Math.DivRem(iIdx, 7, out iRemainder);
                    if (iRemainder == 1)
                        sb.Append("<week>");
                    sb.Append("<DayWeek>");
                    sb.Append("<dtShort>"); sb.Append(dt.ToShortDateString() + "</dtShort>");
                    sb.Append("<dtMDY>"); sb.Append(dt.ToString("MM/dd/yyyy") + "</dtMDY>");
                    sYearMonth = dt.ToString("dd/MM/yyyy");
                    if (sYearMonth.Length < 10)
                    {
                        int i = sYearMonth.IndexOf("/");
                        if (i == 1)
                            sYearMonth = "0" + sYearMonth;
                        i = sYearMonth.IndexOf("/", i + 1);
                        if (i == 4)
                            sYearMonth = sYearMonth.Substring(0, 3) + "0" + sYearMonth.Substring(3);
                    }
                    sb.Append("<dtDMY>"); sb.Append(sYearMonth); sb.Append("</dtDMY>");
                    sb.Append("<iVacancy>"); sb.Append(aMonthOcc.GetValue(idx).ToString()); sb.Append("</iVacancy>");
                    sb.Append("<iDayMonth>"); sb.Append(dt.Day.ToString()); sb.Append("</iDayMonth>");
                    bool bIsHoliday = (aMonthHoliday.GetValue(idx).ToString() != "-");
                    string sHoliday = aMonthHoliday.GetValue(idx).ToString();
                    sb.Append("<bHoliday>"); sb.Append((bIsHoliday) ? 1.ToString() : 0.ToString()); sb.Append("</bHoliday>");
                    sb.Append("<sHoliday>"); sb.Append(sHoliday); sb.Append("</sHoliday>");
                    // Set bit To Convert Date Format In <dt></dt> Element According To <iLang>
                    sb.Append("<iLang>"); sb.Append(((int)_Token.eLang).ToString()); sb.Append("</iLang>");

                    sb.Append("</DayWeek>");
                    if (iRemainder == 0)
                        sb.Append("</week>");
                }


                // Closes a partly filled last week. For example, 3 padding cells plus 31 days give
                // 34 cells, remainder 6, so one closing tag is added here.
                Math.DivRem(iIdx, 7, out iRemainder);
                if (iRemainder != 0)
                    sb.Append("</week>");
                sb.Append("</root>");
            }
            catch (Exception ex)
            {
                // The returned text then carries this marker after whatever XML was already built,
                // and the error is logged.
                sb.Append("DB_Error: ");
                CLogger.LogErr("xmlCalendar", ex);
            }
            finally
            {
                _mdb.Dispose();
            }
            return sb.ToString();
        }

        /// <summary>
        /// Fills the "Months" element from the database's months XML through CalendarMonths.xsl,
        /// with the same click and image rewrites as the calendar; a failure is only logged and
        /// leaves the element as it was.
        /// </summary>
        private void LoadMonths(DateTime dtDate)
        {
            try
            {
                string sPath;
                string s;
                string sXml;
                StringWriter sw = new StringWriter(new StringBuilder());

                sPath = XslFactory.XmlXslPath(_Token, _mdb, _Token.eLang, "CalendarMonths.xsl");
                XmlDataDocument xmlDoc = new XmlDataDocument();
                sXml = _mdb.xmlItemCalendarMonths(dtDate);
                xmlDoc.LoadXml(sXml);
                XslCompiledTransform objXsl = new XslCompiledTransform();
                objXsl.Load(sPath);
                objXsl.Transform(xmlDoc, null, sw);
                s = sw.ToString();
                s = s.Replace("Item_Click(this)", "window.external.Item_Click(this.id)");
                //Images/
                s = s.Replace("Images", _sImagesDir);
                m_WebBrowser.Document.GetElementById("Months").InnerHtml = s;
            }
            catch (Exception ex)
            {
                CLogger.LogErr("LoadMonths", ex);
            }

        }

        /// <summary>
        /// Shows or clears the remove-filter button and the headline that names the filtered
        /// sub-item; a missing element throws inside the try and is only logged.
        /// </summary>
        private void SetFilterByHeadLine()
        {
            try
            {
                HtmlElement oDiv_bt_button;
                HtmlElement oDiv_headline;
                if (bFilterBySubItem)
                {
                    oDiv_bt_button = m_WebBrowser.Document.GetElementById("btCalendarRemoveFilterBy");
                    // Clicking the button calls the host's Item_Click with the button's id.
                    string sDiv_bt_button = @"<img src=""Images/Theme/btRemoveFilterCalendar.png"" onClick=""window.external.Item_Click('btCalendarRemoveFilterBy');"" title='הסר סינון' />";
                    // Here only "Images/" is replaced, so _sImagesDir stands in for both the
                    // folder name and its slash.
                    sDiv_bt_button = sDiv_bt_button.Replace("Images/", _sImagesDir);
                    oDiv_bt_button.InnerHtml = sDiv_bt_button;

                    oDiv_headline = m_WebBrowser.Document.GetElementById("CalendarFilterByHeadline");
                    string sDiv_headline;
                    // Hebrew uses a fixed phrase around the sub-item name; other languages build
                    // the headline from translated words.
                    if (_eLang == EldeTro.eLang_t.Heb)
                        sDiv_headline = @"תפוסת " + _mdb.SubItemName(_iFilterBySubItem) + " בלבד";
                    else
                        sDiv_headline = _mdb.Translate("Occupation of", _eLang) + " " + _mdb.SubItemName(_iFilterBySubItem) + " " + _mdb.Translate("Only", _eLang);
                        oDiv_headline.InnerHtml = sDiv_headline;

                }
                else
                {
                    oDiv_bt_button = m_WebBrowser.Document.GetElementById("btCalendarRemoveFilterBy");
                    string sDiv_bt_button = "";
                    oDiv_bt_button.InnerHtml = sDiv_bt_button;

                    oDiv_headline = m_WebBrowser.Document.GetElementById("CalendarFilterByHeadline");
                    string sDiv_headline = "";
                    oDiv_headline.InnerHtml = sDiv_headline;
                }
            }
            catch (Exception ex)
            {
                CLogger.LogErr("SetFilterByHeadLine", ex);
            }
        }

        /// <summary>
        /// Shows the vacancy report for the given range in a modal form, built from the database
        /// XML and VacancyRpt.xsl; it returns only when the form is closed.
        /// </summary>
        public void VacancyRpt(DateTime dtStart,DateTime dtEnd)
		{
			frmSimpleHtml frm = new frmSimpleHtml(_Token);
			frm.sTitle = _mdb.Translate("VacancyRpt", _Token.eLang);
			string sPath = XslFactory.XmlXslPath(_Token, _mdb, _Token.eLang, "VacancyRpt.xsl");
			frm.sXslPath = sPath;
			frm.sXML = _mdb.xmlVacancyRpt(_Token.bHeadOffice, _Token.iItemId, dtStart, dtEnd);
			frm.LoadHtml(500, 360, _mdb);
			frm.ShowDialog();
		}

        /// <summary>
        /// Only stores the filter; the calendar changes on the next load, when _LoadPeriod passes
        /// the id to the occupancy query and SetFilterByHeadLine shows the headline.
        /// </summary>
        public void FilterBySubItem(int iSubItemId) 
        {
            _iFilterBySubItem = iSubItemId;
            _bFilterBySubItem = true;
        }

        public void RemoveFilterBySubItem() 
        { 
            // Zero is the no-filter value that the load path checks for.
            _iFilterBySubItem = 0;
            _bFilterBySubItem = false;
        }
    }
}
