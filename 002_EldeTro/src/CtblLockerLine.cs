/*
 * Extends the join line with locker operations that pass this object to the database interface to
 * hold, assign or release lockers.
 */
using System;

namespace EldeTro
{
    public class CtblLockerLine : CtblJoinLine
    {
        /// <summary>
        /// Holds the same interface given to the base constructor; every locker call goes through
        /// this field.
        /// </summary>
        private readonly BCDBInterface _Data;

        //'RangeDesc מילות חיפוש חופשיות תומכות ב :
        //'1-100
        //'1,2,5,10
        //'1-100 - 2,5,7,10
        //'a-Z

        public CtblLockerLine(BCDBInterface Data) : base(Data){
            _Data = Data;
        }

        public int Locker_Hold(string RangeDesc, DateTime dtCheckout){
            return _Data.Locker_Hold(RangeDesc, dtCheckout, this);
        }
        public int Locker_Assign(int iOrderId, int iReservationsLineId, DateTime dtCheckout){
            return _Data.Locker_Assign(iOrderId, iReservationsLineId, dtCheckout, this);
        }
        public int Locker_Release(){
            return _Data.Locker_Release(this);
        }
    }
}
