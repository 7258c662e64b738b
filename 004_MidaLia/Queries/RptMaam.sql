SELECT IH.iItemId, IH.iInvoiceInternalKey, IH.iInvoiceId, IH.iInvoiceType, IH.dtValue, '' as sdtValue, IH.cAmount, IH.cVat, 1 as iSource
FROM InvoiceHeader IH
WHERE (IH.iItemId = @iInvoiceItemId or (IH.iItemId = @iItemId or (@bHeadOffice = 1 and IH.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId)))) and ifnull(IH.bStatus, 1) = 1 and date(IH.dtValue) between '@dtStart' and '@dtEnd'
UNION ALL
SELECT E.iItemId, E.iLineId, 0, 0, E.dtValue, '', -E.cAmount, -E.cVat, 2
FROM tblExpenses E
WHERE (E.iItemId = @iItemId or (@bHeadOffice = 1 and E.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and date(E.dtValue) between '@dtStart' and '@dtEnd'
ORDER BY 5
