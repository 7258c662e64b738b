/*
 * Turns per-line statistics into report DataSets. It flattens the lstStatLines entries into one
 * wide table, and it rolls a DataView's rows up into one row per grouping entity (an item/company
 * pair, or an agent or advertiser). Each grouping sums quantity and money columns, drops groups
 * whose totals come to zero, and fills in display names through _DBInterface and _eLang.
 * AddColumns_To_dsGroupBy supplies the shared summed and derived columns and an optional catch-all
 * "Without ..." row. It must run after the caller's key columns exist and before any summing,
 * because it zeroes the numeric columns of every row already in the table. The FillStatLines
 * overloads fill in false or 0 defaults and forward to a wider overload.
 */
using System;
using System.Collections.Generic;
using System.Data;
using EldeTro;
using Newtonsoft.Json.Linq;

namespace GalvaRix
{
    /// <summary>
    /// Generates Statistical reports
    /// </summary>
    public partial class CStat2
    {
        #region In charge of generating statistics

        /// <summary>
        /// Groups the view's rows by item/company pair and sums their quantities and amounts into
        /// one output row per pair. A row is appended the first time a pair is seen, and its key is
        /// appended to lstRooms at the same moment, so a key's list position is also its row index.
        /// If grouping or empty-row removal throws, the method returns null. If only the naming
        /// pass fails, the data is still returned, with some provisional labels left in place.
        /// </summary>
        private DataSet dsRptByCompany(CItem a_Item, bool bHeadOffice, short iItemId, DataView dv)
        {
            DataRow drRow, drView;
            List<long> lstRooms = new List<long>();

            DataSet dsThis = new DataSet();


            // The entity columns are created first, so the shared total columns that
            // AddColumns_To_dsGroupBy appends come after them.
            DataTable dtDept = new DataTable("DeptTable");
            dsThis.Tables.Add(dtDept);

            dtDept.Columns.Add("iEntityType", System.Type.GetType("System.Int16"));
            dtDept.Columns.Add("iEntityId", System.Type.GetType("System.Int32"));
            dtDept.Columns.Add("sEntityName", System.Type.GetType("System.String"));
            dtDept.Columns.Add("clTotalLine", System.Type.GetType("System.Decimal"));

            try
            {
                // The table has no rows yet, so the helper's zeroing loop touches nothing.
                // ByCompany matches none of its catch-all cases, so no "Without" row is added. A
                // failure here is ignored; if the total columns end up missing, the row writes
                // below throw and the method returns null.
                dsThis = AddColumns_To_dsGroupBy(a_Item.iItemId, dsThis, CStat2.cStat2_EntityType_e.ByCompany);
            }
            catch
            {
            }

            // These three locals are reused on every pass of the loop below.
            int iCompanyId = 0;
            long iToSearch = 0;
            int iLstIndx = -1;
            try
            {
                // Rows are visited in the view's current sort and filter order, and only rows
                // visible through the view are counted.
                foreach (DataRowView drVw in dv)
                {
                    drView = drVw.Row;

                    // company id
                    iCompanyId = Convert.ToInt32(drView["iCompanyId"]);
                    // Negative company ids are folded into 0, so they join the company-0 group,
                    // which the naming pass labels "Without Company".
                    if (iCompanyId < 0)
                    {
                        iCompanyId = 0;
                    }
                    Int16 iitmid = 0;
                    // Convert.ToInt16 throws for an item id outside the Int16 range, and that
                    // sends the whole method to its null result.
                    iitmid = Convert.ToInt16(drView["iItemId"]);
                    // Builds the grouping key from the item id in the high 32 bits and the company
                    // id in the low 32 bits, so each item/company pair gets its own key.
                    iToSearch = ((long)iitmid << 32) | (uint)iCompanyId;
                    // Example: item 3 and company 17 give 3 × 4294967296 + 17 = 12884901905; the
                    // uint cast zero-extends the company part so it fills only the low 32 bits.
                    // IndexOf is a linear scan, and its result equals the row index because
                    // nothing is removed until this loop ends.
                    iLstIndx = lstRooms.IndexOf(iToSearch);
                    if (iLstIndx < 0)
                    {
                        // create a new List line:
                        drRow = dsThis.Tables[0].NewRow();
                        drRow["iEntityId"] = iCompanyId;
                        // A provisional label, e.g. "17 - 3" for company 17 in item 3 when
                        // bHeadOffice is set, or "17" otherwise. The naming pass below replaces
                        // it.
                        drRow["sEntityName"] = iCompanyId.ToString() +
                            (bHeadOffice ? " - " + iitmid.ToString() : "");
                        // init values
                        drRow["iQty"] = drRow["iQtyBeds"] = 0;
                        drRow["cLina_NoCoupons"] = drRow["cLina_CouponsOnly"] = 0;
                        drRow["cExtras_NoCoupons"] = 0;
                        drRow["cExtras_CouponsOnly"] = 0;
                        drRow["cAgent"] = 0;
                        drRow["cLina_Turists"] = 0;
                        drRow["cExtras_Turists"] = 0;
                        drRow["cDiscount"] = 0;

                        dsThis.Tables[0].Rows.Add(drRow);

                        lstRooms.Add(iToSearch);
                        // Reading the index back after the append gives the new row's position,
                        // which is the last one.
                        iLstIndx = lstRooms.IndexOf(iToSearch);
                    }

                    // iItemId is rewritten on every pass, but all rows in a group share it because
                    // the key contains the item id.
                    drRow = dsThis.Tables[0].Rows[iLstIndx];
                    drRow["iItemId"] = Convert.ToInt16(drView["iItemId"]);
                    // Quantities are added as double and then stored back into the Int32 iQty and
                    // iQtyBeds columns created by the helper.
                    drRow["iQty"] = Convert.ToDouble(drRow["iQty"]) + Convert.ToDouble(drView["iQty"]);
                    drRow["iQtyBeds"] = Convert.ToDouble(drRow["iQtyBeds"]) + Convert.ToDouble(drView["iQtyBeds"]);
                    drRow["cLina_NoCoupons"] = Convert.ToDecimal(drRow["cLina_NoCoupons"])
                        + Convert.ToDecimal(drView["cLina_NoCoupons"]);
                    drRow["cLina_CouponsOnly"] = Convert.ToDecimal(drRow["cLina_CouponsOnly"])
                        + Convert.ToDecimal(drView["cLina_CouponsOnly"]);
                    drRow["cExtras_NoCoupons"] = Convert.ToDecimal(drRow["cExtras_NoCoupons"])
                        + Convert.ToDecimal(drView["cExtras_NoCoupons"]);
                    drRow["cExtras_CouponsOnly"] = Convert.ToDecimal(drRow["cExtras_CouponsOnly"])
                        + Convert.ToDecimal(drView["cExtras_CouponsOnly"]);
                    drRow["cAgent"] = Convert.ToDecimal(drRow["cAgent"])
                        + Convert.ToDecimal(drView["cAgent"]);
                    drRow["cLina_Turists"] = Convert.ToDecimal(drRow["cLina_Turists"])
                         + Convert.ToDecimal(drView["cLina_Turists"]);
                    drRow["cExtras_Turists"] = Convert.ToDecimal(drRow["cExtras_Turists"])
                        + Convert.ToDecimal(drView["cExtras_Turists"]);

                    // cDiscount is summed like the other amounts but plays no part in the
                    // empty-row test below.
                    drRow["cDiscount"] = Convert.ToDecimal(drRow["cDiscount"])
                        + Convert.ToDecimal(drView["cDiscount"]);
                }

                // remove empty lines from datatable:
                int iRows = 0;
                // Walks backwards so a removal does not shift the rows still to be visited. A
                // group is dropped when its quantity plus the six line and extras amounts sum to
                // 0, so one that holds only cAgent or cDiscount amounts is removed. Positive and
                // negative values that cancel out also count as zero. lstRooms no longer matches
                // row positions after this, and it is not used again.
                for (int i = dsThis.Tables[0].Rows.Count; i > 0; i--)
                {
                    iRows = i - 1;
                    drRow = dsThis.Tables[0].Rows[iRows];
                    if (Convert.ToDecimal(drRow["iQty"])
                        + Convert.ToDecimal(drRow["cLina_NoCoupons"])
                        + Convert.ToDecimal(drRow["cLina_CouponsOnly"])
                        + Convert.ToDecimal(drRow["cExtras_CouponsOnly"])
                        + Convert.ToDecimal(drRow["cExtras_NoCoupons"])
                        + Convert.ToDecimal(drRow["cExtras_Turists"])
                        + Convert.ToDecimal(drRow["cLina_Turists"]) == 0)
                    {
                        dsThis.Tables[0].Rows.Remove(drRow);
                    }
                }


                // The naming pass has its own try, so a failed name lookup does not discard the
                // grouped data. The rows before the failing one get their names, and the rest keep
                // their provisional labels.
                try
                {
                    int iClientId = 0;
                    // Built once and used for every group whose entity id is 0, including the
                    // negative ids folded earlier.
                    string sWithoutCompany = _DBInterface.Translate("Without", _eLang) + " " +
                        _DBInterface.Translate("Company", _eLang);
                    for (int i = 0; i < dsThis.Tables[0].Rows.Count; i++)
                    {
                        drRow = dsThis.Tables[0].Rows[i];
                        iClientId = Convert.ToInt32(drRow["iEntityId"]);
                        if (iClientId > 0)
                        {
                            // A new CClientLight is created for each row, using that row's item
                            // id, and sFullName is read after the client id is set.
                            CClientLight cClient = new CClientLight(Convert.ToInt16(drRow["iItemId"]), _DBInterface);
                            cClient.iClientId = iClientId;
                            drRow["sEntityName"] = cClient.sFullName;
                        }
                        else
                        {
                            drRow["sEntityName"] = sWithoutCompany;
                        }
                    }
                }
                catch
                {
                }
            }
            catch (Exception)
            {
                // Any failure during grouping or removal discards the partial result, so callers
                // must handle a null DataSet.
                dsThis = null;
            }



            return dsThis;
        }

        /// <summary>
        /// Builds one output row per agent, then one per advertiser, then a catch-all row, and sums
        /// the view's rows into them. Agent rows come from dsAgents and advertiser rows from
        /// dsAdvertisers, both for the parent item. A view row is routed by its agent id, or by its
        /// advertiser id when the agent id is 0. Zero-total rows are removed before returning.
        /// Unlike dsRptByCompany, exceptions in the summing loop are not caught here, so they reach
        /// the caller.
        /// </summary>
        private DataSet dsRptByAgentOrAdvertiser(CItem a_Item, bool bHeadOffice, short iItemId, DataView dv)
        {
            DataSet dsData = new DataSet();
            DataTable dtData = new DataTable();
            CClientLight c = null;

            dsData.Tables.Add(dtData);
            dtData.Columns.Add("iAgentId", Type.GetType("System.Int32"));
            dtData.Columns.Add("iClientId", Type.GetType("System.Int32"));
            dtData.Columns.Add("sEntityName", Type.GetType("System.String"));

            List<int> lAgents = new List<int>();

            // Each agent starts with an empty name; names are filled in below only for agent ids
            // greater than 0.
            foreach (DataRow dr in _DBInterface.dsAgents(
            a_Item.iParentItemId).Tables[0].Rows)
            {
                DataRow drNew = dsData.Tables[0].NewRow();

                drNew["iAgentId"] = dr["iAgentId"];
                drNew["iClientId"] = dr["iClientId"];
                drNew["sEntityName"] = "";

                dsData.Tables[0].Rows.Add(drNew);
            }

            try
            {
                // The helper zeroes the summed columns on the agent rows loaded above. Its
                // ByAgentOrAdvertiser catch-all writes iAdvertiserId, which this table lacks, so
                // that write throws inside the helper's own try and the agent table gets no
                // catch-all row.
                dsData = AddColumns_To_dsGroupBy(a_Item.iItemId, dsData, CStat2.cStat2_EntityType_e.ByAgentOrAdvertiser);
            }
            catch
            {
            }

            // lAgents is filled before any advertiser rows are appended, so an agent's position in
            // lAgents is its row index in dsData.
            for (int i = 0; i < dsData.Tables[0].Rows.Count; i++)
            {
                lAgents.Add(Convert.ToInt32(dsData.Tables[0].Rows[i]["iAgentId"]));
                if (Convert.ToInt32(dsData.Tables[0].Rows[i]["iAgentId"]) > 0)
                {
                    try
                    {
                        // One CClientLight instance is created on the first agent with a positive
                        // id and reused for the rest, with its item and client ids reset on each
                        // pass.
                        if (c == null)
                        {
                            c = new CClientLight(a_Item.iParentItemId, _DBInterface);
                        }
                        if (c.iItemId != a_Item.iParentItemId)
                        {
                            c.iItemId = a_Item.iParentItemId;
                        }
                        // "iClientID" differs in case from the "iClientId" column; DataTable
                        // column lookup by name falls back to a case-insensitive match when no
                        // exact match exists. A failed lookup is swallowed and leaves the name
                        // empty.
                        c.iClientId = Convert.ToInt32(dsData.Tables[0].Rows[i]["iClientID"]);
                        dsData.Tables[0].Rows[i]["sEntityName"] = c.sFullName;
                    }
                    catch
                    {
                    }
                }
            }

            DataSet dsAdvertisers;

            // Columns are created in the same order as the agent table: id, iClientId,
            // sEntityName, then the helper's columns. Rows are later copied by ItemArray position,
            // so each advertiser id lands in dsData's iAgentId column.
            dsAdvertisers = new DataSet();
            dtData = new DataTable();
            dsAdvertisers.Tables.Add(dtData);
            dtData.Columns.Add("iAdvertiserId", Type.GetType("System.Int32"));
            dtData.Columns.Add("iClientId", Type.GetType("System.Int32"));
            dtData.Columns.Add("sEntityName", Type.GetType("System.String"));

            Dictionary<int, int> dicAdvertisers;

            dicAdvertisers = new Dictionary<int, int>();

            foreach (DataRow dr in _DBInterface.dsAdvertisers(a_Item.iParentItemId, 0).Tables[0].Rows)
            {
                DataRow drNew = dsAdvertisers.Tables[0].NewRow();

                drNew["iAdvertiserId"] = dr["iAdvertiserId"];
                drNew["iClientId"] = 0;
                // Advertiser names come straight from sDesc, with no client lookup.
                drNew["sEntityName"] = dr["sDesc"];

                dsAdvertisers.Tables[0].Rows.Add(drNew);
            }

            try
            {
                // This table has iAdvertiserId, so the helper appends the "Without Agent/Without
                // Advertisers" catch-all row with advertiser id 0 after the advertiser rows, and
                // zeroes the summed columns of all of them.
                dsAdvertisers = AddColumns_To_dsGroupBy(a_Item.iItemId, dsAdvertisers, CStat2.cStat2_EntityType_e.ByAgentOrAdvertiser);
            }
            catch
            {
            }

            // Each advertiser id is mapped to the index its copy will take in dsData (the row
            // count before the add). Example: with 4 agent rows, advertisers 7 and 9 map to 4 and
            // 5, and the catch-all id 0 maps to 6. A duplicate id makes Dictionary.Add throw, so
            // that copy is skipped and the first one kept.
            foreach (DataRow dr in dsAdvertisers.Tables[0].Rows)
            {
                try
                {
                    dicAdvertisers.Add(Convert.ToInt32(dr["iAdvertiserId"]), dsData.Tables[0].Rows.Count);
                    dsData.Tables[0].Rows.Add(dr.ItemArray);
                }
                catch
                {
                }
            }

            DataRow drRow, drView;
            int iLstIndx = -1;
            int iAgentId = 0;

            // The sort changes only the order of visits, not the sums, and it stays set on the
            // caller's view after this method returns.
            dv.Sort = "iAgentId ASC, iAdvertiserId ASC";

            foreach (DataRowView drVw in dv)
            {
                drView = drVw.Row;
                iAgentId = Convert.ToInt32(drView["iAgentId"]);
                // An agent id not found among the agent rows falls back to row 0, which is the
                // first agent row, or the first advertiser row when no agents were loaded.
                iLstIndx = lAgents.IndexOf(iAgentId);

                if (iLstIndx < 0)
                {
                    iLstIndx = 0;
                }

                // Agent id 0 routes by advertiser id instead, and advertiser 0 goes to the
                // catch-all row. An advertiser id missing from dicAdvertisers throws
                // KeyNotFoundException, which is swallowed; the index from the agent lookup is
                // then kept, which is row 0 unless some agent row has id 0.
                if (iAgentId == 0)
                {
                    try
                    {
                        iAgentId = Convert.ToInt32(drView["iAdvertiserId"]);
                        iLstIndx = dicAdvertisers[iAgentId];
                    }
                    catch
                    {
                    }
                }

                // If dsData has no rows at all, Rows[iLstIndx] throws and the exception leaves
                // this method.
                drRow = dsData.Tables[0].Rows[iLstIndx];
                drRow["iQty"] = Convert.ToDouble(drRow["iQty"]) + Convert.ToDouble(drView["iQty"]);
                drRow["iQtyBeds"] = Convert.ToDouble(drRow["iQtyBeds"]) + Convert.ToDouble(drView["iQtyBeds"]);
                drRow["cLina_NoCoupons"] = Convert.ToDecimal(drRow["cLina_NoCoupons"])
                    + Convert.ToDecimal(drView["cLina_NoCoupons"]);
                drRow["cLina_CouponsOnly"] = Convert.ToDecimal(drRow["cLina_CouponsOnly"])
                    + Convert.ToDecimal(drView["cLina_CouponsOnly"]);
                drRow["cExtras_NoCoupons"] = Convert.ToDecimal(drRow["cExtras_NoCoupons"])
                    + Convert.ToDecimal(drView["cExtras_NoCoupons"]);
                drRow["cExtras_CouponsOnly"] = Convert.ToDecimal(drRow["cExtras_CouponsOnly"])
                    + Convert.ToDecimal(drView["cExtras_CouponsOnly"]);
                drRow["cAgent"] = Convert.ToDecimal(drRow["cAgent"])
                    + Convert.ToDecimal(drView["cAgent"]);
                drRow["cLina_Turists"] = Convert.ToDecimal(drRow["cLina_Turists"])
                     + Convert.ToDecimal(drView["cLina_Turists"]);
                drRow["cExtras_Turists"] = Convert.ToDecimal(drRow["cExtras_Turists"])
                    + Convert.ToDecimal(drView["cExtras_Turists"]);

                drRow["cDiscount"] = Convert.ToDecimal(drRow["cDiscount"])
                    + Convert.ToDecimal(drView["cDiscount"]);
            }

            int iRows = 0;

            // Same backward removal and zero test as in dsRptByCompany; cAgent and cDiscount are
            // not counted.
            for (int i = dsData.Tables[0].Rows.Count; i > 0; i--)
            {
                iRows = i - 1;
                drRow = dsData.Tables[0].Rows[iRows];
                if (Convert.ToDecimal(drRow["iQty"])
                    + Convert.ToDecimal(drRow["cLina_NoCoupons"])
                    + Convert.ToDecimal(drRow["cLina_CouponsOnly"])
                    + Convert.ToDecimal(drRow["cExtras_CouponsOnly"])
                    + Convert.ToDecimal(drRow["cExtras_NoCoupons"])
                    + Convert.ToDecimal(drRow["cExtras_Turists"])
                    + Convert.ToDecimal(drRow["cLina_Turists"]) == 0)
                {
                    dsData.Tables[0].Rows.Remove(drRow);
                }
            }


            return dsData;
        }

        /// <summary>
        /// Appends the shared summed and derived columns to the first table of dsData, and adds a
        /// catch-all "Without ..." row for the grouping kinds that have one. It then stamps iItemId
        /// on every row and zeroes its numeric columns. The caller's key columns must already
        /// exist, since the catch-all rows write to them. Returns the same DataSet instance it
        /// received.
        /// </summary>
        private DataSet AddColumns_To_dsGroupBy(short iItemId, DataSet dsData,
            CStat2.cStat2_EntityType_e eByWhat)
        {
            bool bCancelOut = false;
            DataRow drRow;

            try
            {
                // If iItemId already exists, the add throws; bCancelOut then stops the per-row
                // stamp below from overwriting the caller's item ids.
                dsData.Tables[0].Columns.Add("iItemId", System.Type.GetType("System.Int16"));
            }
            catch
            {
                bCancelOut = true;
            }

            // These adds are not guarded, so a name that already exists throws to the caller; only
            // iItemId and cAgent tolerate an existing column.
            dsData.Tables[0].Columns.Add("iQty", System.Type.GetType("System.Int32"));
            dsData.Tables[0].Columns.Add("iQtyBeds", System.Type.GetType("System.Int32"));
            dsData.Tables[0].Columns.Add("cLina_NoCoupons", System.Type.GetType("System.Decimal"));
            dsData.Tables[0].Columns.Add("cLina_CouponsOnly", System.Type.GetType("System.Decimal"));
            dsData.Tables[0].Columns.Add("cExtras_NoCoupons", System.Type.GetType("System.Decimal"));
            dsData.Tables[0].Columns.Add("cExtras_CouponsOnly", System.Type.GetType("System.Decimal"));
            try
            {
                // Guarded so that a table already holding a cAgent column keeps it and the
                // remaining columns are still added.
                dsData.Tables[0].Columns.Add("cAgent", System.Type.GetType("System.Decimal"));
            }
            catch
            {
            }
            dsData.Tables[0].Columns.Add("cDiscount", System.Type.GetType("System.Decimal"));
            dsData.Tables[0].Columns.Add("cLina_Turists", System.Type.GetType("System.Decimal"));
            dsData.Tables[0].Columns.Add("cExtras_Turists", System.Type.GetType("System.Decimal"));

            // cLina, cExtras and the totals and ratios below are created and zeroed here; the
            // grouping methods in this file sum only the base columns.
            dsData.Tables[0].Columns.Add("cLina", System.Type.GetType("System.Decimal"));
            dsData.Tables[0].Columns.Add("cExtras", System.Type.GetType("System.Decimal"));
            dsData.Tables[0].Columns.Add("cTotalLine", System.Type.GetType("System.Decimal"));
            dsData.Tables[0].Columns.Add("cTotalLine_Minus_cAgent", System.Type.GetType("System.Decimal"));
            dsData.Tables[0].Columns.Add("cTotal_Percent", System.Type.GetType("System.Decimal"));
            dsData.Tables[0].Columns.Add("cIncomeDivQty", System.Type.GetType("System.Decimal"));
            dsData.Tables[0].Columns.Add("cIncomeDivQtyBeds", System.Type.GetType("System.Decimal"));
            dsData.Tables[0].Columns.Add("cTotal_Discount", System.Type.GetType("System.Decimal"));

            // The catch-all row carries key 0, or -1 for price levels, so view rows without an
            // entity have a row to land in. In the cases without a try, a missing key column
            // throws out of the helper.
            switch (eByWhat)
            {
                case cStat2_EntityType_e.ByRoomNum:
                    drRow = dsData.Tables[0].NewRow();
                    drRow["iItemId"] = iItemId;
                    drRow["iRoomId"] = 0;
                    drRow["sEntityName"] = _DBInterface.Translate("Without", _eLang) + " " +
                        _DBInterface.Translate("Room", _eLang);
                    dsData.Tables[0].Rows.Add(drRow);
                    break;
                case cStat2_EntityType_e.ByAgent:
                    drRow = dsData.Tables[0].NewRow();
                    drRow["iItemId"] = iItemId;
                    drRow["iAgentId"] = 0;
                    drRow["sEntityName"] = _DBInterface.Translate("Without", _eLang) + " " +
                        _DBInterface.Translate("Agent", _eLang);
                    dsData.Tables[0].Rows.Add(drRow);
                    break;
                case cStat2_EntityType_e.BySalesSegment:
                    drRow = dsData.Tables[0].NewRow();
                    drRow["iItemId"] = iItemId;
                    drRow["iSalesSegment"] = 0;
                    drRow["sEntityName"] = _DBInterface.Translate("Without", _eLang) + " " +
                        _DBInterface.Translate("SalesSegment", _eLang);
                    dsData.Tables[0].Rows.Add(drRow);
                    break;
                case cStat2_EntityType_e.ByAdvertiserId:
                    drRow = dsData.Tables[0].NewRow();
                    drRow["iItemId"] = iItemId;
                    drRow["iAdvertiserId"] = 0;
                    drRow["sEntityName"] = _DBInterface.Translate("Without", _eLang) + " " +
                        _DBInterface.Translate("Advertisers", _eLang);
                    dsData.Tables[0].Rows.Add(drRow);
                    break;
                // Wrapped in try because only the advertiser-shaped table has iAdvertiserId; on
                // the agent-shaped table the write throws and no row is added.
                case cStat2_EntityType_e.ByAgentOrAdvertiser:
                    drRow = dsData.Tables[0].NewRow();
                    drRow["iItemId"] = iItemId;
                    try
                    {
                        drRow["iAdvertiserId"] = 0;
                        drRow["sEntityName"] =
                            _DBInterface.Translate("Without", _eLang) + " " +
                            _DBInterface.Translate("Agent", _eLang) + "/" +
                            _DBInterface.Translate("Without", _eLang) + " " +
                            _DBInterface.Translate("Advertisers", _eLang);
                        dsData.Tables[0].Rows.Add(drRow);
                    }
                    catch
                    {
                    }
                    break;
                // Adds three fixed rows, keyed by iRefType and iValue. Each has its own try, so a
                // missing column in one does not block the others.
                case cStat2_EntityType_e.ByPriceLevel:
                    drRow = dsData.Tables[0].NewRow();
                    drRow["iItemId"] = iItemId;
                    try
                    {
                        drRow["iRefType"] = 1;
                        drRow["iValue"] = -1;
                        drRow["sEntityName"] = _DBInterface.Translate("Without", _eLang) +
                            " " + _DBInterface.Translate("PriceLevel", _eLang);
                        dsData.Tables[0].Rows.Add(drRow);
                    }
                    catch
                    {
                    }

                    drRow = dsData.Tables[0].NewRow();
                    drRow["iItemId"] = iItemId;
                    try
                    {
                        drRow["iRefType"] = 1;
                        drRow["iValue"] = 254;
                        drRow["sEntityName"] = _DBInterface.Translate("Internet", _eLang);
                        dsData.Tables[0].Rows.Add(drRow);
                    }
                    catch
                    {
                    }

                    drRow = dsData.Tables[0].NewRow();
                    drRow["iItemId"] = iItemId;
                    try
                    {
                        drRow["iRefType"] = 2;
                        drRow["iValue"] = -1;
                        drRow["sEntityName"] = _DBInterface.Translate("Without", _eLang) +
                            " " + _DBInterface.Translate("Coupon", _eLang);
                        dsData.Tables[0].Rows.Add(drRow);
                    }
                    catch
                    {
                    }
                    break;
                case cStat2_EntityType_e.BySaleId:
                    drRow = dsData.Tables[0].NewRow();
                    drRow["iItemId"] = iItemId;
                    drRow["iSaleId"] = 0;
                    drRow["sEntityName"] = _DBInterface.Translate("other", _eLang);
                    dsData.Tables[0].Rows.Add(drRow);
                    break;
                // These kinds, and any kind not listed, including ByCompany, get no catch-all row.
                case cStat2_EntityType_e.ByPayClientId_AllClients:
                    break;
                case cStat2_EntityType_e.ByExtraId:
                    break;
                default:
                    break;
            }

            // Runs over every row, including rows the caller loaded before the call, so it resets
            // all their Decimal columns to 0, even Decimal columns the caller defined. iQty and
            // iQtyBeds are Int32 here, hence the separate name check.
            for (int i = 0; i < dsData.Tables[0].Rows.Count; i++)
            {
                if (!bCancelOut)
                {
                    // Stamps the iItemId argument on every row, including the caller's own rows,
                    // unless the column already existed.
                    dsData.Tables[0].Rows[i]["iItemId"] = iItemId;
                }
                for (int j = 0; j < dsData.Tables[0].Columns.Count; j++)
                {
                    if (dsData.Tables[0].Columns[j].DataType == System.Type.GetType("System.Decimal"))
                    {
                        dsData.Tables[0].Rows[i][j] = 0;
                    }
                    else if (dsData.Tables[0].Columns[j].ColumnName == "iQty" ||
                    dsData.Tables[0].Columns[j].ColumnName == "iQtyBeds")
                    {
                        dsData.Tables[0].Rows[i][j] = 0;
                    }
                }
            }

            return dsData;
        }

        /// <summary>
        /// Copies each entry of the shared lstStatLines list into a row of a new StatTable and
        /// derives per-line totals along the way. If any entry fails, the method returns null. The
        /// first failure sets dsData to null, and every later pass then throws on the null set and
        /// is caught again.
        /// </summary>
        private DataSet dsListToDs()
        {
            DataSet dsData = new DataSet();
            DataTable dtStat = new DataTable("StatTable");
            dsData.Tables.Add(dtStat);

            try
            {
                // If dsAddAllColumns stops partway, the missing columns make every row write
                // throw, so the method returns null.
                dsData = dsAddAllColumns(dsData);
            }
            catch
            {
            }

            DataRow drNew;
            for (int i = 0; i < lstStatLines.Count; i++)
            {
                try
                {
                    drNew = dsData.Tables[0].NewRow();
                    drNew["iStatus"] = lstStatLines[i].iStatus;
                    drNew["iItemId"] = lstStatLines[i].iItemId;
                    drNew["iSubItemId"] = lstStatLines[i].iSubItemId;
                    drNew["iOrderId"] = lstStatLines[i].iOrderId;
                    drNew["iResMode"] = lstStatLines[i].iResMode;
                    drNew["iRoomId"] = lstStatLines[i].iRoomId;
                    drNew["iExtraId"] = lstStatLines[i].iExtraId;
                    drNew["iTotalNights"] = lstStatLines[i].iTotalNights;
                    drNew["iNightsInRange"] = lstStatLines[i].iNightsInRange;
                    drNew["cLina_NoCoupons"] = lstStatLines[i].cLina_NoCoupons;
                    drNew["cLina_CouponsOnly"] = lstStatLines[i].cLina_CouponsOnly;
                    // Derived values are read back from the row, so the source fields they use
                    // must be assigned first.
                    drNew["cLina"] = Convert.ToDecimal(drNew["cLina_NoCoupons"])
                        + Convert.ToDecimal(drNew["cLina_CouponsOnly"]);
                    drNew["cExtras_NoCoupons"] = lstStatLines[i].cExtras_NoCoupons;
                    drNew["cExtras_CouponsOnly"] = lstStatLines[i].cExtras_CouponsOnly;
                    drNew["cExtras"] = Convert.ToDecimal(drNew["cExtras_NoCoupons"])
                        + Convert.ToDecimal(drNew["cExtras_CouponsOnly"]);
                    drNew["cAgent"] = lstStatLines[i].cAgent;
                    // Example: line amounts 100 + 20 = 120 and extras 30 + 0 = 30 give cTotalLine
                    // 150; with cAgent 15, cTotalLine_Minus_cAgent is 135.
                    drNew["cTotalLine"] = Convert.ToDecimal(drNew["cLina"])
                        + Convert.ToDecimal(drNew["cExtras"]);
                    drNew["cTotalLine_Minus_cAgent"] = Convert.ToDecimal(drNew["cTotalLine"])
                        - Convert.ToDecimal(drNew["cAgent"]);
                    drNew["cLina_Turists"] = lstStatLines[i].cLina_Turists;
                    drNew["cExtras_Turists"] = lstStatLines[i].cExtras_Turists;
                    drNew["iCurrency"] = lstStatLines[i].iCurrency;
                    drNew["cLina_NoCoupons_ForiegnCurrency"] = lstStatLines[i].cLina_NoCoupons_ForiegnCurrency;
                    drNew["iReservationLineId"] = lstStatLines[i].iReservationLineId;
                    drNew["iAdvertiserId"] = lstStatLines[i].iAdvertiserId;
                    drNew["iSaleId"] = lstStatLines[i].iSaleId;
                    drNew["iSelfCustFld_0"] = lstStatLines[i].iSelfCustFld_0;
                    drNew["iSelfCustFld_1"] = lstStatLines[i].iSelfCustFld_1;
                    drNew["iSelfCustFld_2"] = lstStatLines[i].iSelfCustFld_2;
                    drNew["iPayClientId"] = lstStatLines[i].iPayClientId;

                    drNew["iClientId"] = lstStatLines[i].iClientId;
                    drNew["iRoomClientId"] = lstStatLines[i].iRoomClientId;
                    drNew["iAgentId"] = lstStatLines[i].iAgentId;
                    drNew["sClientName"] = lstStatLines[i].sClientName;
                    drNew["iSalesSegment"] = lstStatLines[i].iSalesSegment;
                    drNew["iPriceLevel"] = lstStatLines[i].iPriceLevel;
                    drNew["iCouponId"] = lstStatLines[i].iCouponId;
                    drNew["iCouponItemId"] = lstStatLines[i].iCouponItemId;
                    drNew["iDeptId"] = lstStatLines[i].iDeptId;
                    drNew["sDeptDesc"] = lstStatLines[i].sDeptDesc;
                    drNew["iLineSource"] = lstStatLines[i].iLineSource;
                    drNew["iBoardBase"] = lstStatLines[i].iBoardBase;
                    drNew["iQty"] = lstStatLines[i].iQty;
                    drNew["iQty_Childs"] = lstStatLines[i].iQty_Childs;
                    drNew["iQtyBeds"] = lstStatLines[i].iQtyBeds;
                    // The flag is stored as 1 or 0 because bCoupon is an Int16 column.
                    drNew["bCoupon"] = lstStatLines[i].bCoupon ? 1 : 0;
                    drNew["iRoomStatus"] = lstStatLines[i].iRoomStatus;
                    drNew["iCompanyId"] = lstStatLines[i].iCompanyId;


                    // A quantity of 0 is replaced by 1, so every line counts at least once in
                    // quantity totals; iQty_Childs gets no such floor.
                    if (Convert.ToDecimal(drNew["iQty"]) == 0)
                    {
                        drNew["iQty"] = 1;
                    }
                    if (Convert.ToDecimal(drNew["iQtyBeds"]) == 0)
                    {
                        drNew["iQtyBeds"] = 1;
                    }

                    drNew["dtStart"] = lstStatLines[i].dtStart;
                    drNew["dtEnd"] = lstStatLines[i].dtEnd;
                    drNew["dtStart_AsIs"] = lstStatLines[i].dtStart_AsIs;
                    drNew["dtEnd_AsIs"] = lstStatLines[i].dtEnd_AsIs;
                    drNew["cExtras_PropertyOwner"] = lstStatLines[i].cExtras_PropertyOwner;
                    drNew["cPropertyOwnerFixed"] = lstStatLines[i].cPropertyOwnerFixed;
                    drNew["cAgentFixed"] = lstStatLines[i].cAgentFixed;
                    drNew["cExchangeRate"] = lstStatLines[i].cExchangeRate;
                    drNew["iExtraId"] = lstStatLines[i].iExtraId;
                    drNew["iAddsLineId"] = lstStatLines[i].iAddsLineId;
                    drNew["sAddsRemark"] = lstStatLines[i].sAddsRemark;
                    drNew["cDiscount"] = lstStatLines[i].cDiscount;
                    // The enum is stored as its int value in the Int32 column.
                    drNew["eExtraDebitType"] = (int)lstStatLines[i].eExtraDebitType;
                    dsData.Tables[0].Rows.Add(drNew);
                }
                catch (Exception)
                {
                    dsData = null;
                }
            }

            return dsData;
        }

        /// <summary>
        /// Defines the full column set of the flattened stat table on the first table. All adds
        /// share one try, so a failure, such as a name that already exists, stops at that column
        /// and the rest are quietly left out. Returns the same instance it received.
        /// </summary>
        private DataSet dsAddAllColumns(DataSet dsData)
        {
            try
            {
                dsData.Tables[0].Columns.Add("iStatus", System.Type.GetType("System.Int16"));
                dsData.Tables[0].Columns.Add("iItemId", System.Type.GetType("System.Int16"));
                dsData.Tables[0].Columns.Add("iSubItemId", System.Type.GetType("System.Int32"));
                dsData.Tables[0].Columns.Add("iOrderId", System.Type.GetType("System.Int32"));
                dsData.Tables[0].Columns.Add("iResMode", System.Type.GetType("System.Int16"));
                dsData.Tables[0].Columns.Add("iRoomId", System.Type.GetType("System.Int16"));
                dsData.Tables[0].Columns.Add("iExtraId", System.Type.GetType("System.Int16"));
                dsData.Tables[0].Columns.Add("iAddsLineId", System.Type.GetType("System.Int32"));
                dsData.Tables[0].Columns.Add("sAddsRemark", System.Type.GetType("System.String"));
                dsData.Tables[0].Columns.Add("iResLineId", System.Type.GetType("System.Int16"));
                dsData.Tables[0].Columns.Add("iTotalNights", System.Type.GetType("System.Int16"));
                dsData.Tables[0].Columns.Add("iNightsInRange", System.Type.GetType("System.Int16"));
                dsData.Tables[0].Columns.Add("cLina_NoCoupons", System.Type.GetType("System.Decimal"));
                dsData.Tables[0].Columns.Add("cLina_CouponsOnly", System.Type.GetType("System.Decimal"));
                dsData.Tables[0].Columns.Add("cExtras_NoCoupons", System.Type.GetType("System.Decimal"));
                dsData.Tables[0].Columns.Add("cExtras_CouponsOnly", System.Type.GetType("System.Decimal"));
                dsData.Tables[0].Columns.Add("cAgent", System.Type.GetType("System.Decimal"));
                dsData.Tables[0].Columns.Add("cLina_Turists", System.Type.GetType("System.Decimal"));
                dsData.Tables[0].Columns.Add("cExtras_Turists", System.Type.GetType("System.Decimal"));

                dsData.Tables[0].Columns.Add("iCurrency", System.Type.GetType("System.Int16"));
                dsData.Tables[0].Columns.Add("cLina_NoCoupons_ForiegnCurrency", System.Type.GetType("System.Decimal"));
                dsData.Tables[0].Columns.Add("iReservationLineId", System.Type.GetType("System.Int32"));
                dsData.Tables[0].Columns.Add("iAdvertiserId", System.Type.GetType("System.Int16"));
                dsData.Tables[0].Columns.Add("iSaleId", System.Type.GetType("System.Int32"));
                dsData.Tables[0].Columns.Add("iSelfCustFld_0", System.Type.GetType("System.Int32"));
                dsData.Tables[0].Columns.Add("iSelfCustFld_1", System.Type.GetType("System.Int32"));
                dsData.Tables[0].Columns.Add("iSelfCustFld_2", System.Type.GetType("System.Int32"));
                dsData.Tables[0].Columns.Add("iPayClientId", System.Type.GetType("System.Int32"));


                dsData.Tables[0].Columns.Add("iClientId", System.Type.GetType("System.Int32"));
                dsData.Tables[0].Columns.Add("iRoomClientId", System.Type.GetType("System.Int32"));
                dsData.Tables[0].Columns.Add("iAgentId", System.Type.GetType("System.Int32"));
                dsData.Tables[0].Columns.Add("sClientName", System.Type.GetType("System.String"));
                dsData.Tables[0].Columns.Add("iSalesSegment", System.Type.GetType("System.Int16"));
                dsData.Tables[0].Columns.Add("iPriceLevel", System.Type.GetType("System.Int16"));
                dsData.Tables[0].Columns.Add("iCouponId", System.Type.GetType("System.Int16"));
                dsData.Tables[0].Columns.Add("iCouponItemId", System.Type.GetType("System.Int16"));
                dsData.Tables[0].Columns.Add("sDeptDesc", System.Type.GetType("System.String"));
                dsData.Tables[0].Columns.Add("iDeptId", System.Type.GetType("System.Int16"));
                dsData.Tables[0].Columns.Add("iLineSource", System.Type.GetType("System.Int16"));
                dsData.Tables[0].Columns.Add("iBoardBase", System.Type.GetType("System.Int16"));
                // Quantities are Double in this table, while the grouping tables built by
                // AddColumns_To_dsGroupBy use Int32.
                dsData.Tables[0].Columns.Add("iQty", System.Type.GetType("System.Double"));
                dsData.Tables[0].Columns.Add("iQty_Childs", System.Type.GetType("System.Double"));
                dsData.Tables[0].Columns.Add("iQtyBeds", System.Type.GetType("System.Double"));
                dsData.Tables[0].Columns.Add("bCoupon", System.Type.GetType("System.Int16"));
                dsData.Tables[0].Columns.Add("iRoomStatus", System.Type.GetType("System.Int16"));

                dsData.Tables[0].Columns.Add("cLina", System.Type.GetType("System.Decimal"));
                dsData.Tables[0].Columns.Add("cExtras", System.Type.GetType("System.Decimal"));
                dsData.Tables[0].Columns.Add("cTotalLine", System.Type.GetType("System.Decimal"));
                dsData.Tables[0].Columns.Add("cTotalLine_Minus_cAgent", System.Type.GetType("System.Decimal"));

                dsData.Tables[0].Columns.Add("iCompanyId", System.Type.GetType("System.Int32"));

                dsData.Tables[0].Columns.Add("dtStart", System.Type.GetType("System.DateTime"));
                dsData.Tables[0].Columns.Add("dtEnd", System.Type.GetType("System.DateTime"));
                dsData.Tables[0].Columns.Add("dtStart_AsIs", System.Type.GetType("System.DateTime"));
                dsData.Tables[0].Columns.Add("dtEnd_AsIs", System.Type.GetType("System.DateTime"));
                dsData.Tables[0].Columns.Add("cExtras_PropertyOwner", System.Type.GetType("System.Decimal"));
                dsData.Tables[0].Columns.Add("cExchangeRate", System.Type.GetType("System.Decimal"));
                dsData.Tables[0].Columns.Add("cPropertyOwnerFixed", System.Type.GetType("System.Decimal"));
                dsData.Tables[0].Columns.Add("cAgentFixed", System.Type.GetType("System.Decimal"));
                dsData.Tables[0].Columns.Add("cDiscount", System.Type.GetType("System.Decimal"));
                dsData.Tables[0].Columns.Add("eExtraDebitType", System.Type.GetType("System.Int32"));
            }
            catch
            {
            }
            return dsData;
        }

        #endregion

        /// <summary>
        /// Forwards with false in the bIncludeCancelaed position.
        /// </summary>
        public bool FillStatLines(eFillSource_t eFillSource, short a_iItemId, 
            short a_iItemBranchId, DateTime _dtStart, DateTime _dtEnd,
            cStat2_ReportType_e eReportType, bool bRptPropOwner, 
            bool bIgnoreProfitCenters)
        {
            bool bIgCanceled = false;
            return FillStatLines(eFillSource, a_iItemId, a_iItemBranchId, _dtStart, _dtEnd,
                eReportType, bRptPropOwner, bIgnoreProfitCenters, bIgCanceled);
        }

        /// <summary>
        /// Forwards with bByPackages set to false.
        /// </summary>
        public bool FillStatLines(eFillSource_t eFillSource, short a_iItemId, 
            short a_iItemBranchId, DateTime _dtStart, DateTime _dtEnd,
            cStat2_ReportType_e eReportType, bool bRptPropOwner, 
            bool bIgnoreProfitCenters, bool bIncludeCancelaed)
        {
            bool bByPackages = false;
            return FillStatLines(eFillSource, a_iItemId, a_iItemBranchId, _dtStart, _dtEnd,
                eReportType, bRptPropOwner, bIgnoreProfitCenters, bIncludeCancelaed, bByPackages);
        }

        /// <summary>
        /// Forwards to the eleven-argument overload with 0 as its last int argument and returns
        /// that overload's result.
        /// </summary>
        public bool FillStatLines(eFillSource_t eFillSource, short a_iItemId, 
            short a_iItemBranchId, DateTime _dtStart, DateTime _dtEnd, cStat2_ReportType_e eReportType, 
            bool bRptPropOwner, bool bIgnoreProfitCenters, 
            bool bIncludeCancelaed, bool bByPackages)
        {
            int iIgCanceled = 0;
            return FillStatLines(eFillSource, a_iItemId, a_iItemBranchId, _dtStart, _dtEnd,
                eReportType, bRptPropOwner, bIgnoreProfitCenters, bIncludeCancelaed, bByPackages, iIgCanceled);
        }
    }
}
