/*
 * Builds the data for invoice, expense, coupon, deposit and order-debit reports, either as a
 * DataSet (dsInvoiceRpt) or as an XML string (xmlInvoiceRpt). Both read SQL text stored under a
 * name through _mdb.SQLQuery, split it into sections on '~', and fill its @-placeholders by plain
 * text replacement before running a section through _mdb.ds. xmlInvoiceRpt opens a shared header
 * of item info and the report name, picks a branch by sRpt, appends that branch's body and a
 * closing NewDataSet tag, and returns an empty string when a step throws. The connection is held
 * open for the whole call and released in a finally block, and the RptOrdersPayments branch calls
 * dsInvoiceRpt to read vendor payments per owner. Some branches write to the database while
 * building a report: RptClientsDebits refills tmpInvoices and RptOrdersPayments updates Orders
 * rows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Xml;
using System.Text;
using System.Windows.Forms;

using EldeTro.ExtensionMethods;

using EZMisc;
using EZdb;
using EldeTro;
using GalvaRix;
using GalvaRix.RoomsBoard;
using RalteRia.Data.Response;

namespace GarbeZa
{
    public partial class CData : IDynamicCheckInOutDayUse, IRoomingListLine, IBezeqAlarmSystem
    {

        /// <summary>
        /// The issued documents of an invoice report as a DataSet: section 0 of the report's named
        /// query (sRpt), its parameters filled in as xmlInvoiceRpt fills them for the invoice list.
        /// </summary>
        public static DataSet dsInvoiceRpt(CInfoToken _Token, CMdb _mdb, bool bHeadOffice, Int16 iInvoiceItemId, Int16 iItemId, Int16 iHPIndex,
            string sRpt, string sRptName, int iInvoiceType, DateTime dtStart, DateTime dtEnd, bool bDemoInvoice, int iClientId,
            int iOrderId = 0, int iInvoiceId = 0)
        {
            // The replacements are substring swaps on the whole query text, so each placeholder
            // must appear in the stored text exactly as written here. A placeholder the query does
            // not contain is simply not found, and the text is left unchanged.
            string sSQL = _mdb.RemoveRemarks(_mdb.SQLQuery(sRpt));
            sSQL = sSQL.Replace("@bHeadOffice", bHeadOffice ? "1" : "0");
            // @iItemId receives the invoice item id and @iResItemId receives iItemId.
            // RptOrdersPayments fills these two slots from the token's iInvoiceItemId and iItemId.
            sSQL = sSQL.Replace("@iItemId", iInvoiceItemId.ToString());
            sSQL = sSQL.Replace("@iResItemId", iItemId.ToString());
            sSQL = sSQL.Replace("@iHPIndex", iHPIndex.ToString());
            sSQL = sSQL.Replace("@iInvoiceType", iInvoiceType.ToString());
            // Dates are inserted as yyyy-MM-dd text, which drops any time of day. Only the digits
            // and dashes are inserted, so the stored query has to supply the quotes around the
            // placeholder, as the Orders update built in RptOrdersPayments does.
            sSQL = sSQL.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
            sSQL = sSQL.Replace("@dtEnd", dtEnd.ToString("yyyy-MM-dd"));
            sSQL = sSQL.Replace("@iClientId", iClientId.ToString());
            sSQL = sSQL.Replace("@iOrderId", iOrderId.ToString());
            sSQL = sSQL.Replace("@iInvoiceId", iInvoiceId.ToString());
            // In demo mode every occurrence of the three table names is redirected to the tmp
            // tables, so the same query text reads the demo copies. Because the swap is a
            // substring replace, any longer identifier that contains one of these names is
            // rewritten as well.
            if (bDemoInvoice)
            {
                sSQL = sSQL.Replace("InvoiceHeader", "tmpInvoiceHeader");
                sSQL = sSQL.Replace("InvoiceLines", "tmpInvoiceLines");
                sSQL = sSQL.Replace("InvoiceTender", "tmpInvoiceTender");
            }
            // Only the first '~' section runs, and later sections of the same stored query are
            // ignored. RptOrdersPayments calls this method with "RptVendorPayments", invoice type
            // 11 and an owner id as iClientId, and it reads iClientId and cAmount from table 0 of
            // the result.
            return _mdb.ds(sSQL.Split(Convert.ToChar("~"))[0]);
        }

        /// <summary>
        /// Returns the XML text for report sRpt. It returns an empty string when the branch throws,
        /// or when RptOrdersPayments finds no rows. Each branch uses only some parameters. For
        /// example, iInvoiceType carries the coupon filter in RptCoupons, eInvoiceStatus picks the
        /// query section in the invoice branches, and iReservationsLineId and lstReservationLines
        /// narrow RptOrderInvoices to one room or several.
        /// </summary>
        public static string xmlInvoiceRpt(CInfoToken _Token, CMdb _mdb, bool bHeadOffice, Int16 iInvoiceItemId, Int16 iItemId, Int16 iHPIndex,
            string sRpt, string sRptName, int iInvoiceType, DateTime dtStart, DateTime dtEnd, bool bDemoInvoice, int iClientId,
            int iOrderId, int iInvoiceId, eInvoiceStatus_t eInvoiceStatus, int iFilterBy_1CheckOrCCNumber, string sFilterValue,
            int iReservationsLineId, CLstReservationLines lstReservationLines)
        {

            // Every string starts empty, so a branch that skips its query, for example on a null
            // DataSet, can still concatenate the header and closing tag without a null check.
            string sXml, sSQL, sSQL_Body, sHeader, sBody, sRemarks;

            sXml = "";

            sSQL = "";

            sSQL_Body = "";
            sHeader = "";
            sBody = "";
            sRemarks = "";

            // A null list is replaced by an empty one, so the Count test in the RptOrderInvoices
            // branch runs without a separate null check.
            if (lstReservationLines == null)
                lstReservationLines = new CLstReservationLines();

            try
            {
                // Holding the connection open lets the many _mdb calls of one report share it. The
                // finally block at the end resets the flag whether the branch succeeds or throws.
                _mdb.bKeepConnOpen = true;



                // The header opens the root element, and each branch appends its body and the
                // closing tag. A branch that never assigns sXml leaves this header unused, and the
                // method returns an empty string.
                sHeader = "<NewDataSet>";

                // The flag element is written only for head-office requests. When bHeadOffice is
                // false the element is absent rather than set to 0.
                if (bHeadOffice)
                {
                    sHeader += "<bHeadOffice>1</bHeadOffice>";
                }

                // The item block comes from xmlItemInfo for the invoice item and HP index in the
                // eLang_t.Heb language. It holds the text that the demo replacements below
                // rewrite.
                sHeader += _mdb.xmlItemInfo(iInvoiceItemId, iHPIndex, eLang_t.Heb);

                // sRptName is inserted as it is, so a name holding '<' or '&' reaches the header
                // unescaped.
                sHeader = sHeader + "<sRptName>" + sRptName + "</sRptName>";

                // For a demo, the real business name and HP number elements are renamed by
                // substring replace, which changes both the opening and the closing tag, so
                // "<HPNumber>" becomes "<HPNumberXXX>". Placeholder elements with the original
                // names and a run of X's are then appended. A report bound to InvoiceBusinessName
                // or HPNumber therefore shows the placeholders.
                if (bDemoInvoice)
                {
                    sHeader = sHeader.Replace("InvoiceBusinessName", "InvoiceBusinessNameXXX");
                    sHeader += "<InvoiceBusinessName>XXXXXXXXX</InvoiceBusinessName>";
                    sHeader = sHeader.Replace("HPNumber", "HPNumberXXX");
                    sHeader += "<HPNumber>XXXXXXXXX</HPNumber>";
                }

                // sRpt picks the branch. Any name not listed falls to default, which runs the
                // stored query of that same name.
                switch (sRpt)
                {
                    // RptResInvoices needs at least two sections, a header query and a detail
                    // query, which MergeHeaderLines combines into the body. With fewer sections
                    // the index throws, and the outer catch returns an empty string. Unlike most
                    // branches, this text does not go through RemoveRemarks.
                    case "RptResInvoices":

                        sSQL = _mdb.SQLQuery(sRpt);
                        // Only iItemId and the date range are filled here. Any other placeholder
                        // in this query stays as literal text.
                        sSQL = sSQL.Replace("@iItemId", iItemId.ToString());
                        sSQL = sSQL.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
                        sSQL = sSQL.Replace("@dtEnd", dtEnd.ToString("yyyy-MM-dd"));

                        string[] s;
                        s = sSQL.Split(Convert.ToChar("~"));
                        DataSet ds_upper;
                        ds_upper = _mdb.ds(s[0]);
                        DataSet ds_dtl;
                        ds_dtl = _mdb.ds(s[1]);

                        sBody = _mdb.MergeHeaderLines(ds_upper, ds_dtl);
                        sXml = sHeader + sBody + "</NewDataSet>";

                        break;

                    // Both report names share one path and the same stored RptClientsDebits query.
                    // sRpt is not read again inside this branch.
                    case "RptClientsDebits":
                    case "RptClientsDebits_PerDate":

                        // tmpInvoices is emptied first because the insert below appends to it.
                        // Without the delete, rows left from an earlier run would stay in the
                        // table next to the new ones.
                        sSQL = "delete from tmpInvoices";
                        _mdb.ExecuteSQL(sSQL);

                        sSQL = _mdb.SQLQuery("Invoices");
                        sSQL = _mdb.RemoveRemarks(sSQL);

                        s = sSQL.Split(Convert.ToChar("~"));
                        // Section 2 of the stored Invoices query supplies the rows to insert. That
                        // section must select exactly iItemId, iInvoiceInternalKey and iStatus, in
                        // this order.
                        sSQL = s[2];

                        // This section is filled from the token rather than from the method
                        // parameters, with fixed wide values: client, invoice and order 0, and
                        // invoice type -1. Only the dates and the HP index come from the call.
                        sSQL = sSQL.Replace("@bHeadOffice", _Token.bHeadOffice ? "1" : "0");
                        sSQL = sSQL.Replace("@iItemId", _Token.iInvoiceItemId.ToString());
                        sSQL = sSQL.Replace("@iResItemId", _Token.iItemId.ToString());
                        sSQL = sSQL.Replace("@iClientId", "0");
                        sSQL = sSQL.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
                        sSQL = sSQL.Replace("@dtEnd", dtEnd.ToString("yyyy-MM-dd"));
                        sSQL = sSQL.Replace("@iInvoiceId", "0");
                        sSQL = sSQL.Replace("@iInvoiceType", "-1");
                        sSQL = sSQL.Replace("@iHPIndex", iHPIndex.ToString());
                        sSQL = sSQL.Replace("@iOrderId", "0");

                        // The column list is placed directly in front of the selected text, which
                        // turns the section into an insert into tmpInvoices.
                        sSQL = "insert into tmpInvoices (iItemId, iInvoiceInternalKey, iStatus)" + sSQL;

                        _mdb.ExecuteSQL(sSQL);

                        sSQL = _mdb.SQLQuery("RptClientsDebits");
                        // The debit query takes iItemId from the parameters, while the insert
                        // above took its item ids from the token.
                        sSQL = sSQL.Replace("@iItemId", iItemId.ToString());
                        sSQL = sSQL.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
                        sSQL = sSQL.Replace("@dtEnd", dtEnd.ToString("yyyy-MM-dd"));
                        // @dtNow receives the current date from dt.Now(), in the same yyyy-MM-dd
                        // form.
                        sSQL = sSQL.Replace("@dtNow", dt.Now().ToString("yyyy-MM-dd"));
                        s = sSQL.Split(Convert.ToChar("~"));

                        // Section 0 must supply every column the loop below reads and writes,
                        // including the tender currency and foreign receipt columns. Section 1
                        // must supply iItemId, iClientId, ITAmount_Forign, iMinCurrency and
                        // iMaxCurrency.
                        sSQL = s[0];
                        DataSet dsRes = _mdb.ds(sSQL);

                        sSQL = s[1];
                        DataSet dsInvoices = _mdb.ds(sSQL);

                        XmlDocument oXMLDoc = new XmlDocument();
                        XmlDeclaration oXmlDeclaration = oXMLDoc.CreateXmlDeclaration("1.0", "utf-8", null);

                        XmlElement oRow = null;

                        //The first node. Correspond to the table
                        XmlElement oDataSetElement = oXMLDoc.CreateElement("NewDataSet");
                        XmlElement oXMLNode;
                        XmlText oXmlText;

                        //Append the first node
                        oXMLDoc.AppendChild(oDataSetElement);

                        // cTotalSum and cTotalIHReciepts add the unrounded local amounts of the
                        // written rows, so a total can differ from the sum of the rounded N0
                        // values shown per row. Example: 10.4 and 10.4 show as 10 and 10, but the
                        // total is 20.8 and shows as 21.
                        decimal cTotalSum = 0;
                        decimal cDebit;

                        DataRow drI;

                        bool bAddRecord;

                        DataView dv;

                        // The default view of section 1 is reused for every row by resetting its
                        // RowFilter, instead of building a new view per client.
                        dv = dsInvoices.Tables[0].DefaultView;

                        decimal cTotalIHReciepts = 0;
                        Int16 iMinCurrency;
                        Int16 iMaxCurrency;
                        bool bAddCurrency;
                        Int32 iClientId_1;

                        // Each row of section 0 becomes one Table element, unless the
                        // foreign-currency check below drops it.
                        for (int i = 0; i < dsRes.Tables[0].Rows.Count; i++)
                        {
                            bAddRecord = true;
                            drI = dsRes.Tables[0].Rows[i];

                            // Only rows whose local and foreign invoice totals differ are treated
                            // as foreign-currency rows. A null in either column throws here, and
                            // the outer catch then empties the whole report.
                            if (Convert.ToDecimal(drI["cIHInvoices"]) != Convert.ToDecimal(drI["cIHInvoices_Forign"]))
                            {
                                decimal cResForign = Convert.ToDecimal(drI["cIHInvoices_Forign"]);
                                Int16 iItemId_1 = Convert.ToInt16(drI["iItemId"]);
                                iClientId_1 = Convert.ToInt32(drI["iClientId"]);
                                // The filter matches on item and client. When several invoice rows
                                // match, only the first one in view order is used.
                                dv.RowFilter = "iItemId = " + iItemId_1.ToString() + " and iClientId = " + iClientId_1.ToString();
                                if (dv.Count > 0)
                                {
                                    decimal cInvForign = Convert.ToDecimal(dv[0]["ITAmount_Forign"]);
                                    // The matched foreign amount and tender currency range are
                                    // written back into the section 0 row. The cIHReciepts_Forign
                                    // and tender currency reads further down then see these values
                                    // instead of the query's own. When nothing matches, the row
                                    // keeps what the query returned.
                                    drI["cIHReciepts_Forign"] = cInvForign;

                                    drI["iMinTenderCurrency"] = dv[0]["iMinCurrency"];
                                    drI["iMaxTenderCurrency"] = dv[0]["iMaxCurrency"];

                                    // A foreign row whose invoiced and received foreign amounts
                                    // differ by less than 2 is left out. Example: 150.5 invoiced
                                    // and 149 received differ by 1.5, so the row is dropped; 150
                                    // and 147 differ by 3, so the row stays.
                                    if (Math.Abs(cResForign - cInvForign) < 2)
                                        bAddRecord = false;
                                }
                            }


                            if (bAddRecord)
                            {
                                //Append a node which will act as a row
                                oRow = oXMLDoc.CreateElement("Table");
                                oDataSetElement.AppendChild(oRow);

                                // iItemId
                                oXMLNode = oXMLDoc.CreateElement("iItemId");
                                oXmlText = oXMLDoc.CreateTextNode(dsRes.Tables[0].Rows[i]["iItemId"].ToString());
                                oXMLNode.AppendChild(oXmlText);
                                oRow.AppendChild(oXMLNode);

                                // iClientId
                                oXMLNode = oXMLDoc.CreateElement("iClientId");
                                oXmlText = oXMLDoc.CreateTextNode(dsRes.Tables[0].Rows[i]["iClientId"].ToString());
                                oXMLNode.AppendChild(oXmlText);
                                oRow.AppendChild(oXMLNode);

                                // sFullName
                                oXMLNode = oXMLDoc.CreateElement("sFullName");
                                oXmlText = oXMLDoc.CreateTextNode(dsRes.Tables[0].Rows[i]["sFullName"].ToString());
                                oXMLNode.AppendChild(oXmlText);
                                oRow.AppendChild(oXMLNode);

                                //Get and prepare data
                                try { cDebit = Convert.ToDecimal(dsRes.Tables[0].Rows[i]["cIHInvoices"]); }
                                catch { cDebit = 0; };
                                cTotalSum += cDebit;

                                oXMLNode = oXMLDoc.CreateElement("cIHInvoices");
                                // N0 rounds to a whole number with group separators in the current
                                // culture. For example, 1234.56 becomes "1,235" under an en-US
                                // culture.
                                oXmlText = oXMLDoc.CreateTextNode(cDebit.ToString("N0"));
                                oXMLNode.AppendChild(oXmlText);
                                oRow.AppendChild(oXMLNode);

                                // Equal minimum and maximum invoice currencies mean all invoices
                                // of the row use one currency. This is the only case in which a
                                // currency symbol is written.
                                iMinCurrency = Convert.ToInt16(dsRes.Tables[0].Rows[i]["iMinCurrency"]);
                                iMaxCurrency = Convert.ToInt16(dsRes.Tables[0].Rows[i]["iMaxCurrency"]);

                                // The foreign columns and bShow_Forign are shown only when the
                                // foreign total differs from the local one, the same test as at the
                                // top of this loop.
                                bAddCurrency = Convert.ToDecimal(dsRes.Tables[0].Rows[i]["cIHInvoices"]) != Convert.ToDecimal(dsRes.Tables[0].Rows[i]["cIHInvoices_Forign"]);

                                oXMLNode = oXMLDoc.CreateElement("bShow_Forign");
                                oXmlText = oXMLDoc.CreateTextNode(bAddCurrency ? "1" : "0");
                                oXMLNode.AppendChild(oXmlText);
                                oRow.AppendChild(oXMLNode);

                                // When the totals do not differ, the foreign elements are left out
                                // entirely and bShow_Forign is 0, so the report can test for it.
                                if (bAddCurrency)
                                {
                                    try { cDebit = Convert.ToDecimal(dsRes.Tables[0].Rows[i]["cIHInvoices_Forign"]); }
                                    catch { cDebit = 0; };

                                    oXMLNode = oXMLDoc.CreateElement("cIHInvoices_Forign");
                                    oXmlText = oXMLDoc.CreateTextNode(cDebit.ToString("N0"));
                                    oXMLNode.AppendChild(oXmlText);
                                    oRow.AppendChild(oXMLNode);

                                    // With mixed currencies no sCurrencySymbol element is written,
                                    // and the foreign amount appears without a symbol.
                                    if (iMinCurrency == iMaxCurrency)
                                    {
                                        oXMLNode = oXMLDoc.CreateElement("sCurrencySymbol");
                                        oXmlText = oXMLDoc.CreateTextNode(_Token.GetCurrencySymbol(iMinCurrency));
                                        oXMLNode.AppendChild(oXmlText);
                                        oRow.AppendChild(oXMLNode);
                                    }
                                }

                                try { cDebit = Convert.ToDecimal(dsRes.Tables[0].Rows[i]["cIHReciepts"]); }
                                catch { cDebit = 0; };
                                // The local cIHReciepts are summed for the cTotalIHReciepts element
                                // below.
                                cTotalIHReciepts += cDebit;

                                oXMLNode = oXMLDoc.CreateElement("cIHReciepts");
                                oXmlText = oXMLDoc.CreateTextNode(cDebit.ToString("N0"));
                                oXMLNode.AppendChild(oXmlText);
                                oRow.AppendChild(oXMLNode);

                                // The tender currency range was overwritten above from section 1
                                // when a match was found. Otherwise it is the query's own value.
                                iMinCurrency = Convert.ToInt16(dsRes.Tables[0].Rows[i]["iMinTenderCurrency"]);
                                iMaxCurrency = Convert.ToInt16(dsRes.Tables[0].Rows[i]["iMaxTenderCurrency"]);

                                if (bAddCurrency)
                                {
                                    try { cDebit = Convert.ToDecimal(dsRes.Tables[0].Rows[i]["cIHReciepts_Forign"]); }
                                    catch { cDebit = 0; };

                                    oXMLNode = oXMLDoc.CreateElement("cIHReciepts_Forign");
                                    oXmlText = oXMLDoc.CreateTextNode(cDebit.ToString("N0"));
                                    oXMLNode.AppendChild(oXmlText);
                                    oRow.AppendChild(oXMLNode);



                                    // The same single-currency test as for invoices is applied to
                                    // the tenders here, and it writes sTenderCurrencySymbol.
                                    if (iMinCurrency == iMaxCurrency)
                                    {
                                        oXMLNode = oXMLDoc.CreateElement("sTenderCurrencySymbol");
                                        oXmlText = oXMLDoc.CreateTextNode(_Token.GetCurrencySymbol(iMinCurrency));
                                        oXMLNode.AppendChild(oXmlText);
                                        oRow.AppendChild(oXMLNode);
                                    }
                                }
                            }

                        }

                        // The two totals are appended after all Table elements as direct children
                        // of the root, once per report.
                        oXMLNode = oXMLDoc.CreateElement("cTotalIHInvoices");
                        oXmlText = oXMLDoc.CreateTextNode(cTotalSum.ToString("N0"));
                        oXMLNode.AppendChild(oXmlText);
                        oDataSetElement.AppendChild(oXMLNode);

                        oXMLNode = oXMLDoc.CreateElement("cTotalIHReciepts");
                        oXmlText = oXMLDoc.CreateTextNode(cTotalIHReciepts.ToString("N0"));
                        oXMLNode.AppendChild(oXmlText);
                        oDataSetElement.AppendChild(oXMLNode);

                        //Entire XML document as string
                        sBody = oXMLDoc.OuterXml;
                        // The wrapper tags of the temporary document are removed, so the rows and
                        // totals sit inside the header's root element. The self-closing form is
                        // removed too, for a root with no children.
                        sBody = sBody.Replace("<NewDataSet />", "");
                        sBody = sBody.Replace("<NewDataSet>", "");
                        sBody = sBody.Replace("</NewDataSet>", "");

                        sXml = sHeader + sBody + "</NewDataSet>";

                        break;

                    // Both names run their own stored query as a single statement. The text is
                    // neither split on '~' nor passed through RemoveRemarks.
                    case "RptMaam":
                    case "RptExpenses":

                        sSQL = _mdb.SQLQuery(sRpt);

                        // @iItemId and @iInvoiceItemId are filled separately here, from iItemId
                        // and from iInvoiceItemId.
                        sSQL = sSQL.Replace("@bHeadOffice", bHeadOffice ? "1" : "0");
                        sSQL = sSQL.Replace("@iItemId", iItemId.ToString());
                        sSQL = sSQL.Replace("@iInvoiceItemId", iInvoiceItemId.ToString());
                        sSQL = sSQL.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
                        sSQL = sSQL.Replace("@dtEnd", dtEnd.ToString("yyyy-MM-dd"));
                        sSQL = sSQL.Replace("@iHPIndex", iHPIndex.ToString());

                        DataSet dsX;

                        dsX = _mdb.ds(sSQL);

                        // A null DataSet leaves sBody empty, so the report then consists of the
                        // header alone.
                        if (dsX != null)
                        {
                            for (int i = 0; i < dsX.Tables[0].Rows.Count; i++)
                            {
                                DataRow drX = dsX.Tables[0].Rows[i];
                                // sdtValue is overwritten with the short date of dtValue in the
                                // current culture. The query must therefore return both columns,
                                // and sdtValue must accept text. A null dtValue throws and empties
                                // the report.
                                drX["sdtValue"] = Convert.ToDateTime(drX["dtValue"]).ToShortDateString();
                            }


                            sBody = dsX.GetXml();
                            sBody = sBody.Replace("<NewDataSet>", "");
                            sBody = sBody.Replace("</NewDataSet>", "");
                        }


                        // These repeated removals matter only when the DataSet path above was
                        // skipped, or when it produced the self-closing root of an empty set.
                        sBody = sBody.Replace("<NewDataSet />", "");
                        sBody = sBody.Replace("<NewDataSet>", "");
                        sBody = sBody.Replace("</NewDataSet>", "");


                        sXml = sHeader + sBody + "</NewDataSet>";

                        break;



                    // The shape of the output depends on the length of the date range rather than
                    // on a parameter.
                    case "RptExpensesGroupBy":

                        bool bFullYear;

                        bFullYear = false;
                        TimeSpan span;
                        span = dtEnd - dtStart;

                        // Any range longer than 31 days uses the grouped layout. Example: 31 days
                        // and 12 hours gives TotalDays 31.5 and is grouped, while exactly 31 days
                        // gives the flat layout.
                        bFullYear = span.TotalDays > 31;

                        sSQL = _mdb.SQLQuery(sRpt);

                        sSQL = sSQL.Replace("@bHeadOffice", bHeadOffice ? "1" : "0");
                        sSQL = sSQL.Replace("@iItemId", iItemId.ToString());
                        sSQL = sSQL.Replace("@iInvoiceItemId", iInvoiceItemId.ToString());
                        sSQL = sSQL.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
                        sSQL = sSQL.Replace("@dtEnd", dtEnd.ToString("yyyy-MM-dd"));
                        sSQL = sSQL.Replace("@iHPIndex", iHPIndex.ToString());

                        DataSet ds;

                        ds = _mdb.ds(sSQL);

                        // The grouped layout writes one Expense element per expense with its id
                        // and description. Each Expense holds a Table element per row with year,
                        // month and amounts.
                        if (bFullYear)
                        {
                            XmlDocument _XMLDoc = new XmlDocument();

                            XmlElement XML_Expense = null;
                            XmlElement oXMLNode2;
                            XmlText oXmlText2;

                            XmlElement oDataSetElement2 = _XMLDoc.CreateElement("NewDataSet");
                            _XMLDoc.AppendChild(oDataSetElement2);

                            Int16 iExpenseId;
                            iExpenseId = 0;
                            for (int j = 0; j < ds.Tables[0].Rows.Count; j++)
                            {
                                DataRow dr = ds.Tables[0].Rows[j];

                                // A new Expense group starts whenever iExpenseId changes from the
                                // previous row. Rows must come sorted by expense, or one expense
                                // appears in several groups. The starting value 0 means an expense
                                // with id 0 as the first row gets no group, and XML_Expense is
                                // still null when the row is appended below.
                                if (Convert.ToInt16(dr["iExpenseId"]) != iExpenseId)
                                {
                                    XML_Expense = _XMLDoc.CreateElement("Expense");
                                    oDataSetElement2.AppendChild(XML_Expense);
                                    iExpenseId = Convert.ToInt16(dr["iExpenseId"]);

                                    oXMLNode2 = _XMLDoc.CreateElement("iExpenseId");
                                    oXmlText2 = _XMLDoc.CreateTextNode(dr["iExpenseId"].ToString());
                                    oXMLNode2.AppendChild(oXmlText2);
                                    XML_Expense.AppendChild(oXMLNode2);

                                    oXMLNode2 = _XMLDoc.CreateElement("sDesc");
                                    oXmlText2 = _XMLDoc.CreateTextNode(dr["sDesc"].ToString());
                                    oXMLNode2.AppendChild(oXmlText2);
                                    XML_Expense.AppendChild(oXMLNode2);
                                }

                                XmlElement oRow2 = _XMLDoc.CreateElement("Table");
                                XML_Expense.AppendChild(oRow2);


                                oXMLNode2 = _XMLDoc.CreateElement("iExpenseId");
                                oXmlText2 = _XMLDoc.CreateTextNode(dr["iExpenseId"].ToString());
                                oXMLNode2.AppendChild(oXmlText2);
                                oRow2.AppendChild(oXMLNode2);

                                oXMLNode2 = _XMLDoc.CreateElement("sDesc");
                                oXmlText2 = _XMLDoc.CreateTextNode(dr["sDesc"].ToString());
                                oXMLNode2.AppendChild(oXmlText2);
                                oRow2.AppendChild(oXMLNode2);

                                oXMLNode2 = _XMLDoc.CreateElement("iExpenseType");
                                oXmlText2 = _XMLDoc.CreateTextNode(dr["iExpenseType"].ToString());
                                oXMLNode2.AppendChild(oXmlText2);
                                oRow2.AppendChild(oXMLNode2);

                                oXMLNode2 = _XMLDoc.CreateElement("iYear");
                                oXmlText2 = _XMLDoc.CreateTextNode(dr["iYear"].ToString());
                                oXMLNode2.AppendChild(oXmlText2);
                                oRow2.AppendChild(oXMLNode2);

                                oXMLNode2 = _XMLDoc.CreateElement("iMonth");
                                oXmlText2 = _XMLDoc.CreateTextNode(dr["iMonth"].ToString());
                                oXMLNode2.AppendChild(oXmlText2);
                                oRow2.AppendChild(oXMLNode2);

                                oXMLNode2 = _XMLDoc.CreateElement("cInputAmount");
                                // Amounts are written with the decimal's default ToString, so no
                                // rounding is applied and the decimal separator follows the
                                // current culture. A null amount throws.
                                oXmlText2 = _XMLDoc.CreateTextNode(Convert.ToDecimal(dr["cInputAmount"]).ToString());
                                oXMLNode2.AppendChild(oXmlText2);
                                oRow2.AppendChild(oXMLNode2);

                                oXMLNode2 = _XMLDoc.CreateElement("cAmountNoVat");
                                oXmlText2 = _XMLDoc.CreateTextNode(Convert.ToDecimal(dr["cAmountNoVat"]).ToString());
                                oXMLNode2.AppendChild(oXmlText2);
                                oRow2.AppendChild(oXMLNode2);

                                oXMLNode2 = _XMLDoc.CreateElement("cVat");
                                oXmlText2 = _XMLDoc.CreateTextNode(Convert.ToDecimal(dr["cVat"]).ToString());
                                oXMLNode2.AppendChild(oXmlText2);
                                oRow2.AppendChild(oXMLNode2);

                                oXMLNode2 = _XMLDoc.CreateElement("cAmount");
                                oXmlText2 = _XMLDoc.CreateTextNode(Convert.ToDecimal(dr["cAmount"]).ToString());
                                oXMLNode2.AppendChild(oXmlText2);
                                oRow2.AppendChild(oXMLNode2);
                            }


                            //Entire XML document as string
                            sBody = _XMLDoc.OuterXml;

                            sBody = sBody.Replace("<NewDataSet />", "");
                            sBody = sBody.Replace("<NewDataSet>", "");
                            sBody = sBody.Replace("</NewDataSet>", "");

                            // The bFullYear element tells the report which layout the body uses.
                            // It is always 1 in this branch and always 0 in the else branch.
                            sXml = sHeader + sBody + "<bFullYear>" + (bFullYear ? "1" : "0") + "</bFullYear></NewDataSet>";

                        }
                        else
                        {
                            // The flat layout uses the DataSet's own XML, with one Table element
                            // per row as the query returned them.
                            if (ds != null)
                            {
                                sBody = ds.GetXml();
                                sBody = sBody.Replace("<NewDataSet>", "");
                                sBody = sBody.Replace("</NewDataSet>", "");
                            }



                            sBody = sBody.Replace("<NewDataSet />", "");
                            sBody = sBody.Replace("<NewDataSet>", "");
                            sBody = sBody.Replace("</NewDataSet>", "");


                            sXml = sHeader + sBody + "<bFullYear>" + (bFullYear ? "1" : "0") + "</bFullYear></NewDataSet>";
                        }
                        break;

                    // Builds Room elements by hand. Each holds the room ids and names, and one
                    // Table element per expense line of that room.
                    case "RptExpensesGroupByRoom":

                        StringBuilder xRooms = new StringBuilder();

                        sSQL = _mdb.SQLQuery(sRpt);
                        string[] ss;
                        ss = sSQL.Split(Convert.ToChar("~"));


                        // Only section 0 is run, with @iSubItemId set to 0.
                        sSQL = ss[0];

                        sSQL = sSQL.Replace("@bHeadOffice", bHeadOffice ? "1" : "0");
                        sSQL = sSQL.Replace("@iItemId", iItemId.ToString());
                        sSQL = sSQL.Replace("@iSubItemId", "0");
                        sSQL = sSQL.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
                        sSQL = sSQL.Replace("@dtEnd", dtEnd.ToString("yyyy-MM-dd"));
                        sSQL = sSQL.Replace("@iHPIndex", iHPIndex.ToString());

                        dsX = _mdb.ds(sSQL);

                        // -1 marks that no Room has been opened yet, so the first row opens one.
                        Int16 j_iRoomId = -1;
                        Int16 j_iSubItemId = -1;

                        if (dsX != null)
                        {
                            DataView dvData = dsX.Tables[0].DefaultView;
                            // The sort order must match the grouping test below. Rows of one
                            // sub-item and room must be adjacent, or the same room is split into
                            // several Room elements.
                            dvData.Sort = "iItemId, iSubItemId, iRoomId, iLineId";

                            for (int i = 0; i < dvData.Count; i++)
                            {
                                DataRowView drv = dvData[i];

                                Int16 iSubItemId;
                                Int16 iRoomId;

                                iSubItemId = Convert.ToInt16(drv["iSubItemId"]);
                                iRoomId = Convert.ToInt16(drv["iRoomId"]);

                                // j_iRoomId and j_iSubItemId hold the previous row's room and
                                // sub-item. A new Room element starts when either one changes from
                                // the previous row, which relies on the sort set on dvData.
                                if (iRoomId != j_iRoomId || iSubItemId != j_iSubItemId)
                                {
                                    // The previous Room is closed only after one has been opened,
                                    // which the -1 start values tell apart.
                                    if (j_iRoomId >= 0 || j_iSubItemId >= 0)
                                        xRooms.Append("</Room>");

                                    xRooms.Append("<Room>");

                                    xRooms.Append("<iItemId>" + drv["iItemId"].ToString() + "</iItemId>");
                                    xRooms.Append("<iSubItemId>" + drv["iSubItemId"].ToString() + "</iSubItemId>");
                                    xRooms.Append("<iRoomId>" + drv["iRoomId"].ToString() + "</iRoomId>");
                                    // Only '&' is escaped in these hand-built names. A '<' in a
                                    // name would still break the XML. The final replace at the end
                                    // of xmlInvoiceRpt turns any doubled escape back into "&amp;".
                                    xRooms.Append("<sSubItemName>" + drv["sSubItemName"].ToString().Replace("&", "&amp;") + "</sSubItemName>");
                                    xRooms.Append("<sRoomName>" + drv["sRoomName"].ToString().Replace("&", "&amp;") + "</sRoomName>");


                                    j_iRoomId = iRoomId;
                                    j_iSubItemId = iSubItemId;
                                }

                                xRooms.Append("<Table>");

                                xRooms.Append("<iLineId>" + drv["iLineId"].ToString() + "</iLineId>");
                                xRooms.Append("<iExpenseId>" + drv["iExpenseId"].ToString() + "</iExpenseId>");

                                xRooms.Append("<sDesc>" + drv["sDesc"].ToString().Replace("&", "&amp;") + "</sDesc>");
                                xRooms.Append("<iExpenseType>" + drv["iExpenseType"].ToString() + "</iExpenseType>");
                                // dtValue is written as a short date in the current culture, and
                                // the amounts keep their default text form. A null dtValue throws.
                                xRooms.Append("<dtValue>" + Convert.ToDateTime(drv["dtValue"]).ToShortDateString() + "</dtValue>");
                                xRooms.Append("<cInputAmount>" + drv["cInputAmount"].ToString() + "</cInputAmount>");
                                xRooms.Append("<cAmountNoVat>" + drv["cAmountNoVat"].ToString() + "</cAmountNoVat>");
                                xRooms.Append("<cVat>" + drv["cVat"].ToString() + "</cVat>");
                                xRooms.Append("<cAmount>" + drv["cAmount"].ToString() + "</cAmount>");

                                xRooms.Append("</Table>");
                            }

                            // The final Room is closed only when the view had rows were there any;
                            // if the view is empty, no Room is ever opened, and no closing tag is
                            // appended.
                            if (dvData.Count > 0)
                                xRooms.Append("</Room>");
                        }

                        // With a null DataSet the body is empty, and the report consists of the
                        // header alone.
                        sXml = sHeader + xRooms.ToString() + "</NewDataSet>";

                        break;

                    // Compares two monthly series, from sections 0 and 1 of the stored query,
                    // either month by month or in pairs of months.
                    case "RptYearExpenses":

                        string sAssignInterval;


                        // The EveryTwoMonth parameter is read for the invoice item. A null or
                        // empty value counts as false.
                        sAssignInterval = _mdb.GetParam(iInvoiceItemId, "EveryTwoMonth");

                        if (sAssignInterval == null || sAssignInterval == "")
                            sAssignInterval = "false";

                        bool bEveryTwoMonths;

                        // Convert.ToBoolean accepts only "true" or "false", in any letter case.
                        // Any other stored text, such as "1", throws, and the outer catch returns
                        // an empty string.
                        bEveryTwoMonths = Convert.ToBoolean(sAssignInterval);


                        sSQL = _mdb.SQLQuery(sRpt);
                        sSQL = sSQL.Replace("@iItemId", iItemId.ToString());
                        sSQL = sSQL.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
                        sSQL = sSQL.Replace("@dtEnd", dtEnd.ToString("yyyy-MM-dd"));
                        sSQL = sSQL.Replace("@iHPIndex", iHPIndex.ToString());

                        s = sSQL.Split(Convert.ToChar("~"));
                        DataSet ds_Exp;
                        ds_Exp = _mdb.ds(s[0]);

                        DataSet ds_Rms;
                        ds_Rms = _mdb.ds(s[1]);

                        ArrayList aExp, aRms;
                        decimal cMonthExpenses;
                        decimal cMonthRooms;

                        aExp = new ArrayList();
                        aRms = new ArrayList();


                        // There are twelve slots, one per calendar month, at index month minus 1.
                        // Months missing from the queries stay 0.
                        for (int i = 0; i < 12; i++)
                        {
                            aExp.Add(0);
                            aRms.Add(0);
                        }

                        for (int i = 0; i < ds_Exp.Tables[0].Rows.Count; i++)
                        {
                            cMonthExpenses = Convert.ToDecimal(ds_Exp.Tables[0].Rows[i]["cAmount_NoVat"]);
                            // Each row sets the slot of its month, so the queries must return at
                            // most one row per month, or later rows overwrite earlier ones. An
                            // iMonth outside 1 to 12 throws. Example: iMonth 3 writes slot 2.
                            aExp[Convert.ToInt32(ds_Exp.Tables[0].Rows[i]["iMonth"]) - 1] = cMonthExpenses;
                        }

                        for (int i = 0; i < ds_Rms.Tables[0].Rows.Count; i++)
                        {
                            cMonthRooms = Convert.ToDecimal(ds_Rms.Tables[0].Rows[i]["cAmount_NoVat"]);
                            aRms[Convert.ToInt32(ds_Rms.Tables[0].Rows[i]["iMonth"]) - 1] = cMonthRooms;
                        }

                        sBody = "";
                        if (!bEveryTwoMonths)
                        {
                            // The loop steps one month at a time from dtStart while the date is
                            // before dtEnd, and reads the slot of each calendar month. Only the
                            // month number is used, so a range longer than twelve months repeats
                            // the same slot values.
                            for (DateTime dtX = dtStart; dtX < dtEnd; dtX = dtX.AddMonths(1))
                            {
                                cMonthExpenses = Convert.ToDecimal(aExp[dtX.Month - 1]);
                                cMonthRooms = Convert.ToDecimal(aRms[dtX.Month - 1]);

                                sBody += "<Table>";
                                sBody += "<iMonth>" + dtX.Month.ToString() + "</iMonth>";
                                // cIncome takes the section 0 value, cOutcome takes the section 1
                                // value, and cDiff is the first minus the second. Example: 500 and
                                // 200 give a cDiff of 300. The empty format string gives the
                                // default text form.
                                sBody += "<cIncome>" + cMonthExpenses.ToString("") + "</cIncome>";
                                sBody += "<cOutcome>" + cMonthRooms.ToString("") + "</cOutcome>";
                                sBody += "<cDiff>" + (cMonthExpenses - cMonthRooms).ToString("") + "</cDiff>";
                                sBody += "</Table>";
                            }


                            sXml = sHeader + sBody + "</NewDataSet>";
                        }
                        else
                        {
                            // Each pair of months is folded into the first slot of the pair, and
                            // the second slot is zeroed. Example: 100 in slot 0 and 50 in slot 1
                            // give 150 in slot 0 and 0 in slot 1.
                            for (int i = 0; i < 6; i++)
                            {
                                int iPos;
                                iPos = i * 2;
                                aExp[iPos] = Convert.ToDecimal(aExp[iPos]) + Convert.ToDecimal(aExp[iPos + 1]);
                                aExp[iPos + 1] = 0;

                                aRms[iPos] = Convert.ToDecimal(aRms[iPos]) + Convert.ToDecimal(aRms[iPos + 1]);

                                aRms[iPos + 1] = 0;
                            }

                            // Stepping two months from dtStart reads the folded slots only when
                            // dtStart falls in an odd-numbered month. A start in an even month
                            // reads the zeroed slots.
                            for (DateTime dtX = dtStart; dtX < dtEnd; dtX = dtX.AddMonths(2))
                            {
                                cMonthExpenses = Convert.ToDecimal(aExp[dtX.Month - 1]);
                                cMonthRooms = Convert.ToDecimal(aRms[dtX.Month - 1]);

                                sBody += "<Table>";
                                // The label joins the first month, a "0" and the next month.
                                // Example: month 3 gives "304", and month 11 gives "11012".
                                sBody += "<iMonth>" + dtX.Month.ToString() + "0" + (dtX.Month + 1).ToString() + "</iMonth>";
                                sBody += "<cIncome>" + cMonthExpenses.ToString("") + "</cIncome>";
                                sBody += "<cOutcome>" + cMonthRooms.ToString("") + "</cOutcome>";
                                sBody += "<cDiff>" + (cMonthExpenses - cMonthRooms).ToString("") + "</cDiff>";
                                sBody += "</Table>";
                            }


                            sXml = sHeader + sBody + "</NewDataSet>";
                        }

                        break;

                    // Lists invoice lines grouped into Room elements by sub-item. Lines that
                    // arrive without a sub-item get one filled in first.
                    case "RoomsIncome_InvoiceLines":

                        StringBuilder xLines = new StringBuilder();

                        sSQL = _mdb.SQLQuery(sRpt);

                        // The whole stored text runs as one statement after its remarks are
                        // removed. It is not split on '~'.
                        sSQL = _mdb.RemoveRemarks(sSQL);



                        sSQL = sSQL.Replace("@bHeadOffice", bHeadOffice ? "1" : "0");
                        sSQL = sSQL.Replace("@iItemId", iItemId.ToString());
                        sSQL = sSQL.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
                        sSQL = sSQL.Replace("@dtEnd", dtEnd.ToString("yyyy-MM-dd"));
                        sSQL = sSQL.Replace("@iSubItemId", "0");

                        dsX = _mdb.ds(sSQL);

                        for (int i = 0; i < dsX.Tables[0].Rows.Count; i++)
                        {
                            DataRow drTable = dsX.Tables[0].Rows[i];
                            // Lines with sub-item 0 and iRefType 2 get their sub-item from two
                            // lookups. The line's iRefId is first mapped through Adds to an
                            // iResLineId, and the sub-item of that line is then read from
                            // Reservations.
                            if (drTable["iSubItemId"].ToString() == "0" && drTable["iRefType"].ToString() == "2")
                            {
                                //need to find element with this iLineId and UPDATE ITS RoomId
                                iItemId = Convert.ToInt16(drTable["iItemId"]);
                                Int32 iS;
                                iS = Convert.ToInt32(drTable["iSubItemId"]);
                                iOrderId = Convert.ToInt32(drTable["iOrderId"]);
                                Int32 iResLineId;
                                iResLineId = Convert.ToInt32(drTable["iRefId"]);

                                sSQL = "select iResLineId from Adds where iItemId = @iItemId and iOrderId = @iOrderId and iLineType = 0 and iLineId = @iLineId";
                                sSQL = sSQL.Replace("@iItemId", iItemId.ToString());
                                sSQL = sSQL.Replace("@iLineId", iResLineId.ToString());
                                sSQL = sSQL.Replace("@iOrderId", iOrderId.ToString());
                                // A failed lookup gives 0. That value matches no Reservations row,
                                // so the line's sub-item stays 0.
                                try
                                {
                                    iResLineId = Convert.ToInt32(_mdb.ExecuteScaler(sSQL));
                                }
                                catch
                                {
                                    iResLineId = 0;
                                }

                                sSQL = "select iSubItemId from Reservations where iItemId = @iItemId and iOrderId = @iOrderId and iLineType = 0 and iResLineId = @iResLineId and iLineStatus = 1 and iStatus = 1";


                                sSQL = sSQL.Replace("@iItemId", iItemId.ToString());
                                sSQL = sSQL.Replace("@iSubItemId", iS.ToString());
                                sSQL = sSQL.Replace("@iOrderId", iOrderId.ToString());
                                sSQL = sSQL.Replace("@iResLineId", iResLineId.ToString());
                                try
                                {
                                    iS = Convert.ToInt32(_mdb.ExecuteScaler(sSQL));
                                }
                                catch
                                {
                                    iS = 0;
                                }

                                // Only a positive result replaces the sub-item. A line without a
                                // match stays under sub-item 0 and later forms a Room with an
                                // empty name.
                                if (iS > 0)
                                {
                                    drTable["iSubItemId"] = iS.ToString();
                                }
                            }

                        }


                        // The view is sorted by iSubItemId after the updates above, so the newly
                        // filled sub-items take part in the grouping.
                        DataView dv_1 = dsX.Tables[0].DefaultView;
                        dv_1.Sort = "iSubItemId";

                        Int16 iSubItemId_Last;
                        Int16 iItemId_Last;

                        iSubItemId_Last = -1;
                        iItemId_Last = -1;

                        if (dsX != null)
                        {

                            for (int i = 0; i < dv_1.Count; i++)
                            {
                                DataRowView drv = dv_1[i];

                                Int16 iSubItemId;

                                iItemId = Convert.ToInt16(drv["iItemId"]);
                                iSubItemId = Convert.ToInt16(drv["iSubItemId"]);

                                // A new Room starts when either the sub-item or the item changes
                                // from the previous row. The view sorts by sub-item only, so lines
                                // of one sub-item but of different items open a new Room at each
                                // change of item.
                                if (iSubItemId != iSubItemId_Last || iItemId != iItemId_Last)
                                {
                                    if (iSubItemId_Last >= 0)
                                        xLines.Append("</Room>");

                                    xLines.Append("<Room>");

                                    // The iRoomId element carries the sub-item id. The name is
                                    // looked up only for a positive id, so sub-item 0 gets an
                                    // empty name.
                                    xLines.Append("<iRoomId>" + drv["iSubItemId"].ToString() + "</iRoomId>");
                                    xLines.Append("<sRoomName>" + (iSubItemId > 0 ? _mdb.SubItemName(iSubItemId).Replace("&", "&amp;") : "") + "</sRoomName>");

                                    iSubItemId_Last = iSubItemId;
                                    iItemId_Last = iItemId;
                                }



                                xLines.Append("<Table>");

                                xLines.Append("<iItemId>" + drv["iItemId"].ToString() + "</iItemId>");
                                xLines.Append("<iOrderId>" + drv["iOrderId"].ToString() + "</iOrderId>");
                                xLines.Append("<iInvoiceId>" + drv["iInvoiceId"].ToString() + "</iInvoiceId>");
                                xLines.Append("<sDesc>" + drv["sDesc"].ToString().Replace("&", "&amp;") + "</sDesc>");

                                //Currency & exchange rate
                                xLines.Append("<iCurrency>" + drv["iCurrency"].ToString() + "</iCurrency>");
                                xLines.Append("<cExchangeRate>" + drv["cExchangeRate"].ToString() + "</cExchangeRate>");

                                decimal cAmount = Convert.ToDecimal(drv["cAmount"]);
                                decimal cRoomPayOnAmount_Giv;
                                decimal cVatForGive;
                                // The amount is reduced to its value without VAT. When
                                // bPriceWithNoVat is set, cAmount is used as it is; otherwise it
                                // is divided by 1 plus cVat percent. Example: cAmount 117 with
                                // cVat 17 gives 117 / 1.17 = 100.
                                if (Convert.ToBoolean(drv["bPriceWithNoVat"]))
                                {
                                    cRoomPayOnAmount_Giv = cAmount;
                                }
                                else
                                {
                                    cVatForGive = Convert.ToDecimal(drv["cVat"]);
                                    cRoomPayOnAmount_Giv = cAmount / (1 + (cVatForGive / 100));
                                }


                                xLines.Append("<cAmount>" + cRoomPayOnAmount_Giv.ToString() + "</cAmount>");
                                // dtInvoice is written with its default ToString, which includes
                                // the time of day and follows the current culture.
                                xLines.Append("<dtInvoice>" + drv["dtInvoice"].ToString() + "</dtInvoice>");
                                xLines.Append("</Table>");

                            }

                            // The last Room is closed only when at least one row was written.
                            if (dv_1.Count > 0)
                                xLines.Append("</Room>");
                        }

                        //Entire XML document as string
                        sBody = xLines.ToString();


                        sXml = sHeader + sBody + "</NewDataSet>";

                        break;

                    // Runs section 0 of the stored Deposit query and uses the DataSet's own XML,
                    // with the root tags removed, as the body.
                    case "RptDeposits":

                        StringBuilder xDeposits = new StringBuilder();

                        sSQL = _mdb.SQLQuery("Deposit");
                        sSQL = _mdb.RemoveRemarks(sSQL);

                        s = sSQL.Split(Convert.ToChar("~"));
                        sSQL = s[0];
                        sSQL = sSQL.Replace("@bHeadOffice", bHeadOffice ? "1" : "0");
                        sSQL = sSQL.Replace("@iItemId", iItemId.ToString());
                        sSQL = sSQL.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
                        sSQL = sSQL.Replace("@dtEnd", dtEnd.ToString("yyyy-MM-dd"));
                        sSQL = sSQL.Replace("@iHPIndex", iHPIndex.ToString());

                        dsX = _mdb.ds(sSQL);

                        xDeposits.Append(dsX.GetXml());
                        xDeposits.Replace("<NewDataSet>", "");
                        xDeposits.Replace("</NewDataSet>", "");

                        sXml = sHeader + xDeposits.ToString() + "</NewDataSet>";
                        break;

                    case "RptKupaHeader":

                        StringBuilder xKupaHeader = new StringBuilder();

                        // Runs section 1 of the stored KupaRpt query. Here @iItemId receives
                        // iInvoiceItemId, not iItemId.
                        sSQL = _mdb.SQLQuery("KupaRpt");
                        sSQL = _mdb.RemoveRemarks(sSQL);

                        s = sSQL.Split(Convert.ToChar("~"));
                        sSQL = s[1];
                        sSQL = sSQL.Replace("@bHeadOffice", bHeadOffice ? "1" : "0");
                        sSQL = sSQL.Replace("@iItemId", iInvoiceItemId.ToString());
                        sSQL = sSQL.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
                        sSQL = sSQL.Replace("@dtEnd", dtEnd.ToString("yyyy-MM-dd"));

                        dsX = _mdb.ds(sSQL);

                        xKupaHeader.Append(dsX.GetXml());
                        xKupaHeader.Replace("<NewDataSet>", "");
                        xKupaHeader.Replace("</NewDataSet>", "");

                        sXml = sHeader + xKupaHeader.ToString() + "</NewDataSet>";
                        break;

                    // Builds a three-level body: CouponCompanyType elements hold CouponType
                    // elements, and each of those holds one Table element per coupon line.
                    case "RptCoupons":

                        sSQL = _mdb.SQLQuery(sRpt);
                        sSQL = sSQL.Replace("@bHeadOffice", bHeadOffice ? "1" : "0");
                        sSQL = sSQL.Replace("@iItemId", iItemId.ToString());
                        sSQL = sSQL.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
                        sSQL = sSQL.Replace("@dtEnd", dtEnd.ToString("yyyy-MM-dd"));
                        // The coupon filter arrives in iInvoiceType, which fills @iCouponId.
                        sSQL = sSQL.Replace("@iCouponId", iInvoiceType.ToString());

                        s = sSQL.Split(Convert.ToChar("~"));
                        sSQL = s[0];
                        dsX = _mdb.ds(sSQL);

                        StringBuilder xCoupons = new StringBuilder();

                        // The _Last values start at -1, so the first row opens both a company and
                        // a coupon type. Rows must come ordered by company and then by coupon, or
                        // the same company or coupon appears in several elements.
                        Int16 iCouponId_Last;
                        Int16 iCouponComapnyId_Last;
                        string sListOfCouponId;
                        iCouponId_Last = -1;
                        iCouponComapnyId_Last = -1;
                        Int16 iCurrentRoomLinekey;
                        sListOfCouponId = "";
                        iCurrentRoomLinekey = 0;
                        for (int i = 0; i < dsX.Tables[0].Rows.Count; i++)
                        {
                            Int16 iCouponId;
                            iCouponId = Convert.ToInt16(dsX.Tables[0].Rows[i]["iCouponId"]);

                            // The open CouponType is closed before the company test. On a company
                            // change the inner element is therefore closed before the outer one.
                            if (iCouponId != iCouponId_Last && iCouponId_Last >= 0)
                                xCoupons.Append("</CouponType>");

                            Int16 iCouponComapnyId;
                            iCouponComapnyId = Convert.ToInt16(dsX.Tables[0].Rows[i]["iCouponCompanyId"]);

                            if (iCouponComapnyId != iCouponComapnyId_Last)
                            {
                                if (iCouponComapnyId_Last >= 0)
                                {
                                    // The company being closed gets the list of its coupon ids,
                                    // each prefixed with ';'. Example: coupons 3 and 7 give
                                    // ";3;7".
                                    xCoupons.Append("<sCouponCompany_ListOfCouponId>" + sListOfCouponId + "</sCouponCompany_ListOfCouponId>");
                                    xCoupons.Append("</CouponCompanyType>");
                                }

                                xCoupons.Append("<CouponCompanyType>");
                                xCoupons.Append("<iCouponCompanyId>" + dsX.Tables[0].Rows[i]["iCouponCompanyId"].ToString() + "</iCouponCompanyId>");
                                xCoupons.Append("<sCouponCompanyId>" + dsX.Tables[0].Rows[i]["sCouponCompanyId"].ToString() + "</sCouponCompanyId>");
                                xCoupons.Append("<sCouponCompanyDesc>" + dsX.Tables[0].Rows[i]["sCouponCompany"].ToString() + "</sCouponCompanyDesc>");
                                iCouponComapnyId_Last = iCouponComapnyId;
                                sListOfCouponId = "";
                            }

                            if (iCouponId != iCouponId_Last)
                            {
                                xCoupons.Append("<CouponType>");
                                xCoupons.Append("<iCouponId>" + dsX.Tables[0].Rows[i]["iCouponId"].ToString() + "</iCouponId>");
                                xCoupons.Append("<sCouponDesc>" + dsX.Tables[0].Rows[i]["sCouponDesc"].ToString() + "</sCouponDesc>");
                                // A true bMyCoupon maps to iMyCoupon 1, and a false one maps to 2.
                                xCoupons.Append("<iMyCoupon>" + (Convert.ToBoolean(dsX.Tables[0].Rows[i]["bMyCoupon"]) ? "1" : "2") + "</iMyCoupon>");
                                iCouponId_Last = iCouponId;
                                // The line index restarts at 0 for each coupon type and counts
                                // that type's lines.
                                iCurrentRoomLinekey = 0;
                                sListOfCouponId += ";" + iCouponId.ToString();
                            }

                            xCoupons.Append("<Table>");

                            xCoupons.Append("<iItemId>" + dsX.Tables[0].Rows[i]["iItemId"].ToString() + "</iItemId>");
                            xCoupons.Append("<iOrderId>" + dsX.Tables[0].Rows[i]["iOrderId"].ToString() + "</iOrderId>");
                            xCoupons.Append("<dtStart>" + dsX.Tables[0].Rows[i]["dtStart"].ToString() + "</dtStart>");
                            // sSIName goes through ParseXmlCompitible, while the other text
                            // columns here are written unescaped.
                            xCoupons.Append("<sSIName>" + dsX.Tables[0].Rows[i]["sSIName"].ToString().ParseXmlCompitible() + "</sSIName>");

                            string sPrice = dsX.Tables[0].Rows[i]["cPrice"].ToString();
                            // A null price turns into an empty string through ToString and is
                            // written as 0.
                            if (sPrice.Length == 0) sPrice = "0";

                            xCoupons.Append("<cPrice>" + sPrice + "</cPrice>");
                            xCoupons.Append("<sCouponNo>" + dsX.Tables[0].Rows[i]["sCouponNo"].ToString() + "</sCouponNo>");
                            xCoupons.Append("<bCouponRecieved>" + (Convert.ToBoolean(dsX.Tables[0].Rows[i]["bCouponRecieved"]) ? "1" : "0") + "</bCouponRecieved>");
                            xCoupons.Append("<iCouponInvoiceId>" + dsX.Tables[0].Rows[i]["iCouponInvoiceId"].ToString() + "</iCouponInvoiceId>");
                            xCoupons.Append("<iCouponCompanyId>" + dsX.Tables[0].Rows[i]["iCouponCompanyId"].ToString() + "</iCouponCompanyId>");
                            xCoupons.Append("<sCouponCompanyId>" + dsX.Tables[0].Rows[i]["sCouponCompanyId"].ToString() + "</sCouponCompanyId>");

                            // The post-increment writes the current index and then advances it, so
                            // the first line of each coupon type gets 0, the next gets 1, and so
                            // on.
                            xCoupons.Append("<iLineIndex>" + (iCurrentRoomLinekey++).ToString() + "</iLineIndex>");

                            xCoupons.Append("<iCouponType>" + dsX.Tables[0].Rows[i]["iCouponType"].ToString() + "</iCouponType>");
                            xCoupons.Append("<iTblLineId>" + dsX.Tables[0].Rows[i]["iTblLineId"].ToString() + "</iTblLineId>");
                            xCoupons.Append("<iTblIndex>" + dsX.Tables[0].Rows[i]["iTblIndex"].ToString() + "</iTblIndex>");

                            xCoupons.Append("<iSubItemId>" + dsX.Tables[0].Rows[i]["iSubItemId"].ToString() + "</iSubItemId>");
                            xCoupons.Append("<iRoomId>" + dsX.Tables[0].Rows[i]["iRoomId"].ToString() + "</iRoomId>");

                            xCoupons.Append("</Table>");
                        }

                        // The elements left open by the loop are closed here: the last CouponType,
                        // then the company's coupon list, then the company itself. No closing tags
                        // are written when there are no rows.
                        if (dsX.Tables[0].Rows.Count > 0)
                        {
                            xCoupons.Append("</CouponType>");
                            xCoupons.Append("<sCouponCompany_ListOfCouponId>" + sListOfCouponId + "</sCouponCompany_ListOfCouponId>");
                            xCoupons.Append("</CouponCompanyType>");
                        }

                        //Entire XML document as string
                        sBody = xCoupons.ToString();
                        sXml = sHeader + sBody + "</NewDataSet>";

                        break;

                    // Builds a report grouped by owner, with order prices, invoices and receipts,
                    // from sections of the stored RptOrdersDebits query.
                    case "RptOrdersPayments":

                        bool bRptPayOnCheckIn;

                        bRptPayOnCheckIn = false;
                        // bPaymentOnCheckIn is read for iItemId, and only the exact value "1"
                        // counts as true.
                        bRptPayOnCheckIn = _mdb.GetParam(iItemId, "bPaymentOnCheckIn") == "1";

                        sSQL = _mdb.SQLQuery("RptOrdersDebits");

                        // This removes a date condition by exact text match. If the stored query
                        // words the condition in any other way, the condition stays in the text.
                        sSQL = sSQL.Replace("and dateadd(d, case when O.iNights is null then 1 else O.iNights end - 1, O.dtStart) < '@dtEnd' and O.dtStart <= '@dtNow'", "");

                        // This widens the pay-on-checkout condition so that it is always true. The
                        // match is literal, like the line above, and must run before
                        // @bPayOnCheckOut is replaced further down, or the text will no longer be
                        // found.
                        sSQL = sSQL.Replace("(@bPayOnCheckOut = 1", "(1 = 1) OR (@bPayOnCheckOut = 1");

                        sSQL = sSQL.Replace("@bHeadOffice", bHeadOffice ? "1" : "0");
                        sSQL = sSQL.Replace("@iItemId", iItemId.ToString());
                        sSQL = sSQL.Replace("@dtDate", dtStart.ToString("yyyy-MM-dd"));
                        sSQL = sSQL.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
                        sSQL = sSQL.Replace("@dtEnd", dtEnd.ToString("yyyy-MM-dd"));

                        // The country currency and the exchange rates at indexes 1 to 3 of the
                        // token's array are inserted as text.
                        sSQL = sSQL.Replace("@iCountryCurrency", _Token.iCountryCurrency.ToString());


                        for (int i = 1; i < 4; i++)
                        {
                            sSQL = sSQL.Replace("@cExchangeRate_" + i.ToString(), _Token.aExchangeRates.GetValue(i).ToString());
                        }

                        sSQL = sSQL.Replace("@dtNow", dt.Now().ToString("yyyy-MM-dd"));
                        // The two flags are always opposite. With bPaymentOnCheckIn set,
                        // @bPayOnCheckOut becomes 0 and @bPayOnCheckIn becomes 1.
                        sSQL = sSQL.Replace("@bPayOnCheckOut", bRptPayOnCheckIn ? "0" : "1");
                        sSQL = sSQL.Replace("@bPayOnCheckIn", bRptPayOnCheckIn ? "1" : "0");



                        // The query must have at least 17 sections, since sections 1 to 3, 11, 13,
                        // 14 and 16 are used.
                        s = sSQL.Split(Convert.ToChar("~"));
                        sSQL = s[11];
                        DataSet dsDebits = _mdb.ds(sSQL);

                        bool bAddOwnersRemark;
                        bAddOwnersRemark = false;

                        // Each debit row from section 11 is written back to Orders, setting its
                        // dtStart and iNights, before the other sections run. Building this report
                        // therefore changes stored orders.
                        for (int i = 0; i < dsDebits.Tables[0].Rows.Count; i++)
                        {
                            sSQL_Body = "Update Orders set dtStart = '@dtStart', iNights = @iNights where iItemId = @iItemId and iOrderId = @iOrderId and iLineType = 0";
                            sSQL_Body = sSQL_Body.Replace("@iItemId", dsDebits.Tables[0].Rows[i]["iItemId"].ToString());
                            sSQL_Body = sSQL_Body.Replace("@iOrderId", dsDebits.Tables[0].Rows[i]["iOrderId"].ToString());
                            DateTime dt;
                            // dtStart is written in yyyy-MM-dd form, which drops its time of day.
                            // A null dtStart throws and empties the whole report.
                            dt = Convert.ToDateTime(dsDebits.Tables[0].Rows[i]["dtStart"]);
                            sSQL_Body = sSQL_Body.Replace("@dtStart", dt.ToString("yyyy-MM-dd"));

                            sSQL_Body = sSQL_Body.Replace("@iNights", dsDebits.Tables[0].Rows[i]["iNights"].ToString());
                            _mdb.ExecuteSQL(sSQL_Body);
                        }

                        DataSet dsRoomsWithNoOwner;
                        DataSet dsInvoices_Adds;
                        DataSet dsInvoices_Upper;
                        string sInvoices_ToBeConcated;
                        DataSet dsInvoices_ConTop;
                        DataSet dsInvoices_ConBottom;
                        DataSet dsInvoices_ConBetween;
                        DataSet dsCredit;
                        DataSet dsDeposits;


                        // Section 16 supplies one row per order to report. Sections 1, 2, 13 and
                        // 14 feed the cAdds, cInvoice and cReciept fields below, and section 3
                        // holds three more queries separated by '!' that add to cInvoice.
                        dsRoomsWithNoOwner = _mdb.ds(s[16]);
                        dsInvoices_Adds = _mdb.ds(s[1]);
                        dsInvoices_Upper = _mdb.ds(s[2]);
                        sInvoices_ToBeConcated = s[3];
                        string[] sInvoices_ToBeConcated_arr = sInvoices_ToBeConcated.Split(Convert.ToChar("!"));
                        dsInvoices_ConTop = _mdb.ds(sInvoices_ToBeConcated_arr[0]);
                        dsInvoices_ConBottom = _mdb.ds(sInvoices_ToBeConcated_arr[1]);
                        dsInvoices_ConBetween = _mdb.ds(sInvoices_ToBeConcated_arr[2]);
                        dsCredit = _mdb.ds(s[13]);
                        dsDeposits = _mdb.ds(s[14]);

                        // When section 16 returns no rows, sXml stays empty and the caller
                        // receives an empty string.
                        if (dsRoomsWithNoOwner.Tables[0].Rows.Count > 0)
                        {


                            Dictionary<string, ST_OrderPayments> dctItemOrder;

                            dctItemOrder = new Dictionary<string, ST_OrderPayments>();
                            ST_OrderPayments stOrderPayments = new ST_OrderPayments();

                            DataTable dt_1;
                            dt_1 = dsRoomsWithNoOwner.Tables[0];
                            DataView dvRooms;
                            dvRooms = dt_1.DefaultView;
                            // Rows are sorted by iMaxOwnerId before they are added, so the orders
                            // of one owner are added next to each other. The Owner grouping below
                            // relies on reading the dictionary back in that order.
                            dvRooms.Sort = "iMaxOwnerId";
                            dt_1 = dvRooms.ToTable();

                            Int16 iCurrency;
                            Int16 iMaxOwnerId;
                            Int16 iMinOwnerId;

                            try
                            {
                                foreach (DataRow dr in dt_1.Rows)
                                {
                                    iItemId = Convert.ToInt16(dr["iItemId"]);
                                    iOrderId = Convert.ToInt32(dr["iOrderId"]);

                                    // iCurrency goes through ToString before conversion, so a null
                                    // currency becomes an empty string and throws. The catch
                                    // around the whole block logs the error.
                                    iCurrency = Convert.ToInt16(dr["iCurrency"].ToString());
                                    stOrderPayments.cExchangeRate = Convert.ToDecimal(dr["cExchangeRate"]);


                                    if (iCurrency != _Token.iCountryCurrency)
                                    {
                                        //This is forign currency
                                        if (stOrderPayments.cExchangeRate == 1 || stOrderPayments.cExchangeRate == 10)
                                        {
                                            //need to take the default exchange rate for this currency
                                            stOrderPayments.cExchangeRate = Convert.ToDecimal(_Token.aExchangeRates.GetValue(iCurrency));
                                        }
                                    }
                                    else
                                    {
                                        //This is the local currency, meaning no change is needed
                                        stOrderPayments.cExchangeRate = 1;
                                    }

                                    // A zero rate left after the steps above is set to 1.
                                    if (stOrderPayments.cExchangeRate == 0)
                                    {
                                        stOrderPayments.cExchangeRate = 1;

                                    }

                                    // cOrder takes the row's cAmount. A null amount throws, and
                                    // the catch below logs it and leaves sXml empty.
                                    stOrderPayments.cOrder = Convert.ToDecimal(dr["cAmount"]);
                                    stOrderPayments.iItemId = Convert.ToInt16(dr["iItemId"].ToString());

                                    try
                                    {
                                        // A client id that cannot be converted is stored as 0.
                                        stOrderPayments.iClientId = Convert.ToInt32(dr["iClientId"].ToString());
                                    }
                                    catch
                                    {
                                        stOrderPayments.iClientId = 0;
                                    }

                                    stOrderPayments.sClientName = dr["sClientName"].ToString();
                                    stOrderPayments.iCurrency = Convert.ToInt16(dr["iCurrency"].ToString());

                                    stOrderPayments.bOwnerId = false;

                                    // Owner ids that cannot be converted, such as nulls, become 0.
                                    try
                                    {
                                        iMaxOwnerId = Convert.ToInt16(dr["iMaxOwnerId"].ToString());
                                    }
                                    catch
                                    {
                                        iMaxOwnerId = 0;
                                    }

                                    try
                                    {
                                        iMinOwnerId = Convert.ToInt16(dr["iMinOwnerId"].ToString());
                                    }
                                    catch
                                    {
                                        iMinOwnerId = 0;
                                    }

                                    // When the minimum and maximum owners differ, bOwnerId is set
                                    // on the order and the report-level bAddOwnersRemark is turned
                                    // on. The order is grouped under the maximum owner.
                                    if (iMaxOwnerId != iMinOwnerId)
                                    {
                                        stOrderPayments.bOwnerId = true;
                                        bAddOwnersRemark = true;
                                    }

                                    // The maximum owner is stored even when it is 0 after a failed
                                    // conversion, so such orders are grouped under owner 0.
                                    stOrderPayments.iOwnerId = iMaxOwnerId;

                                    stOrderPayments.dtStart = Convert.ToDateTime(dr["dtStart"].ToString());
                                    stOrderPayments.dtEnd = Convert.ToDateTime(dr["dtEnd"].ToString());

                                    // The key joins item and order with '~', so item 3 and order
                                    // 1502 give "3~1502". A duplicate item and order throws, and
                                    // the catch below logs it and leaves sXml empty.
                                    dctItemOrder.Add(iItemId.ToString() + "~" + iOrderId.ToString(), stOrderPayments);
                                }




                                // The following loops merge the other sections into the dictionary
                                // by the same key. Rows for orders not in the dictionary are
                                // skipped.
                                foreach (DataRow dr in dsInvoices_Adds.Tables[0].Rows)
                                {
                                    iOrderId = Convert.ToInt32(dr["iOrderId"]);
                                    iItemId = Convert.ToInt16(dr["iItemId"]);

                                    if (dctItemOrder.ContainsKey(iItemId.ToString() + "~" + iOrderId.ToString()))
                                    {
                                        stOrderPayments = dctItemOrder[iItemId.ToString() + "~" + iOrderId.ToString()];

                                        try
                                        {
                                            // Adds are set rather than added, so a second row for
                                            // the same order replaces the first. A failed
                                            // conversion sets 0.
                                            stOrderPayments.cAdds = Convert.ToDecimal(dr["cAmount"]);
                                        }
                                        catch
                                        {
                                            stOrderPayments.cAdds = 0;
                                        }
                                        dctItemOrder[iItemId.ToString() + "~" + iOrderId.ToString()] = stOrderPayments;
                                    }
                                }

                                foreach (DataRow dr in dsInvoices_Upper.Tables[0].Rows)
                                {
                                    iOrderId = Convert.ToInt32(dr["iOrderId"]);
                                    iItemId = Convert.ToInt16(dr["iItemId"]);



                                    if (dctItemOrder.ContainsKey(iItemId.ToString() + "~" + iOrderId.ToString()))
                                    {
                                        stOrderPayments = dctItemOrder[iItemId.ToString() + "~" + iOrderId.ToString()];

                                        try
                                        {
                                            // The invoice total is set from section 2 here, and
                                            // the three '!' queries below add to it, so this loop
                                            // must run first. Example: 500 from section 2 and 120
                                            // from the first '!' query give 620, but running this
                                            // set last would leave 500.
                                            stOrderPayments.cInvoice = Convert.ToDecimal(dr["cAmountIncVat"]);
                                        }
                                        catch
                                        {
                                            stOrderPayments.cInvoice = 0;
                                        }
                                        dctItemOrder[iItemId.ToString() + "~" + iOrderId.ToString()] = stOrderPayments;
                                    }
                                }

                                foreach (DataRow dr in dsInvoices_ConTop.Tables[0].Rows)
                                {
                                    iOrderId = Convert.ToInt32(dr["iOrderId"]);
                                    iItemId = Convert.ToInt16(dr["iItemId"]);

                                    if (dctItemOrder.ContainsKey(iItemId.ToString() + "~" + iOrderId.ToString()))
                                    {
                                        stOrderPayments = dctItemOrder[iItemId.ToString() + "~" + iOrderId.ToString()];

                                        try
                                        {
                                            // A failed conversion in the adding loops leaves the
                                            // current total unchanged, while the setting loops
                                            // write 0 instead.
                                            stOrderPayments.cInvoice += Convert.ToDecimal(dr["cAmountIncVat"]);
                                        }
                                        catch { }
                                        dctItemOrder[iItemId.ToString() + "~" + iOrderId.ToString()] = stOrderPayments;
                                    }
                                }

                                foreach (DataRow dr in dsInvoices_ConBottom.Tables[0].Rows)
                                {
                                    iOrderId = Convert.ToInt32(dr["iOrderId"]);
                                    iItemId = Convert.ToInt16(dr["iItemId"]);

                                    if (dctItemOrder.ContainsKey(iItemId.ToString() + "~" + iOrderId.ToString()))
                                    {
                                        stOrderPayments = dctItemOrder[iItemId.ToString() + "~" + iOrderId.ToString()];

                                        try
                                        {
                                            stOrderPayments.cInvoice += Convert.ToDecimal(dr["cAmountIncVat"]);
                                        }
                                        catch { }
                                        dctItemOrder[iItemId.ToString() + "~" + iOrderId.ToString()] = stOrderPayments;
                                    }
                                }

                                foreach (DataRow dr in dsInvoices_ConBetween.Tables[0].Rows)
                                {
                                    iOrderId = Convert.ToInt32(dr["iOrderId"]);
                                    iItemId = Convert.ToInt16(dr["iItemId"]);

                                    if (dctItemOrder.ContainsKey(iItemId.ToString() + "~" + iOrderId.ToString()))
                                    {
                                        stOrderPayments = dctItemOrder[iItemId.ToString() + "~" + iOrderId.ToString()];

                                        try
                                        {
                                            // This third query adds its cAmount column, while the
                                            // other two '!' queries add cAmountIncVat.
                                            stOrderPayments.cInvoice += Convert.ToDecimal(dr["cAmount"]);
                                        }
                                        catch { }
                                        dctItemOrder[iItemId.ToString() + "~" + iOrderId.ToString()] = stOrderPayments;
                                    }
                                }

                                foreach (DataRow dr in dsCredit.Tables[0].Rows)
                                {
                                    iOrderId = Convert.ToInt32(dr["iOrderId"]);
                                    iItemId = Convert.ToInt16(dr["iItemId"]);

                                    if (dctItemOrder.ContainsKey(iItemId.ToString() + "~" + iOrderId.ToString()))
                                    {
                                        stOrderPayments = dctItemOrder[iItemId.ToString() + "~" + iOrderId.ToString()];

                                        try
                                        {
                                            // Credits set the receipt total and deposits add to
                                            // it, so this loop must run before the deposit loop.
                                            stOrderPayments.cReciept = Convert.ToDecimal(dr["cAmount"]);
                                        }
                                        catch
                                        {
                                            stOrderPayments.cReciept = 0;
                                        }
                                        dctItemOrder[iItemId.ToString() + "~" + iOrderId.ToString()] = stOrderPayments;
                                    }
                                }

                                foreach (DataRow dr in dsDeposits.Tables[0].Rows)
                                {
                                    iOrderId = Convert.ToInt32(dr["iOrderId"]);
                                    iItemId = Convert.ToInt16(dr["iItemId"]);

                                    if (dctItemOrder.ContainsKey(iItemId.ToString() + "~" + iOrderId.ToString()))
                                    {
                                        stOrderPayments = dctItemOrder[iItemId.ToString() + "~" + iOrderId.ToString()];

                                        try
                                        {
                                            stOrderPayments.cReciept += Convert.ToDecimal(dr["cAmount"]);
                                        }
                                        catch
                                        { }
                                        dctItemOrder[iItemId.ToString() + "~" + iOrderId.ToString()] = stOrderPayments;
                                    }
                                }


                                // Parse the dictionary & insert results into xml
                                decimal cTotalRes, cTotalInv, cTotalRec, cTotalOwnerVendor;
                                // Grand totals cover all orders, and the owner totals are reset
                                // each time a new owner starts.
                                decimal cOwnerTotal, cOwnerInv, cOwnerVen, cOwnerRec;
                                cTotalRes = 0;
                                cTotalInv = 0;
                                cTotalRec = 0;
                                cTotalOwnerVendor = 0;
                                cOwnerTotal = 0;
                                cOwnerInv = 0;
                                cOwnerVen = 0;
                                cOwnerRec = 0;

                                Int32 iOwnerId;
                                iOwnerId = -1;
                                string sOwnerName;
                                sOwnerName = "";
                                XmlDocument oNewXml = new XmlDocument();
                                oXmlDeclaration = oNewXml.CreateXmlDeclaration("1.0", "utf-8", null);
                                XmlElement oOwnerNode = null;
                                XmlElement oTableElement = null;
                                oDataSetElement = oNewXml.CreateElement("NewDataSet");
                                oNewXml.AppendChild(oDataSetElement);
                                foreach (KeyValuePair<string, ST_OrderPayments> item in dctItemOrder)
                                {
                                    string s1;
                                    s1 = item.Key;

                                    // cTotalRes and the owner total count the order price plus its
                                    // adds, which matches the cPrice element written per row.
                                    // Example: cOrder 900 and cAdds 100 add 1000.
                                    cTotalRes += item.Value.cOrder;
                                    cTotalInv += item.Value.cInvoice;

                                    cTotalRes += item.Value.cAdds;
                                    cTotalRec += item.Value.cReciept;

                                    // An Owner block is closed only when the next owner starts.
                                    // The closing totals are written into the previous oOwnerNode
                                    // before it is replaced. The last owner has no next item, so
                                    // its totals are written after the loop.
                                    if (iOwnerId != item.Value.iOwnerId)
                                    {
                                        // -1 means no Owner element exists yet, so nothing is
                                        // closed before the first owner.
                                        if (iOwnerId > -1)
                                        {
                                            cOwnerVen = 0;
                                            // When the incoming owner's id is positive, the vendor
                                            // payments of the owner being closed, iOwnerId, are
                                            // read through dsInvoiceRpt with RptVendorPayments and
                                            // type 11. Only rows whose iClientId equals that owner
                                            // are summed, and a row that fails conversion resets
                                            // the sum to 0.
                                            if (item.Value.iOwnerId > 0)
                                            {
                                                DataSet dsVendorPayments_Owners;
                                                dsVendorPayments_Owners = dsInvoiceRpt(_Token, _mdb, _Token.bHeadOffice, _Token.iInvoiceItemId, _Token.iItemId, iHPIndex, "RptVendorPayments", sRptName, 11, dtStart, dtEnd, false, iOwnerId);
                                                foreach (DataRow drV in dsVendorPayments_Owners.Tables[0].Rows)
                                                {
                                                    try
                                                    {
                                                        if (Convert.ToDecimal(drV["iClientId"].ToString()) == iOwnerId)
                                                        {
                                                            cOwnerVen += Convert.ToDecimal(drV["cAmount"].ToString());
                                                        }
                                                    }
                                                    catch { cOwnerVen = 0; }
                                                }
                                            }
                                            cTotalOwnerVendor += cOwnerVen;


                                            oXMLNode = oNewXml.CreateElement("fcTotalOwnerRes");
                                            oXmlText = oNewXml.CreateTextNode(cOwnerTotal.ToString("N2"));
                                            oXMLNode.AppendChild(oXmlText);
                                            oOwnerNode.AppendChild(oXMLNode);

                                            oXMLNode = oNewXml.CreateElement("fcTotalOwnerInvoice");
                                            oXmlText = oNewXml.CreateTextNode(cOwnerInv.ToString("N2"));
                                            oXMLNode.AppendChild(oXmlText);
                                            oOwnerNode.AppendChild(oXMLNode);

                                            oXMLNode = oNewXml.CreateElement("fcTotalOwnerRec");
                                            oXmlText = oNewXml.CreateTextNode(cOwnerRec.ToString("N2"));
                                            oXMLNode.AppendChild(oXmlText);
                                            oOwnerNode.AppendChild(oXMLNode);

                                            oXMLNode = oNewXml.CreateElement("fcTotalOwnerVendor");
                                            oXmlText = oNewXml.CreateTextNode(cOwnerVen.ToString("N2"));
                                            oXMLNode.AppendChild(oXmlText);
                                            oOwnerNode.AppendChild(oXMLNode);


                                        }
                                        oOwnerNode = oNewXml.CreateElement("Owner");
                                        oDataSetElement.AppendChild(oOwnerNode);

                                        iOwnerId = item.Value.iOwnerId;
                                        // Owner names are looked up under the token's parent item.
                                        sOwnerName = _mdb.sClientName(_Token.iParentItemId, iOwnerId);

                                        oXMLNode = oNewXml.CreateElement("iOwnerId");
                                        oXmlText = oNewXml.CreateTextNode(iOwnerId.ToString());
                                        oXMLNode.AppendChild(oXmlText);
                                        oOwnerNode.AppendChild(oXMLNode);

                                        oXMLNode = oNewXml.CreateElement("sOwnerName");
                                        oXmlText = oNewXml.CreateTextNode(sOwnerName);
                                        oXMLNode.AppendChild(oXmlText);
                                        oOwnerNode.AppendChild(oXMLNode);


                                        cOwnerTotal = 0;
                                        cOwnerInv = 0;
                                        cOwnerVen = 0;
                                        cOwnerRec = 0;

                                    }

                                    // The owner totals mirror the grand totals above, but only for
                                    // the current owner.
                                    cOwnerTotal += item.Value.cOrder;
                                    cOwnerInv += item.Value.cInvoice;
                                    cOwnerTotal += item.Value.cAdds;
                                    cOwnerRec += item.Value.cReciept;

                                    //Append a node which will act as a row
                                    oTableElement = oNewXml.CreateElement("Table");
                                    // Each order becomes a Table element under the current Owner
                                    // element.
                                    oOwnerNode.AppendChild(oTableElement);

                                    string[] s1_arr;
                                    // The key is split back into item id and order id for the row
                                    // elements.
                                    s1_arr = s1.Split(Convert.ToChar("~"));

                                    // iItemId
                                    oXMLNode = oNewXml.CreateElement("iItemId");
                                    oXmlText = oNewXml.CreateTextNode(s1_arr[0]);
                                    oXMLNode.AppendChild(oXmlText);
                                    oTableElement.AppendChild(oXMLNode);

                                    //iOrderId
                                    oXMLNode = oNewXml.CreateElement("iOrderId");
                                    oXmlText = oNewXml.CreateTextNode(s1_arr[1]);
                                    oXMLNode.AppendChild(oXmlText);
                                    oTableElement.AppendChild(oXMLNode);

                                    //iLineType
                                    oXMLNode = oNewXml.CreateElement("iLineType");
                                    // iLineType is written as a fixed 0 on every row.
                                    oXmlText = oNewXml.CreateTextNode("0");
                                    oXMLNode.AppendChild(oXmlText);
                                    oTableElement.AppendChild(oXMLNode);

                                    //iClientId
                                    oXMLNode = oNewXml.CreateElement("iClientId");
                                    oXmlText = oNewXml.CreateTextNode(item.Value.iClientId.ToString());
                                    oXMLNode.AppendChild(oXmlText);
                                    oTableElement.AppendChild(oXMLNode);

                                    //sClientName
                                    oXMLNode = oNewXml.CreateElement("sClientName");
                                    // The client name is read from the client cache under the
                                    // parent of the order's item, and it is passed through
                                    // ParseXmlCompitible.
                                    oXmlText = oNewXml.CreateTextNode(_Token.Cache.Clients.Get(_Token.GetItem(item.Value.iItemId).iParentItemId, item.Value.iClientId).sFullName.ParseXmlCompitible());
                                    oXMLNode.AppendChild(oXmlText);
                                    oTableElement.AppendChild(oXMLNode);

                                    //dtStart
                                    oXMLNode = oNewXml.CreateElement("dtStart");
                                    oXmlText = oNewXml.CreateTextNode(item.Value.dtStart.ToShortDateString());
                                    oXMLNode.AppendChild(oXmlText);
                                    oTableElement.AppendChild(oXMLNode);

                                    //dtEnd
                                    oXMLNode = oNewXml.CreateElement("dtEnd");
                                    oXmlText = oNewXml.CreateTextNode(item.Value.dtEnd.ToShortDateString());
                                    oXMLNode.AppendChild(oXmlText);
                                    oTableElement.AppendChild(oXMLNode);

                                    //bOwnerId
                                    oXMLNode = oNewXml.CreateElement("bOwnerId");
                                    oXmlText = oNewXml.CreateTextNode(item.Value.bOwnerId ? "1" : "0");
                                    oXMLNode.AppendChild(oXmlText);
                                    oTableElement.AppendChild(oXMLNode);

                                    // cPrice holds the raw sum of price and adds, and cfPrice
                                    // holds the same value formatted N2. For example, 1234.5
                                    // becomes "1,234.50" under an en-US culture.
                                    oXMLNode = oNewXml.CreateElement("cPrice");
                                    oXmlText = oNewXml.CreateTextNode(((item.Value.cOrder + item.Value.cAdds)).ToString());
                                    oXMLNode.AppendChild(oXmlText);
                                    oTableElement.AppendChild(oXMLNode);

                                    oXMLNode = oNewXml.CreateElement("cfPrice");
                                    oXmlText = oNewXml.CreateTextNode(((item.Value.cOrder + item.Value.cAdds)).ToString("N2"));
                                    oXMLNode.AppendChild(oXmlText);
                                    oTableElement.AppendChild(oXMLNode);

                                    // The foreign-currency elements are written only when the
                                    // order's currency differs from the country currency. The
                                    // local amounts above are written either way.
                                    if (item.Value.iCurrency != _Token.iCountryCurrency)
                                    {
                                        oXMLNode = oNewXml.CreateElement("bForeignCurency");
                                        oXmlText = oNewXml.CreateTextNode("1");
                                        oXMLNode.AppendChild(oXmlText);
                                        oTableElement.AppendChild(oXMLNode);

                                        oXMLNode = oNewXml.CreateElement("cPrice_ForeignCurency");
                                        // This is the local amount divided by the rate. With the
                                        // rate at 1000 and cOrder + cAdds at 3500, the foreign
                                        // price is 3.5. The rate is never zero here, because a zero
                                        // rate was set to 1 when the rows were read.
                                        oXmlText = oNewXml.CreateTextNode(((item.Value.cOrder + item.Value.cAdds) / item.Value.cExchangeRate).ToString());
                                        oXMLNode.AppendChild(oXmlText);
                                        oTableElement.AppendChild(oXMLNode);

                                        oXMLNode = oNewXml.CreateElement("cfPrice_ForeignCurency");
                                        oXmlText = oNewXml.CreateTextNode(((item.Value.cOrder + item.Value.cAdds) / item.Value.cExchangeRate).ToString("N2"));
                                        oXMLNode.AppendChild(oXmlText);
                                        oTableElement.AppendChild(oXMLNode);

                                        oXMLNode = oNewXml.CreateElement("sCurrencySymbol");
                                        oXmlText = oNewXml.CreateTextNode(_Token.GetCurrencySymbol(item.Value.iCurrency));
                                        oXMLNode.AppendChild(oXmlText);
                                        oTableElement.AppendChild(oXMLNode);
                                    }

                                    //cInvoices
                                    oXMLNode = oNewXml.CreateElement("cInvoices");
                                    oXmlText = oNewXml.CreateTextNode(item.Value.cInvoice.ToString());
                                    oXMLNode.AppendChild(oXmlText);
                                    oTableElement.AppendChild(oXMLNode);

                                    //cfInvoices
                                    oXMLNode = oNewXml.CreateElement("cfInvoices");
                                    oXmlText = oNewXml.CreateTextNode(item.Value.cInvoice.ToString("N2"));
                                    oXMLNode.AppendChild(oXmlText);
                                    oTableElement.AppendChild(oXMLNode);

                                    //cReciepts
                                    oXMLNode = oNewXml.CreateElement("cReciepts");
                                    oXmlText = oNewXml.CreateTextNode(item.Value.cReciept.ToString());
                                    oXMLNode.AppendChild(oXmlText);
                                    oTableElement.AppendChild(oXMLNode);


                                    //cfReciepts
                                    oXMLNode = oNewXml.CreateElement("cfReciepts");
                                    oXmlText = oNewXml.CreateTextNode(item.Value.cReciept.ToString("N2"));
                                    oXMLNode.AppendChild(oXmlText);
                                    oTableElement.AppendChild(oXMLNode);

                                    //cExchangeRate
                                    oXMLNode = oNewXml.CreateElement("cExchangeRate");
                                    // The rate is written N2, so a rate with more decimals is
                                    // shown rounded.
                                    oXmlText = oNewXml.CreateTextNode(item.Value.cExchangeRate.ToString("N2"));
                                    oXMLNode.AppendChild(oXmlText);
                                    oTableElement.AppendChild(oXMLNode);

                                }

                                DataSet dsVendorPayments;
                                // The last owner never meets a change of owner in the loop, so its
                                // totals and vendor payments are written here. iOwnerId is still
                                // -1 only when the loop wrote no owner.
                                if (iOwnerId > -1)
                                {
                                    cOwnerVen = 0;
                                    dsVendorPayments = dsInvoiceRpt(_Token, _mdb, _Token.bHeadOffice, _Token.iInvoiceItemId, _Token.iItemId, iHPIndex, "RptVendorPayments", sRptName, 11, dtStart, dtEnd, false, iOwnerId);
                                    foreach (DataRow drV in dsVendorPayments.Tables[0].Rows)
                                    {
                                        try
                                        {
                                            if (iOwnerId == Convert.ToInt16(drV["iClientId"].ToString()))
                                            {
                                                cOwnerVen += Convert.ToDecimal(drV["cAmount"].ToString());
                                            }
                                        }
                                        catch { cOwnerVen = 0; }
                                    }

                                    cTotalOwnerVendor += cOwnerVen;


                                    oXMLNode = oNewXml.CreateElement("fcTotalOwnerRes");
                                    oXmlText = oNewXml.CreateTextNode(cOwnerTotal.ToString("N2"));
                                    oXMLNode.AppendChild(oXmlText);
                                    oOwnerNode.AppendChild(oXMLNode);

                                    oXMLNode = oNewXml.CreateElement("fcTotalOwnerInvoice");
                                    oXmlText = oNewXml.CreateTextNode(cOwnerInv.ToString("N2"));
                                    oXMLNode.AppendChild(oXmlText);
                                    oOwnerNode.AppendChild(oXMLNode);

                                    oXMLNode = oNewXml.CreateElement("fcTotalOwnerRec");
                                    oXmlText = oNewXml.CreateTextNode(cOwnerRec.ToString("N2"));
                                    oXMLNode.AppendChild(oXmlText);
                                    oOwnerNode.AppendChild(oXMLNode);

                                    oXMLNode = oNewXml.CreateElement("fcTotalOwnerVendor");
                                    oXmlText = oNewXml.CreateTextNode(cOwnerVen.ToString("N2"));
                                    oXMLNode.AppendChild(oXmlText);
                                    oOwnerNode.AppendChild(oXMLNode);
                                }


                                // Grand totals and the remark flag are appended after all Owner
                                // elements, as direct children of the root.
                                oXMLNode = oNewXml.CreateElement("fcTotalRes");
                                oXmlText = oNewXml.CreateTextNode(cTotalRes.ToString("N2"));
                                oXMLNode.AppendChild(oXmlText);
                                oDataSetElement.AppendChild(oXMLNode);

                                oXMLNode = oNewXml.CreateElement("fcTotalInvoice");
                                oXmlText = oNewXml.CreateTextNode(cTotalInv.ToString("N2"));
                                oXMLNode.AppendChild(oXmlText);
                                oDataSetElement.AppendChild(oXMLNode);

                                oXMLNode = oNewXml.CreateElement("fcTotalRec");
                                oXmlText = oNewXml.CreateTextNode(cTotalRec.ToString("N2"));
                                oXMLNode.AppendChild(oXmlText);
                                oDataSetElement.AppendChild(oXMLNode);

                                oXMLNode = oNewXml.CreateElement("fcTotalVendor");
                                oXmlText = oNewXml.CreateTextNode(cTotalOwnerVendor.ToString("N2"));
                                oXMLNode.AppendChild(oXmlText);
                                oDataSetElement.AppendChild(oXMLNode);

                                // bOwnerRemark is 1 when any order had differing minimum and
                                // maximum owners.
                                oXMLNode = oNewXml.CreateElement("bOwnerRemark");
                                oXmlText = oNewXml.CreateTextNode(bAddOwnersRemark ? "1" : "0");
                                oXMLNode.AppendChild(oXmlText);
                                oDataSetElement.AppendChild(oXMLNode);

                                // The root tags are removed, so the owners and totals sit inside
                                // the header's root element.
                                sBody = oNewXml.OuterXml;
                                sBody = sBody.Replace("<NewDataSet />", "");
                                sBody = sBody.Replace("<NewDataSet>", "");
                                sBody = sBody.Replace("</NewDataSet>", "");

                                sXml = sHeader + sBody + "</NewDataSet>";
                            }
                            catch (Exception ex)
                            {
                                // An error here is only logged. sXml is set only by the last
                                // statement of the try, so it stays empty.
                                CLogger.LogErr("CData.RptOrdersPayments.1", ex);
                            }
                        }

                        break;


                    // Gets its rows from the RptOrdersDebits report class rather than from SQL
                    // here. It writes them as Table elements followed by a Totals block.
                    case "RptOrdersDebits":
                    {
                        StringBuilder xOrderDebits = new StringBuilder();

                        List<CRptOrdersDebits> lRptOrdersDebits = null;

                        GalvaRix.Reports.RptOrdersDebits mDE;
                        mDE = new GalvaRix.Reports.RptOrdersDebits(new CDBInterface(_mdb, null, _Token.Cache));
                        // A positive iOrderId selects a single order; otherwise the date range
                        // selects the orders.
                        if (iOrderId > 0)
                            lRptOrdersDebits = mDE.Get(GalvaRix.Reports.eRptOrdersDebits_Source_t.RptOrdersDebits, iInvoiceItemId, iItemId, iOrderId);
                        else
                            lRptOrdersDebits = mDE.Get(GalvaRix.Reports.eRptOrdersDebits_Source_t.RptOrdersDebits, iInvoiceItemId, iItemId, dtStart, dtEnd);


                        decimal cTotalRes, cTotalInv, cTotalRecInvoices, cTotalResTotal, cTotalInvTotal, cTotalRecTotal;

                        cTotalRes = 0;
                        cTotalInv = 0;
                        cTotalRecInvoices = 0;
                        cTotalResTotal = 0;
                        cTotalInvTotal = 0;
                        cTotalRecTotal = 0;

                        try
                        {
                            // Two passes run over the same list. The first writes the ordinary
                            // rows. The second writes the monthly rows inside a
                            // MonthlyReservations element, which is opened and closed only when
                            // monthly rows exist.
                            for (int j = 0; j < 2; j++)
                            {
                                if (j == 1)
                                {
                                    if (lRptOrdersDebits.Where(item => item.bMonthlyReservations == true).ToList().Count > 0)
                                    {
                                        xOrderDebits.Append("<bMonthlyReservations>1</bMonthlyReservations>");
                                        xOrderDebits.Append("<MonthlyReservations>");
                                    }
                                }
                                foreach (CRptOrdersDebits cRptOrdersDebits in lRptOrdersDebits)
                                {
                                    if ((j == 0 && (cRptOrdersDebits.bMonthlyReservations == false)) || (j == 1 && (cRptOrdersDebits.bMonthlyReservations == true)))
                                    {
                                        // Monthly rows are left out of every total except
                                        // cTotalInvTotal, which adds cInv of all rows. Example: an
                                        // unpaid ordinary row with cRes 1000 and cInv 400 adds
                                        // 1000 to cTotalResTotal and to cTotalRes, and 400 to
                                        // cTotalInv and to cTotalInvTotal. If that row is paid,
                                        // the 1000 goes to cTotalRecTotal and the 400 to
                                        // cTotalRecInvoices instead.
                                        if (cRptOrdersDebits.bMonthlyReservations == false)
                                        {
                                            cTotalResTotal += cRptOrdersDebits.cRes;

                                            if (cRptOrdersDebits.bPaid)
                                            {
                                                cTotalRecTotal += cRptOrdersDebits.cRes;
                                                cTotalRecInvoices += cRptOrdersDebits.cInv;
                                            }
                                            else
                                            {
                                                cTotalRes += cRptOrdersDebits.cRes;
                                                cTotalInv += cRptOrdersDebits.cInv;
                                            }
                                        }

                                        cTotalInvTotal += cRptOrdersDebits.cInv;

                                        xOrderDebits.Append("<Table>");

                                        xOrderDebits.Append("<iItemId>" + cRptOrdersDebits.iItemId.ToString() + "</iItemId>");
                                        xOrderDebits.Append("<iOrderId>" + cRptOrdersDebits.iOrderId.ToString() + "</iOrderId>");
                                        xOrderDebits.Append("<bPaid>" + (cRptOrdersDebits.bPaid ? "1" : "0") + "</bPaid>");
                                        xOrderDebits.Append("<iLineType>0</iLineType>");
                                        xOrderDebits.Append("<iClientId>" + cRptOrdersDebits.iClientId.ToString() + "</iClientId>");
                                        xOrderDebits.Append("<sClientName>" + cRptOrdersDebits.sClientName.ParseXmlCompitible() + "</sClientName>");
                                        xOrderDebits.Append("<dtStart>" + cRptOrdersDebits.dtStart.ToShortDateString() + "</dtStart>");
                                        xOrderDebits.Append("<dtEnd>" + cRptOrdersDebits.dtEnd.ToShortDateString() + "</dtEnd>");

                                        // For a foreign currency the price is the local amount
                                        // divided by the rate, so cRes 3500 at rate 3.5 gives
                                        // 1000. A zero rate throws; the catch below keeps the rows
                                        // written so far, and the totals are still appended.
                                        if (cRptOrdersDebits.iCurrency != _Token.iCountryCurrency)
                                        {
                                            xOrderDebits.Append("<cPrice>" + (cRptOrdersDebits.cRes / cRptOrdersDebits.cExchangeRate).ToString() + "</cPrice>");
                                            xOrderDebits.Append("<cfPrice>" + (cRptOrdersDebits.cRes / cRptOrdersDebits.cExchangeRate).ToString("N2") + "</cfPrice>");


                                            xOrderDebits.Append("<sCurrencySymbol>" + _Token.GetCurrencySymbol(cRptOrdersDebits.iCurrency) + "</sCurrencySymbol>");
                                        }
                                        else
                                        {
                                            xOrderDebits.Append("<cPrice>" + cRptOrdersDebits.cRes.ToString() + "</cPrice>");
                                            xOrderDebits.Append("<cfPrice>" + cRptOrdersDebits.cRes.ToString("N2") + "</cfPrice>");
                                        }

                                        xOrderDebits.Append("<iCountryCurrency>" + _Token.iCountryCurrency.ToString() + "</iCountryCurrency>");
                                        xOrderDebits.Append("<iCurrency>" + cRptOrdersDebits.iCurrency.ToString() + "</iCurrency>");
                                        // The rate is shown with four decimals, and
                                        // bNoExchangeRate is 1 only when the rate is exactly 1.
                                        xOrderDebits.Append("<cExchangeRate>" + cRptOrdersDebits.cExchangeRate.ToString("N4") + "</cExchangeRate>");
                                        xOrderDebits.Append("<bNoExchangeRate>" + (cRptOrdersDebits.cExchangeRate == 1 ? "1" : "0") + "</bNoExchangeRate>");

                                        xOrderDebits.Append("<cInvoices>" + cRptOrdersDebits.cInv.ToString() + "</cInvoices>");
                                        xOrderDebits.Append("<cfInvoices>" + cRptOrdersDebits.cInv.ToString("N2") + "</cfInvoices>");

                                        if (cRptOrdersDebits.iCurrency != _Token.iCountryCurrency)
                                        {
                                            xOrderDebits.Append("<cfInvoices_foreign>" + (cRptOrdersDebits.cInv / cRptOrdersDebits.cExchangeRate).ToString("N2") + "</cfInvoices_foreign>");
                                            // cfDebit is the local difference cRes minus cInv
                                            // divided by the rate, and cfDebit_foreign holds that
                                            // difference without the division. Example: 3500 minus
                                            // 1400 at rate 3.5 gives a cfDebit of 600 and a
                                            // cfDebit_foreign of 2,100.00.
                                            xOrderDebits.Append("<cfDebit>" + ((cRptOrdersDebits.cRes - cRptOrdersDebits.cInv) / cRptOrdersDebits.cExchangeRate).ToString("N2") + "</cfDebit>");
                                            xOrderDebits.Append("<cfDebit_foreign>" + (cRptOrdersDebits.cRes - cRptOrdersDebits.cInv).ToString("N2") + "</cfDebit_foreign>");
                                        }
                                        else
                                        {
                                            xOrderDebits.Append("<cfDebit>" + (cRptOrdersDebits.cRes - cRptOrdersDebits.cInv).ToString("N2") + "</cfDebit>");
                                        }

                                        xOrderDebits.Append("<bCoupon>" + (cRptOrdersDebits.bCoupon ? "1" : "0") + "</bCoupon>");
                                        xOrderDebits.Append("<bCouponRecieved>" + (cRptOrdersDebits.bCouponRecieved ? "1" : "0") + "</bCouponRecieved>");
                                        xOrderDebits.Append("<bMonthlyReservations>" + (cRptOrdersDebits.bMonthlyReservations ? "1" : "0") + "</bMonthlyReservations>");
                                        // Unit prices are written only for monthly rows.
                                        if (cRptOrdersDebits.bMonthlyReservations)
                                        {
                                            xOrderDebits.Append("<cUnitPrice>" + cRptOrdersDebits.cUnitPrice.ToString() + "</cUnitPrice>");
                                            xOrderDebits.Append("<cUnitPrice_1>" + cRptOrdersDebits.cUnitPrice_1.ToString() + "</cUnitPrice_1>");
                                        }
                                        xOrderDebits.Append("</Table>");
                                    }
                                }
                                if (j == 1)
                                {
                                    if (lRptOrdersDebits.Where(item => item.bMonthlyReservations == true).ToList().Count > 0)
                                    {
                                        xOrderDebits.Append("</MonthlyReservations>");
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            CLogger.LogErr("CData.RptOrderDebits.1", ex);
                        }

                        // The Totals block is written even after an error in the loop, with
                        // whatever was summed up to that point.
                        xOrderDebits.Append("<Totals>");
                        xOrderDebits.Append("<fcTotalRes>" + cTotalResTotal.ToString("N2") + "</fcTotalRes>");
                        xOrderDebits.Append("<fcTotalRes_Paid>" + cTotalRecTotal.ToString("N2") + "</fcTotalRes_Paid>");
                        xOrderDebits.Append("<fcTotalRes_NotPaid>" + cTotalRes.ToString("N2") + "</fcTotalRes_NotPaid>");

                        xOrderDebits.Append("<fcTotalInvoice>" + cTotalInvTotal.ToString("N2") + "</fcTotalInvoice>");
                        xOrderDebits.Append("<fcTotalInvoice_Paid>" + cTotalRecInvoices.ToString("N2") + "</fcTotalInvoice_Paid>");
                        xOrderDebits.Append("<fcTotalInvoice_NotPaid>" + cTotalInv.ToString("N2") + "</fcTotalInvoice_NotPaid>");
                        xOrderDebits.Append("</Totals>");
                        sXml = sHeader + xOrderDebits.ToString() + "</NewDataSet>";

                        break;
                    }

                    // Both names run the stored Invoices query, and RptNikuyMasBaMakor fixes the
                    // invoice type to 1.
                    case "RptNikuyMasBaMakor":
                    case "Invoices":


                        // Invoice type -1 adds a bAllInvoices flag as the first child of the root
                        // by rewriting the header's opening tag.
                        if (iInvoiceType == -1)
                        {
                            // help enterprise load by customer inv's, include all inv types
                            sHeader = sHeader.Replace("<NewDataSet>", "<NewDataSet><bAllInvoices>1</bAllInvoices>");
                        }

                        sSQL = _mdb.SQLQuery("Invoices");
                        sSQL = _mdb.RemoveRemarks(sSQL);

                        sSQL = sSQL.Replace("@bHeadOffice", bHeadOffice ? "1" : "0");
                        // Here @iItemId receives iInvoiceItemId, and @iResItemId comes from the
                        // token rather than from the parameters.
                        sSQL = sSQL.Replace("@iItemId", iInvoiceItemId.ToString());
                        sSQL = sSQL.Replace("@iResItemId", _Token.iItemId.ToString());
                        sSQL = sSQL.Replace("@iHPIndex", iHPIndex.ToString());
                        if (sRpt == "RptNikuyMasBaMakor")
                        {
                            sSQL = sSQL.Replace("@iInvoiceType", "1");
                        }
                        else
                        {
                            sSQL = sSQL.Replace("@iInvoiceType", iInvoiceType.ToString());
                        }
                        sSQL = sSQL.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
                        sSQL = sSQL.Replace("@dtEnd", dtEnd.ToString("yyyy-MM-dd"));
                        sSQL = sSQL.Replace("@iClientId", iClientId.ToString());
                        sSQL = sSQL.Replace("@iOrderId", iOrderId.ToString());
                        sSQL = sSQL.Replace("@iInvoiceId", iInvoiceId.ToString());
                        // The status is passed as the integer value of the enum.
                        sSQL = sSQL.Replace("@iInvoiceStatus", Convert.ToInt32(eInvoiceStatus).ToString());

                        if (bDemoInvoice)
                        {
                            sSQL = sSQL.Replace("InvoiceHeader", "tmpInvoiceHeader");
                            sSQL = sSQL.Replace("InvoiceLines", "tmpInvoiceLines");
                            sSQL = sSQL.Replace("InvoiceTender", "tmpInvoiceTender");
                        }


                        s = sSQL.Split(Convert.ToChar("~"));

                        // Issued invoices read section 0, with the optional filter. Any other
                        // status reads section 2 without the filter.
                        if (eInvoiceStatus == eInvoiceStatus_t.issued)
                        {
                            // we only issued new inv, revied inv & hot fixed inv
                            sSQL = s[0];

                            if (iFilterBy_1CheckOrCCNumber == 1)
                            {
                                // The filter is inserted after every "WHERE" in uppercase, since
                                // Replace is case-sensitive, and single quotes in the value are
                                // doubled. Example: the value 12'3 becomes like '%12''3%'. A null
                                // value is treated as empty, which gives like '%%' and matches any
                                // non-null sDetails.
                                sSQL = sSQL.Replace("WHERE", "WHERE IT.sDetails like '%" + (sFilterValue ?? "").Replace("'", "''") + "%' AND ");
                            }
                        }
                        else
                        {
                            sSQL = s[2];
                        }
                        DataSet dsT;
                        dsT = _mdb.ds(sSQL);

                        // Section 2 always runs a second time as the source of status overrides.
                        // For a status other than issued, the main rows and the overrides both
                        // come from section 2, with the filter applied only to the second run.
                        sSQL = s[2];

                        if (iFilterBy_1CheckOrCCNumber == 1)
                        {
                            sSQL = sSQL.Replace("WHERE", "WHERE IT.sDetails like '%" + (sFilterValue ?? "").Replace("'", "''") + "%' AND ");
                        }

                        DataSet dsAddedInv;
                        dsAddedInv = _mdb.ds(sSQL);

                        for (int i = 0; i < dsT.Tables[0].Rows.Count; i++)
                        {
                            // The status from query section 2 overrides the main row by position.
                            // Both result sets must have the same row order and at least as many
                            // rows in dsAddedInv, or the index throws. A status of "0" leaves the
                            // main row's status as it is.
                            if (dsAddedInv.Tables[0].Rows[i]["iStatus"].ToString() != "0")
                            {
                                dsT.Tables[0].Rows[i]["iStatus"] = dsAddedInv.Tables[0].Rows[i]["iStatus"];
                            }
                        }

                        if (dsT != null)
                        {
                            sBody = dsT.GetXml();
                            sBody = sBody.Replace("<NewDataSet>", "");
                            sBody = sBody.Replace("</NewDataSet>", "");
                        }

                        sXml = sHeader + sBody + sRemarks + "</NewDataSet>";

                        break;

                    // Uses the stored RptOrderInvoices query but reads section 3 as the main rows
                    // and section 2 as the status source.
                    case "RptOrderReciepts":

                        if (iInvoiceType == -1)
                        {
                            // help enterprise load by customer inv's, include all inv types
                            sHeader = sHeader.Replace("<NewDataSet>", "<NewDataSet><bAllInvoices>1</bAllInvoices>");
                        }

                        sSQL = _mdb.SQLQuery("RptOrderInvoices");
                        sSQL = sSQL.Replace("@bHeadOffice", bHeadOffice ? "1" : "0");
                        sSQL = sSQL.Replace("@iItemId", iItemId.ToString());
                        sSQL = sSQL.Replace("@iResItemId", _Token.iItemId.ToString());
                        sSQL = sSQL.Replace("@iInvoiceType", iInvoiceType.ToString());
                        sSQL = sSQL.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
                        sSQL = sSQL.Replace("@dtEnd", dtEnd.ToString("yyyy-MM-dd"));
                        sSQL = sSQL.Replace("@iClientId", iClientId.ToString());
                        sSQL = sSQL.Replace("@iOrderId", iOrderId.ToString());
                        sSQL = sSQL.Replace("@iInvoiceId", iInvoiceId.ToString());
                        sSQL = sSQL.Replace("@iInvoiceStatus", Convert.ToInt32(eInvoiceStatus).ToString());

                        if (bDemoInvoice)
                        {
                            sSQL = sSQL.Replace("InvoiceHeader", "tmpInvoiceHeader");
                            sSQL = sSQL.Replace("InvoiceLines", "tmpInvoiceLines");
                            sSQL = sSQL.Replace("InvoiceTender", "tmpInvoiceTender");
                        }

                        // Section 3 is the main row set here, so the stored query must have at
                        // least four sections.
                        s = sSQL.Split(Convert.ToChar("~"));
                        sSQL = s[3];
                        dsT = _mdb.ds(sSQL);

                        DataSet dsRecAdded;
                        dsRecAdded = _mdb.ds(s[2]);

                        // With equal row counts the statuses are copied by position, skipping any
                        // status of "0".
                        if (dsT.Tables[0].Rows.Count == dsRecAdded.Tables[0].Rows.Count)
                        {
                            for (int i = 0; i < dsT.Tables[0].Rows.Count; i++)
                            {
                                if (dsRecAdded.Tables[0].Rows[i]["iStatus"].ToString() != "0")
                                {
                                    dsT.Tables[0].Rows[i]["iStatus"] = dsRecAdded.Tables[0].Rows[i]["iStatus"];
                                }
                            }

                        }
                        else
                        {
                            // there are @invoices added!!
                            int iInvOrginalPos;

                            // With different row counts, a position into the status rows moves
                            // forward by one whenever the current main row's item and invoice key
                            // differ from the status row at that position. Several main rows of
                            // one invoice therefore share one status row. Example: main keys A, A,
                            // B against status rows A, B: rows 0 and 1 match position 0, and row 2
                            // does not match, so the position moves to 1, which is B.
                            iInvOrginalPos = 0;

                            for (int i = 0; i < dsT.Tables[0].Rows.Count; i++)
                            {
                                if (dsRecAdded.Tables[0].Rows.Count > iInvOrginalPos && Convert.ToInt16(dsT.Tables[0].Rows[i]["iItemId"]) == Convert.ToInt16(dsRecAdded.Tables[0].Rows[iInvOrginalPos]["iItemId"]) && Convert.ToInt32(dsT.Tables[0].Rows[i]["iInvoiceInternalKey"]) == Convert.ToInt32(dsRecAdded.Tables[0].Rows[iInvOrginalPos]["iInvoiceInternalKey"]))
                                {
                                    iInvOrginalPos = iInvOrginalPos;
                                }
                                else
                                {
                                    iInvOrginalPos++;
                                }

                                // Once the position passes the last status row, no further
                                // statuses are copied, and the remaining main rows keep their own.
                                if (dsRecAdded.Tables[0].Rows.Count > iInvOrginalPos && dsRecAdded.Tables[0].Rows[iInvOrginalPos]["iStatus"].ToString() != "0")
                                {
                                    dsT.Tables[0].Rows[i]["iStatus"] = dsRecAdded.Tables[0].Rows[iInvOrginalPos]["iStatus"];
                                }

                            }
                        }


                        if (dsT != null)
                        {
                            sBody = dsT.GetXml();
                            sBody = sBody.Replace("<NewDataSet>", "");
                            sBody = sBody.Replace("</NewDataSet>", "");
                        }

                        sXml = sHeader + sBody + sRemarks + "</NewDataSet>";

                        break;


                    // Runs the stored query of the same name. It is narrowed to one room or to a
                    // list of rooms when either is given.
                    case "RptOrderInvoices":

                        if (iInvoiceType == -1)
                        {
                            sHeader = sHeader.Replace("<NewDataSet>", "<NewDataSet><bAllInvoices>1</bAllInvoices>");
                        }

                        sSQL = _mdb.SQLQuery(sRpt);

                        sSQL = sSQL.Replace("@bHeadOffice", bHeadOffice ? "1" : "0");
                        sSQL = sSQL.Replace("@iInvoiceItemId", iInvoiceItemId.ToString());
                        // @iResItemId and @iItemId both receive iItemId here, and @iInvoiceItemId
                        // receives the invoice item.
                        sSQL = sSQL.Replace("@iResItemId", iItemId.ToString());
                        sSQL = sSQL.Replace("@iItemId", iItemId.ToString());
                        sSQL = sSQL.Replace("@iInvoiceType", iInvoiceType.ToString());
                        sSQL = sSQL.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
                        sSQL = sSQL.Replace("@dtEnd", dtEnd.ToString("yyyy-MM-dd"));
                        sSQL = sSQL.Replace("@iClientId", iClientId.ToString());
                        sSQL = sSQL.Replace("@iOrderId", iOrderId.ToString());
                        sSQL = sSQL.Replace("@iInvoiceId", iInvoiceId.ToString());
                        sSQL = sSQL.Replace("@iInvoiceStatus", Convert.ToInt32(eInvoiceStatus).ToString());

                        // Removing the two markers turns the SQL between them into live text. A
                        // single reservation line takes precedence, and the room list is used only
                        // when iReservationsLineId is not positive.
                        if (iReservationsLineId > 0)
                        {
                            sSQL = sSQL.Replace("/*OneRoomOnly", "");
                            sSQL = sSQL.Replace("OneRoomOnly*/", "");
                            sSQL = sSQL.Replace("@iReservationsLineId", iReservationsLineId.ToString());
                        }
                        else
                            if(lstReservationLines.Count > 0)
                        {
                            sSQL = sSQL.Replace("/*MultipleRooms", "");
                            sSQL = sSQL.Replace("MultipleRooms*/", "");
                            // The list's '~' separators are turned into commas before the text is
                            // split on '~' below. Left as they were, they would cut the query into
                            // extra sections.
                            sSQL = sSQL.Replace("@sRoomsList", lstReservationLines.ToString().Replace("~", ","));
                        }




                        if (bDemoInvoice)
                        {
                            sSQL = sSQL.Replace("InvoiceHeader", "tmpInvoiceHeader");
                            sSQL = sSQL.Replace("InvoiceLines", "tmpInvoiceLines");
                            sSQL = sSQL.Replace("InvoiceTender", "tmpInvoiceTender");
                        }

                        s = sSQL.Split(Convert.ToChar("~"));

                        // As in the Invoices branch, issued invoices read section 0 and any other
                        // status reads section 2.
                        if (eInvoiceStatus == eInvoiceStatus_t.issued)
                        {
                            // we only issued new inv, revied inv & hot fixed inv
                            sSQL = s[0];
                        }
                        else
                        {
                            sSQL = s[2];
                        }

                        dsT = _mdb.ds(sSQL);

                        DataSet dsInvAdded;
                        // Section 2 always supplies the status overrides, whichever section
                        // supplied the main rows.
                        dsInvAdded = _mdb.ds(s[2]);

                        // Same merge as in RptOrderReciepts: a copy by position when the counts
                        // match, and otherwise the forward-moving position over item and invoice
                        // key.
                        if (dsT.Tables[0].Rows.Count == dsInvAdded.Tables[0].Rows.Count)
                        {
                            for (int i = 0; i < dsT.Tables[0].Rows.Count; i++)
                            {
                                if (dsInvAdded.Tables[0].Rows[i]["iStatus"].ToString() != "0")
                                {
                                    dsT.Tables[0].Rows[i]["iStatus"] = dsInvAdded.Tables[0].Rows[i]["iStatus"];
                                }
                            }

                        }
                        else
                        {
                            // there are @invoices added!!
                            int iInvOrginalPos;

                            iInvOrginalPos = 0;

                            for (int i = 0; i < dsT.Tables[0].Rows.Count; i++)
                            {
                                if (dsInvAdded.Tables[0].Rows.Count > iInvOrginalPos && Convert.ToInt16(dsT.Tables[0].Rows[i]["iItemId"]) == Convert.ToInt16(dsInvAdded.Tables[0].Rows[iInvOrginalPos]["iItemId"]) && Convert.ToInt32(dsT.Tables[0].Rows[i]["iInvoiceInternalKey"]) == Convert.ToInt32(dsInvAdded.Tables[0].Rows[iInvOrginalPos]["iInvoiceInternalKey"]))
                                {
                                    iInvOrginalPos = iInvOrginalPos;
                                }
                                else
                                {
                                    iInvOrginalPos++;
                                }

                                if (dsInvAdded.Tables[0].Rows.Count > iInvOrginalPos && dsInvAdded.Tables[0].Rows[iInvOrginalPos]["iStatus"].ToString() != "0")
                                {
                                    dsT.Tables[0].Rows[i]["iStatus"] = dsInvAdded.Tables[0].Rows[iInvOrginalPos]["iStatus"];
                                }

                            }
                        }






                        if (dsT != null)
                        {
                            sBody = dsT.GetXml();
                            sBody = sBody.Replace("<NewDataSet>", "");
                            sBody = sBody.Replace("</NewDataSet>", "");
                        }

                        sXml = sHeader + sBody + sRemarks + "</NewDataSet>";

                        break;

                    // Any other report name runs the stored query of that name with iItemId as
                    // @iItemId. It takes section 0 or section 2 by status, with no status merge.
                    default:
                        if (iInvoiceType == -1)
                        {
                            // help enterprise load by customer inv's, include all inv types
                            sHeader = sHeader.Replace("<NewDataSet>", "<NewDataSet><bAllInvoices>1</bAllInvoices>");
                        }



                        sSQL = _mdb.SQLQuery(sRpt);

                        sSQL = _mdb.RemoveRemarks(sSQL);

                        sSQL = sSQL.Replace("@bHeadOffice", bHeadOffice ? "1" : "0");
                        sSQL = sSQL.Replace("@iItemId", iItemId.ToString());
                        sSQL = sSQL.Replace("@iResItemId", _Token.iItemId.ToString());
                        sSQL = sSQL.Replace("@iInvoiceType", iInvoiceType.ToString());
                        sSQL = sSQL.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
                        sSQL = sSQL.Replace("@dtEnd", dtEnd.ToString("yyyy-MM-dd"));
                        sSQL = sSQL.Replace("@iClientId", iClientId.ToString());
                        sSQL = sSQL.Replace("@iOrderId", iOrderId.ToString());
                        sSQL = sSQL.Replace("@iInvoiceId", iInvoiceId.ToString());
                        sSQL = sSQL.Replace("@iInvoiceStatus", Convert.ToInt32(eInvoiceStatus).ToString());


                        if (bDemoInvoice)
                        {
                            sSQL = sSQL.Replace("InvoiceHeader", "tmpInvoiceHeader");
                            sSQL = sSQL.Replace("InvoiceLines", "tmpInvoiceLines");
                            sSQL = sSQL.Replace("InvoiceTender", "tmpInvoiceTender");
                        }

                        s = sSQL.Split(Convert.ToChar("~"));

                        if (eInvoiceStatus == eInvoiceStatus_t.issued)
                        {
                            // we only issued new inv, revied inv & hot fixed inv
                            sSQL = s[0];
                        }
                        else
                        {
                            sSQL = s[2];
                        }

                        dsT = _mdb.ds(sSQL);

                        if (dsT != null)
                        {
                            sBody = dsT.GetXml();
                            sBody = sBody.Replace("<NewDataSet>", "");
                            sBody = sBody.Replace("</NewDataSet>", "");
                        }

                        sXml = sHeader + sBody + sRemarks + "</NewDataSet>";

                        break;

                }
            }
            catch (Exception ex)
            {
                // Any exception in a branch empties the result and is logged together with the
                // report name. RptOrdersPayments and RptOrdersDebits catch errors inside their own
                // blocks first, so those errors do not reach here.
                sXml = "";

                CLogger.LogErr("xmlInvoiceRpt sRpt: " + sRpt, ex);
            }
            finally
            {
                // Resetting the flag in finally releases the held connection after the report,
                // whether the branch succeeded or failed.
                _mdb.bKeepConnOpen = false;
            }
            // This undoes double escaping where text already holding "&amp;" went through a second
            // escape. It turns "&amp;amp;" back into "&amp;", and runs on every report.
            sXml = sXml.Replace("&amp;amp;", "&amp;");

            return sXml;
        }
    }
}
