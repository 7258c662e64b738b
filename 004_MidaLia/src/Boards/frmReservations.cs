using System;

using EldeTro;

namespace MidaLia
{
    /// <summary>
    /// The reservations calendar: the reservations of a date in the reservation-centre mode of
    /// GarbeZa.CData.xmlReservationList, through ReservationList.xsl. The months calendar of the
    /// page calls Item_Click("Cell;yyyy-MM-dd") to choose the date; "Order;iItemId;iOrderId;iLineType"
    /// opens the reservation and "NewOrder;iSubItemId" a new one on the date.
    /// </summary>
    public class frmReservations : frmBoardBase
    {
        public frmReservations(CSettings a_Settings) : base(a_Settings, a_Settings.Token, a_Settings.mdb, "ReservationList.xsl")
        {
            Name = "frmReservations";
        }

        protected override string BuildXml()
        {
            return GarbeZa.CData.xmlReservationList(_Token, _mdb, _Token.bHeadOffice, _Token.iItemId, 0, 0, _dtDate, _Token.eLang, false, 0,
                0, 0, 0, 1, _Token.iParentItemId, _mdb.GetParam("sReceptionFormat_SortBy"), false);
        }

        public void Item_Click(string sId)
        {
            bt_Click(sId.Replace("Cell;", "GDate;"));
        }

        protected override void Command(string[] ss)
        {
            switch (ss[0])
            {
                case "Order":
                    OpenOrder(Convert.ToInt16(ss[1]), Convert.ToInt32(ss[2]), ss.Length > 3 ? (eOrderLineType_t)Convert.ToInt32(ss[3]) : eOrderLineType_t.Reservation);
                    break;
                case "NewOrder":
                    GarbeZa.frmOrder frm = new GarbeZa.frmOrder(_Token.iItemId, Convert.ToInt32(ss[1]), _dtDate, _Token, _mdb);
                    frm.ShowDialog(this);
                    RefreshDisplay();
                    break;
            }
        }
    }
}
