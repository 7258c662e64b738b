
/* 0 */
SELECT IH.iItemId, IH.iInvoiceInternalKey, IH.iInvoiceId, IH.iInvoiceType, IH.dtValue, IH.iClientId, ifnull(C.sFullName, '') as sClientName, IH.cAmount, IH.iCurrency, ifnull(IH.sRemark, '') as sRemark
FROM InvoiceHeader IH
left join Clients C on C.iClientId = IH.iClientId and C.iItemId = (select case when ifnull(I.iParentItemId, 0) > 0 then I.iParentItemId else I.iItemId end from Items I where I.iItemId = ifnull(nullif(IH.iResItemId, 0), IH.iItemId))
WHERE (IH.iItemId = @iItemId or (@bHeadOffice = 1 and IH.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and (@iHPIndex <= 0 or IH.iHPIndex = @iHPIndex) and (@iInvoiceType = -1 or IH.iInvoiceType = @iInvoiceType) and (@iClientId = 0 or IH.iClientId = @iClientId)
and ifnull(IH.bStatus, 1) = 1 and date(IH.dtValue) between '@dtStart' and '@dtEnd'
ORDER BY IH.dtValue
