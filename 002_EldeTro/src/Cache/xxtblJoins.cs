/*
 * One join row for an item, holding a join type, left and right ids, an active flag and text. The
 * base declares no Fill, so instances are made empty or copied field by field.
 */
using RalteRia.Data;
using RalteRia.Data.Cache;
using System;

namespace EldeTro.Cache
{
    public abstract class bxtblJoins
    {
        public Int16 iItemId;
        public Int16 iJoinType;
        public Int32 iLeftId;
        public Int32 iRightId;
        public bool bActive;
        public string sText;
    }
    public class xtblJoins : bxtblJoins
    {
        public xtblJoins() { }
        public xtblJoins(bxtblJoins ToCopy)
        {
            iItemId = ToCopy.iItemId;
            iJoinType = ToCopy.iJoinType;
            iLeftId = ToCopy.iLeftId;
            iRightId = ToCopy.iRightId;
            bActive = ToCopy.bActive;
            sText = ToCopy.sText;
        }
    }
}
