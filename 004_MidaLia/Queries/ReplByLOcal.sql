
/* 0 */
SELECT O.*
FROM Orders O
WHERE O.iOrderId > 0 and (O.dtRepl between '@dtStart' and '@dtEnd' or O.dtUpdate between '@dtStart' and '@dtEnd')
ORDER BY O.iItemId, O.iOrderId, O.iLineType
