
~
/* 1 */
SELECT O.iItemId, O.iOrderId, C.iClientId, ifnull(O.iParentItemId, O.iItemId) as iParentItemId, ifnull(O.iAgentId, 0) as iAgentId,
ifnull(C.sFullName, '') as sFullName, ifnull(C.iLang, 0) as iLang, ifnull(C.sEMailAdd, '') as sEmailAdd, '' as sTel, ifnull(C.sTel1, '') as sTel1, ifnull(C.sTel2, '') as sTel2, 0 as bShowMail, 0 as bShowSMS,
case when ifnull(O.bWelcomeMail, 0) = 0 and @bUseMail = 1 then 1 else 0 end as bWelcomeMail, case when ifnull(O.bWelcomeSMS, 0) = 0 and @bUseSMS = 1 then 1 else 0 end as bWelcomeSMS
FROM Orders O 
left join Clients C on C.iItemId = ifnull(O.iParentItemId, O.iItemId) and C.iClientId = O.iClientId
WHERE (O.iItemId = @iItemId or (@bHeadOffice = 1 and O.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and O.iOrderId > 0 and ifnull(O.iStatus, 1) > 0 and ifnull(C.bActive, 1) = 1 and ifnull(C.bBlackList, 0) = 0 and (date(O.dtStart) = date('@dtDate', '+@iDaysTerm_0 day') or date(O.dtStart) = date('@dtDate', '+@iSMSDaysTerm_0 day'))
UNION
SELECT O.iItemId, O.iOrderId, C.iClientId, ifnull(O.iParentItemId, O.iItemId) as iParentItemId, ifnull(O.iAgentId, 0) as iAgentId,
ifnull(C.sFullName, '') as sFullName, ifnull(C.iLang, 0) as iLang, ifnull(C.sEMailAdd, '') as sEmailAdd, '' as sTel, ifnull(C.sTel1, '') as sTel1, ifnull(C.sTel2, '') as sTel2, 0 as bShowMail, 0 as bShowSMS,
case when ifnull(O.bWelcomeMail, 0) = 0 and @bUseMail = 1 then 1 else 0 end as bWelcomeMail, case when ifnull(O.bWelcomeSMS, 0) = 0 and @bUseSMS = 1 then 1 else 0 end as bWelcomeSMS
FROM Orders O 
left join Clients C on C.iItemId = ifnull(O.iParentItemId, O.iItemId) and C.iClientId = O.iClientId
WHERE (O.iItemId = @iItemId or (@bHeadOffice = 1 and O.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and O.iOrderId > 0 and ifnull(O.iStatus, 1) > 0 and ifnull(C.bActive, 1) = 1 and ifnull(C.bBlackList, 0) = 0 and date(O.dtCreated) = '@dtDate' and date(O.dtStart) <= date('@dtDate', '+@iDaysTerm_0_Esh day')
~
/* 2 */
SELECT O.iItemId, O.iOrderId, C.iClientId, ifnull(O.iParentItemId, O.iItemId) as iParentItemId, ifnull(O.iAgentId, 0) as iAgentId,
ifnull(C.sFullName, '') as sFullName, ifnull(C.iLang, 0) as iLang, ifnull(C.sEMailAdd, '') as sEmailAdd, '' as sTel, ifnull(C.sTel1, '') as sTel1, ifnull(C.sTel2, '') as sTel2, 0 as bShowMail, 0 as bShowSMS,
case when ifnull(O.bByeByeMail, 0) = 0 and @bUseMail = 1 then 1 else 0 end as bByeByeMail, case when ifnull(O.bByeByeSMS, 0) = 0 and @bUseSMS = 1 then 1 else 0 end as bByeByeSMS
FROM Orders O 
left join Clients C on C.iItemId = ifnull(O.iParentItemId, O.iItemId) and C.iClientId = O.iClientId
WHERE (O.iItemId = @iItemId or (@bHeadOffice = 1 and O.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and O.iOrderId > 0 and ifnull(O.iStatus, 1) > 0 and ifnull(C.bActive, 1) = 1 and ifnull(C.bBlackList, 0) = 0 and date(O.dtEnd) = date('@dtDate', '-@iDaysTerm_1 day')
UNION
SELECT O.iItemId, O.iOrderId, C.iClientId, ifnull(O.iParentItemId, O.iItemId) as iParentItemId, ifnull(O.iAgentId, 0) as iAgentId,
ifnull(C.sFullName, '') as sFullName, ifnull(C.iLang, 0) as iLang, ifnull(C.sEMailAdd, '') as sEmailAdd, '' as sTel, ifnull(C.sTel1, '') as sTel1, ifnull(C.sTel2, '') as sTel2, 0 as bShowMail, 0 as bShowSMS,
case when ifnull(O.bByeByeMail, 0) = 0 and @bUseMail = 1 then 1 else 0 end as bByeByeMail, case when ifnull(O.bByeByeSMS, 0) = 0 and @bUseSMS = 1 then 1 else 0 end as bByeByeSMS
FROM Orders O 
left join Clients C on C.iItemId = ifnull(O.iParentItemId, O.iItemId) and C.iClientId = O.iClientId
WHERE (O.iItemId = @iItemId or (@bHeadOffice = 1 and O.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and O.iOrderId > 0 and ifnull(O.iStatus, 1) > 0 and ifnull(C.bActive, 1) = 1 and ifnull(C.bBlackList, 0) = 0 and date(O.dtEnd) = date('@dtDate', '-@iSMSDaysTerm_1 day')
~
/* 3 */
SELECT C.iItemId, 0 as iOrderId, C.iClientId, C.iItemId as iParentItemId, ifnull(C.iAgentId, 0) as iAgentId,
ifnull(C.sFullName, '') as sFullName, ifnull(C.iLang, 0) as iLang, ifnull(C.sEMailAdd, '') as sEmailAdd, '' as sTel, ifnull(C.sTel1, '') as sTel1, ifnull(C.sTel2, '') as sTel2, 0 as bShowMail, 0 as bShowSMS,
@bUseMail = 1 as bMail, @bUseSMS = 1 as bSMS
FROM Clients C
WHERE (C.iItemId = @iItemId or C.iItemId = (select I.iParentItemId from Items I where I.iItemId = @iItemId)) and ifnull(C.bActive, 1) = 1 and ifnull(C.bBlackList, 0) = 0 and ifnull(C.bNoNewsLetter, 0) = 0 and strftime('%m-%d', C.dtBirth) in (strftime('%m-%d', date('@dtDate', '+@iDaysTerm_2 day')), strftime('%m-%d', date('@dtDate', '+@iSMSDaysTerm_2 day'))) and ifnull(C.dtBirthMail, '2000-01-01') < date('@dtDate', '-300 day')
~
/* 4 */
SELECT C.iItemId, 0 as iOrderId, C.iClientId, C.iItemId as iParentItemId, ifnull(C.iAgentId, 0) as iAgentId,
ifnull(C.sFullName, '') as sFullName, ifnull(C.iLang, 0) as iLang, ifnull(C.sEMailAdd, '') as sEmailAdd, '' as sTel, ifnull(C.sTel1, '') as sTel1, ifnull(C.sTel2, '') as sTel2, 0 as bShowMail, 0 as bShowSMS
FROM Clients C
WHERE (C.iItemId = @iItemId or C.iItemId = (select I.iParentItemId from Items I where I.iItemId = @iItemId)) and ifnull(C.bActive, 1) = 1 and ifnull(C.bBlackList, 0) = 0 and ifnull(C.bNoNewsLetter, 0) = 0 and ifnull(C.dtHolidayMail, '2000-01-01') < date('@dtDate', '-@iDaysTerm_3 day', '-200 day')
~
/* 5 */
SELECT C.iItemId, 0 as iOrderId, C.iClientId, C.iItemId as iParentItemId, ifnull(C.iAgentId, 0) as iAgentId,
ifnull(C.sFullName, '') as sFullName, ifnull(C.iLang, 0) as iLang, ifnull(C.sEMailAdd, '') as sEmailAdd, '' as sTel, ifnull(C.sTel1, '') as sTel1, ifnull(C.sTel2, '') as sTel2, 0 as bShowMail, 0 as bShowSMS
FROM Clients C
WHERE (C.iItemId = @iItemId or C.iItemId = (select I.iParentItemId from Items I where I.iItemId = @iItemId)) and ifnull(C.bActive, 1) = 1 and ifnull(C.bBlackList, 0) = 0 and ifnull(C.bNoNewsLetter, 0) = 0 and ifnull(C.dtHolidayMail, '2000-01-01') < date('@dtDate', '-@iDaysTerm_4 day', '-100 day')
~
/* 6 */
SELECT C.iItemId, 0 as iOrderId, C.iClientId, C.iItemId as iParentItemId, ifnull(C.iAgentId, 0) as iAgentId,
ifnull(C.sFullName, '') as sFullName, ifnull(C.iLang, 0) as iLang, ifnull(C.sEMailAdd, '') as sEmailAdd, '' as sTel, ifnull(C.sTel1, '') as sTel1, ifnull(C.sTel2, '') as sTel2, 0 as bShowMail, 0 as bShowSMS
FROM Clients C
WHERE (C.iItemId = @iItemId or C.iItemId = (select I.iParentItemId from Items I where I.iItemId = @iItemId)) and ifnull(C.bActive, 1) = 1 and ifnull(C.bBlackList, 0) = 0 and ifnull(C.bNoNewsLetter, 0) = 0 and ifnull(C.bFreeTextMail, 0) = 1 and ifnull(C.dtLast_FreeTextMail, '2000-01-01') < date('@dtDate', '-@iDaysTerm_5 day')
~
/* 7 */
SELECT C.iItemId, 0 as iOrderId, C.iClientId, C.iItemId as iParentItemId, ifnull(C.iAgentId, 0) as iAgentId,
ifnull(C.sFullName, '') as sFullName, ifnull(C.iLang, 0) as iLang, ifnull(C.sEMailAdd, '') as sEmailAdd, '' as sTel, ifnull(C.sTel1, '') as sTel1, ifnull(C.sTel2, '') as sTel2, 0 as bShowMail, 0 as bShowSMS,
@bUseMail = 1 as bMail, @bUseSMS = 1 as bSMS
FROM Clients C
WHERE (C.iItemId = @iItemId or C.iItemId = (select I.iParentItemId from Items I where I.iItemId = @iItemId)) and ifnull(C.bActive, 1) = 1 and ifnull(C.bBlackList, 0) = 0 and ifnull(C.bNoNewsLetter, 0) = 0 and strftime('%m-%d', C.dtMarriage) in (strftime('%m-%d', date('@dtDate', '+@iDaysTerm_6 day')), strftime('%m-%d', date('@dtDate', '+@iSMSDaysTerm_6 day'))) and ifnull(C.dtMarriageMail, '2000-01-01') < date('@dtDate', '-300 day')
~
/* 8 */
SELECT ACT.iItemId, O.iOrderId, C.iClientId, ifnull(O.iParentItemId, O.iItemId) as iParentItemId, ifnull(O.iAgentId, 0) as iAgentId,
ifnull(C.sFullName, '') as sFullName, ifnull(C.iLang, 0) as iLang, ifnull(C.sEMailAdd, '') as sEmailAdd, '' as sTel, ifnull(C.sTel1, '') as sTel1, ifnull(C.sTel2, '') as sTel2, 0 as bShowMail, 0 as bShowSMS,
ACT.iAddsLineId, ACT.iIndex, ACT.dtStart
FROM Activities ACT inner join Adds A on A.iItemId = ACT.iItemId and A.iLineId = ACT.iAddsLineId
inner join Orders O on O.iItemId = A.iItemId and O.iOrderId = A.iOrderId and O.iLineType = A.iLineType
left join Clients C on C.iItemId = ifnull(O.iParentItemId, O.iItemId) and C.iClientId = O.iClientId
WHERE (ACT.iItemId = @iItemId or (@bHeadOffice = 1 and ACT.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and ifnull(ACT.iStatus, 1) > 0 and ifnull(ACT.bSMS, 0) = 0 and ifnull(C.bActive, 1) = 1 and ifnull(C.bBlackList, 0) = 0
and substr(ACT.dtStart, 1, 16) >= '@dtStartAct' and ACT.dtStart < datetime('@dtStartAct', '+@iSMSDaysTerm_7 hour')
