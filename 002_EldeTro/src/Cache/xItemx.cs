/*
 * Represents an item in a parent-child hierarchy: each bxItemx carries its own fields plus an
 * optional Sons map of child items keyed by item id. xItemx fills the fields from a DataRowView,
 * where only iItemId is required, and its copy constructor clones the whole subtree. BCCache_Items
 * declares lookups of one item, its sons, or the item with its sons, and MarkDirty, which takes
 * both the item and its parent id.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace EldeTro.Cache
{
    public abstract class bxItemx
    {
        public short iItemId;
        public short iParentItemId;
        public int iChainStatus;
        public string sName;
        public string sCityName;
        public string sTel1;
        public string sTel2;
        public string sFax;
        public string sEmailAdd;
        public short iRealParentItemId;
        public int iLicenseType;
        public short iItemType;
        public short iInvoiceItemId;
        public int iFlag;

        /// <summary>
        /// Stays null after a copy of an item with no sons, and Fill never sets it, so readers must
        /// check for null.
        /// </summary>
        public Dictionary<short, bxItemx> Sons;
        public abstract void Fill(DataRowView dr);
    }

    public class xItemx : bxItemx
    {

        public xItemx() { }

        public xItemx(bxItemx ToCopy)
        {
            this.iItemId = ToCopy.iItemId;
            this.iParentItemId = ToCopy.iParentItemId;
            this.iChainStatus = ToCopy.iChainStatus;
            this.sName = ToCopy.sName;
            this.sCityName = ToCopy.sCityName;
            this.sTel1 = ToCopy.sTel1;
            this.sTel2 = ToCopy.sTel2;
            this.sFax = ToCopy.sFax;
            this.sEmailAdd = ToCopy.sEmailAdd;
            this.iRealParentItemId = ToCopy.iRealParentItemId;
            this.iLicenseType = ToCopy.iLicenseType;
            this.iItemType = ToCopy.iItemType;
            this.iInvoiceItemId = ToCopy.iInvoiceItemId;
            this.iFlag = ToCopy.iFlag;
            // Deep copy: each son is rebuilt with this same constructor, so the whole subtree
            // below is cloned and the copy shares no son objects with the source.
            if (ToCopy.Sons != null)
            {
                foreach (bxItemx item in ToCopy.Sons.Values)
                {
                    bxItemx S = new xItemx(item);
                    // The map is created on the first son only, so a source with an empty Sons map
                    // yields a copy whose Sons is null.
                    if (this.Sons == null)
                    {
                        this.Sons = new Dictionary<short, bxItemx>();
                    }
                    // Keys use the son's own iItemId rather than the source map's key; two sons
                    // with the same iItemId make Add throw ArgumentException.
                    this.Sons.Add(S.iItemId, S);
                }
            }
        }

        /// <summary>
        /// A null row leaves the object unchanged; Fill does not touch Sons.
        /// </summary>
        public override void Fill(DataRowView dr)
        {
            try
            {
                if (dr != null)
                {
                    // iItemId is the only required column: a missing or null value here throws and
                    // is rethrown at the end.
                    this.iItemId = Convert.ToInt16(dr["iItemId"]);
                    // Every other column sits in its own try, so a missing column or a null number
                    // is skipped and the field keeps its old value; for example, a row with no
                    // iChainStatus column leaves iChainStatus at 0 on a new object while the rest
                    // still load.
                    try
                    {
                        this.iParentItemId = Convert.ToInt16(dr["iParentItemId"]);
                    }
                    catch
                    {
                    }
                    try
                    {
                        this.iChainStatus = Convert.ToInt32(dr["iChainStatus"]);
                    }
                    catch
                    {
                    }
                    try
                    {
                        this.iFlag = Convert.ToInt32(dr["iFlag"]);
                    }
                    catch
                    {
                    }
                    try
                    {
                        this.iInvoiceItemId = Convert.ToInt16(dr["iInvoiceItemId"]);
                    }
                    catch
                    {
                    }
                    try
                    {
                        this.iItemType = Convert.ToInt16(dr["iItemType"]);
                    }
                    catch
                    {
                    }
                    try
                    {
                        this.iLicenseType = Convert.ToInt32(dr["iLicenseType"]);
                    }
                    catch
                    {
                    }
                    try
                    {
                        this.iRealParentItemId = Convert.ToInt16(dr["iRealParentItemId"]);
                    }
                    catch
                    {
                    }
                    try
                    {
                        // DBNull.ToString() gives an empty string, so for text columns only a
                        // missing column is skipped.
                        this.sCityName = dr["sCityName"].ToString();
                    }
                    catch
                    {
                    }
                    try
                    {
                        this.sEmailAdd = dr["sEmailAdd"].ToString();
                    }
                    catch
                    {
                    }
                    try
                    {
                        this.sFax = dr["sFax"].ToString();
                    }
                    catch
                    {
                    }
                    try
                    {
                        this.sName = dr["sName"].ToString();
                    }
                    catch
                    {
                    }
                    try
                    {
                        this.sTel1 = dr["sTel1"].ToString();
                    }
                    catch
                    {
                    }
                    try
                    {
                        this.sTel2 = dr["sTel2"].ToString();
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }

    public abstract class BCCache_Items : BCCache_Table
    {
        public abstract bxItemx Get(short iItemId);
        public abstract List<bxItemx> GetSons(short iItemId);
        public abstract List<bxItemx> GetMe_n_Sons(short iItemId);
        public abstract void MarkDirty(short iItemId, short iParentItemId);
    }
}
