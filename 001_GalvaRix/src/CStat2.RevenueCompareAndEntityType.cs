/*
 * Merges a previous-period revenue table into the current one so each row carries both periods
 * side by side, keyed by iParentDeptId. Both DataSets are changed in place. Blank cells become "0"
 * and five *_Prev columns are added to each first table. Previous-period amounts are then summed
 * onto the matching current row, or, for departments seen only in the previous period, appended as
 * new rows whose current figures are zero. Any exception ends the work silently, and dsRpt is
 * returned in whatever state it had reached.
 */
using System;
using System.Data;
using System.Collections.Generic;
namespace GalvaRix
{
    public partial class CStat2
    {
        /// <summary>
        /// Precondition: both first tables have the same column layout and neither already has the
        /// *_Prev columns. Rows from dsRpt_prev are appended by ItemArray position. A repeated call
        /// throws at Columns.Add, and the outer catch swallows that.
        /// </summary>
        public static DataSet dsMergeForComparingPeriods_RevenueByInv2(DataSet dsRpt, DataSet dsRpt_prev)
        {
            try
            {
                //import 0 instead of null
                for (int i = 0; i < dsRpt.Tables[0].Rows.Count; i++)
                {
                    System.Data.DataRow row = dsRpt.Tables[0].Rows[i];
                    for (int j = 0; j < dsRpt.Tables[0].Columns.Count; j++)
                    {
                        string str = row[j].ToString();
                        // DBNull and empty strings both read as empty here. The string "0" is then
                        // converted by the DataRow to the column's type, so a column whose type
                        // cannot take "0" throws and ends the whole method through the outer
                        // catch.
                        if (string.IsNullOrEmpty(row[j].ToString()))
                        {
                            row[j] = "0";
                        }
                    }
                }
                
                //import 0 instead of null
                try
                {
                    for (int i = 0; i < dsRpt_prev.Tables[0].Rows.Count; i++)
                    {
                        System.Data.DataRow row = dsRpt_prev.Tables[0].Rows[i];
                        for (int j = 0; j < dsRpt_prev.Tables[0].Columns.Count; j++)
                        {
                            string str = row[j].ToString();
                            if (string.IsNullOrEmpty(row[j].ToString()))
                            {
                                row[j] = "0";
                            }
                        }
                    }
                }
                catch (System.Exception) { }

                Dictionary<System.String, DataRow> dItems = new Dictionary<System.String, DataRow>();

                // The same five columns go on both tables so that a previous-period row's
                // ItemArray lines up with dsRpt's columns when it is appended at the end.
                dsRpt.Tables[0].Columns.Add("iQty_Prev", typeof(int));
                dsRpt.Tables[0].Columns.Add("cSumPatur_Prev", typeof(decimal));
                dsRpt.Tables[0].Columns.Add("cSumHayav_Prev", typeof(decimal));
                dsRpt.Tables[0].Columns.Add("cSumVat_Prev", typeof(decimal));
                dsRpt.Tables[0].Columns.Add("cDiscount_Prev", typeof(decimal));

                dsRpt_prev.Tables[0].Columns.Add("iQty_Prev", typeof(int));
                dsRpt_prev.Tables[0].Columns.Add("cSumPatur_Prev", typeof(decimal));
                dsRpt_prev.Tables[0].Columns.Add("cSumHayav_Prev", typeof(decimal));
                dsRpt_prev.Tables[0].Columns.Add("cSumVat_Prev", typeof(decimal));
                dsRpt_prev.Tables[0].Columns.Add("cDiscount_Prev", typeof(decimal));

                // New columns start as DBNull. They are set to 0 so the later Convert.ToInt32 and
                // ToDecimal additions onto current rows have a number to start from.
                for (int i = 0; i < dsRpt.Tables[0].Rows.Count; ++i)
                {
                    dsRpt.Tables[0].Rows[i]["iQty_Prev"] = 0;
                    dsRpt.Tables[0].Rows[i]["cSumPatur_Prev"] = 0;
                    dsRpt.Tables[0].Rows[i]["cSumHayav_Prev"] = 0;
                    dsRpt.Tables[0].Rows[i]["cSumVat_Prev"] = 0;
                    dsRpt.Tables[0].Rows[i]["cDiscount_Prev"] = 0;
                }

                for (int i = 0; i < dsRpt.Tables[0].Rows.Count; ++i)
                {
                    DataRow row = dsRpt.Tables[0].Rows[i];

                    string col1value = row["iParentDeptId"].ToString();

                    dsRpt.Tables[0].Rows[i]["iQty_Prev"] = 0;
                    dsRpt.Tables[0].Rows[i]["cSumPatur_Prev"] = 0;
                    dsRpt.Tables[0].Rows[i]["cSumHayav_Prev"] = 0;
                    dsRpt.Tables[0].Rows[i]["cSumVat_Prev"] = 0;
                    dsRpt.Tables[0].Rows[i]["cDiscount_Prev"] = 0;


                    // Only the first current row per department key is kept, so later duplicates
                    // receive no previous-period amounts.
                    if (!dItems.ContainsKey(col1value))
                    {
                        dItems.Add(col1value, row);
                    }
                }
                // Each previous row moves its figures into the *_Prev columns and zeroes the
                // current-period ones, so if it is appended later it shows only previous-period
                // values.
                for (int i = 0; i < dsRpt_prev.Tables[0].Rows.Count; ++i)
                {
                    DataRow row = dsRpt_prev.Tables[0].Rows[i];

                    string col1value = row["iParentDeptId"].ToString();

                    //prev year columns
                    dsRpt_prev.Tables[0].Rows[i]["iQty_Prev"] = row["iQty"];
                    dsRpt_prev.Tables[0].Rows[i]["cSumPatur_Prev"] = row["cSumPatur"];
                    dsRpt_prev.Tables[0].Rows[i]["cSumHayav_Prev"] = row["cSumHayav"];
                    dsRpt_prev.Tables[0].Rows[i]["cSumVat_Prev"] = row["cSumVat"];
                    dsRpt_prev.Tables[0].Rows[i]["cDiscount_Prev"] = row["cDiscount"];


                    //current year columns
                    dsRpt_prev.Tables[0].Rows[i]["iQty"] = 0;
                    dsRpt_prev.Tables[0].Rows[i]["cSumPatur"] = 0;
                    dsRpt_prev.Tables[0].Rows[i]["cSumHayav"] = 0;
                    dsRpt_prev.Tables[0].Rows[i]["cSumVat"] = 0;
                    dsRpt_prev.Tables[0].Rows[i]["cDiscount"] = 0;


                    // The key may belong to a current row or to an earlier previous-period row
                    // added below, so repeated previous rows for one department accumulate.
                    // Example: dept 7 in dsRpt with previous rows of iQty 3 and 2 gives its
                    // current row iQty_Prev 5. Dept 9 absent from dsRpt with previous rows of 4
                    // and 1 leaves the first of those rows with iQty_Prev 5.
                    if (dItems.ContainsKey(col1value))
                    {
                        DataRow row2 = dItems[col1value];
                        // The sums are written as strings, and the DataRow converts them back to
                        // the int and decimal column types.
                        row2["iQty_Prev"] = (Convert.ToInt32(row2["iQty_Prev"]) + Convert.ToInt32(row["iQty_Prev"])).ToString();
                        row2["cSumPatur_Prev"] = (Convert.ToDecimal(row2["cSumPatur_Prev"]) + Convert.ToDecimal(row["cSumPatur_Prev"])).ToString();
                        row2["cSumHayav_Prev"] = (Convert.ToDecimal(row2["cSumHayav_Prev"]) + Convert.ToDecimal(row["cSumHayav_Prev"])).ToString();
                        row2["cSumVat_Prev"] = (Convert.ToDecimal(row2["cSumVat_Prev"]) + Convert.ToDecimal(row["cSumVat_Prev"])).ToString();
                        row2["cDiscount_Prev"] = (Convert.ToDecimal(row2["cDiscount_Prev"]) + Convert.ToDecimal(row["cDiscount_Prev"])).ToString();


                        dItems[col1value] = row2;
                    }
                    else
                    {
                        dItems.Add(col1value, row);
                    }
                }
                // All current rows were entered first, so only keys that came from dsRpt_prev fail
                // this lookup. The comparison is numeric, so keys must parse as Int32. Each check
                // scans all of dsRpt, including rows appended by earlier iterations.
                foreach (var item in dItems)
                {
                    bool found = false;

                    for (int c = 0; !found && c < dsRpt.Tables[0].Rows.Count; c++)
                    {
                        System.Data.DataRow row = dsRpt.Tables[0].Rows[c];
                        if (System.Convert.ToInt32(item.Key) == System.Convert.ToInt32(row["iParentDeptId"]))
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        // ItemArray copies the values into a new row of dsRpt, and the source row
                        // stays in dsRpt_prev.
                        dsRpt.Tables[0].Rows.Add(item.Value.ItemArray);
                    }
                }
            }
            catch (System.Exception) { }

            return dsRpt;
        }

        #region

        /// <summary>
        /// Eighteen members take implicit values 0 to 17 in declaration order. Inserting or
        /// reordering members changes the number of every later one wherever values are stored or
        /// compared as integers.
        /// </summary>
        public enum cStat2_EntityType_e
        {
            ByItem,
            ByRoomType,
            ByRoomNum,
            ByAgent,
            BySalesSegment,
            ByAdvertiserId,
            ByPayClientId,
            ByDeptId,
            ByOrder,
            ByCustom1,
            ByMonth,
            ByCompany,
            ByAgentOrAdvertiser,
            ByPayClientId_AllClients,
            ByPriceLevel,
            ByExtraId,
            BySaleId,
            ByGroups_Individuals,
        }
        #endregion
    }
}
