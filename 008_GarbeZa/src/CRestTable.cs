using System;
using System.Collections;
using System.Data;
using System.Text;
using EldeTro;
using EZdb;
using EZMisc;

namespace GarbeZa
{
    /// <summary>
    /// A restaurant table of the station: its state (CTable_Info: waiter, diners, opening time and
    /// bills) is kept as one string in RestaurantTblsStatus (iItemId, iTableId, sValue). On line it
    /// is written through the web service and comes back to the station by replication.
    /// </summary>
    public class CRestTable
    {
        private CInfoToken _Token;
        private CMdb _mdb;
        private CWebService _Service;

        public short iItemId;
        public short iTableId;
        public string sTableName = "";
        public CTable_Info Table_Info = new CTable_Info();

        public CRestTable(CInfoToken Token, CMdb mdb, CWebService Service)
        {
            _Token = Token;
            _mdb = mdb;
            _Service = Service;
        }

        /// <summary>Reads the table's state; a table with no row is free (an empty state).</summary>
        public bool LoadFromDB(short a_iItemId, short a_iTableId)
        {
            iItemId = a_iItemId;
            iTableId = a_iTableId;
            DataSet ds = _mdb.Fill("select sValue from RestaurantTblsStatus where iItemId = @iItemId and iTableId = @iTableId",
                new EzSqlParam[] { new EzSqlParam(SqlDbType.SmallInt, iItemId, "@iItemId"), new EzSqlParam(SqlDbType.Int, iTableId, "@iTableId") });
            if (ds == null) return false;
            Table_Info.FromString(ds.Tables[0].Rows.Count > 0 ? ds.Tables[0].Rows[0]["sValue"].ToString() : "");
            return true;
        }

        /// <summary>Saves the table's state: through the web service on line, else in the local database.</summary>
        public bool InsUpd()
        {
            string sValue = Table_Info.ToString();
            if (_Token.eAppMode == AppMode.OnLine && _Service != null)
            {
                return _Service.InsUpdRestaurantTblStatus(iItemId, iTableId, sValue) > 0;
            }
            EzSqlParam[] aParams = new EzSqlParam[] { new EzSqlParam(SqlDbType.SmallInt, iItemId, "@iItemId"), new EzSqlParam(SqlDbType.Int, iTableId, "@iTableId"),
                new EzSqlParam(SqlDbType.NVarChar, sValue, "@sValue"), new EzSqlParam(SqlDbType.DateTime, DateTime.Now, "@dtRepl") };
            int iRows = _mdb.Execute("update RestaurantTblsStatus set sValue = @sValue, dtRepl = @dtRepl where iItemId = @iItemId and iTableId = @iTableId", aParams);
            if (iRows == 0)
                iRows = _mdb.Execute("insert into RestaurantTblsStatus (iItemId, iTableId, sValue, dtRepl) values (@iItemId, @iTableId, @sValue, @dtRepl)", aParams);
            return iRows > 0;
        }
    }

    /// <summary>
    /// The state of an open table: waiter, diners, when it was opened, and its bills. Its string
    /// form is "iWaiterId|iDiners|dtCreated" followed by one "~"-prefixed CTableBill per bill.
    /// </summary>
    public class CTable_Info
    {
        public short iWaiterId;
        public short iDiners;
        public DateTime dtCreated;
        public ArrayList Bills = new ArrayList();

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(iWaiterId).Append('|').Append(iDiners).Append('|').Append(dtCreated.ToString("yyyy-MM-dd HH:mm:ss"));
            foreach (CTableBill Bill in Bills)
                sb.Append('~').Append(Bill.ToString());
            return sb.ToString();
        }

        /// <summary>An empty string is a free table.</summary>
        public void FromString(string sValue)
        {
            iWaiterId = iDiners = 0;
            dtCreated = DateTime.MinValue;
            Bills.Clear();
            if (string.IsNullOrEmpty(sValue)) return;
            string[] aParts = sValue.Split('~');
            string[] aHeader = aParts[0].Split('|');
            iWaiterId = Convert.ToInt16(aHeader[0]);
            iDiners = Convert.ToInt16(aHeader[1]);
            dtCreated = DateTime.ParseExact(aHeader[2], "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
            for (int i = 1; i < aParts.Length; i++)
            {
                CTableBill Bill = new CTableBill();
                Bill.FromString(aParts[i]);
                Bills.Add(Bill);
            }
        }
    }

    /// <summary>
    /// One bill of a table: its guest (client, order, room line), its invoice once issued, and the
    /// dishes prepaid, credited and not yet fired (each a CFixedMenuSettings, in its own string
    /// form). The string form joins the fields with "|".
    /// </summary>
    public class CTableBill
    {
        public int iClientId;
        public int iOrderId;
        public int iReservationsLineId;
        public int iInvoiceInternalKey;
        public int iInvoiceId;
        public decimal cPaid;
        public bool bPrinted;
        public bool bDessert;
        public CFixedMenuSettings PrePaidMeals = new CFixedMenuSettings();
        public CFixedMenuSettings CreditDishes = new CFixedMenuSettings();
        public CFixedMenuSettings NotYetFired = new CFixedMenuSettings();

        public override string ToString()
        {
            return string.Join("|", new string[] { iClientId.ToString(), iOrderId.ToString(), iReservationsLineId.ToString(), iInvoiceInternalKey.ToString(),
                iInvoiceId.ToString(), cPaid.ToString(System.Globalization.CultureInfo.InvariantCulture), bPrinted ? "1" : "0", bDessert ? "1" : "0",
                PrePaidMeals.ToString(), CreditDishes.ToString(), NotYetFired.ToString() });
        }

        public void FromString(string sValue)
        {
            string[] a = sValue.Split('|');
            iClientId = Convert.ToInt32(a[0]);
            iOrderId = Convert.ToInt32(a[1]);
            iReservationsLineId = Convert.ToInt32(a[2]);
            iInvoiceInternalKey = Convert.ToInt32(a[3]);
            iInvoiceId = Convert.ToInt32(a[4]);
            cPaid = Convert.ToDecimal(a[5], System.Globalization.CultureInfo.InvariantCulture);
            bPrinted = a[6] == "1";
            bDessert = a[7] == "1";
            PrePaidMeals.FromString(a[8]);
            CreditDishes.FromString(a[9]);
            NotYetFired.FromString(a[10]);
        }
    }
}
