/*
 * Gathers a cash register's X/Z figures from invoice headers and their tender lines, and prints
 * the total form on a POS printer. dsRptZ builds one WHERE clause over the headers and reuses it
 * for up to three grouped queries, each copied into a named table of a single DataSet. sXmlRptZ
 * returns that DataSet as XML. CRptZ2 keeps the DataSet after Fill and turns it into printed
 * lines, so Fill must run before Lines or Print.
 */
using System;
using System.Collections.Generic;
using System.Data;
using EZdb;
using EZMisc;

namespace EZInvoice
{
    public static partial class CData
    {
        /// <summary>
        /// The X/Z report of a cash register as XML (NewDataSet): Header (one row), DocTypes
        /// (count, amount and VAT per document type), Tenders (amount per tender and currency) and,
        /// unless bTotalOnly, Docs (one row per document). The documents are those of the key range
        /// iInvoiceInternalKey1..iInvoiceInternalKey2 (0 = open end); with no range, those created
        /// between dtStart and dtEnd (2001-01-01 = no date limit).
        /// </summary>
        public static string sXmlRptZ(CInfoToken Token, CMdb mdb, bool bHeadOffice, short iInvoiceItemId, short iItemId, short iHPIndex, string sTitle,
            DateTime dtStart, DateTime dtEnd, bool bShowCashDeclarationCur, CalvoNix.eLocation_t eLocation, int iInvoiceInternalKey1, int iInvoiceInternalKey2,
            short iCashRegistrNo, GalvaRix.eCashRegHistory_ActionType_t eReportType, int iHistoryLineId, bool bTotalOnly)
        {
            // GetXml writes each table's rows as elements named after that table, all under
            // NewDataSet.
            return dsRptZ(mdb, iInvoiceItemId, iHPIndex, sTitle, dtStart, dtEnd, bShowCashDeclarationCur, iInvoiceInternalKey1, iInvoiceInternalKey2,
                iCashRegistrNo, eReportType, iHistoryLineId, bTotalOnly).GetXml();
        }

        internal static DataSet dsRptZ(CMdb mdb, short iInvoiceItemId, short iHPIndex, string sTitle, DateTime dtStart, DateTime dtEnd, bool bShowCashDeclarationCur,
            int iInvoiceInternalKey1, int iInvoiceInternalKey2, short iCashRegistrNo, GalvaRix.eCashRegHistory_ActionType_t eReportType, int iHistoryLineId, bool bTotalOnly)
        {
            // Every parameter goes to each query, whether or not sWhere names it. @dtEnd is
            // midnight after dtEnd's day, so "< @dtEnd" includes the whole end day: an end at
            // 15:00 on the 5th gives midnight starting the 6th.
            List<EzSqlParam> p = new List<EzSqlParam> {
                new EzSqlParam(SqlDbType.SmallInt, iInvoiceItemId, "@iItemId"), new EzSqlParam(SqlDbType.Int, iHPIndex, "@iHPIndex"),
                new EzSqlParam(SqlDbType.Int, iCashRegistrNo, "@iCashRegistrNo"), new EzSqlParam(SqlDbType.Int, iInvoiceInternalKey1, "@iKey1"),
                new EzSqlParam(SqlDbType.Int, iInvoiceInternalKey2, "@iKey2"), new EzSqlParam(SqlDbType.DateTime, dtStart, "@dtStart"),
                new EzSqlParam(SqlDbType.DateTime, dtEnd.Date.AddDays(1), "@dtEnd") };
            // @iCashRegistrNo 0 takes every register; any other number limits the report to that
            // register.
            string sWhere = " where H.iItemId = @iItemId and H.iHPIndex = @iHPIndex and (@iCashRegistrNo = 0 or H.iCashRegistrNo = @iCashRegistrNo)";
            // A key range takes precedence over dates. Key1 5 with key2 0 takes keys from 5 up;
            // key1 0 with key2 9 takes keys up to 9. Dates apply only when both keys are 0 or less
            // and dtStart is after the fixed date; otherwise there is no key or time limit.
            if (iInvoiceInternalKey1 > 0 || iInvoiceInternalKey2 > 0)
                sWhere += " and H.iInvoiceInternalKey >= @iKey1 and (@iKey2 = 0 or H.iInvoiceInternalKey <= @iKey2)";
            else if (dtStart > Convert.ToDateTime("2001-01-01"))
                sWhere += " and H.dtCreated >= @dtStart and H.dtCreated < @dtEnd";

            DataSet ds = new DataSet("NewDataSet");
            DataTable Header = ds.Tables.Add("Header");
            // The Header columns are untyped and added by name; the single row's values fill them
            // in this order, with booleans stored as 1 or 0 and the report type as its integer.
            foreach (string s in new[] { "sTitle", "dtStart", "dtEnd", "iInvoiceInternalKey_Start", "iInvoiceInternalKey_End", "iCashRegistrNo", "bShowCashDeclarationCur", "bTotalOnly", "iReportType", "iLineId" })
                Header.Columns.Add(s);
            Header.Rows.Add(sTitle, dtStart.ToShortDateString(), dtEnd.ToShortDateString(), iInvoiceInternalKey1, iInvoiceInternalKey2, iCashRegistrNo,
                bShowCashDeclarationCur ? 1 : 0, bTotalOnly ? 1 : 0, (int)eReportType, iHistoryLineId);

            AddTable(ds, "DocTypes", mdb.Fill("select H.iInvoiceType, count(*) as iCount, sum(H.cAmount) as cAmount, sum(H.cVat) as cVat from InvoiceHeader H" + sWhere + " group by H.iInvoiceType order by H.iInvoiceType", p.ToArray()));
            // Tender lines join their headers on item and key, so the same H-aliased WHERE
            // applies; both cAmount and cLineAmount are summed per tender and currency.
            AddTable(ds, "Tenders", mdb.Fill("select T.iTenderId, T.iCurrency, sum(T.cAmount) as cAmount, sum(T.cLineAmount) as cLineAmount from InvoiceTender T, InvoiceHeader H"
                + sWhere + " and T.iItemId = H.iItemId and T.iInvoiceInternalKey = H.iInvoiceInternalKey group by T.iTenderId, T.iCurrency order by T.iTenderId, T.iCurrency", p.ToArray()));
            // Document rows, ordered by key, are only added when more than totals are wanted.
            if (!bTotalOnly)
                AddTable(ds, "Docs", mdb.Fill("select H.iInvoiceInternalKey, H.iInvoiceId, H.iInvoiceType, H.dtCreated, H.iClientId, H.cAmount, H.cVat from InvoiceHeader H" + sWhere + " order by H.iInvoiceInternalKey", p.ToArray()));
            return ds;
        }

        private static void AddTable(DataSet ds, string sName, DataSet dsFrom)
        {
            // A null fill still adds an empty, column-less table under the name, so lookups by
            // name find it. Otherwise the first table is copied, since a DataTable cannot belong
            // to two DataSets.
            DataTable dt = dsFrom == null ? new DataTable() : dsFrom.Tables[0].Copy();
            dt.TableName = sName;
            ds.Tables.Add(dt);
        }
    }

    /// <summary>The Z report of a cash register, printed on the POS printer (total only).</summary>
    public class CRptZ2
    {
        private CInfoToken _Token;
        private CMdb _mdb;
        /// <summary>
        /// Stays null until Fill runs; Lines and Print read it.
        /// </summary>
        private DataSet _ds;
        /// <summary>What the cashier declared in the drawer; below 0 = no declaration.</summary>
        public decimal cCashierDeclaration = -1;

        public CRptZ2(CInfoToken a_Token, CMdb a_mdb)
        {
            _Token = a_Token;
            _mdb = a_mdb;
        }

        public void Fill(bool bHeadOffice, short iInvoiceItemId, short iItemId, short iHPIndex, string sTitle, DateTime dtStart, DateTime dtEnd, bool bShowCashDeclarationCur,
            CalvoNix.eLocation_t eLocation, int iInvoiceInternalKey1, int iInvoiceInternalKey2, short iCashRegistrNo, GalvaRix.eCashRegHistory_ActionType_t eReportType,
            int iHistoryLineId, bool bTotalOnly)
        {
            _ds = CData.dsRptZ(_mdb, iInvoiceItemId, iHPIndex, sTitle, dtStart, dtEnd, bShowCashDeclarationCur, iInvoiceInternalKey1, iInvoiceInternalKey2,
                iCashRegistrNo, eReportType, iHistoryLineId, bTotalOnly);
        }

        /// <summary>The report's lines as printed: document types, tenders, the cashier's declaration and the difference to cash.</summary>
        public List<string> Lines()
        {
            List<string> lst = new List<string>();
            // T translates a key through the token's dictionary in the token's language.
            Func<string, string> T = s => _Token.Dictionary.Translate(s, _Token.eLang);
            lst.Add(T("RptZ") + " " + DateTime.Now.ToString("g"));
            // Each document type prints as its translated enum name, then the count in
            // parentheses, then the amount with two decimals.
            foreach (DataRow dr in _ds.Tables["DocTypes"].Rows)
                lst.Add(T(((EldeTro.eInvoiceType_t)Convert.ToInt32(dr["iInvoiceType"])).ToString()) + " (" + dr["iCount"] + ") " + CMisc.ToDecimal(dr["cAmount"]).ToString("N2"));
            // cCash sums cLineAmount of the cash rows across all currencies. For example, a
            // declaration of 500 against cash lines totalling 480 prints a difference of 20.
            decimal cCash = 0;
            foreach (DataRow dr in _ds.Tables["Tenders"].Rows)
            {
                EldeTro.eTenderType_t eTender = (EldeTro.eTenderType_t)Convert.ToInt32(dr["iTenderId"]);
                if (eTender == EldeTro.eTenderType_t.Cash) cCash += CMisc.ToDecimal(dr["cLineAmount"]);
                lst.Add(T(eTender.ToString()) + " " + _Token.GetCurrencySymbol(Convert.ToInt16(dr["iCurrency"])) + " " + CMisc.ToDecimal(dr["cAmount"]).ToString("N2"));
            }
            // A declaration of 0 still prints; only negative values, such as the default -1, leave
            // both lines out.
            if (cCashierDeclaration >= 0)
            {
                lst.Add(T("Declaration") + " " + cCashierDeclaration.ToString("N2"));
                lst.Add(T("Difference") + " " + (cCashierDeclaration - cCash).ToString("N2"));
            }
            return lst;
        }

        public bool Print()
        {
            // Lines are left aligned when the token language is Esh and right aligned otherwise.
            GarbeZa.CMyPosPrinter Prn = new GarbeZa.CMyPosPrinter(_Token.eLang == EldeTro.eLang_t.Esh ? eAlign_t.Left : eAlign_t.Right);
            // If the printer cannot be claimed, nothing is printed and false is returned.
            if (!Prn.Claim(_Token.PrintSettings.sPosPrinterName, _Token.PrintSettings.iCharSet_OposOnly, _Token.PrintSettings.iLeftOffset))
                return false;
            try
            {
                foreach (string s in Lines())
                    Prn.PrintLine_Simple(s);
                Prn.FeedLines(3);
                Prn.CutPaper(eCutPaper_t.eCP_FULL);
            }
            finally
            {
                // Release runs even when printing throws. The exception still propagates, so true
                // comes back only after every line, the three feed lines and the cut.
                Prn.Release();
            }
            return true;
        }
    }
}
