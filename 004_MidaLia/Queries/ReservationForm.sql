
~
~
~
~
/* 4 */
SELECT R.iSubItemId, ifnull(SL.sName, S.sName) as sSubItemName, count(R.iLineId) as iRooms, sum(ifnull(R.iAdults, 0)) as iAdults, sum(ifnull(R.iChilds, 0)) as iChilds, sum(ifnull(R.iInfants, 0)) as iInfants, sum(ifnull(R.cPrice, 0)) as cPrice
FROM Reservations R left join SubItems S on S.iItemId = R.iItemId and S.iSubItemId = R.iSubItemId
left join SubItemsLang SL on SL.iItemId = R.iItemId and SL.iSubItemId = R.iSubItemId and SL.iLang = @iLang
WHERE R.iItemId = @iItemId and R.iOrderId = @iOrderId and R.iLineType = @iLineType
GROUP BY R.iSubItemId, SL.sName, S.sName
~
~
~
~
/* 8 */
SELECT I.iItemId, ifnull(L.sName, I.sName) as sItemName, I.sName as sItemName_1, ifnull(L.sCityName, I.sCityName) as sCityName, I.sTel1, I.sTel2, I.sFax, I.sEmailAdd, I.sWebSite, I.sAddress
FROM Items I left join ItemsLang L on L.iItemId = I.iItemId and L.iLang = @iLang
WHERE I.iItemId = @iItemId
~
/* 9 */
SELECT B.iItemId, B.iItemBranchId, B.sName as sItemName, ifnull(B.sItemName_1, B.sName) as sItemName_1, B.sCityName, B.sTel1, B.sTel2, B.sFax, I.sEmailAdd
FROM ItemBranches B left join Items I on I.iItemId = B.iItemId
WHERE B.iItemId = @iItemId and B.iItemBranchId = @iItemBranchId
