/*
 * Offers three languages in a list; OK or a double-click saves the selected language's numeric
 * value as the iLang parameter and closes the dialog.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using EldeTro;

namespace MidaLia
{
    /// <summary>
    /// Asks the language of the program (on the first run, and from Form1's hidden spot). OK keeps the
    /// choice in eLang and stores it as the iLang parameter.
    /// </summary>
    public class Language_Select : Form
    {
        private CSettings _Settings;
        private ListBox lstLang;
        /// <summary>
        /// aLangs and aNames are parallel arrays: the list item at index i is shown as aNames[i]
        /// and stands for aLangs[i].
        /// </summary>
        private static readonly eLang_t[] aLangs = { eLang_t.Heb, eLang_t.Esh, eLang_t.Russian };
        private static readonly string[] aNames = { "עברית", "English", "Русский" };

        public Language_Select(CSettings Settings)
        {
            _Settings = Settings;
            lstLang = new ListBox { Dock = DockStyle.Fill, Font = new Font(Font.FontFamily, 14F), IntegralHeight = false };
            lstLang.Items.AddRange(aNames);
            // A language outside the three gives IndexOf -1, which Math.Max turns into 0, so the
            // first entry, Hebrew, is selected.
            lstLang.SelectedIndex = Math.Max(0, Array.IndexOf(aLangs, Settings.Token.eLang));
            lstLang.DoubleClick += delegate { btOK_Click(null, null); };
            Button btOK = new Button { Text = "OK", Dock = DockStyle.Bottom, Height = 32 };
            btOK.Click += btOK_Click;
            Controls.Add(lstLang);
            Controls.Add(btOK);
            AcceptButton = btOK;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(260, 160);
            Text = "MidaLia";
        }

        public eLang_t eLang
        {
            // When nothing is selected the getter still answers Hebrew, which matches the index 0
            // fallback used when selecting.
            get { return lstLang.SelectedIndex < 0 ? eLang_t.Heb : aLangs[lstLang.SelectedIndex]; }
            set { lstLang.SelectedIndex = Math.Max(0, Array.IndexOf(aLangs, value)); }
        }

        private void btOK_Click(object sender, EventArgs e)
        {
            // The language is stored as the enum's integer value, written as text.
            _Settings.mdb.SetParam("iLang", ((int)eLang).ToString());
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
