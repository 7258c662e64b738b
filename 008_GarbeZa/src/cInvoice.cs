/*
 * Displays, prints and cancels stored invoice documents, and turns an invoice's header, lines and
 * tenders into XML for an XSL view or a POS slip. Print reads the header row by item and internal
 * key and sets this object's eInvoiceType, iClientId and iResItemId. It then uses InvoiceJoin
 * counts to decide whether the viewer offers a cancel button, builds the XML with xmlInvoice and
 * shows it in a frmSimpleHtml dialog. When that dialog closes with OK, Yes or Retry, Print copies
 * the base document into a new credit document with FillInvoiceOrRecieptCredit, lets Ask_dtValue
 * choose its value date, refunds card tenders through the EZCredit form, inserts the credit and
 * links it to the base. PosPrinterPrint hands printing to CPosPrn_Invoice, and Duplicate copies
 * this document into another CInvoice; queries go through the _mdb handle and settings through
 * _Token.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;
using EZdb;
using EldeTro;
using GalvaRix;
using GalvaRix.Invoice;
using System.Xml;
using EZdb.MyClasses;
using EZMisc;
using CalvoNix;

namespace GarbeZa
{
    /// <summary>
    /// Abstract base for concrete invoice objects. The cancellation code builds its new credit
    /// documents as CInvoiceOffLine or CInvoiceOnLine, depending on _Token.eAppMode, and fills them
    /// from this object's stored header through FillInvoiceOrRecieptCredit.
    /// </summary>
    public abstract class CInvoice : BCInvoice
    {
        #region Constructor
        /// <summary>
        /// Leaves _Token, _mdb and the line lists to the base constructor. Every method here
        /// dereferences _Token and _mdb, so objects made this way need those set before Print,
        /// xmlInvoice or the fill methods are called.
        /// </summary>
        public CInvoice() : base() { }

        /// <summary>
        /// Stores the session token and database handle that every query and dialog below uses. It
        /// also starts both line lists empty. FillInvoiceOrRecieptCredit and Duplicate add to
        /// lstInvoiceLines of the target object without creating it, so the list must exist
        /// beforehand.
        /// </summary>
        protected CInvoice(CInfoToken Token, CMdb mdb)
        {
            _Token = Token;
            _mdb = mdb;
            // Starting the lists empty means a later fill appends to nothing. A reused object
            // would keep the lines it already holds.
            lstInvoiceLines = new List<CInvoiceLine>();
            lstTenderLines = new List<CInvoiceTenderLine>();
        }
        #endregion

        #region Print
        /// <summary>
        /// Every Print overload funnels into the six-argument version. This one passes internal key
        /// 0 together with an already loaded data set, so the key-based header queries in the main
        /// version match no row for that key.
        /// </summary>
        public override void Print(IWin32Window _FrmParent, CItem Item, DataSet dsInvoice)
        {
            Print(_FrmParent, Item, 0, false, dsInvoice);
        }

        /// <summary>
        /// Shows the stored document identified by item and internal key without sending it to the
        /// printer first.
        /// </summary>
        public override void Print(IWin32Window _FrmParent, CItem Item, int iInvoiceInternalKey)
        {
            Print(_FrmParent, Item, iInvoiceInternalKey, false);
        }

        /// <summary>
        /// Passes a null data set, so xmlInvoice takes its database-backed path and reads the
        /// invoice itself.
        /// </summary>
        public override void Print(IWin32Window _FrmParent, CItem Item, int iInvoiceInternalKey, bool bPrint)
        {
            Print(_FrmParent, Item, iInvoiceInternalKey, bPrint, null);
        }

        /// <summary>
        /// Treats the call as a repeat view (bFirstPrint false). For the invoice types handled by
        /// the first branch below, that is the case in which the cancel-and-credit button may be
        /// offered.
        /// </summary>
        public override void Print(IWin32Window _FrmParent, CItem Item, int iInvoiceInternalKey, bool bPrint, DataSet dsInvoice)
        {
            bool firstPrint = false;
            Print(_FrmParent, Item, iInvoiceInternalKey, bPrint, dsInvoice, firstPrint);
        }

        /// <summary>
        /// Main viewer and cancellation workflow. The first phase gathers type, client language,
        /// XML and button state under one kept-open connection. The second phase shows the dialog
        /// and flags the document as printed. The third phase runs only for an OK, Yes or Retry
        /// result and creates a credit or cancellation document. Several dialogs and failed card
        /// refunds end the method early with a return.
        /// </summary>
        public override void Print(IWin32Window _FrmParent, CItem Item, int iInvoiceInternalKey, bool bPrint, DataSet dsInvoice, bool bFirstPrint)
        {
            #region
            string sSQL;
            // Starts as "error" so that the log entry written when xmlInvoice throws carries this
            // marker. The value is then replaced by an empty string before it reaches the form.
            string sXml = "error";
            // Language 0 is the fallback whenever the client or its language cannot be read. It
            // also drives the XSL choice, the forced form language and the text direction further
            // down.
            Int16 iLang = 0;
            // Created lazily, first for the printed-flag call to the web service and then reused
            // by the cancellation branches. Those branches create it themselves if it is still
            // null.
            CWebService Service = null;
            frmSimpleHtml frm = new frmSimpleHtml(_Token);
            int iInvoiceId = 0;
            // Nothing in this method changes this flag, so the XSL selection below takes the wide
            // Invoice.xsl path.
            bool narrowInv = false;
            DataSet ds = null;
            CItem ResItem = null;

            try
            {
                #region Setting Form's bShowBtActions , sInvoiceDisplayType
                // Keeps one connection open across the several header, client and join queries
                // that follow. The finally block resets it even when a query throws.
                _mdb.bKeepConnOpen = true;

                sSQL = "SELECT iInvoiceType, sIsraelInvoiceId FROM InvoiceHeader WHERE iItemId = " + Item.iInvoiceItemId + " AND iInvoiceInternalKey = " + iInvoiceInternalKey;
                // The header row supplies the document type and whether an Israel invoice id has
                // already been assigned.
                DataSet dsInvoice_h = _mdb.ds(sSQL);

                // Sets the instance field, which later decides the caption, the slip type and the
                // cancellation branch. A missing header row throws here, and the outer catch logs
                // it. The form is still shown, with whatever eInvoiceType the object already held.
                this.eInvoiceType = (eInvoiceType_t)
                Convert.ToInt32(dsInvoice_h.Tables[0].Rows[0]["iInvoiceType"]);

                string sIsrIDInv = "";
                // A missing column or a DBNull leaves the id empty. That case is treated the same
                // as no id assigned.
                try { sIsrIDInv = dsInvoice_h.Tables[0].Rows[0]["sIsraelInvoiceId"].ToString(); }
                catch { }
                // The actions button on the viewer is offered only while the document has no
                // Israel invoice id. Once an id exists, the button is hidden.
                if (string.IsNullOrEmpty(sIsrIDInv))
                {
                    frm.bShowBtActions = true;
                }
                else
                {
                    frm.bShowBtActions = false;
                }
                // The button caption comes from message number 2149, translated into the user's
                // language rather than the client's.
                frm.sbtActions_Title = _mdb.Msg(2149, _Token.eLang);

                sSQL = "SELECT iInvoiceId FROM InvoiceHeader WHERE iItemId = " + Item.iInvoiceItemId + " AND iInvoiceInternalKey = " + iInvoiceInternalKey;
                // The document number read here is passed to frm.SetInvoice together with the
                // internal key.
                iInvoiceId = _mdb.ExecuteIntScalar(sSQL);
                #endregion

                #region Language of client
                // When the header's iResItemId is null, the SQL falls back to the header's own
                // iItemId. The resulting item later locates the client's language and e-mail
                // address under its parent item.
                sSQL = "SELECT iClientId, case when iResItemId is null then iItemId else iResItemId end as iResItemId FROM InvoiceHeader WHERE iItemId = " + Item.iInvoiceItemId + " AND iInvoiceInternalKey = " + iInvoiceInternalKey;
                try
                {
                    // Any failure in this block, including a missing row or a value too large for
                    // Int16, lands in the catch. The catch sets iClientId to 0, which skips the
                    // language query and the e-mail lookup.
                    ds = _mdb.ds(sSQL);

                    iClientId = Convert.ToInt32(ds.Tables[0].Rows[0]["iClientId"]);

                    iResItemId = Convert.ToInt16(ds.Tables[0].Rows[0]["iResItemId"]);

                    // A stored zero falls back to the item passed in by the caller.
                    if (iResItemId == 0)
                        iResItemId = Item.iItemId;
                }
                catch { iClientId = 0; }
                // ResItem must resolve to an item here, because its iParentItemId feeds the client
                // language query and the e-mail lookup below.
                ResItem = _Token.GetItem(iResItemId);

                sSQL = "SELECT C.iLang FROM Clients as C WHERE iItemId = " + ResItem.iParentItemId + " AND C.iClientId = " + iClientId;
                try
                {
                    // The language is looked up only for a known client. Any read or conversion
                    // failure keeps language 0.
                    if (iClientId > 0)
                        iLang = Convert.ToInt16(_mdb.ExecuteScaler(sSQL));
                }
                catch
                {
                    iLang = 0;
                }
                #endregion

                #region xml for xsl
                try
                {
                    // The XML is rendered in the client's language, not the user's, so the printed
                    // document follows the client.
                    sXml = xmlInvoice(Item.iInvoiceItemId, iInvoiceInternalKey, (eLang_t)iLang, dsInvoice);
                    sSQL = "SELECT iOrderId FROM InvoiceHeader WHERE iItemId = " +
                        Item.iInvoiceItemId + " AND iInvoiceInternalKey = " + iInvoiceInternalKey;
                }
                catch (Exception e)
                {
                    // Logs the failure together with the "error" marker and passes an empty XML
                    // string to the form instead of partial output.
                    CLogger.LogErr("CInvoice.Print.sXml = xmlInvoice, sXml: " + sXml, e);
                    sXml = "";
                }

                // This first branch covers every type not named in the list, for example Invoice
                // and InvoiceReciept. The named types each get their own branch below, and each
                // branch decides from an InvoiceJoin count whether to show the OK button with a
                // cancel label.
                if (eInvoiceType != eInvoiceType_t.Reciept
                    && eInvoiceType != eInvoiceType_t.InvoiceCredit
                    && eInvoiceType != eInvoiceType_t.Sale
                    && eInvoiceType != eInvoiceType_t.SaleCredit
                    && eInvoiceType != eInvoiceType_t.ServiceInvoice
                    && eInvoiceType != eInvoiceType_t.ServiceInvoiceCredit
                    && eInvoiceType != eInvoiceType_t.RoomCharge
                    && eInvoiceType != eInvoiceType_t.BillingDeal
                    && eInvoiceType != eInvoiceType_t.Zmanim_InvoiceSupply
                    && eInvoiceType != eInvoiceType_t.Zmanim_InvoiceServices
                    && eInvoiceType != eInvoiceType_t.Zmanim_ShipmentSupply
                    && eInvoiceType != eInvoiceType_t.Zmanim_ReceiptSupply
                    && eInvoiceType != eInvoiceType_t.InvReqOrder
                    )
                {
                    // On a first print the cancel button is never offered for these types.
                    if (!bFirstPrint)
                    {
                        #region

                        // Counts active join lines (iLineStatus 1) that link this document as the
                        // base of another document whose header iInvoiceType is 3. The
                        // placeholders are replaced textually with the item and key values.
                        sSQL = "SELECT 	count(iLineId) FROM InvoiceJoin as IJ inner join InvoiceHeader as IH2 on IJ.iItemId = IH2.iItemId and IJ.iInvInternalKey = IH2.iInvoiceInternalKey WHERE IJ.iItemId = @iItemId and IJ.iBaseInvInternalKey = @iInvoiceInternalKey and IJ.iLineStatus = 1 and IH2.iInvoiceType = 3";
                        sSQL = sSQL.Replace("@iItemId", Item.iInvoiceItemId.ToString());
                        sSQL = sSQL.Replace("@iInvoiceInternalKey", iInvoiceInternalKey.ToString());

                        // Only when no such joined document exists does the form show the OK
                        // button, which later triggers the cancel-and-credit path.
                        if (Convert.ToInt32(_mdb.ExecuteScaler(sSQL)) == 0)
                        {
                            string sText = "";
                            frm.bShowBtOk = true;

                            // The button label is assembled word by word from dictionary
                            // translations in the user's language.
                            sText = _Token.Dictionary.Translate("Cancel", _Token.eLang);
                            sText += " " + _Token.Dictionary.Translate("invoice", _Token.eLang);
                            sText += " - " + _Token.Dictionary.Translate("create", _Token.eLang);
                            sText += " " + _Token.Dictionary.Translate("Credit", _Token.eLang);
                            sText += " " + _Token.Dictionary.Translate("Invoice", _Token.eLang);
                            frm.sBtOkText = sText;
                        }

                        #endregion
                    }

                }
                else if (eInvoiceType == eInvoiceType_t.Reciept || eInvoiceType == eInvoiceType_t.BillingDeal)
                {
                    #region

                    // Counts joined documents of the same type that fully reverse this one. The
                    // base amount must be positive, the joined amount negative and the absolute
                    // values equal. For example, a base of 100 with a joined -100 counts 1 and
                    // hides the button. A joined -40 does not count, so the button stays
                    // available.
                    sSQL = @"SELECT 	count(iLineId) 
FROM InvoiceJoin as IJ 
inner join InvoiceHeader as IH1 on IJ.iItemId = IH1.iItemId and IJ.iBaseInvInternalKey = IH1.iInvoiceInternalKey  
inner join InvoiceHeader as IH2 on IJ.iItemId = IH2.iItemId and IJ.iInvInternalKey = IH2.iInvoiceInternalKey 
WHERE IJ.iItemId = @iItemId and IJ.iBaseInvInternalKey = @iInvoiceInternalKey and IJ.iLineStatus = 1 and IH2.iInvoiceType = @iInvoiceType
and IH1.cAmount > 0 and IH2.cAmount < 0 and abs(IH1.cAmount) = abs(IH2.cAmount)";
                    sSQL = sSQL.Replace("@iItemId", Item.iInvoiceItemId.ToString());
                    sSQL = sSQL.Replace("@iInvoiceInternalKey", iInvoiceInternalKey.ToString());
                    // The type placeholder receives the numeric enum value of Reciept or
                    // BillingDeal, matching the document being viewed.
                    sSQL = sSQL.Replace("@iInvoiceType", eInvoiceType == eInvoiceType_t.Reciept ?
                        ((int)eInvoiceType_t.Reciept).ToString() : ((int)eInvoiceType_t.BillingDeal).ToString());

                    // A zero count means no full reversal exists yet, so cancelling is still
                    // offered.
                    if (Convert.ToInt32(_mdb.ExecuteScaler(sSQL)) == 0)
                    {
                        string sText = "";
                        frm.bShowBtOk = true;

                        if (eInvoiceType == eInvoiceType_t.Reciept)
                        {
                            // Receipts get a two-part label naming both the cancel and the credit
                            // receipt it creates.
                            sText = _Token.Dictionary.Translate("Cancel", _Token.eLang);
                            sText += " " + _Token.Dictionary.Translate("Reciept", _Token.eLang);
                            sText += " - " + _Token.Dictionary.Translate("create", _Token.eLang);
                            sText += " " + _Token.Dictionary.Translate("Credit", _Token.eLang);
                            sText += " " + _Token.Dictionary.Translate("Reciept", _Token.eLang);
                        }
                        else if (eInvoiceType == eInvoiceType_t.BillingDeal)
                        {
                            // Billing deals get a shorter label built from the VendorPayments
                            // dictionary word.
                            sText = _Token.Dictionary.Translate("Cancel", _Token.eLang);
                            sText += " " + _Token.Dictionary.Translate("VendorPayments", _Token.eLang);
                        }
                        else
                        {
                            sText = _mdb.Translate("Cancel", _Token.eLang);
                            sText += " " + _mdb.Translate(eInvoiceType.ToString(), _Token.eLang);
                        }
                        frm.sBtOkText = sText;
                    }

                    #endregion
                }
                else if (eInvoiceType == eInvoiceType_t.InvReqOrder)
                {
                    #region

                    // For InvReqOrder documents, any join line at all hides the button, whether
                    // this document is the base or the joined one. Line status is not checked
                    // here.
                    sSQL = "SELECT 	count(iLineId) FROM InvoiceJoin as IJ WHERE IJ.iItemId = @iItemId and (IJ.iBaseInvInternalKey = @iInvoiceInternalKey OR IJ.iInvInternalKey = @iInvoiceInternalKey)";
                    sSQL = sSQL.Replace("@iItemId", Item.iInvoiceItemId.ToString());
                    sSQL = sSQL.Replace("@iInvoiceInternalKey", iInvoiceInternalKey.ToString());

                    if (Convert.ToInt32(_mdb.ExecuteScaler(sSQL)) == 0)
                    {
                        string sText = "";
                        frm.bShowBtOk = true;

                        sText = _mdb.Translate("Cancel", _Token.eLang);
                        sText += " " + _mdb.Translate(eInvoiceType.ToString(), _Token.eLang);

                        frm.sBtOkText = sText;
                    }

                    #endregion
                }
                else if (eInvoiceType == eInvoiceType_t.Sale)
                {
                    #region

                    // A Sale is blocked only by join lines in which it is the base document.
                    sSQL = "SELECT 	count(iLineId) FROM InvoiceJoin as IJ WHERE IJ.iItemId = @iItemId and IJ.iBaseInvInternalKey = @iInvoiceInternalKey ";
                    sSQL = sSQL.Replace("@iItemId", Item.iInvoiceItemId.ToString());
                    sSQL = sSQL.Replace("@iInvoiceInternalKey", iInvoiceInternalKey.ToString());

                    if (Convert.ToInt32(_mdb.ExecuteScaler(sSQL)) == 0)
                    {
                        string sText = "";
                        frm.bShowBtOk = true;

                        sText = "";
                        sText += _mdb.Translate("Cancel", _Token.eLang);
                        // The Sale label announces two choices. The actual choice is made later in
                        // a CMsg.ShowOptions dialog once OK is pressed.
                        sText += " " + _mdb.Translate("or", _Token.eLang) + " ";
                        sText += _mdb.Translate("Create", _Token.eLang);
                        sText += " " + _mdb.Translate("InvoiceReceipt2", _Token.eLang);
                        sText += " - " + _mdb.Translate("Based on", _Token.eLang);
                        sText += " " + _mdb.Translate("ServiceInvoice", _Token.eLang);

                        frm.sBtOkText = sText;
                    }

                    #endregion
                }
                else if (eInvoiceType == eInvoiceType_t.Zmanim_InvoiceSupply ||
                    eInvoiceType == eInvoiceType_t.Zmanim_InvoiceServices ||
                    eInvoiceType == eInvoiceType_t.Zmanim_ShipmentSupply ||
                    eInvoiceType == eInvoiceType_t.Zmanim_ReceiptSupply)
                {
                    #region Cancel Inv/Rcpt
                    // The four Zmanim types use the same both-directions join test as InvReqOrder.
                    // Their label names the specific type through the dictionary.
                    sSQL = "SELECT 	count(iLineId) FROM InvoiceJoin as IJ WHERE IJ.iItemId = @iItemId and (IJ.iBaseInvInternalKey = @iInvoiceInternalKey OR IJ.iInvInternalKey = @iInvoiceInternalKey)";
                    sSQL = sSQL.Replace("@iItemId", Item.iInvoiceItemId.ToString());
                    sSQL = sSQL.Replace("@iInvoiceInternalKey", iInvoiceInternalKey.ToString());

                    if (Convert.ToInt32(_mdb.ExecuteScaler(sSQL)) == 0)
                    {
                        string sText = "";
                        frm.bShowBtOk = true;

                        sText = "";
                        sText += _mdb.Translate("Cancel", _Token.eLang);
                        sText += " " + _Token.Dictionary.Translate(eInvoiceType.ToString(), _Token.eLang);

                        frm.sBtOkText = sText;
                    }
                    #endregion
                }
                else if (eInvoiceType == eInvoiceType_t.ServiceInvoice || eInvoiceType == eInvoiceType_t.ServiceInvoiceCredit)
                {
                    #region

                    // Service invoices and their credits use the same both-directions join test,
                    // so a service invoice that already has any linked document cannot be
                    // cancelled from here.
                    sSQL = "SELECT 	count(iLineId) FROM InvoiceJoin as IJ WHERE IJ.iItemId = @iItemId and (IJ.iBaseInvInternalKey = @iInvoiceInternalKey OR IJ.iInvInternalKey = @iInvoiceInternalKey)";
                    sSQL = sSQL.Replace("@iItemId", Item.iInvoiceItemId.ToString());
                    sSQL = sSQL.Replace("@iInvoiceInternalKey", iInvoiceInternalKey.ToString());

                    if (Convert.ToInt32(_mdb.ExecuteScaler(sSQL)) == 0)
                    {
                        string sText = "";
                        frm.bShowBtOk = true;

                        sText = "";
                        sText += _mdb.Translate("Cancel", _Token.eLang);
                        sText += " " + _Token.Dictionary.Translate(eInvoiceType.ToString(), _Token.eLang);
                        frm.sBtOkText = sText;
                    }

                    #endregion
                }
                #endregion
            }
            catch (Exception e)
            {
                // Any failure in the gathering phase is only logged. The dialog is still built and
                // shown with whatever values were collected before the exception.
                CLogger.LogErr("CInvoice.Print1", e);
            }
            finally { _mdb.bKeepConnOpen = false; }

            #region caption
            // Captions are translated into the client's language. For InvoiceReciept the second
            // word uses the user's language instead.
            if (eInvoiceType == eInvoiceType_t.InvoiceReciept)
            {
                frm.sTitle = _mdb.Translate(eInvoiceType_t.Invoice.ToString(), (eLang_t)iLang) + " " +
                    _mdb.Translate(eInvoiceType_t.Reciept.ToString(), _Token.eLang);
            }
            else if (eInvoiceType == eInvoiceType_t.InvoiceCredit)
                frm.sTitle = _mdb.Translate("Credit Invoice", (eLang_t)iLang);
            else
                frm.sTitle = _mdb.Translate(eInvoiceType.ToString(), (eLang_t)iLang);
            #endregion

            #region CC email (auto)
            // The client's e-mail address is looked up only for a known client, using the
            // reservation item's parent.
            frm.sEmailAdd = iClientId > 0 ? _mdb.sEmailAdd(ResItem.iParentItemId, iClientId) : "";

            try
            {
                // Auto-CC applies only when the global parameter equals "True". The CC address is
                // read per item using this object's iItemId.
                bool bAutoCCMail = _mdb.GetParam("bInvAutoCCMail") == "True";
                frm.sCC = bAutoCCMail ? _mdb.GetParam(this.iItemId, "InvAutoCCMailAdd") : "";
            }
            catch { }
            #endregion

            #region widning

            if (!narrowInv)
            {
                // Resolves the XSL file path for the client's language. Invoice_Narrow.xsl is used
                // instead only when narrowInv is true.
                frm.sXslPath = XslFactory.XmlXslPath(_Token, _mdb, (eLang_t)iLang,
                    "Invoice.xsl"
                    );
            }
            else
            {
                frm.sXslPath = XslFactory.XmlXslPath(_Token, _mdb, (eLang_t)iLang,
                    "Invoice_Narrow.xsl");
            }

            #endregion

            frm.sXML = sXml;

            // Hands the form the identifiers it needs for its own actions, such as reprinting
            // through the POS parameters below.
            frm.SetInvoice(Item.iInvoiceItemId, iInvoiceId, eInvoiceType, iInvoiceInternalKey);

            #region pos send procedure
            // Maps the document type to a POS slip type. Types not listed keep the Invoice slip,
            // and InvoiceCredit shares the InvoiceReceipt slip with InvoiceReciept.
            ePrnSlipType_t ePrnSlipType = ePrnSlipType_t.Invoice;
            switch (eInvoiceType)
            {
                case eInvoiceType_t.InvoiceReciept:
                case eInvoiceType_t.InvoiceCredit:
                    ePrnSlipType = ePrnSlipType_t.InvoiceReceipt;
                    break;
                case eInvoiceType_t.Reciept:
                    ePrnSlipType = ePrnSlipType_t.Receipt;
                    break;
                case eInvoiceType_t.Invoice:
                    ePrnSlipType = ePrnSlipType_t.Invoice;
                    break;
                case eInvoiceType_t.Sale:
                    ePrnSlipType = ePrnSlipType_t.Invoice;
                    break;
            }
            // POS printing from the form is enabled only when a POS printer is configured and POS
            // printing is switched on for this slip type.
            frm.bPosPrinter = _Token.PrintSettings.bPosPrinter
                && _Token.PrintSettings.bPosPrint(ePrnSlipType);

            // Tilde-separated parameters. For example, item 12 and key 345 give "Invoice~12~345".
            frm.sPosPrintParams = "Invoice~" + Item.iInvoiceItemId.ToString() + "~" + iInvoiceInternalKey.ToString();
            #endregion

            #region forcing language
            // When the client's language differs from the session's, the form is told to render in
            // the client's language.
            if (iLang != _Token.iLang)
            {
                frm.eForceLang = (eLang_t)iLang;
            }
            #endregion

            // Only Hebrew switches the form to right-to-left; every other language is shown
            // left-to-right.
            frm.eDir = (iLang == (int)eLang_t.Heb) ? eDir_t.rtl : eDir_t.ltr;

            frm.eType = eSimpleHtml_t.Invoice;
            frm.LoadHtml(500, 360, _mdb);
            // With bPrint set, the document is sent to the printer and then still shown, so both
            // paths wait for the user in ShowDialog.
            if (bPrint)
            {
                frm.Print();
                frm.ShowDialog(_FrmParent);
            }
            else
                frm.ShowDialog(_FrmParent);

            // The printed flag is set only the first time, when bPrint is still 0. A later view of
            // the same document skips the update and the web-service call.
            sSQL = "select count(iItemId) FROM InvoiceHeader WHERE bPrint = 0 and iItemId = " + Item.iInvoiceItemId + " and iInvoiceInternalKey = " + iInvoiceInternalKey;
            if (_mdb.ExecuteIntScalar(sSQL) > 0)
            {
                sSQL = "UPDATE InvoiceHeader SET bPrint = 1 WHERE iItemId = " + Item.iInvoiceItemId + " and iInvoiceInternalKey = " + iInvoiceInternalKey;
                _mdb.ExecuteSQL(sSQL);

                // Online installations also report the printed flag to the web service. A failure
                // there is only logged, so the local flag stays set even if the server was not
                // told.
                if (_Token.eAppMode == AppMode.OnLine)
                {
                    #region update to webserver
                    try
                    {
                        if (Service == null)
                            Service = new CWebService(_Token);
                        Service.InvoiceSetPrint(Item.iInvoiceItemId, iInvoiceInternalKey);
                    }
                    catch (Exception e)
                    {
                        CLogger.LogErr("CInvoice.OnLine.Service.InvoiceSetPrint ", e);
                    }
                    #endregion
                }
            }
            #endregion
            #region buttons

            // Only these three dialog results lead to cancellation or follow-up actions. Closing
            // the viewer any other way ends Print here.
            if (frm.DialogResult == DialogResult.OK
                || frm.DialogResult == DialogResult.Yes
                || frm.DialogResult == DialogResult.Retry)
            {
                #region allowable permission

                #region
                // Users with no permission are refused outright. Users at clerk level or lower are
                // refused only when the per-item bInv_Clrk_OnlyHMK parameter equals "True".
                if (_Token.eUserPermission == eUserPermission_t.None)
                {
                    CMsg.Show(_Token,
                    _mdb.Translate("Access denied", _Token.eLang),
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Exclamation);
                    return;
                }
                else if (_Token.eUserPermission <= eUserPermission_t.Clerk)
                {
                    string str =
                        _mdb.GetParam(_Token.iInvoiceItemId, "bInv_Clrk_OnlyHMK");
                    if (str == true.ToString())
                    {
                        CMsg.Show(_Token,
                        _mdb.Translate("Access denied", _Token.eLang),
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Exclamation);
                        return;
                    }
                }
                #endregion

                // Set by the Sale and other-document branches below. It decides whether the
                // general cancel section further down runs.
                bool bCancel = false;
                #endregion
                #region button selected

                #region CANCEL Receipt / BillingDeal / InvReqOrder by a credit of the same type
                // Receipts, billing deals and InvReqOrder documents are cancelled by a credit
                // document of the same type, filled from this document with negated amounts.
                if (eInvoiceType == eInvoiceType_t.Reciept ||
                    eInvoiceType == eInvoiceType_t.BillingDeal ||
                    eInvoiceType == eInvoiceType_t.InvReqOrder)
                {
                    #region question dialog
                    // Continues only when CMsg.Show reports OK for the question from message 111.
                    // Any other answer ends Print without creating anything.
                    if (CMsg.Show(_Token,
                        _mdb.Msg(111 //'cancel invoice and create credit Invoice
                        , _Token.eLang),
                    System.Windows.Forms.MessageBoxButtons.YesNo,
                    System.Windows.Forms.MessageBoxIcon.Question) != System.Windows.Forms.DialogResult.OK)
                        return;
                    #endregion

                    #region Copy credit document from the original document

                    // The credit document's class follows the application mode. In online mode the
                    // cast of this object to CInvoiceOnLine must succeed, because the new document
                    // reuses this object's Service.
                    BCInvoice newInv;
                    if (_Token.eAppMode == AppMode.OffLine)
                    {
                        newInv = new CInvoiceOffLine(_Token, _mdb);
                    }
                    else
                    {
                        newInv = new CInvoiceOnLine(_Token, _mdb);
                        ((CInvoiceOnLine)newInv).Service = ((CInvoiceOnLine)this).Service;
                    }
                    // The target type is the same as the original's. FillInvoiceOrRecieptCredit
                    // reads it to choose the signs of the copied amounts.
                    newInv.InvoiceType = eInvoiceType;

                    // These values are set before the fill, and the fill then overwrites iClientId
                    // from the base document's header.
                    newInv.iClientId = this.iClientId;
                    newInv.iCurrency = this.iCurrency;

                    newInv.sRemark = "";
                    // The fill reads the base document using this object's iItemId, not the item
                    // id set on newInv here.
                    newInv.iItemId = Item.iInvoiceItemId;

                    // Copies tenders, header and lines of this document into newInv, negating
                    // amounts. A false result does not stop the date question below. It only skips
                    // the refund, insert and link steps.
                    bool bOk = FillInvoiceOrRecieptCredit(newInv.InvoiceType, this.iInvoiceInternalKey, ref newInv);
                    #endregion

                    #region apply orig date to cur
                    // Only the month numbers of the base value date and the current date are
                    // compared. When they differ, Ask_dtValue decides between today and the
                    // original value date.
                    if (newInv.dtValue.Month != DateTime.Now.Month)
                    {
                        // cancellation in new month
                        // ask for cur/orig date of this new cancellation
                        var resultDate = Ask_dtValue(_FrmParent, newInv.dtValue);
                        // A cancelled date choice abandons the whole cancellation before any
                        // refund or insert has happened.
                        if (!resultDate.Item1)
                        {
                            return;
                        }
                        else
                        {
                            // keep/replace new cancellation date (cur/orig)
                            newInv.dtValue = resultDate.Item2;
                        }
                    }
                    #endregion

                    if (bOk)
                    {
                        // Each credit-card tender line of the new credit document is refunded
                        // through the EZCredit form before the credit is stored.
                        for (int i = 0; i < newInv.lstTenderLines.Count; i++)
                        {
                            CInvoiceTenderLine line = newInv.lstTenderLines[i];
                            if (line.iTenderId == (int)eTenderType_t.CreditCard)
                            {
                                bool bUseEZCredit = false;
                                // Only a Reciept credit can use EZCredit on this path. Clerks and
                                // lower use it automatically, and higher users are asked with
                                // message 393. For BillingDeal and InvReqOrder documents the flag
                                // stays false, so their card lines are not refunded here.
                                if (newInv.InvoiceType == eInvoiceType_t.Reciept)//auto - ezcredit
                                {
                                    bUseEZCredit = false;

                                    if (_Token.eUserPermission <= eUserPermission_t.Clerk)
                                    {
                                        bUseEZCredit = true;
                                    }
                                    #region
                                    else if (CMsg.Show(_Token, _mdb.Msg(393 //'ez credit
                                        , _Token.eLang),
                                    System.Windows.Forms.MessageBoxButtons.YesNo,
                                    System.Windows.Forms.MessageBoxIcon.Question)
                                        == System.Windows.Forms.DialogResult.OK)
                                    {
                                        bUseEZCredit = true;
                                    }
                                    #endregion
                                }
                                if (bUseEZCredit)
                                {
                                    #region credit card procedure
                                    // sDetails is a semicolon-separated record. Field 0 is the
                                    // card company, field 1 the payment type, field 2 the number
                                    // of payments, fields 5 to 7 the card number, expiry and owner
                                    // id, and the optional fields 8 to 11 hold sCVV, the
                                    // validation number, the PCI token and the token flag.
                                    string[] ccDetails = line.sDetails.Split(Convert.ToChar(";"));
                                    int iCardCredCompany = Convert.ToInt32(ccDetails[0]);
                                    // The stored payment type is one higher than the enum value,
                                    // so a stored "1" becomes enum value 0.
                                    eCC_PaymentType_t ePaymentType = (eCC_PaymentType_t)(Convert.ToInt32(ccDetails[1]) - 1);
                                    int iNoPayments = Convert.ToInt32(ccDetails[2]);
                                    string sCardNumber = ccDetails[5];
                                    string sCardExp = ccDetails[6];
                                    // Expiry is read as month from the first two characters and
                                    // year from the last two. For example, "0427" gives month 4
                                    // and year 27.
                                    int iMonth = Convert.ToInt32(sCardExp.Substring(0, 2));
                                    int iYear = Convert.ToInt32(sCardExp.Substring(sCardExp.Length - 2));
                                    string sCCOwnerId = ccDetails[7];

                                    string sCVV = "";
                                    // A record without field 8 leaves sCVV empty instead of
                                    // failing.
                                    try { sCVV = ccDetails[8]; }
                                    catch { }
                                    string sValidationNumber = "";
                                    if (ccDetails.Length > 9)
                                    {
                                        sValidationNumber = ccDetails[9];
                                    }

                                    string sPciToken = string.Empty;
                                    bool bEzToken = false;
                                    // Fields 10 and 11 are read together, so a record with more
                                    // than ten fields is expected to carry both the token and its
                                    // boolean flag.
                                    if (ccDetails.Length > 10)
                                    {
                                        sPciToken = ccDetails[10];
                                        bEzToken = Convert.ToBoolean(ccDetails[11]);
                                    }

                                    string sSlipXml = "";
                                    string sAuthorNo = "";
                                    GarbeZa.Forms.EZCredit frm2 = null;
                                    try
                                    {
                                        frm2 = new GarbeZa.Forms.EZCredit(_Token, _mdb, newInv.iResItemId);
                                        frm2.EzToken = bEzToken;
                                        // Opens EZCredit as a Credit action for this line. The
                                        // amount is converted to the line's currency and rounded
                                        // to two decimals; for example, -350 at rate 3.5 gives
                                        // -100.00.
                                        frm2.OpenArgs(
                                            "FrmInvoice",
                                            decimal.Round(line.cAmount / line.cExchangeRate, 2),
                                            line.iCurrency,
                                            eCC_ActionType_t.Credit,
                                            "",
                                            sCardNumber,
                                            sAuthorNo,
                                            iMonth,
                                            iYear,
                                            sCCOwnerId,
                                            sCVV,
                                            ePaymentType,
                                            iNoPayments,
                                            "",
                                            false
                                            );

                                        frm2.sPciToken = sPciToken;
                                        // The card details come from the stored record, so the
                                        // form is shown with user input disabled.
                                        frm2.bDisabledUserInput = true;
                                        frm2.ShowDialog(_FrmParent);
                                        // Only an OK result counts as a successful refund. Any
                                        // other result falls through to the finally block and then
                                        // to the return below, which abandons the whole
                                        // cancellation.
                                        if (frm2.DialogResult == System.Windows.Forms.DialogResult.OK)
                                        {
                                            #region procedure
                                            // Records whether the device cleared the charge. Slip
                                            // printing later skips such lines.
                                            line.ClearedByEmv = frm2.ClearByEmv;

                                            // A returned slip is kept on the tender line for
                                            // printing after insert. It is also written to disk in
                                            // two places.
                                            if (frm2.sSlipXml.Length > 0)
                                            {
                                                try
                                                {
                                                    sSlipXml = frm2.sSlipXml;
                                                    line.sSlipXml = sSlipXml;

                                                    string sFolder = _Token.sDataDir + @"CCSlips\";
                                                    if (!System.IO.Directory.Exists(sFolder))
                                                        System.IO.Directory.CreateDirectory(sFolder);

                                                    // The date and time separators are replaced so the
                                                    // text can be used in a file name. A name that
                                                    // already exists gets a counter suffix: "_1.dat",
                                                    // then "_2.dat", and so on.
                                                    string sSlipName = sFolder + "EZreditSlip_" +
                                                        System.DateTime.Now.ToShortDateString().Replace("/", ".") + "_" +
                                                        System.DateTime.Now.ToLongTimeString().Replace(":", ".");

                                                    string sSlipPathAndFile = sSlipName + ".dat";
                                                    int iCounter = 1;
                                                    while (System.IO.File.Exists(sSlipPathAndFile))
                                                    {
                                                        sSlipPathAndFile = sSlipName + "_" + iCounter.ToString() + ".dat";
                                                        iCounter++;
                                                    }
                                                    try
                                                    {
                                                        // A failed write is logged under its own tag and
                                                        // does not stop the second copy or the cancellation.
                                                        using (System.IO.StreamWriter sw = System.IO.File.CreateText(sSlipPathAndFile))
                                                        {
                                                            sw.Write(sSlipXml);
                                                            sw.Flush();
                                                            sw.Close();
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        CLogger.LogErr("frmInvoice.SerializeSlip.1", ex);
                                                    }

                                                    // A fixed file name in the data folder is
                                                    // overwritten with each new slip, so it always holds
                                                    // the latest one.
                                                    sSlipPathAndFile = _Token.sDataDir + @"EZreditSlip.dat";
                                                    try
                                                    {
                                                        using (System.IO.StreamWriter sw = System.IO.File.CreateText(sSlipPathAndFile))
                                                        {
                                                            sw.Write(sSlipXml);
                                                            sw.Flush();
                                                            sw.Close();
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        CLogger.LogErr("frmInvoice.SerializeSlip.2", ex);
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    CLogger.LogErr("frmInvoice.SerializeSlip.3", ex);
                                                }
                                            }
                                            try
                                            {
                                                #region
                                                // If the card company, number, expiry, owner id or
                                                // sCVV returned by the form differ from the stored
                                                // record, the record is rebuilt from the updated
                                                // field array.
                                                bool bCCNumberEdited = false;
                                                if (iCardCredCompany != frm2.iCardCredCompany
                                                    && frm2.iCardCredCompany > 0)
                                                {
                                                    ccDetails[0] = frm2.iCardCredCompany.ToString();
                                                    bCCNumberEdited = true;
                                                }
                                                // A changed card number replaces field 5 of the
                                                // record.
                                                if (sCardNumber != frm2.sCardNumber)
                                                {
                                                    ccDetails[5] = frm2.sCardNumber;
                                                    bCCNumberEdited = true;
                                                }
                                                if (sCardExp != frm2.sExp)
                                                {
                                                    ccDetails[6] = frm2.sExp;
                                                    bCCNumberEdited = true;
                                                }
                                                if (sCCOwnerId != frm2.sOwnerId)
                                                {
                                                    ccDetails[7] = frm2.sOwnerId;
                                                    bCCNumberEdited = true;
                                                }
                                                if (sCVV != frm2.sCVV)
                                                {
                                                    ccDetails[8] = frm2.sCVV;
                                                    bCCNumberEdited = true;
                                                }
                                                if (bCCNumberEdited)
                                                {
                                                    line.sDetails = "";
                                                    // The rebuild rejoins every field with semicolons in
                                                    // the original order, keeping any fields beyond
                                                    // those edited.
                                                    for (int k = 0; k < ccDetails.Length; k++)
                                                    {
                                                        if (k > 0) line.sDetails += ";";
                                                        line.sDetails += ccDetails[k];
                                                    }
                                                }
                                                // When the record splits into exactly nine fields,
                                                // the validation number is appended as is and lands
                                                // in the last field. Otherwise a semicolon comes
                                                // first, so it becomes a new field.
                                                if (line.sDetails.Split(Convert.ToChar(";")).Length == 9)
                                                    line.sDetails += frm2.sValidationNumber;
                                                else
                                                    line.sDetails += ";" + frm2.sValidationNumber;
                                                #endregion
                                            }
                                            catch (Exception exp)
                                            {
                                                // A failure while updating the record is logged, and
                                                // the refund still counts as done for this line.
                                                CLogger.LogErr("Disable Cleared Line", exp);
                                            }
                                            // Moves on to the next tender line after a successful
                                            // refund. The return after the try is reached only
                                            // when the EZCredit dialog did not close with OK.
                                            continue;
                                            #endregion
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        CLogger.LogErr("frmInvoice.fEZCredit", e);
                                        // An exception from the card form is logged and the loop
                                        // continues with the next line, so that line stays in the
                                        // credit without a refund.
                                        continue;
                                    }
                                    finally
                                    {
                                        frm2 = null;
                                    }
                                    return;
                                    #endregion
                                }
                            }
                        }
                    }
                    if (bOk)
                    {
                        // Inserts the credit and reads its new internal key from the returned data
                        // set. A missing row or a key of zero or less marks the operation as
                        // failed.
                        DataSet dsCrrInv = newInv.DBInsert(Item);
                        try
                        {
                            newInv.iInvoiceInternalKey = Convert.ToInt32(dsCrrInv.Tables[0].Rows[0]["iInvoiceInternalKey"]);
                            bOk = newInv.iInvoiceInternalKey > 0;
                        }
                        catch (Exception e) { bOk = false; CLogger.LogErr("", e); }
                    }
                    if (bOk)
                    {
                        // The join writer follows the application mode. Online it goes through the
                        // web service, creating Service if the earlier steps did not.
                        BCInvoiceJoin invJoin;
                        if (_Token.eAppMode == AppMode.OnLine)
                        {
                            if (Service == null)
                                Service = new CWebService(_Token);
                            invJoin = new CInvoiceJoin_OnLine(new CDBInterface(_mdb, Service), _Token.iItemId);
                        }
                        else
                        {
                            invJoin = new CInvoiceJoin_OffLine(new CDBInterface(_mdb, null, _Token.Cache), _Token.iItemId);
                        }
                        // Links the base document (this object's key) to the new credit inside the
                        // invoice item, so the join counts at the top of Print find it on the next
                        // view.
                        bOk = invJoin.InsLine(Item.iInvoiceItemId, this.iInvoiceInternalKey, newInv.iInvoiceInternalKey);
                        if (!bOk)
                        {
                            CLogger.LogErr("CInvoice.Print.Create Credit Reciept - Error creating InvoiceJoinLine "
                                + this.iInvoiceInternalKey.ToString() + ", " + newInv.iInvoiceInternalKey.ToString());
                        }

                        // This call's result replaces bOk, so a failed link is only logged, while
                        // a failed update is also reported by the error message below.
                        bOk = invJoin.UpdAfterRecieptCanceled(iItemId, this.iInvoiceInternalKey);
                    }
                    if (!bOk)
                    {
                        // Message 45 is the generic error notice shown when any step from fill to
                        // update failed.
                        CMsg.Show(_Token,
                            _mdb.Msg(45 //'error
                            , _Token.eLang),
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Hand);
                    }
                    if (bOk)
                    {
                        try
                        {
                            if (_Token.eAppMode == AppMode.OnLine)
                            {
                                // Online mode starts replication on another thread so the local
                                // database picks up the records written through the web service.
                                // Its failures are only logged.
                                CDoRepl.ReplOnDiferentThread(_Token);
                            }
                        }
                        catch (Exception e)
                        {
                            CLogger.LogErr("CInvoice.Replicare from WebServer", e);
                        }
                    }

                    // This path reads the POS printer choice from the session's print settings.
                    bool bPosPrinter = _Token.PrintSettings.bPosPrinter;
                    if (bOk)
                    {
                        #region print credit card slips
                        try
                        {
                            bool bCC = false;
                            List<CInvoiceTenderLine> lst = newInv.lstTenderLines;
                            // Stops at the first tender line that carries slip XML. Slips are
                            // printed only if at least one exists.
                            for (int i = 0; (lst != null && !bCC && i < lst.Count); i++)
                            {
                                if (newInv.lstTenderLines[i].sSlipXml.Length > 0)
                                {
                                    bCC = true;
                                }
                            }

                            if (bCC)
                            {
                                string sPrinter = "";
                                string sAltPrn = "";
                                // Without a POS printer, an alternate printer named by
                                // sAltPrn_EZCreditSlip is made the Windows default for the slips.
                                // A name of one character or less counts as no alternate.
                                if (!bPosPrinter)
                                {
                                    try
                                    {
                                        sAltPrn = _mdb.GetParam("sAltPrn_EZCreditSlip");
                                    }
                                    catch { sAltPrn = ""; }
                                    if (sAltPrn == null)
                                        sAltPrn = "";

                                    if (sAltPrn.Length > 1)
                                    {
                                        try
                                        {
                                            System.Drawing.Printing.PrintDocument prtDoc = new System.Drawing.Printing.PrintDocument();
                                            // The current default printer is remembered, so the
                                            // SetDefalutPrinter event can hand it back after each
                                            // slip.
                                            sPrinter = prtDoc.PrinterSettings.PrinterName;
                                            CMisc2.SetDefaultPrinter(sAltPrn);
                                        }
                                        catch (Exception e)
                                        {
                                            CLogger.LogErr("EZCredit.sAltPrn_EZCreditSlip", e);
                                        }
                                    }
                                }

                                for (int i = 0; i < newInv.lstTenderLines.Count; i++)
                                {
                                    CInvoiceTenderLine line = newInv.lstTenderLines[i];

                                    if (line.ClearedByEmv)
                                    {
                                        // by design printed by device
                                        continue;
                                    }

                                    string sSlipXml = line.sSlipXml;
                                    if (sSlipXml.Length > 0)
                                    {

                                        if (bPosPrinter)
                                        {
                                            // POS printers receive the slip XML directly, without
                                            // a preview dialog.
                                            MyClasses.CPrintingProcs.PosPrint_CCSlip(_Token, _mdb, sSlipXml);
                                        }
                                        else
                                        {
                                            if (sAltPrn.Length > 1)
                                            {
                                                // The narrow display width comes from
                                                // iNarrowDisplayWidth. It defaults to 150 when the
                                                // parameter is zero or cannot be parsed.
                                                int iNarrowWidth = 0;
                                                try { iNarrowWidth = Convert.ToInt32(_mdb.GetParam("iNarrowDisplayWidth")); }
                                                catch { }
                                                if (iNarrowWidth == 0) { iNarrowWidth = 150; }
                                                // The narrow flag and width are injected as the
                                                // first children of the slip's NewDataSet root, so
                                                // the XSL renders the narrow layout for the
                                                // alternate printer.
                                                sSlipXml = sSlipXml.Replace("<NewDataSet>", "<NewDataSet><bNarrowDisplay>1</bNarrowDisplay><iNarrowDisplayWidth>" + iNarrowWidth + "</iNarrowDisplayWidth>");
                                            }
                                            frmSimpleHtml newfrm = new frmSimpleHtml(_Token);
                                            newfrm.sTitle = _Token.Dictionary.Translate("EZCredit", _Token.eLang);
                                            newfrm.sXslPath = XslFactory.XmlXslPath(_Token, _mdb, _Token.eLang,
                                                "EZCredit_Slip.xsl");
                                            newfrm.sXML = sSlipXml;
                                            // The POS print parameters carry the whole slip XML
                                            // after an "EZCCSlip;" prefix.
                                            newfrm.sPosPrintParams = "EZCCSlip;" + sSlipXml;
                                            newfrm.LoadHtml(500, 360, _mdb);
                                            newfrm.sAltPrn = sAltPrn;

                                            if (sAltPrn.Length > 1)
                                            {
                                                newfrm.ShowDialog(_FrmParent);
                                            }
                                            else
                                                newfrm.ShowDialog(_FrmParent);
                                        }
                                    }
                                    // The alternate-printer message and the restore event run once
                                    // per tender line, whether or not that line had a slip.
                                    if (sAltPrn.Length > 1 && !bPosPrinter)
                                    {
                                        CMsg.Show(_Token,
                                            _Token.Dictionary.Translate("DefaultPrinter", _Token.eLang),
                                            System.Windows.Forms.MessageBoxButtons.OK,
                                            System.Windows.Forms.MessageBoxIcon.Information);
                                        _Token.GeneralEvent.RaiseEvent("SetDefalutPrinter", sPrinter);
                                    }
                                }
                            }
                        }
                        catch (Exception Ex) { CLogger.LogErr("frmInvoice.Print Credit Card Slips:", Ex); }
                        #endregion
                    }
                    if (bOk)
                    {
                        #region raise updload event to server
                        // The btPrintInvoice event carries "item;key;POSPRINT", or an empty last
                        // part when no POS printer is used. For example, item 12 and key 346 give
                        // "12;346;POSPRINT".
                        _Token.GeneralEvent.RaiseEvent("btPrintInvoice", newInv.iItemId.ToString()
                            + ";" + newInv.iInvoiceInternalKey.ToString()
                            + ";" + (bPosPrinter ? "POSPRINT" : ""));
                        #endregion
                    }
                }
                #endregion
                #region CANCEL or make receipt from a sale
                else if (eInvoiceType == eInvoiceType_t.Sale)
                {
                    // A Sale offers two options. Option 2 leads to the general cancel section
                    // below, option 1 raises an event to create an invoice-receipt from this sale,
                    // and any other result does nothing.
                    int iResult = CMsg.ShowOptions(
                        _FrmParent,
                        _Token,
                        _mdb.Msg(264 //'cancel invoice or make receipt
                    , _Token.eLang),
                        _mdb.Translate("Cancel", _Token.eLang)
                        + " "
                        + _mdb.Translate("ServiceInvoice", _Token.eLang)
                        );

                    if (iResult == 2)
                    {
                        bCancel = true;
                    }
                    else if (iResult == 1)
                    {
                        // The event payload is "item;key" of the sale, leaving the actual document
                        // creation to whichever handler listens for it.
                        _Token.GeneralEvent.RaiseEvent("MakeInvoiceByServiceInvoice",
                            Item.iInvoiceItemId.ToString() + ";" + iInvoiceInternalKey.ToString());
                    }
                }
                #endregion
                #region CANCEL other documents
                else
                {
                    #region question dialog
                    string sMsg = "";
                    // The question is built from dictionary words followed by "?". An OK result
                    // from CMsg.Show sets bCancel.
                    sMsg = _Token.Dictionary.Translate("cancel") + " "
                        + _Token.Dictionary.Translate(eInvoiceType.ToString()) + "?";

                    if (CMsg.Show(_Token,
                    sMsg,
                    System.Windows.Forms.MessageBoxButtons.YesNo,
                    System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.OK)
                    {
                        bCancel = true;
                    }
                    #endregion
                }
                #endregion
                #region cancel
                #region CANCEL
                if (bCancel)
                {
                    #region Copy credit document from the original document

                    // The credit document's class again follows the application mode, with the
                    // same requirement that this object is a CInvoiceOnLine in online mode.
                    BCInvoice newInv;
                    if (_Token.eAppMode == AppMode.OffLine)
                    {
                        newInv = new CInvoiceOffLine(_Token, _mdb);
                    }
                    else
                    {
                        newInv = new CInvoiceOnLine(_Token, _mdb);
                        ((CInvoiceOnLine)newInv).Service = ((CInvoiceOnLine)this).Service;
                    }

                    // Chooses the credit type. Invoice and InvoiceReciept become InvoiceCredit,
                    // Zmanim types keep their own type, ServiceInvoice becomes
                    // ServiceInvoiceCredit, Sale becomes SaleCredit, and every other type,
                    // RoomCharge for example, becomes BillingDeal.
                    if (eInvoiceType == eInvoiceType_t.InvoiceReciept
                        || eInvoiceType == eInvoiceType_t.Invoice)
                        newInv.InvoiceType = eInvoiceType_t.InvoiceCredit;
                    else if (eInvoiceType == eInvoiceType_t.Zmanim_InvoiceSupply
                        || eInvoiceType == eInvoiceType_t.Zmanim_ShipmentSupply
                        || eInvoiceType == eInvoiceType_t.Zmanim_InvoiceServices
                        || eInvoiceType == eInvoiceType_t.Zmanim_ReceiptSupply)
                        newInv.InvoiceType = eInvoiceType;
                    else if (eInvoiceType == eInvoiceType_t.ServiceInvoice)
                        newInv.InvoiceType = eInvoiceType_t.ServiceInvoiceCredit;
                    else if (eInvoiceType == eInvoiceType_t.Sale)
                        newInv.InvoiceType = eInvoiceType_t.SaleCredit;
                    else
                        newInv.InvoiceType = eInvoiceType_t.BillingDeal;

                    newInv.iClientId = this.iClientId;
                    newInv.iCurrency = this.iCurrency;

                    newInv.sRemark = "";
                    newInv.iItemId = Item.iInvoiceItemId;

                    // The chosen credit type decides which amounts keep their sign and which
                    // remark the fill writes.
                    bool bOk = FillInvoiceOrRecieptCredit(newInv.InvoiceType, this.iInvoiceInternalKey, ref newInv);
                    #endregion

                    #region apply orig date to cur
                    // Unlike the receipt path, the date from Ask_dtValue is stored even when the
                    // user cancels. bContinue then skips the whole refund, insert and link
                    // sequence.
                    bool bContinue = true;
                    if (newInv.dtValue.Month != DateTime.Now.Month)
                    {
                        // cancellation in new month
                        // ask for cur/orig date of this new cancellation
                        var resultDate = Ask_dtValue(_FrmParent, newInv.dtValue);
                        bContinue = resultDate.Item1;
                        newInv.dtValue = resultDate.Item2;
                    }
                    #endregion

                    if (bContinue)
                    {
                        if (bOk)
                        {
                            for (int i = 0; i < newInv.lstTenderLines.Count; i++)
                            {
                                CInvoiceTenderLine line = newInv.lstTenderLines[i];
                                if (line.iTenderId == (int)eTenderType_t.CreditCard)
                                {
                                    // Credit-card lines use EZCredit by default on this path. Only
                                    // for InvoiceCredit and RecieptCredit does it depend on the
                                    // user: clerks and lower proceed automatically, and higher
                                    // users are asked with message 393.
                                    bool bUseEZCredit = true;
                                    if (newInv.InvoiceType == eInvoiceType_t.InvoiceCredit
                                        || newInv.InvoiceType == eInvoiceType_t.RecieptCredit
                                        )//auto - ezcredit
                                    {
                                        bUseEZCredit = false;

                                        if (_Token.eUserPermission <= eUserPermission_t.Clerk)
                                        {
                                            bUseEZCredit = true;
                                        }
                                        #region
                                        else if (CMsg.Show(_Token, _mdb.Msg(393 //'ez credit
                                            , _Token.eLang),
                                        System.Windows.Forms.MessageBoxButtons.YesNo,
                                        System.Windows.Forms.MessageBoxIcon.Question)
                                            == System.Windows.Forms.DialogResult.OK)
                                        {
                                            bUseEZCredit = true;
                                        }
                                        #endregion
                                    }
                                    if (bUseEZCredit)
                                    {
                                        #region credit card procedure
                                        // Same semicolon-separated card record layout as in the
                                        // receipt path: company, payment type, payment count, then
                                        // card number, expiry and owner id at fields 5 to 7.
                                        string[] ccDetails = line.sDetails.Split(Convert.ToChar(";"));
                                        int iCardCredCompany = Convert.ToInt32(ccDetails[0]);
                                        // The stored payment type is one-based, so it is decreased
                                        // by one to match the enum.
                                        eCC_PaymentType_t ePaymentType = (eCC_PaymentType_t)(Convert.ToInt32(ccDetails[1]) - 1);
                                        int iNoPayments = Convert.ToInt32(ccDetails[2]);
                                        string sCardNumber = ccDetails[5];
                                        string sCardExp = ccDetails[6];
                                        // Month from the first two expiry characters, year from
                                        // the last two, so "1126" gives month 11 and year 26.
                                        int iMonth = Convert.ToInt32(sCardExp.Substring(0, 2));
                                        int iYear = Convert.ToInt32(sCardExp.Substring(sCardExp.Length - 2));
                                        string sCCOwnerId = ccDetails[7];

                                        string sCVV = "";
                                        try { sCVV = ccDetails[8]; }
                                        catch { }
                                        string sValidationNumber = "";
                                        if (ccDetails.Length > 9)
                                        {
                                            sValidationNumber = ccDetails[9];
                                        }


                                        string sPciToken = string.Empty;
                                        bool bEzToken = false;
                                        // The token and its flag are read only when the record has
                                        // more than ten fields, and then both are expected.
                                        if (ccDetails.Length > 10)
                                        {
                                            sPciToken = ccDetails[10];
                                            bEzToken = Convert.ToBoolean(ccDetails[11]);
                                        }


                                        string sSlipXml = "";
                                        string sAuthorNo = "";
                                        GarbeZa.Forms.EZCredit frm2 = null;
                                        try
                                        {
                                            frm2 = new GarbeZa.Forms.EZCredit(_Token, _mdb, newInv.iResItemId);
                                            frm2.EzToken = bEzToken;
                                            // Requests a Credit for the line amount in its own
                                            // currency, rounded to two decimals: cAmount divided
                                            // by cExchangeRate.
                                            frm2.OpenArgs(
                                                "FrmInvoice",
                                                decimal.Round(line.cAmount / line.cExchangeRate, 2),
                                                line.iCurrency,
                                                eCC_ActionType_t.Credit,
                                                "",
                                                sCardNumber,
                                                sAuthorNo,
                                                iMonth,
                                                iYear,
                                                sCCOwnerId,
                                                sCVV,
                                                ePaymentType,
                                                iNoPayments,
                                                "",
                                                false
                                                );

                                            frm2.sPciToken = sPciToken;
                                            frm2.bDisabledUserInput = true;
                                            frm2.ShowDialog(_FrmParent);
                                            // Only an OK result counts as a refund. Any other
                                            // result ends Print through the return after this
                                            // block, leaving the credit uninserted.
                                            if (frm2.DialogResult == System.Windows.Forms.DialogResult.OK)
                                            {
                                                #region procedure

                                                // A returned slip is stored on the tender line for
                                                // printing after insert, and saved both to a
                                                // uniquely named file and to the fixed latest-slip
                                                // file.
                                                if (frm2.sSlipXml.Length > 0)
                                                {
                                                    try
                                                    {
                                                        sSlipXml = frm2.sSlipXml;
                                                        line.sSlipXml = sSlipXml;

                                                        string sFolder = _Token.sDataDir + @"CCSlips\";
                                                        if (!System.IO.Directory.Exists(sFolder))
                                                            System.IO.Directory.CreateDirectory(sFolder);

                                                        // Date and time separators are swapped for dots so
                                                        // the file name is valid. Collisions add "_1", "_2"
                                                        // and so on before ".dat".
                                                        string sSlipName = sFolder + "EZreditSlip_" +
                                                            System.DateTime.Now.ToShortDateString().Replace("/", ".") + "_" +
                                                            System.DateTime.Now.ToLongTimeString().Replace(":", ".");

                                                        string sSlipPathAndFile = sSlipName + ".dat";
                                                        int iCounter = 1;
                                                        while (System.IO.File.Exists(sSlipPathAndFile))
                                                        {
                                                            sSlipPathAndFile = sSlipName + "_" + iCounter.ToString() + ".dat";
                                                            iCounter++;
                                                        }
                                                        try
                                                        {
                                                            using (System.IO.StreamWriter sw = System.IO.File.CreateText(sSlipPathAndFile))
                                                            {
                                                                sw.Write(sSlipXml);
                                                                sw.Flush();
                                                                sw.Close();
                                                            }
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            CLogger.LogErr("frmInvoice.SerializeSlip.1", ex);
                                                        }

                                                        // The fixed EZreditSlip.dat file is overwritten with
                                                        // each slip.
                                                        sSlipPathAndFile = _Token.sDataDir + @"EZreditSlip.dat";
                                                        try
                                                        {
                                                            using (System.IO.StreamWriter sw = System.IO.File.CreateText(sSlipPathAndFile))
                                                            {
                                                                sw.Write(sSlipXml);
                                                                sw.Flush();
                                                                sw.Close();
                                                            }
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            CLogger.LogErr("frmInvoice.SerializeSlip.2", ex);
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        CLogger.LogErr("frmInvoice.SerializeSlip.3", ex);
                                                    }
                                                }
                                                try
                                                {
                                                    #region
                                                    // Any card field the form changed replaces the
                                                    // stored field, and the record is then rejoined with
                                                    // semicolons.
                                                    bool bCCNumberEdited = false;
                                                    if (iCardCredCompany != frm2.iCardCredCompany
                                                        && frm2.iCardCredCompany > 0)
                                                    {
                                                        ccDetails[0] = frm2.iCardCredCompany.ToString();
                                                        bCCNumberEdited = true;
                                                    }
                                                    if (sCardNumber != frm2.sCardNumber)
                                                    {
                                                        ccDetails[5] = frm2.sCardNumber;
                                                        bCCNumberEdited = true;
                                                    }
                                                    if (sCardExp != frm2.sExp)
                                                    {
                                                        ccDetails[6] = frm2.sExp;
                                                        bCCNumberEdited = true;
                                                    }
                                                    if (sCCOwnerId != frm2.sOwnerId)
                                                    {
                                                        ccDetails[7] = frm2.sOwnerId;
                                                        bCCNumberEdited = true;
                                                    }
                                                    if (sCVV != frm2.sCVV)
                                                    {
                                                        ccDetails[8] = frm2.sCVV;
                                                        bCCNumberEdited = true;
                                                    }
                                                    if (bCCNumberEdited)
                                                    {
                                                        line.sDetails = "";
                                                        for (int k = 0; k < ccDetails.Length; k++)
                                                        {
                                                            if (k > 0) line.sDetails += ";";
                                                            line.sDetails += ccDetails[k];
                                                        }
                                                    }
                                                    // Nine fields means the validation number is
                                                    // appended without a separator and fills the last
                                                    // field. Any other count adds it as a new field
                                                    // after a semicolon.
                                                    if (line.sDetails.Split(Convert.ToChar(";")).Length == 9)
                                                        line.sDetails += frm2.sValidationNumber;
                                                    else
                                                        line.sDetails += ";" + frm2.sValidationNumber;
                                                    #endregion
                                                }
                                                catch (Exception exp)
                                                {
                                                    CLogger.LogErr("Disable Cleared Line", exp);
                                                }
                                                // Moves to the next tender line after a successful
                                                // refund. The return below is reached only when the
                                                // dialog did not return OK.
                                                continue;
                                                #endregion
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            CLogger.LogErr("frmInvoice.fEZCredit", e);
                                            // A failing card form is logged and skipped, so the
                                            // line remains in the credit without a refund.
                                            continue;
                                        }
                                        finally
                                        {
                                            frm2 = null;
                                        }
                                        return;
                                        #endregion
                                    }
                                }
                            }
                        }
                        // Paid marks are updated for the cancellation before the credit is
                        // inserted. A false result stops the insert and shows the error message.
                        if (bOk)
                        {
                            if (Service == null)
                                Service = new CWebService(_Token);
                            bOk = CPaidProcs.Upd_Paid_Marks(
                                new CDBInterface(_mdb, Service),
                                newInv,
                                eResPaidMark_WhatChanged_t.CancelInvoice
                                );
                            if (bOk)
                            {
                                if (_Token.eAppMode == AppMode.OffLine)
                                {
                                    // The offline insert overload takes the resolved item and the
                                    // copied lines and returns the new internal key directly. A
                                    // key of zero or less counts as failure.
                                    newInv.iInvoiceInternalKey = newInv.DBInsert(_Token.GetItem(newInv.iItemId), newInv.lstInvoiceLines);
                                    bOk = newInv.iInvoiceInternalKey > 0;
                                }
                                else
                                {
                                    // Online, the insert returns a data set whose first row gives
                                    // both the new key and the document type as finally stored,
                                    // and the type replaces the one chosen above.
                                    DataSet dsCrrInv = newInv.DBInsert(Item);
                                    try
                                    {
                                        newInv.iInvoiceInternalKey = Convert.ToInt32(dsCrrInv.Tables[0].Rows[0]["iInvoiceInternalKey"]);
                                        bOk = newInv.iInvoiceInternalKey > 0;
                                        newInv.InvoiceType = (eInvoiceType_t)Convert.ToInt32(dsCrrInv.Tables[0].Rows[0]["iInvoiceType"]);
                                    }
                                    catch { bOk = false; }
                                }
                            }
                        }
                        if (bOk)
                        {
                            BCInvoiceJoin invJoin;
                            if (_Token.eAppMode == AppMode.OnLine)
                            {
                                if (Service == null)
                                    Service = new CWebService(_Token);
                                invJoin = new CInvoiceJoin_OnLine(new CDBInterface(_mdb, Service), _Token.iItemId);
                            }
                            else
                            {
                                invJoin = new CInvoiceJoin_OffLine(new CDBInterface(_mdb, null, _Token.Cache), _Token.iItemId);
                            }
                            // Links the base document and the new credit, so the join-count tests
                            // at the top of Print hide the cancel button next time.
                            bOk = invJoin.InsLine(Item.iInvoiceItemId, this.iInvoiceInternalKey, newInv.iInvoiceInternalKey);
                            if (!bOk)
                            {
                                CLogger.LogErr("CInvoice.Print.Create Credit Reciept - Error creating InvoiceJoinLine "
                                    + this.iInvoiceInternalKey.ToString() + ", " + newInv.iInvoiceInternalKey.ToString());
                            }
                            // This result replaces bOk, so a failed link is only logged, while a
                            // failed update shows the error message below.
                            bOk = invJoin.UpdAfterRecieptCanceled(iItemId, this.iInvoiceInternalKey);

                            #region CancelExtraBonPrint
                            try
                            {
                                // Finds the base document's lines with reference type 11 and, for
                                // each, clears a printed mark through the web service using the
                                // line's iResItemId and iRefId.
                                string sSQLExtraRoomBon = string.Format(
                                    "select iResItemId, iRefId from InvoiceLines where iItemId = {0} and iInvoiceInternalKey = {1} and iRefType = 11",
                                    newInv.iItemId, iInvoiceInternalKey);
                                DataSet dsExtraRoomBon = _mdb.ds(sSQLExtraRoomBon);
                                for (int i = 0; i < dsExtraRoomBon.Tables[0].Rows.Count; i++)
                                {
                                    short iResItemIdCancel = Convert.ToInt16(dsExtraRoomBon.Tables[0].Rows[i]["iResItemId"]);
                                    int iRefIdCancel = Convert.ToInt16(dsExtraRoomBon.Tables[0].Rows[i]["iRefId"]);
                                    // Runs through Service. Any exception, including when Service
                                    // was never created, is caught below and only logged.
                                    Service.UnSetExtraBonPrinted(iResItemIdCancel, iRefIdCancel);
                                }
                            }
                            catch (Exception Ex)
                            {
                                CLogger.LogErr("CInvoice.UnSetExtraBonPrinted", Ex);
                            }
                            #endregion
                        }

                        if (!bOk)
                        {
                            CMsg.Show(_Token,
                                _mdb.Msg(45 //'error
                                , _Token.eLang),
                            System.Windows.Forms.MessageBoxButtons.OK,
                            System.Windows.Forms.MessageBoxIcon.Hand);
                        }
                        if (bOk)
                        {
                            try
                            {
                                if (_Token.eAppMode == AppMode.OnLine)
                                {
                                    // Online mode replicates on another thread so local tables
                                    // catch up with the records written through the web service.
                                    CDoRepl.ReplOnDiferentThread(_Token);
                                }
                            }
                            catch (Exception e)
                            {
                                CLogger.LogErr("CInvoice.Replicare from WebServer", e);
                            }

                            // A second paid-marks update with PosChg runs after the credit exists.
                            // Its result does not change bOk.
                            CPaidProcs.Upd_Paid_Marks(
                                new CDBInterface(_mdb, Service),
                                newInv,
                                eResPaidMark_WhatChanged_t.PosChg);
                        }

                        #region raise updload event to server

                        // This path reads the POS printer choice from the bPosPrinter parameter,
                        // compared with "True".
                        bool bPosPrinter = _mdb.GetParam("bPosPrinter") == true.ToString();
                        if (bOk)
                        {
                            #region print credit card slips
                            try
                            {
                                bool bCC = false;
                                List<CInvoiceTenderLine> lst = newInv.lstTenderLines;
                                // Stops scanning at the first tender line with slip XML. Slip
                                // printing runs only if one was found.
                                for (int i = 0; (lst != null && !bCC && i < lst.Count); i++)
                                {
                                    if (newInv.lstTenderLines[i].sSlipXml.Length > 0)
                                    {
                                        bCC = true;
                                    }
                                }
                                if (bCC)
                                {
                                    string sPrinter = "";
                                    string sAltPrn = "";
                                    // Without a POS printer, a configured alternate printer longer
                                    // than one character becomes the Windows default while the
                                    // slips print.
                                    if (!bPosPrinter)
                                    {
                                        try
                                        {
                                            sAltPrn = _mdb.GetParam("sAltPrn_EZCreditSlip");
                                        }
                                        catch { sAltPrn = ""; }
                                        if (sAltPrn == null)
                                            sAltPrn = "";

                                        if (sAltPrn.Length > 1)
                                        {
                                            try
                                            {
                                                System.Drawing.Printing.PrintDocument prtDoc = new System.Drawing.Printing.PrintDocument();
                                                // Keeps the previous default printer name for the
                                                // SetDefalutPrinter event raised after each line.
                                                sPrinter = prtDoc.PrinterSettings.PrinterName;
                                                CMisc2.SetDefaultPrinter(sAltPrn);
                                            }
                                            catch (Exception e)
                                            {
                                                CLogger.LogErr("EZCredit.sAltPrn_EZCreditSlip", e);
                                            }
                                        }
                                    }

                                    for (int i = 0; i < newInv.lstTenderLines.Count; i++)
                                    {
                                        string sSlipXml = newInv.lstTenderLines[i].sSlipXml;
                                        if (sSlipXml.Length > 0)
                                        {
                                            if (bPosPrinter)
                                            {
                                                MyClasses.CPrintingProcs.PosPrint_CCSlip(_Token, _mdb, sSlipXml);
                                            }
                                            else
                                            {
                                                if (sAltPrn.Length > 1)
                                                {
                                                    // Narrow width defaults to 150 when the parameter is
                                                    // zero or unreadable, and is injected into the
                                                    // slip's NewDataSet root.
                                                    int iNarrowWidth = 0;
                                                    try { iNarrowWidth = Convert.ToInt32(_mdb.GetParam("iNarrowDisplayWidth")); }
                                                    catch { }
                                                    if (iNarrowWidth == 0) { iNarrowWidth = 150; }
                                                    sSlipXml = sSlipXml.Replace("<NewDataSet>", "<NewDataSet><bNarrowDisplay>1</bNarrowDisplay><iNarrowDisplayWidth>" + iNarrowWidth + "</iNarrowDisplayWidth>");
                                                }
                                                frmSimpleHtml newfrm = new frmSimpleHtml(_Token);
                                                newfrm.sTitle = _Token.Dictionary.Translate("EZCredit", _Token.eLang);
                                                newfrm.sXslPath = XslFactory.XmlXslPath(_Token, _mdb, _Token.eLang,
                                                    "EZCredit_Slip.xsl");
                                                newfrm.sXML = sSlipXml;
                                                newfrm.sPosPrintParams = "EZCCSlip;" + sSlipXml;
                                                newfrm.LoadHtml(500, 360, _mdb);
                                                newfrm.sAltPrn = sAltPrn;

                                                if (sAltPrn.Length > 1)
                                                {
                                                    newfrm.ShowDialog(_FrmParent);
                                                }
                                                else
                                                    newfrm.ShowDialog(_FrmParent);
                                            }
                                        }
                                        // The restore message and event fire once for every tender
                                        // line while an alternate printer is in use.
                                        if (sAltPrn.Length > 1 && !bPosPrinter)
                                        {
                                            CMsg.Show(_Token,
                                                _Token.Dictionary.Translate("DefaultPrinter", _Token.eLang),
                                                System.Windows.Forms.MessageBoxButtons.OK,
                                                System.Windows.Forms.MessageBoxIcon.Information);
                                            _Token.GeneralEvent.RaiseEvent("SetDefalutPrinter",
                                                sPrinter);
                                        }
                                    }
                                }
                            }
                            catch (Exception Ex) { CLogger.LogErr("frmInvoice.Print Credit Card Slips:", Ex); }
                            #endregion
                        }
                        if (bOk)
                        {
                            // Raises btPrintInvoice with "item;key;POSPRINT" or an empty last
                            // part, so listeners can print or upload the new credit document.
                            _Token.GeneralEvent.RaiseEvent("btPrintInvoice", newInv.iItemId.ToString()
                               + ";" + newInv.iInvoiceInternalKey.ToString()
                               + ";" + (bPosPrinter ? "POSPRINT" : ""));
                        }
                        #endregion
                    }
                }
                #endregion
                #endregion
                #endregion
            }
            #endregion
        }
        #endregion
        #region PosPrinterPrint
        /// <summary>
        /// Every PosPrinterPrint overload ends in the six-argument version. This one loads the
        /// invoice by internal key and passes no preloaded data set.
        /// </summary>
        public override bool PosPrinterPrint(CDictionary Dictionary, CItem Item, 
            int iInvoiceInternalKey, eLang_t eLang)
        {
            return PosPrinterPrint(Dictionary, Item, iInvoiceInternalKey, eLang, null);
        }

        /// <summary>
        /// Prints from a preloaded data set. Key 0 stops the main version from loading datasets
        /// from the database.
        /// </summary>
        public override bool PosPrinterPrint(CDictionary Dictionary, CItem Item,
            DataSet a_ds, eLang_t eLang)
        {
            return PosPrinterPrint(Dictionary, Item, 0, eLang, a_ds);
        }

        public override bool PosPrinterPrint(CDictionary Dictionary, CItem Item,
            DataSet a_ds, eLang_t eLang, bool bOnDifferentThread)
        {
            return PosPrinterPrint(Dictionary, Item, 0, eLang, a_ds, bOnDifferentThread);
        }

        /// <summary>
        /// Runs on the calling thread unless the six-argument overload is called directly.
        /// </summary>
        public override bool PosPrinterPrint(CDictionary Dictionary, CItem Item, 
            int iInvoiceInternalKey, eLang_t eLang, DataSet a_ds)
        {

            bool bOnDifferentThread = false;
            return PosPrinterPrint(Dictionary, Item, iInvoiceInternalKey, eLang, a_ds, bOnDifferentThread);
        }
        #region PosPrinterPrint-Main
        /// <summary>
        /// Collects header-level details such as phone, business name, address, HP number, clerk
        /// name, receipt-detail flag and bottom line. It then hands them to a CPosPrn_Invoice,
        /// which does the actual printing. The method returns true whatever happens inside the
        /// printer object.
        /// </summary>
        public override bool PosPrinterPrint(CDictionary Dictionary, CItem Item,
            int iInvoiceInternalKey, eLang_t eLang, DataSet a_ds, bool bOnDifferentThread)
        {
            bool bRet = true;
            bool bTest = false;
            int iPageWidth = 0;
            string sPrinter = "";

            // The presence of the fixed flag file switches the printer object into test mode.
            if (sPrinter.ToLower() == "demo" || System.IO.File.Exists(@"C:\MyFlags\NoPrint.txt"))
            {
                bTest = true;
            }

            #region if Narrow
            // OPOS printers take the width from the OPOS-only character-set setting; every other
            // kind uses the EPOS page width. The printer name comes from the same settings either
            // way.
            if (_Token.PrintSettings.ePosPrinter == ePosPrinter_t.OPOS)
            {
                #region opos
                sPrinter = _Token.PrintSettings.sPosPrinterName;
                iPageWidth = _Token.PrintSettings.iCharSet_OposOnly;
                #endregion
            }
            else
            {
                #region epos
                sPrinter = _Token.PrintSettings.sPosPrinterName;
                iPageWidth = _Token.PrintSettings.iPageWidth_EposOnly;
                #endregion
            }
            #endregion
            DataSet ds = null;
            string sSQL;

            string sTel1 = "";

            // The phone shown on the slip comes from the invoice item's Items row. A missing row
            // or column leaves it empty.
            sSQL = string.Format(
                "select sTel1, sTel2, sFax from Items where iItemId = {0}",
                Item.iInvoiceItemId);
            ds = _mdb.ds(sSQL);
            try { sTel1 = ds.Tables[0].Rows[0]["sTel1"].ToString().Trim(); }
            catch { }
            #region datasets
            DataSet dsInvoice_h = null;
            DataSet dsInvoice_ln = null;
            DataSet dsInvoice_tnd = null;

            // The three invoice tables are loaded only when no data set was supplied and the key
            // is positive. Otherwise they stay null, which selects the second printer constructor
            // below.
            if (a_ds == null && iInvoiceInternalKey > 0)
            {
                dsInvoice_h = _mdb.dsInvoiceHeader(Item.iInvoiceItemId, iInvoiceInternalKey, false);
                dsInvoice_ln = _mdb.dsInvoiceLines(Item.iInvoiceItemId, iInvoiceInternalKey, false);
                dsInvoice_tnd = _mdb.dsInvoiceTender(Item.iInvoiceItemId, iInvoiceInternalKey, false);
            }
            #endregion

            #region get sInvFixedDetails
            // Takes the preloaded set if there is one, otherwise the loaded header.
            string sInvFixedDetailsTmp = "";
            if (a_ds != null)
                ds = a_ds;
            else
                ds = dsInvoice_h;
            try
            {
                // The fixed-details field on this object is filled only when empty, so an object
                // reused for another invoice keeps the first value it read.
                if (string.IsNullOrEmpty(sInvFixedDetails))
                    sInvFixedDetails = ds.Tables[0].Rows[0]["sInvFixedDetails"].ToString();

                sInvFixedDetailsTmp = sInvFixedDetails;

            }
            catch { }
            #endregion

            string sInvoiceBusinessName = "";
            string sInvSelfAddress = "";
            string sSPNumber = "";
            short iItemIdInvLogo = Item.iInvoiceItemId;
            // When fixed details exist, they give the business name, HP number and logo item.
            // Otherwise the business name comes from a parameter whose name gets the HP index
            // appended when it is above zero: index 2 reads "InvoiceBusinessName2", index 0 reads
            // "InvoiceBusinessName".
            if (sInvFixedDetailsTmp != null && sInvFixedDetailsTmp.Length > 0)
            {
                try
                {

                    CInvFixedDetails invFixedDetails = new CInvFixedDetails();
                    invFixedDetails.FromString(sInvFixedDetailsTmp);
                    sInvoiceBusinessName = invFixedDetails.sInvoiceBusinessName;
                    sSPNumber = invFixedDetails.sHPNumber;
                    // A positive HP item id in the fixed details moves the logo and address
                    // lookups to that item.
                    if (invFixedDetails.iHPItemId > 0)
                        iItemIdInvLogo = invFixedDetails.iHPItemId;
                }
                catch { }
            }
            else
            {
                sInvoiceBusinessName = _mdb.GetParam(
                    Item.iInvoiceItemId,
                    "InvoiceBusinessName" + (iHPIndex > 0 ? iHPIndex.ToString() : ""));
                try
                {
                    sSPNumber = _mdb.ExecuteScaler("select sHPNumber from Items WHERE iItemId = " + Item.iInvoiceItemId);
                }
                catch { }
            }

            // The self address is read from the logo item with the same HP-index suffix rule, and
            // a missing value becomes empty.
            sInvSelfAddress = _mdb.GetParam(iItemIdInvLogo, "InvoiceSelfAddress"
                        + (iHPIndex > 0 ? iHPIndex.ToString() : ""));
            if (sInvSelfAddress == null)
                sInvSelfAddress = "";

            bool bIsForeignCurr = false;
            if (a_ds != null)
                ds = a_ds;
            else
                ds = dsInvoice_h;
            // The document type comes from the header row when a data set is available, otherwise
            // from this object's own field.
            eInvoiceType_t eType = eInvoiceType;
            if (ds != null)
                eType = (eInvoiceType_t)Convert.ToInt32(ds.Tables[0].Rows[0]["iInvoiceType"]);

            // Foreign-currency printing is considered only when this object's currency differs
            // from the country currency. Receipts check tender rows and other types check invoice
            // lines; any row with a positive currency sets bIsForeignCurr. Query failures leave it
            // false.
            if (iCurrency != _Token.iCountryCurrency)
            {
                try
                {
                    if (eType != eInvoiceType_t.Reciept)
                        sSQL = "SELECT  case when IL.iCurrency is null then IH.iCurrency else IL.iCurrency end as iCurrency, case when max(IL.cExchangeRate) is null then IH.cExchangeRate else  max(IL.cExchangeRate) end as cExchangeRate from InvoiceHeader AS IH inner join InvoiceLines as IL on IH.iItemId = IL.iItemId and IH.iInvoiceInternalKey = IL.iInvoiceInternalKey WHERE IL.iCurrency > 0 and IH.iItemId = @iItemId and IH.iInvoiceInternalKey = @iInvoiceInternalKey GROUP BY IL.iCurrency, IH.iCurrency, IH.cExchangeRate";
                    else
                        sSQL = "SELECT  case when IT.iCurrency is null then IH.iCurrency else IT.iCurrency end as iCurrency, case when max(IT.cExchangeRate) is null then IH.cExchangeRate else  max(IT.cExchangeRate) end as cExchangeRate from InvoiceHeader AS IH inner join InvoiceTender as IT on IH.iItemId = IT.iItemId and IH.iInvoiceInternalKey = IT.iInvoiceInternalKey WHERE IT.iCurrency > 0 and IH.iItemId = @iItemId and IH.iInvoiceInternalKey = @iInvoiceInternalKey GROUP BY IT.iCurrency, IH.iCurrency, IH.cExchangeRate";

                    sSQL = sSQL.Replace("@iInvoiceInternalKey", iInvoiceInternalKey.ToString());
                    sSQL = sSQL.Replace("@iItemId", Item.iInvoiceItemId.ToString());
                    ds = _mdb.ds(sSQL);
                    if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                    {
                        bIsForeignCurr = true;
                    }
                }
                catch { }
            }

            int iClerkId = 0;
            string sClerkName = "";
            if (a_ds != null)
                ds = a_ds;
            else
                ds = dsInvoice_h;
            try
            {
                // A missing header or clerk column leaves clerk id 0, and then no name is looked
                // up.
                iClerkId = ds == null ? 0 : Convert.ToInt32(ds.Tables[0].Rows[0]["iClerkId"]);
            }
            catch { }
            if (iClerkId > 0)
            {
                // A loaded header already carries the clerk's name. For preloaded data the name is
                // read from Users under the item's parent, and a missing user becomes an empty
                // name.
                if (a_ds == null && dsInvoice_h != null)
                {
                    sClerkName = dsInvoice_h.Tables[0].Rows[0]["sClerkName"].ToString();
                }
                else
                {
                    sSQL = string.Format(
                        "select sFullName from Users where iItemId = {0} and iUserId = {1}",
                        Item.iParentItemId, iClerkId);
                    sClerkName = _mdb.ExecuteScaler(sSQL);
                    if (sClerkName == null)
                        sClerkName = "";
                }
            }

            // Receipts print line details only when bPrintRecieptDetails equals "True". Billing
            // deals never print them, and all other types do.
            bool bPrintRecieptDetails = true;
            if (eType == eInvoiceType_t.Reciept)
            {
                bPrintRecieptDetails = _mdb.GetParam(Item.iInvoiceItemId, "bPrintRecieptDetails")
                    == true.ToString();
            }
            else if (eType == eInvoiceType_t.BillingDeal)
            {
                bPrintRecieptDetails = false;
            }

            string sBottomLine = "";
            // Room charges use their own bottom line parameter; every other type uses
            // InvBottomLine. A missing value becomes empty.
            if (eType == eInvoiceType_t.RoomCharge)
            {
                sBottomLine = _mdb.GetParam(Item.iInvoiceItemId, "InvRoomChargeBottomLine");
            }
            else
            {
                sBottomLine = _mdb.GetParam(Item.iInvoiceItemId, "InvBottomLine");
            }
            if (sBottomLine == null)
                sBottomLine = "";

            // The flag is reset to false here, so the branch below calls DoPrint on the calling
            // thread.
            bOnDifferentThread = false;
            CPosPrn_Invoice prnInv;

            // With datasets available, the printer receives them directly. Otherwise it gets the
            // key and a reference to this object, so it can read the data from this invoice.
            if (a_ds != null || dsInvoice_h != null)
                prnInv = new CPosPrn_Invoice(bOnDifferentThread && !bTest, _Token, _mdb, Dictionary, Item, eLang, a_ds, dsInvoice_h,
                    dsInvoice_ln, dsInvoice_tnd, iInvoiceInternalKey, sPrinter, iPageWidth, bTest, sTel1, bIsForeignCurr, sInvoiceBusinessName,
                    sInvSelfAddress, sSPNumber, sClerkName, bPrintRecieptDetails, sBottomLine);
            else
                prnInv = new CPosPrn_Invoice(bOnDifferentThread && !bTest, _Token, _mdb, Dictionary, Item, eLang, iInvoiceInternalKey, sPrinter, iPageWidth, bTest, sTel1, bIsForeignCurr, sInvoiceBusinessName,
                    sInvSelfAddress, sSPNumber, sClerkName, bPrintRecieptDetails, sBottomLine, this);

            if (bOnDifferentThread && !bTest)
                new System.Threading.Thread(new System.Threading.ThreadStart(prnInv.DoPrint)) { Name = "PosPrn" }.Start();
            else
                prnInv.DoPrint();
            return bRet;
        }
        #endregion
        #endregion
        #region Show
        /// <summary>
        /// Showing a document is the same as viewing it through Print without sending it to a
        /// printer.
        /// </summary>
        public override void Show(IWin32Window _FrmParent, CItem Item, int iInvoiceInternalKey)
        {
            Print(_FrmParent, Item, iInvoiceInternalKey);
        }
        #endregion

        /// <summary>
        /// Resolves the internal key from the document number and type within the invoice item. A
        /// missing or failed lookup becomes key 0, and that key is passed on to the key-based
        /// Print.
        /// </summary>
        public override void Print(IWin32Window _FrmParent, CItem Item, int iInvoiceId, eInvoiceType_t eInvoiceType)
        {
            string sSQL = "SELECT iInvoiceInternalKey FROM InvoiceHeader WHERE iItemId = @iItemId and iInvoiceId = " +
                iInvoiceId + " AND iInvoiceType = " + Convert.ToInt32(eInvoiceType);
            sSQL = sSQL.Replace("@iItemId", Item.iInvoiceItemId.ToString());
            int iInvoiceInternalKey;
            try
            {
                iInvoiceInternalKey = Convert.ToInt32(_mdb.ExecuteScaler(sSQL));
            }
            catch { iInvoiceInternalKey = 0; }

            Print(_FrmParent, Item, iInvoiceInternalKey);
        }

        /// <summary>
        /// Builds the XML from a preloaded data set, with key 0.
        /// </summary>
        public override string xmlInvoice(short iItemId, DataSet a_ds, eLang_t eLang)
        {
            return xmlInvoice(iItemId, 0, eLang, a_ds);
        }
        /// <summary>
        /// Builds the XML from the database for the given key.
        /// </summary>
        public override string xmlInvoice(short iItemId, int iInvoiceInternalKey, eLang_t eLang)
        {           
            return xmlInvoice(iItemId, iInvoiceInternalKey, eLang, null);                    
        }

        /// <summary>
        /// With no data set, the GalvaRix invoice builder produces the XML from the database. With
        /// a data set, the XML is built here from table 0 (header), 1 (lines), 2 (tenders) and 3
        /// (tender total). Any failure while building returns an empty string.
        /// </summary>
        public override string xmlInvoice(short iItemId, int iInvoiceInternalKey, eLang_t eLang, DataSet a_ds)
        {
            if (a_ds == null)
            {
                GalvaRix.Invoices.Invoice inv = new GalvaRix.Invoices.Invoice(new CDBInterface(_mdb), (short)eLang)
                {
                    dsPreLoad = a_ds
                };

                return inv.xmlInvoice(iItemId, iInvoiceInternalKey);
            }
            else
            {
                DataTable tbl;
                DataTable tblInvLines;
                DataTable tblInvTenderLines;
                DataTable tblTenderTotal;

                // Defaults to Reciept until the header row supplies the real type. The type
                // affects sign flips for Zmanim_InvoiceServices and the bottom line choice.
                eInvoiceType_t eInvoiceType = eInvoiceType_t.Reciept;
                string sValue = "", sTmp = "";

                decimal cVat = decimal.Zero;
                decimal cTotalWithouVat = decimal.Zero;

                // The document has a root element holding layout and business values, and an
                // Invoice child holding the header columns, lines, tenders and totals that the XSL
                // reads.
                System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                System.Xml.XmlDeclaration xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);
                System.Xml.XmlElement root = xmlDoc.CreateElement("root");
                xmlDoc.InsertBefore(xmldecl, xmlDoc.DocumentElement);
                xmlDoc.AppendChild(root);

                string sHP_sTel1 = "";
                string sHP_sFax = "";
                string sHP_sTel2 = "";
                CInvFixedDetails invFixedDetails = null;
                try
                {
                    System.Xml.XmlElement XerInvoice = xmlDoc.CreateElement("Invoice");
                    root.AppendChild(XerInvoice);
                    System.Xml.XmlElement XerCol;
                    System.Xml.XmlText XtCol;

                    if (a_ds == null)
                    {
                        tbl = _mdb.dsInvoiceHeader(iItemId, iInvoiceInternalKey, false).Tables[0];
                        tblInvLines = _mdb.dsInvoiceLines(iItemId, iInvoiceInternalKey, false).Tables[0];
                        tblInvTenderLines = _mdb.dsInvoiceTender(iItemId, iInvoiceInternalKey, false).Tables[0];
                    }
                    else
                    {
                        // The preloaded set must hold at least the header, line and tender tables
                        // in this order, and the tender total table at index 3 is read later.
                        tbl = a_ds.Tables[0];
                        tblInvLines = a_ds.Tables[1];
                        tblInvTenderLines = a_ds.Tables[2];
                    }

                    if (tbl != null)
                    {
                        // Fixed details saved on the header override client, waiter and business
                        // values below when present.
                        if (tbl.Rows[0]["sInvFixedDetails"].ToString().Length > 0)
                        {
                            invFixedDetails = new CInvFixedDetails();
                            invFixedDetails.FromString(tbl.Rows[0]["sInvFixedDetails"].ToString());
                        }

                        try
                        {
                            if (a_ds == null)
                            {
                                sHP_sTel1 = tbl.Rows[0]["sTel1"].ToString().Trim();
                                sHP_sFax = tbl.Rows[0]["sFax"].ToString().Trim();
                                sHP_sTel2 = tbl.Rows[0]["sTel2"].ToString().Trim();
                            }
                            else
                            {
                                // Phone and fax numbers for the preloaded case come from the
                                // item's Items row. Failures leave them empty.
                                string sSQL = string.Format(
                                    "select sTel1, sTel2, sFax from Items where iItemId = {0}",
                                    iItemId);
                                DataSet ds = _mdb.ds(sSQL);
                                sHP_sTel1 = ds.Tables[0].Rows[0]["sTel1"].ToString().Trim();
                                sHP_sFax = ds.Tables[0].Rows[0]["sFax"].ToString().Trim();
                                sHP_sTel2 = ds.Tables[0].Rows[0]["sTel2"].ToString().Trim();
                            }
                        }
                        catch { }

                        #region props to xml

                        // The font size parameter defaults to "100" when missing or empty.
                        string sInvoiceFontSize = _mdb.GetParam(iItemId, "InvoiceFontSize");
                        if (string.IsNullOrEmpty(sInvoiceFontSize))
                            sInvoiceFontSize = "100";
                        System.Xml.XmlElement XerInvoiceFontSize = xmlDoc.CreateElement("InvoiceFontSize");
                        System.Xml.XmlText XtInvoiceFontSize = xmlDoc.CreateTextNode(sInvoiceFontSize);
                        XerInvoiceFontSize.AppendChild(XtInvoiceFontSize);
                        root.AppendChild(XerInvoiceFontSize);

                        // The creation date and time are written to the root. A header without
                        // dtCreated throws and ends the whole XML build with an empty result.
                        DateTime dtInvoice = Convert.ToDateTime(tbl.Rows[0]["dtCreated"]);
                        System.Xml.XmlElement XersdtInvoice = xmlDoc.CreateElement("sdtInvoice");
                        System.Xml.XmlText XtsdtInvoice = xmlDoc.CreateTextNode(
                            dtInvoice.ToShortDateString()
                            + " "
                            + dtInvoice.ToShortTimeString());
                        XersdtInvoice.AppendChild(XtsdtInvoice);
                        root.AppendChild(XersdtInvoice);

                        DateTime dt = Convert.ToDateTime(tbl.Rows[0]["dtValue"]);
                        System.Xml.XmlElement Xerdtvalue = xmlDoc.CreateElement("dtValue");
                        System.Xml.XmlText Xtdtvalue = xmlDoc.CreateTextNode(dt.ToShortDateString());
                        Xerdtvalue.AppendChild(Xtdtvalue);
                        XerInvoice.AppendChild(Xerdtvalue);

                        // The value date is flagged for display only when its calendar day differs
                        // from the creation day.
                        System.Xml.XmlElement XerbShowdtvalue = xmlDoc.CreateElement("bShowdtValue");
                        System.Xml.XmlText XtbShowdtvalue = xmlDoc.CreateTextNode(
                            dt.ToShortDateString() != dtInvoice.ToShortDateString() ? "1" : "0");
                        XerbShowdtvalue.AppendChild(XtbShowdtvalue);
                        XerInvoice.AppendChild(XerbShowdtvalue);

                        DateTime dtPayment = Convert.ToDateTime(tbl.Rows[0]["dtPayment"]);
                        System.Xml.XmlElement Xerdtpayment = xmlDoc.CreateElement("dtPayment");
                        System.Xml.XmlText Xtdtpayment = xmlDoc.CreateTextNode(dtPayment.ToShortDateString());
                        Xerdtpayment.AppendChild(Xtdtpayment);
                        XerInvoice.AppendChild(Xerdtpayment);//tag dtPayment in PreView

                        // The payment date is shown only when it is more than one minute after
                        // creation. Created at 10:00, a payment at 10:00:30 gives "0" and a
                        // payment at 10:02 gives "1".
                        System.Xml.XmlElement XerbShowdtPayment = xmlDoc.CreateElement("bShowdtPayment");
                        System.Xml.XmlText XtbShowdtPayment = xmlDoc.CreateTextNode(
                            dtPayment > dtInvoice.AddMinutes(1) ? "1" : "0");
                        XerbShowdtPayment.AppendChild(XtbShowdtPayment);
                        XerInvoice.AppendChild(XerbShowdtPayment);

                        System.Xml.XmlElement XericCashRegistrNo = xmlDoc.CreateElement("iCashRegistrNo");
                        System.Xml.XmlText XticCashRegistrNo = xmlDoc.CreateTextNode(tbl.Rows[0]["iCashRegistrNo"].ToString());
                        XericCashRegistrNo.AppendChild(XticCashRegistrNo);
                        root.AppendChild(XericCashRegistrNo);

                        #region used for waiter
                        System.Xml.XmlElement XeriClerkId = xmlDoc.CreateElement("iClerkId");
                        System.Xml.XmlText XtiClerkId = xmlDoc.CreateTextNode(tbl.Rows[0]["iClerkId"].ToString());
                        XeriClerkId.AppendChild(XtiClerkId);
                        root.AppendChild(XeriClerkId);


                        // The name written as sClerkName depends on whether a waiter was recorded
                        // in the fixed details.
                        int iClerk;
                        string sClerk;
                        // if waiter filled in cashier
                        if (invFixedDetails != null && invFixedDetails.iDiners > 0)
                        {
                            iClerk = invFixedDetails.iWaiterId;
                            sClerk = invFixedDetails.sWaiterName;
                        }
                        // if not filled by cashier
                        else
                        {
                            // With no waiter recorded, a positive clerk id resolves to a user name
                            // and a missing name becomes empty. Clerk id 0 shows the translated
                            // word "admin".
                            iClerk = Convert.ToInt32(tbl.Rows[0]["iClerkId"]);
                            if (iClerk > 0)
                            {
                                if (a_ds == null)
                                {
                                    sClerk = tbl.Rows[0]["sClerkName"].ToString();
                                }
                                else
                                {
                                    string sSQL = string.Format(
                                        "select sFullName from Users where iItemId = {0} and iUserId = {1}",
                                        _Token.GetItem(iItemId).iParentItemId, iClerk);
                                    sClerk = _mdb.ExecuteScaler(sSQL);
                                }
                                if (sClerk == null)
                                    sClerk = "";
                            }
                            else
                            {
                                sClerk = _mdb.Translate("admin", eLang);
                            }
                        }

                        System.Xml.XmlElement XersClerkName = xmlDoc.CreateElement("sClerkName");
                        System.Xml.XmlText XtsClerkName = xmlDoc.CreateTextNode(sClerk);
                        XersClerkName.AppendChild(XtsClerkName);
                        root.AppendChild(XersClerkName);
                        #endregion

                        #region Business
                        // Diners and waiter name default to "0" and empty when there are no fixed
                        // details.
                        System.Xml.XmlElement XeriDiners = xmlDoc.CreateElement("iDiners");
                        System.Xml.XmlText XtiDiners = xmlDoc.CreateTextNode(
                            invFixedDetails == null ? "0" : invFixedDetails.iDiners.ToString());
                        XeriDiners.AppendChild(XtiDiners);
                        root.AppendChild(XeriDiners);

                        System.Xml.XmlElement Xers_sWaiterName = xmlDoc.CreateElement("sWaiterName");
                        System.Xml.XmlText Xts_sWaiterName = xmlDoc.CreateTextNode(
                            invFixedDetails == null ? "" : invFixedDetails.sWaiterName);
                        Xers_sWaiterName.AppendChild(Xts_sWaiterName);
                        root.AppendChild(Xers_sWaiterName);
                        #endregion
                        Boolean bIsEnglish;

                        #region business data
                        // Business header data is loaded for the item. When the fixed details
                        // carry a different HP number, their name, HP number and any non-empty
                        // address and phone replace the current values.
                        CInvoiceBusinessHeader invBusiness = new CInvoiceBusinessHeader(new CDBInterface(_mdb));
                        invBusiness.Fill(iItemId);
                        if (invFixedDetails != null
                            && invBusiness.sHPNumber != invFixedDetails.sHPNumber)
                        {
                            invBusiness.sBusinessName = invFixedDetails.sInvoiceBusinessName;
                            invBusiness.sHPNumber = invFixedDetails.sHPNumber;
                            if (invFixedDetails.sAddress != null && invFixedDetails.sAddress.Length > 0)
                                invBusiness.sAddress = invFixedDetails.sAddress;
                            if (invFixedDetails.sTel1 != null && invFixedDetails.sTel1.Length > 0)
                                invBusiness.sTel1 = invFixedDetails.sTel1;
                        }
                        invBusiness.AddToXML(ref xmlDoc, root);
                        #endregion

                        #region IL_binary refrece - bTahanotMerkaziyot
                        // The bAssociation parameter is written as "1" only when it equals "True".
                        string sAssociation = _mdb.GetParam(iItemId, "bAssociation");
                        bool bMerkaziyotTahanot = sAssociation == true.ToString();
                        System.Xml.XmlElement XerIsAssociation = xmlDoc.CreateElement("bAssociation");
                        System.Xml.XmlText XtIsAssociation = xmlDoc.CreateTextNode(bMerkaziyotTahanot ? "1" : "0");
                        XerIsAssociation.AppendChild(XtIsAssociation);
                        root.AppendChild(XerIsAssociation);
                        #endregion

                        try
                        {
                            // The real document type is read here. An unreadable value falls back
                            // to Invoice, which then drives the sign handling in the column loop.
                            eInvoiceType = (eInvoiceType_t)Convert.ToInt32(tbl.Rows[0]["iInvoiceType"]);
                        }
                        catch { eInvoiceType = eInvoiceType_t.Invoice; }

                        // Every header column becomes an element under Invoice. Fixed-detail
                        // overrides replace client columns, date columns are shortened to the
                        // date, and decimal columns also get an "f"-prefixed display copy.
                        for (int i = 0; i < tbl.Rows.Count; i++)
                        {
                            for (int j = 0; j < tbl.Columns.Count; j++)
                            {
                                #region overrider
                                // bDone marks a column whose value came from the fixed details,
                                // skipping the type-based formatting below.
                                bool bDone = false;
                                sValue = "";
                                if (invFixedDetails != null)
                                {
                                    switch (tbl.Columns[j].ColumnName)
                                    {
                                        case "iClientId":
                                            sValue = invFixedDetails.iClientId.ToString();
                                            bDone = true;
                                            break;
                                        case "sClientName":
                                            sValue = invFixedDetails.sFullName;
                                            bDone = true;
                                            break;
                                        case "sClientTel1":
                                            sValue = invFixedDetails.sTel1;
                                            bDone = true;
                                            break;
                                        case "sClientAddress":
                                            // The client address is overridden only when the fixed
                                            // address is non-empty, joined with the second line
                                            // and zip code when those exist. For example "Main 1",
                                            // "" and "12345" give "Main 1, 12345".
                                            if (invFixedDetails.sAddress.Length > 0)
                                            {
                                                sValue = invFixedDetails.sAddress
                                                    + (invFixedDetails.sAddress2.Length > 0 ?
                                                    ", " + invFixedDetails.sAddress2 : "")
                                                    + (invFixedDetails.sZipCode.Length > 0 ?
                                                    ", " + invFixedDetails.sZipCode
                                                    : "");
                                                bDone = true;
                                            }
                                            break;
                                        case "sClientID":
                                            sValue = invFixedDetails.sID;
                                            bDone = true;
                                            break;
                                        case "iClientAddress_Len":
                                            // The length is the sum of the three parts without the
                                            // separators added to sClientAddress.
                                            if (invFixedDetails.sAddress.Length > 0)
                                            {
                                                sValue = (invFixedDetails.sAddress.Length
                                                    + invFixedDetails.sAddress2.Length
                                                    + invFixedDetails.sZipCode.Length).ToString();
                                                bDone = true;
                                            }
                                            break;
                                        case "iClientsIdExists":
                                            // "1" when the fixed details carry a client id,
                                            // otherwise "0".
                                            sValue = invFixedDetails.sID.Length > 0 ? "1" : "0";
                                            bDone = true;
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                #endregion

                                if (!bDone)
                                {
                                    // Date columns are written as the short date. An unreadable
                                    // value is replaced by the current date.
                                    if (tbl.Columns[j].DataType.ToString().IndexOf("DateTime") > -1)//dates
                                    {
                                        try
                                        {
                                            DateTime date = System.Convert.ToDateTime(tbl.Rows[i][j]);
                                            sValue = date.ToShortDateString();
                                        }
                                        catch
                                        {
                                            DateTime date = EldeTro.dt.Now();
                                            sValue = date.ToShortDateString();
                                        }
                                    }
                                    else if (tbl.Columns[j].DataType.ToString().IndexOf("Decimal") > -1)//price
                                    {
                                        decimal dDecimal = 0;
                                        try
                                        {
                                            // Display values for Zmanim_InvoiceServices are
                                            // negated for every decimal column except
                                            // cExchangeRate, so -120 is shown as "120.00".
                                            dDecimal = Convert.ToDecimal(tbl.Rows[i][j]);
                                            if (tbl.Columns[j].ColumnName != "cExchangeRate"
                                                && eInvoiceType == eInvoiceType_t.Zmanim_InvoiceServices)
                                                dDecimal *= -1;

                                            sValue = dDecimal.ToString("N2");
                                        }
                                        catch
                                        {
                                            sValue = tbl.Rows[i][j].ToString();
                                        }

                                        #region for xsl only
                                        // The "f"-prefixed element holds the formatted number for
                                        // display, for example fcAmount. The plain element below
                                        // keeps the raw stored value.
                                        System.Xml.XmlElement XerdlrPrice = xmlDoc.CreateElement("f" + tbl.Columns[j].ColumnName);
                                        System.Xml.XmlText XtdlrPrice = xmlDoc.CreateTextNode(sValue);
                                        XerdlrPrice.AppendChild(XtdlrPrice);
                                        XerInvoice.AppendChild(XerdlrPrice);
                                        #endregion
                                        sValue = tbl.Rows[i][j].ToString();
                                    }
                                    else
                                    {
                                        sValue = tbl.Rows[i][j].ToString();
                                    }
                                }
                                #region xml output
                                XerCol = xmlDoc.CreateElement(tbl.Columns[j].ColumnName);
                                // Raw decimals have commas turned into dots, so the XSL receives
                                // the number with a dot whatever the culture formatting produced.
                                if (tbl.Columns[j].DataType.ToString().IndexOf("Decimal") > -1)//price
                                    sValue = sValue.Replace(",", ".");
                                XtCol = xmlDoc.CreateTextNode(sValue);
                                XerCol.AppendChild(XtCol);
                                XerInvoice.AppendChild(XerCol);
                                // The raw VAT and pre-VAT totals are kept for the foreign-currency
                                // totals computed after all columns are written.
                                if (tbl.Columns[j].ColumnName == "cVatPrice")
                                    cVat = Convert.ToDecimal(sValue);
                                else if (tbl.Columns[j].ColumnName == "cPriceBeforeVat")
                                    cTotalWithouVat = Convert.ToDecimal(sValue);
                                #endregion
                            }

                            #region overrides
                            // For preloaded data with fixed details, the client fields are
                            // appended again after the column loop. The Invoice element can then
                            // hold two elements with the same name.
                            if (a_ds != null && invFixedDetails != null)
                            {
                                sValue = invFixedDetails.iClientId.ToString();
                                System.Xml.XmlElement Xer_iClientId = xmlDoc.CreateElement("iClientId");
                                System.Xml.XmlText Xt_iClientId = xmlDoc.CreateTextNode(sValue);
                                Xer_iClientId.AppendChild(Xt_iClientId);
                                XerInvoice.AppendChild(Xer_iClientId);

                                sValue = invFixedDetails.sFullName.ToString();
                                System.Xml.XmlElement Xer_sClientName = xmlDoc.CreateElement("sClientName");
                                System.Xml.XmlText Xt_sClientName = xmlDoc.CreateTextNode(sValue);
                                Xer_sClientName.AppendChild(Xt_sClientName);
                                XerInvoice.AppendChild(Xer_sClientName);

                                sValue = invFixedDetails.sTel1.ToString();
                                System.Xml.XmlElement Xer_sClientTel1 = xmlDoc.CreateElement("sClientTel1");
                                System.Xml.XmlText Xt_sClientTel1 = xmlDoc.CreateTextNode(sValue);
                                Xer_sClientTel1.AppendChild(Xt_sClientTel1);
                                XerInvoice.AppendChild(Xer_sClientTel1);

                                // The address is joined from up to three parts. iClientAddress_Len
                                // is the length of that joined text, separators included.
                                sValue = invFixedDetails.sAddress.ToString();
                                if (invFixedDetails.sAddress2.Length > 0)
                                    sValue += ", " + invFixedDetails.sAddress2;
                                if (invFixedDetails.sZipCode.Length > 0)
                                    sValue += ", " + invFixedDetails.sZipCode;
                                System.Xml.XmlElement Xer_sClientAddress = xmlDoc.CreateElement("sClientAddress");
                                System.Xml.XmlText Xt_sClientAddress = xmlDoc.CreateTextNode(sValue);
                                Xer_sClientAddress.AppendChild(Xt_sClientAddress);
                                XerInvoice.AppendChild(Xer_sClientAddress);

                                System.Xml.XmlElement Xer_iClientAddress_Len = xmlDoc.CreateElement("iClientAddress_Len");
                                System.Xml.XmlText Xt_iClientAddress_Len = xmlDoc.CreateTextNode(sValue.Length.ToString());
                                Xer_iClientAddress_Len.AppendChild(Xt_iClientAddress_Len);
                                XerInvoice.AppendChild(Xer_iClientAddress_Len);

                                sValue = invFixedDetails.sID.ToString();
                                System.Xml.XmlElement Xer_sClientID = xmlDoc.CreateElement("sClientID");
                                System.Xml.XmlText Xt_sClientID = xmlDoc.CreateTextNode(sValue);
                                Xer_sClientID.AppendChild(Xt_sClientID);
                                XerInvoice.AppendChild(Xer_sClientID);
                            }
                            #endregion
                        }

                        try
                        {
                            eInvoiceType = (eInvoiceType_t)Convert.ToInt32(tbl.Rows[0]["iInvoiceType"]);
                        }
                        catch { eInvoiceType = eInvoiceType_t.Invoice; }

                        #region item values
                        // A local HP index read from the header, used for the parameter-name
                        // suffixes below. An unreadable value leaves 0, meaning no suffix.
                        short iHPIndex = 0;
                        try { iHPIndex = Convert.ToInt16(tbl.Rows[0]["iHPIndex"]); }
                        catch { }

                        #region item name
                        CItem item = _Token.GetItem(iItemId);
                        string sItemName = "";
                        try
                        {
                            // Sets the object's iResItemId from the header. Zero or unreadable
                            // falls back to the invoice item, whose name is then written to the
                            // root.
                            iResItemId = Convert.ToInt16(tbl.Rows[0]["iResItemId"]);
                        }
                        catch
                        {
                            iResItemId = 0;
                        }
                        if (iResItemId == 0)
                            iResItemId = iItemId;
                        sItemName = _mdb.ItemName(iResItemId);
                        if (string.IsNullOrEmpty(sItemName))
                            sItemName = "";
                        // A name counts as English when CStr finds no Hebrew characters in it. The
                        // same test is applied to the business name below.
                        bIsEnglish = !CStr._bHebExists(sItemName);

                        System.Xml.XmlElement XersItemName = xmlDoc.CreateElement("sItemName");
                        System.Xml.XmlText XtsItemName = xmlDoc.CreateTextNode(sItemName == null ? "" : sItemName.Trim());
                        XersItemName.AppendChild(XtsItemName);
                        root.AppendChild(XersItemName);

                        System.Xml.XmlElement XerbIsEnglishName = xmlDoc.CreateElement("bIsEnglishName");
                        System.Xml.XmlText XtbIsEnglishName = xmlDoc.CreateTextNode(bIsEnglish ? "1" : "0");
                        XerbIsEnglishName.AppendChild(XtbIsEnglishName);
                        root.AppendChild(XerbIsEnglishName);
                        #endregion

                        string sInvoiceBusinessName;
                        // With fixed details, the business name and HP number come from them, and
                        // the self address from their HP item when positive, otherwise from this
                        // item.
                        if (invFixedDetails != null)
                        {
                            sValue = sInvoiceBusinessName
                                = invFixedDetails.sInvoiceBusinessName;

                            bIsEnglish = !CStr._bHebExists(sValue);

                            System.Xml.XmlElement XerInvoiceBusinessName = xmlDoc.CreateElement("InvoiceBusinessName");
                            System.Xml.XmlText XtInvoiceBusinessName = xmlDoc.CreateTextNode(sValue == null ? "" : sValue.Trim());
                            XerInvoiceBusinessName.AppendChild(XtInvoiceBusinessName);
                            root.AppendChild(XerInvoiceBusinessName);

                            System.Xml.XmlElement XerbIsEnglishInvoiceBusinessName = xmlDoc.CreateElement("bIsEnglishInvoiceBusinessName");
                            System.Xml.XmlText XtbIsEnglishInvoiceBusinessName = xmlDoc.CreateTextNode(bIsEnglish ? "1" : "0");
                            XerbIsEnglishInvoiceBusinessName.AppendChild(XtbIsEnglishInvoiceBusinessName);
                            root.AppendChild(XerbIsEnglishInvoiceBusinessName);

                            sValue = _mdb.GetParam(invFixedDetails.iHPItemId > 0 ? invFixedDetails.iHPItemId : iItemId, "InvoiceSelfAddress"
                                + (iHPIndex > 0 ? iHPIndex.ToString() : ""));
                            System.Xml.XmlElement XerInvSelfAddress = xmlDoc.CreateElement("InvoiceSelfAddress");
                            System.Xml.XmlText XtInvSelfAddress = xmlDoc.CreateTextNode(sValue == null ? "" : sValue.Trim());
                            XerInvSelfAddress.AppendChild(XtInvSelfAddress);
                            root.AppendChild(XerInvSelfAddress);
                            sValue = invFixedDetails.sHPNumber;
                            System.Xml.XmlElement XerSPNumber = xmlDoc.CreateElement("HPNumber");
                            System.Xml.XmlText XtSPNumber = xmlDoc.CreateTextNode(sValue == null ? "" : sValue.Trim());
                            XerSPNumber.AppendChild(XtSPNumber);
                            root.AppendChild(XerSPNumber);
                        }
                        else
                        {
                            // Without fixed details, the business name and self address come from
                            // parameters with the HP-index suffix, and the HP number comes from
                            // the Items row.
                            sValue = sInvoiceBusinessName
                                = _mdb.GetParam(iItemId, "InvoiceBusinessName"
                                + (iHPIndex > 0 ? iHPIndex.ToString() : ""));

                            bIsEnglish = !CStr._bHebExists(sValue);

                            System.Xml.XmlElement XerInvoiceBusinessName = xmlDoc.CreateElement("InvoiceBusinessName");
                            System.Xml.XmlText XtInvoiceBusinessName = xmlDoc.CreateTextNode(sValue == null ? "" : sValue.Trim());
                            XerInvoiceBusinessName.AppendChild(XtInvoiceBusinessName);
                            root.AppendChild(XerInvoiceBusinessName);

                            System.Xml.XmlElement XerbIsEnglishInvoiceBusinessName = xmlDoc.CreateElement("bIsEnglishInvoiceBusinessName");
                            System.Xml.XmlText XtbIsEnglishInvoiceBusinessName = xmlDoc.CreateTextNode(bIsEnglish ? "1" : "0");
                            XerbIsEnglishInvoiceBusinessName.AppendChild(XtbIsEnglishInvoiceBusinessName);
                            root.AppendChild(XerbIsEnglishInvoiceBusinessName);

                            sValue = _mdb.GetParam(iItemId, "InvoiceSelfAddress"
                                + (iHPIndex > 0 ? iHPIndex.ToString() : ""));
                            if (sValue == null)
                                sValue = "";
                            System.Xml.XmlElement XerInvSelfAddress = xmlDoc.CreateElement("InvoiceSelfAddress");
                            System.Xml.XmlText XtInvSelfAddress = xmlDoc.CreateTextNode(sValue == null ? "" : sValue.Trim());
                            XerInvSelfAddress.AppendChild(XtInvSelfAddress);
                            root.AppendChild(XerInvSelfAddress);
                            try
                            {
                                sValue = _mdb.ExecuteScaler(
                                    "select sHPNumber from Items WHERE iItemId = " + iItemId);
                            }
                            catch { }
                            System.Xml.XmlElement XerSPNumber = xmlDoc.CreateElement("HPNumber");
                            System.Xml.XmlText XtSPNumber = xmlDoc.CreateTextNode(sValue == null ? "" : sValue.Trim());
                            XerSPNumber.AppendChild(XtSPNumber);
                            root.AppendChild(XerSPNumber);
                        }

                        // The item name is hidden when it is exactly the business name.
                        System.Xml.XmlElement XerbShowItemName = xmlDoc.CreateElement("bShowItemName");
                        System.Xml.XmlText XtbShowItemName = xmlDoc.CreateTextNode(
                            sInvoiceBusinessName == sItemName ? "0" : "1");
                        XerbShowItemName.AppendChild(XtbShowItemName);
                        root.AppendChild(XerbShowItemName);

                        #region web site
                        sValue = _mdb.GetParam(iItemId, "WebSite");
                        System.Xml.XmlElement XersWebSite = xmlDoc.CreateElement("sWebSite");
                        System.Xml.XmlText XtsWebSite = xmlDoc.CreateTextNode(sValue == null ? "" : sValue.Trim());
                        XersWebSite.AppendChild(XtsWebSite);
                        root.AppendChild(XersWebSite);
                        #endregion

                        #region email web site
                        System.Xml.XmlElement XersEmailAdd = xmlDoc.CreateElement("sEmailAdd");
                        System.Xml.XmlText XtsEmailAdd = xmlDoc.CreateTextNode(_mdb.sEmailAdd(iItemId));
                        XersEmailAdd.AppendChild(XtsEmailAdd);
                        root.AppendChild(XersEmailAdd);
                        #endregion

                        // A missing bInvShow_EMailAdd parameter is treated as "False", giving "0".
                        sValue = _mdb.GetParam(iItemId, "bInvShow_EMailAdd");
                        if (string.IsNullOrEmpty(sValue))
                            sValue = false.ToString();
                        System.Xml.XmlElement XerbInvShow_EMailAdd = xmlDoc.CreateElement("bInvShow_EMailAdd");
                        System.Xml.XmlText XtbInvShow_EMailAdd = xmlDoc.CreateTextNode(sValue == true.ToString() ? "1" : "0");
                        XerbInvShow_EMailAdd.AppendChild(XtbInvShow_EMailAdd);
                        root.AppendChild(XerbInvShow_EMailAdd);

                        #region phones
                        System.Xml.XmlElement XerTel1 = xmlDoc.CreateElement("sTel1");
                        System.Xml.XmlText XtTel1 = xmlDoc.CreateTextNode(sHP_sTel1);
                        XerTel1.AppendChild(XtTel1);
                        root.AppendChild(XerTel1);

                        #region x
                        // The length of the second phone number is written before the number
                        // itself, so a length of "0" tells the XSL there is none.
                        System.Xml.XmlElement XerTel2_Len = xmlDoc.CreateElement("sTel2_Len");
                        System.Xml.XmlText XtTel2_Len = xmlDoc.CreateTextNode(sHP_sTel2.Length.ToString());
                        XerTel2_Len.AppendChild(XtTel2_Len);
                        root.AppendChild(XerTel2_Len);
                        #endregion

                        System.Xml.XmlElement XerTel2 = xmlDoc.CreateElement("sTel2");
                        System.Xml.XmlText XtTel2 = xmlDoc.CreateTextNode(sHP_sTel2);
                        XerTel2.AppendChild(XtTel2);
                        root.AppendChild(XerTel2);

                        System.Xml.XmlElement XerFax1 = xmlDoc.CreateElement("sFax");
                        System.Xml.XmlText XtFax1 = xmlDoc.CreateTextNode(sHP_sFax);
                        XerFax1.AppendChild(XtFax1);
                        root.AppendChild(XerFax1);

                        System.Xml.XmlElement XersdtNow = xmlDoc.CreateElement("sdtNow");
                        System.Xml.XmlText XtsdtNow = xmlDoc.CreateTextNode(EldeTro.dt.Now().ToShortDateString() + " " + EldeTro.dt.Now().ToShortTimeString());
                        XersdtNow.AppendChild(XtsdtNow);
                        root.AppendChild(XersdtNow);
                        #endregion

                        // bSPNumberRemark is "1" when the sSPNumberRemark parameter has any text.
                        sValue = _mdb.GetParam(iItemId, "sSPNumberRemark");
                        System.Xml.XmlElement XerSPNumberRemarkFlag = xmlDoc.CreateElement("bSPNumberRemark");
                        System.Xml.XmlText XtSPNumberRemarkFlag = xmlDoc.CreateTextNode(
                            sValue == null || sValue.Length == 0 ? "0" : "1");
                        XerSPNumberRemarkFlag.AppendChild(XtSPNumberRemarkFlag);
                        root.AppendChild(XerSPNumberRemarkFlag);

                        System.Xml.XmlElement XersSPNumberRemark = xmlDoc.CreateElement("sSPNumberRemark");
                        System.Xml.XmlText XtsSPNumberRemark = xmlDoc.CreateTextNode(sValue == null ? "" : sValue.Trim());
                        XersSPNumberRemark.AppendChild(XtsSPNumberRemark);
                        root.AppendChild(XersSPNumberRemark);

                        sValue = _mdb.GetParam(iItemId, "sSPNumberRemark2");
                        System.Xml.XmlElement XersSPNumberRemark2 = xmlDoc.CreateElement("sSPNumberRemark2");
                        System.Xml.XmlText XtsSPNumberRemark2 = xmlDoc.CreateTextNode(sValue == null ? "" : sValue.Trim());
                        XersSPNumberRemark2.AppendChild(XtsSPNumberRemark2);
                        root.AppendChild(XersSPNumberRemark2);

                        #region
                        string sBottomLine = "";
                        // Room charges use their own bottom line. Other types first try
                        // InvBottomLine_ with the numeric language value appended, then the
                        // generic InvBottomLine.
                        if (eInvoiceType == eInvoiceType_t.RoomCharge)
                        {
                            sBottomLine = _mdb.GetParam(iItemId, "InvRoomChargeBottomLine");
                        }
                        else
                        {
                            sBottomLine = _mdb.GetParam(iItemId, "InvBottomLine_" + (int)eLang);
                            if (sBottomLine == null)
                                sBottomLine = "";
                            if (sBottomLine == "")
                                sBottomLine = _mdb.GetParam(iItemId, "InvBottomLine");
                        }
                        if (sBottomLine == null)
                            sBottomLine = "";
                        // With no configured bottom line, a fixed Hebrew line is used when the
                        // language is Hebrew, and a fixed English thanks line otherwise.
                        if (sBottomLine.Length == 0)
                        {
                            if (eLang == eLang_t.Heb)
                                sBottomLine = "תודה ולהתראות";
                            else
                                sBottomLine = "Thank You for staying with us";
                        }
                        System.Xml.XmlElement XersBottomLine = xmlDoc.CreateElement("sBottomLine");
                        System.Xml.XmlText XtsBottomLine = xmlDoc.CreateTextNode(sBottomLine);
                        XersBottomLine.AppendChild(XtsBottomLine);
                        XerInvoice.AppendChild(XersBottomLine);
                        #endregion

                        // The constant remark is read in the user's language, not the document's.
                        // InvConstRemarkLen is its full length including line breaks.
                        sTmp = _mdb.GetParamLong(iItemId, "InvConstRemark", _Token.eLang);
                        if (sTmp == null)
                            sTmp = "";

                        System.Xml.XmlElement XersInvConstRemarkLen = xmlDoc.CreateElement("InvConstRemarkLen");
                        System.Xml.XmlText XtsInvConstRemarkLen = xmlDoc.CreateTextNode(sTmp.Length.ToString());
                        XersInvConstRemarkLen.AppendChild(XtsInvConstRemarkLen);
                        XerInvoice.AppendChild(XersInvConstRemarkLen);
                        // Newlines become tildes and the text is split on tildes, so each line
                        // becomes its own InvConstRemark element. A tilde already in the text also
                        // starts a new line; "A\nB" yields two elements.
                        sTmp = sTmp.Replace("\n", "~");
                        string[] arrTmp = sTmp.Split(Convert.ToChar("~"));
                        for (int i = 0; i < arrTmp.Length; i++)
                        {
                            XerCol = xmlDoc.CreateElement("InvConstRemark");// ilvl
                            XerInvoice.AppendChild(XerCol);

                            System.Xml.XmlElement XersInvConstRemark = xmlDoc.CreateElement("Line");
                            System.Xml.XmlText XtsInvConstRemark = xmlDoc.CreateTextNode(arrTmp[i]);
                            XersInvConstRemark.AppendChild(XtsInvConstRemark);
                            XerCol.AppendChild(XersInvConstRemark);
                        }

                        #region logo

                        bool bItemLogo = false;
                        string sLogoPath = "";
                        bool bLogoCenter = false;
                        bool bAsTextAlongLogo = false;
                        bool bRightLogoLeftText = false;

                        // Without a resolved item the generic sLogoPath parameter is read.
                        // Otherwise the invoice logo path of the item's invoice item is used.
                        if (item == null)
                        {
                            sLogoPath = _mdb.GetParamLong(iItemId, "sLogoPath");
                        }
                        else
                        {
                            sLogoPath = _mdb.GetParamLong(item.iInvoiceItemId, "sInvLogoPath");
                        }
                        if (sLogoPath == null)
                            sLogoPath = "";

                        try
                        {
                            // A logo counts as present only when the file exists. An invalid path
                            // leaves the flag false.
                            bItemLogo = System.IO.File.Exists(sLogoPath);
                        }
                        catch { }

                        #region outputs
                        XerCol = xmlDoc.CreateElement("bItemLogo");
                        XtCol = xmlDoc.CreateTextNode(bItemLogo ? "1" : "0");
                        XerCol.AppendChild(XtCol);
                        root.AppendChild(XerCol);

                        XerCol = xmlDoc.CreateElement("sLogoPath");
                        XtCol = xmlDoc.CreateTextNode(sLogoPath);
                        XerCol.AppendChild(XtCol);
                        root.AppendChild(XerCol);

                        XerCol = xmlDoc.CreateElement("iLang");
                        XtCol = xmlDoc.CreateTextNode(((int)eLang).ToString());
                        XerCol.AppendChild(XtCol);
                        root.AppendChild(XerCol);
                        #endregion

                        // The centering, text-along-logo and right-logo flags stay false in this
                        // method, so only the width and bLogoCenter "0" are added for an existing
                        // logo.
                        if (bItemLogo)
                        {
                            // The logo width parameter defaults to 100 when it is zero or cannot
                            // be read.
                            int iLogoWidth = 100;
                            try { iLogoWidth = Convert.ToInt32(_mdb.GetParam(item.iInvoiceItemId, "iInvLogoWidth")); }
                            catch { }
                            if (iLogoWidth == 0)
                                iLogoWidth = 100;
                            XerCol = xmlDoc.CreateElement("iLogoWidth");
                            XtCol = xmlDoc.CreateTextNode(iLogoWidth.ToString());
                            XerCol.AppendChild(XtCol);
                            root.AppendChild(XerCol);

                            XerCol = xmlDoc.CreateElement("bLogoCenter");
                            XtCol = xmlDoc.CreateTextNode(bLogoCenter ? "1" : "0");
                            XerCol.AppendChild(XtCol);
                            root.AppendChild(XerCol);

                            if (bAsTextAlongLogo)
                            {
                                XerCol = xmlDoc.CreateElement("sLogoPath");
                                XtCol = xmlDoc.CreateTextNode(sLogoPath);
                                XerCol.AppendChild(XtCol);
                                root.AppendChild(XerCol);
                            }
                            if (bRightLogoLeftText)
                            {
                                XerCol = xmlDoc.CreateElement("bLogoRightTextLeft");
                                XtCol = xmlDoc.CreateTextNode("1");
                                XerCol.AppendChild(XtCol);
                                root.AppendChild(XerCol);
                            }
                        }
                        #endregion

                        XerCol = xmlDoc.CreateElement("iCountryCurrency");
                        XtCol = xmlDoc.CreateTextNode(_Token.iCountryCurrency.ToString());
                        XerCol.AppendChild(XtCol);
                        XerInvoice.AppendChild(XerCol);

                        // A local currency read from the header row, used only for the foreign
                        // currency symbol below. An unreadable value gives 0.
                        short iCurrency;
                        try { iCurrency = Convert.ToInt16(tbl.Rows[0]["iCurrency"]); }
                        catch { iCurrency = 0; }

                        decimal cTotal;
                        decimal cExchangeRate;
                        // The header's exchange rate divides the foreign totals. An unreadable
                        // value or zero becomes 1, so the division below never divides by zero.
                        try
                        {
                            cTotal = Convert.ToDecimal(tbl.Rows[0]["cTotal"]);
                            cExchangeRate = Convert.ToDecimal(tbl.Rows[0]["cExchangeRate"]);
                        }
                        catch { cExchangeRate = 1; }
                        if (cExchangeRate == 0)
                        {
                            cExchangeRate = 1;
                        }
                        // Collects each foreign currency once, with its rate, from invoice lines
                        // first and then from tenders. The first rate seen for a currency is kept.
                        Dictionary<short, decimal> dicCurrency = new Dictionary<short, decimal>();
                        #region sucah
                        foreach (DataRow row in tblInvLines.Rows)
                        {
                            if (Convert.ToInt16(row["iCurrency"]) != _Token.iCountryCurrency)
                            {
                                decimal cExachngeRate = Convert.ToDecimal(row["cExchangeRate"]);
                                if (!dicCurrency.ContainsKey(Convert.ToInt16(row["iCurrency"])))
                                {
                                    dicCurrency.Add(Convert.ToInt16(row["iCurrency"]), cExachngeRate);
                                }
                            }
                        }
                        #endregion
                        #region tender lines
                        foreach (DataRow row in tblInvTenderLines.Rows)
                        {
                            if (Convert.ToInt16(row["iCurrency"]) != _Token.iCountryCurrency)
                            {
                                // A tender's rate is derived from its local and foreign prices, so
                                // 350 paid as 100 foreign gives 3.5.
                                decimal cExchangeRate1 = Convert.ToDecimal(row["cTenderPrice"]) / Convert.ToDecimal(row["cTenderForignPrice"]);
                                if (!dicCurrency.ContainsKey(Convert.ToInt16(row["iCurrency"])))
                                {
                                    dicCurrency.Add(Convert.ToInt16(row["iCurrency"]), cExchangeRate1);
                                }
                            }
                        }
                        #endregion

                        #region render
                        // Foreign totals are written only when at least one line or tender used a
                        // foreign currency. For example, pre-VAT 300 plus VAT 51 at rate 3.51
                        // gives cTotalForeign 100.
                        if (dicCurrency.Count > 0)
                        {
                            XerCol = xmlDoc.CreateElement("iCurrency");
                            XtCol = xmlDoc.CreateTextNode(iCurrency.ToString());
                            XerCol.AppendChild(XtCol);
                            XerInvoice.AppendChild(XerCol);
                            XerCol = xmlDoc.CreateElement("sCurrency");
                            XtCol = xmlDoc.CreateTextNode(_Token.lstCurrencyInfo.GetCurrencyInfo(iCurrency).sCurrencySymbol);
                            XerCol.AppendChild(XtCol);
                            XerInvoice.AppendChild(XerCol);
                            XerCol = xmlDoc.CreateElement("cTotalForeign");
                            XtCol = xmlDoc.CreateTextNode(((cTotalWithouVat + cVat) / cExchangeRate).ToString());
                            XerCol.AppendChild(XtCol);
                            XerInvoice.AppendChild(XerCol);
                            XerCol = xmlDoc.CreateElement("fcTotalForeign");
                            XtCol = xmlDoc.CreateTextNode(((cTotalWithouVat + cVat) / cExchangeRate).ToString("N2"));
                            XerCol.AppendChild(XtCol);
                            XerInvoice.AppendChild(XerCol);
                            XerCol = xmlDoc.CreateElement("cTotalVatForeign");
                            XtCol = xmlDoc.CreateTextNode((cVat / cExchangeRate).ToString());
                            XerCol.AppendChild(XtCol);
                            XerInvoice.AppendChild(XerCol);
                            XerCol = xmlDoc.CreateElement("fcTotalVatForeign");
                            XtCol = xmlDoc.CreateTextNode((cVat / cExchangeRate).ToString("N2"));
                            XerCol.AppendChild(XtCol);
                            XerInvoice.AppendChild(XerCol);
                            XerCol = xmlDoc.CreateElement("fcPriceBeforeVatForeign");
                            XtCol = xmlDoc.CreateTextNode((cTotalWithouVat / cExchangeRate).ToString("N2"));
                            XerCol.AppendChild(XtCol);
                            XerInvoice.AppendChild(XerCol);

                            XerCol = xmlDoc.CreateElement("sCountryCurrencySymbol");
                            XtCol = xmlDoc.CreateTextNode(_Token.lstCurrencyInfo.GetCurrencyInfo(_Token.iCountryCurrency).sCurrencySymbol);
                            XerCol.AppendChild(XtCol);
                            XerInvoice.AppendChild(XerCol);

                            XerCol = xmlDoc.CreateElement("bExchangeRates");
                            XtCol = xmlDoc.CreateTextNode("1");
                            XerCol.AppendChild(XtCol);
                            XerInvoice.AppendChild(XerCol);
                            // Each collected currency gets its own ExchangeRates element with the
                            // rate formatted to four decimals.
                            foreach (KeyValuePair<short, decimal> item2 in dicCurrency)
                            {
                                decimal cExachngeRate = item2.Value;

                                System.Xml.XmlElement XerExchangeRates = xmlDoc.CreateElement("ExchangeRates");
                                XerInvoice.AppendChild(XerExchangeRates);

                                System.Xml.XmlElement XerExchangeRate = xmlDoc.CreateElement("ExchangeRate");
                                XerExchangeRates.AppendChild(XerExchangeRate);

                                XerCol = xmlDoc.CreateElement("iCurrency");
                                XtCol = xmlDoc.CreateTextNode(item2.Key.ToString());
                                XerCol.AppendChild(XtCol);
                                XerExchangeRate.AppendChild(XerCol);
                                XerCol = xmlDoc.CreateElement("cExchangeRate");
                                XtCol = xmlDoc.CreateTextNode(cExachngeRate.ToString("N4"));
                                XerCol.AppendChild(XtCol);
                                XerExchangeRate.AppendChild(XerCol);
                            }
                        }
                        #endregion
                        #endregion
                        #endregion
                    }
                    else
                    {
                        CLogger.LogErr("CInvoice.xskInvoice dsInvoiceHeader in null " + iInvoiceInternalKey);
                    }

                    #region invoice lines
                    bool bHasDifferentVats = false;
                    bool bHasDiscounts = false;
                    string sFirstVat = "-1";
                    bool bPrintRecieptDetails = true;
                    // Line details for receipts depend on the bPrintRecieptDetails parameter,
                    // tested through the object's InvoiceType property, not the local type read
                    // from the header.
                    if (InvoiceType == eInvoiceType_t.Reciept)
                    {
                        bPrintRecieptDetails = _mdb.GetParam(iItemId, "bPrintRecieptDetails") == true.ToString();
                    }
                    if (bPrintRecieptDetails && tblInvLines != null)
                    {
                        // Deposit lines are merged into one before rendering, so iInvoiceLines
                        // counts the reduced table.
                        tblInvLines = DepositReduction(tblInvLines, eLang);
                        XerCol = xmlDoc.CreateElement("iInvoiceLines");
                        XtCol = xmlDoc.CreateTextNode(tblInvLines.Rows.Count.ToString());
                        XerCol.AppendChild(XtCol);
                        XerInvoice.AppendChild(XerCol);

                        int iRow = -1;
                        foreach (DataRow row in tblInvLines.Rows)
                        {
                            iRow++;
                            System.Xml.XmlElement XerLine = xmlDoc.CreateElement("InvoiceLine");
                            XerInvoice.AppendChild(XerLine);
                            // Each line column becomes an element under InvoiceLine. Decimals get
                            // an extra "f"-prefixed display copy, and a raw copy with dots instead
                            // of commas.
                            for (int j = 0; j < tblInvLines.Columns.Count; j++)
                            {
                                string sColName = tblInvLines.Columns[j].ColumnName;
                                bool bDecimal = tblInvLines.Columns[j].DataType.ToString().IndexOf("Decimal") > -1;
                                if (tblInvLines.Columns[j].DataType.ToString().IndexOf("DateTime") > -1)//dates
                                {
                                    try
                                    {
                                        sValue = Convert.ToDateTime(row[j]).ToShortDateString();
                                    }
                                    catch
                                    {
                                        sValue = EldeTro.dt.Now().ToShortDateString();
                                    }
                                }
                                else if (bDecimal)//price
                                {
                                    // Whole discount percentages are shown without decimals: 10.00
                                    // gives "10", and 12.5 gives "12.50".
                                    if (sColName == "cDiscountPercent")
                                    {
                                        try
                                        {
                                            decimal cPercent = Convert.ToDecimal(row[j]);
                                            if (cPercent == Math.Round(cPercent))
                                                sValue = cPercent.ToString("N0");
                                            else
                                                sValue = cPercent.ToString("N2");
                                        }
                                        catch
                                        {
                                            sValue = row[j].ToString();
                                        }
                                    }
                                    else if (sColName == "cLinePrice")
                                    {
                                        try
                                        {
                                            decimal cLinePrice = Convert.ToDecimal(row[j]);
                                            // Line prices of Zmanim_InvoiceServices documents are
                                            // shown negated, matching the header totals.
                                            if (eInvoiceType == eInvoiceType_t.Zmanim_InvoiceServices)
                                                cLinePrice *= -1;
                                            sValue = cLinePrice.ToString("N2");
                                        }
                                        catch
                                        {
                                            sValue = row[j].ToString();
                                        }
                                    }
                                    else
                                    {
                                        try
                                        {
                                            sValue = Convert.ToDecimal(row[j]).ToString("N2");
                                        }
                                        catch
                                        {
                                            sValue = row[j].ToString();
                                        }
                                    }

                                    #region for xsl only
                                    XerCol = xmlDoc.CreateElement("f" + sColName);
                                    XtCol = xmlDoc.CreateTextNode(sValue);
                                    XerCol.AppendChild(XtCol);
                                    XerLine.AppendChild(XerCol);
                                    #endregion
                                    sValue = row[j].ToString();

                                    // The first raw VAT value becomes the reference, and any
                                    // different value on a later line sets the flag. Rates 17, 17
                                    // and 0 give "1".
                                    if (sColName == "cVat")
                                    {
                                        if (sFirstVat == "-1")
                                            sFirstVat = sValue;
                                        else if (sFirstVat != sValue)
                                            bHasDifferentVats = true;
                                    }
                                    else if (sColName == "cDiscount" && !bHasDiscounts)
                                    {
                                        decimal cDiscountLine = 0;
                                        try { cDiscountLine = Convert.ToDecimal(sValue); }
                                        catch { }
                                        if (cDiscountLine > 0)
                                            bHasDiscounts = true;
                                    }
                                }
                                else
                                {
                                    sValue = row[j].ToString();
                                }

                                XerCol = xmlDoc.CreateElement(sColName);
                                XtCol = xmlDoc.CreateTextNode(bDecimal ? sValue.Replace(",", ".") : sValue);
                                // The stored currency symbol column is skipped, because a computed
                                // symbol is appended after the columns.
                                if (sColName != "sCurrencySymbol")
                                {
                                    XerCol.AppendChild(XtCol);
                                    XerLine.AppendChild(XerCol);
                                }
                            }

                            // The symbol comes from the line's currency. Currency 0 gets a fixed
                            // Hebrew text in Hebrew and "ILS" otherwise.
                            string sCurrencySymbol = _Token.GetCurrencySymbol(Convert.ToInt16(tblInvLines.Rows[iRow]["iCurrency"]));
                            if (Convert.ToInt16(tblInvLines.Rows[iRow]["iCurrency"]) == 0)
                                sCurrencySymbol = eLang == eLang_t.Heb ? "שח" : "ILS";
                            XerCol = xmlDoc.CreateElement("sCurrencySymbol");
                            XtCol = xmlDoc.CreateTextNode(sCurrencySymbol);
                            XerCol.AppendChild(XtCol);
                            XerLine.AppendChild(XerCol);
                        }

                        XerCol = xmlDoc.CreateElement("bHasDifferentVats");
                        XtCol = xmlDoc.CreateTextNode(bHasDifferentVats ? "1" : "0");
                        XerCol.AppendChild(XtCol);
                        XerInvoice.AppendChild(XerCol);

                        XerCol = xmlDoc.CreateElement("bHasDiscounts");
                        XtCol = xmlDoc.CreateTextNode(bHasDiscounts ? "1" : "0");
                        XerCol.AppendChild(XtCol);
                        XerInvoice.AppendChild(XerCol);
                    }
                    #endregion

                    #region tender lines
                    // Tender rows become TenderLine elements. cTotalTender sums their cTenderPrice
                    // values for the fcTotalTender element.
                    decimal cTotalTender = 0;
                    if (tblInvTenderLines != null)
                    {
                        XerCol = xmlDoc.CreateElement("iTenderLinesCount");
                        XtCol = xmlDoc.CreateTextNode(tblInvTenderLines.Rows.Count.ToString());
                        XerCol.AppendChild(XtCol);
                        XerInvoice.AppendChild(XerCol);

                        int iRow = -1;
                        foreach (DataRow row in tblInvTenderLines.Rows)
                        {
                            iRow++;
                            System.Xml.XmlElement XerLine = xmlDoc.CreateElement("TenderLine");
                            XerInvoice.AppendChild(XerLine);
                            for (int j = 0; j < tblInvTenderLines.Columns.Count; j++)
                            {
                                string sColName = tblInvTenderLines.Columns[j].ColumnName;
                                bool bDecimal = tblInvTenderLines.Columns[j].DataType.ToString().IndexOf("Decimal") > -1;
                                if (sColName == "cTenderPrice")
                                    cTotalTender += Convert.ToDecimal(row["cTenderPrice"]);

                                // sDetails is split on semicolons into sDetail_0, sDetail_1 and so
                                // on, and the sDetails element itself is written empty.
                                if (sColName == "sDetails")
                                {
                                    string[] arrDetails = row["sDetails"].ToString().Split(Convert.ToChar(";"));
                                    string sDetail = "";
                                    short iTenderId = 0;
                                    try { iTenderId = Convert.ToInt16(row["iTenderId"]); }
                                    catch { }
                                    for (int k = 0; k < arrDetails.Length; k++)
                                    {
                                        sDetail = arrDetails[k];
                                        // For credit cards, field 5 is cut to its last four
                                        // characters while the loop is still at field 0, so the
                                        // later sDetail_5 shows only those. "4580123412341234"
                                        // becomes "1234".
                                        if (k == 0 && iTenderId == (int)eTenderType_t.CreditCard)
                                        {
                                            // show only the last 4 digits of the card number
                                            try
                                            {
                                                if (arrDetails[5].Length > 4)
                                                    arrDetails[5] = arrDetails[5].Substring(arrDetails[5].Length - 4);
                                            }
                                            catch { }
                                        }
                                        else if (k == 0 && iTenderId == (int)eTenderType_t.Check)
                                        {
                                            // For checks, field 0 loses its first two characters.
                                            // A shorter field throws, and the outer catch then
                                            // returns an empty XML string.
                                            sDetail = sDetail.Substring(2);
                                        }
                                        XerCol = xmlDoc.CreateElement("sDetail_" + k.ToString());
                                        XtCol = xmlDoc.CreateTextNode(sDetail);
                                        XerCol.AppendChild(XtCol);
                                        XerLine.AppendChild(XerCol);
                                    }
                                    sValue = "";
                                }
                                else if (tblInvTenderLines.Columns[j].DataType.ToString().IndexOf("DateTime") > -1)//dates
                                {
                                    try
                                    {
                                        sValue = Convert.ToDateTime(row[j]).ToShortDateString();
                                    }
                                    catch
                                    {
                                        sValue = EldeTro.dt.Now().ToShortDateString();
                                    }
                                }
                                else if (bDecimal)//price
                                {
                                    try
                                    {
                                        sValue = Convert.ToDecimal(row[j]).ToString("N2");
                                    }
                                    catch
                                    {
                                        sValue = row[j].ToString();
                                    }

                                    #region for xsl only
                                    XerCol = xmlDoc.CreateElement("f" + sColName);
                                    XtCol = xmlDoc.CreateTextNode(sValue);
                                    XerCol.AppendChild(XtCol);
                                    XerLine.AppendChild(XerCol);
                                    #endregion
                                    sValue = row[j].ToString();
                                }
                                else
                                {
                                    sValue = row[j].ToString();
                                }

                                XerCol = xmlDoc.CreateElement(sColName);
                                XtCol = xmlDoc.CreateTextNode(bDecimal ? sValue.Replace(",", ".") : sValue);
                                if (sColName != "sCurrencySymbol")
                                {
                                    XerCol.AppendChild(XtCol);
                                    XerLine.AppendChild(XerCol);
                                }
                            }

                            string sCurrencySymbol = _Token.GetCurrencySymbol(Convert.ToInt16(tblInvTenderLines.Rows[iRow]["iCurrency"]));
                            if (Convert.ToInt16(tblInvTenderLines.Rows[iRow]["iCurrency"]) == 0)
                                sCurrencySymbol = eLang == eLang_t.Heb ? "שח" : "ILS";
                            XerCol = xmlDoc.CreateElement("sCurrencySymbol");
                            XtCol = xmlDoc.CreateTextNode(sCurrencySymbol);
                            XerCol.AppendChild(XtCol);
                            XerLine.AppendChild(XerCol);
                        }

                        XerCol = xmlDoc.CreateElement("fcTotalTender");
                        XtCol = xmlDoc.CreateTextNode(cTotalTender.ToString("N2"));
                        XerCol.AppendChild(XtCol);
                        XerInvoice.AppendChild(XerCol);
                    }
                    #endregion

                    #region tender total
                    // The tender total table comes from the database or from table 3 of the
                    // preloaded set. A missing value leaves the total at 0.
                    if (a_ds == null)
                        tblTenderTotal = _mdb.dsInvoiceTenderTotal(iItemId, iInvoiceInternalKey, false).Tables[0];
                    else
                        tblTenderTotal = a_ds.Tables[3];

                    decimal cTenderPriceTotal = 0;
                    if (tblTenderTotal != null)
                    {
                        try { cTenderPriceTotal = Convert.ToDecimal(tblTenderTotal.Rows[0]["cTenderPriceTotal"]); }
                        catch { }

                        XerCol = xmlDoc.CreateElement("cTenderPriceTotal");
                        XtCol = xmlDoc.CreateTextNode(cTenderPriceTotal.ToString());
                        XerCol.AppendChild(XtCol);
                        XerInvoice.AppendChild(XerCol);

                        XerCol = xmlDoc.CreateElement("fcTenderPriceTotal");
                        XtCol = xmlDoc.CreateTextNode(cTenderPriceTotal.ToString("N2"));
                        XerCol.AppendChild(XtCol);
                        XerInvoice.AppendChild(XerCol);
                    }
                    #endregion
                }
                catch (Exception Ex)
                {
                    // Any failure logs the XML built so far and returns an empty string, which
                    // Print passes to the viewer.
                    CLogger.LogErr("xmlInvoice sbXml: " + xmlDoc.OuterXml, Ex);
                    return "";
                }

                return xmlDoc.OuterXml;
            }
        }

        /// <summary>
        /// Merges all lines whose description equals the translated word "deposit" into one line.
        /// Scanning from the end, the last such line absorbs the prices of the earlier ones and
        /// gets quantity 1 and a unit price equal to the total. The earlier lines are then deleted.
        /// </summary>
        private DataTable DepositReduction(DataTable tbl, eLang_t eClientLang)
        {
            // The copy is taken before any change, so an exception returns the table as it was
            // passed in.
            DataTable ret = tbl.Copy();
            try
            {
                DataRow dr_First = null;
                DataRow row;
                List<int> lst = new List<int>();
                for (int i = tbl.Rows.Count - 1; i >= 0; i--)
                {
                    row = tbl.Rows[i];
                    if (row["sLineDesc"].ToString() == _Token.Dictionary.Translate("deposit", eClientLang))
                    {
                        if (dr_First == null)
                            dr_First = row;
                        else
                        {
                            // Deposits of 100 and 50 leave one line priced 150 with quantity 1. A
                            // single deposit line is left as it was.
                            dr_First["cLinePrice"] = Convert.ToDecimal(dr_First["cLinePrice"])
                                + Convert.ToDecimal(row["cLinePrice"]);
                            dr_First["cUnitPrice"] = dr_First["cLinePrice"];
                            dr_First["iQty"] = 1;
                            lst.Add(i);
                        }
                    }
                }
                // The indices were collected in descending order. Delete only marks rows, and they
                // are removed together by AcceptChanges, so the indices stay valid throughout the
                // loop.
                for (int i = 0; i < lst.Count; i++)
                {
                    tbl.Rows[lst[i]].Delete();
                }
                tbl.AcceptChanges();
            }
            catch
            {
                return ret;
            }
            return tbl;
        }

        /// <summary>
        /// Returns whether to continue and the value date to use. The user may keep the original
        /// date only when bInvCredit_AllowOrig_dtValue equals "True" and bookkeeping export runs by
        /// line id, or by date with the last export ending before the original value date.
        /// Otherwise today is used without asking.
        /// </summary>
        private Tuple<bool, DateTime> Ask_dtValue(IWin32Window _FrmParent, DateTime Invoice_dtValue)
        {
            var result = true;
            var dtValue = Invoice_dtValue;

            var _BookKeeping = new CBookKeepingExport(_Token, _mdb);
            _BookKeeping.LoadFromDB();

            if (_mdb.GetParam(_Token.Item.iInvoiceItemId, "bInvCredit_AllowOrig_dtValue") == true.ToString()
                && (_BookKeeping.eBookKeepingExport == eBookKeepingExport_t.byLineId ||
                    (_BookKeeping.eBookKeepingExport == eBookKeepingExport_t.ByDate && _BookKeeping.dtLastExport_End < Invoice_dtValue)))
            {
                var choice = -1;
                string sOp1 = _Token.Dictionary.Translate("dtValue") + " - " + _Token.Dictionary.Translate("Today");
                string sOp2 = _Token.Dictionary.Translate("dtValue") + " - " + _Token.Dictionary.Translate("by") + " " + _Token.Dictionary.Translate("Original document");

                // Option 1 selects today and option 2 keeps the original date. Any other result,
                // such as closing the dialog, returns false.
                choice = CMsg.ShowOptions(_FrmParent, _Token, sOp1, sOp2);

                if (choice == 1)
                {
                    dtValue = DateTime.Today;
                }
                else if (choice == 2)
                {
                    // keep orig date 
                }
                else
                {
                    result = false;
                }
            }
            else
            {
                dtValue = DateTime.Today;
                result = true;
            }
            return new Tuple<bool, DateTime>(result, dtValue);
        }

        /// <summary>
        /// Credit mode: amounts are negated according to the target type, and a cancel remark is
        /// written.
        /// </summary>
        private bool FillInvoiceOrRecieptCredit(eInvoiceType_t eInvoiceType, int iBaseInvoiceInternalKey, ref BCInvoice Invoice)
        {
            return FillInvoiceOrRecieptCredit(eInvoiceType, iBaseInvoiceInternalKey, false, ref Invoice);
        }
        /// <summary>
        /// As-is mode copies the stored document with its own number, type, signs and remark. The
        /// type argument is ignored, because the header supplies the type.
        /// </summary>
        public bool Fill(int iBaseInvoiceInternalKey, ref BCInvoice Invoice)
        {
            return FillInvoiceOrRecieptCredit(default(eInvoiceType_t), iBaseInvoiceInternalKey, true, ref Invoice);
        }
        /// <summary>
        /// Fills Invoice from the stored document identified by this object's iItemId and the given
        /// base key. It reads tenders, then the header, then the lines. Any exception, such as a
        /// missing header row, is logged with the failing SQL and returns false, leaving Invoice
        /// partly filled.
        /// </summary>
        private bool FillInvoiceOrRecieptCredit(
            eInvoiceType_t eInvoiceType,
            int iBaseInvoiceInternalKey,
            bool bFillAsIs,
            ref BCInvoice Invoice)
        {
            string sSQL = "";
            bool bOk = true;
            try
            {
                // Tender rows are read from the base key given, and the header query below uses
                // the same base key.
                sSQL = @"select IT.iTenderId, IT.cAmount, IT.sDetails, IT.iCurrency, IT.cExchangeRate from InvoiceTender as IT 
where iItemId = " + iItemId + " and iInvoiceInternalKey = " + iBaseInvoiceInternalKey;
                DataSet ds = _mdb.ds(sSQL);

                // The tender list is replaced rather than appended to. The invoice lines below are
                // appended to the existing lstInvoiceLines.
                Invoice.lstTenderLines = new List<CInvoiceTenderLine>();
                DataRow row;
                decimal cTotalCredit = 0;
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    CInvoiceTenderLine newLine = new CInvoiceTenderLine();
                    row = ds.Tables[0].Rows[i];
                    newLine.iTenderId = Convert.ToInt16(row["iTenderId"]);
                    // In credit mode every tender amount is negated, so 100 becomes -100. As-is
                    // mode keeps the stored sign.
                    newLine.cAmount = ((bFillAsIs ? 1 : -1)) * Convert.ToDecimal(row["cAmount"]);
                    newLine.sDetails = Convert.ToString(row["sDetails"]);
                    newLine.iCurrency = Convert.ToInt16(row["iCurrency"]);
                    newLine.cExchangeRate = Convert.ToDecimal(row["cExchangeRate"]);
                    Invoice.lstTenderLines.Add(newLine);

                    cTotalCredit += Convert.ToDecimal(row["cAmount"]);
                }

                // Nullable header columns are given defaults in SQL: exchange rate 1, order id 0,
                // and value date equal to creation date.
                sSQL = @"select iInvoiceId, iInvoiceType, iResItemId, bLocationHeadOffice, cAmount, cVat, 
case when iTenderCurrency is null then iCurrency else iTenderCurrency end as iTenderCurrency, 
iClientId, iCurrency, 
case when cExchangeRate is null then 1 else cExchangeRate end as cExchangeRate, 
case when iOrderId is null then 0 else iOrderId end as iOrderId, 
bClientNoVat, dtCreated, 
case when cNikuyMasBaMakor is null then 0 else cNikuyMasBaMakor end as cNikuyMasBaMakor, 
case when dtValue is null then dtCreated else dtValue end as dtValue, 
case when sInvFixedDetails is null then '' else sInvFixedDetails end as sInvFixedDetails, 
case when iHPIndex is null then 0 else iHPIndex end as iHPIndex, 
case when iAttribution is null then 0 else iAttribution end as iAttribution,
case when iCashRegistrNo is null then 0 else iCashRegistrNo end as iCashRegistrNo, 
bPriceWithNoVat, case when sRemark is null then '' else sRemark end as sRemark
from InvoiceHeader where 
iItemId = @iItemId and iInvoiceInternalKey = @iInvoiceInternalKey";
                sSQL = sSQL.Replace("@iItemId", iItemId.ToString())
                    .Replace("@iInvoiceInternalKey", iBaseInvoiceInternalKey.ToString());

                ds = _mdb.ds(sSQL);
                row = ds.Tables[0].Rows[0];

                if (bFillAsIs)
                {
                    Invoice.iInvoiceId = Convert.ToInt32(row["iInvoiceId"]);
                    // As-is mode also takes the document number and type, and the type replaces
                    // the parameter for the later sign and remark decisions.
                    Invoice.InvoiceType = eInvoiceType = (eInvoiceType_t)Convert.ToInt32(row["iInvoiceType"]);
                }
                Invoice.iHPIndex = Convert.ToInt16(row["iHPIndex"]);
                Invoice.eAttribution = (eAttribution_t)Convert.ToInt16(row["iAttribution"]);
                Invoice.iCashRegistrNo = Convert.ToInt16(row["iCashRegistrNo"]);
                try
                {
                    Invoice.bLocationHeadOffice = Convert.ToBoolean(row["bLocationHeadOffice"]);
                }
                catch { }

                // In credit mode the header amount and VAT keep their sign only for InvoiceCredit,
                // ServiceInvoice and SaleCredit targets; all other targets are negated. For
                // example, a stored 500 becomes -500 for a ServiceInvoiceCredit.
                bool bKeepSign = false;
                if (bFillAsIs)
                {
                    Invoice.cAmount = Convert.ToDecimal(row["cAmount"]);
                    try
                    {
                        Invoice.cVat = Convert.ToDecimal(row["cVat"]);
                    }
                    catch { }
                }
                else
                {
                    if (eInvoiceType == eInvoiceType_t.InvoiceCredit)
                        bKeepSign = true;
                    else if (eInvoiceType == eInvoiceType_t.ServiceInvoice)
                        bKeepSign = true;
                    else if (eInvoiceType == eInvoiceType_t.SaleCredit)
                        bKeepSign = true;
                    Invoice.cAmount = ((bKeepSign ? 1 : -1) * Convert.ToDecimal(row["cAmount"]));
                    try
                    {
                        Invoice.cVat = ((bKeepSign ? 1 : -1) * Convert.ToDecimal(row["cVat"]));
                    }
                    catch { }
                }

                try
                {
                    Invoice.bPriceWithNoVat = Convert.ToBoolean(row["bPriceWithNoVat"]);
                }
                catch { }
                Invoice.sInvFixedDetails = row["sInvFixedDetails"].ToString();
                Invoice.iTenderCurrency = Convert.ToInt16(row["iTenderCurrency"]);
                Invoice.iClientId = Convert.ToInt32(row["iClientId"]);
                Invoice.OrderId = Convert.ToInt32(row["iOrderId"]);
                Invoice.cExchangeRate = Convert.ToDecimal(row["cExchangeRate"]);
                Invoice.bClientNoVat = Convert.ToBoolean(row["bClientNoVat"]);
                // Creation and payment dates are set to now. The value date is copied from the
                // original, and the cancellation code may replace it through Ask_dtValue.
                Invoice.dtCreated = DateTime.Now;
                Invoice.dtValue = Convert.ToDateTime(row["dtValue"]);
                Invoice.dtPayment = DateTime.Now;
                Invoice.iResItemId = Convert.ToInt16(row["iResItemId"]);
                // The withholding amount is negated in both modes.
                Invoice.cNikuyMasBaMakor = ((decimal.MinusOne) * Convert.ToDecimal(row["cNikuyMasBaMakor"]));
                Invoice.sRemark = "";

                if (!bFillAsIs)
                {
                    int iInvoiceId = Convert.ToInt32(row["iInvoiceId"]);
                    eInvoiceType_t eOrigInvType = (eInvoiceType_t)Convert.ToInt32(row["iInvoiceType"]);
                    if (eInvoiceType == eInvoiceType_t.Zmanim_InvoiceSupply
                        || eInvoiceType == eInvoiceType_t.Zmanim_InvoiceServices
                        || eInvoiceType == eInvoiceType_t.Zmanim_ShipmentSupply
                        || eInvoiceType == eInvoiceType_t.Zmanim_ReceiptSupply
                        )
                    {
                        Invoice.sRemark = _Token.Dictionary.Translate("Cancel")
                            + " " + _Token.Dictionary.Translate(eInvoiceType.ToString()) + ": " + iInvoiceId;
                    }
                    else if (eInvoiceType == eInvoiceType_t.ServiceInvoiceCredit)
                    {
                        Invoice.sRemark = _Token.Dictionary.Translate("Cancel")
                            + " " + _Token.Dictionary.Translate(eInvoiceType_t.ServiceInvoice.ToString()) + ": " + iInvoiceId;
                    }
                    else if (eInvoiceType == eInvoiceType_t.InvoiceCredit)
                    {
                        Invoice.sRemark = _Token.Dictionary.Translate("Cancel")
                            + " " + _Token.Dictionary.Translate(eOrigInvType.ToString()) + ": " + iInvoiceId;
                    }
                    else if (eInvoiceType == eInvoiceType_t.SaleCredit)
                    {
                        Invoice.sRemark = _Token.Dictionary.Translate("Cancel")
                            + " " + _Token.Dictionary.Translate(eInvoiceType_t.Sale.ToString()) + ": " + iInvoiceId;
                    }
                }
                else
                {
                    Invoice.sRemark = row["sRemark"].ToString();
                }

                // Every stored line of the base document is copied as an included line, reading
                // the line amount from cAmount.
                sSQL = @"select IL.* from InvoiceLines as IL 
where iItemId = " + iItemId + " and iInvoiceInternalKey = " + iBaseInvoiceInternalKey;
                ds = _mdb.ds(sSQL);
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    CInvoiceLine newLine = new CInvoiceLine();
                    row = ds.Tables[0].Rows[i];
                    newLine.bInclude = true;
                    newLine.sDesc = row["sDesc"].ToString();
                    // An unreadable quantity becomes 1.
                    try { newLine.iQty = Convert.ToInt16(row["iQty"]); }
                    catch { newLine.iQty = 1; }
                    if (!bFillAsIs)
                    {
                        // For Zmanim targets both price and quantity are negated. Quantity 2 at 80
                        // becomes quantity -2 at -80.
                        if (eInvoiceType == eInvoiceType_t.Zmanim_InvoiceSupply
                            || eInvoiceType == eInvoiceType_t.Zmanim_ShipmentSupply
                            || eInvoiceType == eInvoiceType_t.Zmanim_InvoiceServices
                            || eInvoiceType == eInvoiceType_t.Zmanim_ReceiptSupply)
                        {
                            newLine.cPrice = (decimal.MinusOne) * Convert.ToDecimal(row["cAmount"]);
                            newLine.iQty *= (-1);
                        }
                        else
                            newLine.cPrice = ((bKeepSign || eInvoiceType == eInvoiceType_t.InvoiceCredit) ? 1 : -1) * Convert.ToDecimal(row["cAmount"]);
                    }
                    else
                    {
                        newLine.cPrice = Convert.ToDecimal(row["cAmount"]);
                    }

                    try { newLine.cUnitPrice = Convert.ToDecimal(row["cUnitPrice"]); }
                    catch { }
                    // Reference, tax, room, currency and VAT fields are copied unchanged, so the
                    // credit line points to the same sources as the original line.
                    newLine.iRefId = Convert.ToInt32(row["iRefId"]);
                    newLine.iRefId2 = Convert.ToInt32(row["iRefId2"]);
                    newLine.eRefType = (eRefType_t)Convert.ToInt16(row["iRefType"]);
                    newLine.eTaxBaseDocType = (eTaxBaseDocType_t)Convert.ToInt32(row["iBaseDocType"]);
                    newLine.iBaseDocId = Convert.ToInt32(row["iBaseDocId"]);
                    newLine.eTaxDealType = (eTaxDealType_t)Convert.ToInt32(row["iTaxDealType"]);
                    newLine.iRefRoomId = Convert.ToInt16(row["iRefRoomId"]);
                    newLine.iItemInternalKey = Convert.ToInt32(row["iItemInternalKey"]);
                    newLine.iCurrency = Convert.ToInt16(row["iCurrency"]);
                    newLine.cExchangeRate = Convert.ToDecimal(row["cExchangeRate"]);
                    newLine.cVat = Convert.ToDecimal(row["cVat"]);
                    newLine.iResItemId = Convert.ToInt16(row["iResItemId"]);
                    Invoice.lstInvoiceLines.Add(newLine);
                }
            }
            catch (Exception e)
            {
                bOk = false;
                CLogger.LogErr("FillRecieptCredit sSQL: " + sSQL, e);
            }
            return bOk;
        }
        /// <summary>
        /// Copies this document's header fields, invoice lines and tender lines into NewInv field
        /// by field, creating new line objects so the two documents do not share them. Lines are
        /// appended to NewInv's existing lists. On any exception it logs and returns false, which
        /// may leave NewInv partly copied.
        /// </summary>
        public bool Duplicate(CInvoice NewInv)
        {
            bool bRet = true;
            try
            {
                if (NewInv == null)
                {
                    NewInv = new CInvoiceOffLine(_Token, _mdb);
                }

                #region apply
                NewInv.eAttribution = this.eAttribution;

                NewInv.eInvoiceType = this.eInvoiceType;

                NewInv.iHPIndex = this.iHPIndex;
                NewInv.iInvoiceId = this.iInvoiceId;
                // The internal key is copied through the backing field directly.
                NewInv._iInvoiceInternalKey = this._iInvoiceInternalKey;
                NewInv.iItemId = this.iItemId;
                NewInv.iOrderId = this.iOrderId;
                NewInv.iReservationsLineId = this.iReservationsLineId;
                NewInv.iResItemId = this.iResItemId;

                NewInv.bClientNoVat = this.bClientNoVat;
                NewInv.bLocationHeadOffice = this.bLocationHeadOffice;
                NewInv.bPriceWithNoVat = this.bPriceWithNoVat;

                NewInv.cAdvance = this.cAdvance;
                NewInv.cAmount = this.cAmount;
                NewInv.cCommission = this.cCommission;
                NewInv.cDiscount = this.cDiscount;
                NewInv.cExchangeRate = this.cExchangeRate;
                NewInv.cNikuyMasBaMakor = this.cNikuyMasBaMakor;
                NewInv.cVat = this.cVat;

                NewInv.dtCreated = this.dtCreated;
                NewInv.dtPayment = this.dtPayment;
                NewInv.dtValue = this.dtValue;

                NewInv.iCashRegistrNo = this.iCashRegistrNo;

                NewInv.iClientId = this.iClientId;
                NewInv.iCurrency = this.iCurrency;
                NewInv.iTenderCurrency = this.iTenderCurrency;

                CInvoiceLine newLine, line;
                // Each invoice line is copied into a new CInvoiceLine, including its line id,
                // payment index and price level.
                for (int i = 0; i < lstInvoiceLines.Count; i++)
                {
                    newLine = new CInvoiceLine();

                    line = (CInvoiceLine)lstInvoiceLines[i];

                    newLine.bInclude = line.bInclude;
                    newLine.bIsReservationLine = line.bIsReservationLine;
                    newLine.bMonthlyPayment = line.bMonthlyPayment;

                    newLine.cDiscount = line.cDiscount;
                    newLine.cResDiscount = line.cResDiscount;
                    newLine.cExchangeRate = line.cExchangeRate;
                    newLine.cPrice = line.cPrice;
                    newLine.cUnitPrice = line.cUnitPrice;

                    newLine.cVat = line.cVat;

                    newLine.eRefType = line.eRefType;
                    newLine.eTaxBaseDocType = line.eTaxBaseDocType;
                    newLine.eTaxDealType = line.eTaxDealType;
                    newLine.iBaseDocId = line.iBaseDocId;
                    newLine.iCurrency = line.iCurrency;
                    newLine.iItemInternalKey = line.iItemInternalKey;
                    newLine.iLineId = line.iLineId;
                    newLine.iPaymentIndex = line.iPaymentIndex;
                    newLine.iQty = line.iQty;

                    newLine.iRefId = line.iRefId;
                    newLine.iRefId2 = line.iRefId2;
                    newLine.iRefRoomId = line.iRefRoomId;

                    newLine.sDesc = line.sDesc;
                    newLine.iPriceLevel = line.iPriceLevel;

                    NewInv.lstInvoiceLines.Add(newLine);
                }
                CInvoiceTenderLine newTender, tender;
                // Tender copies carry amount, rate, currency, tender id and details only. Slip XML
                // and the EMV flag are not copied.
                for (int i = 0; i < lstTenderLines.Count; i++)
                {
                    newTender = new CInvoiceTenderLine();

                    tender = (CInvoiceTenderLine)lstTenderLines[i];

                    newTender.cAmount = tender.cAmount;
                    newTender.cExchangeRate = tender.cExchangeRate;
                    newTender.iCurrency = tender.iCurrency;
                    newTender.iTenderId = tender.iTenderId;
                    newTender.sDetails = tender.sDetails;

                    NewInv.lstTenderLines.Add(newTender);
                }

                NewInv.sInvFixedDetails = this.sInvFixedDetails;
                NewInv.sRemark = this.sRemark;
                #endregion
            }
            catch (Exception Ex)
            {
                bRet = false;
                CLogger.LogErr("Invoice.Duplicate", Ex);
            }
            return bRet;
        }
    }
}
