/*
 * Holds one clean type for an item: ids, two descriptions, a frequency, and check-in, check-out
 * and daily flags. Neither class has a Fill, so values come from the copy constructor or from
 * direct field assignment.
 */
using RalteRia.Data;
using RalteRia.Data.Cache;
using System;

namespace EldeTro.Cache
{
    public class bxCleanTypes
    {
        public Int16 iItemId;
        public Int16 iCleanId;
        public string sDesc;
        public string sShortDesc;
        public Int32 iFrequency;
        public bool bCheckIn;
        public bool bCheckOut;
        public bool bDaily;
    }
    public class xCleanTypes : bxCleanTypes
    {
        public xCleanTypes() { }
        public xCleanTypes(bxCleanTypes ToCopy)
        {
            bCheckIn = ToCopy.bCheckIn;
            bCheckOut = ToCopy.bCheckOut;
            bDaily = ToCopy.bDaily;
            iCleanId = ToCopy.iCleanId;
            iFrequency = ToCopy.iFrequency;
            iItemId = ToCopy.iItemId;
            sDesc = ToCopy.sDesc;
            sShortDesc = ToCopy.sShortDesc;
        }
    }
}
