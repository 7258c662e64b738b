/*
 * Builds a coupon-use report as XML, clears the statistics upkeep request, and shows the
 * bookkeeping MOVEIN file in a read-only window. The two public xmlRptCouponLines overloads differ
 * only in their filter. Each passes a pair of SQL conditions and one parameter to the private
 * builder. The builder unions room lines with extras, fills a DataSet and turns each row into a
 * Table element under a short header. CShowMoveIn resolves the file path first, then Run reads the
 * file in the configured encoding or the default one.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using EZdb;
using EZMisc;

namespace MidaLia
{
    /// <summary>Reports the main window builds itself (coupons' use) and its statistics upkeep.</summary>
    public static class EZReports
    {
        /// <summary>The lines (room lines and extras) that used the coupon number, as NewDataSet/Table rows under sHeader.</summary>
        public static string xmlRptCouponLines(bool bHeadOffice, CInfoToken Token, CMdb mdb, short iLang, int iTokenLang, string sHeader, short iItemId, int iOriginId, string sCouponNumber)
        {
            // A null coupon number becomes empty text, so the parameter always has a value; the
            // same @sCouponNo is named in both the room-line half (RLL) and the extras half (A).
            return xmlRptCouponLines(bHeadOffice, Token, mdb, iLang, sHeader, iItemId, "RLL.sCouponNo = @sCouponNo", "A.sCouponNo = @sCouponNo",
                new EzSqlParam(SqlDbType.NVarChar, sCouponNumber ?? "", "@sCouponNo"));
        }

        /// <summary>The lines (room lines and extras) of the client's orders that used a coupon.</summary>
        public static string xmlRptCouponLines(bool bHeadOffice, CInfoToken Token, CMdb mdb, short iLang, int iTokenLang, string sHeader, short iItemId, int iClientId)
        {
            // Both halves filter on O.iClientId, because each half of the union joins Orders as O.
            return xmlRptCouponLines(bHeadOffice, Token, mdb, iLang, sHeader, iItemId, "O.iClientId = @iClientId", "O.iClientId = @iClientId",
                new EzSqlParam(SqlDbType.Int, iClientId, "@iClientId"));
        }

        /// <summary>
        /// sResFilter is appended to the room-line half and sAddsFilter to the extras half. Each
        /// must use that half's aliases and may name pFilter's parameter.
        /// </summary>
        private static string xmlRptCouponLines(bool bHeadOffice, CInfoToken Token, CMdb mdb, short iLang, string sHeader, short iItemId, string sResFilter, string sAddsFilter, EzSqlParam pFilter)
        {
            // Item 0: all the items of the chain (or the token's item).
            string sItems = iItemId > 0 ? "= @iItemId" : (bHeadOffice ? "in (select I.iItemId from Items I where I.iItemId = @iParentItemId or I.iParentItemId = @iParentItemId)" : "= @iTokenItemId");
            // Room lines count as quantity 1 at the reservation's price and start date; extras
            // carry their own quantity and use dtValue when set, else dtStart. Only lines with a
            // coupon id above 0 in orders whose status is null or above 0 are taken, and extras
            // also need a line status of 1 or null. "order by 3" sorts the whole union by that
            // date column.
            string sSql =
                "select R.iItemId, R.iOrderId, R.dtStart, ifnull(S.sName, '') as sDesc, RLL.sCouponNo, ifnull(CT.sDesc, '') as sCouponDesc, 1 as iQty, R.cPrice,"
                + " ifnull(RLL.bCouponRecieved, 0) as bCouponRecieved, ifnull(C.sFullName, '') as sFullName"
                + " from ResLinesLines RLL inner join Reservations R on R.iItemId = RLL.iItemId and R.iLineId = RLL.iReservationLineId"
                + " inner join Orders O on O.iItemId = R.iItemId and O.iOrderId = R.iOrderId and O.iLineType = R.iLineType"
                + " left join SubItems S on S.iItemId = R.iItemId and S.iSubItemId = R.iSubItemId"
                + " left join CouponTypes CT on CT.iItemId = R.iItemId and CT.iCouponId = RLL.iCouponId"
                + " left join Clients C on C.iItemId = @iParentItemId and C.iClientId = O.iClientId"
                + " where R.iItemId " + sItems + " and ifnull(RLL.iCouponId, 0) > 0 and ifnull(O.iStatus, 1) > 0 and " + sResFilter
                + " union all "
                + "select A.iItemId, A.iOrderId, ifnull(A.dtValue, A.dtStart), ifnull(E.sDesc, ''), A.sCouponNo, ifnull(CT.sDesc, ''), A.iQty, A.cPrice,"
                + " ifnull(A.bCouponRecieved, 0), ifnull(C.sFullName, '')"
                + " from Adds A inner join Orders O on O.iItemId = A.iItemId and O.iOrderId = A.iOrderId and O.iLineType = A.iLineType"
                + " left join ItemExtrasPriceList E on E.iItemId = A.iItemId and E.iExtraId = A.iExtraId"
                + " left join CouponTypes CT on CT.iItemId = A.iItemId and CT.iCouponId = A.iCouponId"
                + " left join Clients C on C.iItemId = @iParentItemId and C.iClientId = O.iClientId"
                + " where A.iItemId " + sItems + " and ifnull(A.iCouponId, 0) > 0 and ifnull(A.iLineStatus, 1) = 1 and ifnull(O.iStatus, 1) > 0 and " + sAddsFilter
                + " order by 3";
            List<EzSqlParam> p = new List<EzSqlParam> { pFilter, new EzSqlParam(SqlDbType.SmallInt, iItemId, "@iItemId"),
                new EzSqlParam(SqlDbType.SmallInt, Token.iParentItemId, "@iParentItemId"), new EzSqlParam(SqlDbType.SmallInt, Token.iItemId, "@iTokenItemId") };
            // Keeps only the parameters whose name appears in the SQL text. For example, with
            // iItemId 0 outside head office, sItems names @iTokenItemId, so @iItemId is dropped.
            // @iParentItemId always stays because both Clients joins name it.
            p.RemoveAll(x => !System.Text.RegularExpressions.Regex.IsMatch(sSql, x.sName + @"\b"));
            DataSet ds = mdb.Fill(sSql, p.ToArray());

            XmlDocument xmlDoc = new XmlDocument();
            XmlElement root = xmlDoc.CreateElement("NewDataSet");
            xmlDoc.AppendChild(root);
            // sHeader, iLang and dtNow come first under the root, ahead of any Table rows.
            Add(root, "sHeader", sHeader);
            Add(root, "iLang", iLang.ToString());
            Add(root, "dtNow", EldeTro.dt.Now().ToShortDateString());
            // A null DataSet still yields a document holding only these header elements.
            if (ds != null)
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    XmlElement line = xmlDoc.CreateElement("Table");
                    root.AppendChild(line);
                    // Each column becomes a child element named after the column. DateTime values
                    // keep only the short date; other values use ToString, so DBNull becomes empty
                    // text.
                    foreach (DataColumn dc in ds.Tables[0].Columns)
                        Add(line, dc.ColumnName, dr[dc] is DateTime ? ((DateTime)dr[dc]).ToShortDateString() : dr[dc].ToString());
                }
            return xmlDoc.OuterXml;
        }

        /// <summary>
        /// The value goes in as a text node, so markup characters in sValue are escaped on output
        /// rather than parsed.
        /// </summary>
        private static void Add(XmlElement parent, string sName, string sValue)
        {
            XmlElement e = parent.OwnerDocument.CreateElement(sName);
            e.AppendChild(parent.OwnerDocument.CreateTextNode(sValue));
            parent.AppendChild(e);
        }

        /// <summary>
        /// The upkeep asked by the item's tblStatistics_NeedInit: the old statistics table is gone
        /// (the statistics are computed from the orders each time), so only the request is cleared.
        /// </summary>
        public static bool Upd_tblStatistics(short iItemId, CInfoToken Token, CMdb mdb, bool bAll, Form1 Frm)
        {
            // Only the item's request flag is written, with the text form of false; the result is
            // whatever SetParam returns.
            return mdb.SetParam(iItemId, "tblStatistics_NeedInit", false.ToString());
        }
    }

    /// <summary>
    /// Shows the last bookkeeping export's MOVEIN file (MOVEIN.DOC, or MOVEIN.DAT for DOS) from the
    /// invoice item's export folder (sHashExportDir), in its encoding (MOVEIN_Encoding).
    /// </summary>
    public class CShowMoveIn
    {
        private CInfoToken _Token;
        private CMdb _mdb;

        public CShowMoveIn(CInfoToken a_Token, CMdb a_mdb)
        {
            _Token = a_Token;
            _mdb = a_mdb;
        }

        public string sPath
        {
            get
            {
                // Backslashes in the stored folder become the platform separator. A missing
                // parameter gives an empty folder, so the file name is resolved relative to the
                // current directory.
                string sDir = (_mdb.GetParam(_Token.iInvoiceItemId, "sHashExportDir") ?? "").Replace('\\', Path.DirectorySeparatorChar);
                string sDoc = Path.Combine(sDir, "MOVEIN.DOC");
                // MOVEIN.DOC wins when it exists; otherwise the MOVEIN.DAT path is returned
                // whether or not that file exists.
                return File.Exists(sDoc) ? sDoc : Path.Combine(sDir, "MOVEIN.DAT");
            }
        }

        public void Run()
        {
            string sFile = sPath;
            // Checked again because sPath can return a .DAT path that is absent; the message shows
            // that path.
            if (!File.Exists(sFile))
            {
                CalvoNix.CMsg.Show(_Token, _mdb.Translate("File not found", _Token.eLang) + ": " + sFile, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            Encoding enc = Encoding.Default;
            try
            {
                string sEnc = _mdb.GetParam(_Token.iInvoiceItemId, "MOVEIN_Encoding");
                // An unknown encoding name makes GetEncoding throw; the empty catch then leaves
                // Encoding.Default in place.
                if (!string.IsNullOrEmpty(sEnc)) enc = Encoding.GetEncoding(sEnc);
            }
            catch { }
            Form f = new Form { Text = sFile, ClientSize = new Size(800, 560), StartPosition = FormStartPosition.CenterParent };
            // The whole file is read into an unwrapped, monospace, read-only text box, and
            // ShowDialog blocks until the window is closed.
            f.Controls.Add(new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false, Dock = DockStyle.Fill, Font = new Font(FontFamily.GenericMonospace, 9), Text = File.ReadAllText(sFile, enc) });
            f.ShowDialog();
        }
    }
}
