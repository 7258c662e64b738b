
/* 0 */
SELECT E.iExpenseId, ifnull(ET.sDesc, '') as sDesc, ifnull(ET.iExpenseType, 0) as iExpenseType, sum(E.cInputAmount) as cInputAmount, sum(E.cAmount) as cAmount, sum(E.cAmountNoVat) as cAmountNoVat, sum(E.cVat) as cVat
FROM tblExpenses E left join ExpensesTypes ET on ET.iItemId = E.iItemId and ET.iExpenseId = E.iExpenseId
left join SubItems S on S.iItemId = E.iItemId and S.iSubItemId = E.iSubItemId
left join TblSIRoomsNames T on T.iItemId = E.iItemId and T.iSubItemId = E.iSubItemId and T.iRoomId = E.iRoomId
left join tblJoins J3_POwner on J3_POwner.iItemId = E.iItemId and J3_POwner.iJoinType = 3 and J3_POwner.iRightId = E.iRoomId and ifnull(J3_POwner.bActive, 1) = 1
WHERE (E.iItemId = @iItemId or (@bHeadOffice = 1 and E.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and date(E.dtValue) between '@dtStart' and '@dtEnd'
GROUP BY E.iExpenseId, ET.sDesc, ET.iExpenseType
ORDER BY ET.sDesc
