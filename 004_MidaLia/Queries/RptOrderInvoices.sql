
/* 0 */
SELECT IH.iItemId, IH.iInvoiceInternalKey, IH.iInvoiceId, IH.iInvoiceType, IH.iHPIndex, IH.dtValue, IH.dtCreated, IH.iResItemId, IH.iOrderId, IH.iClientId, ifnull(C.sFullName, '') as sClientName,
IH.cAmount, IH.cVat, IH.cDiscount, IH.iCurrency, IH.cExchangeRate, IH.bStatus, 0 as iStatus, IH.bPrint, IH.iCashRegistrNo, ifnull(IH.sRemark, '') as sRemark, ifnull(IT.sDetails, '') as sDetails
FROM InvoiceHeader IH
left join InvoiceTender IT on IT.iItemId = IH.iItemId and IT.iInvoiceInternalKey = IH.iInvoiceInternalKey and IT.iLineId = (select min(IT2.iLineId) from InvoiceTender IT2 where IT2.iItemId = IH.iItemId and IT2.iInvoiceInternalKey = IH.iInvoiceInternalKey)
left join Clients C on C.iClientId = IH.iClientId and C.iItemId = (select case when ifnull(I.iParentItemId, 0) > 0 then I.iParentItemId else I.iItemId end from Items I where I.iItemId = ifnull(nullif(IH.iResItemId, 0), IH.iItemId))
WHERE (IH.iResItemId = @iResItemId or IH.iItemId = @iItemId) and IH.iOrderId = @iOrderId and (@iInvoiceType = -1 or IH.iInvoiceType = @iInvoiceType) and (@iInvoiceId = 0 or IH.iInvoiceId = @iInvoiceId)
/*OneRoomOnly and exists (select 1 from InvoiceLines IL where IL.iItemId = IH.iItemId and IL.iInvoiceInternalKey = IH.iInvoiceInternalKey and IL.iRefId = @iReservationsLineId) OneRoomOnly*/
/*MultipleRooms and exists (select 1 from InvoiceLines IL where IL.iItemId = IH.iItemId and IL.iInvoiceInternalKey = IH.iInvoiceInternalKey and IL.iRefId in (@sRoomsList)) MultipleRooms*/
ORDER BY IH.dtCreated, IH.iInvoiceId
~
/* 1 */
SELECT ifnull(sum(IT.cAmount * ifnull(nullif(IT.cExchangeRate, 0), 1)), 0) as cPaid
FROM InvoiceTender IT inner join InvoiceHeader IH on IH.iItemId = IT.iItemId and IH.iInvoiceInternalKey = IT.iInvoiceInternalKey
WHERE (IH.iResItemId = @iItemId or IH.iItemId = @iItemId) and IH.iOrderId = @iOrderId and ifnull(IH.bStatus, 1) = 1
~
/* 2 */
SELECT IH.iItemId, IH.iInvoiceInternalKey, case when ifnull(IH.bStatus, 1) = 1 then 0 else 1 end as iStatus
FROM InvoiceHeader IH
WHERE (IH.iResItemId = @iResItemId or IH.iItemId = @iItemId) and IH.iOrderId = @iOrderId and (@iInvoiceType = -1 or IH.iInvoiceType = @iInvoiceType) and (@iInvoiceId = 0 or IH.iInvoiceId = @iInvoiceId)
ORDER BY IH.dtCreated, IH.iInvoiceId
~
/* 3 */
SELECT IH.iItemId, IH.iInvoiceInternalKey, IH.iInvoiceId, IH.iInvoiceType, IH.iHPIndex, IH.dtValue, IH.dtCreated, IH.iResItemId, IH.iOrderId, IH.iClientId, ifnull(C.sFullName, '') as sClientName,
IH.cAmount, IH.cVat, IH.cDiscount, IH.iCurrency, IH.cExchangeRate, IH.bStatus, 0 as iStatus, IH.bPrint, IH.iCashRegistrNo, ifnull(IH.sRemark, '') as sRemark, ifnull(IT.sDetails, '') as sDetails, IT.cAmount as cTenderAmount, IT.iTenderId
FROM InvoiceHeader IH
inner join InvoiceTender IT on IT.iItemId = IH.iItemId and IT.iInvoiceInternalKey = IH.iInvoiceInternalKey
left join Clients C on C.iClientId = IH.iClientId and C.iItemId = (select case when ifnull(I.iParentItemId, 0) > 0 then I.iParentItemId else I.iItemId end from Items I where I.iItemId = ifnull(nullif(IH.iResItemId, 0), IH.iItemId))
WHERE (IH.iResItemId = @iResItemId or IH.iItemId = @iItemId) and IH.iOrderId = @iOrderId and (@iInvoiceId = 0 or IH.iInvoiceId = @iInvoiceId)
ORDER BY IH.dtCreated, IH.iInvoiceId, IT.iLineId
