using System;

using EldeTro;

namespace MidaLia
{
    /// <summary>
    /// Reception: the arrivals, departures and stays of a date (GarbeZa.CData.xmlReservationList in
    /// its detailed mode) through ReservationList.xsl. The page's "Filter;n" shows all (0),
    /// arrivals (1), departures (2) or stays (4); "Order;iItemId;iOrderId" opens the reservation.
    /// The sort and the room-status rule are the parameters sReceptionFormat_SortBy and
    /// bReception_ConsiderRoomStatus.
    /// </summary>
    public class Reception : frmBoardBase
    {
        private short _iFilter = 0;

        public Reception(CSettings a_Settings) : base(a_Settings, a_Settings.Token, a_Settings.mdb, "ReservationList.xsl")
        {
            Name = "Reception";
        }

        /// <summary>0 all, 1 arrivals, 2 departures, 4 stays.</summary>
        public short iFilter { get { return _iFilter; } set { _iFilter = value; RefreshDisplay(); } }

        public void RefreshLists()
        {
            RefreshDisplay();
        }

        protected override string BuildXml()
        {
            return GarbeZa.CData.xmlReservationList(_Token, _mdb, _Token.bHeadOffice, _Token.iItemId, 0, 0, _dtDate, _Token.eLang, false, _iFilter,
                0, 0, 0, 0, _Token.iParentItemId, _mdb.GetParam("sReceptionFormat_SortBy"), _mdb.GetParam("bReception_ConsiderRoomStatus") == true.ToString());
        }

        protected override void Command(string[] ss)
        {
            switch (ss[0])
            {
                case "Filter":
                    iFilter = Convert.ToInt16(ss[1]);
                    break;
                case "Order":
                    OpenOrder(Convert.ToInt16(ss[1]), Convert.ToInt32(ss[2]), eOrderLineType_t.Reservation);
                    break;
            }
        }
    }
}
