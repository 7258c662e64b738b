/*
 * Merges a current-period report table and a previous-period report table into the first one, then
 * adds percentage-change columns. Both tables first have their empty cells set to zero, and both
 * get the same fifteen _Prev columns. Rows are matched on a key built from the id columns that the
 * entity type selects. Previous-period figures move into the _Prev columns and are summed onto the
 * matching current row; a previous row whose key no current row has is appended instead. A final
 * pass adds seventeen _Diff columns holding the percent change for each measure, and the first
 * DataSet is returned.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace GalvaRix
{
	public partial class CStat2
	{
		/// <summary>
		/// Both tables must already hold every measure column read below (iQty, iQtyBeds,
		/// cTotalLine and the rest) and the id columns the chosen entity type reads. Both must also
		/// share one column layout, because previous rows are copied across by position. Neither
		/// input is copied: dsRpt gains columns and rows, and dsRpt_prev has its measure columns
		/// zeroed. A second call on the same tables throws once Columns.Add meets a column name
		/// that already exists.
		/// </summary>
		public DataSet dsMergeForComparingPeriods (DataSet dsRpt, DataSet dsRpt_prev, CStat2.cStat2_EntityType_e eEntityType)
		{
			// Maps a row key to the dsRpt row that collects the previous-period figures for that
			// key. It holds rows of the current table, plus the rows appended from the previous
			// one.
			Dictionary<string, DataRow> dictRows_Prev;

			// go over rows and cells and make sure no "" (empty) strings are found. 
			// convert them to 0
			for (int i = 0; i < dsRpt.Tables [0].Rows.Count; i++) {
				DataRow dr = dsRpt.Tables [0].Rows [i];

				for (int j = 0; j < dsRpt.Tables [0].Columns.Count; j++) {
					string s1 = dr [j].ToString ();
					// DBNull.Value.ToString() returns an empty string, so null cells are caught
					// here too. This must run first: the Convert.ToInt32 and Convert.ToDecimal
					// calls later would throw on DBNull. The id columns also feed the row keys, so
					// a null id ends up keyed as 0. A typed numeric column converts the assigned
					// "0" to its own zero.
					if (string.IsNullOrEmpty (dr [j].ToString ())) {
						dr [j] = "0";
					}
				}
			}

			// The previous period gets the same treatment, since its values are moved, summed and
			// copied into dsRpt below.
			for (int i = 0; i < dsRpt_prev.Tables [0].Rows.Count; i++) {
				DataRow dr = dsRpt_prev.Tables [0].Rows [i];

				for (int j = 0; j < dsRpt_prev.Tables [0].Columns.Count; j++) {
					string s1 = dr [j].ToString ();
					if (string.IsNullOrEmpty (dr [j].ToString ())) {
						dr [j] = "0";
					}
				}
			}

			dictRows_Prev = new Dictionary<string, DataRow> ();

			// add a few columns to assist comparison
			dsRpt.Tables [0].Columns.Add ("iQty_Prev", typeof(int));
			// These fifteen _Prev columns will hold, on each merged row, the previous-period value
			// of the measure with the same base name. They are typed int or decimal, so the string
			// sums written later are converted back to numbers.
			dsRpt.Tables [0].Columns.Add ("iQtyBeds_Prev", typeof(int));
			dsRpt.Tables [0].Columns.Add ("cTotalLine_Prev", typeof(decimal));
			dsRpt.Tables [0].Columns.Add ("cAgent_Prev", typeof(decimal));
			dsRpt.Tables [0].Columns.Add ("cTotalLine_Minus_cAgent_Prev", typeof(decimal));
			dsRpt.Tables [0].Columns.Add ("cTotal_Percent_Prev", typeof(decimal));
			dsRpt.Tables [0].Columns.Add ("cIncomeDivQty_Prev", typeof(decimal));
			dsRpt.Tables [0].Columns.Add ("cIncomeDivQtyBeds_Prev", typeof(decimal));
			dsRpt.Tables [0].Columns.Add ("cTotal_Discount_Prev", typeof(decimal));

			dsRpt.Tables [0].Columns.Add ("cLina_Prev", typeof(decimal));
			dsRpt.Tables [0].Columns.Add ("cExtras_Prev", typeof(decimal));
			dsRpt.Tables [0].Columns.Add ("cLina_NoCoupons_Prev", typeof(decimal));
			dsRpt.Tables [0].Columns.Add ("cLina_CouponsOnly_Prev", typeof(decimal));
			dsRpt.Tables [0].Columns.Add ("cExtras_NoCoupons_Prev", typeof(decimal));
			dsRpt.Tables [0].Columns.Add ("cExtras_CouponsOnly_Prev", typeof(decimal));

			// The same fifteen columns, in the same order, go onto the previous table so that its
			// ItemArray lines up position by position with dsRpt's when an unmatched row is
			// appended. Adding them in a different order would put values under the wrong columns.
			dsRpt_prev.Tables [0].Columns.Add ("iQty_Prev", typeof(int));
			dsRpt_prev.Tables [0].Columns.Add ("iQtyBeds_Prev", typeof(int));
			dsRpt_prev.Tables [0].Columns.Add ("cTotalLine_Prev", typeof(decimal));
			dsRpt_prev.Tables [0].Columns.Add ("cAgent_Prev", typeof(decimal));
			dsRpt_prev.Tables [0].Columns.Add ("cTotalLine_Minus_cAgent_Prev", typeof(decimal));
			dsRpt_prev.Tables [0].Columns.Add ("cTotal_Percent_Prev", typeof(decimal));
			dsRpt_prev.Tables [0].Columns.Add ("cIncomeDivQty_Prev", typeof(decimal));
			dsRpt_prev.Tables [0].Columns.Add ("cIncomeDivQtyBeds_Prev", typeof(decimal));
			dsRpt_prev.Tables [0].Columns.Add ("cTotal_Discount_Prev", typeof(decimal));

			dsRpt_prev.Tables [0].Columns.Add ("cLina_Prev", typeof(decimal));
			dsRpt_prev.Tables [0].Columns.Add ("cExtras_Prev", typeof(decimal));
			dsRpt_prev.Tables [0].Columns.Add ("cLina_NoCoupons_Prev", typeof(decimal));
			dsRpt_prev.Tables [0].Columns.Add ("cLina_CouponsOnly_Prev", typeof(decimal));
			dsRpt_prev.Tables [0].Columns.Add ("cExtras_NoCoupons_Prev", typeof(decimal));
			dsRpt_prev.Tables [0].Columns.Add ("cExtras_CouponsOnly_Prev", typeof(decimal));

			// now create lists based on row keys, for easier merging
			// list for period #1:
			for (int i = 0; i < dsRpt.Tables [0].Rows.Count; i++) {
				// An entity type not handled by the switch leaves sKey unchanged for every row, so
				// all rows then share one key and all previous figures collapse onto a single row.
				string sKey = "";

				DataRow dr = dsRpt.Tables [0].Rows [i];

				// The key names the entity a row belongs to. Composite keys join ids with "~":
				// item 1 with room 23 gives "1~23" while item 12 with room 3 gives "12~3", two
				// keys that plain concatenation would both turn into "123".
				switch (eEntityType) {
				case CStat2.cStat2_EntityType_e.ByItem:
					{
						sKey = dr ["iItemId"].ToString ();
					}
					break;
				case CStat2.cStat2_EntityType_e.ByRoomType:
					{
						sKey = dr ["iSubItemId"].ToString ();
					}
					break;
				case CStat2.cStat2_EntityType_e.ByRoomNum:
					{
						sKey = dr ["iItemId"].ToString () + "~" + dr ["iRoomId"].ToString ();
					}
					break;
				case CStat2.cStat2_EntityType_e.ByAgent:
					{
						sKey = dr ["iAgentId"].ToString ();
					}
					break;
				case CStat2.cStat2_EntityType_e.BySalesSegment:
					{
						sKey = dr ["iSalesSegment"].ToString ();
					}
					break;
				case CStat2.cStat2_EntityType_e.ByAdvertiserId:
					{
						sKey = dr ["iAdvertiserId"].ToString ();
					}
					break;
				case CStat2.cStat2_EntityType_e.ByDeptId:
					{
						sKey = dr ["iEntityId"].ToString ();
					}
					break;
				case CStat2.cStat2_EntityType_e.ByPayClientId:
					{
						sKey = dr ["iItemId"].ToString () + "~" + dr ["iEntityId"].ToString ();
					}
					break;
				case CStat2.cStat2_EntityType_e.ByPayClientId_AllClients:
					{
						sKey = dr ["iItemId"].ToString () + "~" + dr ["iEntityId"].ToString ();
					}
					break;
				case CStat2.cStat2_EntityType_e.ByOrder:
					{
						sKey = dr ["iItemId"].ToString () + "~" + dr ["iEntityId"].ToString ();
					}
					break;
				case CStat2.cStat2_EntityType_e.ByCustom1:
					{
						sKey = dr ["iItemId"].ToString () + "~" + dr ["iEntityId"].ToString ();
					}
					break;
				case CStat2.cStat2_EntityType_e.ByCompany:
					{
						sKey = dr ["iItemId"].ToString () + "~" + dr ["iEntityId"].ToString ();
					}
					break;
				case CStat2.cStat2_EntityType_e.ByMonth:
					{
						sKey = dr ["iEntityId"].ToString ();
					}
					break;
				case CStat2.cStat2_EntityType_e.ByAgentOrAdvertiser:
					{
						sKey = dr ["iAgentId"].ToString ();
					}
					break;
				case CStat2.cStat2_EntityType_e.ByPriceLevel:
					{
						// Price-level keys use only the reference type and value, so rows of
						// different items that share the same pair meet on one key.
						sKey = dr ["iRefType"].ToString () + "~" + dr ["iValue"].ToString ();
					}
					break;
				case CStat2.cStat2_EntityType_e.ByExtraId:
					{
						sKey = dr ["iItemId"].ToString () + "~" + dr ["iRefType"].ToString () + "~" + dr ["iValue"].ToString ();
					}
					break;
				}

				// Every current row starts with zeroed _Prev columns. Rows that no previous row
				// matches then compare against 0, and the sums below start from 0 instead of
				// DBNull, which Convert.ToInt32 would reject.
				dsRpt.Tables [0].Rows [i] ["iQty_Prev"] = 0;
				dsRpt.Tables [0].Rows [i] ["iQtyBeds_Prev"] = 0;
				dsRpt.Tables [0].Rows [i] ["cTotalLine_Prev"] = 0;
				dsRpt.Tables [0].Rows [i] ["cAgent_Prev"] = 0;
				dsRpt.Tables [0].Rows [i] ["cTotalLine_Minus_cAgent_Prev"] = 0;
				dsRpt.Tables [0].Rows [i] ["cTotal_Percent_Prev"] = 0;
				dsRpt.Tables [0].Rows [i] ["cIncomeDivQty_Prev"] = 0;
				dsRpt.Tables [0].Rows [i] ["cIncomeDivQtyBeds_Prev"] = 0;
				dsRpt.Tables [0].Rows [i] ["cTotal_Discount_Prev"] = 0;

				dsRpt.Tables [0].Rows [i] ["cLina_Prev"] = 0;
				dsRpt.Tables [0].Rows [i] ["cExtras_Prev"] = 0;
				dsRpt.Tables [0].Rows [i] ["cLina_NoCoupons_Prev"] = 0;
				dsRpt.Tables [0].Rows [i] ["cLina_CouponsOnly_Prev"] = 0;
				dsRpt.Tables [0].Rows [i] ["cExtras_NoCoupons_Prev"] = 0;
				dsRpt.Tables [0].Rows [i] ["cExtras_CouponsOnly_Prev"] = 0;
			
				// Only the first row of each key is registered; a later current row with the same
				// key keeps zero _Prev values and never receives previous figures.
				if (!dictRows_Prev.ContainsKey (sKey)) {
					dictRows_Prev.Add (sKey, dr);
				}
			}

			// list for period #2:
			for (int i = 0; i < dsRpt_prev.Tables [0].Rows.Count; i++) {
				// The key switch below must stay identical to the one above, case for case, or
				// rows of the same entity in the two periods will never match.
				string sKey = "";

				DataRow dr = dsRpt_prev.Tables [0].Rows [i];

				switch (eEntityType) {
				case CStat2.cStat2_EntityType_e.ByItem:
					{
						sKey = dr ["iItemId"].ToString ();
					}
					break;
				case CStat2.cStat2_EntityType_e.ByRoomType:
					{
						sKey = dr ["iSubItemId"].ToString ();
					}
					break;
				case CStat2.cStat2_EntityType_e.ByRoomNum:
					{
						sKey = dr ["iItemId"].ToString () + "~" + dr ["iRoomId"].ToString ();
					}
					break;
				case CStat2.cStat2_EntityType_e.ByAgent:
					{
						sKey = dr ["iAgentId"].ToString ();
					}
					break;
				case CStat2.cStat2_EntityType_e.BySalesSegment:
					{
						sKey = dr ["iSalesSegment"].ToString ();
					}
					break;
				case CStat2.cStat2_EntityType_e.ByAdvertiserId:
					{
						sKey = dr ["iAdvertiserId"].ToString ();
					}
					break;
				case CStat2.cStat2_EntityType_e.ByDeptId:
					{
						sKey = dr ["iEntityId"].ToString ();
					}
					break;
				case CStat2.cStat2_EntityType_e.ByPayClientId:
					{
						sKey = dr ["iItemId"].ToString () + "~" + dr ["iEntityId"].ToString ();
					}
					break;
				case CStat2.cStat2_EntityType_e.ByPayClientId_AllClients:
					{
						sKey = dr ["iItemId"].ToString () + "~" + dr ["iEntityId"].ToString ();
					}
					break;
				case CStat2.cStat2_EntityType_e.ByOrder:
					{
						sKey = dr ["iItemId"].ToString () + "~" + dr ["iEntityId"].ToString ();
					}
					break;
				case CStat2.cStat2_EntityType_e.ByCustom1:
					{
						sKey = dr ["iItemId"].ToString () + "~" + dr ["iEntityId"].ToString ();
					}
					break;
				case CStat2.cStat2_EntityType_e.ByCompany:
					{
						sKey = dr ["iItemId"].ToString () + "~" + dr ["iEntityId"].ToString ();
					}
					break;
				case CStat2.cStat2_EntityType_e.ByMonth:
					{
						sKey = dr ["iEntityId"].ToString ();
					}
					break;
				case CStat2.cStat2_EntityType_e.ByAgentOrAdvertiser:
					{
						sKey = dr ["iAgentId"].ToString ();
					}
					break;
				case CStat2.cStat2_EntityType_e.ByPriceLevel:
					{
						sKey = dr ["iRefType"].ToString () + "~" + dr ["iValue"].ToString ();
					}
					break;
				case CStat2.cStat2_EntityType_e.ByExtraId:
					{
						sKey = dr ["iItemId"].ToString () + "~" + dr ["iRefType"].ToString () + "~" + dr ["iValue"].ToString ();
					}
					break;
				}

				// Each previous row is reshaped into a merged row: its measures move into the
				// _Prev columns first, and the measure columns are zeroed after. Reversing the two
				// steps would copy zeros into the _Prev columns.
				dsRpt_prev.Tables [0].Rows [i] ["iQty_Prev"] = dr ["iQty"];
				dsRpt_prev.Tables [0].Rows [i] ["iQtyBeds_Prev"] = dr ["iQtyBeds"];
				dsRpt_prev.Tables [0].Rows [i] ["cTotalLine_Prev"] = dr ["cTotalLine"];
				dsRpt_prev.Tables [0].Rows [i] ["cAgent_Prev"] = dr ["cAgent"];
				dsRpt_prev.Tables [0].Rows [i] ["cTotalLine_Minus_cAgent_Prev"] = dr ["cTotalLine_Minus_cAgent"];
				dsRpt_prev.Tables [0].Rows [i] ["cTotal_Percent_Prev"] = dr ["cTotal_Percent"];
				dsRpt_prev.Tables [0].Rows [i] ["cIncomeDivQty_Prev"] = dr ["cIncomeDivQty"];
				dsRpt_prev.Tables [0].Rows [i] ["cIncomeDivQtyBeds_Prev"] = dr ["cIncomeDivQtyBeds"];
				dsRpt_prev.Tables [0].Rows [i] ["cTotal_Discount_Prev"] = dr ["cTotal_Discount"];

				dsRpt_prev.Tables [0].Rows [i] ["cLina_Prev"] = dr ["cLina"];
				dsRpt_prev.Tables [0].Rows [i] ["cExtras_Prev"] = dr ["cExtras"];
				dsRpt_prev.Tables [0].Rows [i] ["cLina_NoCoupons_Prev"] = dr ["cLina_NoCoupons"];
				dsRpt_prev.Tables [0].Rows [i] ["cLina_CouponsOnly_Prev"] = dr ["cLina_CouponsOnly"];
				dsRpt_prev.Tables [0].Rows [i] ["cExtras_NoCoupons_Prev"] = dr ["cExtras_NoCoupons"];
				dsRpt_prev.Tables [0].Rows [i] ["cExtras_CouponsOnly_Prev"] = dr ["cExtras_CouponsOnly"];

				// Zeroing marks the row as having nothing in the current period, so an appended
				// copy adds 0 to the current figures. A previous row with iQty 5 leaves here with
				// iQty 0 and iQty_Prev 5.
				dsRpt_prev.Tables [0].Rows [i] ["iQty"] = 0;
				dsRpt_prev.Tables [0].Rows [i] ["iQtyBeds"] = 0;
				dsRpt_prev.Tables [0].Rows [i] ["cTotalLine"] = 0;
				dsRpt_prev.Tables [0].Rows [i] ["cAgent"] = 0;
				dsRpt_prev.Tables [0].Rows [i] ["cTotalLine_Minus_cAgent"] = 0;
				dsRpt_prev.Tables [0].Rows [i] ["cTotal_Percent"] = 0;
				dsRpt_prev.Tables [0].Rows [i] ["cIncomeDivQty"] = 0;
				dsRpt_prev.Tables [0].Rows [i] ["cIncomeDivQtyBeds"] = 0;
				dsRpt_prev.Tables [0].Rows [i] ["cTotal_Discount"] = 0;

				dsRpt_prev.Tables [0].Rows [i] ["cLina"] = 0;
				dsRpt_prev.Tables [0].Rows [i] ["cExtras"] = 0;
				dsRpt_prev.Tables [0].Rows [i] ["cLina_NoCoupons"] = 0;
				dsRpt_prev.Tables [0].Rows [i] ["cLina_CouponsOnly"] = 0;
				dsRpt_prev.Tables [0].Rows [i] ["cExtras_NoCoupons"] = 0;
				dsRpt_prev.Tables [0].Rows [i] ["cExtras_CouponsOnly"] = 0;

				if (dictRows_Prev.ContainsKey (sKey)) {
					// Previous figures are added onto what the found row already holds, so several
					// previous rows with one key accumulate: two rows with iQty 3 and 4 give
					// iQty_Prev 7. Each sum is written as a string, which the int or decimal
					// column converts back.
					DataRow drFound_Prev = dictRows_Prev [sKey];

					// found entry in the first dsReport for this row key. 
					// set prev results in that row

					drFound_Prev ["iQty_Prev"] = (Convert.ToInt32 (drFound_Prev ["iQty_Prev"]) + Convert.ToInt32 (dr ["iQty_Prev"])).ToString ();
					drFound_Prev ["iQtyBeds_Prev"] = (Convert.ToInt32 (drFound_Prev ["iQtyBeds_Prev"]) + Convert.ToInt32 (dr ["iQtyBeds_Prev"])).ToString ();
					drFound_Prev ["cTotalLine_Prev"] = (Convert.ToDecimal (drFound_Prev ["cTotalLine_Prev"]) + Convert.ToDecimal (dr ["cTotalLine_Prev"])).ToString ();
					drFound_Prev ["cAgent_Prev"] = (Convert.ToDecimal (drFound_Prev ["cAgent_Prev"]) + Convert.ToDecimal (dr ["cAgent_Prev"])).ToString ();
					drFound_Prev ["cTotalLine_Minus_cAgent_Prev"] = (Convert.ToDecimal (drFound_Prev ["cTotalLine_Minus_cAgent_Prev"]) + Convert.ToDecimal (dr ["cTotalLine_Minus_cAgent_Prev"])).ToString ();
					// Percent and per-quantity measures are summed the same way as quantities and
					// amounts.
					drFound_Prev ["cTotal_Percent_Prev"] = (Convert.ToDecimal (drFound_Prev ["cTotal_Percent_Prev"]) + Convert.ToDecimal (dr ["cTotal_Percent_Prev"])).ToString ();

					drFound_Prev ["cIncomeDivQty_Prev"] = (Convert.ToDecimal (drFound_Prev ["cIncomeDivQty_Prev"]) + Convert.ToDecimal (dr ["cIncomeDivQty_Prev"])).ToString ();
					drFound_Prev ["cIncomeDivQtyBeds_Prev"] = (Convert.ToDecimal (drFound_Prev ["cIncomeDivQtyBeds_Prev"]) + Convert.ToDecimal (dr ["cIncomeDivQtyBeds_Prev"])).ToString ();
					drFound_Prev ["cTotal_Discount_Prev"] = (Convert.ToDecimal (drFound_Prev ["cTotal_Discount_Prev"]) + Convert.ToDecimal (dr ["cTotal_Discount_Prev"])).ToString ();

					drFound_Prev ["cLina_Prev"] = (Convert.ToDecimal (drFound_Prev ["cLina_Prev"]) + Convert.ToDecimal (dr ["cLina_Prev"])).ToString ();
					drFound_Prev ["cExtras_Prev"] = (Convert.ToDecimal (drFound_Prev ["cExtras_Prev"]) + Convert.ToDecimal (dr ["cExtras_Prev"])).ToString ();
					drFound_Prev ["cLina_NoCoupons_Prev"] = (Convert.ToDecimal (drFound_Prev ["cLina_NoCoupons_Prev"]) + Convert.ToDecimal (dr ["cLina_NoCoupons_Prev"])).ToString ();
					drFound_Prev ["cLina_CouponsOnly_Prev"] = (Convert.ToDecimal (drFound_Prev ["cLina_CouponsOnly_Prev"]) + Convert.ToDecimal (dr ["cLina_CouponsOnly_Prev"])).ToString ();
					drFound_Prev ["cExtras_NoCoupons_Prev"] = (Convert.ToDecimal (drFound_Prev ["cExtras_NoCoupons_Prev"]) + Convert.ToDecimal (dr ["cExtras_NoCoupons_Prev"])).ToString ();
					drFound_Prev ["cExtras_CouponsOnly_Prev"] = (Convert.ToDecimal (drFound_Prev ["cExtras_CouponsOnly_Prev"]) + Convert.ToDecimal (dr ["cExtras_CouponsOnly_Prev"])).ToString ();

					dictRows_Prev [sKey] = drFound_Prev;
				} else {
					// this is a new line item, that was not seen in the first dsReport
					// which was for period #1.
					// just add this line to the list, so all lines will be seen! 
					DataRow drAdded = dsRpt.Tables [0].Rows.Add (dr.ItemArray);

					// No current row has this key, so the previous row, with its zeroed measures
					// and filled _Prev columns, is copied into dsRpt by position through
					// ItemArray. Registering the copy makes any later previous row with the same
					// key sum into it instead of being appended again.
					dictRows_Prev.Add (sKey, drAdded);
				}
			}

			// now go over the rows, now that they are aligned in a single data table:
			// and calculate the diff percentages: 
			dsRpt.Tables [0].Columns.Add ("iQty_Diff", typeof(int));
			// The seventeen _Diff columns go onto dsRpt only. They are added after the merge, so
			// appended rows get them as well, and the loop below fills them on every row.
			dsRpt.Tables [0].Columns.Add ("iQtyBeds_Diff", typeof(int));
			dsRpt.Tables [0].Columns.Add ("cTotalLine_Diff", typeof(decimal));
			dsRpt.Tables [0].Columns.Add ("cAgent_Diff", typeof(decimal));
			dsRpt.Tables [0].Columns.Add ("cTotalLine_Minus_cAgent_Diff", typeof(decimal));
			dsRpt.Tables [0].Columns.Add ("cTotal_Percent_Diff", typeof(decimal));
			dsRpt.Tables [0].Columns.Add ("cIncomeDivQty_Diff", typeof(decimal));
			dsRpt.Tables [0].Columns.Add ("cIncomeDivQtyBeds_Diff", typeof(decimal));
			dsRpt.Tables [0].Columns.Add ("cTotal_Discount_Diff", typeof(decimal));

			dsRpt.Tables [0].Columns.Add ("cLina_Diff", typeof(decimal));
			dsRpt.Tables [0].Columns.Add ("cExtras_Diff", typeof(decimal));
			dsRpt.Tables [0].Columns.Add ("cLina_NoCoupons_Diff", typeof(decimal));
			dsRpt.Tables [0].Columns.Add ("cLina_CouponsOnly_Diff", typeof(decimal));
			dsRpt.Tables [0].Columns.Add ("cExtras_NoCoupons_Diff", typeof(decimal));
			dsRpt.Tables [0].Columns.Add ("cExtras_CouponsOnly_Diff", typeof(decimal));

			dsRpt.Tables [0].Columns.Add ("cLina_All_Diff", typeof(decimal));
			dsRpt.Tables [0].Columns.Add ("cExtras_All_Diff", typeof(decimal));

			// For each measure the change is 100 * (current - previous) / previous, with fixed
			// values where either side is zero. For example, current 150 against previous 120
			// gives 100 * 30 / 120 = 25.
			foreach (DataRow dr in dsRpt.Tables [0].Rows) {
				decimal d_NumToCompare;
				decimal d_NumToCompatePrev;
				decimal d_CalcResult;

				d_CalcResult = 0;

				d_NumToCompare = Convert.ToDecimal (dr ["iQty"]);
				d_NumToCompatePrev = Convert.ToDecimal (dr ["iQty_Prev"]);				   
				// A zero previous value would make the division throw DivideByZeroException, so
				// that case is handled on its own. A zero current value gives -100, which matches
				// the formula: 100 * (0 - 50) / 50 = -100.
				if (d_NumToCompatePrev != 0) {
					if (d_NumToCompare == 0) {
						d_CalcResult = -100;
					} else {

						d_CalcResult = (new decimal (100) * ((d_NumToCompare - d_NumToCompatePrev) / d_NumToCompatePrev));
					}
				} else {
					// With no previous value the result is 100 whatever the current value is. A
					// row present only in the current period shows 100, and so does a row that is
					// zero in both periods.
					d_CalcResult = 100;
				}
				// iQty_Diff is an int column, so the decimal result does not keep its fraction: 4
				// against 3 gives 33.33... and a whole number is stored.
				dr ["iQty_Diff"] = d_CalcResult;

				d_CalcResult = 0;
				d_NumToCompare = Convert.ToDecimal (dr ["iQtyBeds"]);
				d_NumToCompatePrev = Convert.ToDecimal (dr ["iQtyBeds_Prev"]);				   
				if (d_NumToCompatePrev != 0) {
					if (d_NumToCompare == 0) {
						d_CalcResult = -100;
					} else {

						d_CalcResult = (new decimal (100) * ((d_NumToCompare - d_NumToCompatePrev) / d_NumToCompatePrev));
					}
				} else {
					d_CalcResult = 100;
				}
				// Bed quantities follow the same rule and also land in an int column.
				dr ["iQtyBeds_Diff"] = d_CalcResult;

				d_CalcResult = 0;
				d_NumToCompare = Convert.ToDecimal (dr ["cTotalLine"]);
				d_NumToCompatePrev = Convert.ToDecimal (dr ["cTotalLine_Prev"]);				   
				if (d_NumToCompatePrev != 0) {
					if (d_NumToCompare == 0) {
						d_CalcResult = -100;
					} else {

						d_CalcResult = (new decimal (100) * ((d_NumToCompare - d_NumToCompatePrev) / d_NumToCompatePrev));
					}
				} else {
					d_CalcResult = 100;
				}
				// From here on the _Diff columns are decimal and keep the fraction; a total line
				// of 90 against 120 stores -25.
				dr ["cTotalLine_Diff"] = d_CalcResult;

				d_CalcResult = 0;
				d_NumToCompare = Convert.ToDecimal (dr ["cAgent"]);
				d_NumToCompatePrev = Convert.ToDecimal (dr ["cAgent_Prev"]);				   
				if (d_NumToCompatePrev != 0) {
					if (d_NumToCompare == 0) {
						d_CalcResult = -100;
					} else {

						d_CalcResult = (new decimal (100) * ((d_NumToCompare - d_NumToCompatePrev) / d_NumToCompatePrev));
					}
				} else {
					d_CalcResult = 100;
				}
				dr ["cAgent_Diff"] = d_CalcResult;

				d_CalcResult = 0;
				d_NumToCompare = Convert.ToDecimal (dr ["cTotalLine_Minus_cAgent"]);
				d_NumToCompatePrev = Convert.ToDecimal (dr ["cTotalLine_Minus_cAgent_Prev"]);				   
				if (d_NumToCompatePrev != 0) {
					if (d_NumToCompare == 0) {
						d_CalcResult = -100;
					} else {

						d_CalcResult = (new decimal (100) * ((d_NumToCompare - d_NumToCompatePrev) / d_NumToCompatePrev));
					}
				} else {
					d_CalcResult = 100;
				}
				dr ["cTotalLine_Minus_cAgent_Diff"] = d_CalcResult;

				d_CalcResult = 0;
				d_NumToCompare = Convert.ToDecimal (dr ["cTotal_Percent"]);
				d_NumToCompatePrev = Convert.ToDecimal (dr ["cTotal_Percent_Prev"]);				   
				if (d_NumToCompatePrev != 0) {
					if (d_NumToCompare == 0) {
						d_CalcResult = -100;
					} else {

						d_CalcResult = (new decimal (100) * ((d_NumToCompare - d_NumToCompatePrev) / d_NumToCompatePrev));
					}
				} else {
					d_CalcResult = 100;
				}
				// cTotal_Percent is compared by relative change too, not by the difference in
				// points: 30 against 20 gives 50, not 10.
				dr ["cTotal_Percent_Diff"] = d_CalcResult;

				d_CalcResult = 0;
				d_NumToCompare = Convert.ToDecimal (dr ["cIncomeDivQty"]);
				d_NumToCompatePrev = Convert.ToDecimal (dr ["cIncomeDivQty_Prev"]);				   
				if (d_NumToCompatePrev != 0) {
					if (d_NumToCompare == 0) {
						d_CalcResult = -100;
					} else {

						d_CalcResult = (new decimal (100) * ((d_NumToCompare - d_NumToCompatePrev) / d_NumToCompatePrev));
					}
				} else {
					d_CalcResult = 100;
				}
				dr ["cIncomeDivQty_Diff"] = d_CalcResult;

				d_CalcResult = 0;
				d_NumToCompare = Convert.ToDecimal (dr ["cIncomeDivQtyBeds"]);
				d_NumToCompatePrev = Convert.ToDecimal (dr ["cIncomeDivQtyBeds_Prev"]);				   
				if (d_NumToCompatePrev != 0) {
					if (d_NumToCompare == 0) {
						d_CalcResult = -100;
					} else {

						d_CalcResult = (new decimal (100) * ((d_NumToCompare - d_NumToCompatePrev) / d_NumToCompatePrev));
					}
				} else {
					d_CalcResult = 100;
				}
				dr ["cIncomeDivQtyBeds_Diff"] = d_CalcResult;

				d_CalcResult = 0;
				d_NumToCompare = Convert.ToDecimal (dr ["cTotal_Discount"]);
				d_NumToCompatePrev = Convert.ToDecimal (dr ["cTotal_Discount_Prev"]);				   
				if (d_NumToCompatePrev != 0) {
					if (d_NumToCompare == 0) {
						d_CalcResult = -100;
					} else {

						d_CalcResult = (new decimal (100) * ((d_NumToCompare - d_NumToCompatePrev) / d_NumToCompatePrev));
					}
				} else {
					d_CalcResult = 100;
				}
				dr ["cTotal_Discount_Diff"] = d_CalcResult;

				d_CalcResult = 0;
				d_NumToCompare = Convert.ToDecimal (dr ["cLina"]);
				d_NumToCompatePrev = Convert.ToDecimal (dr ["cLina_Prev"]);				   
				if (d_NumToCompatePrev != 0) {
					if (d_NumToCompare == 0) {
						d_CalcResult = -100;
					} else {

						d_CalcResult = (new decimal (100) * ((d_NumToCompare - d_NumToCompatePrev) / d_NumToCompatePrev));
					}
				} else {
					d_CalcResult = 100;
				}
				dr ["cLina_Diff"] = d_CalcResult;

				d_CalcResult = 0;
				d_NumToCompare = Convert.ToDecimal (dr ["cExtras"]);
				d_NumToCompatePrev = Convert.ToDecimal (dr ["cExtras_Prev"]);				   
				if (d_NumToCompatePrev != 0) {
					if (d_NumToCompare == 0) {
						d_CalcResult = -100;
					} else {

						d_CalcResult = (new decimal (100) * ((d_NumToCompare - d_NumToCompatePrev) / d_NumToCompatePrev));
					}
				} else {
					d_CalcResult = 100;
				}
				dr ["cExtras_Diff"] = d_CalcResult;

				d_CalcResult = 0;
				d_NumToCompare = Convert.ToDecimal (dr ["cLina_NoCoupons"]);
				d_NumToCompatePrev = Convert.ToDecimal (dr ["cLina_NoCoupons_Prev"]);				   
				if (d_NumToCompatePrev != 0) {
					if (d_NumToCompare == 0) {
						d_CalcResult = -100;
					} else {

						d_CalcResult = (new decimal (100) * ((d_NumToCompare - d_NumToCompatePrev) / d_NumToCompatePrev));
					}
				} else {
					d_CalcResult = 100;
				}
				dr ["cLina_NoCoupons_Diff"] = d_CalcResult;

				d_CalcResult = 0;
				d_NumToCompare = Convert.ToDecimal (dr ["cLina_CouponsOnly"]);
				d_NumToCompatePrev = Convert.ToDecimal (dr ["cLina_CouponsOnly_Prev"]);				   
				if (d_NumToCompatePrev != 0) {
					if (d_NumToCompare == 0) {
						d_CalcResult = -100;
					} else {

						d_CalcResult = (new decimal (100) * ((d_NumToCompare - d_NumToCompatePrev) / d_NumToCompatePrev));
					}
				} else {
					d_CalcResult = 100;
				}
				dr ["cLina_CouponsOnly_Diff"] = d_CalcResult;

				d_CalcResult = 0;
				d_NumToCompare = Convert.ToDecimal (dr ["cExtras_NoCoupons"]);
				d_NumToCompatePrev = Convert.ToDecimal (dr ["cExtras_NoCoupons_Prev"]);				   
				if (d_NumToCompatePrev != 0) {
					if (d_NumToCompare == 0) {
						d_CalcResult = -100;
					} else {

						d_CalcResult = (new decimal (100) * ((d_NumToCompare - d_NumToCompatePrev) / d_NumToCompatePrev));
					}
				} else {
					d_CalcResult = 100;
				}
				dr ["cExtras_NoCoupons_Diff"] = d_CalcResult;

				d_CalcResult = 0;
				d_NumToCompare = Convert.ToDecimal (dr ["cExtras_CouponsOnly"]);
				d_NumToCompatePrev = Convert.ToDecimal (dr ["cExtras_CouponsOnly_Prev"]);				   
				if (d_NumToCompatePrev != 0) {
					if (d_NumToCompare == 0) {
						d_CalcResult = -100;
					} else {

						d_CalcResult = (new decimal (100) * ((d_NumToCompare - d_NumToCompatePrev) / d_NumToCompatePrev));
					}
				} else {
					d_CalcResult = 100;
				}
				dr ["cExtras_CouponsOnly_Diff"] = d_CalcResult;

				d_CalcResult = 0;
				// The two _All measures compare the sum of the no-coupon and coupon-only parts in
				// each period. For example, 70 + 30 now against 60 + 20 before gives 100 * 20 / 80
				// = 25.
				d_NumToCompare = Convert.ToDecimal (dr ["cLina_NoCoupons"]) + Convert.ToDecimal (dr ["cLina_CouponsOnly"]);
				d_NumToCompatePrev = Convert.ToDecimal (dr ["cLina_NoCoupons_Prev"]) + Convert.ToDecimal (dr ["cLina_CouponsOnly_Prev"]);				   
				if (d_NumToCompatePrev != 0) {
					if (d_NumToCompare == 0) {
						d_CalcResult = -100;
					} else {

						d_CalcResult = (new decimal (100) * ((d_NumToCompare - d_NumToCompatePrev) / d_NumToCompatePrev));
					}
				} else {
					d_CalcResult = 100;
				}
				dr ["cLina_All_Diff"] = d_CalcResult;

				d_CalcResult = 0;
				// Extras combine their no-coupon and coupon-only parts the same way.
				d_NumToCompare = Convert.ToDecimal (dr ["cExtras_NoCoupons"]) + Convert.ToDecimal (dr ["cExtras_CouponsOnly"]);
				d_NumToCompatePrev = Convert.ToDecimal (dr ["cExtras_NoCoupons_Prev"]) + Convert.ToDecimal (dr ["cExtras_CouponsOnly_Prev"]);				   
				if (d_NumToCompatePrev != 0) {
					if (d_NumToCompare == 0) {
						d_CalcResult = -100;
					} else {

						d_CalcResult = (new decimal (100) * ((d_NumToCompare - d_NumToCompatePrev) / d_NumToCompatePrev));
					}
				} else {
					d_CalcResult = 100;
				}
				dr ["cExtras_All_Diff"] = d_CalcResult;
			}

			// The caller's own dsRpt instance is returned, now holding the current rows, the
			// appended previous-only rows and the _Prev and _Diff columns. dsRpt_prev keeps the
			// changes made to it above.
			return dsRpt;
		}
	}
}
