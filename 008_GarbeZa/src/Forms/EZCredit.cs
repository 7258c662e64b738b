/*
 * Gathers card details in a form and sends one clearing request through CCreditCard, using the
 * terminal number and password stored for iItemId. The caller sets public fields such as
 * sPciToken, EzToken and iOrderId, calls OpenArgs to fill the boxes and the action, and shows the
 * dialog. Charge reads back whatever is in the boxes at click time, so the user's edits win over
 * what OpenArgs put there. On success it fills the result fields and builds an XML slip, and the
 * dialog closes with OK; a failure stays on screen in lblStatus.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using EldeTro;
using EZdb;
using EZMisc;
using GarbeZa.MyClasses;

namespace GarbeZa.Forms
{
    /// <summary>
    /// Charges, credits or checks a credit card through Z-Credit (CCreditCard) with the station's
    /// terminal (params sEZCredit_TermId / sEZCredit_TermPwd). OpenArgs fills the card and amount;
    /// Charge (bt_Click("btCharge")) clears it, and on success the dialog closes with OK and the
    /// caller reads the card fields back together with sSlipXml and sValidationNumber.
    /// </summary>
    public class EZCredit : Form
    {
        private CInfoToken _Token;
        private CMdb _mdb;
        private TextBox tbCardNumber, tbExp, tbOwnerId, tbCVV, tbOrderId;
        private NumericUpDown nudAmount, nudPayments;
        private Label lblStatus;

        private string _sCaller = "";
        private short _iCurrency;
        private eCC_ActionType_t _eActionType = eCC_ActionType_t.Regular;
        private eCC_PaymentType_t _ePaymentType = eCC_PaymentType_t.Regular;
        private string _sAuthorizationNumber = "";
        private bool _bIsCustomerPresent = true;

        public short iItemId;
        public int iOrderId;
        public bool EzToken;
        public string sPciToken = "";
        public bool ClearByEmv;
        public int iCardCredCompany;
        public string sSlipXml = "";
        public string sValidationNumber = "";
        /// <summary>The authorization number Z-Credit answered for the clearing.</summary>
        public string sAthorizedNumber = "";

        /// <summary>
        /// Without an item id, the token's own item supplies the terminal params.
        /// </summary>
        public EZCredit(CInfoToken a_Token, CMdb a_mdb) : this(a_Token, a_mdb, a_Token.iItemId) { }

        public EZCredit(CInfoToken a_Token, CMdb a_mdb, short a_iResItemId)
        {
            _Token = a_Token;
            _mdb = a_mdb;
            iItemId = a_iResItemId;
            TableLayoutPanel tbl = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, Padding = new Padding(8) };
            tbCardNumber = new TextBox { Width = 180 };
            tbExp = new TextBox { Width = 60 };
            tbOwnerId = new TextBox { Width = 120 };
            tbCVV = new TextBox { Width = 50 };
            tbOrderId = new TextBox { Width = 80 };
            // NumericUpDown rejects values outside its range, so OpenArgs clamps the amount into
            // this window; negative amounts are accepted.
            nudAmount = new NumericUpDown { Minimum = -1000000, Maximum = 1000000, DecimalPlaces = 2, Width = 120 };
            nudPayments = new NumericUpDown { Minimum = 1, Maximum = 36, Width = 60 };
            foreach (var p in new Tuple<string, Control>[] { Tuple.Create("Order", (Control)tbOrderId), Tuple.Create("Card number", (Control)tbCardNumber),
                Tuple.Create("Expiry", (Control)tbExp), Tuple.Create("ID", (Control)tbOwnerId), Tuple.Create("CVV", (Control)tbCVV),
                Tuple.Create("Amount", (Control)nudAmount), Tuple.Create("Payments", (Control)nudPayments) })
            {
                tbl.Controls.Add(new Label { Text = a_mdb.Translate(p.Item1, a_Token.eLang), AutoSize = true });
                tbl.Controls.Add(p.Item2);
            }
            lblStatus = new Label { Dock = DockStyle.Bottom, Height = 24 };
            FlowLayoutPanel pnl = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36 };
            Button btCharge = new Button { Text = a_mdb.Translate("Charge", a_Token.eLang) };
            btCharge.Click += (s, e) => bt_Click("btCharge");
            // Cancel closes through its DialogResult, and through Esc as the CancelButton, without
            // going through bt_Click.
            Button btCancel = new Button { Text = a_Token.sTranslation_Cancel, DialogResult = DialogResult.Cancel };
            pnl.Controls.AddRange(new Control[] { btCharge, btCancel });
            CancelButton = btCancel;
            Controls.Add(tbl);
            Controls.Add(lblStatus);
            Controls.Add(pnl);
            Text = a_mdb.Translate("EZCredit", a_Token.eLang);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(340, 300);
        }

        /// <summary>
        /// The card and the action: who opens the dialog, the amount in iCurrency, the action, the
        /// authorization being charged (if any), the card number, expiry month/year, owner id, CVV,
        /// payment type and number of payments.
        /// </summary>
        public void OpenArgs(string sCaller, decimal cAmount, short iCurrency, eCC_ActionType_t eActionType, string sAuthorizationNumber, string sCardNumber,
            string sAuthorNo, int iMonth, int iYear, string sOwnerId, string sCVV, eCC_PaymentType_t ePaymentType, int iNoPayments, string sRemark, bool bIsCustomerPresent)
        {
            _sCaller = sCaller;
            _iCurrency = iCurrency;
            _eActionType = eActionType;
            _ePaymentType = ePaymentType;
            // An empty sAuthorizationNumber falls back to sAuthorNo.
            _sAuthorizationNumber = sAuthorizationNumber.Length > 0 ? sAuthorizationNumber : sAuthorNo;
            _bIsCustomerPresent = bIsCustomerPresent;
            // Example: an amount of 2,500,000 shows as 1,000,000.00; the number of payments is
            // kept within 1 to 36.
            nudAmount.Value = Math.Max(nudAmount.Minimum, Math.Min(nudAmount.Maximum, cAmount));
            nudPayments.Value = Math.Max(1, Math.Min(36, iNoPayments));
            tbCardNumber.Text = sCardNumber;
            // Expiry is shown as MMYY: month 3 and year 31 give "0331", and a four-digit year
            // keeps only its last two digits.
            tbExp.Text = iMonth.ToString("00") + (iYear % 100).ToString("00");
            tbOwnerId.Text = sOwnerId;
            tbCVV.Text = sCVV;
            // Shows the public iOrderId, so the caller must set it before OpenArgs for it to
            // appear.
            tbOrderId.Text = iOrderId.ToString();
        }

        /// <summary>The card fields can only be read, not changed (a refund of a stored card).</summary>
        public bool bDisabledUserInput
        {
            set
            {
                // Every input box is switched, the amount and order id included; the property has
                // no getter.
                foreach (Control c in new Control[] { tbCardNumber, tbExp, tbOwnerId, tbCVV, nudAmount, nudPayments, tbOrderId })
                    c.Enabled = !value;
            }
        }

        public string sCardNumber { get { return tbCardNumber.Text; } }
        public string sExp { get { return tbExp.Text; } }
        public string sOwnerId { get { return tbOwnerId.Text; } }
        public string sCVV { get { return tbCVV.Text; } }

        public void bt_Click(string sId)
        {
            switch (sId)
            {
                case "btCharge":
                    // The order id is read back from its box; text that isn't a number sets
                    // iOrderId to 0.
                    int.TryParse(tbOrderId.Text, out iOrderId);
                    string sErr = Charge();
                    if (sErr.Length == 0)
                    {
                        DialogResult = DialogResult.OK;
                        // Other ids than "btCharge" do nothing here.
                        Close();
                    }
                    else
                    {
                        lblStatus.Text = sErr;
                    }
                    break;
            }
        }

        /// <summary>Clears the card; "" when Z-Credit accepted it, else its message.</summary>
        private string Charge()
        {
            CCreditCard CC = new CCreditCard();
            // The terminal credentials come from the params of iItemId, which may differ from the
            // token's item.
            CC.sTermNo = _mdb.GetParam(iItemId, "sEZCredit_TermId");
            CC.sTermPwd = _mdb.GetParam(iItemId, "sEZCredit_TermPwd");
            CC.sCardNumber = sCardNumber;
            // The expiry box is split into its first two and last two characters: "0331" gives
            // month "03" and year "31". With fewer than four characters, no expiry is sent.
            if (sExp.Length >= 4)
            {
                CC.sExpirationMonth = sExp.Substring(0, 2);
                CC.sExpirationYear = sExp.Substring(sExp.Length - 2);
            }
            CC.sOwnerId = sOwnerId;
            CC.sCVV = sCVV;
            CC.cAmount = nudAmount.Value;
            CC.iCurrency = _iCurrency;
            CC.eActionType = _eActionType;
            // CCreditCard's payment type takes the same number plus one.
            CC.ePaymentType = (CCreditCard.eCCPaymentType_t)((int)_ePaymentType + 1);
            CC.iPayments = (int)nudPayments.Value;
            CC.sAuthorizationNumber = _sAuthorizationNumber;
            CC.sPciToken = sPciToken;
            CC.EzToken = EzToken;
            CC.bIsCustomerPresent = _bIsCustomerPresent;
            string sStatus = CC.MakePayment();
            // "0" is the only success status. Otherwise Charge returns the gateway's message, or
            // the bare status when there is no message, and bt_Click shows it.
            if (sStatus != "0")
                return string.IsNullOrEmpty(CC.sRetVal_Msg) ? sStatus : CC.sRetVal_Msg;
            iCardCredCompany = (int)CC.eCardCredCompany;
            sValidationNumber = CC.sVaucherNumber;
            // A null authorization number becomes empty.
            sAthorizedNumber = CC.sAuthorizationNumber ?? "";
            sSlipXml = xmlSlip(CC);
            return "";
        }

        private string xmlSlip(CCreditCard CC)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("root");
            doc.AppendChild(root);
            XmlElement slip = doc.CreateElement("Slip");
            root.AppendChild(slip);
            // Only the last four card digits go into the slip; a number of four characters or
            // fewer is kept whole.
            string sCard = sCardNumber.Length > 4 ? sCardNumber.Substring(sCardNumber.Length - 4) : sCardNumber;
            // The slip is a root element holding one Slip element with one child per pair below.
            // The amount is formatted N2 in the current culture, and the creation time is kept to
            // the minute.
            foreach (var f in new[] { Tuple.Create("dtCreated", DateTime.Now.ToString("dd/MM/yyyy HH:mm")), Tuple.Create("sCreditCardName", CC.sCreditCardName),
                Tuple.Create("sCardNumber", sCard), Tuple.Create("cAmount", nudAmount.Value.ToString("N2")), Tuple.Create("sCurrency", _Token.GetCurrencySymbol(_iCurrency)),
                Tuple.Create("iPayments", ((int)nudPayments.Value).ToString()), Tuple.Create("sAuthorizationNumber", CC.sAuthorizationNumber), Tuple.Create("sVaucherNumber", CC.sVaucherNumber) })
            {
                XmlElement e = doc.CreateElement(f.Item1);
                // A null value from CCreditCard becomes an empty element rather than a missing
                // one.
                e.InnerText = f.Item2 ?? "";
                slip.AppendChild(e);
            }
            return doc.OuterXml;
        }
    }
}
