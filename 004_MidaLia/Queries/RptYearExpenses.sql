
/* 0 */
SELECT cast(strftime('%m', E.dtValue) as integer) as iMonth, sum(E.cAmountNoVat) as cAmount_NoVat
FROM tblExpenses E
WHERE E.iItemId = @iItemId and date(E.dtValue) between '@dtStart' and '@dtEnd'
GROUP BY cast(strftime('%m', E.dtValue) as integer)
~
/* 1 */
SELECT cast(strftime('%m', IH.dtValue) as integer) as iMonth, sum(IH.cAmount - ifnull(IH.cVat, 0)) as cAmount_NoVat
FROM InvoiceHeader IH
WHERE (IH.iResItemId = @iItemId or IH.iItemId = @iItemId) and ifnull(IH.bStatus, 1) = 1 and date(IH.dtValue) between '@dtStart' and '@dtEnd'
GROUP BY cast(strftime('%m', IH.dtValue) as integer)
