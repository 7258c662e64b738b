using System;
using System.Data;
using EZdb;
using GalvaRix;

namespace EZInvoice
{
    /// <summary>
    /// The Z closures recorded for an invoice item (CashRegisterHistory rows of type Closure, value
    /// "first key;last key;declaration"), and the reset that closes every document up to a key.
    /// </summary>
    public class CRptZResetList
    {
        private CMdb _mdb;
        private short _iInvoiceItemId;
        private int _iItemId;

        public CRptZResetList(CMdb a_mdb, short a_iInvoiceItemId, int a_iItemId)
        {
            _mdb = a_mdb;
            _iInvoiceItemId = a_iInvoiceItemId;
            _iItemId = a_iItemId;
        }

        /// <summary>The highest document key a recorded closure covers (0 when none).</summary>
        public int getiMaxInvoiceInternalKey()
        {
            int iMax = 0;
            DataSet ds = _mdb.Fill("select iLineId from CashRegisterHistory where iItemId = @iItemId and iActionType = @iActionType",
                new[] { new EzSqlParam(SqlDbType.SmallInt, _iInvoiceItemId, "@iItemId"), new EzSqlParam(SqlDbType.Int, (int)eCashRegHistory_ActionType_t.Closure, "@iActionType") });
            CDBInterface Data = new CDBInterface(_mdb);
            if (ds != null)
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    CCashRegHistory_sValue2Ints_1Decimal H = new CCashRegHistory_sValue2Ints_1Decimal();
                    H.FillByLineId(Data, _iInvoiceItemId, 0, Convert.ToInt32(dr["iLineId"]));
                    iMax = Math.Max(iMax, H.iInvoiceInternalKey_End);
                }
            return iMax;
        }

        /// <summary>Records a closure from the key after the last closed one up to iEnd (on the server too when Ws is given).</summary>
        public bool ResetBy(CWebService Ws, int iEnd)
        {
            CCashRegHistory_sValue2Ints_1Decimal H = new CCashRegHistory_sValue2Ints_1Decimal();
            H.Clear();
            H._iItemId = _iInvoiceItemId;
            H._eActionType = eCashRegHistory_ActionType_t.Closure;
            H._iUpdateBy = _mdb.Token.iCurrUserId;
            H._dtCreated = DateTime.Now;
            H.iInvoiceInternalKey_Start = getiMaxInvoiceInternalKey() + 1;
            H.iInvoiceInternalKey_End = iEnd;
            return H.InsUpd(new CDBInterface(_mdb, Ws));
        }
    }
}
