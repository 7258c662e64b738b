using System;

using EZMisc;
using EZdb;

namespace MidaLia.Forms
{
    /// <summary>
    /// The check-in / check-out board: the arrivals, departures and stays of the shown date
    /// (CStatRpts.RptCheckInOutStay), through Rpt.xsl; the main window redraws it when a
    /// replication brings data.
    /// </summary>
    public class CheckInOutBoard : frmBoardBase
    {
        public CheckInOutBoard(CInfoToken a_Token, CMdb a_mdb) : base(null, a_Token, a_mdb, "Rpt.xsl")
        {
            Name = "CheckInOutBoard";
            Text = a_mdb.Translate("CheckInOutBoard", a_Token.eLang);
        }

        protected override string BuildXml()
        {
            return CStatRpts.RptCheckInOutStay(_Token.bHeadOffice, _mdb, _Token.iItemId, _Token.iItemBranchId, Text, _dtDate, _Token.eLang);
        }
    }
}
