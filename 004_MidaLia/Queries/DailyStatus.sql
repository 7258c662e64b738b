
~
/* 1 */
SELECT MT.iItemId, MT.iOrderId, ifnull(R.iSubItemId, 0) as iSubItemId, ifnull(R.iRoomId, 0) as iRoomId, MT.iResLineId,
sum(case when MT.iExtraType = 1 then MT.iAdults else 0 end) as iBreakFast_Adults, sum(case when MT.iExtraType = 1 then MT.iChilds else 0 end) as iBreakFast_Childs,
sum(case when MT.iExtraType = 2 then MT.iAdults else 0 end) as iLunch_Adults, sum(case when MT.iExtraType = 2 then MT.iChilds else 0 end) as iLunch_Childs,
sum(case when MT.iExtraType = 3 then MT.iAdults else 0 end) as iDinner_Adults, sum(case when MT.iExtraType = 3 then MT.iChilds else 0 end) as iDinner_Childs
FROM AddsMealsTiming MT inner join Orders O on O.iItemId = MT.iItemId and O.iOrderId = MT.iOrderId and O.iLineType = 0
left join Reservations R on R.iItemId = MT.iItemId and R.iOrderId = MT.iOrderId and R.iLineType = 0 and R.iResLineId = MT.iResLineId
WHERE (MT.iItemId = @iItemId or (@bHeadOffice = 1 and MT.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and ifnull(O.iStatus, 1) > 0 and date(MT.dtDate) = '@dtDate'
GROUP BY MT.iItemId, MT.iOrderId, ifnull(R.iSubItemId, 0), ifnull(R.iRoomId, 0), MT.iResLineId
~
~
~
/* 4 */
SELECT R.iItemId, R.iOrderId, R.iSubItemId, R.iLineId as iReservationsLineId, R.iRoomId, R.iResLineId, ifnull(T.iBlockSort, 0) as iBlockSort,
ifnull(C.sFullName, '') as sClientName, ifnull(CO.sFullName, '') as sOrderClientName, case when ifnull(R.iBoardBase, 0) = 0 then O.iBoardBase else R.iBoardBase end as iBoardBase,
ifnull((select max(MP.iMeals) from MealsPlan MP where MP.iItemId = R.iItemId and MP.iReservationsLineId = R.iLineId and ifnull(MP.bActive, 1) = 1), 0) as iMeals,
R.dtStart, R.dtEnd, R.iAdults, R.iChilds, R.iInfants
FROM Reservations R inner join Orders O on O.iItemId = R.iItemId and O.iOrderId = R.iOrderId and O.iLineType = R.iLineType
left join TblSIRoomsNames T on T.iItemId = R.iItemId and T.iSubItemId = R.iSubItemId and T.iRoomId = R.iRoomId
left join Clients C on C.iItemId = ifnull(O.iParentItemId, O.iItemId) and C.iClientId = case when ifnull(R.iClientId, 0) > 0 then R.iClientId else O.iClientId end
left join Clients CO on CO.iItemId = ifnull(O.iParentItemId, O.iItemId) and CO.iClientId = O.iClientId
WHERE (R.iItemId = @iItemId or (@bHeadOffice = 1 and R.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and O.iOrderId > 0 and ifnull(O.iStatus, 1) > 0 and O.iLineType = 0
and date(R.dtStart) <= '@dtDate' and date(R.dtEnd) >= '@dtDate'
ORDER BY T.iBlockSort, T.iSort, R.iRoomId
~
/* 5 */
SELECT R.iItemId, R.iOrderId, R.iSubItemId, R.iLineId as iReservationsLineId, R.iRoomId, R.iResLineId, ifnull(T.iBlockSort, 0) as iBlockSort,
ifnull(C.sFullName, '') as sClientName, ifnull(CO.sFullName, '') as sOrderClientName, case when ifnull(R.iBoardBase, 0) = 0 then O.iBoardBase else R.iBoardBase end as iBoardBase,
ifnull((select max(MP.iMeals) from MealsPlan MP where MP.iItemId = R.iItemId and MP.iReservationsLineId = R.iLineId and ifnull(MP.bActive, 1) = 1), 0) as iMeals,
R.dtStart, R.dtEnd, R.iAdults, R.iChilds, R.iInfants
FROM Reservations R inner join Orders O on O.iItemId = R.iItemId and O.iOrderId = R.iOrderId and O.iLineType = R.iLineType
left join TblSIRoomsNames T on T.iItemId = R.iItemId and T.iSubItemId = R.iSubItemId and T.iRoomId = R.iRoomId
left join Clients C on C.iItemId = ifnull(O.iParentItemId, O.iItemId) and C.iClientId = case when ifnull(R.iClientId, 0) > 0 then R.iClientId else O.iClientId end
left join Clients CO on CO.iItemId = ifnull(O.iParentItemId, O.iItemId) and CO.iClientId = O.iClientId
WHERE (R.iItemId = @iItemId or (@bHeadOffice = 1 and R.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and O.iOrderId > 0 and ifnull(O.iStatus, 1) > 0 and O.iLineType = 0
and date(R.dtStart) <= '@dtDate' and date(R.dtEnd) >= '@dtDate'
ORDER BY R.iOrderId, R.iResLineId
