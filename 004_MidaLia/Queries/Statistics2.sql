
~
/* 1 */
SELECT sum(case when date(R.dtEnd) < '@FirstDayOfMonth' or date(R.dtStart) > '@LastDayOfMonth' then 0 else datediff(d, max(date(R.dtStart), '@FirstDayOfMonth'), min(date(R.dtEnd), '@LastDayOfMonth')) + 1 end) as iOcuupation,
sum(case when date(R.dtEnd) < '@FirstDayOfMonth' or date(R.dtStart) > '@LastDayOfMonth' then 0 else (datediff(d, max(date(R.dtStart), '@FirstDayOfMonth'), min(date(R.dtEnd), '@LastDayOfMonth')) + 1) * (ifnull(R.iAdults, 0) + ifnull(R.iChilds, 0)) end) as iOverNights,
sum(case when ifnull(O.iOTH_HU, 0) = 3 then 1 else 0 end) as iOOO
FROM Reservations R inner join Orders O on O.iItemId = R.iItemId and O.iOrderId = R.iOrderId and O.iLineType = R.iLineType
WHERE (R.iItemId = @iItemId or (@bHeadOffice = 1 and R.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and O.iLineType = 0 and O.iOrderId > 0 and ifnull(O.iStatus, 1) > 0
and date(R.dtStart) <= '@LastDayOfMonth' and date(R.dtEnd) >= '@FirstDayOfMonth'
