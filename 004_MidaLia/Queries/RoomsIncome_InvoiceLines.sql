
/* 0 */
SELECT ifnull(nullif(IH.iResItemId, 0), IH.iItemId) as iItemId, IH.iOrderId, IL.iRefType, IL.iRefId, ifnull(R.iSubItemId, 0) as iSubItemId, ifnull(R.iRoomId, 0) as iRoomId,
IH.iInvoiceId, IH.dtValue, IL.sDesc, IL.cAmount, IL.cLineAmount, IL.cLineAmount_NoVat
FROM InvoiceLines IL inner join InvoiceHeader IH on IH.iItemId = IL.iItemId and IH.iInvoiceInternalKey = IL.iInvoiceInternalKey
left join Reservations R on R.iItemId = ifnull(nullif(IH.iResItemId, 0), IH.iItemId) and R.iLineId = IL.iRefId and IL.iRefType = 1
WHERE (IH.iResItemId = @iItemId or (IH.iItemId = @iItemId or (@bHeadOffice = 1 and IH.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId)))) and ifnull(IH.bStatus, 1) = 1 and date(IH.dtValue) between '@dtStart' and '@dtEnd' and (@iSubItemId = 0 or R.iSubItemId = @iSubItemId)
ORDER BY IH.iOrderId, IL.iRefType, IL.iRefId
