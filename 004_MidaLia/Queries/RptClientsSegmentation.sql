
/* 0 */
SELECT ifnull(C.iLang, 0) as iLang, count(*) as iCount
FROM Clients C
WHERE (C.iItemId = @iItemId or C.iItemId = (select I.iParentItemId from Items I where I.iItemId = @iItemId)) and ifnull(C.bActive, 1) = 1
GROUP BY ifnull(C.iLang, 0)
~
/* 1 */
SELECT T.iStatusId, T.sDesc
FROM ClientStatusTypes T
WHERE T.iItemId = @iItemId or T.iItemId = (select I.iParentItemId from Items I where I.iItemId = @iItemId)
ORDER BY T.iStatusId
~
/* 2 */
SELECT count(*) as iCount
FROM Clients C
WHERE (C.iItemId = @iItemId or C.iItemId = (select I.iParentItemId from Items I where I.iItemId = @iItemId)) and ifnull(C.bActive, 1) = 1 and C.iStatus = @iStatus
~
/* 3: the clients with no status */
SELECT count(*) as iCount
FROM Clients C
WHERE (C.iItemId = @iItemId or C.iItemId = (select I.iParentItemId from Items I where I.iItemId = @iItemId)) and ifnull(C.bActive, 1) = 1 and ifnull(C.iStatus, 0) = 0
