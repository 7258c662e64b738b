
/* 0 */
SELECT E.iItemId, E.iLineId, E.iExpenseId, ifnull(ET.sDesc, '') as sDesc, '' as sRemark, E.dtValue, E.dtCreated, E.cInputAmount, E.cAmount, E.cAmountNoVat, E.cVat, 1 as bPaid,
E.iSubItemId, E.iRoomId, ifnull(S.sName, '') as sSubItemName, ifnull(T.sRoomName, '') as sRoomName, ifnull(T.iBlockSort, 0) as iRoomsGroup,
ifnull(J3_POwner.iLeftId, 0) as iPropertyOwner_ClientId, ifnull(T.cPropertyOwnerPercent, 0) as cPropOwner, 0.0 as cPaid
FROM tblExpenses E left join ExpensesTypes ET on ET.iItemId = E.iItemId and ET.iExpenseId = E.iExpenseId
left join SubItems S on S.iItemId = E.iItemId and S.iSubItemId = E.iSubItemId
left join TblSIRoomsNames T on T.iItemId = E.iItemId and T.iSubItemId = E.iSubItemId and T.iRoomId = E.iRoomId
left join tblJoins J3_POwner on J3_POwner.iItemId = E.iItemId and J3_POwner.iJoinType = 3 and J3_POwner.iRightId = E.iRoomId and ifnull(J3_POwner.bActive, 1) = 1
WHERE (E.iItemId = @iItemId or (@bHeadOffice = 1 and E.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and (@iSubItemId = 0 or E.iSubItemId = @iSubItemId) and date(E.dtValue) between '@dtStart' and '@dtEnd' and ifnull(E.iRoomId, 0) > 0
ORDER BY E.dtValue
~
/* 1 */
SELECT E.iItemId, E.iLineId, E.iExpenseId, ifnull(ET.sDesc, '') as sDesc, '' as sRemark, E.dtValue, E.dtCreated, E.cInputAmount, E.cAmount, E.cAmountNoVat, E.cVat, 1 as bPaid,
E.iSubItemId, E.iRoomId, ifnull(S.sName, '') as sSubItemName, ifnull(T.sRoomName, '') as sRoomName, ifnull(T.iBlockSort, 0) as iRoomsGroup,
ifnull(J3_POwner.iLeftId, 0) as iPropertyOwner_ClientId, ifnull(T.cPropertyOwnerPercent, 0) as cPropOwner, 0.0 as cPaid
FROM tblExpenses E left join ExpensesTypes ET on ET.iItemId = E.iItemId and ET.iExpenseId = E.iExpenseId
left join SubItems S on S.iItemId = E.iItemId and S.iSubItemId = E.iSubItemId
left join TblSIRoomsNames T on T.iItemId = E.iItemId and T.iSubItemId = E.iSubItemId and T.iRoomId = E.iRoomId
left join tblJoins J3_POwner on J3_POwner.iItemId = E.iItemId and J3_POwner.iJoinType = 3 and J3_POwner.iRightId = E.iRoomId and ifnull(J3_POwner.bActive, 1) = 1
WHERE (E.iItemId = @iItemId or (@bHeadOffice = 1 and E.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and (@iSubItemId = 0 or E.iSubItemId = @iSubItemId) and date(E.dtValue) between '@dtStart' and '@dtEnd' and ifnull(E.iRoomId, 0) > 0 and ifnull(E.iParentLineId, 0) = 0
ORDER BY E.iRoomId, E.dtValue
