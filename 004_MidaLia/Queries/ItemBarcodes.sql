
/* 0 */
SELECT B.iItemId, B.iItemType, B.iItemInternalKey, ifnull(B.iRoomId, 0) as iRoomId, B.sBarcode, ifnull(B.sBarcode2, '') as sBarcode2, ifnull(B.sInternalBarcode, '') as sInternalBarcode
FROM tblBarcodes B
WHERE ifnull(B.iRoomId, 0) = 0 and B.iItemType = 1
~
/* 1 */
SELECT B.iItemId, B.iItemType, B.iItemInternalKey, ifnull(B.iRoomId, 0) as iRoomId, B.sBarcode, ifnull(B.sBarcode2, '') as sBarcode2, ifnull(B.sInternalBarcode, '') as sInternalBarcode
FROM tblBarcodes B
WHERE ifnull(B.iRoomId, 0) > 0
~
/* 2 */
SELECT B.iItemId, B.iItemType, B.iItemInternalKey, ifnull(B.iRoomId, 0) as iRoomId, B.sBarcode, ifnull(B.sBarcode2, '') as sBarcode2, ifnull(B.sInternalBarcode, '') as sInternalBarcode
FROM tblBarcodes B
WHERE ifnull(B.iRoomId, 0) = 0 and ifnull(B.iItemType, 0) <> 1
