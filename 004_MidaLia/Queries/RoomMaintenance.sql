
~
~
~
/* 3 */
SELECT M.iItemId, M.iLineId, M.iRoomId, ifnull(T.iSubItemId, 0) as iSubItemId, ifnull(T.sRoomName, '') as sRoomName, ifnull(S.sName, '') as sSubItemName, ifnull(T.iBlockSort, 0) as iRoomsGroup,
M.sDesc, M.dtStart, M.dtEnd, M.dtStart as dtValue, ifnull(M.cCost, 0) as cCost, 1 as bPaid, 0.0 as cPaid, ifnull(M.bStatus, 0) as bStatus, M.iOrderId, ifnull(J3_POwner.iLeftId, 0) as iPropertyOwner_ClientId
FROM RoomMaintenance M left join TblSIRoomsNames T on T.iItemId = M.iItemId and T.iRoomId = M.iRoomId
left join SubItems S on S.iItemId = T.iItemId and S.iSubItemId = T.iSubItemId
left join tblJoins J3_POwner on J3_POwner.iItemId = M.iItemId and J3_POwner.iJoinType = 3 and J3_POwner.iRightId = M.iRoomId and ifnull(J3_POwner.bActive, 1) = 1
WHERE (M.iItemId = @iItemId or (@bHeadOffice = 1 and M.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and ifnull(M.bDeleted, 0) = 0 and (@iRoomId = 0 or M.iRoomId = @iRoomId) and (@bByStatus = 0 or ifnull(M.bStatus, 0) = @bStatus)
and date(M.dtStart) <= '@dtDate' and date(M.dtEnd) >= '@dtDate'
ORDER BY T.iSort, M.iRoomId
~
/* 4 */
SELECT M.iItemId, M.iLineId, M.iRoomId, ifnull(T.iSubItemId, 0) as iSubItemId, ifnull(T.sRoomName, '') as sRoomName, ifnull(S.sName, '') as sSubItemName, ifnull(T.iBlockSort, 0) as iRoomsGroup,
M.sDesc, M.dtStart, M.dtEnd, M.dtStart as dtValue, ifnull(M.cCost, 0) as cCost, 1 as bPaid, 0.0 as cPaid, ifnull(M.bStatus, 0) as bStatus, M.iOrderId, ifnull(J3_POwner.iLeftId, 0) as iPropertyOwner_ClientId
FROM RoomMaintenance M left join TblSIRoomsNames T on T.iItemId = M.iItemId and T.iRoomId = M.iRoomId
left join SubItems S on S.iItemId = T.iItemId and S.iSubItemId = T.iSubItemId
left join tblJoins J3_POwner on J3_POwner.iItemId = M.iItemId and J3_POwner.iJoinType = 3 and J3_POwner.iRightId = M.iRoomId and ifnull(J3_POwner.bActive, 1) = 1
WHERE (M.iItemId = @iItemId or (@bHeadOffice = 1 and M.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and ifnull(M.bDeleted, 0) = 0 and (@iSubItemId = 0 or T.iSubItemId = @iSubItemId) and ifnull(M.cCost, 0) <> 0
and date(M.dtStart) between '@dtStart' and '@dtEnd'
ORDER BY M.dtStart
~
/* 5 */
SELECT M.iItemId, M.iLineId, M.iRoomId, ifnull(T.iSubItemId, 0) as iSubItemId, ifnull(T.sRoomName, '') as sRoomName, ifnull(S.sName, '') as sSubItemName, ifnull(T.iBlockSort, 0) as iRoomsGroup,
M.sDesc, M.dtStart, M.dtEnd, M.dtStart as dtValue, ifnull(M.cCost, 0) as cCost, 1 as bPaid, 0.0 as cPaid, ifnull(M.bStatus, 0) as bStatus, M.iOrderId, ifnull(J3_POwner.iLeftId, 0) as iPropertyOwner_ClientId
FROM RoomMaintenance M left join TblSIRoomsNames T on T.iItemId = M.iItemId and T.iRoomId = M.iRoomId
left join SubItems S on S.iItemId = T.iItemId and S.iSubItemId = T.iSubItemId
left join tblJoins J3_POwner on J3_POwner.iItemId = M.iItemId and J3_POwner.iJoinType = 3 and J3_POwner.iRightId = M.iRoomId and ifnull(J3_POwner.bActive, 1) = 1
WHERE (M.iItemId = @iItemId or (@bHeadOffice = 1 and M.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and ifnull(M.bDeleted, 0) = 0 and (@iSubItemId = 0 or T.iSubItemId = @iSubItemId) and ifnull(M.cCost, 0) <> 0
and date(M.dtStart) between '@dtStart' and '@dtEnd'
ORDER BY M.iRoomId, M.dtStart
