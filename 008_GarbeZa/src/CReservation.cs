using System;
using System.Data;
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
    }
}
