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
