
~
~
~
~
~
~
/* 6 */
SELECT sum(ifnull(R.cPrice, 0)) as cLina, sum(ifnull(R.cPrice, 0) / 1.17) as cLina_NoVat, count(R.iLineId) as iNights
FROM Reservations R inner join Orders O on O.iItemId = R.iItemId and O.iOrderId = R.iOrderId and O.iLineType = R.iLineType
WHERE (R.iItemId = @iItemId or (@bHeadOffice = 1 and R.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and O.iLineType = 0 and ifnull(O.iStatus, 1) > 0
and date(R.dtStart) >= '@FirstDayOfMonth' and date(R.dtStart) < '@LastDayOfMonth'
~
/* 7 */
SELECT cast(strftime('%m', '@FirstDayOfMonth') as integer) as iMonth, ifnull(E.sDesc, '') as sDesc, sum(ifnull(A.cAdds, 0)) as cAdds, sum(ifnull(A.cAdds, 0) / 1.17) as cAdds_NoVat,
sum(datediff(d, max(date(R.dtStart), '@FirstDayOfMonth'), min(date(R.dtEnd), date('@LastDayOfMonth', '-1 day'))) + 1) as iMonthOcuupation, sum(datediff(d, R.dtStart, R.dtEnd) + 1) as iNights
FROM Adds A inner join Reservations R on R.iItemId = A.iItemId and R.iLineId = A.iReservationLineId
left join ItemExtrasPriceList E on E.iItemId = A.iItemId and E.iExtraId = A.iExtraId
WHERE (A.iItemId = @iItemId or (@bHeadOffice = 1 and A.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and ifnull(A.iLineStatus, 1) = 1
and date(ifnull(A.dtValue, R.dtStart)) >= '@FirstDayOfMonth' and date(ifnull(A.dtValue, R.dtStart)) < '@LastDayOfMonth'
GROUP BY E.sDesc
