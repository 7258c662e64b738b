using System.Data.SqlClient;
using EldeTro;

namespace GalvaRix.Invoice
{
    /// <summary>
    /// Brain Invoice JoinLine Offline.
    /// </summary>
    public class CInvJoinLine_OffLine : BCInvJoinLine
    {
        private BCDBInterface _Data;

        /// <summary>
        /// CInvJoinLine_OffLine Constructor method/>
        /// </summary>
        /// <param name="Data"></param>
        /// <param name="a_iItemId"></param>
        public CInvJoinLine_OffLine(BCDBInterface Data, short a_iItemId)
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
            // The store is built per insert from the shared data interface and this line's item
            // id.
            CInvoiceJoin_OffLine _Item = new CInvoiceJoin_OffLine(_Data, this._iItemId);
            // A zero amount takes the overload without an amount, so zero is never passed as a
            // value; any other amount, negative included, is passed on.
            if (this.cAmount == 0)
                return _Item.InsLine(this._iItemId, this.iBaseInvInternalKey, this.iInvInternalKey);
            else
                return _Item.InsLine(this._iItemId, this.iBaseInvInternalKey, this.iInvInternalKey, this.cAmount);
        }
    }
}
