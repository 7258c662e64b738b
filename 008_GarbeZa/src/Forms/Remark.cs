using System;
using System.Data;
using System.Text;
using System.Windows.Forms;
using CalvoNix;
using EldeTro;
using EZdb;
using EZMisc;

namespace GarbeZa.Forms
{
    /// <summary>
    /// A remark typed by the clerk, or picked from the item's saved remarks of that kind
    /// (active tblRemarks rows of the ref type). Its page (Remark.htm) calls bt_Click; the
    /// remark is sRemark once it closes with OK.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
    public class Remark : Form
    {
        private readonly CInfoToken _Token;
        private readonly CMdb _mdb;
        private readonly short _iItemId;
        private readonly etblTextRefType_t _eRefType;
        private WebBrowser webBrowser1;

        public string sRemark;

        public Remark(CInfoToken Token, CMdb mdb, short iItemId, etblTextRefType_t eRefType, string a_sRemark)
        {
            _Token = Token;
            _mdb = mdb;
            _iItemId = iItemId;
            _eRefType = eRefType;
            // A null remark becomes "" so it can be encoded into the page.
            sRemark = a_sRemark ?? "";
            webBrowser1 = new WebBrowser();
            webBrowser1.Dock = DockStyle.Fill;
            webBrowser1.ObjectForScripting = this;
            Controls.Add(webBrowser1);
            ClientSize = new System.Drawing.Size(420, 260);
            StartPosition = FormStartPosition.CenterParent;
            Text = _mdb.Translate("Remark", _Token.eLang);
            RightToLeft = _Token.eLang == eLang_t.Heb ? RightToLeft.Yes : RightToLeft.No;
            Load += Remark_Load;
        }

        private void Remark_Load(object sender, EventArgs e)
        {
            StringBuilder sb = new StringBuilder();
            // Only active remarks of this item and ref type are read, ordered by iRefId.
            DataSet ds = _mdb.Fill("select sRemark from tblRemarks where iItemId = @iItemId and iRefType = @iRefType and bActive = 1 order by iRefId",
                new EzSqlParam[] { new EzSqlParam(SqlDbType.SmallInt, _iItemId, "@iItemId"), new EzSqlParam(SqlDbType.Int, (int)_eRefType, "@iRefType") });
            // A null DataSet leaves the list without options.
            for (int i = 0; ds != null && i < ds.Tables[0].Rows.Count; i++)
            {
                // The text is encoded once and used as both the option value and its label, so
                // quotes and markup cannot break the tag.
                string s = System.Web.HttpUtility.HtmlAttributeEncode(ds.Tables[0].Rows[i]["sRemark"].ToString());
                sb.AppendFormat("<option value=\"{0}\">{0}</option>", s);
            }
            string sHtml = CWasMisc.InnerHTML("Remark.htm", _mdb, _Token, _Token.eLang);
            sHtml = sHtml.Replace("bt_Click(", "window.external.bt_Click(");
            sHtml = sHtml.Replace("Css\\", _Token.sCssDir);
            // Hebrew pages use Hotel.css. Others use Hotel_<iLang>.css, for example Hotel_2.css.
            sHtml = sHtml.Replace("Default.css", _Token.eLang == eLang_t.Heb ? "Hotel.css" : "Hotel_" + _Token.iLang.ToString() + ".css");
            // The current remark fills the text box through {sRemark}.
            sHtml = sHtml.Replace("<!--Remarks-->", sb.ToString()).Replace("{sRemark}", System.Web.HttpUtility.HtmlAttributeEncode(sRemark));
            webBrowser1.DocumentText = sHtml;
        }

        /// <summary>
        /// The remark of one ref of the kind (an order, a day): shown as it is kept (tblRemarks), and
        /// kept again when the form closes with OK.
        /// </summary>
        public Remark(CInfoToken Token, CMdb mdb, short iItemId, etblTextRefType_t eRefType, int iRefId)
            : this(Token, mdb, iItemId, eRefType, RefRemark(mdb, iItemId, eRefType, iRefId).sRemark)
        {
            FormClosed += delegate
            {
                // Cancel or any other close leaves the stored remark as it was.
                if (DialogResult != DialogResult.OK) return;
                // The line is loaded again at close, and only its sRemark is changed before it is
                // written.
                GalvaRix.CtblRemarkLine Line = RefRemark(mdb, iItemId, eRefType, iRefId);
                Line.sRemark = sRemark ?? "";
                Line.InsUpd();
            };
        }

        private static GalvaRix.CtblRemarkLine RefRemark(CMdb mdb, short iItemId, etblTextRefType_t eRefType, int iRefId)
        {
            // sRemark starts as "" before the load.
            GalvaRix.CtblRemarkLine Line = new GalvaRix.CtblRemarkLine(new CDBInterface(mdb)) { iItemId = iItemId, etblTextRefType = eRefType, iRefId = iRefId, sRemark = "" };
            Line.LoadFromDB();
            return Line;
        }

        /// <summary>ddlRemarks copies a saved remark into the text, btOk closes with the text, btCancel without it.</summary>
        public void bt_Click(string sId)
        {
            switch (sId)
            {
                case "ddlRemarks":
                    // The option value is the saved remark, copied as it stands into the text box.
                    webBrowser1.Document.GetElementById("tbsRemark").SetAttribute("value", webBrowser1.Document.GetElementById("ddlRemarks").GetAttribute("value"));
                    break;
                case "btOk":
                    sRemark = webBrowser1.Document.GetElementById("tbsRemark").GetAttribute("value");
                    // In a modal form, setting DialogResult also closes it.
                    DialogResult = DialogResult.OK;
                    break;
                case "btCancel":
                    DialogResult = DialogResult.Cancel;
                    break;
            }
        }
    }
}
