/*
 * Edits one client in a form of labelled text boxes and saves it. The constructor loads an
 * existing client when the id is positive, else starts a blank one for the item. Update copies the
 * trimmed boxes into the client and saves it, locally when off line or through the web service
 * when on line. It closes with OK only when a positive id comes back, which iClientId then
 * exposes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using EldeTro;
using EZdb;
using EZMisc;
using CalvoNix;

namespace GarbeZa
{
    /// <summary>
    /// Edits a client of an item (iClientId 0 = a new client): name, phones, e-mail, address, id number and
    /// remark. Update writes it (locally when off line, else through the central server, then replicates)
    /// and closes with OK; iClientId is then the client's id.
    /// </summary>
    public class frmEdtClient : Form
    {
        private CInfoToken _Token;
        private CMdb _mdb;
        private EZdb.CClient _Client;
        private TextBox tbsFullName, tbsTel1, tbsTel2, tbsEmailAdd, tbsAddress, tbsID, tbsRemark;

        public frmEdtClient(short a_iItemId, int a_iClientId, CInfoToken a_Token, CMdb a_mdb)
        {
            _Token = a_Token;
            _mdb = a_mdb;
            _Client = new EZdb.CClient(a_mdb);
            _Client.iItemId = a_iItemId;
            // An id of 0 or less skips the load, so the client is new with only iItemId set.
            if (a_iClientId > 0) _Client.Fill(new CDBInterface(a_mdb), a_iItemId, a_iClientId);
            // Two columns, so each AddField call fills one row with a label and its box.
            TableLayoutPanel tbl = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, Padding = new Padding(8) };
            tbsFullName = AddField(tbl, "FullName", _Client.sFullName);
            tbsTel1 = AddField(tbl, "Tel", _Client.sTel1);
            tbsTel2 = AddField(tbl, "Tel2", _Client.sTel2);
            tbsEmailAdd = AddField(tbl, "Email", _Client.sEmailAdd);
            tbsAddress = AddField(tbl, "Address", _Client.sAddress);
            tbsID = AddField(tbl, "ID", _Client.sID);
            tbsRemark = AddField(tbl, "Remark", _Client.sRemark);
            FlowLayoutPanel pnl = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36 };
            Button btUpdate = new Button { Text = a_mdb.Translate("Update", a_Token.eLang) };
            btUpdate.Click += (s, e) => bt_Click("btUpdate");
            // The Cancel button's DialogResult and CancelButton close the form with Cancel, by
            // click or Escape, without running bt_Click.
            Button btCancel = new Button { Text = a_Token.sTranslation_Cancel, DialogResult = DialogResult.Cancel };
            pnl.Controls.AddRange(new Control[] { btUpdate, btCancel });
            CancelButton = btCancel;
            Controls.Add(tbl);
            Controls.Add(pnl);
            Text = a_mdb.Translate("Customer Details", a_Token.eLang);
            ClientSize = new Size(420, 300);
            StartPosition = FormStartPosition.CenterParent;
            if (a_Token.eLang == eLang_t.Heb)
            {
                RightToLeft = RightToLeft.Yes;
                RightToLeftLayout = true;
            }
        }

        private TextBox AddField(TableLayoutPanel tbl, string sLabel, string sValue)
        {
            TextBox tb = new TextBox { Text = sValue, Width = 280 };
            // The label shows the translation of the key passed in sLabel.
            tbl.Controls.Add(new Label { Text = _mdb.Translate(sLabel, _Token.eLang), AutoSize = true });
            tbl.Controls.Add(tb);
            return tb;
        }

        public int iClientId { get { return _Client.iClientId; } }

        public void bt_Click(string sId)
        {
            // An empty or blank full name makes Update do nothing.
            if (sId != "btUpdate" || tbsFullName.Text.Trim().Length == 0) return;
            _Client.sFullName = tbsFullName.Text.Trim();
            _Client.sTel1 = tbsTel1.Text.Trim();
            _Client.sTel2 = tbsTel2.Text.Trim();
            _Client.sEmailAdd = tbsEmailAdd.Text.Trim();
            _Client.sAddress = tbsAddress.Text.Trim();
            _Client.sID = tbsID.Text.Trim();
            _Client.sRemark = tbsRemark.Text.Trim();
            if (_Token.eAppMode == AppMode.OffLine)
            {
                // The returned id becomes the client's id; a value of 0 or less is treated as a
                // failure below.
                _Client.iClientId = _mdb.InsUpdClient1(_Client);
            }
            else
            {
                _Client.iClientId = new CWebService(_Token).InsUpdClientDetails(_Client.iItemId, _Client);
                // On line, replication runs after the save.
                CDoRepl.ReplOnDiferentThread(_Token);
            }
            // A failed save shows an error and leaves the form open with the entered values.
            if (_Client.iClientId > 0) DialogResult = DialogResult.OK;
            else CMsg.Show(this, _Token, _mdb.Translate("Error", _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }
    }
}
