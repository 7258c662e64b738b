/*
 * Represents one row of a join table linking a left id to a right id under a join type, with save
 * and delete handed straight to the database interface. LineToJoin maps an order line type to the
 * join type for its credit-card link.
 */
using System;

using EldeTro;

namespace EldeTro
{
    public class CtblJoinLine
    {
        public BCDBInterface _DBInterface;
        public short iItemId;
        public eJoinType_t eJoinType;
        public int iLeftId;
        public int iLeftId_2;
        public int iLeftId_3;
        public int iRightId;
        public bool bActive = true;
        public string sText = "";
        public CtblJoinLine(BCDBInterface a_DBInterface){
            _DBInterface = a_DBInterface;
        }

        /// <summary>
        /// Matches on item, join type, left and right ids and text; iLeftId_2, iLeftId_3 and
        /// bActive are not sent.
        /// </summary>
        public bool Del(){
            return _DBInterface.tblJoinLine_Del(iItemId, eJoinType, iLeftId, iRightId, sText);
        }

        public bool InsUpd(){
            return _DBInterface.tblJoinLine_InsUpd(iItemId, eJoinType, iLeftId, iRightId, sText, bActive);
        }

        public static eJoinType_t LineToJoin(eOrderLineType_t Line){
            switch (Line)
            {
                case eOrderLineType_t.Quotation:
                    return eJoinType_t.QuotCreditCardNo;
                case eOrderLineType_t.Reservation:
                    return eJoinType_t.ResCreditCardNo;
                case eOrderLineType_t.WaitingList:
                    return eJoinType_t.WaitCreditCardNo;
                // Any other line type throws a plain Exception.
                default:
                    throw new Exception();
            }
        }
    }
}
