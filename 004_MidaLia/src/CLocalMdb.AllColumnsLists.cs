/*
 * Builds three report DataSets (orders, rooming list, extras list) from one stored SQL text that
 * holds several queries separated by '~'. Each builder fills placeholders, picks one segment,
 * turns on optional commented-out blocks, and adds select and group-by terms for the columns in
 * the item's saved layout. If no layout is stored, the default layout is generated and saved
 * first. After the query runs, FillUp_ds_Metadata and, when client columns were chosen,
 * FillUp_ds_ClientDetails fill the empty '' placeholder columns. The extras list first fills the
 * TMP_RPT table from reservation income and cash-register revenue, then queries that table, while
 * Merge copies rows between tables by column position.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Windows.Forms;
using System.Data;

using EZMisc;
using EZdb;
using GalvaRix;
using EldeTro;
using MidaLia.MyClasses;
using MidaLia.Forms;

namespace MidaLia
{
    public static partial class CLocalMdb
    {
        /// <summary>
        /// Splits the chosen segment at FROM and GROUP BY, then appends one select expression per
        /// chosen column, adding the term to GROUP BY when a plain order column is involved. It
        /// runs the query, reloads exact person counts for flagged rows, and fills metadata and
        /// client placeholders. Any exception makes it return null.
        /// </summary>
        public static DataSet dsRptOrders_AllCols( CInfoToken _Token, CMdb _mdb, bool bHeadOffice, short iItemId              // Common
                                                  , string sRpt, string sRptName, RptOrders_ByWhat_e eByWhat, DateTime dtStart, DateTime dtEnd // Specific
                                                  )
        {
            DataSet ds;
            // Set when iPersons, iAdults or iChilds is chosen. Those SQL expressions can return
            // -1, so the rows need the per-row reload after the query.
            bool bIncludeSelfCustFlds = false;

            try
            {
                _mdb.bKeepConnOpen = true;

                // Placeholders are replaced across the whole multi-query text before one segment
                // is picked, so every segment sees the same values.
                string sQuery = _mdb.SQLQuery("Misc");
                sQuery = sQuery.Replace("@bHeadOffice", bHeadOffice ? "1" : "0");
                sQuery = sQuery.Replace("@iItemId", iItemId.ToString());
                sQuery = sQuery.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
                // The end date is substituted as given. The rooming list instead moves it back one
                // day.
                sQuery = sQuery.Replace("@dtEnd", dtEnd.AddDays(0).ToString("yyyy-MM-dd"));           
                sQuery = sQuery.Replace("@dtNow", DateTime.Now.ToString("yyyy-MM-dd"));

                // Takes the zero-based piece 42 of the text split on '~'. A shorter text throws,
                // and the outer catch turns that into a null result.
                sQuery = sQuery.Split(Convert.ToChar("~"))[42];
                if (eByWhat == RptOrders_ByWhat_e.By_dtStart)
                {
                    sQuery = sQuery.Replace("/*ByDtStart", "");
                    sQuery = sQuery.Replace("ByDtStart*/", "");
                }
                else if (eByWhat == RptOrders_ByWhat_e.By_dtCreated)
                {
                    sQuery = sQuery.Replace("/*ByDtCreated", "");
                    sQuery = sQuery.Replace("ByDtCreated*/", "");
                }
                // The branch filter is only opened for a positive branch id. Otherwise the block
                // stays commented and @iItemBranchId is never substituted.
                if (_Token.iItemBranchId > 0)
                {
                    sQuery = sQuery.Replace("/*Filter_ItemBranch", "");
                    sQuery = sQuery.Replace("Filter_ItemBranch*/", "");
                    sQuery = sQuery.Replace("@iItemBranchId", _Token.iItemBranchId.ToString());
                }

                CRptCols rptCols = null;
                string sCols = string.Empty;
                // The column layout is stored per item under "RptOrders_Edt". A null or empty
                // value means nothing is saved yet, so defaults are generated and written back,
                // and later runs then read the same layout.
                sCols = _mdb.GetParamLong(_Token.iItemId, "RptOrders_Edt");
                if (sCols == null) sCols = "";
                if (sCols.Length == 0)
                {
                    ColsSelection colsSelection = new ColsSelection(_Token, _mdb, "RptOrders_Edt");

                    rptCols = colsSelection.GetDefaultCols("RptOrders_Edt");
                    sCols = rptCols.ToString();

                    _mdb.SetParamLong(_Token.iItemId, "RptOrders_Edt", sCols);
                }

                // The layout is always rebuilt from its serialized text, so a freshly generated
                // default and a stored one go through the same parsing.
                if (sCols.Length > 0)
                {
                    rptCols = new CRptCols();
                    rptCols.FromString(sCols);
                }

              
                string sQuery1 = "";
                string sQuery2 = "";
                string sQuery3 = "";
                int iPos1;

                // Uses the first occurrence of each keyword, so the segment's first "FROM" and
                // first "GROUP BY" must be the outer clauses, with FROM first. Otherwise Substring
                // throws and the method returns null.
                iPos1 = sQuery.IndexOf("FROM");
                int iPos2 = sQuery.IndexOf("GROUP BY");
                // sQuery1 is the select list, and every column is appended with a leading comma,
                // so the segment must already select at least one expression. sQuery3 is the GROUP
                // BY clause, which grows with each plain O column because the query aggregates
                // room rows per order.
                sQuery1 = sQuery.Substring(0, iPos1);
                sQuery2 = sQuery.Substring(iPos1, iPos2 - iPos1);
                sQuery3 = sQuery.Substring(iPos2);

                bool bSqlIncludeClientDetails = false;
                // Each chosen column either adds an aggregate over R rows, or adds an O column
                // together with its matching GROUP BY term.
                foreach (KeyValuePair<string, CRptCol> kvp in rptCols.lstColls)
                {
                    CRptCol Col = kvp.Value;

                    // Client columns get an empty '' placeholder that FillUp_ds_ClientDetails
                    // fills later. iClientId alone adds nothing and does not turn on client-detail
                    // filling.
                    if (Col.sTbl == "C") // ClientData
                    {
                        if (!Col.sCol.Equals("iClientId"))
                        {
                            bSqlIncludeClientDetails = true;
                            sQuery1 += ", '' as " + Col.sCol;
                        }
                        continue;
                    }

                    switch (Col.sCol)
                    {
          
                        // Uses the room's board base unless it is null or zero, in which case it
                        // falls back to the order's. max() picks one value across all of the
                        // order's rooms.
                        case "iBoardBase": sQuery1 += ", max(case when R.iBoardBase is null or R.iBoardBase = 0 then O.iBoardBase else R.iBoardBase end) as iBoardBase"; break;
                        // Counts nights inclusively from the earliest room start to the latest
                        // room end. For example, start on day 10 and end on day 12 gives datediff
                        // 2 plus 1, so 3 nights, and dtCheckOut below becomes day 13.
                        case "iNights": sQuery1 += ", datediff(d, min(R.dtStart), max(R.dtEnd)) + 1 as iNights"; break;
                        case "dtStart": 
                            // Falls back to the order's own start when no room row has a start.
                            // O.dtStart is then grouped because it appears outside an aggregate.
                            sQuery1 += ", case when min(R.dtStart) is null then O.dtStart else min(R.dtStart) end as dtStart";
                            sQuery3 = sQuery3 + ", O." + Col.sCol; 
                            break;
                        case "dtCheckOut": sQuery1 += ", dateadd(d, 1, max(R.dtEnd)) as dtCheckOut"; break;
                        // The price comes from whichever table the column names. iCurrency is
                        // added to the select only if the text does not already mention it, so a
                        // price and a deposit share one currency column.
                        case "cPrice": sQuery1 = sQuery1 + ", " + Col.sTbl + "." + Col.sCol; 
                            if (Col.sTbl == "O") sQuery3 = sQuery3 + ", " + Col.sTbl + "." + Col.sCol;
                            if (sQuery1.IndexOf("iCurrency") == -1) sQuery1 = sQuery1 + ", " + Col.sTbl + ".iCurrency"; 
                            if (Col.sTbl == "O") sQuery3 = sQuery3 + ", " + Col.sTbl + ".iCurrency"; 
                            break;
                        case "iCurrency":
                            // Skipped when the currency is already present, for example after
                            // cPrice or cDeposit added it earlier.
                            if (sQuery1.IndexOf(Col.sCol) == -1)
                            { 
                                sQuery1 = sQuery1 + ", " + Col.sTbl + ".iCurrency";
                                if (Col.sTbl == "O") sQuery3 = sQuery3 + ", " + Col.sTbl + ".iCurrency"; 
                            }
                            break;
                        
                        case "iPersons":
                            // Any null adults count makes the result -1, so the row is flagged for
                            // the per-order count reload below.
                            sQuery1 += ", case when sum(case when R.iAdults is null then 1 else 0 end) > 0 then -1 else sum(case when R.iAdults is null then 0 else R.iAdults end + case when R.iChilds is null then 0 else R.iChilds end + case when R.iInfants is null then 0 else R.iInfants end) end as iPersons";
                            bIncludeSelfCustFlds = true;
                            break;
                        case "iAdults":
                            // Same -1 marker as iPersons: a single room with a null adult count
                            // flags the whole order for reload.
                            sQuery1 += ", case when sum(case when R.iAdults is null then 1 else 0 end) > 0 then -1 else sum(case when R.iAdults is null then 0 else R.iAdults end) end as iAdults";
                            bIncludeSelfCustFlds = true;
                            break;
                        case "iChilds":
                            sQuery1 += ", case when sum(case when R.iChilds is null then 1 else 0 end) > 0 then -1 else sum(case when R.iChilds is null then 0 else R.iChilds end) end as iChilds";
                            bIncludeSelfCustFlds = true;
                            break;
                        // Null infant counts are summed as zero and never produce -1, so infants
                        // alone do not trigger the reload.
                        case "iInfants": sQuery1 += ", sum(case when R.iInfants is null then 0 else R.iInfants end) as iInfants"; break;
                        // Counts only rows with a room line id, so an order whose R columns are
                        // all null shows 0 rooms.
                        case "iRooms": sQuery1 += ", sum(case when R.iLineId is null then 0 else 1 end) as iRooms"; break;
                        case "bOTH": 
                            // iOTH_HU value 1 gives bOTH = 1 and value 2 gives bHU = 1, with null
                            // and other values giving 0. iOTH_HU is grouped once, even when both
                            // columns are chosen.
                            sQuery1 += ", case when O.iOTH_HU is null then 0 else case when O.iOTH_HU = 1 then 1 else 0 end end as bOTH";   
                            if (Col.sTbl == "O")
                                if (sQuery3.IndexOf("iOTH_HU") == -1)
                                    sQuery3 = sQuery3 + ", O.iOTH_HU"; 
                            break;
                        case "bHU": 
                            sQuery1 += ", case when O.iOTH_HU is null then 0 else case when O.iOTH_HU = 2 then 1 else 0 end end as bHU";
                            if (Col.sTbl == "O")
                                if (sQuery3.IndexOf("iOTH_HU") == -1)
                                    sQuery3 = sQuery3 + ", O.iOTH_HU"; 
                            break;
                        case "bMarkPaid":
                            // Tests the bit with value 16 in O.iFlag. For example, iFlag 18 (16 +
                            // 2) gives 1 and iFlag 2 gives 0, and a null flag gives 0.
                            sQuery1 += ", case when O.iFlag is null then 0 else case when O.iFlag & 16 > 0 then 1 else 0 end end as bMarkPaid";
                            if (Col.sTbl == "O")
                                if (sQuery3.IndexOf("iFlag") == -1)
                                    sQuery3 = sQuery3 + ", O.iFlag";
                            break;
                        case "cDeposit": 
                            // The deposit is read from the cCommission column and returned under
                            // the name cDeposit.
                            sQuery1 = sQuery1 + ", " + Col.sTbl + ".cCommission as cDeposit"; 
                            if (Col.sTbl == "O") sQuery3 = sQuery3 + ", " + Col.sTbl + ".cCommission"; 
                            if (sQuery1.IndexOf("iCurrency") == -1) sQuery1 = sQuery1 + ", " + Col.sTbl + ".iCurrency"; 
                            if (Col.sTbl == "O") sQuery3 = sQuery3 + ", " + Col.sTbl + ".iCurrency"; 
                            break;
                        // These three append nothing. The per-row reload below reads iItemId,
                        // iOrderId and iLineType, so it relies on the segment's own select list
                        // supplying them.
                        case "iClientId": break;
                        case "iStatus": break;
                        case "iItemId": break;
                        default:
                            // The check is a plain substring search of the select text. A name
                            // already appearing there, even inside a longer name or an alias, is
                            // not added again.
                            if (sQuery1.IndexOf(Col.sCol) == -1)
                            {
                                sQuery1 = sQuery1 + ", " + Col.sTbl + "." + Col.sCol;
                                if (Col.sTbl == "O") sQuery3 = sQuery3 + ", " + Col.sTbl + "." + Col.sCol;
                            }
                            break;
                    }
                    // Adds an extra empty column named after sCol without its first character, for
                    // example "iSource" gives "Source". FillUp_ds_Metadata fills it later.
                    if (Col.bMetaDataCode) sQuery1 = sQuery1 + ",'' as " + Col.sCol.Substring(1);
                }

                sQuery = sQuery1 + " " + sQuery2 + " " + sQuery3;

                ds = _mdb.ds(sQuery);

                // Rows flagged with -1 get exact counts from GetOrderPersons, which costs one
                // extra call per flagged row. Item1 is written as adults, Item2 as children, and
                // iPersons as their sum.
                if (bIncludeSelfCustFlds)
                {
                    foreach (DataRow r in ds.Tables[0].Rows)
                    {
                        try
                        {
                            // If any of these three columns is missing or not convertible, the
                            // outer per-row catch leaves the row unchanged and moves on.
                            short iRowItemId = Convert.ToInt16(r["iItemId"]);
                            int iOrderId = Convert.ToInt32(r["iOrderId"]);
                            short iLineType = Convert.ToInt16(r["iLineType"]);
                            short iPersons = 0;
                            short iAdults = 0;
                            short iChilds = 0;

                            // Each count is read in its own try, because unselected columns do not
                            // exist in the table. A missing column stays 0 and does not block the
                            // others.
                            try
                            {
                                iPersons = Convert.ToInt16(r["iPersons"]);
                            }
                            catch
                            {
                            }

                            try
                            {
                                iAdults = Convert.ToInt16(r["iAdults"]);
                            }
                            catch
                            {
                            }
                            try
                            {
                                iChilds = Convert.ToInt16(r["iChilds"]);
                            }
                            catch
                            {
                            }

                            if (iPersons == -1 || iAdults == -1 || iChilds == -1)
                            {
                                System.Tuple<short, short> TPersons = _mdb.GetOrderPersons(iRowItemId, iOrderId, iLineType);

                                // Separate tries let only the columns that exist be updated.
                                try
                                {
                                    r["iPersons"] = TPersons.Item1 + TPersons.Item2;
                                }
                                catch
                                {
                                }

                                try
                                {
                                    r["iAdults"] = TPersons.Item1;
                                }
                                catch
                                {
                                }
                                
                                try
                                {
                                    r["iChilds"] = TPersons.Item2;
                                }
                                catch
                                {
                                }

                            }
                        }
                        catch { }

                    }
                }

                // Metadata is filled on every run. Client details are filled only when a client
                // column other than iClientId was chosen.
                FillUp_ds_Metadata(_Token, _mdb, sRpt, rptCols, ref ds);

                if (bSqlIncludeClientDetails)
                {
                    FillUp_ds_ClientDetails(_Token, _mdb, sRpt, rptCols, ref ds);
                }


            }
            catch
            {
                // Callers get null on any failure and must check for it.
                ds = null;
            }

            return ds;
        }

        /// <summary>
        /// Produces one row per room line without grouping. It rebuilds the select list from
        /// scratch, duplicates rows for additional guests when the item's parameters ask for it,
        /// and then fills metadata and client placeholders. The connection flag is cleared on every
        /// exit.
        /// </summary>
        public static DataSet dsRptRoomingList_AllColumns(CInfoToken _Token, CMdb _mdb, bool bHeadOffice, short iItemId                         // Common
                                                  , string sRpt, string sRptName, DateTime dtStart, DateTime dtEnd // Specific
                                                  )
        {
            DataSet ds;

            try
            {
                _mdb.bKeepConnOpen = true;
                
                string sQuery = _mdb.SQLQuery("Misc");
                sQuery = sQuery.Replace("@bHeadOffice", bHeadOffice ? "1" : "0");
                sQuery = sQuery.Replace("@iItemId", iItemId.ToString());
                sQuery = sQuery.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
                // The end is moved back one day, so an end passed as day N is substituted as day
                // N-1.
                sQuery = sQuery.Replace("@dtEnd", dtEnd.AddDays(-1).ToString("yyyy-MM-dd"));
                sQuery = sQuery.Replace("@dtNow", DateTime.Now.ToString("yyyy-MM-dd"));

                // Takes the zero-based piece 40 of the '~'-split text.
                sQuery = sQuery.Split(Convert.ToChar("~"))[40];
                    
                if (_Token.iItemBranchId > 0)
                {
                    sQuery = sQuery.Replace("/*Filter_ItemBranch", "");
                    sQuery = sQuery.Replace("Filter_ItemBranch*/", "");
                    sQuery = sQuery.Replace("@iItemBranchId", _Token.iItemBranchId.ToString());
                }

                CRptCols rptCols = null;
                string sCols = string.Empty;
                sCols = _mdb.GetParamLong(_Token.iItemId, "RptRoomingList_Edt");
                if (sCols == null) sCols = "";
                if (sCols.Length == 0)
                {
                    ColsSelection colsSelection = new ColsSelection(_Token, _mdb, "RptRoomingList_Edt");

                    rptCols = colsSelection.GetDefaultCols("RptRoomingList_Edt");
                    sCols = rptCols.ToString();

                    _mdb.SetParamLong(_Token.iItemId, "RptRoomingList_Edt", sCols);
                }

                if (sCols.Length > 0)
                {
                    rptCols = new CRptCols();
                    rptCols.FromString(sCols);
                }

                // Replaces everything before the segment's first FROM. The first column is
                // prefixed with SELECT plus idtUpdate, the number of days from R.dtUpdate to
                // today. Later columns are preceded by ", ".
                string sQuery1 = "";
                bool bIncludeOrderStatus = false;
                bool bIncludeClient = false;
                foreach (KeyValuePair<string, CRptCol> kvp in rptCols.lstColls)
                {
                    CRptCol Col = kvp.Value;

                    sQuery1 += sQuery1.Length == 0 ? "SELECT datediff(d, R.dtUpdate, '" + DateTime.Now.ToString("yyyy-MM-dd") + "') as idtUpdate," : ", ";

                    // The first client column adds the helper columns used by the duplication
                    // step: the order's client, the room item, the line id, and the effective
                    // iClientId. The effective client is the room's client when it is positive,
                    // otherwise the order's. The trailing comma lets the '' placeholder follow
                    // directly.
                    if (Col.sTbl == "C")
                    {
                        if (!bIncludeClient)
                        {
                            sQuery1 += "O.iClientId as O_iClientId, R.iItemId as R_iItemId, R.iLineId, case when R.iClientId > 0 then R.iClientId else O.iClientId end as iClientId,";
                            bIncludeClient = true;
                        }

                        switch (Col.sCol)
                        {
                           case "iDebt": case "iCounty": case "iState": case "iCountry": case "iPotentialType": 
                           case "cBaseAmount": case "cBalance": case "bCreditEmp": case "iCreditCountryCode":
                           case "iCreditTerminalId": case "sCreditExpiryYYMM":
                                sQuery1 += "'' as " + Col.sCol;
                                break;
                            default: sQuery1 += "'' as " + Col.sCol; break;
                        }

                        continue;
                    }

                    // When iStatus is not chosen, the query is narrowed to orders with a positive
                    // status by rewriting the text "and O.iOrderId > 0". This only takes effect if
                    // the segment contains that exact text.
                    if (Col.sCol == "iStatus") bIncludeOrderStatus = true;

                    switch (Col.sCol)
                    {
                        case "iClientId": 
                            // Adds no expression and cuts the text back at its last comma,
                            // removing the separator just appended. For example, "..., R.dtStart,
                            // " becomes "..., R.dtStart". The effective iClientId comes only from
                            // the client block.
                            int iLastComma = sQuery1.LastIndexOf(",");
                            sQuery1 = sQuery1.Substring(0, iLastComma); 
                            break;
                        case "iBoardBase":
                            // When the room has a board base, this yields the room value.
                            sQuery1 += "case when R.iBoardBase is null or R.iBoardBase = 0 then O.iBoardBase else R.iBoardBase end as iBoardBase";
                            break;
                        // Per-room inclusive nights, for example start day 10 and end day 12 gives
                        // 3.
                        case "iNights": sQuery1 += "datediff(d, R.dtStart, R.dtEnd) + 1 as iNights"; break;

                        case "dtCheckOut": sQuery1 += "dateadd(d, 1, R.dtEnd) as dtCheckOut"; break;
                        case "sRoomRemark": sQuery1 += "R.sRemark as sRoomRemark"; break;
                        // Joins the public and private order remarks, inserting ", " only when the
                        // public remark is non-empty.
                        case "sRemark": sQuery1 += "O.sRemark + case when len(O.sRemark) > 0 then ', ' else '' end + O.sPrivateRemark as sRemark"; break;

                        default: 
                            // No duplicate check here, unlike the orders report. A column chosen
                            // twice is selected twice.
                            sQuery1 = sQuery1 + Col.sTbl + "." + Col.sCol; 
                            break;
                    }
                    if (Col.bMetaDataCode) sQuery1 = sQuery1 + ",'' as " + Col.sCol.Substring(1);
                }

                if (!bIncludeOrderStatus)
                {
                    sQuery = sQuery.Replace("and O.iOrderId > 0", "and O.iOrderId > 0 and O.iStatus > 0");
                }

                // Keeps the segment's FROM clause and everything after it, discarding its original
                // select list.
                int iPos1 = sQuery.IndexOf("FROM");
                
                sQuery = sQuery1 + " " + sQuery.Substring(iPos1);
                
                ds = _mdb.ds(sQuery);

                // GetParam returns text, which is compared against bool.ToString(), that is
                // "True".
                bool bRptRoom_DupRoomForEachGst = _mdb.GetParam(_Token.iItemId, "bRptRoom_DupRoomForEachGst") == true.ToString();
                bool bRptRoom_DupRoom_OrdrClientDiffGst = _mdb.GetParam(_Token.iItemId, "bRptRoom_DupRoom_OrdrClientDiffGst") == true.ToString();

                if (bRptRoom_DupRoomForEachGst || bRptRoom_DupRoom_OrdrClientDiffGst)
                {
                    try
                    {
                        // New rows are collected and added only after the scan. This keeps
                        // Rows.Count fixed during the loop and prevents copies from being
                        // duplicated again.
                        ArrayList tbls = new ArrayList();


                        for (int i = 0; i < ds.Tables[0].Rows.Count; ++i)
                        {
                            // Only rooms whose effective client differs from the order's client
                            // are duplicated. These columns exist only when a client column was
                            // chosen. Otherwise, or on any failure, the catch abandons every
                            // collected copy and keeps the queried rows.
                            if (Convert.ToInt32(ds.Tables[0].Rows[i]["O_iClientId"]) !=
                                Convert.ToInt32(ds.Tables[0].Rows[i]["iClientId"])
                                )
                            {
                                DataRow row1 = null;

                                if (bRptRoom_DupRoom_OrdrClientDiffGst)
                                {
                                    // Adds a copy of the room row credited to the order's client,
                                    // so both the room guest and the order client appear.
                                    row1 = ds.Tables[0].NewRow();

                                    for (int j = 0; j < ds.Tables[0].Columns.Count; j++)
                                    {
                                        row1[j] = ds.Tables[0].Rows[i][j];
                                    }

                                    row1["iClientId"] = ds.Tables[0].Rows[i]["O_iClientId"];
                                    tbls.Add(row1);
                                }

                                if (bRptRoom_DupRoomForEachGst)
                                {
                                    int iLineId = Convert.ToInt32(ds.Tables[0].Rows[i]["iLineId"]);
                                    // One query per qualifying room reads its active client joins
                                    // of type ResLineClients. Each joined client gets its own copy
                                    // of the room row.
                                    sQuery = string.Format("select iRightId as iClientId from tblJoins where iItemId = {0} and iLeftId = {1} and bActive = 1 and iJoinType = {2}", Convert.ToInt32(ds.Tables[0].Rows[i]["R_iItemId"]), Convert.ToInt32(ds.Tables[0].Rows[i]["iLineId"]), (int)EldeTro.eJoinType_t.ResLineClients);
                                    DataSet ds2 = _mdb.ds(sQuery);
                                    for (int j = 0; j < ds2.Tables[0].Rows.Count; ++j)
                                    {

                                        row1 = ds.Tables[0].NewRow();

                                        for (int k = 0; k < ds.Tables[0].Columns.Count; k++)
                                        {
                                            row1[k] = ds.Tables[0].Rows[i][k];
                                        }

                                        row1["iClientId"] = ds2.Tables[0].Rows[j]["iClientId"];
                                        tbls.Add(row1);

                                    }
                                }

                            }
                        }

                        if (tbls.Count > 0)
                        {
                            ds.Tables[0].NewRow();

                            for (int i = 0; i < tbls.Count; i++)
                            {
                                // Copies are appended after all original rows, not next to their
                                // source row.
                                ds.Tables[0].Rows.Add((DataRow)tbls[i]);
                            }
                        }
                    }
                    catch
                    {
                    }
                }

                // Runs even when duplication failed, since that step swallows its own errors.
                FillUp_ds_Metadata(_Token, _mdb, sRpt, rptCols, ref ds);

                if (bIncludeClient)
                {
                    FillUp_ds_ClientDetails(_Token, _mdb, sRpt, rptCols, ref ds);
                }

            }
            catch (Exception)
            {
                ds = null;
            }
            finally
            {
                // The flag is cleared whether the build succeeded or threw.
                _mdb.bKeepConnOpen = false;
            }
            return ds;
        }

        /// <summary>
        /// Chooses the sources that feed TMP_RPT. Both runs the reservation block and the
        /// cash-register block.
        /// </summary>
        public enum eDataSource_t { Both, Reservations, CashRegistry };

        /// <summary>
        /// Recreates TMP_RPT, then inserts reservation extras tagged 1 and cash-register sales
        /// tagged 2. It then runs segment 45 against the table with columns from the saved layout
        /// and fills placeholders. It returns null if any create, insert or metadata step reports
        /// failure or anything throws.
        /// </summary>
        public static DataSet dsRptExtrasList_AllColumns( CInfoToken _Token, CMdb _mdb, eDataSource_t eDataSource, bool bHeadOffice, short iItemId                         // Common
                                                        , string sRpt, string sRptName, DateTime dtStart, DateTime dtEnd // Specific
                                                        )
        {
            DataSet ds_FromDB = null;
            // Tracks success. Once false, the insert loops stop, the final query is skipped, and
            // null is returned.
            bool bTempTblFilled = true;
            // The TMP_RPT columns a chosen report column may map to. cCost and iQty_Childs are
            // table columns but are missing from this list, so chosen columns with those names are
            // skipped below.
            List<string> CashRegFields = new List<string>();

            try
            {
                _mdb.bKeepConnOpen = true;

                // Dropping first lets the create below start from an empty table. Any exception
                // from the drop, such as the table not existing, is ignored.
                string sSql = "DROP TABLE TMP_RPT";
                try
                {
                    _mdb.ExecuteSQL(sSql);
                }
                catch { }

                sSql = "CREATE TABLE ";
                sSql += "TMP_RPT";
                sSql += " (";
                sSql += "Orders1_CashRegister2 tinyint, iStatus tinyint, iItemId smallint, iOrderId int, iExtraId int, iCurrency tinyint, iSalesSegment smallint, iAdvertiserId int, iSelfCustFld_0 int, iSelfCustFld_1 int, iSelfCustFld_2 int, iClientId int, iAgentId smallint, iDeptId smallint, iSubDeptId smallint, cCost money, iQty int, iQty_Childs int, cExtras money, iCompanyId smallint, cExchangeRate money, cDiscount money, dtValue datetime, iPriceLevel smallint, iCashRegistrNo smallint";
                sSql += ")";
                bTempTblFilled = _mdb.ExecuteSQL(sSql);

                CashRegFields.Add("Orders1_CashRegister2");
                CashRegFields.Add("iStatus");
                CashRegFields.Add("iItemId");
                CashRegFields.Add("iOrderId");
                CashRegFields.Add("iExtraId");
                CashRegFields.Add("iCurrency");
                CashRegFields.Add("iSalesSegment");
                CashRegFields.Add("iAdvertiserId");
                CashRegFields.Add("iSelfCustFld_0");
                CashRegFields.Add("iSelfCustFld_1");
                CashRegFields.Add("iSelfCustFld_2");
                CashRegFields.Add("iClientId");
                CashRegFields.Add("iAgentId");
                CashRegFields.Add("iDeptId");
                CashRegFields.Add("iSubDeptId");
                CashRegFields.Add("iQty");
                CashRegFields.Add("cExtras");
                CashRegFields.Add("iCompanyId");
                CashRegFields.Add("cExchangeRate");
                CashRegFields.Add("cDiscount");
                CashRegFields.Add("dtValue");
                CashRegFields.Add("iPriceLevel");
                CashRegFields.Add("iCashRegistrNo");

                DataView dv;
                if (eDataSource == eDataSource_t.Both || eDataSource == eDataSource_t.Reservations)
                {
                    CDBInterface dbi = new CDBInterface(_mdb);

                    CStat2 stat = new CStat2(dbi, _Token.eLang);

                    cStat2_ReportType_e eIncomeGroupingType = default(cStat2_ReportType_e);
                    bool bIncludeFixDiscsAndCpns = true;
                    bool bIncludeSmlSgmnts = false;
                    bool bIncludeHuRooms = true;
                    // Income details for the token's item and branch over the date range. Only
                    // rows with a positive iExtraId are inserted.
                    ds_FromDB = stat.dsIncomeDetails(GalvaRix.eFillSource_t.Db, _Token.iItemId, _Token.iItemBranchId, sRptName, dtStart, dtEnd, eIncomeGroupingType, bIncludeSmlSgmnts
                                                , bIncludeFixDiscsAndCpns, bIncludeHuRooms, false, 0, -99);

                    dv = ds_FromDB.Tables[0].DefaultView;
                    dv.RowFilter = "iExtraId > 0";
                    // The condition stops the loop at the first insert that reports failure.
                    for (int i = 0; bTempTblFilled && i < dv.Count; i++)
                    {
                        DataRowView r = dv[i];
                        sSql = "INSERT INTO TMP_RPT (";
                        sSql += "Orders1_CashRegister2, iStatus, iItemId, iOrderId, iExtraId, iCurrency, iSalesSegment, iAdvertiserId, iSelfCustFld_0, iSelfCustFld_1, iSelfCustFld_2, iClientId, iAgentId, iDeptId, iSubDeptId, cCost, iQty, iQty_Childs, cExtras, iCompanyId, cExchangeRate, cDiscount, dtValue, iPriceLevel, iCashRegistrNo";
                        sSql += ")";
                        // Value 1 in Orders1_CashRegister2 marks reservation rows. The values must
                        // follow the column list above in order.
                        sSql += " VALUES (1, ";
                        sSql += r["iStatus"].ToString() + ",";
                        sSql += r["iItemId"].ToString() + ",";
                        sSql += r["iOrderId"].ToString() + ",";
                        sSql += r["iExtraId"].ToString() + ",";
                        sSql += r["iCurrency"].ToString() + ",";
                        sSql += r["iSalesSegment"].ToString() + ",";
                        sSql += r["iAdvertiserId"].ToString() + ",";
                        sSql += r["iSelfCustFld_0"].ToString() + ",";
                        sSql += r["iSelfCustFld_1"].ToString() + ",";
                        sSql += r["iSelfCustFld_2"].ToString() + ",";
                        sSql += r["iClientId"].ToString() + ",";
                        sSql += r["iAgentId"].ToString() + ",";

                        // Department, sub-department and cost come from the cached extra
                        // definition for the row's item. A missing item or extra leaves them at 0.
                        decimal cCost = 0;
                        int iDeptId = 0;
                        int iSubDeptId = 0;
                        try
                        {
                            short iRowItemId = Convert.ToInt16(r["iItemId"]);
                            int iExtraId = Convert.ToInt32(r["iExtraId"]);
                            CExtra extra = _Token.CashRipo[iRowItemId].ExtrasList.GetExtraBy_iExtraId(iExtraId);
                            if (extra != null)
                            {
                                // Departments 2, 3 and 4 are reported as department 1. The
                                // cash-register branch folds only 2 and 3.
                                if (extra.iDeptId == 2 || extra.iDeptId == 3 || extra.iDeptId == 4)
                                {
                                    iDeptId = 1; 
                                }
                                else iDeptId = extra.iDeptId;
                                iSubDeptId = extra.iSubDeptId;
                                cCost = extra.cCost;
                            }

                        } catch { }

                        sSql += iDeptId.ToString() + ",";
                        sSql += iSubDeptId.ToString() + ",";
                        sSql += cCost.ToString() + ",";

                        sSql += r["iQty"].ToString() + ",";
                        sSql += r["iQty_Childs"].ToString() + ",";
                        sSql += r["cExtras"].ToString() + ",";
                        sSql += r["iCompanyId"].ToString() + ",";
                        sSql += r["cExchangeRate"].ToString() + ",";
                        sSql += r["cDiscount"].ToString() + ",";

                        // The fixed fallback date is used when dtStart is missing or not
                        // convertible.
                        DateTime dtValue = Convert.ToDateTime("2001-01-01");
                        try
                        {
                            dtValue = Convert.ToDateTime(r["dtStart"]);
                        }
                        catch
                        {
                        }
                        sSql += "'" + dtValue.ToString("yyyy-MM-dd") + "',";

                        sSql += r["iPriceLevel"].ToString() + ",";
                        // Reservation rows have no cash-register number, so 0 is written.
                        sSql += "0";
                        sSql += ")";

                        bTempTblFilled = _mdb.ExecuteSQL(sSql);
                    }
                }

                if (eDataSource == eDataSource_t.Both || eDataSource == eDataSource_t.CashRegistry)
                {
                    // When this item parameter is "True", VAT is left out of the amount.
                    bool bRptsWithNoVat = _mdb.GetParam(iItemId, "bRptsWithNoVat") == true.ToString(); 
                    bool bIncludeMimushimAndKuponim = false;
                    ds_FromDB = EZInvoice.CData.dsRptRevenueByInv(_Token, _mdb, _Token.bHeadOffice, _Token.Item.iInvoiceItemId, sRptName, dtStart, dtEnd, eIncludeCouponsAndMimushim_t.Both, bIncludeMimushimAndKuponim);
                    dv = ds_FromDB.Tables[0].DefaultView;
                    // Keeps only cash-register rows of the listed reference types.
                    dv.RowFilter = "(iRefType = 2 or iRefType > 3) and bCashReg=1";
                    for (int i = 0; bTempTblFilled && i < dv.Count; i++)
                    {
                        DataRowView r = dv[i];
                        decimal cHayav = Convert.ToDecimal(r["cSumHayav"]);
                        decimal cPatur = Convert.ToDecimal(r["cSumPatur"]);
                        decimal cVat = Convert.ToDecimal(r["cSumVat"]);
                        // For example, hayav 100, patur 20 and VAT 17 gives 137, or 120 when the
                        // VAT option is on.
                        decimal cSum = (bRptsWithNoVat ? 0 : cVat) + cHayav + cPatur;


                        // This column list is ordered differently from the reservation insert, and
                        // the values below follow this order.
                        sSql = "INSERT INTO TMP_RPT (";
                        sSql += "Orders1_CashRegister2, iStatus, iItemId, iExtraId, iDeptId, iSubDeptId, cCost, cExtras, iSalesSegment, iQty, iQty_Childs, ";
                        sSql += "iClientId, iOrderId, iAgentId, iAdvertiserId, iSelfCustFld_0, iSelfCustFld_1, iSelfCustFld_2, iCurrency, dtValue, iPriceLevel, iCashRegistrNo";
                        sSql += ")";
                        // Value 2 marks cash-register rows. Status is fixed at 1, the item comes
                        // from iResItemId, and the extra id comes from iItemInternalKey.
                        sSql += " VALUES (2, ";
                        sSql += "1,";
                        sSql += r["iResItemId"].ToString() + ",";
                        sSql += r["iItemInternalKey"].ToString() + ",";
                        decimal cCost = 0;
                        int iDeptId = 0;
                        int iSubDeptId = 0;
                        try
                        {
                            short iRowItemId = Convert.ToInt16(r["iResItemId"]);
                            if (Convert.ToInt16(r["iRefType"]) != 3)
                            {
                                int iExtraId = Convert.ToInt32(r["iItemInternalKey"]);

                                GalvaRix.CExtra extra = _Token.CashRipo[iRowItemId].ExtrasList.GetExtraBy_iExtraId(iExtraId);
                                // On a cache miss, only this one extra is loaded from the
                                // database, through a fresh list built for the item and its parent
                                // item. An id outside the short range throws, and the catch leaves
                                // zeros.
                                if (extra == null)
                                {
                                    CExtrasList extrasList = new CExtrasList(new CDBInterface(_mdb), iRowItemId, _Token.GetItem(iRowItemId).iParentItemId, _Token.eLang);

                                    extrasList.LoadFromDB(iRowItemId, Convert.ToInt16(iExtraId), _Token.eLang);
                                    extra = extrasList.GetExtraBy_iExtraId(iExtraId);
                                }
                                if (extra != null)
                                {
                                    if (extra.iDeptId == 2 || extra.iDeptId == 3)
                                    {
                                        iDeptId = 1;
                                    }
                                    else iDeptId = extra.iDeptId;
                                    iSubDeptId = extra.iSubDeptId;
                                    cCost = extra.cCost;
                                }
                            }
                        }
                        catch { }
                        sSql += iDeptId.ToString() + ",";
                        // A zero sub-department falls back to the department. For example,
                        // department 5 with sub 0 writes 5 and 5.
                        sSql += (iSubDeptId == 0 ? iDeptId : iSubDeptId).ToString() + ",";
                        sSql += cCost.ToString() + ",";

                        sSql += cSum.ToString() + ",";


                        sSql += r["iSalesSegment"].ToString() + ",";
                        sSql += r["iQty"].ToString() + ",";
                        sSql += "0,";

                        // Zeros for iClientId, iOrderId, iAgentId, iAdvertiserId and the three
                        // self-custom fields. The currency is always the country currency.
                        sSql += "0, 0, 0, 0, 0, 0, 0,";
                        sSql += _Token.iCountryCurrency.ToString() + ",";

                        DateTime dtValue = Convert.ToDateTime("2001-01-01");
                        try
                        {
                            dtValue = Convert.ToDateTime(r["dtValue"]).Date;
                        }
                        catch
                        {
                        }

                        // The time is dropped, and any date before the fallback date is raised to
                        // it.
                        if (dtValue < Convert.ToDateTime("2001-01-01")) dtValue = Convert.ToDateTime("2001-01-01");

                        sSql += "'" + dtValue.ToString("yyyy-MM-dd") + "',";

                        sSql += r["iPriceLevel"].ToString() + ",";
                        sSql += r["iCashRegistrNo"].ToString();
                        sSql += ")";

                        bTempTblFilled = _mdb.ExecuteSQL(sSql);

                    }
                }


                // The report query runs only if the table was created and every insert succeeded.
                if (bTempTblFilled)
                {


                    sSql = _mdb.SQLQuery("Misc");
                    sSql = sSql.Split(Convert.ToChar("~"))[45];

                    // Newlines become spaces so that words on adjacent lines stay separate once
                    // the text is flattened.
                    sSql = sSql.Replace("\n", " ");
                    sSql = sSql.Replace("\t", "");
                    sSql = sSql.Replace("\r", "");


                    CRptCols rptCols = null;
                    string sCols = string.Empty;
                    sCols = _mdb.GetParamLong(_Token.iItemId, "RptExtrasList_Edt");
                    if (sCols == null) sCols = "";
                    if (sCols.Length == 0)
                    {
                        ColsSelection colsSelection = new ColsSelection(_Token, _mdb, "RptExtrasList_Edt");

                        rptCols = colsSelection.GetDefaultCols("RptExtrasList_Edt");
                        sCols = rptCols.ToString();

                        _mdb.SetParamLong(_Token.iItemId, "RptExtrasList_Edt", sCols);
                    }

                    if (sCols.Length > 0)
                    {
                        rptCols = new CRptCols();
                        rptCols.FromString(sCols);
                    }

                    string sQuery1 = "";
                    string sQuery2 = "";
                    string sQuery3 = "";

                    // The segment holds no '~' after the earlier split, so marking UNION with '~'
                    // and taking piece 0 keeps only the text before the first UNION.
                    sSql = sSql.Replace("UNION", "~");
                    sSql = sSql.Split(Convert.ToChar("~"))[0];
                    int iPos1;

                    // The same FROM and GROUP BY split as the orders report, with the same
                    // requirement that the first occurrences are the outer clauses.
                    iPos1 = sSql.IndexOf("FROM");
                    int iPos2 = sSql.IndexOf("GROUP BY");
                    sQuery1 = sSql.Substring(0, iPos1);
                    sQuery2 = sSql.Substring(iPos1, iPos2 - iPos1);
                    sQuery3 = sSql.Substring(iPos2);

                    bool bSqlIncludeClientDetails = false;
                    foreach (KeyValuePair<string, CRptCol> kvp in rptCols.lstColls)
                    {
                        CRptCol Col = kvp.Value;

                        if (Col.sTbl == "FX") // Financial Transaction
                        {
                            // Financial-transaction columns are always selected as constant 0.
                            sQuery1 = sQuery1 + ", 0 as " + Col.sCol;
                            continue;
                        }

                        if (Col.sTbl == "C") // ClientData
                        {
                            // The first client column ensures T.iClientId is both selected and
                            // grouped, unless the select text already mentions it. Each client
                            // column then gets an empty placeholder.
                            if (!bSqlIncludeClientDetails)
                            {
                                if (!sQuery1.Contains("iClientId"))
                                {
                                    sQuery1 += ", T.iClientId"; ;
                                    sQuery3 += ", T.iClientId"; ;
                                }
                                bSqlIncludeClientDetails = true;
                            }

                            switch (Col.sCol)
                            {
                                case "iDebt": case "iCounty": case "iState": case "iCountry": case "iPotentialType": 
                                case "cBaseAmount": case "cBalance": case "bCreditEmp": case "iCreditCountryCode":
                                case "iCreditTerminalId": case "sCreditExpiryYYMM":
                                    sQuery1 += ", '' as " + Col.sCol;
                                    break;

                                default:
                                    sQuery1 += ", '' as " + Col.sCol;
                                    break;
                            }

                            continue;
                        }


                        // Columns that are not in TMP_RPT have no source here and are left out of
                        // the query.
                        if (!CashRegFields.Contains(Col.sCol))
                        {
                            continue;
                        }
                        
                        
                        switch (Col.sCol)
                        {
                            case "dtValue000":
                                sQuery1 += ", max(case when A.dtValue = '2000-01-01' then O.dtStart else A.dtValue end) as dtValue"; break;
                            case "iDeptId000":
                                break;
                            // iQty, although listed, adds nothing here, so its value must come
                            // from the segment's own select text.
                            case "iQty": 
                                break;
                            case "iQty_Childs": 
                                break;
                            case "cPrice": 
                                break;
                            case "cCost": 
                                break;
                            case "iExtraId000":
                                break;
                            case "iSubDeptId000":
                                break;
                            default: 
                                // Substring test as in the orders report. A new T column goes into
                                // both the select list and GROUP BY.
                                if (!sQuery1.Contains(Col.sCol))
                                {
                                    sQuery1 = sQuery1 + ", T." + Col.sCol;
                                    sQuery3 = sQuery3 + ", T." + Col.sCol; 
                                }
                                break;
                        }
                        // Empty column named after sCol without its first character, filled by
                        // FillUp_ds_Metadata.
                        if (Col.bMetaDataCode) sQuery1 = sQuery1 + ", '' as " + Col.sCol.Substring(1);
                    }

                    sSql = sQuery1 + " " + sQuery2 + " " + sQuery3;

                    ds_FromDB = _mdb.ds(sSql);

                    // The method's result depends on this call. A false return makes the method
                    // return null even though the query ran.
                    bTempTblFilled = FillUp_ds_Metadata(_Token, _mdb, sRpt, rptCols, ref ds_FromDB);

                    if (bSqlIncludeClientDetails)
                    {
                        FillUp_ds_ClientDetails(_Token, _mdb, sRpt, rptCols, ref ds_FromDB);
                    }
                }
            }
            catch (Exception)
            {
                ds_FromDB = null;
                // A throw anywhere, including during the inserts, makes the method return null.
                bTempTblFilled = false;
            }
            finally
            {
                _mdb.bKeepConnOpen = false;
            }

            if (!bTempTblFilled) return null;
            
            return ds_FromDB;
        }


        /// <summary>
        /// Appends a copy of each source row to the destination, copying values by position across
        /// the destination's columns. The source must have at least that many columns in matching
        /// order. bResult is never changed, so the result is true whenever no exception escapes.
        /// </summary>
        public static bool Merge(DataTable tbl_Dest, DataTable tbl_Source)
        {
            bool bResult = true;

            for (int i = 0; i < tbl_Source.Rows.Count; i++)
            {
                DataRow r0 = tbl_Source.Rows[i];
                DataRow r1 = tbl_Dest.NewRow();

                for (int j = 0; j < tbl_Dest.Columns.Count; j++)
                {
                    r1[j] = r0[j];
                }

                tbl_Dest.Rows.Add(r1);
            }

            return bResult;
        }
    }
}
