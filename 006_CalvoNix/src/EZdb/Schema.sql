-- Schema of the local database (SQLite), run by EZdb.CMdb.Upgrade4(), which also adds the
-- columns missing from tables that already exist; running it again changes nothing else.
-- Tables and columns are those the program's SQL reads and writes; types follow the column
-- prefixes (b bit, i int/smallint, c money, dt datetime, s nvarchar).

-- CMdb's own tables: params (iItemId 0 = the station's own), long params, dictionary, messages.
CREATE TABLE IF NOT EXISTS [Params] (
  [iItemId] smallint NOT NULL DEFAULT 0,
  [sName] nvarchar(100) NOT NULL,
  [sValue] nvarchar(255),
  [dtRepl] datetime,
  PRIMARY KEY ([iItemId], [sName])
);
CREATE TABLE IF NOT EXISTS [ParamsLong] (
  [iItemId] smallint NOT NULL DEFAULT 0,
  [sName] nvarchar(100) NOT NULL,
  [sValue] ntext,
  [dtRepl] datetime,
  PRIMARY KEY ([iItemId], [sName])
);
CREATE TABLE IF NOT EXISTS [Dictionary] (
  [sKey] nvarchar(255) NOT NULL,
  [iLang] smallint NOT NULL DEFAULT 1,
  [sTranslation] nvarchar(255),
  [dtRepl] datetime,
  PRIMARY KEY ([sKey], [iLang])
);
CREATE TABLE IF NOT EXISTS [Msgs] (
  [iMsgId] int NOT NULL,
  [iLang] smallint NOT NULL DEFAULT 1,
  [sMsg] nvarchar(1000),
  [dtRepl] datetime,
  PRIMARY KEY ([iMsgId], [iLang])
);
CREATE TABLE IF NOT EXISTS [SysMessages] (
  [iMsgId] int NOT NULL PRIMARY KEY,
  [sMsg] nvarchar(1000),
  [bRead] bit DEFAULT 0,
  [dtLastShow] datetime,
  [dtCreated] datetime,
  [dtRepl] datetime
);
INSERT OR IGNORE INTO [Msgs] ([iMsgId], [iLang], [sMsg]) VALUES (2000, 1, 'Your password was renewed.');

-- The program's tables (key: the columns a row is replicated by).
CREATE TABLE IF NOT EXISTS [Activities] (
  [iItemId] smallint DEFAULT 0,
  [bSMS] bit DEFAULT 0,
  [dtEnd] datetime,
  [dtRepl] datetime,
  [dtStart] datetime,
  [iActivityId] int DEFAULT 0,
  [iActivityItemId] int DEFAULT 0,
  [iAddsLineId] int DEFAULT 0,
  [iGender] int DEFAULT 0,
  [iIndex] int DEFAULT 0,
  [iQty] int DEFAULT 0,
  [iRoomStatus] int DEFAULT 0,
  [iStatus] int DEFAULT 0,
  [iTreatId] int DEFAULT 0,
  [iWorkerId] int DEFAULT 0,
  [sGuestName] nvarchar(255),
  [sRemark] nvarchar(255),
  PRIMARY KEY ([iItemId], [iAddsLineId], [iIndex])
);

CREATE TABLE IF NOT EXISTS [ActivitiesJoinExtras] (
  [iItemId] smallint DEFAULT 0,
  [bIsJoinActivity] bit DEFAULT 0,
  [bStatus] bit DEFAULT 0,
  [dtRepl] datetime,
  [iActivityId] int DEFAULT 0,
  [iActivityItemId] int DEFAULT 0,
  [iExtraId] int DEFAULT 0,
  [iExtraItemId] int DEFAULT 0
);

CREATE TABLE IF NOT EXISTS [ActivitiesTypes] (
  [iItemId] smallint DEFAULT 0,
  [bActive] bit DEFAULT 0,
  [dtRepl] datetime,
  [iActivityId] int DEFAULT 0,
  [iDefaultCleanId] int DEFAULT 0,
  [iDeptId] int DEFAULT 0,
  [iFlag] int DEFAULT 0,
  [iLineId] int DEFAULT 0,
  [iQty] int DEFAULT 0,
  [iSort] int DEFAULT 0,
  [iType] int DEFAULT 0,
  [sDesc] nvarchar(255),
  PRIMARY KEY ([iItemId], [iActivityId])
);

CREATE TABLE IF NOT EXISTS [ActvRistrictions] (
  [iItemId] smallint DEFAULT 0,
  [dtEnd] datetime,
  [dtRepl] datetime,
  [dtStart] datetime,
  [iExtraId] int DEFAULT 0,
  [iQty] int DEFAULT 0,
  [iSubItemId] smallint DEFAULT 0
);

CREATE TABLE IF NOT EXISTS [ActvTreatTypes] (
  [iItemId] smallint DEFAULT 0,
  [bActive] bit DEFAULT 0,
  [dtRepl] datetime,
  [iDeptId] int DEFAULT 0,
  [iTreatId] int DEFAULT 0,
  [sColor] nvarchar(255),
  [sDesc] nvarchar(255),
  PRIMARY KEY ([iItemId], [iTreatId])
);

CREATE TABLE IF NOT EXISTS [Adds] (
  [iItemId] smallint DEFAULT 0,
  [bBonPrinted] bit DEFAULT 0,
  [bCoupon] bit DEFAULT 0,
  [bCouponRecieved] bit DEFAULT 0,
  [bForceOffLine] bit DEFAULT 0,
  [bIsPackageHeader] bit DEFAULT 0,
  [bOnLine] bit DEFAULT 0,
  [bPaid] bit DEFAULT 0,
  [cAdds] money DEFAULT 0,
  [cDiscount] money DEFAULT 0,
  [cMidaliaCommission] money DEFAULT 0,
  [cPrice] money DEFAULT 0,
  [cUnitPrice] money DEFAULT 0,
  [cUnitPrice_Adult] money DEFAULT 0,
  [cUnitPrice_Child] money DEFAULT 0,
  [dtCreated] datetime DEFAULT (datetime('now', 'localtime')),
  [dtEnd] datetime,
  [dtRepl] datetime,
  [dtStart] datetime,
  [dtUpdate] datetime DEFAULT (datetime('now', 'localtime')),
  [dtValue] datetime,
  [iChildIndex] int DEFAULT 0,
  [iClientId] int DEFAULT 0,
  [iCouponId] int DEFAULT 0,
  [iCouponInvoiceId] int DEFAULT 0,
  [iCouponItemId] int DEFAULT 0,
  [iCouponRecievedBy] int DEFAULT 0,
  [iCreatedBy] int DEFAULT 0,
  [iCurrency] smallint DEFAULT 0,
  [iDebitType] int DEFAULT 0,
  [iExtraId] int DEFAULT 0,
  [iLineId] int DEFAULT 0,
  [iLineStatus] int DEFAULT 0,
  [iLineType] smallint DEFAULT 0,
  [iOrderId] int DEFAULT 0,
  [iPackageId] int DEFAULT 0,
  [iPackageParentLineId] int DEFAULT 0,
  [iPrevLineId] int DEFAULT 0,
  [iPriceCategory] int DEFAULT 0,
  [iQty] int DEFAULT 0,
  [iQty_Adult] int DEFAULT 0,
  [iQty_Child] int DEFAULT 0,
  [iReservationLineId] int DEFAULT 0,
  [iResLineId] int DEFAULT 0,
  [iRoomId] int DEFAULT 0,
  [iStatus] int DEFAULT 0,
  [iSubItemId] smallint DEFAULT 0,
  [iUpdateBy] int DEFAULT 0,
  [sAdds] nvarchar(255),
  [sCouponNo] nvarchar(255),
  [sRemark] nvarchar(255),
  PRIMARY KEY ([iItemId], [iLineId])
);

CREATE TABLE IF NOT EXISTS [AddsLinesLines] (
  [iItemId] smallint DEFAULT 0,
  [cPaid_ByClient] money DEFAULT 0,
  [dtRepl] datetime,
  [iAddsLineId] int DEFAULT 0,
  [iInvoiceId] int DEFAULT 0,
  [iLineId] int DEFAULT 0,
  [iLineType] smallint DEFAULT 0,
  [iValue] int DEFAULT 0,
  [sValue] nvarchar(255),
  PRIMARY KEY ([iItemId], [iAddsLineId], [iLineType], [iLineId])
);

CREATE TABLE IF NOT EXISTS [AddsMealsTiming] (
  [iItemId] smallint DEFAULT 0,
  [bUsed] bit DEFAULT 0,
  [dtDate] datetime,
  [dtRepl] datetime,
  [iAddsLineId] int DEFAULT 0,
  [iAdults] int DEFAULT 0,
  [iChilds] int DEFAULT 0,
  [iExtraId] int DEFAULT 0,
  [iExtraType] int DEFAULT 0,
  [iLineStatus] int DEFAULT 0,
  [iLineType] smallint DEFAULT 0,
  [iOrderId] int DEFAULT 0,
  [iResLineId] int DEFAULT 0,
  [iSeat] int DEFAULT 0,
  [iStatus] int DEFAULT 0,
  [sRemark] nvarchar(255)
);

CREATE TABLE IF NOT EXISTS [Advertisers] (
  [iItemId] smallint DEFAULT 0,
  [bActive] bit DEFAULT 0,
  [dtRepl] datetime,
  [dtTmpMarketingLinesStatus] datetime,
  [iAdvertiserId] int DEFAULT 0,
  [sDesc] nvarchar(255)
);

CREATE TABLE IF NOT EXISTS [Agents] (
  [iItemId] smallint DEFAULT 0,
  [cAgent] money DEFAULT 0,
  [dtRepl] datetime,
  [iAgentId] int DEFAULT 0,
  [iAgentType] int DEFAULT 0,
  [iClientId] int DEFAULT 0,
  [iLineStatus] int DEFAULT 0,
  [iPriceLevel] int DEFAULT 0,
  [sName] nvarchar(255),
  PRIMARY KEY ([iItemId], [iAgentId])
);

CREATE TABLE IF NOT EXISTS [BillsTypes] (
  [iItemId] smallint DEFAULT 0,
  [dtRepl] datetime,
  [iBillId] int DEFAULT 0,
  [sDesc] nvarchar(255)
);

CREATE TABLE IF NOT EXISTS [CashRegisterHistory] (
  [iItemId] smallint DEFAULT 0,
  [dtCreated] datetime,
  [dtRepl] datetime,
  [iActionType] int DEFAULT 0,
  [iCashRegisterNo] int DEFAULT 0,
  [iLineId] int DEFAULT 0,
  [iUpdateBy] int DEFAULT 0,
  [sValue] nvarchar(255)
);

CREATE TABLE IF NOT EXISTS [Cleanings] (
  [iItemId] smallint DEFAULT 0,
  [dtDate] datetime,
  [dtRepl] datetime,
  [iCleanId] int DEFAULT 0,
  [iCleaningId] int DEFAULT 0,
  [iLineStatus] int DEFAULT 0,
  [iOrderId] int DEFAULT 0,
  [iRefLineId] int DEFAULT 0,
  [iRoomId] int DEFAULT 0,
  [iTimingType] int DEFAULT 0,
  [iTimingTypeValue] int DEFAULT 0
);

CREATE TABLE IF NOT EXISTS [CleaningsLines] (
  [iItemId] smallint DEFAULT 0,
  [bManualSched] bit DEFAULT 0,
  [dtDate] datetime,
  [dtRepl] datetime,
  [iCleanId] int DEFAULT 0,
  [iLineId] int DEFAULT 0,
  [iLineStatus] int DEFAULT 0,
  [iRefLineId] int DEFAULT 0,
  [iRefType] int DEFAULT 0,
  [iRoomId] int DEFAULT 0,
  [iServiceWorker] int DEFAULT 0,
  [sRemark] nvarchar(255),
  PRIMARY KEY ([iItemId], [iLineId])
);

CREATE TABLE IF NOT EXISTS [CleaningsManual] (
  [iItemId] smallint DEFAULT 0,
  [bActive] bit DEFAULT 0,
  [dtDate] datetime,
  [dtRepl] datetime,
  [iCleaningId] int DEFAULT 0,
  [iOrderId] int DEFAULT 0,
  [iResLineId] int DEFAULT 0,
  [iRoomId] int DEFAULT 0
);

CREATE TABLE IF NOT EXISTS [CleanTypes] (
  [iItemId] smallint DEFAULT 0,
  [bCheckIn] bit DEFAULT 0,
  [bCheckOut] bit DEFAULT 0,
  [bDaily] bit DEFAULT 0,
  [dtRepl] datetime,
  [iCleanId] smallint DEFAULT 0,
  [iFrequency] int DEFAULT 0,
  [sDesc] nvarchar(255),
  [sShortDesc] nvarchar(255),
  PRIMARY KEY ([iItemId], [iCleanId])
);

CREATE TABLE IF NOT EXISTS [ClientOpeningCredits] (
  [iItemId] smallint DEFAULT 0,
  [cInvoice] money DEFAULT 0,
  [cReciept] money DEFAULT 0,
  [dtRepl] datetime,
  [iClientId] int DEFAULT 0,
  [iOrderId] int DEFAULT 0
);

CREATE TABLE IF NOT EXISTS [Clients] (
  [iItemId] smallint DEFAULT 0,
  [bActive] bit DEFAULT 0,
  [bBlackList] bit DEFAULT 0,
  [bForceOffLine] bit DEFAULT 0,
  [bFreeTextMail] bit DEFAULT 0,
  [bNoNewsLetter] bit DEFAULT 0,
  [bNoVat] bit DEFAULT 0,
  [bVIP] bit DEFAULT 0,
  [CalcDtLastOrder] datetime,
  [dtBirth] datetime,
  [dtBirth2] datetime,
  [dtBirthMail] datetime,
  [dtBirthSMS] datetime,
  [dtCreated] datetime,
  [dtEnd] datetime,
  [dtHolidayMail] datetime,
  [dtLast_FreeTextMail] datetime,
  [dtMarriage] datetime,
  [dtMarriageMail] datetime,
  [dtMarriageSMS] datetime,
  [dtNoNewsLetter] datetime,
  [dtRepl] datetime,
  [dtStart] datetime,
  [iAdults] int DEFAULT 0,
  [iAgentId] int DEFAULT 0,
  [iBoardBase] int DEFAULT 0,
  [iChilds] int DEFAULT 0,
  [iClientId] int DEFAULT 0,
  [iCountryId] int DEFAULT 0,
  [iCreatedBy] int DEFAULT 0,
  [iFlag] int DEFAULT 0,
  [iInfants] int DEFAULT 0,
  [iLang] smallint DEFAULT 0,
  [iLineStatus] int DEFAULT 0,
  [iLineType] smallint DEFAULT 0,
  [iOrderId] int DEFAULT 0,
  [iStatus] int DEFAULT 0,
  [sAddress] nvarchar(255),
  [sAddress2] nvarchar(255),
  [sCarPlateNo] nvarchar(255),
  [sEMailAdd] nvarchar(255),
  [sFax] nvarchar(255),
  [sFullName] nvarchar(255),
  [sHashClientId] nvarchar(255),
  [sID] nvarchar(255),
  [sJob] nvarchar(255),
  [sRemark] nvarchar(255),
  [sRemark2] nvarchar(255),
  [sTel1] nvarchar(255),
  [sTel2] nvarchar(255),
  [sTitle] nvarchar(255),
  [sZipCode] nvarchar(255),
  PRIMARY KEY ([iItemId], [iClientId])
);

CREATE TABLE IF NOT EXISTS [ClientStatusTypes] (
  [iItemId] smallint DEFAULT 0,
  [dtRepl] datetime,
  [iStatusId] int DEFAULT 0,
  [sDesc] nvarchar(255),
  PRIMARY KEY ([iItemId], [iStatusId])
);

CREATE TABLE IF NOT EXISTS [CntrRooms] (
  [iItemId] smallint DEFAULT 0,
  [bFamilyConnectedRooms] bit DEFAULT 0,
  [bFmlyConnectedRoomsOnly] bit DEFAULT 0,
  [bVilla] bit DEFAULT 0,
  [bWebsiteActive] bit DEFAULT 0,
  [cChangePricePercentage] money DEFAULT 0,
  [dtRepl] datetime,
  [iCntrRoomId] int DEFAULT 0,
  [iMin2DaysType] int DEFAULT 0,
  [iPersons] int DEFAULT 0,
  [iPriceSubItemId] int DEFAULT 0,
  [iQty] int DEFAULT 0,
  [iSort] int DEFAULT 0,
  [iWuBookRoomId] int DEFAULT 0,
  [sRoomName] nvarchar(255),
  [sShortName] nvarchar(255)
);

CREATE TABLE IF NOT EXISTS [Countries] (
  [iItemId] smallint DEFAULT 0,
  [dtRepl] datetime,
  [iCountryId] int DEFAULT 0,
  [iLang] smallint DEFAULT 0,
  [sDesc] nvarchar(255)
);

CREATE TABLE IF NOT EXISTS [CouponHeader] (
  [iItemId] smallint DEFAULT 0,
  [bDynamicSeries] bit DEFAULT 0,
  [dtRepl] datetime,
  [iCouponId] int DEFAULT 0,
  [iSeriesId] int DEFAULT 0,
  [sCouponNo] nvarchar(255)
);

CREATE TABLE IF NOT EXISTS [CouponLines] (
  [iItemId] smallint DEFAULT 0,
  [bUsed] bit DEFAULT 0,
  [cValue] money DEFAULT 0,
  [dtCreated] datetime,
  [dtRepl] datetime,
  [dtValidEnd] datetime,
  [iAddsLineId] int DEFAULT 0,
  [iClientId] int DEFAULT 0,
  [iCouponId] int DEFAULT 0,
  [iCouponInternalKey] int DEFAULT 0,
  [iCreatedBy] int DEFAULT 0,
  [iGuestClientId] int DEFAULT 0,
  [iInvoiceInternalKey] int DEFAULT 0,
  [iSeriesId] int DEFAULT 0,
  [iStatus] int DEFAULT 0,
  [sCouponNo] nvarchar(255),
  PRIMARY KEY ([iItemId], [iCouponInternalKey])
);

CREATE TABLE IF NOT EXISTS [CouponLinesLines] (
  [iItemId] smallint DEFAULT 0,
  [bIsPackageHeader] bit DEFAULT 0,
  [bIsPackageLine] bit DEFAULT 0,
  [bPackageWithLina] bit DEFAULT 0,
  [dtRepl] datetime,
  [dtUpdate] datetime,
  [iCouponInternalKey] int DEFAULT 0,
  [iExtraId] int DEFAULT 0,
  [iExtraItemId] int DEFAULT 0,
  [iIndex] int DEFAULT 0,
  [iQty] int DEFAULT 0
);

CREATE TABLE IF NOT EXISTS [CouponTypes] (
  [iItemId] smallint DEFAULT 0,
  [bActive] bit DEFAULT 0,
  [bMyCoupon] bit DEFAULT 0,
  [cCouponValue] money DEFAULT 0,
  [dtEnd] datetime,
  [dtRepl] datetime,
  [dtStart] datetime,
  [iCouponCompanyId] int DEFAULT 0,
  [iCouponId] int DEFAULT 0,
  [iCouponType] int DEFAULT 0,
  [iFlag] int DEFAULT 0,
  [sBenefitId] nvarchar(255),
  [sCouponCode] nvarchar(255),
  [sDesc] nvarchar(255),
  PRIMARY KEY ([iItemId], [iCouponId])
);

CREATE TABLE IF NOT EXISTS [Currencies] (
  [iItemId] smallint DEFAULT 0,
  [dtRepl] datetime,
  [iCurrencyId] int DEFAULT 0,
  [iRefId] int DEFAULT 0,
  [iRefType] int DEFAULT 0,
  [sCountryName] nvarchar(255),
  [sCurrencySymbol] nvarchar(255),
  [sShortDesc] nvarchar(255),
  PRIMARY KEY ([iItemId], [iCurrencyId])
);

CREATE TABLE IF NOT EXISTS [Deposits] (
  [iItemId] smallint DEFAULT 0,
  [dtDate] datetime,
  [dtRepl] datetime,
  [iDepositId] int DEFAULT 0,
  [iHPIndex] int DEFAULT 0,
  [iLineStatus] int DEFAULT 0,
  [iResItemId] smallint DEFAULT 0,
  [iUpdateBy] int DEFAULT 0,
  PRIMARY KEY ([iItemId], [iDepositId])
);

CREATE TABLE IF NOT EXISTS [DepositsLines] (
  [iItemId] smallint DEFAULT 0,
  [dtRepl] datetime,
  [iDepositId] int DEFAULT 0
);

CREATE TABLE IF NOT EXISTS [ExchangeRates] (
  [iItemId] smallint DEFAULT 0,
  [cExchangeRate_1] money DEFAULT 0,
  [cExchangeRate_2] money DEFAULT 0,
  [cExchangeRate_3] money DEFAULT 0,
  [dtDate] datetime,
  [dtRepl] datetime
);

CREATE TABLE IF NOT EXISTS [ExpensesTypes] (
  [iItemId] smallint DEFAULT 0,
  [cDepreciation] money DEFAULT 0,
  [cPartiality] money DEFAULT 0,
  [cVatPartiality] money DEFAULT 0,
  [dtRepl] datetime,
  [iExpenseId] int DEFAULT 0,
  [iExpenseType] int DEFAULT 0,
  [sDesc] nvarchar(255)
);

CREATE TABLE IF NOT EXISTS [ExtrasDepartments] (
  [iItemId] smallint DEFAULT 0,
  [bActive] bit DEFAULT 0,
  [dtRepl] datetime,
  [iBonType] int DEFAULT 0,
  [iDeptId] int DEFAULT 0,
  [iFireType] int DEFAULT 0,
  [iFlag] int DEFAULT 0,
  [iParentDeptId] int DEFAULT 0,
  [iSort] int DEFAULT 0,
  [sColor] nvarchar(255),
  [sDeptDesc] nvarchar(255),
  [sDeptDesc_1] nvarchar(255),
  [sDesc] nvarchar(255),
  [sDesc_1] nvarchar(255),
  [sPic] nvarchar(255),
  PRIMARY KEY ([iItemId], [iDeptId])
);

CREATE TABLE IF NOT EXISTS [Holidays] (
  [iItemId] smallint DEFAULT 0,
  [dtEnd] datetime,
  [dtRepl] datetime,
  [dtStart] datetime,
  [iCouponId] int DEFAULT 0,
  [iLineId] int DEFAULT 0,
  [iType] int DEFAULT 0,
  [sDesc] nvarchar(255),
  PRIMARY KEY ([iItemId], [iLineId])
);

CREATE TABLE IF NOT EXISTS [InvoiceHeader] (
  [iItemId] smallint DEFAULT 0,
  [bClientNoVat] bit DEFAULT 0,
  [bForceOffLine] bit DEFAULT 0,
  [bHasTenderLines] bit DEFAULT 0,
  [bLocationHeadOffice] bit DEFAULT 0,
  [bPriceWithNoVat] bit DEFAULT 0,
  [bPrint] bit DEFAULT 0,
  [bStatus] bit DEFAULT 0,
  [cAmount] money DEFAULT 0,
  [cAdvance] money DEFAULT 0,
  [cDiscount] money DEFAULT 0,
  [cExchangeRate] money DEFAULT 0,
  [cNikuyMasBaMakor] money DEFAULT 0,
  [cVat] money DEFAULT 0,
  [dtCreated] datetime,
  [dtEnd] datetime,
  [dtPayment] datetime,
  [dtRepl] datetime,
  [dtStart] datetime,
  [dtValue] datetime,
  [iAdults] int DEFAULT 0,
  [iAttribution] int DEFAULT 0,
  [iBoardBase] int DEFAULT 0,
  [iCashRegistrNo] int DEFAULT 0,
  [iChilds] int DEFAULT 0,
  [iClientId] int DEFAULT 0,
  [iCount] int DEFAULT 0,
  [iCurrency] smallint DEFAULT 0,
  [iHPIndex] int DEFAULT 0,
  [iInfants] int DEFAULT 0,
  [iInvoiceId] int DEFAULT 0,
  [iInvoiceInternalKey] int DEFAULT 0,
  [iInvoiceType] int DEFAULT 0,
  [iLineStatus] int DEFAULT 0,
  [iLineType] smallint DEFAULT 0,
  [iOrderId] int DEFAULT 0,
  [iResItemId] smallint DEFAULT 0,
  [iSalesSegment] int DEFAULT 0,
  [iTenderCurrency] int DEFAULT 0,
  [iUpdateBy] int DEFAULT 0,
  [sInvFixedDetails] nvarchar(255),
  [sIsraelInvoiceId] nvarchar(255),
  [sRemark] nvarchar(255),
  PRIMARY KEY ([iItemId], [iInvoiceInternalKey])
);

CREATE TABLE IF NOT EXISTS [InvoiceHeaderJoin] (
  [iItemId] smallint DEFAULT 0,
  [dtRepl] datetime,
  [iInvInternalKey] int DEFAULT 0,
  [iInvoiceType] int DEFAULT 0,
  [iLineStatus] int DEFAULT 0
);

CREATE TABLE IF NOT EXISTS [InvoiceJoin] (
  [iItemId] smallint DEFAULT 0,
  [cAmount] money DEFAULT 0,
  [cInvAmount] money DEFAULT 0,
  [dtRepl] datetime,
  [iBaseInvInternalKey] int DEFAULT 0,
  [iInvInternalKey] int DEFAULT 0,
  [iLineId] int DEFAULT 0,
  [iLineStatus] int DEFAULT 0,
  PRIMARY KEY ([iItemId], [iLineId])
);

CREATE TABLE IF NOT EXISTS [InvoiceLines] (
  [iItemId] smallint DEFAULT 0,
  [cAmount] money DEFAULT 0,
  [cDiscount] money DEFAULT 0,
  [cExchangeRate] money DEFAULT 0,
  [cLineAmount] money DEFAULT 0,
  [cLineAmount_NoVat] money DEFAULT 0,
  [cUnitPrice] money DEFAULT 0,
  [cVat] money DEFAULT 0,
  [dtRepl] datetime,
  [iBaseDocId] int DEFAULT 0,
  [iBaseDocType] int DEFAULT 0,
  [iCashRegistrNo] int DEFAULT 0,
  [iCouponId] int DEFAULT 0,
  [iCouponItemId] int DEFAULT 0,
  [iCurrency] smallint DEFAULT 0,
  [iHPIndex] int DEFAULT 0,
  [iInvoiceInternalKey] int DEFAULT 0,
  [iItemInternalKey] int DEFAULT 0,
  [iLineId] int DEFAULT 0,
  [iPriceLevel] int DEFAULT 0,
  [iQty] int DEFAULT 0,
  [iRefId] int DEFAULT 0,
  [iRefId2] int DEFAULT 0,
  [iRefRoomId] int DEFAULT 0,
  [iRefType] int DEFAULT 0,
  [iResItemId] smallint DEFAULT 0,
  [iTaxDealType] int DEFAULT 0,
  [sCouponNo] nvarchar(255),
  [sDesc] nvarchar(255),
  PRIMARY KEY ([iItemId], [iInvoiceInternalKey], [iLineId])
);

CREATE TABLE IF NOT EXISTS [InvoiceTender] (
  [iItemId] smallint DEFAULT 0,
  [bHasTenderLines] bit DEFAULT 0,
  [cAmount] money DEFAULT 0,
  [cExchangeRate] money DEFAULT 0,
  [cLineAmount] money DEFAULT 0,
  [dtRepl] datetime,
  [iCurrency] smallint DEFAULT 0,
  [iDepositId] int DEFAULT 0,
  [iInvoiceInternalKey] int DEFAULT 0,
  [iLineId] int DEFAULT 0,
  [iTenderId] int DEFAULT 0,
  [sDesc] nvarchar(255),
  [sDetails] nvarchar(255),
  PRIMARY KEY ([iItemId], [iInvoiceInternalKey], [iLineId])
);

CREATE TABLE IF NOT EXISTS [ItemBranches] (
  [iItemId] smallint DEFAULT 0,
  [dtRepl] datetime,
  [iFlag] int DEFAULT 0,
  [iItemBranchId] int DEFAULT 0,
  [sCityName] nvarchar(255),
  [sFax] nvarchar(255),
  [sItemName_1] nvarchar(255),
  [sName] nvarchar(255),
  [sTel1] nvarchar(255),
  [sTel2] nvarchar(255),
  PRIMARY KEY ([iItemId], [iItemBranchId])
);

CREATE TABLE IF NOT EXISTS [ItemClients] (
  [iItemId] smallint DEFAULT 0,
  [dtRepl] datetime,
  [dtUpdate] datetime,
  [iFlag] int DEFAULT 0,
  [iItemClientId] int DEFAULT 0,
  [iStatus] int DEFAULT 0,
  [sID] nvarchar(255)
);

CREATE TABLE IF NOT EXISTS [ItemExtrasPriceList] (
  [iItemId] smallint DEFAULT 0,
  [bActive] bit DEFAULT 0,
  [bBon] bit DEFAULT 0,
  [bByCouponOnly] bit DEFAULT 0,
  [bCostOnly] bit DEFAULT 0,
  [bCPI] bit DEFAULT 0,
  [bFixedMenu] bit DEFAULT 0,
  [bIsActivity] bit DEFAULT 0,
  [bIsJoinActivity] bit DEFAULT 0,
  [bNoCommissionToClerk] bit DEFAULT 0,
  [bPriceCategory] bit DEFAULT 0,
  [bProfitCenters] bit DEFAULT 0,
  [bTiming] bit DEFAULT 0,
  [bTuristNoVat] bit DEFAULT 0,
  [cChildPrice] money DEFAULT 0,
  [cCost] money DEFAULT 0,
  [cPrice] money DEFAULT 0,
  [cPropertyOwnerPercent] money DEFAULT 0,
  [cWeekendDiff] money DEFAULT 0,
  [dtRepl] datetime,
  [iActivityDefaultDuiration] int DEFAULT 0,
  [iBonType] int DEFAULT 0,
  [iDebitType] int DEFAULT 0,
  [iDefaultQty] int DEFAULT 0,
  [iDeptId] int DEFAULT 0,
  [iExtraId] int DEFAULT 0,
  [iExtraType] int DEFAULT 0,
  [iFlag] int DEFAULT 0,
  [iMaxAge] int DEFAULT 0,
  [iPack_ExtraId] int DEFAULT 0,
  [iPack_Qty] int DEFAULT 0,
  [iPackageId] int DEFAULT 0,
  [iSort] int DEFAULT 0,
  [iStock] int DEFAULT 0,
  [iSubDeptId] int DEFAULT 0,
  [iSurveyId] int DEFAULT 0,
  [sBarcode] nvarchar(255),
  [sCookOptions] nvarchar(255),
  [sDesc] nvarchar(255),
  [sDesc_1] nvarchar(255),
  [sPic] nvarchar(255),
  [sRemark] nvarchar(255),
  PRIMARY KEY ([iItemId], [iExtraId])
);

CREATE TABLE IF NOT EXISTS [ItemOverBooking] (
  [iItemId] smallint DEFAULT 0,
  [dtDate] datetime,
  [dtRepl] datetime,
  [iStatus] int DEFAULT 0
);

CREATE TABLE IF NOT EXISTS [ItemPrice] (
  [iItemId] smallint DEFAULT 0,
  [bActive] bit DEFAULT 0,
  [bHolidayPriceList] bit DEFAULT 0,
  [cAddAdult] money DEFAULT 0,
  [cAddAdult_Weekend] money DEFAULT 0,
  [cChild] money DEFAULT 0,
  [cChild_Weekend] money DEFAULT 0,
  [cDailyRes] money DEFAULT 0,
  [cDailyRes_Single] money DEFAULT 0,
  [cInfant] money DEFAULT 0,
  [cMidWeek] money DEFAULT 0,
  [cOneNightMidWeek] money DEFAULT 0,
  [cOneNightWeekend] money DEFAULT 0,
  [cSaparateRoom_2Childs] money DEFAULT 0,
  [cSaparateRoom_2Childs_Weekend] money DEFAULT 0,
  [cSaparateRoom_3Childs] money DEFAULT 0,
  [cSaparateRoom_3Childs_Weekend] money DEFAULT 0,
  [cSingle_MidWeek] money DEFAULT 0,
  [cSingle_MidWeek_OneNight] money DEFAULT 0,
  [cSingle_WeekEnd] money DEFAULT 0,
  [cSingle_WeekEnd_OneNight] money DEFAULT 0,
  [cWeekEnd] money DEFAULT 0,
  [dtEnd] datetime,
  [dtRepl] datetime,
  [dtStart] datetime,
  [iAdultsIncInPrice] int DEFAULT 0,
  [iBoardBase] int DEFAULT 0,
  [iCurrency] smallint DEFAULT 0,
  [iFlag] int DEFAULT 0,
  [iLineId] int DEFAULT 0,
  [iPriceLevel] int DEFAULT 0,
  [iQty] int DEFAULT 0,
  [iSubItemId] smallint DEFAULT 0,
  [iUpdateBy] int DEFAULT 0,
  PRIMARY KEY ([iItemId], [iLineId])
);

CREATE TABLE IF NOT EXISTS [Items] (
  [iItemId] smallint DEFAULT 0,
  [bGreet_0] bit DEFAULT 0,
  [bGreet_1] bit DEFAULT 0,
  [bGreet_2] bit DEFAULT 0,
  [bGreet_3] bit DEFAULT 0,
  [bGreet_4] bit DEFAULT 0,
  [bGreet_5] bit DEFAULT 0,
  [bGreet_6] bit DEFAULT 0,
  [bGreet_7] bit DEFAULT 0,
  [bGreetSMS_0] bit DEFAULT 0,
  [bGreetSMS_1] bit DEFAULT 0,
  [bGreetSMS_2] bit DEFAULT 0,
  [bGreetSMS_3] bit DEFAULT 0,
  [bGreetSMS_4] bit DEFAULT 0,
  [bGreetSMS_5] bit DEFAULT 0,
  [bGreetSMS_6] bit DEFAULT 0,
  [bGreetSMS_7] bit DEFAULT 0,
  [dtRepl] datetime,
  [dtStart] datetime,
  [dtTmpMarketingLinesStatus] datetime,
  [iAgentId] int DEFAULT 0,
  [iAgentType] int DEFAULT 0,
  [iCallCntrItemId] int DEFAULT 0,
  [iChainStatus] int DEFAULT 0,
  [iClientId] int DEFAULT 0,
  [iFlag] int DEFAULT 0,
  [iInvoiceItemId] int DEFAULT 0,
  [iItemType] int DEFAULT 0,
  [iLicenseType] int DEFAULT 0,
  [iLineType] smallint DEFAULT 0,
  [iMailItemId] int DEFAULT 0,
  [iMaxActivities_InLicense] int DEFAULT 0,
  [iParentItemId] smallint DEFAULT 0,
  [iRealParentItemId] int DEFAULT 0,
  [iSMSCredit] int DEFAULT 0,
  [iSort] int DEFAULT 0,
  [iStatus] int DEFAULT 0,
  [sAddress] nvarchar(255),
  [sCityName] nvarchar(255),
  [sEmailAdd] nvarchar(255),
  [sFax] nvarchar(255),
  [sFullName] nvarchar(255),
  [sHPNumber] nvarchar(255),
  [sName] nvarchar(255),
  [sTel1] nvarchar(255),
  [sTel2] nvarchar(255),
  [sWebSite] nvarchar(255),
  PRIMARY KEY ([iItemId])
);

CREATE TABLE IF NOT EXISTS [ItemsLang] (
  [iItemId] smallint DEFAULT 0,
  [dtRepl] datetime,
  [iLang] smallint DEFAULT 0,
  [sCityName] nvarchar(255),
  [sName] nvarchar(255)
);

CREATE TABLE IF NOT EXISTS [MailsLog] (
  [iItemId] smallint DEFAULT 0,
  [bIsMailGroup] bit DEFAULT 0,
  [dtCreated] datetime,
  [dtRepl] datetime,
  [iClientId] int DEFAULT 0,
  [iEmailType] int DEFAULT 0,
  [iInternalKey] int DEFAULT 0,
  [iStatus] int DEFAULT 0,
  [iUserId] int DEFAULT 0,
  [sEmailAdd] nvarchar(255)
);

CREATE TABLE IF NOT EXISTS [MarketingHeader] (
  [iItemId] smallint DEFAULT 0,
  [bDeleted] bit DEFAULT 0,
  [dtRepl] datetime,
  [dtTmpMarketingLinesStatus] datetime,
  [iAdvertiserId] int DEFAULT 0,
  [iClerkId] int DEFAULT 0,
  [iClientId] int DEFAULT 0,
  [iContactId] int DEFAULT 0,
  [iHeaderLineId] int DEFAULT 0,
  [iLineId] int DEFAULT 0,
  [iMarketingStatus] int DEFAULT 0,
  [sDesc] nvarchar(255)
);

CREATE TABLE IF NOT EXISTS [MarketingLines] (
  [iItemId] smallint DEFAULT 0,
  [dtNextStatus] datetime,
  [dtRepl] datetime,
  [dtStatus] datetime,
  [dtTmpMarketingLinesStatus] datetime,
  [iClerkId] int DEFAULT 0,
  [iHeaderLineId] int DEFAULT 0,
  [iLineId] int DEFAULT 0,
  [iLineType] smallint DEFAULT 0,
  [iNextStatus] int DEFAULT 0,
  [iStatus] int DEFAULT 0,
  [sSummary] nvarchar(255),
  PRIMARY KEY ([iItemId], [iLineId])
);

CREATE TABLE IF NOT EXISTS [MealsPlan] (
  [iItemId] smallint DEFAULT 0,
  [bActive] bit DEFAULT 0,
  [dtRepl] datetime,
  [iIndex] int DEFAULT 0,
  [iMeals] int DEFAULT 0,
  [iReservationsLineId] int DEFAULT 0,
  PRIMARY KEY ([iItemId], [iReservationsLineId], [iIndex])
);

CREATE TABLE IF NOT EXISTS [Months] (
  [iItemId] smallint DEFAULT 0,
  [dtRepl] datetime,
  [iDays] int DEFAULT 0,
  [iLang] smallint DEFAULT 0,
  [iMonth] int DEFAULT 0,
  [sDesc] nvarchar(255)
);
-- The month names of each language (eLang_t) and their days (February 28), read by the monthly reports.
INSERT INTO [Months] ([iLang], [iMonth], [sDesc], [iDays]) SELECT V.column1, V.column2, V.column3, V.column4 FROM (VALUES
 (0, 1, 'ינואר', 31), (0, 2, 'פברואר', 28), (0, 3, 'מרץ', 31), (0, 4, 'אפריל', 30), (0, 5, 'מאי', 31), (0, 6, 'יוני', 30), (0, 7, 'יולי', 31), (0, 8, 'אוגוסט', 31), (0, 9, 'ספטמבר', 30), (0, 10, 'אוקטובר', 31), (0, 11, 'נובמבר', 30), (0, 12, 'דצמבר', 31),
 (1, 1, 'January', 31), (1, 2, 'February', 28), (1, 3, 'March', 31), (1, 4, 'April', 30), (1, 5, 'May', 31), (1, 6, 'June', 30), (1, 7, 'July', 31), (1, 8, 'August', 31), (1, 9, 'September', 30), (1, 10, 'October', 31), (1, 11, 'November', 30), (1, 12, 'December', 31),
 (2, 1, 'Январь', 31), (2, 2, 'Февраль', 28), (2, 3, 'Март', 31), (2, 4, 'Апрель', 30), (2, 5, 'Май', 31), (2, 6, 'Июнь', 30), (2, 7, 'Июль', 31), (2, 8, 'Август', 31), (2, 9, 'Сентябрь', 30), (2, 10, 'Октябрь', 31), (2, 11, 'Ноябрь', 30), (2, 12, 'Декабрь', 31),
 (4, 1, 'Janvier', 31), (4, 2, 'Février', 28), (4, 3, 'Mars', 31), (4, 4, 'Avril', 30), (4, 5, 'Mai', 31), (4, 6, 'Juin', 30), (4, 7, 'Juillet', 31), (4, 8, 'Août', 31), (4, 9, 'Septembre', 30), (4, 10, 'Octobre', 31), (4, 11, 'Novembre', 30), (4, 12, 'Décembre', 31),
 (5, 1, 'Enero', 31), (5, 2, 'Febrero', 28), (5, 3, 'Marzo', 31), (5, 4, 'Abril', 30), (5, 5, 'Mayo', 31), (5, 6, 'Junio', 30), (5, 7, 'Julio', 31), (5, 8, 'Agosto', 31), (5, 9, 'Septiembre', 30), (5, 10, 'Octubre', 31), (5, 11, 'Noviembre', 30), (5, 12, 'Diciembre', 31)
) V WHERE NOT EXISTS (SELECT 1 FROM [Months] M WHERE M.[iLang] = V.column1 AND M.[iMonth] = V.column2);

CREATE TABLE IF NOT EXISTS [Notices] (
  [iItemId] smallint DEFAULT 0,
  [bDone] bit DEFAULT 0,
  [bJumping] bit DEFAULT 0,
  [dtNotice] datetime,
  [dtRepl] datetime,
  [iClientId] int DEFAULT 0,
  [iNoticeId] int DEFAULT 0,
  [iOrderId] int DEFAULT 0,
  [sKey] nvarchar(255),
  [sTime] nvarchar(255),
  [sTranslation] nvarchar(255)
);

CREATE TABLE IF NOT EXISTS [OffLineToOnLineLog] (
  [iItemId] smallint DEFAULT 0,
  [dtRepl] datetime,
  [dtUpdate] datetime,
  [iEntityType] int DEFAULT 0,
  [iLineType] smallint DEFAULT 0,
  [iNewKey] int DEFAULT 0,
  [iOldKey] int DEFAULT 0,
  [iTransId] int DEFAULT 0
);

CREATE TABLE IF NOT EXISTS [OrderBills] (
  [iItemId] smallint DEFAULT 0,
  [cAmount] money DEFAULT 0,
  [cOnHotel] money DEFAULT 0,
  [dtRepl] datetime,
  [iBillId] int DEFAULT 0,
  [iLineId] int DEFAULT 0,
  [iLineStatus] int DEFAULT 0,
  [iOrderId] int DEFAULT 0,
  [iRoomId] int DEFAULT 0,
  [iWhoPays] int DEFAULT 0
);

CREATE TABLE IF NOT EXISTS [Orders] (
  [iItemId] smallint DEFAULT 0,
  [bByeByeMail] bit DEFAULT 0,
  [bByeByeSMS] bit DEFAULT 0,
  [bForceOffLine] bit DEFAULT 0,
  [bMonthly] bit DEFAULT 0,
  [bPaid] bit DEFAULT 0,
  [bPriceWithNoVat] bit DEFAULT 0,
  [bWelcomeMail] bit DEFAULT 0,
  [bWelcomeSMS] bit DEFAULT 0,
  [cAdds] money DEFAULT 0,
  [cAgent] money DEFAULT 0,
  [cAgentFixed] money DEFAULT 0,
  [cCommission] money DEFAULT 0,
  [cCPI] money DEFAULT 0,
  [cDiscount] money DEFAULT 0,
  [cExchangeRate] money DEFAULT 0,
  [cPrice] money DEFAULT 0,
  [cPropertyOwnerFixed] money DEFAULT 0,
  [cTax_0] money DEFAULT 0,
  [cTax_1] money DEFAULT 0,
  [cTax_2] money DEFAULT 0,
  [cTotal] money DEFAULT 0,
  [cVat] money DEFAULT 0,
  [cVatTotal] money DEFAULT 0,
  [dtCreated] datetime,
  [dtEnd] datetime,
  [dtRepl] datetime,
  [dtStart] datetime,
  [dtUpdate] datetime,
  [iActiveDays] int DEFAULT 0,
  [iAdults] int DEFAULT 0,
  [iAdvertiserId] int DEFAULT 0,
  [iAgentContact] int DEFAULT 0,
  [iAgentId] int DEFAULT 0,
  [iBoardBase] int DEFAULT 0,
  [iChilds] int DEFAULT 0,
  [iClerkId] int DEFAULT 0,
  [iClientId] int DEFAULT 0,
  [iCompanyId] int DEFAULT 0,
  [iContactId] int DEFAULT 0,
  [iCurrency] smallint DEFAULT 0,
  [iFlag] int DEFAULT 0,
  [iInfants] int DEFAULT 0,
  [iLineStatus] int DEFAULT 0,
  [iLineType] smallint DEFAULT 0,
  [iMarketingLineId] int DEFAULT 0,
  [iNights] int DEFAULT 0,
  [iOrderId] int DEFAULT 0,
  [iOTH_HU] int DEFAULT 0,
  [iParentItemId] smallint DEFAULT 0,
  [iPayClientId] int DEFAULT 0,
  [iPriceLevel] int DEFAULT 0,
  [iResMode] int DEFAULT 0,
  [iRooms] int DEFAULT 0,
  [iRoomStatus] int DEFAULT 0,
  [iSalesSegment] int DEFAULT 0,
  [iSelfCustFld_0] int DEFAULT 0,
  [iSelfCustFld_1] int DEFAULT 0,
  [iSelfCustFld_2] int DEFAULT 0,
  [iStatus] int DEFAULT 0,
  [iTariffType] int DEFAULT 0,
  [iUpdateBy] int DEFAULT 0,
  [sAdds] nvarchar(255),
  [sAgentOrderId] nvarchar(255),
  [sCCard] nvarchar(255),
  [sCheckInTime] nvarchar(255),
  [sCheckOutTime] nvarchar(255),
  [sChnlInfoExt] nvarchar(255),
  [sChnlRemark] nvarchar(255),
  [sPrivateRemark] nvarchar(255),
  [sRemark] nvarchar(255),
  [sSeats] nvarchar(255),
  PRIMARY KEY ([iItemId], [iOrderId], [iLineType])
);

CREATE TABLE IF NOT EXISTS [PackageHeader] (
  [iItemId] smallint DEFAULT 0,
  [bActive] bit DEFAULT 0,
  [bDynamic] bit DEFAULT 0,
  [bTicket] bit DEFAULT 0,
  [bVirtual] bit DEFAULT 0,
  [bWithLina] bit DEFAULT 0,
  [cRoomPrice] money DEFAULT 0,
  [dtRepl] datetime,
  [iExtraId] int DEFAULT 0,
  [iPackageId] int DEFAULT 0,
  PRIMARY KEY ([iItemId], [iPackageId])
);

CREATE TABLE IF NOT EXISTS [PackageLines] (
  [iItemId] smallint DEFAULT 0,
  [bActive] bit DEFAULT 0,
  [cPrice] money DEFAULT 0,
  [dtRepl] datetime,
  [iExtraId] int DEFAULT 0,
  [iIndex] int DEFAULT 0,
  [iPackageId] int DEFAULT 0,
  [iQty] int DEFAULT 0,
  PRIMARY KEY ([iItemId], [iPackageId], [iIndex])
);

CREATE TABLE IF NOT EXISTS [PriceLevels] (
  [iItemId] smallint DEFAULT 0,
  [bActive] bit DEFAULT 0,
  [bBreakFastInclude] bit DEFAULT 0,
  [bDinnerInclude] bit DEFAULT 0,
  [bLunchInclude] bit DEFAULT 0,
  [bVirtual] bit DEFAULT 0,
  [dtRepl] datetime,
  [iBoardBases] int DEFAULT 0,
  [iPriceLevel] int DEFAULT 0,
  [sDesc] nvarchar(255),
  [sParams] nvarchar(255),
  PRIMARY KEY ([iItemId], [iPriceLevel])
);

CREATE TABLE IF NOT EXISTS [PriceLevels_BetweenDates] (
  [iItemId] smallint DEFAULT 0,
  [bActive] bit DEFAULT 0,
  [dtEnd] datetime,
  [dtRepl] datetime,
  [dtStart] datetime,
  [iLineId] int DEFAULT 0,
  [iPriceLevel] int DEFAULT 0,
  [iWorkerId] int DEFAULT 0
);

CREATE TABLE IF NOT EXISTS [Reservations] (
  [iItemId] smallint DEFAULT 0,
  [bBlock] bit DEFAULT 0,
  [bCoupon] bit DEFAULT 0,
  [bForceOffLine] bit DEFAULT 0,
  [bOnLine] bit DEFAULT 0,
  [bPaid] bit DEFAULT 0,
  [cDiscount] money DEFAULT 0,
  [cMidaliaCommission] money DEFAULT 0,
  [cPrice] money DEFAULT 0,
  [cUnitPrice] money DEFAULT 0,
  [dtCreated] datetime,
  [dtEnd] datetime,
  [dtRepl] datetime,
  [dtStart] datetime,
  [dtUpdate] datetime,
  [iAdults] int DEFAULT 0,
  [iBoardBase] int DEFAULT 0,
  [iChilds] int DEFAULT 0,
  [iClientId] int DEFAULT 0,
  [iCreatedBy] int DEFAULT 0,
  [iFlag] int DEFAULT 0,
  [iInfants] int DEFAULT 0,
  [iLineId] int DEFAULT 0,
  [iLineStatus] int DEFAULT 0,
  [iLineType] smallint DEFAULT 0,
  [iNightIndex] int DEFAULT 0,
  [iOrderId] int DEFAULT 0,
  [iPackageId] int DEFAULT 0,
  [iParentItemId] smallint DEFAULT 0,
  [iReservationsLineId] int DEFAULT 0,
  [iResLineId] int DEFAULT 0,
  [iRoomId] int DEFAULT 0,
  [iRoomStatus] int DEFAULT 0,
  [iStatus] int DEFAULT 0,
  [iSubItemId] smallint DEFAULT 0,
  [iUpdateBy] int DEFAULT 0,
  [sCheckInTime] nvarchar(255),
  [sCheckOutTime] nvarchar(255),
  [sOperationRemark] nvarchar(255),
  [sRemark] nvarchar(255),
  [sSeats] nvarchar(255),
  PRIMARY KEY ([iItemId], [iLineId])
);
-- A night is a day: a midnight is kept as the date alone (as CMdb writes dates), also when a row comes
-- with its time (replication writes "yyyy-MM-dd HH:mm:ss"), so the day lists' date comparisons hold.
CREATE TRIGGER IF NOT EXISTS [Reservations_Days_Ins] AFTER INSERT ON [Reservations] BEGIN
  UPDATE [Reservations] SET [dtStart] = CASE WHEN time([dtStart]) = '00:00:00' THEN date([dtStart]) ELSE [dtStart] END,
    [dtEnd] = CASE WHEN time([dtEnd]) = '00:00:00' THEN date([dtEnd]) ELSE [dtEnd] END WHERE rowid = NEW.rowid;
END;
CREATE TRIGGER IF NOT EXISTS [Reservations_Days_Upd] AFTER UPDATE OF [dtStart], [dtEnd] ON [Reservations] BEGIN
  UPDATE [Reservations] SET [dtStart] = CASE WHEN time([dtStart]) = '00:00:00' THEN date([dtStart]) ELSE [dtStart] END,
    [dtEnd] = CASE WHEN time([dtEnd]) = '00:00:00' THEN date([dtEnd]) ELSE [dtEnd] END WHERE rowid = NEW.rowid;
END;

CREATE TABLE IF NOT EXISTS [ResLinesHistory] (
  [iItemId] smallint DEFAULT 0,
  [dtCreated] datetime,
  [dtRepl] datetime,
  [iColsChanged] int DEFAULT 0,
  [iLineId] int DEFAULT 0,
  [iUpdateBy] int DEFAULT 0,
  [sHistoryValue] nvarchar(255)
);

CREATE TABLE IF NOT EXISTS [ResLinesLines] (
  [iItemId] smallint DEFAULT 0,
  [bCouponRecieved] bit DEFAULT 0,
  [cPaid_ByClient] money DEFAULT 0,
  [dtCouponRecieved] datetime,
  [dtRepl] datetime,
  [iCouponId] int DEFAULT 0,
  [iCouponInvoiceId] int DEFAULT 0,
  [iCouponItemId] int DEFAULT 0,
  [iCouponRecievedBy] int DEFAULT 0,
  [iInvoiceId] int DEFAULT 0,
  [iLineId] int DEFAULT 0,
  [iLineType] smallint DEFAULT 0,
  [iReservationLineId] int DEFAULT 0,
  [iValue] int DEFAULT 0,
  [sCouponNo] nvarchar(255),
  [sValue] nvarchar(255),
  [sValue2] nvarchar(255),
  PRIMARY KEY ([iItemId], [iReservationLineId], [iLineType], [iLineId])
);

CREATE TABLE IF NOT EXISTS [ResNightPrice] (
  [iItemId] smallint DEFAULT 0,
  [bActive] bit DEFAULT 0,
  [cPrice] money DEFAULT 0,
  [dtRepl] datetime,
  [iAdults] int DEFAULT 0,
  [iBoardBase] int DEFAULT 0,
  [iChilds] int DEFAULT 0,
  [iIndex] int DEFAULT 0,
  [iInfants] int DEFAULT 0,
  [iNightIndex] int DEFAULT 0,
  [iParentItemId] smallint DEFAULT 0,
  [iReservationsLineId] int DEFAULT 0,
  [sChnlRate] nvarchar(255),
  [sSeats] nvarchar(255),
  PRIMARY KEY ([iItemId], [iReservationsLineId], [iNightIndex])
);

CREATE TABLE IF NOT EXISTS [RestaurantTblsStatus] (
  [iItemId] smallint DEFAULT 0,
  [dtRepl] datetime,
  [iTableId] int DEFAULT 0,
  [sValue] nvarchar(255)
);

CREATE TABLE IF NOT EXISTS [ResTerms] (
  [iItemId] smallint DEFAULT 0,
  [bActive] bit DEFAULT 0,
  [dtRepl] datetime,
  [ieLineType] int DEFAULT 0,
  [iFlag_eOrderLineType] int DEFAULT 0,
  [iFlag_eOrderType2] int DEFAULT 0,
  [iItemBranchId] int DEFAULT 0,
  [iLang] smallint DEFAULT 0,
  [iLineId] int DEFAULT 0,
  [iSalesSegment] int DEFAULT 0,
  [iSelfCustField_0] int DEFAULT 0,
  [iSort] int DEFAULT 0,
  [lstDepts] nvarchar(255),
  [lstSIs] nvarchar(255),
  [sValue_0] nvarchar(255)
);

CREATE TABLE IF NOT EXISTS [RoomInfo] (
  [iItemId] smallint DEFAULT 0,
  [bBold] bit DEFAULT 0,
  [bDeleted] bit DEFAULT 0,
  [dtRepl] datetime,
  [iLineId] int DEFAULT 0,
  [iLineType] smallint DEFAULT 0,
  [iRoomId] int DEFAULT 0,
  [sValue] nvarchar(255)
);

CREATE TABLE IF NOT EXISTS [RoomingList] (
  [iItemId] smallint DEFAULT 0,
  [bStaff] bit DEFAULT 0,
  [dtRepl] datetime,
  [iNoVat] int DEFAULT 0,
  [iReservationsLineId] int DEFAULT 0,
  [sClientName] nvarchar(255)
);

CREATE TABLE IF NOT EXISTS [RoomMaintenance] (
  [iItemId] smallint DEFAULT 0,
  [bDeleted] bit DEFAULT 0,
  [bStatus] bit DEFAULT 0,
  [cCost] money DEFAULT 0,
  [dtCreated] datetime,
  [dtEnd] datetime,
  [dtRepl] datetime,
  [dtStart] datetime,
  [iLineId] int DEFAULT 0,
  [iOrderId] int DEFAULT 0,
  [iRoomId] int DEFAULT 0,
  [sDesc] nvarchar(255),
  PRIMARY KEY ([iItemId], [iLineId])
);

CREATE TABLE IF NOT EXISTS [RoomReceptionInfo] (
  [iItemId] smallint DEFAULT 0,
  [dtCheckIn] datetime,
  [dtCheckOut] datetime,
  [dtMarkClean] datetime,
  [dtMarkReception] datetime,
  [dtRepl] datetime,
  [iLastAction] int DEFAULT 0,
  [iReservationsLineId] int DEFAULT 0,
  [iRoomId] int DEFAULT 0
);

CREATE TABLE IF NOT EXISTS [RoomsCleanTime] (
  [iItemId] smallint DEFAULT 0,
  [dTime] float DEFAULT 0,
  [dtRepl] datetime,
  [iCleanId] int DEFAULT 0,
  [iLineId] int DEFAULT 0,
  [iRefType] int DEFAULT 0,
  [iRoomId] int DEFAULT 0,
  [iSubItemId] smallint DEFAULT 0
);

CREATE TABLE IF NOT EXISTS [RoomStatus] (
  [iItemId] smallint DEFAULT 0,
  [bCheckIn] bit DEFAULT 0,
  [bCheckOut] bit DEFAULT 0,
  [bDaily] bit DEFAULT 0,
  [dtEnd] datetime,
  [dtRepl] datetime,
  [dtStart] datetime,
  [iCleanId] int DEFAULT 0,
  [iLineStatus] int DEFAULT 0,
  [iRoomId] int DEFAULT 0,
  [iStatusId] int DEFAULT 0,
  [sDesc] nvarchar(255),
  PRIMARY KEY ([iItemId], [iStatusId])
);

CREATE TABLE IF NOT EXISTS [Sales] (
  [iItemId] smallint DEFAULT 0,
  [dtRepl] datetime,
  [iAgentId] int DEFAULT 0,
  [iSaleId] int DEFAULT 0,
  [sDesc] nvarchar(255)
);

CREATE TABLE IF NOT EXISTS [ServiceWorkers] (
  [iItemId] smallint DEFAULT 0,
  [bActive] bit DEFAULT 0,
  [dtRepl] datetime,
  [iGender] int DEFAULT 0,
  [iTreats] int DEFAULT 0,
  [iWorkerId] smallint DEFAULT 0,
  [iWorkerType] int DEFAULT 0,
  [sColor] nvarchar(255),
  [sEMailAdd] nvarchar(255),
  [sName] nvarchar(255),
  [sTel1] nvarchar(255),
  [sUniqeBarcode] nvarchar(255),
  PRIMARY KEY ([iItemId], [iWorkerId])
);

CREATE TABLE IF NOT EXISTS [SubItems] (
  [iItemId] smallint DEFAULT 0,
  [bAllowOverBooking] bit DEFAULT 0,
  [bDorm] bit DEFAULT 0,
  [bExcStat] bit DEFAULT 0,
  [bHide] bit DEFAULT 0,
  [bMngByBed] bit DEFAULT 0,
  [cPropertyOwnerPercent] money DEFAULT 0,
  [dtRepl] datetime,
  [iFlag] int DEFAULT 0,
  [iItemBranchId] int DEFAULT 0,
  [iMaxAdults] int DEFAULT 0,
  [iMaxChilds] int DEFAULT 0,
  [iMaxInfants] int DEFAULT 0,
  [iMaxPersons] int DEFAULT 0,
  [iQty] int DEFAULT 0,
  [iResFormDefaultAdults] int DEFAULT 0,
  [iRoomId] int DEFAULT 0,
  [iSIPriceMirror] int DEFAULT 0,
  [iSort] int DEFAULT 0,
  [iStandardPersons] int DEFAULT 0,
  [iSubItemId] smallint DEFAULT 0,
  [sColor] nvarchar(255),
  [sName] nvarchar(255),
  [sName_1] nvarchar(255),
  [sResFormName] nvarchar(255),
  [sRoomName] nvarchar(255),
  PRIMARY KEY ([iItemId], [iSubItemId])
);

CREATE TABLE IF NOT EXISTS [SubItemsLang] (
  [iItemId] smallint DEFAULT 0,
  [dtRepl] datetime,
  [iLang] smallint DEFAULT 0,
  [iSubItemId] smallint DEFAULT 0,
  [sName] nvarchar(255)
);

CREATE TABLE IF NOT EXISTS [SurveyHeader] (
  [iItemId] smallint DEFAULT 0,
  [dtRepl] datetime,
  [iSurveyId] int DEFAULT 0,
  [sDesc] nvarchar(255)
);

CREATE TABLE IF NOT EXISTS [TaxSettings] (
  [iItemId] smallint DEFAULT 0,
  [bIncInPrice] bit DEFAULT 0,
  [bRoomRate] bit DEFAULT 0,
  [bServicies] bit DEFAULT 0,
  [cTax] money DEFAULT 0,
  [dtRepl] datetime,
  [iLineId] int DEFAULT 0,
  [sDesc] nvarchar(255),
  PRIMARY KEY ([iItemId], [iLineId])
);

CREATE TABLE IF NOT EXISTS [tblBarcodes] (
  [iItemId] smallint DEFAULT 0,
  [dtRepl] datetime,
  [iItemInternalKey] int DEFAULT 0,
  [iItemType] int DEFAULT 0,
  [iRoomId] int DEFAULT 0,
  [iSalesSegment] int DEFAULT 0,
  [sBarcode] nvarchar(255),
  [sBarcode2] nvarchar(255),
  [sInternalBarcode] nvarchar(255),
  [sProfitCenter] nvarchar(255)
);

CREATE TABLE IF NOT EXISTS [tblCharts] (
  [iItemId] smallint DEFAULT 0,
  [cValue] money DEFAULT 0,
  [cValue_1] money DEFAULT 0,
  [cValue_2] money DEFAULT 0,
  [cValue_3] money DEFAULT 0,
  [cValue_4] money DEFAULT 0,
  [cValue_5] money DEFAULT 0,
  [dtDate] datetime,
  [dtRepl] datetime,
  [iChartType] int DEFAULT 0,
  [iItemBranchId] int DEFAULT 0
);

CREATE TABLE IF NOT EXISTS [tblExpenses] (
  [iItemId] smallint DEFAULT 0,
  [bHasChilds] bit DEFAULT 0,
  [cAmount] money DEFAULT 0,
  [cAmountNoVat] money DEFAULT 0,
  [cInputAmount] money DEFAULT 0,
  [cVat] money DEFAULT 0,
  [dtCreated] datetime,
  [dtRepl] datetime,
  [dtValue] datetime,
  [iExpenseId] int DEFAULT 0,
  [iLineId] int DEFAULT 0,
  [iParentLineId] int DEFAULT 0,
  [iRoomId] int DEFAULT 0,
  [iSubItemId] smallint DEFAULT 0
);

CREATE TABLE IF NOT EXISTS [tblJoins] (
  [iItemId] smallint DEFAULT 0,
  [bActive] bit DEFAULT 0,
  [dtRepl] datetime,
  [iJoinType] int DEFAULT 0,
  [iLeftId] int DEFAULT 0,
  [iLineId] int DEFAULT 0,
  [iLocker] int DEFAULT 0,
  [iRightId] int DEFAULT 0,
  [sText] nvarchar(255),
  PRIMARY KEY ([iItemId], [iLineId])
);

CREATE TABLE IF NOT EXISTS [tblRemarks] (
  [iItemId] smallint DEFAULT 0,
  [bActive] bit DEFAULT 0,
  [dtEnd] datetime,
  [dtRepl] datetime,
  [dtStart] datetime,
  [iLineId] int DEFAULT 0,
  [iLineStatus] int DEFAULT 0,
  [iOrderId] int DEFAULT 0,
  [iPriceLevel] int DEFAULT 0,
  [iRefId] int DEFAULT 0,
  [iRefType] int DEFAULT 0,
  [sRemark] nvarchar(255)
);

CREATE TABLE IF NOT EXISTS [TblSIRoomsNames] (
  [iItemId] smallint DEFAULT 0,
  [bClean] bit DEFAULT 0,
  [bOOO] bit DEFAULT 0,
  [cManagementFee] money DEFAULT 0,
  [cPropertyOwnerPercent] money DEFAULT 0,
  [dtCleanDate] datetime,
  [dtCreated] datetime,
  [dtEnd] datetime,
  [dtRepl] datetime,
  [iBlockSort] int DEFAULT 0,
  [iCategories] int DEFAULT 0,
  [iCleanId] int DEFAULT 0,
  [iLineId] int DEFAULT 0,
  [iPropertyOwnerId] int DEFAULT 0,
  [iRoomGroup] int DEFAULT 0,
  [iRoomId] int DEFAULT 0,
  [iSonRoomId] int DEFAULT 0,
  [iSort] int DEFAULT 0,
  [iSubItemId] smallint DEFAULT 0,
  [sName] nvarchar(255),
  [sRoomName] nvarchar(255),
  PRIMARY KEY ([iItemId], [iLineId])
);

CREATE TABLE IF NOT EXISTS [tblStatus] (
  [iItemId] smallint DEFAULT 0,
  [bDeleted] bit DEFAULT 0,
  [dtRepl] datetime,
  [iAdvertiserId] int DEFAULT 0,
  [iClientId] int DEFAULT 0,
  [iContactId] int DEFAULT 0,
  [iLineId] int DEFAULT 0,
  [iMarketingStatus] int DEFAULT 0,
  [iNextStatus] int DEFAULT 0,
  [iStatus] int DEFAULT 0,
  [iStatusId] int DEFAULT 0,
  [sDesc] nvarchar(255),
  [sLongDesc] nvarchar(255),
  [sTblName] nvarchar(255)
);

CREATE TABLE IF NOT EXISTS [tblTexts] (
  [iItemId] smallint DEFAULT 0,
  [dtRepl] datetime,
  [iRefId] int DEFAULT 0,
  [iRefType] int DEFAULT 0,
  [sRemark] nvarchar(255),
  [sText] nvarchar(255)
);

CREATE TABLE IF NOT EXISTS [tmpIncomeDetailed] (
  [iItemId] smallint DEFAULT 0,
  [cAgentPercent] money DEFAULT 0,
  [cExtras_CouponsOnly] money DEFAULT 0,
  [cExtras_CouponsOnly_NoVat] money DEFAULT 0,
  [cExtras_NoCoupons] money DEFAULT 0,
  [cExtras_NoCoupons_NoVat] money DEFAULT 0,
  [cExtras_PropertyOwner] money DEFAULT 0,
  [cExtras_PropertyOwner_NoVat] money DEFAULT 0,
  [cExtras_Turists] money DEFAULT 0,
  [cLina_CouponsOnly] money DEFAULT 0,
  [cLina_CouponsOnly_NoVat] money DEFAULT 0,
  [cLina_NoCoupons] money DEFAULT 0,
  [cLina_NoCoupons_ForiegnCurrency] money DEFAULT 0,
  [cLina_NoCoupons_ForiegnCurrency_NoVat] money DEFAULT 0,
  [cLina_NoCoupons_NoVat] money DEFAULT 0,
  [cLina_Turists] money DEFAULT 0,
  [dtRepl] datetime,
  [iCurrency] smallint DEFAULT 0,
  [iNightsInRange] int DEFAULT 0,
  [iOrderId] int DEFAULT 0,
  [iReservationLineId] int DEFAULT 0,
  [iResLineId] int DEFAULT 0,
  [iSubItemId] smallint DEFAULT 0,
  [iTotalNights] int DEFAULT 0
);

CREATE TABLE IF NOT EXISTS [tmpInvoiceHeader] (
  [iItemId] smallint DEFAULT 0,
  [bClientNoVat] bit DEFAULT 0,
  [bForceOffLine] bit DEFAULT 0,
  [bHasTenderLines] bit DEFAULT 0,
  [bLocationHeadOffice] bit DEFAULT 0,
  [bPriceWithNoVat] bit DEFAULT 0,
  [bPrint] bit DEFAULT 0,
  [bStatus] bit DEFAULT 0,
  [cAmount] money DEFAULT 0,
  [cAdvance] money DEFAULT 0,
  [cDiscount] money DEFAULT 0,
  [cExchangeRate] money DEFAULT 0,
  [cNikuyMasBaMakor] money DEFAULT 0,
  [cVat] money DEFAULT 0,
  [dtCreated] datetime,
  [dtEnd] datetime,
  [dtPayment] datetime,
  [dtRepl] datetime,
  [dtStart] datetime,
  [dtValue] datetime,
  [iAdults] int DEFAULT 0,
  [iAttribution] int DEFAULT 0,
  [iBoardBase] int DEFAULT 0,
  [iCashRegistrNo] int DEFAULT 0,
  [iChilds] int DEFAULT 0,
  [iClientId] int DEFAULT 0,
  [iCount] int DEFAULT 0,
  [iCurrency] smallint DEFAULT 0,
  [iHPIndex] int DEFAULT 0,
  [iInfants] int DEFAULT 0,
  [iInvoiceId] int DEFAULT 0,
  [iInvoiceInternalKey] int DEFAULT 0,
  [iInvoiceType] int DEFAULT 0,
  [iLineStatus] int DEFAULT 0,
  [iLineType] smallint DEFAULT 0,
  [iOrderId] int DEFAULT 0,
  [iResItemId] smallint DEFAULT 0,
  [iSalesSegment] int DEFAULT 0,
  [iTenderCurrency] int DEFAULT 0,
  [iUpdateBy] int DEFAULT 0,
  [sInvFixedDetails] nvarchar(255),
  [sIsraelInvoiceId] nvarchar(255),
  [sRemark] nvarchar(255)
);

CREATE TABLE IF NOT EXISTS [tmpInvoiceLines] (
  [iItemId] smallint DEFAULT 0,
  [cAmount] money DEFAULT 0,
  [cDiscount] money DEFAULT 0,
  [cExchangeRate] money DEFAULT 0,
  [cLineAmount] money DEFAULT 0,
  [cLineAmount_NoVat] money DEFAULT 0,
  [cUnitPrice] money DEFAULT 0,
  [cVat] money DEFAULT 0,
  [dtRepl] datetime,
  [iBaseDocId] int DEFAULT 0,
  [iBaseDocType] int DEFAULT 0,
  [iCashRegistrNo] int DEFAULT 0,
  [iCouponId] int DEFAULT 0,
  [iCouponItemId] int DEFAULT 0,
  [iCurrency] smallint DEFAULT 0,
  [iHPIndex] int DEFAULT 0,
  [iInvoiceInternalKey] int DEFAULT 0,
  [iItemInternalKey] int DEFAULT 0,
  [iLineId] int DEFAULT 0,
  [iPriceLevel] int DEFAULT 0,
  [iQty] int DEFAULT 0,
  [iRefId] int DEFAULT 0,
  [iRefId2] int DEFAULT 0,
  [iRefRoomId] int DEFAULT 0,
  [iRefType] int DEFAULT 0,
  [iResItemId] smallint DEFAULT 0,
  [iTaxDealType] int DEFAULT 0,
  [sCouponNo] nvarchar(255),
  [sDesc] nvarchar(255)
);

CREATE TABLE IF NOT EXISTS [tmpInvoices] (
  [iItemId] smallint DEFAULT 0,
  [dtRepl] datetime,
  [iInvoiceInternalKey] int DEFAULT 0,
  [iStatus] int DEFAULT 0
);

CREATE TABLE IF NOT EXISTS [tmpInvoiceTender] (
  [iItemId] smallint DEFAULT 0,
  [bHasTenderLines] bit DEFAULT 0,
  [cAmount] money DEFAULT 0,
  [cExchangeRate] money DEFAULT 0,
  [cLineAmount] money DEFAULT 0,
  [dtRepl] datetime,
  [iCurrency] smallint DEFAULT 0,
  [iDepositId] int DEFAULT 0,
  [iInvoiceInternalKey] int DEFAULT 0,
  [iLineId] int DEFAULT 0,
  [iTenderId] int DEFAULT 0,
  [sDesc] nvarchar(255),
  [sDetails] nvarchar(255)
);

CREATE TABLE IF NOT EXISTS [tmpMailingList] (
  [iItemId] smallint DEFAULT 0,
  [bSend] bit DEFAULT 0,
  [dtRepl] datetime,
  [iAgentId] int DEFAULT 0,
  [iEmailType] int DEFAULT 0,
  [iId] int DEFAULT 0,
  [iLang] smallint DEFAULT 0,
  [iSubItemId] smallint DEFAULT 0,
  [sEmailAdd] nvarchar(255),
  [sFullName] nvarchar(255)
);

CREATE TABLE IF NOT EXISTS [Users] (
  [iItemId] smallint DEFAULT 0,
  [bActive] bit DEFAULT 0,
  [bMidaliaNewsLetter] bit DEFAULT 0,
  [dtRepl] datetime,
  [dtUpdate] datetime,
  [iBranchItemId] int DEFAULT 0,
  [iClerkId] int DEFAULT 0,
  [iExpenseId] int DEFAULT 0,
  [iExpenseType] int DEFAULT 0,
  [iPermission] int DEFAULT 0,
  [iUserId] int DEFAULT 0,
  [sDesc] nvarchar(255),
  [sEMailAdd] nvarchar(255),
  [sFullName] nvarchar(255),
  [sTel1] nvarchar(255),
  [sUserName] nvarchar(255),
  [sUserPwd] nvarchar(255),
  PRIMARY KEY ([iItemId], [iUserId])
);

CREATE TABLE IF NOT EXISTS [VoucherTypes] (
  [iItemId] smallint DEFAULT 0,
  [cValue] money DEFAULT 0,
  [dtRepl] datetime,
  [iVoucherId] int DEFAULT 0
);

CREATE TABLE IF NOT EXISTS [WorkersScheduler] (
  [iItemId] smallint DEFAULT 0,
  [bActive] bit DEFAULT 0,
  [bWithLina] bit DEFAULT 0,
  [cRoomPrice] money DEFAULT 0,
  [dtEnd] datetime,
  [dtRepl] datetime,
  [dtStart] datetime,
  [iExtraId] int DEFAULT 0,
  [iLineId] int DEFAULT 0,
  [iPackageId] int DEFAULT 0,
  [iWorkerId] int DEFAULT 0
);
