using System;
using EZdb;

namespace EZInvoice
{
    /// <summary>One row of tblExpenses (an expense, possibly split into child lines), sent to the server by InsUpd.</summary>
    public class CExpenseLine
    {
        public CWebService Service;
        public short iItemId;
        public int iLineId;
        public int iSubItemId;
        public short iRoomId;
        public int iParentLineId;
        public bool bHasChild;
        public short iExpenseId;
        public DateTime dtCreated;
        public DateTime dtValue;
        public decimal cInputAmount;
        public decimal cAmountNoVat;
        public decimal cVat;
        public decimal cAmount;

        public CExpenseLine(CWebService a_Service)
        {
            Service = a_Service;
        }

        /// <summary>Stores the line on the server; false when it was not stored.</summary>
        public bool InsUpd()
        {
            return Service.InsUpdExpense(iItemId, iLineId, iSubItemId, iRoomId, iParentLineId, bHasChild, iExpenseId, dtCreated, dtValue,
                cInputAmount, cAmountNoVat, cVat, cAmount) > 0;
        }
    }
}
