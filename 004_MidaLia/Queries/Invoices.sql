
/* 0 */
SELECT IH.iItemId, IH.iInvoiceInternalKey, IH.iInvoiceId, IH.iInvoiceType, IH.iHPIndex, IH.dtValue, IH.dtCreated, IH.iResItemId, IH.iOrderId, IH.iClientId, ifnull(C.sFullName, '') as sClientName,
IH.cAmount, IH.cVat, IH.cDiscount, IH.iCurrency, IH.cExchangeRate, IH.bStatus, 0 as iStatus, IH.bPrint, IH.iCashRegistrNo, ifnull(IH.sRemark, '') as sRemark, ifnull(IT.sDetails, '') as sDetails
FROM InvoiceHeader IH
left join InvoiceTender IT on IT.iItemId = IH.iItemId and IT.iInvoiceInternalKey = IH.iInvoiceInternalKey and IT.iLineId = (select min(IT2.iLineId) from InvoiceTender IT2 where IT2.iItemId = IH.iItemId and IT2.iInvoiceInternalKey = IH.iInvoiceInternalKey)
left join Clients C on C.iClientId = IH.iClientId and C.iItemId = (select case when ifnull(I.iParentItemId, 0) > 0 then I.iParentItemId else I.iItemId end from Items I where I.iItemId = ifnull(nullif(IH.iResItemId, 0), IH.iItemId))
WHERE (IH.iItemId = @iItemId or (@bHeadOffice = 1 and IH.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and (@iHPIndex <= 0 or IH.iHPIndex = @iHPIndex) and (@iInvoiceType = -1 or IH.iInvoiceType = @iInvoiceType) and (@iClientId = 0 or IH.iClientId = @iClientId) and (@iOrderId = 0 or IH.iOrderId = @iOrderId) and (@iInvoiceId = 0 or IH.iInvoiceId = @iInvoiceId) and date(IH.dtValue) between '@dtStart' and '@dtEnd'
ORDER BY IH.iInvoiceType, IH.iInvoiceId
~
~
/* 2 */
SELECT IH.iItemId, IH.iInvoiceInternalKey, case when ifnull(IH.bStatus, 1) = 1 then 0 else 1 end as iStatus
FROM InvoiceHeader IH
left join InvoiceTender IT on IT.iItemId = IH.iItemId and IT.iInvoiceInternalKey = IH.iInvoiceInternalKey and IT.iLineId = (select min(IT2.iLineId) from InvoiceTender IT2 where IT2.iItemId = IH.iItemId and IT2.iInvoiceInternalKey = IH.iInvoiceInternalKey)
WHERE (IH.iItemId = @iItemId or (@bHeadOffice = 1 and IH.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and (@iHPIndex <= 0 or IH.iHPIndex = @iHPIndex) and (@iInvoiceType = -1 or IH.iInvoiceType = @iInvoiceType) and (@iClientId = 0 or IH.iClientId = @iClientId) and (@iOrderId = 0 or IH.iOrderId = @iOrderId) and (@iInvoiceId = 0 or IH.iInvoiceId = @iInvoiceId) and date(IH.dtValue) between '@dtStart' and '@dtEnd'
ORDER BY IH.iInvoiceType, IH.iInvoiceId
