/* 0: a client's inquiry lines whose next action falls in the range */
SELECT L.iItemId, L.iHeaderLineId, L.iLineId, L.dtStatus, L.iStatus, L.dtNextStatus, L.iNextStatus, L.iClerkId, L.sSummary
FROM MarketingLines L inner join MarketingHeader H on H.iItemId = L.iItemId and H.iLineId = L.iHeaderLineId
WHERE L.iItemId = @iItemId and (@iClientId = 0 or H.iClientId = @iClientId) and date(L.dtNextStatus) >= date(@dtStart) and date(L.dtNextStatus) < date(@dtEnd)
ORDER BY L.dtNextStatus
