/*
 * Builds a checklist of every column an editable report can show and saves the checked subset as
 * that report's long parameter. The constructor checks the columns found in the saved parameter,
 * or the report's defaults when nothing is saved. OK rebuilds the subset by walking the full
 * column set in the same order used to fill the list, so item index i always refers to the i-th
 * column. AllCols is the defaults followed by a report-specific tail, so the defaults lead the
 * list.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using EldeTro;
using EZdb;
using EZMisc;
using MidaLia.MyClasses;

namespace MidaLia.Forms
{
    /// <summary>
    /// The choice of the columns of an editable report (RptOrders_Edt, RptRoomingList_Edt,
    /// RptExtrasList_Edt, DailyRpt_Edt): its columns checked or not; OK keeps the checked ones as
    /// the report's long parameter. GetDefaultCols gives the columns a report shows before any choice.
    /// </summary>
    public class ColsSelection : Form
    {
        private CInfoToken _Token;
        private CMdb _mdb;
        private string _sRpt;
        private CheckedListBox lstCols;
        private CRptCols _AllCols;

        public ColsSelection(CInfoToken Token, CMdb mdb, string sRpt)
        {
            _Token = Token;
            _mdb = mdb;
            _sRpt = sRpt;
            _AllCols = AllCols(sRpt);
            CRptCols Chosen = new CRptCols();
            string sCols = mdb.GetParamLong(Token.iItemId, sRpt);
            // A saved choice replaces the defaults entirely, even when it holds fewer columns;
            // only a missing or empty parameter falls back to GetDefaultCols.
            if (sCols != null && sCols.Length > 0) Chosen.FromString(sCols); else Chosen = GetDefaultCols(sRpt);
            lstCols = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };
            foreach (CRptCol Col in _AllCols.lstColls.Values)
            {
                // Each item shows the translated column name, and it is checked when the chosen
                // set holds the same column name, whatever its table.
                lstCols.Items.Add(mdb.Translate(Col.sCol, Token.eLang), Chosen.lstColls.ContainsKey(Col.sCol));
            }
            Button btOK = new Button { Text = mdb.Translate("OK", Token.eLang), Dock = DockStyle.Bottom, Height = 32 };
            btOK.Click += btOK_Click;
            Controls.Add(lstCols);
            Controls.Add(btOK);
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(300, 420);
            Text = mdb.Translate(sRpt, Token.eLang);
            if (Token.eLang == eLang_t.Heb)
            {
                RightToLeft = RightToLeft.Yes;
                RightToLeftLayout = true;
            }
        }

        private void btOK_Click(object sender, EventArgs e)
        {
            CRptCols Chosen = new CRptCols();
            int i = 0;
            foreach (CRptCol Col in _AllCols.lstColls.Values)
            {
                // Index i advances for every column, checked or not, which keeps it aligned with
                // the list items; each kept column carries its table, name and bMetaDataCode flag
                // unchanged.
                if (lstCols.GetItemChecked(i++)) Chosen.Add(Col.sTbl, Col.sCol, Col.bMetaDataCode);
            }
            // Overwrites the report's saved choice with the checked columns only.
            _mdb.SetParamLong(_Token.iItemId, _sRpt, Chosen.ToString());
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>The columns the report shows when none were chosen.</summary>
        public CRptCols GetDefaultCols(string sRpt)
        {
            CRptCols Cols = new CRptCols();
            // Any other report name returns an empty set, so the dialog then lists no columns.
            switch (sRpt)
            {
                case "RptOrders_Edt":
                    Cols.Add("O", "dtStart", false); Cols.Add("O", "dtCheckOut", false); Cols.Add("O", "iNights", false);
                    Cols.Add("C", "sFullName", false); Cols.Add("C", "sTel1", false); Cols.Add("O", "iPersons", false);
                    Cols.Add("O", "cPrice", false); Cols.Add("O", "cDeposit", false);
                    break;
                case "RptRoomingList_Edt":
                    Cols.Add("R", "iRoomId", true); Cols.Add("C", "sFullName", false); Cols.Add("R", "dtStart", false);
                    Cols.Add("R", "iNights", false); Cols.Add("R", "dtCheckOut", false); Cols.Add("R", "iBoardBase", true);
                    Cols.Add("O", "sRemark", false);
                    break;
                case "RptExtrasList_Edt":
                    Cols.Add("T", "dtValue000", false); Cols.Add("T", "iExtraId", true); Cols.Add("T", "iQty", false);
                    Cols.Add("T", "cPrice", false); Cols.Add("C", "sFullName", false);
                    break;
                // AllCols adds nothing for DailyRpt_Edt, so its list holds exactly these nine
                // columns, all checked until a choice is saved.
                case "DailyRpt_Edt":
                    Cols.Add("D", "iCheckInToday", false); Cols.Add("D", "iCheckout today", false); Cols.Add("D", "iStay", false);
                    Cols.Add("D", "iFreeRooms", false); Cols.Add("D", "iPeopleOnSite", false); Cols.Add("D", "iDailyServicies", false);
                    Cols.Add("D", "iNoticesForToday", false); Cols.Add("D", "iRoomMaintenance", false); Cols.Add("D", "iRemark", false);
                    break;
            }
            return Cols;
        }

        /// <summary>Every column the report can show: its defaults and the further ones its query knows.</summary>
        private CRptCols AllCols(string sRpt)
        {
            // Starting from the defaults puts them first in the list: for example,
            // RptExtrasList_Edt lists its five defaults, then iQty_Childs, cCost, iDeptId and
            // sTel1, nine columns in all.
            CRptCols Cols = GetDefaultCols(sRpt);
            switch (sRpt)
            {
                case "RptOrders_Edt":
                    Cols.Add("O", "iAdults", false); Cols.Add("O", "iChilds", false); Cols.Add("O", "iInfants", false);
                    Cols.Add("O", "iRooms", false); Cols.Add("O", "iBoardBase", true); Cols.Add("O", "iStatus", true);
                    Cols.Add("O", "bMarkPaid", false); Cols.Add("O", "iAgentId", true); Cols.Add("O", "iSalesSegment", true);
                    Cols.Add("C", "sEmailAdd", false);
                    break;
                case "RptRoomingList_Edt":
                    Cols.Add("R", "iSubItemId", true); Cols.Add("R", "sRoomRemark", false); Cols.Add("O", "iStatus", true);
                    Cols.Add("C", "sTel1", false); Cols.Add("C", "iCountry", false);
                    break;
                case "RptExtrasList_Edt":
                    Cols.Add("T", "iQty_Childs", false); Cols.Add("T", "cCost", false); Cols.Add("T", "iDeptId", true);
                    Cols.Add("C", "sTel1", false);
                    break;
            }
            return Cols;
        }
    }
}
