/*
 * Defines the cached service-worker record and its abstract cache base keyed by short.
 * xServiceWorkers loads the record from a DataRow, treating iGender as optional. Its copy
 * constructor duplicates all eleven fields, including sUniqeBarcode, which Fill does not read.
 */
using System;
using System.Data;
using System.Linq;

namespace EldeTro.Cache
{
    public abstract class BCCache_ServiceWorkers : BCCache_KeyValueTbl<short, bxServiceWorkers>
    {
    }
    #region Base
    public abstract class bxServiceWorkers
    {
        public short iItemId;
        public short iWorkerId;
        public string sName;
        public short iWorkerType;
        public long iTreats;
        public bool bActive;
        public string sEMailAdd;
        public string sTel1;
        public string sColor;
        public string sUniqeBarcode;
        public short iGender;
        public abstract void Fill(System.Data.DataRow dr); // Fill from row in tables.
    }
    #endregion

    #region xImplement
    public class xServiceWorkers : bxServiceWorkers
    {
        #region Constructors
        public xServiceWorkers()
        { }
        public xServiceWorkers(bxServiceWorkers ToCopy)
        {
            bActive = ToCopy.bActive;
            iItemId = ToCopy.iItemId;
            iTreats = ToCopy.iTreats;
            iWorkerId = ToCopy.iWorkerId;
            iWorkerType = ToCopy.iWorkerType;
            sColor = ToCopy.sColor;
            sEMailAdd = ToCopy.sEMailAdd;
            sName = ToCopy.sName;
            sTel1 = ToCopy.sTel1;
            sUniqeBarcode = ToCopy.sUniqeBarcode;
            iGender = ToCopy.iGender;
        }
        #endregion

        public override void Fill(DataRow dr)
        {
            try
            {
                if (dr != null)
                {
                    // Null bActive defaults to true; the other nullable columns become 0 or an
                    // empty string.
                    bActive = dr.IsNull("bActive") ? true : Convert.ToBoolean(dr["bActive"]);
                    // iItemId and iWorkerId are required columns: DBNull or an out-of-range value
                    // throws and propagates out of Fill.
                    iItemId = Convert.ToInt16(dr["iItemId"]);
                    // iTreats is a long, so a null becomes the int literal 0 widened to 0L.
                    iTreats = dr.IsNull("iTreats") ? 0 : Convert.ToInt64(dr["iTreats"]);
                    iWorkerType = dr.IsNull("iWorkerType") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iWorkerType"]);
                    iWorkerId = Convert.ToInt16(dr["iWorkerId"]);
                    sColor = dr.IsNull("sColor") ? "" : dr["sColor"].ToString();
                    sEMailAdd = dr.IsNull("sEMailAdd") ? "" : dr["sEMailAdd"].ToString();
                    sName = dr.IsNull("sName") ? "" : dr["sName"].ToString();
                    sTel1 = dr.IsNull("sTel1") ? "" : dr["sTel1"].ToString();
                    // iGender sits in its own try, so a table without that column, or a bad value,
                    // leaves iGender unchanged instead of failing the whole row; the fields above
                    // are already set by then.
                    try
                    {
                        iGender = dr.IsNull("iGender") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iGender"]);
                    }
                    catch { }
                }
            }
            catch (Exception ce)
            {
                throw ce;
            }
        }
    }
    #endregion
}
