/* 0: mails sent in the range */
SELECT M.iItemId, M.dtCreated, M.sEmailAdd, M.iEmailType, M.iStatus, ifnull(C.sFullName, '') as sFullName, M.iUserId
FROM MailsLog M left join Clients C on C.iItemId = @iRealParentItemId and C.iClientId = M.iClientId
WHERE (M.iItemId = @iItemId or M.iItemId = @iRealParentItemId) and date(M.dtCreated) >= date(@dtStart) and date(M.dtCreated) < date(@dtEnd)
ORDER BY M.dtCreated
