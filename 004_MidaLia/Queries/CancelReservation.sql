
/* 0 */
UPDATE Orders SET iStatus = 0, dtUpdate = '@dtNow', dtRepl = '@dtNow', iUpdateBy = @iUpdateBy WHERE iOrderId = @iOrderId and iLineType = @iLineType
~
/* 1 */
UPDATE Reservations SET iStatus = 0, iLineStatus = 0, dtUpdate = '@dtNow', dtRepl = '@dtNow', iUpdateBy = @iUpdateBy WHERE iOrderId = @iOrderId and iLineType = @iLineType and ifnull(iLineStatus, 1) = 1
~
/* 2 */
UPDATE Orders SET iStatus = 0, dtUpdate = '@dtNow', dtRepl = '@dtNow', iUpdateBy = @iUpdateBy WHERE iOrderId = @iOrderId and iLineType = @iLineType
~
/* 3 */
UPDATE Reservations SET iStatus = 0, iLineStatus = 0, dtUpdate = '@dtNow', dtRepl = '@dtNow', iUpdateBy = @iUpdateBy WHERE iOrderId = @iOrderId and iLineType = @iLineType and ifnull(iLineStatus, 1) = 1
~
/* 4 */
UPDATE Orders SET iStatus = 1, dtUpdate = '@dtNow', dtRepl = '@dtNow', iUpdateBy = @iUpdateBy WHERE iItemId = @iItemId and iOrderId = @iOrderId and iLineType = @iLineType
~
/* 5 */
UPDATE Reservations SET iStatus = 1, iLineStatus = 1, dtUpdate = '@dtNow', dtRepl = '@dtNow', iUpdateBy = @iUpdateBy WHERE iItemId = @iItemId and iOrderId = @iOrderId and iLineType = @iLineType and ifnull(iLineStatus, 1) = 0
