/*
 * Wraps the central server's write calls for item settings, clients, coupons, prices, activities,
 * reservations, invoices, cleaning, exchange rates and off-line uploads. Apart from
 * GetSIInternetPrice and one overload that forwards to another, each method makes one call to a
 * shared Post helper (PostBool, PostInt, PostShort, PostObject or PostDataSet). Arguments go as
 * alternating field names and values, and each method returns what that helper answers.
 * GetSIInternetPrice is the only method that reads the reply itself: it sums the rows of the
 * returned DataSet into out values. The exchange-rate calls post no item id, and Mail_Get_Smtp
 * takes its item id from the shared _Token field instead of a parameter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using EldeTro;
using RalteRia.Data.Response;
using eOrderLineType_t = EldeTro.eOrderLineType_t;

namespace EZdb
{
    /// <summary>
    /// The central server's writes: upserts, deletes, reservations, invoices, cleaning, rates and
    /// the upload of work done off-line. Field names are the server's column names.
    /// </summary>
    public partial class CWebService
    {
        #region params, clients, setup tables

        /// <summary>
        /// sParam is posted under the field name sName.
        /// </summary>
        public bool InsUpdItemParam(short iItemId, string sParam, string sValue)
        {
            return PostBool("InsUpdItemParam", "iItemId", iItemId, "sName", sParam, "sValue", sValue);
        }

        public bool InsUpdItemParamLong(short iItemId, short iLang, string sParam, string sValue)
        {
            // Same shape as InsUpdItemParam, with iLang posted beside the name and value.
            return PostBool("InsUpdItemParamLong", "iItemId", iItemId, "iLang", iLang, "sName", sParam, "sValue", sValue);
        }

        /// <summary>
        /// Writes the client and returns its id on the server (a new id when iClientId is 0).
        /// </summary>
        public int InsUpdClientDetails(short iItemId, CClient Client)
        {
            // The item id comes from the parameter, not from the client, and the whole CClient is
            // posted as Client.
            return PostInt("InsUpdClientDetails", "iItemId", iItemId, "Client", Client);
        }

        public bool InsUpdClientDetails(short iItemId, CClient[] aClients)
        {
            // The array overload posts to a different server call, InsUpdClientsDetails, and
            // answers only a bool, so no ids come back for new clients.
            return PostBool("InsUpdClientsDetails", "iItemId", iItemId, "aClients", aClients);
        }

        public bool DelClient(short iItemId, int iClientId)
        {
            return PostBool("DelClient", "iItemId", iItemId, "iClientId", iClientId);
        }

        public int InsUpdClientStatusType(short iItemId, int iStatusId, string sDesc)
        {
            return PostInt("InsUpdClientStatusType", "iItemId", iItemId, "iStatusId", iStatusId, "sDesc", sDesc);
        }

        public int InsUpdtblStatus(short iItemId, string sTblName, int iStatusId, string sDesc)
        {
            // Unlike InsUpdClientStatusType, this posts a table name, so one call serves status
            // lists of more than one table.
            return PostInt("InsUpdtblStatus", "iItemId", iItemId, "sTblName", sTblName, "iStatusId", iStatusId, "sDesc", sDesc);
        }

        public int InsUpdExtrasDepartments(short iItemId, int iDeptId, int iParentDeptId, string sDesc, bool bActive, int iBonType, int iFireType, int iFlag, string sColor)
        {
            // The parent department, printing and flag ints and the colour string are posted as
            // given.
            return PostInt("InsUpdExtrasDepartments", "iItemId", iItemId, "iDeptId", iDeptId, "iParentDeptId", iParentDeptId, "sDesc", sDesc, "bActive", bActive, "iBonType", iBonType, "iFireType", iFireType, "iFlag", iFlag, "sColor", sColor);
        }

        public int InsUpdCouponLines(short iItemId, int iSeriesId, int iCouponId, int iCouponInternalKey, string sCouponNo, int iStatus, decimal cValue, int iGuestClientId, DateTime dtValidEnd, DateTime dtCreated, int iCreatedBy)
        {
            // Forwards to the full overload with bStatusOnly set to false.
            return InsUpdCouponLines(iItemId, iSeriesId, iCouponId, iCouponInternalKey, sCouponNo, iStatus, cValue, iGuestClientId, dtValidEnd, dtCreated, iCreatedBy, false);
        }

        public int InsUpdCouponLines(short iItemId, int iSeriesId, int iCouponId, int iCouponInternalKey, string sCouponNo, int iStatus, decimal cValue, int iGuestClientId, DateTime dtValidEnd, DateTime dtCreated, int iCreatedBy, bool bStatusOnly)
        {
            // bStatusOnly is posted as a plain field beside all the coupon values; the full field
            // set goes in either case.
            return PostInt("InsUpdCouponLines", "iItemId", iItemId, "iSeriesId", iSeriesId, "iCouponId", iCouponId, "iCouponInternalKey", iCouponInternalKey, "sCouponNo", sCouponNo, "iStatus", iStatus, "cValue", cValue, "iGuestClientId", iGuestClientId, "dtValidEnd", dtValidEnd, "dtCreated", dtCreated, "iCreatedBy", iCreatedBy, "bStatusOnly", bStatusOnly);
        }

        public int InsUpdCouponLinesLines(short iItemId, int iCouponInternalKey, int iIndex, int iExtraItemId, int iExtraId, int iQty, bool bIsPackageHeader, bool bPackageWithLina, bool bIsPackageLine)
        {
            // A coupon's lines are keyed by iCouponInternalKey and iIndex. The three package flags
            // are posted as given.
            return PostInt("InsUpdCouponLinesLines", "iItemId", iItemId, "iCouponInternalKey", iCouponInternalKey, "iIndex", iIndex, "iExtraItemId", iExtraItemId, "iExtraId", iExtraId, "iQty", iQty, "bIsPackageHeader", bIsPackageHeader, "bPackageWithLina", bPackageWithLina, "bIsPackageLine", bIsPackageLine);
        }

        public int InsUpdCouponTypes(short iItemId, int iCouponId, int iCouponCompanyId, string sDesc, decimal cCouponValue, bool bMyCoupon, bool bActive, int iCouponType, int iFlag, string sCouponCode, DateTime dtStart, DateTime dtEnd, string sBenefitId)
        {
            // dtStart and dtEnd keep their time parts; sBenefitId and sCouponCode are posted as
            // strings.
            return PostInt("InsUpdCouponTypes", "iItemId", iItemId, "iCouponId", iCouponId, "iCouponCompanyId", iCouponCompanyId, "sDesc", sDesc, "cCouponValue", cCouponValue, "bMyCoupon", bMyCoupon, "bActive", bActive, "iCouponType", iCouponType, "iFlag", iFlag, "sCouponCode", sCouponCode, "dtStart", dtStart, "dtEnd", dtEnd, "sBenefitId", sBenefitId);
        }

        public int ActivateDynamicCoupon(short iItemId, int iCouponInternalKey, int iClientId, int iInvoiceInternalKey)
        {
            // Names the coupon by its internal key and passes the client and invoice that activate
            // it.
            return PostInt("ActivateDynamicCoupon", "iItemId", iItemId, "iCouponInternalKey", iCouponInternalKey, "iClientId", iClientId, "iInvoiceInternalKey", iInvoiceInternalKey);
        }

        public int InsUpdItemPrice(short iItemId, int iLineId, int iSubItemId, int iPriceLevel, decimal cWeekEnd, decimal cMidWeek, decimal cOneNightMidWeek, decimal cOneNightWeekend, int iAdultsIncInPrice, decimal cAddAdult, decimal cAddAdult_Weekend, decimal cChild, decimal cChild_Weekend, decimal cInfant, decimal cSingle_MidWeek, decimal cSingle_WeekEnd, decimal cSingle_MidWeek_OneNight, decimal cSingle_WeekEnd_OneNight, decimal cDailyRes_Single, decimal cDailyRes, int iUpdateBy, DateTime dtStart, DateTime dtEnd, bool bActive, bool bHolidayPriceList, int iCurrency, short iBoardBase, decimal cSecondExtraAdult_MidWeek, decimal cSecondExtraAdult_Weekend, decimal cSaparateRoom_3Childs, decimal cSaparateRoom_3Childs_Weekend)
        {
            // Posts thirty-one name/value pairs in one call: each weekday, weekend, one-night,
            // single, extra-adult, child and day-use rate, plus dates, currency, board base and
            // the updating user. Every posted name matches its parameter name.
            return PostInt("InsUpdItemPrice", "iItemId", iItemId, "iLineId", iLineId, "iSubItemId", iSubItemId, "iPriceLevel", iPriceLevel, "cWeekEnd", cWeekEnd, "cMidWeek", cMidWeek, "cOneNightMidWeek", cOneNightMidWeek, "cOneNightWeekend", cOneNightWeekend, "iAdultsIncInPrice", iAdultsIncInPrice, "cAddAdult", cAddAdult, "cAddAdult_Weekend", cAddAdult_Weekend, "cChild", cChild, "cChild_Weekend", cChild_Weekend, "cInfant", cInfant, "cSingle_MidWeek", cSingle_MidWeek, "cSingle_WeekEnd", cSingle_WeekEnd, "cSingle_MidWeek_OneNight", cSingle_MidWeek_OneNight, "cSingle_WeekEnd_OneNight", cSingle_WeekEnd_OneNight, "cDailyRes_Single", cDailyRes_Single, "cDailyRes", cDailyRes, "iUpdateBy", iUpdateBy, "dtStart", dtStart, "dtEnd", dtEnd, "bActive", bActive, "bHolidayPriceList", bHolidayPriceList, "iCurrency", iCurrency, "iBoardBase", iBoardBase, "cSecondExtraAdult_MidWeek", cSecondExtraAdult_MidWeek, "cSecondExtraAdult_Weekend", cSecondExtraAdult_Weekend, "cSaparateRoom_3Childs", cSaparateRoom_3Childs, "cSaparateRoom_3Childs_Weekend", cSaparateRoom_3Childs_Weekend);
        }

        public int InsUpdPriceLevels(short iItemId, int iPriceLevel, bool bActive, string sDesc, bool bBreakFastInclude, bool bLunchInclude, bool bDinnerInclude, int iBoardBases, bool bVirtual, string sParams)
        {
            // The meal-inclusion flags, board bases and the sParams string are posted as they
            // stand.
            return PostInt("InsUpdPriceLevels", "iItemId", iItemId, "iPriceLevel", iPriceLevel, "bActive", bActive, "sDesc", sDesc, "bBreakFastInclude", bBreakFastInclude, "bLunchInclude", bLunchInclude, "bDinnerInclude", bDinnerInclude, "iBoardBases", iBoardBases, "bVirtual", bVirtual, "sParams", sParams);
        }

        public int InsUpdAgents(short iItemId, int iAgentId, int iAgentType, int iClientId, decimal cAgent, int iPriceLevel)
        {
            return PostInt("InsUpdAgents", "iItemId", iItemId, "iAgentId", iAgentId, "iAgentType", iAgentType, "iClientId", iClientId, "cAgent", cAgent, "iPriceLevel", iPriceLevel);
        }

        public short InsUpdPackageHeader(short iItemId, int iPackageId, int iExtraId, bool bWithLina, bool bDynamic, decimal cRoomPrice, bool bActive, bool bVirtual, bool bTicket)
        {
            // Answers a short through PostShort, while InsUpdPackageLine answers an int for the
            // same iPackageId.
            return PostShort("InsUpdPackageHeader", "iItemId", iItemId, "iPackageId", iPackageId, "iExtraId", iExtraId, "bWithLina", bWithLina, "bDynamic", bDynamic, "cRoomPrice", cRoomPrice, "bActive", bActive, "bVirtual", bVirtual, "bTicket", bTicket);
        }

        public int InsUpdPackageLine(short iItemId, int iPackageId, int iIndex, int iExtraId, int iQty, decimal cPrice, bool bActive)
        {
            // Lines of a package are keyed by iPackageId and iIndex.
            return PostInt("InsUpdPackageLine", "iItemId", iItemId, "iPackageId", iPackageId, "iIndex", iIndex, "iExtraId", iExtraId, "iQty", iQty, "cPrice", cPrice, "bActive", bActive);
        }

        public int InsUpdTaxSettings(short iItemId, int iLineId, string sDesc, decimal cTax, bool bIncInPrice, bool bRoomRate, bool bServicies)
        {
            // cTax is posted together with the flags for whether it is in the price and whether it
            // applies to room rates or services.
            return PostInt("InsUpdTaxSettings", "iItemId", iItemId, "iLineId", iLineId, "sDesc", sDesc, "cTax", cTax, "bIncInPrice", bIncInPrice, "bRoomRate", bRoomRate, "bServicies", bServicies);
        }

        public int InsUpdUsers(short iItemId, int iUserId, string sFullName, string sUserName, string sUserPwd, short iPermission, bool bActive, string sEMailAdd, int iBranchItemId, string sTel1, bool bMidaliaNewsLetter)
        {
            // Posts the user's fields as they stand, including the permission short and the branch
            // item id.
            return PostInt("InsUpdUsers", "iItemId", iItemId, "iUserId", iUserId, "sFullName", sFullName, "sUserName", sUserName, "sUserPwd", sUserPwd, "iPermission", iPermission, "bActive", bActive, "sEMailAdd", sEMailAdd, "iBranchItemId", iBranchItemId, "sTel1", sTel1, "bMidaliaNewsLetter", bMidaliaNewsLetter);
        }

        public int InsUpdServiceWorkers(short iItemId, int iWorkerId, string sName, string sEMailAdd, string sTel1, int iWorkerType, long iTreats, bool bActive, string sColor, string sUniqeBarcode, int iGender)
        {
            // iTreats is a long, the same width as iTreatId in InsUpdActvTreatTypes and
            // InsUpdActivity.
            return PostInt("InsUpdServiceWorkers", "iItemId", iItemId, "iWorkerId", iWorkerId, "sName", sName, "sEMailAdd", sEMailAdd, "sTel1", sTel1, "iWorkerType", iWorkerType, "iTreats", iTreats, "bActive", bActive, "sColor", sColor, "sUniqeBarcode", sUniqeBarcode, "iGender", iGender);
        }

        public short InsUpdActivityType(short iItemId, int iActivityId, string sDesc, int iDeptId, bool bActive, int iType, int iQty, int iSort, int iDefaultCleanId)
        {
            // Answers a short through PostShort.
            return PostShort("InsUpdActivityType", "iItemId", iItemId, "iActivityId", iActivityId, "sDesc", sDesc, "iDeptId", iDeptId, "bActive", bActive, "iType", iType, "iQty", iQty, "iSort", iSort, "iDefaultCleanId", iDefaultCleanId);
        }

        public int InsUpdActvTreatTypes(short iItemId, long iTreatId, int iDeptId, string sDesc, bool bActive, string sColor)
        {
            return PostInt("InsUpdActvTreatTypes", "iItemId", iItemId, "iTreatId", iTreatId, "iDeptId", iDeptId, "sDesc", sDesc, "bActive", bActive, "sColor", sColor);
        }

        public int InsUpdActivitiesJoinExtras(short iItemId, int iActivityItemId, int iActivityId, int iExtraItemId, int iExtraId, bool bStatus)
        {
            // Two item ids are posted beside iItemId: one for the activity and one for the extra,
            // so the two can belong to different items.
            return PostInt("InsUpdActivitiesJoinExtras", "iItemId", iItemId, "iActivityItemId", iActivityItemId, "iActivityId", iActivityId, "iExtraItemId", iExtraItemId, "iExtraId", iExtraId, "bStatus", bStatus);
        }

        public int InsUpdMarketingLines(short iItemId, int iLineId, int iHeaderLineId, int iStatus, int iNextStatus, int iClerkId, string sSummary, DateTime dtStatus, DateTime dtNextStatus, int iLineType)
        {
            // Both the current and the next status are posted with their dates.
            return PostInt("InsUpdMarketingLines", "iItemId", iItemId, "iLineId", iLineId, "iHeaderLineId", iHeaderLineId, "iStatus", iStatus, "iNextStatus", iNextStatus, "iClerkId", iClerkId, "sSummary", sSummary, "dtStatus", dtStatus, "dtNextStatus", dtNextStatus, "iLineType", iLineType);
        }

        /// <summary>Saves a reservation-terms line (GarbeZa.MyClasses.CResTermsSettings.Upsert).</summary>
        public bool InsUpdResTerms(short iItemId, int iLineId, bool bActive, int ieLineType, int iFlag_eOrderLineType, int iFlag_eOrderType2, int iItemBranchId, short iLang, int iSalesSegment, int iSelfCustField_0, int iSort, string lstDepts, string lstSIs, string sValue_0)
        {
            // The department and sub-item lists go as the strings lstDepts and lstSIs, and the
            // flags as plain ints.
            return PostBool("InsUpdResTerms", "iItemId", iItemId, "iLineId", iLineId, "bActive", bActive, "ieLineType", ieLineType, "iFlag_eOrderLineType", iFlag_eOrderLineType, "iFlag_eOrderType2", iFlag_eOrderType2, "iItemBranchId", iItemBranchId, "iLang", iLang, "iSalesSegment", iSalesSegment, "iSelfCustField_0", iSelfCustField_0, "iSort", iSort, "lstDepts", lstDepts, "lstSIs", lstSIs, "sValue_0", sValue_0);
        }

        /// <summary>Saves a marketing record (GarbeZa.CMarketingHeader); iLineId 0 numbers a new one. Answers its iLineId.</summary>
        public int InsUpdMarketingHeader(short iItemId, int iLineId, bool bDeleted, int iAdvertiserId, int iClientId, int iContactId, int iMarketingStatus, string sDesc, int iClerkId)
        {
            // bDeleted is posted as a field, so deleting a marketing record also goes through this
            // upsert.
            return PostInt("InsUpdMarketingHeader", "iItemId", iItemId, "iLineId", iLineId, "bDeleted", bDeleted, "iAdvertiserId", iAdvertiserId, "iClientId", iClientId, "iContactId", iContactId, "iMarketingStatus", iMarketingStatus, "sDesc", sDesc, "iClerkId", iClerkId);
        }

        public int SetLangName(short iItemId, short iSubType, short iLang, int iRefId, string sName)
        {
            // iSubType and iRefId name what is being named, and iLang the language of sName.
            return PostInt("SetLangName", "iItemId", iItemId, "iSubType", iSubType, "iLang", iLang, "iRefId", iRefId, "sName", sName);
        }

        public int InsUpd_CashRegisterHistory(short iItemId, int iLineId, short iCashRegisterNo, short iActionType, int iUpdateBy, DateTime dtCreated, string sValue)
        {
            // iActionType and sValue describe the register action; dtCreated is the time passed by
            // the caller.
            return PostInt("InsUpd_CashRegisterHistory", "iItemId", iItemId, "iLineId", iLineId, "iCashRegisterNo", iCashRegisterNo, "iActionType", iActionType, "iUpdateBy", iUpdateBy, "dtCreated", dtCreated, "sValue", sValue);
        }

        /// <summary>Marks an extra's coupon received (Adds); answers the rows written.</summary>
        public int UpdAddsCouponRecieved(short iItemId, int iLineId, short iCouponItemId, short iCouponId, string sCouponNo, int iCouponRecievedBy)
        {
            // bCouponRecieved is fixed to true, so this call can only mark a coupon received,
            // never clear that mark.
            return PostInt("UpdAddsCouponRecieved", "iItemId", iItemId, "iLineId", iLineId, "bCouponRecieved", true, "iCouponItemId", iCouponItemId, "iCouponId", iCouponId, "sCouponNo", sCouponNo, "iCouponRecievedBy", iCouponRecievedBy);
        }

        /// <summary>Marks a room line's coupon received (ResLinesLines); answers the rows written.</summary>
        public int UpdResLinesLinesCouponRecieved(short iItemId, int iReservationLineId, int iLineId, short iCouponItemId, short iCouponId, string sCouponNo, int iCouponRecievedBy, DateTime dtCouponRecieved)
        {
            // As with UpdAddsCouponRecieved, bCouponRecieved is fixed to true; here the time
            // received is the caller's dtCouponRecieved.
            return PostInt("UpdResLinesLinesCouponRecieved", "iItemId", iItemId, "iReservationLineId", iReservationLineId, "iLineId", iLineId, "bCouponRecieved", true, "iCouponItemId", iCouponItemId, "iCouponId", iCouponId, "sCouponNo", sCouponNo, "iCouponRecievedBy", iCouponRecievedBy, "dtCouponRecieved", dtCouponRecieved);
        }

        /// <summary>Writes a restaurant table's state (RestaurantTblsStatus); answers the rows written.</summary>
        public int InsUpdRestaurantTblStatus(short iItemId, short iTableId, string sValue)
        {
            // The table's whole state goes as one string, sValue.
            return PostInt("InsUpdRestaurantTblStatus", "iItemId", iItemId, "iTableId", iTableId, "sValue", sValue);
        }

        /// <summary>Writes an expense line (tblExpenses); answers its line id, a new one when it has none.</summary>
        public int InsUpdExpense(short iItemId, int iLineId, int iSubItemId, short iRoomId, int iParentLineId, bool bHasChilds, short iExpenseId, DateTime dtCreated, DateTime dtValue, decimal cInputAmount, decimal cAmountNoVat, decimal cVat, decimal cAmount)
        {
            // All four amounts are posted as the caller computed them; nothing here derives VAT or
            // net from the total.
            return PostInt("InsUpdExpense", "iItemId", iItemId, "iLineId", iLineId, "iSubItemId", iSubItemId, "iRoomId", iRoomId, "iParentLineId", iParentLineId, "bHasChilds", bHasChilds, "iExpenseId", iExpenseId, "dtCreated", dtCreated, "dtValue", dtValue, "cInputAmount", cInputAmount, "cAmountNoVat", cAmountNoVat, "cVat", cVat, "cAmount", cAmount);
        }

        #endregion

        #region activities

        public int InsUpdActivity(short iItemId, int iAddsLineId, int iIndex, int iActivityItemId, int iActivityId, DateTime dtStart, DateTime dtEnd, int iQty, int iStatus, long iTreatId, int iWorkerId, string sRemark)
        {
            // iActivityItemId lets the activity belong to another item than iItemId. iTreatId is a
            // long.
            return PostInt("InsUpdActivity", "iItemId", iItemId, "iAddsLineId", iAddsLineId, "iIndex", iIndex, "iActivityItemId", iActivityItemId, "iActivityId", iActivityId, "dtStart", dtStart, "dtEnd", dtEnd, "iQty", iQty, "iStatus", iStatus, "iTreatId", iTreatId, "iWorkerId", iWorkerId, "sRemark", sRemark);
        }

        public bool InsUpdActivities(short iItemId, int iAddsLineId, List<BCActivityLine> lst)
        {
            // The whole list is posted as lst under one extra line; the answer is only a bool.
            return PostBool("InsUpdActivities", "iItemId", iItemId, "iAddsLineId", iAddsLineId, "lst", lst);
        }

        public DataSet dsInsUpdActivity(short iItemId, int iAddsLineId, int iIndex, int iCreatedBy, short iActivityId, DateTime dtStart, DateTime dtEnd, short bActive, short bBlock, long iConfirmationId, int iWorkerId, string sNote)
        {
            // Answers a DataSet, not an id, and posts sNote under the name sRemark. bActive and
            // bBlock are shorts here, not bools.
            return PostDataSet("dsInsUpdActivity", "iItemId", iItemId, "iAddsLineId", iAddsLineId, "iIndex", iIndex, "iCreatedBy", iCreatedBy, "iActivityId", iActivityId, "dtStart", dtStart, "dtEnd", dtEnd, "bActive", bActive, "bBlock", bBlock, "iConfirmationId", iConfirmationId, "iWorkerId", iWorkerId, "sRemark", sNote);
        }

        public bool UpdActivity_RoomStatus(short iItemId, int iAddsLineId, int iIndex, int iRoomStatus)
        {
            // The activity line is named by its extra line and iIndex.
            return PostBool("UpdActivity_RoomStatus", "iItemId", iItemId, "iAddsLineId", iAddsLineId, "iIndex", iIndex, "iRoomStatus", iRoomStatus);
        }

        #endregion

        #region reservations

        public wsInsUpdRes_response InsUpdRes_NewWay(wsCalrarexClientReservation Res, bool bSendNotifications, bool bEnableDRIonExtrasChanged, bool bCoordinationPayment)
        {
            // The item id is read from Res.Header.iItemId, so Res and its Header must both be set
            // before the call, or a NullReferenceException is thrown here.
            return PostObject<wsInsUpdRes_response>("InsUpdRes_NewWay", "iItemId", Res.Header.iItemId, "Res", Res, "bSendNotifications", bSendNotifications, "bEnableDRIonExtrasChanged", bEnableDRIonExtrasChanged, "bCoordinationPayment", bCoordinationPayment);
        }

        public bool CancelReservation(short iItemId, int iOrderId, eOrderLineType_t eLineType, int iUserId, bool bSaveHistory)
        {
            // The user goes as iUpdateBy and the enum as iLineType. RevivedReservation posts
            // exactly the same fields to its own server call.
            return PostBool("CancelReservation", "iItemId", iItemId, "iOrderId", iOrderId, "iLineType", eLineType, "iUpdateBy", iUserId, "bSaveHistory", bSaveHistory);
        }

        public bool RevivedReservation(short iItemId, int iOrderId, eOrderLineType_t eLineType, int iUserId, bool bSaveHistory)
        {
            return PostBool("RevivedReservation", "iItemId", iItemId, "iOrderId", iOrderId, "iLineType", eLineType, "iUpdateBy", iUserId, "bSaveHistory", bSaveHistory);
        }

        public int UpdResLine(int iUserId, short iItemId, int iChangeLevel, bool bMidaLia, int iOrderId, eOrderLineType_t eLineType, int iLineStatus, int iSubItemId, int iLineId, DateTime dtStart, DateTime dtEnd, int iAdults, int iChilds, int iInfants, decimal cPrice, decimal cMidaliaCommission, bool bCoupon, int iResLineId, int iClientId, decimal cUnitPrice, decimal cDiscount, string sRemark, int iRoomId, int iRoomStatus, string sCheckInTime, string sCheckOutTime, bool bIsPackage, string sOperationRemark)
        {
            // The user is posted first as iUpdateBy. Check-in and check-out times go as strings
            // beside the dtStart and dtEnd dates.
            return PostInt("UpdResLine", "iUpdateBy", iUserId, "iItemId", iItemId, "iChangeLevel", iChangeLevel, "bMidaLia", bMidaLia, "iOrderId", iOrderId, "iLineType", eLineType, "iLineStatus", iLineStatus, "iSubItemId", iSubItemId, "iLineId", iLineId, "dtStart", dtStart, "dtEnd", dtEnd, "iAdults", iAdults, "iChilds", iChilds, "iInfants", iInfants, "cPrice", cPrice, "cMidaliaCommission", cMidaliaCommission, "bCoupon", bCoupon, "iResLineId", iResLineId, "iClientId", iClientId, "cUnitPrice", cUnitPrice, "cDiscount", cDiscount, "sRemark", sRemark, "iRoomId", iRoomId, "iRoomStatus", iRoomStatus, "sCheckInTime", sCheckInTime, "sCheckOutTime", sCheckOutTime, "bIsPackage", bIsPackage, "sOperationRemark", sOperationRemark);
        }

        public int[] UpdResLines(int iUserId, short iItemId, bool bLic_Hotel, int[] aiOrderIds, eOrderLineType_t eLineType, short iHistory_SubSystem, wsRes_Room[] aLines, bool bCanUpdateIntegration)
        {
            // Several orders go at once as aiOrderIds, with their lines as aLines; the answer is
            // read by PostObject as an int array.
            return PostObject<int[]>("UpdResLines", "iUpdateBy", iUserId, "iItemId", iItemId, "bLic_Hotel", bLic_Hotel, "aiOrderIds", aiOrderIds, "iLineType", eLineType, "iHistory_SubSystem", iHistory_SubSystem, "aLines", aLines, "bCanUpdateIntegration", bCanUpdateIntegration);
        }

        public int UpdReservationLinesExt(short iItemId, int iLineId, int iOrderId, short iLineType, int iResLineId, int iPackageId, bool bBlock, short iBoardBase, string sSeats = null)
        {
            // When sSeats is omitted it is null, and that null is posted as the field's value.
            return PostInt("UpdReservationLinesExt", "iItemId", iItemId, "iLineId", iLineId, "iOrderId", iOrderId, "iLineType", iLineType, "iResLineId", iResLineId, "iPackageId", iPackageId, "bBlock", bBlock, "iBoardBase", iBoardBase, "sSeats", sSeats);
        }

        public int UpdReservation_iRoomStatus(short iItemId, int iLineId, int iOrderId, eOrderLineType_t eOrderLineType, int iResLineId, short iRoomStatus, short iUpdateBy, bool bLic_Hotel)
        {
            // iUpdateBy is a short here, where the other reservation calls take the user as an
            // int.
            return PostInt("UpdReservation_iRoomStatus", "iItemId", iItemId, "iLineId", iLineId, "iOrderId", iOrderId, "iLineType", eOrderLineType, "iResLineId", iResLineId, "iRoomStatus", iRoomStatus, "iUpdateBy", iUpdateBy, "bLic_Hotel", bLic_Hotel);
        }

        public int InsUpdResExtra(int iUserId, short iItemId, int iChangeLevel, bool bIsJournalVoucher, int iOrderId, eOrderLineType_t eLineType, int iResLineId, int iReservationLineId, int iExtraId, int iLineId, string sAdds, decimal cAdds, decimal cMidaliaCommission, int iQty, decimal cUnitPrice, decimal cDiscount, int iLineStatus, int iQty_Adult, decimal cUnitPrice_Adult, int iQty_Child, decimal cUnitPrice_Child, short iDebitType, int iCurrency, DateTime dtValue, string sRemark, bool bCoupon, int iCouponItemId, int iCouponId, string sCouponNo, bool bOnLine, bool bIsPackageHeader, int iPackageId, int iPackageParentLineId, int iSubItemId, int iRoomId, int iPriceCategory, int iClientId, int iChildIndex)
        {
            // iUserId goes as iUpdateBy and eLineType as iLineType. Adult and child quantities and
            // unit prices are posted beside the total iQty and cUnitPrice, and the coupon fields
            // beside bCoupon.
            return PostInt("InsUpdResExtra", "iUpdateBy", iUserId, "iItemId", iItemId, "iChangeLevel", iChangeLevel, "bIsJournalVoucher", bIsJournalVoucher, "iOrderId", iOrderId, "iLineType", eLineType, "iResLineId", iResLineId, "iReservationLineId", iReservationLineId, "iExtraId", iExtraId, "iLineId", iLineId, "sAdds", sAdds, "cAdds", cAdds, "cMidaliaCommission", cMidaliaCommission, "iQty", iQty, "cUnitPrice", cUnitPrice, "cDiscount", cDiscount, "iLineStatus", iLineStatus, "iQty_Adult", iQty_Adult, "cUnitPrice_Adult", cUnitPrice_Adult, "iQty_Child", iQty_Child, "cUnitPrice_Child", cUnitPrice_Child, "iDebitType", iDebitType, "iCurrency", iCurrency, "dtValue", dtValue, "sRemark", sRemark, "bCoupon", bCoupon, "iCouponItemId", iCouponItemId, "iCouponId", iCouponId, "sCouponNo", sCouponNo, "bOnLine", bOnLine, "bIsPackageHeader", bIsPackageHeader, "iPackageId", iPackageId, "iPackageParentLineId", iPackageParentLineId, "iSubItemId", iSubItemId, "iRoomId", iRoomId, "iPriceCategory", iPriceCategory, "iClientId", iClientId, "iChildIndex", iChildIndex);
        }

        public int DelResExtra(short iItemId, int iOrderId, int iLineId, bool bIsJournalVoucher)
        {
            // bIsJournalVoucher is posted with the key, as InsUpdResExtra posts it when writing.
            return PostInt("DelResExtra", "iItemId", iItemId, "iOrderId", iOrderId, "iLineId", iLineId, "bIsJournalVoucher", bIsJournalVoucher);
        }

        public int InsUpdAddsMonthlyPayment(short iItemId, int iLineId, bool bCoordinatePayments)
        {
            return PostInt("InsUpdAddsMonthlyPayment", "iItemId", iItemId, "iLineId", iLineId, "bCoordinatePayments", bCoordinatePayments);
        }

        public int InsUpd_ResNightPrice(short iItemId, string sNightPrices)
        {
            // All night prices go as one string, sNightPrices, built by the caller.
            return PostInt("InsUpd_ResNightPrice", "iItemId", iItemId, "sNightPrices", sNightPrices);
        }

        public int InsUpd_ResLinesLines(short iItemId, int iReservationLineId, int iOrderId, int iResLineId, int iLineType, int iLineId, int iValue, int iCouponId, string sValue, bool bFirst, string sValue2)
        {
            // bFirst and sValue2 are posted beside the line's int and string values.
            return PostInt("InsUpd_ResLinesLines", "iItemId", iItemId, "iReservationLineId", iReservationLineId, "iOrderId", iOrderId, "iResLineId", iResLineId, "iLineType", iLineType, "iLineId", iLineId, "iValue", iValue, "iCouponId", iCouponId, "sValue", sValue, "bFirst", bFirst, "sValue2", sValue2);
        }

        public int InsUpdRoomingList(short iItemId, int iReservationsLineId, string sClientName, bool bStaff, short iNoVat)
        {
            return PostInt("InsUpdRoomingList", "iItemId", iItemId, "iReservationsLineId", iReservationsLineId, "sClientName", sClientName, "bStaff", bStaff, "iNoVat", iNoVat);
        }

        public int InsUpdMealsPlan(short iItemId, int iReservationsLineId, int iIndex, int iMeals, bool bActive)
        {
            // One meal-plan line is named by reservations line and iIndex; bActive is posted with
            // it.
            return PostInt("InsUpdMealsPlan", "iItemId", iItemId, "iReservationsLineId", iReservationsLineId, "iIndex", iIndex, "iMeals", iMeals, "bActive", bActive);
        }

        public int ReCalcOrderPrice(short iItemId, int iOrderId, short iLineType)
        {
            return PostInt("ReCalcOrderPrice", "iItemId", iItemId, "iOrderId", iOrderId, "iLineType", iLineType);
        }

        public int Res_Mark_Paid(short iItemId, string sWhat, int iOrderId, int iLineId, int[] aiTransactionInternalKeys)
        {
            // sWhat is posted as a string beside the order and line; the transaction keys go as
            // one int array.
            return PostInt("Res_Mark_Paid", "iItemId", iItemId, "sWhat", sWhat, "iOrderId", iOrderId, "iLineId", iLineId, "aiTransactionInternalKeys", aiTransactionInternalKeys);
        }

        /// <summary>
        /// The internet price of a room type: the whole stay, a remark on its restrictions and the
        /// price of each night.
        /// </summary>
        public void GetSIInternetPrice(short iItemId, int iSubItemId, short iAdults, short iChilds, short iInfants, short iBoardBase, DateTime dtStart, short iNights, short iCurrency, out decimal cPrice, out string sRestrictionRemark, ref decimal[] aNightPrices)
        {
            // The first table of the reply is read as one row per night, with the columns
            // iNightIndex, cPrice and sRestrictionRemark.
            DataSet ds = PostDataSet("GetSIInternetPrice", "iItemId", iItemId, "iSubItemId", iSubItemId, "iAdults", iAdults, "iChilds", iChilds, "iInfants", iInfants, "iBoardBase", iBoardBase, "dtStart", dtStart, "iNights", iNights, "iCurrency", iCurrency);
            // The outputs are set before the loop so that a reply with no rows gives a price of 0
            // and an empty remark.
            cPrice = 0;
            sRestrictionRemark = "";
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                int i = Convert.ToInt32(dr["iNightIndex"]);
                // The array is filled only when it is given and only for indexes below its length.
                // A null array still gets the total, and the array reference itself is never
                // replaced.
                if (aNightPrices != null && i < aNightPrices.Length) aNightPrices[i] = Convert.ToDecimal(dr["cPrice"]);
                // The total adds every row, even rows whose index did not fit the array. For
                // example, rows (0, 100), (1, 120) and (2, 120) with an array of length 2 give
                // aNightPrices = [100, 120] and cPrice = 340.
                cPrice += Convert.ToDecimal(dr["cPrice"]);
                // Each row overwrites the remark, so the last row's remark is the one returned.
                sRestrictionRemark = Convert.ToString(dr["sRestrictionRemark"]);
            }
        }

        public int UpdDynamicInventory_Line(short iItemId, int iExtraId, DateTime dtDate, int iQty)
        {
            return PostInt("UpdDynamicInventory_Line", "iItemId", iItemId, "iExtraId", iExtraId, "dtDate", dtDate, "iQty", iQty);
        }

        public int Locker_Hold(short iItemId, int iLeftId, string sRangeDesc, DateTime dtCheckout)
        {
            // sRangeDesc is posted under the field name sText.
            return PostInt("Locker_Hold", "iItemId", iItemId, "iLeftId", iLeftId, "sText", sRangeDesc, "dtCheckout", dtCheckout);
        }

        public int Locker_Assign(short iItemId, int iLeftId, int iRightId, int iOrderId, int iReservationsLineId, DateTime dtCheckout)
        {
            // iReservationsLineId is posted under the singular name iReservationLineId.
            return PostInt("Locker_Assign", "iItemId", iItemId, "iLeftId", iLeftId, "iRightId", iRightId, "iOrderId", iOrderId, "iReservationLineId", iReservationsLineId, "dtCheckout", dtCheckout);
        }

        public int Locker_Release(short iItemId, int iLeftId, int iRightId)
        {
            // Names the locker by the same left and right ids that Locker_Assign posts.
            return PostInt("Locker_Release", "iItemId", iItemId, "iLeftId", iLeftId, "iRightId", iRightId);
        }

        #endregion

        #region invoices

        public int InsInvoiceHeader(short iItemId, short iResItemId, short iHPIndex, short iInvoiceType, int iClientId, decimal cAmount, decimal cVat, decimal cDiscount, decimal cAdvance, int iOrderId, short iRoomId, string sRemark, short iCurrency, decimal cExchangeRate, short iTenderCurrency, bool bClientNoVat, DateTime dtCreated, bool bPriceWithNoVat, bool bLocationHeadOffice, decimal cNikuyMasBaMakor, DateTime dtPayment, DateTime dtValue, string sInvFixedDetails, int iReservationsLineId, short iCashRegistrNo, short iAttribution)
        {
            // Posts the header with both iItemId and iResItemId, and with both currency and tender
            // currency, cExchangeRate, the VAT flags and every date as given.
            return PostInt("InsInvoiceHeader", "iItemId", iItemId, "iResItemId", iResItemId, "iHPIndex", iHPIndex, "iInvoiceType", iInvoiceType, "iClientId", iClientId, "cAmount", cAmount, "cVat", cVat, "cDiscount", cDiscount, "cAdvance", cAdvance, "iOrderId", iOrderId, "iRoomId", iRoomId, "sRemark", sRemark, "iCurrency", iCurrency, "cExchangeRate", cExchangeRate, "iTenderCurrency", iTenderCurrency, "bClientNoVat", bClientNoVat, "dtCreated", dtCreated, "bPriceWithNoVat", bPriceWithNoVat, "bLocationHeadOffice", bLocationHeadOffice, "cNikuyMasBaMakor", cNikuyMasBaMakor, "dtPayment", dtPayment, "dtValue", dtValue, "sInvFixedDetails", sInvFixedDetails, "iReservationsLineId", iReservationsLineId, "iCashRegistrNo", iCashRegistrNo, "iAttribution", iAttribution);
        }

        public bool InsInvoiceLines(short iItemId, short iResItemId, int iInvoiceInternalKey, int iLineId, string sRemark, decimal cAmount, short iQty, decimal cUnitPrice, decimal cDiscount, int iRefId, int iRefId2, short iRefType, short iBaseDocType, int iBaseDocId, short iTaxDealType, short iRefRoomId, int iItemInternalKey, short iCurrency, decimal cExchangeRate, decimal cVat)
        {
            // A line carries iInvoiceInternalKey to name its header, with its own currency, rate
            // and VAT.
            return PostBool("InsInvoiceLines", "iItemId", iItemId, "iResItemId", iResItemId, "iInvoiceInternalKey", iInvoiceInternalKey, "iLineId", iLineId, "sRemark", sRemark, "cAmount", cAmount, "iQty", iQty, "cUnitPrice", cUnitPrice, "cDiscount", cDiscount, "iRefId", iRefId, "iRefId2", iRefId2, "iRefType", iRefType, "iBaseDocType", iBaseDocType, "iBaseDocId", iBaseDocId, "iTaxDealType", iTaxDealType, "iRefRoomId", iRefRoomId, "iItemInternalKey", iItemInternalKey, "iCurrency", iCurrency, "cExchangeRate", cExchangeRate, "cVat", cVat);
        }

        public bool InsInvoiceTender(short iItemId, int iInvoiceInternalKey, int iLineId, short iTenderId, decimal cAmount, string sDetails, short iCurrency, decimal cExchangeRate)
        {
            // A tender carries the same iInvoiceInternalKey as the lines, with its own currency
            // and rate.
            return PostBool("InsInvoiceTender", "iItemId", iItemId, "iInvoiceInternalKey", iInvoiceInternalKey, "iLineId", iLineId, "iTenderId", iTenderId, "cAmount", cAmount, "sDetails", sDetails, "iCurrency", iCurrency, "cExchangeRate", cExchangeRate);
        }

        /// <summary>
        /// Closes the upload of an invoice made off-line: logs its local id against the server's
        /// key and checks that the line and tender counts arrived.
        /// </summary>
        public int InsInvoice_OffLineToOnLine(short iItemId, short iInvoiceType, int iInvoiceId, int iLocalInvoiceInternalKey, bool bStatus, bool bPrint, int iInvoiceInternalKey, short iLines, short iTenders)
        {
            // The local key and the server key are both posted, with iLines and iTenders as the
            // counts to check, so it is called after the header, lines and tenders have been sent.
            return PostInt("InsInvoice_OffLineToOnLine", "iItemId", iItemId, "iInvoiceType", iInvoiceType, "iInvoiceId", iInvoiceId, "iLocalInvoiceInternalKey", iLocalInvoiceInternalKey, "bStatus", bStatus, "bPrint", bPrint, "iInvoiceInternalKey", iInvoiceInternalKey, "iLines", iLines, "iTenders", iTenders);
        }

        public bool InvoiceSetPrint(short iItemId, int iInvoiceInternalKey)
        {
            // Names the stored document only by item and internal key.
            return PostBool("InvoiceSetPrint", "iItemId", iItemId, "iInvoiceInternalKey", iInvoiceInternalKey);
        }

        /// <summary>Sets the amount and VAT of a stored document (lines added to it, GarbeZa.CInvoiceOnLine).</summary>
        public bool InvoiceSetAmounts(short iItemId, int iInvoiceInternalKey, decimal cAmount, decimal cVat)
        {
            return PostBool("InvoiceSetAmounts", "iItemId", iItemId, "iInvoiceInternalKey", iInvoiceInternalKey, "cAmount", cAmount, "cVat", cVat);
        }

        public bool InvoiceSetRemark(short iItemId, int iInvoiceInternalKey, string sRemark)
        {
            // Like InvoiceSetAmounts, names the document by its internal key.
            return PostBool("InvoiceSetRemark", "iItemId", iItemId, "iInvoiceInternalKey", iInvoiceInternalKey, "sRemark", sRemark);
        }

        public int InvoiceCount(short iItemId)
        {
            // Posts only iItemId.
            return PostInt("InvoiceCount", "iItemId", iItemId);
        }

        public bool InvoiceJoin_InsUpdLine(short iItemId, int iLineId, int iBaseInvInternalKey, int iInvInternalKey, decimal cAmount)
        {
            // A join line links iBaseInvInternalKey to iInvInternalKey with an amount.
            return PostBool("InvoiceJoin_InsUpdLine", "iItemId", iItemId, "iLineId", iLineId, "iBaseInvInternalKey", iBaseInvInternalKey, "iInvInternalKey", iInvInternalKey, "cAmount", cAmount);
        }

        public bool InvoiceJoin_CancelJoin(short iItemId, int iInvInternalKey)
        {
            return PostBool("InvoiceJoin_CancelJoin", "iItemId", iItemId, "iInvInternalKey", iInvInternalKey);
        }

        public bool InvoiceJoin_UpdAfterInvoiceCanceled(short iItemId, int iBaseInvInternalKey)
        {
            // Keyed by the base document's key, where InvoiceJoin_UpdAfterRecieptCanceled is keyed
            // by the receipt's key.
            return PostBool("InvoiceJoin_UpdAfterInvoiceCanceled", "iItemId", iItemId, "iBaseInvInternalKey", iBaseInvInternalKey);
        }

        public bool InvoiceJoin_UpdAfterRecieptCanceled(short iItemId, int iInvInternalKey)
        {
            return PostBool("InvoiceJoin_UpdAfterRecieptCanceled", "iItemId", iItemId, "iInvInternalKey", iInvInternalKey);
        }

        public int SetExtraBonPrinted(short iItemId, int iLineId)
        {
            // Sets the flag through the SetExtraBonPrinted call with bBonPrinted true;
            // UnSetExtraBonPrinted uses the same call with false.
            return PostInt("SetExtraBonPrinted", "iItemId", iItemId, "iLineId", iLineId, "bBonPrinted", true);
        }

        public int UnSetExtraBonPrinted(short iItemId, int iLineId)
        {
            // Same server call as SetExtraBonPrinted, differing only in bBonPrinted false.
            return PostInt("SetExtraBonPrinted", "iItemId", iItemId, "iLineId", iLineId, "bBonPrinted", false);
        }

        public int UpdResLinesLines_MonthlyPaymentInvoice(short iItemId, int iReservationLineId, int iLineId, int iInvoiceId)
        {
            // iInvoiceId is posted under the name iValue, where the Adds version posts it as
            // iInvoiceId.
            return PostInt("UpdResLinesLines_MonthlyPaymentInvoice", "iItemId", iItemId, "iReservationLineId", iReservationLineId, "iLineId", iLineId, "iValue", iInvoiceId);
        }

        public int UpdAddsLinesLines_MonthlyPaymentInvoice(short iItemId, int iAddsLineId, int iLineId, int iInvoiceId)
        {
            return PostInt("UpdAddsLinesLines_MonthlyPaymentInvoice", "iItemId", iItemId, "iAddsLineId", iAddsLineId, "iLineId", iLineId, "iInvoiceId", iInvoiceId);
        }

        public int InsUpd_AddsLinesLines(short iItemId, int iAddsLineId, short iLineType, short iLineId, int iValue, string sValue, int iInvoiceId)
        {
            // iLineId is a short here, while the reservation versions take an int.
            return PostInt("InsUpd_AddsLinesLines", "iItemId", iItemId, "iAddsLineId", iAddsLineId, "iLineType", iLineType, "iLineId", iLineId, "iValue", iValue, "sValue", sValue, "iInvoiceId", iInvoiceId);
        }

        #endregion

        #region upload of the work done off-line

        /// <summary>
        /// Uploads an order made off-line (the local Orders row) and returns its id on the server.
        /// </summary>
        public int ReplByLocal_Orders(DataRow dr)
        {
            // The row must have an iItemId column. Its value is posted as read from the row,
            // without conversion to short, and the whole row goes as Row.
            return PostInt("ReplByLocal_Orders", "iItemId", dr["iItemId"], "Row", dr);
        }

        public int ReplByLocal_Reservations(short iItemId, int iLineId, int iOrderId, short iLineType, short iStatus, int iSubItemId, DateTime dtStart, DateTime dtEnd, short iAdults, short iChilds, short iInfants, decimal cPrice, decimal cMidaliaCommission, bool bCoupon, short iResLineId, int iClientId, decimal cUnitPrice, decimal cDiscount, string sRemark, short iRoomId, short iRoomStatus, short iUpdateBy, short iLineStatus, DateTime dtCreated, string sCheckInTime, string sCheckOutTime)
        {
            // Every column of the local reservation line is posted as given, including dtCreated
            // and iLineStatus, so the server row keeps the local values.
            return PostInt("ReplByLocal_Reservations", "iItemId", iItemId, "iLineId", iLineId, "iOrderId", iOrderId, "iLineType", iLineType, "iStatus", iStatus, "iSubItemId", iSubItemId, "dtStart", dtStart, "dtEnd", dtEnd, "iAdults", iAdults, "iChilds", iChilds, "iInfants", iInfants, "cPrice", cPrice, "cMidaliaCommission", cMidaliaCommission, "bCoupon", bCoupon, "iResLineId", iResLineId, "iClientId", iClientId, "cUnitPrice", cUnitPrice, "cDiscount", cDiscount, "sRemark", sRemark, "iRoomId", iRoomId, "iRoomStatus", iRoomStatus, "iUpdateBy", iUpdateBy, "iLineStatus", iLineStatus, "dtCreated", dtCreated, "sCheckInTime", sCheckInTime, "sCheckOutTime", sCheckOutTime);
        }

        public int ReplByLocal_ResLinesLines(short iItemId, int iReservationLineId, int iResLineId, short iLineType, short iLineId, int iValue, string sValue, bool bCouponRecieved, int iCouponRecievedBy, DateTime dtCouponRecieved, int iCouponInvoiceId, string sValue2)
        {
            // The coupon-received flag, user, time and invoice are posted from the local line
            // rather than fixed as in UpdResLinesLinesCouponRecieved.
            return PostInt("ReplByLocal_ResLinesLines", "iItemId", iItemId, "iReservationLineId", iReservationLineId, "iResLineId", iResLineId, "iLineType", iLineType, "iLineId", iLineId, "iValue", iValue, "sValue", sValue, "bCouponRecieved", bCouponRecieved, "iCouponRecievedBy", iCouponRecievedBy, "dtCouponRecieved", dtCouponRecieved, "iCouponInvoiceId", iCouponInvoiceId, "sValue2", sValue2);
        }

        public int ReplByLocal_Extras(short iItemId, int iOrderId, short iLineType, short iResLineId, int iReservationLineId, short iExtraId, int iLineId, string sAdds, decimal cAdds, decimal cMidaliaCommission, short iQty, decimal cUnitPrice, decimal cDiscount, short iLineStatus, short iQty_Adult, decimal cUnitPrice_Adult, short iQty_Child, decimal cUnitPrice_Child, short iDebitType, short iCurrency, DateTime dtValue, string sRemark, int iUpdateBy, bool bCoupon, short iCouponId, string sCouponNo, int iCouponInvoiceId)
        {
            // Many ids here are shorts, unlike the int ids of InsUpdResExtra.
            return PostInt("ReplByLocal_Extras", "iItemId", iItemId, "iOrderId", iOrderId, "iLineType", iLineType, "iResLineId", iResLineId, "iReservationLineId", iReservationLineId, "iExtraId", iExtraId, "iLineId", iLineId, "sAdds", sAdds, "cAdds", cAdds, "cMidaliaCommission", cMidaliaCommission, "iQty", iQty, "cUnitPrice", cUnitPrice, "cDiscount", cDiscount, "iLineStatus", iLineStatus, "iQty_Adult", iQty_Adult, "cUnitPrice_Adult", cUnitPrice_Adult, "iQty_Child", iQty_Child, "cUnitPrice_Child", cUnitPrice_Child, "iDebitType", iDebitType, "iCurrency", iCurrency, "dtValue", dtValue, "sRemark", sRemark, "iUpdateBy", iUpdateBy, "bCoupon", bCoupon, "iCouponId", iCouponId, "sCouponNo", sCouponNo, "iCouponInvoiceId", iCouponInvoiceId);
        }

        public int ReplByLocal_Activity(short iItemId, int iAddsLineId, short iIndex, short iActivityItemId, short iActivityId, DateTime dtStart, DateTime dtEnd, short iQty, short iStatus, long iTreatId, short iWorkerId, short iRoomStatus)
        {
            // iRoomStatus is posted with the activity, which InsUpdActivity does not post.
            return PostInt("ReplByLocal_Activity", "iItemId", iItemId, "iAddsLineId", iAddsLineId, "iIndex", iIndex, "iActivityItemId", iActivityItemId, "iActivityId", iActivityId, "dtStart", dtStart, "dtEnd", dtEnd, "iQty", iQty, "iStatus", iStatus, "iTreatId", iTreatId, "iWorkerId", iWorkerId, "iRoomStatus", iRoomStatus);
        }

        public int ReplByLocalCleaningsLines(short iItemId, int iLineId, short iRefType, bool bManualSched, short iRoomId, int iRefLineId, DateTime dtDate, short iCleanId, int iServiceWorker, short iLineStatus)
        {
            // bManualSched and iServiceWorker come from the local line.
            return PostInt("ReplByLocalCleaningsLines", "iItemId", iItemId, "iLineId", iLineId, "iRefType", iRefType, "bManualSched", bManualSched, "iRoomId", iRoomId, "iRefLineId", iRefLineId, "dtDate", dtDate, "iCleanId", iCleanId, "iServiceWorker", iServiceWorker, "iLineStatus", iLineStatus);
        }

        #endregion

        #region cleaning

        public int SetServiceWorker(short iItemId, int iLineId, int iServiceWorker, int iRoomId)
        {
            // Assigns a worker to a cleaning line and room.
            return PostInt("SetServiceWorker", "iItemId", iItemId, "iLineId", iLineId, "iServiceWorker", iServiceWorker, "iRoomId", iRoomId);
        }

        public int SetIsClean(short iItemId, int iLineId, int iRoomId, int iLineStatus)
        {
            // iLineStatus is posted as the new cleaning state of the line and room.
            return PostInt("SetIsClean", "iItemId", iItemId, "iLineId", iLineId, "iRoomId", iRoomId, "iLineStatus", iLineStatus);
        }

        public int SchedManualCleaning(short iItemId, int iRefType, int iRoomId, DateTime dtDate, int iCleanId)
        {
            // A manual cleaning is named by reference type, room, date and cleaning type, with no
            // line id.
            return PostInt("SchedManualCleaning", "iItemId", iItemId, "iRefType", iRefType, "iRoomId", iRoomId, "dtDate", dtDate, "iCleanId", iCleanId);
        }

        public int SchedAutoRoomCleanings(short iItemId, int iRefLineId)
        {
            // Only the reference line is posted; the cleanings scheduled for it are answered as an
            // int.
            return PostInt("SchedAutoRoomCleanings", "iItemId", iItemId, "iRefLineId", iRefLineId);
        }

        public int DelClean(short iItemId, int iLineId)
        {
            // Names the cleaning only by item and line id.
            return PostInt("DelClean", "iItemId", iItemId, "iLineId", iLineId);
        }

        #endregion

        #region exchange rates and mail

        /// <summary>
        /// The rates (cExchangeRate_1..3) of the last day at or before dtDate; a row of
        /// cDefaultRate when none is known (no row when it is 0).
        /// </summary>
        public DataSet GetExchangeRates(short iCurrency, DateTime dtDate, int cDefaultRate)
        {
            // No iItemId is posted, since rates are keyed only by currency and date. cDefaultRate
            // is an int, so the default rate cannot carry a fraction.
            return PostDataSet("GetExchangeRates", "iCurrency", iCurrency, "dtDate", dtDate, "cDefaultRate", cDefaultRate);
        }

        public bool SetExchangeRates(short iCurrency, DateTime dtDate, decimal cRate1, decimal cRate2, decimal cRate3)
        {
            // cRate1..3 are posted as cExchangeRate_1..3 for the given currency and date.
            return PostBool("SetExchangeRates", "iCurrency", iCurrency, "dtDate", dtDate, "cExchangeRate_1", cRate1, "cExchangeRate_2", cRate2, "cExchangeRate_3", cRate3);
        }

        public ezgocoil.EzSmtp Mail_Get_Smtp(short Type)
        {
            // The item id comes from _Token.iItemId, not from a parameter. Type is a plain short
            // and is not checked here against EzSmtp.eConnectionCodeTypes.
            return PostObject<ezgocoil.EzSmtp>("Mail_Get_Smtp", "iItemId", _Token.iItemId, "Type", Type);
        }

        #endregion
    }
}
