/*
 * Wraps the central server's on-line write calls. Each method makes one call to a shared PostBool,
 * PostInt, PostShort or PostObject helper of the partial class and returns that helper's answer
 * unchanged. The first argument is the server call's name; the rest are alternating field names
 * and values. The item id goes as iItemId, taken from a parameter or, for calls that take an
 * object, from that object. Posted names often differ from the parameter names, so the string
 * literal, not the C# name, is what the server sees.
 */
using System;
using EldeTro;
using RalteRia.Data.Request;
using RalteRia.Data.Response;
using eOrderLineType_t = EldeTro.eOrderLineType_t;

namespace EZdb
{
    /// <summary>
    /// The central server's writes that CDBInterface makes on line: extras, room types, joins,
    /// texts, schedules, room moves and the agency-channel search.
    /// </summary>
    public partial class CWebService
    {
        /// <summary>
        /// The reservation item id goes under the shared name iItemId. The order, currency and rate
        /// go under their own names, and the bool comes straight from PostBool.
        /// </summary>
        public bool UpdateOrder_ExchangeRate(short iResItemId, int iOrderId, short iCurrency, decimal cExchangeRate)
        {
            return PostBool("UpdateOrder_ExchangeRate", "iItemId", iResItemId, "iOrderId", iOrderId, "iCurrency", iCurrency, "cExchangeRate", cExchangeRate);
        }

        /// <summary>Writes the fields of the extra that were set; answers its id (a new one when it has none).</summary>
        public short InsUpdExtra(BCExtra Extra)
        {
            // The item id is read from Extra.iItemId, so the extra must carry its item before the
            // call. The whole object is posted as the field Extra.
            return PostShort("InsUpdExtra", "iItemId", Extra.iItemId, "Extra", Extra);
        }

        public int Upsert_SubItem(CSubItemDetails SI)
        {
            // As in InsUpdExtra, the item id comes from the object (SI.iItemId) and the whole
            // CSubItemDetails is posted as SI; the answer is read as an int.
            return PostInt("Upsert_SubItem", "iItemId", SI.iItemId, "SI", SI);
        }

        public bool SetRoomReceptionStatus(short iItemId, int iReservationsLineId, short iRoomId, eRoomReceptionStatus_t eRoomReceptionStatus, DateTime dtNow)
        {
            // The status enum is posted under the name iLastAction and dtNow under dtMarkClean, so
            // the time stamped is the one the caller passes in, not one taken here.
            return PostBool("SetRoomReceptionStatus", "iItemId", iItemId, "iReservationsLineId", iReservationsLineId, "iRoomId", iRoomId, "iLastAction", eRoomReceptionStatus, "dtMarkClean", dtNow);
        }

        public bool tblJoinLine_InsUpd(short iItemId, eJoinType_t eJoinType, int iLeftId, int iRightId, string sText, bool bActive)
        {
            // A join line is named by item, join type and the left and right ids; sText and
            // bActive are posted beside that key.
            return PostBool("tblJoinLine_InsUpd", "iItemId", iItemId, "iJoinType", eJoinType, "iLeftId", iLeftId, "iRightId", iRightId, "sText", sText, "bActive", bActive);
        }

        public bool tblJoinLine_Del(short iItemId, eJoinType_t eJoinType, int iLeftId, int iRightId, string sText)
        {
            // Posts the same key as tblJoinLine_InsUpd with bActive fixed to false.
            return PostBool("tblJoinLine_Del", "iItemId", iItemId, "iJoinType", eJoinType, "iLeftId", iLeftId, "iRightId", iRightId, "bActive", false);
        }

        public bool InsUpdtblRemarks(short iItemId, etblTextRefType_t etblTextRefType, int iRefId, string sRemark)
        {
            // Remarks and texts share one key of reference type and reference id; this call and
            // InsUpdtblTexts differ only in the server call and in posting the value as sRemark or
            // sText.
            return PostBool("InsUpdtblRemarks", "iItemId", iItemId, "iRefType", etblTextRefType, "iRefId", iRefId, "sRemark", sRemark);
        }

        public bool InsUpdtblTexts(short iItemId, etblTextRefType_t etblTextRefType, int iRefId, string sText)
        {
            return PostBool("InsUpdtblTexts", "iItemId", iItemId, "iRefType", etblTextRefType, "iRefId", iRefId, "sText", sText);
        }

        public int InsUpdWorkersScheduler(BCWorkerSchudelerLine Line)
        {
            // The item id comes from Line.iItemId and the whole scheduler line is posted as Line.
            return PostInt("InsUpdWorkersScheduler", "iItemId", Line.iItemId, "Line", Line);
        }

        public bool InsUpdAddsMealsTiming(BCMealTimingLine MealTimingLine, int iIndexOnList)
        {
            // The item id is read from MealTimingLine.iItemId; iIndexOnList is posted as its own
            // field beside the line.
            return PostBool("InsUpdAddsMealsTiming", "iItemId", MealTimingLine.iItemId, "Line", MealTimingLine, "iIndexOnList", iIndexOnList);
        }

        public bool InsUpdItemOverBooking(short iResItemId, DateTime dtDate, short iStatus)
        {
            // Only the date part is posted (DateTime.Date sets the time to midnight), so 14:30 and
            // 09:00 on the same day both write that day at 00:00.
            return PostBool("InsUpdItemOverBooking", "iItemId", iResItemId, "dtDate", dtDate.Date, "iStatus", iStatus);
        }

        public bool InvoiceJoin_UpdLine(short iItemId, int iLineId)
        {
            // iLineStatus is always posted as 0; the caller chooses only the item and the line.
            return PostBool("InvoiceJoin_UpdLine", "iItemId", iItemId, "iLineId", iLineId, "iLineStatus", 0);
        }

        /// <summary>Gives the receipt's key to the item's joins saved before it had one.</summary>
        public bool InvoiceJoin_UpdKey(short iItemId, int iInvInternalKey)
        {
            return PostBool("InvoiceJoin_UpdKey", "iItemId", iItemId, "iInvInternalKey", iInvInternalKey);
        }

        public bool UpdResLinesLines_iCouponInvoiceId(short ItemId, short iCouponType, int iTblLineId, short iTblIndex, int iInvoiceInternalKey)
        {
            // The posted names differ from the parameters: iTblLineId goes as iLineId, iTblIndex
            // as iIndex and iInvoiceInternalKey as iCouponInvoiceId.
            return PostBool("UpdResLinesLines_iCouponInvoiceId", "iItemId", ItemId, "iCouponType", iCouponType, "iLineId", iTblLineId, "iIndex", iTblIndex, "iCouponInvoiceId", iInvoiceInternalKey);
        }

        /// <summary>Writes a room (tblSIRoomsNames, found by its room id); answers the rows written.</summary>
        public int InsUpdSIRoomsNames(short iItemId, short iRoomId, int iSubItemId, string sRoomName, short iSort, short iBlockSort, decimal cPropertyOwnerPercent, decimal cManagementFee, DateTime dtCreated, DateTime dtEnd)
        {
            // The owner percent and management fee are posted as given, with no range check here,
            // and dtCreated and dtEnd keep their time parts.
            return PostInt("InsUpdSIRoomsNames", "iItemId", iItemId, "iRoomId", iRoomId, "iSubItemId", iSubItemId, "sRoomName", sRoomName, "iSort", iSort, "iBlockSort", iBlockSort, "cPropertyOwnerPercent", cPropertyOwnerPercent, "cManagementFee", cManagementFee, "dtCreated", dtCreated, "dtEnd", dtEnd);
        }

        #region room moves: each answers the line id written, 0 on failure

        public int MoveRoom(short iResItemId, int iUserId, int iLineId, int iSubItemId_New, short iRoomId_New, DateTime dtStart_New, short iNights, bool bSaveHistory)
        {
            // The user goes as iUpdateBy. The new place is the sub-item and room, starting at
            // dtStart_New for iNights nights.
            return PostInt("MoveRoom", "iItemId", iResItemId, "iUpdateBy", iUserId, "iLineId", iLineId, "iSubItemId", iSubItemId_New, "iRoomId", iRoomId_New, "dtStart", dtStart_New, "iNights", iNights, "bSaveHistory", bSaveHistory);
        }

        public int SplitRoom(short iResItemId, int iReservationsLineId, int iUserId, short iLineType, int iOrderId, int iSubItemId, short iResLineId, DateTime dtStart, short iRoomId, short iNights, DateTime dtSplit)
        {
            // Both the reservations line id (posted as iLineId) and iResLineId are posted, with
            // the order and line type. dtSplit is posted beside the line's own dtStart.
            return PostInt("SplitRoom", "iItemId", iResItemId, "iLineId", iReservationsLineId, "iUpdateBy", iUserId, "iLineType", iLineType, "iOrderId", iOrderId, "iSubItemId", iSubItemId, "iResLineId", iResLineId, "dtStart", dtStart, "iRoomId", iRoomId, "iNights", iNights, "dtSplit", dtSplit);
        }

        public int MoveDayUseRoom_RoomOnly(short iResItemId, int iReservationLineId, int iSubItemId_New, short iRoomId_New, bool bSaveHistory, int iUserId)
        {
            // Unlike MoveRoom, this posts no dates or night count, only the new sub-item and room
            // for the line.
            return PostInt("MoveDayUseRoom_RoomOnly", "iItemId", iResItemId, "iLineId", iReservationLineId, "iSubItemId", iSubItemId_New, "iRoomId", iRoomId_New, "bSaveHistory", bSaveHistory, "iUpdateBy", iUserId);
        }

        public int RemRoomBlock(short iResItemId, int iUserId, int iLineId, bool bSaveHistory)
        {
            return PostInt("RemRoomBlock", "iItemId", iResItemId, "iUpdateBy", iUserId, "iLineId", iLineId, "bSaveHistory", bSaveHistory);
        }

        public int MoveRoom_ByLineId2(short iResItemId, int iUserId, int iLineId, int iSubItemId_New, short iRoomId_New, DateTime dtCheckIn_New, DateTime dtCheckOut_New, bool bSaveHistory)
        {
            // The new check-in and check-out go as dtStart and dtEnd, where MoveRoom posts a start
            // and a night count instead.
            return PostInt("MoveRoom_ByLineId2", "iItemId", iResItemId, "iUpdateBy", iUserId, "iLineId", iLineId, "iSubItemId", iSubItemId_New, "iRoomId", iRoomId_New, "dtStart", dtCheckIn_New, "dtEnd", dtCheckOut_New, "bSaveHistory", bSaveHistory);
        }

        public int UpdReservation_TryMergeRoom(short iResItemId, int iUserId, short iLineType, int iLineId)
        {
            // iLineType is a short here, where the reservation calls in the other file take
            // eOrderLineType_t.
            return PostInt("UpdReservation_TryMergeRoom", "iItemId", iResItemId, "iUpdateBy", iUserId, "iLineType", iLineType, "iLineId", iLineId);
        }

        #endregion

        #region The settings tables an off-line station sends when it goes on line (MidaLia.CReplByLocal)

        public bool InsUpdItemBarcode(short iItemId, string sItemInternalCode, string sCode, string sCode2)
        {
            // sItemInternalCode is posted as sInternalBarcode, sCode as sBarcode and sCode2 as
            // sBarcode2.
            return PostBool("InsUpdItemBarcode", "iItemId", iItemId, "sInternalBarcode", sItemInternalCode, "sBarcode", sCode, "sBarcode2", sCode2);
        }

        public int InsUpdRoomMaintenance(short iItemId, int iLineId, short iRoomId, string sDesc, int iOrderId, DateTime dtCreated, DateTime dtStart, DateTime dtEnd, bool bStatus, bool bDeleted)
        {
            // bDeleted is posted as a field, so a removal goes through this same upsert.
            return PostInt("InsUpdRoomMaintenance", "iItemId", iItemId, "iLineId", iLineId, "iRoomId", iRoomId, "sDesc", sDesc, "iOrderId", iOrderId, "dtCreated", dtCreated, "dtStart", dtStart, "dtEnd", dtEnd, "bStatus", bStatus, "bDeleted", bDeleted);
        }

        public int InsUpdRoomInfo(short iItemId, int iLineId, short iRoomId, short iLineType, string sValue, bool bBold, bool bDeleted)
        {
            return PostInt("InsUpdRoomInfo", "iItemId", iItemId, "iLineId", iLineId, "iRoomId", iRoomId, "iLineType", iLineType, "sValue", sValue, "bBold", bBold, "bDeleted", bDeleted);
        }

        public int InsUpdCleanTypes(short iItemId, int iCleanId, string sDesc, string sShortDesc, bool bCheckIn, bool bCheckOut, bool bDaily)
        {
            return PostInt("InsUpdCleanTypes", "iItemId", iItemId, "iCleanId", iCleanId, "sDesc", sDesc, "sShortDesc", sShortDesc, "bCheckIn", bCheckIn, "bCheckOut", bCheckOut, "bDaily", bDaily);
        }

        public int InsUpdRoomsCleanTime(short iItemId, short iRefType, int iSubItemId, short iRoomId, int iCleanId, decimal dTime)
        {
            return PostInt("InsUpdRoomsCleanTime", "iItemId", iItemId, "iRefType", iRefType, "iSubItemId", iSubItemId, "iRoomId", iRoomId, "iCleanId", iCleanId, "dTime", dTime);
        }

        public int InsDeposit(short iItemId, short iResItemId, short iHPIndex, short iDepositId, short iLineStatus, DateTime dtDate, int iUpdateBy)
        {
            // Two item ids are posted: iItemId names the target of the call, and iResItemId
            // travels beside it as data.
            return PostInt("InsDeposit", "iItemId", iItemId, "iResItemId", iResItemId, "iHPIndex", iHPIndex, "iDepositId", iDepositId, "iLineStatus", iLineStatus, "dtDate", dtDate, "iUpdateBy", iUpdateBy);
        }

        public bool UpdDepositLine(short iItemId, short iDepositId, int iLineId, int iInvoiceTenderLineId)
        {
            // Ties a deposit line to an invoice tender line through iInvoiceTenderLineId.
            return PostBool("UpdDepositLine", "iItemId", iItemId, "iDepositId", iDepositId, "iLineId", iLineId, "iInvoiceTenderLineId", iInvoiceTenderLineId);
        }

        public int InsUpdHolidays(short iItemId, int iLineId, string sDesc, DateTime dtStart, DateTime dtEnd)
        {
            return PostInt("InsUpdHolidays", "iItemId", iItemId, "iLineId", iLineId, "sDesc", sDesc, "dtStart", dtStart, "dtEnd", dtEnd);
        }

        public bool InsUpdExpensesTypes(short iItemId, short iExpenseId, string sDesc, int iExpenseType, decimal cPartiality, decimal cDepreciation, decimal cVatPartiality)
        {
            return PostBool("InsUpdExpensesTypes", "iItemId", iItemId, "iExpenseId", iExpenseId, "sDesc", sDesc, "iExpenseType", iExpenseType, "cPartiality", cPartiality, "cDepreciation", cDepreciation, "cVatPartiality", cVatPartiality);
        }

        public bool InsUpdCurrencies(short iItemId, short iCurrencyId, string sShortDesc, string sCountryName, string sCurrencySymbol)
        {
            return PostBool("InsUpdCurrencies", "iItemId", iItemId, "iCurrencyId", iCurrencyId, "sShortDesc", sShortDesc, "sCountryName", sCountryName, "sCurrencySymbol", sCurrencySymbol);
        }

        public int InsUpdPriceLevels_BetweenDates(short iItemId, int iLineId, short iPriceLevel, DateTime dtStart, DateTime dtEnd, bool bActive)
        {
            return PostInt("InsUpdPriceLevels_BetweenDates", "iItemId", iItemId, "iLineId", iLineId, "iPriceLevel", iPriceLevel, "dtStart", dtStart, "dtEnd", dtEnd, "bActive", bActive);
        }

        #endregion

        public wsSearchHorels_Response AgencyChannels_SearchHotels(wsSearchHorels_Request Request)
        {
            // The item id is taken from Request.Id_Hotel, so Request must not be null. The answer
            // is read by PostObject as wsSearchHorels_Response.
            return PostObject<wsSearchHorels_Response>("AgencyChannels_SearchHotels", "iItemId", Request.Id_Hotel, "Request", Request);
        }
    }
}
