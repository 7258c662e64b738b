/* InsUpdActivities: 0 = does the row exist, 1 = insert, 2 = update (CAgent.TblRepl) */
SELECT count(*) FROM Activities WHERE iItemId = @iItemId and iAddsLineId = @iAddsLineId and iIndex = @iIndex
~
INSERT INTO Activities (iItemId, bSMS, dtEnd, dtRepl, dtStart, iActivityId, iActivityItemId, iAddsLineId, iGender, iIndex, iQty, iRoomStatus, iStatus, iTreatId, iWorkerId, sGuestName, sRemark)
VALUES (@iItemId, @bSMS, '@dtEnd', '@dtRepl', '@dtStart', @iActivityId, @iActivityItemId, @iAddsLineId, @iGender, @iIndex, @iQty, @iRoomStatus, @iStatus, @iTreatId, @iWorkerId, '@sGuestName', '@sRemark')
~
UPDATE Activities SET bSMS = @bSMS, dtEnd = '@dtEnd', dtRepl = '@dtRepl', dtStart = '@dtStart', iActivityId = @iActivityId, iActivityItemId = @iActivityItemId, iGender = @iGender, iQty = @iQty, iRoomStatus = @iRoomStatus, iStatus = @iStatus, iTreatId = @iTreatId, iWorkerId = @iWorkerId, sGuestName = '@sGuestName', sRemark = '@sRemark'
WHERE iItemId = @iItemId and iAddsLineId = @iAddsLineId and iIndex = @iIndex
