/* InsUpdResLinesHistory: 0 = does the row exist, 1 = insert, 2 = update (CAgent.TblRepl) */
SELECT count(*) FROM ResLinesHistory WHERE iItemId = @iItemId and iLineId = @iLineId and dtCreated = '@dtCreated'
~
INSERT INTO ResLinesHistory (iItemId, dtCreated, dtRepl, iColsChanged, iLineId, iUpdateBy, sHistoryValue)
VALUES (@iItemId, '@dtCreated', '@dtRepl', @iColsChanged, @iLineId, @iUpdateBy, '@sHistoryValue')
~
UPDATE ResLinesHistory SET dtRepl = '@dtRepl', iColsChanged = @iColsChanged, iUpdateBy = @iUpdateBy, sHistoryValue = '@sHistoryValue'
WHERE iItemId = @iItemId and iLineId = @iLineId and dtCreated = '@dtCreated'
