/*
 * Models named parameters per item. bxParams pairs the name sParam with a string value and a
 * DateTime value, and xParams adds an empty constructor and a copy constructor. BCCache_Params is
 * a key-value table keyed by String, with GetParam returning the text and GetdtParam the date.
 */
using System;
using System.Data.SqlClient;

namespace EldeTro.Cache
{
    public abstract class bxParams
    {
        public short iItemId;
        public string sParam;
        public string sValue;
        public DateTime dtValue;
    }
    public class xParams : bxParams
    {
        public xParams()
        {
        }
        public xParams(bxParams ToCopy)
        {
            this.iItemId = ToCopy.iItemId;
            this.sParam = ToCopy.sParam;
            this.sValue = ToCopy.sValue;
            this.dtValue = ToCopy.dtValue;
        }

    }
    public abstract class BCCache_Params : BCCache_KeyValueTbl<String, bxParams>
    {
        public abstract String GetParam(short iItemId, String PK);
        public abstract DateTime GetdtParam(short iItemId, String PK);
    }
}
