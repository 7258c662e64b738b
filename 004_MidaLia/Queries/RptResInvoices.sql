
/* 0 */
SELECT IH.iItemId, IH.iInvoiceInternalKey, IH.iInvoiceId, IH.iInvoiceType, IH.iHPIndex, IH.dtValue, IH.dtCreated, IH.iResItemId, IH.iOrderId, IH.iClientId, ifnull(C.sFullName, '') as sClientName,
IH.cAmount, IH.cVat, IH.cDiscount, IH.iCurrency, IH.cExchangeRate, IH.bStatus, 0 as iStatus, IH.bPrint, IH.iCashRegistrNo, ifnull(IH.sRemark, '') as sRemark, ifnull(IT.sDetails, '') as sDetails
FROM InvoiceHeader IH
left join InvoiceTender IT on IT.iItemId = IH.iItemId and IT.iInvoiceInternalKey = IH.iInvoiceInternalKey and IT.iLineId = (select min(IT2.iLineId) from InvoiceTender IT2 where IT2.iItemId = IH.iItemId and IT2.iInvoiceInternalKey = IH.iInvoiceInternalKey)
left join Clients C on C.iClientId = IH.iClientId and C.iItemId = (select case when ifnull(I.iParentItemId, 0) > 0 then I.iParentItemId else I.iItemId end from Items I where I.iItemId = ifnull(nullif(IH.iResItemId, 0), IH.iItemId))
WHERE (IH.iResItemId = @iItemId or IH.iItemId = @iItemId) and date(IH.dtValue) between '@dtStart' and '@dtEnd'
ORDER BY IH.iItemId, IH.iInvoiceInternalKey
~
/* 1 */
SELECT IL.iItemId, IL.iInvoiceInternalKey, IL.iLineId, IL.sDesc, IL.iQty, IL.cUnitPrice, IL.cAmount, IL.cLineAmount, IL.cVat, IL.iRefType, IL.iRefId
FROM InvoiceLines IL inner join InvoiceHeader IH on IH.iItemId = IL.iItemId and IH.iInvoiceInternalKey = IL.iInvoiceInternalKey
WHERE (IH.iResItemId = @iItemId or IH.iItemId = @iItemId) and date(IH.dtValue) between '@dtStart' and '@dtEnd'
ORDER BY IL.iItemId, IL.iInvoiceInternalKey, IL.iLineId
