using System;
using System.Data;

using EZdb;

namespace MidaLia
{
    /// <summary>
    /// The workers' schedule (CWorkersSchedulerBoard): the working hours booked for a worker over
    /// a week from the shown date, in time slots, with the list of workers in the header, through
    /// WorkersSchedulerBoard.xsl. ddl_Change("ddlWorkers;iWorkerId") chooses a worker of the item.
    /// </summary>
    public class WorkersSchedulerBoard : frmBoardBase
    {
        private CWorkersSchedulerBoard _Board;
        private short _iWorkerItemId;
        private int _iWorkerId = 0;

        public WorkersSchedulerBoard(CSettings a_Settings, CMdb a_mdb) : base(a_Settings, a_Settings.Token, a_mdb, "WorkersSchedulerBoard.xsl")
        {
            Name = "WorkersSchedulerBoard";
            _iWorkerItemId = _Token.iItemId;
            _Board = new CWorkersSchedulerBoard(_Token, _mdb);
            _Board.iStartWorkingHours = ParamInt("iStartWorkingHours", 10, 0);
            _Board.iDayDuration = ParamInt("iDayDuration", 10, 1);
            _Board.iActvInterval = ParamInt("iActvInterval", 60, 1);
        }

        /// <summary>The worker whose schedule is shown (0: none).</summary>
        public void SetWorker(short iItemId, int iWorkerId)
        {
            _iWorkerItemId = iItemId;
            _iWorkerId = iWorkerId;
            RefreshDisplay();
        }

        protected override int iDaysStep { get { return 7; } }

        protected override string BuildXml()
        {
            _Board.dtStart = _dtDate;
            _Board.dtEnd = _dtDate.AddDays(6);
            _Board.iWorkerItemId = _iWorkerItemId;
            _Board.iWorkerId = _iWorkerId;
            DataSet dsWorkers = _mdb.Fill("select iItemId, iWorkerId, sName from ServiceWorkers where iItemId = @iItemId and bActive = 1 order by sName",
                new EzSqlParam[] { new EzSqlParam(SqlDbType.SmallInt, _Token.iItemId, "@iItemId") });
            return JoinXml(_Board.sXmlHeader(dsWorkers), _Board.sXml());
        }

        public void ddl_Change(string sId)
        {
            string[] ss = sId.Split(';');
            if (ss[0] == "ddlWorkers")
                SetWorker(_Token.iItemId, Convert.ToInt32(ss[1]));
        }
    }
}
