
~
/* 1 */
SELECT O.iItemId, O.iOrderId, sum(ifnull(A.cAdds, 0) * (case when O.iCurrency = @iCountryCurrency then 1 when O.iCurrency = 1 then @cExchangeRate_1 when O.iCurrency = 2 then @cExchangeRate_2 when O.iCurrency = 3 then @cExchangeRate_3 else 1 end)) as cAmount
FROM Orders O inner join Adds A on A.iItemId = O.iItemId and A.iOrderId = O.iOrderId and A.iLineType = O.iLineType and ifnull(A.iLineStatus, 1) = 1
WHERE (O.iItemId = @iItemId or (@bHeadOffice = 1 and O.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and O.iOrderId > 0 and ifnull(O.iStatus, 1) > 0 and O.iLineType = 0
and ((@bPayOnCheckOut = 1 and date(dateadd(d, case when O.iNights is null then 1 else O.iNights end, O.dtStart)) between '@dtStart' and '@dtEnd') or (@bPayOnCheckIn = 1 and date(O.dtStart) between '@dtStart' and '@dtEnd'))
and dateadd(d, case when O.iNights is null then 1 else O.iNights end - 1, O.dtStart) < '@dtEnd' and O.dtStart <= '@dtNow'
GROUP BY O.iItemId, O.iOrderId
~
/* 2 */
SELECT O.iItemId, O.iOrderId, sum(IH.cAmount) as cAmountIncVat
FROM Orders O inner join InvoiceHeader IH on IH.iOrderId = O.iOrderId and (IH.iResItemId = O.iItemId or IH.iItemId = O.iItemId) and ifnull(IH.bStatus, 1) = 1
WHERE (O.iItemId = @iItemId or (@bHeadOffice = 1 and O.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and O.iOrderId > 0 and ifnull(O.iStatus, 1) > 0 and O.iLineType = 0
and ((@bPayOnCheckOut = 1 and date(dateadd(d, case when O.iNights is null then 1 else O.iNights end, O.dtStart)) between '@dtStart' and '@dtEnd') or (@bPayOnCheckIn = 1 and date(O.dtStart) between '@dtStart' and '@dtEnd'))
and dateadd(d, case when O.iNights is null then 1 else O.iNights end - 1, O.dtStart) < '@dtEnd' and O.dtStart <= '@dtNow' and date(IH.dtValue) <= '@dtDate'
GROUP BY O.iItemId, O.iOrderId
~
/* 3 */
SELECT O.iItemId, O.iOrderId, sum(IH.cAmount) as cAmountIncVat
FROM Orders O inner join InvoiceHeader IH on IH.iOrderId = O.iOrderId and (IH.iResItemId = O.iItemId or IH.iItemId = O.iItemId) and ifnull(IH.bStatus, 1) = 1
WHERE (O.iItemId = @iItemId or (@bHeadOffice = 1 and O.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and O.iOrderId > 0 and ifnull(O.iStatus, 1) > 0 and O.iLineType = 0
and ((@bPayOnCheckOut = 1 and date(dateadd(d, case when O.iNights is null then 1 else O.iNights end, O.dtStart)) between '@dtStart' and '@dtEnd') or (@bPayOnCheckIn = 1 and date(O.dtStart) between '@dtStart' and '@dtEnd'))
and dateadd(d, case when O.iNights is null then 1 else O.iNights end - 1, O.dtStart) < '@dtEnd' and O.dtStart <= '@dtNow' and date(IH.dtValue) < '@dtStart'
GROUP BY O.iItemId, O.iOrderId!SELECT O.iItemId, O.iOrderId, sum(IH.cAmount) as cAmountIncVat
FROM Orders O inner join InvoiceHeader IH on IH.iOrderId = O.iOrderId and (IH.iResItemId = O.iItemId or IH.iItemId = O.iItemId) and ifnull(IH.bStatus, 1) = 1
WHERE (O.iItemId = @iItemId or (@bHeadOffice = 1 and O.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and O.iOrderId > 0 and ifnull(O.iStatus, 1) > 0 and O.iLineType = 0
and ((@bPayOnCheckOut = 1 and date(dateadd(d, case when O.iNights is null then 1 else O.iNights end, O.dtStart)) between '@dtStart' and '@dtEnd') or (@bPayOnCheckIn = 1 and date(O.dtStart) between '@dtStart' and '@dtEnd'))
and dateadd(d, case when O.iNights is null then 1 else O.iNights end - 1, O.dtStart) < '@dtEnd' and O.dtStart <= '@dtNow' and date(IH.dtValue) > '@dtEnd'
GROUP BY O.iItemId, O.iOrderId!SELECT O.iItemId, O.iOrderId, sum(IH.cAmount) as cAmount
FROM Orders O inner join InvoiceHeader IH on IH.iOrderId = O.iOrderId and (IH.iResItemId = O.iItemId or IH.iItemId = O.iItemId) and ifnull(IH.bStatus, 1) = 1
WHERE (O.iItemId = @iItemId or (@bHeadOffice = 1 and O.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and O.iOrderId > 0 and ifnull(O.iStatus, 1) > 0 and O.iLineType = 0
and ((@bPayOnCheckOut = 1 and date(dateadd(d, case when O.iNights is null then 1 else O.iNights end, O.dtStart)) between '@dtStart' and '@dtEnd') or (@bPayOnCheckIn = 1 and date(O.dtStart) between '@dtStart' and '@dtEnd'))
and dateadd(d, case when O.iNights is null then 1 else O.iNights end - 1, O.dtStart) < '@dtEnd' and O.dtStart <= '@dtNow' and date(IH.dtValue) between '@dtStart' and '@dtEnd'
GROUP BY O.iItemId, O.iOrderId
~
~
~
~
~
~
~
~
/* 11 */
SELECT O.iItemId, O.iOrderId, min(R.dtStart) as dtStart, datediff(d, min(R.dtStart), max(R.dtEnd)) + 1 as iNights
FROM Orders O inner join Reservations R on R.iItemId = O.iItemId and R.iOrderId = O.iOrderId and R.iLineType = O.iLineType
WHERE (O.iItemId = @iItemId or (@bHeadOffice = 1 and O.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and O.iOrderId > 0 and ifnull(O.iStatus, 1) > 0 and O.iLineType = 0 and date(O.dtStart) <= '@dtEnd'
GROUP BY O.iItemId, O.iOrderId
HAVING min(R.dtStart) <> O.dtStart or datediff(d, min(R.dtStart), max(R.dtEnd)) + 1 <> ifnull(O.iNights, 0)
~
~
/* 13 */
SELECT O.iItemId, O.iOrderId, sum(IT.cAmount * ifnull(nullif(IT.cExchangeRate, 0), 1)) as cAmount
FROM Orders O inner join InvoiceHeader IH on IH.iOrderId = O.iOrderId and (IH.iResItemId = O.iItemId or IH.iItemId = O.iItemId) and ifnull(IH.bStatus, 1) = 1
inner join InvoiceTender IT on IT.iItemId = IH.iItemId and IT.iInvoiceInternalKey = IH.iInvoiceInternalKey and ifnull(IT.iDepositId, 0) = 0
WHERE (O.iItemId = @iItemId or (@bHeadOffice = 1 and O.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and O.iOrderId > 0 and ifnull(O.iStatus, 1) > 0 and O.iLineType = 0
and ((@bPayOnCheckOut = 1 and date(dateadd(d, case when O.iNights is null then 1 else O.iNights end, O.dtStart)) between '@dtStart' and '@dtEnd') or (@bPayOnCheckIn = 1 and date(O.dtStart) between '@dtStart' and '@dtEnd'))
and dateadd(d, case when O.iNights is null then 1 else O.iNights end - 1, O.dtStart) < '@dtEnd' and O.dtStart <= '@dtNow'
GROUP BY O.iItemId, O.iOrderId
~
/* 14 */
SELECT O.iItemId, O.iOrderId, sum(IT.cAmount * ifnull(nullif(IT.cExchangeRate, 0), 1)) as cAmount
FROM Orders O inner join InvoiceHeader IH on IH.iOrderId = O.iOrderId and (IH.iResItemId = O.iItemId or IH.iItemId = O.iItemId) and ifnull(IH.bStatus, 1) = 1
inner join InvoiceTender IT on IT.iItemId = IH.iItemId and IT.iInvoiceInternalKey = IH.iInvoiceInternalKey and ifnull(IT.iDepositId, 0) > 0
WHERE (O.iItemId = @iItemId or (@bHeadOffice = 1 and O.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and O.iOrderId > 0 and ifnull(O.iStatus, 1) > 0 and O.iLineType = 0
and ((@bPayOnCheckOut = 1 and date(dateadd(d, case when O.iNights is null then 1 else O.iNights end, O.dtStart)) between '@dtStart' and '@dtEnd') or (@bPayOnCheckIn = 1 and date(O.dtStart) between '@dtStart' and '@dtEnd'))
and dateadd(d, case when O.iNights is null then 1 else O.iNights end - 1, O.dtStart) < '@dtEnd' and O.dtStart <= '@dtNow'
GROUP BY O.iItemId, O.iOrderId
~
~
/* 16 */
SELECT O.iItemId, O.iOrderId, O.iClientId, ifnull(C.sFullName, '') as sClientName, O.dtStart, dateadd(d, case when O.iNights is null then 1 else O.iNights end, O.dtStart) as dtEnd,
ifnull(O.cTotal, O.cPrice) as cAmount, ifnull(O.iCurrency, @iCountryCurrency) as iCurrency, (case when O.iCurrency = @iCountryCurrency then 1 when O.iCurrency = 1 then @cExchangeRate_1 when O.iCurrency = 2 then @cExchangeRate_2 when O.iCurrency = 3 then @cExchangeRate_3 else 1 end) as cExchangeRate, min(ifnull(J3_POwner.iLeftId, 0)) as iMinOwnerId, max(ifnull(J3_POwner.iLeftId, 0)) as iMaxOwnerId
FROM Orders O inner join Reservations R on R.iItemId = O.iItemId and R.iOrderId = O.iOrderId and R.iLineType = O.iLineType
left join tblJoins J3_POwner on J3_POwner.iItemId = R.iItemId and J3_POwner.iJoinType = 3 and J3_POwner.iRightId = R.iRoomId and ifnull(J3_POwner.bActive, 1) = 1
left join Clients C on C.iItemId = ifnull(O.iParentItemId, O.iItemId) and C.iClientId = O.iClientId
WHERE (O.iItemId = @iItemId or (@bHeadOffice = 1 and O.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and O.iOrderId > 0 and ifnull(O.iStatus, 1) > 0 and O.iLineType = 0
and ((@bPayOnCheckOut = 1 and date(dateadd(d, case when O.iNights is null then 1 else O.iNights end, O.dtStart)) between '@dtStart' and '@dtEnd') or (@bPayOnCheckIn = 1 and date(O.dtStart) between '@dtStart' and '@dtEnd'))
and dateadd(d, case when O.iNights is null then 1 else O.iNights end - 1, O.dtStart) < '@dtEnd' and O.dtStart <= '@dtNow'
GROUP BY O.iItemId, O.iOrderId, O.iClientId, C.sFullName, O.dtStart, O.iNights, O.cTotal, O.cPrice, O.iCurrency
ORDER BY O.dtStart
