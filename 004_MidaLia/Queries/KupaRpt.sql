
~
/* 1 */
SELECT IT.iTenderId, IT.iCurrency, count(*) as iCount, sum(IT.cAmount) as cAmount
FROM InvoiceTender IT inner join InvoiceHeader IH on IH.iItemId = IT.iItemId and IH.iInvoiceInternalKey = IT.iInvoiceInternalKey
WHERE (IH.iItemId = @iItemId or (@bHeadOffice = 1 and IH.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and ifnull(IH.bStatus, 1) = 1 and date(IH.dtValue) between '@dtStart' and '@dtEnd'
GROUP BY IT.iTenderId, IT.iCurrency
ORDER BY IT.iTenderId, IT.iCurrency
