using System;
using System.Data;
using System.Xml;

using EldeTro;
using EZMisc;
using EZdb;

namespace MidaLia.Forms
{
    /// <summary>
    /// The activities shown as at an airport: today's activities that have not ended yet, by
    /// start time, with guest, room and worker (CActivitiesBoard_InMemoryList), through
    /// ActvAirPortBoard.xsl. While it is open the station is not suspended (bAirPortBoardOpen);
    /// the main window redraws it when activities change.
    /// </summary>
    public class ActvAirPortBoard : frmBoardBase
    {
        private CActivitiesBoard_InMemoryList _InMemoryList;

        public ActvAirPortBoard(CInfoToken a_Token, CMdb a_mdb) : base(null, a_Token, a_mdb, "ActvAirPortBoard.xsl")
        {
            Name = "ActvAirPortBoard";
            Text = a_mdb.Translate("ActvAirPortBoard", a_Token.eLang);
            _InMemoryList = new CActivitiesBoard_InMemoryList(_Token, _mdb);
            // The first drawing loads the activities; later ones reload when a replication or a change asks for it.
            _Token.MyPages.ActvAirPortBoard.bNeedRefreshDisply = true;
        }

        protected override void OnLoad(EventArgs e)
        {
            _Token.bAirPortBoardOpen = true;
            base.OnLoad(e);
        }

        protected override void OnFormClosed(System.Windows.Forms.FormClosedEventArgs e)
        {
            _Token.bAirPortBoardOpen = false;
            base.OnFormClosed(e);
        }

        protected override string BuildXml()
        {
            DateTime dtNow = EldeTro.dt.Now();
            _InMemoryList.Fill(_Token.MyPages.ActvAirPortBoard.bNeedRefreshDisply);
            _Token.MyPages.ActvAirPortBoard.bNeedRefreshDisply = false;
            DataView dv = _InMemoryList.dv(_Token.bHeadOffice, _Token.iItemId, _dtDate, _dtDate.AddDays(1), -1, 0);
            dv.Sort = "dtStart";

            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("NewDataSet");
            doc.AppendChild(root);
            AddEl(doc, root, "dtDate", _dtDate.ToString("yyyy-MM-dd"));
            AddEl(doc, root, "sNow", dtNow.ToString("HH:mm"));
            foreach (DataRowView dr in dv)
            {
                DateTime dtEnd = Convert.ToDateTime(dr["dtEnd"]);
                if (_dtDate == dtNow.Date && dtEnd < dtNow)
                    continue;
                XmlElement el = doc.CreateElement("Table");
                root.AppendChild(el);
                AddEl(doc, el, "iItemId", dr["iItemId"].ToString());
                AddEl(doc, el, "iOrderId", dr["iOrderId"].ToString());
                AddEl(doc, el, "sStart", Convert.ToDateTime(dr["dtStart"]).ToString("HH:mm"));
                AddEl(doc, el, "sEnd", dtEnd.ToString("HH:mm"));
                AddEl(doc, el, "sActivityDesc", dr["sActivityDesc"].ToString());
                AddEl(doc, el, "sClientName", dr["sClientName"].ToString());
                AddEl(doc, el, "iRoomId", dr["iRoomId"].ToString());
                AddEl(doc, el, "sWorkerName", dr["sWorkerName"].ToString());
                AddEl(doc, el, "iRoomStatus", dr["iRoomStatus"].ToString());
                AddEl(doc, el, "iQty", dr["iQty"].ToString());
            }
            return doc.OuterXml;
        }
    }
}
