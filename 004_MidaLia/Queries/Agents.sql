/* 0: orders, nights, price and commission per agent, for orders starting in the range */
SELECT O.iAgentId, ifnull(C.sFullName, '') as sAgentName, count(O.iOrderId) as iOrders, sum(ifnull(O.iNights, 0)) as iNights, sum(ifnull(O.cPrice, 0)) as cPrice, sum(ifnull(O.cAgent, 0)) as cAgent
FROM Orders O left join Agents A on A.iItemId = @iRealParentItemId and A.iAgentId = O.iAgentId
left join Clients C on C.iItemId = @iRealParentItemId and C.iClientId = A.iClientId
WHERE (O.iItemId = @iItemId or (@bHeadOffice = 1 and O.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and ifnull(O.iStatus, 1) > 0 and O.iLineType = 0 and ifnull(O.iAgentId, 0) > 0 and date(O.dtStart) >= date(@dtStart) and date(O.dtStart) < date(@dtEnd)
GROUP BY O.iAgentId, ifnull(C.sFullName, '')
ORDER BY 5 desc
