using System;

using EZdb;

namespace MidaLia.Forms
{
    /// <summary>
    /// The workers board (CWorkersBoard): the workers' activities of a day by time slot, with its
    /// header, through Activities_Matrix_Workers.xsl. ddl_Change("ddlDept;n") chooses the
    /// department. With bGetOut its caller shows it as the dialog of the workers' day (Form1Ext "btWorkersBoard").
    /// </summary>
    public class WorkersBoard : frmBoardBase
    {
        private CWorkersBoard _Board;
        private short _iDeptId = -1;

        public WorkersBoard(CSettings a_Settings, CMdb a_mdb, bool a_bGetOut) : base(a_Settings, a_Settings.Token, a_mdb, "Activities_Matrix_Workers.xsl")
        {
            Name = "WorkersBoard";
            _Board = new CWorkersBoard(_Token, _mdb);
            _Board.iStartWorkingHours = ParamInt("iStartWorkingHours", 10, 0);
            _Board.iDayDuration = ParamInt("iDayDuration", 10, 1);
            _Board.iActvInterval = ParamInt("iActvInterval", 60, 1);
        }

        protected override string BuildXml()
        {
            _Board.dtDate = _dtDate;
            return JoinXml(_Board.sXmlHeader(false), _Board.sXml(_iDeptId, false, 20, true));
        }

        public void ddl_Change(string sId)
        {
            string[] ss = sId.Split(';');
            if (ss[0] == "ddlDept")
                _iDeptId = Convert.ToInt16(ss[1]);
            RefreshDisplay();
        }
    }
}
