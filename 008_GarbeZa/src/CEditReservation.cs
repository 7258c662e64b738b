/*
 * Keeps the ids of room lines and extras removed from an edited order so that a save can delete
 * them. CMakeRes.Copy turns these lists into the web service's delete arrays when the form mode is
 * not insert mode, and the local save then runs DELETE statements for them. The online kind saves
 * through CMakeRes.InsUpdate_Reservation and reads the order id from the reply. The offline kind
 * saves through CMakeRes.VndMakeGroupReservation, which writes the order id back into the
 * reservation itself. Cancel and Revived hand over to a fresh plain reservation of the matching
 * kind, built by Plain.
 */
using System;
using System.Collections;
using System.Data;
using EZdb;
using EZMisc;
using CClient = EZdb.CClient;
using EldeTro;
using wsInsUpdRes_response = RalteRia.Data.Response.wsInsUpdRes_response;

namespace GarbeZa
{
    /// <summary>
    /// A reservation being edited on the order form: besides its lines it keeps the ids of the room
    /// lines and extras that were removed, so that saving deletes them.
    /// </summary>
    public abstract class CEditReservation : CReservation
    {
        /// <summary>
        /// Entries are boxed objects that CMakeRes.Copy reads with Convert.ToInt32, so each entry
        /// must convert to an int line id; they are sent only when the form is not in insert mode.
        /// </summary>
        public ArrayList lstLinesToDelete = new ArrayList();
        public ArrayList lstExtrasToDelete = new ArrayList();

        /// <summary>
        /// Only the client's id is used; the int overload, implemented by each concrete kind, does
        /// the work.
        /// </summary>
        public override wsInsUpdRes_response MakeReservation(CClient Client, string sRemark, bool bOverBookingEnabled, bool bMnthlyPay_CoordinatePayments)
        {
            return MakeReservation(Client.iClientId, sRemark, bOverBookingEnabled, bMnthlyPay_CoordinatePayments);
        }

        protected override DataSet dsReservationForm(int iOrderId)
        {
            return null;
        }

        protected override String xmlReservationForm(int iOrderId)
        {
            return "";
        }

        public override int UpdReservation_iClientId(int a_iClientId)
        {
            return 0;
        }

        /// <summary>Cancelling and reviving need only the order's keys: the plain reservation of the same kind does them.</summary>
        protected abstract CReservation Plain();

        /// <summary>
        /// Plain builds a new reservation on every call, so a cancel and a later revive share no
        /// state with this edited object beyond the copied keys.
        /// </summary>
        public override bool Cancel(bool bSaveHistory)
        {
            return Plain().Cancel(bSaveHistory);
        }

        public override bool Revived()
        {
            return Plain().Revived();
        }
    }

    /// <summary>An edited reservation saved through the web service.</summary>
    public class COnLineEditReservation : CEditReservation
    {
        CWebService _Service;

        /// <summary>
        /// A single CWebService is made here and shared by the DB interface and MakeReservation, so
        /// both use the same token.
        /// </summary>
        public COnLineEditReservation(short a_iItemId, CInfoToken a_Token, CMdb a_mdb)
        {
            _Token = a_Token;
            iItemId = a_iItemId;
            iUserId = _Token.iCurrUserId;
            _mdb = a_mdb;
            _Service = new CWebService(_Token);
            _DBInterface = new CDBInterface(_mdb, _Service);
            lstSubItems = new System.Collections.Generic.List<CSubItem>();
        }

        public override wsInsUpdRes_response MakeReservation(int a_iClientId, string sRemark, bool bOverBookingEnabled, bool bMnthlyPay_CoordinatePayments)
        {
            iClientId = a_iClientId;
            // True when the Production flag is set in the license type bit mask;
            // InsUpdate_Reservation passes it on as Copy's bSaveHistory argument.
            bool bIsProduction = (_Token.iLicenseType & Convert.ToInt32(eLicenseType_t.Production)) > 0;
            // Always EditMode, so Copy keeps the existing order, line and extra ids and includes
            // the delete lists; notifications are requested and no CallBox is given.
            wsInsUpdRes_response response = CMakeRes.InsUpdate_Reservation(_Token.iCurrUserId, _Service, this, bIsProduction, FormMode_t.EditMode, true, bOverBookingEnabled, bMnthlyPay_CoordinatePayments, null);
            // The order id is taken from whatever response comes back, including the empty one
            // InsUpdate_Reservation makes when the service answers null.
            iOrderId = response.iOrderId;
            return response;
        }

        protected override CReservation Plain()
        {
            // Only the item, token, database, order id and line type carry over to the plain
            // reservation.
            COnLineReservation Res = new COnLineReservation(iItemId, _Token, _mdb);
            Res.iOrderId = iOrderId;
            Res.eLineType = eLineType;
            return Res;
        }
    }

    /// <summary>An edited reservation saved on the local database.</summary>
    public class COffLineEditReservation : CEditReservation
    {
        public COffLineEditReservation(short a_iItemId, CInfoToken a_Token, CMdb a_mdb)
        {
            _Token = a_Token;
            iItemId = a_iItemId;
            iUserId = _Token.iCurrUserId;
            _mdb = a_mdb;
            // The DB interface gets a web service only when the application mode is OnLine;
            // otherwise it gets null.
            _DBInterface = new CDBInterface(_mdb, (_Token.eAppMode == AppMode.OnLine) ? new CWebService(_Token) : null);
            lstSubItems = new System.Collections.Generic.List<CSubItem>();
        }

        public override wsInsUpdRes_response MakeReservation(int a_iClientId, string sRemark, bool bOverBookingEnabled, bool bMnthlyPay_CoordinatePayments)
        {
            // VndMakeGroupReservation sets iClientId, iUserId and iOrderId on this reservation as
            // it saves.
            return CMakeRes.VndMakeGroupReservation(this, a_iClientId, _Token, _mdb, _DBInterface, bMnthlyPay_CoordinatePayments);
        }

        protected override CReservation Plain()
        {
            COffLineReservation Res = new COffLineReservation(iItemId, _Token, _mdb);
            Res.iOrderId = iOrderId;
            Res.eLineType = eLineType;
            return Res;
        }
    }
}
