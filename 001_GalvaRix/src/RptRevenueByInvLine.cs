/*
 * Holds one invoice line for a revenue report as plain public fields. These cover the invoice
 * header, the item, department and segment references, currency and exchange rate, quantity, and
 * the line's split sums.
 */
namespace GalvaRix
{
    public class RptRevenueByInvLine
    {
        public short iItemId;
        public int iInvoiceInternalKey;
        public short iInvoiceType;
        public int iInvoiceId;
        public System.DateTime dtCreated;
        public bool bPriceWithNoVat;

        public int iItemInternalKey;
        public short iRefType;
        public short iRealRefType;

        public decimal cVat;


        public short iCurrency;
        public decimal cExchangeRate;
        public decimal cUnitPrice;

        public short iDeptId;
        public string sDept;
        public short iSubDeptId;
        public string sSubDept;
        public string sItemId;

        public short iSalesSegment;
        public string sSalesSegment;

        public double iQty;

        public short iParentDeptId;
        public short iResItemId;

        public bool bCashReg;
        public short iPriceLevel;
        public short iCashRegistrNo;


        public decimal cSumPatur;
        public decimal cSumHayav;
        public decimal cSumVat;
        public decimal cDiscount;
        /// <summary>
        /// Adds only cSumHayav and cSumPatur, so cSumVat and cDiscount stay outside it; for
        /// example, 100 and 20 give 120 whatever the VAT.
        /// </summary>
        public decimal cAmount { get { return cSumHayav + cSumPatur; } }


    }
}
