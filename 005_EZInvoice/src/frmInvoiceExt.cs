/*
 * Works out what is still owed on a reservation order. CalcResBalance takes the billed amount from
 * the chosen Reservations lines, or from the order's header row in Orders when no lines are
 * chosen. It then subtracts receipts and invoice-receipts from InvoiceHeader and adds back receipt
 * credits. Only the database handle given to the constructor is used.
 */
using System;
using System.Data;
using EldeTro;
using EZdb;
using EZMisc;
using GalvaRix.RoomsBoard;

namespace EZInvoice
{
    /// <summary>
    /// Calculations frmInvoice hands out: the balance still open on a reservation.
    /// </summary>
    public class frmInvoiceExt
    {
        private CInfoToken _Token;
        private CMdb _mdb;

        public frmInvoiceExt(CInfoToken a_Token, CMdb a_mdb)
        {
            _Token = a_Token;
            _mdb = a_mdb;
        }

        /// <summary>
        /// What is still owed on the order: its total (or the total of the chosen reservation
        /// lines) less what receipts and invoice-receipts of the order took, plus receipt credits.
        /// </summary>
        public decimal CalcResBalance(COrderKey OrderKey, int iReservationsLineId, CLstReservationLines lstReservationLines)
        {
            EzSqlParam[] p = new[] { new EzSqlParam(SqlDbType.SmallInt, OrderKey.iItemId, "@iItemId"), new EzSqlParam(SqlDbType.Int, OrderKey.iOrderId, "@iOrderId") };
            decimal cTotal = 0;
            // A positive line id or a non-empty list limits the total to those lines; a row
            // matching both is counted once.
            if (iReservationsLineId > 0 || (lstReservationLines != null && lstReservationLines.Count > 0))
            {
                // When Fill gives null, the total stays 0.
                DataSet ds = _mdb.Fill("select iLineId, cPrice from Reservations where iItemId = @iItemId and iOrderId = @iOrderId", p);
                if (ds != null)
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        int iLineId = Convert.ToInt32(dr["iLineId"]);
                        if (iLineId == iReservationsLineId || (lstReservationLines != null && lstReservationLines.IsInList(iLineId)))
                            cTotal += Convert.ToDecimal(dr["cPrice"]);
                    }
            }
            else
                cTotal = EZMisc.CMisc.ToDecimal(_mdb.ExecuteScaler("select cTotal from Orders where iItemId = @iItemId and iOrderId = @iOrderId and iLineType = 0", p));

            string sSql = "select sum(cAmount) from InvoiceHeader where iResItemId = @iItemId and iOrderId = @iOrderId and iInvoiceType = @iInvoiceType";
            decimal cPaid = 0;
            foreach (eInvoiceType_t eType in new[] { eInvoiceType_t.Reciept, eInvoiceType_t.InvoiceReciept, eInvoiceType_t.RecieptCredit })
            {
                // An empty sum reads as 0 through ToDecimal.
                decimal c = EZMisc.CMisc.ToDecimal(_mdb.ExecuteScaler(sSql, new[] { p[0], p[1], new EzSqlParam(SqlDbType.Int, (int)eType, "@iInvoiceType") }));
                // Credits count against paid: total 1000, receipts 300, invoice-receipts 200 and a
                // credit of 50 give paid 450 and balance 550.
                cPaid += eType == eInvoiceType_t.RecieptCredit ? -c : c;
            }
            return cTotal - cPaid;
        }
    }
}
