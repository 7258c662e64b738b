using System;
using System.Data;
using EldeTro;
using EZdb;
using EZMisc;
using CClient = EZdb.CClient;
using wsInsUpdRes_response = RalteRia.Data.Response.wsInsUpdRes_response;

namespace GarbeZa
{
    /// <summary>
    /// A reservation of the station: the data of GalvaRix.BCReservation with the token and the local
    /// database it works with. COnLineReservation books through the web service, COffLineReservation
    /// on the local database.
    /// </summary>
    public abstract class CReservation : GalvaRix.BCReservation
    {
        protected CInfoToken _Token;
        protected CMdb _mdb;

        public abstract wsInsUpdRes_response MakeReservation(int a_iClientId, string sRemark, bool bOverBookingEnabled, bool bMnthlyPay_CoordinatePayments);
        public abstract wsInsUpdRes_response MakeReservation(CClient Client, string sRemark, bool bOverBookingEnabled, bool bMnthlyPay_CoordinatePayments);
        protected abstract DataSet dsReservationForm(int iOrderId);
        protected abstract String xmlReservationForm(int iOrderId);
        public abstract bool Cancel(bool bSaveHistory);
        public abstract int UpdReservation_iClientId(int a_iClientId);
        public abstract bool Revived();

        /// <summary>
        /// Whether the rooms of the order's lines are free in their nights (e.g. before a cancelled
        /// order is revived): bVacancy turns false when an active line of another order holds one
        /// of them in those nights (dtStart to dtEnd, the last night, both included).
        /// </summary>
        public bool CheckVacancy(CMdb mdb)
        {
            bVacancy = true;
            if (lstSubItems == null)
                return bVacancy;
            foreach (CSubItem SI in lstSubItems)
            {
                if (SI.iRoomId <= 0)
                    continue;
                string sTaken = mdb.ExecuteScaler("SELECT count(*) FROM Reservations WHERE iItemId = @iItemId AND iRoomId = @iRoomId AND iLineStatus = 1"
                    + " AND NOT (iOrderId = @iOrderId AND iLineType = @iLineType) AND dtStart <= @dtEnd AND dtEnd >= @dtStart",
                    new EzSqlParam[] { new EzSqlParam(SqlDbType.SmallInt, iItemId, "@iItemId"), new EzSqlParam(SqlDbType.Int, SI.iRoomId, "@iRoomId"),
                        new EzSqlParam(SqlDbType.Int, iOrderId, "@iOrderId"), new EzSqlParam(SqlDbType.Int, (int)eLineType, "@iLineType"),
                        new EzSqlParam(SqlDbType.DateTime, SI.dtStart.Date, "@dtStart"), new EzSqlParam(SqlDbType.DateTime, SI.dtEnd.Date, "@dtEnd") });
                if (!string.IsNullOrEmpty(sTaken) && Convert.ToInt32(sTaken) > 0)
                {
                    bVacancy = false;
                    break;
                }
            }
            return bVacancy;
        }

        /// <summary>
        /// Whether the order's price is the sum of its room lines and extras (extras in another
        /// currency converted at the order's rate), to the cent.
        /// </summary>
        public bool IsHeaderIsSumLines()
        {
            decimal cSum = 0;
            if (lstSubItems != null)
            {
                foreach (CSubItem SI in lstSubItems)
                {
                    cSum += SI.cPrice;
                    if (SI.lstAdds != null)
                        foreach (CAdd Add in SI.lstAdds)
                            cSum += Add.cPrice / (Add.iCurrency == iCurrency ? 1 : cExchangeRate);
                }
            }
            if (lstAdds != null)
                foreach (CAdd Add in lstAdds)
                    cSum += Add.cPrice / (Add.iCurrency == iCurrency ? 1 : cExchangeRate);
            return decimal.Round(cSum, 2) == decimal.Round(cPrice, 2);
        }
    }
}
