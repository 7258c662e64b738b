
/* 0 */
SELECT R.iItemId, R.iSubItemId, R.iOrderId, R.iResLineId, R.iLineId as iReservationLineId, (datediff(d, max(date(R.dtStart), '@dtStart'), min(date(R.dtEnd), '@dtEnd')) + 1) as iNightsInRange, (max(datediff(d, R.dtStart, R.dtEnd), 0) + 1) as iTotalNights,
case when ifnull(R.bCoupon, 0) = 0 then ifnull(R.cPrice, 0) * (case when O.iCurrency = @iCountryCurrency then 1 when O.iCurrency = 1 then @cExchangeRate_1 when O.iCurrency = 2 then @cExchangeRate_2 else 1 end) * (datediff(d, max(date(R.dtStart), '@dtStart'), min(date(R.dtEnd), '@dtEnd')) + 1) / (max(datediff(d, R.dtStart, R.dtEnd), 0) + 1) else 0 end as cLina_NoCoupons,
case when ifnull(R.bCoupon, 0) = 0 then ifnull(R.cPrice, 0) * (case when O.iCurrency = @iCountryCurrency then 1 when O.iCurrency = 1 then @cExchangeRate_1 when O.iCurrency = 2 then @cExchangeRate_2 else 1 end) * (datediff(d, max(date(R.dtStart), '@dtStart'), min(date(R.dtEnd), '@dtEnd')) + 1) / (max(datediff(d, R.dtStart, R.dtEnd), 0) + 1) / (1 + @cVat / 100.0) else 0 end as cLina_NoCoupons_NoVat,
case when ifnull(R.bCoupon, 0) = 0 then ifnull(R.cPrice, 0) * (datediff(d, max(date(R.dtStart), '@dtStart'), min(date(R.dtEnd), '@dtEnd')) + 1) / (max(datediff(d, R.dtStart, R.dtEnd), 0) + 1) else 0 end as cLina_NoCoupons_ForiegnCurrency,
case when ifnull(R.bCoupon, 0) = 0 then ifnull(R.cPrice, 0) * (datediff(d, max(date(R.dtStart), '@dtStart'), min(date(R.dtEnd), '@dtEnd')) + 1) / (max(datediff(d, R.dtStart, R.dtEnd), 0) + 1) / (1 + @cVat / 100.0) else 0 end as cLina_NoCoupons_ForiegnCurrency_NoVat,
ifnull(O.iCurrency, @iCountryCurrency) as iCurrency,
case when ifnull(R.bCoupon, 0) = 1 then ifnull(R.cPrice, 0) * (case when O.iCurrency = @iCountryCurrency then 1 when O.iCurrency = 1 then @cExchangeRate_1 when O.iCurrency = 2 then @cExchangeRate_2 else 1 end) * (datediff(d, max(date(R.dtStart), '@dtStart'), min(date(R.dtEnd), '@dtEnd')) + 1) / (max(datediff(d, R.dtStart, R.dtEnd), 0) + 1) else 0 end as cLina_CouponsOnly,
case when ifnull(R.bCoupon, 0) = 1 then ifnull(R.cPrice, 0) * (case when O.iCurrency = @iCountryCurrency then 1 when O.iCurrency = 1 then @cExchangeRate_1 when O.iCurrency = 2 then @cExchangeRate_2 else 1 end) * (datediff(d, max(date(R.dtStart), '@dtStart'), min(date(R.dtEnd), '@dtEnd')) + 1) / (max(datediff(d, R.dtStart, R.dtEnd), 0) + 1) / (1 + @cVat / 100.0) else 0 end as cLina_CouponsOnly_NoVat,
0 as cExtras_NoCoupons, 0 as cExtras_NoCoupons_NoVat, 0 as cExtras_CouponsOnly, 0 as cExtras_CouponsOnly_NoVat,
case when ifnull(O.cAgentFixed, 0) > 0 then 0 else ifnull(O.cAgent, 0) end as cAgentPercent, 0 as cLina_Turists, 0 as cExtras_Turists, 0 as cExtras_PropertyOwner, 0 as cExtras_PropertyOwner_NoVat
FROM Reservations R inner join Orders O on O.iItemId = R.iItemId and O.iOrderId = R.iOrderId and O.iLineType = R.iLineType
WHERE (R.iItemId = @iItemId or (@bHeadOffice = 1 and R.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and O.iOrderId > 0 and ifnull(O.iStatus, 1) > 0 and O.iLineType = 0
and date(R.dtStart) <= '@dtEnd' and date(R.dtEnd) >= '@dtStart'
~
/* 1 */
SELECT R.iItemId, R.iOrderId, R.iResLineId, R.iLineId as iReservationLineId,
sum(case when ifnull(A.bCoupon, 0) = 0 then ifnull(A.cAdds, 0) * (case when O.iCurrency = @iCountryCurrency then 1 when O.iCurrency = 1 then @cExchangeRate_1 when O.iCurrency = 2 then @cExchangeRate_2 else 1 end)  else 0 end) as cExtras_NoCoupons,
sum(case when ifnull(A.bCoupon, 0) = 0 then ifnull(A.cAdds, 0) * (case when O.iCurrency = @iCountryCurrency then 1 when O.iCurrency = 1 then @cExchangeRate_1 when O.iCurrency = 2 then @cExchangeRate_2 else 1 end)  / (1 + @cVat / 100.0) else 0 end) as cExtras_NoCoupons_NoVat,
sum(case when ifnull(A.bCoupon, 0) = 1 then ifnull(A.cAdds, 0) * (case when O.iCurrency = @iCountryCurrency then 1 when O.iCurrency = 1 then @cExchangeRate_1 when O.iCurrency = 2 then @cExchangeRate_2 else 1 end)  else 0 end) as cExtras_CouponsOnly,
sum(case when ifnull(A.bCoupon, 0) = 1 then ifnull(A.cAdds, 0) * (case when O.iCurrency = @iCountryCurrency then 1 when O.iCurrency = 1 then @cExchangeRate_1 when O.iCurrency = 2 then @cExchangeRate_2 else 1 end)  / (1 + @cVat / 100.0) else 0 end) as cExtras_CouponsOnly_NoVat,
0 as cExtras_Turists,
sum(ifnull(A.cAdds, 0) * (case when O.iCurrency = @iCountryCurrency then 1 when O.iCurrency = 1 then @cExchangeRate_1 when O.iCurrency = 2 then @cExchangeRate_2 else 1 end) * ifnull(E.cPropertyOwnerPercent, 0) / 100.0 ) as cExtras_PropertyOwner,
sum(ifnull(A.cAdds, 0) * (case when O.iCurrency = @iCountryCurrency then 1 when O.iCurrency = 1 then @cExchangeRate_1 when O.iCurrency = 2 then @cExchangeRate_2 else 1 end) * ifnull(E.cPropertyOwnerPercent, 0) / 100.0  / (1 + @cVat / 100.0)) as cExtras_PropertyOwner_NoVat,
max(case when ifnull(O.cAgentFixed, 0) > 0 then 0 else ifnull(O.cAgent, 0) end) as cAgentPercent, ifnull(E.iDeptId, 0) as iDeptId
FROM Reservations R inner join Orders O on O.iItemId = R.iItemId and O.iOrderId = R.iOrderId and O.iLineType = R.iLineType
inner join Adds A on A.iItemId = O.iItemId and A.iOrderId = O.iOrderId and A.iLineType = O.iLineType and ifnull(A.iLineStatus, 1) = 1 and A.iReservationLineId = R.iLineId
left join ItemExtrasPriceList E on E.iItemId = A.iItemId and E.iExtraId = A.iExtraId
WHERE (R.iItemId = @iItemId or (@bHeadOffice = 1 and R.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and O.iOrderId > 0 and ifnull(O.iStatus, 1) > 0 and O.iLineType = 0 and date(R.dtStart) <= '@dtEnd' and date(R.dtEnd) >= '@dtStart'
/*By_dtCreated and O.iOrderId > 0 By_dtCreated*/
GROUP BY ifnull(E.iDeptId, 0), R.iItemId, R.iOrderId, R.iResLineId, R.iLineId
~
/* 2 */
SELECT R.iItemId, R.iOrderId, R.iResLineId, R.iLineId as iReservationLineId, R.iSubItemId, (datediff(d, max(date(R.dtStart), '@dtStart'), min(date(R.dtEnd), '@dtEnd')) + 1) as iNightsInRange, (max(datediff(d, R.dtStart, R.dtEnd), 0) + 1) as iTotalNights,
sum(case when ifnull(A.bCoupon, 0) = 0 then ifnull(A.cAdds, 0) * (case when O.iCurrency = @iCountryCurrency then 1 when O.iCurrency = 1 then @cExchangeRate_1 when O.iCurrency = 2 then @cExchangeRate_2 else 1 end)  else 0 end) as cExtras_NoCoupons,
sum(case when ifnull(A.bCoupon, 0) = 0 then ifnull(A.cAdds, 0) * (case when O.iCurrency = @iCountryCurrency then 1 when O.iCurrency = 1 then @cExchangeRate_1 when O.iCurrency = 2 then @cExchangeRate_2 else 1 end)  / (1 + @cVat / 100.0) else 0 end) as cExtras_NoCoupons_NoVat,
sum(case when ifnull(A.bCoupon, 0) = 1 then ifnull(A.cAdds, 0) * (case when O.iCurrency = @iCountryCurrency then 1 when O.iCurrency = 1 then @cExchangeRate_1 when O.iCurrency = 2 then @cExchangeRate_2 else 1 end)  else 0 end) as cExtras_CouponsOnly,
sum(case when ifnull(A.bCoupon, 0) = 1 then ifnull(A.cAdds, 0) * (case when O.iCurrency = @iCountryCurrency then 1 when O.iCurrency = 1 then @cExchangeRate_1 when O.iCurrency = 2 then @cExchangeRate_2 else 1 end)  / (1 + @cVat / 100.0) else 0 end) as cExtras_CouponsOnly_NoVat,
0 as cExtras_Turists,
sum(ifnull(A.cAdds, 0) * (case when O.iCurrency = @iCountryCurrency then 1 when O.iCurrency = 1 then @cExchangeRate_1 when O.iCurrency = 2 then @cExchangeRate_2 else 1 end) * ifnull(E.cPropertyOwnerPercent, 0) / 100.0 ) as cExtras_PropertyOwner,
sum(ifnull(A.cAdds, 0) * (case when O.iCurrency = @iCountryCurrency then 1 when O.iCurrency = 1 then @cExchangeRate_1 when O.iCurrency = 2 then @cExchangeRate_2 else 1 end) * ifnull(E.cPropertyOwnerPercent, 0) / 100.0  / (1 + @cVat / 100.0)) as cExtras_PropertyOwner_NoVat,
max(case when ifnull(O.cAgentFixed, 0) > 0 then 0 else ifnull(O.cAgent, 0) end) as cAgentPercent, ifnull(E.iDeptId, 0) as iDeptId
FROM Reservations R inner join Orders O on O.iItemId = R.iItemId and O.iOrderId = R.iOrderId and O.iLineType = R.iLineType
inner join Adds A on A.iItemId = O.iItemId and A.iOrderId = O.iOrderId and A.iLineType = O.iLineType and ifnull(A.iLineStatus, 1) = 1 and ifnull(A.iReservationLineId, 0) = 0
left join ItemExtrasPriceList E on E.iItemId = A.iItemId and E.iExtraId = A.iExtraId
WHERE (R.iItemId = @iItemId or (@bHeadOffice = 1 and R.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and O.iOrderId > 0 and ifnull(O.iStatus, 1) > 0 and O.iLineType = 0 and date(R.dtStart) <= '@dtEnd' and date(R.dtEnd) >= '@dtStart'
and R.iLineId = (select min(R2.iLineId) from Reservations R2 where R2.iItemId = R.iItemId and R2.iOrderId = R.iOrderId and R2.iLineType = R.iLineType)
/*By_dtCreated and O.iOrderId > 0 By_dtCreated*/
GROUP BY ifnull(E.iDeptId, 0), R.iItemId, R.iOrderId, R.iResLineId, R.iLineId, R.iSubItemId, R.dtStart, R.dtEnd
~
/* 3 */
SELECT O.iItemId, O.iOrderId, 0 as iResLineId, 0 as iReservationLineId, 0 as iSubItemId, 1 as iNightsInRange, 1 as iTotalNights,
sum(case when ifnull(A.bCoupon, 0) = 0 then ifnull(A.cAdds, 0) * (case when O.iCurrency = @iCountryCurrency then 1 when O.iCurrency = 1 then @cExchangeRate_1 when O.iCurrency = 2 then @cExchangeRate_2 else 1 end)  else 0 end) as cExtras_NoCoupons,
sum(case when ifnull(A.bCoupon, 0) = 0 then ifnull(A.cAdds, 0) * (case when O.iCurrency = @iCountryCurrency then 1 when O.iCurrency = 1 then @cExchangeRate_1 when O.iCurrency = 2 then @cExchangeRate_2 else 1 end)  / (1 + @cVat / 100.0) else 0 end) as cExtras_NoCoupons_NoVat,
sum(case when ifnull(A.bCoupon, 0) = 1 then ifnull(A.cAdds, 0) * (case when O.iCurrency = @iCountryCurrency then 1 when O.iCurrency = 1 then @cExchangeRate_1 when O.iCurrency = 2 then @cExchangeRate_2 else 1 end)  else 0 end) as cExtras_CouponsOnly,
sum(case when ifnull(A.bCoupon, 0) = 1 then ifnull(A.cAdds, 0) * (case when O.iCurrency = @iCountryCurrency then 1 when O.iCurrency = 1 then @cExchangeRate_1 when O.iCurrency = 2 then @cExchangeRate_2 else 1 end)  / (1 + @cVat / 100.0) else 0 end) as cExtras_CouponsOnly_NoVat,
0 as cExtras_Turists,
sum(ifnull(A.cAdds, 0) * (case when O.iCurrency = @iCountryCurrency then 1 when O.iCurrency = 1 then @cExchangeRate_1 when O.iCurrency = 2 then @cExchangeRate_2 else 1 end) * ifnull(E.cPropertyOwnerPercent, 0) / 100.0 ) as cExtras_PropertyOwner,
sum(ifnull(A.cAdds, 0) * (case when O.iCurrency = @iCountryCurrency then 1 when O.iCurrency = 1 then @cExchangeRate_1 when O.iCurrency = 2 then @cExchangeRate_2 else 1 end) * ifnull(E.cPropertyOwnerPercent, 0) / 100.0  / (1 + @cVat / 100.0)) as cExtras_PropertyOwner_NoVat,
max(case when ifnull(O.cAgentFixed, 0) > 0 then 0 else ifnull(O.cAgent, 0) end) as cAgentPercent, ifnull(E.iDeptId, 0) as iDeptId
FROM Orders O
inner join Adds A on A.iItemId = O.iItemId and A.iOrderId = O.iOrderId and A.iLineType = O.iLineType and ifnull(A.iLineStatus, 1) = 1
left join ItemExtrasPriceList E on E.iItemId = A.iItemId and E.iExtraId = A.iExtraId
WHERE (O.iItemId = @iItemId or (@bHeadOffice = 1 and O.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and O.iOrderId > 0 and ifnull(O.iStatus, 1) > 0
and not exists (select 1 from Reservations R where R.iItemId = O.iItemId and R.iOrderId = O.iOrderId and R.iLineType = O.iLineType)
and date(case when A.dtValue is null or A.dtValue < '2001-01-01' then O.dtStart else A.dtValue end) between '@dtStart' and '@dtEnd'
/*By_dtCreated and O.iOrderId > 0 By_dtCreated*/
GROUP BY ifnull(E.iDeptId, 0), O.iItemId, O.iOrderId
~
/* 4 */
SELECT T.iItemId, T.iSubItemId, S.sName as sSubItemName, sum(T.iNightsInRange) as iNightsInRange, sum(T.iTotalNights) as iTotalNights, sum(T.cLina_NoCoupons) as cLina_NoCoupons, sum(T.cLina_CouponsOnly) as cLina_CouponsOnly,
sum(T.cExtras_NoCoupons) as cExtras_NoCoupons, sum(T.cExtras_CouponsOnly) as cExtras_CouponsOnly,
sum(T.cLina_Turists) as cLina_Turists, sum(T.cExtras_Turists) as cExtras_Turists, sum(T.cExtras_PropertyOwner) as cExtras_PropertyOwner
FROM tmpIncomeDetailed T inner join Orders O on O.iItemId = T.iItemId and O.iOrderId = T.iOrderId and O.iLineType = 0 left join SubItems S on S.iItemId = T.iItemId and S.iSubItemId = T.iSubItemId
WHERE T.iItemId > 0 /*SalesSegment and O.iSalesSegment = @iSalesSegment SalesSegment*/
GROUP BY T.iItemId, T.iSubItemId, S.sName /*GroupByRoomId , T.iResLineId GroupByRoomId*/
ORDER BY T.iItemId, T.iSubItemId;
SELECT T.iItemId, T.iSubItemId, I.sName as sItemName, S.sName as sSubItemName, sum(T.iNightsInRange) as iNightsInRange, sum(T.iTotalNights) as iTotalNights, sum(T.cLina_NoCoupons) as cLina_NoCoupons, sum(T.cLina_CouponsOnly) as cLina_CouponsOnly,
sum(T.cExtras_NoCoupons) as cExtras_NoCoupons, sum(T.cExtras_CouponsOnly) as cExtras_CouponsOnly,
sum(T.cLina_Turists) as cLina_Turists, sum(T.cExtras_Turists) as cExtras_Turists, sum(T.cExtras_PropertyOwner) as cExtras_PropertyOwner
FROM tmpIncomeDetailed T inner join Orders O on O.iItemId = T.iItemId and O.iOrderId = T.iOrderId and O.iLineType = 0 left join Items I on I.iItemId = T.iItemId left join SubItems S on S.iItemId = T.iItemId and S.iSubItemId = T.iSubItemId
WHERE T.iItemId > 0 /*SalesSegment and O.iSalesSegment = @iSalesSegment SalesSegment*/
GROUP BY T.iItemId, I.sName, T.iSubItemId, S.sName /*GroupByRoomId , T.iResLineId GroupByRoomId*/
ORDER BY T.iItemId, T.iSubItemId;
SELECT ifnull(O.iSalesSegment, 0) as iSalesSegment, sum(T.iNightsInRange) as iNightsInRange, sum(T.iTotalNights) as iTotalNights, sum(T.cLina_NoCoupons) as cLina_NoCoupons, sum(T.cLina_CouponsOnly) as cLina_CouponsOnly,
sum(T.cExtras_NoCoupons) as cExtras_NoCoupons, sum(T.cExtras_CouponsOnly) as cExtras_CouponsOnly,
sum(T.cLina_Turists) as cLina_Turists, sum(T.cExtras_Turists) as cExtras_Turists, sum(T.cExtras_PropertyOwner) as cExtras_PropertyOwner
FROM tmpIncomeDetailed T inner join Orders O on O.iItemId = T.iItemId and O.iOrderId = T.iOrderId and O.iLineType = 0
WHERE T.iItemId > 0 /*SalesSegment and O.iSalesSegment = @iSalesSegment SalesSegment*/
GROUP BY ifnull(O.iSalesSegment, 0)
ORDER BY 1;
SELECT T.iItemId, T.iOrderId, O.iClientId, O.dtStart, O.dtEnd, 0.0 as cPaid, sum(T.iNightsInRange) as iNightsInRange, sum(T.iTotalNights) as iTotalNights, sum(T.cLina_NoCoupons) as cLina_NoCoupons, sum(T.cLina_CouponsOnly) as cLina_CouponsOnly,
sum(T.cExtras_NoCoupons) as cExtras_NoCoupons, sum(T.cExtras_CouponsOnly) as cExtras_CouponsOnly,
sum(T.cLina_Turists) as cLina_Turists, sum(T.cExtras_Turists) as cExtras_Turists, sum(T.cExtras_PropertyOwner) as cExtras_PropertyOwner /*bSHowClients , O.iAgentId bSHowClients*/
FROM tmpIncomeDetailed T inner join Orders O on O.iItemId = T.iItemId and O.iOrderId = T.iOrderId and O.iLineType = 0
WHERE T.iItemId > 0 /*SalesSegment and O.iSalesSegment = @iSalesSegment SalesSegment*/
GROUP BY T.iItemId, T.iOrderId, O.iClientId, O.dtStart, O.dtEnd /*bSHowClients , O.iAgentId bSHowClients*/
ORDER BY T.iOrderId
~
/* 5: per order (CStatRpts.xmlIncome_Detailed_GroupByOrder) */
SELECT T.iItemId, T.iOrderId, T.iCurrency, sum(T.iNightsInRange) as iNightsInRange, sum(T.iTotalNights) as iTotalNights, sum(T.cLina_NoCoupons) as cLina_NoCoupons, sum(T.cLina_CouponsOnly) as cLina_CouponsOnly,
sum(T.cExtras_NoCoupons) as cExtras_NoCoupons, sum(T.cExtras_CouponsOnly) as cExtras_CouponsOnly,
sum(T.cLina_Turists) as cLina_Turists, sum(T.cExtras_Turists) as cExtras_Turists, sum(T.cExtras_PropertyOwner) as cExtras_PropertyOwner
FROM tmpIncomeDetailed T inner join Orders O on O.iItemId = T.iItemId and O.iOrderId = T.iOrderId and O.iLineType = 0
WHERE T.iItemId > 0
GROUP BY T.iItemId, T.iOrderId, T.iCurrency
~
~
~
~
~
~
/* 11 */
SELECT R.iItemId, R.iSubItemId, R.iOrderId, R.iResLineId, R.iLineId as iReservationLineId, (max(datediff(d, R.dtStart, R.dtEnd), 0) + 1) as iNightsInRange, (max(datediff(d, R.dtStart, R.dtEnd), 0) + 1) as iTotalNights,
case when ifnull(R.bCoupon, 0) = 0 then ifnull(R.cPrice, 0) * (case when O.iCurrency = @iCountryCurrency then 1 when O.iCurrency = 1 then @cExchangeRate_1 when O.iCurrency = 2 then @cExchangeRate_2 else 1 end) * (max(datediff(d, R.dtStart, R.dtEnd), 0) + 1) / (max(datediff(d, R.dtStart, R.dtEnd), 0) + 1) else 0 end as cLina_NoCoupons,
case when ifnull(R.bCoupon, 0) = 0 then ifnull(R.cPrice, 0) * (case when O.iCurrency = @iCountryCurrency then 1 when O.iCurrency = 1 then @cExchangeRate_1 when O.iCurrency = 2 then @cExchangeRate_2 else 1 end) * (max(datediff(d, R.dtStart, R.dtEnd), 0) + 1) / (max(datediff(d, R.dtStart, R.dtEnd), 0) + 1) / (1 + @cVat / 100.0) else 0 end as cLina_NoCoupons_NoVat,
case when ifnull(R.bCoupon, 0) = 0 then ifnull(R.cPrice, 0) * (max(datediff(d, R.dtStart, R.dtEnd), 0) + 1) / (max(datediff(d, R.dtStart, R.dtEnd), 0) + 1) else 0 end as cLina_NoCoupons_ForiegnCurrency,
case when ifnull(R.bCoupon, 0) = 0 then ifnull(R.cPrice, 0) * (max(datediff(d, R.dtStart, R.dtEnd), 0) + 1) / (max(datediff(d, R.dtStart, R.dtEnd), 0) + 1) / (1 + @cVat / 100.0) else 0 end as cLina_NoCoupons_ForiegnCurrency_NoVat,
ifnull(O.iCurrency, @iCountryCurrency) as iCurrency,
case when ifnull(R.bCoupon, 0) = 1 then ifnull(R.cPrice, 0) * (case when O.iCurrency = @iCountryCurrency then 1 when O.iCurrency = 1 then @cExchangeRate_1 when O.iCurrency = 2 then @cExchangeRate_2 else 1 end) * (max(datediff(d, R.dtStart, R.dtEnd), 0) + 1) / (max(datediff(d, R.dtStart, R.dtEnd), 0) + 1) else 0 end as cLina_CouponsOnly,
case when ifnull(R.bCoupon, 0) = 1 then ifnull(R.cPrice, 0) * (case when O.iCurrency = @iCountryCurrency then 1 when O.iCurrency = 1 then @cExchangeRate_1 when O.iCurrency = 2 then @cExchangeRate_2 else 1 end) * (max(datediff(d, R.dtStart, R.dtEnd), 0) + 1) / (max(datediff(d, R.dtStart, R.dtEnd), 0) + 1) / (1 + @cVat / 100.0) else 0 end as cLina_CouponsOnly_NoVat,
0 as cExtras_NoCoupons, 0 as cExtras_NoCoupons_NoVat, 0 as cExtras_CouponsOnly, 0 as cExtras_CouponsOnly_NoVat,
case when ifnull(O.cAgentFixed, 0) > 0 then 0 else ifnull(O.cAgent, 0) end as cAgentPercent, 0 as cLina_Turists, 0 as cExtras_Turists, 0 as cExtras_PropertyOwner, 0 as cExtras_PropertyOwner_NoVat
FROM Reservations R inner join Orders O on O.iItemId = R.iItemId and O.iOrderId = R.iOrderId and O.iLineType = R.iLineType
WHERE (R.iItemId = @iItemId or (@bHeadOffice = 1 and R.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and O.iOrderId > 0 and ifnull(O.iStatus, 1) > 0 and O.iLineType = 0
and R.dtStart between '@dtStart' and '@dtEnd 23:59:59'
~
/* 12 */
SELECT R.iItemId, R.iOrderId, R.iResLineId, R.iLineId as iReservationLineId,
sum(case when ifnull(A.bCoupon, 0) = 0 then ifnull(A.cAdds, 0) * (case when O.iCurrency = @iCountryCurrency then 1 when O.iCurrency = 1 then @cExchangeRate_1 when O.iCurrency = 2 then @cExchangeRate_2 else 1 end)  else 0 end) as cExtras_NoCoupons,
sum(case when ifnull(A.bCoupon, 0) = 0 then ifnull(A.cAdds, 0) * (case when O.iCurrency = @iCountryCurrency then 1 when O.iCurrency = 1 then @cExchangeRate_1 when O.iCurrency = 2 then @cExchangeRate_2 else 1 end)  / (1 + @cVat / 100.0) else 0 end) as cExtras_NoCoupons_NoVat,
sum(case when ifnull(A.bCoupon, 0) = 1 then ifnull(A.cAdds, 0) * (case when O.iCurrency = @iCountryCurrency then 1 when O.iCurrency = 1 then @cExchangeRate_1 when O.iCurrency = 2 then @cExchangeRate_2 else 1 end)  else 0 end) as cExtras_CouponsOnly,
sum(case when ifnull(A.bCoupon, 0) = 1 then ifnull(A.cAdds, 0) * (case when O.iCurrency = @iCountryCurrency then 1 when O.iCurrency = 1 then @cExchangeRate_1 when O.iCurrency = 2 then @cExchangeRate_2 else 1 end)  / (1 + @cVat / 100.0) else 0 end) as cExtras_CouponsOnly_NoVat,
0 as cExtras_Turists,
sum(ifnull(A.cAdds, 0) * (case when O.iCurrency = @iCountryCurrency then 1 when O.iCurrency = 1 then @cExchangeRate_1 when O.iCurrency = 2 then @cExchangeRate_2 else 1 end) * ifnull(E.cPropertyOwnerPercent, 0) / 100.0 ) as cExtras_PropertyOwner,
sum(ifnull(A.cAdds, 0) * (case when O.iCurrency = @iCountryCurrency then 1 when O.iCurrency = 1 then @cExchangeRate_1 when O.iCurrency = 2 then @cExchangeRate_2 else 1 end) * ifnull(E.cPropertyOwnerPercent, 0) / 100.0  / (1 + @cVat / 100.0)) as cExtras_PropertyOwner_NoVat,
max(case when ifnull(O.cAgentFixed, 0) > 0 then 0 else ifnull(O.cAgent, 0) end) as cAgentPercent, ifnull(E.iDeptId, 0) as iDeptId
FROM Reservations R inner join Orders O on O.iItemId = R.iItemId and O.iOrderId = R.iOrderId and O.iLineType = R.iLineType
inner join Adds A on A.iItemId = O.iItemId and A.iOrderId = O.iOrderId and A.iLineType = O.iLineType and ifnull(A.iLineStatus, 1) = 1 and A.iReservationLineId = R.iLineId
left join ItemExtrasPriceList E on E.iItemId = A.iItemId and E.iExtraId = A.iExtraId
WHERE (R.iItemId = @iItemId or (@bHeadOffice = 1 and R.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and O.iOrderId > 0 and ifnull(O.iStatus, 1) > 0 and O.iLineType = 0 and R.dtStart between '@dtStart' and '@dtEnd 23:59:59'
/*By_dtCreated and O.iOrderId > 0 By_dtCreated*/
GROUP BY ifnull(E.iDeptId, 0), R.iItemId, R.iOrderId, R.iResLineId, R.iLineId
~
/* 13 */
SELECT R.iItemId, R.iOrderId, R.iResLineId, R.iLineId as iReservationLineId, R.iSubItemId, (datediff(d, max(date(R.dtStart), '@dtStart'), min(date(R.dtEnd), '@dtEnd')) + 1) as iNightsInRange, (max(datediff(d, R.dtStart, R.dtEnd), 0) + 1) as iTotalNights,
sum(case when ifnull(A.bCoupon, 0) = 0 then ifnull(A.cAdds, 0) * (case when O.iCurrency = @iCountryCurrency then 1 when O.iCurrency = 1 then @cExchangeRate_1 when O.iCurrency = 2 then @cExchangeRate_2 else 1 end)  else 0 end) as cExtras_NoCoupons,
sum(case when ifnull(A.bCoupon, 0) = 0 then ifnull(A.cAdds, 0) * (case when O.iCurrency = @iCountryCurrency then 1 when O.iCurrency = 1 then @cExchangeRate_1 when O.iCurrency = 2 then @cExchangeRate_2 else 1 end)  / (1 + @cVat / 100.0) else 0 end) as cExtras_NoCoupons_NoVat,
sum(case when ifnull(A.bCoupon, 0) = 1 then ifnull(A.cAdds, 0) * (case when O.iCurrency = @iCountryCurrency then 1 when O.iCurrency = 1 then @cExchangeRate_1 when O.iCurrency = 2 then @cExchangeRate_2 else 1 end)  else 0 end) as cExtras_CouponsOnly,
sum(case when ifnull(A.bCoupon, 0) = 1 then ifnull(A.cAdds, 0) * (case when O.iCurrency = @iCountryCurrency then 1 when O.iCurrency = 1 then @cExchangeRate_1 when O.iCurrency = 2 then @cExchangeRate_2 else 1 end)  / (1 + @cVat / 100.0) else 0 end) as cExtras_CouponsOnly_NoVat,
0 as cExtras_Turists,
sum(ifnull(A.cAdds, 0) * (case when O.iCurrency = @iCountryCurrency then 1 when O.iCurrency = 1 then @cExchangeRate_1 when O.iCurrency = 2 then @cExchangeRate_2 else 1 end) * ifnull(E.cPropertyOwnerPercent, 0) / 100.0 ) as cExtras_PropertyOwner,
sum(ifnull(A.cAdds, 0) * (case when O.iCurrency = @iCountryCurrency then 1 when O.iCurrency = 1 then @cExchangeRate_1 when O.iCurrency = 2 then @cExchangeRate_2 else 1 end) * ifnull(E.cPropertyOwnerPercent, 0) / 100.0  / (1 + @cVat / 100.0)) as cExtras_PropertyOwner_NoVat,
max(case when ifnull(O.cAgentFixed, 0) > 0 then 0 else ifnull(O.cAgent, 0) end) as cAgentPercent, ifnull(E.iDeptId, 0) as iDeptId
FROM Reservations R inner join Orders O on O.iItemId = R.iItemId and O.iOrderId = R.iOrderId and O.iLineType = R.iLineType
inner join Adds A on A.iItemId = O.iItemId and A.iOrderId = O.iOrderId and A.iLineType = O.iLineType and ifnull(A.iLineStatus, 1) = 1 and ifnull(A.iReservationLineId, 0) = 0
left join ItemExtrasPriceList E on E.iItemId = A.iItemId and E.iExtraId = A.iExtraId
WHERE (R.iItemId = @iItemId or (@bHeadOffice = 1 and R.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and O.iOrderId > 0 and ifnull(O.iStatus, 1) > 0 and O.iLineType = 0 and R.dtStart between '@dtStart' and '@dtEnd 23:59:59'
and R.iLineId = (select min(R2.iLineId) from Reservations R2 where R2.iItemId = R.iItemId and R2.iOrderId = R.iOrderId and R2.iLineType = R.iLineType)
/*By_dtCreated and O.iOrderId > 0 By_dtCreated*/
GROUP BY ifnull(E.iDeptId, 0), R.iItemId, R.iOrderId, R.iResLineId, R.iLineId, R.iSubItemId, R.dtStart, R.dtEnd
~
/* 14 */
SELECT O.iItemId, O.iOrderId, 0 as iResLineId, 0 as iReservationLineId, 0 as iSubItemId, 1 as iNightsInRange, 1 as iTotalNights,
sum(case when ifnull(A.bCoupon, 0) = 0 then ifnull(A.cAdds, 0) * (case when O.iCurrency = @iCountryCurrency then 1 when O.iCurrency = 1 then @cExchangeRate_1 when O.iCurrency = 2 then @cExchangeRate_2 else 1 end)  else 0 end) as cExtras_NoCoupons,
sum(case when ifnull(A.bCoupon, 0) = 0 then ifnull(A.cAdds, 0) * (case when O.iCurrency = @iCountryCurrency then 1 when O.iCurrency = 1 then @cExchangeRate_1 when O.iCurrency = 2 then @cExchangeRate_2 else 1 end)  / (1 + @cVat / 100.0) else 0 end) as cExtras_NoCoupons_NoVat,
sum(case when ifnull(A.bCoupon, 0) = 1 then ifnull(A.cAdds, 0) * (case when O.iCurrency = @iCountryCurrency then 1 when O.iCurrency = 1 then @cExchangeRate_1 when O.iCurrency = 2 then @cExchangeRate_2 else 1 end)  else 0 end) as cExtras_CouponsOnly,
sum(case when ifnull(A.bCoupon, 0) = 1 then ifnull(A.cAdds, 0) * (case when O.iCurrency = @iCountryCurrency then 1 when O.iCurrency = 1 then @cExchangeRate_1 when O.iCurrency = 2 then @cExchangeRate_2 else 1 end)  / (1 + @cVat / 100.0) else 0 end) as cExtras_CouponsOnly_NoVat,
0 as cExtras_Turists,
sum(ifnull(A.cAdds, 0) * (case when O.iCurrency = @iCountryCurrency then 1 when O.iCurrency = 1 then @cExchangeRate_1 when O.iCurrency = 2 then @cExchangeRate_2 else 1 end) * ifnull(E.cPropertyOwnerPercent, 0) / 100.0 ) as cExtras_PropertyOwner,
sum(ifnull(A.cAdds, 0) * (case when O.iCurrency = @iCountryCurrency then 1 when O.iCurrency = 1 then @cExchangeRate_1 when O.iCurrency = 2 then @cExchangeRate_2 else 1 end) * ifnull(E.cPropertyOwnerPercent, 0) / 100.0  / (1 + @cVat / 100.0)) as cExtras_PropertyOwner_NoVat,
max(case when ifnull(O.cAgentFixed, 0) > 0 then 0 else ifnull(O.cAgent, 0) end) as cAgentPercent, ifnull(E.iDeptId, 0) as iDeptId
FROM Orders O
inner join Adds A on A.iItemId = O.iItemId and A.iOrderId = O.iOrderId and A.iLineType = O.iLineType and ifnull(A.iLineStatus, 1) = 1
left join ItemExtrasPriceList E on E.iItemId = A.iItemId and E.iExtraId = A.iExtraId
WHERE (O.iItemId = @iItemId or (@bHeadOffice = 1 and O.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and O.iOrderId > 0 and ifnull(O.iStatus, 1) > 0
and not exists (select 1 from Reservations R where R.iItemId = O.iItemId and R.iOrderId = O.iOrderId and R.iLineType = O.iLineType)
and date(case when A.dtValue is null or A.dtValue < '2001-01-01' then O.dtStart else A.dtValue end) between '@dtStart' and '@dtEnd'
/*By_dtCreated and O.iOrderId > 0 By_dtCreated*/
GROUP BY ifnull(E.iDeptId, 0), O.iItemId, O.iOrderId
~
/* 15 */
SELECT T.iItemId, T.iOrderId, O.iClientId, ifnull(O.iAgentId, 0) as iAgentId, min(R.dtStart) as dtStart, max(R.dtEnd) as dtEnd, O.dtCreated, O.iCurrency,
sum(T.cLina_NoCoupons) as cLina_NoCoupons, sum(T.cLina_CouponsOnly) as cLina_CouponsOnly, sum(T.cExtras_NoCoupons) as cExtras_NoCoupons, sum(T.cExtras_CouponsOnly) as cExtras_CouponsOnly,
sum(T.cLina_NoCoupons_ForiegnCurrency) as cLina_NoCoupons_ForiegnCurrency, max(T.cAgentPercent) as cAgentPercent
FROM tmpIncomeDetailed T inner join Orders O on O.iItemId = T.iItemId and O.iOrderId = T.iOrderId and O.iLineType = 0 left join Reservations R on R.iItemId = T.iItemId and R.iLineId = T.iReservationLineId
WHERE T.iItemId > 0 and (R.iLineId is null or date(R.dtStart) <= '@dtEnd') /*SalesSegment and O.iSalesSegment = @iSalesSegment SalesSegment*/
GROUP BY T.iItemId, T.iOrderId, O.iClientId, O.iAgentId, O.dtCreated, O.iCurrency
ORDER BY T.iOrderId
~
~
~
~
~
~
/* 21 */
SELECT T.iItemId, T.iOrderId, T.iReservationLineId, ifnull(RLL.iLineId, -1) as iMonthIndex, ifnull(RLL.cPaid_ByClient, 0) as cPaid_ByClient,
ifnull(T.iCurrency, @iCountryCurrency) as iCurrency, ifnull(O.cExchangeRate, 1) as cExchangeRate, T.cLina_NoCoupons, T.cLina_CouponsOnly, T.cLina_NoCoupons_ForiegnCurrency,
ifnull(T.cAgentPercent, 0) as cAgent, ifnull(SR.cPropertyOwnerPercent, 0) as cPropertyOwnerPercent, ifnull(SR.cManagementFee, 0) as cManagementFee, R.dtStart, R.dtEnd, R.iRoomId
FROM tmpIncomeDetailed T inner join Orders O on O.iItemId = T.iItemId and O.iOrderId = T.iOrderId and O.iLineType = 0
inner join Reservations R on R.iItemId = T.iItemId and R.iLineId = T.iReservationLineId
left join TblSIRoomsNames SR on SR.iItemId = R.iItemId and SR.iSubItemId = R.iSubItemId and SR.iRoomId = R.iRoomId
left join tblJoins J3_POwner on J3_POwner.iItemId = R.iItemId and J3_POwner.iJoinType = 3 and J3_POwner.iRightId = R.iRoomId and ifnull(J3_POwner.bActive, 1) = 1
left join ResLinesLines RLL on RLL.iItemId = R.iItemId and RLL.iReservationLineId = R.iLineId and @bByInvoices = 0
WHERE T.iItemId = @iItemId and date(R.dtStart) <= '@dtEnd' and date(R.dtEnd) >= '@dtStart'
ORDER BY R.iRoomId, T.iReservationLineId, RLL.iLineId
