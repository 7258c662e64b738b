
~
/* 1 */
SELECT WS.iItemId, WS.iLineId, WS.iWorkerId, WS.dtStart, WS.dtEnd
FROM WorkersScheduler WS
WHERE WS.iItemId = @iItemId and WS.iWorkerId = @iWorkerId and ifnull(WS.bActive, 1) = 1 and WS.dtStart < '@dtEnd' and WS.dtEnd > '@dtStart'
ORDER BY WS.dtStart
~
~
/* 3 */
SELECT WS.iItemId, WS.iLineId, WS.iWorkerId, W.sName, WS.dtStart, WS.dtEnd
FROM WorkersScheduler WS left join ServiceWorkers W on W.iItemId = WS.iItemId and W.iWorkerId = WS.iWorkerId
WHERE (WS.iItemId = @iItemId or (@bHeadOffice = 1 and WS.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and ifnull(WS.bActive, 1) = 1 and (@iWorkerId = 0 or WS.iWorkerId = @iWorkerId) and date(WS.dtStart) <= '@dtEnd' and date(WS.dtEnd) >= '@dtStart'
ORDER BY W.sName, WS.iWorkerId, WS.dtStart
~
/* 4 */
SELECT WS.iItemId, WS.iLineId, WS.iWorkerId, W.sName, WS.dtStart, WS.dtEnd
FROM WorkersScheduler WS left join ServiceWorkers W on W.iItemId = WS.iItemId and W.iWorkerId = WS.iWorkerId
WHERE (WS.iItemId = @iItemId or WS.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId)) and ifnull(WS.bActive, 1) = 1 and (@iWorkerId = 0 or WS.iWorkerId = @iWorkerId) and WS.dtStart < '@dtEnd' and WS.dtEnd > '@dtStart'
ORDER BY WS.dtStart, W.sName
~
/* 5 */
SELECT WS.iItemId, WS.iLineId, WS.iWorkerId, WS.dtStart, WS.dtEnd
FROM WorkersScheduler WS
WHERE WS.iItemId = @iItemId and ifnull(WS.bActive, 1) = 1 and WS.dtStart <= '@dtEnd' and WS.dtEnd >= '@dtStart'
ORDER BY WS.iWorkerId, WS.dtStart
