/*
 * Turns a list of dated quantities into per-key intervals. It loads each entry into the inherited
 * _Matrix with InsToMatrix, then reads each key's chain of nodes back out. The matrix is created
 * or cleared on every call, so nothing carries over from earlier calls on the same instance.
 */
using System;
using System.Collections.Generic;

namespace GalvaRix.VacancyEngine
{
    public class CVacancyEngine_CreateGroupByList : BBCVacancyEngine
    {
        public List<KeyDates> Get(List<KeyDates> lstInput)
        {
            bool bRes = true;
            List<KeyDates> lstRes = new List<KeyDates>();
            try
            {
                if (_Matrix == null)
                    _Matrix = new Dictionary<int, CVacancyNode>();
                else
                    _Matrix.Clear();

                // Inserts stop after the first one that fails, and that failure makes Get return
                // null.
                foreach (KeyDates k in lstInput)
                {
                    if (bRes)
                        bRes = InsToMatrix(k.iPK, k.iQty, k.dtCheckIn, k.dtCheckOut);
                }

                foreach (KeyValuePair<int, CVacancyNode> Obj in _Matrix)
                {
                    CVacancyNode node = Obj.Value;
                    // Each node with rooms becomes one interval from its own date to the next
                    // node's date, with iRooms as the quantity and the matrix key as iPK. Nodes
                    // with zero or fewer rooms are skipped. A node with rooms but no successor
                    // throws, and the catch turns that into a null result.
                    while (node != null)
                    {
                        if (node.iRooms > 0)
                        {
                            KeyDates key = new KeyDates();

                            key.iPK = Obj.Key;
                            key.dtCheckIn = node.dt;
                            key.dtCheckOut = node.Next.dt;
                            key.iQty = node.iRooms;
                            lstRes.Add(key);
                        }
                        node = node.Next;
                    }
                }
            }
            catch (Exception)
            {
                bRes = false;
            }

            // Null marks failure; an empty input list yields an empty result list.
            if (!bRes)
                return null;

            return lstRes;
        }
    }
}
