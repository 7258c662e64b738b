/*
 * Edits one Adds line of a reservation in a small dialog placed at the caller's screen point. The
 * constructor reads the line, with its extra's description, from the local database. It then asks
 * CDBInterface for the line's meal timing rows and looks for the one dated on the given day. That
 * match decides both the layout (a second box for children) and which branch Save takes. OK goes
 * through bt_Click to Save, which either rewrites every timing row of the line or updates the
 * line's quantity and price, through the web service when online and by SQL on Adds otherwise.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using EldeTro;
using EZdb;
using EZMisc;

namespace GarbeZa.Forms
{
    /// <summary>
    /// Changes the quantity of one extras line of a reservation (Adds, iAddsLineId), shown at x, y.
    /// A meal with a timing on dtDate changes that day's adults and children; any other line its
    /// quantity, the line's price following at its unit price. OK saves.
    /// </summary>
    public class DlgChangeExtra : Form
    {
        private CInfoToken _Token;
        private CMdb _mdb;
        private CDBInterface _DBInterface;
        private CWebService _Service;
        private short _iItemId;
        private int _iAddsLineId;
        private DateTime _dtDate;
        private DataRow _drAdds;
        private DataSet _dsMeals;
        /// <summary>
        /// Index in _dsMeals of the timing row for _dtDate; -1 means the line is edited as a plain
        /// quantity.
        /// </summary>
        private int _iMealsRow = -1;

        private Label lblDesc;
        private NumericUpDown nudQty;
        private NumericUpDown nudChilds;
        private Button btOK;
        private Button btCancel;

        public DlgChangeExtra(CInfoToken a_Token, CMdb a_mdb, int x, int y, short a_iItemId, int a_iAddsLineId, DateTime a_dtDate)
        {
            _Token = a_Token;
            _mdb = a_mdb;
            _iItemId = a_iItemId;
            _iAddsLineId = a_iAddsLineId;
            // Only the date part is kept, so it compares equal to the timing rows' dates, which
            // are cut to their date the same way in the search below.
            _dtDate = a_dtDate.Date;
            // Online, the data interface and the quantity update go through the web service;
            // offline _Service stays null and Save falls back to SQL on Adds.
            if (_Token.eAppMode == AppMode.OnLine)
                _Service = new CWebService(_Token);
            _DBInterface = new CDBInterface(_mdb, _Service, _Token.Cache);

            // The left join still loads an Adds line whose extra has no price-list row, with an
            // empty description. No row at all leaves _drAdds null: the dialog opens empty and OK
            // only shows the error.
            DataSet ds = _mdb.Fill("select A.*, ifnull(E.sDesc, '') as sExtraDesc from Adds A left join ItemExtrasPriceList E on E.iItemId = A.iItemId and E.iExtraId = A.iExtraId where A.iItemId = @iItemId and A.iLineId = @iLineId",
                new EzSqlParam[] { new EzSqlParam(SqlDbType.Int, _iItemId, "@iItemId"), new EzSqlParam(SqlDbType.Int, _iAddsLineId, "@iLineId") });
            if (ds.Tables[0].Rows.Count > 0)
                _drAdds = ds.Tables[0].Rows[0];
            _dsMeals = _DBInterface.dsAddsMealsTiming(_iItemId, _iAddsLineId);
            // The loop does not stop on a match, so if two timing rows share the day, the later
            // index is the one edited.
            for (int i = 0; i < _dsMeals.Tables[0].Rows.Count; i++)
            {
                if (Convert.ToDateTime(_dsMeals.Tables[0].Rows[i]["dtDate"]).Date == _dtDate)
                    _iMealsRow = i;
            }

            lblDesc = new Label { Location = new Point(10, 10), Size = new Size(260, 24), Font = new Font(Font.FontFamily, 11F) };
            nudQty = new NumericUpDown { Location = new Point(10, 44), Size = new Size(120, 30), Maximum = 999, Font = new Font(Font.FontFamily, 12F) };
            // The children box is shown only for a meal timed on this day; otherwise iChilds stays
            // 0 and nothing reads it.
            nudChilds = new NumericUpDown { Location = new Point(150, 44), Size = new Size(120, 30), Maximum = 999, Font = new Font(Font.FontFamily, 12F), Visible = _iMealsRow > -1 };
            btOK = new Button { Location = new Point(10, 90), Size = new Size(120, 50), Text = _Token.sTranslation_OK };
            btCancel = new Button { Location = new Point(150, 90), Size = new Size(120, 50), Text = _Token.sTranslation_Cancel };
            btOK.Click += (s, e) => bt_Click("btOK");
            btCancel.Click += (s, e) => bt_Click("btCancel");
            Controls.AddRange(new Control[] { lblDesc, nudQty, nudChilds, btOK, btCancel });
            ClientSize = new Size(280, 150);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.Manual;
            Location = new Point(x, y);
            if (a_Token.eLang == eLang_t.Heb)
            {
                RightToLeft = RightToLeft.Yes;
                RightToLeftLayout = true;
            }

            if (_drAdds != null)
            {
                lblDesc.Text = _drAdds["sExtraDesc"].ToString();
                if (_iMealsRow > -1)
                {
                    lblDesc.Text += " " + _dtDate.ToShortDateString();
                    // Stored counts must fall within the boxes' range of 0 to 999 for these
                    // assignments to hold.
                    nudQty.Value = Convert.ToDecimal(_dsMeals.Tables[0].Rows[_iMealsRow]["iAdults"]);
                    nudChilds.Value = Convert.ToDecimal(_dsMeals.Tables[0].Rows[_iMealsRow]["iChilds"]);
                }
                else
                {
                    nudQty.Value = Convert.ToDecimal(_drAdds["iQty"]);
                }
            }
            // The title repeats the label, with the date included for a meal.
            Text = lblDesc.Text;
        }

        /// <summary>The quantity (or the day's adults) and, for a meal, the day's children.</summary>
        public int iQty { get { return Convert.ToInt32(nudQty.Value); } set { nudQty.Value = value; } }
        public int iChilds { get { return Convert.ToInt32(nudChilds.Value); } set { nudChilds.Value = value; } }

        /// <summary>
        /// Keyed by a string id like the page-driven dialogs; only "btOK" saves, and any other id
        /// cancels.
        /// </summary>
        public void bt_Click(string sId)
        {
            if (sId == "btOK")
            {
                // A failed save shows a stored error message and keeps the dialog open, so the
                // user can retry or cancel.
                if (_drAdds == null || !Save())
                {
                    CalvoNix.CMsg.Show(_Token, _mdb.Msg(12, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                DialogResult = DialogResult.OK;
            }
            else
            {
                DialogResult = DialogResult.Cancel;
            }
        }

        /// <summary>
        /// Returns true only when every write it makes succeeded.
        /// </summary>
        private bool Save()
        {
            if (_iMealsRow > -1)
            {
                // The whole timing of the line is written back, this day with its new counts.
                bool bOk = true;
                // bOk in the loop condition stops at the first failed write; rows written before
                // it stay written. Each row is passed with its index i.
                for (int i = 0; bOk && i < _dsMeals.Tables[0].Rows.Count; i++)
                {
                    DataRow dr = _dsMeals.Tables[0].Rows[i];
                    GalvaRix.CMealTimingLine L = new GalvaRix.CMealTimingLine();
                    L.iItemId = _iItemId;
                    L.iAddsLineId = _iAddsLineId;
                    L.dtDate = Convert.ToDateTime(dr["dtDate"]);
                    // Only the row at _iMealsRow takes the dialog's counts; other days are written
                    // back with their stored adults and children. A null seat or extra type
                    // becomes 0.
                    L.iAdults = Convert.ToInt16(i == _iMealsRow ? iQty : Convert.ToInt32(dr["iAdults"]));
                    L.iChilds = Convert.ToInt16(i == _iMealsRow ? iChilds : Convert.ToInt32(dr["iChilds"]));
                    L.iSeat = Convert.ToInt16(dr["iSeat"] is DBNull ? 0 : dr["iSeat"]);
                    L.eExtraType = (RalteRia.Data.Types.eExtraType_t)Convert.ToInt32(dr["iExtraType"] is DBNull ? 0 : dr["iExtraType"]);
                    bOk = _DBInterface.InsUpdAddsMealsTiming(L, i);
                }
                return bOk;
            }

            // Example: 3 units at a unit price of 45.00 give cAdds 135.00; a null unit price makes
            // the line cost 0.
            decimal cUnitPrice = Convert.ToDecimal(_drAdds["cUnitPrice"] is DBNull ? 0 : _drAdds["cUnitPrice"]);
            decimal cAdds = iQty * cUnitPrice;
            if (_Service != null)
            {
                DataRow d = _drAdds;
                // Small readers over the Adds row: a null int or decimal column becomes 0 and a
                // null flag false, so every stored field can be passed back as it is.
                Func<string, int> I = c => d[c] is DBNull ? 0 : Convert.ToInt32(d[c]);
                Func<string, decimal> C = c => d[c] is DBNull ? 0 : Convert.ToDecimal(d[c]);
                Func<string, bool> B = c => !(d[c] is DBNull) && Convert.ToBoolean(d[c]);
                // The journal-voucher flag is a bit of the token's license type.
                bool bIsJournalVoucher = (_Token.iLicenseType & Convert.ToInt32(eLicenseType_t.iJournalVoucher)) > 0;
                // Only the quantity and the derived price change. iQty and cUnitPrice fill both
                // quantity/price pairs, and every other argument comes from the row itself; a
                // result above 0 counts as success.
                return _Service.InsUpdResExtra(_Token.iCurrUserId, _iItemId, 2, bIsJournalVoucher, I("iOrderId"), (eOrderLineType_t)I("iLineType"), I("iResLineId"), I("iReservationLineId"),
                    I("iExtraId"), _iAddsLineId, d["sAdds"].ToString(), cAdds, C("cMidaliaCommission"), iQty, cUnitPrice, C("cDiscount"), I("iLineStatus"),
                    iQty, cUnitPrice, 0, 0, (short)I("iDebitType"), I("iCurrency"), d["dtValue"] is DBNull ? DateTime.MinValue : Convert.ToDateTime(d["dtValue"]), d["sRemark"].ToString(),
                    B("bCoupon"), I("iCouponItemId"), I("iCouponId"), d["sCouponNo"].ToString(), false, B("bIsPackageHeader"), I("iPackageId"), I("iPackageParentLineId"),
                    I("iSubItemId"), I("iRoomId"), I("iPriceCategory"), I("iClientId"), I("iChildIndex")) > 0;
            }
            // Offline, the whole quantity becomes adults (iQty_Adult = iQty, iQty_Child = 0), and
            // dtUpdate and dtRepl both get the local time; ExecuteSQL's result is the save's
            // result.
            return _mdb.ExecuteSQL("update Adds set iQty = @iQty, iQty_Adult = @iQty, iQty_Child = 0, cAdds = @cAdds, dtUpdate = @dtNow, dtRepl = @dtNow, iUpdateBy = @iUpdateBy where iItemId = @iItemId and iLineId = @iLineId",
                new EzSqlParam[] { new EzSqlParam(SqlDbType.Int, iQty, "@iQty"), new EzSqlParam(SqlDbType.Money, cAdds, "@cAdds"), new EzSqlParam(SqlDbType.DateTime, DateTime.Now, "@dtNow"),
                                   new EzSqlParam(SqlDbType.Int, _Token.iCurrUserId, "@iUpdateBy"), new EzSqlParam(SqlDbType.Int, _iItemId, "@iItemId"), new EzSqlParam(SqlDbType.Int, _iAddsLineId, "@iLineId") });
        }
    }
}
