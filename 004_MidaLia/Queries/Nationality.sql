/* 0: orders, guests and nights by the client's country, for orders starting in the range */
SELECT ifnull(CN.sDesc, '') as sCountry, count(O.iOrderId) as iOrders, sum(ifnull(O.iAdults, 0) + ifnull(O.iChilds, 0)) as iGuests, sum(ifnull(O.iNights, 0)) as iNights
FROM Orders O left join Clients C on C.iItemId = ifnull(nullif(O.iParentItemId, 0), O.iItemId) and C.iClientId = O.iClientId
left join Countries CN on CN.iCountryId = C.iCountryId and CN.iLang = @iLang
WHERE (O.iItemId = @iItemId or (@bHeadOffice = 1 and O.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and ifnull(O.iStatus, 1) > 0 and O.iLineType = 0 and date(O.dtStart) >= date(@dtStart) and date(O.dtStart) < date(@dtEnd)
GROUP BY ifnull(CN.sDesc, '')
ORDER BY 2 desc
