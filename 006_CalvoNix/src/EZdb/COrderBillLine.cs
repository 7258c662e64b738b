using EldeTro;
using EZMisc;

namespace EZdb
{
    /// <summary>A bill line of an order (who pays what), of the item.</summary>
    public class COrderBillLine : BCOrderBillLine
    {
        private readonly CInfoToken _Token;
        private readonly CMdb _mdb;

        public COrderBillLine(short a_iItemId, CInfoToken Token, CMdb mdb)
        {
            iItemId = a_iItemId;
            _Token = Token;
            _mdb = mdb;
        }
    }
}
