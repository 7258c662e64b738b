/*
 * Keeps an in-memory table of booking lines for timed or joined-activity extras and turns it, or
 * the token's shared caches, into DataViews for an attractions board. Fill reads two SQL queries,
 * keeps only rows whose extra is timed or a join activity, and creates or updates entries in the
 * keyed dictionary lst; the first load reads from a start date and later loads read only rows
 * changed since the previous load. SetOrderStatus patches those entries in place, and dv, dvOneDay
 * and dvOneDay_ExtrasView filter them by item, department and date. dvOneDay and
 * dvOneDay_ExtrasView pass the call on to their _ByCash variants when the AddsMnged cache is
 * trusted; those variants build the same column layouts from cache lists and never read lst. The
 * timestamps _dtLastFill and _dtLastRepl are shared between calls, and they decide whether Fill
 * reloads and which query blocks it turns on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Data;
using EldeTro;

namespace MidaLia.MyClasses
{
  /// <summary>
  /// Holds one attractions-board snapshot for one token and database connection. Fill must have run
  /// before dv, dvOneDay or the non-cache path of dvOneDay_ExtrasView return any rows.
  /// </summary>
  public class CAttravtionsBoard_InMemoryList
  {
    /// <summary>
    /// Supplies the item id, the head-office flag, the app mode, the language, the item list and
    /// every cache used below.
    /// </summary>
    EZMisc.CInfoToken _Token;
    EZdb.CMdb _mdb;
    DateTime _dtStartAt;
    /// <summary>
    /// The 2001-01-01 value means "never filled". Fill checks for exactly this value to choose the
    /// FIRST_FILL query blocks over the REG_FILL ones.
    /// </summary>
    DateTime _dtLastFill = Convert.ToDateTime("2001-01-01");
    /// <summary>
    /// Set only by non-forced fills. Fill compares it with the latest replication time to decide
    /// whether it can skip a reload.
    /// </summary>
    DateTime _dtLastRepl = Convert.ToDateTime("2001-01-01");

    /// <summary>
    /// Keyed by LineKey ("item~addsLine~index"). Entries are added or overwritten by Fill and never
    /// removed, so lines that have gone inactive stay here with their iLineStatus, and the views
    /// filter them out.
    /// </summary>
    Dictionary<string, CAttractionsBoard_InMemoryList_Line> lst = new Dictionary<string, CAttractionsBoard_InMemoryList_Line>();
    /// <summary>
    /// Query templates, read once from the "AttractionsBoard" query and then reused; an empty
    /// string means they have not been loaded yet.
    /// </summary>
    string _sSQL_RoomExtras = "";
    string _sSQL_ResExtras = "";

    public CAttravtionsBoard_InMemoryList(EZMisc.CInfoToken a_Token, EZdb.CMdb a_mdb, DateTime a_dtStartAt)
    {
      _Token = a_Token;
      _mdb = a_mdb;
      _dtStartAt = a_dtStartAt;
    }

    /// <summary>
    /// Same as Fill(false): the reload can be skipped when nothing has been replicated since the
    /// last regular fill.
    /// </summary>
    public bool Fill() { bool bForceLoad = false; return Fill(bForceLoad); }
    /// <summary>
    /// Returns true when the load succeeds or is skipped, and false when any step throws; the
    /// exception is logged and lst keeps whatever was already merged into it.
    /// </summary>
    public bool Fill(bool bForceLoad)
    {
      bool bResponse = true;

      DataSet dsRoomExtras, dsAdds;
      DateTime dtLog = DateTime.Now;
      // Stays at the sentinel if reading the parameter throws, because the catch below swallows
      // the error.
      DateTime dtLastFill = Convert.ToDateTime("2001-01-01");

      // Online, the reference time is the last replication time stored as a login parameter;
      // otherwise it is this object's own last fill time.
      try { if (_Token.eAppMode == AppMode.OnLine) dtLastFill = _mdb.GetdtParam(_Token.iLoginItemId, "dtLastReplLocalTime"); else dtLastFill = _dtLastFill; }
      catch { }
      // Skips the reload when replication happened at least 10 seconds before the last regular
      // fill. Example: replication at 12:00:00 and last fill at 12:00:30 gives 12:00:10 <=
      // 12:00:30, so it skips; replication at 12:00:25 gives 12:00:35, so it reloads. Offline,
      // _dtLastFill is never older than _dtLastRepl, so this test never passes and every call
      // reloads.
      if (!bForceLoad && dtLastFill.AddSeconds(10) <= _dtLastRepl)
        return true;

      try
      {
        // Keeps one connection open for both queries; the finally block turns this off again even
        // when an error occurs.
        _mdb.bKeepConnOpen = true;

        if (_sSQL_RoomExtras == "")
        {
          // The stored query is split on '~', and the room-extras and reservation-extras templates
          // are the third and fourth parts. A template with fewer parts throws here, and Fill
          // returns false.
          string[] sSQL = _mdb.SQLQuery("AttractionsBoard").Split('~');
          _sSQL_RoomExtras = sSQL[2];
          _sSQL_ResExtras = sSQL[3];
        }

        // Placeholders are filled in by plain text replacement. @dtRepl is one minute before the
        // previous fill, cut to whole minutes, so that consecutive windows overlap: a previous
        // fill at 10:15:40 gives 10:14.
        string sSQL_RoomExtras = _sSQL_RoomExtras.Replace("@bHeadOffice", _Token.bHeadOfficeStation ? "1" : "0").Replace("@iItemId", _Token.iItemId.ToString()).Replace("@dtRepl", _dtLastFill.AddMinutes(-1).ToString("yyyy-MM-dd HH:mm"));
        string sSQL_ResExtras = _sSQL_ResExtras.Replace("@bHeadOffice", _Token.bHeadOfficeStation ? "1" : "0").Replace("@iItemId", _Token.iItemId.ToString()).Replace("@dtRepl", _dtLastFill.AddMinutes(-1).ToString("yyyy-MM-dd HH:mm"));

        if (_dtLastFill == Convert.ToDateTime("2001-01-01"))
        {
          sSQL_RoomExtras = sSQL_RoomExtras.Replace("@dtStart", _dtStartAt.ToString("yyyy-MM-dd"));
          sSQL_ResExtras = sSQL_ResExtras.Replace("@dtStart", _dtStartAt.ToString("yyyy-MM-dd"));

          sSQL_RoomExtras = sSQL_RoomExtras.Replace("/*FIRST_FILL", ""); sSQL_RoomExtras = sSQL_RoomExtras.Replace("FIRST_FILL*/", "");
          sSQL_ResExtras = sSQL_ResExtras.Replace("/*FIRST_FILL", ""); sSQL_ResExtras = sSQL_ResExtras.Replace("FIRST_FILL*/", "");
        }
        else
        {
          // Later fills turn on the REG_FILL block instead, which is where the @dtRepl window
          // takes effect.
          sSQL_RoomExtras = sSQL_RoomExtras.Replace("/*REG_FILL", ""); sSQL_RoomExtras = sSQL_RoomExtras.Replace("REG_FILL*/", "");
          sSQL_ResExtras = sSQL_ResExtras.Replace("/*REG_FILL", ""); sSQL_ResExtras = sSQL_ResExtras.Replace("REG_FILL*/", "");
        }
        // Both queries run before any row is merged; a null DataSet is skipped by the loop
        // condition below.
        dsAdds = _mdb.ds(sSQL_ResExtras);
        dsRoomExtras = _mdb.ds(sSQL_RoomExtras);

        CAttractionsBoard_InMemoryList_Line cl = null;
        short iItemId, iIndex;
        int iAddsLineId;

        _Token.Cache.ItemExtrasPriceList.Get(_Token.iItemId);
        // When the joins cache is not trusted, the joins read here are indexed by join type and
        // then by left id, so the per-row lookup below is a dictionary access instead of a cache
        // call.
        List<EldeTro.Cache.bxtblJoins> joins = _Token.Cache.tblJoins.Get(_Token.iItemId, eJoinType_t.eExtraProfitCntr);
        Dictionary<eJoinType_t, Dictionary<int, List<EldeTro.Cache.bxtblJoins>>> tblJoins = new Dictionary<eJoinType_t, Dictionary<int, List<EldeTro.Cache.bxtblJoins>>>();
        if (!_Token.Cache.tblJoins.bTrustCache)
        {
          foreach (EldeTro.Cache.bxtblJoins join in joins)
          {
            if (!tblJoins.ContainsKey((eJoinType_t)join.iJoinType))
              tblJoins.Add((eJoinType_t)join.iJoinType, new Dictionary<int, List<EldeTro.Cache.bxtblJoins>>());
            if (!tblJoins[(eJoinType_t)join.iJoinType].ContainsKey(join.iLeftId))
              tblJoins[(eJoinType_t)join.iJoinType].Add(join.iLeftId, new List<EldeTro.Cache.bxtblJoins>());

            tblJoins[(eJoinType_t)join.iJoinType][join.iLeftId].Add(join);
          }
        }

        bool bIsJoinActivity;
        bool bIsTiming;
        cl = null;

        // Pass 0 reads room extras and pass 1 reads reservation extras. A line key present in both
        // is written twice, and the reservation row's values are the ones kept.
        for (int iRes = 0; iRes < 2; iRes++)
        {
          DataSet dsLines = iRes == 0 ? dsRoomExtras : dsAdds;
          for (int i = 0; dsLines != null && i < dsLines.Tables[0].Rows.Count; i++)
          {
            DataRow dr = dsLines.Tables[0].Rows[i];

            iItemId = Convert.ToInt16(dr["iItemId"]);
            short iExtraId = Convert.ToInt16(dr["iExtraId"]);
            // Reads the price-list entry from the shared cache when it is trusted, otherwise from
            // the local cache. An entry that cannot be found here makes the whole fill fail.
            EldeTro.Cache.bxItemExtrasPriceList extra = _Token.Cache.ItemExtrasPriceList.bTrustCache ? _Token.Cache.ItemExtrasPriceList.Get(iItemId, iExtraId) : _Token.LocalCache.ItemExtrasPriceList.Get(iItemId, iExtraId);
            bIsTiming = extra.bTiming;
            bIsJoinActivity = extra.bIsJoinActivity;

            // Only timed extras and join-activity extras go onto the board; all other rows are
            // read but ignored.
            if (bIsTiming || bIsJoinActivity)
            {
              iAddsLineId = Convert.ToInt32(dr["iAddsLineId"]);
              iIndex = Convert.ToInt16(dr["iIndex"]);
              // An existing entry is refreshed in place, which is how a later incremental fill
              // updates status, times and quantities of lines that are already loaded.
              cl = GetLine(iItemId, iAddsLineId, iIndex);
              if (cl == null)
              {
                cl = new CAttractionsBoard_InMemoryList_Line();
                cl.iItemId = iItemId;
                cl.iAddsLineId = iAddsLineId;
                cl.iIndex = iIndex;
                lst.Add(LineKey(cl.iItemId, cl.iAddsLineId, cl.iIndex), cl);
              }

              cl.iLineType = Convert.ToInt16(dr["iLineType"]);
              cl.iOrderId = Convert.ToInt32(dr["iOrderId"]);
              cl.iO_Flag = Convert.ToInt32(dr["iFlag"]);
              cl.dtStart = Convert.ToDateTime(dr["dtStart"]);
              cl.dtEnd = Convert.ToDateTime(dr["dtEnd"]);
              cl.iAddsQty = Convert.ToInt16(dr["iAddsQty"]);
              cl.iQty = Convert.ToInt16(dr["iQty"]);
              cl.iRoomStatus = Convert.ToInt16(dr["iRoomStatus"]);
              cl.bPaid = Convert.ToBoolean(dr["bPaid"]);
              cl.iLineStatus = Convert.ToInt16(dr["iLineStatus"]);
              cl.iExtraId = Convert.ToInt16(dr["iExtraId"]);
              cl.iClientId = Convert.ToInt32(dr["iClientId"]);
              cl.iAgentId = Convert.ToInt16(dr["iAgentId"]);
              cl.sTiming = dr["sAdds"].ToString();
              
              // The department is the extra type. The sub-department falls back to it when it is
              // zero, so extra type 3 with sub-department 0 gives iSubDeptId 3. Errors here are
              // ignored and leave the previous values.
              try
              {
                cl.iDeptId = extra.iExtraType;
                cl.iSubDeptId = extra.iSubDeptId;

                if (cl.iSubDeptId == 0 && cl.iDeptId > 0)
                  cl.iSubDeptId = cl.iDeptId;
              }
              catch { }

              // Profit centres of the extra are its eExtraProfitCntr joins, taken from the trusted
              // cache or from the index built above.
              List<EldeTro.Cache.bxtblJoins> profitCenters = null;
              if (_Token.Cache.tblJoins.bTrustCache)
                profitCenters = _Token.Cache.tblJoins.Get(cl.iItemId, eJoinType_t.eExtraProfitCntr, cl.iExtraId);
              else
              {
                if (tblJoins.ContainsKey(eJoinType_t.eExtraProfitCntr)
                  && tblJoins[eJoinType_t.eExtraProfitCntr].ContainsKey(cl.iExtraId))
                profitCenters = tblJoins[eJoinType_t.eExtraProfitCntr][cl.iExtraId];
              }
              if (profitCenters != null)
              {
                foreach (EldeTro.Cache.bxtblJoins cntr in profitCenters)
                {
                  // Builds a comma-wrapped list such as ",4,9,", so that the views can test for
                  // ",9," without matching 19 or 94.
                  if (cl.sProfitCntrList.Length == 0)
                    cl.sProfitCntrList = ",";
                  cl.sProfitCntrList += cntr.iRightId.ToString() + ",";
                }
              }
            }
          }
        }

        // A forced load does not move _dtLastRepl, so the next regular call still compares against
        // the older time. _dtLastFill always moves, so the next query window starts from this
        // load. dtLog was taken before the queries ran, so changes made during the load fall
        // inside the next window.
        if (!bForceLoad)
          _dtLastRepl = dtLog;
        _dtLastFill = dtLog;
      }
      catch (Exception exp)
      { EldeTro.CLogger.LogErr("CAttravtionsBoard_InMemoryList.Fill", exp); bResponse = false; ; }
      finally
      { _mdb.bKeepConnOpen = false; }

      return bResponse;
    }


    /// <summary>
    /// Returns the stored line for the three key parts, or null when Fill has not loaded it.
    /// </summary>
    public CAttractionsBoard_InMemoryList_Line GetLine(short iItemId, int iAddsLineId, short iIndex)
    {
      if (lst.ContainsKey(LineKey(iItemId, iAddsLineId, iIndex)))
        return lst[LineKey(iItemId, iAddsLineId, iIndex)];

      return null;
    }
    string LineKey(short a_iItemId, int a_iAddsLineId, short a_iIndex)
    {
      return string.Format("{0}~{1}~{2}", a_iItemId, a_iAddsLineId, a_iIndex);
    }

    /// <summary>
    /// Sets the room status on every loaded line of one order and line type; only the in-memory
    /// copy changes.
    /// </summary>
    public void SetOrderStatus(short iItemId, int iOrderId, short iLineType, short iRoomStatus)
    {
      foreach (CAttractionsBoard_InMemoryList_Line cl in lst.Values)
      {
        if (cl.iItemId == iItemId && cl.iOrderId == iOrderId && cl.iLineType == iLineType)
          cl.iRoomStatus = iRoomStatus;
      }
    }

    /// <summary>
    /// Builds dv's column layout from the AddsMnged cache. Only the year and month of dtStart
    /// choose the data, and dtEnd plays no part. Each managed add becomes one row with iIndex,
    /// iRoomStatus and iSubDeptId set to 0 and both dates set to dtValue.
    /// </summary>
    public DataView dv_ByCash(bool bHeadOffice, short iItemId, DateTime dtStart, DateTime dtEnd, short iDeptId, string sLstDepts, string sProfitCntr)
    {
      DataTable dt = new DataTable();
      dt.Columns.Add("iItemId", typeof(short));
      dt.Columns.Add("iOrderId", typeof(int));
      dt.Columns.Add("iLineType", typeof(short));
      dt.Columns.Add("iAddsLineId", typeof(int));
      dt.Columns.Add("iIndex", typeof(short));
      dt.Columns.Add("dtStart", typeof(DateTime));
      dt.Columns.Add("dtEnd", typeof(DateTime));
      dt.Columns.Add("iAddsQty", typeof(short));
      dt.Columns.Add("iQty", typeof(short));
      dt.Columns.Add("iRoomStatus", typeof(short));
      dt.Columns.Add("iSubDeptId", typeof(short));
      DataRow row;

      List<EldeTro.Cache.bxAddsMnged> lst = null;
      // Head office merges the month lists of every item in the token into one list; otherwise
      // only iItemId is read.
      if (bHeadOffice)
        foreach (CItem item in _Token.lstItems)
        {
          if (lst == null)
            lst = _Token.Cache.AddsMnged.Get(item.iItemId, dtStart.Year, dtStart.Month);
          else
            foreach (EldeTro.Cache.bxAddsMnged al in _Token.Cache.AddsMnged.Get(item.iItemId, dtStart.Year, dtStart.Month))
              lst.Add(al);
        }
      else
        lst = _Token.Cache.AddsMnged.Get(iItemId, dtStart.Year, dtStart.Month);

      foreach (EldeTro.Cache.bxAddsMnged al in lst)
      {
        bool bAdd = true;
        // iDeptId -1 turns the department filter off. When sLstDepts (a comma-wrapped list) is
        // non-empty it takes the place of the single department.
        if (iDeptId > -1)
        {
          EldeTro.Cache.bxItemExtrasPriceList extra = _Token.Cache.ItemExtrasPriceList.Get(al.iItemId, al.iExtraId);
          if (sLstDepts.Length > 0)
            bAdd = sLstDepts.IndexOf("," + extra.iExtraType.ToString() + ",") > -1;
          else
            bAdd = extra.iExtraType == iDeptId;
        }
        // Profit-centre fallback for adds the department test rejected. sProfitCntr only works as
        // a switch here: its length is checked and its content is never read.
        if (!bAdd && iDeptId > 0 && sProfitCntr.Length > 0)
        {
          string sProfitCntrIds ="";
          foreach (EldeTro.Cache.bxtblJoins cntr in _Token.Cache.tblJoins.Get(al.iItemId, eJoinType_t.eExtraProfitCntr, al.iExtraId))
          {
            if (sProfitCntrIds.Length == 0)
              sProfitCntrIds = ",";
            sProfitCntrIds += cntr.iRightId.ToString() + ",";
          }
          // Example: joins to centres 4 and 9 give ",4,9,", so iDeptId 9 keeps the add and iDeptId
          // 5 does not.
          bAdd = iDeptId > 0 && sProfitCntrIds.IndexOf("," + iDeptId.ToString() + ",") > -1;
        }

        if (bAdd)
        {
          row = dt.NewRow();
          row["iItemId"] = al.iItemId;
          row["iOrderId"] = al.iOrderId;
          row["iLineType"] = al.iLineType;
          row["iAddsLineId"] = al.iLineId;
          row["iIndex"] = 0;
          row["dtStart"] = al.dtValue;
          row["dtEnd"] = al.dtValue;
          row["iAddsQty"] = al.iQty;
          row["iQty"] = al.iQty;
          row["iRoomStatus"] = 0;
          row["iSubDeptId"] = 0;
          dt.Rows.Add(row);
        }
      }
      return dt.DefaultView;
    }
    /// <summary>
    /// Filters the loaded lines: the line must be active (status 1), must belong to iItemId unless
    /// bHeadOffice is set, must pass the department test, and must fall inside [dtStart, dtEnd).
    /// Errors are logged and the rows built so far are returned.
    /// </summary>
    public DataView dv(bool bHeadOffice, short iItemId, DateTime dtStart, DateTime dtEnd, short iDeptId, string sLstDepts, string sProfitCntr)
    {
      DataTable dt = new DataTable();
      dt.Columns.Add("iItemId", typeof(short));
      dt.Columns.Add("iOrderId", typeof(int));
      dt.Columns.Add("iLineType", typeof(short));
      dt.Columns.Add("iAddsLineId", typeof(int));
      dt.Columns.Add("iIndex", typeof(short));
      dt.Columns.Add("dtStart", typeof(DateTime));
      dt.Columns.Add("dtEnd", typeof(DateTime));
      dt.Columns.Add("iAddsQty", typeof(short));
      dt.Columns.Add("iQty", typeof(short));
      dt.Columns.Add("iRoomStatus", typeof(short));
      dt.Columns.Add("iSubDeptId", typeof(short));

      try
      {
        DataRow row;
        foreach (CAttractionsBoard_InMemoryList_Line cl in lst.Values)
        {
          if (cl.iLineStatus == 1)
          {
            if (bHeadOffice || cl.iItemId == iItemId)
            {
              // A line passes when iDeptId is negative; when iDeptId > 0 and it equals the line's
              // department or appears in the line's profit-centre list; or when the line's
              // department is in sLstDepts. With iDeptId 0, only the sLstDepts test can pass.
              if (iDeptId < 0 || (iDeptId > 0 && cl.iDeptId == iDeptId || (iDeptId > 0 && cl.sProfitCntrList.IndexOf("," + iDeptId.ToString() + ",") > -1
                  || (sLstDepts.Length > 0 && sLstDepts.IndexOf("," + cl.iDeptId.ToString() + ",") > -1))))
              {
                // The start is inclusive and the end exclusive: in a window from 08:00 to 12:00, a
                // line ending exactly at 12:00 is left out.
                if (cl.dtStart >= dtStart && cl.dtEnd < dtEnd)
                {
                  row = dt.NewRow();
                  row["iItemId"] = cl.iItemId;
                  row["iOrderId"] = cl.iOrderId;
                  row["iLineType"] = cl.iLineType;
                  row["iAddsLineId"] = cl.iAddsLineId;
                  row["iIndex"] = cl.iIndex;
                  row["dtStart"] = cl.dtStart;
                  row["dtEnd"] = cl.dtEnd;
                  row["iAddsQty"] = cl.iAddsQty;
                  row["iQty"] = cl.iQty;
                  row["iRoomStatus"] = cl.iRoomStatus;
                  row["iSubDeptId"] = cl.iSubDeptId;

                  dt.Rows.Add(row);
                }
              }
            }
          }
        }
      }
      catch (Exception exp)
      { EldeTro.CLogger.LogErr("CAttravtionsBoard_InMemoryList.dv1", exp); }
      return dt.DefaultView;
    }

    /// <summary>
    /// Builds one row per item/order/line type for the day from the AddsMnged cache. Quantities are
    /// totalled per department in sQty_GroupBy_Dept as "dept;qty~dept;qty", iQty holds the head
    /// count chosen by the ordering mode, and iRoomStatus keeps the lowest status seen.
    /// </summary>
    public DataView dvOneDay_ByCash(bool bHeadOffice, short iItemId, DateTime dtDate, short iDeptId, string sLstDepts, string sProfitCntr, eAttrBoard_CalcPersonsToOrderBy_t eAttrBoard_CalcPersonsToOrderBy){
      DataTable dt = new DataTable();
      dt.Columns.Add("iItemId", typeof(short));
      dt.Columns.Add("iOrderId", typeof(int));
      dt.Columns.Add("iLineType", typeof(short));
      dt.Columns.Add("iClientId", typeof(int));
      dt.Columns.Add("sFullName", typeof(string));
      dt.Columns.Add("iQty", typeof(short));
      dt.Columns.Add("iAgentId", typeof(short));
      dt.Columns.Add("iRoomStatus", typeof(short));
      dt.Columns.Add("bPaid", typeof(bool));
      dt.Columns.Add("sQty_GroupBy_Dept", typeof(string));
      dt.Columns.Add("iO_Flag", typeof(int));

      // Maps OrderKey to the row already created for it, so that later adds of the same order
      // merge into that row.
      Dictionary<string, DataRow> lstDictCheckInOutDayRecords = new Dictionary<string, DataRow>();

      DataRow row;

      List<EldeTro.Cache.bxAddsMnged> lst = null;
      if (bHeadOffice)
        foreach(CItem item in _Token.lstItems){
          if(lst == null)
            lst = _Token.Cache.AddsMnged.Get(item.iItemId, dtDate);
          else
            foreach (EldeTro.Cache.bxAddsMnged al in _Token.Cache.AddsMnged.Get(item.iItemId, dtDate))
              lst.Add(al);
        }
      else
        lst = _Token.Cache.AddsMnged.Get(iItemId, dtDate);

      foreach (EldeTro.Cache.bxAddsMnged al in lst)
      {
        bool bAdd = true;
        EldeTro.Cache.bxItemExtrasPriceList extra = _Token.Cache.ItemExtrasPriceList.Get(al.iItemId, al.iExtraId);
        // The department test keeps an add whose extra type equals iDeptId or is listed in
        // sLstDepts; iDeptId -1 keeps every add.
        if (iDeptId > -1)
        {
          bAdd = extra.iExtraType == iDeptId || (sLstDepts.Length > 0 && sLstDepts.IndexOf("," + extra.iExtraType.ToString() + ",") > -1);
        }

        // Same profit-centre fallback as dv_ByCash: the add is kept when iDeptId is one of its
        // extra's profit centres.
        if (!bAdd && iDeptId > 0 && sProfitCntr.Length > 0)
        {
          string sProfitCntrIds = "";
          foreach (EldeTro.Cache.bxtblJoins cntr in _Token.Cache.tblJoins.Get(al.iItemId, eJoinType_t.eExtraProfitCntr, al.iExtraId))
          {
            if (sProfitCntrIds.Length == 0)
              sProfitCntrIds = ",";
            sProfitCntrIds += cntr.iRightId.ToString() + ",";
          }
          bAdd = iDeptId > 0 && sProfitCntrIds.IndexOf("," + iDeptId.ToString() + ",") > -1;
        }

        if (bAdd)
        {
          string sKey = OrderKey(al.iItemId, al.iOrderId, al.iLineType);
          if (!lstDictCheckInOutDayRecords.ContainsKey(sKey))
          {
            row = dt.NewRow();
            row["iItemId"] = al.iItemId;
            row["iOrderId"] = al.iOrderId;
            row["iLineType"] = al.iLineType;
            row["iClientId"] = al.iParentClientId;
            row["iQty"] = al.iQty;
            row["sQty_GroupBy_Dept"] = extra.iExtraType.ToString() + ";" + al.iQty.ToString();
            row["iO_Flag"] = al.O_iFlag;
            row["iAgentId"] = al.iAgentId;
            row["iRoomStatus"] = al.iParentRoomStatus;
            row["bPaid"] = al.bPaid ? 1 : 0;
            dt.Rows.Add(row);

            lstDictCheckInOutDayRecords.Add(sKey, row);
          }
          else
          {
            // Parses the row's encoded totals back into a dictionary, adds this add's quantity to
            // its department, and writes the string again. Example: "3;2", then an add of 2 in
            // department 3, then an add of 3 in department 5 gives "3;4~5;3".
            row = lstDictCheckInOutDayRecords[OrderKey(al.iItemId, al.iOrderId, al.iLineType)];
            Dictionary<int, int> qtyDepts = new Dictionary<int, int>();
            foreach (string sQtyDept in row["sQty_GroupBy_Dept"].ToString().Split('~'))
            {
              string[] sQtyDeptSPlit = sQtyDept.Split(';');
              int iDeptId2 = Convert.ToInt32(sQtyDeptSPlit[0]);
              int iQty = Convert.ToInt32(sQtyDeptSPlit[1]);
              qtyDepts.Add(iDeptId2, iQty);
            }
            if (qtyDepts.ContainsKey(extra.iExtraType))
              qtyDepts[extra.iExtraType] += al.iQty;
            else
              qtyDepts.Add(extra.iExtraType, al.iQty);

            // In Dept mode iQty becomes the largest department total (4 in the example). Otherwise
            // it is the largest single add quantity (3 in the example).
            if (eAttrBoard_CalcPersonsToOrderBy == eAttrBoard_CalcPersonsToOrderBy_t.Dept)
            {
              foreach (KeyValuePair<int, int> pair in qtyDepts)
              {
                if (Convert.ToInt32(row["iQty"]) < pair.Value)
                  row["iQty"] = pair.Value;
              }
            }
            else
            {       
              if (Convert.ToInt16(row["iQty"]) < al.iQty)
                row["iQty"] = al.iQty;
            }
            row["sQty_GroupBy_Dept"] = "";
            foreach (KeyValuePair<int, int> pair in qtyDepts)
            {
              if (row["sQty_GroupBy_Dept"].ToString().Length > 0)
                row["sQty_GroupBy_Dept"] += "~";
              row["sQty_GroupBy_Dept"] += pair.Key + ";" + pair.Value;
            }
            // The row keeps the smallest room status among all merged adds.
            short iLeftStatus = al.iParentRoomStatus;
            if (iLeftStatus < Convert.ToInt16(row["iRoomStatus"]))
              row["iRoomStatus"] = iLeftStatus;
          }
        }
      }
      return dt.DefaultView;
    }
    /// <summary>
    /// Same "a~b~c" format as LineKey, but built from order and line type, so that all extras of
    /// one order line share one key.
    /// </summary>
    string OrderKey(short iItemId, int iOrderId, short iLineType)
    {
      return string.Format("{0}~{1}~{2}", iItemId, iOrderId, iLineType);
    }

    /// <summary>
    /// Uses the cache path when AddsMnged is trusted. Otherwise it groups the loaded active lines
    /// of one day per item/order/line type with the same aggregation as dvOneDay_ByCash; the day
    /// runs from dtDate up to, but not including, dtDate plus one day.
    /// </summary>
    public DataView dvOneDay(bool bHeadOffice, short iItemId, DateTime dtDate, short iDeptId, string sLstDepts, string sProfitCntr, eAttrBoard_CalcPersonsToOrderBy_t eAttrBoard_CalcPersonsToOrderBy)
    {
      if (_Token.Cache.AddsMnged.bTrustCache)
        return dvOneDay_ByCash(bHeadOffice, iItemId, dtDate, iDeptId, sLstDepts, sProfitCntr, eAttrBoard_CalcPersonsToOrderBy);


      DataTable dt = new DataTable();
      DataRow row;
      List<string> dbgClientBookingI1LineI2KEY = new List<string>();
      dt.Columns.Add("iItemId", typeof(short));
      dt.Columns.Add("iOrderId", typeof(int));
      dt.Columns.Add("iLineType", typeof(short));
      dt.Columns.Add("iClientId", typeof(int));
      dt.Columns.Add("sFullName", typeof(string));
      dt.Columns.Add("iQty", typeof(short));
      dt.Columns.Add("iAgentId", typeof(short));
      dt.Columns.Add("iRoomStatus", typeof(short));
      dt.Columns.Add("bPaid", typeof(bool));
      dt.Columns.Add("sQty_GroupBy_Dept", typeof(string));

      try
      {
        foreach (CAttractionsBoard_InMemoryList_Line cl in lst.Values)
        {
          if (cl.iLineStatus == 1)
          {
            if (bHeadOffice || cl.iItemId == iItemId)
            {
              // Same department test as dv, with the clauses in a different order.
              if (iDeptId < 0 || (iDeptId > 0 && cl.iDeptId == iDeptId || (sLstDepts.Length > 0 && sLstDepts.IndexOf("," + cl.iDeptId.ToString() + ",") > -1 || (iDeptId > 0 && cl.sProfitCntrList.IndexOf("," + iDeptId.ToString() + ",") > -1))))
              {
                if (dtDate <= cl.dtStart && cl.dtEnd < dtDate.AddDays(1))
                {
                  // Keys and rows are appended together, so a key's index in this list equals its
                  // row index in dt.
                  int iKeyIndex = dbgClientBookingI1LineI2KEY.IndexOf(cl.iItemId.ToString() + "~" + cl.iOrderId.ToString() + "~" + cl.iLineType.ToString());
                  if (iKeyIndex == -1)
                  {
                    row = dt.NewRow();
                    row["iItemId"] = cl.iItemId;
                    row["iOrderId"] = cl.iOrderId;
                    row["iLineType"] = cl.iLineType;
                    row["iClientId"] = cl.iClientId;
                    // A new row takes iAddsQty as its head count, while the department total
                    // starts from iQty.
                    row["iQty"] = cl.iAddsQty;
                    row["sQty_GroupBy_Dept"] = cl.iDeptId.ToString() + ";" + cl.iQty.ToString();
                    row["iAgentId"] = cl.iAgentId;
                    row["iRoomStatus"] = cl.iRoomStatus;
                    row["bPaid"] = cl.bPaid ? 1 : 0;
                    dt.Rows.Add(row);
                    dbgClientBookingI1LineI2KEY.Add(cl.iItemId.ToString() + "~" + cl.iOrderId.ToString() + "~" + cl.iLineType.ToString());
                  }
                  else
                  {
                    row = dt.Rows[iKeyIndex];
                    Dictionary<int, int> qtyDepts = new Dictionary<int, int>();
                    foreach (string sQtyDept in row["sQty_GroupBy_Dept"].ToString().Split('~'))
                    {
                      string[] sQtyDeptSPlit = sQtyDept.Split(';');
                      int iCntId = Convert.ToInt32(sQtyDeptSPlit[0]);
                      int iQty = Convert.ToInt32(sQtyDeptSPlit[1]);
                      qtyDepts.Add(iCntId, iQty);
                    }
                    if (qtyDepts.ContainsKey(cl.iDeptId))
                      qtyDepts[cl.iDeptId] += cl.iQty;
                    else
                      qtyDepts.Add(cl.iDeptId, cl.iQty);

                    if (eAttrBoard_CalcPersonsToOrderBy == eAttrBoard_CalcPersonsToOrderBy_t.Dept)
                    {
                      foreach (KeyValuePair<int, int> pair in qtyDepts)
                      {
                        if (Convert.ToInt32(row["iQty"]) < pair.Value)
                          row["iQty"] = pair.Value;
                      }
                    }
                    else
                    {
                      // Outside Dept mode the row keeps the largest iAddsQty among its lines.
                      if (Convert.ToInt16(row["iQty"]) < cl.iAddsQty)
                        row["iQty"] = cl.iAddsQty;
                    }
                    row["sQty_GroupBy_Dept"] = "";

                    foreach (KeyValuePair<int, int> pair in qtyDepts)
                    {
                      if (row["sQty_GroupBy_Dept"].ToString().Length > 0)
                        row["sQty_GroupBy_Dept"] += "~";
                      row["sQty_GroupBy_Dept"] += pair.Key + ";" + pair.Value;
                    }

                    // The lowest room status among the merged lines is kept.
                    if (cl.iRoomStatus < Convert.ToInt16(row["iRoomStatus"]))
                      row["iRoomStatus"] = cl.iRoomStatus;
                  }
                }
              }
            }
          }
        }
      }
      catch (Exception exp)
      { EldeTro.CLogger.LogErr("CAttravtionsBoard_InMemoryList.dv", exp); }
      return dt.DefaultView;
    }

    /// <summary>
    /// Two adds with the same item, order, line type, status, extra and timing get the same key and
    /// are merged into one by dvOneDay_ExtrasView_ByCash.
    /// </summary>
    private string sLineKey(EldeTro.Cache.bxAddsMnged Line)
    {
      return string.Format("{0}~{1}~{2}~{3}~{4}~{5}", Line.iItemId, Line.iOrderId, Line.iLineType, Line.iLineStatus, Line.iExtraId, Line.sTiming);
    }
    /// <summary>
    /// Builds one row per extra for the day from the caches. Identical adds are merged first;
    /// activity extras are split into one row per activity; active activities not claimed by any
    /// add are added from the Adds, ResLines and Orders caches; finally every row gets a colour
    /// found through its department's parent chain.
    /// </summary>
    public DataView dvOneDay_ExtrasView_ByCash(EldeTro.BCDBInterface _DBInterface, bool bHeadOffice, short iItemId, DateTime dtDate, short iDeptId, Dictionary<short, short> lstDepts)
    {
      DataTable dtNoAct = new DataTable();
      dtNoAct.Columns.Add("iItemId", typeof(short));
      dtNoAct.Columns.Add("iOrderId", typeof(int));
      dtNoAct.Columns.Add("iLineType", typeof(short));
      dtNoAct.Columns.Add("iAgentId", typeof(short));
      dtNoAct.Columns.Add("iClientId", typeof(int));

      dtNoAct.Columns.Add("sExtraName", typeof(string));
      dtNoAct.Columns.Add("iQty", typeof(short));
      dtNoAct.Columns.Add("iRoomStatus", typeof(short));
      dtNoAct.Columns.Add("iExtraId", typeof(int));

      dtNoAct.Columns.Add("sTiming", typeof(string));  
      dtNoAct.Columns.Add("dtValue", typeof(DateTime));
      dtNoAct.Columns.Add("dtStart", typeof(DateTime));
      dtNoAct.Columns.Add("dtEnd", typeof(DateTime));
      dtNoAct.Columns.Add("iO_Flag", typeof(int));
      dtNoAct.Columns.Add("bPaid", typeof(bool));
      dtNoAct.Columns.Add("sColor", typeof(string));

      DataRow row;

      List<EldeTro.Cache.bxAddsMnged> lst = null;
      if (bHeadOffice)
        foreach (CItem item in _Token.lstItems)
        {
          if (lst == null)
            lst = _Token.Cache.AddsMnged.Get(item.iItemId, dtDate);
          else
            foreach (EldeTro.Cache.bxAddsMnged al in _Token.Cache.AddsMnged.Get(item.iItemId, dtDate))
              lst.Add(al);
        }
      else
        lst = _Token.Cache.AddsMnged.Get(iItemId, dtDate);

      // Indexes the day's active activities by item and then by adds line id, so that each add can
      // find its activities.
      Dictionary<short, Dictionary<int, EldeTro.Cache.CCache_Index<EldeTro.Cache.bxActivities>>> ActsPointers = new Dictionary<short, Dictionary<int, EldeTro.Cache.CCache_Index<EldeTro.Cache.bxActivities>>>();
      List<EldeTro.Cache.bxActivities> lstActivities = null;
      if (bHeadOffice)
        foreach (CItem item in _Token.lstItems)
        {
          if (lstActivities == null)
            lstActivities = _Token.Cache.Activities.Get(item.iItemId, dtDate).Where(a => a.iStatus == 1).ToList();
          else
            foreach (EldeTro.Cache.bxActivities al in _Token.Cache.Activities.Get(item.iItemId, dtDate).Where(a => a.iStatus == 1))
              lstActivities.Add(al);
        }
      else
        lstActivities = _Token.Cache.Activities.Get(iItemId, dtDate).Where(item => item.iStatus == 1).ToList();

      foreach (EldeTro.Cache.bxActivities act in lstActivities)
      {
        if (!ActsPointers.ContainsKey(act.iItemId))
          ActsPointers.Add(act.iItemId, new Dictionary<int, EldeTro.Cache.CCache_Index<EldeTro.Cache.bxActivities>>());
        if (!ActsPointers[act.iItemId].ContainsKey(act.iAddsLineId))
          ActsPointers[act.iItemId].Add(act.iAddsLineId, new EldeTro.Cache.CCache_Index<EldeTro.Cache.bxActivities>());
        ActsPointers[act.iItemId][act.iAddsLineId].LinePoiters.Add(act);
      }

      
      Dictionary<string, EldeTro.Cache.bxAddsMnged> dctAdds = new Dictionary<string, EldeTro.Cache.bxAddsMnged>();

      // Merges duplicate adds: the quantity is added to the first one kept in dctAdds, and the
      // duplicate is set to status 0 so that the next loop skips it.
      foreach (EldeTro.Cache.bxAddsMnged al in lst)
      {
        string sKey = sLineKey(al);
        
        if (dctAdds.ContainsKey(sKey)) {
          dctAdds[sKey].iQty += al.iQty;
          al.iLineStatus = 0;
        }
        else
          dctAdds.Add(sKey, al);
      }

      foreach(EldeTro.Cache.bxAddsMnged al in lst){
        if (al.iLineStatus != 0)
        {
          bool bNotSkip = true;
          // iDeptId -1 keeps every add; otherwise the extra type must equal iDeptId or be a key of
          // lstDepts.
          if (iDeptId > -1)
          {
            EldeTro.Cache.bxItemExtrasPriceList extra = _Token.Cache.ItemExtrasPriceList.Get(al.iItemId, al.iExtraId);
            bNotSkip = extra.iExtraType == iDeptId || (lstDepts.ContainsKey(extra.iExtraType));
          }
          if (bNotSkip)
          {
            List<EldeTro.Cache.bxActivities> acts = null;
            if (al.bActivity && ActsPointers.ContainsKey(al.iItemId) && ActsPointers[al.iItemId].ContainsKey(al.iLineId))
              acts = ActsPointers[al.iItemId][al.iLineId].LinePoiters;

            // A timed extra gives one row. An activity extra with activities gives one row per
            // activity: three activities give three rows, each with its own quantity and times.
            // Anything else gives one row.
            int iCnt = al.bTiming ? 1 : acts != null && acts.Count > 0 ? acts.Count : 1;
            for (int i = 0; i < iCnt; i++)
            {
              row = dtNoAct.NewRow();
              row["iItemId"] = al.iItemId;
              row["iExtraId"] = al.iExtraId;
              row["iLineType"] = al.iLineType;
              row["iOrderId"] = al.iOrderId;
              row["iAgentId"] = al.iAgentId;

              // Takes the quantity from the i-th activity when there is one; if that lookup
              // throws, the add's own quantity is used.
              try
              {
                if(al.bActivity && acts != null && i < acts.Count)
                  row["iQty"] = acts[i].iQty;
                else
                  row["iQty"] = al.bTiming || acts == null ? al.iQty : acts[i].iQty;
              }
              catch { row["iQty"] = al.iQty; }
              row["sTiming"] = al.sTiming;
              row["iRoomStatus"] = al.iParentRoomStatus;
              
              // Start and end come from the activity when there is one, otherwise both are
              // dtValue; if that lookup throws, both fall back to dtValue.
              try {
                if (al.bActivity && acts != null && i < acts.Count)
                {
                  row["dtStart"] = row["dtValue"] = acts[i].dtStart;
                  row["dtEnd"] = acts[i].dtEnd;
                }
                else
                {
                  row["dtStart"] = row["dtValue"] = al.bTiming || acts == null ? al.dtValue : acts[i].dtStart;
                  row["dtEnd"] = al.bTiming || acts == null ? al.dtValue : acts[i].dtEnd;
                }
              }
              catch { row["dtStart"] = row["dtEnd"] = al.dtValue; }
              row["iClientId"] = al.iParentClientId;
              row["iO_Flag"] = al.O_iFlag;
              row["bPaid"] = al.bPaid;
              // Marks the activity as already shown, so the pass below does not add it a second
              // time.
              if (acts != null){
                acts[i].iStatus = 999;
              }
              dtNoAct.Rows.Add(row);
            }
          }
        }
      }

      // Adds a row for each activity that no add row claimed, but only when its order is active
      // and its reservation line, if there is one, is active too. An exception is logged and stops
      // the rest of this pass.
      try{
        foreach(Dictionary<int, EldeTro.Cache.CCache_Index<EldeTro.Cache.bxActivities>> itemInts in ActsPointers.Values){
          foreach(EldeTro.Cache.CCache_Index<EldeTro.Cache.bxActivities> cache in itemInts.Values)
          {
            foreach (EldeTro.Cache.bxActivities act in cache.LinePoiters)
            {
              if (act.iStatus != 999)
              {
                EldeTro.Cache.bxAdds Add = _Token.Cache.Adds.Get(act.iItemId, act.iAddsLineId);
                EldeTro.Cache.bxReservations Res = null;
                if (Add.iReservationLineId > 0)
                {
                  Res = _Token.Cache.ResLines.Get(act.iItemId, Add.iReservationLineId);
                }
                EldeTro.Cache.bxOrders order = _Token.Cache.Orders.Get(act.iItemId, Add.iOrderId, Add.iLineType);
                if (order.iStatus == 1)
                {
                  if (Res == null || Res.iLineStatus == 1)
                  {
                    row = dtNoAct.NewRow();
                    row["iItemId"] = Add.iItemId;
                    row["iExtraId"] = Add.iExtraId;
                    row["iLineType"] = Add.iLineType;
                    row["iOrderId"] = Add.iOrderId;
                    row["iQty"] = act.iQty;
                    row["sTiming"] = "";
                    // The room status comes from the reservation line when there is one, otherwise
                    // from the order.
                    row["iRoomStatus"] = Res == null ? order.iRoomStatus : Res.iRoomStatus;
                    row["dtStart"] = act.dtStart;
                    row["dtEnd"] = act.dtEnd;
                    row["iClientId"] = order.iClientId;
                    row["iO_Flag"] = order.iFlag;
                    row["bPaid"] = order.bPaid;

                    dtNoAct.Rows.Add(row);
                  }
                }
              }
            }
          }
        }
      }catch(Exception exp){EldeTro.CLogger.LogErr("", exp);}

      // Built once from the first row's parent item and language, then reused for every row.
      GalvaRix.CDeptsRelations dr = null;
      foreach (DataRow row1 in dtNoAct.Rows)
      {
        //Get Color for the order, color according to dept
        short iRowItemId = Convert.ToInt16(row1["iItemId"]);
        short iExtraId = Convert.ToInt16(row1["iExtraId"]);
        short iDeptId2;
        EldeTro.Cache.bxItemExtrasPriceList priceList = _Token.Cache.ItemExtrasPriceList.Get(iRowItemId, iExtraId);
        // Colour lookup starts at the sub-department when it is positive, otherwise at the extra
        // type.
        iDeptId2 = priceList.iSubDeptId > 0 ? priceList.iSubDeptId : priceList.iExtraType;

        EldeTro.CItem Item = _Token.GetItem(iRowItemId);

        if (dr == null)
          dr = new GalvaRix.CDeptsRelations(_DBInterface, Item.iParentItemId, _Token.eLang);
        string sColor = "";
        int iIndex = 0;
        // Walks up the department parents until a colour is found, the id goes negative, or 200
        // steps have passed. Ids below 10 read the "DeptColor_n" parameter, and others read the
        // department record. Example: sub-department 25 with no colour and parent 4 ends up
        // reading DeptColor_4.
        while (iIndex++ < 200 && String.IsNullOrEmpty(sColor) && iDeptId2 > -1)
        {
          if (iDeptId2 < 10)
            sColor = _Token.Cache.Params.GetParam(Item.iParentItemId, "DeptColor_" + iDeptId2.ToString());
          else
            sColor = _Token.Cache.ExtrasDepartments.Get(Item.iParentItemId, iDeptId2).sColor;
          if(String.IsNullOrEmpty(sColor))
            iDeptId2 = dr.GetParent(iDeptId2);
        }
        row1["sColor"] = String.IsNullOrEmpty(sColor) ? "" : sColor;
      }

      return dtNoAct.DefaultView;
    }
    /// <summary>
    /// Uses the cache path when AddsMnged is trusted. Otherwise it writes one row per active loaded
    /// line of the day, with no merging and sColor left empty. With iDeptId 0, no line passes the
    /// department test.
    /// </summary>
    public DataView dvOneDay_ExtrasView(EldeTro.BCDBInterface _DBInterface, bool bHeadOffice, short iItemId, DateTime dtDate, short iDeptId, Dictionary<short, short> lstDepts)
    {
      if (_Token.Cache.AddsMnged.bTrustCache)
        return dvOneDay_ExtrasView_ByCash(_DBInterface, bHeadOffice, iItemId, dtDate, iDeptId, lstDepts);

      DataTable dt = new DataTable();
      dt.Columns.Add("iItemId", typeof(short));
      dt.Columns.Add("iOrderId", typeof(int));
      dt.Columns.Add("iLineType", typeof(short));
      dt.Columns.Add("iAgentId", typeof(short));
      dt.Columns.Add("iClientId", typeof(int));

      dt.Columns.Add("sExtraName", typeof(string));
      dt.Columns.Add("iQty", typeof(short));
      dt.Columns.Add("iRoomStatus", typeof(short));
      dt.Columns.Add("iExtraId", typeof(int));

      dt.Columns.Add("sTiming", typeof(string));
      dt.Columns.Add("dtValue", typeof(DateTime));
      dt.Columns.Add("dtStart", typeof(DateTime));
      dt.Columns.Add("dtEnd", typeof(DateTime));
      dt.Columns.Add("iO_Flag", typeof(int));
      dt.Columns.Add("bPaid", typeof(bool));
      dt.Columns.Add("sColor", typeof(string));
      
      try
      {
        DataRow row;
        foreach (CAttractionsBoard_InMemoryList_Line cl in lst.Values)
        {
          if (cl.iLineStatus == 1)
          {
            if (bHeadOffice || cl.iItemId == iItemId)
            {
              if (dtDate <= cl.dtStart && cl.dtEnd < dtDate.AddDays(1))
              {
                // iDeptId -1 keeps every line; a positive iDeptId keeps lines of that department
                // or of any department that is a key of lstDepts.
                if (iDeptId < 0 || (iDeptId > 0 && cl.iDeptId == iDeptId || (iDeptId > 0 && lstDepts.ContainsKey(cl.iDeptId))))
                {
                  row = dt.NewRow();
                  row["iItemId"] = cl.iItemId;
                  row["iExtraId"] = cl.iExtraId;
                  row["iLineType"] = cl.iLineType;
                  row["iOrderId"] = cl.iOrderId;
                  row["iAgentId"] = cl.iAgentId;
                  row["iQty"] = cl.iQty;
                  row["sTiming"] = cl.sTiming;
                  row["iRoomStatus"] = cl.iRoomStatus;
                  row["dtStart"] = row["dtValue"] = cl.dtStart;
                  row["dtEnd"] = cl.dtEnd;
                  row["iClientId"] = cl.iClientId;
                  row["iO_Flag"] = cl.iO_Flag;
                  row["bPaid"] = cl.bPaid;
                  dt.Rows.Add(row);
                }
              }
            }
          }
        }
      }
      catch (Exception exp)
      { EldeTro.CLogger.LogErr("CAttravtionsBoard_InMemoryList.dv", exp); }
      return dt.DefaultView;
      }
   }
}
