/*
 * Lists the client's invoices of the invoice type that still have an amount open under the given
 * HP index, and lets the user tick some. The constructor computes each invoice's amount less the
 * sum InvoiceJoin links to it, then drops rows with nothing open. The list is filled from the
 * remaining rows in the same order. On OK, each ticked position is mapped back to its row and
 * becomes a CInvoiceOffLine in lstInoices.
 */
using System;
using System.Collections;
using System.Data;
using System.Windows.Forms;
using EldeTro;
using EZdb;
using EZMisc;
using GarbeZa;

namespace EZInvoice
{
    public enum eDlgInvoiceSelection_t
    {
        OpenInvoices
    }

    /// <summary>
    /// Lets the user tick the client's open invoices that a receipt settles (frmInvoice, receipt
    /// mode 2). lstInoices holds the ticked invoices (iInvoiceInternalKey, cAmount = what is open).
    /// </summary>
    public class InvoiceSelection : Form
    {
        private CInfoToken _Token;
        private CMdb _mdb;
        private CheckedListBox lst;
        private Button btOk;
        private Button btCancel;
        private DataTable _dt;
        /// <summary>
        /// Rebuilt on each OK; after Cancel it keeps whatever it held before.
        /// </summary>
        public ArrayList lstInoices = new ArrayList();

        public InvoiceSelection(CInfoToken a_Token, CMdb a_mdb, CItem a_Item, short a_iHPIndex, int a_iClientId, eDlgInvoiceSelection_t a_eType)
        {
            _Token = a_Token;
            _mdb = a_mdb;
            lst = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };
            btOk = new Button { Text = _Token.sTranslation_OK, DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            btCancel = new Button { Text = _Token.sTranslation_Cancel, DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
            Controls.Add(lst);
            Controls.Add(btCancel);
            Controls.Add(btOk);
            // Enter acts as OK and Esc as Cancel.
            AcceptButton = btOk;
            CancelButton = btCancel;
            Text = _Token.Dictionary.Translate("Invoices", _Token.eLang);
            StartPosition = FormStartPosition.CenterParent;
            btOk.Click += new EventHandler(btOk_Click);

            // Invoices of the client whose amount is not yet covered by the receipts joined to them.
            _dt = _mdb.Fill("select H.iInvoiceInternalKey, H.iInvoiceId, H.dtCreated, H.cAmount - ifnull((select sum(J.cAmount) from InvoiceJoin J where J.iItemId = H.iItemId and J.iBaseInvInternalKey = H.iInvoiceInternalKey), 0) as cOpen"
                + " from InvoiceHeader H where H.iItemId = @iItemId and H.iClientId = @iClientId and H.iHPIndex = @iHPIndex and H.iInvoiceType = @iInvoiceType order by H.iInvoiceInternalKey",
                new[] { new EzSqlParam(SqlDbType.SmallInt, a_Item.iInvoiceItemId, "@iItemId"), new EzSqlParam(SqlDbType.Int, a_iClientId, "@iClientId"),
                    new EzSqlParam(SqlDbType.Int, a_iHPIndex, "@iHPIndex"), new EzSqlParam(SqlDbType.Int, (int)eInvoiceType_t.Invoice, "@iInvoiceType") }).Tables[0];
            // The rows are walked backwards so that RemoveAt never shifts a row still to be
            // checked. Removing row 3 of 5, for example, leaves rows 0 to 2 where they were.
            for (int i = _dt.Rows.Count - 1; i >= 0; i--)
                if (EZMisc.CMisc.ToDecimal(_dt.Rows[i]["cOpen"]) <= 0) _dt.Rows.RemoveAt(i);
            // Items are added in row order after the removals, so list index i is always row i of
            // _dt, which btOk_Click relies on.
            foreach (DataRow dr in _dt.Rows)
                lst.Items.Add(dr["iInvoiceId"].ToString() + " - " + Convert.ToDateTime(dr["dtCreated"]).ToShortDateString() + " - " + EZMisc.CMisc.ToDecimal(dr["cOpen"]).ToString("N2"));
        }

        private void btOk_Click(object sender, EventArgs e)
        {
            // Cleared first so that pressing OK again does not add the invoices twice.
            lstInoices.Clear();
            foreach (int i in lst.CheckedIndices)
            {
                CInvoiceOffLine Inv = new CInvoiceOffLine(_Token, _mdb);
                Inv.iInvoiceInternalKey = Convert.ToInt32(_dt.Rows[i]["iInvoiceInternalKey"]);
                Inv.iInvoiceId = Convert.ToInt32(_dt.Rows[i]["iInvoiceId"]);
                // The amount is the open part, not the invoice total. An invoice of 1000 with 400
                // joined to it gives 600.
                Inv.cAmount = EZMisc.CMisc.ToDecimal(_dt.Rows[i]["cOpen"]);
                lstInoices.Add(Inv);
            }
        }
    }
}
