/*
 * Builds per-category statistics tables for CStat2 reports. Each private method creates a DataSet
 * whose first table has one row per category, such as room, agent, sales segment, reservation
 * mode, price level or coupon, or extra or sub item, with the display name in sEntityName. It then
 * has AddColumns_To_dsGroupBy add the statistic columns and folds every record of the given
 * DataView into its category's row by summing ten numeric columns. Records whose key matches no
 * row go to a fallback row. After summing, rows whose quantity and revenue total zero are removed
 * by a backward walk, and the DataSet is returned.
 */
using System;
using System.Collections.Generic;
using System.Data;



using EldeTro;


namespace GalvaRix
{
    public partial class CStat2
    {
        /// <summary>
        /// סטטיסטיקה לפי סוג חדר
        /// </summary>
        /// <param name="a_Item"></param>
        /// <param name="bHeadOffice"></param>
        /// <param name="iItemId"></param>
        /// <param name="dv"></param>
        /// <returns></returns>
        private DataSet dsRptByRoomId(CItem a_Item, bool bHeadOffice, Int16 iItemId, DataView dv)
        {
            DataSet ds = new DataSet();
            // al holds the room ids in table row order, so an id's position in al is the index of
            // its row in ds.Tables[0].
            List<int> al = new List<int>();
            //==============================
            // roomtypes table (for columns)
            // סוגי חדרים
            //==============================
            ds = _DBInterface.dsRooms(iItemId);
            // The rename runs before the row count check, so dsRooms must return a sRoomName
            // column even when it has no rows, or this line throws a NullReferenceException.
            ds.Tables[0].Columns["sRoomName"].ColumnName = "sEntityName";
            if (ds.Tables[0].Rows.Count == 0)
            {
                // When the item has no rooms, the report is built by dsRptBySubItem with the
                // ByRoomType entity type and returned as is, so none of the summing below runs.
                ds = dsRptBySubItem(a_Item, bHeadOffice, iItemId, dv, cStat2_EntityType_e.ByRoomType);
            }
            else
            {
                try {
                    // This call gets the ByRoomNum entity type. Any exception it throws is
                    // ignored, and ds then keeps the room table as fetched, but the summing below
                    // still reads iQty and the other statistic columns.
                    ds = AddColumns_To_dsGroupBy(a_Item.iItemId, ds, cStat2_EntityType_e.ByRoomNum);
                } catch {}
          
                DataRow dr, stDR;
                int iIndex = 0;
                int id = 0;
                int i;
                // al is filled from the table returned by AddColumns_To_dsGroupBy, so its
                // positions line up with the rows that are actually summed into.
                for (i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    al.Add(Convert.ToInt32(ds.Tables[0].Rows[i]["iRoomId"]));
                }
                iIndex = -1;
                id = 0;
                // Each dv record is added to the row for its iRoomId. For example, with al = [10,
                // 20, 30], room 20 goes to row 1, while room 40 is not found and goes to row 0.
                foreach (DataRowView drv in dv)
                {
                    stDR = drv.Row;
                    // The id is read with Convert.ToInt16, so a room id outside the Int16 range
                    // throws OverflowException before the lookup.
                    id = Convert.ToInt16(stDR["iRoomId"]);
                    //search in all 
                    iIndex = al.IndexOf(id);
                    if (iIndex < 0)
                    {
                        iIndex = 0;
                    }
                    dr = ds.Tables[0].Rows[iIndex];
                    //===========================
                    //Sum data and statistics
                    //===========================
                    dr["iQty"] = Convert.ToDouble(dr["iQty"]) + Convert.ToDouble(stDR["iQty"]);
                    dr["iQtyBeds"] = Convert.ToDouble(dr["iQtyBeds"]) + Convert.ToDouble(stDR["iQtyBeds"]);
                    dr["cLina_NoCoupons"] = Convert.ToDecimal(dr["cLina_NoCoupons"]) + Convert.ToDecimal(stDR["cLina_NoCoupons"]);
                    dr["cLina_CouponsOnly"] = Convert.ToDecimal(dr["cLina_CouponsOnly"]) + Convert.ToDecimal(stDR["cLina_CouponsOnly"]);
                    dr["cExtras_NoCoupons"] = Convert.ToDecimal(dr["cExtras_NoCoupons"]) + Convert.ToDecimal(stDR["cExtras_NoCoupons"]);
                    dr["cExtras_CouponsOnly"] = Convert.ToDecimal(dr["cExtras_CouponsOnly"]) + Convert.ToDecimal(stDR["cExtras_CouponsOnly"]);
                    dr["cAgent"] = Convert.ToDecimal(dr["cAgent"]) + Convert.ToDecimal(stDR["cAgent"]);
                    dr["cLina_Turists"] = Convert.ToDecimal(dr["cLina_Turists"]) + Convert.ToDecimal(stDR["cLina_Turists"]);
                    dr["cExtras_Turists"] = Convert.ToDecimal(dr["cExtras_Turists"]) + Convert.ToDecimal(stDR["cExtras_Turists"]);
                    dr["cDiscount"] = Convert.ToDecimal(dr["cDiscount"]) + Convert.ToDecimal(stDR["cDiscount"]);
                }
                int iIndex1 = 0;
                // Rows are removed walking from the last index down to 0, so a removal never
                // shifts a row that is still to be checked.
                for (i = ds.Tables[0].Rows.Count; i > 0; i--)
                {
                    iIndex1 = i - 1;
                    dr = ds.Tables[0].Rows[iIndex1];
                    // A row is dropped when iQty plus the six Lina and Extras columns sum to zero.
                    // iQtyBeds, cAgent and cDiscount are not part of the test, so a row holding
                    // only those values is also removed.
                    if (Convert.ToDecimal(dr["iQty"]) +
                        Convert.ToDecimal(dr["cLina_NoCoupons"]) +
                        Convert.ToDecimal(dr["cLina_CouponsOnly"]) +
                        Convert.ToDecimal(dr["cExtras_CouponsOnly"]) +
                        Convert.ToDecimal(dr["cExtras_NoCoupons"]) +
                        Convert.ToDecimal(dr["cExtras_Turists"]) +
                        Convert.ToDecimal(dr["cLina_Turists"]) == 0)
                    {
                        ds.Tables[0].Rows.Remove(dr);
                    }
                }

            }
            // Returns either the dsRptBySubItem result or the room table with summed and pruned
            // rows.
            return (ds);
        }


        /// <summary>
        /// סטטיסטיקה לפי סוכן
        /// </summary>
        /// <param name="a_Item"></param>
        /// <param name="bHeadOffice"></param>
        /// <param name="iItemId"></param>
        /// <param name="dv"></param>
        /// <returns></returns>
        private DataSet dsRptByAgentId(CItem a_Item, bool bHeadOffice, Int16 iItemId, DataView dv)
        {
            DataSet ds = new DataSet();
            DataTable dtAgents = new DataTable();
            CClientLight clientlight = null;
            //=============================
            // Base Table - Agents
            //=============================
            ds.Tables.Add(dtAgents);
            dtAgents.Columns.Add("iAgentId", typeof(int));
            dtAgents.Columns.Add("iClientId", typeof(int));
            dtAgents.Columns.Add("sEntityName", typeof(string));
            List<int> al = new List<int>();
            foreach (DataRow dr in _DBInterface.dsAgents(a_Item.iParentItemId).Tables[0].Rows)
            {
                DataRow drAgent = ds.Tables[0].NewRow();
                drAgent["iAgentId"] = dr["iAgentId"];
                drAgent["iClientId"] = dr["iClientId"];
                drAgent["sEntityName"] = "";
                ds.Tables[0].Rows.Add(drAgent);
            }
            //============================
            // Add Statistics Column
            //============================
            try{
                // Exceptions from adding the ByAgent statistic columns are ignored, leaving the
                // three-column table.
                ds = AddColumns_To_dsGroupBy(a_Item.iItemId, ds, cStat2_EntityType_e.ByAgent);
            } catch{}
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                // Every row's agent id goes into al, including ids of 0 or below, so positions
                // stay equal to row indexes even for rows that get no name.
                al.Add(Convert.ToInt32(ds.Tables[0].Rows[i]["iAgentId"]));
                //find agent name
                if (Convert.ToInt32(ds.Tables[0].Rows[i]["iAgentId"]) > 0)
                {
                    //========================
                    //Find Agent Name
                    //========================
                    try
                    {
                        // One CClientLight is created on the first agent with a positive id and
                        // reused for the rest. Its item id is reset to the parent item when it
                        // differs, and each agent's client id is set before sFullName is read. Any
                        // exception leaves that row's name empty.
                        if (clientlight == null) clientlight = new CClientLight(a_Item.iParentItemId, _DBInterface);
                        if (clientlight.iItemId != a_Item.iParentItemId)
                        {
                            clientlight.iItemId = a_Item.iParentItemId;
                        }
                        // The column was added as iClientId. DataColumnCollection falls back to a
                        // case-insensitive match when no exact name exists, so this reads that
                        // column.
                        clientlight.iClientId = Convert.ToInt32(ds.Tables[0].Rows[i]["iClientID"]);
                        ds.Tables[0].Rows[i]["sEntityName"] = clientlight.sFullName;
                    }
                    catch
                    {
                    }
                }
            }
            DataRow dr11, stDR;
            int iIndex = 0;
            int id = 0;
            int i1;
            iIndex = -1;
            id = 0;
            // Each dv record is added to the row of its iAgentId. An agent absent from al falls to
            // row 0, and if dsAgents returned no rows at all, Rows[0] throws
            // IndexOutOfRangeException.
            foreach (DataRowView drv in dv)
            {
                stDR = drv.Row;
                // Unlike in the room method, the id here is read as Int32.
                id = Convert.ToInt32(stDR["iAgentId"]);
                //search in all 
                iIndex = al.IndexOf(id);
                if (iIndex < 0)
                {
                    iIndex = 0;
                }
                dr11 = ds.Tables[0].Rows[iIndex];
                //===========================
                //Sum data and statistics
                //===========================
                dr11["iQty"] = Convert.ToDouble(dr11["iQty"]) + Convert.ToDouble(stDR["iQty"]);
                dr11["iQtyBeds"] = Convert.ToDouble(dr11["iQtyBeds"]) + Convert.ToDouble(stDR["iQtyBeds"]);
                dr11["cLina_NoCoupons"] = Convert.ToDecimal(dr11["cLina_NoCoupons"]) + Convert.ToDecimal(stDR["cLina_NoCoupons"]);
                dr11["cLina_CouponsOnly"] = Convert.ToDecimal(dr11["cLina_CouponsOnly"]) + Convert.ToDecimal(stDR["cLina_CouponsOnly"]);
                dr11["cExtras_NoCoupons"] = Convert.ToDecimal(dr11["cExtras_NoCoupons"]) + Convert.ToDecimal(stDR["cExtras_NoCoupons"]);
                dr11["cExtras_CouponsOnly"] = Convert.ToDecimal(dr11["cExtras_CouponsOnly"]) + Convert.ToDecimal(stDR["cExtras_CouponsOnly"]);
                dr11["cAgent"] = Convert.ToDecimal(dr11["cAgent"]) + Convert.ToDecimal(stDR["cAgent"]);
                dr11["cLina_Turists"] = Convert.ToDecimal(dr11["cLina_Turists"]) + Convert.ToDecimal(stDR["cLina_Turists"]);
                dr11["cExtras_Turists"] = Convert.ToDecimal(dr11["cExtras_Turists"]) + Convert.ToDecimal(stDR["cExtras_Turists"]);
                dr11["cDiscount"] = Convert.ToDecimal(dr11["cDiscount"]) + Convert.ToDecimal(stDR["cDiscount"]);
            }
            int iIndex3 = 0;
            // Pruning walks backwards with the same zero-sum test on iQty and the six Lina and
            // Extras columns.
            for (i1 = ds.Tables[0].Rows.Count; i1 > 0; i1--)
            {
                iIndex3 = i1 - 1;
                dr11 = ds.Tables[0].Rows[iIndex3];
                if (Convert.ToDecimal(dr11["iQty"]) +
                    Convert.ToDecimal(dr11["cLina_NoCoupons"]) +
                    Convert.ToDecimal(dr11["cLina_CouponsOnly"]) +
                    Convert.ToDecimal(dr11["cExtras_CouponsOnly"]) +
                    Convert.ToDecimal(dr11["cExtras_NoCoupons"]) +
                    Convert.ToDecimal(dr11["cExtras_Turists"]) +
                    Convert.ToDecimal(dr11["cLina_Turists"]) == 0)
                {
                    ds.Tables[0].Rows.Remove(dr11);
                }
            }
            // The returned table keeps only agents whose tested columns sum to a nonzero value.
            return (ds);
        }
        /// <summary>
        /// סטטיסטיקה לפי פלח מכירה
        /// </summary>
        /// <param name="a_Item"></param>
        /// <param name="bHeadOffice"></param>
        /// <param name="iItemId"></param>
        /// <param name="dv"></param>
        /// <returns></returns>
        private DataSet dsRptBySalesSegment(CItem a_Item, bool bHeadOffice, Int16 iItemId, DataView dv)
        {
            DataSet ds = new DataSet();
            List<int> al = new List<int>();
            //==============================
            // Insert Column
            // Sales Segment
            //==============================
            ds = _DBInterface.dstblStatus((Int16)(a_Item.iParentItemId), "SalesSegment");
            // The status id and description columns are renamed so that the lookup below and the
            // shared display code can use iSalesSegment and sEntityName.
            ds.Tables[0].Columns["iStatusId"].ColumnName = "iSalesSegment";
            ds.Tables[0].Columns["sDesc"].ColumnName = "sEntityName";
            //=============================
            // Add Statistics Column
            //============================
            try
            {
                // Exceptions from adding the BySalesSegment columns are ignored, and ds keeps the
                // renamed status table.
                ds = AddColumns_To_dsGroupBy(a_Item.iItemId, ds, cStat2_EntityType_e.BySalesSegment);
            }
            catch { }
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                // Segment ids are converted to Int16 and stored as int, keeping al positions equal
                // to row indexes.
                al.Add(Convert.ToInt16(ds.Tables[0].Rows[i]["iSalesSegment"]));
            }
            DataRow dr, stDR;
            int iIndex = 0;
            Int16 id = 0;
            int i1;
            iIndex = -1;
            id = 0;
            // A record goes to the row whose iSalesSegment equals its own. For example, with al =
            // [1, 2, 3], segment 3 goes to row 2 and segment 9 goes to row 0.
            foreach (DataRowView drv in dv)
            {
                stDR = drv.Row;
                id = Convert.ToInt16(stDR["iSalesSegment"]);
                //search in all 
                iIndex = al.IndexOf(id);
                if (iIndex < 0)
                {
                    iIndex = 0;
                }
                dr = ds.Tables[0].Rows[iIndex];
                //===========================
                //Sum data and statistics
                //===========================
                dr["iQty"] = Convert.ToDouble(dr["iQty"]) + Convert.ToDouble(stDR["iQty"]);
                dr["iQtyBeds"] = Convert.ToDouble(dr["iQtyBeds"]) + Convert.ToDouble(stDR["iQtyBeds"]);
                dr["cLina_NoCoupons"] = Convert.ToDecimal(dr["cLina_NoCoupons"]) + Convert.ToDecimal(stDR["cLina_NoCoupons"]);
                dr["cLina_CouponsOnly"] = Convert.ToDecimal(dr["cLina_CouponsOnly"]) + Convert.ToDecimal(stDR["cLina_CouponsOnly"]);
                dr["cExtras_NoCoupons"] = Convert.ToDecimal(dr["cExtras_NoCoupons"]) + Convert.ToDecimal(stDR["cExtras_NoCoupons"]);
                dr["cExtras_CouponsOnly"] = Convert.ToDecimal(dr["cExtras_CouponsOnly"]) + Convert.ToDecimal(stDR["cExtras_CouponsOnly"]);
                dr["cAgent"] = Convert.ToDecimal(dr["cAgent"]) + Convert.ToDecimal(stDR["cAgent"]);
                dr["cLina_Turists"] = Convert.ToDecimal(dr["cLina_Turists"]) + Convert.ToDecimal(stDR["cLina_Turists"]);
                dr["cExtras_Turists"] = Convert.ToDecimal(dr["cExtras_Turists"]) + Convert.ToDecimal(stDR["cExtras_Turists"]);
                dr["cDiscount"] = Convert.ToDecimal(dr["cDiscount"]) + Convert.ToDecimal(stDR["cDiscount"]);
            }
            int iIndex3 = 0;
            // Pruning walks backwards with the same zero-sum test.
            for (i1 = ds.Tables[0].Rows.Count; i1 > 0; i1--)
            {
                iIndex3 = i1 - 1;
                dr = ds.Tables[0].Rows[iIndex3];
                if (Convert.ToDecimal(dr["iQty"]) +
                    Convert.ToDecimal(dr["cLina_NoCoupons"]) +
                    Convert.ToDecimal(dr["cLina_CouponsOnly"]) +
                    Convert.ToDecimal(dr["cExtras_CouponsOnly"]) +
                    Convert.ToDecimal(dr["cExtras_NoCoupons"]) +
                    Convert.ToDecimal(dr["cExtras_Turists"]) +
                    Convert.ToDecimal(dr["cLina_Turists"]) == 0)
                {
                    ds.Tables[0].Rows.Remove(dr);
                }
            }
            // Returns the segment rows whose tested totals are nonzero.
            return (ds);
        }
        /// <summary>
        /// Statistics By Groups/Individuals
        /// </summary>
        /// <param name="a_Item"></param>
        /// <param name="bHeadOffice"></param>
        /// <param name="iItemId"></param>
        /// <param name="dv"></param>
        /// <returns></returns>
        private DataSet dsRptByGroups_Individuals(CItem a_Item, bool bHeadOffice, Int16 iItemId, DataView dv)
        {
            DataSet ds = new DataSet();
            DataTable dtSource = new DataTable();

            // A fixed three-row table is built: mode 0 at row 0, mode 1 at row 1 and mode 7 at row
            // 2, each named by _DBInterface.Translate in _eLang.
            ds.Tables.Add(dtSource);
            dtSource.Columns.Add("iResMode", typeof(int));
            dtSource.Columns.Add("sEntityName", typeof(string));

            DataRow drRow = ds.Tables[0].NewRow();
            drRow["iResMode"] = 0;
            drRow["sEntityName"] = _DBInterface.Translate("Groups",_eLang);
            ds.Tables[0].Rows.Add(drRow);

            drRow = ds.Tables[0].NewRow();
            drRow["iResMode"] = 1;
            drRow["sEntityName"] = _DBInterface.Translate("Individuals", _eLang);
            ds.Tables[0].Rows.Add(drRow);


            drRow = ds.Tables[0].NewRow();
            drRow["iResMode"] = 7;
            drRow["sEntityName"] = _DBInterface.Translate("ResWithNoLina",_eLang);
            ds.Tables[0].Rows.Add(drRow);

            //=============================
            // Add Statistics Column
            //============================
            try
            {
                // Exceptions from adding the ByGroups_Individuals columns are ignored. The mapping
                // below indexes rows 0 to 2 directly, so it depends on these three rows keeping
                // the order they were added in.
                ds = AddColumns_To_dsGroupBy(a_Item.iItemId, ds, cStat2_EntityType_e.ByGroups_Individuals);
            }
            catch { }
            DataRow dr, stDR;
            int iIndex = -1;
            Int16 iResMode = 0;
            foreach (DataRowView drv in dv)
            {
                stDR = drv.Row;

                // The mode is used as the row index. 7 becomes 2, and any other value stays as is
                // and is clamped to 0 when outside 0 to 2. So 0 and 1 reach their own rows, 2
                // shares row 2 with mode 7, and a mode such as 5 or -1 lands in row 0.
                iResMode = Convert.ToInt16(stDR["iResMode"]);

                if (iResMode == 7) {  iIndex = 2;}
                else { iIndex = iResMode;}

                if (iIndex <0 || iIndex>2 ) {iIndex = 0;}
             

                dr = ds.Tables[0].Rows[iIndex];
                //===========================
                //Sum data and statistics
                //===========================
                dr["iQty"] = Convert.ToDouble(dr["iQty"]) + Convert.ToDouble(stDR["iQty"]);
                dr["iQtyBeds"] = Convert.ToDouble(dr["iQtyBeds"]) + Convert.ToDouble(stDR["iQtyBeds"]);
                dr["cLina_NoCoupons"] = Convert.ToDecimal(dr["cLina_NoCoupons"]) + Convert.ToDecimal(stDR["cLina_NoCoupons"]);
                dr["cLina_CouponsOnly"] = Convert.ToDecimal(dr["cLina_CouponsOnly"]) + Convert.ToDecimal(stDR["cLina_CouponsOnly"]);
                dr["cExtras_NoCoupons"] = Convert.ToDecimal(dr["cExtras_NoCoupons"]) + Convert.ToDecimal(stDR["cExtras_NoCoupons"]);
                dr["cExtras_CouponsOnly"] = Convert.ToDecimal(dr["cExtras_CouponsOnly"]) + Convert.ToDecimal(stDR["cExtras_CouponsOnly"]);
                dr["cAgent"] = Convert.ToDecimal(dr["cAgent"]) + Convert.ToDecimal(stDR["cAgent"]);
                dr["cLina_Turists"] = Convert.ToDecimal(dr["cLina_Turists"]) + Convert.ToDecimal(stDR["cLina_Turists"]);
                dr["cExtras_Turists"] = Convert.ToDecimal(dr["cExtras_Turists"]) + Convert.ToDecimal(stDR["cExtras_Turists"]);
                dr["cDiscount"] = Convert.ToDecimal(dr["cDiscount"]) + Convert.ToDecimal(stDR["cDiscount"]);
            }
            int iIndex3 = 0;
            // The loop reuses iIndex as its counter and walks backwards, so any of the three fixed
            // rows can be removed when its tested totals are zero.
            for (iIndex = ds.Tables[0].Rows.Count; iIndex > 0; iIndex--)
            {
                iIndex3 = iIndex - 1;
                dr = ds.Tables[0].Rows[iIndex3];
                if (Convert.ToDecimal(dr["iQty"]) +
                    Convert.ToDecimal(dr["cLina_NoCoupons"]) +
                    Convert.ToDecimal(dr["cLina_CouponsOnly"]) +
                    Convert.ToDecimal(dr["cExtras_CouponsOnly"]) +
                    Convert.ToDecimal(dr["cExtras_NoCoupons"]) +
                    Convert.ToDecimal(dr["cExtras_Turists"]) +
                    Convert.ToDecimal(dr["cLina_Turists"]) == 0)
                {
                    ds.Tables[0].Rows.Remove(dr);
                }
            }
            // Returns the remaining mode rows.
            return (ds);
        }

       /// <summary>
       /// Statistics according to Price level
       /// </summary>
       /// <param name="a_Item"></param>
       /// <param name="bHeadOffice"></param>
       /// <param name="iItemId"></param>
       /// <param name="dv"></param>
       /// <returns></returns>
        private DataSet dsRptByPriceLevel(CItem a_Item, bool bHeadOffice, Int16 iItemId, DataView dv)
        {
            DataSet ds = new DataSet();
            DataTable dtSource = new DataTable();
            // iValue is a string because price level rows store a number while coupon rows store
            // couponId!itemId.
            ds.Tables.Add(dtSource);
            dtSource.Columns.Add("iItemId", typeof(Int16));
            dtSource.Columns.Add("iRefType", typeof(int));
            dtSource.Columns.Add("iValue", typeof(string));
            dtSource.Columns.Add("sEntityName", typeof(string));
            // dIndex maps iRefType~iValue keys to row indexes. A list lookup is not enough here
            // because each row is identified by two fields.
            Dictionary<string, int> dIndex = new Dictionary<string, int>();
            //===============================
            // Price level table (for rows)
            //===============================
            DataSet dsPriceLevels = _DBInterface.dsPriceLevels(a_Item.iParentItemId);
            foreach (DataRow dr in dsPriceLevels.Tables[0].Rows)
            {
                DataRow dr2 = ds.Tables[0].NewRow();
                dr2["iItemId"] = a_Item.iParentItemId;
                dr2["iRefType"] = 1; //PriceLevel
                dr2["iValue"] = dr["iPriceLevel"].ToString();
                dr2["sEntityName"] = dr["sDesc"];
                ds.Tables[0].Rows.Add(dr2);
            }
            //===================
            // Coupons
            //===================
            //אם אנחנו בדוח ללא סניפים - אזי פה אנחנו טוענים את הסניפים ואת הקופונים
            List<Int16> al = new List<Int16>();
            // A head office item gathers coupons from every item dsItems returns for it, while any
            // other item uses only its own coupons. The check reads a_Item.bHeadOffice, not the
            // bHeadOffice parameter.
            if (a_Item.bHeadOffice)
            {
                foreach (DataRow dr in _DBInterface.dsItems(a_Item.iItemId).Tables[0].Rows)
                {
                    al.Add(Convert.ToInt16(dr["iItemId"]));
                }
            }
            else
            {
                al.Add(a_Item.iItemId);
            }
            // dCoupons is only used to skip repeats. A coupon seen again with the same item id and
            // coupon id gets no second row.
            Dictionary<string, string> dCoupons = new Dictionary<string, string>();
            foreach (Int16 i in al)
            {
                DataSet ds2 = _DBInterface.dsCouponTypes(i, 0);
                foreach (DataRow dr2 in ds2.Tables[0].Rows)
                {
                    string str2 = string.Format("{0}~{1}~{2}", dr2["iItemId"].ToString(), 2, dr2["iCouponId"].ToString());
                    if (!dCoupons.ContainsKey(str2))
                    {
                        DataRow dr3 = ds.Tables[0].NewRow();
                        dr3["iItemId"] = dr2["iItemId"];
                        dr3["iRefType"] = 2; //Coupon
                        // Coupon rows store couponId!itemId. For example, coupon 5 of item 12
                        // gives 5!12, so equal coupon ids of different items stay apart.
                        dr3["iValue"] = dr2["iCouponId"].ToString() + "!" + dr2["iItemId"].ToString();
                        dr3["sEntityName"] = dr2["sDesc"];
                        ds.Tables[0].Rows.Add(dr3);
                        dCoupons.Add(str2, dr3["sEntityName"].ToString());
                    }
                }
            }
            //=============================
            // Add Statistics Column
            //============================
            try
            {
                // Exceptions from adding the ByPriceLevel columns are ignored.
                ds = AddColumns_To_dsGroupBy(a_Item.iItemId, ds, cStat2_EntityType_e.ByPriceLevel);
            }
            catch { }
            //======================================================================
            //Build Dictionary of Row Index 
            //======================================================================
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                // Keys look like 1~3 for price level 3 or 2~5!12 for coupon 5 of item 12.
                // Dictionary.Add throws ArgumentException if two rows share a key, such as a price
                // level listed twice.
                string stRowKey = ds.Tables[0].Rows[i]["iRefType"].ToString() + "~" + ds.Tables[0].Rows[i]["iValue"].ToString();
                dIndex.Add(stRowKey, i);
            }
            DataRow drRow, stDR;
            int iRowIndex = -1;
            Int16 iPriceLevel = 0;
            Int16 iColRef = 0;
            Int16 iCouponId = 0;
            Int16 iCouponItemId = 0;
            bool bCoupon = false;
            foreach (DataRowView drv in dv)
            {
                stDR = drv.Row;
                //===================================
                //Finding index for Adding the record
                //===================================
                iPriceLevel = Convert.ToInt16(stDR["iPriceLevel"]);
                // The coupon id and coupon item id are read only for coupon records and zeroed
                // otherwise, so those fields are never converted on non-coupon records.
                bCoupon = Convert.ToBoolean(stDR["bCoupon"]);
                if (bCoupon)
                {
                    iCouponId = Convert.ToInt16(stDR["iCouponId"]);
                    iCouponItemId = Convert.ToInt16(stDR["iCouponItemId"]);
                }
                else
                {
                    iCouponId = 0;
                    iCouponItemId = 0;
                }
                iColRef = Convert.ToInt16(bCoupon ? 2 : 1);//1-PriceLevel,2-Coupon

                string stKey;
                // A coupon record with a positive coupon id builds 2~id!itemId, a coupon record
                // with id 0 or less builds 2~-1, and a non-coupon record builds 1~level. For
                // example, a non-coupon record with price level 3 gives 1~3.
                if (bCoupon && iCouponId > 0)
                {
                    stKey = iColRef.ToString() + "~" + iCouponId.ToString() + "!" + iCouponItemId.ToString();
                }
                else
                {
                    stKey = iColRef.ToString() + "~" + (bCoupon ? (-1).ToString() : iPriceLevel.ToString());
                }
                if (dIndex.ContainsKey(stKey))
                {
                    iRowIndex = dIndex[stKey];
                }
                else
                {
                    // An unknown key falls back to the default row of the same type, 2~-1 or 1~-1.
                    // If the table has no such row, the indexer throws KeyNotFoundException.
                    stKey = bCoupon ? "2~-1" : "1~-1";//Default
                    iRowIndex = dIndex[stKey];
                }
                drRow = ds.Tables[0].Rows[iRowIndex];
                //===========================
                //Sum data and statistics
                //===========================
                drRow["iQty"] = Convert.ToDouble(drRow["iQty"]) + Convert.ToDouble(stDR["iQty"]);
                drRow["iQtyBeds"] = Convert.ToDouble(drRow["iQtyBeds"]) + Convert.ToDouble(stDR["iQtyBeds"]);
                drRow["cLina_NoCoupons"] = Convert.ToDecimal(drRow["cLina_NoCoupons"]) + Convert.ToDecimal(stDR["cLina_NoCoupons"]);
                drRow["cLina_CouponsOnly"] = Convert.ToDecimal(drRow["cLina_CouponsOnly"]) + Convert.ToDecimal(stDR["cLina_CouponsOnly"]);
                drRow["cExtras_NoCoupons"] = Convert.ToDecimal(drRow["cExtras_NoCoupons"]) + Convert.ToDecimal(stDR["cExtras_NoCoupons"]);
                drRow["cExtras_CouponsOnly"] = Convert.ToDecimal(drRow["cExtras_CouponsOnly"]) + Convert.ToDecimal(stDR["cExtras_CouponsOnly"]);
                drRow["cAgent"] = Convert.ToDecimal(drRow["cAgent"]) + Convert.ToDecimal(stDR["cAgent"]);
                drRow["cLina_Turists"] = Convert.ToDecimal(drRow["cLina_Turists"]) + Convert.ToDecimal(stDR["cLina_Turists"]);
                drRow["cExtras_Turists"] = Convert.ToDecimal(drRow["cExtras_Turists"]) + Convert.ToDecimal(stDR["cExtras_Turists"]);
                drRow["cDiscount"] = Convert.ToDecimal(drRow["cDiscount"]) + Convert.ToDecimal(stDR["cDiscount"]);
            }
            int iIndex = 0;
            // Pruning walks backwards with the same zero-sum test, so empty price levels and
            // coupons are dropped.
            for (int i = ds.Tables[0].Rows.Count; i > 0; i--)
            {
                iIndex = i - 1;
                drRow = ds.Tables[0].Rows[iIndex];
                if (Convert.ToDecimal(drRow["iQty"]) +
                    Convert.ToDecimal(drRow["cLina_NoCoupons"]) +
                    Convert.ToDecimal(drRow["cLina_CouponsOnly"]) +
                    Convert.ToDecimal(drRow["cExtras_CouponsOnly"]) +
                    Convert.ToDecimal(drRow["cExtras_NoCoupons"]) +
                    Convert.ToDecimal(drRow["cExtras_Turists"]) +
                    Convert.ToDecimal(drRow["cLina_Turists"]) == 0)
                {
                    ds.Tables[0].Rows.Remove(drRow);
                }
            }
            // Returns the remaining price level and coupon rows.
            return (ds);
        }


        /// <summary>
        /// Staistics by watch type or by realted to to sub item
        /// </summary>
        /// <param name="a_Item"></param>
        /// <param name="bHeadOffice"></param>
        /// <param name="iItemId"></param>
        /// <param name="dv"></param>
        /// <returns></returns>
        private DataSet dsRptByExtraId(CItem a_Item, bool bHeadOffice, Int16 iItemId, DataView dv)
        {
            DataSet ds = new DataSet();
            DataTable dtSource = new DataTable();
            ds.Tables.Add(dtSource);
            dtSource.Columns.Add("iItemId", typeof(Int16));
            dtSource.Columns.Add("iRefType", typeof(int));
            // iValue is an int here, and each row is keyed by item id, ref type and value
            // together.
            dtSource.Columns.Add("iValue", typeof(int));
            dtSource.Columns.Add("sEntityName", typeof(string));
            Dictionary<string, int> dIndex = new Dictionary<string, int>();
            //===============================
            // ExtraInfo table (for index)
            //===============================
            List<Int16> al = new List<Int16>();
            // A head office item collects every item dsItems returns except itself, while any
            // other item uses only itself.
            if (a_Item.bHeadOffice)
            {
                foreach (DataRow dr in _DBInterface.dsItems(a_Item.iItemId).Tables[0].Rows)
                {
                    if (a_Item.iItemId != Convert.ToInt16(dr["iItemId"]))
                    {
                        al.Add(Convert.ToInt16(dr["iItemId"]));
                    }
                }
            }
            else
            {
                al.Add(a_Item.iItemId);
            }

            foreach (Int16 i in al)
            {
                // For each item, extra info rows are added with iRefType 2 and that item's id,
                // then sub item rows with iRefType 1 whose item id is taken from the sub item row.
                DataSet dsExtraInfo = _DBInterface.dsExtraInfo(i, 0);
                foreach (DataRow dr in dsExtraInfo.Tables[0].Rows)
                {
                    DataRow dr2 = ds.Tables[0].NewRow();
                    dr2["iItemId"] = i;
                    dr2["iRefType"] = 2; //WatchType
                    dr2["iValue"] = dr["iExtraId"];
                    dr2["sEntityName"] = dr["sDesc"];
                    ds.Tables[0].Rows.Add(dr2);
                }
                DataSet dsSubItems = _DBInterface.dsSubItems(i, 0);
                foreach (DataRow dr in dsSubItems.Tables[0].Rows)
                {
                    DataRow dr2 = ds.Tables[0].NewRow();
                    dr2["iItemId"] = dr["iItemId"];
                    dr2["iRefType"] = 1; //SubItem
                    // The sub item id is assigned as text into the int column, and the column
                    // converts it back to an integer.
                    dr2["iValue"] = dr["iSubItemId"].ToString();
                    dr2["sEntityName"] = dr["sName"];
                    ds.Tables[0].Rows.Add(dr2);
                }
            }

            //=============================
            // Add Statistics Column
            //============================
            try
            {
                // Exceptions from adding the ByExtraId columns are ignored.
                ds = AddColumns_To_dsGroupBy(a_Item.iItemId, ds, cStat2_EntityType_e.ByExtraId);
            }
            catch
            { }
            //===============================
            //Build Index Dictionary
            //===============================
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                // Keys look like 4~2~6 for extra 6 of item 4 or 4~1~9 for sub item 9 of item 4. A
                // repeated key makes Add throw ArgumentException.
                string stRowKey = ds.Tables[0].Rows[i]["iItemId"].ToString() + "~" +
                    ds.Tables[0].Rows[i]["iRefType"].ToString() + "~" +
                    ds.Tables[0].Rows[i]["iValue"].ToString();
                dIndex.Add(stRowKey, i);
            }
            DataRow dr11, stDR;
            int iIndex1 = -1;
            Int16 iColRef = 0;
            int iExtraId = 0;
            int iExtraIdSub = 0;
            Int16 iItemIdSub = 0;
            foreach (DataRowView drv in dv)
            {
                stDR = drv.Row;
                //===================================
                //Finding index for Adding the record
                //===================================
                iItemIdSub = Convert.ToInt16(stDR["iItemId"]);
                iExtraIdSub = Convert.ToInt32(stDR["iSubItemId"]);
                // iExtraId goes through Convert.ToInt16, so a value beyond the Int16 range throws
                // OverflowException even though it is stored in an int.
                iExtraId = Convert.ToInt16(stDR["iExtraId"]);
                iColRef = Convert.ToInt16((iExtraId == 0) ? 1 : 2);//1-SubItem,2-WatchType

                string stKey;
                stKey = iItemIdSub.ToString() + "~" + iColRef.ToString() + "~" +
                    (iExtraId > 0 ? iExtraId.ToString() : iExtraIdSub.ToString());
                if (dIndex.ContainsKey(stKey))
                {
                    iIndex1 = dIndex[stKey];
                }
                else
                {
                    // A record with no matching row is summed into row 0, whichever item and type
                    // that row holds. With an empty table, the Rows[0] access below throws.
                    iIndex1 = 0;//Default
                }
                dr11 = ds.Tables[0].Rows[iIndex1];
                //===========================
                //Sum data and statistics
                //===========================
                dr11["iQty"] = Convert.ToDouble(dr11["iQty"]) + Convert.ToDouble(stDR["iQty"]);
                dr11["iQtyBeds"] = Convert.ToDouble(dr11["iQtyBeds"]) + Convert.ToDouble(stDR["iQtyBeds"]);
                dr11["cLina_NoCoupons"] = Convert.ToDecimal(dr11["cLina_NoCoupons"]) + Convert.ToDecimal(stDR["cLina_NoCoupons"]);
                dr11["cLina_CouponsOnly"] = Convert.ToDecimal(dr11["cLina_CouponsOnly"]) + Convert.ToDecimal(stDR["cLina_CouponsOnly"]);
                dr11["cExtras_NoCoupons"] = Convert.ToDecimal(dr11["cExtras_NoCoupons"]) + Convert.ToDecimal(stDR["cExtras_NoCoupons"]);
                dr11["cExtras_CouponsOnly"] = Convert.ToDecimal(dr11["cExtras_CouponsOnly"]) + Convert.ToDecimal(stDR["cExtras_CouponsOnly"]);
                dr11["cAgent"] = Convert.ToDecimal(dr11["cAgent"]) + Convert.ToDecimal(stDR["cAgent"]);
                dr11["cLina_Turists"] = Convert.ToDecimal(dr11["cLina_Turists"]) + Convert.ToDecimal(stDR["cLina_Turists"]);
                dr11["cExtras_Turists"] = Convert.ToDecimal(dr11["cExtras_Turists"]) + Convert.ToDecimal(stDR["cExtras_Turists"]);
                dr11["cDiscount"] = Convert.ToDecimal(dr11["cDiscount"]) + Convert.ToDecimal(stDR["cDiscount"]);
            }
            int iIndex3 = 0;
            // Pruning walks backwards with the same zero-sum test.
            for (int i1 = ds.Tables[0].Rows.Count; i1 > 0; i1--)
            {
                iIndex3 = i1 - 1;
                dr11 = ds.Tables[0].Rows[iIndex3];
                if (Convert.ToDecimal(dr11["iQty"]) +
                    Convert.ToDecimal(dr11["cLina_NoCoupons"]) +
                    Convert.ToDecimal(dr11["cLina_CouponsOnly"]) +
                    Convert.ToDecimal(dr11["cExtras_CouponsOnly"]) +
                    Convert.ToDecimal(dr11["cExtras_NoCoupons"]) +
                    Convert.ToDecimal(dr11["cExtras_Turists"]) +
                    Convert.ToDecimal(dr11["cLina_Turists"]) == 0)
                {
                    ds.Tables[0].Rows.Remove(dr11);
                }
            }
            // Returns the remaining extra and sub item rows.
            return (ds);
        }
    }
}
