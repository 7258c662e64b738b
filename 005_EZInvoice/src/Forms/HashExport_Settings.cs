/*
 * Shows a fixed list of named parameters of the current invoice item in a two-column grid. The
 * name column is read-only and the value column is editable, and each value is prefilled from the
 * local parameter store. On OK, each row whose value differs from what the store holds at that
 * moment is written back. When the application runs on line, the row goes to the web service first
 * and then to the local store. Unchanged rows cause no writes.
 */
using System;
using System.Windows.Forms;
using EZdb;
using EZMisc;

namespace EZInvoice.Forms
{
    /// <summary>
    /// Settings of the bookkeeping export (the invoice item's params that
    /// GalvaRix.HashExport.CBookKeepingExportParams.InitParams reads): one row per setting, saved
    /// on OK (also on the server when on line).
    /// </summary>
    public class HashExport_Settings : Form
    {
        /// <summary>
        /// The array order is the row order of the grid. btOk_Click reads each name back from its
        /// row, not from this array. A duplicated name would give two rows, and when their values
        /// differ the later row's value is the one left stored.
        /// </summary>
        private static readonly string[] aParams = {
            "HashAcc_0", "HashAcc_1", "HashAcc_2", "HashAcc_3", "sAccIncome_MustVat", "sAccIncome_NoNeedVat", "bHashExportProfitCenter", "bMustUseProfitCenter",
            "MOVEIN_Encoding", "HESHIN_Encoding", "bReverseHeb", "bSapareateValueDate_OnCCPayments", "bRef2_sCheckNo", "bRef2_DepositNo", "bRef2_iOrderId", "bRef3_iRoomId",
            "bAccMain_NoVat", "bHashDos", "bHashReductionByAccs", "bDosYomanZar", "bBosaNova", "bOne", "bNextERP", "bExportClientsList", "bHashOneInvLine", "bArdani",
            "bHash_AllVatInOneLine", "bHash_KupaAccAsClientAcc", "bHash_Eshkol", "sHash_sCompanyCode", "bIgnoreReciepts", "bHash_TreatdtValueAsdtDoc", "bdtValueByCreditCompany",
            "sCreditCompany_PaymentFormat", "bHash_Export_MoveinX_csv", "bExportBankDeposits", "HashMoveType_0", "HashMoveType_1", "HashMoveType_2", "HashMoveType_3",
            "HashExp_iClientId_Add", "bOpenAccForCompanies", "BankAcc_0_0" };
        private CInfoToken _Token;
        private CMdb _mdb;
        private DataGridView grd;

        public HashExport_Settings(CInfoToken a_Token, CMdb a_mdb)
        {
            _Token = a_Token;
            _mdb = a_mdb;
            Text = _Token.Dictionary.Translate("HashExport", _Token.eLang);
            Width = 500;
            Height = 600;
            // With no new-row line, every row in grd.Rows carries a name in cell 0, which
            // btOk_Click relies on when it calls ToString on that cell.
            grd = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false, AllowUserToDeleteRows = false };
            grd.Columns.Add("sParam", _Token.Dictionary.Translate("Param", _Token.eLang));
            grd.Columns.Add("sValue", _Token.Dictionary.Translate("Value", _Token.eLang));
            grd.Columns[0].ReadOnly = true;
            grd.Columns[0].Width = 220;
            grd.Columns[1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            foreach (string sParam in aParams)
                grd.Rows.Add(sParam, _mdb.GetParam(_Token.iInvoiceItemId, sParam) ?? "");
            // With DialogResult set, the same click that runs btOk_Click also ends a modal dialog.
            Button btOk = new Button { Text = _Token.sTranslation_OK, Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            btOk.Click += new EventHandler(btOk_Click);
            // The Fill grid is added before the Bottom button, so the button takes its strip first
            // when docking and the grid fills what remains.
            Controls.Add(grd);
            Controls.Add(btOk);
        }

        private void btOk_Click(object sender, EventArgs e)
        {
            // The service object is made once per save and only on line; off line the changes are
            // stored locally only.
            CWebService Service = _Token.eAppMode == EldeTro.AppMode.OnLine ? new CWebService(_Token) : null;
            foreach (DataGridViewRow r in grd.Rows)
            {
                string sParam = r.Cells[0].Value.ToString();
                // A cell the user emptied can hold null, which is treated as an empty string.
                string sValue = r.Cells[1].Value == null ? "" : r.Cells[1].Value.ToString();
                // The stored value is re-read for each row, so a row equal to what is stored now
                // is skipped.
                if (sValue == (_mdb.GetParam(_Token.iInvoiceItemId, sParam) ?? ""))
                    continue;
                // For each changed row the server is updated before the local store.
                if (Service != null) Service.InsUpdItemParam(_Token.iInvoiceItemId, sParam, sValue);
                _mdb.SetParam(_Token.iInvoiceItemId, sParam, sValue);
            }
        }
    }
}
