
~
/* 1 */
SELECT C.iClientId, C.sFullName, C.sTel1, C.sTel2, C.sEMailAdd, C.sAddress, C.dtBirth, C.dtMarriage, C.iLang, C.iStatus
FROM Clients C
WHERE C.iItemId = @iParentItemId and ifnull(C.bActive, 1) = 1 and strftime('%m', C.dtBirth) = strftime('%m', '@dtDate')
ORDER BY strftime('%d', C.dtBirth), C.sFullName
~
/* 2 */
SELECT C.iClientId, C.sFullName, C.sTel1, C.sTel2, C.sEMailAdd, C.sAddress, C.dtBirth, C.dtMarriage, C.iLang, C.iStatus
FROM Clients C
WHERE C.iItemId = @iParentItemId and ifnull(C.bActive, 1) = 1 and strftime('%m', C.dtMarriage) = strftime('%m', '@dtDate')
ORDER BY strftime('%d', C.dtMarriage), C.sFullName
~
/* 3 */
SELECT DISTINCT C.iClientId, C.sFullName, C.sTel1, C.sTel2, C.sEMailAdd, C.sAddress, C.dtBirth, C.dtMarriage, C.iLang, C.iStatus
FROM Clients C inner join Orders O on O.iClientId = C.iClientId and ifnull(O.iParentItemId, O.iItemId) = C.iItemId
WHERE C.iItemId = @iParentItemId and O.iItemId = @iItemId and O.iOrderId > 0 and ifnull(O.iStatus, 1) > 0 and date(O.dtStart) <= '@dtEnd' and date(O.dtEnd) >= '@dtStart'
ORDER BY C.sFullName
~
/* 4 */
SELECT C.iClientId, C.sFullName, C.sTel1, C.sTel2, C.sEMailAdd, C.sAddress, C.dtBirth, C.dtMarriage, C.iLang, C.iStatus, C.dtCreated
FROM Clients C
WHERE C.iItemId = @iParentItemId and date(C.dtCreated) between '@dtStart' and '@dtEnd'
ORDER BY C.dtCreated
~
/* 5 */
SELECT C.iClientId, C.sFullName, C.sTel1, C.sTel2, C.sEMailAdd, C.sAddress, C.dtBirth, C.dtMarriage, C.iLang, C.iStatus
FROM Clients C
WHERE C.iItemId = @iParentItemId and ifnull(C.bActive, 1) = 1
and not exists (select 1 from Orders O where O.iClientId = C.iClientId and O.iItemId = @iItemId and date(O.dtStart) between '@dtStart' and '@dtEnd')
ORDER BY C.sFullName
~
~
~
~
~
/* 10 */
SELECT O.iClientId, max(case when O.dtEnd is null then O.dtStart else O.dtEnd end) as dtMaxEnd
FROM Orders O
WHERE O.iItemId = @iItemId and O.iOrderId > 0 and O.iClientId > 0 and ifnull(O.iStatus, 1) > 0 and O.dtRepl >= '@dtDate'
GROUP BY O.iClientId
