using System.Data.SqlClient;
using EldeTro;

namespace GalvaRix.Invoice
{
    /// <summary>
    /// Brain Invoice JoinLine Online.
    /// </summary>
    public class CInvJoinLine_OnLine : BCInvJoinLine
    {
        private BCDBInterface _Data;

        /// <summary>
        /// CInvJoinLine_OnLine Constructor method/>
        /// </summary>
        /// <param name="Data"></param>
        /// <param name="a_iItemId"></param>
        public CInvJoinLine_OnLine(BCDBInterface Data, short a_iItemId)
        {
            this._Data = Data;
            this._iItemId = a_iItemId;
        }

        /// <summary>
        /// Inserts the join line.
        /// </summary>
        /// <returns></returns>
        public override bool Insert()
        {
            // The online store is built per insert from the shared data interface and this line's
            // item id.
            CInvoiceJoin_OnLine _Item = new CInvoiceJoin_OnLine(_Data, this._iItemId);
            // Zero selects the overload without an amount; every non-zero amount, including
            // negatives, goes to the four-argument call.
            if (this.cAmount == 0)
                return _Item.InsLine(this._iItemId, this.iBaseInvInternalKey, this.iInvInternalKey);
            else
                return _Item.InsLine(this._iItemId, this.iBaseInvInternalKey, this.iInvInternalKey, this.cAmount);
        }
    }
}
