/*
 * Holds static helpers that read and write the local database for reservations, coupons and
 * reports, plus two small classes that carry report data. Coupon changes use one of two paths: in
 * off-line mode they run SQL on the local database, and otherwise they go through the web service
 * and then call CDoRepl. The day-use routine is meant to be called repeatedly. It extends stays
 * whose checkout time has passed, saves the changed rooming-list lines in one batch, and then
 * clears their paid flags. The services report gathers cash-register and invoice lines into
 * RptServicesRow entries keyed by source and extra. CVacancyMap must get Init, then Fill, then
 * sXML.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Xml;             // add reference
using System.Windows.Forms;   // add reference
using EldeTro;               // add reference
using EZMisc;                 // add reference
using EZdb;                   // add reference
using MidaLia.MyClasses;
using EZInvoice;              // add reference
using GarbeZa;               // add reference
using GalvaRix;                // add reference

namespace MidaLia
{
    public static partial class CLocalMdb
    {
        /// <summary>
        /// Appends one line to the given file, creating the file if it does not exist. Any
        /// exception, such as a missing folder or a locked file, is swallowed and reported only as
        /// a false result.
        /// </summary>
        public static bool LogExec(string sFileName, string sLine)
        {
            bool bOK = true;
            try
            {
                using (System.IO.StreamWriter objSW = System.IO.File.AppendText(sFileName))
                {
                    objSW.WriteLine(sLine);
                    objSW.Flush();
                    objSW.Close();
                }
            }
            catch (Exception)
            {
                bOK = false;
            }
            return bOK;
        }
        /// <summary>
        /// Reads every row of the worksheet named Sheet1 in an .xls workbook into a new DataSet. On
        /// any failure it logs under "Import Excel Clients" and returns null, so callers must check
        /// for null before using Tables[0].
        /// </summary>
        public static DataSet ExcelData(string sFilePath)
        {
            DataSet objDS = new DataSet();
            
            #region try
            try
            {
                OleDbCommand objCmd = new OleDbCommand();   // Create an Instance of the Command Object
                OleDbDataAdapter objDA = new OleDbDataAdapter();   // Create an Instance of the DataAdapter Object

                // The file path is placed directly into the OLE DB connection string, and "Excel
                // 8.0" selects the older binary workbook format.
                OleDbConnection objConn = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0; Data Source=" + sFilePath + "; Extended Properties =Excel 8.0;");  // Create a connection
                objConn.Open();

                OleDbCommand cmd = new OleDbCommand("SELECT * FROM [Sheet1$]", objConn);
                objDS = new DataSet();
                OleDbDataAdapter da = new OleDbDataAdapter(cmd);
                // The adapter opens its own command on the connection and fills one table, which
                // the DataAdapter names "Table" by default.
                da.Fill(objDS);
            }
            #endregion
            #region catch
            catch (Exception ex1)
            {
                CLogger.LogErr("Import Excel Clients", ex1);
                objDS = null;
            } 
            #endregion
          
            return objDS;
        }
        /// <summary>
        /// Sets the coupon number, and optionally the end of validity, on one coupon line of an
        /// item. An empty coupon number changes nothing and returns true. The off-line branch
        /// returns the SQL result; the on-line branch never changes bOk, so it returns true
        /// whatever the service does.
        /// </summary>
        public static bool UpdCouponLine(CInfoToken _Token, EZdb.CMdb _mdb, short iItemId, int iCouponInternalKey, string sCouponNo, DateTime dtValidEnd)
        {
            bool bOk = true;

            if (_Token.eAppMode == AppMode.OffLine)
            {
                if (sCouponNo.Length > 0)
                {
                    string sSQL;

                    // A validity end on or before the sentinel date means "no date", so the second
                    // template is used and dtValidEnd is left as it is in the table.
                    if (dtValidEnd > Convert.ToDateTime("2001-01-01"))
                    {
                        // The @sCouponNo and @dtValidEnd placeholders already sit inside quotes,
                        // so after the text replacements below they become SQL string literals.
                        sSQL = "update CouponLines set sCouponNo = '@sCouponNo', dtValidEnd = '@dtValidEnd' where iItemId = @iItemId and iCouponInternalKey = @iCouponInternalKey";
                    }
                    else
                    {
                        sSQL = "update CouponLines set sCouponNo = '@sCouponNo' where iItemId = @iItemId and iCouponInternalKey = @iCouponInternalKey";
                    }

                    sSQL = sSQL.Replace("@iItemId", iItemId.ToString());
                    sSQL = sSQL.Replace("@iCouponInternalKey", iCouponInternalKey.ToString());
                    // Single quotes in the coupon number are doubled to keep the literal intact.
                    // For example, AB'12 becomes AB''12.
                    sSQL = sSQL.Replace("@sCouponNo", sCouponNo.Replace("'", "''"));
                    // When the shorter template was chosen it has no @dtValidEnd, so this
                    // replacement leaves it unchanged.
                    sSQL = sSQL.Replace("@dtValidEnd", dtValidEnd.ToString("yyyy-MM-dd"));

                    bOk = _mdb.ExecuteSQL(sSQL);
                }
            }
            else
            {
                if (sCouponNo.Length > 0)
                {
                    CWebService wService = new CWebService(_Token);
                    // The on-line path sends -1 for both order and line, status 99, zeros and the
                    // sentinel date as the other date, and passes dtValidEnd through even when it
                    // is the sentinel.
                    wService.InsUpdCouponLines(iItemId, -1, -1, iCouponInternalKey, sCouponNo, (short)99, 0, 0, dtValidEnd, Convert.ToDateTime("2001-01-01"), 0);
                    // After the web-service write, the token is handed to
                    // CDoRepl.ReplOnDiferentThread.
                    EZdb.CDoRepl.ReplOnDiferentThread(_Token);
                }
            }

            return bOk;
        }
        /// <summary>
        /// Cancels a coupon line without deleting the row. Off-line it sets iStatus to 0 and
        /// returns the SQL result. On-line it sends an empty coupon number with status 0 and
        /// sentinel dates, and returns true.
        /// </summary>
        public static bool DelCouponLine(CInfoToken _Token, EZdb.CMdb _mdb, short iItemId, int iCouponInternalKey)
        {
            bool bOk = true;

            if (_Token.eAppMode == AppMode.OffLine)
            {
                string sSQL;

                sSQL = "update CouponLines set iStatus = 0 where iItemId = @iItemId and iCouponInternalKey = @iCouponInternalKey";

                sSQL = sSQL.Replace("@iItemId", iItemId.ToString());
                sSQL = sSQL.Replace("@iCouponInternalKey", iCouponInternalKey.ToString());

                bOk = _mdb.ExecuteSQL(sSQL);
            }
            else
            {
                CWebService wService = new CWebService(_Token);
                wService.InsUpdCouponLines(iItemId, -1, -1, iCouponInternalKey, "", (short)0, 0, 0, Convert.ToDateTime("2001-01-01"), Convert.ToDateTime("2001-01-01"), 0);
                EZdb.CDoRepl.ReplOnDiferentThread(_Token);
            }

            return bOk;
        }
        public static bool bHasSchedActivities_DateAdds(EZdb.CMdb _mdb, short iItemId, int iOrderId, short iResLineId)
        { return bHasSchedActivities_DateAdds(_mdb, iItemId, iOrderId, iResLineId, false); }
        /// <summary>
        /// With only bInRoomOnly given, bInResOnly defaults to false.
        /// </summary>
        public static bool bHasSchedActivities_DateAdds(EZdb.CMdb _mdb, short iItemId, int iOrderId, short iResLineId, bool bInRoomOnly)
        { return bHasSchedActivities_DateAdds(_mdb, iItemId, iOrderId, iResLineId, bInRoomOnly, false); }
        /// <summary>
        /// Returns true when the order has at least one active Adds line (line type 0, status 1)
        /// that is joined to an activity whose iStatus is above 0. The two flags choose which
        /// reservation line ids are searched. With both flags true no query runs and the result is
        /// false.
        /// </summary>
        public static bool bHasSchedActivities_DateAdds(EZdb.CMdb _mdb, short iItemId, int iOrderId, short iResLineId, bool bInRoomOnly, bool bInResOnly)
        {
            #region initializing
            string sSQL;
            int iCount = 0;

            // First query: Adds rows on the exact reservation line passed in. It is skipped when
            // bInResOnly is set.
            if (!bInResOnly)
            {
                sSQL = "select count(iLineId) from Adds as A";
                sSQL += " inner join Activities as  ACT on A.iItemId = ACT.iItemId and A.iLineId = ACT.iAddsLineId";
                sSQL += " where A.iItemId = @iItemId and A.iLineType = 0 and A.iOrderId = @iOrderId";
                sSQL += " and A.iResLineId = @iResLineId and A.iLineStatus = 1 and ACT.iStatus > 0";

                sSQL = sSQL.Replace("@iItemId", iItemId.ToString());
                sSQL = sSQL.Replace("@iOrderId", iOrderId.ToString());
                sSQL = sSQL.Replace("@iResLineId", iResLineId.ToString());

                iCount = Convert.ToInt32(_mdb.ExecuteScaler(sSQL));
            }
            // Second query: the same conditions with the reservation line id fixed to 99. It runs
            // only if bInRoomOnly is false and the first query found nothing, so one hit is enough
            // to skip it.
            if (!bInRoomOnly && iCount == 0)
            {
                sSQL = "select count(iLineId) from Adds as A";
                sSQL += " inner join Activities as  ACT on A.iItemId = ACT.iItemId and A.iLineId = ACT.iAddsLineId";
                sSQL += " where A.iItemId = @iItemId and A.iLineType = 0 and A.iOrderId = @iOrderId";
                sSQL += " and A.iResLineId = @iResLineId and A.iLineStatus = 1 and ACT.iStatus > 0";

                sSQL = sSQL.Replace("@iItemId", iItemId.ToString());
                sSQL = sSQL.Replace("@iOrderId", iOrderId.ToString());
                sSQL = sSQL.Replace("@iResLineId", "99");

                iCount = Convert.ToInt32(_mdb.ExecuteScaler(sSQL));
            } 
            #endregion

            return iCount > 0;
        }
        /// <summary>
        /// Returns the yearly vacancy XML titled with the translated "YearlyVacancy" text. The map
        /// is built for the token's item and branch, not for the iItemId or iSubItemId arguments.
        /// </summary>
        public static string xmlRptYearlyVacancy(CInfoToken _Token, EZdb.CMdb _mdb, short iItemId, int iSubItemId, DateTime dtStart, DateTime dtEnd)
        {
            string sTitle = _mdb.Translate("YearlyVacancy", _Token.eLang);

            // Moves the start back to the first of its month. For a start on day 17, AddDays(-17 +
            // 1) subtracts 16 days, which gives day 1.
            if (dtStart.Day>1)
            {
                dtStart = dtStart.AddDays(-1*dtStart.Day+1);
            }
            
            CVacancyMap gMap = new CVacancyMap();
            gMap.Init(_mdb, _Token.iItemId, _Token.iItemBranchId);
            // Fill walks month by month from dtStart through the month that contains dtEnd, so
            // Init must run first.
            gMap.Fill(dtStart, dtEnd);

            return gMap.sXML(sTitle);
        }
        /// <summary>
        /// Extends day-use stays whose checkout time has passed. It acts only in the first five
        /// minutes after each full or half hour. The return value tells whether that time window
        /// matched, not whether any stay changed.
        /// </summary>
        public static bool DayUse_Extent_CheckOut(CInfoToken _Token, EZdb.CMdb _mdb, DateTime dtNow)
        {
            bool bExecuted = false;
            CWebService wService = null;

            // Drops the seconds so that the minute checks and the half-hour rounding below work on
            // whole minutes.
            dtNow = dtNow.AddSeconds(-1*dtNow.Second);

            // Minutes 0–5 and 30–35 qualify. For example, 14:04 runs and 14:06 returns false
            // without touching the database.
            if ((dtNow.Minute >= 0 && dtNow.Minute <= 5) || (dtNow.Minute >= 30 && dtNow.Minute <= 35))
            {
                bExecuted = true;

                string sSQL = _mdb.SQLQuery("Misc");
                // Takes the part at index 18 of the "~"-separated Misc query text, so that text
                // must contain at least 19 parts.
                sSQL = sSQL.Split('~')[18];

                sSQL = sSQL.Replace("@dtDate", dtNow.ToString("yyyy-MM-dd"));

                // For these three item ids the query is also written to the log. The same ids get
                // a detailed message further down.
                if (_Token.iItemId == 1002 || _Token.iItemId == 5421 || _Token.iItemId == 5892)
                {
                    CLogger.LogErr("DayUse_Extent_CheckOut.Misc[18]: " + sSQL);    // saving this query to LOG file
                }

                DataSet ds = _mdb.ds(sSQL);

                DateTime dtCheckIn, dtCheckOut, dtMinStart, dtEnd, dtMaxEnd;
                DataRow dr;
                short iResItemId;
                int iReservationsOrdersId, iReservationsLineId;
                short iResLineType = 0;
                CRoomingListLines roomingListLines = null;

                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    dr = ds.Tables[0].Rows[i];
                    
                    iResItemId = Convert.ToInt16(dr["iItemId"]);

                    // Rows of items the token does not know are skipped.
                    if (_Token.GetItem(iResItemId) == null)
                    {
                        continue;
                    }

                    iReservationsOrdersId = Convert.ToInt32(dr["iOrderId"]);
                    iReservationsLineId = Convert.ToInt32(dr["iLineId"]);

                    dtMinStart = Convert.ToDateTime(dr["dtStart"]);
                    // dtEnd holds the stay's last night. When it is earlier than dtStart, the
                    // checkout is the start day itself. Otherwise it is the day after the last
                    // night. For example, start D with end D-1 checks out on D, and start D with
                    // end D checks out on D+1.
                    dtCheckOut = dtMaxEnd = Convert.ToDateTime(dr["dtEnd"]);

                    if (dtMaxEnd < dtMinStart)
                    {
                        dtCheckOut = dtMinStart;
                    }
                    else
                    {
                        dtCheckOut = dtMaxEnd.AddDays(1);
                    }

                    // convert sCheckInTime
                    #region sCheckInTime
                    try
                    {
                        // The date text and the time text are joined and parsed with the current
                        // culture. An unreadable time gives the sentinel date, and the check below
                        // then skips the row.
                        dtCheckIn = Convert.ToDateTime(dtMinStart.ToShortDateString() + " " + dr["sCheckInTime"].ToString());
                    }
                    catch (Exception)
                    {
                        dtCheckIn = Convert.ToDateTime("2001-01-01");
                    } 
                    #endregion

                    // convert sCheckOutTime
                    #region sckeckOutTime
                    try
                    {
                        dtEnd = Convert.ToDateTime(dtCheckOut.ToShortDateString() + " " + dr["sCheckOutTime"].ToString());
                    }
                    catch (Exception)
                    {
                        dtEnd = Convert.ToDateTime("2001-01-01");
                    } 
                    #endregion


                    // Both times must have parsed before anything is changed.
                    if (dtCheckIn > Convert.ToDateTime("2001-01-01") && dtEnd > Convert.ToDateTime("2001-01-01"))
                    {
                        // Only checkouts no more than 181 minutes before now are handled. Older
                        // ones go to the bSomthingWrong log entry.
                        if (dtEnd >= dtNow.AddMinutes(-181))
                        {
                            // A checkout more than 10 minutes ago is moved to now minus 10. A
                            // later one is moved 15 minutes past its set time. Both are then
                            // rounded up to the next :00 or :30.
                            if (dtEnd < dtNow.AddMinutes(-10))
                            {
                                dtEnd = dtNow.AddMinutes(-10);
                            }
                            else
                            {
                                dtEnd = dtEnd.AddMinutes(15);
                            }

                            // A time already on :00 or :30 is left as is. For example, 13:52
                            // becomes 14:00 and 14:45 becomes 15:00.
                            while (dtEnd.Minute != 0 && dtEnd.Minute != 30)
                            {
                                dtEnd = dtEnd.AddMinutes(1);    // updating 1 minute at a time, up to the next full or half hour
                            }

                            // Now is rounded down to the last :00 or :30. It keeps that value for
                            // the rest of the method, including the dtRepl stamps below.
                            while (dtNow.Minute != 0 && dtNow.Minute != 30)
                            {
                                dtNow = dtNow.AddMinutes(-1);   // going back to the last full or half hour
                            }

                            // Example: at 14:02 with a checkout of 13:50, the checkout is earlier
                            // than 13:52, so dtEnd becomes 13:52 and rounds up to 14:00. Now
                            // rounds down to 14:00, so the stay is extended to 14:00. With a
                            // checkout of 14:30, dtEnd becomes 15:00, which is later than 14:00,
                            // so nothing happens yet.
                            if (dtNow >= dtEnd)
                            {
                                CRoomingListLine gRLL = null;   // the line of this day use, to be updated with the new checkout time
                                CRoomingList rl = new CRoomingList();
                                // iResLineType is always 0 here. wService stays null until the
                                // first line that has to be saved in on-line mode.
                                rl.LoadFromDB(new CDBInterface(_mdb, wService), iResItemId, iReservationsOrdersId, (eOrderLineType_t)iResLineType);  // loading the relevant Rooming List
                                // The gRLL == null test in both loop conditions stops the search
                                // at the first rooming-list line whose reservation line id
                                // matches.
                                for (int z = 0; gRLL==null && z < rl.lstBulks.Count; z++)
                                {
                                    CRoomingList_BulkLine gRl_BulkLine = rl.lstBulks[z];

                                    for (int k = 0; gRLL==null && k < gRl_BulkLine.lstLines.Count; k++)
                                    {
                                        if (gRl_BulkLine.lstLines[k].iReservationsLineId == iReservationsLineId)
                                        {
                                            gRLL = gRl_BulkLine.lstLines[k];
                                        }
                                    }
                                }
                                if (gRLL != null)
                                {
                                    string sMsg = "";

                                    // Only the three listed item ids get the detailed trace
                                    // message. For the others sMsg stays empty unless the check
                                    // below fails.
                                    if (_Token.iItemId == 1002 || _Token.iItemId == 5421 || _Token.iItemId == 5892)
                                    {
                                        sMsg = "DayUse Staying - Auto Extention - ";
                                        sMsg += " OrderId: " + iReservationsOrdersId.ToString();
                                        sMsg += " dtCheckIn: " + dtCheckIn.ToString("yyyy-MM-dd HH:mm:ss");
                                        sMsg += " dtCheckOut: " + dtEnd.ToString("yyyy-MM-dd HH:mm:ss");
                                        sMsg += " dtNow: " + dtNow.ToString("yyyy-MM-dd HH:mm:ss");
                                    }
                                    
                                    gRLL.sCheckInTime = dtCheckIn.ToString("HH:mm");
                                    gRLL.sCheckOutTime = dtEnd.ToString("HH:mm");

                                    gRLL.dtStart = dtMinStart;
                                    // The rooming line's dtEnd is stored as the last night, that
                                    // is the new checkout date minus one day, with the time part
                                    // dropped.
                                    gRLL.dtEnd = Convert.ToDateTime(dtEnd.AddDays(-1).ToShortDateString());

                                    // Rebuilds the check-in and checkout times from the updated
                                    // line. The line is queued only if check-in comes before
                                    // checkout. Otherwise the message ends with "Error!! - did
                                    // nothing".
                                    DateTime dtRllCheckIn = Convert.ToDateTime(gRLL.dtStart.ToShortDateString() + " " + gRLL.sCheckInTime);
                                    DateTime dtRllCheckOut = Convert.ToDateTime(gRLL.dtEnd.AddDays(1).ToShortDateString() + " " + gRLL.sCheckOutTime);

                                    if (dtRllCheckIn < dtRllCheckOut)
                                    {
                                        gRLL.bResNeedUpdate = true;

                                        // In on-line mode one web-service instance is created the
                                        // first time a line is queued and then reused for the save
                                        // and for Res_Mark_Paid.
                                        if (_Token.eAppMode == AppMode.OnLine && wService == null)
                                        {
                                            wService = new CWebService(_Token);
                                        }

                                        if (roomingListLines == null)
                                        {
                                            roomingListLines = new CRoomingListLines(_Token.iItemId);
                                        }
                                        // Each queued line is paired with its order id by
                                        // position, and the code below reads both back by the same
                                        // index.
                                        roomingListLines.Add(iReservationsOrdersId, gRLL);
                                    }
                                    else
                                    {
                                        if (sMsg.Length == 0)
                                        {
                                            sMsg = "הארכה אוטומטית של שהות - ";
                                            sMsg += " OrderId: " + iReservationsOrdersId.ToString();
                                            sMsg += " dtCheckIn: " + dtCheckIn.ToString("yyyy-MM-dd HH:mm:ss");
                                            sMsg += " dtNow: " + dtNow.ToString("yyyy-MM-dd HH:mm:ss");
                                        }
                                        sMsg += "Error!! - did nothing";
                                    }

                                    if (sMsg.Length > 0)
                                    { 
                                        CLogger.LogErr(sMsg);   // saving this message to LOG file
                                    }
                                }
                            }
                        }
                        else
                        {
                            CLogger.LogErr("DayUse_Extent_CheckOut.bSomthingWrong: " + iResItemId.ToString() + ", " + iReservationsLineId.ToString());
                        }
                    }
                }

                if (roomingListLines != null && roomingListLines.Count > 0)
                {
                    // All queued lines are saved in one call as reservation lines. In off-line
                    // mode, bOk from this save is what allows the first local update below.
                    bool bOk = roomingListLines.InsUpd(_Token, _mdb, wService, eOrderLineType_t.Reservation);

                    // The transaction-key list stays empty, so Res_Mark_Paid always gets an empty
                    // array.
                    List<int> plstTransactionInternalKeys = new List<int>();

                    for (int i = 0; i < roomingListLines.Count; i++)
                    {
                        CRoomingListLine gRLL = roomingListLines.lst[i];

                        // Uses the token's item id for every line, because the collection was
                        // created with that id.
                        iResItemId = _Token.iItemId;
                        iReservationsOrdersId = Convert.ToInt32(roomingListLines.lstiOrderIds[i]);
                        iReservationsLineId = gRLL.iReservationsLineId;
                        // On-line, a line counts as marked only when the service returns a value
                        // above 0.
                        if (_Token.eAppMode == AppMode.OnLine)
                        {
                            bOk = wService.Res_Mark_Paid(iResItemId, "Zero_ROOM", iReservationsOrdersId, iReservationsLineId, plstTransactionInternalKeys.ToArray()) > 0;
                        }
                        // Clears bPaid on the reservation line and on its order and stamps dtRepl
                        // with the rounded now. bOk carries over between iterations, so off-line,
                        // after one failed update the remaining lines are skipped.
                        if (bOk)
                        {
                            sSQL = String.Format("UPDATE Reservations SET bPaid = 0, dtRepl = '{3}' Where iItemId = {0} and iOrderId = {1} and iLineType = 0 and iLineId = {2}",
                                                 iResItemId, iReservationsOrdersId, iReservationsLineId, dtNow.ToString("yyyy-MM-dd HH:mm:ss"));
                            bOk = _mdb.ExecuteSQL(sSQL);
                            sSQL = String.Format("UPDATE Orders set bPaid = 0, dtRepl = '{2}' WHERE iItemId = {0} and iOrderId = {1} and iLineType = 0", iResItemId, iReservationsOrdersId, dtNow.ToString("yyyy-MM-dd HH:mm:ss"));
                            if (bOk)
                            {
                                bOk = _mdb.ExecuteSQL(sSQL);
                            }
                        }
                    }
                }
            }

            return bExecuted;
        }
        /// <summary>
        /// Builds the services report as one table with one row per extra. Rows from cash-register
        /// income details get key "1~id" and source 1. Invoice lines get key "2~id" and source 2,
        /// and are read only when iAgentId is 0. Any exception gives a null result.
        /// </summary>
        public static DataSet dsRptServices(CInfoToken _Token, EZdb.CMdb _mdb, bool bHeadOffice, short iItemId, string sRpt, string sRptName, DateTime dtStart, DateTime dtEnd, bool bByPackages, short iAgentId, cStat2_ReportType_e eReportType)
        {
            DataSet ds = null;

            #region preper query 1
            string sSQL = _mdb.SQLQuery("Statistics");
            
            sSQL = sSQL.Replace("@bHeadOffice", (bHeadOffice ? "1" : "0"))
                .Replace("@iItemId", iItemId.ToString())
                .Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"))
                .Replace("@dtEnd", dtEnd.ToString("yyyy-MM-dd"));

            sSQL = sSQL.Split('~')[4];
            sSQL = sSQL.Replace("@iCountryCurrency", _Token.iCountryCurrency.ToString())
                .Replace("@cExchangeRate_1", _Token.aExchangeRates.GetValue(1).ToString())
                .Replace("@cExchangeRate_2", _Token.aExchangeRates.GetValue(2).ToString());
            
            // The parameter is compared with the text "True". When set, VAT is left out of the
            // invoice amounts below.
            bool bRptsWithNoVat = _mdb.GetParam(iItemId, "bRptsWithNoVat") == Boolean.TrueString;
            #endregion

            #region preper query 2 get all local services
            CStat2 gStat2 = new CStat2(new CDBInterface(_mdb), _Token.eLang);
            bool bRptsWithVat = true;
            bool bIgnoreCompanyAndInvoiceDetails = false;
            bool bIncludeHeadOfficeTransactions = false;

            // Income details are read with VAT included, without head-office transactions, and
            // grouped by packages when bByPackages is set.
            DataSet dsCashRegisterLines = gStat2.dsIncomeDetails(eFillSource_t.UseCashRegister, _Token.iItemId, _Token.iItemBranchId, sRptName, dtStart, dtEnd, eReportType, bIgnoreCompanyAndInvoiceDetails, bRptsWithVat, bIncludeHeadOfficeTransactions, bByPackages); 
            #endregion

            #region preper query 3 get all invoice payment services
            bool bByAgent = false;
            DataSet objDS1 = null;
            if (iAgentId == 0)
            {
                objDS1 = EZInvoice.CData.dsRptRevenueByInv(_Token, _mdb, _Token.bHeadOffice, _Token.Item.iInvoiceItemId, sRptName, dtStart, dtEnd, eIncludeCouponsAndMimushim_t.Both, bByAgent, _Token.iItemId);
            } 
            #endregion

            int iLoc = 0;
            try
            {
                #region initialize unioned table
                Dictionary<string, RptServicesRow> l_dic = new Dictionary<string, RptServicesRow>();
                DataView objDV = dsCashRegisterLines.Tables[0].DefaultView;
                // A positive agent id keeps only that agent's cash-register rows, and because of
                // the check above it also drops all invoice lines.
                if (iAgentId > 0)
                {
                    objDV.RowFilter = "iAgentId = " + iAgentId.ToString();
                }
                DataRowView dr;
                int iExtraId = 0;
                decimal dVal;
                int iQty;
                RptServicesRow objRpsRow;
                string sKey;
                DataTable objDT;
                #endregion
                
                #region add all cashregister into the local dictionary
                for (int l_cnt = 0; l_cnt < objDV.Count; l_cnt++)
                {
                    iLoc = l_cnt;
                    dr = objDV[l_cnt];
                    iExtraId = Convert.ToInt32(dr["iExtraId"]);
                    // Rows with no extra id (0 or less) are left out of the report.
                    if (iExtraId > 0)
                    {
                        sKey = "1~" + iExtraId.ToString();
                        if (!l_dic.ContainsKey(sKey))
                        {
                            #region initialize new row
                            objRpsRow = new RptServicesRow();
                            objRpsRow.iItemId = Convert.ToInt16(dr["iItemId"]);

                            objRpsRow.iExtraId = iExtraId;

                            // The item's cash repository is looked up first. If the extra is not
                            // there, it is loaded on its own from the database for that item and
                            // its parent item.
                            CItemCashRepo l_ItemCashRepo = _Token.CashRipo[objRpsRow.iItemId];
                            CExtra objExtra = l_ItemCashRepo.ExtrasList.GetExtraBy_iExtraId(iExtraId);

                            if (objExtra == null)   // this entire if loop is becavse we do not load Cash Repo for other items
                            {                       // like for exmaple, double happening acompany with the hotel in one reservation
                                // we load the wanted extra list from the table out of the Cash Repo
                                CExtrasList l_ExtrasList = new CExtrasList(new CDBInterface(_mdb), objRpsRow.iItemId, _Token.GetItem(objRpsRow.iItemId).iParentItemId, _Token.eLang);
                                l_ExtrasList.LoadFromDB(objRpsRow.iItemId, Convert.ToInt16(iExtraId), _Token.eLang);

                                // then we look for the extra in the wanted extra list
                                objExtra = l_ExtrasList.GetExtraBy_iExtraId(iExtraId);
                            }

                            // When the extra cannot be found either way, no entry is added, and
                            // the continue below drops this row's amount and quantity.
                            if (objExtra != null)
                            {
                                objRpsRow.iOrders1_CashRegister2 = 1;
                                Convert.ToInt32(dr["iOrderId"]);
                                objRpsRow.iExtraType = objExtra.iDeptId;
                                objRpsRow.iSubDeptId = objExtra.iSubDeptId;
                                objRpsRow.sAdds = objExtra.sDesc;
                                objRpsRow.cCost = objExtra.cCost;

                                try
                                {
                                    // Departments 2, 3 and 4 are folded into department 1 before
                                    // the department text is looked up, and a failed lookup leaves
                                    // the text empty. The invoice branch below folds only 2 and 3.
                                    if (objRpsRow.iExtraType == 2 || objRpsRow.iExtraType == 3 || objRpsRow.iExtraType == 4)
                                    {
                                        objRpsRow.iExtraType = 1;
                                    }
                                    objRpsRow.sDeptDesc = l_ItemCashRepo.DeptsList.GetDept_ByDeptId(objRpsRow.iExtraType).sDesc;
                                }
                                catch (Exception)
                                {
                                    objRpsRow.sDeptDesc = "";
                                }
                                try
                                {
                                    // A failed sub-department lookup keeps the empty default text.
                                    objRpsRow.sSubDeptDesc = l_ItemCashRepo.DeptsList.GetDept_ByDeptId(objRpsRow.iSubDeptId).sDesc;
                                }
                                catch (Exception)
                                {
                                }
                                l_dic.Add(sKey, objRpsRow);
                            }
                            #endregion
                        }
                        if (!l_dic.ContainsKey(sKey)) continue;
                        objRpsRow = l_dic[sKey];

                        dVal = Convert.ToDecimal(dr["cExtras"]);
                        iQty = Convert.ToInt32(dr["iQty"]);

                        // Amounts and quantities add up across all rows with the same key. For
                        // example, two rows of 40 and 60 with quantities 1 and 2 give 100 and 3.
                        objRpsRow.cAdds = objRpsRow.cAdds + dVal;
                        objRpsRow.iQty = objRpsRow.iQty + iQty;
                    }
                }
                #endregion

                #region add all invoice payment methods into the local dictionary
                if (objDS1 != null)
                {
                    objDV = objDS1.Tables[0].DefaultView;
                    // Keeps only cash-register invoice lines whose iRefType is above 1. The check
                    // below tests the same conditions again row by row.
                    objDV.RowFilter = "iRefType > 1 and bCashReg=1";
                    short iRefType;
                    for (int l_cnt = 0; l_cnt < objDV.Count; l_cnt++)
                    {
                        dr = objDV[l_cnt];
                        iRefType = Convert.ToInt16(dr["iRefType"]);
                        if (Convert.ToBoolean(dr["bCashReg"]) && iRefType != 1)
                        {
                            // For invoice lines the item internal key serves as the extra id, and
                            // the reservation's item id chooses the cash repository.
                            iExtraId = Convert.ToInt32(dr["iItemInternalKey"]);
                            sKey = "2~" + iExtraId.ToString();
                            if (!l_dic.ContainsKey(sKey))
                            {
                                #region add missing method to local dictionary
                                objRpsRow = new RptServicesRow();
                                objRpsRow.iOrders1_CashRegister2 = 2;
                                objRpsRow.iItemId = Convert.ToInt16(dr["iResItemId"]);
                                objRpsRow.iExtraId = iExtraId;

                                CItemCashRepo l_ItemCashRepo = _Token.CashRipo[objRpsRow.iItemId];
                                CExtra objExtra = l_ItemCashRepo.ExtrasList.GetExtraBy_iExtraId(iExtraId);
                                if (objExtra == null)
                                {
                                    CExtrasList l_ExtrasList = new CExtrasList(new CDBInterface(_mdb), objRpsRow.iItemId, _Token.GetItem(objRpsRow.iItemId).iParentItemId, _Token.eLang);
                                    l_ExtrasList.LoadFromDB(objRpsRow.iItemId, Convert.ToInt16(iExtraId), _Token.eLang);

                                    objExtra = l_ExtrasList.GetExtraBy_iExtraId(iExtraId);
                                }

                                if (objExtra != null)
                                {
                                    objRpsRow.iExtraType = objExtra.iDeptId;
                                    objRpsRow.iSubDeptId = objExtra.iSubDeptId;
                                    objRpsRow.sAdds = objExtra.sDesc;
                                    objRpsRow.cCost = objExtra.cCost;

                                    try
                                    {
                                        if (objRpsRow.iExtraType == 2 || objRpsRow.iExtraType == 3)
                                        {
                                            objRpsRow.iExtraType = 1;
                                        }
                                        objRpsRow.sDeptDesc = l_ItemCashRepo.DeptsList.GetDept_ByDeptId(objRpsRow.iExtraType).sDesc;
                                    }
                                    catch (Exception)
                                    {
                                        objRpsRow.sDeptDesc = "";
                                    }
                                    try
                                    {
                                        // The sub-department text is looked up only for ids of 0
                                        // or more.
                                        if (objRpsRow.iSubDeptId > -1) objRpsRow.sSubDeptDesc = l_ItemCashRepo.DeptsList.GetDept_ByDeptId(objRpsRow.iSubDeptId).sDesc;
                                    }
                                    catch (Exception)
                                    {
                                    }
                                    l_dic.Add(sKey, objRpsRow);
                                } 
                                #endregion
                            }
                            if (!l_dic.ContainsKey(sKey)) continue;
                            objRpsRow = l_dic[sKey];

                            decimal cSumHayav = Convert.ToDecimal(dr["cSumHayav"]);
                            decimal cSumPatur = Convert.ToDecimal(dr["cSumPatur"]);
                            decimal cSumVat = Convert.ToDecimal(dr["cSumVat"]);

                            // The amount is the taxable sum plus the exempt sum, plus VAT unless
                            // bRptsWithNoVat is set. For example, 100 + 20 + 17 gives 137, or 120
                            // without VAT.
                            dVal = (bRptsWithNoVat ? 0 : cSumVat) + cSumHayav + cSumPatur;
                            iQty = Convert.ToInt32(dr["iQty"]);

                            objRpsRow.cAdds = objRpsRow.cAdds + dVal;
                            objRpsRow.iQty = objRpsRow.iQty + iQty;
                        }
                    }
                }
                #endregion
                #region converting the dictionary to a data table
                // Each dictionary entry becomes one row. Column names follow RptServicesRow,
                // except the source column, which is named Orders1_CashRegister2.
                ds = new DataSet();

                objDT = new DataTable();
                objDT.Columns.Add("Orders1_CashRegister2", typeof(Int16));
                objDT.Columns.Add("iItemId", typeof(Int16));

                objDT.Columns.Add("iExtraType", typeof(Int16));
                objDT.Columns.Add("iSubDeptId", typeof(Int16));
                objDT.Columns.Add("sAdds", typeof(string));

                objDT.Columns.Add("iExtraId", typeof(int));
                objDT.Columns.Add("cAdds", typeof(decimal));
                objDT.Columns.Add("iQty", typeof(int));

                objDT.Columns.Add("sDeptDesc", typeof(string));
                objDT.Columns.Add("sSubDeptDesc", typeof(string));

                objDT.Columns.Add("cCost", typeof(decimal));

                ds.Tables.Add(objDT);

                foreach (KeyValuePair<string, RptServicesRow> l_d in l_dic)
                {
                    DataRow l_dr = objDT.NewRow();
                    objRpsRow = l_d.Value;

                    l_dr["Orders1_CashRegister2"] = objRpsRow.iOrders1_CashRegister2;
                    l_dr["iItemId"] = objRpsRow.iItemId;

                    l_dr["iExtraType"] = objRpsRow.iExtraType;
                    l_dr["iSubDeptId"] = objRpsRow.iSubDeptId;
                    l_dr["sAdds"] = objRpsRow.sAdds;

                    l_dr["iExtraId"] = objRpsRow.iExtraId;
                    l_dr["cAdds"] = objRpsRow.cAdds;
                    l_dr["iQty"] = objRpsRow.iQty;

                    l_dr["sDeptDesc"] = objRpsRow.sDeptDesc;
                    l_dr["sSubDeptDesc"] = objRpsRow.sSubDeptDesc;

                    // cCost is stored per unit and multiplied by the total quantity here. For
                    // example, 12.50 × 4 gives 50.
                    l_dr["cCost"] = objRpsRow.cCost * Convert.ToDecimal(objRpsRow.iQty); 

                    objDT.Rows.Add(l_dr);
                }
                #endregion
            }  // end of try
            catch (Exception ex)
            {
                ds = null;
            }
            return ds;
        }
        /// <summary>
        /// Builds the services report as XML: header fields first, then one Dept element per change
        /// of iExtraType, each holding Table elements and ending with iItemsInDept. On any error it
        /// logs and returns an empty string.
        /// </summary>
        public static string xmlRptServices(CInfoToken _Token, EZdb.CMdb _mdb, bool bHeadOffice, short iItemId, string sRpt, string sRptName, DateTime dtStart, DateTime dtEnd)
        {
            string res = "";
            string sSQL;
            DataSet ds;
            int iCount;
            int iIterator = -1;
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                XmlDeclaration xmldecl;
                xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);

                XmlElement root1, root2 = null, node;
                XmlText text;

                root1 = xmlDoc.CreateElement("NewDataSet");
                // With no document element yet, the declaration is inserted first, so NewDataSet
                // follows it as the root.
                xmlDoc.InsertBefore(xmldecl, xmlDoc.DocumentElement);
                xmlDoc.AppendChild(root1);

                node = xmlDoc.CreateElement("sRptName");
                text = xmlDoc.CreateTextNode(sRptName);
                node.AppendChild(text);
                root1.AppendChild(node);

                node = xmlDoc.CreateElement("iLang");
                text = xmlDoc.CreateTextNode(((int)_Token.eLang).ToString());
                node.AppendChild(text);
                root1.AppendChild(node);

                node = xmlDoc.CreateElement("bDrillDown");
                text = xmlDoc.CreateTextNode("0");
                node.AppendChild(text);
                root1.AppendChild(node);

                node = xmlDoc.CreateElement("dtStart");
                text = xmlDoc.CreateTextNode(dtStart.ToShortDateString());
                node.AppendChild(text);
                root1.AppendChild(node);

                node = xmlDoc.CreateElement("dtEnd");
                text = xmlDoc.CreateTextNode(dtEnd.ToShortDateString());
                node.AppendChild(text);
                root1.AppendChild(node);

                #region preper query
                sSQL = _mdb.SQLQuery("Statistics");

                sSQL = sSQL.Replace("@bHeadOffice", (bHeadOffice ? "1" : "0"));
                sSQL = sSQL.Replace("@iItemId", iItemId.ToString());
                sSQL = sSQL.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
                sSQL = sSQL.Replace("@dtEnd", dtEnd.ToString("yyyy-MM-dd"));
                // Part 4 of the "~"-separated Statistics query is used. The three parameters above
                // are replaced across all parts before the split, and the currency and rates only
                // in this part.
                sSQL = sSQL.Split('~')[4];
                sSQL = sSQL.Replace("@iCountryCurrency", _Token.iCountryCurrency.ToString());
                sSQL = sSQL.Replace("@cExchangeRate_1", _Token.aExchangeRates.GetValue(1).ToString());
                sSQL = sSQL.Replace("@cExchangeRate_2", _Token.aExchangeRates.GetValue(2).ToString());
                #endregion

                ds = _mdb.ds(sSQL);

                DataRow dr, dr2;
                int i = 0;
                bool bExtrSameAsNext = false;
                decimal dVal;
                int iInnerCnt = 0;
                // Rows are handled in order, so each department should arrive as one run of rows,
                // and only adjacent rows are compared.
                while (i < ds.Tables[0].Rows.Count)
                {
                    dr = ds.Tables[0].Rows[i];

                    if (i < ds.Tables[0].Rows.Count - 1)
                    {
                        dr2 = ds.Tables[0].Rows[i + 1];
                    }
                    else
                    {
                        dr2 = null;
                    }

                    bExtrSameAsNext = false;
                    if (dr2 != null)
                    {
                        // When the next row has the same extra id, the two are merged into one
                        // Table element and the loop moves two rows ahead. A third row with that
                        // id starts an element of its own.
                        bExtrSameAsNext = (Convert.ToInt32(dr["iExtraId"]) == Convert.ToInt32(dr2["iExtraId"]));
                    }

                    // iInnerCnt counts emitted Table elements. Example: rows A and B in department
                    // 1 and C in department 2. C raises the count to 3, department 1 gets 3 - 1 =
                    // 2, the count resets to 1, and after the loop department 2 gets 1.
                    iInnerCnt++;

                    if (Convert.ToInt32(dr["iExtraType"]) != iIterator)
                    {
                        // The count is closed only when a previous department exists, so the first
                        // department never gets an early iItemsInDept.
                        if (iIterator > -1)
                        {
                            node = xmlDoc.CreateElement("iItemsInDept");
                            text = xmlDoc.CreateTextNode((iInnerCnt - 1).ToString());
                            node.AppendChild(text);
                            root2.AppendChild(node);
                            iInnerCnt = 1;
                        }

                        iIterator = Convert.ToInt32(dr["iExtraType"]);
                        root2 = xmlDoc.CreateElement("Dept");
                        root1.AppendChild(root2);

                        node = xmlDoc.CreateElement("iDeptId");
                        text = xmlDoc.CreateTextNode(iIterator.ToString());
                        node.AppendChild(text);
                        root2.AppendChild(node);

                        node = xmlDoc.CreateElement("sDeptDesc");
                        text = xmlDoc.CreateTextNode(dr["sDeptDesc"].ToString());
                        node.AppendChild(text);
                        root2.AppendChild(node);
                    }

                    XmlElement root3;
                    root3 = xmlDoc.CreateElement("Table");
                    root2.AppendChild(root3);

                    node = xmlDoc.CreateElement("sAdds");
                    text = xmlDoc.CreateTextNode(dr["sAdds"].ToString());
                    node.AppendChild(text);
                    root3.AppendChild(node);

                    dVal = Convert.ToDecimal(dr["cAdds"]);
                    if (bExtrSameAsNext) dVal += Convert.ToDecimal(dr2["cAdds"]);
                    node = xmlDoc.CreateElement("cAdds");
                    text = xmlDoc.CreateTextNode(dVal.ToString());
                    node.AppendChild(text);
                    root3.AppendChild(node);
                    
                    node = xmlDoc.CreateElement("fcAdds");
                    // The N2 copy carries group separators and two decimals for display, and the
                    // plain copy keeps the raw value. Both follow the current culture.
                    text = xmlDoc.CreateTextNode(dVal.ToString("N2"));
                    node.AppendChild(text);
                    root3.AppendChild(node);
                    
                    iCount = Convert.ToInt32(dr["iQty"]);
                    if (bExtrSameAsNext) iCount += Convert.ToInt32(dr2["iQty"]);
                    node = xmlDoc.CreateElement("iQty");
                    text = xmlDoc.CreateTextNode(iCount.ToString());
                    node.AppendChild(text);
                    root3.AppendChild(node);

                    dVal = Convert.ToDecimal(dr["cCost"]);
                    if (bExtrSameAsNext) dVal += Convert.ToDecimal(dr2["cCost"]);
                    node = xmlDoc.CreateElement("cCost");
                    text = xmlDoc.CreateTextNode(dVal.ToString());
                    node.AppendChild(text);
                    root3.AppendChild(node);

                    node = xmlDoc.CreateElement("fcCost");
                    text = xmlDoc.CreateTextNode(dVal.ToString("N2"));
                    node.AppendChild(text);
                    root3.AppendChild(node); 

                    node = xmlDoc.CreateElement("iItemId");
                    text = xmlDoc.CreateTextNode(dr["iItemId"].ToString());
                    node.AppendChild(text);
                    root3.AppendChild(node);

                    node = xmlDoc.CreateElement("iExtraId");
                    text = xmlDoc.CreateTextNode(dr["iExtraId"].ToString());
                    node.AppendChild(text);
                    root3.AppendChild(node);

                    node = xmlDoc.CreateElement("iSubDeptId");
                    text = xmlDoc.CreateTextNode(dr["iSubDeptId"].ToString());
                    node.AppendChild(text);
                    root3.AppendChild(node);

                    if (bExtrSameAsNext)
                    {
                        i = i + 2;
                    }
                    else
                    {
                        i++;
                    }
                }
                // An empty result leaves root2 null, so no department and no count are written.
                if (root2 != null)
                {
                    node = xmlDoc.CreateElement("iItemsInDept");
                    text = xmlDoc.CreateTextNode(iInnerCnt.ToString());
                    node.AppendChild(text);
                    root2.AppendChild(node);
                }

                res = xmlDoc.OuterXml;
            }  // end of try
            catch (Exception ex)
            {
                CLogger.LogErr("xmlRptServices", ex);
            }
            return res;
        }
    } // end of class

    /// <summary>A line of the services report (CLocalMdb.dsRptServices): one extra, from the cash register (2) or the orders (1), its department and its totals.</summary>
    public class RptServicesRow
    {
        /// <summary>
        /// Set to 1 for entries built from cash-register income rows and to 2 for invoice lines in
        /// dsRptServices.
        /// </summary>
        public int iOrders1_CashRegister2;
        public short iItemId;
        public int iExtraId;
        /// <summary>
        /// After the folding in dsRptServices, this holds the department used for sDeptDesc rather
        /// than the extra's own department.
        /// </summary>
        public short iExtraType;
        public short iSubDeptId;
        public string sAdds = "";
        public string sDeptDesc = "";
        public string sSubDeptDesc = "";
        /// <summary>
        /// Running sum of the amounts merged into this entry.
        /// </summary>
        public decimal cAdds;
        /// <summary>
        /// Unit cost of the extra. The output column multiplies it by iQty.
        /// </summary>
        public decimal cCost;
        /// <summary>
        /// Running sum of quantities across merged source rows.
        /// </summary>
        public int iQty;
    }

    /// <summary>
    /// The yearly vacancy of an item (CLocalMdb.xmlRptYearlyVacancy): per month and room type, the
    /// room nights there are, those taken by active reservations, and the share taken.
    /// </summary>
    public class CVacancyMap
    {
        private EZdb.CMdb _mdb;
        private short _iItemId;
        private short _iItemBranchId;
        /// <summary>
        /// Collects the Line elements built by Fill until sXML wraps them.
        /// </summary>
        private System.Text.StringBuilder _sbLines = new System.Text.StringBuilder();

        /// <summary>
        /// Must be called before Fill. A branch id of 0 makes Fill include the sub items of every
        /// branch.
        /// </summary>
        public void Init(EZdb.CMdb mdb, short iItemId, short iItemBranchId)
        {
            _mdb = mdb;
            _iItemId = iItemId;
            _iItemBranchId = iItemBranchId;
        }

        /// <summary>
        /// Rebuilds the lines: for every month from dtStart's month up to the month containing
        /// dtEnd, one line per sub item with a positive quantity. A null sub-item result leaves the
        /// lines empty.
        /// </summary>
        public void Fill(DateTime dtStart, DateTime dtEnd)
        {
            _sbLines.Clear();
            EzSqlParam pItem = new EzSqlParam(SqlDbType.SmallInt, _iItemId, "@iItemId");
            DataSet dsSI = _mdb.Fill("select iSubItemId, sName, iQty from SubItems where iItemId = @iItemId and iQty > 0 and (@iItemBranchId = 0 or iItemBranchId = @iItemBranchId) order by iSort, iSubItemId",
                new EzSqlParam[] { pItem, new EzSqlParam(SqlDbType.Int, _iItemBranchId, "@iItemBranchId") });
            if (dsSI == null) return;
            // For a start in month M and an end on day 3 of M+2, the months are M, M+1 and M+2,
            // because each month's first day is compared with dtEnd.
            for (DateTime dtMonth = new DateTime(dtStart.Year, dtStart.Month, 1); dtMonth <= dtEnd; dtMonth = dtMonth.AddMonths(1))
            {
                DateTime dtNext = dtMonth.AddMonths(1);
                foreach (DataRow dr in dsSI.Tables[0].Rows)
                {
                    // Room nights equal the units times the days in the month. For example, 10
                    // units in a 30-day month give 300.
                    int iRoomNights = Convert.ToInt32(dr["iQty"]) * (dtNext - dtMonth).Days;
                    // dtEnd is a stay's last night (it checks out the day after)
                    int iTaken = Convert.ToInt32("0" + _mdb.ExecuteScaler("select sum(julianday(date(min(dtEnd, @dtLast))) - julianday(date(max(dtStart, @dtMonth))) + 1) from Reservations where iItemId = @iItemId and iSubItemId = @iSubItemId and iLineType = 0 and iLineStatus = 1 and dtStart < @dtNext and dtEnd >= @dtMonth",
                        new EzSqlParam[] { pItem, new EzSqlParam(SqlDbType.Int, dr["iSubItemId"], "@iSubItemId"),
                            new EzSqlParam(SqlDbType.DateTime, dtMonth, "@dtMonth"), new EzSqlParam(SqlDbType.DateTime, dtNext, "@dtNext"), new EzSqlParam(SqlDbType.DateTime, dtNext.AddDays(-1), "@dtLast") }).Split('.')[0]);
                    // The sub-item name is XML-escaped. The percentage uses integer division, so
                    // 137 × 100 / 300 gives 45, and a month with no room nights gives 0.
                    _sbLines.Append("<Line><dtMonth>" + dtMonth.ToString("MM/yyyy") + "</dtMonth><sName>" + System.Security.SecurityElement.Escape(dr["sName"].ToString())
                        + "</sName><iRoomNights>" + iRoomNights + "</iRoomNights><iTaken>" + iTaken + "</iTaken><iPercent>" + (iRoomNights > 0 ? iTaken * 100 / iRoomNights : 0) + "</iPercent></Line>");
                }
            }
        }

        /// <summary>
        /// Call after Fill. The title is escaped, and the stored lines are placed unchanged between
        /// sTitle and the closing NewDataSet tag.
        /// </summary>
        public string sXML(string sTitle)
        {
            return "<NewDataSet><sTitle>" + System.Security.SecurityElement.Escape(sTitle) + "</sTitle>" + _sbLines + "</NewDataSet>";
        }
    }
}
