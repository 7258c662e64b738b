using System;
using System.Collections;
using System.Windows.Forms;
using CalvoNix;
using EldeTro;
using EZdb;
using EZMisc;
using GalvaRix.Invoice;

namespace GarbeZa.Forms
{
    /// <summary>
    /// The payment of a sale: the amount to pay, and the tenders given for it (cash, check,
    /// voucher, credit card charged through EZCredit), each a CInvoiceTenderLine added to
    /// lstPaid_TenderLines. Cash over what is left is change. It closes with OK once the amount
    /// is paid (or, with bAllowPartlyPayment, on btOk with part of it). Its page
    /// (CashRegister_PayDialog.htm) calls bt_Click.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
    public class CashRegister_PayDialog : Form
    {
        private readonly CInfoToken _Token;
        private readonly CMdb _mdb;
        private WebBrowser webBrowser1;

        public decimal cAmount;
        public ArrayList lstPaid_TenderLines = new ArrayList();
        public bool bCreditInvoice;
        public bool bFastLane;
        public bool bShowClientName;
        public bool bAllowPartlyPayment;
        public string sCCNumber_ByMagneticReader = "";
        public decimal cCashReceivedFromCustomer;
        public decimal cCashChangeToCustomer;
        public string sRetVal_ClientName = "";
        public string sRetVal_ClientId = "";

        public CashRegister_PayDialog(CInfoToken Token, CMdb mdb, eCashRegister_PayDlg_t ePayDlg)
        {
            _Token = Token;
            _mdb = mdb;
            webBrowser1 = new WebBrowser();
            webBrowser1.Dock = DockStyle.Fill;
            webBrowser1.ObjectForScripting = this;
            Controls.Add(webBrowser1);
            ClientSize = new System.Drawing.Size(420, 360);
            Name = "CashRegister_PayDialog";
            StartPosition = FormStartPosition.CenterParent;
            Text = _mdb.Translate("Pay", _Token.eLang);
            RightToLeft = _Token.eLang == eLang_t.Heb ? RightToLeft.Yes : RightToLeft.No;
            Load += PayDialog_Load;
        }

        /// <summary>The tenders given so far.</summary>
        public decimal cPaid
        {
            get
            {
                decimal c = 0;
                foreach (CInvoiceTenderLine Line in lstPaid_TenderLines)
                    c += Line.cAmount;
                return c;
            }
        }

        private decimal cLeft { get { return cAmount - cPaid; } }

        private void PayDialog_Load(object sender, EventArgs e)
        {
            string sHtml = CWasMisc.InnerHTML("CashRegister_PayDialog.htm", _mdb, _Token, _Token.eLang);
            sHtml = sHtml.Replace("bt_Click(", "window.external.bt_Click(");
            sHtml = sHtml.Replace("Images/", _Token.sImagesDir);
            sHtml = sHtml.Replace("Css\\", _Token.sCssDir);
            sHtml = sHtml.Replace("Default.css", _Token.eLang == eLang_t.Heb ? "Hotel.css" : "Hotel_" + _Token.iLang.ToString() + ".css");
            webBrowser1.DocumentCompleted += (s, a) => ShowState();
            webBrowser1.DocumentText = sHtml;
        }

        private void ShowState()
        {
            try
            {
                webBrowser1.Document.GetElementById("lblAmount").InnerHtml = cAmount.ToString("N2");
                webBrowser1.Document.GetElementById("lblPaid").InnerHtml = cPaid.ToString("N2");
                webBrowser1.Document.GetElementById("tbcTender").SetAttribute("value", cLeft.ToString("0.00"));
                webBrowser1.Document.InvokeScript(bShowClientName ? "Show" : "Hide", new object[] { "trClient" });
                if (bFastLane && sCCNumber_ByMagneticReader.Length > 0)
                    bt_Click("btTender;" + (int)eTenderType_t.CreditCard);
            }
            catch { }
        }

        /// <summary>btTender;{tender type} pays the amount typed (what is left when none), btOk closes a partial payment, btCancel closes without paying.</summary>
        public void bt_Click(string sId)
        {
            string[] aArgs = sId.Split(';');
            switch (aArgs[0])
            {
                case "btTender":
                    {
                        decimal cTender = cLeft;
                        try { cTender = EZMisc.CMisc.ToDecimal(webBrowser1.Document.GetElementById("tbcTender").GetAttribute("value")); }
                        catch { }
                        AddTender((eTenderType_t)Convert.ToInt32(aArgs[1]), cTender, "");
                        ShowState();
                    }
                    break;
                case "btOk":
                    if (cLeft <= 0 || bAllowPartlyPayment)
                        Finish();
                    break;
                case "btCancel":
                    DialogResult = DialogResult.Cancel;
                    break;
            }
        }

        /// <summary>
        /// Adds a tender of cTender (at most what is left; cash over it is change). A credit card
        /// is charged first through EZCredit and is added only when the charge went through.
        /// Answers whether it was added; the dialog closes with OK once nothing is left.
        /// </summary>
        public bool AddTender(eTenderType_t eTender, decimal cTender, string sDetails)
        {
            if (cTender <= 0 || cLeft <= 0)
                return false;
            decimal cLine = Math.Min(cTender, cLeft);
            if (eTender == eTenderType_t.Cash)
            {
                cCashReceivedFromCustomer = cTender;
                cCashChangeToCustomer = cTender - cLine;
            }
            else if (eTender == eTenderType_t.CreditCard)
            {
                EZCredit Credit = new EZCredit(_Token, _mdb);
                Credit.OpenArgs("CashRegister", cLine, _Token.iCountryCurrency, bCreditInvoice ? eCC_ActionType_t.Credit : eCC_ActionType_t.Regular, "", sCCNumber_ByMagneticReader,
                    "", 0, 0, "", "", eCC_PaymentType_t.Regular, 1, "", true);
                Credit.ShowDialog(this);
                sCCNumber_ByMagneticReader = "";
                if (Credit.DialogResult != DialogResult.OK)
                    return false;
                string sCard = Credit.sCardNumber;
                sDetails = (sCard.Length > 4 ? sCard.Substring(sCard.Length - 4) : sCard) + ";" + Credit.sValidationNumber;
            }
            lstPaid_TenderLines.Add(new CInvoiceTenderLine { iTenderId = (short)eTender, cAmount = cLine, sDetails = sDetails, iCurrency = _Token.iCountryCurrency, cExchangeRate = 1 });
            if (cLeft <= 0)
                Finish();
            return true;
        }

        private void Finish()
        {
            if (bShowClientName)
            {
                try
                {
                    sRetVal_ClientName = webBrowser1.Document.GetElementById("tbsClientName").GetAttribute("value");
                    sRetVal_ClientId = webBrowser1.Document.GetElementById("tbsClientId").GetAttribute("value");
                }
                catch { }
            }
            DialogResult = DialogResult.OK;
        }
    }
}
