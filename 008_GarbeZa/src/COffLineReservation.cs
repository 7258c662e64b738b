/*
 * Books, cancels and revives reservations against the local database, with no web service in
 * between. Booking is handed to the group-reservation routine, which is given a CDBInterface built
 * on the local database. Cancel and revive fill placeholders in the stored "CancelReservation"
 * query text, split it on '~' and run a fixed pair of its parts. Afterwards they refresh the
 * calendar table when bit 1 of the license type is set.
 */
using System;
using System.Collections.Generic;
using System.Data;
using EZdb;
using EldeTro;
using wsInsUpdRes_response = RalteRia.Data.Response.wsInsUpdRes_response;
using EZMisc;
using CClient = EZdb.CClient;

namespace GarbeZa
{
    public class COffLineReservation : CReservation
    {
        public COffLineReservation(short a_iItemId, CInfoToken a_Token, CMdb a_mdb)
        {
            _Token = a_Token;
            iItemId = a_iItemId;
            iUserId = _Token.iCurrUserId;
            _mdb = a_mdb;
            // A web service is created only when the token's mode is OnLine; otherwise
            // CDBInterface is given null.
            _DBInterface = new CDBInterface(_mdb, (_Token.eAppMode == AppMode.OnLine) ? new CWebService(_Token) : null);
            lstSubItems = new System.Collections.Generic.List<CSubItem>();
        }

        public override wsInsUpdRes_response MakeReservation(int a_iClientId, string sRemark, bool bOverBookingEnabled, bool bMnthlyPay_CoordinatePayments)
        {
          // The remark and the overbooking flag are not passed to the group-reservation routine.
          return CMakeRes.VndMakeGroupReservation(this, a_iClientId, _Token, _mdb, _DBInterface, bMnthlyPay_CoordinatePayments);
        }

        public override wsInsUpdRes_response MakeReservation(CClient Client, string sRemark, bool bOverBookingEnabled, bool bMnthlyPay_CoordinatePayments)
        {
            return MakeReservation(Client.iClientId, sRemark, bOverBookingEnabled, bMnthlyPay_CoordinatePayments);
        }

        protected override DataSet dsReservationForm(int iOrderId)
        {
            // No form data is produced here, so callers get null.
            return null;
        }

        protected override String xmlReservationForm(int iOrderId)
        {
            return "";
        }

        public override bool Cancel(bool bSaveHistory)
        {
            bool bResponse = true;
            // For Cancel the query text must split into at least four '~'-separated statements.
            // The timestamp uses the yyyy-MM-dd HH:mm:ss format, so 2:05 pm is written as
            // 14:05:00.
            string[] sQueries = _mdb.SQLQuery("CancelReservation").Replace("@iOrderId", iOrderId.ToString()).Replace("@iLineType", ((int)eLineType).ToString()).Replace("@dtNow", dt.Now().ToString("yyyy-MM-dd HH:mm:ss")).Replace("@iUpdateBy", _Token.iCurrUserId.ToString()).Split(Convert.ToChar("~"));
            // Parts 0 and 1 run when history is kept or the license carries the Production flag;
            // otherwise parts 2 and 3 run. Each statement runs only if the one before it
            // succeeded, so the first failure makes the result false.
            if ((bSaveHistory) || (_Token.iLicenseType & Convert.ToInt32(eLicenseType_t.Production)) > 0)
            {
                if (bResponse) bResponse = _mdb.ExecuteSQL(sQueries[0]);
                if (bResponse) bResponse = _mdb.ExecuteSQL(sQueries[1]);
            }
            else
            {
                if (bResponse) bResponse = _mdb.ExecuteSQL(sQueries[2]);
                if (bResponse) bResponse = _mdb.ExecuteSQL(sQueries[3]);
            }
            if ((_Token.iLicenseType & 1) > 0)
            {
                _mdb.Upd_tblCalendar();
            }
            return bResponse;
        }

        public override int UpdReservation_iClientId(int a_iClientId)
        {
            return 0;
        }

        public override bool Revived()
        {
            bool bResponse = true;
            // Revived also fills @iItemId, and it runs parts 4 and 5 of the same text, so that
            // text needs at least six parts.
            string[] sQueries = _mdb.SQLQuery("CancelReservation").Replace("@iItemId", iItemId.ToString()).Replace("@iOrderId", iOrderId.ToString()).Replace("@iLineType", ((int)eLineType).ToString()).Replace("@dtNow", dt.Now().ToString("yyyy-MM-dd HH:mm:ss")).Replace("@iUpdateBy", _Token.iCurrUserId.ToString()).Split(Convert.ToChar("~"));
            if (bResponse) bResponse = _mdb.ExecuteSQL(sQueries[4]);

            if (bResponse) bResponse = _mdb.ExecuteSQL(sQueries[5]);

            if ((_Token.iLicenseType & 1) > 0)
            {
                _mdb.Upd_tblCalendar();
            }

            return bResponse;
        }

    }
}
