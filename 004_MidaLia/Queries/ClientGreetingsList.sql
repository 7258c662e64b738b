
~
/* 1 */
SELECT O.iItemId, C.iClientId as iId, C.sFullName, C.sEMailAdd as sEmailAdd, ifnull(C.iLang, 0) as iLang, 0 as iEmailType, 0 as iSubItemId, 0 as iAgentId
FROM Orders O inner join Reservations R on R.iItemId = O.iItemId and R.iOrderId = O.iOrderId and R.iLineType = O.iLineType
inner join Clients C on C.iItemId = ifnull(O.iParentItemId, O.iItemId) and C.iClientId = O.iClientId
WHERE (O.iItemId = @iItemId or (@bHeadOffice = 1 and O.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and O.iOrderId > 0 and ifnull(O.iStatus, 1) > 0 and ifnull(O.bWelcomeMail, 0) = 0 and date(O.dtStart) = date('@dtDate', '+@iDaysTerm_0 day') and R.iLineId = (select min(R2.iLineId) from Reservations R2 where R2.iItemId = O.iItemId and R2.iOrderId = O.iOrderId and R2.iLineType = O.iLineType) and ifnull(C.bActive, 1) = 1 and ifnull(C.bBlackList, 0) = 0 and ifnull(C.bNoNewsLetter, 0) = 0 and ifnull(C.sEMailAdd, '') <> ''
UNION
SELECT O.iItemId, C.iClientId as iId, C.sFullName, C.sEMailAdd as sEmailAdd, ifnull(C.iLang, 0) as iLang, 0 as iEmailType, 0 as iSubItemId, 0 as iAgentId
FROM Orders O inner join Reservations R on R.iItemId = O.iItemId and R.iOrderId = O.iOrderId and R.iLineType = O.iLineType
inner join Clients C on C.iItemId = ifnull(O.iParentItemId, O.iItemId) and C.iClientId = O.iClientId
WHERE (O.iItemId = @iItemId or (@bHeadOffice = 1 and O.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and O.iOrderId > 0 and ifnull(O.iStatus, 1) > 0 and ifnull(O.bWelcomeMail, 0) = 0 and date(O.dtCreated) = '@dtDate' and date(O.dtStart) > '@dtDate' and date(O.dtStart) < date('@dtDate', '+@iDaysTerm_0_Esh day') and R.iLineId = (select min(R2.iLineId) from Reservations R2 where R2.iItemId = O.iItemId and R2.iOrderId = O.iOrderId and R2.iLineType = O.iLineType) and ifnull(C.bActive, 1) = 1 and ifnull(C.bBlackList, 0) = 0 and ifnull(C.bNoNewsLetter, 0) = 0 and ifnull(C.sEMailAdd, '') <> ''
~
/* 2 */
SELECT O.iItemId, C.iClientId as iId, C.sFullName, C.sEMailAdd as sEmailAdd, ifnull(C.iLang, 0) as iLang, 1 as iEmailType, 0 as iSubItemId, 0 as iAgentId
FROM Orders O inner join Clients C on C.iItemId = ifnull(O.iParentItemId, O.iItemId) and C.iClientId = O.iClientId
WHERE (O.iItemId = @iItemId or (@bHeadOffice = 1 and O.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and O.iOrderId > 0 and ifnull(O.iStatus, 1) > 0 and ifnull(O.bByeByeMail, 0) = 0 and date(O.dtEnd) = date('@dtDate', '-@iDaysTerm_1 day') and ifnull(C.bActive, 1) = 1 and ifnull(C.bBlackList, 0) = 0 and ifnull(C.bNoNewsLetter, 0) = 0 and ifnull(C.sEMailAdd, '') <> ''
~
/* 3 */
SELECT C.iItemId, C.iClientId as iId, C.sFullName, C.sEMailAdd as sEmailAdd, ifnull(C.iLang, 0) as iLang, 2 as iEmailType, 0 as iSubItemId, 0 as iAgentId
FROM Clients C
WHERE (C.iItemId = @iItemId or C.iItemId = (select I.iParentItemId from Items I where I.iItemId = @iItemId)) and strftime('%m-%d', C.dtBirth) = strftime('%m-%d', date('@dtDate', '+@iDaysTerm_2 day')) and ifnull(C.dtBirthMail, '2000-01-01') < date('@dtDate', '-300 day') and ifnull(C.bActive, 1) = 1 and ifnull(C.bBlackList, 0) = 0 and ifnull(C.bNoNewsLetter, 0) = 0 and ifnull(C.sEMailAdd, '') <> ''
~
/* 4 */
SELECT C.iItemId, C.iClientId as iId, C.sFullName, C.sEMailAdd as sEmailAdd, ifnull(C.iLang, 0) as iLang, 3 as iEmailType, 0 as iSubItemId, 0 as iAgentId
FROM Clients C
WHERE (C.iItemId = @iItemId or C.iItemId = (select I.iParentItemId from Items I where I.iItemId = @iItemId)) and ifnull(C.dtHolidayMail, '2000-01-01') < date('@dtDate', '-@iDaysTerm_3 day', '-200 day') and ifnull(C.bActive, 1) = 1 and ifnull(C.bBlackList, 0) = 0 and ifnull(C.bNoNewsLetter, 0) = 0 and ifnull(C.sEMailAdd, '') <> ''
~
/* 5 */
SELECT C.iItemId, C.iClientId as iId, C.sFullName, C.sEMailAdd as sEmailAdd, ifnull(C.iLang, 0) as iLang, 4 as iEmailType, 0 as iSubItemId, 0 as iAgentId
FROM Clients C
WHERE (C.iItemId = @iItemId or C.iItemId = (select I.iParentItemId from Items I where I.iItemId = @iItemId)) and ifnull(C.dtHolidayMail, '2000-01-01') < date('@dtDate', '-@iDaysTerm_4 day', '-100 day') and ifnull(C.bActive, 1) = 1 and ifnull(C.bBlackList, 0) = 0 and ifnull(C.bNoNewsLetter, 0) = 0 and ifnull(C.sEMailAdd, '') <> ''
~
/* 6 */
SELECT C.iItemId, C.iClientId as iId, C.sFullName, C.sEMailAdd as sEmailAdd, ifnull(C.iLang, 0) as iLang, 5 as iEmailType, 0 as iSubItemId, 0 as iAgentId
FROM Clients C
WHERE (C.iItemId = @iItemId or C.iItemId = (select I.iParentItemId from Items I where I.iItemId = @iItemId)) and ifnull(C.bFreeTextMail, 0) = 1 and ifnull(C.dtLast_FreeTextMail, '2000-01-01') < date('@dtDate', '-@iDaysTerm_5 day') and ifnull(C.bActive, 1) = 1 and ifnull(C.bBlackList, 0) = 0 and ifnull(C.bNoNewsLetter, 0) = 0 and ifnull(C.sEMailAdd, '') <> ''
~
/* 7 */
SELECT C.iItemId, C.iClientId as iId, C.sFullName, C.sEMailAdd as sEmailAdd, ifnull(C.iLang, 0) as iLang, 6 as iEmailType, 0 as iSubItemId, 0 as iAgentId
FROM Clients C
WHERE (C.iItemId = @iItemId or C.iItemId = (select I.iParentItemId from Items I where I.iItemId = @iItemId)) and strftime('%m-%d', C.dtMarriage) = strftime('%m-%d', date('@dtDate', '+@iDaysTerm_6 day')) and ifnull(C.dtMarriageMail, '2000-01-01') < date('@dtDate', '-300 day') and ifnull(C.bActive, 1) = 1 and ifnull(C.bBlackList, 0) = 0 and ifnull(C.bNoNewsLetter, 0) = 0 and ifnull(C.sEMailAdd, '') <> ''
