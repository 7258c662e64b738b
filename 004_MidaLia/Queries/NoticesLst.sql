
/* 0 */
SELECT N.iItemId, N.iNoticeId, ifnull(N.sTranslation, '') as sText, N.iOrderId, ifnull(O.iLineType, 0) as iOrderType, ifnull(N.iClientId, 0) as iClientId, ifnull(N.sTime, '') as sTime, ifnull(N.bJumping, 0) as bJumping,
ifnull(S.sName, '') as sSubItemName, ifnull(T.sRoomName, '') as sRoomName1
FROM Notices N left join Orders O on O.iItemId = N.iItemId and O.iOrderId = N.iOrderId and O.iLineType = 0
left join Reservations R on R.iItemId = O.iItemId and R.iOrderId = O.iOrderId and R.iLineType = O.iLineType and R.iResLineId = 1
left join SubItems S on S.iItemId = R.iItemId and S.iSubItemId = R.iSubItemId
left join TblSIRoomsNames T on T.iItemId = R.iItemId and T.iSubItemId = R.iSubItemId and T.iRoomId = R.iRoomId
WHERE (N.iItemId = @iItemId or (@bHeadOffice = 1 and N.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and ifnull(N.bDone, 0) = 0 and ifnull(N.iOrderId, 0) > 0 and date(N.dtNotice) = '@dtDate'
ORDER BY N.sTime
~
/* 1 */
SELECT N.iItemId, N.iNoticeId, ifnull(N.sTranslation, '') as sText, N.iOrderId, ifnull(O.iLineType, 0) as iOrderType, ifnull(N.iClientId, 0) as iClientId, ifnull(N.sTime, '') as sTime, ifnull(N.bJumping, 0) as bJumping,
ifnull(S.sName, '') as sSubItemName, ifnull(T.sRoomName, '') as sRoomName1
FROM Notices N left join Orders O on O.iItemId = N.iItemId and O.iOrderId = N.iOrderId and O.iLineType = 0
left join Reservations R on R.iItemId = O.iItemId and R.iOrderId = O.iOrderId and R.iLineType = O.iLineType and R.iResLineId = 1
left join SubItems S on S.iItemId = R.iItemId and S.iSubItemId = R.iSubItemId
left join TblSIRoomsNames T on T.iItemId = R.iItemId and T.iSubItemId = R.iSubItemId and T.iRoomId = R.iRoomId
WHERE (N.iItemId = @iItemId or (@bHeadOffice = 1 and N.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and ifnull(N.bDone, 0) = 0 and ifnull(N.iOrderId, 0) = 0 and date(N.dtNotice) = '@dtDate'
ORDER BY N.sTime
~
~
/* 3 */
SELECT N.iItemId, N.iNoticeId, ifnull(N.sTranslation, '') as sText, N.iOrderId, ifnull(O.iLineType, 0) as iOrderType, ifnull(N.iClientId, 0) as iClientId, ifnull(N.sTime, '') as sTime, ifnull(N.bJumping, 0) as bJumping,
ifnull(S.sName, '') as sSubItemName, ifnull(T.sRoomName, '') as sRoomName1
FROM Notices N left join Orders O on O.iItemId = N.iItemId and O.iOrderId = N.iOrderId and O.iLineType = 0
left join Reservations R on R.iItemId = O.iItemId and R.iOrderId = O.iOrderId and R.iLineType = O.iLineType and R.iResLineId = 1
left join SubItems S on S.iItemId = R.iItemId and S.iSubItemId = R.iSubItemId
left join TblSIRoomsNames T on T.iItemId = R.iItemId and T.iSubItemId = R.iSubItemId and T.iRoomId = R.iRoomId
WHERE N.iItemId = @iItemId and N.iOrderId = @iOrderId and ifnull(O.iLineType, 0) = @iOrderType and ifnull(N.bDone, 0) = 0 and date(N.dtNotice) = '@dtDate'
ORDER BY N.sTime
