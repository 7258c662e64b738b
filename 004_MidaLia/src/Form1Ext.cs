/*
 * Dispatches named events raised by the main form and its windows. GeneralEvent_Event takes an
 * event name and a ';'-separated parameter string, splits the string once, and a switch on the
 * name reads the fields that case needs. Each case then opens reports, forms or print jobs, or
 * writes to the database. All state comes from the caller: the token (app mode, permissions,
 * language, cache, license bits), the settings and the local database wrapper. In online mode,
 * writes go through a web service and replication is started afterwards. Fields that fail to parse
 * usually fall back to defaults, and any exception a case does not catch itself is logged once at
 * the bottom with the event name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;
using System.Drawing;
using EZMisc;
using CalvoNix.Forms;
using GarbeZa.MyClasses;
using RalteRia.Data.Entity;
using System.Threading;
using System.Diagnostics;
using CalvoNix;
using MidaLia.MyClasses;

namespace MidaLia
{
    /// <summary>
    /// Holds only the static dispatcher and keeps no state of its own. Everything a case reads or
    /// changes reaches it through the method's arguments, or through the token, settings and
    /// database objects those arguments refer to. Adding a new event means adding a case to the
    /// switch.
    /// </summary>
    public class Form1Ext
    {
        /// <summary>
        /// Handles one named event. sDesc selects the case and sParam carries its arguments as
        /// text. sParam must not be null, because it is split before the switch. A case ends with
        /// either break or return; both leave the method, because nothing runs after the switch. An
        /// exception a case does not catch itself goes to the outer handler. That stops the rest of
        /// the case, but it is not passed on to the caller.
        /// </summary>
        public static void GeneralEvent_Event(Form1 _Form1, CSettings _Settings, CInfoToken _Token, EZdb.CMdb _mdb, string sDesc, string sParam)
        {
            // This try wraps the whole dispatch. Any failure is logged instead of reaching the
            // caller, including reading a parameter index the caller did not send, a failed
            // conversion outside a small try, or a null item from a lookup.
            try
            {
                // Shared data interface used by the dynamic coupon case and the activity cases. It
                // gets a web service only in online mode and always uses the token's cache. Many
                // other cases build their own interface with a null service, so their reads and
                // permission checks go through the local database and cache only.
                EZdb.CDBInterface Data = new EZdb.CDBInterface(_mdb, _Token.eAppMode == EldeTro.AppMode.OnLine ? new EZdb.CWebService(_Token) : null, _Token.Cache);
                // Splits on every ';', so "btX;12;7" gives three entries and an empty sParam gives
                // one empty entry. Cases differ on where their data starts: some read from index
                // 0, others from index 1. Reading an index that was not sent throws. Inside a
                // small try, the field then keeps its default; outside one, the outer handler logs
                // the error and the case stops.
                string[] sParams = sParam.Split(Convert.ToChar(";"));
                // Scratch text for SQL statements, shared by all cases. Every case that uses it
                // assigns it before running it. Values are put into the text with concatenation,
                // Format or Replace, not as command parameters.
                string sCaseSql;
                // Period bounds shared by the report cases. Every case that reads them assigns
                // them first, usually with a fixed fallback date for missing or unparsable input.
                DateTime dtStart;
                DateTime dtEnd;

                // Event names are matched exactly and are case-sensitive. A name with no case
                // matches nothing and the method returns doing nothing. Several names share one
                // body and then branch on sDesc, or on substrings of it, to choose field positions
                // or behaviour.
                switch (sDesc)
                {
                    // Group timing report. The day number is at index 1; a missing or non-numeric
                    // value becomes day 0, which is still passed to the report.
                    case "btPrintGroupTiming":
                        int iDay1 = 0;
                        try { iDay1 = System.Convert.ToInt32(sParams[1]); } catch { }
                        COpenRpts.OpenRpt(_Settings, "RptActivities_GroupTiming", iDay1);
                        break;
                    // Only redisplays the replication-stop label on the main form. The setting
                    // itself is changed by whoever raised the event.
                    case "SuspendRepl_Changed":
                        _Form1.Display_lblRelpStop();
                        break;

                    // Check-in labels. The client id comes from index 1 (default 0) and the date
                    // from index 2 (default now).
                    case "btCheckInLabels":
                        short iClientId3 = 0;
                        DateTime dt3 = System.DateTime.Now;
                        try { iClientId3 = System.Convert.ToInt16(sParams[1]); } catch { }
                        try { dt3 = System.Convert.ToDateTime(sParams[2]); } catch { }
                        // The same date is passed as both period bounds, so the labels cover a
                        // single day. The client id is passed to the report as text.
                        COpenRpts.OpenRpt(_Settings, "CheckInLabes", dt3, dt3, iClientId3.ToString());
                        break;

                    // Drill-down from a statistics row: index 1 is the item index and index 2 the
                    // item id.
                    case "btDrillDown_RestStatItem":
                        short iItemIdx1 = 0;
                        short iItemId1 = 0;
                        try { iItemIdx1 = System.Convert.ToInt16(sParams[1]); } catch { }
                        try { iItemId1 = System.Convert.ToInt16(sParams[2]); } catch { }
                        // An id of 0 or less, including one that failed to parse, ends the case
                        // without opening a report.
                        if (iItemId1 <= 0) break;
                        // Fallback period used when the dates are missing. The text "01/01/2001"
                        // reads the same whether the culture puts the day or the month first, so
                        // the conversion cannot swap them.
                        dtStart = System.Convert.ToDateTime("01/01/2001");
                        dtEnd = System.Convert.ToDateTime("01/01/2001");
                        // If index 3 parses but index 4 does not, dtStart keeps the parsed date
                        // and dtEnd stays at the fallback, because the first assignment is not
                        // undone when the second one throws.
                        try
                        {
                            dtStart = System.Convert.ToDateTime(sParams[3]);
                            dtEnd = System.Convert.ToDateTime(sParams[4]);
                        }
                        catch { }
                        // Both numbers reach the report as one ';'-joined string. For example,
                        // index 3 and id 17 give "3;17".
                        COpenRpts.OpenRpt(_Settings, "btDrillDown_RestStatItem", dtStart, dtEnd, iItemIdx1.ToString() + ";" + iItemId1.ToString());
                        break;

                    // Sub-department drill-down. It uses the same field layout, the same stop on a
                    // non-positive id and the same date fallbacks as the item drill-down above,
                    // but opens a different report.
                    case "btDrillDown_RestStatSubDept":
                        short iItemIdx2 = 0;
                        short iItemId2 = 0;
                        try { iItemIdx2 = System.Convert.ToInt16(sParams[1]); } catch { }
                        try { iItemId2 = System.Convert.ToInt16(sParams[2]); } catch { }
                        if (iItemId2 <= 0)
                            break;
                        dtStart = System.Convert.ToDateTime("01/01/2001");
                        dtEnd = System.Convert.ToDateTime("01/01/2001");
                        try
                        {
                            dtStart = System.Convert.ToDateTime(sParams[3]);
                            dtEnd = System.Convert.ToDateTime(sParams[4]);
                        }
                        catch { }
                        COpenRpts.OpenRpt(_Settings, "btDrillDown_RestStatSubDept", dtStart, dtEnd, iItemIdx2.ToString() + ";" + iItemId2.ToString());
                        break;

                    // Reservation summary. The item id is at index 1 and the agent id at index 2,
                    // each 0 when missing.
                    case "btRptResSummary":
                        short iItemId4 = 0;
                        int iAgentId = 0;
                        try { iItemId4 = System.Convert.ToInt16(sParams[1]); } catch { }
                        try { iAgentId = System.Convert.ToInt32(sParams[2]); } catch { }
                        try
                        {
                            iAgentId = System.Convert.ToInt32(sParams[2]);
                        }
                        catch { }
                        // The two ids travel as "item;agent", for example "4;0" when no agent was
                        // sent. The current time is used for both period bounds.
                        COpenRpts.OpenRpt(_Settings, "RptResSummary", System.DateTime.Now, System.DateTime.Now, iItemId4.ToString() + ";" + iAgentId.ToString());
                        break;
                    // Exceptions report; this case reads no parameters.
                    case "RestRptExceptions":
                        COpenRpts.OpenRpt(_Settings, "RestRptExceptions");
                        break;
						
                    // Adds extras to an order. Read-only users are refused before any parsing, and
                    // return leaves the method at once.
                    case "btAddExtras":
                        if (_Token.eUserPermission == EldeTro.eUserPermission_t.ReadOnly)
                        {
                            CMsg.Show(_Token, _mdb.Translate("Access denied", _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            return;
                        }
                        // Fields read below: index 0 item, 1 order, 2 line type, 5 reservation
                        // line. The reservation line starts at -1, so a missing value cannot be
                        // mistaken for an explicit 0, and it does not trigger the
                        // room-or-reservation question further down.
                        short iItemId3 = 0;
                        int iOrderId3 = 0;
                        int iReservationsLineId3 = -1;
                        EldeTro.eOrderLineType_t eLine3 = 0;

                        EldeTro.dt.Now();
                        try { iItemId3 = System.Convert.ToInt16(sParams[0]); } catch { }
                        try { iOrderId3 = System.Convert.ToInt32(sParams[1]); } catch { }
                        try { eLine3 = (EldeTro.eOrderLineType_t)System.Convert.ToInt32(sParams[2]); } catch { }
                        try
                        {
                            short.Parse(sParams[3]);
                        }
                        catch { }

                        try { iReservationsLineId3 = System.Convert.ToInt32(sParams[5]); } catch { }
                        // Checks per-item edit permission against the item's parent, through a
                        // local-only data interface. A refusal shows message 1984 and adds
                        // nothing. If GetItem returns null for the item id, the property access
                        // throws into the outer handler.
                        if (!GalvaRix.Misc.HasEdtPermission("btAddExtras",_Token.eUserPermission, new EZdb.CDBInterface(_mdb, null, _Token.Cache), iItemId3, _Token.GetItem(iItemId3).iParentItemId, iOrderId3, (short)eLine3))
                        {
                            CMsg.Show(_Token, _mdb.Msg(1984, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            return;
                        }
                        try
                        {
                            // The room-or-reservation question is asked only when a positive
                            // reservation line is given and the order's main line (line type 0)
                            // has iResMode 0. With any other mode, or no reservation line, the
                            // extras go straight to the line that was passed in.
                            if (iReservationsLineId3 > 0)
                            {
                                sCaseSql = "select iResMode from Orders where iItemId = " + iItemId3.ToString();
                                sCaseSql = sCaseSql + " and iOrderId = " + iOrderId3.ToString();
                                sCaseSql = sCaseSql + " and iLineType = 0";
                                if (_mdb.ExecuteIntScalar(sCaseSql) == 0)
                                {

                                    // Builds the two choices for the touch list. Key "1" keeps the
                                    // reservation line; key "2" clears it.
                                    ArrayList LstServiceTo = new ArrayList();
                                    EldeTro.CListItem I = new EldeTro.CListItem();

                                    I = new EldeTro.CListItem();
                                    I.sKey = "1";
                                    // The caption is built from translated words. In Hebrew no
                                    // space is put before the last word; in other languages one
                                    // is.
                                    I.sText = _Token.Dictionary.Translate("Service", _Token.eLang) + " " + _Token.Dictionary.Translate("to", _Token.eLang) + (_Token.eLang == EldeTro.eLang_t.Heb ? "" : " ") + _Token.Dictionary.Translate("Room", _Token.eLang);
                                    LstServiceTo.Add(I);

                                    I = new EldeTro.CListItem();
                                    I.sKey = "2";
                                    I.sText = _Token.Dictionary.Translate("Service", _Token.eLang) + " " + _Token.Dictionary.Translate("to", _Token.eLang) + (_Token.eLang == EldeTro.eLang_t.Heb ? "" : " ") + _Token.Dictionary.Translate("Reservation", _Token.eLang);
                                    LstServiceTo.Add(I);

                                    // The list dialog opens 5 pixels above and to the left of the
                                    // mouse pointer and is modal to the main form, so the rest of
                                    // the case waits for the choice.
                                    Point P1 = Cursor.Position;
                                    DlgTouchScreen_SelectItemFromList F1 = new DlgTouchScreen_SelectItemFromList(_Token, _mdb, P1.X - 5, P1.Y - 5);
                                    F1.sCaption = _Token.Dictionary.Translate("Service", _Token.eLang);
                                    F1.Lst = LstServiceTo;
                                    F1.ShowDialog(_Form1);

                                    int iServiceTo = 0;
                                    // Choosing "2" sets the reservation line to 0, so the extras
                                    // are added to the reservation rather than to the room line.
                                    // Choosing "1", or a key that does not parse, keeps the id.
                                    // Cancelling the dialog leaves the method without adding
                                    // anything.
                                    if (F1.DialogResult == DialogResult.OK)
                                    {
                                        try { iServiceTo = System.Convert.ToInt32(((EldeTro.CListItem)F1.RetVal).sKey); } catch { }
                                        if (iServiceTo == 2) iReservationsLineId3 = 0;
                                    }
                                    else
                                        return;
                                }
                            }
                        }
                        catch { }
                        // Passes the parsed ids to the shared reservation action, marked as
                        // started from a menu button.
                        CResActions.btAddExtras(_Form1, EldeTro.eFlowType_t.eGoMenuButton, _Token, _mdb, iItemId3, iOrderId3, eLine3, iReservationsLineId3);
                        break;

                    // License change. Index 0 must parse to a positive number; otherwise nothing
                    // changes.
                    case "ItemLicense_Changed":
                        int iVal1 = 0;
                        try { iVal1 = System.Convert.ToInt32(sParams[0]); } catch { }
                        if (iVal1 <= 0) break;
                        // The new value is set on the token and saved to the settings file before
                        // the toolbar is rebuilt and the texts are translated again.
                        _Token.iLicenseType = iVal1;
                        _Settings.SerializeToFile();

                        _Form1.LoadMainToolBar();
                        _Form1.Translate();
                        break;

                    // Opens the cash drawer. Extra trace lines are written to the error log only
                    // for item ids 6699 or 6969, or in safe mode; they never change the flow.
                    case "OpenDrawer":
                        if (_Token.iItemId == 6699 || _Token.iItemId == 6969 || _Token.bSafeMode) EldeTro.CLogger.LogErr("OpenDrawer");
                        string sCashDrawerFlag = _mdb.GetParam("bCashDrawer");
                        // Parameter bCashDrawer must equal true.ToString(), which is exactly
                        // "True". Any other value, such as "true" or "1", moves on to the EPOS
                        // printer check below.
                        if (sCashDrawerFlag == true.ToString())
                        {
                            if (_Token.iItemId == 6699 || _Token.iItemId == 6969 || _Token.bSafeMode) EldeTro.CLogger.LogErr("bCashDrawer");
                            // Start time for the speed entry that is logged after the drawer has
                            // been closed.
                            DateTime dt1 = System.DateTime.Now;

                            string s1 = "";
                            // The device name comes from parameter sCashDrawer.
                            s1 = _mdb.GetParam("sCashDrawer");
                            GarbeZa.CMyCachDrawer Cach1 = new GarbeZa.CMyCachDrawer();
                            // Failures of Open and of OpenDrawer are logged under different tags,
                            // so the log shows which step failed. The finally block closes the
                            // device even when opening failed.
                            try
                            {
                                if (_Token.iItemId == 6699 || _Token.iItemId == 6969 || _Token.bSafeMode) EldeTro.CLogger.LogErr(String.Format("Before open {0}", s1));
                                Cach1.Open(s1);
                                if (_Token.iItemId == 6699 || _Token.iItemId == 6969 || _Token.bSafeMode) EldeTro.CLogger.LogErr(String.Format("After open {0}", s1));
                                try
                                {
                                    Cach1.OpenDrawer();
                                }
                                catch (Exception E)
                                {
                                    EldeTro.CLogger.LogErr("btCashDrawerTest.CashDrawer", E);
                                }
                            }
                            catch (Exception E)
                            {
                                EldeTro.CLogger.LogErr("btCashDrawerTest.OpenDevice", E);
                            }
                            finally
                            {
                                Cach1?.Close();
                            }
                            if (_Token.iItemId == 6699 || _Token.iItemId == 6969 || _Token.bSafeMode) EldeTro.CLogger.LogErr(String.Format("After close"));
                            // Logs the elapsed time as its seconds and milliseconds components;
                            // 1.25 s gives "1:250". Seconds is a component, not a total, so 61.2 s
                            // logs "1:200". The entry is written after every drawer attempt,
                            // whether or not it succeeded.
                            TimeSpan T1 = System.DateTime.Now - dt1;
                            EldeTro.CLogger.LogErr("CashReg SpeedCheck " + "Open OpenDrawer, " + T1.Seconds.ToString() + ":" + T1.Milliseconds.ToString());
                        }
                        else
                            if (_Token.PrintSettings.ePosPrinter == EZMisc.ePosPrinter_t.Epos)
                        {
                            if (_Token.iItemId == 6699 || _Token.iItemId == 6969 || _Token.bSafeMode) EldeTro.CLogger.LogErr(String.Format("Start EPOS"));
                            try
                            {
                                // GoPrint becomes true when parameter bNoPrint is "True" or when
                                // the flag file exists. In either case nothing is sent to the
                                // printer. The flag file is checked only when the parameter did
                                // not already set GoPrint.
                                bool GoPrint = false;
                                string sNoPrintFlag = _mdb.GetParam("bNoPrint");
                                GoPrint = (sNoPrintFlag == true.ToString());
                                if (!GoPrint) GoPrint = System.IO.File.Exists("C:\\MyFlags\\NoPrint.txt");
                                if (!GoPrint)
                                {
                                    if (_Token.iItemId == 6699 || _Token.iItemId == 6969 || _Token.bSafeMode) EldeTro.CLogger.LogErr(String.Format("EPOS start"));
                                    // Alignment is Left for Hebrew and Right for other languages.
                                    // GoPrint is always false by the time this line runs.
                                    GarbeZa.CEPosPrinter Rw1 = new GarbeZa.CEPosPrinter(_Token.eLang == EldeTro.eLang_t.Heb ? eAlign_t.Left : eAlign_t.Right, _Token.PrintSettings.iCharsPerLine, GoPrint);
                                    // Claim uses the printer name, the EPOS-only page width and
                                    // the left offset from the print settings. Release must
                                    // follow, so the device is freed after the single feed.
                                    Rw1.Claim(_Token.PrintSettings.sPosPrinterName, _Token.PrintSettings.iPageWidth_EposOnly, _Token.PrintSettings.iLeftOffset);
                                    Rw1.FeedLines(1);
                                    Rw1.Release();
                                    if (_Token.iItemId == 6699 || _Token.iItemId == 6969 || _Token.bSafeMode) EldeTro.CLogger.LogErr(String.Format("EPOS done"));
                                }
                            }
                            catch { }
                        }
                        break;

                    // POS printing. Index 0 is split again on '~' and its first piece names what
                    // to print. For example "Invoice~5~120" selects the Invoice branch with item 5
                    // and key 120.
                    case "PosPrint":
                        string[] sPP2Params = sParams[0].Split(Convert.ToChar("~"));
                        // A first piece that matches none of the names below prints nothing.
                        switch (sPP2Params[0])
                        {
                            case "InvoiceSerialize":
                                // The serialized invoice is everything after the first '~' in the
                                // whole sParam, not only in sParams[0], so ';' characters inside
                                // the payload are kept. For "InvoiceSerialize~abc;def" the payload
                                // is "abc;def".
                                string sSerial2 = sParam.Substring(sParam.IndexOf("~") + 1);
                                // If the text does not deserialize to that type, the 'as' cast
                                // gives null and the next line throws into the outer handler.
                                GarbeZa.CInvoiceOffLine C5 = new EldeTro.EzSerializer<GarbeZa.CInvoiceOffLine>().Deserialize(sSerial2) as GarbeZa.CInvoiceOffLine;
                                // The deserialized invoice is given the current token and database
                                // before printing.
                                C5.Token = _Token;
                                C5.mdb = _mdb;
                                EldeTro.CItem I6 = new EldeTro.CItem();

                                I6.iItemId = C5.iResItemId;
                                int iClientId6 = C5.iClientId;
                                short iLang6 = 0;
                                int iParentItemId6 = 0;
                                sCaseSql = "SELECT C.iLang FROM Clients as C WHERE C.iItemId = " + I6.iParentItemId.ToString() + " AND C.iClientId = " + iClientId6.ToString();
                                // The guest's language comes from the Clients table. A missing row
                                // or an unreadable value gives language 0.
                                try { iLang6 = System.Convert.ToInt16(_mdb.ExecuteScaler(sCaseSql)); }
                                catch { iLang6 = 0; }
                                C5.PosPrinterPrint((EldeTro.CDictionary)_Token.Dictionary, _Token.GetItem(I6.iItemId), iParentItemId6, (EldeTro.eLang_t)iLang6);
                                break;
                            case "Invoice":
                                // Invoice reprint. The item is piece 1 and the internal key piece
                                // 2 of the '~' split. Neither is guarded, so a missing piece stops
                                // the case through the outer handler.
                                short iResItemId7 = System.Convert.ToInt16(sPP2Params[1]);
                                short iClientIdx7 = 0;
                                EldeTro.CItem Source7 = _mdb.GetItem(iResItemId7);
                                int iInvoiceInternalKey7 = System.Convert.ToInt32(sPP2Params[2]);
                                int iClientId7 = 0;
                                // Finds the invoice's client and its stored iResItemId, looking
                                // under the invoice item id of the item that was passed in.
                                sCaseSql = "SELECT iClientId, iResItemId FROM InvoiceHeader WHERE iItemId = " + Source7.iInvoiceItemId.ToString() + " AND iInvoiceInternalKey = " + iInvoiceInternalKey7.ToString();
                                try
                                {
                                    DataRow R2 = _mdb.ds(sCaseSql).Tables[0].Rows[0];
                                    iClientId7 = System.Convert.ToInt32(R2["iClientId"]);
                                    try { iClientIdx7 = System.Convert.ToInt16(R2["iResItemId"]); }
                                    catch { iClientIdx7 = 0; }
                                    // A zero or unreadable iResItemId falls back to the item that
                                    // was passed in, and the language lookup then uses that item's
                                    // parent.
                                    if (iClientIdx7 == 0) iClientIdx7 = iResItemId7;
                                }
                                catch { iClientId7 = 0; }
                                Source7 = _mdb.GetItem(iClientIdx7);
                                short iLang7 = 0;
                                sCaseSql = "SELECT C.iLang FROM Clients as C WHERE C.iItemId = " + Source7.iParentItemId.ToString() + " AND C.iClientId = " + iClientId7.ToString();
                                try { iLang7 = System.Convert.ToInt16(_mdb.ExecuteScaler(sCaseSql)); }
                                catch { iLang7 = 0; }
                                // A new offline invoice object prints the stored invoice by its
                                // internal key, using the client's language.
                                GarbeZa.CInvoiceOffLine I7 = new GarbeZa.CInvoiceOffLine(_Token, _mdb);
                                I7.PosPrinterPrint((EldeTro.CDictionary)_Token.Dictionary, _Token.GetItem(Source7.iItemId), iInvoiceInternalKey7, (EldeTro.eLang_t)iLang7);
                                break;
                            // Credit card slip. The slip XML is sParams[1], the text after the
                            // first ';' of sParam.
                            case "EZCCSlip":
                                string sXml1 = sParams[1];
                                CPrintingProcs.PosPrint_CCSlip(_Token, _mdb, sXml1);
                                break;
                            // All Z and X report variants share this print route. The report XML
                            // is the piece after the first '~' of index 0.
                            case "RptX":
                            case "CashRegRptX":
                            case "CashRegRptZ":
                            case "CashRegRptZ_SpecificLine":
                            case "RptZ":
                            case "RptZ_SummaryOnly":
                                string[] sPP2Params2 = sParams[0].Split(Convert.ToChar("~"));
                                string sXml2 = sPP2Params2[1];
                                // The XML goes straight to the receipt printer routine; no window
                                // is opened.
                                CPrintingProcs.PosPrint_RptZ(_Token, _mdb, sXml2);
                                break;
                        }
                        break;

                    // Shows the credit card slip as HTML with the EZCredit_Slip stylesheet. The
                    // XML is read from index 1.
                    case "CCSlipDefaultPrint":
                        string sXml3 = sParams[1];
                        GarbeZa.frmSimpleHtml Fh4 = new GarbeZa.frmSimpleHtml(_Token);
                        Fh4.sTitle = _mdb.Translate("EZCredit", _Token.eLang);
                        Fh4.sXslPath = CalvoNix.XslFactory.XmlXslPath(_Token, _mdb, _Token.eLang, "EZCredit_Slip" + ".xsl");
                        Fh4.sXML = sXml3;
                        Fh4.bPosPrinter = true;
                        // sPosPrintParams uses the layout the PosPrint case reads: "EZCCSlip" ends
                        // up at index 0 and the XML at index 1 after the ';' split.
                        Fh4.sPosPrintParams = "EZCCSlip;" + sXml3;
                        Fh4.LoadHtml(500, 360, _mdb);
                        // The window is not modal and is set to print mode, so Show returns at
                        // once and the case ends.
                        Fh4.bIsNotDialog = true;
                        Fh4.eType = EldeTro.eSimpleHtml_t.eSimpleHtml_Print;
                        Fh4.Show();
                        break;

                    // Credit report; this case reads no parameters.
                    case "RptEZCredit":
                        COpenRpts.OpenRpt(_Settings, "EZCredit");
                        break;

                    // Paid-out slip reprint. Field positions depend on the name: _SpecificLine
                    // reads the line at 2 and the item at 3, _SpecificLine2 the line at 0 and the
                    // item at 1, and the plain name only the item at 0. None of these are guarded,
                    // so bad input stops the case in the outer handler.
                    case "CashRegPaidOut":
                    case "CashRegPaidOut_SpecificLine":
                    case "CashRegPaidOut_SpecificLine2":
                        short iItemId5 = 0;
                        int iLine = 0;
                        if (sDesc == "CashRegPaidOut_SpecificLine")
                        {
                            iLine = System.Convert.ToInt16(sParams[2]);
                            iItemId5 = System.Convert.ToInt16(sParams[3]);
                        }
                        else
                            if (sDesc == "CashRegPaidOut_SpecificLine2")
                        {
                            iLine = System.Convert.ToInt16(sParams[0]);
                            iItemId5 = System.Convert.ToInt16(sParams[1]);
                        }
                        else
                        {
                            iItemId5 = System.Convert.ToInt16(sParams[0]);
                        }
                        // A line of 0 loads the most recent PaidOut action for the station's
                        // invoice item and this item; any other value loads that exact history
                        // line.
                        GarbeZa.CCashRegHistory_sValue1Int1String History54 = new GarbeZa.CCashRegHistory_sValue1Int1String();
                        if (iLine == 0)
                        {
                            History54.FillLastAction(new EZdb.CDBInterface(_mdb), _Token.iInvoiceItemId, iItemId5, GalvaRix.eCashRegHistory_ActionType_t.PaidOut);
                        }
                        else
                        {
                            History54.FillByLineId(new EZdb.CDBInterface(_mdb), _Token.iInvoiceItemId, iItemId5, iLine);
                        }
                        // The loaded history record is printed as the paid-out slip.
                        CPrintingProcs.PosPrint_PaidOut(_Token, _mdb, History54);
                        break;

                    // Opening (BOD) slip reprint. _SpecificLine reads the line at 2 and the item
                    // at 3; the plain name reads the item at 0. Unlike the paid-out case, errors
                    // are caught and logged here, so a bad field never reaches the outer handler.
                    case "CashRegBOD":
                    case "CashRegBOD_SpecificLine":
                        short iItemId6 = 0;
                        try
                        {
                            int iLine6 = 0;
                            if (sDesc == "CashRegBOD_SpecificLine")
                            {
                                iLine6 = System.Convert.ToInt16(sParams[2]);
                                iItemId6 = System.Convert.ToInt16(sParams[3]);
                            }
                            else
                            {
                                iItemId6 = System.Convert.ToInt16(sParams[0]);
                            }
                            GarbeZa.CCashRegHistory_sValue1Int1Decimal HistoryBOD = new GarbeZa.CCashRegHistory_sValue1Int1Decimal();
                            // A line of 0 loads the latest Openning action; any other value loads
                            // that history line. The record then goes to the BOD print routine.
                            if (iLine6 == 0)
                            {
                                HistoryBOD.FillLastAction(new EZdb.CDBInterface(_mdb), _Token.iInvoiceItemId, iItemId6, GalvaRix.eCashRegHistory_ActionType_t.Openning);
                            }
                            else
                            {
                                HistoryBOD.FillByLineId(new EZdb.CDBInterface(_mdb), _Token.iInvoiceItemId, iItemId6, iLine6);
                            }
                            CPrintingProcs.PosPrint_BOD(_Token, _mdb, HistoryBOD);
                        }
                        catch (Exception E) { EldeTro.CLogger.LogErr("CashRegBOD_SpecificLine", E); }
                        break;

                    // X and Z cash register reports. _SpecificLine reads the line at 2 and the
                    // item at 3. The other two names read the item at 0 and optional flags at 1, 2
                    // and 3. Each flag is true only for the exact texts "bNarrow", "PosPrinter"
                    // and "PrintOnly".
                    case "CashRegRptZ_SpecificLine":
                    case "CashRegRptX":
                    case "CashRegRptZ":
                        short iItemId7 = 0;
                        int iLine7 = 0;
                        short iHPIndex = 0;
                        string sTitle7 = "RptZ";
                        string sXml7 = "";
                        string sRptName7 = "";
                        string LabelXslName7 = "RptZ";
                        bool bNarrow = false;
                        bool bPosPrinter = false;
                        bool bPrintOnly = false;
                        if (sDesc == "CashRegRptZ_SpecificLine")
                        {
                            iLine7 = System.Convert.ToInt16(sParams[2]);
                            iItemId7 = System.Convert.ToInt16(sParams[3]);
                        }
                        else
                        {
                            iItemId7 = System.Convert.ToInt16(sParams[0]);
                            // The length checks stop short parameter lists from throwing; an
                            // absent flag stays false. A list "5;bNarrow" therefore sets only the
                            // narrow stylesheet.
                            try { if (sParams.Length > 1) bNarrow = sParams[1] == "bNarrow"; } catch { }
                            try { if (sParams.Length > 2) bPosPrinter = sParams[2] == "PosPrinter"; } catch { }
                            try { if (sParams.Length > 3) bPrintOnly = sParams[3] == "PrintOnly"; } catch { }
                        }
                        // Online stations replicate before the report is built. If that fails,
                        // message 4 is shown and no report is produced. Offline stations skip this
                        // and always continue.
                        bool bCanRepl7 = true;
                        if (_Token.eAppMode == EldeTro.AppMode.OnLine)
                        {
                            bCanRepl7 = EZdb.CDoRepl.ReplOnDiferentThread(_Token);
                        }
                        if (!bCanRepl7)
                        {
                            CMsg.Show(_Token, _mdb.Msg(4, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            break;
                        }
                        // The history record supplies the invoice key range and the cashier
                        // declaration. With no line given, the latest matching action is loaded;
                        // otherwise that exact history line.
                        GalvaRix.CCashRegHistory_sValue2Ints_1Decimal History = new GalvaRix.CCashRegHistory_sValue2Ints_1Decimal();
                        if (iLine7 == 0)
                        {
                            if (sDesc == "CashRegPaidOut")
                            {
                                History.FillLastAction(new EZdb.CDBInterface(_mdb), _Token.iInvoiceItemId, iItemId7, GalvaRix.eCashRegHistory_ActionType_t.PaidOut);
                            }
                            else
                            {
                                History.FillLastAction(new EZdb.CDBInterface(_mdb), _Token.iInvoiceItemId, iItemId7, GalvaRix.eCashRegHistory_ActionType_t.eSalesKabala);
                            }
                        }
                        else
                        {
                            History.FillByLineId(new EZdb.CDBInterface(_mdb), _Token.iInvoiceItemId, iItemId7, iLine7);
                        }
                        // Both period bounds get the same fixed placeholder date and are passed
                        // unchanged to the report builders below, together with the key range.
                        dtStart = System.Convert.ToDateTime("01/01/2001");
                        dtEnd = System.Convert.ToDateTime("01/01/2001");

                        // The cash declaration per currency is shown only when the license lacks
                        // the Invoice bit. The test is a bitwise AND on iLicenseType, so other
                        // license bits do not matter.
                        bool bShowCashDeclarationCur = !((_Token.iLicenseType & (int)EldeTro.eLicenseType_t.Invoice) > 0);
                        try
                        {
                            // Per-invoice-item iHPIndex parameter. A missing or non-numeric value
                            // leaves 0.
                            iHPIndex = System.Convert.ToInt16(_mdb.GetParam(_Token.iInvoiceItemId, "iHPIndex"));
                        }
                        catch { }
                        int iInvoiceInternalKey1 = 0;
                        int iInvoiceInternalKey2 = 0;
                        // -1 means "no declaration". Later steps add the declaration only when the
                        // value is 0 or more, so a real declaration of 0 is still reported.
                        decimal cCashierDeclaration = -1;
                        GalvaRix.eCashRegHistory_ActionType_t eReportType = GalvaRix.eCashRegHistory_ActionType_t.None;
                        // IndexOf also matches CashRegRptZ_SpecificLine. A Z report covers the
                        // history record's start-to-end key range and takes its cashier
                        // declaration when bEOD_CashierDeclaration is "True".
                        if (sDesc.IndexOf("CashRegRptZ") > -1)
                        {
                            iInvoiceInternalKey1 = History.iInvoiceInternalKey_Start;
                            iInvoiceInternalKey2 = History.iInvoiceInternalKey_End;
                            if (_mdb.GetParam(_Token.iInvoiceItemId, "bEOD_CashierDeclaration") == true.ToString())
                            {
                                cCashierDeclaration = History.cCashierDeclaration;
                            }
                            eReportType = GalvaRix.eCashRegHistory_ActionType_t.eSalesKabala;
                        }
                        else
                            if (sDesc.IndexOf("CashRegRptX") > -1)
                        {
                            // An X report starts one past the record's end key and leaves the
                            // upper key at 0. With an end key of 150, the X report starts at 151.
                            iInvoiceInternalKey1 = History.iInvoiceInternalKey_End + 1;
                            eReportType = GalvaRix.eCashRegHistory_ActionType_t.PaidOut;
                        }
                        else
                        {
                            iInvoiceInternalKey1 = History.iInvoiceInternalKey_Start;
                            iInvoiceInternalKey2 = History.iInvoiceInternalKey_End;
                            eReportType = GalvaRix.eCashRegHistory_ActionType_t.PaidOut;
                        }
                        // Asks whether the report shows totals only or full detail. Key "1" means
                        // totals only; any other key means detail. Cancelling leaves the method
                        // without a report.
                        bool bTotalOnly7 = false;
                        ArrayList LstRptType7 = new ArrayList();
                        EldeTro.CListItem Opt7 = new EldeTro.CListItem();
                        Opt7.sKey = "1";
                        Opt7.sText = _Token.Dictionary.Translate("total", _Token.eLang) + " " + _Token.Dictionary.Translate("only");
                        LstRptType7.Add(Opt7);
                        Opt7 = new EldeTro.CListItem();
                        Opt7.sKey = "2";
                        Opt7.sText = _Token.Dictionary.Translate("detailed", _Token.eLang);
                        LstRptType7.Add(Opt7);
                        // The choice list opens 5 pixels above and to the left of the mouse
                        // pointer and is modal to the main form.
                        Point P7 = Cursor.Position;
                        DlgTouchScreen_SelectItemFromList F7Sel = new DlgTouchScreen_SelectItemFromList(_Token, _mdb, P7.X - 5, P7.Y - 5);
                        F7Sel.sCaption = _Token.Dictionary.Translate("select");
                        F7Sel.Lst = LstRptType7;
                        F7Sel.ShowDialog(_Form1);
                        if (F7Sel.DialogResult == DialogResult.OK)
                        {
                            int iRptType7 = 0;
                            try { iRptType7 = System.Convert.ToInt32(((EldeTro.CListItem)F7Sel.RetVal).sKey); } catch { }
                            bTotalOnly7 = iRptType7 == 1;
                        }
                        else
                            return;
                        // A POS printer with totals only prints straight from CRptZ2, without
                        // building XML or opening a window. Every other combination builds the XML
                        // report below.
                        if (_Token.PrintSettings.bPosPrinter && bTotalOnly7)
                        {
                            EZInvoice.CRptZ2 RptZ22 = new EZInvoice.CRptZ2(_Token, _mdb);
                            RptZ22.Fill(_Token.bHeadOffice, _Token.Item.iInvoiceItemId, _Token.Item.iItemId, iHPIndex, "", dtStart, dtEnd, bShowCashDeclarationCur, CalvoNix.eLocation_t.eMidaLia, iInvoiceInternalKey1, iInvoiceInternalKey2, iItemId7, eReportType, History._iLineId, bTotalOnly7);
                            // Overrides the report's declaration only when the history record
                            // provided one (value 0 or more).
                            if (cCashierDeclaration >= 0) RptZ22.cCashierDeclaration = cCashierDeclaration;
                            RptZ22.Print();
                        }
                        else
                        {
                            // Builds the report XML with the same arguments the direct print path
                            // uses, plus the report title.
                            sXml7 = EZInvoice.CData.sXmlRptZ(_Token, _mdb, _Token.bHeadOffice, _Token.Item.iInvoiceItemId, _Token.Item.iItemId, iHPIndex, sTitle7, dtStart, dtEnd, bShowCashDeclarationCur, CalvoNix.eLocation_t.eMidaLia, iInvoiceInternalKey1, iInvoiceInternalKey2, iItemId7, eReportType, History._iLineId, bTotalOnly7);
                            sRptName7 = "RptZ";
                            // Extra flags are added by replacing the opening <NewDataSet> tag with
                            // itself plus new child elements, so the stylesheet finds them at the
                            // top of the data. Every occurrence of the tag is affected, and each
                            // later insertion lands before the earlier ones.
                            if (_Token.eUserPermission == EldeTro.eUserPermission_t.SeniorManager)
                            {
                                sXml7 = sXml7.Replace("<NewDataSet>", "<NewDataSet>" + "<bUserPermissionAdmin>1</bUserPermissionAdmin>");
                            }
                            // Adds the declaration twice: as the raw value, and formatted with two
                            // decimals and group separators in the current culture. In an English
                            // culture, 1234.5 gives "1,234.50".
                            if (cCashierDeclaration >= 0) sXml7 = sXml7.Replace("<NewDataSet>", "<NewDataSet>" + "<bCashierDeclaration>1</bCashierDeclaration>" + "<cCashierDeclaration>" + cCashierDeclaration.ToString() + "</cCashierDeclaration>" + "<fcCashierDeclaration>" + cCashierDeclaration.ToString("N2") + "</fcCashierDeclaration>");
                            // When the caller passed both PosPrinter and PrintOnly, the XML goes
                            // straight to the receipt printer and no window opens.
                            if (bPosPrinter && bPrintOnly)
                            {
                                CPrintingProcs.PosPrint_RptZ(_Token, _mdb, sXml7);
                                break;
                            }
                            CalvoNix.BCXmlRptFactory F7 = null;
                            GarbeZa.frmSimpleHtml Fh7 = new GarbeZa.frmSimpleHtml(_Token);
                            Fh7.sTitle = _mdb.Translate(sRptName7, _Token.eLang);
                            // The stylesheet is RptZ.xsl, or RptZ_Narrow.xsl when the bNarrow flag
                            // was passed.
                            Fh7.sXslPath = CalvoNix.XslFactory.XmlXslPath(_Token, _mdb, _Token.eLang, LabelXslName7 + (bNarrow ? "_Narrow" : "") + ".xsl");
                            if (_Token.PrintSettings.bPosPrinter)
                            {
                                // For POS printing, the window stores "event name~XML". That is
                                // the layout the PosPrint case splits to choose the report variant
                                // and read its XML.
                                Fh7.bPosPrinter = _Token.PrintSettings.bPosPrinter;
                                Fh7.sPosPrintParams = sDesc + "~" + sXml7;
                            }
                            // Only the Z report offers the site filter.
                            if (sDesc == "CashRegRptZ" && _Token.iItemId != _Token.iParentItemId && _Token.Item.bSlave)
                            {
                                // Filter values: 0 all, 1 site only, 2 head office only. A station
                                // that is not the head office is locked to 1; the head office
                                // station starts at 2 and may change it.
                                Fh7.sFilterName = "SimpleFilter";
                                Fh7.bUseFilter = true;
                                Fh7.AddFilterOption = "0," + _mdb.Translate(true, "All", _Token.eLang);
                                Fh7.AddFilterOption = "1," + _mdb.Translate(true, "Site", _Token.eLang) + " " + _mdb.Translate(true, "Only", _Token.eLang);
                                Fh7.AddFilterOption = "2," + _mdb.Translate(true, "HeadOffice", _Token.eLang) + " " + _mdb.Translate(true, "Only", _Token.eLang);
                                if (!_Token.bHeadOfficeStation)
                                {
                                    Fh7.iDefaultValue = 1;
                                    Fh7.bDisabled = true;
                                }
                                else
                                {
                                    Fh7.iDefaultValue = 2;
                                }
                            }

                            // The report factory stays null for this window.
                            Fh7.XmlRptFactory = F7;
                            Fh7.eType = EldeTro.eSimpleHtml_t.eSimpleHtml_Print;
                            Fh7.LoadHtml(0, 0, _mdb);
                            Fh7.sXML = sXml7;
                            // The window opens non-modal in print mode, so the case ends as soon
                            // as it is shown.
                            Fh7.bIsNotDialog = true;
                            Fh7.Show();
                            break;
                        }
                        break;

                    // Sends an invoice with a digital signature. Fields: index 0 item, 1 invoice
                    // key, 2 signed HTML path, 3 e-mail address. All are read without a guard.
                    case "SendInvoice_DigitalSignature":
                        short iRecipientItemId8 = 0;
                        int iInternalInvoiceKey8 = 0;
                        iRecipientItemId8 = System.Convert.ToInt16(sParams[0]);
                        iInternalInvoiceKey8 = System.Convert.ToInt32(sParams[1]);
                        string sSignedHTMLPath8 = sParams[2];
                        string sEmailAddress8 = sParams[3];
                        sCaseSql = string.Format("select iInvoiceType from InvoiceHeader where iItemId = {0} and iInvoiceInternalKey={1}", iRecipientItemId8, iInternalInvoiceKey8);
                        // Only invoices of type eInvoiceFromHotel_111 go further; any other type
                        // ends the case at once.
                        if ((EldeTro.eInvoiceType_t)_mdb.ExecuteIntScalar(sCaseSql) != EldeTro.eInvoiceType_t.eInvoiceFromHotel_111) break;

                        // Looks for the base invoice this invoice was joined to. A result of 0
                        // leads to asking the user below.
                        sCaseSql = string.Format("select iBaseInvInternalKey from InvoiceJoin where iItemId = {0} and iInvInternalKey = {1}", iRecipientItemId8, iInternalInvoiceKey8);
                        int iInvoiceOriginalKey = _mdb.ExecuteIntScalar(sCaseSql);

                        if (iInvoiceOriginalKey == 0)
                        {
                            // Without a base invoice, the user types an invoice number.
                            // Cancelling, or a number that is not positive, ends the case.
                            SimpleInput SI1 = new SimpleInput(_Token, _mdb, _Token.Dictionary.Translate("EntrInvoiceNo"));
                            SI1.ShowDialog();
                            if (SI1.DialogResult != DialogResult.OK)
                                break;

                            int iInvoiceId8 = 0;
                            try { iInvoiceId8 = System.Convert.ToInt32(SI1.sInput_0); }
                            catch { }
                            if (iInvoiceId8 <= 0)
                                break;

                            short iHPIndex8 = 0;
                            try
                            {
                                iHPIndex8 = System.Convert.ToInt16(_mdb.GetParam(_Token.iInvoiceItemId, "iHPIndex"));
                            }
                            catch { }
                            // Candidates are invoices with that number, of type 0 or 2, under the
                            // station's iHPIndex. With no match the case ends; with exactly one,
                            // its internal key is taken directly.
                            sCaseSql = string.Format("select iInvoiceType, iInvoiceInternalKey from InvoiceHeader where iItemId = {0} and iInvoiceId={1} and (iInvoiceType = 0 or iInvoiceType = 2) and iHPIndex = {2}", iRecipientItemId8, iInvoiceId8, iHPIndex8);
                            DataSet Ds1 = _mdb.ds(sCaseSql);
                            if (Ds1.Tables[0].Rows.Count <= 0)
                                break;
                            if (Ds1.Tables[0].Rows.Count == 1)
                            {
                                iInvoiceOriginalKey = System.Convert.ToInt32(Ds1.Tables[0].Rows[0]["iInvoiceInternalKey"]);
                                break;
                            }
                            else
                            {
                                ArrayList LstInvoiceType = new ArrayList();
                                EldeTro.CListItem I = new EldeTro.CListItem();

                                // With several matches, each becomes a list entry keyed by
                                // internal key and labelled with its translated type name. The
                                // user picks one in a modal list placed at the mouse pointer.
                                for (int I1 = 0; I1 < Ds1.Tables[0].Rows.Count; I1++)
                                {
                                    I = new EldeTro.CListItem();
                                    I.sKey = Ds1.Tables[0].Rows[I1]["iInvoiceInternalKey"].ToString();
                                    I.sText = _Token.Dictionary.Translate(((EldeTro.eInvoiceType_t)System.Convert.ToInt32(Ds1.Tables[0].Rows[I1]["iInvoiceType"])).ToString());
                                    LstInvoiceType.Add(I);
                                }

                                Point P1 = Cursor.Position;
                                DlgTouchScreen_SelectItemFromList F1 = new DlgTouchScreen_SelectItemFromList(_Token, _mdb, P1.X - 5, P1.Y - 5);
                                string sTitle = _Token.Dictionary.Translate("select", _Token.eLang);
                                F1.sCaption = sTitle;
                                F1.Lst = LstInvoiceType;
                                F1.ShowDialog(_Form1);

                                if (F1.DialogResult == DialogResult.OK)
                                {
                                    try { iInvoiceOriginalKey = System.Convert.ToInt32(((EldeTro.CListItem)F1.RetVal).sKey); }
                                    catch { }
                                }
                            }
                        }

                        if (iInvoiceOriginalKey <= 0)
                            break;

                        break;

                    // Extras report for a service line. Fields: item at 1, line at 2, dates at 3
                    // and 4. None are guarded, so a missing or bad field stops the case through
                    // the outer handler.
                    case "btMoreRptServices":
                        short iItemId9 = 0;
                        short iOrderLineId9 = 0;
                        dtStart = System.Convert.ToDateTime("01/01/2001");
                        dtEnd = System.Convert.ToDateTime("01/01/2001");
                        iItemId9 = System.Convert.ToInt16(sParams[1]);
                        iOrderLineId9 = System.Convert.ToInt16(sParams[2]);
                        dtStart = System.Convert.ToDateTime(sParams[3]);
                        dtEnd = System.Convert.ToDateTime(sParams[4]);
                        // Item and line reach the report as "item;line".
                        COpenRpts.OpenRpt(_Settings, "RptExtraOrders", dtStart, dtEnd, iItemId9.ToString() + ";" + iOrderLineId9.ToString());
                        break;

                    // Opens a new cash-register invoice form that credits the invoice whose
                    // internal key is at index 1. The item at index 0 falls back to 0.
                    case "MakeCreditInvoice":
                        short iItemId11 = 0;
                        int iInvoiceInternalKey11 = 0;
                        try { iItemId11 = System.Convert.ToInt16(sParams[0]); }
                        catch { iItemId11 = 0; }
                        try { iInvoiceInternalKey11 = System.Convert.ToInt32(sParams[1]); }
                        catch { }
                        EZInvoice.frmInvoice F12 = new EZInvoice.frmInvoice(false, _Token, _mdb, false, iItemId11, EldeTro.eAttribution_t.CashRegister);
                        // The credit source is set before Show, so the form has it when it opens.
                        F12.iInvoiceCreditBasedOn = iInvoiceInternalKey11;
                        F12.Show();
                        break;

                    // Same form, but built from the service invoice at index 1 instead of
                    // crediting one.
                    case "MakeInvoiceByServiceInvoice":
                        short iItemId12 = 0;
                        int iInvoiceInternalKey12 = 0;
                        try { iItemId12 = System.Convert.ToInt16(sParams[0]); }
                        catch { iItemId12 = 0; }
                        try { iInvoiceInternalKey12 = System.Convert.ToInt32(sParams[1]); }
                        catch { }
                        EZInvoice.frmInvoice F13 = new EZInvoice.frmInvoice(false, _Token, _mdb, false, iItemId12, EldeTro.eAttribution_t.CashRegister);
                        F13.iServiceInvoiceBasedOn = iInvoiceInternalKey12;
                        F13.Show();
                        break;

                    // Same form built from a service invoice, with the cancel flag set so that it
                    // cancels that service invoice instead.
                    case "CancelServiceInvoice":
                        short iItemId13 = 0;
                        int iInvoiceInternalKey13 = 0;
                        try { iItemId13 = System.Convert.ToInt16(sParams[0]); }
                        catch { iItemId13 = 0; }
                        try { iInvoiceInternalKey13 = System.Convert.ToInt32(sParams[1]); }
                        catch { }
                        EZInvoice.frmInvoice F14 = new EZInvoice.frmInvoice(false, _Token, _mdb, false, iItemId13, EldeTro.eAttribution_t.CashRegister);
                        F14.iServiceInvoiceBasedOn = iInvoiceInternalKey13;
                        F14.bCancelServiceInvoice = true;
                        F14.Show();
                        break;

                    // Resets the Z report numbering. Read-only users are refused.
                    case "btRptZReset_Reset":
                        if (_Token.eUserPermission == EldeTro.eUserPermission_t.ReadOnly)
                        {
                            CMsg.Show(_Token, _mdb.Translate("Access denied", _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            return;
                        }

                        short iItemId15 = 0;
                        short iInvoiceItemId15 = 0;
                        int iStart15 = 0;
                        int iEnd15 = 0;

                        try { System.Convert.ToInt16(sParams[1]); }
                        catch { }
                        // Fields: index 2 invoice item, 3 item, 4 start key, 5 end key. Each
                        // unparsable value stays 0.
                        try { iInvoiceItemId15 = System.Convert.ToInt16(sParams[2]); }
                        catch { iInvoiceItemId15 = 0; }

                        try { iItemId15 = System.Convert.ToInt16(sParams[3]); }
                        catch { }
                        try { iStart15 = System.Convert.ToInt32(sParams[4]); }
                        catch { }
                        try { iEnd15 = System.Convert.ToInt32(sParams[5]); }
                        catch { }
                        // The end key must be greater than the start key. A range of 10 to 10, or
                        // 12 to 10, stops here without a prompt.
                        if (iEnd15 <= iStart15)
                            break;
                        // The list object is built for the invoice item and item, and gives the
                        // current highest internal key.
                        EZInvoice.CRptZResetList Lst15 = new EZInvoice.CRptZResetList(_mdb, iInvoiceItemId15, (int)iItemId15);

                        // The reset happens only when the end key is beyond the current highest
                        // internal key and the user answers OK to message 235. Because &&
                        // short-circuits, no prompt appears when the key is not higher.
                        if ((iEnd15 > Lst15.getiMaxInvoiceInternalKey()) && CMsg.Show(_Token, _mdb.Msg(235, _Token.eLang), System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.OK)
                        {
                            // Online stations reset through the web service and then replicate;
                            // offline stations pass a null service.
                            EZdb.CWebService Ws15 = null;
                            if (_Token.eAppMode == EldeTro.AppMode.OnLine) Ws15 = new EZdb.CWebService(_Token);
                            Lst15.ResetBy(Ws15, iEnd15);
                            if (_Token.eAppMode == EldeTro.AppMode.OnLine) EZdb.CDoRepl.ReplOnDiferentThread(_Token);
                        }
                        break;

                    // Marks monthly payment lines as paid or unpaid. Index 0 holds '~'-separated
                    // lines, each with six '^'-separated fields: item, reservation line, record
                    // type, line, order, undo flag ("1" means undo).
                    case "btMonthlyPayment_MarkPaid":
                        EZdb.CWebService Ws27 = null;
                        int iResLineId27 = 0;
                        string[] sLines27 = sParams[0].Split(Convert.ToChar("~"));
                        for (int I27 = 0; I27 < sLines27.Length; I27++)
                        {
                            string[] sOneLine = sLines27[I27].Split(Convert.ToChar("^"));
                            short iItemId27 = 0;
                            short iRecType27 = -1;
                            short iLineId27 = -1;
                            int iOrderId27 = 0;
                            bool bUndo27 = false;
                            // Guarded fields fall back as follows: item 0, record type -1, line
                            // -1, order 0.
                            try { iItemId27 = System.Convert.ToInt16(sOneLine[0]); } catch { iItemId27 = 0; }
                            try { iResLineId27 = System.Convert.ToInt32(sOneLine[1]); } catch { }
                            try { iRecType27 = System.Convert.ToInt16(sOneLine[2]); } catch { iRecType27 = -1; }
                            try { iLineId27 = System.Convert.ToInt16(sOneLine[3]); } catch { iLineId27 = -1; }
                            try { iOrderId27 = System.Convert.ToInt32(sOneLine[4]); } catch { iOrderId27 = 0; }
                            // Field 5 is read without a guard. A line with fewer than six fields
                            // throws. Lines already handled stay updated, and the remaining lines
                            // are skipped.
                            bUndo27 = sOneLine[5] == "1";
                            // Offline writes go straight to the local database. Record type 1
                            // updates ResLinesLines.iCouponInvoiceId, keyed by reservation line.
                            // Any other type updates AddsLinesLines.iInvoiceId, keyed by the order
                            // id.
                            if (_Token.eAppMode == EldeTro.AppMode.OffLine)
                            {
                                if (iRecType27 == 1)
                                {
                                    // The value toggles between 0 and -1, and the WHERE clause
                                    // only touches rows holding null or the opposite value.
                                    // Marking sets 0 where the row is null or -1; undo sets -1
                                    // where it is null or 0. Repeating the same action changes no
                                    // further rows.
                                    sCaseSql = string.Format("update ResLinesLines set iCouponInvoiceId = {3} where iItemId={0} and iReservationLineId = {1} and iLineId = {2} and (iCouponInvoiceId is null or iCouponInvoiceId = {4})", iItemId27, iResLineId27, iLineId27, bUndo27 ? -1 : 0, bUndo27 ? 0 : -1);
                                }
                                else
                                {
                                    sCaseSql = string.Format("update AddsLinesLines set iInvoiceId = {3} where iItemId={0} and iAddsLineId = {1} and iLineId = {2} and (iInvoiceId is null or iInvoiceId = {4})", iItemId27, iOrderId27, iLineId27, bUndo27 ? -1 : 0, bUndo27 ? 0 : -1);
                                }
                                _mdb.ExecuteSQL(sCaseSql);
                            }
                            else
                            {
                                // Online, one web service object is created on first use and
                                // reused for the remaining lines. The server receives the same 0
                                // or -1 value.
                                if (Ws27 == null)
                                    Ws27 = new EZdb.CWebService(_Token);
                                if (iRecType27 == 1)
                                {
                                    Ws27.UpdResLinesLines_MonthlyPaymentInvoice(iItemId27, iResLineId27, (int)iLineId27, bUndo27 ? -1 : 0);
                                }
                                else
                                {
                                    Ws27.UpdAddsLinesLines_MonthlyPaymentInvoice(iItemId27, iOrderId27, (int)iLineId27, bUndo27 ? -1 : 0);
                                }
                            }
                        }
                        // Replication runs once, after all lines are handled, not once per line.
                        if (_Token.eAppMode == EldeTro.AppMode.OnLine)
                        {
                            EZdb.CDoRepl.ReplOnDiferentThread(_Token);
                        }

                        break;

                    // The month number from index 0 (0 when missing) reaches the service workers
                    // report as text, with now as both period bounds.
                    case "RptServiceWorkers":
                        short iMonth29 = 0;
                        try { iMonth29 = System.Convert.ToInt16(sParams[0]); }
                        catch { iMonth29 = 0; }
                        COpenRpts.OpenRpt(_Settings, "RptServiceWorkers", System.DateTime.Now, System.DateTime.Now, iMonth29.ToString());
                        break;

                    // Exceptional orders report. Fields: item at 1, order at 2, line type at 3.
                    // They are joined as "item;order;line", with the enum written as its number.
                    case "btMoreExceptionalOrders":
                        short iItemId30 = 0;
                        int iOrderId30 = 0;
                        EldeTro.eOrderLineType_t iOrderLine30 = 0;
                        try { iItemId30 = System.Convert.ToInt16(sParams[1]); }
                        catch { iItemId30 = 0; }
                        try { iOrderId30 = System.Convert.ToInt32(sParams[2]); }
                        catch { }
                        try { iOrderLine30 = (EldeTro.eOrderLineType_t)System.Convert.ToInt32(sParams[3]); }
                        catch { }
                        COpenRpts.OpenRpt(_Settings, "RptResLines_AsIs", System.DateTime.Now, System.DateTime.Now, iItemId30 + ";" + iOrderId30 + ";" + (int)iOrderLine30);
                        break;

                    // Rooming list report. It reads the same three values but starts at index 0.
                    case "RptRoomingList":
                        short iItemId32 = 0;
                        int iOrderId32 = 0;
                        EldeTro.eOrderLineType_t iOrderLine32 = 0;
                        try { iItemId32 = System.Convert.ToInt16(sParams[0]); }
                        catch { iItemId32 = 0; }
                        try { iOrderId32 = System.Convert.ToInt32(sParams[1]); }
                        catch { }
                        try { iOrderLine32 = (EldeTro.eOrderLineType_t)System.Convert.ToInt32(sParams[2]); }
                        catch { }
                        COpenRpts.OpenRpt(_Settings, "RoomingList", System.DateTime.Now, System.DateTime.Now, iItemId32 + ";" + iOrderId32 + ";" + (int)iOrderLine32);
                        break;
                    // Rooming list form. Read-only users are refused.
                    case "btRoomingList":
                        if (_Token.eUserPermission == EldeTro.eUserPermission_t.ReadOnly)
                        {
                            CMsg.Show(_Token, _mdb.Translate("Access denied", _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            return;
                        }

                        short iItemId33 = 0;
                        int iOrderId33 = 0;
                        EldeTro.eOrderLineType_t iOrderLine33 = 0;
                        try { iItemId33 = System.Convert.ToInt16(sParams[0]); }
                        catch { iItemId33 = 0; }
                        // If index 0 parses to a positive item, the fields are at 0 to 2;
                        // otherwise they shift to 1 to 3. For example "0;5;12;1" gives item 5,
                        // order 12, line type 1.
                        if (iItemId33 > 0)
                        {
                            try { iOrderId33 = System.Convert.ToInt32(sParams[1]); }
                            catch { }
                            try { iOrderLine33 = (EldeTro.eOrderLineType_t)System.Convert.ToInt32(sParams[2]); }
                            catch { }
                        }
                        else
                        {
                            try { iItemId33 = System.Convert.ToInt16(sParams[1]); }
                            catch { iItemId33 = 0; }
                            try { iOrderId33 = System.Convert.ToInt32(sParams[2]); }
                            catch { }
                            try { iOrderLine33 = (EldeTro.eOrderLineType_t)System.Convert.ToInt32(sParams[3]); }
                            catch { }
                        }
                        // Edit permission for the order is checked before the form opens. A
                        // refusal shows message 1984.
                        if (!GalvaRix.Misc.HasEdtPermission("btRoomingList",_Token.eUserPermission, new EZdb.CDBInterface(_mdb, null, _Token.Cache), iItemId33, _Token.GetItem(iItemId33).iParentItemId, iOrderId33, (short)iOrderLine33))
                        {
                            CMsg.Show(_Token, _mdb.Msg(1984, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            return;
                        }

                        // The rooming list opens non-modal for the item, order and line type.
                        GarbeZa.Forms.RoomingList F33 = new GarbeZa.Forms.RoomingList(_Token, iItemId33, iOrderId33, iOrderLine33, _mdb);
                        F33.Show();
                        break;

                    // Delivery slip for an extra. Line index (0), client (1) and line (2) are
                    // guarded. Name (3), phone (4) and notes (6) are read directly, so fewer than
                    // seven fields stop the case.
                    case "Print_ExtraSlip":

                        int iClientId36 = 0;
                        short iLineIndex36 = 0;
                        int iLine36 = 0;
                        try { iLineIndex36 = System.Convert.ToInt16(sParams[0]); }
                        catch { iLineIndex36 = 0; }
                        try { iClientId36 = System.Convert.ToInt32(sParams[1]); }
                        catch { iClientId36 = 0; }
                        try { iLine36 = System.Convert.ToInt32(sParams[2]); }
                        catch { }

                        string sDelName36 = sParams[3];
                        string sDelTel36 = sParams[4];
                        short iDelTransporterGroupId36 = 0;
                        try { iDelTransporterGroupId36 = System.Convert.ToInt16(sParams[5]); }
                        catch { iDelTransporterGroupId36 = 0; }
                        string sDelNotes36 = sParams[6];
                        // The value at index 0 is used as the item id when the item is fetched.
                        EldeTro.CItem I35 = _Token.GetItem(iLineIndex36);
                        CPrintingProcs.PosPrint_ExtraSlip(_Token, _mdb, I35, iClientId36, iLine36, sDelName36, sDelTel36, iDelTransporterGroupId36, sDelNotes36, _Token.eLang);
                        break;

                    // Prints an extra's bon. Fields: index 0 item, 1 order, 2 client, 3 line type.
                    case "PrintBon":
                        int iClientId37 = 0;
                        EldeTro.eOrderLineType_t iLineType37 = 0;
                        string sRet37FFClientId = "";
                        short iLineIndex37 = 0;
                        int iOrderId37 = 0;
                        try { iLineIndex37 = System.Convert.ToInt16(sParams[0]); }
                        catch { iLineIndex37 = 0; }
                        try { iOrderId37 = System.Convert.ToInt32(sParams[1]); }
                        catch { iOrderId37 = 0; }
                        try { iClientId37 = System.Convert.ToInt32(sParams[2]); }
                        catch { }

                        try { iLineType37 = (EldeTro.eOrderLineType_t)System.Convert.ToInt32(sParams[3]); }
                        catch { }
                        int iLang37 = 0;
                        // The value returned by iClientIdByOrderId is passed on as the client
                        // argument to iClientLang, which chooses the print language.
                        iLang37 = _Settings.mdb.iClientIdByOrderId(iLineIndex37, iClientId37, iLineType37);
                        EldeTro.CItem I37 = _Token.GetItem(iLineIndex37);
                        short iCLang37 = _mdb.iClientLang(iLineIndex37, iLang37);
                        bool B37 = false;
                        // Any error while reading the POS printer setting counts as having no POS
                        // printer.
                        try { B37 = _Token.PrintSettings.bPosPrinter; } catch { }
                        if (B37)
                        {
                            CPrintingProcs.PosPrint_ExtraBon(_Token, _mdb, I37, iClientId37, iOrderId37, iLineType37, (EldeTro.eLang_t)iCLang37);
                        }
                        else
                        {
                            // Without a POS printer, the bon is shown as HTML. The report name and
                            // language number are added at the top of the XML, and the Bon
                            // stylesheet renders it.
                            sRet37FFClientId = GarbeZa.CData.xmlBon(_Token, _mdb, I37, iOrderId37, (EldeTro.eLang_t)iCLang37);
                            string sRptName37 = _mdb.Translate("Bon", _Token.eLang);
                            sRet37FFClientId = sRet37FFClientId.Replace("<NewDataSet>", "<NewDataSet>" + "<sRptName>" + sRptName37 + "</sRptName>");
                            sRet37FFClientId = sRet37FFClientId.Replace("<NewDataSet>", "<NewDataSet>" + "<iLang>" + iCLang37 + "</iLang>");
                            
                            GarbeZa.frmSimpleHtml F371 = new GarbeZa.frmSimpleHtml(_Token);
                            F371.sTitle = _mdb.Translate("Bon", _Token.eLang);
                            F371.sXslPath = CalvoNix.XslFactory.XmlXslPath(_Token, _mdb, _Token.eLang, "Bon" + ".xsl");
                            F371.sXML = sRet37FFClientId;
                            F371.LoadHtml(500, 360, _Settings.mdb);
                            F371.eType = EldeTro.eSimpleHtml_t.eSimpleHtml_Print;
                            F371.bIsNotDialog = true;
                            F371.Show();
                            // Activate brings the new non-modal window to the front after Show.
                            F371.Activate();
                        }
                        // Online, the server is told first. In both modes the local Adds row is
                        // then flagged as printed, with a dtRepl stamp in "yyyy-MM-dd HH:mm"
                        // format.
                        if (_Token.eAppMode == EldeTro.AppMode.OnLine)
                        {
                            new EZdb.CWebService(_Token).SetExtraBonPrinted(iLineIndex37, iOrderId37);
                        }
                        sCaseSql = string.Format("update Adds set bBonPrinted = 1, dtRepl = '{2}' where iItemId = {0} and iLineId = {1}", iLineIndex37, iOrderId37, System.DateTime.Now.ToString("yyyy-MM-dd HH:mm"));
                        _mdb.ExecuteSQL(sCaseSql);
                        break;

                    // Prints flight tickets for an extra. It uses the same field layout as
                    // PrintBon.
                    case "PrintTicket":
                        int iClientId38 = 0;
                        EldeTro.eOrderLineType_t iLineType38 = 0;
                        short iLineIndex38 = 0;
                        int iOrderId38 = 0;
                        try { iLineIndex38 = System.Convert.ToInt16(sParams[0]); }
                        catch { iLineIndex38 = 0; }
                        try { iOrderId38 = System.Convert.ToInt32(sParams[1]); }
                        catch { iOrderId38 = 0; }
                        try { iClientId38 = System.Convert.ToInt32(sParams[2]); }
                        catch { }

                        try { iLineType38 = (EldeTro.eOrderLineType_t)System.Convert.ToInt32(sParams[3]); }
                        catch { }
                        _Settings.mdb.iClientIdByOrderId(iLineIndex38, iClientId38, iLineType38);
                        EldeTro.CItem I38 = _Token.GetItem(iLineIndex38);
                        List<GarbeZa.CBon_PrnFlightTicket> lstTickets = GarbeZa.CData.lstFlightTicket(_Token, _mdb, I38, iOrderId38, _Token.eLang);
                        // Tickets are printed only when the list is non-empty, but the bon-printed
                        // flag is set either way. The web service is passed to the ticket printer
                        // only in online mode.
                        if (lstTickets != null && lstTickets.Count > 0)
                        {
                            EZdb.CWebService Ws = null;
                            if (_Token.eAppMode == EldeTro.AppMode.OnLine)
                            {
                                Ws = new EZdb.CWebService(_Token);
                            }
                            new CEPosTicketPrinter(_Token, _mdb, Ws, I38.iItemId, _Token.eLang, lstTickets).PrnFlightTicket();
                        }
                        if (_Token.eAppMode == EldeTro.AppMode.OnLine)
                        {
                            new EZdb.CWebService(_Token).SetExtraBonPrinted(iLineIndex38, iOrderId38);
                        }
                        sCaseSql = string.Format("update Adds set bBonPrinted = 1, dtRepl = '{2}' where iItemId = {0} and iLineId = {1}", iLineIndex38, iOrderId38, System.DateTime.Now.ToString("yyyy-MM-dd HH:mm"));
                        _mdb.ExecuteSQL(sCaseSql);
                        break;

                    // Marketing lines for a client. Fields: item at 1, client at 2, guest at 3.
                    case "btMoreMarketingLines":
                        short iItemId41 = 0;
                        int iClientId41 = 0;
                        int iGuestId41 = 0;
                        try { iItemId41 = System.Convert.ToInt16(sParams[1]); }
                        catch { }
                        try { iClientId41 = System.Convert.ToInt32(sParams[2]); }
                        catch { }
                        try { iGuestId41 = System.Convert.ToInt32(sParams[3]); }
                        catch { }
                        // The item comes from the token's items, or from the database when the
                        // token has none.
                        EldeTro.CItem Source41 = _Token.GetItem(iItemId41);
                        if (Source41 == null) Source41 = _mdb.GetItem(iItemId41);
                        GarbeZa.Forms.Marketing F41 = new GarbeZa.Forms.Marketing(_Token, _mdb, Source41.iParentItemId);
                        // A positive guest id is used instead of the client id.
                        F41.iClientId = iGuestId41 > 0 ? iGuestId41 : iClientId41;
                        F41.ShowDialog();
                        break;

                    // Deletes a monthly report header. The item at 0 and the month at 1 are both
                    // required and unguarded.
                    case "DelKupaRpt":
                        short iItemId42 = 0;
                        short iMonth42 = 0;
                        iItemId42 = System.Convert.ToInt16(sParams[0]);
                        iMonth42 = System.Convert.ToInt16(sParams[1]);
                        EZInvoice.CKupaRptHeader Obj1 = new EZInvoice.CKupaRptHeader();
                        Obj1._mdb = _Settings.mdb;
                        Obj1.LoadFromDB(iItemId42, iMonth42);
                        // Online, the web service is attached before Del and replication runs
                        // after it. Offline, the delete is local only.
                        if (_Token.eAppMode == EldeTro.AppMode.OnLine)
                        {
                            Obj1._Service = new EZdb.CWebService(_Token);
                        }
                        Obj1.Del();
                        if (_Token.eAppMode == EldeTro.AppMode.OnLine)
                        {
                            EZdb.CDoRepl.ReplOnDiferentThread(_Token);
                        }
                        break;

                    // Shows the same header as HTML through the KupaRpt stylesheet, with the
                    // translated report name added to the XML.
                    case "btShowKupaRpt":
                        short iItemId43 = 0;
                        short iMonth43 = 0;
                        iItemId43 = System.Convert.ToInt16(sParams[0]);
                        iMonth43 = System.Convert.ToInt16(sParams[1]);
                        EZInvoice.CKupaRptHeader Obj2 = new EZInvoice.CKupaRptHeader();
                        Obj2._mdb = _Settings.mdb;
                        Obj2.LoadFromDB(iItemId43, iMonth43);
                        string sXml43 = Obj2.sXML(_Token);
                        string sRptName43 = _mdb.Translate("KupaRpt", _Token.eLang);
                        sXml43 = sXml43.Replace("<NewDataSet>", "<NewDataSet>" + "<sRptName>" + sRptName43 + "</sRptName>");
                        GarbeZa.frmSimpleHtml F45 = new GarbeZa.frmSimpleHtml(_Token);
                        F45.sTitle = _mdb.Translate("KupaRpt", _Token.eLang);
                        F45.sXslPath = CalvoNix.XslFactory.XmlXslPath(_Token, _mdb, _Token.eLang, "KupaRpt" + ".xsl");
                        F45.sXML = sXml43;
                        F45.LoadHtml(500, 360, _Settings.mdb);
                        F45.eType = EldeTro.eSimpleHtml_t.eSimpleHtml_Print;
                        F45.bIsNotDialog = true;
                        F45.Show();
                        // The UI thread sleeps 200 ms after Show, then Activate brings the window
                        // to the front.
                        System.Threading.Thread.Sleep(200);
                        F45.Activate();
                        break;

                    // Deposit statement for the order at index 0 (0 when missing), shown modally
                    // over the main form.
                    case "btShowDeposit":
                        int iOrderId45 = 0;
                        try { iOrderId45 = System.Convert.ToInt32(sParams[0]); }
                        catch { iOrderId45 = 0; }
                        GarbeZa.frmSimpleHtml Fh45 = new GarbeZa.frmSimpleHtml(_Token);
                        Fh45.sTitle = _mdb.Translate("Deposit2", _Token.eLang);
                        Fh45.sXslPath = CalvoNix.XslFactory.XmlXslPath(_Token, _mdb, _Token.eLang, "Deposit" + ".xsl");
                        short iHPIndex45 = 0;
                        try
                        {
                            iHPIndex45 = System.Convert.ToInt16(_mdb.GetParam(_Token.iInvoiceItemId, "iHPIndex"));
                        }
                        catch { }
                        // The deposit rows are loaded with the station's head office flag, items
                        // and iHPIndex. The title and order number become the document caption.
                        DataSet Ds45 = CLocalMdb.dsDeposit(_Token, _mdb, _Token.bHeadOffice, _Token.iInvoiceItemId, _Token.iItemId, iOrderId45, iHPIndex45);

                        string sXml45 = EZdb.CXmls.xmlDepositLines(_Token.Item.iInvoiceItemId, _mdb, Ds45, true, Fh45.sTitle + " - " + iOrderId45);
                        string sAccountDetails = _mdb.GetParam(_Token.iInvoiceItemId, "BankAccount");
                        // The bank account text and the language number are added at the top of
                        // the XML.
                        sXml45 = sXml45.Replace("<NewDataSet>", "<NewDataSet>" + "<sAccountDetails>" + sAccountDetails + "</sAccountDetails>");
                        sXml45 = sXml45.Replace("<NewDataSet>", "<NewDataSet>" + "<iLang>" + (int)_Token.eLang + "</iLang>");
                        // When iCountryCurrency is above 10, that currency's short description is
                        // looked up for the station item and added to the XML too.
                        if (_Token.iCountryCurrency > 10)
                        {
                            string sCurrencyShortDesc = "";
                            sCaseSql = "select sShortDesc from Currencies where iItemId = " + _Token.iItemId.ToString() + " and iCurrencyId = " + _Token.iCountryCurrency.ToString();
                            sCurrencyShortDesc = _mdb.ExecuteScaler(sCaseSql);
                            sXml45 = sXml45.Replace("<NewDataSet>", "<NewDataSet>" + "<sCurrencyShortDesc>" + sCurrencyShortDesc + "</sCurrencyShortDesc>");
                        }
                        Fh45.sXML = sXml45;
                        Fh45.LoadHtml(500, 360, _mdb);
                        Fh45.ShowDialog(_Form1);
                        break;

                    // Prints a dynamic coupon. The item at 1 and the internal key at 2 are both
                    // required.
                    case "btPrintDynamicCoupon":
                        short iItemId61 = 0;
                        int iInternalKey61 = 0;
                        iItemId61 = System.Convert.ToInt16(sParams[1]);
                        iInternalKey61 = System.Convert.ToInt32(sParams[2]);
                        CDynamicCoupon Coupon61 = new CDynamicCoupon();
                        Coupon61._mdb = _mdb;
                        Coupon61.iCouponItemId = iItemId61;
                        Coupon61.iCouponInternalKey = iInternalKey61;
                        // The coupon loads through the shared interface. Its guest client then
                        // sets the language and e-mail address used below.
                        Coupon61.LoadFromDB(Data);
                        string sXml61 = Coupon61.sXML(Data);
                        int iGClientId61 = Coupon61.iGuestClientId;
                        short iLang61 = _mdb.iClientLang(iItemId61, iGClientId61);

                        GarbeZa.frmSimpleHtml F61 = new GarbeZa.frmSimpleHtml(_Token);
                        F61.sTitle = _mdb.Translate("Coupon", (EldeTro.eLang_t)iLang61);
                        F61.sXslPath = CalvoNix.XslFactory.XmlXslPath(_Token, _mdb, (EldeTro.eLang_t)iLang61, "Coupon" + ".xsl");

                        string sEmailAdd61 = "";
                        // A failed e-mail lookup leaves an empty address rather than stopping the
                        // print.
                        try { sEmailAdd61 = _mdb.sEmailAdd(iItemId61, iGClientId61); } catch { }
                        F61.sEmailAdd = sEmailAdd61;
                        F61.sXML = sXml61;
                        F61.LoadHtml(500, 360, _Settings.mdb);

                        string sEmailAddCC61 = null;
                        // A CC is set only when the guest client id is positive and the lookup
                        // returns a non-empty address.
                        if (Coupon61.iGuestClientId > 0)
                        {
                            sEmailAddCC61 = _mdb.sEmailAdd(iItemId61, Coupon61.iGuestClientId);
                        }
                        if (sEmailAddCC61 != null && sEmailAddCC61.Length > 0) F61.sCC = sEmailAddCC61;

                        F61.eType = EldeTro.eSimpleHtml_t.eSimpleHtml_Print;
                        F61.bIsNotDialog = true;
                        // Coupon details are attached to the window only when the coupon belongs
                        // to no series (iSeriesId 0).
                        if (Coupon61.iSeriesId == 0)
                        {
                            F61.SetCoupon(Coupon61.iCouponItemId, Coupon61.iCouponInternalKey, Coupon61.sCouponNo, Coupon61.iClientId, Coupon61.iGuestClientId);
                        }
                        F61.Show();
                        // The main form's cursor is reset after the window opens.
                        _Form1.Cursor = Cursors.Default;
                        break;

                    // Uses the whole sParam as the printer name, not a split piece, so a name
                    // containing ';' is kept whole. Failures are logged under this event.
                    case "SetDefalutPrinter":
                        try
                        {
                            CalvoNix.CMisc2.SetDefaultPrinter(sParam);
                        }
                        catch (Exception E) { EldeTro.CLogger.LogErr("Form1.SetDefalutPrinter", E); }
                        break;

                    // Logs a sent mail. Index 0 holds recipients and index 1 attachments, both
                    // '~'-separated. Fields 2 to 5 are required; field 6 is an optional bool.
                    case "LogMailSend":
                        var Recipients79 = sParams[0].Split(Convert.ToChar("~"));
                        var AttachmentFiles = sParams[1].Split(Convert.ToChar("~"));
                        EldeTro.eMailType_t iMailType79 = (EldeTro.eMailType_t)System.Convert.ToInt32(sParams[2]);
                        short iItemId79 = System.Convert.ToInt16(sParams[3]);
                        int iInternalKey79 = System.Convert.ToInt32(sParams[4]);
                        EldeTro.eSendMailStatus_t iStatus79 = (EldeTro.eSendMailStatus_t)System.Convert.ToInt32(sParams[5]);
                        bool bIsMailGroup = false;
                        try { bIsMailGroup = System.Convert.ToBoolean(sParams[6]); } catch { }
                        for (int I = 0; I < Recipients79.Length; I++)
                        {
                            var sRecipient = Recipients79[I];
                            // Empty entries are skipped, so "a~~b" logs two rows. Each recipient
                            // is logged under the item from index 3.
                            if (sRecipient == null || sRecipient.Length == 0) continue;
                            _mdb.LogMailSend(_Token, iItemId79, 0, sRecipient, iMailType79, iInternalKey79, iStatus79, bIsMailGroup);
                        }
                        for (var I2 = 0; I2 < AttachmentFiles.Length; I2++)
                        {
                            var sAttachmentFile = AttachmentFiles[I2];
                            if (sAttachmentFile == null || sAttachmentFile.Length == 0) continue;
                            // Attachments are logged under the token's parent item, with the same
                            // type, key, status and group flag as the recipients.
                            _mdb.LogMailSend(_Token, _Token.iParentItemId, 0, sAttachmentFile, iMailType79, iInternalKey79, iStatus79, bIsMailGroup);
                        }
                        break;

                    // Reports a mail result. The status is at index 0; optional text at index 1 is
                    // shown above the message, followed by a blank line.
                    case "SendMailRetVal":
                        if (_Token.iItemId == 6699 || _Token.iItemId == 6969 || _Token.bSafeMode) EldeTro.CLogger.LogErr(String.Format("6699 SendMailRetVal"));
                        EldeTro.eSendMailStatus_t iSts = (EldeTro.eSendMailStatus_t)System.Convert.ToInt32(sParams[0]);
                        string sMailMsg = "";
                        if (sParams.Length > 1)
                        {
                            try { sMailMsg = sParams[1]; }
                            catch { }
                        }
                        // Success shows message 22, partial success 56, a certificate failure 66,
                        // and any other status 19. Only success uses the information icon.
                        if (iSts == EldeTro.eSendMailStatus_t.Success)
                        {
                            if (_Token.iItemId == 6699 || _Token.iItemId == 6969 || _Token.bSafeMode) EldeTro.CLogger.LogErr(String.Format("6699 SendMailRetVal 1"));
                            CalvoNix.CMsg.Show(_Form1, _Token, (sMailMsg.Length > 0 ? sMailMsg + "\n\n" : "") + _mdb.Msg(22, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            if (_Token.iItemId == 6699 || _Token.iItemId == 6969 || _Token.bSafeMode) EldeTro.CLogger.LogErr(String.Format("6699 SendMailRetVal 2"));
                        }
                        else
                            if (iSts == EldeTro.eSendMailStatus_t.ePartialyOk)
                        {
                            if (_Token.iItemId == 6699 || _Token.iItemId == 6969 || _Token.bSafeMode) EldeTro.CLogger.LogErr(String.Format("6699 SendMailRetVal 3"));
                            CalvoNix.CMsg.Show(_Form1, _Token, (sMailMsg.Length > 0 ? sMailMsg + "\n\n" : "") + _mdb.Msg(56, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                            if (_Token.iItemId == 6699 || _Token.iItemId == 6969 || _Token.bSafeMode) EldeTro.CLogger.LogErr(String.Format("6699 SendMailRetVal 4"));
                        }
                        else
                            if (iSts == EldeTro.eSendMailStatus_t.eFailCertificate)
                        {
                            if (_Token.iItemId == 6699 || _Token.iItemId == 6969 || _Token.bSafeMode) EldeTro.CLogger.LogErr(String.Format("6699 SendMailRetVal 5"));
                            CalvoNix.CMsg.Show(_Form1, _Token, (sMailMsg.Length > 0 ? sMailMsg + "\n\n" : "") + _mdb.Msg(66, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                            if (_Token.iItemId == 6699 || _Token.iItemId == 6969 || _Token.bSafeMode) EldeTro.CLogger.LogErr(String.Format("6699 SendMailRetVal 6"));
                        }
                        else
                        {
                            if (_Token.iItemId == 6699 || _Token.iItemId == 6969 || _Token.bSafeMode) EldeTro.CLogger.LogErr(String.Format("6699 SendMailRetVal 7"));
                            CalvoNix.CMsg.Show(_Form1, _Token, (sMailMsg.Length > 0 ? sMailMsg + "\n\n" : "") + _mdb.Msg(19, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                            if (_Token.iItemId == 6699 || _Token.iItemId == 6969 || _Token.bSafeMode) EldeTro.CLogger.LogErr(String.Format("6699 SendMailRetVal 8"));
                        }
                        break;

                    // Coupon invoice. The coupon list is read from index 0 and the owner id from
                    // index 1 (0 when missing).
                    case "btCoupons_CreateInvoice":
                        EZdb.CCouponInvoiceList Lst92 = new EZdb.CCouponInvoiceList(_Token, _mdb, null);
                        Lst92.FromString(sParams[0]);
                        int iPropertyOwnerId92 = 0;
                        try { iPropertyOwnerId92 = System.Convert.ToInt32(sParams[1]); }
                        catch { }

                        EZInvoice.frmInvoice F92 = new EZInvoice.frmInvoice(true, _Token, _mdb, _Token.iInvoiceItemId, EldeTro.eFrmInvoice_OpenParamType_t.CouponList, Lst92.lst, iPropertyOwnerId92, EldeTro.eAttribution_t.CouponCompany);
                        // The invoice form is modal. Only an OK result starts replication.
                        F92.ShowDialog();
                        if (F92.DialogResult == DialogResult.OK)
                        {
                            EZdb.CDoRepl.ReplOnDiferentThread(_Token);
                        }
                        // An optional coupons report follows. It opens only when index 2 holds a
                        // date later than the fixed fallback; missing or unparsable dates keep the
                        // fallback and skip the report.
                        dtStart = dtEnd = System.Convert.ToDateTime("2001-01-01");
                        try
                        {
                            dtStart = System.Convert.ToDateTime(sParams[2]);
                            dtEnd = System.Convert.ToDateTime(sParams[3]);
                        }
                        catch { }
                        if (dtStart <= System.Convert.ToDateTime("2001-01-01")) break;
                        COpenRpts.OpenRpt(_Token, _mdb, "Coupons", dtStart, dtEnd);
                        break;

                    // Each '~' piece of index 0 becomes one owner invoice line. The non-modal form
                    // receives the list and the owner id from index 1.
                    case "btMonthlyPropertyOwner_CreateInvoice":
                        var sArray93 = sParams[0].Split(Convert.ToChar("~"));
                        ArrayList lstMonthlyPaymentData93 = new ArrayList();
                        for (int I93 = 0; I93 < sArray93.Length; I93++)
                        {
                            EZdb.CPropertyOwner_ForInvoice_Line L93 = new EZdb.CPropertyOwner_ForInvoice_Line();
                            L93.FromString(sArray93[I93]);
                            lstMonthlyPaymentData93.Add(L93);
                        }
                        int iPropertyOwnerId93 = 0;
                        try { iPropertyOwnerId93 = System.Convert.ToInt32(sParams[1]); }
                        catch { }

                        EZInvoice.frmInvoice F93 = new EZInvoice.frmInvoice(false, _Token, _mdb, _Token.iInvoiceItemId, EldeTro.eFrmInvoice_OpenParamType_t.MonthlyPropertyOwnerList, lstMonthlyPaymentData93, iPropertyOwnerId93, EldeTro.eAttribution_t.PropetyMng);
                        F93.Show();
                        break;

                    // Converts a DataSet XML file (path at index 0) into a CSV named from index 1
                    // plus ".csv".
                    case "ExportToExcel":
                        try
                        {
                            string sDsPath = sParams[0];
                            string sFileName = sParams[1] + ".csv";
                            DataSet Ds = new DataSet();
                            System.Xml.XmlReaderSettings XmlSettings = new System.Xml.XmlReaderSettings();
                            // DTD processing is prohibited and no resolver is set, so reading the
                            // file fetches no external content.
                            XmlSettings.DtdProcessing = System.Xml.DtdProcessing.Prohibit;
                            XmlSettings.XmlResolver = null;
                            using (System.Xml.XmlReader XmlRdr = System.Xml.XmlReader.Create(sDsPath, XmlSettings))
                            {
                                Ds.ReadXml(XmlRdr);
                            }
                            // An empty result path shows no message. Message 88 gets its @DirPath
                            // placeholder replaced with the saved path. Any error is logged.
                            string sFinalPath = new CFileIO().DsToFileRPT(_Token, _mdb, sFileName, Ds);
                            if (sFinalPath != "") CMsg.Show(_Token, _mdb.Msg(88, _Token.eLang).Replace("@DirPath", sFinalPath), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                        }
                        catch (Exception E)
                        {
                            EldeTro.CLogger.LogErr("form1.ExportToExcel", E);

                        }
                        break;

                    // SMS and WhatsApp sending share one body, and substrings of the event name
                    // choose the message builder. The checks run in this order: service worker,
                    // property owner, invoice, coupon, and otherwise order confirmation.
                    case "SendSMS":
                    case "SendInvoiceSMS":
                    case "SendWhatsup":
                    case "SendInvoiceWhatsup":
                    case "SendPropOwnerSMS":
                    case "SendWorkerSMS":
                    case "SendServiceWorkerSMS":
                    case "SendCouponSMS":
                    case "SendCouponWhatsup":
                        bool bInvoice = sDesc.Contains("Invoice");
                        // Names containing "Whatsup" open a browser link below; all other names
                        // send an SMS.
                        bool bWhatsApp = sDesc.Contains("Whatsup");
                        bool bPropOwner = sDesc.Contains("PropOwner");
                        bool bWorker = sDesc.Contains("ServiceWorker");
                        bool bCoupon = sDesc.Contains("Coupon");
                        GalvaRix.SmsPackage package = null;
                        // Every builder gets local data access, the client item, the main form,
                        // the parent item and the language, plus the item at index 0 and the
                        // record id at index 1.
                        if (bWorker)
                        {
                            var link = new GalvaRix.Invoice.ServiceWorkerLink()
                            {
                                Data = new EZdb.CDBInterface(_mdb, null, _Token.Cache),
                                ClientsItemId = _Token.Item.iClientItemId,
                                Sender = _Form1,
                                ParentItemId = _Token.Item.iParentItemId,
                                Lang = (short)_Token.eLang,
                                ItemId = Convert.ToInt16(sParams[0]),
                                iWorkerId = Convert.ToInt32(sParams[1]),
                                bWhatsApp = bWhatsApp
                            };
                            // If Create fails, its message is shown when it is non-empty, and the
                            // method returns without sending.
                            if (link.Create())
                            {
                                package = link.Package;
                            }
                            else
                            {
                                if (!String.IsNullOrEmpty(link.Msg))
                                {
                                    CMsg.Show(_Token, link.Msg, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                }
                                return;
                            }
                        }
                        else
                            if (bPropOwner)
                        {
                            var link = new GalvaRix.Invoice.PropOwnerLink()
                            {
                                Data = new EZdb.CDBInterface(_mdb, null, _Token.Cache),
                                ClientsItemId = _Token.Item.iClientItemId,
                                Sender = _Form1,
                                ParentItemId = _Token.Item.iParentItemId,
                                Lang = (short)_Token.eLang,
                                ItemId = Convert.ToInt16(sParams[0]),
                                iPropertyOwnerId = Convert.ToInt32(sParams[1]),
                                bWhatsApp = bWhatsApp
                            };
                            if (link.Create())
                            {
                                package = link.Package;
                            }
                            else
                            {
                                if (!String.IsNullOrEmpty(link.Msg))
                                {
                                    CMsg.Show(_Token, link.Msg, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                }
                                return;
                            }
                        }
                        else
                            if (bInvoice)
                        {
                            var link = new GalvaRix.Invoice.InvoiceLink()
                            {
                                Data = new EZdb.CDBInterface(_mdb, null, _Token.Cache),
                                ClientsItemId = _Token.Item.iClientItemId,
                                Sender = _Form1,
                                ParentItemId = _Token.Item.iParentItemId,
                                Lang = (short)_Token.eLang,
                                ItemId = Convert.ToInt16(sParams[0]),
                                InvoiceInternalKey = Convert.ToInt32(sParams[1]),
                                bWhatsApp = bWhatsApp
                            };
                            if (link.Create())
                            {
                                package = link.Package;
                            }
                            else
                            {
                                if (!String.IsNullOrEmpty(link.Msg))
                                {
                                    CMsg.Show(_Token, link.Msg, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                }
                                return;
                            }
                        }
                        else
                            if (bCoupon)
                        {
                            var link = new GalvaRix.Invoice.CouponLink()
                            {
                                Data = new EZdb.CDBInterface(_mdb, null, _Token.Cache),
                                ClientsItemId = _Token.Item.iClientItemId,
                                Sender = _Form1,
                                ParentItemId = _Token.Item.iParentItemId,
                                Lang = (short)_Token.eLang,
                                ItemId = Convert.ToInt16(sParams[0]),
                                iCouponInternalKey = Convert.ToInt32(sParams[1]),
                                bWhatsApp = bWhatsApp
                            };
                            if (link.Create())
                            {
                                package = link.Package;
                            }
                            else
                            {
                                if (!String.IsNullOrEmpty(link.Msg))
                                {
                                    CMsg.Show(_Token, link.Msg, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                }
                                return;
                            }
                        }
                        else
                        {
                            // Order confirmation. The order is at index 1, the line type at 2 and
                            // the reservation line at 3; the last two default to 0.
                            int rlId = 0;
                            try { rlId = Convert.ToInt32(sParams[3]); } catch { }
                            EldeTro.eOrderLineType_t iline = 0;
                            try { iline = (EldeTro.eOrderLineType_t)Convert.ToInt32(sParams[2]); } catch { }
                            var link = new GalvaRix.Order.OrderConfirmationLink()
                            {
                                Data = new EZdb.CDBInterface(_mdb, null, _Token.Cache),
                                ClientsItemId = _Token.Item.iClientItemId,
                                Sender = _Form1,
                                ParentItemId = _Token.Item.iParentItemId,
                                Lang = (short)_Token.eLang,
                                ItemId = Convert.ToInt16(sParams[0]),
                                OrderId = Convert.ToInt32(sParams[1]),
                                LineType = (short)iline,
                                ReservationsLineId = rlId,
                                bWhatsApp = bWhatsApp
                            };
                            if (link.Create())
                            {
                                package = link.Package;
                            }
                            else
                            {
                                if (!String.IsNullOrEmpty(link.Msg))
                                {
                                    CMsg.Show(_Token, link.Msg, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                }
                                return;
                            }
                        }
                        // A builder that succeeds but yields no package ends the case quietly.
                        if (package == null) break;
                        if (!bWhatsApp)
                        {
                            // SMS: a sent count above 0 shows message 22; otherwise message 19 is
                            // shown.
                            if (new GarbeZa.CSMS().SendSMS(_Token, _mdb, package.Cells, package.Callback, package.Text, _Token.Item.iParentItemId) > 0)
                            {
                                CalvoNix.CMsg.Show(_Token, _mdb.Msg(22, _Token.eLang), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                            }
                            else
                            {
                                CalvoNix.CMsg.Show(_Token, _mdb.Msg(19, _Token.eLang), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                            }
                        }
                        else
                        {
                            string msg = "";
                            string phone = "";
                            // WhatsApp: HTML line breaks in the text become spaces. Only the first
                            // phone number is used; if there is none, the case ends.
                            msg = package.Text.Replace("<br />", " ");
                            try
                            {
                                phone = package.Cells[0];
                            }
                            catch { }
                            if (String.IsNullOrEmpty(phone)) break;
                            // Dashes, spaces and '+' are removed. A number starting with "05"
                            // loses its leading 0 and gets 972 in front, so "050-123 4567" becomes
                            // "972501234567". A number shorter than two characters throws in
                            // Substring; that is caught and the number is used as it is.
                            phone = phone.Replace("-", "").Replace(" ", "").Replace("+", "");
                            try
                            {
                                if (phone.Substring(0, 2) == "05")
                                {
                                    phone = "972" + phone.Substring(1);
                                }
                            }
                            catch { }
                            // Both values are URL-escaped and the link is handed to the shell,
                            // which opens it with the default handler.
                            Process.Start(string.Format("https://api.whatsapp.com/send?phone={0}&text={1}", Uri.EscapeDataString(phone), Uri.EscapeDataString(msg)));
                        }
                        break;

                    // Rebuilds the main toolbar on request.
                    case "LoadMainToolBar":
                        _Form1.LoadMainToolBar();
                        break;

                    // The worker type from index 0 (0 when missing) selects which workers the
                    // modal list shows.
                    case "ServiceWorkersList":
                        int iWorkerType = 0;
                        try { iWorkerType = System.Convert.ToInt16(sParams[0]); }
                        catch { }
                        var frm = new GarbeZa.Forms.ServiceWorkers(_Token, _mdb);
                        frm.eWorkerType = (EldeTro.eWorkerType_t)iWorkerType;
                        frm.ShowDialog();
                        break;

                    // Reschedules automatic room cleanings for the item at index 0.
                    case "ReSchedCleanings":
                        short iItemId120 = 0;
                        try { iItemId120 = System.Convert.ToInt16(sParams[0]); }
                        catch { }
                        // Selects reservation lines of type 0 with iStatus 1 and iLineStatus 1
                        // whose end date is today or later. Values are substituted for
                        // placeholders in the SQL text.
                        sCaseSql = "select iLineId from Reservations where iItemId = @iItemId and dtEnd >= '@dtNow' and iLineType = 0 and iStatus = 1 and iLineStatus = 1";
                        sCaseSql = sCaseSql.Replace("@iItemId", iItemId120.ToString());
                        // Today is written as "yyyy-MM-dd" inside the quotes already present in
                        // the query text.
                        sCaseSql = sCaseSql.Replace("@dtNow", EldeTro.dt.Now().ToString("yyyy-MM-dd"));
                        var Ds120 = _mdb.ds(sCaseSql);
                        GarbeZa.CSchedCleaningLines cCln120 = new GarbeZa.CSchedCleaningLines(_mdb);
                        // Online, the scheduler writes through the web service. Replication runs
                        // once, after every line is handled.
                        if (_Token.eAppMode == EldeTro.AppMode.OnLine)
                        {
                            cCln120.Service = new EZdb.CWebService(_Token);
                        }
                        for (int iRow120 = 0; iRow120 < Ds120.Tables[0].Rows.Count; iRow120++)
                        {
                            int iLineId120 = System.Convert.ToInt32(Ds120.Tables[0].Rows[iRow120]["iLineId"]);
                            cCln120.SchedAutoRoomCleanings(iItemId120, iLineId120);
                        }
                        if (_Token.eAppMode == EldeTro.AppMode.OnLine)
                        {
                            EZdb.CDoRepl.ReplOnDiferentThread(_Token);
                        }
                        break;

                    // Marketing report. The item is at index 2, and the origin at 3 only when
                    // exactly six fields arrive.
                    case "btMoreMarketingMgr":
                        short iItemId125 = 0;
                        int iOriginId125 = 0;
                        try { iItemId125 = System.Convert.ToInt16(sParams[2]); }
                        catch { }
                        if (sParams.Length == 6)
                        {
                            try { iOriginId125 = System.Convert.ToInt32(sParams[3]); }
                            catch { }
                        }
                        // The period is always the last two fields, whatever the count. Missing
                        // dates fall back to a fixed early start and a far-future end. So
                        // "a;b;7;3;d1;d2" gives item 7, origin 3 and the period d1 to d2.
                        try { dtStart = System.Convert.ToDateTime(sParams[sParams.Length - 2]); }
                        catch
                        {
                            dtStart = System.Convert.ToDateTime("2001-01-01");
                        }
                        try { dtEnd = System.Convert.ToDateTime(sParams[sParams.Length - 1]); }
                        catch
                        {
                            dtEnd = System.Convert.ToDateTime("2101-01-01");
                        }

                        COpenRpts.OpenRpt(_Settings, "RptMarketingLines", dtStart, dtEnd, iItemId125.ToString() + ";" + iOriginId125.ToString());
                        break;

                    // Orders report from marketing. The item is at index 2, and the period comes
                    // from the last two fields, like the case above.
                    case "btMoreOrdersMarketingMgr":
                        short iItemId126 = 0;
                        int iFieldIdx126 = 0;
                        try { iItemId126 = System.Convert.ToInt16(sParams[2]); }
                        catch { }
                        if (sParams.Length == 6)
                        {
                            try { iFieldIdx126 = System.Convert.ToInt32(sParams[3]); }
                            catch { }
                        }
                        try { dtStart = System.Convert.ToDateTime(sParams[sParams.Length - 2]); }
                        catch
                        {
                            dtStart = System.Convert.ToDateTime("2001-01-01");
                        }
                        try { dtEnd = System.Convert.ToDateTime(sParams[sParams.Length - 1]); }
                        catch
                        {
                            dtEnd = System.Convert.ToDateTime("2101-01-01");
                        }

                        string sRpt = "RptOrders";
                        string sRptTitle = _mdb.Translate("RptOrders", _Token.eLang);
                        EldeTro.eOrderLineType_t eLine = EldeTro.eOrderLineType_t.All;
                        // Item values 90 and 91 select Reservation lines; any other value is used
                        // directly as the line type number.
                        if (iItemId126 == 90 || iItemId126 == 91)
                        {
                            eLine = EldeTro.eOrderLineType_t.Reservation;
                        }
                        else { eLine = (EldeTro.eOrderLineType_t)iItemId126; }
                        sRptTitle = sRptTitle + " - " + _mdb.Translate("ByDtStart", _Token.eLang);

                        // The report always searches by start date and passes no further filters.
                        EldeTro.RptOrders_ByWhat_e iCondSearch = EldeTro.RptOrders_ByWhat_e.By_dtStart;
                        DataSet Ds126 = _mdb.dsOrdersRpt(_Token.bHeadOffice,
                                                  _Token.iItemId,
                                                  _Token.iItemBranchId,
                                                  sRpt,
                                                  sRptTitle,
                                                  1,
                                                  dtStart,
                                                  dtEnd,
                                                  0,
                                                  0,
                                                  0,
                                                  iCondSearch,
                                                  eLine,
                                                  "",
                                                  "");

                        // The window gets the data set, a report factory with item, invoice item
                        // and period, and the orders stylesheet.
                        GarbeZa.frmSimpleHtml F126 = new GarbeZa.frmSimpleHtml(_Token);
                        F126.sTitle = _mdb.Translate(sRpt, _Token.eLang);
                        F126.sXslPath = CalvoNix.XslFactory.XmlXslPath(_Token, _mdb, _Token.eLang, sRpt + ".xsl");
                        CalvoNix.CXmlRpt_Regular XmlRptFactory = null;
                        XmlRptFactory = new CalvoNix.CXmlRpt_Regular();
                        XmlRptFactory.iItemId = _Token.iItemId;
                        XmlRptFactory.iInvoiceItemId = _Token.iInvoiceItemId;
                        XmlRptFactory.dtStart = dtStart;
                        XmlRptFactory.dtEnd = dtEnd;
                        XmlRptFactory.mdb = _mdb;
                        F126.dsData = Ds126;
                        F126.XmlRptFactory = XmlRptFactory;
                        // The third filter lists clerks: 0 for all, then every active user of the
                        // real parent item, sorted by full name.
                        F126.bUseFilter3 = true;
                        F126.sFilterName3 = "iClerkId";
                        F126.AddFilterOption3 = "0," + _mdb.Translate("Clerk", _Token.eLang) + " " + _mdb.Translate("All", _Token.eLang);
                        var DsUsers = _mdb.ds("select iUserId, sFullName from Users as A where iItemId = " + _Token.iRealParentItemId + " and bActive = 1 Order By sFullName");
                        for (int i = 0; i < DsUsers.Tables[0].Rows.Count; i++)
                        {
                            F126.AddFilterOption3 = DsUsers.Tables[0].Rows[i]["iUserId"].ToString() + ";" + DsUsers.Tables[0].Rows[i]["sFullName"].ToString();
                        }
                        F126.LoadHtml(500, 360, _mdb);
                        F126.bIsNotDialog = true;
                        F126.eType = EldeTro.eSimpleHtml_t.eSimpleHtml_Print;
                        F126.Show();
                        break;

                    case "frmAddsPriceList":
                        COpenForms.OpenFrm(_Form1, _Settings, sDesc);
                        break;

                    // The whole sParam is read as a bool. "True" or "true" forces a reload;
                    // anything else does not.
                    case "OnReplBroughtData":
                        bool bForce = false;
                        try { bForce = System.Convert.ToBoolean(sParam); }
                        catch { bForce = false; }
                        OnReplBroughtData F112 = new OnReplBroughtData();
                        F112.Force = bForce;
                        _Form1.OnReplBroughtData(F112);
                        break;

                    // Workers board. The date is at index 1 (now when missing) and the get-out
                    // flag at index 2.
                    case "btWorkersBoard":
                        try { System.Convert.ToInt16(sParams[0]); }
                        catch { }
                        DateTime dt147 = EldeTro.dt.Now();
                        try { dt147 = System.Convert.ToDateTime(sParams[1]); }
                        catch { dt147 = EldeTro.dt.Now(); }
                        bool bGetOut = false;
                        try { bGetOut = System.Convert.ToBoolean(sParams[2]); }
                        catch { bGetOut = false; }

                        // The two modes use different form names, so each can be open once at the
                        // same time.
                        string Id = bGetOut ? "WorkersBoard_" : "WorkersBoard";
                        var F147 = _Token.Forms.IsFormOpen(Id);
                        // A new board opens modal in get-out mode and non-modal otherwise. An open
                        // board instead gets the new date, redraws and comes to the front.
                        if (F147 == null)
                        {
                            MidaLia.Forms.WorkersBoard Frm147 = new MidaLia.Forms.WorkersBoard(_Settings, _mdb, bGetOut);
                            Frm147.Name = Id;
                            Frm147.dtDate = dt147;
                            if (bGetOut) Frm147.ShowDialog();
                            else
                                Frm147.Show();
                        }
                        else
                        {
                            MidaLia.Forms.WorkersBoard refFrm = ((MidaLia.Forms.WorkersBoard)F147);
                            refFrm.dtDate = dt147;
                            refFrm.RefreshDisplay();
                            refFrm.Activate();
                        }
                        break;

                    // Marks a client notice as jumped. The client is at index 0 and the notice
                    // line at index 1.
                    case "UpdNoticeJumped":
                        short iClientId148 = 0;
                        int iClientNoticeLineId148 = 0;
                        try { iClientId148 = System.Convert.ToInt16(sParams[0]); }
                        catch { }
                        try { iClientNoticeLineId148 = System.Convert.ToInt32(sParams[1]); }
                        catch { }
                        new EZdb.CNotices(_Token, _Settings.mdb).UpdNoticeJumped(iClientId148, iClientNoticeLineId148);
                        break;

                    // Postpones a client notice by ten minutes and also passes the new time as
                    // "HH:mm". Min149 holds the hour and Sec149 the minute, each zero-padded. So
                    // 09:05 becomes "09:15", and 23:55 becomes "00:05" with Dt149 carrying the
                    // next day's date.
                    case "UpdNoticeTiming":
                        short iClientId149 = 0;
                        int iClientNoticeLineId149 = 0;
                        try { iClientId149 = System.Convert.ToInt16(sParams[0]); }
                        catch { }
                        try { iClientNoticeLineId149 = System.Convert.ToInt32(sParams[1]); }
                        catch { }
                        var Dt149 = EldeTro.dt.Now();
                        Dt149 = Dt149.AddMinutes(10);
                        string Min149 = Dt149.Hour.ToString();
                        if (Min149.Length < 2) Min149 = "0" + Min149;
                        string Sec149 = Dt149.Minute.ToString();
                        if (Sec149.Length < 2) Sec149 = "0" + Sec149;
                        new EZdb.CNotices(_Token, _Settings.mdb).UpdNoticeTiming(iClientId149, iClientNoticeLineId149, Dt149, Min149 + ":" + Sec149);
                        break;

                    // Edits activity timings. Read-only users are refused.
                    case "btActivityTiming":
                    case "btActivityTiming_ByAttendant":
                        if (_Token.eUserPermission == EldeTro.eUserPermission_t.ReadOnly)
                        {
                            CMsg.Show(_Token, _mdb.Translate("Access denied", _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            return;
                        }

                        // Fields: index 0 activity list, 1 order, 2 and 3 dates (now when
                        // missing), 4 worker id. The worker id is required and unguarded.
                        int iOrderId148 = 0;
                        string sLst148 = sParams[0];
                        GalvaRix.ClstActivities LstActvs148 = new GalvaRix.ClstActivities(Data);
                        LstActvs148.FromString(sLst148);
                        try { iOrderId148 = System.Convert.ToInt32(sParams[1]); }
                        catch { }
                        DateTime dt148Start, dt148End;
                        try { dt148Start = System.Convert.ToDateTime(sParams[2]); } catch { dt148Start = EldeTro.dt.Now(); }
                        try { dt148End = System.Convert.ToDateTime(sParams[3]); } catch { dt148End = EldeTro.dt.Now(); }
                        int iWorkerId148 = System.Convert.ToInt32(sParams[4]);
                        short iItemId148 = LstActvs148.iItemId;
                        // A refused edit permission shows message 1984 and returns.
                        if (!GalvaRix.Misc.HasEdtPermission("btActivityTiming",_Token.eUserPermission, new EZdb.CDBInterface(_mdb, null, _Token.Cache), iItemId148, _Token.GetItem(iItemId148).iParentItemId, iWorkerId148, (short)0))
                        {
                            CMsg.Show(_Token, _mdb.Msg(1984, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            return;
                        }
                        RalteRia.Data.Types.eActvBooard_ViewType_t TmngType = RalteRia.Data.Types.eActvBooard_ViewType_t.ByRoom;
                        if (sDesc == "btActivityTiming_ByAttendant")
                        {
                            TmngType = RalteRia.Data.Types.eActvBooard_ViewType_t.ByAttendant;
                        }
                        // Reads iResMode of the reservation line whose iOrderId equals the worker
                        // id. If no row comes back, Rows[0] throws into the outer handler.
                        short resMode = System.Convert.ToInt16(_mdb.ds(String.Format("select iResMode from Orders where iItemId = {0} and iOrderId = {1} and iLineType = {2}", iItemId148, iWorkerId148, (short)EldeTro.eOrderLineType_t.Reservation)).Tables[0].Rows[0]["iResMode"]);
                        // The activity definition supplies the department, sub-department,
                        // description and default duration used by the dialog.
                        var activity = new GalvaRix.CExtrasList(new EZdb.CDBInterface(_mdb), LstActvs148.iItemId, (short)0, 0).GetExtraBy_iExtraId((int)LstActvs148.iExtraId);
                        GarbeZa.Forms.ActivityTimingNew F148New = null;
                        // Both views take the same argument list. With iResMode 7 the range is
                        // open, from MinValue to MaxValue; otherwise it runs from the start date
                        // to one day past the end date. The view is wrapped in ActivityTimingNew
                        // and given it as Parent.
                        if (TmngType == RalteRia.Data.Types.eActvBooard_ViewType_t.ByAttendant)
                        {
                            var F148Wrkrs = new GarbeZa.Forms.ActivityTimingWorkersView(new EZdb.CDBInterface(_mdb, null, _Token.Cache), _mdb, _Token, LstActvs148.iItemId,
                                                                iWorkerId148, LstActvs148.lst[0].dtStart, (short)iOrderId148, LstActvs148.iAddsLineId, 0, LstActvs148.iExtraId,
                                                                activity.iDeptId, activity.iSubDeptId, activity.sDesc, activity.iActivityDefaultDuiration,
                                                                            resMode == 7 ? DateTime.MinValue : dt148Start, resMode == 7 ? DateTime.MaxValue : dt148End.AddDays(1), 0, null);
                            F148New = new GarbeZa.Forms.ActivityTimingNew(F148Wrkrs);
                            F148Wrkrs.Parent = F148New;
                        }
                        else
                        {
                            GarbeZa.Forms.ActivityTimingView F148 = new GarbeZa.Forms.ActivityTimingView(_mdb, new EZdb.CDBInterface(_mdb, null, _Token.Cache), _Token, LstActvs148.iItemId,
                                                                    iWorkerId148, LstActvs148.lst[0].dtStart, (short)iOrderId148, LstActvs148.iAddsLineId, 0, LstActvs148.iExtraId,
                                                                    activity.iDeptId, activity.iSubDeptId, activity.sDesc, activity.iActivityDefaultDuiration,
                                                                            resMode == 7 ? DateTime.MinValue : dt148Start, resMode == 7 ? DateTime.MaxValue : dt148End.AddDays(1), 0, null);

                            F148New = new GarbeZa.Forms.ActivityTimingNew(F148);
                            F148.Parent = F148New;
                        }
                        F148New.ShowDialog(_Form1);

                        // Cancel leaves the method. A timing string equal to the one passed in
                        // means nothing changed, so nothing is saved.
                        if (F148New.DialogResult != DialogResult.OK) return;
                        string sActivities148 = F148New.TimingsAsString;

                        if (sActivities148 == sLst148)
                            break;
                        LstActvs148.FromString(sActivities148);
                        bool bAllowTiming148 = true;
                        // Online, the timings are sent to the server. Offline, the list saves
                        // through the shared interface.
                        if (_Token.eAppMode == EldeTro.AppMode.OnLine)
                        {
                            if (bAllowTiming148)
                            {
                                new EZdb.CWebService(_Token).InsUpdActivities(LstActvs148.iItemId, LstActvs148.iAddsLineId, LstActvs148.lst);
                            }
                        }
                        else
                        {
                            LstActvs148.DBInterface = Data;
                            LstActvs148.InsUpd();
                        }

                        // Offline only, every line is marked dirty in the cache, using its
                        // position in the list as the index.
                        for (int i = 0; i < LstActvs148.lst.Count; i++)
                        {
                            GalvaRix.CActivityLine A = (GalvaRix.CActivityLine)LstActvs148.lst[i];
                            if (_Token.eAppMode == EldeTro.AppMode.OffLine)
                            {
                                _Token.Cache.Activities.MarkDirty(A.iItemId, A.iAddsLineId, (short)i, A.dtStart, A.dtEnd);
                            }
                        }
                        // Online, only the Activities table is replicated, starting one minute
                        // before now.
                        if (_Token.eAppMode == EldeTro.AppMode.OnLine)
                            EZdb.CDoRepl.ReplOneTbl_OnDiferentThread(_Token, "Activities", System.DateTime.Now.AddMinutes(-1));

                        // Both boards are flagged for redraw, and a forced reload is sent to the
                        // main form.
                        _Token.MyPages.ActvAirPortBoard.bNeedRefreshDisply = true;
                        _Token.MyPages.ActivityBoard.bNeedRefreshDisply = true;
                        _Form1.OnReplBroughtData(new OnReplBroughtData() { Force = true });
                        break;

                    // Cancels activity timings by setting the quantity to 0. Read-only users are
                    // refused.
                    case "btDeleteActivityTiming":
                    case "btDeleteActivityTiming_ThisOneOnly":
                        if (_Token.eUserPermission == EldeTro.eUserPermission_t.ReadOnly)
                        {
                            CMsg.Show(_Token, _mdb.Translate("Access denied", _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            return;
                        }

                        // The _ThisOneOnly variant always changes only the first line of the list
                        // that was passed in.
                        bool bThisOneOnly148 = sDesc.IndexOf("ThisOneOnly") > -1;
                        string sLst148a = sParams[0];
                        GalvaRix.ClstActivities LstActvs148a = new GalvaRix.ClstActivities(Data);
                        LstActvs148a.FromString(sLst148a);
                        GalvaRix.CActivityLine actv148a = (GalvaRix.CActivityLine)LstActvs148a.lst[0];
                        short iItemId148a = LstActvs148a.iItemId;
                        // The worker id used for the permission check comes from the cached Adds
                        // row of the activity.
                        int iWkrId148a = _Token.Cache.Adds.Get(iItemId148a, LstActvs148a.iAddsLineId).iOrderId;
                        if (!GalvaRix.Misc.HasEdtPermission("btDeleteActivityTiming", _Token.eUserPermission, new EZdb.CDBInterface(_mdb, null, _Token.Cache), iItemId148a, _Token.GetItem(iItemId148a).iParentItemId, iWkrId148a, (short)0))
                        {
                            CMsg.Show(_Token, _mdb.Msg(1984, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            return;
                        }
                        // The list is reloaded from the database, so all lines of that Adds row
                        // are known before deciding.
                        LstActvs148a.LoadFromDB(LstActvs148a.iItemId, LstActvs148a.iAddsLineId);

                        if (LstActvs148a.lst.Count > 1 && !bThisOneOnly148)
                        {
                            bool bOneIsPast = false;
                            if (CMsg.Show(_Token, _mdb.Msg(199, _Token.eLang), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.OK)
                            {
                                // Lines starting today or later get quantity 0. Earlier lines are
                                // left unchanged and noted, which shows message 338 after saving.
                                // "Today" is midnight, taken from a round trip through the short
                                // date text.
                                foreach (GalvaRix.CActivityLine A in LstActvs148a.lst)
                                {
                                    if (A.dtStart >= System.Convert.ToDateTime(DateTime.Now.ToShortDateString())) A.iQty = 0;
                                    else
                                        bOneIsPast = true;
                                }
                                LstActvs148a.InsUpd();
                                if (bOneIsPast)
                                {
                                    CMsg.Show(_Token, _mdb.Msg(338, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                                }
                            }
                            else
                            {
                                actv148a.iQty = 0;
                                actv148a.DBInterface = Data;
                                actv148a.InsUpdActivity();

                                if (_Token.eAppMode == EldeTro.AppMode.OffLine)
                                {
                                    _Token.Cache.Activities.MarkDirty(actv148a.iItemId, actv148a.iAddsLineId, actv148a.iIndex, actv148a.dtStart, actv148a.dtEnd);
                                }
                            }
                        }
                        else
                        {
                            // With one line, or the _ThisOneOnly variant, quantity 0 is saved for
                            // the first line only. Offline, that line is also marked dirty in the
                            // cache.
                            actv148a.iQty = 0;
                            actv148a.DBInterface = Data;
                            actv148a.InsUpdActivity();
                            if (_Token.eAppMode == EldeTro.AppMode.OffLine)
                            {
                                _Token.Cache.Activities.MarkDirty(actv148a.iItemId, actv148a.iAddsLineId, actv148a.iIndex, actv148a.dtStart, actv148a.dtEnd);
                            }
                        }
                        // Online stations replicate afterwards. Either way, both boards are
                        // flagged, and any that are open redraw at once.
                        if (_Token.eAppMode == EldeTro.AppMode.OnLine)
                            EZdb.CDoRepl.ReplOnDiferentThread(_Token);
                        var Frm148Bd = _Form1.IsFormOpen("ActivitiesBoard");
                        _Token.MyPages.ActivityBoard.bNeedRefreshDisply = true;
                        _Token.MyPages.ActvAirPortBoard.bNeedRefreshDisply = true;
                        var Frm148 = _Form1.IsFormOpen("ActvAirPortBoard");
                        if (Frm148Bd != null)
                        {
                            ((ActivitiesBoard)Frm148Bd).RefreshDisplay();
                        }
                        if (Frm148 != null)
                        {
                            ((MidaLia.Forms.ActvAirPortBoard)Frm148).RefreshDisplay();
                        }
                        break;

                    // Changes the room status of an activity line. A clerk is stopped without a
                    // message when parameter bClerkCanNotChngRoomStatus of the parent item is
                    // "True".
                    case "btActivityLine_ChangeRoomStatus":
                        bool bNoChngRoomStatus148 = false;
                        if (_Token.eUserPermission == EldeTro.eUserPermission_t.Clerk)
                        {
                            if (_Settings.mdb.GetParam(_Token.iParentItemId, "bClerkCanNotChngRoomStatus") == true.ToString())
                            {
                                bNoChngRoomStatus148 = true;
                            }
                        }
                        if (bNoChngRoomStatus148)
                        {
                            break;
                        }
                        string sLst148b = sParams[0];
                        GalvaRix.ClstActivities LstActvs148b = new GalvaRix.ClstActivities(Data);
                        LstActvs148b.FromString(sLst148b);
                        GalvaRix.CActivityLine Actv148b = (GalvaRix.CActivityLine)LstActvs148b.lst[0];
                        // Offline uses the shared interface; online, a new interface with a web
                        // service is built here.
                        if (_Token.eAppMode == EldeTro.AppMode.OffLine)
                        {
                            Actv148b.DBInterface = Data;
                        }
                        else
                        {
                            Actv148b.DBInterface = new EZdb.CDBInterface(_mdb, new EZdb.CWebService(_Token));
                        }
                        Actv148b.UpdActivity_RoomStatus();
                        // The cache entry is marked dirty in both modes, and an open activities
                        // board is redrawn.
                        _Token.Cache.Activities.MarkDirty(Actv148b.iItemId, Actv148b.iAddsLineId, Actv148b.iIndex, Actv148b.dtStart, Actv148b.dtEnd);
                        var Frm148b = _Form1.IsFormOpen("ActivitiesBoard");
                        _Token.MyPages.ActivityBoard.bNeedRefreshDisply = true;
                        if (Frm148b != null)
                        {
                            ((ActivitiesBoard)Frm148b).RefreshDisplay();
                            return;
                        }
                        break;

                    // Shows or POS-prints one invoice. The item is at index 0 and the key at 1;
                    // the exact text "POSPRINT" at index 2 selects the receipt printer.
                    case "btPrintInvoice":
                        short iItemId161 = 0;
                        int iInvoiceInternalKey161 = 0;
                        try { iItemId161 = System.Convert.ToInt16(sParams[0]); }
                        catch { }
                        try { iInvoiceInternalKey161 = System.Convert.ToInt32(sParams[1]); }
                        catch { }
                        bool bPrintPos161 = false;
                        if (sParams.Length > 2)
                        {
                            if (sParams[2] == "POSPRINT") bPrintPos161 = true;
                        }

                        EldeTro.CItem I161;
                        GarbeZa.BCInvoice F161;

                        // With the Invoice license bit, the offline or online invoice class is
                        // chosen by app mode. Without it, a demo invoice class is used.
                        if ((_Token.iLicenseType & (int)EldeTro.eLicenseType_t.Invoice) > 0)
                        {
                            if (_Token.eAppMode == EldeTro.AppMode.OffLine)
                            {
                                F161 = new GarbeZa.CInvoiceOffLine(_Token, _Settings.mdb);
                            }
                            else
                            {
                                F161 = new GarbeZa.CInvoiceOnLine(_Token, _Settings.mdb);
                            }
                        }
                        else
                        {
                            F161 = new GarbeZa.CDemoInvoice(_Token, _Settings.mdb);
                        }
                        F161.iInvoiceInternalKey = iInvoiceInternalKey161;
                        F161.iItemId = iItemId161;
                        // An unknown item id falls back to the station's own item.
                        I161 = _Token.GetItem(iItemId161);
                        if (I161 == null) I161 = _Token.GetItem(_Token.iItemId);

                        if (bPrintPos161)
                        {
                            // POS printing builds and initializes a new dictionary for the station
                            // language.
                            EldeTro.CDictionary D161 = new EldeTro.CDictionary(new EZdb.CDBInterface(_mdb, null, _Token.Cache), _Token.eLang);
                            D161.Init();
                            F161.PosPrinterPrint(D161, I161, iInvoiceInternalKey161, _Token.eLang);
                        }
                        else
                        {
                            // Otherwise the invoice is shown on screen, owned by the main form.
                            F161.Show(_Form1, I161, iInvoiceInternalKey161);
                        }
                        break;

                    // Prints several invoices. Item ids at index 0 and keys at index 1 are
                    // '~'-separated and paired by position.
                    case "btPrintInvoice_All":
                        short iItemId163 = 0;
                        int iInvoiceInternalKey163 = 0;
                        var sItemIds163 = sParams[0].Split(Convert.ToChar("~"));
                        var sInvinceInterKeys163 = sParams[1].Split(Convert.ToChar("~"));
                        if ((_Token.iLicenseType & (int)EldeTro.eLicenseType_t.Invoice) > 0)
                        {
                            if (_Token.eAppMode == EldeTro.AppMode.OffLine)
                            {
                                F161 = new GarbeZa.CInvoiceOffLine(_Token, _Settings.mdb);
                            }
                            else
                            {
                                F161 = new GarbeZa.CInvoiceOnLine(_Token, _Settings.mdb);
                            }
                        }
                        else
                        {
                            F161 = new GarbeZa.CDemoInvoice(_Token, _Settings.mdb);
                        }
                        // Each pair is read without a guard, so a short key list or a bad number
                        // stops the loop; invoices already printed stay printed.
                        for (var i = 0; i < sItemIds163.Length; i++)
                        {
                            F161.iInvoiceInternalKey = iInvoiceInternalKey163 = System.Convert.ToInt32(sInvinceInterKeys163[i]);
                            F161.iItemId = iItemId163 = System.Convert.ToInt16(sItemIds163[i]);
                            I161 = _Token.GetItem(iItemId163);
                            if (I161 == null) I161 = _Token.GetItem(_Token.iItemId);
                            F161.Print(_Form1, I161, iInvoiceInternalKey163, true);
                        }
                        break;

                    // Prints guest registration cards with a wait cursor. Each '~' entry splits on
                    // '^' into item (0), order (1) and reservation line (3).
                    case "btPrintAll_GuestRegCard":
                        short itemId164 = 0;
                        int OrderId164 = 0;
                        int ClientId164 = 0;
                        int iResLineId164 = 0;
                        var sValues164 = sParams[0].Split(Convert.ToChar("~"));
                        _Form1.Cursor = Cursors.WaitCursor;
                        for (int i = 0; i < sValues164.Length; i++)
                        {
                            var sOne164 = sValues164.GetValue(i).ToString().Split(Convert.ToChar("^"));
                            itemId164 = 0;
                            OrderId164 = iResLineId164 = 0;
                            try
                            {
                                itemId164 = System.Convert.ToInt16(sOne164[0]);
                                OrderId164 = System.Convert.ToInt32(sOne164[1]);
                                iResLineId164 = System.Convert.ToInt32(sOne164[3]);
                            }
                            catch { }
                            // A parse error leaves the later fields at 0, and an entry without a
                            // positive reservation line is skipped.
                            if (iResLineId164 <= 0) continue;
                            // The client comes from the reservation line, or from the order's main
                            // line when that gives 0. An error in the second lookup stops the
                            // whole loop.
                            sCaseSql = "select iClientId from Reservations where iItemId = " + itemId164;
                            sCaseSql = sCaseSql + " and iLineId = " + iResLineId164;
                            try { ClientId164 = System.Convert.ToInt32(_mdb.ExecuteScaler(sCaseSql)); }
                            catch { ClientId164 = 0; }
                            if (ClientId164 == 0)
                            {
                                sCaseSql = "select iClientId from Orders where iItemId = " + itemId164;
                                sCaseSql = sCaseSql + " and iLineType = 0 AND iOrderId = " + OrderId164;
                                ClientId164 = System.Convert.ToInt32(_mdb.ExecuteScaler(sCaseSql));
                            }

                            short iCLang164 = _mdb.iClientLang(itemId164, ClientId164);
                            GarbeZa.frmSimpleHtml F164 = new GarbeZa.frmSimpleHtml(_Token);
                            F164.sTitle = _mdb.Translate("GuestRegCard", (EldeTro.eLang_t)iCLang164);
                            F164.sXslPath = CalvoNix.XslFactory.XmlXslPath(_Token, _mdb, (EldeTro.eLang_t)iCLang164, "GuestRegCard" + ".xsl");
                            string sRet164 = "";
                            sRet164 = GarbeZa.CData.xmlGuestRegCard(_Token, _mdb, _Token.GetItem(itemId164), OrderId164, iResLineId164, ClientId164, iCLang164, (short)0);
                            // Each non-empty card is printed, loaded and shown modally, so the
                            // loop waits for the user on every card.
                            if (sRet164.Length > 0)
                            {
                                F164.sXML = sRet164;
                                F164.Print();
                                F164.LoadHtml(500, 500, _mdb);
                                F164.ShowDialog();
                            }
                        }
                        _Form1.Cursor = Cursors.Default;
                        break;

                    // Registration card for one guest. Fields: index 0 item, 1 order, 2 check-in
                    // flag, 3 optional reservation line.
                    case "GuestRegCard":
                        short iItemId165 = 0;
                        int OrderId165 = 0;
                        int ClientId165 = 0;
                        int ResLineId165 = 0;
                        short iCheckIn165 = 0;
                        try { iItemId165 = System.Convert.ToInt16(sParams[0]); }
                        catch { }
                        try { OrderId165 = System.Convert.ToInt32(sParams[1]); }
                        catch { }
                        try { iCheckIn165 = System.Convert.ToInt16(sParams[2]); }
                        catch { }
                        if (sParams.Length > 3)
                        {
                            try { ResLineId165 = System.Convert.ToInt32(sParams[3]); }
                            catch { }
                        }
                        // A reservation line of -1 counts as 0, an order of 0 leaves the method,
                        // and only a positive reservation line shows anything.
                        if (ResLineId165 == -1) ResLineId165 = 0;
                        if (OrderId165 == 0) return;
                        if (ResLineId165 > 0)
                        {
                            _Form1.Cursor = Cursors.WaitCursor;
                            // Client lookup order: the reservation line first, then the order's
                            // main line. The SQL turns nulls into 0, and errors also give 0.
                            sCaseSql = "SELECT case when iClientId is null then 0 else iClientId end from Reservations WHERE iItemId = @iItemId and iLineId = @iLineId";
                            sCaseSql = sCaseSql.Replace("@iItemId", iItemId165.ToString());
                            sCaseSql = sCaseSql.Replace("@iLineId", ResLineId165.ToString());
                            try
                            {
                                ClientId165 = System.Convert.ToInt32(_mdb.ExecuteScaler(sCaseSql));
                            }
                            catch { ClientId165 = 0; }
                            if (ClientId165 == 0)
                            {
                                sCaseSql = "SELECT case when iClientId is null then 0 else iClientId end from Orders WHERE iItemId = @iItemId AND iOrderId = @iOrderId AND iLineType = 0";
                                sCaseSql = sCaseSql.Replace("@iItemId", iItemId165.ToString());
                                sCaseSql = sCaseSql.Replace("@iOrderId", OrderId165.ToString());
                                try
                                {
                                    ClientId165 = System.Convert.ToInt32(_mdb.ExecuteScaler(sCaseSql));
                                }
                                catch { ClientId165 = 0; }
                            }
                            short iCLang165 = _mdb.iClientLang(iItemId165, ClientId165);
                            GarbeZa.frmSimpleHtml F165 = new GarbeZa.frmSimpleHtml(_Token);
                            F165.sTitle = _mdb.Translate("GuestRegCard", (EldeTro.eLang_t)iCLang165);
                            // Language 0 is shown left to right; any other language right to left.
                            F165.eDir = iCLang165 == 0 ? EldeTro.eDir_t.ltr : EldeTro.eDir_t.rtl;
                            F165.sXslPath = CalvoNix.XslFactory.XmlXslPath(_Token, _mdb, (EldeTro.eLang_t)iCLang165, "GuestRegCard" + ".xsl");
                            F165.sEmailAdd = _Settings.mdb.sEmailAdd(iItemId165, ClientId165);
                            EldeTro.CItem ItemId165 = _Token.GetItem(iItemId165);

                            var GuestCard = GarbeZa.CData.GetGuestRegCardData(_Token, _mdb, ItemId165, OrderId165, ResLineId165, ClientId165, iCLang165, iCheckIn165);
                            // The card data goes to the window for signing only when the item's
                            // license has the DigitalSignature bit, the station is online, and
                            // bSendDoc2Sign equals "true" in any letter case.
                            if ((_Token.GetItem(_Token.iItemId).iLicenseType & (int)EldeTro.eLicenseType_t.DigitalSignature) > 0 && _Token.eAppMode == EldeTro.AppMode.OnLine)
                            {
                                var sSendDoc2Sign = _mdb.GetParam(_Token.iItemId, "bSendDoc2Sign");
                                if (sSendDoc2Sign != null && sSendDoc2Sign.ToLower() == "true")
                                {
                                    F165.GuestCard = GuestCard;
                                }
                            }
                            string sRet165 = GarbeZa.CData.xmlGuestRegCard(GuestCard, _Token, _mdb, _Token.GetItem(iItemId165), iCLang165);
                            if (sRet165.Length > 0)
                            {
                                F165.sXML = sRet165;
                                F165.sEmailAdd = _mdb.sEmailAdd(iItemId165, ClientId165);
                                F165.LoadHtml(500, 500, _mdb);
                                F165.ShowDialog();
                            }
                            _Form1.Cursor = Cursors.Default;
                        }
                        break;

                    // The reservation confirmation views share one handler. Fields: index 0 item,
                    // 1 order, 2 line type, 3 optional reservation line.
                    case "ReservationConfirmation":
                    case "btShowReservationForm_WithShowPaid":
                    case "btShowReservationForm":
                    case "btReservationFormPrn":
                        short iItemId166 = 0;
                        int OrderId166 = 0;
                        int ResLineId166 = 0;
                        EldeTro.eOrderLineType_t iLine166 = 0;
                        bool bShowPayedData166 = false;
                        try { iItemId166 = System.Convert.ToInt16(sParams[0]); }
                        catch { }
                        try { OrderId166 = System.Convert.ToInt32(sParams[1]); }
                        catch { }
                        try { iLine166 = (EldeTro.eOrderLineType_t)System.Convert.ToInt32(sParams[2]); }
                        catch { }
                        if (sParams.Length > 3)
                        {
                            try { ResLineId166 = System.Convert.ToInt32(sParams[3]); }
                            catch { }
                        }
                        // A reservation line of -1 counts as 0, and an order of 0 leaves the
                        // method.
                        if (ResLineId166 == -1) ResLineId166 = 0;
                        if (OrderId166 == 0) return;
                        // Paid amounts are shown only for _WithShowPaid, and only when the invoice
                        // item's bRecieptsOnly is not "True".
                        if (sDesc == "btShowReservationForm_WithShowPaid")
                        {
                            if (_mdb.GetParam(_Token.GetItem(iItemId166).iInvoiceItemId, "bRecieptsOnly") != (true.ToString())) 
                            {
                                bShowPayedData166 = true;
                            }
                        }
                        // The shared click handler builds and shows the form.
                        CGlobalClicks.btShowResConfirmation(_Form1, _Token, _mdb, iItemId166, OrderId166, iLine166, ResLineId166, bShowPayedData166);
                        break;

                    // Reservation form handler under the "000" names. A wait cursor is set here
                    // and restored at the end, even when the order id is 0.
                    case "btShowReservationForm_WithShowPaid000":
                    case "btShowReservationForm000":
                        _Form1.Cursor = Cursors.WaitCursor;
                        short iItemId160 = 0;
                        int Id160 = 0;
                        short j160 = -1;
                        int iResLineId160 = 0;
                        EldeTro.eOrderLineType_t iLine160 = 0;
                        bool bShowPayedData160 = false;
                        try { iItemId160 = System.Convert.ToInt16(sParams[0]); }
                        catch { }
                        try { Id160 = System.Convert.ToInt32(sParams[1]); }
                        catch { }
                        try { iLine160 = (EldeTro.eOrderLineType_t)System.Convert.ToInt32(sParams[2]); }
                        catch { }
                        if (sParams.Length > 3)
                        {
                            try { j160 = System.Convert.ToInt16(sParams[3]); }
                            catch { }
                        }
                        if (sDesc == "btShowReservationForm_WithShowPaid")
                        {
                            if (_mdb.GetParam(_Token.GetItem(iItemId160).iInvoiceItemId, "bRecieptsOnly") != (true.ToString())) 
                            {
                                bShowPayedData160 = true;
                            }
                        }

                        if (Id160 > 0)
                        {
                            EZdb.COrderSomeInfo orderSomeInfo = new EZdb.COrderSomeInfo();
                            orderSomeInfo.Fill(_mdb, iItemId160, Id160, iLine160);
                            // The addressee is the contact if there is one, else the client. When
                            // a paying agent is set, it is the agent's contact, else the paying
                            // client.
                            int iDefCientId = orderSomeInfo.iContactId > 0 ? orderSomeInfo.iContactId : orderSomeInfo.iClientId;
                            if (orderSomeInfo.iAgentId > 0 && orderSomeInfo.eAgentType == EldeTro.eAgentType_t.Paying)
                                iDefCientId = orderSomeInfo.iAgentContactId > 0 ? orderSomeInfo.iAgentContactId : orderSomeInfo.iPayClientId;
                            short iCLang160 = _mdb.iClientLang(iItemId160, iDefCientId);
                            GarbeZa.frmSimpleHtml F160 = new GarbeZa.frmSimpleHtml(_Token);
                            // For reservations, the title is the cancelled text when iResStatus is
                            // 0. Other line types use their translated enum name.
                            if (iLine160 == EldeTro.eOrderLineType_t.Reservation)
                            {
                                if (_mdb.iResStatus(iItemId160, Id160, iLine160) == 0)
                                {
                                    F160.sTitle = _mdb.Translate("ResCancelled", (EldeTro.eLang_t)iCLang160);
                                }
                                else
                                {
                                    F160.sTitle = _mdb.Translate("ReservationForm", (EldeTro.eLang_t)iCLang160);
                                }
                            }
                            else F160.sTitle = _mdb.Translate(iLine160.ToString(), (EldeTro.eLang_t)iCLang160);
                            F160.sXslPath = CalvoNix.XslFactory.XmlXslPath(_Token, _mdb, (EldeTro.eLang_t)iCLang160, "ReservationForm" + ".xsl");
                            string sEmailAdd160 = "";
                            // If the addressee has no e-mail address, the order's e-mail lookup is
                            // used.
                            try { sEmailAdd160 = _mdb.sEmailAdd(iItemId160, iDefCientId); } catch { }
                            if (sEmailAdd160 == null || sEmailAdd160.Length == 0) sEmailAdd160 = _mdb.sEmailAddByOrderId(iItemId160, Id160, iLine160);
                            F160.sEmailAdd = sEmailAdd160;
                            // The order is attached to the window; the last argument is true only
                            // when iResMode is 0.
                            F160.SetOrder(Id160, iItemId160, _Token.Item.iRealParentItemId, iLine160, orderSomeInfo.iResMode == 0);
                            sCaseSql = "select iAgentId from Orders where iItemId = " + iItemId160.ToString();
                            sCaseSql = sCaseSql + " AND iOrderId = " + Id160.ToString();
                            sCaseSql = sCaseSql + " AND iLineType = " + ((int)iLine160).ToString();
                            // Orders with an agent open in print mode.
                            if (_mdb.ExecuteIntScalar(sCaseSql) > 0)
                            {
                                F160.eType = EldeTro.eSimpleHtml_t.eSimpleHtml_Print;
                            }
                            if (j160 == -1)
                            {
                                F160.sXML = GarbeZa.CData2.xmlReservationForm(_Token, _mdb, iItemId160, Id160, iLine160, 0, bShowPayedData160);
                            }
                            else
                            {
                                F160.sXML = GarbeZa.CData2.xmlReservationForm(_Token, _mdb, iItemId160, Id160, iLine160, iResLineId160, bShowPayedData160);
                            }
                            F160.LoadHtml(500, 360, _Settings.mdb);
                            F160.bUseFilter = true;
                            F160.sFilterName = "SimpleFilter";

                            // bKeepConnOpen is set around the two translations and cleared in
                            // finally, even if a translation throws.
                            try
                            {
                                _Settings.mdb.bKeepConnOpen = true;
                                F160.AddFilterOption = "0;" + _Settings.mdb.Translate("ClientCopy", _Token.eLang);
                                F160.AddFilterOption = "1;" + _Settings.mdb.Translate("HU-Long", _Token.eLang);
                            }
                            finally
                            {
                                _Settings.mdb.bKeepConnOpen = false;
                            }
                            string sCC = "";
                            // The CC goes to the item's property owner when one is set, else to an
                            // owner found for the order. On head office stations with
                            // SendConfirmationCopyToHotel "True", the hotel's own address is
                            // added, joined with ';'.
                            if (_Token.GetItem(iItemId160).iPropertyOwnerId > 0)
                            {
                                sCC = _mdb.sEmailAdd(iItemId160, _Token.GetItem(iItemId160).iPropertyOwnerId);
                            }
                            else
                            {
                                sCC = GarbeZa.CMisc.GetPropertyOwner_EMailAdd(_mdb, _Token.Item, iItemId160, Id160, iLine160);
                            }
                            var I160 = _Token.GetItem(iItemId160);
                            if (_Token.bHeadOfficeStation && _mdb.GetParam(I160.iRealParentItemId, "SendConfirmationCopyToHotel") == true.ToString())
                            {
                                if (sCC == null) sCC = "";
                                if (sCC.Length > 0)
                                {
                                    sCC = sCC + ";" + _mdb.sEmailAdd(iItemId160);
                                }
                                else
                                {
                                    sCC = _mdb.sEmailAdd(iItemId160);
                                }
                            }
                            if (sCC != null && sCC.Length > 0) F160.sCC = sCC;
                            F160.eType = EldeTro.eSimpleHtml_t.eSimpleHtml_Print;
                            F160.bIsNotDialog = true;
                            F160.Show();
                        }
                        _Form1.Cursor = Cursors.Default;
                        break;

                    // Apartment-management reservation. Read-only users are refused.
                    case "btEdtReservation_AptMng":
                        if (_Token.eUserPermission == EldeTro.eUserPermission_t.ReadOnly)
                        {
                            CMsg.Show(_Token, _mdb.Translate("Access denied", _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            return;
                        }
                        short iItemId168 = 0;
                        int Id168 = 0;
                        int iContactId168 = 0;
                        EldeTro.eOrderLineType_t iLine168 = 0;
                        // Fields: index 1 item, 2 order, 3 connected room (required and
                        // unguarded), 4 contact.
                        try { iItemId168 = System.Convert.ToInt16(sParams[1]); }
                        catch { }
                        try { Id168 = System.Convert.ToInt32(sParams[2]); }
                        catch { }
                        short iPropertyOwnerConnectedRoom168 = System.Convert.ToInt16(sParams[3]);
                        try { iContactId168 = System.Convert.ToInt32(sParams[4]); }
                        catch { }
                        // An order of 0 creates a new order modally. When it closes with OK or Yes
                        // as a reservation, a join to the connected room is written.
                        if (Id168 == 0)
                        {
                            DateTime dtStart168 = EldeTro.dt.Now();
                            GarbeZa.frmOrder F168 = new GarbeZa.frmOrder(iItemId168, 0, dtStart168, _Token, _mdb);
                            F168.iPropertyOwner_ConnectedRoomId = iPropertyOwnerConnectedRoom168;
                            F168.iOpenArgs_ClientId = iContactId168;
                            F168.bIsNotDialog = false;
                            F168.ShowDialog();
                          
                            if ((F168.DialogResult == DialogResult.OK || F168.DialogResult == DialogResult.Yes) && F168.eLineType == EldeTro.eOrderLineType_t.Reservation)
                            {
                                EZdb.CWebService Ws = null;
                                if (_Token.eAppMode == EldeTro.AppMode.OnLine)
                                {
                                    Ws = new EZdb.CWebService(_Token);
                                }
                                // The join is first saved inactive. Only if that succeeds are the
                                // left id and the active flag set and saved again.
                                EldeTro.CtblJoinLine Join = new EldeTro.CtblJoinLine(new EZdb.CDBInterface(_mdb, Ws));
                                Join.iItemId = iItemId168;
                                Join.eJoinType = EldeTro.eJoinType_t.eResToPropertyOwner;
                                Join.iRightId = F168.iOrderId;
                                Join.bActive = false;
                                if (Join.InsUpd())
                                {
                                    Join.iLeftId = iPropertyOwnerConnectedRoom168;
                                    Join.bActive = true;
                                    Join.InsUpd();
                                }
                                // Offline stops here. Online takes the server's time and
                                // replicates tblJoins from two minutes before it.
                                if (_Token.eAppMode != EldeTro.AppMode.OnLine) break;
                                DateTime dtNow168 = System.Convert.ToDateTime("2001-01-01");
                                Ws.Now(ref dtNow168);
                                EZdb.CDoRepl.ReplOneTbl_OnDiferentThread(_Token, "tblJoins", dtNow168.AddMinutes(-2));
                            }
                        }
                        else
                        {
                            // An existing order opens in a non-modal edit form.
                            GarbeZa.frmOrder F168 = new GarbeZa.frmOrder(iItemId168, iLine168, Id168, _Token, _Settings.mdb);
                            F168.bIsNotDialog = true;
                            F168.Show();
                        }

                        break;

                    // Edits an order. Fields: index 0 item, 1 order, 2 line type. Read-only users
                    // are refused.
                    case "btEdtReservation":
                        if (_Token.eUserPermission == EldeTro.eUserPermission_t.ReadOnly)
                        {
                            CMsg.Show(_Token, _mdb.Translate("Access denied", _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            return;
                        }
                        _Form1.Cursor = Cursors.WaitCursor;
                        short iItemId170 = 0;
                        int Id170 = 0;
                        EldeTro.eOrderLineType_t iLine170 = 0;
                        try { iItemId170 = System.Convert.ToInt16(sParams[0]); }
                        catch { }
                        try { Id170 = System.Convert.ToInt32(sParams[1]); }
                        catch { }
                        try { iLine170 = (EldeTro.eOrderLineType_t)System.Convert.ToInt32(sParams[2]); }
                        catch { }
                        // A refused edit permission shows message 1984 and returns. An order of 0
                        // opens nothing.
                        if (!GalvaRix.Misc.HasEdtPermission("btEdtReservation",_Token.eUserPermission, new EZdb.CDBInterface(_mdb, null, _Token.Cache), iItemId170, _Token.GetItem(iItemId170).iParentItemId, Id170, (short)iLine170))
                        {
                            CMsg.Show(_Token, _mdb.Msg(1984, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            return;
                        }

                        if (Id170 > 0)
                        {
                            GarbeZa.frmOrder F170 = new GarbeZa.frmOrder(iItemId170, iLine170, Id170, _Token, _Settings.mdb);
                            F170.bIsNotDialog = true;
                            F170.Show();
                        }
                        _Form1.Cursor = Cursors.Default;
                        break;

                    // Check-in. Fields: index 0 item, 1 order, 2 line type, 3 reservation line (-1
                    // by default).
                    case "btCheckIn":
                        short iItemId171 = 0;
                        int iOrderId171 = 0;
                        int iClientId171 = 0;
                        short iResLineId171 = -1;
                        EldeTro.eOrderLineType_t iLine171 = 0;
                        try { iItemId171 = System.Convert.ToInt16(sParams[0]); }
                        catch { }
                        try { iOrderId171 = System.Convert.ToInt32(sParams[1]); }
                        catch { }
                        try { iLine171 = (EldeTro.eOrderLineType_t)System.Convert.ToInt32(sParams[2]); }
                        catch { }
                        try { iResLineId171 = System.Convert.ToInt16(sParams[3]); }
                        catch { }
                        // The client is looked up from the reservation line first, then from the
                        // order's main line.
                        sCaseSql = "select iClientId from Reservations where iItemId = @iItemId and iOrderId = @iOrderId and iLineType = 0 and iResLineId = @iResLineId";
                        sCaseSql = sCaseSql.Replace("@iItemId", iItemId171.ToString());
                        sCaseSql = sCaseSql.Replace("@iOrderId", iOrderId171.ToString());
                        sCaseSql = sCaseSql.Replace("@iResLineId", iResLineId171.ToString());
                        iClientId171 = _mdb.ExecuteIntScalar(sCaseSql);
                        if (iClientId171 == 0)
                        {
                            sCaseSql = "select iClientId from Orders where iItemId = @iItemId and iOrderId = @iOrderId and iLineType = 0";
                            sCaseSql = sCaseSql.Replace("@iItemId", iItemId171.ToString());
                            sCaseSql = sCaseSql.Replace("@iOrderId", iOrderId171.ToString());
                            iClientId171 = _mdb.ExecuteIntScalar(sCaseSql);
                        }

                        // A client that is found is edited first, modally. The order form then
                        // opens modally with the check-in line set.
                        if (iClientId171 > 0)
                        {
                            GarbeZa.frmEdtClient F171 = new GarbeZa.frmEdtClient(iItemId171, iClientId171, _Token, _mdb);
                            F171.ShowDialog();
                        }
                        GarbeZa.frmOrder F171a = new GarbeZa.frmOrder(iItemId171, iLine171, iOrderId171, _Token, _Settings.mdb);
                        F171a.iRoomCheckIn_ResLineId = iResLineId171;
                        F171a.ShowDialog();
                        break;

                    // Blocks a room. Read-only users are refused. Fields 0 to 3 and 5 are read;
                    // index 4 is not.
                    case "btBlockRoom":
                        if (_Token.eUserPermission == EldeTro.eUserPermission_t.ReadOnly)
                        {
                            CMsg.Show(_Token, _mdb.Translate("Access denied", _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            return;
                        }
                        short iItemId174 = 0;
                        int Id174 = 0;
                        short j174 = -1;
                        int k174 = -1;
                        EldeTro.eOrderLineType_t iLine174 = 0;
                        try { iItemId174 = System.Convert.ToInt16(sParams[0]); }
                        catch { }
                        try { Id174 = System.Convert.ToInt32(sParams[1]); }
                        catch { }
                        try { iLine174 = (EldeTro.eOrderLineType_t)System.Convert.ToInt32(sParams[2]); }
                        catch { }
                        try { j174 = System.Convert.ToInt16(sParams[3]); }
                        catch { }
                        try { k174 = System.Convert.ToInt32(sParams[5]); }
                        catch { }
                        short iItemIdOut174 = 0;
                        int IdOut174 = 0;
                        // The main form reloads only when the action reports success.
                        if (!CResActions.btBlockRoom(_Token, _mdb, iItemId174, Id174, j174, k174, iLine174, out iItemIdOut174, out IdOut174, _Form1)) break;

                        _Form1.OnReplBroughtData(null);
                        break;

                    // Key coding takes the same field layout as blocking a room.
                    case "btKeyCoding":
                        short iItemId175 = 0;
                        int Id175 = 0;
                        short j175 = -1;
                        int k175 = -1;
                        EldeTro.eOrderLineType_t iLine175 = 0;
                        try { iItemId175 = System.Convert.ToInt16(sParams[0]); }
                        catch { }
                        try { Id175 = System.Convert.ToInt32(sParams[1]); }
                        catch { }
                        try { iLine175 = (EldeTro.eOrderLineType_t)System.Convert.ToInt32(sParams[2]); }
                        catch { }
                        try { j175 = System.Convert.ToInt16(sParams[3]); }
                        catch { }
                        try { k175 = System.Convert.ToInt32(sParams[5]); }
                        catch { }

                        CResActions.btKeyCoding(_Form1, _Token, _mdb, iItemId175, Id175, j175, k175, iLine175);
                        break;
                    // Reservation history. Exactly three fields give mode 0; with more, the mode
                    // is read from index 3.
                    case "btShowResHistory":
                        short iItemId180 = 0;
                        int Id180 = 0;
                        EldeTro.eOrderLineType_t iLine180 = 0;
                        int iMode180 = 0;
                        if (sParams.Length == 3)
                        {
                            try { iItemId180 = System.Convert.ToInt16(sParams[0]); }
                            catch { }
                            try { Id180 = System.Convert.ToInt32(sParams[1]); }
                            catch { }
                            try { iLine180 = (EldeTro.eOrderLineType_t)System.Convert.ToInt32(sParams[2]); }
                            catch { }
                        }
                        else
                        {
                            try { iItemId180 = System.Convert.ToInt16(sParams[0]); }
                            catch { }
                            try { Id180 = System.Convert.ToInt32(sParams[1]); }
                            catch { }
                            try { iLine180 = (EldeTro.eOrderLineType_t)System.Convert.ToInt32(sParams[2]); }
                            catch { }
                            try { iMode180 = System.Convert.ToInt32(sParams[3]); }
                            catch { }
                        }
                        // Needs the Invoice license bit; otherwise message 306 is shown.
                        if ((_Token.iLicenseType & (int)EldeTro.eLicenseType_t.Invoice) > 0)
                        {
                            string sTitle180 = "ResHistory";
                            string sMsgTitle180 = _mdb.Translate("ResHistory", _Token.eLang);
                            // Online, ResLinesHistory is replicated from the stored time. Only
                            // when both the server time and the replication succeed is that server
                            // time stored for the next run.
                            if (_Settings.eAppMode == EldeTro.AppMode.OnLine)
                            {
                                DateTime dtLastRepl180 = System.Convert.ToDateTime("2001-01-01");
                                DateTime dtNow180 = System.Convert.ToDateTime("2001-01-01");
                                bool B180 = new EZdb.CWebService(_Token).Now(ref dtNow180);
                                try { dtLastRepl180 = _mdb.GetdtParam("dtLastRepl_History"); }
                                catch { }
                                bool B180a = EZdb.CDoRepl.ReplOneTbl_OnDiferentThread(_Token, "ResLinesHistory", dtLastRepl180);
                                if (B180 && B180a) _mdb.SetParam("dtLastRepl_History", dtNow180);
                            }
                            string sXml180 = GarbeZa.CData.xmlResHistory(_mdb, _Token, iItemId180, Id180, (short)iLine180, iMode180);
                            // Head office and right-to-left flags are added at the top of the XML
                            // for the stylesheet.
                            if (_Token.bHeadOffice)
                            {
                                sXml180 = sXml180.Replace("<NewDataSet>", "<NewDataSet>" + "<bHeadOffice>1</bHeadOffice>");
                            }
                            if (_Token.eLangDir != EldeTro.eDir_t.ltr)
                            {
                                sXml180 = sXml180.Replace("<NewDataSet>", "<NewDataSet>" + "<dir>" + 1 + "</dir>");
                            }
                            GarbeZa.frmSimpleHtml Fh180 = new GarbeZa.frmSimpleHtml(_Token);
                            Fh180.sTitle = _mdb.Translate(sTitle180, _Token.eLang);
                            Fh180.sXslPath = CalvoNix.XslFactory.XmlXslPath(_Token, _mdb, _Token.eLang, sTitle180 + ".xsl");
                            Fh180.sXML = sXml180;
                            Fh180.eType = EldeTro.eSimpleHtml_t.eSimpleHtml_Print;
                            Fh180.LoadHtml(500, 360, _mdb);
                            Fh180.bIsNotDialog = true;
                            Fh180.Show();
                        }
                        else
                        {
                            CMsg.Show(_Token, _mdb.Msg(306, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        }
                        break;
                    // Revives a cancelled reservation. Fields: index 0 item, 1 reservation, 2 line
                    // type.
                    case "btRevivedReservation":
                        short iItemId181 = 0;
                        int iReservationId181 = 0;
                        EldeTro.eOrderLineType_t iLine181 = 0;
                        try { iItemId181 = System.Convert.ToInt16(sParams[0]); }
                        catch { }
                        try { iReservationId181 = System.Convert.ToInt32(sParams[1]); }
                        catch { }
                        try { iLine181 = (EldeTro.eOrderLineType_t)System.Convert.ToInt32(sParams[2]); }
                        catch { }
                        // The case continues only when CMsg.Show returns OK for message 301.
                        if (CMsg.Show(_Token, _mdb.Msg(301, _Token.eLang), MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.OK) break;
                        EldeTro.CItem I18 = _Token.GetItem(iItemId181);

                        GarbeZa.COffLineEditReservation Re18c = new GarbeZa.COffLineEditReservation(iItemId181, _Token, _mdb);
                        DataSet Ds18 = null;
                        // Loads the full reservation. The coordinate-payments argument is true
                        // unless MnthlyPay_CoordinatePayments is "0". Vacancy is checked next.
                        Re18c.Fill(I18.iParentItemId, iItemId181, iLine181, iReservationId181, (short)_Token.eLang, ref Ds18, _mdb.GetParam(iItemId181, "MnthlyPay_CoordinatePayments") != "0", EldeTro.eResFill_t.Full);
                        Re18c.CheckVacancy(_mdb);
                        bool bRevive = true;

                        // Without a vacancy, message 305 is shown; only an OK answer keeps the
                        // revive going.
                        if (!Re18c.bVacancy)
                        {
                            if (CMsg.Show(_Token, _mdb.Msg(305, _Token.eLang), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.OK)
                            {
                                bRevive = true;
                            }
                            else bRevive = false;
                        }
                        if (!bRevive) break;
                        _Form1.Cursor = Cursors.WaitCursor;
                        // The revive runs under a wait cursor, then the main form reloads.
                        GarbeZa.CReservationMgr.RevivedReservation(iItemId181, _Token, _Settings.mdb, iLine181, iReservationId181);
                        _Form1.OnReplBroughtData(null);
                        _Form1.Cursor = Cursors.Default;
                        break;

                    // Cancels a reservation. Fields: index 0 item, 1 order, 2 line type.
                    case "btCancelReservation":
                        short iItemId182 = 0;
                        int Id182 = 0;
                        EldeTro.eOrderLineType_t iLine182 = 0;
                        try { iItemId182 = System.Convert.ToInt16(sParams[0]); }
                        catch { }
                        try { Id182 = System.Convert.ToInt32(sParams[1]); }
                        catch { }
                        try { iLine182 = (EldeTro.eOrderLineType_t)System.Convert.ToInt32(sParams[2]); }
                        catch { }
                        // On success the main form reloads, and a btShowReservationForm event is
                        // raised with "item;order;line".
                        if (!CResActions.btCancelReservation(_Token, _mdb, iItemId182, Id182, iLine182)) break;

                        _Form1.OnReplBroughtData(null);
                        _Token.GeneralEvent.RaiseEvent("btShowReservationForm", iItemId182 + ";" + Id182 + ";" + (int)iLine182);
                        break;
                    // Reservation form with mail options. Fields: index 0 item, 1 order, 2 line
                    // type, 3 optional reservation line.
                    case "btReservationFormPrn000":
                        short iItemId183 = 0;
                        int Id183 = 0;
                        EldeTro.eOrderLineType_t iLine183 = 0;
                        int iResLineId183 = 0;
                        try { iItemId183 = System.Convert.ToInt16(sParams[0]); }
                        catch { }
                        try { Id183 = System.Convert.ToInt32(sParams[1]); }
                        catch { }
                        try { iLine183 = (EldeTro.eOrderLineType_t)System.Convert.ToInt32(sParams[2]); }
                        catch { }
                        if (sParams.Length > 3)
                        {
                            try { iResLineId183 = System.Convert.ToInt32(sParams[3]); }
                            catch { }
                        }
                        EZdb.COrderSomeInfo orderSomeInfo183 = new EZdb.COrderSomeInfo();
                        orderSomeInfo183.Fill(_mdb, iItemId183, Id183, iLine183);

                        int iDefCientId183 = 0;
                        if (iResLineId183 > 0)
                        {
                            sCaseSql = String.Format("select iClientId from Reservations where iItemId = {0} and iLineId = {1}", iItemId183, iResLineId183);
                            try
                            {
                                iDefCientId183 = System.Convert.ToInt32(_mdb.ExecuteScaler(sCaseSql));
                            }
                            catch { iDefCientId183 = 0; }
                        }
                        // The addressee is the reservation line's client when a line is given and
                        // has one. Otherwise the same contact, client or paying-agent rule as
                        // above applies.
                        if (iResLineId183 == 0 || iDefCientId183 == 0)
                        {
                            iDefCientId183 = orderSomeInfo183.iContactId > 0 ? orderSomeInfo183.iContactId : orderSomeInfo183.iClientId;
                            if (orderSomeInfo183.iAgentId > 0 && orderSomeInfo183.eAgentType == EldeTro.eAgentType_t.Paying)
                                iDefCientId183 = orderSomeInfo183.iAgentContactId > 0 ? orderSomeInfo183.iAgentContactId : orderSomeInfo183.iPayClientId;
                        }
                        short iCLang183 = _mdb.iClientLang(iItemId183, iDefCientId183);
                        GarbeZa.frmSimpleHtml Fh183 = new GarbeZa.frmSimpleHtml(_Token);
                        if (iLine183 == EldeTro.eOrderLineType_t.Reservation)
                            Fh183.sTitle = _mdb.Translate("ReservationForm", (EldeTro.eLang_t)iCLang183);
                        else Fh183.sTitle = _mdb.Translate(iLine183.ToString(), (EldeTro.eLang_t)iCLang183);
                        Fh183.sXslPath = CalvoNix.XslFactory.XmlXslPath(_Token, _mdb, (EldeTro.eLang_t)iCLang183, "ReservationForm" + ".xsl");
                        string sXml183 = GarbeZa.CData2.xmlReservationForm(_Token, _mdb, iItemId183, Id183, iLine183, iResLineId183);

                        sCaseSql = "select iAgentId from Orders where iItemId = " + iItemId183.ToString();
                        sCaseSql = sCaseSql + " AND iOrderId = " + Id183.ToString();
                        sCaseSql = sCaseSql + " AND iLineType = " + ((int)iLine183).ToString();
                        // Orders with an agent get a bIsAgent flag after the <root> tag and open
                        // in print mode.
                        if (_mdb.ExecuteIntScalar(sCaseSql) > 0)
                        {
                            sXml183 = sXml183.Replace("<root>", "<root><bIsAgent>1</bIsAgent>");
                            Fh183.eType = EldeTro.eSimpleHtml_t.eSimpleHtml_Print;
                        }
                        Fh183.sXML = sXml183;
                        // If the client's language differs from the station's, the window is
                        // forced to the client's language.
                        if (iCLang183 != _Token.iLang) Fh183.eForceLang = (EldeTro.eLang_t)iCLang183;
                        string sEmailAdd183 = _mdb.sEmailAdd(iItemId183, iDefCientId183);
                        Fh183.sEmailAdd = sEmailAdd183;
                        // Whether the owner gets a copy comes from the item's own parameter. For a
                        // foreign item it comes from the call centre item's parameter named with
                        // ';' and the item id, for example "bSendResConfCopyToPropertyOwner;12".
                        bool bSendCopyToOwner183 = false;
                        if (!_Token.GetItem(iItemId183).bForeignItem)
                        {
                            bSendCopyToOwner183 = _mdb.GetParam(iItemId183, "bSendResConfCopyToPropertyOwner") == true.ToString();
                        }
                        else
                        {
                            bSendCopyToOwner183 = _mdb.GetParam(_Token.GetItem(iItemId183).iCallCntrItemId, "bSendResConfCopyToPropertyOwner" + ";" + iItemId183) == true.ToString();
                        }
                        string sEmailAddCC183 = null;
                        var I183 = _Token.GetItem(iItemId183);
                        // The owner's address comes from the item's owner (through the call centre
                        // item for foreign items), else from an owner lookup for the order.
                        if (bSendCopyToOwner183)
                        {
                            if (I183.iPropertyOwnerId > 0)
                            {
                                if (!I183.bForeignItem)
                                {
                                    sEmailAddCC183 = _mdb.sEmailAdd(iItemId183, _Token.GetItem(iItemId183).iPropertyOwnerId);
                                }
                                else
                                {
                                    sEmailAddCC183 = _mdb.sEmailAdd(I183.iCallCntrItemId, _Token.GetItem(iItemId183).iPropertyOwnerId);
                                }
                            }
                            else
                            {
                                sEmailAddCC183 = GarbeZa.CMisc.GetPropertyOwner_EMailAdd(_mdb, _Token.Item, iItemId183, Id183, EldeTro.eOrderLineType_t.Reservation);
                            }
                        }
                        // Head office stations with SendConfirmationCopyToHotel "True" add the
                        // hotel's address, joined with ';'.
                        if (_Token.bHeadOfficeStation && _mdb.GetParam(I183.iRealParentItemId, "SendConfirmationCopyToHotel") == true.ToString())
                        {
                            if (sEmailAddCC183 == null) sEmailAddCC183 = "";
                            if (sEmailAddCC183.Length > 0)
                            {
                                sEmailAddCC183 = sEmailAddCC183 + ";" + _mdb.sEmailAdd(iItemId183);
                            }
                            else
                            {
                                sEmailAddCC183 = _mdb.sEmailAdd(iItemId183);
                            }
                        }
                        if (sEmailAddCC183 != null && sEmailAddCC183.Length > 0) Fh183.sCC = sEmailAddCC183;
                        Fh183.eType = EldeTro.eSimpleHtml_t.eSimpleHtml_Print;
                        Fh183.SetOrder(Id183, iItemId183, _Token.Item.iRealParentItemId, iLine183, orderSomeInfo183.iResMode == 0);
                        Fh183.LoadHtml(500, 360, _mdb);
                        Fh183.bUseFilter = true;
                        Fh183.sFilterName = "SimpleFilter";
                        // bKeepConnOpen is set around the two filter translations and cleared in
                        // finally.
                        try
                        {
                            _mdb.bKeepConnOpen = true;
                            Fh183.AddFilterOption = "0;" + _mdb.Translate("ClientCopy", _Token.eLang);
                            Fh183.AddFilterOption = "1;" + _mdb.Translate("HU-Long", _Token.eLang);
                        }
                        finally
                        {
                            _mdb.bKeepConnOpen = false;
                        }
                        Fh183.bIsNotDialog = true;
                        Fh183.Show();
                        break;

                    // Multi-line checkout. Read-only users are refused.
                    case "btCheckOut_MultiLine":
                        if (_Token.eUserPermission == EldeTro.eUserPermission_t.ReadOnly)
                        {
                            CMsg.Show(_Token, _mdb.Translate("Access denied", _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            return;
                        }
                        _Form1.Cursor = System.Windows.Forms.Cursors.WaitCursor;

                        bool CanRepl = false;

                        // Online, a full replication must succeed first; offline always counts as
                        // success.
                        if (_Token.eAppMode == EldeTro.AppMode.OffLine)
                        {
                            CanRepl = true;
                        }
                        else
                        {
                            EZdb.CReplicator ReplProc = new EZdb.CReplicator(_Token);
                            ReplProc.Replicate();
                            CanRepl = ReplProc.bStatus;
                        }

                        if (CanRepl)
                        {
                            // Fields: index 0 item, 1 order, 2 line type, 3 the reservation lines
                            // as text.
                            short iItemId184 = 0;
                            int Id184 = 0;
                            EldeTro.eOrderLineType_t iLine184 = 0;
                            try { iItemId184 = System.Convert.ToInt16(sParams[0]); }
                            catch { }
                            try { Id184 = System.Convert.ToInt32(sParams[1]); }
                            catch { }
                            try { iLine184 = (EldeTro.eOrderLineType_t)System.Convert.ToInt32(sParams[2]); }
                            catch { }
                            GalvaRix.RoomsBoard.CLstReservationLines lstRes = new GalvaRix.RoomsBoard.CLstReservationLines();
                            lstRes.FromString(sParams[3]);

                            CResActions.btCheckOut(_Form1, EldeTro.eFlowType_t.eGoMenuButton, _Token, _mdb, iItemId184, Id184, iLine184, lstRes);
                        }
                        else
                        {
                            // A failed replication shows "Action Failed" and nothing is checked
                            // out.
                            CMsg.Show(_Token, _Token.Dictionary.Translate("Action Failed"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        }
                        _Form1.Cursor = System.Windows.Forms.Cursors.Default;
                        break;
                    // Single checkout. Read-only users are refused.
                    case "btCheckOut":
                        if (_Token.eUserPermission == EldeTro.eUserPermission_t.ReadOnly)
                        {
                            CMsg.Show(_Token, _mdb.Translate("Access denied", _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            return;
                        }
                        short iItemId185 = 0;
                        int Id185 = 0;
                        int iReservationId185 = 0;
                        bool bCheckOutNow = false, bCheckOutNoShow = false;
                        EldeTro.eOrderLineType_t iLine185 = 0;
                        try { iItemId185 = System.Convert.ToInt16(sParams[0]); }
                        catch { }
                        try { Id185 = System.Convert.ToInt32(sParams[1]); }
                        catch { }
                        try { iLine185 = (EldeTro.eOrderLineType_t)System.Convert.ToInt32(sParams[2]); }
                        catch { }
                        // If more than three fields arrive, index 3 is the reservation, and
                        // indexes 4 and 5 must exist: "1" at 4 means check out now, and "1" at 5
                        // means no-show.
                        if (sParams.Length > 3)
                        {
                            try { iReservationId185 = System.Convert.ToInt32(sParams[3]); }
                            catch { }
                            bCheckOutNow = sParams[4] == "1";
                            bCheckOutNoShow = sParams[5] == "1";
                        }
                        // A refused edit permission shows message 1984 and returns.
                        if (!GalvaRix.Misc.HasEdtPermission("btCheckOut", _Token.eUserPermission, new EZdb.CDBInterface(_mdb, null, _Token.Cache), iItemId185, _Token.GetItem(iItemId185).iParentItemId, Id185, (short)iLine185))
                        {
                            CMsg.Show(_Token, _mdb.Msg(1984, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            return;
                        }
                        _Form1.Cursor = System.Windows.Forms.Cursors.WaitCursor;

                        CanRepl = false;
                        if (_Token.eAppMode == EldeTro.AppMode.OffLine)
                        {
                            CanRepl = true;
                        }
                        else
                        {
                            EZdb.CReplicator ReplProc = new EZdb.CReplicator(_Token);
                            ReplProc.Replicate();
                            CanRepl = ReplProc.bStatus;
                        }
                        // After a successful replication, only the Reservation line type reaches
                        // checkout; other line types do nothing.
                        if (CanRepl)
                        {
                            if (iLine185 == EldeTro.eOrderLineType_t.Reservation)
                                CResActions.btCheckOut(_Form1, EldeTro.eFlowType_t.eGoMenuButton, _Token, _mdb, iItemId185, Id185, iLine185, iReservationId185, bCheckOutNow, bCheckOutNoShow);
                        }
                        else
                        {
                            CMsg.Show(_Token, _Token.Dictionary.Translate("Action Failed"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        }
                        _Form1.Cursor = System.Windows.Forms.Cursors.Default;
                        break;
                    // Agent bill. Read-only users are refused. The Invoice license bit is needed;
                    // without it the method returns.
                    case "btCheckOut_Agent":
                        if (_Token.eUserPermission == EldeTro.eUserPermission_t.ReadOnly)
                        {
                            CMsg.Show(_Token, _mdb.Translate("Access denied", _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            return;
                        }
                        short iItemId186 = 0;
                        int iAgentId186 = 0;
                        try { iItemId186 = System.Convert.ToInt16(sParams[0]); }
                        catch { }
                        try { iAgentId186 = System.Convert.ToInt32(sParams[1]); }
                        catch { }
                        if ((_Token.iLicenseType & (int)EldeTro.eLicenseType_t.Invoice) > 0)
                        {
                            EZInvoice.frmInvoice F186 = new EZInvoice.frmInvoice(false, _Token, _mdb, iItemId186, iAgentId186, EldeTro.eAttribution_t.Agent);
                            // The bill is not tied to a reservation line.
                            F186.iReservationsLineId = 0;
                            F186.eBillType = EldeTro.eBill_Type_t.AgentBill;
                            F186.Show();
                        }
                        else
                        {
                            return;
                        }
                        break;

                    // Agent bill for selected orders. Read-only users are refused. The agent id is
                    // parsed as a 16-bit number.
                    case "btCheckOut_Agent_Merakezet":
                        if (_Token.eUserPermission == EldeTro.eUserPermission_t.ReadOnly)
                        {
                            CMsg.Show(_Token, _mdb.Translate("Access denied", _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            return;
                        }
                        short iItemId189 = 0;
                        int iAgentId189 = 0;
                        try { iItemId189 = System.Convert.ToInt16(sParams[0]); }
                        catch { }
                        try { iAgentId189 = System.Convert.ToInt16(sParams[1]); }
                        catch { }
                        string sOrders189 = null;
                        try { sOrders189 = sParams[2]; }
                        catch { sOrders189 = ""; }
                        // Index 2 holds '~'-separated "item*order" pairs, for example
                        // "5*120~5*121".
                        var sArrayOrders189 = sOrders189.Split(Convert.ToChar("~"));
                        if ((_Token.iLicenseType & (int)EldeTro.eLicenseType_t.Invoice) > 0)
                        {
                            EZInvoice.frmInvoice F189 = new EZInvoice.frmInvoice(false, _Token, _mdb, false, _Token.iItemId, EldeTro.eAttribution_t.Agent);
                            // The agent's client is found through the station item's parent. If
                            // none is found, the method returns.
                            sCaseSql = "select iClientId from Items as I inner join Agents as A on I.iParentItemId = A.iItemId where I.iItemId = " + _Token.iItemId + " and iAgentId = " + iAgentId189;
                            int iClientId189 = 0;
                            try { iClientId189 = System.Convert.ToInt32(_mdb.ExecuteScaler(sCaseSql)); }
                            catch { iClientId189 = 0; }
                            if (iClientId189 <= 0) return;
                            F189.eBillType = EldeTro.eBill_Type_t.AgentBill;
                            F189.iClientId = iClientId189;
                            var lstOrders189 = new List<FrmInvoice_LineToLoad_Order>();
                            for (var i = 0; i < sArrayOrders189.Length; i++)
                            {
                                var Params189 = sArrayOrders189[i].Split(Convert.ToChar("*"));
                                var order189 = new FrmInvoice_LineToLoad_Order();
                                // Pair values are read without a guard, so a malformed pair stops
                                // the case.
                                order189.iItemId = System.Convert.ToInt16(Params189[0]);
                                order189.iOrderId = System.Convert.ToInt32(Params189[1]);
                                lstOrders189.Add(order189);
                            }
                            F189.lstOrderIds = lstOrders189;
                            // The invoice item id of the form comes from index 0.
                            F189.iInvoiceItemId = iItemId189;
                            F189.Show();
                        }
                        break;

                    // Bracelet print; all errors are swallowed. Fields 1 to 5: item, order, line,
                    // line index, reservation line.
                    case "btBracelet":
                        try
                        {
                            short iItemId30b = System.Convert.ToInt16(sParams[1]);
                            int Id30b = System.Convert.ToInt32(sParams[2]);
                            short iLine30b = System.Convert.ToInt16(sParams[3]);
                            short iLineIndex30b = System.Convert.ToInt16(sParams[4]);
                            int ResLineId30b = System.Convert.ToInt32(sParams[5]);
                            int ClientId30b = 0;
                            // The client comes from the cached reservation line, else from the
                            // cached order.
                            if (ResLineId30b > 0)
                            {
                                ClientId30b = _Token.Cache.ResLines.Get(iItemId30b, ResLineId30b).iClientId;
                            }
                            if (ClientId30b == 0)
                            {
                                ClientId30b = _Token.Cache.Orders.Get(iItemId30b, Id30b, iLineIndex30b).iClientId;
                            }
                            var I30b = _Token.Cache.Items.Get(iItemId30b);
                            var C30b = _Token.Cache.Clients.Get(I30b.iParentItemId, ClientId30b);
                            string sPrinter = _mdb.GetParam("sBraceletPrn");


                            // Prints only when sBraceletPrn is longer than one character. The
                            // template comes from sBraceletZPL, or a built-in default with
                            // placeholders.
                            if (sPrinter.Length > 1)
                            {
                                string sBraceletZPL = _mdb.GetParamLong(_Token.iItemId, "sBraceletZPL");
                                if (String.IsNullOrEmpty(sBraceletZPL))
                                {
                                    sBraceletZPL = "^XA ^CWT,E:TT0003M_.FNT  Q2336,B24 ^FWR ^CI28  ^MUd^LL1678^LH0,0^POi ^FT220,500 ^A0R,35,0 ^CI28 ^FH ^FD * @CLIENTNAME@^FS^FT165,500 ^A0R,35,0 ^CI28 ^FH ^FD * @TEL@ @ID@^XZ";
                                }
                                // The name is reversed for Hebrew and hex-encoded for the printer.
                                // @TEL@ gets the first phone number and @ID@ is cleared.
                                sBraceletZPL = sBraceletZPL.Replace("@CLIENTNAME@", EldeTro.CStr.ConvertToHex_ZPL(EldeTro.CStr.ReverseHeb(C30b.sFullName)));
                                sBraceletZPL = sBraceletZPL.Replace("@TEL@", C30b.sTel1);
                                sBraceletZPL = sBraceletZPL.Replace("@ID@", "");
                                var P30b = new GarbeZa.CRowPrinter();
                                P30b.OpenPrinter(sPrinter);
                                P30b.PrintLine(sBraceletZPL);
                            }
                        }
                        catch { }
                        break;
                    // Opens a client. Read-only users are refused. The plain name reads the item
                    // at 0 and the client at 1.
                    case "btFrmClient":
                    case "btFrmClient_ByOrder":
                        if (_Token.eUserPermission == EldeTro.eUserPermission_t.ReadOnly)
                        {
                            CMsg.Show(_Token, _mdb.Translate("Access denied", _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            return;
                        }

                        short iItemId188 = 0;
                        int iClientId188 = 0;
                        int iOrderId188 = 0;
                        int iLine188 = 0;
                        short iLines188 = 0;
                        // _ByOrder fields: index 0 item, 1 order, 2 order line index, 3
                        // reservation line, 4 client.
                        if (sDesc.Contains("ByOrder"))
                        {
                            try { iItemId188 = System.Convert.ToInt16(sParams[0]); } catch { }
                            try { iOrderId188 = System.Convert.ToInt32(sParams[1]); } catch { }
                            try { iLines188 = System.Convert.ToInt16(sParams[2]); } catch { }
                            try { iLine188 = System.Convert.ToInt32(sParams[3]); } catch { }
                            try { iClientId188 = System.Convert.ToInt32(sParams[4]); } catch { }
                            // When the reservation line has its own client, the user picks the
                            // reservation client (1) or the room client (2). Cancelling returns.
                            if (iLine188 > 0)
                            {
                                var rl = _Token.Cache.ResLines.Get(iItemId188, iLine188);
                                if (rl.iClientId > 0)
                                {
                                    var order = _Token.Cache.Orders.Get(iItemId188, iOrderId188, iLines188);
                                    iClientId188 = order.iClientId;
                                    var I188 = _Token.Cache.Items.Get(iItemId188);
                                    var c1 = _Token.Cache.Clients.Get(I188.iParentItemId, iClientId188);
                                    var c2 = _Token.Cache.Clients.Get(I188.iParentItemId, rl.iClientId);
                                    // The word order in both labels is swapped for Hebrew.
                                    var iChoice188 = CMsg.ShowOptions(_Form1, _Token, (_Token.eLang == EldeTro.eLang_t.Heb ? _Token.Dictionary.Translate("Client") + " " + _Token.Dictionary.Translate("Reservation") : _Token.Dictionary.Translate("Reservation") + " " + _Token.Dictionary.Translate("Client")) + ": " + c1.sFullName, (_Token.eLang == EldeTro.eLang_t.Heb ? _Token.Dictionary.Translate("Client") + " " + _Token.Dictionary.Translate("Room") : _Token.Dictionary.Translate("Room") + " " + _Token.Dictionary.Translate("Client")) + ": " + c2.sFullName);
                                    if (iChoice188 > 0)
                                    {
                                        if (iChoice188 == 1)
                                        {
                                            iClientId188 = order.iClientId;
                                        }
                                        else if (iChoice188 == 2)
                                        {
                                            iClientId188 = rl.iClientId;
                                        }
                                    }
                                    else
                                    {
                                        return;
                                    }
                                }
                            }
                        }
                        else
                        {
                            try { iItemId188 = System.Convert.ToInt16(sParams[0]); } catch { }
                            try { iClientId188 = System.Convert.ToInt32(sParams[1]); } catch { }
                        }
                        GarbeZa.frmEdtClient F188 = new GarbeZa.frmEdtClient(iItemId188, iClientId188, _Token, _mdb);
                        // Returns when the client form is not closed with OK.
                        if (F188.ShowDialog() != DialogResult.OK) return;
                        break;

                    // Invoice list. IndexOf("Order") > 0 marks the by-order name.
                    case "btInvoices_ByOrder":
                    case "btClientInvoices":
                        bool bByOrder = false,
                            bByClient = false;
                        string sOpenedFrom = "";
                        bool bDocTypeIsFiltered = false;

                        EldeTro.eInvoiceType_t iDocType = EldeTro.eInvoiceType_t.eInvoiceFromHotel_111;
                        short iItemId190 = 0;
                        int iClientId190 = 0, iOrderId190 = 0;
                        bByOrder = sDesc.IndexOf("Order") > 0;
                        bByClient = !bByOrder;

                        // By client: item at 0, client at 1. By order: item at 1, order at 2.
                        if (bByClient)
                        {
                            try { iItemId190 = System.Convert.ToInt16(sParams[0]); } catch { }
                            try { iClientId190 = System.Convert.ToInt32(sParams[1]); } catch { }
                        }
                        if (bByOrder)
                        {
                            try { iItemId190 = System.Convert.ToInt16(sParams[1]); } catch { }
                            try { iOrderId190 = System.Convert.ToInt32(sParams[2]); } catch { }
                        }
                        // Index 2 also becomes sOpenedFrom, whatever the mode.
                        if (sParams.Length > 2) sOpenedFrom = sParams[2];

                        // An index 3 value other than "-1" preselects that document type. The
                        // default filter value is the type number plus 1.
                        if (sParams.Length > 3)
                        {
                            if (sParams[3] != "-1")
                            {
                                bDocTypeIsFiltered = true;
                                iDocType = (EldeTro.eInvoiceType_t)System.Convert.ToInt32(sParams[3]);
                            }
                        }

                        short iInvoiceItemId190 = 0;
                        try
                        {
                            iInvoiceItemId190 = System.Convert.ToInt16(_mdb.GetParam(_Token.iInvoiceItemId, "iHPIndex"));
                        }
                        catch { }
                        string sTitleName190 = "";
                        string sRptName190 = "Invoices";
                        string sRptTitle190 = _mdb.Translate("RptInvoices", _Token.eLang);
                        bool bIsDraft190 = false;
                        int iminusOneExists190 = -1;
                        // The default period runs from the fixed fallback date to five years from
                        // now.
                        dtStart = System.Convert.ToDateTime("01/01/2001");
                        dtEnd = EldeTro.dt.Now().AddYears(5);
                        bool bAbort = false;
                        if (bByClient)
                        {
                            // When opened from the client form or the owner report, a client with
                            // more than ten invoices is asked for a range. Cancelling aborts.
                            if (sOpenedFrom == "FromFrmEdtClient" || sOpenedFrom == "RptPropertyOwner")
                            {
                                sCaseSql = String.Format("select count(*) from InvoiceHeader where iItemId = {0} and iClientId = {1}", iItemId190, iClientId190);
                                if (_mdb.ExecuteIntScalar(sCaseSql) > 10)
                                {
                                    frmChooseRange ChooseRange190 = new CalvoNix.frmChooseRange(_Token, _mdb);
                                    if (sRptName190 == "RptZ")
                                    {
                                        bool B190z = (int)_Token.eUserPermission <= (int)EldeTro.eUserPermission_t.Clerk && _Token.eUserPermission != EldeTro.eUserPermission_t.ReadOnly;
                                        if (B190z) ChooseRange190.bOneDateOnly = true;
                                    }
                                    ChooseRange190.ShowDialog();
                                    if (ChooseRange190.DialogResult == DialogResult.OK)
                                    {
                                        int iYear190 = ChooseRange190.iYear;
                                        int iMonth190 = ChooseRange190.iMonth;
                                        string sMonth190 = ChooseRange190.sMonth;
                                        dtStart = ChooseRange190.dtStart;
                                        dtEnd = ChooseRange190.dtEnd;
                                        // Title suffix: month and year when a month was chosen; a
                                        // single date when the end is one day after the start;
                                        // otherwise the end minus one day, then the start.
                                        if (sMonth190 != null && iYear190 > 0)
                                        {
                                            sRptTitle190 = sRptTitle190 + " - " + sMonth190 + " " + iYear190.ToString();
                                        }
                                        else
                                            if (dtEnd.AddDays(-1) == dtStart)
                                        {
                                            sRptTitle190 = sRptTitle190 + " - " + dtStart.ToShortDateString();
                                        }
                                        else
                                        {
                                            sRptTitle190 = sRptTitle190 + " - " + dtEnd.AddDays(-1).ToShortDateString() + " - " + dtStart.ToShortDateString();
                                        }
                                    }
                                    else
                                    {
                                        bAbort = true;
                                    }
                                }
                            }
                        }
                        if (bAbort) return;
                        if ((_Token.iLicenseType & (int)EldeTro.eLicenseType_t.Invoice) > 0)
                        {
                            bIsDraft190 = false;
                        }
                        else
                        {
                            bIsDraft190 = true;
                        }
                        // Without the Invoice license bit, the list is a draft and a fixed suffix
                        // is added to the title.
                        if (bIsDraft190)
                        {
                            sRptTitle190 += " טיוטא";
                        }
                        EZInvoice.CData.Calc_bHasTenderLines(_mdb);
                        DataSet Ds190 = null;
                        // By order, head office mode is off and the given item is used. By client,
                        // the station's own head office flag and item are used.
                        if (bByOrder)
                        {
                             Ds190 = GarbeZa.CData.dsInvoiceRpt(_Token, _mdb, false, _Token.iInvoiceItemId, iItemId190, iInvoiceItemId190, sRptName190, sRptTitle190, iminusOneExists190, dtStart, dtEnd, bIsDraft190, iClientId190, iOrderId190, 0);
                        }
                        else
                        {
                            Ds190 = GarbeZa.CData.dsInvoiceRpt(_Token, _mdb, _Token.bHeadOffice, _Token.iInvoiceItemId, _Token.iItemId, iInvoiceItemId190, sRptName190, sRptTitle190, iminusOneExists190, dtStart, dtEnd, bIsDraft190, iClientId190, iOrderId190, 0);
                        }
                        CalvoNix.CXmlRpt_Regular XmlRptFactory190 = null;
                        XmlRptFactory190 = new CalvoNix.CXmlRpt_Regular();
                        XmlRptFactory190.eRptHeader = CalvoNix.eRptHeader_t.Invoice;
                        XmlRptFactory190.iItemId = _Token.iItemId;
                        XmlRptFactory190.iInvoiceItemId = _Token.iInvoiceItemId;
                        XmlRptFactory190.mdb = _mdb;
                        GarbeZa.frmSimpleHtml F190 = new GarbeZa.frmSimpleHtml(_Token);
                        F190.sTitle = _mdb.Translate(sRptName190, _Token.eLang);
                        F190.sXslPath = CalvoNix.XslFactory.XmlXslPath(_Token, _mdb, _Token.eLang, "Invoices.xsl");
                        F190.dsData = Ds190;
                        F190.sFilterName = "iInvoiceType";
                        F190.bUseFilter = true;
                        F190.sRptName = sRptTitle190;
                        F190.bInvoiceHeader = true;
                        F190.bZeroExists1 = true;
                        if (bDocTypeIsFiltered)
                        {
                            F190.iDefaultValue = (int)iDocType + 1;
                        }
                        // Type filter: 0 all, 99 invoices and receipts, then one option per single
                        // type.
                        F190.AddFilterOption = "0," + _mdb.Translate(true, "All types", _Token.eLang);
                        F190.AddFilterOption = "99," + _mdb.Translate("Invoices", _Token.eLang) + " " + _mdb.Translate("and", _Token.eLang) + (_Token.eLang == EldeTro.eLang_t.Heb ? "" : " ") + _mdb.Translate("Reciepts", _Token.eLang);
                        F190.AddFilterOption = "1," + _mdb.Translate(true, "Invoice", _Token.eLang);
                        F190.AddFilterOption = "3," + _mdb.Translate(true, "Invoice", _Token.eLang) + " " + _mdb.Translate(true, "Receipt", _Token.eLang);
                        F190.AddFilterOption = "2," + _mdb.Translate(true, "Receipt", _Token.eLang);
                        F190.AddFilterOption = "4," + _mdb.Translate(true, "Credit Invoice", _Token.eLang);
                        F190.AddFilterOption = "7," + _mdb.Translate(true, "ServiceInvoice", _Token.eLang);
                        F190.AddFilterOption = "8," + _mdb.Translate(true, "ServiceInvoice", _Token.eLang) + " " + _mdb.Translate(true, "Credit", _Token.eLang);
                        F190.AddFilterOption = "10," + _mdb.Translate(true, "RoomCharge", _Token.eLang);
                        F190.AddFilterOption = "9," + _mdb.Translate(true, "Delivery", _Token.eLang);
                        F190.AddFilterOption = "11," + _mdb.Translate(true, "Delivery", _Token.eLang) + " " + _mdb.Translate(true, "Returns", _Token.eLang);
                        F190.AddFilterOption = "12," + _mdb.Translate(true, "VendorPayments", _Token.eLang);
                        F190.bUseFilter2 = true;
                        F190.sFilterName2 = "iStatus";
                        F190.bZeroExists2 = true;
                        F190.AddFilterOption2 = "0," + _mdb.Translate(true, "Status", _Token.eLang) + "-" + _mdb.Translate(true, "All", _Token.eLang);
                        F190.AddFilterOption2 = "1," + _mdb.Translate(true, "Status", _Token.eLang) + "-" + _mdb.Translate(true, "Open", _Token.eLang);
                        // Head office stations get a chain-or-head-office filter.
                        if (_Token.bHeadOffice)
                        {
                            F190.bUseFilter3 = true;
                            F190.sFilterName3 = "bHeadOfficeOnly";
                            F190.AddFilterOption3 = "0," + _mdb.Translate(true, "all", _Token.eLang) + "-" + _mdb.Translate(true, "Chain", _Token.eLang);
                            F190.AddFilterOption3 = _Token.iItemId + "," + _mdb.Translate(true, "HeadOffice", _Token.eLang) + "-" + _mdb.Translate(true, "only", _Token.eLang);
                        }
                        F190.bUseFilter4 = true;
                        F190.sFilterName4 = "eVatForceFree";
                        F190.AddFilterOption4 = "0," + _mdb.Translate(true, "all", _Token.eLang);
                        F190.AddFilterOption4 = "1," + _mdb.Translate(true, "With", _Token.eLang) + " " + _mdb.Translate(true, "Vat", _Token.eLang) + "-" + _mdb.Translate(true, "only", _Token.eLang);
                        F190.AddFilterOption4 = "2," + _mdb.Translate(true, "vat free", _Token.eLang) + "-" + _mdb.Translate(true, "only", _Token.eLang);
                        F190.bUseFilter5 = true;
                        F190.sFilterName5 = "iClerkId";
                        F190.AddFilterOption5 = "0," + _mdb.Translate(true, "all", _Token.eLang) + "-" + _mdb.Translate(true, "Clerk", _Token.eLang);
                        // The clerk filter comes from piece 23 of the '~'-split Misc query, with
                        // the item and dates substituted. The "yyy" format prints four-digit years
                        // in full.
                        string sQry = _mdb.SQLQuery("Misc").Split(Convert.ToChar("~"))[23];
                        sQry = sQry.Replace("@iItemId", _Token.iInvoiceItemId.ToString());
                        sQry = sQry.Replace("@dtStart", dtStart.ToString("yyy-MM-dd"));
                        sQry = sQry.Replace("@dtEnd", dtEnd.ToString("yyy-MM-dd"));
                        DataSet dsUserIds = _mdb.ds(sQry);
                        for (int i = 0; i < dsUserIds.Tables[0].Rows.Count; i++)
                        {
                            DataRow R190d = dsUserIds.Tables[0].Rows[i];
                            F190.AddFilterOption5 = R190d["iUserId"].ToString() + "," + R190d["sFullName"].ToString();
                        }
                        // When not opened from those reports, Invoices viewed by a manager or
                        // lower (not read-only) is locked to the current user's clerk filter.
                        if (!(sOpenedFrom == "FromFrmEdtClient" || sOpenedFrom == "RptPropertyOwner" || sOpenedFrom == "RptClientsDebits") && (sRptName190 == "Invoices") && (int)_Token.eUserPermission <= (int)EldeTro.eUserPermission_t.Manager && _Token.eUserPermission != EldeTro.eUserPermission_t.ReadOnly)
                        {
                            F190.iDefaultValue5 = _Token.iCurrUserId;
                            F190.bDisabled5 = true;
                        }
                        F190.bXlsExport = true;
                        F190.XmlRptFactory = XmlRptFactory190;
                        F190.eType = EldeTro.eSimpleHtml_t.eSimpleHtml_Print;
                        F190.LoadHtml(0, 0, _mdb);
                        F190.sXML = sTitleName190;
                        F190.bIsNotDialog = true;
                        F190.Show();
                        break;
                    // Payments for one order. Receipt columns are shown when bRecieptsOnly is
                    // "True".
                    case "btOrderInvoices":
                        short iItemId191 = 0;
                        try { iItemId191 = System.Convert.ToInt16(sParams[0]); }
                        catch { }
                        int iOrderId191 = 0;
                        try { iOrderId191 = System.Convert.ToInt32(sParams[1]); }
                        catch { }
                        bool bShowRecieptsOnly191 = false;
                        if (_mdb.GetParam(_Token.iInvoiceItemId, "bRecieptsOnly") == true.ToString()) 
                        {
                            bShowRecieptsOnly191 = true;
                        }

                        string sSql191 = "";
                        string sRptName191 = "RptOrderInvoices";
                        string sRptTitle191 = "פירוט תשלומים להזמנה";
                        bool bIsDraft191 = false;
                        int iminusOneExists191 = -1;
                        // Without the Invoice license bit, a fixed draft suffix is added to the
                        // fixed title.
                        if ((_Token.iLicenseType & (int)EldeTro.eLicenseType_t.Invoice) > 0)
                        {
                            bIsDraft191 = false;
                        }
                        else
                        {
                            bIsDraft191 = true;
                        }
                        dtStart = System.Convert.ToDateTime("01/01/2001");
                        dtEnd = EldeTro.dt.Now().AddYears(5);
                        if (bIsDraft191)
                        {
                            sRptTitle191 += " טיוטא";
                        }
                        short iCInvoiceItemId191 = 0;
                        try
                        {
                            iCInvoiceItemId191 = System.Convert.ToInt16(_mdb.GetParam(_Token.iInvoiceItemId, "iHPIndex"));
                        }
                        catch { }
                        if (!bShowRecieptsOnly191)
                        {
                            sSql191 = GarbeZa.CData.xmlInvoiceRpt(_Token, _mdb, _Token.bHeadOffice, _Token.iInvoiceItemId, iItemId191, iCInvoiceItemId191, sRptName191, sRptTitle191, iminusOneExists191, dtStart, dtEnd, false, 0, iOrderId191, 0, EldeTro.eInvoiceStatus_t.None, 0, "", 0, null);
                        }
                        else
                        {
                            sSql191 = GarbeZa.CData.xmlInvoiceRpt(_Token, _mdb, _Token.bHeadOffice, _Token.iInvoiceItemId, iItemId191, iCInvoiceItemId191, "RptOrderReciepts", sRptTitle191, iminusOneExists191, dtStart, dtEnd, false, 0, iOrderId191, 0, EldeTro.eInvoiceStatus_t.None, 0, "", 0, null);
                            sSql191 = sSql191.Replace("<NewDataSet>", "<NewDataSet>" + "<bShowRecieptsColumn>1</bShowRecieptsColumn>");
                        }
                        GarbeZa.frmSimpleHtml F191 = new GarbeZa.frmSimpleHtml(_Token);
                        F191.sTitle = _mdb.Translate(sRptName191, _Token.eLang);
                        F191.sXslPath = CalvoNix.XslFactory.XmlXslPath(_Token, _mdb, _Token.eLang, "" + sRptName191 + ".xsl");
                        F191.sXML = sSql191;

                        F191.LoadHtml(0, 0, _mdb);
                        F191.ShowDialog();
                        break;
                    // Cancels an invoice join. Read-only users are refused. Fields: index 0 item,
                    // 1 invoice key (required).
                    case "btDelJoin":
                        if (_Token.eUserPermission == EldeTro.eUserPermission_t.ReadOnly)
                        {
                            CMsg.Show(_Token, _mdb.Translate("Access denied", _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            return;
                        }

                        short iItemId192 = 0;
                        try { iItemId192 = System.Convert.ToInt16(sParams[0]); }
                        catch { }
                        int iInvInternalKey192 = System.Convert.ToInt32(sParams[1]);
                        // Offline: find the base invoice. If the base has more than one join, all
                        // its joins are deactivated; otherwise only this invoice's join row is.
                        if (_Token.eAppMode == EldeTro.AppMode.OffLine)
                        {
                            int iBaseInvInternalKey192 = 0;
                            int joins192 = 0;
                            sCaseSql = "select iBaseInvInternalKey from InvoiceJoin WHERE iItemId = @iItemId AND iInvInternalKey = @iInvInternalKey";
                            sCaseSql = sCaseSql.Replace("@iItemId", _Token.iInvoiceItemId.ToString());
                            sCaseSql = sCaseSql.Replace("@iInvInternalKey", iInvInternalKey192.ToString());
                            try { iBaseInvInternalKey192 = System.Convert.ToInt32(_mdb.ExecuteScaler(sCaseSql)); }
                            catch { }
                            if (iBaseInvInternalKey192 > 0)
                            {
                                sCaseSql = "select count(iLineId) from InvoiceJoin WHERE iItemId = @iItemId AND iBaseInvInternalKey = @iInvoiceInternalKey";
                                sCaseSql = sCaseSql.Replace("@iItemId", _Token.iInvoiceItemId.ToString());
                                sCaseSql = sCaseSql.Replace("@iInvoiceInternalKey", iBaseInvInternalKey192.ToString());
                                try { joins192 = System.Convert.ToInt32(_mdb.ExecuteScaler(sCaseSql)); }
                                catch { }
                            }
                            if (joins192 > 1)
                            {
                                sCaseSql = "update InvoiceJoin set iLineStatus = 0 where iItemId = @iItemId and iBaseInvInternalKey = " + iBaseInvInternalKey192;
                                sCaseSql = sCaseSql.Replace("@iItemId", _Token.iInvoiceItemId.ToString());
                                sCaseSql = sCaseSql.Replace("@iInvoiceInternalKey", iBaseInvInternalKey192.ToString());
                            }
                            else
                                sCaseSql = "update InvoiceJoin set iLineStatus = 0 where iItemId = " + _Token.iInvoiceItemId.ToString() + " and iInvInternalKey = " + iInvInternalKey192;
                            _mdb.ExecuteSQL(sCaseSql);
                        }
                        else
                        {
                            // Online: the server cancels the join, and replication follows only on
                            // success.
                            if (new EZdb.CWebService(_Token).InvoiceJoin_CancelJoin(iItemId192, iInvInternalKey192))
                            {
                                EZdb.CDoRepl.ReplOnDiferentThread(_Token);
                            }
                        }
                        break;
                    // Opens the coupon series creation form by event name.
                    case "CouponsCreateSeries":
                        COpenForms.OpenFrm(_Form1, _Settings, sDesc);
                        break;
                    // Coupon series sale; read-only users are refused.
                    case "CouponsSaleSeries":
                        if (_Token.eUserPermission == EldeTro.eUserPermission_t.ReadOnly)
                        {
                            CMsg.Show(_Token, _mdb.Translate("Access denied", _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            return;
                        }
                        COpenForms.OpenFrm(_Form1, _Settings, sDesc);
                        break;

                    // Coupon lines report. By number: the number is at index 0 and Lang202 takes
                    // the parent item id. Otherwise the item is at 1, and Lang202 comes from index
                    // 2 (the parent item id when missing).
                    case "RptCouponLines_ByCouponNo":
                    case "RptCouponLines":
                        short iItemId202 = 0, Lang202 = 0;
                        string sCouponNumber = "";
                        if (sDesc == "RptCouponLines_ByCouponNo")
                        {
                            Lang202 = _Token.iParentItemId;
                            sCouponNumber = sParams[0];
                        }
                        else
                        {
                            iItemId202 = System.Convert.ToInt16(sParams[1]);
                            try { Lang202 = System.Convert.ToInt16(sParams[2]); }
                            catch { Lang202 = _Token.iParentItemId; }
                        }

                        string sXml202;
                        string sTitle202 = "RptCouponsLines";
                        string sHeader202 = "";

                        if (sDesc == "RptCouponLines_ByCouponNo")
                        {
                            sHeader202 += _Token.Dictionary.Translate("Search") + " " + _Token.Dictionary.Translate("Coupon");
                        }
                        else
                        {
                            sHeader202 += _Token.Dictionary.Translate("MyCoupons", _Token.eLang) + " " + _Token.Dictionary.Translate("Statistics", _Token.eLang);
                        }
                        dtStart = System.Convert.ToDateTime("01/01/2001");
                        dtEnd = EldeTro.dt.Now().AddYears(5);
                        int iOriginId202 = 0;
                        sXml202 = EZReports.xmlRptCouponLines(_Token.bHeadOffice, _Token, _mdb, Lang202, _Token.iLang, sHeader202, iItemId202, iOriginId202, sCouponNumber);
                        // A bByClient flag of 0 is added for the stylesheet.
                        sXml202 = sXml202.Replace("<NewDataSet>", "<NewDataSet>" + "<bByClient>0</bByClient>");
                        GarbeZa.frmSimpleHtml Fh202 = new GarbeZa.frmSimpleHtml(_Token);
                        Fh202.sTitle = _mdb.Translate(sTitle202, _Token.eLang);
                        Fh202.sXslPath = CalvoNix.XslFactory.XmlXslPath(_Token, _mdb, _Token.eLang, "" + sTitle202 + ".xsl");
                        Fh202.sXML = sXml202;
                        Fh202.LoadHtml(0, 0, _mdb);
                        Fh202.bIsNotDialog = true;
                        Fh202.Show();
                        break;

                    // Client coupons. The client at index 1 is required; Lang203 comes from index
                    // 0. Dynamic-series and by-client flags are added.
                    case "RptCouponLines_Client":
                        short iItemId203 = 0, Lang203 = 0;
                        int iClientId203 = System.Convert.ToInt32(sParams[1]);
                        try { Lang203 = System.Convert.ToInt16(sParams[0]); }
                        catch { Lang203 = _Token.iParentItemId; }

                        string sXml203;
                        string sTitle203 = "RptCouponsLines";
                        string sHeader203 = _Token.Dictionary.Translate("Coupons");

                        dtStart = System.Convert.ToDateTime("01/01/2001");
                        dtEnd = EldeTro.dt.Now().AddYears(5);
                        sXml203 = EZReports.xmlRptCouponLines(_Token.bHeadOffice, _Token, _mdb, Lang203, _Token.iLang, sHeader203, iItemId203, iClientId203);
                        sXml203 = sXml203.Replace("<NewDataSet>", "<NewDataSet>" + "<bDynamicSeries>1</bDynamicSeries>");
                        sXml203 = sXml203.Replace("<NewDataSet>", "<NewDataSet>" + "<bByClient>1</bByClient>");
                        GarbeZa.frmSimpleHtml Fh203 = new GarbeZa.frmSimpleHtml(_Token);
                        Fh203.sTitle = _mdb.Translate(sTitle203, _Token.eLang);
                        Fh203.sXslPath = CalvoNix.XslFactory.XmlXslPath(_Token, _mdb, _Token.eLang, "" + sTitle203 + ".xsl");
                        Fh203.sXML = sXml203;
                        Fh203.LoadHtml(0, 0, _mdb);
                        Fh203.bIsNotDialog = true;
                        Fh203.Show();
                        break;

                    // Activities history for the order at index 1; Lang204 comes from index 0.
                    case "RptClientActivitiesHistory":
                        int iOrderId204 = System.Convert.ToInt32(sParams[1]);
                        short Lang204 = 0;
                        try { Lang204 = System.Convert.ToInt16(sParams[0]); }
                        catch { Lang204 = _Token.iParentItemId; }

                        string sXml204;
                        string sTitle204 = "RptActivities";
                        string sHeader204 = _mdb.Translate("Activities", _Token.eLang);
                        dtStart = System.Convert.ToDateTime("01/01/2001");
                        dtEnd = EldeTro.dt.Now().AddYears(5);
                        sXml204 = CStatRpts.xmlRptActivitiesByLines(_Token.bHeadOffice, _Token, _mdb, Lang204, sHeader204, dtStart, dtEnd, _Token.eLang, iOrderId204);
                        GarbeZa.frmSimpleHtml Fh204 = new GarbeZa.frmSimpleHtml(_Token);
                        Fh204.sTitle = _mdb.Translate(sTitle204, _Token.eLang);
                        Fh204.sXslPath = CalvoNix.XslFactory.XmlXslPath(_Token, _mdb, _Token.eLang, "RptActivitiesByLines" + ".xsl");
                        Fh204.sXML = sXml204;
                        Fh204.LoadHtml(0, 0, _mdb);
                        Fh204.bIsNotDialog = true;
                        Fh204.Show();
                        break;
                    // Duplicate coupon orders. Fields: index 1 item, 2 order text, 3 Lang205.
                    case "btCouponDuplicates":
                        short iItemId205 = 0, Lang205 = 0;

                        iItemId205 = System.Convert.ToInt16(sParams[1]);
                        string sOrderId205 = sParams[2];
                        try { Lang205 = System.Convert.ToInt16(sParams[3]); }
                        catch { Lang205 = _Token.iParentItemId; }
                        string sXml205;
                        string sRptName205 = "RptOrders";
                        string sRptInput205 = "";

                        sXml205 = _mdb.xmlOrdersRpt(_Token.bHeadOffice, _Token.iItemId, sRptName205, sRptInput205, Lang205, iItemId205, sOrderId205);
                        if (_Token.bHeadOffice)
                        {
                            sXml205 = sXml205.Replace("<NewDataSet>", "<NewDataSet>" + "<bHeadOffice>1</bHeadOffice>");
                        }
                        // The report is shown only when the XML is longer than 100 characters.
                        if (sXml205.Length > 100)
                        {
                            GarbeZa.frmSimpleHtml Fh205 = new GarbeZa.frmSimpleHtml(_Token);
                            Fh205.sTitle = _mdb.Translate(sRptName205, _Token.eLang);
                            Fh205.sXslPath = CalvoNix.XslFactory.XmlXslPath(_Token, _mdb, _Token.eLang, "" + sRptName205 + ".xsl");
                            Fh205.sXML = sXml205;
                            Fh205.LoadHtml(500, 360, _mdb);
                            Fh205.ShowDialog();
                        }
                        break;
                    // Coupon line update. Fields: index 0 item, 1 id, 2 process id, 3 optional
                    // date.
                    case "UpdDelCouponLine":
                        short iItemId208 = 0;

                        try { iItemId208 = System.Convert.ToInt16(sParams[0]); }
                        catch { }
                        int iId208b = System.Convert.ToInt32(sParams[1]);
                        string sProcId208 = sParams[2];
                        DateTime dtNow208 = System.Convert.ToDateTime("2001-01-01");
                        try { dtNow208 = System.Convert.ToDateTime(sParams[3]); }
                        catch { }
                        CLocalMdb.UpdCouponLine(_Token, _mdb, iItemId208, iId208b, sProcId208, dtNow208);
                        break;
                    // Deletes a coupon line only when CMsg.Show returns OK for message 98.
                    case "DelCouponLine":
                        short iItemId209 = 0;
                        try { iItemId209 = System.Convert.ToInt16(sParams[0]); }
                        catch { }
                        int iId209 = System.Convert.ToInt32(sParams[1]);

                        if (CMsg.Show(_Token, _mdb.Msg(98, _Token.eLang), MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.OK) break;
                        CLocalMdb.DelCouponLine(_Token, _mdb, iItemId209, iId209);
                        break;
                    // Closed inquiries report. The client at 1 and the dates at 2 and 3 are all
                    // required.
                    case "btClosedInquiries":
                        int iClientId210 = System.Convert.ToInt32(sParams[1]);
                        dtStart = System.Convert.ToDateTime(sParams[2]);
                        dtEnd = System.Convert.ToDateTime(sParams[3]);
                        COpenRpts.OpenRpt(_Settings, "ActionsInquiriesToNextStatus", dtStart, dtEnd, iClientId210.ToString());
                        break;

                    // Locker slip. Fields: index 0 item, 1 locker, 2 reservation line index.
                    case "PrintLocker":
                        short iItemId212 = 0;
                        try { iItemId212 = System.Convert.ToInt16(sParams[0]); }
                        catch { }
                        short iLockerId212 = 0;
                        try { iLockerId212 = System.Convert.ToInt16(sParams[1]); }
                        catch { }
                        int iResLineIndex212 = 0;
                        try { iResLineIndex212 = System.Convert.ToInt32(sParams[2]); }
                        catch { }
                        EldeTro.CItem I212 = _Token.GetItem(iItemId212);
                        GarbeZa.MyClasses.CPrintingProcs.PosPrint_Locker(_Token, I212, _mdb, iLockerId212, iResLineIndex212);
                        break;

                    // Income report for an order. The dates at 3 and 4 are required. The cursor is
                    // reset in finally, and report errors are swallowed.
                    case "btRptIncome_OrderId":
                        short iItemId217 = 0; int iOrderId217 = 0;
                        try { iItemId217 = System.Convert.ToInt16(sParams[1]); }
                        catch { }
                        try { iOrderId217 = System.Convert.ToInt32(sParams[2]); }
                        catch { }
                        DateTime dtStart217 = System.Convert.ToDateTime(sParams[3]);
                        DateTime dtEnd217 = System.Convert.ToDateTime(sParams[4]);
                        string rptName217 = "IncomeFactory";
                        try
                        {
                            string func217 = "iOrderId=" + iOrderId217;
                            _Form1.Cursor = Cursors.WaitCursor;
                            COpenRpts.OpenRpt(_Settings, rptName217, dtStart217, dtEnd217, func217);
                        }
                        catch { }
                        finally
                        {
                            _Form1.Cursor = Cursors.Default;
                        }
                        break;
                }
            }
            catch (Exception E)
            {
                // Logs the event name, the message and the stack trace. The caller gets no signal
                // that the case failed.
                EldeTro.CLogger.LogErr(String.Format("GeneralEvent_Event {0} failed: {1}\n{2}", sDesc, E.Message, E.StackTrace));
            }
        }
    }
}
