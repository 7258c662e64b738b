/* InsUpdRestaurantTblsStatus: 0 = does the row exist, 1 = insert, 2 = update (CAgent.TblRepl) */
SELECT count(*) FROM RestaurantTblsStatus WHERE iItemId = @iItemId and iTableId = @iTableId
~
INSERT INTO RestaurantTblsStatus (iItemId, dtRepl, iTableId, sValue)
VALUES (@iItemId, '@dtRepl', @iTableId, '@sValue')
~
UPDATE RestaurantTblsStatus SET dtRepl = '@dtRepl', sValue = '@sValue'
WHERE iItemId = @iItemId and iTableId = @iTableId
