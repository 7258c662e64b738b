
~
~
/* 2 */
SELECT MT.iItemId, MT.iOrderId, ifnull(R.iSubItemId, 0) as iSubItemId, ifnull(R.iRoomId, 0) as iRoomId, MT.iResLineId, MT.iAddsLineId, MT.iExtraId, MT.iExtraType,
MT.iAdults, MT.iChilds, 0 as iInfants, ifnull(C.sFullName, '') as sClientName, ifnull(MT.sRemark, '') as sRemark
FROM AddsMealsTiming MT inner join Orders O on O.iItemId = MT.iItemId and O.iOrderId = MT.iOrderId and O.iLineType = 0
left join Reservations R on R.iItemId = MT.iItemId and R.iOrderId = MT.iOrderId and R.iLineType = 0 and R.iResLineId = MT.iResLineId
left join Clients C on C.iItemId = ifnull(O.iParentItemId, O.iItemId) and C.iClientId = case when ifnull(R.iClientId, 0) > 0 then R.iClientId else O.iClientId end
WHERE (MT.iItemId = @iItemId or (@bHeadOffice = 1 and MT.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and ifnull(O.iStatus, 1) > 0 and ifnull(MT.iLineStatus, 1) = 1
and date(MT.dtDate) = '@dtDate'
ORDER BY R.iSubItemId, R.iRoomId, MT.iOrderId
~
/* 3 */
SELECT MT.iItemId, MT.iOrderId, ifnull(R.iSubItemId, 0) as iSubItemId, ifnull(R.iRoomId, 0) as iRoomId, MT.iResLineId, MT.iAddsLineId, MT.iExtraId, MT.iExtraType,
MT.iAdults, MT.iChilds, 0 as iInfants, ifnull(C.sFullName, '') as sClientName, ifnull(MT.sRemark, '') as sRemark
FROM AddsMealsTiming MT inner join Orders O on O.iItemId = MT.iItemId and O.iOrderId = MT.iOrderId and O.iLineType = 0
left join Reservations R on R.iItemId = MT.iItemId and R.iOrderId = MT.iOrderId and R.iLineType = 0 and R.iResLineId = MT.iResLineId
left join Clients C on C.iItemId = ifnull(O.iParentItemId, O.iItemId) and C.iClientId = case when ifnull(R.iClientId, 0) > 0 then R.iClientId else O.iClientId end
WHERE (MT.iItemId = @iItemId or (@bHeadOffice = 1 and MT.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and ifnull(O.iStatus, 1) > 0 and ifnull(MT.iLineStatus, 1) = 1
and date(MT.dtDate) = '@dtDate' and ifnull(MT.iResLineId, 0) = 0
ORDER BY MT.iOrderId
~
/* 4 */
SELECT MT.iItemId, MT.iOrderId, ifnull(R.iSubItemId, 0) as iSubItemId, ifnull(R.iRoomId, 0) as iRoomId, MT.iResLineId, MT.iAddsLineId, MT.iExtraId, MT.iExtraType,
MT.iAdults, MT.iChilds, 0 as iInfants, ifnull(C.sFullName, '') as sClientName, ifnull(MT.sRemark, '') as sRemark
FROM AddsMealsTiming MT inner join Orders O on O.iItemId = MT.iItemId and O.iOrderId = MT.iOrderId and O.iLineType = 0
left join Reservations R on R.iItemId = MT.iItemId and R.iOrderId = MT.iOrderId and R.iLineType = 0 and R.iResLineId = MT.iResLineId
left join Clients C on C.iItemId = ifnull(O.iParentItemId, O.iItemId) and C.iClientId = case when ifnull(R.iClientId, 0) > 0 then R.iClientId else O.iClientId end
WHERE (MT.iItemId = @iItemId or (@bHeadOffice = 1 and MT.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and ifnull(O.iStatus, 1) > 0 and ifnull(MT.iLineStatus, 1) = 1
and date(MT.dtDate) = '@dtDate' and MT.iExtraType = 4
ORDER BY MT.iOrderId
~
/* 5 */
SELECT O.iItemId, O.iOrderId, 0 as iResLineId, ifnull(CO.sFullName, '') as sClientName, O.dtStart, O.dtEnd
FROM Orders O
left join Clients CO on CO.iItemId = ifnull(O.iParentItemId, O.iItemId) and CO.iClientId = O.iClientId
WHERE (O.iItemId = @iItemId or (@bHeadOffice = 1 and O.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and O.iOrderId > 0 and ifnull(O.iStatus, 1) > 0 and O.iLineType = 0 and date(O.dtStart) <= '@dtDate' and date(O.dtEnd) >= '@dtDate'
and not exists (select 1 from Reservations R where R.iItemId = O.iItemId and R.iOrderId = O.iOrderId and R.iLineType = 0 and ifnull(R.iRoomId, 0) > 0)
ORDER BY O.iOrderId
~
~
~
/* 8 */
SELECT O.iItemId, O.iOrderId, O.iClientId, ifnull(CO.sFullName, '') as sFullName, R.iSubItemId, ifnull(S.sName, '') as sName, O.dtStart, O.dtEnd, O.sRemark
FROM Orders O
left join Reservations R on R.iItemId = O.iItemId and R.iOrderId = O.iOrderId and R.iLineType = O.iLineType and R.iResLineId = 1
left join SubItems S on S.iItemId = R.iItemId and S.iSubItemId = R.iSubItemId
left join Clients CO on CO.iItemId = ifnull(O.iParentItemId, O.iItemId) and CO.iClientId = O.iClientId
WHERE O.iItemId = @iItemId and O.iOrderId > 0 and ifnull(O.iStatus, 1) > 0 and O.iLineType = 0 and ifnull(O.sRemark, '') <> ''
and date(O.dtStart) <= '@dtEnd' and date(O.dtEnd) >= '@dtStart'
ORDER BY O.dtStart
~
/* 9 */
SELECT DISTINCT O.iItemId, O.iOrderId, O.iClientId, '' as sFullName, O.sRemark
FROM Orders O left join Reservations R on R.iItemId = O.iItemId and R.iOrderId = O.iOrderId and R.iLineType = O.iLineType
WHERE O.iItemId = @iItemId and O.iOrderId > 0 and ifnull(O.iStatus, 1) > 0 and O.iLineType = 0 and ifnull(O.sRemark, '') <> ''
and ((R.iLineId is not null and '@dtStart' <= R.dtStart and R.dtStart <= '@dtEnd') OR (O.iResMode = 7 and '@dtStart' <= O.dtStart and O.dtStart <= '@dtEnd'))
ORDER BY O.iOrderId
~
/* 10 */
SELECT MT.iItemId, MT.iOrderId, ifnull(R.iSubItemId, 0) as iSubItemId, ifnull(R.iRoomId, 0) as iRoomId, MT.iResLineId, MT.iAddsLineId, MT.iExtraId, MT.iExtraType,
MT.iAdults, MT.iChilds, 0 as iInfants, ifnull(C.sFullName, '') as sClientName, ifnull(MT.sRemark, '') as sRemark
FROM AddsMealsTiming MT inner join Orders O on O.iItemId = MT.iItemId and O.iOrderId = MT.iOrderId and O.iLineType = 0
left join Reservations R on R.iItemId = MT.iItemId and R.iOrderId = MT.iOrderId and R.iLineType = 0 and R.iResLineId = MT.iResLineId
left join Clients C on C.iItemId = ifnull(O.iParentItemId, O.iItemId) and C.iClientId = case when ifnull(R.iClientId, 0) > 0 then R.iClientId else O.iClientId end
WHERE (MT.iItemId = @iItemId or (@bHeadOffice = 1 and MT.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and ifnull(O.iStatus, 1) > 0 and ifnull(MT.iLineStatus, 1) = 1
and date(MT.dtDate) = '@dtDate' and MT.iExtraType not in (1, 2, 3)
ORDER BY R.iSubItemId, R.iRoomId, MT.iOrderId
