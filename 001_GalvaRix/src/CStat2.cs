/*
 * Turns a DataView of detail lines into a report DataSet with one grouping table, one row per
 * group, by one of several groupings: advertiser, department, order, a fixed three-way split, or
 * paying client. Each method builds the key and name columns, passes the set to
 * AddColumns_To_dsGroupBy for the measure columns, and ignores any error from that call. It then
 * walks the view once, finds each line's group through a parallel list whose index equals the
 * row's position, and adds the line's quantity and money fields into that row. Some methods then
 * drop groups whose totals are zero. All but the advertiser method return null if any later step
 * throws.
 */
namespace GalvaRix
{
    using EldeTro;
    using System;
    using System.Collections.Generic;
    using System.Data;

    public partial class CStat2
    {
        #region DataSets

        /// <summary>
        /// Unlike the other groupings, rows are seeded from the advertiser list of
        /// a_Item.iParentItemId, not from the lines, so every listed advertiser gets a row before
        /// any line is summed; bHeadOffice and iItemId are not read here.
        /// </summary>
        private DataSet dsRptByAdvertiser(EldeTro.CItem a_Item, bool bHeadOffice, short iItemId, System.Data.DataView dv)
        {

            // Starts with only the id and name columns; the quantity and amount columns summed
            // below must come from AddColumns_To_dsGroupBy.
            DataSet ds = new DataSet();
            System.Data.DataTable dt = new DataTable();
            ds.Tables.Add(dt);
            dt.Columns.Add("iAdvertiserId", typeof(int));
            dt.Columns.Add("sEntityName", typeof(string));


            // Set holds advertiser ids in the same order as the table rows, so Set.IndexOf(id)
            // gives the row index to add into.
            List<int> Set = new List<int>();
            DataRow DR, clientInfo;
            int curEntityRow = -1;

            // One row per advertiser, in the order the data layer returns them, named from its
            // sDesc field.
            DataTable tbl = this._DBInterface.dsAdvertisers(a_Item.iParentItemId, 0).Tables[0];
            foreach (DataRow row in tbl.Rows)
            {
                var newRow = ds.Tables[0].NewRow();
                newRow["iAdvertiserId"] = row["iAdvertiserId"];
                newRow["sEntityName"] = row["sDesc"];
                ds.Tables[0].Rows.Add(newRow);
            }

            try
            {
                // Any exception here is swallowed and ds keeps the two-column table, so the later
                // reads of iQty and the amount columns would then fail.
                ds = AddColumns_To_dsGroupBy(a_Item.iItemId, ds, cStat2_EntityType_e.ByAdvertiserId);
            }
            catch
            {
            }

            // Ids go through Convert.ToInt16, so an id outside the short range throws
            // OverflowException, and this method has no catch around it.
            for (int x = 0; x < ds.Tables[0].Rows.Count; x++)
            {
                Set.Add((int)Convert.ToInt16(ds.Tables[0].Rows[x]["iAdvertiserId"]));
            }

            curEntityRow = -1;
            short curEntity = 0;
            for (int x = 0; x < dv.Count; x++)
            {
                clientInfo = dv[x].Row;
                curEntity = Convert.ToInt16(clientInfo["iAdvertiserId"]);
                // A line whose advertiser id is not in Set gets -1 here.
                curEntityRow = Set.IndexOf(curEntity);
                // Unmatched lines are summed into the first row instead of being dropped; with no
                // advertisers at all, Rows[0] throws.
                if (curEntityRow < 0)
                    curEntityRow = 0;

                DR = ds.Tables[0].Rows[curEntityRow];
                DR["iQty"] = Convert.ToDouble(DR["iQty"]) + Convert.ToDouble(clientInfo["iQty"]);
                DR["iQtyBeds"] = Convert.ToDouble(DR["iQtyBeds"]) + Convert.ToDouble(clientInfo["iQtyBeds"]);
                DR["cLina_NoCoupons"] = Convert.ToDecimal(DR["cLina_NoCoupons"]) + Convert.ToDecimal(clientInfo["cLina_NoCoupons"]);
                DR["cLina_CouponsOnly"] = Convert.ToDecimal(DR["cLina_CouponsOnly"]) + Convert.ToDecimal(clientInfo["cLina_CouponsOnly"]);
                DR["cExtras_NoCoupons"] = Convert.ToDecimal(DR["cExtras_NoCoupons"]) + Convert.ToDecimal(clientInfo["cExtras_NoCoupons"]);
                DR["cExtras_CouponsOnly"] = Convert.ToDecimal(DR["cExtras_CouponsOnly"]) + Convert.ToDecimal(clientInfo["cExtras_CouponsOnly"]);
                DR["cAgent"] = Convert.ToDecimal(DR["cAgent"]) + Convert.ToDecimal(clientInfo["cAgent"]);
                DR["cLina_Turists"] = Convert.ToDecimal(DR["cLina_Turists"]) + Convert.ToDecimal(clientInfo["cLina_Turists"]);
                DR["cExtras_Turists"] = Convert.ToDecimal(DR["cExtras_Turists"]) + Convert.ToDecimal(clientInfo["cExtras_Turists"]);
                DR["cDiscount"] = Convert.ToDecimal(DR["cDiscount"]) + Convert.ToDecimal(clientInfo["cDiscount"]);
            }
            int r = 0;
            // Walks backwards so removing a row does not shift the rows still to be checked.
            for (int x = ds.Tables[0].Rows.Count; x > 0; x--)
            {
                r = x - 1;
                DR = ds.Tables[0].Rows[r];
                // The test adds iQty and the seven lodging and extras amounts, leaving out
                // iQtyBeds, cAgent and cDiscount, so values of opposite sign can cancel: iQty 0,
                // cLina_NoCoupons 50 and cExtras_NoCoupons -50 give 0 and the row is removed.
                if (Convert.ToDecimal(DR["iQty"]) + Convert.ToDecimal(DR["cLina_NoCoupons"]) + Convert.ToDecimal(DR["cLina_CouponsOnly"]) + Convert.ToDecimal(DR["cExtras_CouponsOnly"]) + Convert.ToDecimal(DR["cExtras_NoCoupons"])
                    + Convert.ToDecimal(DR["cExtras_Turists"]) + Convert.ToDecimal(DR["cLina_Turists"]) == 0)
                    ds.Tables[0].Rows.Remove(DR);
            }
            return ds;
        }

        /// <summary>
        /// Rows are created on demand in the order groups are first met, unlike the advertiser
        /// report which seeds them from a list; bHeadOffice is not read.
        /// </summary>
        private DataSet dsRptByDeptId(EldeTro.CItem a_Item, bool bHeadOffice, short iItemId, System.Data.DataView dv, short a_iTopLevelDeptId)
        {
            DataSet ds = new DataSet();
            DataRow DR, clientInfo;
            List<int> Set = new List<int>();
            int curEntityRow = -1;
            CDeptsRelations oDeptsRelations;
            int curEntity = 0;
            int curSubEntity = 0;
            short TopLevelDept = 0;
            // Used for GetFirstLevelSon, which maps a department to its child under the top-level
            // department, and for GetDeptName.
            oDeptsRelations = new CDeptsRelations(this._DBInterface, a_Item.iParentItemId, _eLang);


            // bIsExtra marks rows that hold a single extra or a single room instead of a
            // department subtotal.
            DataTable dt = new DataTable("DeptTable");
            ds.Tables.Add(dt);
            ds.Tables[0].Columns.Add("iEntityType", typeof(short));
            ds.Tables[0].Columns.Add("iEntityId", typeof(short));
            ds.Tables[0].Columns.Add("sEntityName", typeof(string));
            ds.Tables[0].Columns.Add("bIsExtra", typeof(short));

            try
            {
                ds = AddColumns_To_dsGroupBy(a_Item.iItemId, ds, cStat2_EntityType_e.ByDeptId);
            }
            catch
            { }

            try
            {
                // a_iTopLevelDeptId of -1 means no top level is selected; TopLevelDept is a copy
                // used in the extra and room tests.
                TopLevelDept = a_iTopLevelDeptId;
                int iExtraType;
                Int32 iKeyVal;
                bool bIsExtra, bIsRoom, bIsNewRow;
                for (int x = 0; x < dv.Count; x++)
                {
                    clientInfo = dv[x].Row;
                    curSubEntity = Convert.ToInt16(clientInfo["iDeptId"]);
                    curEntity = 0;
                    bIsRoom = false;
                    bIsExtra = false;
                    bIsNewRow = false;

                    // Department 17 is handled apart: with no top level it is its own group; with
                    // top level 17, each sub item becomes a room row keyed by iSubItemId; under
                    // any other top level it gets -99 and is skipped unless the top-level test
                    // below matches.
                    if (curSubEntity == 17)
                    {
                        if (a_iTopLevelDeptId == -1)
                        {
                            curEntity = 17;
                        }
                        else if (TopLevelDept == 17)
                        {
                            curEntity = Convert.ToInt16(clientInfo["iSubItemId"]);
                            curSubEntity = curEntity;
                            bIsRoom = true;
                        }
                        else
                        {
                            curEntity = -99;
                        }
                    }
                    else if (curSubEntity != a_iTopLevelDeptId)
                    {
                        // A line of the top-level department itself keeps curEntity 0 and is
                        // caught by the curSubEntity == a_iTopLevelDeptId test below.
                        curEntity = oDeptsRelations.GetFirstLevelSon(a_iTopLevelDeptId, Convert.ToInt16(curSubEntity));
                    }

                    // With no top level selected, a -99 result becomes the line's own department
                    // id, so the line still gets a row.
                    if (curEntity == -99 && a_iTopLevelDeptId == -1)
                    {
                        curEntity = curSubEntity;
                    }
                    // The single | evaluates both sides; a line passes if it has a non-negative
                    // group or sits directly in the top-level department, and all other lines are
                    // left out of the report.
                    if (curEntity >= 0 | curSubEntity == a_iTopLevelDeptId)
                    {
                        // Lines booked straight on the top-level department are split by extra:
                        // the key switches to iExtraId and the row type becomes 3.
                        if (curSubEntity == TopLevelDept)
                        {
                            curSubEntity = Convert.ToInt32(clientInfo["iExtraId"]);
                            iExtraType = 3;
                            bIsExtra = true;
                        }
                        else
                        {

                            bIsExtra = false;
                            iExtraType = 0;
                        }


                        if (bIsExtra)
                        {
                            // The extra id is appended to the digits 9999 to keep it apart from
                            // department ids, e.g. extra 42 gives 999942; an id of six or more
                            // digits gives a number past Int32.MaxValue, so the parse throws and
                            // the outer catch returns null.
                            iKeyVal = Convert.ToInt32((9999).ToString() + curSubEntity.ToString());
                            curEntityRow = Set.IndexOf(iKeyVal);
                        }
                        else if (bIsRoom)
                        {
                            // Room keys use the 8888 prefix the same way, e.g. sub item 5 gives
                            // 88885.
                            iKeyVal = Convert.ToInt32((8888).ToString() + curSubEntity.ToString());
                            curEntityRow = Set.IndexOf(iKeyVal);
                        }
                        else
                        {
                            // Department groups use the plain child id, so Set mixes three key
                            // styles that are separated only by their prefixes.
                            iKeyVal = curEntity;
                            curEntityRow = Set.IndexOf(curEntity);
                        }

                        // Set and dt.Rows grow together in the else branch, so a found index is
                        // also the row position.
                        if (curEntityRow > -1)
                        {
                            DR = dt.Rows[curEntityRow];
                        }
                        else
                        {
                            Set.Add(iKeyVal);
                            DR = dt.NewRow();
                            dt.Rows.Add(DR);
                            bIsNewRow = true;
                        }

                        if (bIsNewRow)
                        {
                            // Only a new row gets its type, id and name; later lines in the same
                            // group only add to the totals.
                            DR["iEntityType"] = iExtraType;

                            if (!bIsExtra)
                            {
                                DR["iEntityId"] = curEntity;
                                if (curSubEntity == 17)
                                {
                                    // Reached when department 17 is its own group with no top
                                    // level; the name is the translated word for Room.
                                    DR["sEntityName"] = _DBInterface.Translate("Room", _eLang);
                                }
                                else if (a_iTopLevelDeptId == 17)
                                {
                                    string str = "";
                                    try
                                    {
                                        // Any failure in the sub item lookup, such as no rows,
                                        // leaves the name empty instead of stopping the report.
                                        str = this._DBInterface.dsSubItems(iItemId, curEntity).Tables[0].Rows[0]["sName"].ToString();
                                    }
                                    catch
                                    {
                                    }
                                    DR["sEntityName"] = str;
                                }
                                else
                                {
                                    DR["sEntityName"] = oDeptsRelations.GetDeptName(Convert.ToInt16(curEntity));
                                }
                            }
                            else
                            {
                                DR["iEntityId"] = curSubEntity;
                                // Extra rows take their name from the line's sDeptDesc and their
                                // id from the extra id, not the key.
                                DR["sEntityName"] = clientInfo["sDeptDesc"].ToString();
                            }

                            if (curSubEntity == 17 | bIsRoom)
                            {
                                // For a room group, or the room department, the first line's
                                // lodging and extras amounts are summed into the extras columns.
                                // Every total in this report therefore ends up under cExtras_*.
                                DR["cExtras_NoCoupons"] = Convert.ToDecimal(clientInfo["cExtras_NoCoupons"]) + Convert.ToDecimal(clientInfo["cLina_NoCoupons"]);
                                DR["cExtras_CouponsOnly"] = Convert.ToDecimal(clientInfo["cExtras_CouponsOnly"]) + Convert.ToDecimal(clientInfo["cLina_CouponsOnly"]);
                            }
                            else
                            {
                                DR["cExtras_NoCoupons"] = Convert.ToDecimal(clientInfo["cExtras_NoCoupons"]) + Convert.ToDecimal(clientInfo["cLina_NoCoupons"]);
                                DR["cExtras_CouponsOnly"] = Convert.ToDecimal(clientInfo["cExtras_CouponsOnly"]) + Convert.ToDecimal(clientInfo["cLina_CouponsOnly"]);
                            }
                            // The remaining fields are copied as they are from the first line; a
                            // later line goes through the else branch and adds onto them.
                            DR["cAgent"] = clientInfo["cAgent"];
                            DR["cLina_Turists"] = clientInfo["cLina_Turists"];
                            DR["cExtras_Turists"] = clientInfo["cExtras_Turists"];
                            DR["iQty"] = clientInfo["iQty"];
                            DR["iQtyBeds"] = clientInfo["iQtyBeds"];
                            DR["cDiscount"] = clientInfo["cDiscount"];



                        }
                        else
                        {
                            // Later lines add lodging into the extras columns: cLina_NoCoupons
                            // into cExtras_NoCoupons, cLina_CouponsOnly into cExtras_CouponsOnly
                            // and cLina_Turists into cExtras_Turists, so cLina_Turists keeps only
                            // the first line's value.
                            DR["iQty"] = Convert.ToDecimal(DR["iQty"]) + Convert.ToDecimal(clientInfo["iQty"]);
                            DR["iQtyBeds"] = Convert.ToDecimal(DR["iQtyBeds"]) + Convert.ToDecimal(clientInfo["iQtyBeds"]);
                            DR["cExtras_NoCoupons"] = Convert.ToDecimal(DR["cExtras_NoCoupons"]) + Convert.ToDecimal(clientInfo["cExtras_NoCoupons"])
                                + Convert.ToDecimal(clientInfo["cLina_NoCoupons"]);
                            DR["cExtras_CouponsOnly"] = Convert.ToDecimal(DR["cExtras_CouponsOnly"]) + Convert.ToDecimal(clientInfo["cExtras_CouponsOnly"])
                                + Convert.ToDecimal(clientInfo["cLina_CouponsOnly"]);
                            DR["cAgent"] = Convert.ToDecimal(DR["cAgent"]) + Convert.ToDecimal(clientInfo["cAgent"]);
                            DR["cExtras_Turists"] = Convert.ToDecimal(DR["cExtras_Turists"]) + Convert.ToDecimal(clientInfo["cExtras_Turists"])
                                + Convert.ToDecimal(clientInfo["cLina_Turists"]);
                            DR["cDiscount"] = Convert.ToDecimal(DR["cDiscount"]) + Convert.ToDecimal(clientInfo["cDiscount"]);
                        }

                        // Set for every matched line, so it always matches the group's kind: 1 for
                        // extra or room rows, 0 for department rows.
                        DR["bIsExtra"] = (bIsExtra | bIsRoom ? 1 : 0);

                    }

                }
            }
            catch (Exception)
            {
                // Any exception in the grouping discards the partly built set, so callers get null
                // instead of partial totals.
                ds = null;
            }
            return ds;
        }

        /// <summary>
        /// Groups by order; bHeadOffice only changes the row name, and iItemId is not read.
        /// </summary>
        private DataSet dsRptByOrderId(EldeTro.CItem a_Item, bool bHeadOffice, short iItemId, System.Data.DataView dv)
        {
            DataSet ds = new DataSet();
            DataRow DR, clientInfo;
            List<string> Set = new List<string>();
            int curEntity;
            int curEntityRow = -1;

            DataTable dt = new DataTable("DeptTable");
            ds.Tables.Add(dt);
            ds.Tables[0].Columns.Add("iEntityType", typeof(short));
            ds.Tables[0].Columns.Add("iEntityId", typeof(int));
            ds.Tables[0].Columns.Add("sEntityName", typeof(string));
            try
            {
                ds = AddColumns_To_dsGroupBy(a_Item.iItemId, ds, cStat2_EntityType_e.ByOrder);
            }
            catch
            { }

            curEntity = 0;
            try
            {
                for (int x = 0; x < dv.Count; x++)
                {
                    clientInfo = dv[x].Row;
                    curEntity = Convert.ToInt32(clientInfo["iOrderId"]);
                    short curItemId = Convert.ToInt16(clientInfo["iItemId"]);
                    // The key joins item and order, e.g. item 3 and order 1205 give "3~1205", so
                    // equal order numbers from different items stay in separate rows.
                    var key = curItemId.ToString() + "~" + curEntity.ToString();
                    curEntityRow = Set.IndexOf(key);
                    if (curEntityRow < 0)
                    {
                        DR = ds.Tables[0].NewRow();
                        DR["iEntityId"] = curEntity;
                        // Head-office reports show the item after the order number, e.g. "1205 -
                        // 3"; otherwise the name is the order number alone.
                        DR["sEntityName"] = curEntity + (bHeadOffice ? " - " + curItemId : "");
                        DR["iQty"] = DR["iQtyBeds"] = 0;
                        DR["cLina_NoCoupons"] = DR["cLina_CouponsOnly"] = 0;
                        DR["cExtras_NoCoupons"] = 0;
                        DR["cExtras_CouponsOnly"] = 0;
                        DR["cAgent"] = 0;
                        DR["cDiscount"] = 0;
                        DR["cLina_Turists"] = DR["cExtras_Turists"] = 0;
                        ds.Tables[0].Rows.Add(DR);
                        Set.Add(key);
                        // Keys are unique, so the new key is the last entry and its index equals
                        // the new row's position.
                        curEntityRow = Set.IndexOf(key);
                    }
                    DR = ds.Tables[0].Rows[curEntityRow];
                    // iItemId is written on every line, which is harmless here because the item is
                    // part of the key.
                    DR["iItemId"] = Convert.ToInt16(clientInfo["iItemId"]);
                    DR["iQty"] = Convert.ToDouble(DR["iQty"]) + Convert.ToDouble(clientInfo["iQty"]);
                    DR["iQtyBeds"] = Convert.ToDouble(DR["iQtyBeds"]) + Convert.ToDouble(clientInfo["iQtyBeds"]);
                    DR["cLina_NoCoupons"] = Convert.ToDecimal(DR["cLina_NoCoupons"]) + Convert.ToDecimal(clientInfo["cLina_NoCoupons"]);
                    DR["cLina_CouponsOnly"] = Convert.ToDecimal(DR["cLina_CouponsOnly"]) + Convert.ToDecimal(clientInfo["cLina_CouponsOnly"]);
                    DR["cExtras_NoCoupons"] = Convert.ToDecimal(DR["cExtras_NoCoupons"]) + Convert.ToDecimal(clientInfo["cExtras_NoCoupons"]);
                    DR["cExtras_CouponsOnly"] = Convert.ToDecimal(DR["cExtras_CouponsOnly"]) + Convert.ToDecimal(clientInfo["cExtras_CouponsOnly"]);
                    DR["cAgent"] = Convert.ToDecimal(DR["cAgent"]) + Convert.ToDecimal(clientInfo["cAgent"]);
                    DR["cLina_Turists"] = Convert.ToDecimal(DR["cLina_Turists"]) + Convert.ToDecimal(clientInfo["cLina_Turists"]);
                    DR["cExtras_Turists"] = Convert.ToDecimal(DR["cExtras_Turists"]) + Convert.ToDecimal(clientInfo["cExtras_Turists"]);
                    DR["cDiscount"] = Convert.ToDecimal(DR["cDiscount"]) + Convert.ToDecimal(clientInfo["cDiscount"]);
                }
                int r = 0;
                // Same backward zero-total removal as the advertiser report, with the same columns
                // in the sum.
                for (int x = ds.Tables[0].Rows.Count; x > 0; x--)
                {
                    r = x - 1;
                    DR = ds.Tables[0].Rows[r];

                    if (Convert.ToDecimal(DR["iQty"]) + Convert.ToDecimal(DR["cLina_NoCoupons"]) + Convert.ToDecimal(DR["cLina_CouponsOnly"]) + Convert.ToDecimal(DR["cExtras_CouponsOnly"]) + Convert.ToDecimal(DR["cExtras_NoCoupons"])
                        + Convert.ToDecimal(DR["cExtras_Turists"]) + Convert.ToDecimal(DR["cLina_Turists"]) == 0)
                        ds.Tables[0].Rows.Remove(DR);
                }
            }
            catch (Exception)
            {
                // Null on any error, including a missing or non-numeric iOrderId or iItemId in a
                // line.
                ds = null;
            }
            return ds;
        }

        /// <summary>
        /// Splits lines into at most three fixed buckets; bHeadOffice and iItemId are not read, and
        /// zero-total rows are kept.
        /// </summary>
        private DataSet dsRptByCustom1(EldeTro.CItem a_Item, bool bHeadOffice, short iItemId, System.Data.DataView dv)
        {
            DataSet ds = new DataSet();
            DataRow DR, clientInfo;
            List<int> Set = new List<int>();
            int curEntity;
            int curEntityRow = -1;

            DataTable dt = new DataTable("DeptTable");
            ds.Tables.Add(dt);
            ds.Tables[0].Columns.Add("iEntityType", typeof(short));
            ds.Tables[0].Columns.Add("iEntityId", typeof(short));
            ds.Tables[0].Columns.Add("sEntityName", typeof(string));
            try
            {
                ds = AddColumns_To_dsGroupBy(a_Item.iItemId, ds, cStat2_EntityType_e.ByCustom1);
            }
            catch
            { }
            curEntity = 0;
            try
            {
                for (int x = 0; x < dv.Count; x++)
                {
                    clientInfo = dv[x].Row;
                    var bCoupon = Convert.ToBoolean(clientInfo["bCoupon"]);
                    var iAgentId = Convert.ToInt16(clientInfo["iAgentId"]);
                    // Coupon is tested first, so a coupon line with an agent goes to Coupons;
                    // bucket 1 needs a positive iAgentId, and 0 or negative ids fall to Other (2).
                    if (bCoupon) { curEntity = 0; }
                    else if (iAgentId > 0) curEntity = 1;
                    else curEntity = 2;
                    curEntityRow = Set.IndexOf(curEntity);
                    if (curEntityRow < 0)
                    {
                        DR = ds.Tables[0].NewRow();
                        DR["iEntityId"] = curEntity;
                        // Bucket names come from translated labels, and rows appear in the order
                        // their buckets are first met, not in id order.
                        if (bCoupon) { DR["sEntityName"] = _DBInterface.Translate("Coupons", _eLang); }
                        else if (iAgentId > 0) DR["sEntityName"] = _DBInterface.Translate("Agents", _eLang);
                        else DR["sEntityName"] = _DBInterface.Translate("Other", _eLang);

                        DR["iQty"] = DR["iQtyBeds"] = 0;
                        DR["cLina_NoCoupons"] = DR["cLina_CouponsOnly"] = 0;
                        DR["cExtras_NoCoupons"] = 0;
                        DR["cExtras_CouponsOnly"] = 0;
                        DR["cAgent"] = 0;
                        DR["cDiscount"] = 0;
                        DR["cLina_Turists"] = DR["cExtras_Turists"] = 0;
                        ds.Tables[0].Rows.Add(DR);
                        Set.Add(curEntity);
                        curEntityRow = Set.IndexOf(curEntity);
                    }
                    DR = ds.Tables[0].Rows[curEntityRow];
                    // Buckets can span items, so iItemId ends up as the item of the last line
                    // added to the bucket.
                    DR["iItemId"] = Convert.ToInt16(clientInfo["iItemId"]);
                    DR["iQty"] = Convert.ToDouble(DR["iQty"]) + Convert.ToDouble(clientInfo["iQty"]);
                    DR["iQtyBeds"] = Convert.ToDouble(DR["iQtyBeds"]) + Convert.ToDouble(clientInfo["iQtyBeds"]);
                    DR["cLina_NoCoupons"] = Convert.ToDecimal(DR["cLina_NoCoupons"]) + Convert.ToDecimal(clientInfo["cLina_NoCoupons"]);
                    DR["cLina_CouponsOnly"] = Convert.ToDecimal(DR["cLina_CouponsOnly"]) + Convert.ToDecimal(clientInfo["cLina_CouponsOnly"]);
                    DR["cExtras_NoCoupons"] = Convert.ToDecimal(DR["cExtras_NoCoupons"]) + Convert.ToDecimal(clientInfo["cExtras_NoCoupons"]);
                    DR["cExtras_CouponsOnly"] = Convert.ToDecimal(DR["cExtras_CouponsOnly"]) + Convert.ToDecimal(clientInfo["cExtras_CouponsOnly"]);
                    DR["cAgent"] = Convert.ToDecimal(DR["cAgent"]) + Convert.ToDecimal(clientInfo["cAgent"]);
                    DR["cLina_Turists"] = Convert.ToDecimal(DR["cLina_Turists"]) + Convert.ToDecimal(clientInfo["cLina_Turists"]);
                    DR["cExtras_Turists"] = Convert.ToDecimal(DR["cExtras_Turists"]) + Convert.ToDecimal(clientInfo["cExtras_Turists"]);
                    DR["cDiscount"] = Convert.ToDecimal(DR["cDiscount"]) + Convert.ToDecimal(clientInfo["cDiscount"]);
                }
            }
            catch (Exception)
            {
                // Null on any error, such as a null bCoupon or iAgentId that Convert cannot turn
                // into a value.
                ds = null;
            }

            return ds;
        }

        /// <summary>
        /// bAllClients false merges small clients into one walk-in row and drops empty rows; true
        /// keeps one row per client and item and leaves clTotalLine unset.
        /// </summary>
        private DataSet dsRptByPayClient(EldeTro.CItem a_Item, bool bHeadOffice, short iItemId, System.Data.DataView dv, bool bAllClients)
        {
            DataSet ds = new DataSet();
            DataRow DR, clientInfo;
            List<string> Set = new List<string>();
            // The merge threshold as a percent of the grand total.
            var zeroClientsBalance = 2;
            int curEntity;
            int curEntityRow = -1;

            DataTable dt = new DataTable("DeptTable");
            ds.Tables.Add(dt);
            ds.Tables[0].Columns.Add("iEntityType", typeof(short));
            ds.Tables[0].Columns.Add("iEntityId", typeof(int));
            ds.Tables[0].Columns.Add("sEntityName", typeof(string));
            ds.Tables[0].Columns.Add("clTotalLine", typeof(decimal));

            try
            {
                ds = AddColumns_To_dsGroupBy(a_Item.iItemId, ds, cStat2_EntityType_e.ByPayClientId);
            }
            catch
            { }

            curEntity = 0;
            try
            {
                for (int x = 0; x < dv.Count; x++)
                {
                    clientInfo = dv[x].Row;
                    curEntity = Convert.ToInt32(clientInfo["iPayClientId"]);
                    // Negative client ids count as client 0, which is later left unnamed by the
                    // name lookup.
                    if (curEntity < 0) { curEntity = 0; }
                    short curItemId = Convert.ToInt16(clientInfo["iItemId"]);
                    // Same item~client key as the order report, e.g. "3~57".
                    var key = $"{curItemId}~{curEntity}";
                    curEntityRow = Set.IndexOf(key);
                    if (curEntityRow < 0)
                    {
                        DR = ds.Tables[0].NewRow();
                        DR["iEntityId"] = curEntity;
                        DR["sEntityName"] = curEntity + (bHeadOffice ? " - " + curItemId : "");
                        DR["iQty"] = DR["iQtyBeds"] = 0;
                        DR["cLina_NoCoupons"] = DR["cLina_CouponsOnly"] = 0;
                        DR["cExtras_NoCoupons"] = 0;
                        DR["cExtras_CouponsOnly"] = 0;
                        DR["cAgent"] = 0;
                        DR["cDiscount"] = 0;
                        DR["cLina_Turists"] = DR["cExtras_Turists"] = 0;
                        ds.Tables[0].Rows.Add(DR);
                        Set.Add(key);
                        curEntityRow = Set.IndexOf(key);
                    }
                    DR = ds.Tables[0].Rows[curEntityRow];
                    DR["iItemId"] = Convert.ToInt16(clientInfo["iItemId"]);
                    DR["iQty"] = Convert.ToDouble(DR["iQty"]) + Convert.ToDouble(clientInfo["iQty"]);
                    DR["iQtyBeds"] = Convert.ToDouble(DR["iQtyBeds"]) + Convert.ToDouble(clientInfo["iQtyBeds"]);
                    DR["cLina_NoCoupons"] = Convert.ToDecimal(DR["cLina_NoCoupons"]) + Convert.ToDecimal(clientInfo["cLina_NoCoupons"]);
                    DR["cLina_CouponsOnly"] = Convert.ToDecimal(DR["cLina_CouponsOnly"]) + Convert.ToDecimal(clientInfo["cLina_CouponsOnly"]);
                    DR["cExtras_NoCoupons"] = Convert.ToDecimal(DR["cExtras_NoCoupons"]) + Convert.ToDecimal(clientInfo["cExtras_NoCoupons"]);
                    DR["cExtras_CouponsOnly"] = Convert.ToDecimal(DR["cExtras_CouponsOnly"]) + Convert.ToDecimal(clientInfo["cExtras_CouponsOnly"]);
                    DR["cAgent"] = Convert.ToDecimal(DR["cAgent"]) + Convert.ToDecimal(clientInfo["cAgent"]);
                    DR["cLina_Turists"] = Convert.ToDecimal(DR["cLina_Turists"]) + Convert.ToDecimal(clientInfo["cLina_Turists"]);
                    DR["cExtras_Turists"] = Convert.ToDecimal(DR["cExtras_Turists"]) + Convert.ToDecimal(clientInfo["cExtras_Turists"]);
                    DR["cDiscount"] = Convert.ToDecimal(DR["cDiscount"]) + Convert.ToDecimal(clientInfo["cDiscount"]);
                }

                // The small-client merge runs only when not every client is to be listed.
                if (bAllClients == false)
                {
                    decimal totClientsSum;
                    decimal clientTotalPercentToShow;
                    totClientsSum = 0;

                    for (int X = 0; X < ds.Tables[0].Rows.Count; X++)
                    {
                        DR = ds.Tables[0].Rows[X];
                        // The line total adds lodging and extras, with and without coupons;
                        // tourist, agent and discount amounts are not part of it.
                        DR["clTotalLine"] = Convert.ToDecimal(DR["cLina_NoCoupons"]) + Convert.ToDecimal(DR["cLina_CouponsOnly"])
                                         + Convert.ToDecimal(DR["cExtras_NoCoupons"]) + Convert.ToDecimal(DR["cExtras_CouponsOnly"]);
                        totClientsSum += Convert.ToDecimal(DR["clTotalLine"]);
                    }
                    // With a grand total of 10000 the threshold is 10000 * 2 / 100 = 200, so
                    // clients with a line total below 200 are merged.
                    clientTotalPercentToShow = (totClientsSum * zeroClientsBalance) / 100;

                    DataRow drZero = null;
                    for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                    {
                        DR = ds.Tables[0].Rows[i];
                        // Rows are checked in table order, so the first row below the threshold
                        // becomes the walk-in row.
                        if (Convert.ToDecimal(DR["clTotalLine"]) < clientTotalPercentToShow)
                        {
                            // The first small row is renamed in place as the translated walk-in
                            // customer and given id 0 so the name lookup below skips it.
                            if (drZero is null)
                            {
                                DR["iEntityId"] = 0;
                                DR["sEntityName"] = _DBInterface.Translate("WalkInCustomer", _eLang);
                                drZero = DR;
                            }
                            else
                            {
                                // Quantities are added through Convert.ToInt32, which rounds any
                                // fractional value.
                                drZero["iQty"] = Convert.ToInt32(drZero["iQty"]) + Convert.ToInt32(DR["iQty"]);
                                drZero["iQtyBeds"] = Convert.ToInt32(drZero["iQtyBeds"]) + Convert.ToInt32(DR["iQtyBeds"]);
                                drZero["cLina_NoCoupons"] = Convert.ToDecimal(drZero["cLina_NoCoupons"]) + Convert.ToDecimal(DR["cLina_NoCoupons"]);
                                drZero["cLina_CouponsOnly"] = Convert.ToDecimal(drZero["cLina_CouponsOnly"]) + Convert.ToDecimal(DR["cLina_CouponsOnly"]);
                                drZero["cExtras_NoCoupons"] = Convert.ToDecimal(drZero["cExtras_NoCoupons"]) + Convert.ToDecimal(DR["cExtras_NoCoupons"]);
                                drZero["cExtras_CouponsOnly"] = Convert.ToDecimal(drZero["cExtras_CouponsOnly"]) + Convert.ToDecimal(DR["cExtras_CouponsOnly"]);
                                drZero["cAgent"] = Convert.ToDecimal(drZero["cAgent"]) + Convert.ToDecimal(DR["cAgent"]);
                                drZero["cLina_Turists"] = Convert.ToDecimal(drZero["cLina_Turists"]) + Convert.ToDecimal(DR["cLina_Turists"]);
                                drZero["cExtras_Turists"] = Convert.ToDecimal(drZero["cExtras_Turists"]) + Convert.ToDecimal(DR["cExtras_Turists"]);
                                drZero["cDiscount"] = Convert.ToDecimal(drZero["cDiscount"]) + Convert.ToDecimal(DR["cDiscount"]);
                                // Zeroing the merged row's quantities and amounts lets the
                                // zero-total pass remove it; its cDiscount and clTotalLine are not
                                // reset.
                                DR["cLina_NoCoupons"] = DR["cLina_CouponsOnly"] = DR["cExtras_NoCoupons"] = DR["cExtras_CouponsOnly"] = DR["cAgent"] = DR["cLina_Turists"] = DR["cExtras_Turists"] = 0;
                                DR["iQty"] = DR["iQtyBeds"] = 0;
                            }
                        }
                    }

                    var x = 0;
                    // Removes rows whose sum of quantity and amounts is zero, backwards so removal
                    // does not shift unchecked rows.
                    for (int i = ds.Tables[0].Rows.Count; i > 0; i--)
                    {
                        x = i - 1;
                        DR = ds.Tables[0].Rows[x];
                        if (Convert.ToDecimal(DR["iQty"]) + Convert.ToDecimal(DR["cLina_NoCoupons"]) + Convert.ToDecimal(DR["cLina_CouponsOnly"]) + Convert.ToDecimal(DR["cExtras_CouponsOnly"]) + Convert.ToDecimal(DR["cExtras_NoCoupons"])
                            + Convert.ToDecimal(DR["cExtras_Turists"]) + Convert.ToDecimal(DR["cLina_Turists"]) == 0)
                            ds.Tables[0].Rows.Remove(DR);
                    }
                }

                // Name lookups are best effort: an exception stops the loop and leaves that row
                // and later ones with the numeric names set above.
                try
                {
                    for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                    {
                        DR = ds.Tables[0].Rows[i];
                        // Rows with id 0, meaning the walk-in row or clients with negative ids,
                        // keep their earlier names.
                        if (Convert.ToInt32(DR["iEntityId"]) > 0)
                        {
                            var clientIdI = Convert.ToInt32(DR["iEntityId"]);
                            // The client is read in the context of the row's own item, so the same
                            // id under two items is looked up separately.
                            CClientLight clientLight = new CClientLight(Convert.ToInt16(DR["iItemId"]), _DBInterface);
                            clientLight.iClientId = clientIdI;
                            DR["sEntityName"] = clientLight.sFullName;
                        }

                    }

                }
                catch
                { }
            }
            catch (Exception)
            {
                // Null on any error in grouping or merging; errors in the name lookup alone do not
                // reach here.
                ds = null;
            }
            return ds;
        }

        #endregion DataSets
    }
}
