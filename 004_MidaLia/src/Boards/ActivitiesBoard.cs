using System;

using EldeTro;
using EZdb;

namespace MidaLia
{
    /// <summary>
    /// The activities board (CActivitiesBoard): the header and the board of a department for a day,
    /// a week or a month (the month as its summary), through Activities_Matrix.xsl. The page's
    /// ddl_Change("ddlDept;n") and ddl_Change("ddlPeriod;n") choose the department (-1 all) and
    /// the period; "Order;iItemId;iOrderId" opens the reservation of a booked cell.
    /// Not GalvaRix.ActivitiesBoard.ActivitiesBoard, the engine that builds the board's rows.
    /// </summary>
    public class ActivitiesBoard : frmBoardBase
    {
        private CActivitiesBoard _Board;
        private short _iDeptId = -1;
        private ePeriod_t _ePeriod = ePeriod_t.Daily;
        private bool _bForce = true;

        public ActivitiesBoard(CSettings a_Settings, CMdb a_mdb) : base(a_Settings, a_Settings.Token, a_mdb, "Activities_Matrix.xsl")
        {
            Name = "ActivitiesBoard";
            _Board = new CActivitiesBoard(_Token, _mdb);
            _Board.iStartWorkingHours = ParamInt("iStartWorkingHours", 10, 0);
            _Board.iDayDuration = ParamInt("iDayDuration", 10, 1);
            _Board.iActvInterval = ParamInt("iActvInterval", 15, 1);
        }

        protected override int iDaysStep
        {
            get { return _ePeriod == ePeriod_t.Weekly ? 7 : _ePeriod == ePeriod_t.Monthly ? 30 : 1; }
        }

        /// <summary>Draws the board again; bForce reloads the bookings even when no replication brought new ones.</summary>
        public void RefreshDisplay(bool bForce)
        {
            _bForce = bForce;
            RefreshDisplay();
            _bForce = true;
        }

        protected override string BuildXml()
        {
            _Board.ePeriod = _ePeriod;
            _Board.dtDate = _dtDate;
            if (_ePeriod == ePeriod_t.Monthly)
                return JoinXml(_Board.sXmlHeader(ePeriod_t.MonthSummary), _Board.xmlBoard_MonthSummary(_iDeptId, true, 20));
            return JoinXml(_Board.sXmlHeader(_ePeriod), _Board.xmlBoard(_iDeptId, _bForce));
        }

        public void ddl_Change(string sId)
        {
            string[] ss = sId.Split(';');
            if (ss[0] == "ddlDept")
            {
                _iDeptId = Convert.ToInt16(ss[1]);
                _Board.Clear_AfterDeptChanged();
            }
            else if (ss[0] == "ddlPeriod")
                _ePeriod = (ePeriod_t)Convert.ToInt32(ss[1]);
            RefreshDisplay();
        }

        protected override void Command(string[] ss)
        {
            if (ss[0] == "Order")
                OpenOrder(Convert.ToInt16(ss[1]), Convert.ToInt32(ss[2]), eOrderLineType_t.Reservation);
        }
    }
}
