
/* 0 */
SELECT CT.iCleanId, CT.sDesc, CT.sShortDesc, ifnull(cast(strftime('%H', RCT.dTime) as real) + cast(strftime('%M', RCT.dTime) as real) / 60, 0) as dTime
FROM CleaningsManual CM inner join CleanTypes CT on CT.iItemId = CM.iItemId and CT.iCleanId = CM.iCleaningId
left join RoomsCleanTime RCT on RCT.iItemId = CM.iItemId and RCT.iCleanId = CT.iCleanId and (RCT.iRoomId = CM.iRoomId or ifnull(RCT.iRoomId, 0) = 0)
WHERE CM.iOrderId = @iOrderId and (CM.iRoomId = @iRoomId or ifnull(CM.iRoomId, 0) = 0) and ifnull(CM.bActive, 1) = 1 and date(CM.dtDate) = '@dtDate'
ORDER BY 4 desc
