/*
 * Shows a checklist of the current item's activity treatment types inside an embedded browser and
 * turns the user's ticks into a bit mask. The constructor stores the token, the database and a
 * starting mask. Load restores the saved window placement and loads a page template whose handler
 * calls are rewired to this form. Once the page completes, rows from ActvTreatTypes are rendered
 * through an XSL file, and every box whose bit is set in the starting mask is ticked. bt_Click
 * ends the dialog, and iRetVal reads the ticks back into a mask.
 */
namespace GarbeZa.Forms
{
    using EldeTro;
    using EZdb;
    using EZMisc;
    using CalvoNix;
    using System;
    using System.ComponentModel;
    using System.Data;
    using System.Drawing;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Security.Permissions;
    using System.Text;
    using System.Windows.Forms;
    using System.Xml;
    using System.Xml.Xsl;

    /// <summary>
    /// ComVisible lets the WebBrowser expose this form's public methods, such as bt_Click, to page
    /// script through window.external once the form is set as ObjectForScripting.
    /// </summary>
    [ComVisible(true), PermissionSet(SecurityAction.Demand, Name="FullTrust")]
    public class ActvTreatList : Form
    {
        private CMdb _mdb;
        private CInfoToken _Token;
        /// <summary>
        /// Bit mask of preselected treatments: bit i set means the checkbox with id "chk;i" starts
        /// ticked. For example, 5 (binary 101) ticks chk;0 and chk;2.
        /// </summary>
        private long _iTreats;
        private IContainer components;
        private WebBrowser webBrowser1;

        public ActvTreatList(CInfoToken a_Token, CMdb a_mdb, long a_iTreats)
        {
            this.InitializeComponent();
            this._Token = a_Token;
            this._mdb = a_mdb;
            this._iTreats = a_iTreats;
            // The designer default is right-to-left; only Hebrew keeps it, and every other
            // language switches to left-to-right.
            if (this._Token.eLang != eLang_t.Heb)
            {
                this.RightToLeft = System.Windows.Forms.RightToLeft.No;
            }
            // The designer caption serves as the lookup key for the translated title.
            this.Text = this._mdb.Translate(this.Text, this._Token.eLang);
        }

        private void ActvTreatList_Load(object sender, EventArgs e)
        {
            string str;
            // Set before the page loads so that window.external calls in the template reach this
            // form's public methods.
            this.webBrowser1.ObjectForScripting = this;
            try
            {
                // The value is stored as "Width,Height,Left,Top", the format
                // ActvTreatList_ResizeEnd writes. A missing or malformed value throws, and the
                // empty catch keeps the designer size and position.
                string[] strArray = this._mdb.GetParam(this.Name + "Size").Split(new char[] { Convert.ToChar(",") });
                this.Height = Convert.ToInt32(strArray[1]);
                this.Width = Convert.ToInt32(strArray[0]);
                this.Left = Convert.ToInt32(strArray[2]);
                this.Top = Convert.ToInt32(strArray[3]);
            }
            catch
            {
            }
            str = CWasMisc.InnerHTML("EmptyPage.htm", this._mdb, this._Token, this._Token.eLang);
            // Each Replace rewrites an inline handler call in the template into a window.external
            // call so it reaches this form; image and CSS paths are pointed at the token's
            // directories and the stylesheet name is swapped.
            str = str.Replace("bt_Click(this.id)", "window.external.bt_Click(this.id)");
            str = str.Replace("On_Click(", "window.external.On_Click(");
            str = str.Replace("On_Activate", "window.external.On_Activate");
            str = str.Replace("OnBlur(", "window.external.OnBlur(");
            str = str.Replace("ddl_Change(this.id)", "window.external.ddlChange(this.id)");
            str = str.Replace("Images/", this._Token.sImagesDir);
            str = str.Replace(@"Css\", this._Token.sCssDir);
            str = str.Replace("Default.css", "Hotel.css");
            str = str.Replace("On_KeyDown(this.id)", "window.external.On_KeyDown(this.id)");
            // The page loads asynchronously, so the handler attached right after still runs when
            // loading ends, and only then do the Content element and the checkboxes exist.
            this.webBrowser1.DocumentText = str;
            this.webBrowser1.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(this.webBrowser1_DocumentCompleted);
        }

        private void webBrowser1_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            // Rows are numbered by the order in which this query returns them; iCounter is each
            // row's 0-based position in that result.
            string str = "select * from ActvTreatTypes where iItemId = " + this._Token.iItemId.ToString();
            DataSet set = this._mdb.ds(str);
            XmlDocument document = new XmlDocument();
            XmlDeclaration declaration = document.CreateXmlDeclaration("1.0", "utf-8", null);
            // The XML mirrors a DataSet's default shape: a NewDataSet root holding one Table
            // element per row, each with iCounter, iTreatId and sDesc.
            XmlElement root = document.CreateElement("NewDataSet");
            document.InsertBefore(declaration, document.DocumentElement);
            document.AppendChild(root);
            int iCounter = 0;
            foreach (DataRow row in set.Tables[0].Rows)
            {
                XmlElement table = document.CreateElement("Table");
                root.AppendChild(table);
                XmlElement node = document.CreateElement("iCounter");
                node.InnerText = iCounter.ToString();
                table.AppendChild(node);
                node = document.CreateElement("iTreatId");
                node.InnerText = row["iTreatId"].ToString();
                table.AppendChild(node);
                node = document.CreateElement("sDesc");
                node.InnerText = row["sDesc"].ToString();
                table.AppendChild(node);
                iCounter++;
            }
            StringWriter writer = new StringWriter(new StringBuilder());
            XmlDataDocument dataDocument = new XmlDataDocument();
            dataDocument.LoadXml(document.OuterXml);
            XslCompiledTransform transform = new XslCompiledTransform();
            transform.Load(XslFactory.XmlXslPath(this._Token, this._mdb, this._Token.eLang, "ActvTreatsList.xsl"));
            try
            {
                // A failed transform is only logged; whatever the writer holds, possibly nothing,
                // is still put into the page below.
                transform.Transform(dataDocument, null, writer);
            }
            catch (Exception exception)
            {
                CLogger.LogErr("ActvTreatsList", exception);
            }
            StringBuilder builder = writer.GetStringBuilder();
            // The generated markup needs the same image-path and handler rewrites as the template,
            // because it is inserted after the template was rewritten.
            builder.Replace("Images/", this._Token.sImagesDir);
            builder.Replace("bt_Click", "window.external.bt_Click");
            this.webBrowser1.Document.GetElementById("Content").InnerHtml = builder.ToString();
            // Tests each power of two up to _iTreats, so a mask of 0 or less ticks nothing. With
            // 5: i=0 gives 1&5=1 and ticks chk;0, i=1 gives 2&5=0, i=2 gives 4&5=4 and ticks
            // chk;2, and at i=3 the value 8 exceeds 5, which ends the loop. Bits with no matching
            // checkbox are skipped.
            for (int i = 0; Math.Pow(2.0, (double)i) <= this._iTreats; i++)
            {
                if (((Convert.ToInt64(Math.Pow(2.0, (double)i)) & this._iTreats) > 0L) && (this.webBrowser1.Document.GetElementById("chk;" + i.ToString()) != null))
                {
                    this.webBrowser1.Document.GetElementById("chk;" + i.ToString()).SetAttribute("checked", "checked");
                }
            }
        }

        private void ActvTreatList_ResizeEnd(object sender, EventArgs e)
        {
            // Saves the placement in the order ActvTreatList_Load reads it back.
            this._mdb.SetParam(this.Name + "Size", this.Width.ToString() + "," + this.Height.ToString() + "," + this.Left.ToString() + "," + this.Top.ToString());
        }

        /// <summary>
        /// Called from page script with the clicked element's id; the part before the first ";"
        /// picks the action. btCancel closes with Cancel, btUpdate closes with OK, bAll sets every
        /// chk;N box to the state of the bAll box, and any other id does nothing.
        /// </summary>
        public void bt_Click(string sId)
        {
            HtmlElement element;
            string[] strArray = sId.Split(new char[] { Convert.ToChar(";") });
            string sCtrl = strArray[0];
            if (!(sCtrl == "btCancel"))
            {
                if (sCtrl != "btUpdate")
                {
                    if (sCtrl != "bAll")
                    {
                        return;
                    }
                    element = this.webBrowser1.Document.GetElementById(sId);
                    bool bCheckAll = true;
                    string str2 = true.ToString();
                    // The bAll box counts as ticked only when its checked attribute reads as
                    // true.ToString(); any other value clears every box.
                    if (element.GetAttribute("checked") != str2)
                    {
                        bCheckAll = false;
                    }
                    element = this.webBrowser1.Document.GetElementById("chk;0");
                    // Walks chk;0, chk;1 and so on and stops at the first missing id, so a gap in
                    // the numbering hides the boxes after it.
                    for (int i = 0; element != null; i++)
                    {
                        element = this.webBrowser1.Document.GetElementById("chk;" + i.ToString());
                        if (element != null)
                        {
                            element = this.webBrowser1.Document.GetElementById("chk;" + i.ToString());
                            element.SetAttribute("checked", bCheckAll ? "checked" : "");
                        }
                    }
                    return;
                }
            }
            else
            {
                this.DialogResult = DialogResult.Cancel;
                return;
            }
            // Reached only for btUpdate; setting DialogResult on a modal form closes it, and the
            // caller can then read iRetVal.
            this.DialogResult = DialogResult.OK;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            ComponentResourceManager manager = new ComponentResourceManager(typeof(ActvTreatList));
            this.webBrowser1 = new WebBrowser();
            this.SuspendLayout();
            this.webBrowser1.Dock = DockStyle.Fill;
            this.webBrowser1.Location = new System.Drawing.Point(0, 0);
            this.webBrowser1.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser1.Name = "webBrowser1";
            this.webBrowser1.Size = new System.Drawing.Size(0x135, 0x12f);
            this.webBrowser1.TabIndex = 0;
            base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(0x135, 0x12f);
            base.Controls.Add(this.webBrowser1);
            this.Icon = (Icon)manager.GetObject("$this.Icon");
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ActvTreatList";
            this.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.Text = "ActvTreatList";
            base.Load += new EventHandler(this.ActvTreatList_Load);
            base.ResizeEnd += new EventHandler(this.ActvTreatList_ResizeEnd);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Rebuilds the mask from the ticks, with box chk;i adding 2^i: chk;0 and chk;2 ticked give
        /// 1+4 = 5. Reading stops at the first missing chk;N, and it needs the page to be loaded.
        /// </summary>
        public long iRetVal
        {
            get
            {
                long iMask = 0L;
                int i = 0;
                HtmlElement element = this.webBrowser1.Document.GetElementById("chk;0");
                while (element != null)
                {
                    element = this.webBrowser1.Document.GetElementById("chk;" + i.ToString());
                    if (element != null)
                    {
                        string str = true.ToString();
                        if (element.GetAttribute("checked") == str)
                        {
                            iMask += Convert.ToInt64(Math.Pow(2.0, (double)i));
                        }
                        i++;
                    }
                }
                return iMask;
            }
        }
    }
}
