/*
 * Prints the restaurant's slips and records the cash register's day actions, and keeps the tables
 * of the restaurant in a list. CRestuarant's three public print methods all pass through one
 * private Print, which claims the POS printer, prints the slip header, a title and one line per
 * item, then feeds, cuts and releases. CJoinInvoiceOrder writes through the web service when one
 * is given, else with two updates on the local database. CCashRegActions builds a history record,
 * has Save stamp it with the register, user and time, and raises the matching GeneralEvent only
 * when that save succeeds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using EldeTro;
using EZdb;
using EZMisc;
using GalvaRix;
using GarbeZa.Forms;
using CalvoNix.Forms;

namespace GarbeZa
{
    /// <summary>The tables of the restaurant, in the order of its settings.</summary>
    public class CRestTables
    {
        /// <summary>
        /// Tables stay in the order they were added, and GetTableByIndex reads by that position.
        /// </summary>
        private readonly List<CRestTable> _lst = new List<CRestTable>();

        public int Count { get { return _lst.Count; } }

        public void Add(CRestTable Table)
        {
            _lst.Add(Table);
        }

        /// <summary>
        /// An index outside 0 to Count - 1 throws from the List indexer.
        /// </summary>
        public CRestTable GetTableByIndex(int i)
        {
            return _lst[i];
        }

        /// <summary>The table of that id, null when the restaurant has none.</summary>
        public CRestTable GetTablePointer(int iTableId)
        {
            // Find returns the first table with that id, so a duplicate id later in the list is
            // never reached.
            return _lst.Find(T => T.iTableId == iTableId);
        }
    }

    /// <summary>
    /// The restaurant's slips on the POS printer: the kitchen bon of an order (the dishes of one
    /// bon type), the fire (the dishes to start now) and the table's temporary bill. Each opens
    /// with the restaurant slip header (business, date, register, waiter, table).
    /// </summary>
    public static class CRestuarant
    {
        /// <summary>The dishes of lstItems whose bon type is iBonType, with their quantities.</summary>
        public static void PrintBon(CInfoToken Token, CMdb mdb, CRestTable Table, short iBonType, List<CCashRegItem> lstItems, short iHPIndex, short iCashRegistrNo, CExtrasList lstExtras)
        {
            // Only active items of the requested bon type are kept. For example, with iBonType 2
            // an item of bon type 1 or an inactive item of type 2 is left out.
            ArrayList alItems = new ArrayList();
            foreach (CCashRegItem Item in lstItems)
                if (Item.bActive && Item.iBonType == iBonType)
                    alItems.Add(Item);
            // The title is the translated word plus the bon type, for example "<Bon> 2". There is
            // no room name and no prices.
            Print(Token, mdb, Table, mdb.Translate("Bon", Token.eLang) + " " + iBonType, alItems, iHPIndex, iCashRegistrNo, "", false);
        }

        public static void PrintFire(CInfoToken Token, CMdb mdb, CRestTable Table, ArrayList alItems, short iHPIndex, short iCashRegistrNo)
        {
            Print(Token, mdb, Table, mdb.Translate("Fire", Token.eLang), alItems, iHPIndex, iCashRegistrNo, "", false);
        }

        /// <summary>The bill so far, with each line's price and the total.</summary>
        public static void PrintTempBill(CInfoToken Token, CMdb mdb, CRestTable Table, ArrayList alItems, short iHPIndex, short iCashRegistrNo, string sRoomName)
        {
            Print(Token, mdb, Table, mdb.Translate("TempBill", Token.eLang), alItems, iHPIndex, iCashRegistrNo, sRoomName, true);
        }

        /// <summary>
        /// Prices, including the total line, are printed only when bPrices is true, which only
        /// PrintTempBill passes.
        /// </summary>
        private static void Print(CInfoToken Token, CMdb mdb, CRestTable Table, string sTitle, ArrayList alItems, short iHPIndex, short iCashRegistrNo, string sRoomName, bool bPrices)
        {
            bool bSimulator;
            bool bNoNeedReverseHeb;
            BCMyPosPrinter PosPrinter = CPosPrnProcs.GetPosPrinter(Token, mdb, out bSimulator, out bNoNeedReverseHeb);
            // Any exception while printing is logged and swallowed, so callers get no failure
            // signal.
            try
            {
                PosPrinter.Claim(Token.PrintSettings.sPosPrinterName, Token.PrintSettings.iCharSet_OposOnly, Token.PrintSettings.iLeftOffset);
                int iPageWidth = PosPrinter.iRecLineChars();
                CPosPrnProcs.PrintRestaurantSlipHeader(PosPrinter, Token, Token.iInvoiceItemId, mdb, iHPIndex, bNoNeedReverseHeb, Token.eLang, iCashRegistrNo, Table);
                // The room name is appended after " - " only when it is not empty. The bon and
                // fire slips pass "", so their title is the translated word alone.
                PosPrinter.PrintLine_BoldDoubleSize(Text(sTitle + (sRoomName.Length > 0 ? " - " + sRoomName : ""), bNoNeedReverseHeb));
                decimal cTotal = 0;
                // Every item is cast to CCashRegItem, so the ArrayList must hold only those.
                foreach (CCashRegItem Item in alItems)
                {
                    CPosPrintLine Line = new CPosPrintLine(iPageWidth);
                    Line.eLineType = eLineType_t.TotalList;
                    // The line's alignment is Left for Esh and Right for every other language.
                    Line.eAlign = Token.eLang == eLang_t.Esh ? eAlign_t.Left : eAlign_t.Right;
                    Line.sDesc = Text(Item.iQty + " " + Item.sDesc, bNoNeedReverseHeb);
                    Line.sDesc2 = bPrices ? Item.cPrice.ToString("N2") : "";
                    PosPrinter.PrintLine(Line);
                    // cTotal is summed for every slip but is shown only under bPrices.
                    cTotal += Item.cPrice;
                }
                if (bPrices)
                {
                    CPosPrintLine Line = new CPosPrintLine(iPageWidth);
                    Line.eLineType = eLineType_t.TotalList;
                    Line.bBold = true;
                    Line.sDesc = Text(mdb.Translate("Total", Token.eLang), bNoNeedReverseHeb);
                    Line.sDesc2 = cTotal.ToString("N2");
                    PosPrinter.PrintLine(Line);
                }
                PosPrinter.FeedLines(3);
                // The slip ends with three fed lines and a full cut.
                PosPrinter.CutPaper(eCutPaper_t.eCP_FULL);
            }
            catch (Exception ex)
            {
                CLogger.LogErr("CRestuarant.Print " + sTitle, ex);
            }
            finally
            {
                // Release runs in finally, so the printer is let go even when the printing throws.
                PosPrinter.Release();
            }
        }

        private static string Text(string sText, bool bNoNeedReverseHeb)
        {
            // Text goes through CStr.ReverseHeb unless GetPosPrinter reported that this printer
            // needs no reversing.
            return bNoNeedReverseHeb ? sText : CStr.ReverseHeb(sText);
        }
    }

    /// <summary>
    /// Joins a cash register invoice to the order made for its lines: the invoice's lines take
    /// the order as their base document and the order is marked paid by that invoice.
    /// </summary>
    public class CJoinInvoiceOrder
    {
        /// <summary>
        /// iItemId selects the order in Reservations, and iInvoiceItemId selects the invoice lines.
        /// </summary>
        public short iItemId;
        public short iInvoiceItemId;
        public int iOrderId;
        public int iInvoiceInternalKey;

        public bool MakeJoin(CMdb mdb, CWebService Service)
        {
            // With a service, the join is handed to Res_Mark_Paid, and a positive result counts as
            // success.
            if (Service != null)
                return Service.Res_Mark_Paid(iItemId, "Order", iOrderId, 0, new int[] { iInvoiceInternalKey }) > 0;
            // One parameter array serves both statements, and each statement uses the names it
            // needs.
            EzSqlParam[] aParams = new EzSqlParam[] { new EzSqlParam(SqlDbType.SmallInt, iItemId, "@iItemId"), new EzSqlParam(SqlDbType.SmallInt, iInvoiceItemId, "@iInvoiceItemId"),
                new EzSqlParam(SqlDbType.Int, iOrderId, "@iOrderId"), new EzSqlParam(SqlDbType.Int, iInvoiceInternalKey, "@iInvoiceInternalKey"),
                new EzSqlParam(SqlDbType.SmallInt, (short)eTaxBaseDocType_t.Reservation, "@iBaseDocType") };
            // Because of &&, the order is marked paid only after at least one invoice line was
            // updated. The second update counts as done even when it changes no rows.
            return mdb.Execute("update InvoiceLines set iBaseDocType = @iBaseDocType, iBaseDocId = @iOrderId where iItemId = @iInvoiceItemId and iInvoiceInternalKey = @iInvoiceInternalKey", aParams) > 0
                && mdb.Execute("update Reservations set bPaid = 1 where iItemId = @iItemId and iOrderId = @iOrderId", aParams) >= 0;
        }
    }

    /// <summary>
    /// The cash register's day actions. Each is kept in CashRegisterHistory (through the web
    /// service on line) and then printed by the main window (the GeneralEvent of its name):
    /// BOD, the opening with its cash; PaidOut, cash taken out with its reason; EOD, the
    /// closing (Z) of the invoices since the last closing; RptX, the same report without closing.
    /// </summary>
    public static class CCashRegActions
    {
        public static void BOD(Form Parent, CInfoToken Token, CMdb mdb, CWebService Service, short iCashRegistrNo)
        {
            DlgCalculator Dlg = new DlgCalculator(eDlgDigits_t.Decimal);
            Dlg.Text = mdb.Translate("CashAmount", Token.eLang);
            Dlg.ShowDialog(Parent);
            // A cancelled dialog saves nothing and raises no event.
            if (Dlg.DialogResult != DialogResult.OK)
                return;
            CCashRegHistory_sValue1Int1Decimal History = new CCashRegHistory_sValue1Int1Decimal();
            History._eActionType = eCashRegHistory_ActionType_t.Openning;
            // The opening records the register's newest invoice key at that moment.
            History.iInvoiceInternalKey = iLastInvoiceInternalKey(Token, mdb, iCashRegistrNo);
            History.cCashAmount = Dlg.dResult;
            if (Save(Token, mdb, Service, iCashRegistrNo, History))
                Token.GeneralEvent.RaiseEvent("CashRegBOD", iCashRegistrNo.ToString());
        }

        public static void PaidOut(CInfoToken Token, CMdb mdb, CWebService Service, short iCashRegistrNo)
        {
            DlgCalculator Dlg = new DlgCalculator(eDlgDigits_t.Decimal);
            Dlg.Text = mdb.Translate("PaidOut", Token.eLang);
            Dlg.ShowDialog();
            // A cancelled dialog or a zero amount ends here before the remark is asked for.
            if (Dlg.DialogResult != DialogResult.OK || Dlg.dResult == 0)
                return;
            DlgKeyboard Keyboard = new DlgKeyboard(Token);
            Keyboard.Instructions = mdb.Translate("Remark", Token.eLang);
            Keyboard.ShowDialog();
            CCashRegHistory_sValue1Int1String History = new CCashRegHistory_sValue1Int1String();
            History._eActionType = eCashRegHistory_ActionType_t.PaidOut;
            History.iInvoiceInternalKey = iLastInvoiceInternalKey(Token, mdb, iCashRegistrNo);
            // sData is the amount in invariant-culture form, a space, then the remark with each
            // ";" turned into ",".
            History.sData = Dlg.dResult.ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + Keyboard.sResult.Replace(";", ",");
            if (Save(Token, mdb, Service, iCashRegistrNo, History))
                Token.GeneralEvent.RaiseEvent("CashRegPaidOut", iCashRegistrNo.ToString());
        }

        /// <summary>Closes the invoices of the register from the last closing on, then prints the Z report.</summary>
        public static void EOD(CInfoToken Token, CMdb mdb, CWebService Service, short iCashRegistrNo)
        {
            CCashRegHistory_sValue2Ints_1Decimal Last = new CCashRegHistory_sValue2Ints_1Decimal();
            Last.FillLastAction(new CDBInterface(mdb), Token.iInvoiceItemId, iCashRegistrNo, eCashRegHistory_ActionType_t.Closure);
            CCashRegHistory_sValue2Ints_1Decimal History = new CCashRegHistory_sValue2Ints_1Decimal();
            History._eActionType = eCashRegHistory_ActionType_t.Closure;
            // The range starts one past the end of the last closure. For example, if the last
            // closure ended at 150 and the newest invoice is 163, this closure covers 151 to 163.
            History.iInvoiceInternalKey_Start = Last.iInvoiceInternalKey_End + 1;
            History.iInvoiceInternalKey_End = iLastInvoiceInternalKey(Token, mdb, iCashRegistrNo);
            if (Save(Token, mdb, Service, iCashRegistrNo, History))
                Token.GeneralEvent.RaiseEvent("CashRegRptZ", iCashRegistrNo.ToString());
        }

        /// <summary>
        /// The X report saves no history; it only raises the event.
        /// </summary>
        public static void RptX(CInfoToken Token, CMdb mdb, short iCashRegistrNo)
        {
            Token.GeneralEvent.RaiseEvent("CashRegRptX", iCashRegistrNo.ToString());
        }

        private static int iLastInvoiceInternalKey(CInfoToken Token, CMdb mdb, short iCashRegistrNo)
        {
            DataSet ds = mdb.Fill("select max(iInvoiceInternalKey) from InvoiceHeader where iItemId = @iItemId and iCashRegistrNo = @iCashRegistrNo",
                new EzSqlParam[] { new EzSqlParam(SqlDbType.SmallInt, Token.iInvoiceItemId, "@iItemId"), new EzSqlParam(SqlDbType.SmallInt, iCashRegistrNo, "@iCashRegistrNo") });
            // The result is 0 when the fill fails, when no row comes back, or when the register
            // has no invoices and max returns null.
            return ds == null || ds.Tables[0].Rows.Count == 0 || ds.Tables[0].Rows[0][0] is DBNull ? 0 : Convert.ToInt32(ds.Tables[0].Rows[0][0]);
        }

        private static bool Save(CInfoToken Token, CMdb mdb, CWebService Service, short iCashRegistrNo, CCashRegHistory History)
        {
            History._iItemId = Token.iInvoiceItemId;
            History._iCasgRegNo = iCashRegistrNo;
            History._iUpdateBy = Token.iCurrUserId;
            History._dtCreated = dt.Now();
            // The service is passed only in OnLine mode, and null is passed otherwise.
            return History.InsUpd(new CDBInterface(mdb, Token.eAppMode == AppMode.OnLine ? Service : null));
        }
    }
}
