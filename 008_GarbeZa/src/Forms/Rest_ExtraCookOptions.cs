/*
 * Edits a list of text options and a multi-selection flag held in a CCookOptions object, exchanged
 * with callers as a string through sValues. The setter only parses the string; rows appear when
 * the form is shown, so sValues must be set before showing the form. LoadData then builds one
 * bordered text-box row per non-empty option and two empty rows after them. Leaving any row's text
 * box adds the two rows below it, so there is always spare room to type. Reading sValues walks the
 * rows by index and serializes the non-empty texts.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using EldeTro;
using EZMisc;

namespace GarbeZa.Forms
{
    public partial class Rest_ExtraCookOptions : Form
    {
        private CInfoToken _Token;
        private EZdb.CMdb _mdb;
        /// <summary>
        /// Vertical gap in pixels between consecutive rows.
        /// </summary>
        private int iMargin = 2;
        private CCookOptions _CookOptions = new CCookOptions();

        public Rest_ExtraCookOptions(CInfoToken a_Token, EZdb.CMdb a_mdb)
        {
            InitializeComponent();
            _Token = a_Token;
            _mdb = a_mdb;
        }

        /// <summary>
        /// Getting the value rebuilds the option list from the current text boxes, so each read
        /// reflects what is on screen.
        /// </summary>
        public string sValues
        {
            get
            {
                _CookOptions.lstOptions.Clear();

                TextBox t = (TextBox)FindControl("txt_0");
                int i = 0;

                // Stops at the first index with no text box; empty boxes are skipped but do not
                // end the walk.
                while (t != null)
                {
                    t = FindControl("txt_" + i.ToString()) as TextBox;
                    if (t != null && t.Text.Length > 0)
                    {
                        _CookOptions.lstOptions.Add(t.Text);
                    }

                    _CookOptions.bMultiSelection = chkMultiSelection.Checked;

                    i++;
                }

                return _CookOptions.ToString();
            }
            set
            {
                _CookOptions.FromString(value);
            }
        }

        /// <summary>
        /// Searches the form's direct children, then panel1's, one level deep only; returns null
        /// when no name matches.
        /// </summary>
        private Control FindControl(string sName)
        {
            foreach (Control c in this.Controls)
            {
                if (c.Name == sName)
                {
                    return c;
                }
            }

            foreach (Control c in panel1.Controls)
            {
                if (c.Name == sName)
                {
                    return c;
                }
            }

            return null;
        }

        private void Rest_ExtraCookOptions_Load(object sender, EventArgs e)
        {
            // Button captions come from the translation lookup in the token's language, replacing
            // the designer texts.
            btOk.Text = _mdb.Translate("OK", _Token.eLang);
            btCancel.Text = _mdb.Translate("Cancel", _Token.eLang);
        }

        private void Rest_ExtraCookOptions_ResizeEnd(object sender, EventArgs e)
        {
            return;
        }

        private void btCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }

        private void btOk_Click(object sender, EventArgs e)
        {
            // Setting DialogResult closes the form when it is shown as a dialog.
            DialogResult = DialogResult.OK;            
        }

        #region Gui

        /// <summary>
        /// Does nothing if the row's border label already exists, so repeated calls for the same
        /// index are harmless.
        /// </summary>
        private void AddGuiRow(int i)
        {
            Label lbl = null;
            if (FindControl("lblBorder_" + i.ToString()) != null)
            {
                return;
            }
            lbl = CreateLabel("lblBorder_" + i.ToString(), i, lblBorder_0);            
            TextBox txt = CreateTextBox("txt_" + i.ToString(), i, txt_0);

            lbl.SendToBack();

            // Overrides the text box's computed top so it sits inside its border; row 0 keeps the
            // same offset (7 + 6 = 13).
            txt.Top = lbl.Top + 6;

            txt.BringToFront();
        }

        private Label CreateLabel(string sName, int iLineIndex, Label lbl0)
        {
            Label lbl = null;

            lbl = (Label)FindControl(sName);

            if (lbl == null)
            {
                lbl = new Label();
                lbl.Name = sName;

                lbl.Left = lbl0.Left;

                // Row i sits i heights plus i margins below row 0; with top 7, height 32 and
                // margin 2, row 2 lands at 7 + 64 + 4 + 1 = 76.
                lbl.Top = lbl0.Top + iLineIndex * lbl0.Height + iLineIndex * iMargin + 1;

                lbl.BorderStyle = BorderStyle.FixedSingle;
                lbl.Width = lbl0.Width;
                
                lbl.Height = lbl0.Height;
                
                panel1.Controls.Add(lbl);
            }

            return lbl;
        }

        private TextBox CreateTextBox(string sName, int iLineIndex, TextBox tb0)
        {
            TextBox tb = null;

            tb = (TextBox)FindControl(sName);

            if (tb == null)
            {
                tb = new TextBox();

                tb.Name = sName;

                tb.Left = tb0.Left;

                tb.Top = tb0.Top + iLineIndex * tb0.Height + iLineIndex * iMargin + 1;

                tb.BorderStyle = BorderStyle.Fixed3D;

                tb.Width = tb0.Width;
                
                tb.Height = tb0.Height;
                
                panel1.Controls.Add(tb);
                
                // New boxes share the leave logic of txt_0, so every row can grow the list.
                tb.Leave += new EventHandler(tb_Leave);
            }

            return tb;
        }

        private void tb_Leave(object sender, EventArgs e)
        {
            txt_Leave(sender, e);
        }

        #endregion

        private void LoadData()
        {
            for (int i = 0; i < _CookOptions.lstOptions.Count; i++)
            {
                if (_CookOptions.lstOptions[i].Length > 0)
                {
                    AddGuiRow(i);

                    TextBox t = FindControl("txt_" + i.ToString()) as TextBox;
                    t.Text = _CookOptions.lstOptions[i];
                }
            }

            // Adds two empty rows after the last option, for example rows 3 and 4 for three
            // options.
            AddGuiRow(_CookOptions.lstOptions.Count);
            AddGuiRow(_CookOptions.lstOptions.Count + 1);

            chkMultiSelection.Checked = _CookOptions.bMultiSelection;
        }

        private void txt_0_Leave(object sender, EventArgs e)
        {
            txt_Leave(sender, e);
        }

        private void txt_Leave(object sender, EventArgs e)
        {
            // Takes the index after the underscore in the name, so leaving "txt_3" adds rows 4 and
            // 5.
            int iIndex = Convert.ToInt32(((TextBox)sender).Name.Split('_')[1]);

            AddGuiRow(iIndex+1);
            AddGuiRow(iIndex + 2);
        }

        private void Rest_ExtraCookOptions_Shown(object sender, EventArgs e)
        {
            LoadData();
        }
    }
}
