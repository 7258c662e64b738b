
/* 0 */
SELECT C.iClientId, C.sFullName, C.sTel1, C.sTel2, C.sEMailAdd, C.sAddress, C.sID
FROM Clients C
WHERE (C.iItemId = @iItemId or C.iItemId = (select I.iParentItemId from Items I where I.iItemId = @iItemId))
and (C.sFullName like @sFindWord or C.sTel1 like @sFindWord or C.sTel2 like @sFindWord or C.sEMailAdd like @sFindWord or C.sID like @sFindWord or cast(C.iClientId as text) like @sFindWord)
ORDER BY C.sFullName
~
~
~
/* 3 */
SELECT C.iClientId, C.sFullName, C.sTel1, C.sTel2, C.sFax, C.sEMailAdd, C.sAddress, C.sAddress2, C.sZipCode
FROM Clients C
WHERE (C.iItemId = @iItemId or C.iItemId = (select I.iParentItemId from Items I where I.iItemId = @iItemId)) and C.sFullName like '%@sName%'
ORDER BY C.sFullName
~
/* 4 */
SELECT C.iClientId, C.sFullName, C.sTel1, C.sTel2, C.sFax, C.sEMailAdd, C.sAddress, C.sAddress2, C.sZipCode
FROM Clients C
WHERE (C.iItemId = @iItemId or C.iItemId = (select I.iParentItemId from Items I where I.iItemId = @iItemId)) and C.sFullName like '%@sName1%' and C.sFullName like '%@sName2%'
ORDER BY C.sFullName
~
~
~
/* 7 */
SELECT iExtraId, sDesc, cPrice, sBarcode
FROM ItemExtrasPriceList
WHERE iItemId = @iItemId and (sDesc like @sFindWord or sBarcode like @sFindWord or cast(iExtraId as text) like @sFindWord)
ORDER BY iSort, sDesc
~
~
~
~
/* 11 */
SELECT T.sRoomName || '^' || T.iSubItemId || '^' || T.iRoomId as sRetVal, T.sRoomName, S.sName as sSubItemName
FROM TblSIRoomsNames T inner join SubItems S on S.iItemId = T.iItemId and S.iSubItemId = T.iSubItemId
WHERE T.iItemId = @iItemId and (T.sRoomName like @sFindWord or S.sName like @sFindWord)
ORDER BY T.iSort, T.sRoomName
~
~
~
/* 14 */
SELECT T.iStatusId, T.sDesc
FROM tblStatus T
WHERE (T.iItemId = @iItemId or (@bHeadOffice = 1 and T.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and T.sTblName = 'RoomsGroup' and ifnull(T.bDeleted, 0) = 0 and T.sDesc like @sFindWord
ORDER BY T.sDesc
