/*
 * Builds the tax-authority exports and data reports for the documents of the token's invoice item.
 * The constructor reads the VAT id and the business name once. CreateOpenFrmtFiles queries the
 * headers, and for each header its lines and payments, and turns each row into one fixed-width
 * line through the X, N, A and D field formatters. It counts the records in dicRecords for
 * INI.TXT. The report methods ask for a range, turn a query result into XML with a NewDataSet root
 * and Table rows, and pass it to Show; every query goes through dt, which binds only the
 * parameters its SQL names.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Windows.Forms;
using CalvoNix;
using EldeTro;
using EZdb;
using EZMisc;

namespace MidaLia
{
    /// <summary>
    /// The tax authority's exports of the invoice item's documents ("open format", מבנה אחיד 1.31):
    /// CreateOpenFrmtFiles writes INI.TXT and BKMVDATA.TXT for a range under
    /// OPENFRMT\&lt;VAT id&gt;.&lt;yy&gt;\&lt;MMddHHmm&gt;\ (fixed-width records: A100 opening, C100 per
    /// document, D110 per document line, D120 per payment line, Z900 closing; INI.TXT holds the
    /// A000 header and the count of each record kind); ContinuityLineIdCheck lists the gaps in
    /// the documents' numbering; DataPeletDocsTotal and DataPelet show the data output
    /// (documents' totals per kind, and the rows of one table) for a range.
    /// </summary>
    public class CMofGovTaxes
    {
        /// <summary>
        /// The names also serve as report titles (translated in Show), and each value selects one
        /// query in xmlPelet.
        /// </summary>
        public enum ePelet { InvoiceDocHeader = 1, InvoiceDocLines = 2, InvoiceTenderLines = 3, Orders = 4, OrderLines = 5, OrdersAdds = 6, CashRegRibbon = 7 }

        private CSettings _Settings;
        private CInfoToken _Token;
        private CMdb _mdb;
        private short _iInvoiceItemId;
        public string sVatId = "";
        public string sBusinessName = "";
        /// <summary>Records written by the last CreateOpenFrmtFiles, per record kind.</summary>
        public Dictionary<string, int> dicRecords = new Dictionary<string, int>();

        public CMofGovTaxes(CSettings Settings)
        {
            _Settings = Settings;
            _Token = Settings.Token;
            _mdb = Settings.mdb;
            _iInvoiceItemId = _Token.iInvoiceItemId;
            // The VAT id is the item's sHPNumber, trimmed, or empty when the query returns null;
            // CreateOpenFrmtFiles keeps only its digits.
            sVatId = (_mdb.ExecuteScaler("select sHPNumber from Items WHERE iItemId = " + _iInvoiceItemId) ?? "").Trim();
            sBusinessName = _mdb.GetParam(_iInvoiceItemId, "InvoiceBusinessName") ?? "";
        }

        /// <summary>The open-format code of a document kind; 0 for a kind that is no tax document.</summary>
        public static int iDocType(eInvoiceType_t eType)
        {
            switch (eType)
            {
                // Regular and service invoices share code 305, and both invoice-credit kinds share
                // 330, the only code whose amounts CreateOpenFrmtFiles writes negated.
                case eInvoiceType_t.Invoice: return 305;
                case eInvoiceType_t.ServiceInvoice: return 305;
                case eInvoiceType_t.InvoiceReciept: return 320;
                case eInvoiceType_t.Invoice_Plus_Reciept: return 320;
                case eInvoiceType_t.InvoiceCredit: return 330;
                case eInvoiceType_t.ServiceInvoiceCredit: return 330;
                // Receipts and receipt credits both map to 400, so a receipt credit is written
                // with positive amounts.
                case eInvoiceType_t.Reciept: return 400;
                case eInvoiceType_t.RecieptCredit: return 400;
                case eInvoiceType_t.Delivery: return 200;
                case eInvoiceType_t.DeliveryReturns: return 210;
            }
            return 0;
        }

        private static string X(object o, int iLen)
        {
            // Convert.ToString gives an empty string for null and DBNull, so empty columns pad out
            // to blanks.
            string s = Convert.ToString(o) ?? "";
            // Line breaks become spaces so that each record stays on one line of the file.
            s = s.Replace("\r", " ").Replace("\n", " ");
            // Truncates or right-pads with spaces to exactly iLen characters: X("AB", 4) is "AB
            // ".
            return s.Length >= iLen ? s.Substring(0, iLen) : s.PadRight(iLen);
        }

        private static string N(long l, int iLen)
        {
            // Drops the sign, zero-pads on the left, then keeps only the last iLen digits: N(-7,
            // 3) is "007" and N(123456, 4) is "3456".
            string s = Math.Abs(l).ToString().PadLeft(iLen, '0');
            return s.Substring(s.Length - iLen);
        }

        /// <summary>An amount: its sign, then the agorot in iLen - 1 digits.</summary>
        private static string A(decimal c, int iLen)
        {
            // Math.Round on a decimal rounds halves to even: -12.345 becomes 1234.5 agorot,
            // rounded to 1234, and with iLen 15 is written as "-" followed by 14 digits.
            return (c < 0 ? "-" : "+") + N((long)Math.Round(Math.Abs(c) * 100), iLen - 1);
        }

        private static string D(DateTime dt)
        {
            // Date part only; records that need a time append HHmm separately.
            return dt.ToString("yyyyMMdd");
        }

        private DataTable dt(string sSql, DateTime dtStart, DateTime dtEnd)
        {
            // The dates are cut to the day, matching the date() comparisons in the queries.
            List<EzSqlParam> p = new List<EzSqlParam> { new EzSqlParam(SqlDbType.SmallInt, _iInvoiceItemId, "@iItemId"),
                new EzSqlParam(SqlDbType.DateTime, dtStart.Date, "@dtStart"), new EzSqlParam(SqlDbType.DateTime, dtEnd.Date, "@dtEnd") };
            // Removes each parameter whose name does not appear in the SQL text, so one helper
            // serves queries that use all, some or none of them.
            p.RemoveAll(x => sSql.IndexOf(x.sName) < 0);
            DataSet ds = _mdb.Fill(sSql, p.ToArray());
            // With no DataSet, an empty table that belongs to a new DataSet is returned, so
            // callers can read Rows and reach DataSet without a null check.
            return ds == null ? new DataSet().Tables.Add() : ds.Tables[0];
        }

        /// <summary>Asks the range and the folder, writes the files and tells where they are.</summary>
        public void CreateOpenFrmtFiles()
        {
            frmChooseRange f = new frmChooseRange(_Token, _mdb);
            // Cancelling either dialog ends the export before anything is written.
            if (f.ShowDialog() != DialogResult.OK) return;
            FolderBrowserDialog fd = new FolderBrowserDialog { SelectedPath = _Token.DocsDir };
            if (fd.ShowDialog() != DialogResult.OK) return;
            string sDir = CreateOpenFrmtFiles(f.dtStart, f.dtEnd, fd.SelectedPath);
            StringBuilder sb = new StringBuilder(sDir);
            foreach (KeyValuePair<string, int> kv in dicRecords) sb.Append("\n" + kv.Key + ": " + kv.Value);
            CMsg.Show(_Token, sb.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>Writes INI.TXT and BKMVDATA.TXT of the documents made from dtStart up to dtEnd (not included); returns their folder.</summary>
        public string CreateOpenFrmtFiles(DateTime dtStart, DateTime dtEnd, string sBaseDir)
        {
            // Taken once so that the folder name, the file key and the INI creation time agree.
            DateTime dtNow = DateTime.Now;
            // Keeps only the VAT id's digits, with a leading "0" so an id with no digits gives 0,
            // then pads to nine digits: "51-234567-8" becomes "512345678".
            string sVat = N(Convert.ToInt64("0" + new string(Array.FindAll(sVatId.ToCharArray(), char.IsDigit))), 9);
            // The folder path is the first eight VAT digits, a dot and the two-digit year of
            // dtStart, then a month-day-hour-minute stamp; a second export in the same minute
            // writes into the same folder.
            string sDir = Path.Combine(Path.Combine(Path.Combine(sBaseDir, "OPENFRMT"), sVat.Substring(0, 8) + "." + dtStart.ToString("yy")), dtNow.ToString("MMddHHmm"));
            Directory.CreateDirectory(sDir);
            // The last 15 digits of the tick count. The same key goes into A100, Z900 and A000,
            // which ties the two files together.
            string sKey = N(dtNow.Ticks % 1000000000000000L, 15);
            // Reset on each run. Only C100, D110 and D120 are counted, so the opening and closing
            // records get no INI count line.
            dicRecords = new Dictionary<string, int> { { "C100", 0 }, { "D110", 0 }, { "D120", 0 } };
            List<string> lst = new List<string>();
            // Each record number is the record's 1-based position in lst, taken as lst.Count + 1
            // just before it is added; A100 is always record 1.
            lst.Add("A100" + N(1, 9) + sVat + sKey + "&OF1.31&" + X("", 50));

            // The client is looked up under the parent item when the document's item has one
            // (iParentItemId > 0), otherwise under the document's own item. The left joins keep
            // documents with no client, with empty text fields. The range runs from dtStart's day
            // up to but not including dtEnd's day.
            DataTable dtH = dt("select H.*, ifnull(C.sFullName, '') as sClientName, ifnull(C.sAddress, '') as sAddress, ifnull(C.sTel1, '') as sTel1, ifnull(C.sID, '') as sClientVat"
                + " from InvoiceHeader H left join Items I on I.iItemId = H.iItemId"
                + " left join Clients C on C.iItemId = case when ifnull(I.iParentItemId, 0) > 0 then I.iParentItemId else H.iItemId end and C.iClientId = H.iClientId"
                + " where H.iItemId = @iItemId and date(H.dtCreated) >= date(@dtStart) and date(H.dtCreated) < date(@dtEnd) order by H.iInvoiceType, H.iInvoiceId", dtStart, dtEnd);
            foreach (DataRow h in dtH.Rows)
            {
                int iType = iDocType((eInvoiceType_t)Convert.ToInt32(h["iInvoiceType"]));
                // Kinds with no open-format code are not exported, and neither are their lines and
                // payments.
                if (iType == 0) continue;
                int iKey = Convert.ToInt32(h["iInvoiceInternalKey"]);
                string sDocNo = X(h["iInvoiceId"], 20);
                // A missing creation date falls back to the range start, and a missing value date
                // to the document date.
                DateTime dtDoc = h["dtCreated"] == DBNull.Value ? dtStart : Convert.ToDateTime(h["dtCreated"]);
                DateTime dtValue = h["dtValue"] == DBNull.Value ? dtDoc : Convert.ToDateTime(h["dtValue"]);
                decimal cAmount = Convert.ToDecimal(h["cAmount"] == DBNull.Value ? 0m : h["cAmount"]);
                decimal cVat = Convert.ToDecimal(h["cVat"] == DBNull.Value ? 0m : h["cVat"]);
                decimal cDiscount = Convert.ToDecimal(h["cDiscount"] == DBNull.Value ? 0m : h["cDiscount"]);
                // Only credit documents (330) get their amounts negated; the sign is the first
                // character of each amount field.
                decimal cSign = iType == 330 ? -1 : 1;
                // A document whose bStatus is false is flagged cancelled with "1"; a null status
                // counts as not cancelled.
                bool bCanceled = h["bStatus"] != DBNull.Value && !Convert.ToBoolean(h["bStatus"]);
                // With cAmount 117, cVat 17 and cDiscount 10, the record holds 110 before
                // discount, 10 discount, 100 after discount, 17 VAT and 117 total, all negated for
                // a credit.
                lst.Add("C100" + N(lst.Count + 1, 9) + sVat + N(iType, 3) + sDocNo + D(dtDoc) + dtDoc.ToString("HHmm")
                    + X(h["sClientName"], 50) + X(h["sAddress"], 50) + X("", 10) + X("", 30) + X("", 8) + X("", 30) + X("IL", 2) + X(h["sTel1"], 15) + X(h["sClientVat"], 9)
                    + D(dtValue) + A(0, 15) + X("", 3) + A(cSign * (cAmount - cVat + cDiscount), 15) + A(cSign * cDiscount, 15) + A(cSign * (cAmount - cVat), 15)
                    + A(cSign * cVat, 15) + A(cSign * cAmount, 15) + A(0, 12) + X(h["iClientId"], 15) + X("", 10) + (bCanceled ? "1" : " ") + D(dtDoc) + X("", 7) + X("", 9) + N(iKey, 7) + X("", 13));
                dicRecords["C100"]++;

                // The line and payment queries embed the key in the text, so dt binds only
                // @iItemId and the range plays no part.
                DataTable dtL = dt("select * from InvoiceLines where iItemId = @iItemId and iInvoiceInternalKey = " + iKey + " order by iLineId", dtStart, dtEnd);
                int iLine = 0;
                foreach (DataRow l in dtL.Rows)
                {
                    // A missing quantity counts as 1.
                    decimal cQty = Convert.ToDecimal(l["iQty"] == DBNull.Value ? 1 : l["iQty"]);
                    decimal cLine = Convert.ToDecimal(l["cLineAmount_NoVat"] == DBNull.Value ? 0m : l["cLineAmount_NoVat"]);
                    decimal cUnit = Convert.ToDecimal(l["cUnitPrice"] == DBNull.Value ? 0m : l["cUnitPrice"]);
                    decimal cLineVat = Convert.ToDecimal(l["cVat"] == DBNull.Value ? 0m : l["cVat"]);
                    // A multiplies the quantity by 100 again, so it is written times 10,000: a
                    // quantity of 2 is "+0000000000020000". The VAT rate is line VAT over net
                    // times 10,000, so 17 on 100 gives "1700", and a zero net gives 0 without
                    // dividing. A base document id is written only when above 0.
                    lst.Add("D110" + N(lst.Count + 1, 9) + sVat + N(iType, 3) + sDocNo + N(++iLine, 4) + N(Convert.ToInt32(l["iBaseDocType"] == DBNull.Value ? 0 : l["iBaseDocType"]), 3)
                        + X(Convert.ToInt32(l["iBaseDocId"] == DBNull.Value ? 0 : l["iBaseDocId"]) > 0 ? l["iBaseDocId"] : "", 20) + "1" + X(l["iItemInternalKey"], 20) + X(l["sDesc"], 30)
                        + X("", 50) + X("", 30) + X("", 20) + A(cSign * cQty * 100, 17) + A(cUnit, 15) + A(cSign * Convert.ToDecimal(l["cDiscount"] == DBNull.Value ? 0m : l["cDiscount"]), 15)
                        + A(cSign * cLine, 15) + N((long)Math.Round(cLine == 0 ? 0 : cLineVat / cLine * 100 * 100), 4) + X("", 7) + D(dtDoc) + N(iKey, 7) + X("", 7) + X("", 21));
                    dicRecords["D110"]++;
                }

                DataTable dtT = dt("select * from InvoiceTender where iItemId = @iItemId and iInvoiceInternalKey = " + iKey + " order by iLineId", dtStart, dtEnd);
                // Payment line numbers restart at 1 for each document, as the item lines do.
                iLine = 0;
                foreach (DataRow t in dtT.Rows)
                {
                    int iTender = Convert.ToInt32(t["iTenderId"] == DBNull.Value ? 0 : t["iTenderId"]);
                    // Tender ids from Cash through Vauchers are written as their own number, any
                    // other id as "9".
                    string sPayType = iTender >= (int)eTenderType_t.Cash && iTender <= (int)eTenderType_t.Vauchers ? iTender.ToString() : "9";
                    // Payments are not multiplied by cSign, unlike the document and line amounts.
                    decimal cPaid = Convert.ToDecimal(t["cLineAmount"] == DBNull.Value ? 0m : t["cLineAmount"]);
                    lst.Add("D120" + N(lst.Count + 1, 9) + sVat + N(iType, 3) + sDocNo + N(++iLine, 4) + sPayType + X("", 10) + X("", 10) + X("", 15) + X("", 10)
                        + D(dtValue) + A(cPaid, 15) + "0" + X(t["sDesc"], 20) + "0" + X("", 7) + D(dtDoc) + N(iKey, 7) + X("", 60));
                    dicRecords["D120"]++;
                }
            }
            // Z900 counts itself: after A100, one C100 and two D110 it is record 5 and states a
            // total of 5.
            lst.Add("Z900" + N(lst.Count + 1, 9) + sVat + sKey + "&OF1.31&" + N(lst.Count + 1, 15) + X("", 50));

            Encoding enc;
            // The Windows-1255 Hebrew code page is used when the runtime provides it, otherwise
            // UTF-8 without a byte order mark.
            try { enc = Encoding.GetEncoding(1255); }
            catch { enc = new UTF8Encoding(false); }
            // WriteAllLines replaces any file of the same name in the folder.
            File.WriteAllLines(Path.Combine(sDir, "BKMVDATA.TXT"), lst.ToArray(), enc);

            List<string> lstIni = new List<string>();
            // The record total is that of BKMVDATA.TXT, A100 and Z900 included. The path field is
            // cut to 50 characters. The period ends the day before dtEnd, since dtEnd itself is
            // excluded.
            lstIni.Add("A000" + X("", 5) + N(lst.Count, 15) + sVat + sKey + "&OF1.31&" + N(0, 8) + X("MidaLia", 20) + X(Application.ProductVersion, 20) + N(0, 9) + X("MidaLia", 20)
                + "2" + X(sDir, 50) + "0" + "0" + sVat + N(0, 9) + X("", 10) + X(sBusinessName, 50) + X("", 50) + X("", 10) + X("", 30) + X("", 8) + dtStart.ToString("yyyy")
                + D(dtStart) + D(dtEnd.AddDays(-1)) + D(dtNow) + dtNow.ToString("HHmm") + "0" + "1" + X("", 20) + "ILS" + "0" + X("", 46));
            // One line per counted kind: the four-character kind followed by its count in 15
            // digits.
            foreach (KeyValuePair<string, int> kv in dicRecords) lstIni.Add(kv.Key + N(kv.Value, 15));
            File.WriteAllLines(Path.Combine(sDir, "INI.TXT"), lstIni.ToArray(), enc);
            return sDir;
        }

        /// <summary>The gaps in the numbering of each kind of document (of the invoice item): the kind and the missing numbers' range.</summary>
        public DataTable dtContinuityGaps()
        {
            // Named "Table" so that, inside the "NewDataSet" set built below, its XML has the same
            // shape as the other reports.
            DataTable dtGaps = new DataTable("Table");
            dtGaps.Columns.Add("iInvoiceType", typeof(int));
            dtGaps.Columns.Add("iFrom", typeof(int));
            dtGaps.Columns.Add("iTo", typeof(int));
            // The SQL names no dates, so dt drops them and every document of the item is read. The
            // ordering puts each numbering series (kind and iHPIndex) in consecutive rows.
            DataTable dtIds = dt("select iInvoiceType, iHPIndex, iInvoiceId from InvoiceHeader where iItemId = @iItemId order by iInvoiceType, iHPIndex, iInvoiceId", DateTime.Today, DateTime.Today);
            // Each row is compared with the one before it, so fewer than two rows give no gaps.
            for (int i = 1; i < dtIds.Rows.Count; i++)
            {
                DataRow p = dtIds.Rows[i - 1], r = dtIds.Rows[i];
                // A change of kind or iHPIndex starts a new series, and the jump between two
                // series is not a gap.
                if (!Equals(p["iInvoiceType"], r["iInvoiceType"]) || !Equals(p["iHPIndex"], r["iHPIndex"])) continue;
                int iPrev = Convert.ToInt32(p["iInvoiceId"]), iCurr = Convert.ToInt32(r["iInvoiceId"]);
                // Ids 7 then 10 give the gap 8 to 9; equal or consecutive ids give none.
                if (iCurr > iPrev + 1) dtGaps.Rows.Add(Convert.ToInt32(r["iInvoiceType"]), iPrev + 1, iCurr - 1);
            }
            return dtGaps;
        }

        public void ContinuityLineIdCheck()
        {
            DataTable dtGaps = dtContinuityGaps();
            // With no gaps only a translated OK message is shown, not a report.
            if (dtGaps.Rows.Count == 0)
            {
                CMsg.Show(_Token, _mdb.Translate("OK", _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            DataSet ds = new DataSet("NewDataSet");
            ds.Tables.Add(dtGaps);
            Show("CheckLineIdContinuity", ds.GetXml());
        }

        /// <summary>The documents' count and totals per kind, for a range asked.</summary>
        public void DataPeletDocsTotal()
        {
            frmChooseRange f = new frmChooseRange(_Token, _mdb);
            if (f.ShowDialog() != DialogResult.OK) return;
            Show("PeletDocsTotal", xmlDocsTotal(f.dtStart, f.dtEnd));
        }

        public string xmlDocsTotal(DateTime dtStart, DateTime dtEnd)
        {
            // Grouped per internal kind over the same day range as the export; the sums are the
            // header values as stored, with no sign change.
            DataTable dtT = dt("select iInvoiceType, count(*) as iDocs, sum(cAmount) as cAmount, sum(cVat) as cVat from InvoiceHeader"
                + " where iItemId = @iItemId and date(dtCreated) >= date(@dtStart) and date(dtCreated) < date(@dtEnd) group by iInvoiceType order by iInvoiceType", dtStart, dtEnd);
            // Adds the open-format code next to each kind, 0 for kinds that are not exported.
            dtT.Columns.Add("iDocType", typeof(int));
            foreach (DataRow r in dtT.Rows) r["iDocType"] = iDocType((eInvoiceType_t)Convert.ToInt32(r["iInvoiceType"]));
            dtT.TableName = "Table";
            // The DataSet always exists here, since dt returns a table that belongs to one.
            dtT.DataSet.DataSetName = "NewDataSet";
            return dtT.DataSet.GetXml();
        }

        /// <summary>The rows of one table (ePelet) for a range asked.</summary>
        public void DataPelet(int iPelet)
        {
            frmChooseRange f = new frmChooseRange(_Token, _mdb);
            if (f.ShowDialog() != DialogResult.OK) return;
            // The title is the enum name, translated in Show.
            Show(((ePelet)iPelet).ToString(), xmlPelet((ePelet)iPelet, f.dtStart, f.dtEnd));
        }

        public string xmlPelet(ePelet e, DateTime dtStart, DateTime dtEnd)
        {
            string sSql = "";
            // Document tables are filtered on the invoice item and the creation day.
            string sHeaderInRange = " H.iItemId = @iItemId and date(H.dtCreated) >= date(@dtStart) and date(H.dtCreated) < date(@dtEnd)";
            // Order tables are filtered on the token's item, written into the text, and on the
            // order's start day, so dt binds only the two dates.
            string sOrderInRange = " O.iItemId = " + _Token.iItemId + " and date(O.dtStart) >= date(@dtStart) and date(O.dtStart) < date(@dtEnd)";
            switch (e)
            {
                case ePelet.InvoiceDocHeader:
                    sSql = "select H.* from InvoiceHeader H where" + sHeaderInRange + " order by H.iInvoiceType, H.iInvoiceId";
                    break;
                case ePelet.InvoiceDocLines:
                    sSql = "select H.iInvoiceType, H.iInvoiceId, L.* from InvoiceLines L inner join InvoiceHeader H on H.iItemId = L.iItemId and H.iInvoiceInternalKey = L.iInvoiceInternalKey where" + sHeaderInRange + " order by H.iInvoiceType, H.iInvoiceId, L.iLineId";
                    break;
                case ePelet.InvoiceTenderLines:
                    sSql = "select H.iInvoiceType, H.iInvoiceId, T.* from InvoiceTender T inner join InvoiceHeader H on H.iItemId = T.iItemId and H.iInvoiceInternalKey = T.iInvoiceInternalKey where" + sHeaderInRange + " order by H.iInvoiceType, H.iInvoiceId, T.iLineId";
                    break;
                case ePelet.Orders:
                    sSql = "select O.* from Orders O where" + sOrderInRange + " order by O.dtStart, O.iOrderId";
                    break;
                case ePelet.OrderLines:
                    // Lines and adds belong to an order through item, order id and line type
                    // together.
                    sSql = "select R.* from Reservations R inner join Orders O on O.iItemId = R.iItemId and O.iOrderId = R.iOrderId and O.iLineType = R.iLineType where" + sOrderInRange + " order by R.iOrderId, R.iLineId";
                    break;
                case ePelet.OrdersAdds:
                    sSql = "select A.* from Adds A inner join Orders O on O.iItemId = A.iItemId and O.iOrderId = A.iOrderId and O.iLineType = A.iLineType where" + sOrderInRange + " order by A.iOrderId, A.iLineId";
                    break;
                case ePelet.CashRegRibbon:
                    sSql = "select C.* from CashRegisterHistory C where C.iItemId = @iItemId and date(C.dtCreated) >= date(@dtStart) and date(C.dtCreated) < date(@dtEnd) order by C.dtCreated";
                    break;
            }
            DataTable dtRows = dt(sSql, dtStart, dtEnd);
            dtRows.TableName = "Table";
            dtRows.DataSet.DataSetName = "NewDataSet";
            return dtRows.DataSet.GetXml();
        }

        /// <summary>
        /// Opens a print-type HTML window that renders the XML through Rpt.xsl with Excel export
        /// on. The window is shown modeless, so the method returns at once.
        /// </summary>
        private void Show(string sTitle, string sXml)
        {
            GarbeZa.frmSimpleHtml F = new GarbeZa.frmSimpleHtml(_Token);
            F.sTitle = _mdb.Translate(sTitle, _Token.eLang);
            F.sXslPath = XslFactory.XmlXslPath(_Token, _mdb, _Token.eLang, "Rpt.xsl");
            F.sXML = sXml;
            F.eType = eSimpleHtml_t.eSimpleHtml_Print;
            F.bXlsExport = true;
            F.LoadHtml(0, 0, _mdb);
            F.bIsNotDialog = true;
            F.Show();
        }
    }
}
