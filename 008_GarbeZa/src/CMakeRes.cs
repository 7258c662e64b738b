/*
 * Turns a CReservation into the web service's wsCalrarexClientReservation through Copy, with
 * Extras converting each extras list. That object is then either sent to the service by
 * InsUpdate_Reservation or written into the local Orders, Reservations and Adds tables by
 * VndMakeGroupReservation, which uses Upsert, NextLineId and InsAdd. A second local path works on
 * the statements of the "UpdReservation" query, split on '~'. InsUpdResLine and InsUpdAdd insert
 * or update one row by its line id. AddExtrasToReservation builds extras from cash-register items
 * and writes them through the service or InsUpdAdd. Local writes chain on a bOk flag, so the first
 * failure skips every later write.
 */
using System;
using System.Collections.Generic;
using System.Data;
using EZdb;
using EZMisc;
using EldeTro;
using RalteRia.Data.Entity;
using RalteRia.Data.Response;
using eOrderLineType_t = EldeTro.eOrderLineType_t;
using CClient = EZdb.CClient;

namespace GarbeZa
{
    /// <summary>
    /// Writes reservations: through the web service (InsUpdate_Reservation, in the service's
    /// wsCalrarexClientReservation form made by Copy) or on the local database
    /// (VndMakeGroupReservation), and reads them back (FillReservation, FillClientDetails).
    /// </summary>
    public static class CMakeRes
    {
        /// <summary>
        /// Sends the reservation to the web service. A CallBox order has no field in the service's
        /// reservation, so only the reservation is sent.
        /// </summary>
        public static wsInsUpdRes_response InsUpdate_Reservation(int iUserId, CWebService Service, CReservation Res, bool bIsProduction, FormMode_t eFormMode,
            bool bSendNotifications, bool bOverBookingEnabled, bool bMnthlyPay_CoordinatePayments, CallBox cb)
        {
            // The user id is set on the reservation itself before copying, so both the header and
            // every extra's iUpdateBy carry it.
            Res.iUserId = iUserId;
            // bIsProduction is passed as Copy's bSaveHistory, and extras-change handling is passed
            // as false.
            wsCalrarexClientReservation wsRes = Copy(Res, bIsProduction, eFormMode, false, bMnthlyPay_CoordinatePayments);
            wsInsUpdRes_response response = Service.InsUpdRes_NewWay(wsRes, bSendNotifications, false, bMnthlyPay_CoordinatePayments);
            // A null reply is replaced by a new empty response, so callers can read its fields
            // without checking for null.
            return response ?? new wsInsUpdRes_response();
        }

        /// <summary>
        /// The reservation in the web service's form. In insert mode the order, its lines and extras
        /// get new ids (all 0); the lines and extras removed from an edited reservation go to the
        /// lists to delete.
        /// </summary>
        public static wsCalrarexClientReservation Copy(CReservation Res, bool bSaveHistory, FormMode_t eFormMode, bool bEnableDRIonExtrasChanged, bool bCoordinationPayment)
        {
            // Every mode other than InsertMode keeps the existing ids and allows the delete lists.
            bool bNew = (eFormMode == FormMode_t.InsertMode);
            CDateTime CDt = new CDateTime();
            // The header date comes from parsing the reservation's sDate string with CDateTime.
            CDt.SetDate(Res.sDate);

            wsCalrarexClientReservation wsRes = new wsCalrarexClientReservation();
            wsRes_Header H = new wsRes_Header();
            H.iItemId = Res.iItemId;
            // In insert mode the order id is sent as 0, so even a reservation that already has an
            // order is stored as a new one.
            H.iOrderId = bNew ? 0 : Res.iOrderId;
            // The two line-type enums are converted through int, so they must keep the same
            // numeric values.
            H.eLineType = (RalteRia.Data.Response.eOrderLineType_t)(int)Res.eLineType;
            H.iUserId = Res.iUserId;
            H.iStatus = Res.iStatus;
            H.dtCreated = Res.dtCreated;
            H.dtUpdate = DateTime.Now;
            H.iItemClientId = Res.iClientId;
            H.iPayClientId = Res.iPayClientId;
            H.cPrice = Res.cPrice;
            H.cVat = Res.cVat;
            H.cCommission = Res.cCommission;
            H.cDiscount = Res.cDiscount;
            H.dtDate = CDt.dtDate;
            H.iRooms = Res.iRooms;
            H.sRemark = Res.sRemark;
            H.sChnlRemark = Res.sChnlRemark;
            H.iPriceLevel = Res.iPriceLevel;
            H.iAgentId = Res.iAgentId;
            H.iClerkId = Res.iClerkId;
            H.cAgent = Res.cAgent;
            H.cTax_0 = Res.cTax_0;
            H.cTax_1 = Res.cTax_1;
            H.cTax_2 = Res.cTax_2;
            H.bMonthly = Res.bMonthly;
            H.iOTH_HU = (short)Res.eOTH_HU;
            H.iCurrency = Res.iCurrency;
            H.cExchangeRate = Res.cExchangeRate;
            H.bPriceWithNoVat = Res.bPriceWithNoVat;
            H.sPrivateRemark = Res.sPrivateRemark;
            H.iAdvertiserId = Res.iAdvertiserId;
            H.bSaveHistory = bSaveHistory;
            H.iNights = Res.iNights;
            H.eResMode = (short)Res.eResMode;
            H.sCheckinTime = Res.sCheckinTime;
            H.sAgentOrderId = Res.sAgentOrderId;
            H.iAgentContact = Res.iAgentContact;
            H.eOTH_HU = (short)Res.eOTH_HU;
            H.eTariffType = (short)Res.eTariffType;
            H.iActiveDays = (short)Res.iActiveDays;
            H.iContactId = Res.iContactId;
            H.iMarketingLineId = Res.iMarketingLineId;
            H.iSelfCustFld_0 = Res.iSelfCustFld_0;
            H.iSelfCustFld_1 = Res.iSelfCustFld_1;
            H.iSelfCustFld_2 = Res.iSelfCustFld_2;
            H.iSalesSegment = Res.iSalesSegment;
            H.iBoardBase = Res.iBoardBase;
            H.cPropertyOwnerFixed = Res.cPropertyOwnerFixed;
            H.cAgentFixed = Res.cAgentFixed;
            H.iCallCntr_ItemId = Res.iCallCntr_ItemId;
            H.iCallCntr_ClientId = Res.iCallCntr_ClientId;
            H.iCallCntr_ClerkId = Res.iCallCntr_ClerkId;
            H.cCPI = Res.cCPI;
            H.sGroupName = Res.sGroupName;
            H.sCCard = Res.sCCard;
            H.iCompanyId = Res.iCompanyId;
            H.bPaid = Res.bPaid;
            H.sSeats = Res.sSeats;
            wsRes.Header = H;

            List<wsRes_Room> lstRooms = new List<wsRes_Room>();
            // A null lstSubItems gives an empty aLines array rather than null, which
            // VndMakeGroupReservation relies on when it loops over the lines.
            if (Res.lstSubItems != null)
            {
                foreach (CSubItem SI in Res.lstSubItems)
                {
                    wsRes_Room R = new wsRes_Room();
                    // Only the line id is cleared in insert mode; iResLineId, the sub-item and the
                    // room are kept.
                    R.iLineId = bNew ? 0 : SI.iLineId;
                    R.iSubItemId = SI.iSubItemId;
                    R.dtStart = SI.dtStart;
                    R.dtEnd = SI.dtEnd;
                    R.cPrice = SI.cPrice;
                    R.iAdults = SI.iAdults;
                    R.iChilds = SI.iChilds;
                    R.iInfants = SI.iInfants;
                    R.bCoupon = SI.bCoupon;
                    // Every room line sent here has line status 1, whatever the sub-item holds.
                    R.iLineStatus = 1;
                    R.cMidaliaCommission = SI.cMidaliaCommission;
                    R.iResLineId = SI.iResLineId;
                    R.iClientId = SI.iClientId;
                    R.sRemark = SI.sRemark;
                    R.sOperationRemark = SI.sOperationRemark;
                    R.cUnitPrice = SI.cUnitPrice;
                    R.cDiscount = SI.cDiscount;
                    R.iRoomId = SI.iRoomId;
                    R.bPaid = SI.bPaid;
                    R.iChangeLevel = SI.iChangeLevel;
                    R.iRoomStatus = SI.iRoomStatus;
                    R.sCheckInTime = SI.sCheckInTime;
                    R.sCheckOutTime = SI.sCheckOutTime;
                    R.iPackageId = SI.iPackageId;
                    R.bBlock = SI.bBlock;
                    R.eBoardBase = (short)SI.eBoardBase;
                    R.sSeats = SI.sSeats;
                    R.bSmoking = SI.bSmoking;
                    R.aRoomExtras = Extras(SI.lstAdds, Res, bNew, bSaveHistory);
                    lstRooms.Add(R);
                }
            }
            wsRes.aLines = lstRooms.ToArray();
            wsRes.aResExtras = Extras(Res.lstAdds, Res, bNew, bSaveHistory);

            List<wsRes_Room> lstDelRooms = new List<wsRes_Room>();
            List<wsRes_Extra> lstDelExtras = new List<wsRes_Extra>();
            // Deletes are sent only for an edited reservation outside insert mode; in every other
            // case both delete arrays are empty, never null.
            CEditReservation EditRes = Res as CEditReservation;
            if (EditRes != null && !bNew)
            {
                // A room to delete carries only its line id, while an extra to delete also carries
                // the item and order ids.
                foreach (object o in EditRes.lstLinesToDelete) lstDelRooms.Add(new wsRes_Room() { iLineId = Convert.ToInt32(o) });
                foreach (object o in EditRes.lstExtrasToDelete) lstDelExtras.Add(new wsRes_Extra() { iItemId = Res.iItemId, iOrderId = Res.iOrderId, iLineId = Convert.ToInt32(o) });
            }
            wsRes.aRoomsToDelete = lstDelRooms.ToArray();
            wsRes.aExtrasToDelete = lstDelExtras.ToArray();
            return wsRes;
        }

        /// <summary>
        /// A null list gives an empty array. Each extra takes the item, order, line type and user
        /// from the reservation rather than from the CAdd.
        /// </summary>
        private static wsRes_Extra[] Extras(List<CAdd> lstAdds, CReservation Res, bool bNew, bool bSaveHistory)
        {
            List<wsRes_Extra> lst = new List<wsRes_Extra>();
            if (lstAdds == null) return lst.ToArray();
            foreach (CAdd Add in lstAdds)
            {
                wsRes_Extra E = new wsRes_Extra();
                E.iUpdateBy = (short)Res.iUserId;
                E.iItemId = Res.iItemId;
                E.iChangeLevel = Add.iChangeLevel;
                E.bSaveHistory = bSaveHistory;
                // In insert mode the order, reservation-line and extras line ids are cleared, so
                // InsAdd takes new line ids for them.
                E.iOrderId = bNew ? 0 : Res.iOrderId;
                E.iLineType = (short)Res.eLineType;
                E.iResLineId = Add.iResLineId;
                E.iReservationLineId = bNew ? 0 : Add.iReservationLineId;
                E.iExtraId = Add.iExtraId;
                E.iLineId = bNew ? 0 : Add.iLineId;
                E.sDesc = Add.sDesc;
                E.cPrice = Add.cPrice;
                E.iQty = Add.iQty;
                E.cUnitPrice = Add.cUnitPrice;
                E.cDiscount = Add.cDiscount;
                E.iLineStatus = 1;
                E.iQty_Adult = Add.iQty_Adult;
                E.cUnitPrice_Adult = Add.cUnitPrice_Adult;
                E.iQty_Child = Add.iQty_Child;
                E.cUnitPrice_Child = Add.cUnitPrice_Child;
                E.iDebitType = (short)Add.eDebitType;
                E.iCurrency = Add.iCurrency;
                E.dtValue = Add.dtValue;
                E.sRemark = Add.sRemark;
                E.bCoupon = Add.bCoupon;
                E.iCouponItemId = Add.iCouponItemId;
                E.iCouponId = Add.iCouponId;
                E.sCouponNo = Add.sCouponNo;
                E.bIsPackageHeader = Add.bIsPackageHeader;
                E.iPackageId = Add.iPackageId;
                E.iPackageParentLineId = Add.iPackageParentLineId;
                E.iSubItemId = Add.iSubItemId;
                E.iRoomId = Add.iRoomId;
                E.cMidaliaCommission = Add.cMidaliaCommission;
                E.iPriceCategory = Add.iPriceCategory;
                E.bBonPrinted = Add.bBonPrinted;
                E.iClientId = Add.iClientId;
                E.iChildIndex = Add.iChildIndex;
                lst.Add(E);
            }
            return lst.ToArray();
        }

        /// <summary>
        /// Saves the reservation on the local database for the client: the order (a new order id
        /// when it has none), its room lines and their extras, the order's extras, and deletes the
        /// lines and extras removed from an edited reservation. The lines are marked as not yet sent
        /// to the server (bOnLine = 0).
        /// </summary>
        public static wsInsUpdRes_response VndMakeGroupReservation(CReservation Res, int iClientId, CInfoToken Token, CMdb mdb, BCDBInterface DBInterface, bool bMnthlyPay_CoordinatePayments)
        {
            // The response lists start empty and get one entry for each room line and each
            // order-level extra, in the order they are written.
            wsInsUpdRes_response response = new wsInsUpdRes_response();
            response.Rooms = new List<InsUpdRoom>();
            response.Adds = new List<int>();
            Res.iClientId = iClientId;
            Res.iUserId = Token.iCurrUserId;
            // The mode is inferred from the order id: above 0 it is EditMode, which keeps the ids
            // and the delete lists, and otherwise InsertMode, which clears all of them. History
            // saving is always off here.
            wsCalrarexClientReservation wsRes = Copy(Res, false, (Res.iOrderId > 0) ? FormMode_t.EditMode : FormMode_t.InsertMode, false, bMnthlyPay_CoordinatePayments);
            wsRes_Header H = wsRes.Header;
            short iLineType = (short)Res.eLineType;
            DateTime dtNow = DateTime.Now;

            int iOrderId = H.iOrderId;
            if (iOrderId <= 0)
            {
                // The new order id is the highest for this item and line type plus one: orders 1
                // to 12 give 13, and none gives 1.
                iOrderId = mdb.ExecuteIntScalar("SELECT ifnull(max(iOrderId), 0) + 1 FROM Orders WHERE iItemId = " + Res.iItemId.ToString() + " AND iLineType = " + iLineType.ToString());
            }
            // The order spans the header date and every room line. For example, a header date of
            // the 5th with rooms from the 3rd to the 7th and from the 6th to the 9th gives the 3rd
            // to the 9th.
            DateTime dtStart = H.dtDate, dtEnd = H.dtDate;
            foreach (wsRes_Room R in wsRes.aLines)
            {
                if (R.dtStart < dtStart) dtStart = R.dtStart;
                if (R.dtEnd > dtEnd) dtEnd = R.dtEnd;
            }

            // The first three pairs (item, order, line type) are the key. dtCreated is written
            // only on insert, taken from the header when its year is after 1900 and from now
            // otherwise.
            bool bOk = Upsert(mdb, "Orders", 3, new object[] { "dtCreated", (H.dtCreated.Year > 1900) ? H.dtCreated : dtNow },
                "iItemId", Res.iItemId, "iOrderId", iOrderId, "iLineType", iLineType, "iStatus", H.iStatus, "iLineStatus", 1, "dtUpdate", dtNow, "dtRepl", dtNow,
                "dtStart", dtStart, "dtEnd", dtEnd, "iClientId", H.iItemClientId, "iPayClientId", H.iPayClientId, "iUpdateBy", H.iUserId,
                "cPrice", H.cPrice, "cVat", H.cVat, "cCommission", H.cCommission, "cDiscount", H.cDiscount, "iRooms", H.iRooms, "iNights", H.iNights,
                "sRemark", H.sRemark, "sChnlRemark", H.sChnlRemark, "sPrivateRemark", H.sPrivateRemark, "iPriceLevel", H.iPriceLevel, "iAgentId", H.iAgentId,
                "iClerkId", H.iClerkId, "cAgent", H.cAgent, "cTax_0", H.cTax_0, "cTax_1", H.cTax_1, "cTax_2", H.cTax_2, "bMonthly", H.bMonthly,
                "iOTH_HU", H.iOTH_HU, "iCurrency", H.iCurrency, "cExchangeRate", H.cExchangeRate, "bPriceWithNoVat", H.bPriceWithNoVat, "iAdvertiserId", H.iAdvertiserId,
                "iResMode", H.eResMode, "sCheckInTime", H.sCheckinTime, "sAgentOrderId", H.sAgentOrderId, "iAgentContact", H.iAgentContact, "iTariffType", H.eTariffType,
                "iActiveDays", H.iActiveDays, "iContactId", H.iContactId, "iMarketingLineId", H.iMarketingLineId, "iSelfCustFld_0", H.iSelfCustFld_0,
                "iSelfCustFld_1", H.iSelfCustFld_1, "iSelfCustFld_2", H.iSelfCustFld_2, "iSalesSegment", H.iSalesSegment, "iBoardBase", H.iBoardBase,
                "cPropertyOwnerFixed", H.cPropertyOwnerFixed, "cAgentFixed", H.cAgentFixed, "cCPI", H.cCPI, "sCCard", H.sCCard, "iCompanyId", H.iCompanyId,
                "bPaid", H.bPaid, "sSeats", H.sSeats);

            // The index i also addresses Res.lstSubItems, because Copy built aLines from that list
            // in the same order.
            for (int i = 0; bOk && i < wsRes.aLines.Length; i++)
            {
                wsRes_Room R = wsRes.aLines[i];
                // A new line's id is the next one for the whole item in Reservations, not just for
                // this order.
                int iLineId = (R.iLineId > 0) ? R.iLineId : NextLineId(mdb, "Reservations", Res.iItemId);
                // The key is the item and the line id. bOnLine is written as false on both insert
                // and update.
                bOk = Upsert(mdb, "Reservations", 2, new object[] { "dtCreated", dtNow },
                    "iItemId", Res.iItemId, "iLineId", iLineId, "iOrderId", iOrderId, "iLineType", iLineType, "iStatus", 1, "iLineStatus", 1, "bOnLine", false,
                    "dtUpdate", dtNow, "dtRepl", dtNow, "iUpdateBy", H.iUserId, "iSubItemId", R.iSubItemId, "dtStart", R.dtStart, "dtEnd", R.dtEnd, "cPrice", R.cPrice,
                    "iAdults", R.iAdults, "iChilds", R.iChilds, "iInfants", R.iInfants, "bCoupon", R.bCoupon, "cMidaliaCommission", R.cMidaliaCommission,
                    "iResLineId", R.iResLineId, "iClientId", R.iClientId, "sRemark", R.sRemark, "sOperationRemark", R.sOperationRemark, "cUnitPrice", R.cUnitPrice,
                    "cDiscount", R.cDiscount, "iRoomId", R.iRoomId, "bPaid", R.bPaid, "iRoomStatus", R.iRoomStatus, "sCheckInTime", R.sCheckInTime,
                    "sCheckOutTime", R.sCheckOutTime, "iPackageId", R.iPackageId, "bBlock", R.bBlock, "iBoardBase", R.eBoardBase, "sSeats", R.sSeats);
                InsUpdRoom Room = new InsUpdRoom() { LineId = iLineId, Adds = new List<int>() };
                // The id is written back to the sub-item, so the next save of this reservation
                // updates the row instead of inserting it.
                if (Res.lstSubItems[i] != null) Res.lstSubItems[i].iLineId = iLineId;
                foreach (wsRes_Extra E in R.aRoomExtras)
                {
                    // After any failure, the remaining extras are not written and record 0 in the
                    // response.
                    int iAddsLineId = bOk ? InsAdd(mdb, E, iOrderId, iLineId, R.iSubItemId, dtNow) : 0;
                    bOk = iAddsLineId > 0;
                    Room.Adds.Add(iAddsLineId);
                }
                response.Rooms.Add(Room);
            }
            foreach (wsRes_Extra E in wsRes.aResExtras)
            {
                // Order-level extras are attached to their own iReservationLineId, which Copy set
                // to 0 in insert mode.
                int iAddsLineId = bOk ? InsAdd(mdb, E, iOrderId, E.iReservationLineId, E.iSubItemId, dtNow) : 0;
                bOk = iAddsLineId > 0;
                response.Adds.Add(iAddsLineId);
            }
            foreach (wsRes_Room R in wsRes.aRoomsToDelete)
            {
                // Deletes run only while every earlier write has succeeded.
                if (bOk) bOk = mdb.ExecuteSQL("DELETE FROM Reservations WHERE iItemId = @iItemId AND iLineId = @iLineId", Params("@iItemId", Res.iItemId, "@iLineId", R.iLineId));
            }
            foreach (wsRes_Extra E in wsRes.aExtrasToDelete)
            {
                if (bOk) bOk = mdb.ExecuteSQL("DELETE FROM Adds WHERE iItemId = @iItemId AND iLineId = @iLineId", Params("@iItemId", Res.iItemId, "@iLineId", E.iLineId));
            }

            response.iItemId = Res.iItemId;
            response.iLineType = iLineType;
            // After a failure the response carries order id 0 and an error message, and
            // Res.iOrderId is set to the same value.
            response.iOrderId = bOk ? iOrderId : 0;
            if (!bOk) response.sErrMessage = "MakeReservation failed";
            Res.iOrderId = response.iOrderId;
            // The calendar table is refreshed only after a successful save and only when the
            // lowest bit of the license type is set.
            if (bOk && (Token.iLicenseType & 1) > 0)
            {
                mdb.Upd_tblCalendar();
            }
            return response;
        }

        private static int InsAdd(CMdb mdb, wsRes_Extra E, int iOrderId, int iReservationLineId, int iSubItemId, DateTime dtNow)
        {
            // An existing extra keeps its line id; a new one gets the item's next id in Adds.
            int iLineId = (E.iLineId > 0) ? E.iLineId : NextLineId(mdb, "Adds", E.iItemId);
            // The key is the item and the line id. dtCreated and iCreatedBy are written only on
            // insert. The price goes to both cAdds and cPrice, and a dtValue with a year of 1900
            // or earlier is stored as null.
            bool bOk = Upsert(mdb, "Adds", 2, new object[] { "dtCreated", dtNow, "iCreatedBy", E.iUpdateBy },
                "iItemId", E.iItemId, "iLineId", iLineId, "iOrderId", iOrderId, "iLineType", E.iLineType, "iStatus", 1, "iLineStatus", 1, "bOnLine", false,
                "dtUpdate", dtNow, "dtRepl", dtNow, "iUpdateBy", E.iUpdateBy, "iResLineId", E.iResLineId, "iReservationLineId", iReservationLineId,
                "iExtraId", E.iExtraId, "sAdds", E.sDesc, "cAdds", E.cPrice, "cPrice", E.cPrice, "iQty", E.iQty, "cUnitPrice", E.cUnitPrice, "cDiscount", E.cDiscount,
                "iQty_Adult", E.iQty_Adult, "cUnitPrice_Adult", E.cUnitPrice_Adult, "iQty_Child", E.iQty_Child, "cUnitPrice_Child", E.cUnitPrice_Child,
                "iDebitType", E.iDebitType, "iCurrency", E.iCurrency, "dtValue", (E.dtValue.Year > 1900) ? (object)E.dtValue : null, "sRemark", E.sRemark,
                "bCoupon", E.bCoupon, "iCouponItemId", E.iCouponItemId, "iCouponId", E.iCouponId, "sCouponNo", E.sCouponNo, "bIsPackageHeader", E.bIsPackageHeader,
                "iPackageId", E.iPackageId, "iPackageParentLineId", E.iPackageParentLineId, "iSubItemId", iSubItemId, "iRoomId", E.iRoomId,
                "cMidaliaCommission", E.cMidaliaCommission, "iPriceCategory", E.iPriceCategory, "bBonPrinted", E.bBonPrinted, "iClientId", E.iClientId, "iChildIndex", E.iChildIndex);
            // 0 marks failure, so callers treat any id above 0 as success.
            return bOk ? iLineId : 0;
        }

        /// <summary>
        /// Updates the row of the key (the first iKeys name/value pairs) with the values, or, when
        /// there is none, inserts it with the values and the insert-only ones (e.g. dtCreated).
        /// </summary>
        private static bool Upsert(CMdb mdb, string sTable, int iKeys, object[] aInsertOnly, params object[] a)
        {
            // The arguments are name/value pairs. The first iKeys names go to the WHERE clause and
            // the rest to SET, and every name goes into the column list. For example, iKeys 2 with
            // iItemId, iLineId and iOrderId gives "UPDATE t SET iOrderId = @iOrderId WHERE iItemId
            // = @iItemId AND iLineId = @iLineId". The names are placed directly in the SQL text,
            // so they must be column names.
            List<string> lstSet = new List<string>(), lstWhere = new List<string>(), lstCols = new List<string>();
            for (int i = 0; i < a.Length; i += 2)
            {
                ((i / 2 < iKeys) ? lstWhere : lstSet).Add((string)a[i] + " = @" + (string)a[i]);
                lstCols.Add((string)a[i]);
            }
            int iRows = mdb.Execute("UPDATE " + sTable + " SET " + string.Join(", ", lstSet) + " WHERE " + string.Join(" AND ", lstWhere), Params(a));
            // When the update touched rows, the method answers whether the count is positive. A
            // negative count answers false without attempting an insert.
            if (iRows != 0) return iRows > 0;
            // When no row matched, the insert uses all the pairs followed by the insert-only
            // pairs, which appear in both the parameters and the columns.
            object[] aAll = new object[a.Length + aInsertOnly.Length];
            a.CopyTo(aAll, 0);
            aInsertOnly.CopyTo(aAll, a.Length);
            for (int i = 0; i < aInsertOnly.Length; i += 2) lstCols.Add((string)aInsertOnly[i]);
            return mdb.Execute("INSERT INTO " + sTable + " (" + string.Join(", ", lstCols) + ") VALUES (@" + string.Join(", @", lstCols) + ")", Params(aAll)) > 0;
        }

        private static int NextLineId(CMdb mdb, string sTable, short iItemId)
        {
            // The result is the highest line id for the item plus one, or 1 when the table has no
            // rows for it.
            return mdb.ExecuteIntScalar("SELECT ifnull(max(iLineId), 0) + 1 FROM " + sTable + " WHERE iItemId = " + iItemId.ToString());
        }

        private static EzSqlParam[] Params(params object[] a)
        {
            // One parameter is made for each name/value pair, and a trailing unpaired element is
            // ignored. The name is stripped of a leading '@' and given one, so "iItemId" and
            // "@iItemId" both bind @iItemId. All parameters are typed Variant.
            EzSqlParam[] aParams = new EzSqlParam[a.Length / 2];
            for (int i = 0; i < aParams.Length; i++)
            {
                aParams[i] = new EzSqlParam(SqlDbType.Variant, a[2 * i + 1], "@" + ((string)a[2 * i]).TrimStart('@'));
            }
            return aParams;
        }

        /// <summary>
        /// Saves one room line of an order on the local database with the '~' statements of the
        /// UpdReservation query (item, order, line type, times and user already put in): 0 inserts
        /// a new line and 4 gives its id, 1 updates an existing one. With bSaveHistory the line as
        /// it was is kept in the lines' history before it is updated.
        /// </summary>
        public static bool InsUpdResLine(CInfoToken Token, CMdb mdb, CSubItem SI, short iItemId, int iOrderId, string[] sSQLs, bool bSaveHistory)
        {
            // Null strings are bound as "". The statements themselves are expected to already
            // contain the item, order, line type, times and user from the query text.
            EzSqlParam[] aParams = Params("@iResLineId", SI.iResLineId, "@iSubItemId", SI.iSubItemId, "@iRoomId", SI.iRoomId, "@dtStart", SI.dtStart, "@dtEnd", SI.dtEnd,
                "@iAdults", SI.iAdults, "@iChilds", SI.iChilds, "@iInfants", SI.iInfants, "@cPrice", SI.cPrice, "@cUnitPrice", SI.cUnitPrice, "@cDiscount", SI.cDiscount,
                "@bCoupon", SI.bCoupon, "@bBlock", SI.bBlock, "@iClientId", SI.iClientId, "@iRoomStatus", SI.iRoomStatus, "@iLineStatus", SI.iLineStatus,
                "@iBoardBase", (int)SI.eBoardBase, "@sRemark", SI.sRemark ?? "", "@sOperationRemark", SI.sOperationRemark ?? "", "@sCheckInTime", SI.sCheckInTime ?? "",
                "@sCheckOutTime", SI.sCheckOutTime ?? "", "@iLineId", SI.iLineId);
            // A positive line id means an update, optionally preceded by a history baseline of the
            // stored line. Otherwise statement 0 inserts the line and statement 4 reads its new
            // id.
            if (SI.iLineId > 0)
            {
                if (bSaveHistory)
                {
                    History.ResLinesHistory_InsertBaseLine(Token, mdb, iItemId, SI.iLineId);
                }
                return mdb.Execute(sSQLs[1], aParams) > 0;
            }
            if (mdb.Execute(sSQLs[0], aParams) <= 0)
            {
                return false;
            }
            // The new id is written back to the sub-item; an id query that gives 0 or less counts
            // as failure.
            SI.iLineId = mdb.ExecuteIntScalar(sSQLs[4]);
            return SI.iLineId > 0;
        }

        /// <summary>
        /// Saves one extra of an order on the local database with the '~' statements of the
        /// UpdReservation query: 2 inserts a new extra and 5 gives its id, 3 updates an existing
        /// one.
        /// </summary>
        public static bool InsUpdAdd(CInfoToken Token, CMdb mdb, CDBInterface DBInterface, CAdd A, string[] arr_sqlUpdRes, bool bIsJournalVoucher)
        {
            EzSqlParam[] aParams = Params("@iResLineId", A.iResLineId, "@iReservationLineId", A.iReservationLineId, "@iExtraId", A.iExtraId, "@sAdds", A.sDesc ?? "",
                "@cAdds", A.cPrice, "@iQty", A.iQty, "@cUnitPrice", A.cUnitPrice, "@cDiscount", A.cDiscount, "@iQty_Adult", A.iQty_Adult, "@cUnitPrice_Adult", A.cUnitPrice_Adult,
                "@iQty_Child", A.iQty_Child, "@cUnitPrice_Child", A.cUnitPrice_Child, "@iDebitType", (int)A.eDebitType, "@iCurrency", A.iCurrency,
                "@dtValue", (A.dtValue.Year > 1900) ? (object)A.dtValue : null, "@sRemark", A.sRemark ?? "", "@bCoupon", A.bCoupon, "@iCouponItemId", A.iCouponItemId,
                "@iCouponId", A.iCouponId, "@sCouponNo", A.sCouponNo ?? "", "@bIsPackageHeader", A.bIsPackageHeader, "@iPackageId", A.iPackageId,
                "@iPackageParentLineId", A.iPackageParentLineId, "@iSubItemId", A.iSubItemId, "@iRoomId", A.iRoomId, "@iPriceCategory", A.iPriceCategory,
                "@iClientId", A.iClientId, "@iChildIndex", A.iChildIndex, "@iLineStatus", A.iLineStatus, "@iLineId", A.iLineId);
            // The same choice as for room lines applies: a positive id runs update statement 3,
            // and otherwise insert statement 2 runs before id statement 5.
            if (A.iLineId > 0)
            {
                return mdb.Execute(arr_sqlUpdRes[3], aParams) > 0;
            }
            if (mdb.Execute(arr_sqlUpdRes[2], aParams) <= 0)
            {
                return false;
            }
            A.iLineId = mdb.ExecuteIntScalar(arr_sqlUpdRes[5]);
            return A.iLineId > 0;
        }

        /// <summary>
        /// Adds the active items (of the cash register or the restaurant) as extras of an order:
        /// of its room line iReservationsLineId, or of the whole order when that is 0. Each item is
        /// written through the server on line (Service given) or on the local database, and gets
        /// the new extras line id (iAddsLineId); the order's price is then recalculated on the
        /// server. True when every item was written.
        /// </summary>
        public static bool AddExtrasToReservation(eCallerOrigion_t eCaller, CInfoToken Token, CWebService Service, CMdb mdb, short iItemId, int iOrderId, eOrderLineType_t eLineType, int iReservationsLineId, ref List<CCashRegItem> lstItems)
        {
            // When there is no room line, the defaults stay: -1, 0 and 0 mark an extra of the
            // whole order.
            short iResLineId = -1;
            int iSubItemId = 0;
            short iRoomId = 0;
            if (iReservationsLineId > 0)
            {
                // A room line that does not exist in the local Reservations table answers false
                // before anything is written, even on the service path.
                DataSet ds = mdb.Fill("SELECT iResLineId, iSubItemId, iRoomId FROM Reservations WHERE iItemId = @iItemId AND iLineId = @iLineId", Params("@iItemId", iItemId, "@iLineId", iReservationsLineId));
                if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                    return false;
                DataRow dr = ds.Tables[0].Rows[0];
                iResLineId = Convert.ToInt16(dr["iResLineId"]);
                iSubItemId = Convert.ToInt32(dr["iSubItemId"]);
                iRoomId = Convert.ToInt16(dr["iRoomId"]);
            }
            string[] aSQLs = null;
            if (Service == null)
            {
                string sDtNow = dt.Now().ToString("yyyy-MM-dd HH:mm:ss");
                // The order's fixed values are substituted as text into the query, which is then
                // split on '~'. The placeholders that remain, such as @iLineId, are bound later by
                // InsUpdAdd's parameters.
                aSQLs = mdb.SQLQuery("UpdReservation").Replace("@iLineType", ((int)eLineType).ToString()).Replace("@iItemId", iItemId.ToString())
                    .Replace("@iOrderId", iOrderId.ToString()).Replace("@dtRepl", sDtNow).Replace("@dtCreated", sDtNow).Replace("@dtUpdate", sDtNow)
                    .Replace("@iCreatedBy", Token.iCurrUserId.ToString()).Replace("@iUpdateBy", Token.iCurrUserId.ToString()).Split(Convert.ToChar("~"));
            }
            bool bOk = true;
            foreach (CCashRegItem Item in lstItems)
            {
                // The first failure stops the loop. Inactive items, and items without an extra id,
                // are skipped and keep their iAddsLineId.
                if (!bOk)
                    break;
                if (!Item.bActive || Item.iExtraId <= 0)
                    continue;
                CAdd A = new CAdd();
                A.iItemId = iItemId;
                A.iExtraId = Item.iExtraId;
                A.sDesc = Item.sDesc;
                A.iQty = A.iQty_Adult = Item.iQty;
                A.cUnitPrice = A.cUnitPrice_Adult = Item.cUnitPrice;
                // The discount is rounded to 2 places and the price is net of it. For example, 2 ×
                // 50 with 10% gives a discount of 10.00 and a price of 90.
                A.cDiscount = decimal.Round(Item.iQty * Item.cUnitPrice * Item.cDiscountPercent / 100, 2);
                A.cPrice = Item.iQty * Item.cUnitPrice - A.cDiscount;
                A.iPriceCategory = Item.iPriceLevel;
                A.iCurrency = Token.iCountryCurrency;
                A.dtValue = dt.Now();
                A.sRemark = Item.sRemark;
                // The coupon flag follows the coupon id alone.
                A.bCoupon = Item.iCouponId > 0;
                A.iCouponItemId = Item.iCouponItemId;
                A.iCouponId = Item.iCouponId;
                A.sCouponNo = Item.sCouponNo;
                A.iClientId = Item.iClientId;
                A.iChildIndex = Item.iChildIndex;
                A.iResLineId = iResLineId;
                A.iReservationLineId = iReservationsLineId;
                A.iSubItemId = iSubItemId;
                A.iRoomId = iRoomId;
                A.iLineStatus = 1;
                A.iChangeLevel = 1;
                if (Service != null)
                {
                    A.iLineId = Service.InsUpdResExtra(Token.iCurrUserId, iItemId, A.iChangeLevel, false, iOrderId, eLineType, A.iResLineId, A.iReservationLineId, A.iExtraId, 0,
                        A.sDesc, A.cPrice, A.cMidaliaCommission, A.iQty, A.cUnitPrice, A.cDiscount, A.iLineStatus, A.iQty_Adult, A.cUnitPrice_Adult, A.iQty_Child,
                        A.cUnitPrice_Child, (short)A.eDebitType, A.iCurrency, A.dtValue, A.sRemark, A.bCoupon, A.iCouponItemId, A.iCouponId, A.sCouponNo, true,
                        A.bIsPackageHeader, A.iPackageId, A.iPackageParentLineId, A.iSubItemId, A.iRoomId, A.iPriceCategory, A.iClientId, A.iChildIndex);
                    // On the service path, success is a returned line id above 0.
                    bOk = A.iLineId > 0;
                }
                else
                {
                    // A new CDBInterface on the local database is made for every item.
                    bOk = InsUpdAdd(Token, mdb, new CDBInterface(mdb), A, aSQLs, false);
                }
                // Each written item gets the new extras line id, and the caller sees it through
                // the shared list's objects.
                if (bOk)
                    Item.iAddsLineId = A.iLineId;
            }
            if (bOk && Service != null)
            {
                // The order price is recalculated only on the service path, after every item has
                // succeeded; the local path leaves the price unchanged.
                Service.ReCalcOrderPrice(iItemId, iOrderId, (short)eLineType);
            }
            return bOk;
        }

        /// <summary>Marks the meal of that day of an extras line as eaten (or not) on the local database.</summary>
        public static void UpdAddsMealsTiming_bUsed(CInfoToken Token, CWebService Service, CMdb mdb, short iItemId, int iAddsLineId, DateTime dtDate, bool bUsed)
        {
            // Any row whose dtDate falls on the same calendar day as dtDate matches, from its
            // midnight up to the next midnight.
            mdb.ExecuteSQL("UPDATE AddsMealsTiming SET bUsed = @bUsed, dtRepl = @dtRepl WHERE iItemId = @iItemId AND iAddsLineId = @iAddsLineId AND dtDate >= @dtDay AND dtDate < @dtNextDay",
                Params("@bUsed", bUsed, "@dtRepl", dt.Now(), "@iItemId", iItemId, "@iAddsLineId", iAddsLineId, "@dtDay", dtDate.Date, "@dtNextDay", dtDate.Date.AddDays(1)));
        }

        /// <summary>
        /// Reads the order from the local database into Res, with its lines and extras; iClientId
        /// gets the order's client.
        /// </summary>
        public static bool FillReservation(CInfoToken Token, CMdb mdb, short iItemId, int iOrderId, eOrderLineType_t eLineType, ref CReservation Res, ref int iClientId)
        {
            DataSet dsLines = null;
            // The reservation's DB interface is replaced with one on the local database, so the
            // fill reads local tables.
            Res.DBInterface = new CDBInterface(mdb);
            // The lines DataSet filled by the call is not used afterwards.
            bool bOk = Res.Fill(iItemId, iItemId, eLineType, iOrderId, (short)Token.iLang, ref dsLines, false, eResFill_t.Full);
            // The client id is copied even when the fill fails.
            iClientId = Res.iClientId;
            return bOk;
        }

        /// <summary>Reads the client's details from the database.</summary>
        public static bool FillClientDetails(BCDBInterface DBInterface, short iItemId, int iClientId, ref CClient Client)
        {
            return Client.Fill(DBInterface, iItemId, iClientId);
        }
    }
}
