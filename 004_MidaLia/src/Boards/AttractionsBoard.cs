using System;
using System.Data;

using EldeTro;
using EZMisc;
using EZdb;
using MidaLia.MyClasses;

namespace MidaLia
{
    /// <summary>
    /// The attractions board: the orders booking the attractions of a department on a date, with
    /// their quantities (CAttravtionsBoard_InMemoryList, loaded from the first day of the month it
    /// opened in), through AttractionsBoard.xsl. ddl_Change("ddlDept;n") chooses the department
    /// (-1 all); the quantity of an order is counted by the parameter
    /// iAttrBoard_CalcPersonsToOrderBy; "Order;iItemId;iOrderId;iLineType" opens the order.
    /// </summary>
    public class AttractionsBoard : frmBoardBase
    {
        private CAttravtionsBoard_InMemoryList _InMemoryList;
        private short _iDeptId = -1;

        public AttractionsBoard(CSettings a_Settings, CInfoToken a_Token, CMdb a_mdb) : base(a_Settings, a_Token, a_mdb, "AttractionsBoard.xsl")
        {
            Name = "AttractionsBoard";
            _InMemoryList = new CAttravtionsBoard_InMemoryList(_Token, _mdb, new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1));
        }

        protected override string BuildXml()
        {
            eAttrBoard_CalcPersonsToOrderBy_t eCalc = eAttrBoard_CalcPersonsToOrderBy_t.Reservation;
            try { eCalc = (eAttrBoard_CalcPersonsToOrderBy_t)Convert.ToInt32(_mdb.GetParam(_Token.iItemId, "iAttrBoard_CalcPersonsToOrderBy")); } catch { }
            _InMemoryList.Fill();
            DataView dv = _InMemoryList.dvOneDay(_Token.bHeadOffice, _Token.iItemId, _dtDate, _iDeptId, "", "", eCalc);
            // The list gives each order's client; its name comes from the clients of the item's parent.
            foreach (DataRowView r in dv)
                r.Row["sFullName"] = _Token.Cache.Clients.Get(_Token.GetItem(Convert.ToInt16(r["iItemId"])).iParentItemId, Convert.ToInt32(r["iClientId"])).sFullName;
            DataSet ds = new DataSet("NewDataSet");
            DataTable tbl = dv.ToTable("Table");
            ds.Tables.Add(tbl);
            string sXmlRows = ds.GetXml();
            if (sXmlRows == "<NewDataSet />")
                sXmlRows = "<NewDataSet></NewDataSet>";
            return sXmlRows.Replace("<NewDataSet>", "<NewDataSet><dtDate>" + _dtDate.ToString("yyyy-MM-dd") + "</dtDate><iDeptId>" + _iDeptId.ToString() + "</iDeptId>");
        }

        public void ddl_Change(string sId)
        {
            string[] ss = sId.Split(';');
            if (ss[0] == "ddlDept")
                _iDeptId = Convert.ToInt16(ss[1]);
            RefreshDisplay();
        }

        protected override void Command(string[] ss)
        {
            if (ss[0] == "Order")
                OpenOrder(Convert.ToInt16(ss[1]), Convert.ToInt32(ss[2]), ss.Length > 3 ? (eOrderLineType_t)Convert.ToInt32(ss[3]) : eOrderLineType_t.Reservation);
        }
    }
}
