/*
 * Turns a report name into one or more HTML windows. Every OpenRpt overload ends in the one taking
 * Token, mdb, a date range and sParams, which calls asXmlRpt and opens one modeless frmSimpleHtml
 * per XML document it returns. asXmlRpt picks the builder and the XSL by report name, reading ids
 * from sParams by position through iParam and sParam, and falls back to xmlNamedQuery for any name
 * it does not list. xmlNamedQuery is also used by COpenForms for the item list, so its XML shape
 * is shared with the screens.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using CalvoNix;
using EldeTro;
using EZdb;
using EZMisc;
using GarbeZa;

namespace MidaLia.MyClasses
{
    /// <summary>
    /// Opens the report its name says: asks the range when the caller gives none, builds the XML
    /// with the report's builder (CStatRpts, CLocalMdb, CRoomCalendar, GalvaRix) or, for a plain
    /// list, with the named query of the report's name (Queries/&lt;name&gt;.sql, values as
    /// parameters), and shows it through frmSimpleHtml with its XSL.
    /// sParams carries the caller's ids joined by ';' (e.g. "iItemId;iOrderId").
    /// </summary>
    public static class COpenRpts
    {
        /// <summary>The reports of one day: their range is asked as one date.</summary>
        private static readonly string[] _asOneDay = { "Cleanings", "CleaningsTotals", "DailyServices", "kitchen", "DailyDinningRoom", "CheckInLabes" };

        /// <summary>
        /// Asks the range first; a cancelled picker opens nothing, and no ids are passed.
        /// </summary>
        public static void OpenRpt(CSettings Settings, string sRpt)
        {
            frmChooseRange f = new frmChooseRange(Settings.Token, Settings.mdb);
            if (Array.IndexOf(_asOneDay, sRpt) >= 0) f.bOneDateOnly = true;
            if (f.ShowDialog() != DialogResult.OK) return;
            OpenRpt(Settings.Token, Settings.mdb, sRpt, f.dtStart, f.dtEnd, "");
        }

        /// <summary>A report of one line: iId is the line's id (the group-timing report: the activity's extras line).</summary>
        public static void OpenRpt(CSettings Settings, string sRpt, int iId)
        {
            // Today to tomorrow is only a placeholder range; the id is passed as the first sParams
            // field, where iParam(asParams, 0) reads it.
            OpenRpt(Settings.Token, Settings.mdb, sRpt, DateTime.Today, DateTime.Today.AddDays(1), iId.ToString());
        }

        public static void OpenRpt(CSettings Settings, string sRpt, DateTime dtStart, DateTime dtEnd)
        {
            OpenRpt(Settings.Token, Settings.mdb, sRpt, dtStart, dtEnd, "");
        }

        public static void OpenRpt(CSettings Settings, string sRpt, DateTime dtStart, DateTime dtEnd, string sParams)
        {
            OpenRpt(Settings.Token, Settings.mdb, sRpt, dtStart, dtEnd, sParams);
        }

        public static void OpenRpt(CInfoToken Token, CMdb mdb, string sRpt, DateTime dtStart, DateTime dtEnd)
        {
            OpenRpt(Token, mdb, sRpt, dtStart, dtEnd, "");
        }

        /// <summary>
        /// Shared by all overloads; either shows the "No data" message or opens one window per XML
        /// document.
        /// </summary>
        public static void OpenRpt(CInfoToken Token, CMdb mdb, string sRpt, DateTime dtStart, DateTime dtEnd, string sParams)
        {
            string sXsl;
            string[] asXml = asXmlRpt(Token, mdb, sRpt, dtStart, dtEnd, sParams, out sXsl);
            if (asXml == null)
            {
                // A null result covers both an empty report and a failed query.
                CMsg.Show(Token, mdb.Translate("No data", Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            foreach (string sXml in asXml)
            {
                frmSimpleHtml F = new frmSimpleHtml(Token);
                F.sTitle = mdb.Translate(sRpt, Token.eLang);
                F.sRptName = sRpt;
                F.sXslPath = XslFactory.XmlXslPath(Token, mdb, Token.eLang, sXsl);
                F.sXML = sXml;
                F.eType = eSimpleHtml_t.eSimpleHtml_Print;
                // Excel export is enabled for every report window.
                F.bXlsExport = true;
                F.LoadHtml(0, 0, mdb);
                // The flag is set after LoadHtml and before Show, so the window opens modeless and
                // stays open beside the caller.
                F.bIsNotDialog = true;
                F.Show();
            }
        }

        /// <summary>
        /// The report's XML documents (one per page; most reports have one) and, in sXsl, the name of
        /// the XSL that shows them; null when the report has nothing to show.
        /// </summary>
        public static string[] asXmlRpt(CInfoToken Token, CMdb mdb, string sRpt, DateTime dtStart, DateTime dtEnd, string sParams, out string sXsl)
        {
            // A null sParams becomes one empty field, so iParam and sParam fall back to 0 or the
            // item id instead of failing.
            string[] asParams = (sParams ?? "").Split(';');
            bool bHeadOffice = Token.bHeadOffice;
            short iItemId = Token.iItemId;
            string sRptName = mdb.Translate(sRpt, Token.eLang);
            string sXml = null;
            // The default XSL; only the group-timing, cleaning and check-in label reports set
            // another one.
            sXsl = "Rpt.xsl";

            switch (sRpt)
            {
                case "RptServices":
                    sXml = CLocalMdb.xmlRptServices(Token, mdb, bHeadOffice, iItemId, sRpt, sRptName, dtStart, dtEnd);
                    break;
                case "DailyServices":
                    // Exactly one day from midnight of dtStart, whatever dtEnd holds.
                    sXml = CLocalMdb.xmlRptServices(Token, mdb, bHeadOffice, iItemId, sRpt, sRptName, dtStart.Date, dtStart.Date.AddDays(1));
                    break;
                case "RptExtraOrders":
                    // Field 0 of sParams picks the item (default: the current item) and field 1 is
                    // passed as the second value; e.g. "3;17" gives item 3 and 17.
                    sXml = CLocalMdb.xmlRptExtraOrders(Token, mdb, sParam(asParams, 1), bHeadOffice, sParam(asParams, 0, iItemId), sRpt, sRptName, dtStart, dtEnd);
                    break;
                case "AptMng":
                    sXml = CLocalMdb.xmlAptMng(Token, mdb, bHeadOffice, iItemId, sRpt, sRptName, dtStart, dtEnd);
                    break;
                case "RptInventory":
                    sXml = CLocalMdb.XmlRptInventory(Token, mdb, iItemId, sRpt, sRptName);
                    break;
                case "ID_Hotel":
                    sXml = CLocalMdb.Xml_ID_Hotel(Token, mdb, iItemId, Token.iItemBranchId, sRpt, sRptName);
                    break;
                case "RptOffLineToOnLine":
                    sXml = CLocalMdb.XmlRptOffLineToOnLine(Token, mdb, dtStart, dtEnd);
                    break;
                case "RptResSummary":
                    sXml = CStatRpts.xmlRptResSummary(Token, mdb, sParam(asParams, 0, iItemId), iParam(asParams, 1), eOrderLineType_t.Reservation, sRptName);
                    break;
                case "RptActivities_GroupTiming":
                    {
                        Dictionary<short, EldeTro.Cache.bxServiceWorkers> lstWorkers = null;
                        string s = "";
                        // The report of one activity line (its extras line id in sParams): the range is not used.
                        if (CStatRpts.xmlRptActivities_OLD(Token, 0, false, bHeadOffice, new CDBInterface(mdb), mdb, iItemId, sRptName, dtStart, dtEnd, Token.eLang, iParam(asParams, 0), sRpt, ref s, ref lstWorkers))
                            sXml = s;
                        sXsl = "RptActivitiesByLines.xsl";
                    }
                    break;
                case "RptServiceWorkers":
                    {
                        // The month of this year the page names (0: the current month).
                        int iMonth = iParam(asParams, 0);
                        DateTime dtMonth = new DateTime(DateTime.Today.Year, iMonth > 0 ? iMonth : DateTime.Today.Month, 1);
                        int iWeekendDays = 0;
                        for (int i = 1; i < 8; i++)
                            if (mdb.GetParam(iItemId, "bWeekend_" + i) == true.ToString()) iWeekendDays += Convert.ToInt32(Math.Pow(2, i - 1));
                        // The range is the whole calendar month, e.g. month 2 gives the 1st of
                        // February to the 1st of March of this year.
                        sXml = CStatRpts.xmlRptActivities_AttendantSummary(Token, bHeadOffice, mdb, iItemId, sRptName, dtMonth, dtMonth.AddMonths(1), Token.eLang, iWeekendDays);
                    }
                    break;
                case "CheckInLabes":
                    sXsl = "Rpt.xsl";
                    // Returns the builder's documents directly, so several label pages can open;
                    // this bypasses the empty check at the end.
                    return CStatRpts.RptCheckInLabels(bHeadOffice, mdb, iItemId, Token.iItemBranchId, sRptName, dtStart, Token.eLang);
                case "RptMarketingLines":
                    sXml = CStatRpts.xmlRptMarketingMgr(Token, mdb, bHeadOffice, sParam(asParams, 0, iItemId), sRptName, dtStart, dtEnd);
                    break;
                case "MonthStatistics":
                    sXml = CStatRpts.xmlOccupancyRptGroupBy(bHeadOffice, mdb, iItemId, CStatRpts.eGroupBy_t.MainItems, sRptName, dtStart, dtEnd, Token.eLang);
                    break;
                case "kremmer":
                    sXml = CStatRpts.xmlIncomeRptGroupBy(bHeadOffice, mdb, iItemId, CStatRpts.eGroupBy_t.MainItems, sRptName, dtStart, dtEnd, Token.eLang);
                    break;
                case "IncomeFactory":
                    sXml = CStatRpts.xmlIncome_Detailed_GroupByOrder(Token, bHeadOffice, mdb, iItemId, sRptName, dtStart, dtEnd, Token.eLang);
                    // The page may ask for one order's lines: "iOrderId=n".
                    if (sXml != null && (sParams ?? "").StartsWith("iOrderId="))
                    {
                        XmlDocument x = new XmlDocument();
                        x.LoadXml(sXml);
                        List<XmlNode> lstOther = new List<XmlNode>();
                        // Substring(9) takes the text after "iOrderId=", e.g. "iOrderId=57" keeps
                        // only Table rows whose iOrderId is 57; text that is not a number parses
                        // as 0. Rows without an iOrderId element are not matched by != and stay in
                        // the report.
                        foreach (XmlNode n in x.SelectNodes("/*/Table[iOrderId != '" + iParam(new[] { sParams.Substring(9) }, 0) + "']")) lstOther.Add(n);
                        // The matches are collected first and removed afterwards, so the node list
                        // is not changed while it is being read.
                        foreach (XmlNode n in lstOther) n.ParentNode.RemoveChild(n);
                        sXml = x.OuterXml;
                    }
                    break;
                case "Cleanings":
                case "CleaningsTotals":
                    {
                        // One calendar serves both reports; only the mode differs, which decides
                        // the per-room detail or the totals.
                        eRoomCalMode_t eMode = sRpt == "Cleanings" ? eRoomCalMode_t.Cleaning : eRoomCalMode_t.CleaningTotalRpt;
                        CRoomCalendar Cal = new CRoomCalendar(Token, mdb, eMode);
                        Cal.Init(dtStart, ePeriod_t.Daily, eMode);
                        // Init, Fill and FillCleanings run in this order over the single day at
                        // dtStart before the XML is read.
                        Cal.Fill(dtStart);
                        Cal.FillCleanings(mdb, iItemId);
                        sXml = Cal.GetXml(ePeriod_t.Daily);
                        sXsl = "CalendarRoomsCleaningsRpt.xsl";
                    }
                    break;
                case "dinningRoom":
                case "DailyDinningRoom":
                case "kitchen":
                    {
                        GalvaRix.CDinningRoomRpt2 Rpt = new GalvaRix.CDinningRoomRpt2(new CDBInterface(mdb));
                        // dinningRoom covers the full range grouped by room; the other two cover
                        // the single day of dtStart grouped by date.
                        DateTime dtTo = sRpt == "dinningRoom" ? dtEnd : dtStart.Date.AddDays(1);
                        Rpt.Init(iItemId, Token.eLang, sRpt == "dinningRoom" ? GalvaRix.eDinningRoomGroupBy_t.ByRoom : GalvaRix.eDinningRoomGroupBy_t.ByDate, dtStart.Date, dtTo);
                        // When Fill reports failure, sXml stays null and the report shows "No
                        // data".
                        if (Rpt.Fill()) sXml = Rpt.GetXml(sRptName, Token.eLang);
                    }
                    break;
                case "Coupons":
                    // A coupon id of 0 is passed to the query as @iCouponId.
                    sXml = xmlNamedQuery(Token, mdb, sRpt, "RptCoupons", sRptName, dtStart, dtEnd, new[] { new EzSqlParam(SqlDbType.Int, 0, "@iCouponId") });
                    break;
                case "OrdersByDtStart":
                case "OrdersByDtStart_WaitingListOnly":
                case "OrdersByDtStart_QuotationOnly":
                case "OrdersByDtStart_NoRoomsOnly":
                case "OrdersByDtCreated":
                    {
                        // Suffixes pick the line type: _WaitingListOnly gives WaitingList,
                        // _QuotationOnly gives Quotation, _NoRoomsOnly gives Reservation, and any
                        // other name gives -1.
                        int iLineType = sRpt.EndsWith("_WaitingListOnly") ? (int)eOrderLineType_t.WaitingList : sRpt.EndsWith("_QuotationOnly") ? (int)eOrderLineType_t.Quotation : sRpt.EndsWith("_NoRoomsOnly") ? (int)eOrderLineType_t.Reservation : -1;
                        // All OrdersByDtStart variants share one query and differ only in
                        // @iLineType and @bNoRoomsOnly, which is true only for _NoRoomsOnly.
                        sXml = xmlNamedQuery(Token, mdb, sRpt, sRpt == "OrdersByDtCreated" ? "OrdersByDtCreated" : "OrdersByDtStart", sRptName, dtStart, dtEnd,
                            new[] { new EzSqlParam(SqlDbType.Int, iLineType, "@iLineType"), new EzSqlParam(SqlDbType.Bit, sRpt.EndsWith("_NoRoomsOnly"), "@bNoRoomsOnly") });
                    }
                    break;
                case "ActionsInquiriesToNextStatus":
                    sXml = xmlNamedQuery(Token, mdb, sRpt, sRpt, sRptName, dtStart, dtEnd, new[] { new EzSqlParam(SqlDbType.Int, iParam(asParams, 0), "@iClientId") });
                    break;
                case "RptResLines_AsIs":
                case "RoomingList":
                    // Fields are item, order and line type, e.g. "3;1200;1"; a missing or zero
                    // item falls back to the current item, and missing numbers become 0.
                    sXml = xmlNamedQuery(Token, mdb, sRpt, sRpt, sRptName, dtStart, dtEnd, new[] {
                        new EzSqlParam(SqlDbType.SmallInt, sParam(asParams, 0, iItemId), "@iOrderItemId"),
                        new EzSqlParam(SqlDbType.Int, iParam(asParams, 1), "@iOrderId"),
                        new EzSqlParam(SqlDbType.Int, iParam(asParams, 2), "@iLineType") });
                    break;
                case "btDrillDown_RestStatItem":
                case "btDrillDown_RestStatSubDept":
                    // The drill-down key is the second sParams field; the first is not read here.
                    sXml = xmlNamedQuery(Token, mdb, sRpt, sRpt, sRptName, dtStart, dtEnd, new[] { new EzSqlParam(SqlDbType.Int, iParam(asParams, 1), "@iKey") });
                    break;
                default:
                    // CanceledOrders, LMS, MailsLog, Nationality, Agents, EZCredit, Bills, RestRptExceptions.
                    sXml = xmlNamedQuery(Token, mdb, sRpt, sRpt, sRptName, dtStart, dtEnd, null);
                    break;
            }
            // An empty string counts as no data, just like null.
            if (sXml == null || sXml.Length == 0) return null;
            return new[] { sXml };
        }

        /// <summary>
        /// A plain list: the first statement of the named query sQuery, run with the item and the
        /// range (and aParams) as parameters, as root/Table rows the way CStatRpts.xmlRptSimple
        /// writes them; null when the query fails.
        /// </summary>
        public static string xmlNamedQuery(CInfoToken Token, CMdb mdb, string sRpt, string sQuery, string sRptName, DateTime dtStart, DateTime dtEnd, EzSqlParam[] aParams)
        {
            // Only the text before the first '~' is run; a missing or blank query gives null.
            string sSql = mdb.SQLQuery(sQuery).Split('~')[0];
            if (sSql.Trim().Length == 0) return null;
            // A query written for text replacement quotes its dates: they are bound as parameters here.
            sSql = sSql.Replace("'@dtStart'", "date(@dtStart)").Replace("'@dtEnd'", "date(@dtEnd)");
            List<EzSqlParam> lst = new List<EzSqlParam>();
            lst.Add(new EzSqlParam(SqlDbType.SmallInt, Token.iItemId, "@iItemId"));
            lst.Add(new EzSqlParam(SqlDbType.Int, (int)Token.iRealParentItemId, "@iRealParentItemId"));
            lst.Add(new EzSqlParam(SqlDbType.Bit, Token.bHeadOffice, "@bHeadOffice"));
            // Both ends are cut to midnight, so the time of day never narrows the range.
            lst.Add(new EzSqlParam(SqlDbType.DateTime, dtStart.Date, "@dtStart"));
            lst.Add(new EzSqlParam(SqlDbType.DateTime, dtEnd.Date, "@dtEnd"));
            lst.Add(new EzSqlParam(SqlDbType.Int, (int)Token.eLang, "@iLang"));
            if (aParams != null)
            {
                // The caller's parameters stand over the defaults of the same name.
                lst.RemoveAll(p => Array.Exists(aParams, a => a.sName == p.sName));
                lst.AddRange(aParams);
            }
            // Only the parameters the statement names are bound.
            lst.RemoveAll(p => !Regex.IsMatch(sSql, Regex.Escape(p.sName) + @"\b"));
            DataSet ds = mdb.Fill(sSql, lst.ToArray());
            // A failed fill gives null, which the callers show as "No data".
            if (ds == null) return null;

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.AppendChild(xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null));
            XmlElement root = xmlDoc.CreateElement("root");
            xmlDoc.AppendChild(root);
            AddText(root, "sRptName", sRptName);
            // The header repeats the range in short date form for the XSL, ahead of the rows.
            AddText(root, "dtStart", dtStart.ToShortDateString());
            AddText(root, "dtEnd", dtEnd.ToShortDateString());
            AddText(root, "dtNow", dt.Now().ToShortTimeString() + " " + dt.Now().ToShortDateString());
            AddText(root, "iLang", ((int)Token.eLang).ToString());
            // Only the first result table is written; its column names become element names, so
            // every column alias must be a valid XML name or CreateElement throws.
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                XmlElement line = xmlDoc.CreateElement("Table");
                root.AppendChild(line);
                foreach (DataColumn dc in ds.Tables[0].Columns)
                    AddText(line, dc.ColumnName, dr[dc] is DateTime ? ((DateTime)dr[dc]).ToShortDateString() : dr[dc].ToString());
            }
            return xmlDoc.OuterXml;
        }

        /// <summary>
        /// The value goes in as a text node, so characters such as '&lt;' or '&amp;' are escaped
        /// when the XML is written out.
        /// </summary>
        private static void AddText(XmlElement parent, string sName, string sValue)
        {
            XmlElement e = parent.OwnerDocument.CreateElement(sName);
            e.AppendChild(parent.OwnerDocument.CreateTextNode(sValue));
            parent.AppendChild(e);
        }

        /// <summary>
        /// Returns 0 for a missing field and for text that is not a number, since TryParse sets 0
        /// on failure.
        /// </summary>
        private static int iParam(string[] asParams, int i)
        {
            int iValue = 0;
            if (asParams.Length > i) int.TryParse(asParams[i], out iValue);
            return iValue;
        }

        /// <summary>
        /// Only a positive number that fits in a short is used; empty, zero, negative or too-large
        /// text gives iDefault, e.g. "0" with default 4 gives 4.
        /// </summary>
        private static short sParam(string[] asParams, int i, short iDefault = 0)
        {
            short iValue;
            return asParams.Length > i && short.TryParse(asParams[i], out iValue) && iValue > 0 ? iValue : iDefault;
        }
    }
}
