using System;
using System.Data;
using EldeTro;
using EZdb;
using EZMisc;

namespace EZInvoice
{
    /// <summary>
    /// The cash-register report of a month (KupaRpt.xsl): the register's closures of that month of
    /// the current year (CashRegisterHistory rows of the Closure action). Del takes the month's
    /// closures back: on line (_Service set) they are sent again as no action, else they are
    /// deleted from the local database.
    /// </summary>
    public class CKupaRptHeader
    {
        public CMdb _mdb;
        public CWebService _Service;
        private short _iItemId;
        private DataSet _ds;

        public bool LoadFromDB(short iItemId, short iMonth)
        {
            _iItemId = iItemId;
            DateTime dtStart = new DateTime(dt.Now().Year, Math.Max((short)1, Math.Min((short)12, iMonth)), 1);
            _ds = _mdb.Fill("select iItemId, iLineId, iCashRegisterNo, iActionType, iUpdateBy, dtCreated, sValue from CashRegisterHistory"
                + " where iItemId = @iItemId and iActionType = @iActionType and dtCreated >= @dtStart and dtCreated < @dtEnd order by dtCreated",
                new EzSqlParam[] {
                    new EzSqlParam(SqlDbType.SmallInt, iItemId, "@iItemId"),
                    new EzSqlParam(SqlDbType.SmallInt, (short)GalvaRix.eCashRegHistory_ActionType_t.Closure, "@iActionType"),
                    new EzSqlParam(SqlDbType.DateTime, dtStart, "@dtStart"),
                    new EzSqlParam(SqlDbType.DateTime, dtStart.AddMonths(1), "@dtEnd") });
            return _ds != null;
        }

        public bool Del()
        {
            if (_ds == null) return false;
            bool bOk = true;
            foreach (DataRow dr in _ds.Tables[0].Rows)
            {
                int iLineId = Convert.ToInt32(dr["iLineId"]);
                if (_Service != null)
                {
                    bOk &= _Service.InsUpd_CashRegisterHistory(_iItemId, iLineId, Convert.ToInt16(dr["iCashRegisterNo"]), (short)GalvaRix.eCashRegHistory_ActionType_t.None,
                        Convert.ToInt32(dr["iUpdateBy"]), Convert.ToDateTime(dr["dtCreated"]), dr["sValue"].ToString()) > 0;
                }
                else
                {
                    bOk &= _mdb.ExecuteSQL("delete from CashRegisterHistory where iItemId = @iItemId and iLineId = @iLineId",
                        new EzSqlParam[] { new EzSqlParam(SqlDbType.SmallInt, _iItemId, "@iItemId"), new EzSqlParam(SqlDbType.Int, iLineId, "@iLineId") });
                }
            }
            return bOk;
        }

        public string sXML(CInfoToken Token)
        {
            return _ds == null ? "<NewDataSet></NewDataSet>" : _ds.GetXml();
        }
    }
}
