/*
 * Holds the data for one printed flight ticket: order and invoice ids, quantities, the date and
 * remarks. sTicketId builds the ticket label from a zero-based index, using the order id when it
 * is positive and the invoice id otherwise.
 */
namespace GarbeZa
{
    public class CBon_PrnFlightTicket
    {
        public short     iItemId;
        public bool      bCopy;
        public string    sFullName;
        /// <summary>
        /// For iOrderId 57, iIndex 0 and iQty 3 this returns "O57 - 1/3"; with iOrderId 0 and
        /// iInvoiceId 12 it returns "I12 - 1/3".
        /// </summary>
        public string    sTicketId(int iIndex)
        {
            string sRet = "";
            if (iOrderId > 0)
            {
                sRet = "O" + iOrderId.ToString();
            }
            else
            {
                sRet = "I" + iInvoiceId.ToString();
            }

            sRet = sRet + " - " + (iIndex + 1).ToString() + "/" + iQty.ToString();

            return sRet;
        }
        public string    sExtraDesc;
        public int       iOrderId;
        public int       iAddsLineId;
        public int       iInvoiceInternalKey;
        public int       iIL_LineId;

        public int       iInvoiceId;
        public int       iInvoiceType;
        public int       iExtraId;
        public string    sRemark = "";
        public short     iQty;
        public short     iQty_Adults;
        public short     iQtyChilds;
        public System.DateTime dtDate;
        public int iNumerator;
    }
}
