/*
 * Builds report data for extras sales, a per-item list of sub-items, current inventory stock and
 * inventory receipts. The XML methods share one pattern: a declaration, a NewDataSet root, header
 * elements such as sRptName and iLang, then repeated Dept/Table or SubItem children, returned as a
 * string. Several reports load a '~'-separated batch of SQL text from _mdb.SQLQuery("Misc"),
 * replace @-placeholders by plain string substitution, and run one statement chosen by its
 * position in the batch. The two extras reports log errors and return an empty string, while
 * dsRptInventoryIn returns null if enriching its rows fails.
 */
namespace MidaLia;

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;

using GalvaRix;
using EldeTro;
using EZdb;
using EZdb.MyClassess;
using EZMisc;

using RalteRia.Data.Cache;

public static partial class CLocalMdb {
  /// <summary>
  /// Builds the XML for one extra in two passes under a single Dept element. Cashier lines come
  /// from CStat2 income details and are marked Orders1_CashRegister2 = 1 with iLineType "0".
  /// Direct-bill invoice lines come from dsRptRevenueByInv and are marked Orders1_CashRegister2 =
  /// 2, with the invoice type as iLineType. ret is assigned only after the whole document is built,
  /// so any exception yields "".
  /// </summary>
  public static string xmlRptExtraOrders(CInfoToken _Token, CMdb _mdb, short iExtraId, Boolean bHeadOffice, short iItemId,
      String sRpt, String sRptName, DateTime dtStart, DateTime dtEnd) { // for invoices Only
    string ret = "";
    try {
      XmlDocument doc = new XmlDocument();
      XmlDeclaration xmldecl = doc.CreateXmlDeclaration("1.0", "utf-8", null);
      XmlElement rootNode;
      XmlElement DsNode = doc.CreateElement("NewDataSet");
      XmlElement element1 = null;

      // DocumentElement is still null here, so the declaration is appended as the first child and
      // the NewDataSet root follows it.
      doc.InsertBefore(xmldecl, doc.DocumentElement);
      doc.AppendChild(DsNode);

      // reports stuff
      rootNode = doc.CreateElement("sRptName");
      XmlText text1 = doc.CreateTextNode(sRptName);
      rootNode.AppendChild(text1);
      DsNode.AppendChild(rootNode);

      rootNode = doc.CreateElement("iLang");
      XmlText text1a = doc.CreateTextNode(((int)_Token.eLang).ToString());
      rootNode.AppendChild(text1a);
      DsNode.AppendChild(rootNode);

      // Drill-down is always flagged on for this report.
      rootNode = doc.CreateElement("bDrillDown");
      XmlText text2a = doc.CreateTextNode("1");
      rootNode.AppendChild(text2a);
      DsNode.AppendChild(rootNode);

      // dsIncomeDetails fills ostat for the token's item and branch, limited to iExtraId; the
      // cashier loop below reads the result from ostat.lstDataAsIs.
      GalvaRix.CStat2 ostat = new CStat2(new CDBInterface(_mdb), _Token.eLang);
      ostat.dsIncomeDetails(eFillSource_t.StatDirect, _Token.iItemId, _Token.iItemBranchId, sRptName, dtStart, dtEnd,
         cStat2_ReportType_e.DoNotCountCouponUtilizationForRevenue, false, true, false, false, 0, iExtraId);

      Boolean bSettledOnly = false;
      DataView dv = EZInvoice.CData.dsRptRevenueByInv(_Token, _mdb, _Token.bHeadOffice, _Token.Item.iInvoiceItemId, sRptName, dtStart, dtEnd, eIncludeCouponsAndMimushim_t.ShowUtilisationButNotCost, bSettledOnly, _Token.iItemId, iExtraId).Tables[0].DefaultView; // Rows - w/o coupons was supposed to show some info, but  it is handled in the RV Rpt.

      // Only rows with iRefType above 1 and bCashReg equal to 1 reach the direct-bill loop; the
      // DataView applies this filter when it is enumerated.
      dv.RowFilter = "iRefType > 1 and bCashReg=1";

      int i = dv.Count;

      // The extra is looked up in the cash repo of the token's item. When it is not found there, a
      // fresh CExtra stands in so the later reads of sDesc and cCost have an object to read.
      CExtra oExtra = _Token.CashRipo[_Token.iItemId].ExtrasList.GetExtraBy_iExtraId(iExtraId);
      if (oExtra == null) { // after fix to iHandlingType ... make sure this is the way for removed exras
        oExtra = new CExtra(new CDBInterface(_mdb));
      }

      // This Dept carries no iDeptId or description; it only groups every row of the report.
      element1 = doc.CreateElement("Dept");
      DsNode.AppendChild(element1);

      // 1.a. cashier lines
      foreach (GalvaRix.CStatLine oItem in ostat.lstDataAsIs) {
        XmlElement row = doc.CreateElement("Table");
        element1.AppendChild(row);

        rootNode = doc.CreateElement("Orders1_CashRegister2");
        {
          XmlText text = doc.CreateTextNode(1.ToString());
          rootNode.AppendChild(text);
          row.AppendChild(rootNode);
        }

        rootNode = doc.CreateElement("sAdds");
        {
          XmlText text = doc.CreateTextNode(oExtra.sDesc);
          rootNode.AppendChild(text);
          row.AppendChild(rootNode);
        }
        rootNode = doc.CreateElement("cAdds");
        {
          // cAdds is the amount from the statistics line, while cCost below is the extra's current
          // cost, the same on every row.
          XmlText text = doc.CreateTextNode(oItem.cExtras.ToString());
          rootNode.AppendChild(text);
          row.AppendChild(rootNode);
        }

        rootNode = doc.CreateElement("iQty");
        {
          XmlText text = doc.CreateTextNode(oItem.iQty.ToString());
          rootNode.AppendChild(text);
          row.AppendChild(rootNode);
        }
        rootNode = doc.CreateElement("cCost");
        {
          XmlText text = doc.CreateTextNode(oExtra.cCost.ToString());
          rootNode.AppendChild(text);
          row.AppendChild(rootNode);
        }

        rootNode = doc.CreateElement("iExtraId");
        {
          XmlText text = doc.CreateTextNode(iExtraId.ToString());
          rootNode.AppendChild(text);
          row.AppendChild(rootNode);
        }
        rootNode = doc.CreateElement("iOrderId");
        {
          XmlText text = doc.CreateTextNode(oItem.iOrderId.ToString());
          rootNode.AppendChild(text);
          row.AppendChild(rootNode);
        }
        rootNode = doc.CreateElement("iItemId");
        {
          XmlText text = doc.CreateTextNode(oItem.iItemId.ToString());
          rootNode.AppendChild(text);
          row.AppendChild(rootNode);
        }

        rootNode = doc.CreateElement("iLineType");
        {
          XmlText text = doc.CreateTextNode("0"); // order
          rootNode.AppendChild(text);
          row.AppendChild(rootNode);
        }
      }

      // 1.b. DirectBill lines
      Boolean bRptsWithNoVat = _mdb.GetParam(iItemId, "bRptsWithNoVat") == true.ToString();
      // bRptsWithNoVat is true only when the stored parameter text equals "True" exactly, the
      // result of true.ToString().
      foreach (DataRowView oItem in dv) {
        XmlElement row = doc.CreateElement("Table");
        element1.AppendChild(row);

        rootNode = doc.CreateElement("Orders1_CashRegister2");
        {
          XmlText text = doc.CreateTextNode(2.ToString());
          rootNode.AppendChild(text);
          row.AppendChild(rootNode);
        }

        rootNode = doc.CreateElement("sAdds");
        {
          XmlText text = doc.CreateTextNode(oExtra.sDesc);
          rootNode.AppendChild(text);
          row.AppendChild(rootNode);
        }

        decimal cSumHayav = Convert.ToDecimal(oItem["cSumHayav"]);
        decimal cSumPatur = Convert.ToDecimal(oItem["cSumPatur"]);
        decimal cSumVat = Convert.ToDecimal(oItem["cSumVat"]);
        // The line total is net taxable plus exempt, plus VAT unless bRptsWithNoVat is set.
        // Example: cSumHayav 100, cSumPatur 20, cSumVat 17 gives 137, or 120 when the parameter is
        // "True".
        decimal cSum = (bRptsWithNoVat ? 0 : cSumVat) + cSumHayav + cSumPatur;
        rootNode = doc.CreateElement("cAdds");
        {
          XmlText text = doc.CreateTextNode(cSum.ToString());
          rootNode.AppendChild(text);
          row.AppendChild(rootNode);
        }

        int iQty = Convert.ToInt32(oItem["iQty"]);
        rootNode = doc.CreateElement("iQty");
        {
          XmlText text = doc.CreateTextNode(iQty.ToString());
          rootNode.AppendChild(text);
          row.AppendChild(rootNode);
        }
        rootNode = doc.CreateElement("cCost");
        {
          XmlText text = doc.CreateTextNode(oExtra.cCost.ToString());
          rootNode.AppendChild(text);
          row.AppendChild(rootNode);
        }

        rootNode = doc.CreateElement("iExtraId");
        {
          XmlText text = doc.CreateTextNode(iExtraId.ToString());
          rootNode.AppendChild(text);
          row.AppendChild(rootNode);
        }
        rootNode = doc.CreateElement("iOrderId");
        {
          // For invoice lines, the iOrderId slot carries the invoice's internal key, so a consumer
          // must read it together with Orders1_CashRegister2.
          XmlText text = doc.CreateTextNode(oItem["iInvoiceInternalKey"].ToString());
          rootNode.AppendChild(text);
          row.AppendChild(rootNode);
        }
        rootNode = doc.CreateElement("iItemId");
        {
          XmlText text = doc.CreateTextNode(oItem["iItemId"].ToString());
          rootNode.AppendChild(text);
          row.AppendChild(rootNode);
        }

        rootNode = doc.CreateElement("iLineType");
        {
          // Unlike cashier lines, which always write "0", invoice lines pass the invoice type
          // through as iLineType.
          XmlText text = doc.CreateTextNode(oItem["iInvoiceType"].ToString());
          rootNode.AppendChild(text);
          row.AppendChild(rootNode);
        }
      }
      // OuterXml includes the declaration written at the top.
      ret = doc.OuterXml;
    } catch (Exception ex) {
      // The error is logged and ret stays "", which is what the caller receives.
      CLogger.LogErr("xmlRptServices", ex);
    }
    return ret;
  }

  /// <summary>
  /// Runs statement 24 of the Misc batch and groups its rows into Dept elements by iExtraType. A
  /// new Dept opens each time iExtraType differs from the previous row, so rows must come ordered
  /// by iExtraType or one type will appear in several Dept elements. Returns "" on any error.
  /// </summary>
  public static string xmlRptAcent(CInfoToken _Token, CMdb _mdb, Boolean bHeadOffice, short iItemId,
     String sRpt, String sRptName, DateTime dtStart, DateTime dtEnd) { // for invoices Only
    string ret = "";
    // Starting at -1 makes the first row open a Dept as long as no row has iExtraType -1.
    int iLastiExtraType = -1;
    try {
      // The finally block resets bKeepConnOpen to false whether the report succeeds or throws.
      _mdb.bKeepConnOpen = true;
      String sQry;

      XmlDocument doc = new XmlDocument();
      XmlDeclaration xmldecl = doc.CreateXmlDeclaration("1.0", "utf-8", null);
      XmlElement rootNode;
      XmlElement DsNode = doc.CreateElement("NewDataSet");
      XmlElement element1 = null;

      doc.InsertBefore(xmldecl, doc.DocumentElement);
      doc.AppendChild(DsNode);

      // reports stuff
      rootNode = doc.CreateElement("sRptName");
      XmlText text1 = doc.CreateTextNode(sRptName);
      rootNode.AppendChild(text1);
      DsNode.AppendChild(rootNode);

      rootNode = doc.CreateElement("iLang");
      XmlText text1a = doc.CreateTextNode(((int)_Token.eLang).ToString());
      rootNode.AppendChild(text1a);
      DsNode.AppendChild(rootNode);

      rootNode = doc.CreateElement("bDrillDown");
      XmlText text2a = doc.CreateTextNode("1");
      rootNode.AppendChild(text2a);
      DsNode.AppendChild(rootNode);
      string sQry2 = _mdb.SQLQuery("Misc");
      // Placeholders are substituted across the whole batch before splitting, so every statement
      // in it receives these values. Dates are written as yyyy-MM-dd text.
      sQry2 = sQry2.Replace("@bHeadOffice", bHeadOffice == true ? "1" : "0");
      sQry2 = sQry2.Replace("@iItemId", iItemId.ToString());
      sQry2 = sQry2.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
      sQry2 = sQry2.Replace("@dtEnd", dtEnd.ToString("yyyy-MM-dd"));
      // Index 24 is the 25th '~'-separated segment; a shorter batch throws
      // IndexOutOfRangeException, which the catch logs before returning "".
      sQry = sQry2.Split('~')[24];

      foreach (DataRow row in _mdb.ds(sQry).Tables[0].Rows) {
        if (Convert.ToInt32(row["iExtraType"]) != iLastiExtraType) {
          iLastiExtraType = Convert.ToInt32(row["iExtraType"]);
          element1 = doc.CreateElement("Dept");
          DsNode.AppendChild(element1);

          // 1. Dept
          rootNode = doc.CreateElement("iDeptId");
          // The Dept id written here is the extra type, and the description comes from the row's
          // sDeptDesc.
          XmlText text2 = doc.CreateTextNode(iLastiExtraType.ToString());
          rootNode.AppendChild(text2);
          element1.AppendChild(rootNode);

          rootNode = doc.CreateElement("sDeptDesc");
          XmlText text2a8 = doc.CreateTextNode(row["sDeptDesc"].ToString());
          rootNode.AppendChild(text2a8);
          element1.AppendChild(rootNode);
        }

        XmlElement myRow2 = doc.CreateElement("Table");
        element1.AppendChild(myRow2);

        // 2.1 extra
        rootNode = doc.CreateElement("sAdds");
        XmlText text3 = doc.CreateTextNode(row["sAdds"].ToString());
        rootNode.AppendChild(text3);
        myRow2.AppendChild(rootNode);

        // 2.2 cAdds
        rootNode = doc.CreateElement("cAdds");
        XmlText text4 = doc.CreateTextNode(row["cAdds"].ToString());
        rootNode.AppendChild(text4);
        myRow2.AppendChild(rootNode);

        // 2.2 iQty
        rootNode = doc.CreateElement("iQty");
        XmlText text5 = doc.CreateTextNode(row["iQty"].ToString());
        rootNode.AppendChild(text5);
        myRow2.AppendChild(rootNode);

        // 2.4 cCost
        rootNode = doc.CreateElement("cCost");
        XmlText text6 = doc.CreateTextNode(row["cCost"].ToString());
        rootNode.AppendChild(text6);
        myRow2.AppendChild(rootNode);

        // 2.1 iExtraId
        rootNode = doc.CreateElement("iExtraId");
        XmlText text2a1 = doc.CreateTextNode(row["iExtraId"].ToString());
        rootNode.AppendChild(text2a1);
        myRow2.AppendChild(rootNode);

        // 2.2 iOrderId
        rootNode = doc.CreateElement("iOrderId");
        XmlText text2a2 = doc.CreateTextNode(row["iOrderId"].ToString());
        rootNode.AppendChild(text2a2);
        myRow2.AppendChild(rootNode);

        // 2.3 iItemId
        rootNode = doc.CreateElement("iItemId");
        XmlText text2a3 = doc.CreateTextNode(row["iItemId"].ToString());
        rootNode.AppendChild(text2a3);
        myRow2.AppendChild(rootNode);

        // 2.4 iLineType
        rootNode = doc.CreateElement("iLineType");
        XmlText text2a4 = doc.CreateTextNode("0"); // Order lines only
        rootNode.AppendChild(text2a4);
        myRow2.AppendChild(rootNode);
      }

      ret = doc.OuterXml;
    } catch (Exception ex) {
      CLogger.LogErr("xmlRptServices", ex);
    } finally {
      // Runs on both paths, so the flag never stays set after this method.
      _mdb.bKeepConnOpen = false;
    }
    return ret;
  }

  // Ver 9.u-a
  public static DataSet dsRptRoomingList(CInfoToken _Token, CMdb _mdb, Boolean bHeadOffice, short iItemId,
     String sRpt, String sRptName, DateTime dtStart, DateTime dtEnd) { // for invoices Only;

    // Runs statement 26 of the Misc batch after substituting the head-office flag, item, dates and
    // today's local date. There is no try block, so query errors reach the caller.
    string sQry2 = _mdb.SQLQuery("Misc");
    sQry2 = sQry2.Replace("@bHeadOffice", bHeadOffice == true ? "1" : "0");
    sQry2 = sQry2.Replace("@iItemId", iItemId.ToString());
    sQry2 = sQry2.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
    // Example: dtStart on the 10th and dtEnd on the 12th put the 11th into @dtEnd.
    sQry2 = sQry2.Replace("@dtEnd", dtEnd.AddDays(-1).ToString("yyyy-MM-dd")); // Enough to check Last Day Only
    sQry2 = sQry2.Replace("@dtNow", DateTime.Now.ToString("yyyy-MM-dd"));
    string sQry = sQry2.Split('~')[26];
    if (dtStart == dtEnd.AddDays(-1)) {// Hide ALL Balance and Arrival Line
      sQry = sQry.Replace("/*OneNightOnly", "");
      sQry = sQry.Replace("OneNightOnly*/", "");
    }
    // The PoliceRpt block is uncommented the same way, independently of the one-night block, so
    // both can apply at once.
    if (sRpt == "PoliceRpt") {
      sQry = sQry.Replace("/*PoliceRpt", "");
      sQry = sQry.Replace("PoliceRpt*/", "");
    }
    return _mdb.ds(sQry);
  }

  /// <summary>
  /// Writes the item header (name, city and phone from dsResItemInfo) and one SubItem element per
  /// visible sub-item, followed by unit and person totals. There is no try block: if dsResItemInfo
  /// returns no rows, Rows[0] throws to the caller.
  /// </summary>
  public static string Xml_ID_Hotel(CInfoToken _Token, CMdb _mdb, short iItemId, short iItemBranchId,
     String sRpt, String sRptName) { // for invoices Only
    CDBInterface BookingEngineDb = new CDBInterface(_mdb);
    XmlDocument doc = new XmlDocument();
    XmlDeclaration xmldecl = doc.CreateXmlDeclaration("1.0", "utf-8", null);
    XmlElement rootNode;
    XmlElement DsNode = doc.CreateElement("NewDataSet");
    XmlElement rowNode = null;

    doc.InsertBefore(xmldecl, doc.DocumentElement);
    doc.AppendChild(DsNode);

    rootNode = doc.CreateElement("sRptName");
    XmlText text1 = doc.CreateTextNode(sRptName);
    rootNode.AppendChild(text1);
    DsNode.AppendChild(rootNode);

    rootNode = doc.CreateElement("iLang");
    XmlText text1a = doc.CreateTextNode(_Token.iLang.ToString());
    rootNode.AppendChild(text1a);
    DsNode.AppendChild(rootNode);

    rootNode = doc.CreateElement("dtPrint");
    // The print stamp is the time first and then the date, both in the current culture's short
    // formats, with EldeTro.dt.Now() called once for each.
    XmlText text1f = doc.CreateTextNode(EldeTro.dt.Now().ToShortTimeString() + " " + EldeTro.dt.Now().ToShortDateString());
    rootNode.AppendChild(text1f);
    DsNode.AppendChild(rootNode);

    DataSet dsItem = BookingEngineDb.dsResItemInfo(iItemId, iItemBranchId, (short)_Token.iLang);
    string sHotelName = dsItem.Tables[0].Rows[0]["sItemName"].ToString();
    string sCityName = dsItem.Tables[0].Rows[0]["sCityName"].ToString();
    string sTel1 = dsItem.Tables[0].Rows[0]["sTel1"].ToString();
    rootNode = doc.CreateElement("sHotelName");
    XmlText text3c = doc.CreateTextNode(sHotelName);
    rootNode.AppendChild(text3c);
    DsNode.AppendChild(rootNode);
    rootNode = doc.CreateElement("sCityName");
    XmlText text3d = doc.CreateTextNode(sCityName);
    rootNode.AppendChild(text3d);
    DsNode.AppendChild(rootNode);
    rootNode = doc.CreateElement("sTel1");
    XmlText text3e = doc.CreateTextNode(sTel1);
    rootNode.AppendChild(text3e);
    DsNode.AppendChild(rootNode);

    // Sub-items are read for the token's iItemId, and the rows keep the order in which the
    // dictionary yields its values.
    List<bxSubItems> ls = BookingEngineDb.SubItems(_Token.iItemId).Values.ToList();

    int iTotalQty = 0, iTotalPersons = 0, i = 0;
    foreach (bxSubItems oSubItem in ls) {
      // Only sub-items with a positive quantity that are not hidden are listed. A branch id of 0
      // includes every branch, a positive id includes only matching sub-items, and a negative id
      // includes none.
      if (oSubItem.iQty > 0 && !oSubItem.bHide) {
        if (iItemBranchId == 0 || (iItemBranchId > 0 && oSubItem.iItemBranchId == iItemBranchId)) {
          rowNode = doc.CreateElement("SubItem");
          DsNode.AppendChild(rowNode);

          rootNode = doc.CreateElement("iSubItemId");
          XmlText text2a3 = doc.CreateTextNode(oSubItem.iSubItemId.ToString());
          rootNode.AppendChild(text2a3);
          rowNode.AppendChild(rootNode);

          rootNode = doc.CreateElement("sName");
          XmlText text2a = doc.CreateTextNode(oSubItem.sName);
          rootNode.AppendChild(text2a);
          rowNode.AppendChild(rootNode);

          rootNode = doc.CreateElement("iQty");
          // A dorm always counts as one unit, whatever its iQty.
          XmlText text2e = doc.CreateTextNode(((oSubItem.bDorm) ? 1 : oSubItem.iQty).ToString());
          rootNode.AppendChild(text2e);
          rowNode.AppendChild(rootNode);

          rootNode = doc.CreateElement("iMaxPersons");
          XmlText text2b = doc.CreateTextNode(oSubItem.iMaxPersons.ToString());
          rootNode.AppendChild(text2b);
          rowNode.AppendChild(rootNode);

          rootNode = doc.CreateElement("iIndex");
          // iIndex is a 1-based running number over the emitted rows only, so skipped sub-items
          // leave no gaps.
          XmlText text2c = doc.CreateTextNode((++i).ToString());
          rootNode.AppendChild(text2c);
          rowNode.AppendChild(rootNode);

          iTotalQty += (oSubItem.bDorm) ? 1 : oSubItem.iQty;
          // Persons are units times iMaxPersons. Example: three rooms of 2 add 3 units and 6
          // persons, while a dorm with iQty 10 and iMaxPersons 8 adds 1 unit and 8 persons.
          iTotalPersons += ((oSubItem.bDorm) ? 1 : oSubItem.iQty) * oSubItem.iMaxPersons;
        }
      }
    }

    rootNode = doc.CreateElement("iTotalQty");
    XmlText text2d = doc.CreateTextNode(iTotalQty.ToString());
    rootNode.AppendChild(text2d);
    DsNode.AppendChild(rootNode);

    rootNode = doc.CreateElement("iTotalPersons");
    XmlText text2f = doc.CreateTextNode(iTotalPersons.ToString());
    rootNode.AppendChild(text2f);
    DsNode.AppendChild(rootNode);

    return doc.OuterXml;
  }


  /// <summary>
  /// Loads the inventory extras into a department tree and walks it node by node. Each department
  /// that has extras of its own, or items further down its branch, becomes a Dept element holding
  /// rows for its own extras with cost, cost × stock and stock. Each Dept also gets subtotals, and
  /// the grand totals are appended after the walk.
  /// </summary>
  public static string XmlRptInventory(CInfoToken _Token, CMdb _mdb, short iItemId,
  String sRpt, String sRptName) { // for invoices Only

    DataTable dt = new DataTable();
    CDBInterface BookingEngineDb = new CDBInterface(_mdb);

    dt.Columns.Add("iDeptId", typeof(int));
    dt.Columns.Add("sDeptDesc", typeof(string));
    dt.Columns.Add("iSubDeptId", typeof(int));
    dt.Columns.Add("sSubDeptDesc", typeof(string));
    dt.Columns.Add("iExtraId", typeof(int));
    dt.Columns.Add("sExtraDesc", typeof(string));
    dt.Columns.Add("sBarCode", typeof(string));
    dt.Columns.Add("cPrice", typeof(decimal));
    dt.Columns.Add("cAmount", typeof(decimal));
    dt.Columns.Add("iQty", typeof(Int16));

    DataRow dr = dt.NewRow();

    CDeptsRelations DeptRelations=null;
    if (DeptRelations == null) {
      // DeptRelations supplies the department names written into sDeptDesc below.
      DeptRelations = new CDeptsRelations(BookingEngineDb, _Token.iParentItemId, _Token.eLang);
    }
    new CDeptsList(_Token).LoadFromDB(_Token.iItemId, _Token.iParentItemId, _mdb, _Token.eLang);
    CDeptsExtrasTree tree = null;
    if (tree == null) {
      tree = new CDeptsExtrasTree(_Token, _mdb);
      // InitDepts builds the department nodes, and ClearExtras empties them so the tree holds only
      // the extras added in the loop below.
      tree.InitDepts();
    }
    tree.ClearExtras();
    CExtrasList Extras = _Token.CashRipo[iItemId].ExtrasList;

    // Above is not usually needed !
    Extras.Refresh();
    // Extras without bInventory are never added to the tree, so they never appear in the report.
    foreach (CExtra oExtra in Extras.lstExtras) { // sort  (groups)
      if (oExtra.bInventory) {
        tree.Add(oExtra);
      }
    }
    // The walk starts from the node returned for -1, and any node whose iDeptId is -1 produces no
    // output.
    CDeptsExtrasTree_Node oNode = tree.GetTreeBranch(-1);

    XmlDocument doc = new XmlDocument();
    XmlDeclaration xmldecl = doc.CreateXmlDeclaration("1.0", "utf-8", null);
    XmlElement rootNode;
    XmlElement element1 = null;
    XmlElement DsNode = doc.CreateElement("NewDataSet");
    doc.InsertBefore(xmldecl, doc.DocumentElement);
    doc.AppendChild(DsNode);

    rootNode = doc.CreateElement("sRptName");
    XmlText text1 = doc.CreateTextNode(sRptName);
    rootNode.AppendChild(text1);
    DsNode.AppendChild(rootNode);

    rootNode = doc.CreateElement("bHeadOffice");
    XmlText textBHead = doc.CreateTextNode(_Token.bHeadOffice == true ? "1" : "0");
    rootNode.AppendChild(textBHead);
    DsNode.AppendChild(rootNode);

    rootNode = doc.CreateElement("iLang");
    XmlText text1a = doc.CreateTextNode(_Token.iLang.ToString());
    rootNode.AppendChild(text1a);
    DsNode.AppendChild(rootNode);

    rootNode = doc.CreateElement("dtPrint");
    XmlText text1b = doc.CreateTextNode(EldeTro.dt.Now().ToShortTimeString() + " " + EldeTro.dt.Now().ToShortDateString());
    rootNode.AppendChild(text1b);
    DsNode.AppendChild(rootNode);

    // bHidePrice is fixed to true here, so the element is always "1".
    bool bHidePrice = true;
    rootNode = doc.CreateElement("bHidePrice");
    XmlText text1c = doc.CreateTextNode(bHidePrice == true ? "1" : "0");
    rootNode.AppendChild(text1c);
    DsNode.AppendChild(rootNode);

    Int16 iSubDeptQty = 0, iTotalQty = 0;
    decimal cSubDeptAmount = 0, cTotalAmount = 0;

    while (oNode != null) {
      if (oNode.iDeptId > -1) {
        // bHasDirectExtras, written below, tells apart a department with its own extras from one
        // that only has items further down its branch.
        if (tree.HasItemsOnBranch(oNode) || oNode.lstExtras.Count > 0) { // Dept may not have extras
          // 1. Dept
          element1 = doc.CreateElement("Dept");
          DsNode.AppendChild(element1);

          rootNode = doc.CreateElement("iDeptId");
          XmlText text3 = doc.CreateTextNode(oNode.iDeptId.ToString());
          rootNode.AppendChild(text3);
          element1.AppendChild(rootNode);

          rootNode = doc.CreateElement("sDeptDesc");
          XmlText text3a = doc.CreateTextNode(DeptRelations.GetDeptName(oNode.iDeptId));
          rootNode.AppendChild(text3a);
          element1.AppendChild(rootNode);

          rootNode = doc.CreateElement("bHasDirectExtras");
          XmlText textbHasDirectExtras = doc.CreateTextNode(oNode.lstExtras.Count > 0 ? "1" : "0");
          rootNode.AppendChild(textbHasDirectExtras);
          element1.AppendChild(rootNode);

          // The subtotals are reset for each Dept, so they cover only that node's own extras,
          // while iTotalQty and cTotalAmount add up every emitted row.
          iSubDeptQty = 0;
          cSubDeptAmount = 0;

          // 2. Adds own extras
          for (int i = 0; i < oNode.lstExtras.Count; i++) {
            CExtra count = oNode.lstExtras[i];

            XmlElement row = doc.CreateElement("Table");
            element1.AppendChild(row);


            // 2.1
            rootNode = doc.CreateElement("iExtraId");
            XmlText text3e = doc.CreateTextNode(count.iExtraId.ToString());
            rootNode.AppendChild(text3e);
            row.AppendChild(rootNode);

            // 2.2
            rootNode = doc.CreateElement("sExtraDesc");
            XmlText text3b = doc.CreateTextNode(count.sDesc);
            rootNode.AppendChild(text3b);
            row.AppendChild(rootNode);

            rootNode = doc.CreateElement("sBarCode");
            XmlText text3f = doc.CreateTextNode(count.sBarcode);
            rootNode.AppendChild(text3f);
            row.AppendChild(rootNode);

            rootNode = doc.CreateElement("cPrice");
            XmlText text3g = doc.CreateTextNode(count.cCost.ToString());
            rootNode.AppendChild(text3g);
            row.AppendChild(rootNode);

            rootNode = doc.CreateElement("cAmount");
            // The amount is cost × stock, the same value added to both totals below.
            XmlText text3h = doc.CreateTextNode(Convert.ToDecimal(count.cCost * count.iStock).ToString());
            rootNode.AppendChild(text3h);
            row.AppendChild(rootNode);

            rootNode = doc.CreateElement("iQty");
            // A zero stock prints as an empty string rather than "0".
            XmlText text3c = doc.CreateTextNode(count.iStock.ToString() == "0" ? "" : count.iStock.ToString());
            rootNode.AppendChild(text3c);
            row.AppendChild(rootNode);

            // The quantity totals add iStock, while the amounts use cCost × iStock. For
            // example, cost 5 with stock 3 adds 15 to the amount.
            iTotalQty += count.iStock;
            cTotalAmount += Convert.ToDecimal(count.cCost * count.iStock);
            iSubDeptQty += count.iStock;
            cSubDeptAmount += Convert.ToDecimal(count.cCost * count.iStock);
          }

          // 3. SubDept Totals
          rootNode = doc.CreateElement("iTotalSubDeptQty");
          // The subtotal quantity is blank unless it is positive, while the amount is always
          // written, including 0.
          XmlText text4 = doc.CreateTextNode(iSubDeptQty > 0 ? iSubDeptQty.ToString() : "");
          rootNode.AppendChild(text4);
          element1.AppendChild(rootNode);

          rootNode = doc.CreateElement("cTotalSubDeptAmount");
          XmlText text4a = doc.CreateTextNode(cSubDeptAmount.ToString());
          rootNode.AppendChild(text4a);
          element1.AppendChild(rootNode);
        }
      }
      // The loop ends when Walk_Through_Tree_GetNextNode returns null.
      oNode = tree.Walk_Through_Tree_GetNextNode(oNode);
    }

    rootNode = doc.CreateElement("iTotalQty");
    // The grand total quantity is blank when it is not positive, matching the subtotal rule.
    XmlText text4b = doc.CreateTextNode(iTotalQty > 0 ? iTotalQty.ToString() : "");
    rootNode.AppendChild(text4b);
    DsNode.AppendChild(rootNode);

    rootNode = doc.CreateElement("cTotalAmount");
    XmlText text4c = doc.CreateTextNode(cTotalAmount.ToString());
    rootNode.AppendChild(text4c);
    DsNode.AppendChild(rootNode);

    return doc.OuterXml;
  }

  /// <summary>
  /// Runs statement 46 of the Misc batch for invoice types 20 and 22, then fills each row's
  /// description, department and vendor name from the item's cash repo. Unlike the other reports,
  /// it splits the batch first, so only the chosen statement is substituted.
  /// </summary>
  public static DataSet dsRptInventoryIn(CInfoToken _Token, CMdb _mdb, Boolean bHeadOffice, short iItemId,
     String sRpt, String sRptName, DateTime dtStart, DateTime dtEnd) { // for invoices Only;

    string sQry2 = _mdb.SQLQuery("Misc");
    string sQry = sQry2.Split('~')[46];
    // This rewrite must come before @iInvoiceType is replaced below, because its search text
    // contains the placeholder. It matches only when the SQL contains that exact spacing.
    sQry = sQry.Replace("and IH.iInvoiceType = @iInvoiceType", "and IH.iInvoiceType IN (@iInvoiceType)");
    sQry = sQry.Replace("@bHeadOffice", bHeadOffice == true ? "1" : "0");
    sQry = sQry.Replace("@iItemId", iItemId.ToString());
    sQry = sQry.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
    sQry = sQry.Replace("@dtEnd", dtEnd.AddDays(-1).ToString("yyyy-MM-dd"));// Enough to check Last Day Only
    sQry = sQry.Replace("@dtNow", DateTime.Now.ToString("yyyy-MM-dd"));
    DataSet ds;
    // The two types become the text "20, 22", which fills the IN list.
    string iSupplyTypes =
        20.ToString() + ", " + 22.ToString();
    sQry = sQry.Replace("@iInvoiceType", iSupplyTypes);
    // The query runs outside the try block, so query failures reach the caller, while failures
    // while enriching the rows return null.
    ds = _mdb.ds(sQry);

    try {
      CItemCashRepo ips = _Token.CashRipo[iItemId];
      // The vendors dictionary caches names so that sClientName is called once per distinct vendor
      // id.
      Dictionary<int, String> vendors = new Dictionary<int, string>();
      for (int i = 0; i < ds.Tables[0].Rows.Count; i++) {
        DataRow row = ds.Tables[0].Rows[i];
        int iExtraId = Convert.ToInt32(row["iExtraId"]);
        CExtra oExtra = ips.ExtrasList.GetExtraBy_iExtraId(iExtraId);
        if (oExtra != null) {
          row["sExtraDesc"] = oExtra.sDesc;
          row["iDeptId"] = oExtra.iDeptId;
          row["iSubDeptId"] = oExtra.iSubDeptId;
          // If no department matches the extra's iDeptId, the dereference throws and the catch
          // makes the method return null.
          row["sDept"] = ips.DeptsList.GetDept_ByDeptId(oExtra.iDeptId).sDesc;

          int iVendorId = Convert.ToInt32(row["iVendorId"]);
          String sVendorName;
          if (!vendors.ContainsKey(iVendorId)) {
            sVendorName = _mdb.sClientName(_Token.GetItem(iItemId), iVendorId);
            vendors.Add(iVendorId, sVendorName);
          }
          sVendorName = vendors[iVendorId];
          row["sVendorName"] = sVendorName;
        } else {
          // Rows whose extra is no longer in the list are marked "deleted" with department -1, and
          // their iSubDeptId is left as the query returned it.
          row["sExtraDesc"] = "deleted";
          row["iDeptId"] = -1;
          row["sDept"] = "";
          row["sVendorName"] = "";
        }
      }
    } catch (Exception) {
      // The caller gets null rather than a partly enriched DataSet.
      ds = null;
    }
    return ds;
  }
}
