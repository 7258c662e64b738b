/*
 * Books, cancels and revives reservations through a web service rather than the local database.
 * Booking first checks reservation integrity, then may build a CallBox request from item
 * parameters and the client's phone, and sends everything through CMakeRes.InsUpdate_Reservation.
 * Cancel and revive try to reconnect when the service reports offline, and call it only if it is
 * connected. They return false on any exception. The two MakeReservation overloads differ only in
 * where the phone number comes from: a Clients query, or the CClient passed in.
 */
using System;
using System.Collections.Generic;
using System.Data;
using EZdb;
using EldeTro;
using wsInsUpdRes_response = RalteRia.Data.Response.wsInsUpdRes_response;
using EZMisc;
using CClient = EZdb.CClient;
using CallBox = RalteRia.Data.Entity.CallBox;

namespace GarbeZa
{
    public class COnLineReservation : CReservation
    {
        /// <summary>
        /// Created in the constructor from the token. It serves the integrity check, the
        /// reservation insert, cancel and revive.
        /// </summary>
        CWebService _Service;

        public COnLineReservation(short a_iItemId, CInfoToken a_Token, CMdb a_mdb)
        {
            _Token = a_Token;
            iItemId = a_iItemId;
            iUserId = _Token.iCurrUserId;
            _Service = new CWebService(_Token);
            _mdb = a_mdb;
            lstSubItems = new System.Collections.Generic.List<CSubItem>();
        }

        public override wsInsUpdRes_response MakeReservation(int a_iClientId, string a_sRemark, bool bOverBookingEnabled, bool bMnthlyPay_CoordinatePayments)
        {
            wsInsUpdRes_response response = new wsInsUpdRes_response();
            // When the integrity check fails, nothing is sent and the freshly constructed response
            // is returned.
            if (CMisc.bResIntegrityOk(_Service, _mdb, iItemId))
            {
                bool bIsProduction = (_Token.iLicenseType & Convert.ToInt32(eLicenseType_t.Production)) > 0;
                try
                {
                    bool SendNotifications = true;
                    CallBox cb = null;
                    try
                    {
                        // A CallBox is built only when the item has a non-empty sCallbox_Account
                        // parameter and the client has a phone. Any exception while building it,
                        // such as a missing Clients row, leaves cb null, and the reservation is
                        // still sent.
                        string Account = _mdb.GetParam(iItemId, "sCallbox_Account");
                        if (!string.IsNullOrEmpty(Account))
                        {
                            // The query uses this reservation's iClientId member, not the
                            // a_iClientId argument.
                            String sQry = "SELECT sTel1, sTel2 FROM Clients WHERE iItemId = " + iItemId.ToString() + " AND iClientId = " + iClientId.ToString();
                            DataSet ds = _mdb.ds(sQry);
                            // sTel1 is preferred; sTel2 is used only when sTel1 is empty.
                            string Tel = (!string.IsNullOrEmpty(ds.Tables[0].Rows[0]["sTel1"].ToString())) ? ds.Tables[0].Rows[0]["sTel1"].ToString() : ds.Tables[0].Rows[0]["sTel2"].ToString();
                            if (!string.IsNullOrEmpty(Tel))
                            {
                                cb = new CallBox();
                                cb.Account = Account;
                                string sIncAgentReservations = _mdb.GetParam(iItemId, "sCallbox_IncAgentReservations");
                                // Only the text "true", in any letter case, turns agent
                                // reservations on.
                                cb.IncAgentReservations = (sIncAgentReservations.ToLower() == "true");
                                cb.Tel = Tel;
                                decimal price = this.cPrice;
                                // A non-zero currency is converted with the token's exchange-rate
                                // table, indexed by currency id. For example, a price of 100 at a
                                // rate of 3.5 gives an Amount of 350.
                                if (this.iCurrency != 0)
                                {
                                    price *= Convert.ToDecimal(_Token.aExchangeRates.GetValue(this.iCurrency));
                                }
                                cb.Amount = price.ToString();
                                cb.Contact = _mdb.sEmailAdd(iItemId);
                                cb.Lang = (short)_Token.iLang;
                            }
                        }
                    }
                    catch
                    {
                        cb = null;
                    }
                    response = CMakeRes.InsUpdate_Reservation(_Token.iCurrUserId, _Service, this, bIsProduction, FormMode_t.EditMode, SendNotifications, 
                        bOverBookingEnabled, bMnthlyPay_CoordinatePayments, cb);
                }
                catch (System.Exception ex)
                {
                    iOrderId = 0;
                }
            }
            // iOrderId is taken from the response here in every case. After a failed integrity
            // check, or after the insert throws, it holds the value of the freshly constructed
            // response.
            iOrderId = response.iOrderId;
            return response;
        }

        public override wsInsUpdRes_response MakeReservation(CClient Client, string sRemark, bool bOverBookingEnabled, bool bMnthlyPay_CoordinatePayments)
        {
            wsInsUpdRes_response response = new wsInsUpdRes_response();
            if (CMisc.bResIntegrityOk(_Service, _mdb, iItemId))
            {
                bool bIsProduction = (_Token.iLicenseType & Convert.ToInt32(eLicenseType_t.Production)) > 0;
                try
                {
                    bool SendNotifications = true;
                    CallBox cb = null;
                    try
                    {
                        string Account = _mdb.GetParam(iItemId, "sCallbox_Account");
                        if (!string.IsNullOrEmpty(Account))
                        {
                            // The phone comes from the CClient passed in, sTel1 first and sTel2
                            // when sTel1 is empty; the rest matches the other overload.
                            string Tel = (!string.IsNullOrEmpty(Client.sTel1)) ? Client.sTel1 : Client.sTel2;
                            if (!string.IsNullOrEmpty(Tel))
                            {
                                cb = new CallBox();
                                cb.Account = Account;
                                string sIncAgentReservations = _mdb.GetParam(iItemId, "sCallbox_IncAgentReservations");
                                cb.IncAgentReservations = (sIncAgentReservations.ToLower() == "true");
                                cb.Tel = Tel;
                                decimal price = this.cPrice;
                                if (this.iCurrency != 0)
                                {
                                    price *= Convert.ToDecimal(_Token.aExchangeRates.GetValue(this.iCurrency));
                                }
                                cb.Amount = price.ToString();
                                cb.Contact = _mdb.sEmailAdd(iItemId);
                                cb.Lang = (short)_Token.iLang;
                            }
                        }
                    }
                    catch
                    {
                        cb = null;
                    }
                    response = CMakeRes.InsUpdate_Reservation(_Token.iCurrUserId, _Service, this, bIsProduction, FormMode_t.EditMode, SendNotifications,
                        bOverBookingEnabled, bMnthlyPay_CoordinatePayments, cb);

                }
                catch (System.Exception ex)
                {
                    iOrderId = 0;
                }
            }
            iOrderId = response.iOrderId;
            return response;
        }

        protected override DataSet dsReservationForm(int iOrderId)
        {
            bool bDBUnavailable = false;
            try
            {
                // This tries to reconnect when offline, but every path returns null, so no form
                // data is produced.
                if (!_Service.IsOnLine)
                {
                    bDBUnavailable = !_Service.LoopConnect();
                }
                if (!bDBUnavailable)
                {
                    return null;
                }
            }
            catch
            {
            }
            return null;
        }

        protected override String xmlReservationForm(int iOrderId)
        {
            return "";
        }

        public override bool Cancel(bool bSaveHistory)
        {
            bool bDBUnavailable = false;
            bool response = false;

            try
            {
                // LoopConnect is tried only when the service reports itself offline. The
                // cancellation is sent only if the service is online or reconnects. Exceptions are
                // swallowed, and the result then stays false.
                if (!_Service.IsOnLine)
                {
                    bDBUnavailable = !_Service.LoopConnect();
                }
                if (!bDBUnavailable)
                {
                    response = _Service.CancelReservation(iItemId, iOrderId, this.eLineType, _Token.iCurrUserId, bSaveHistory);
                }
            }
            catch
            {
            }


            return response;
        }

        public override int UpdReservation_iClientId(int a_iClientId)
        {

            // No client change is made online; 0 is returned.
            return 0;
        }

        public override bool Revived()
        {
            bool bDBUnavailable = false;
            bool response = false;

            try
            {
                if (!_Service.IsOnLine)
                {
                    bDBUnavailable = !_Service.LoopConnect();
                }
                if (!bDBUnavailable)
                {
                    // Revival always passes true as the last argument, whereas Cancel forwards
                    // bSaveHistory.
                    response = _Service.RevivedReservation(iItemId, iOrderId, this.eLineType, _Token.iCurrUserId, true);
                }
            }
            catch
            {
            }
            return response;
        }
    }
}
