/*
 * Edits the reservation form's term texts, which are stored as long parameters of the item. It
 * builds a scrolling panel of iSlots header and lines box pairs plus a bottom line, each filled
 * from the stored value or left empty. OK writes every box back, whether or not it changed. Online
 * it writes through one CWebService and then starts replication; otherwise it writes to the local
 * database. Parameter names count slots from 0 while the captions count from 1.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using EldeTro;
using EZdb;

namespace MidaLia
{
    /// <summary>
    /// The terms printed on the reservation form (ReservationForm.xsl): numbered slots of a header and
    /// its lines (params ResForm_sTermHeader_n, ResForm_sTermLines_n) and the bottom line
    /// (ResForm_BottomLine), in the station's language. On a first run (bAllSlots false) only the first
    /// slot is asked; from the menu all ten. OK stores them through the central server on line, else
    /// in the local database.
    /// </summary>
    public class frmReservationForm_Settings : Form
    {
        private CSettings _Settings;
        private TextBox[] aHeaders;
        private TextBox[] aLines;
        private TextBox tbBottomLine;

        public frmReservationForm_Settings(CSettings Settings, bool bAllSlots)
        {
            _Settings = Settings;
            CLoginText t = new CLoginText(Settings);
            // The first-run form asks only slot 0, so writing it leaves slots 1 to 9 as stored.
            int iSlots = bAllSlots ? 10 : 1;
            aHeaders = new TextBox[iSlots];
            aLines = new TextBox[iSlots];
            Panel pnl = new Panel { Dock = DockStyle.Fill, AutoScroll = true };
            // Each slot takes 106 pixels (28 for the header, 78 for the lines). Ten slots end at y
            // 1068, so the height is capped at 600 and the panel scrolls; one slot ends at 114,
            // giving a height of 194.
            int y = 8;
            for (int i = 0; i < iSlots; i++)
            {
                pnl.Controls.Add(new Label { Text = t.Get("Header") + " " + (i + 1), Location = new Point(8, y + 3), Width = 110 });
                // The caption "Header 1" edits ResForm_sTermHeader_0.
                aHeaders[i] = new TextBox { Location = new Point(120, y), Width = 420, Text = Get("ResForm_sTermHeader_" + i) };
                pnl.Controls.Add(aHeaders[i]);
                y += 28;
                aLines[i] = new TextBox { Location = new Point(120, y), Size = new Size(420, 70), Multiline = true, ScrollBars = ScrollBars.Vertical, Text = Get("ResForm_sTermLines_" + i) };
                pnl.Controls.Add(aLines[i]);
                y += 78;
            }
            pnl.Controls.Add(new Label { Text = t.Get("Bottom line"), Location = new Point(8, y + 3), Width = 110 });
            tbBottomLine = new TextBox { Location = new Point(120, y), Width = 420, Text = Get("ResForm_BottomLine") };
            pnl.Controls.Add(tbBottomLine);
            Button btOK = new Button { Text = t.Get("OK"), Dock = DockStyle.Bottom, Height = 32 };
            btOK.Click += btOK_Click;
            // The OK button is added after the panel, so it docks first at the bottom and the Fill
            // panel keeps the rest.
            Controls.Add(pnl);
            Controls.Add(btOK);
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(570, Math.Min(600, y + 80));
            Text = t.Get("ResFormSettings");
            if (Settings.Token.eLang == eLang_t.Heb)
            {
                RightToLeft = RightToLeft.Yes;
                RightToLeftLayout = true;
            }
        }

        /// <summary>
        /// A missing parameter reads as "", so no box gets a null Text.
        /// </summary>
        private string Get(string sName)
        {
            return _Settings.mdb.GetParamLong(_Settings.Token.iItemId, sName) ?? "";
        }

        /// <summary>
        /// The server call also carries the station's language as a short; the local SetParamLong
        /// takes only item, name and value.
        /// </summary>
        private void Set(CWebService Service, string sName, string sValue)
        {
            if (Service != null)
                Service.InsUpdItemParamLong(_Settings.Token.iItemId, Convert.ToInt16(_Settings.Token.iLang), sName, sValue);
            else
                _Settings.mdb.SetParamLong(_Settings.Token.iItemId, sName, sValue);
        }

        private void btOK_Click(object sender, EventArgs e)
        {
            // One service object serves every write of this click; null selects the local path in
            // Set.
            CWebService Service = _Settings.Token.eAppMode == AppMode.OnLine ? new CWebService(_Settings.Token) : null;
            // All slots are written even when unchanged, so an emptied box stores "" rather than
            // removing the parameter.
            for (int i = 0; i < aHeaders.Length; i++)
            {
                Set(Service, "ResForm_sTermHeader_" + i, aHeaders[i].Text);
                Set(Service, "ResForm_sTermLines_" + i, aLines[i].Text);
            }
            Set(Service, "ResForm_BottomLine", tbBottomLine.Text);
            // Replication starts once, after all writes, and only in on-line mode.
            if (Service != null) CDoRepl.ReplOnDiferentThread(_Settings.Token);
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
