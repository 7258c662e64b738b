using System;

using EldeTro;
using EZMisc;
using EZdb;

namespace MidaLia.Forms
{
    /// <summary>
    /// The planning board: the rooms and their stays over two weeks from the shown date
    /// (CRoomCalendar), through CalendarRooms_2.xsl; "Order;iItemId;iOrderId" opens a stay.
    /// </summary>
    public class PlanningBoard : frmBoardBase
    {
        public PlanningBoard(CInfoToken a_Token, CMdb a_mdb) : base(null, a_Token, a_mdb, "CalendarRooms_2.xsl")
        {
            Name = "PlanningBoard";
            Text = a_mdb.Translate("PlanningBoard", a_Token.eLang);
        }

        protected override int iDaysStep { get { return 14; } }

        protected override string BuildXml()
        {
            CRoomCalendar cal = new CRoomCalendar(_Token, _mdb, eRoomCalMode_t.Regular);
            cal.Init(_dtDate, ePeriod_t.TwoWeeks, eRoomCalMode_t.Regular);
            cal.Fill(_dtDate);
            return JoinXml(cal.GetXml_Header(ePeriod_t.TwoWeeks), cal.GetXml(ePeriod_t.TwoWeeks));
        }

        protected override void Command(string[] ss)
        {
            if (ss[0] == "Order")
                OpenOrder(Convert.ToInt16(ss[1]), Convert.ToInt32(ss[2]), eOrderLineType_t.Reservation);
        }
    }
}
