
/* 0 */
SELECT O.iItemId, O.iOrderId, ifnull(C.sFullName, '') as sClientName, ifnull(P.sDesc, '') as sDesc, 0 as iDeptId,
sum((datediff(d, R.dtStart, R.dtEnd) + 1) * (ifnull(R.iAdults, 0) + ifnull(R.iChilds, 0))) as iOverNights,
sum(case when ifnull(R.bCoupon, 0) = 0 then ifnull(R.cPrice, 0) * (case when O.iCurrency = @iCountryCurrency then 1 when O.iCurrency = 1 then @cExchangeRate_1 when O.iCurrency = 2 then @cExchangeRate_2 else 1 end) else 0 end) as cLina_NoCoupons, sum(case when ifnull(R.bCoupon, 0) = 0 then ifnull(R.cPrice, 0) * (case when O.iCurrency = @iCountryCurrency then 1 when O.iCurrency = 1 then @cExchangeRate_1 when O.iCurrency = 2 then @cExchangeRate_2 else 1 end) / 1.17 else 0 end) as cLina_NoCoupons_NoVat,
sum(case when ifnull(R.bCoupon, 0) = 1 then ifnull(R.cPrice, 0) * (case when O.iCurrency = @iCountryCurrency then 1 when O.iCurrency = 1 then @cExchangeRate_1 when O.iCurrency = 2 then @cExchangeRate_2 else 1 end) else 0 end) as cLina_CouponsOnly, sum(case when ifnull(R.bCoupon, 0) = 1 then ifnull(R.cPrice, 0) * (case when O.iCurrency = @iCountryCurrency then 1 when O.iCurrency = 1 then @cExchangeRate_1 when O.iCurrency = 2 then @cExchangeRate_2 else 1 end) / 1.17 else 0 end) as cLina_CouponsOnly_NoVat,
ifnull((select sum(A.cAdds) from Adds A where A.iItemId = O.iItemId and A.iOrderId = O.iOrderId and A.iLineType = O.iLineType and ifnull(A.bCoupon, 0) = 0 and ifnull(A.iLineStatus, 1) = 1), 0) * (case when O.iCurrency = @iCountryCurrency then 1 when O.iCurrency = 1 then @cExchangeRate_1 when O.iCurrency = 2 then @cExchangeRate_2 else 1 end) as cExtras_NoCoupons,
ifnull((select sum(A.cAdds) from Adds A where A.iItemId = O.iItemId and A.iOrderId = O.iOrderId and A.iLineType = O.iLineType and ifnull(A.bCoupon, 0) = 0 and ifnull(A.iLineStatus, 1) = 1), 0) * (case when O.iCurrency = @iCountryCurrency then 1 when O.iCurrency = 1 then @cExchangeRate_1 when O.iCurrency = 2 then @cExchangeRate_2 else 1 end) / 1.17 as cExtras_NoCoupons_NoVat,
ifnull((select sum(A.cAdds) from Adds A where A.iItemId = O.iItemId and A.iOrderId = O.iOrderId and A.iLineType = O.iLineType and ifnull(A.bCoupon, 0) = 1 and ifnull(A.iLineStatus, 1) = 1), 0) * (case when O.iCurrency = @iCountryCurrency then 1 when O.iCurrency = 1 then @cExchangeRate_1 when O.iCurrency = 2 then @cExchangeRate_2 else 1 end) as cExtras_CouponsOnly,
ifnull((select sum(A.cAdds) from Adds A where A.iItemId = O.iItemId and A.iOrderId = O.iOrderId and A.iLineType = O.iLineType and ifnull(A.bCoupon, 0) = 1 and ifnull(A.iLineStatus, 1) = 1), 0) * (case when O.iCurrency = @iCountryCurrency then 1 when O.iCurrency = 1 then @cExchangeRate_1 when O.iCurrency = 2 then @cExchangeRate_2 else 1 end) / 1.17 as cExtras_CouponsOnly_NoVat,
ifnull(O.cAgent, 0) * (case when O.iCurrency = @iCountryCurrency then 1 when O.iCurrency = 1 then @cExchangeRate_1 when O.iCurrency = 2 then @cExchangeRate_2 else 1 end) as cAgent, ifnull(O.cAgent, 0) * (case when O.iCurrency = @iCountryCurrency then 1 when O.iCurrency = 1 then @cExchangeRate_1 when O.iCurrency = 2 then @cExchangeRate_2 else 1 end) / 1.17 as cAgent_NoVat, max(ifnull(T.cPropertyOwnerPercent, 0)) as cPropertyOwnerPercent
FROM Orders O inner join Reservations R on R.iItemId = O.iItemId and R.iOrderId = O.iOrderId and R.iLineType = O.iLineType and ifnull(R.iLineStatus, 1) = 1
left join TblSIRoomsNames T on T.iItemId = R.iItemId and T.iSubItemId = R.iSubItemId and T.iRoomId = R.iRoomId
left join PriceLevels P on P.iItemId = O.iItemId and P.iPriceLevel = O.iPriceLevel
left join Clients C on C.iItemId = ifnull(O.iParentItemId, O.iItemId) and C.iClientId = O.iClientId
WHERE (O.iItemId = @iItemId or (@bHeadOffice = 1 and O.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and O.iOrderId > 0 and ifnull(O.iStatus, 1) > 0 and O.iLineType = 0 and date(O.dtStart) between '@dtStart' and '@dtEnd' /*SalesSegment and O.iSalesSegment = @iSalesSegment SalesSegment*/
GROUP BY O.iItemId, O.iOrderId, C.sFullName, P.sDesc, O.cAgent, O.iCurrency
ORDER BY O.iOrderId
~
/* 1 */
SELECT A.iOrderId, ifnull(E.iExtraType, 0) as iExtraType, ifnull(E.iDeptId, 0) as iDeptId, sum(ifnull(E.cCost, 0) * ifnull(A.iQty, 0)) as cCost
FROM Adds A inner join Orders O on O.iItemId = A.iItemId and O.iOrderId = A.iOrderId and O.iLineType = A.iLineType
left join ItemExtrasPriceList E on E.iItemId = A.iItemId and E.iExtraId = A.iExtraId
WHERE (O.iItemId = @iItemId or (@bHeadOffice = 1 and O.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and O.iOrderId > 0 and ifnull(O.iStatus, 1) > 0 and O.iLineType = 0 and date(O.dtStart) between '@dtStart' and '@dtEnd' /*SalesSegment and O.iSalesSegment = @iSalesSegment SalesSegment*/ and ifnull(A.iLineStatus, 1) = 1
GROUP BY A.iOrderId, ifnull(E.iExtraType, 0), ifnull(E.iDeptId, 0)
ORDER BY A.iOrderId
~
/* 2 */
SELECT MT.iOrderId, sum(case when MT.iExtraType = 1 then ifnull(MT.iAdults, 0) + ifnull(MT.iChilds, 0) else 0 end) as iBreakFast,
sum(case when MT.iExtraType = 2 then ifnull(MT.iAdults, 0) + ifnull(MT.iChilds, 0) else 0 end) as iLunch, sum(case when MT.iExtraType = 3 then ifnull(MT.iAdults, 0) + ifnull(MT.iChilds, 0) else 0 end) as iDinner
FROM AddsMealsTiming MT inner join Orders O on O.iItemId = MT.iItemId and O.iOrderId = MT.iOrderId and O.iLineType = 0
WHERE (O.iItemId = @iItemId or (@bHeadOffice = 1 and O.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and O.iOrderId > 0 and ifnull(O.iStatus, 1) > 0 and O.iLineType = 0 and date(O.dtStart) between '@dtStart' and '@dtEnd' /*SalesSegment and O.iSalesSegment = @iSalesSegment SalesSegment*/
GROUP BY MT.iOrderId
ORDER BY MT.iOrderId
~
/* 3 */
SELECT E.iExtraType, max(ifnull(E.cCost, 0)) as cCost
FROM ItemExtrasPriceList E
WHERE E.iItemId = @iItemId and E.iExtraType in (1, 2, 3)
GROUP BY E.iExtraType
