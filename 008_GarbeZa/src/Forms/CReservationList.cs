using System;
using System.Data;
using System.Windows.Forms;
using EZdb;
using EZMisc;

namespace GarbeZa.Forms
{
    /// <summary>
    /// The room lines FindRoom lists (Reservations, iLineType 0, open): those checking in on a date
    /// (mode 1), checking out (mode 2, the date of the last night) or staying (mode 3), narrowed by
    /// order, client and room. Each row's first column sId is "Res;iItemId;iOrderId;iResLineId",
    /// the id ReservationList.xsl gives the row and a click sends back to Click.
    /// </summary>
    public class CReservationList
    {
        private WebBrowser _webBrowser;
        private CMdb _mdb;
        private CInfoToken _Token;

        public short iItemId;
        public int iOrderId;
        public short iResLineId;

        public CReservationList(WebBrowser a_webBrowser, CMdb a_mdb, CInfoToken a_Token)
        {
            _webBrowser = a_webBrowser;
            _mdb = a_mdb;
            _Token = a_Token;
        }

        /// <summary>The lines as NewDataSet/Table XML. With bHeadOffice the lines of the item's branches too.</summary>
        public string sXml(bool bHeadOffice, DateTime dtDate, short iMode, int a_iOrderId, int iClientId, int iRoomId, int iSubItemId)
        {
            string sSql = "select 'Res;' || R.iItemId || ';' || R.iOrderId || ';' || R.iResLineId as sId, R.iOrderId, R.iResLineId, C.sFullName, N.sRoomName, R.dtStart, R.dtEnd, R.iAdults, R.iChilds, R.iRoomId"
                + " from Reservations as R left join Clients as C on C.iItemId = R.iItemId and C.iClientId = R.iClientId"
                + " left join tblSIRoomsNames as N on N.iItemId = R.iItemId and N.iRoomId = R.iRoomId"
                + " where (R.iItemId = @iItemId" + (bHeadOffice ? " or R.iParentItemId = @iItemId)" : ")")
                + " and R.iLineType = 0 and R.iStatus = 1 and R.iLineStatus = 1";
            switch (iMode)
            {
                case 1: sSql += " and datediff(day, R.dtStart, @dtDate) = 0"; break;
                case 2: sSql += " and datediff(day, R.dtEnd, @dtDate) = 0"; break;
                default: sSql += " and datediff(day, R.dtStart, @dtDate) >= 0 and datediff(day, @dtDate, R.dtEnd) >= 0"; break;
            }
            if (a_iOrderId > 0) sSql += " and R.iOrderId = @iOrderId";
            if (iClientId > 0) sSql += " and R.iClientId = @iClientId";
            if (iRoomId > 0) sSql += " and R.iRoomId = @iRoomId";
            if (iSubItemId > 0) sSql += " and R.iSubItemId = @iSubItemId";
            sSql += " order by N.sRoomName, R.iOrderId, R.iResLineId";
            DataSet ds = _mdb.Fill(sSql, new EzSqlParam[] {
                new EzSqlParam(SqlDbType.SmallInt, _Token.iItemId, "@iItemId"),
                new EzSqlParam(SqlDbType.DateTime, dtDate.Date, "@dtDate"),
                new EzSqlParam(SqlDbType.Int, a_iOrderId, "@iOrderId"),
                new EzSqlParam(SqlDbType.Int, iClientId, "@iClientId"),
                new EzSqlParam(SqlDbType.Int, iRoomId, "@iRoomId"),
                new EzSqlParam(SqlDbType.Int, iSubItemId, "@iSubItemId") });
            if (ds == null)
                ds = new DataSet();
            ds.DataSetName = "NewDataSet";
            return ds.GetXml();
        }

        /// <summary>Keeps the clicked line (iItemId, iOrderId, iResLineId) and marks its row on the page.</summary>
        public void Click(string sId)
        {
            string[] s = sId.Split(';');
            iItemId = Convert.ToInt16(s[1]);
            iOrderId = Convert.ToInt32(s[2]);
            iResLineId = Convert.ToInt16(s[3]);
            if (_webBrowser.Document != null)
            {
                HtmlElement oRow = _webBrowser.Document.GetElementById(sId);
                if (oRow != null)
                    oRow.SetAttribute("className", "Selected");
            }
        }
    }
}
