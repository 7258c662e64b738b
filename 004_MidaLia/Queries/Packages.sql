
~
/* 1 */
SELECT L.iIndex, L.iExtraId, L.iQty, L.cPrice
FROM PackageLines L
WHERE L.iItemId = @iItemId and L.iPackageId = @iPackageId and ifnull(L.bActive, 1) = @bActive
ORDER BY L.iIndex
~
/* 2 */
INSERT INTO PackageHeader (iItemId, iPackageId, iExtraId, bWithLina, cRoomPrice, bActive, bDynamic, bVirtual, bTicket, dtRepl) VALUES (@iItemId, @iPackageId, @iExtraId, @bWithLina, @cRoomPrice, @bActive, @bDynamic, @bVirtual, @bTicket, '@dtRepl')
~
/* 3 */
UPDATE PackageHeader SET iExtraId = @iExtraId, bWithLina = @bWithLina, cRoomPrice = @cRoomPrice, bActive = @bActive, bDynamic = @bDynamic, bVirtual = @bVirtual, bTicket = @bTicket, dtRepl = '@dtRepl' WHERE iItemId = @iItemId and iPackageId = @iPackageId
~
/* 4 */
INSERT INTO PackageLines (iItemId, iPackageId, iIndex, iExtraId, iQty, cPrice, bActive, dtRepl) VALUES (@iItemId, @iPackageId, @iIndex, @iExtraId, @iQty, @cPrice, @bActive, '@dtRepl')
~
/* 5 */
UPDATE PackageLines SET iExtraId = @iExtraId, iQty = @iQty, cPrice = @cPrice, bActive = @bActive, dtRepl = '@dtRepl' WHERE iItemId = @iItemId and iPackageId = @iPackageId and iIndex = @iIndex
