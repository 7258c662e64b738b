using System;
using System.Collections.Generic;
using System.Data;

namespace TorteLin.External.Services.Hash
{
    /// <summary>
    /// One invoice of a bookkeeping export, read from a row of the invoice header data set, with
    /// its item lines and payment lines. Amounts are in local currency; a credit invoice's
    /// amounts are stored positive and turned negative here.
    /// </summary>
    public class CInvoiceHeader
    {
        public short iItemId;
        public short iResItemId;
        public short iInvoiceType;
        public int iInvoiceInternalKey;
        public int iInvoiceId;
        public int iOrderId;
        public int iClientId;
        public short iSalesSegment;
        public DateTime dtCreated;
        public DateTime dtValue;
        public DateTime dtPayment;
        public bool bPriceWithNoVat;
        public decimal cAmountIncVat;
        public decimal cAmount_NoVat;
        public decimal cVat;
        public decimal cDocDiscountPercent;
        public string sId = "";
        public string sClientName = "";
        public string sHashClientId = "";

        public List<CInvoiceLine> lstLines = new List<CInvoiceLine>();
        public List<CTenderLine> lstTenderLines = new List<CTenderLine>();

        /// <summary>
        /// The same key the exports build for line and tender rows: item id, invoice type and
        /// internal key joined with "~".
        /// </summary>
        public string sKey
        {
            get { return iItemId.ToString() + "~" + iInvoiceType.ToString() + "~" + iInvoiceInternalKey.ToString(); }
        }

        public void Fill(DataRowView dr)
        {
            iItemId = Convert.ToInt16(dr["iItemId"]);
            iResItemId = Convert.ToInt16(dr["iResItemId"]);
            iInvoiceType = Convert.ToInt16(dr["iInvoiceType"]);
            iInvoiceInternalKey = Convert.ToInt32(dr["iInvoiceInternalKey"]);
            iInvoiceId = Convert.ToInt32(dr["iInvoiceId"]);
            iOrderId = Convert.ToInt32(Value(dr, "iOrderId", 0));
            iClientId = Convert.ToInt32(Value(dr, "iClientId", 0));
            iSalesSegment = Convert.ToInt16(Value(dr, "iSalesSegment", 0));
            dtCreated = Convert.ToDateTime(dr["dtCreated"]);
            dtValue = Convert.ToDateTime(Value(dr, "dtValue", dtCreated));
            dtPayment = Convert.ToDateTime(Value(dr, "dtPayment", dtValue));
            bPriceWithNoVat = Convert.ToBoolean(Value(dr, "bPriceWithNoVat", false));
            sId = Value(dr, "sID", "").ToString();

            // cAmount is the total with VAT and cVat the VAT amount; cDiscount is the document
            // discount percent.
            decimal cSign = (iInvoiceType == (short)EldeTro.eInvoiceType_t.InvoiceCredit) ? -1 : 1;
            cAmountIncVat = cSign * Convert.ToDecimal(dr["cAmount"]);
            cVat = cSign * Convert.ToDecimal(Value(dr, "cVat", 0));
            cAmount_NoVat = cAmountIncVat - cVat;
            cDocDiscountPercent = Convert.ToDecimal(Value(dr, "cDiscount", 0));
        }

        internal static object Value(DataRowView dr, string sColumn, object oDefault)
        {
            if (!dr.Row.Table.Columns.Contains(sColumn) || dr[sColumn] == DBNull.Value)
            {
                return oDefault;
            }
            return dr[sColumn];
        }
    }
}
