
/* 0 */
SELECT E.iExpenseId, ifnull(ET.sDesc, '') as sDesc, ifnull(ET.iExpenseType, 0) as iExpenseType, cast(strftime('%Y', E.dtValue) as integer) as iYear, cast(strftime('%m', E.dtValue) as integer) as iMonth,
sum(E.cInputAmount) as cInputAmount, sum(E.cAmount) as cAmount, sum(E.cAmountNoVat) as cAmountNoVat, sum(E.cVat) as cVat
FROM tblExpenses E left join ExpensesTypes ET on ET.iItemId = E.iItemId and ET.iExpenseId = E.iExpenseId
WHERE (E.iItemId = @iItemId or (@bHeadOffice = 1 and E.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and date(E.dtValue) between '@dtStart' and '@dtEnd'
GROUP BY E.iExpenseId, ET.sDesc, ET.iExpenseType, cast(strftime('%Y', E.dtValue) as integer), cast(strftime('%m', E.dtValue) as integer)
ORDER BY ET.sDesc, E.iExpenseId, iYear, iMonth
