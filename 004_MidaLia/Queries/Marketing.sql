
~
~
/* 2 */
UPDATE MarketingHeader SET dtTmpMarketingLinesStatus = NULL^SELECT ML.iItemId, ML.iHeaderLineId, max(ML.dtStatus) as dtStatus
FROM MarketingLines ML
WHERE ML.iItemId = @iItemId and date(ML.dtStatus) between '@dtStart' and '@dtEnd'
GROUP BY ML.iItemId, ML.iHeaderLineId^SELECT MH.iAdvertiserId, ifnull(A.sDesc, '') as sAdvertiser, count(MH.iLineId) as iConnections
FROM MarketingHeader MH left join Advertisers A on A.iItemId = MH.iItemId and A.iAdvertiserId = MH.iAdvertiserId
WHERE (MH.iItemId = @iItemId or (@bHeadOffice = 1 and MH.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and ifnull(MH.bDeleted, 0) = 0 and date(MH.dtTmpMarketingLinesStatus) between '@dtStart' and '@dtEnd'
GROUP BY MH.iAdvertiserId, A.sDesc;SELECT MH.iAdvertiserId, ifnull(MH.iMarketingStatus, 0) as iMarketingStatus, count(MH.iLineId) as iConnections
FROM MarketingHeader MH
WHERE (MH.iItemId = @iItemId or (@bHeadOffice = 1 and MH.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and ifnull(MH.bDeleted, 0) = 0 and date(MH.dtTmpMarketingLinesStatus) between '@dtStart' and '@dtEnd'
GROUP BY MH.iAdvertiserId, ifnull(MH.iMarketingStatus, 0)
~
/* 3: the inquiries with a step in the range, per inquiry status (CStatRpts.xmlRptMarketingMgr) */
SELECT 1 as bMarketing, MH.iItemId, ifnull(MH.iMarketingStatus, 0) as iStatus, ifnull(S.sDesc, '') as sDesc, count(MH.iLineId) as iCount
FROM MarketingHeader MH left join tblStatus S on S.iItemId = MH.iItemId and S.sTblName = 'MarketingHeader' and S.iStatusId = MH.iMarketingStatus
WHERE (MH.iItemId = @iItemId or (@bHeadOffice = 1 and MH.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and ifnull(MH.bDeleted, 0) = 0
and exists (select 1 from MarketingLines ML where ML.iItemId = MH.iItemId and ML.iHeaderLineId = MH.iLineId and date(ML.dtStatus) between '@dtStart' and '@dtEnd')
GROUP BY MH.iItemId, ifnull(MH.iMarketingStatus, 0), S.sDesc
ORDER BY MH.iItemId, 3
~
~
/* 5: the same per clerk, by clerk (CStatRpts.xmlRptMarketingMgr) */
SELECT ifnull(MH.iClerkId, 0) as iClerkId, ifnull(U.sFullName, '') as sClerkName, 1 as bMarketing, MH.iItemId, ifnull(MH.iMarketingStatus, 0) as iStatus, ifnull(S.sDesc, '') as sDesc, count(MH.iLineId) as iCount
FROM MarketingHeader MH left join tblStatus S on S.iItemId = MH.iItemId and S.sTblName = 'MarketingHeader' and S.iStatusId = MH.iMarketingStatus
left join Users U on U.iUserId = MH.iClerkId and U.iItemId = (select case when ifnull(I.iParentItemId, 0) > 0 then I.iParentItemId else I.iItemId end from Items I where I.iItemId = MH.iItemId)
WHERE (MH.iItemId = @iItemId or (@bHeadOffice = 1 and MH.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and ifnull(MH.bDeleted, 0) = 0
and exists (select 1 from MarketingLines ML where ML.iItemId = MH.iItemId and ML.iHeaderLineId = MH.iLineId and date(ML.dtStatus) between '@dtStart' and '@dtEnd')
GROUP BY ifnull(MH.iClerkId, 0), U.sFullName, MH.iItemId, ifnull(MH.iMarketingStatus, 0), S.sDesc
ORDER BY 1, MH.iItemId, 5
~
/* 6 */
SELECT cast(O.iLineType as text) as sDesc, count(*) as iCount
FROM Orders O
WHERE (O.iItemId = @iItemId or (@bHeadOffice = 1 and O.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and O.iOrderId > 0 and (@iClerkId = 0 or O.iClerkId = @iClerkId) and date(O.dtCreated) between '@dtStart' and '@dtEnd'
GROUP BY O.iLineType
UNION ALL
SELECT '-11' as sDesc, count(*) as iCount
FROM Orders O
WHERE (O.iItemId = @iItemId or (@bHeadOffice = 1 and O.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and O.iOrderId > 0 and O.iLineType = 0 and (@iClerkId = 0 or O.iClerkId = @iClerkId) and date(O.dtCreated) between '@dtStart' and '@dtEnd'
and exists (select 1 from Orders Q where Q.iItemId = O.iItemId and Q.iOrderId = O.iOrderId and Q.iLineType = 1)
~
~
~
/* 9 */
SELECT MH.iItemId, MH.iLineId, MH.iClientId, ifnull(MH.iMarketingStatus, 0) as iStatus, MH.iAdvertiserId, MH.iClerkId, MH.sDesc
FROM MarketingHeader MH inner join MarketingLines ML on ML.iItemId = MH.iItemId and ML.iHeaderLineId = MH.iLineId
WHERE MH.iItemId = @iItemId and ML.iLineId = @iLineId
