/*
 * Prepares one outgoing SMS or WhatsApp message to a client. Create picks and normalizes the
 * client's phone number and, for SMS, checks the sending item's credit and fetches a callback. On
 * success it stores recipient, callback and text in Package. Subclasses supply the client id, the
 * message text and a DataSet whose first table's first row is the client record. Data, Sender,
 * ParentItemId, Lang and ItemId must be set before Create. A false result leaves a translated
 * reason in Msg for an invalid number or zero credit, but not when no number is found.
 */
using EldeTro;
using System;
using System.Data;

namespace GalvaRix
{

    public abstract class SmsLink
    {
        public BCDBInterface Data { get; set; }
        public short ClientsItemId { get; set; }
        // Calculated
        public ISmsSender Sender { get; set; }
        public string Msg { get; set; }

        public short ParentItemId { get; set; }
        public short Lang { get; set; }

        // Appropriate JpTables.bJpLinkCallbacks items
        public short ItemId { get; set; }
        public SmsPackage Package { get; set; }

        public bool bWhatsApp { get; set; }

        private DataSet _Client;

        public bool Create()
        {
            return _Create();
        }

        private bool _Create()
        {
            // Reads sTel1 from the first client row, which must exist; every later step starts
            // from this value.
            var Cell = Client.Tables[0].Rows[0]["sTel1"].ToString();
            if (!bWhatsApp)
            {

                // On the SMS path an invalid sTel1 is replaced by sTel2. If reading sTel2 throws,
                // the catch keeps sTel1, and a number still failing the check is blanked so the
                // empty test below stops.
                if (!CSmsFriendlyLinkParams.CheckCellNo(Cell))
                {
                    //Tel2?
                    try
                    {
                        Cell = Client.Tables[0].Rows[0]["sTel2"].ToString();
                    }
                    catch { }
                }
                if (!CSmsFriendlyLinkParams.CheckCellNo(Cell))
                {
                    Cell = String.Empty;
                }
            }
            else
            {
                // WhatsApp numbers are not pre-checked here, only stripped of plus signs, hyphens
                // and spaces, so "+1 555-0100" becomes "15550100".
                Cell = Cell.Replace("+", "");
                Cell = Cell.Replace("-", "");
                Cell = Cell.Replace(" ", "");
            }

            // isGlobal?? override cell
            Cell = Sender.GetSmsCell(Cell);
            // An empty result here returns false without setting Msg.
            if (string.IsNullOrEmpty(Cell))
            {
                return false;
            }

            // check param
            if (!CSmsFriendlyLinkParams.CheckCellNo(Cell))
            {
                Msg = String.Format("{0} {1}", Data.Translate("No.", Lang), Data.Translate("Not Valid", Lang));
                return false;
            }

            // chk client member valid:
            DataSet dsChk = Data.dsItem(ParentItemId);

            // Only SMS sends need credit: an iSMSCredit below 1 on the parent item's first row
            // fails with message 383, with "@1" replaced by "0".
            if (!bWhatsApp)
            {
                // chk use can use sms:
                if (Convert.ToInt32(dsChk.Tables[0].Rows[0]["iSMSCredit"]) < 1)
                {
                    // client: {0} 0 sms credit   'original msg:
                    Msg = Data.Msg(383, Lang).Replace("@1", "0");

                    return false;
                }
            }

            // callback
            var CallBack = "";
            if (!bWhatsApp)
            {
                // Only SMS sends get a callback, and a null from CItem.sGetCallBack becomes an
                // empty string so Package.Callback is never null.
                CallBack = CItem.sGetCallBack(Data, this.ItemId);
                if (CallBack == null)
                {
                    CallBack = "";
                }
            }

            // Text is read from the subclass at this point, and the package always targets exactly
            // one number.
            Package = new SmsPackage { Callback = CallBack, Cells = new string[] { Cell }, Text = Text };

            return true;
        }

        public abstract int ClientId { get; }
        public abstract string Text { get; }
        protected abstract DataSet Client { get; }

        private eLang_t? _ClientLang;
        /// <summary>
        /// Computed once per instance: it starts from Lang and is replaced by the client row's
        /// iLang when that can be read and converted. Any exception keeps Lang.
        /// </summary>
        protected eLang_t ClientLang
        {
            get
            {
                if (!_ClientLang.HasValue)
                {
                    _ClientLang = (eLang_t)Lang;
                    try
                    {
                        _ClientLang = (eLang_t)Convert.ToInt16(Client.Tables[0].Rows[0]["iLang"]);
                    }
                    catch { }
                }
                return _ClientLang.Value;
            }
        }

    }

    /// <summary>
    /// Result of a successful Create: the recipient numbers, the callback, which is empty for
    /// WhatsApp, and the message text.
    /// </summary>
    public class SmsPackage
    {
        public string[] Cells { get; set; }
        public string Callback { get; set; }
        public string Text { get; set; }
    }
}
