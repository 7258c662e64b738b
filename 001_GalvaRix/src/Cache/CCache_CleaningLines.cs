/*
 * Connects the cleaning-lines cache base to the database interface given at construction. Lines
 * for an item are loaded from it with a date, each row is mapped by the line's own Fill, and
 * copies come from the xCleaningsLines copy constructor.
 */
using EldeTro;
using EldeTro.Cache;
using System;
using System.Collections.Generic;
using System.Data;

namespace GalvaRix.Cache
{
    public class CCache_CleaningLines : BCache_CleaningsLines
    {
        private BCDBInterface _DBInterface;
        public CCache_CleaningLines(BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
        }
        public override bxCleaningsLines NewLine(short iItemId, int iPK)
        {
            bxCleaningsLines B = new xCleaningsLines();
            B.iItemId = iItemId;
            // Only the item id and the int line key are set, and the rest keep their
            // xCleaningsLines defaults.
            B.iLineId = iPK;
            return B;
        }

        protected override DataSet _ds(short iItemId)
        {
            throw new Exception();
        }

        protected override DataSet _ds(short iItemId, int PK)
        {
            throw new Exception();
        }

        protected override DataSet _ds(short iItemId, DateTime dtDate)
        {
            return _DBInterface.dsCleaningsLines(iItemId, dtDate);
        }

        protected override DataSet _dsFirstTime(short iItemId)
        {
            return _ds(iItemId);
        }

        protected override void Clean(ref bxCleaningsLines L, DataRow dr)
        {
            L.Fill(dr);
        }

        protected override bxCleaningsLines Copy(bxCleaningsLines ToCopy)
        {
            return new xCleaningsLines(ToCopy);
        }

        protected override List<bxCleaningsLines> Copy(List<bxCleaningsLines> lstToCopy)
        {
            // Builds a new list in the same order, with one copy per element. An empty input gives
            // an empty list, and a null input throws NullReferenceException in the foreach.
            List<bxCleaningsLines> L = new List<bxCleaningsLines>();
            foreach (bxCleaningsLines ddL in lstToCopy)
            {
                L.Add(new xCleaningsLines(ddL));
            }
            return L;
        }
    }

}
