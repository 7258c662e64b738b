/*
 * Turns the values an invoice form exposes through InvoiceUser into a tax document, clears its
 * card tenders, saves it, links it to related documents and prints it. Produce runs the whole
 * path: IsCashOpen, then FillByForm (which calls IsValidate, InsUpdClient, FillInvoice and, for
 * credits, FillRecieptCredit, and collects invoice join lines), then ClearCreditCard, then
 * DBInsert. DBInsert saves the document, calls InsInvoiceJoin, Upd_Orders_cExchangeRate and
 * MarkDirty_Orders, reads the stored rows back and prints. Draft runs only FillByForm in draft
 * mode and prints a draft. The methods share state through the engine's properties: Ok and Message
 * report failures to the caller, Echo holds the details of several prompts, and Invoice and
 * Reciept hold the filled documents.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Cryptography;

using BData = RalteRia.Data;
using BLogic = GalvaRix;
using BCCard = GalvaRix.CreditCard;
using BEntity = RalteRia.Data.Entity;


namespace GalvaRix.Invoice
{
    /// <summary>
    /// The engine keeps no state beyond its public properties. The caller assigns Data, User,
    /// Invoice and the card and related-document lists before calling Produce or Draft, and reads
    /// Ok, Message and Echo afterwards.
    /// </summary>
    public class InvoiceEngine
    {
        /// <summary>
        /// Database gateway used for parameters, messages, translations, cash-register history,
        /// header, line and tender lookups and order exchange-rate updates. It is also handed to
        /// every join line and coupon line created here, so they write through the same gateway.
        /// </summary>
        public EldeTro.BCDBInterface Data { get; set; }
        /// <summary>
        /// Set to true at the start of Produce and switched to false by the steps that block the
        /// document. Draft does not reset it, so a value left from an earlier call stays until
        /// Produce runs again.
        /// </summary>
        public bool Ok { get; set; }
        /// <summary>
        /// Text and icon of the latest blocking error. Some validation paths fill it while others
        /// only set User.Remark2, so a caller needs to read both to show the reason.
        /// </summary>
        public Message Message { get; set; }
        # region Source Components and Data

        //To Pass
        public InvoiceUser User { get; set; }
        /// <summary>
        /// The document being built. FillByForm fills a local reference and writes it back here.
        /// After saving, DBInsert stores the key and type the database returned on it.
        /// </summary>
        public BCInvoiceBase Invoice { get; set; }

        /// <summary>
        /// Used only for Invoice_Plus_Reciept. FillByForm takes it from User.Invoice and fills it
        /// as a separate receipt, ClearCreditCard and slip printing read its tender lines, and
        /// InsInvoiceJoin saves it online and joins it to the invoice.
        /// </summary>
        public BCInvoiceBase Reciept { get; set; }
        /// <summary>
        /// Earlier receipts whose amounts count toward the invoices a receipt closes when
        /// User.TakeInAccountPrevOpenReciepts is set. Their keys are written into join lines, and
        /// InsInvoiceJoin indexes this list by the position of the matching entry in User.Reciepts.
        /// </summary>
        public List<CPrevReciept> PrevReciepts { get; set; }
        /// <summary>
        /// Invoices that a receipt closes. Each one becomes a join line whose base key is that
        /// invoice. When no order is in context and every one of them resolves to the same order,
        /// the receipt takes that order id.
        /// </summary>
        public List<BCInvoiceBase> RecieptClosingInvoices { get; set; }
        /// <summary>
        /// Cards read by ClearCreditCard, which takes the first card whose TenderId equals the
        /// tender line's position in the tender list.
        /// </summary>
        public BCCard.CreditCards Cards { get; set; }
        /// <summary>
        /// Collects copies of tender lines cleared while the PMS license bit is set. Produce reads
        /// its Count, so it must be assigned before Produce is called. A non-empty list triggers
        /// User.Clearsucceeded even when a later card fails.
        /// </summary>
        public List<CInvoiceTenderLine> CCClearsucceeded { get; set; }
        /// <summary>
        /// Cards stored on the reservation. When a cleared card's number and authorization match
        /// one of them, that entry has its authorization emptied and is rewritten as a join line.
        /// </summary>
        public BCCard.CreditCards ReservationCards { get; set; }
        /// <summary>
        /// Delivery documents the new document is based on. When it is not null and no earlier join
        /// case applies, InsInvoiceJoin links each of them to the new key.
        /// </summary>
        public List<BCInvoiceBase> Delivery { get; set; }
        /// <summary>
        /// Coupon lines matched to form lines by index after saving. A coupon is stamped with the
        /// new invoice key only when the form line at the same index is active and has a nonzero
        /// price.
        /// </summary>
        public List<GalvaRix.Coupon.CCouponInvoiceLine> CouponsForInvoice { get; set; }
        #endregion

        #region Indirect
        /// <summary>
        /// Details of the latest prompt raised through User.Confirm on several paths. It is set
        /// just before the call, so the caller can replay or log it.
        /// </summary>
        public BEntity.UserEcho Echo { get; set; }
        #endregion


        # region Produce Invoice

        /// <summary>
        /// Stops at the first failing stage. A closed register, a form that fails filling or
        /// validation, or a card-clearing failure each leave DBInsert uncalled, and in most of
        /// these cases Ok and Message are set by the failing step.
        /// </summary>
        public void Produce()
        {
            // Reset on every run, so a failure from a previous attempt does not carry over into
            // this one.
            Ok = true;
            if (!IsCashOpen())
            {
                return;
            }

            // Join lines collected while filling. They need the new invoice key, so InsInvoiceJoin
            // writes them only after DBInsert has saved the document.
            IList<BCInvJoinLine> lstJoinLines = new List<BCInvJoinLine>();

            var invoice = Invoice;
            // A property cannot be passed by ref in C#, so the document goes through a local
            // variable and is written back to the property afterwards.
            var bStatus = FillByForm(ref invoice, ref lstJoinLines, false);
            Invoice = invoice;

            if (bStatus)
            {
                // Cards are cleared before saving, so a refused card stops the save. Cards that
                // cleared before the failure are still reported to User.Clearsucceeded on the next
                // lines.
                var bStatus_ClearCC = ClearCreditCard();
                if (CCClearsucceeded.Count > 0)
                {
                    User.Clearsucceeded();
                }

                if (bStatus_ClearCC)
                {
                    // Saving happens only when FillByForm succeeded and every card tender cleared.
                    DBInsert(lstJoinLines);
                }
            }

        }

        /// <summary>
        /// Builds the document in draft mode and prints a draft for invoice types only. Draft mode
        /// skips the online-service check, the register-number, payment-type and ID checks, and the
        /// tender lines with their reconciliation. Nothing is saved, no card is cleared and the
        /// register is not checked.
        /// </summary>
        public void Draft()
        {
            var bDraft = true;
            var invoice = Invoice;
            IList<BCInvJoinLine> lstJoinLines = new List<BCInvJoinLine>();
            var bStatus = FillByForm(ref invoice, ref lstJoinLines, bDraft);
            Invoice = invoice;
            // Receipt-type documents never print a draft. Only the five invoice types listed here
            // do, and only when filling succeeded.
            if (Invoice.InvoiceType == EldeTro.eInvoiceType_t.Invoice ||
                 Invoice.InvoiceType == EldeTro.eInvoiceType_t.Invoice_Plus_Reciept ||
                 Invoice.InvoiceType == EldeTro.eInvoiceType_t.InvoiceReciept ||
                 Invoice.InvoiceType == EldeTro.eInvoiceType_t.RefundInvoice ||
                 Invoice.InvoiceType == EldeTro.eInvoiceType_t.InvoiceCredit)
            {
                if (bStatus)
                {
                    User.PrintDraft(Invoice);
                }
            }
        }


        #endregion
        #region Private Methods

        /// <summary>
        /// Blocks the document only when the bCashRegMustBeOpen parameter reads "True" and the
        /// newest recorded action for the user's register is a closure. Any other newest action, or
        /// any other parameter value, lets the document continue.
        /// </summary>
        private bool IsCashOpen()
        {
            // true.ToString() yields "True", and string equality is case-sensitive, so the
            // parameter must hold exactly that text; "true" or "1" leave the check off.
            if (Data.GetParam(User.InvoiceItemId, "bCashRegMustBeOpen") == true.ToString())
            {
                Int16 iCashRegistrNo;
                DataSet dsActions;
                Int32 iLineId;
                CCashRegHistory_sValue2Ints_1Decimal oHistory;
                iCashRegistrNo = User.CashRegistrNo;
                dsActions = Data.dsRegActions(User.InvoiceItemId, iCashRegistrNo);
                // The newest action is the row with the highest iLineId, so rows with ids 3, 7 and
                // 5 give 7. With no rows the id is 0, and FillByLineId is still called with it.
                iLineId = dsActions.Tables[0].Rows.Count == 0 ? 0 : Convert.ToInt32(dsActions.Tables[0].Compute("max([iLineId])", String.Empty));
                oHistory = new CCashRegHistory_sValue2Ints_1Decimal();
                oHistory.FillByLineId(Data, User.InvoiceItemId, iCashRegistrNo, iLineId);

                // Only a closure as the newest action blocks: message 461 is shown with a critical
                // icon and Ok is cleared.
                if (oHistory._eActionType == eCashRegHistory_ActionType_t.Closure)
                {
                    Message = new Message
                    {
                        Msg = Data.Msg(461, User.Lang),
                        Icon = (byte)EldeTro.VbMsgBoxStyle.Critical,
                    };
                    Ok = false;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Runs validation, saves or updates the client, stamps header fields from the form, and
        /// has FillInvoice build lines and tenders. It then cross-checks VAT and amounts and
        /// collects join lines for whichever related-document case applies. Each later step is
        /// guarded by bStatus, so the first failure skips everything after it and the method
        /// returns false.
        /// </summary>
        private bool FillByForm(ref BCInvoiceBase Invoice, ref IList<BCInvJoinLine> lstJoinLines, bool bDraft)
        {
            var bStatus = true;
            BCInvJoinLine oInvJoinLine;
            // Client and business details are frozen into the document as a single string. The
            // client part is filled only once InsUpdClient has returned a client with a nonzero
            // id.
            EldeTro.CInvFixedDetails oInvFixedDetails = new EldeTro.CInvFixedDetails();
            oInvFixedDetails.sHPNumber = User.HPNumber;
            oInvFixedDetails.sInvoiceBusinessName = User.InvoiceBusinessName;
            oInvFixedDetails.iHPItemId = User.HPItemId_when_NoMixItems;
            // Saving is refused when the form works online but the service is not online. Drafts
            // are allowed through because they are never saved.
            if (!bDraft && User.IsOnLine && !User.IsServcieOnLine)
            {
                Ok = false;
                Message = new Message
                {
                    Msg = Data.Msg(44, User.Lang),
                    Icon = (byte)EldeTro.VbMsgBoxStyle.Critical,
                };
                return false;
            }

            // An InvoiceException is rethrown so it reaches the caller of Produce or Draft. Any
            // other exception from validation is only logged, and the document counts as invalid.
            try
            {
                bStatus = IsValidate(bDraft);
            }
            catch (InvoiceException exp)
            {
                throw exp;
            }
            catch (Exception exp)
            {
                EldeTro.CLogger.LogErr("frmInvoice.bt_Click.IsValidate", exp);
                bStatus = false;
            }

            // The wait cursor is set here whatever the validation result; DBInsert restores the
            // default cursor at its end.
            User.WaitCursor();
            if (bStatus)
            {
                // InsUpdClient returns null on error, and otherwise a client carrying either the
                // stored id or the id just written. Either way, a resulting id of zero fails the
                // document.
                EldeTro.BCClient Client = InsUpdClient();
                if (Client != null)
                {
                    User.ClientId = Client.iClientId;
                }
                else
                {
                    User.ClientId = 0;
                }

                bStatus = User.ClientId > 0;

                if (!bStatus)
                {
                    EldeTro.CLogger.LogErr("frmInvoice, _GGlobals.iClientId == 0");
                }
                if (bStatus)
                {
                    oInvFixedDetails.iClientId = Client.iClientId;
                    oInvFixedDetails.sFullName = Client.sFullName;
                    oInvFixedDetails.sTel1 = Client.sTel1;
                    // Address lines are cut to 25 and 20 characters, so a 30-character address
                    // keeps only its first 25 characters in the fixed details. The client object
                    // passed to InsUpdClient keeps the full text.
                    oInvFixedDetails.sAddress = Client.sAddress.Length > 25 ? Client.sAddress.Substring(0, 25) : Client.sAddress;
                    oInvFixedDetails.sAddress2 = Client.sAddress2.Length > 20 ? Client.sAddress2.Substring(0, 20) : Client.sAddress2;
                    oInvFixedDetails.sZipCode = Client.sZipCode;
                    oInvFixedDetails.sID = Client.sID;
                }
            }
            else
            {
                EldeTro.CLogger.LogErr("frmInvoice.IsValidate return False");
            }
            if (bStatus)
            {
                var InvoiceType = User.InvoiceType;
                // Invoice_Plus_Reciept is stored as a plain Invoice, and its receipt is built
                // separately further down. RecieptCredit is stored as a Reciept whose amounts
                // FillInvoice negates. Every other type passes through unchanged.
                switch (InvoiceType)
                {
                    case EldeTro.eInvoiceType_t.Invoice_Plus_Reciept:
                        Invoice.eInvoiceType = EldeTro.eInvoiceType_t.Invoice;
                        break;
                    case EldeTro.eInvoiceType_t.RecieptCredit:
                        Invoice.eInvoiceType = EldeTro.eInvoiceType_t.Reciept;
                        break;
                    default:
                        Invoice.eInvoiceType = InvoiceType;
                        break;
                }
                Invoice.iCurrency = User.CountryCurrency;
                Invoice.iCashRegistrNo = User.CashRegistrNo;
                Invoice.iHPIndex = User.HPIndex;
                Invoice.eAttribution = User.Attribution;
                Invoice.iClientId = User.ClientId;
                Invoice.iOrderId = User.GGlobalsOrderId;
                // With a nonzero GGlobalsOrderId, iResItemId and iItemId come from ResItemId and
                // GlobalsiResItemIdiInvoiceItemId. Otherwise they come from GGlobalsItemItemId and
                // GGlobalsItemInvoiceItemId.
                if (User.GGlobalsOrderId != 0)
                {
                    Invoice.iResItemId = User.ResItemId;
                    Invoice.iItemId = User.GlobalsiResItemIdiInvoiceItemId;
                }
                else
                {
                    Invoice.iResItemId = User.GGlobalsItemItemId;
                    Invoice.iItemId = User.GGlobalsItemInvoiceItemId;
                }

                Invoice.sInvFixedDetails = oInvFixedDetails.ToString();
                Invoice.iReservationsLineId = User.ReservationsLineId;

                // FillInvoice builds lines and tenders and returns false when the tender totals do
                // not reconcile. The unit-price pass below still runs over whatever lines it
                // built.
                bStatus = FillInvoice(ref Invoice, ref lstJoinLines, bDraft);
                for (int iInvLineIndex = 0; iInvLineIndex < Invoice.lstInvoiceLines.Count; iInvLineIndex++)
                {
                    CInvoiceLine oInvoiceLine = Invoice.lstInvoiceLines[iInvLineIndex];
                    // Brings the unit price back in line when unit price times quantity minus
                    // discount exceeds the line price. For example, unit 50, quantity 3, discount
                    // 20 and price 120 give 130 > 120, so the unit price becomes (120 + 20) / 3 =
                    // 46.666…. A quantity of 0 divides by 1 instead.
                    if (oInvoiceLine.bInclude && oInvoiceLine.cUnitPrice * oInvoiceLine.iQty - oInvoiceLine.cDiscount > oInvoiceLine.cPrice)
                    {
                        oInvoiceLine.cUnitPrice = (oInvoiceLine.cPrice + oInvoiceLine.cDiscount) / (oInvoiceLine.iQty == 0 ? 1 : oInvoiceLine.iQty);
                    }
                }
                if (bStatus == false)
                {
                    Ok = false;
                    Message = new Message
                    {
                        Msg = "FillInvoice return False",
                        Icon = (byte)EldeTro.VbMsgBoxStyle.Critical,
                    };
                    EldeTro.CLogger.LogErr("frmInvoice.FillInvoice return False");
                }
                if (bStatus)
                {
                    // Recomputes the VAT from the included lines and compares it with the header
                    // VAT that FillInvoice took from User.TotalVat. Lines with zero or negative
                    // VAT add nothing.
                    Decimal cCalcTotalItemVat;
                    cCalcTotalItemVat = 0;

                    for (int i = 0; i < Invoice.lstInvoiceLines.Count; i++)
                    {
                        Decimal cItemPrice;
                        CInvoiceLine oInvoiceLine;
                        oInvoiceLine = Invoice.lstInvoiceLines[i];
                        if (oInvoiceLine.bInclude && oInvoiceLine.cVat > Decimal.Zero)
                        {
                            // The header discount percentage is taken off only for a manual
                            // invoice, or for a line with a positive RefId and a reservation-line
                            // or climate reference. Foreign-currency prices are converted first.
                            // For example, a 200 line at rate 3.5 with a 10% discount gives 700 −
                            // 70 = 630.
                            if (User.IsManualInvoice || (oInvoiceLine.iRefId > 0 && (oInvoiceLine.eRefType == EldeTro.eRefType_t.ReservationLine || oInvoiceLine.eRefType == EldeTro.eRefType_t.Climate)))
                            {
                                cItemPrice = oInvoiceLine.cPrice * (oInvoiceLine.iCurrency != User.CountryCurrency ? oInvoiceLine.cExchangeRate : Decimal.One) -
                                              ((oInvoiceLine.cPrice * (oInvoiceLine.iCurrency != User.CountryCurrency ? oInvoiceLine.cExchangeRate : Decimal.One)) * Invoice.cDiscount) / 100; // Discount from Line
                            }
                            else
                            {
                                cItemPrice = oInvoiceLine.cPrice * (oInvoiceLine.iCurrency != User.CountryCurrency ? oInvoiceLine.cExchangeRate : Decimal.One);
                            }

                            // When bPriceWithNoVat is false the price is treated as gross and the
                            // tax is extracted from it; when true the tax is added on top. At 17%,
                            // a gross 117 yields 117 − 117 / 1.17 = 17, and a net 100 yields 100 ×
                            // 17 / 100 = 17. A rate of exactly 100 counts the whole price as tax.
                            if (!Invoice.bPriceWithNoVat)
                            {
                                if (oInvoiceLine.cVat == 100)
                                {
                                    cCalcTotalItemVat += cItemPrice;
                                }
                                else
                                {
                                    cCalcTotalItemVat += cItemPrice - cItemPrice / (1 + oInvoiceLine.cVat / Convert.ToDecimal(100));
                                }
                            }
                            else
                            {
                                cCalcTotalItemVat += cItemPrice * oInvoiceLine.cVat / Convert.ToDecimal(100);
                            }
                        }
                    }
                    // Differences under 1 are accepted to absorb rounding. A header of 17.00
                    // against a recomputed 16.40 passes; 18.10 against 17.00 does not.
                    bStatus = Math.Abs(Invoice.cVat - cCalcTotalItemVat) < 1;
                    if (!bStatus)
                    {
                        EldeTro.CLogger.LogErr("frmInvoice.Make sure Invoice.vat return False");
                        Ok = false;
                        Message = new Message
                        {
                            Msg = $@"Invoice.vat check return False",
                            Icon = (byte)EldeTro.VbMsgBoxStyle.Critical,
                        };
                    }
                }
                // For Invoice_Plus_Reciept, a second document is filled from User.Invoice as a
                // Reciept with the register, client, order, reservation item and index values. It
                // shares lstJoinLines with the invoice.
                if (bStatus && InvoiceType == EldeTro.eInvoiceType_t.Invoice_Plus_Reciept)
                {
                    Reciept = User.Invoice;
                    Reciept.InvoiceType = EldeTro.eInvoiceType_t.Reciept;
                    Reciept.iCashRegistrNo = User.CashRegistrNo;
                    Reciept.iClientId = User.ClientId;
                    Reciept.OrderId = User.GGlobalsOrderId;
                    Reciept.iResItemId = User.ResItemId;
                    Reciept.iHPIndex = User.HPIndex;

                    BCInvoiceBase reciept = Reciept;
                    bStatus = FillInvoice(ref reciept, ref lstJoinLines, bDraft);
                    Reciept = reciept;
                    Decimal cPreviousRecieptsAmount;
                    cPreviousRecieptsAmount = 0;
                    // Only active earlier receipts count toward the invoice total.
                    if (User.HasPrevReciepts)
                    {
                        foreach (BEntity.Reciept r in User.Reciepts)
                        {
                            if (r.Active)
                            {
                                cPreviousRecieptsAmount += r.Amount;
                            }
                        }
                    }

                    // The invoice total must equal the new receipt plus the active earlier
                    // receipts exactly, with no tolerance: 1000 = 600 + 400 passes, 600 + 399.99
                    // does not. A mismatch is only logged; Ok and Message are left as they are.
                    bStatus = Invoice.cAmount == Reciept.cAmount + cPreviousRecieptsAmount;
                    if (!bStatus)
                    {
                        EldeTro.CLogger.LogErr($@"frmInvoice.Invoice_Plus_Reciept: {Invoice.cAmount} != {Reciept.cAmount} + {cPreviousRecieptsAmount}");
                    }


                }
                // A credit based on an existing invoice takes that invoice's order, copies its
                // tenders when it was an InvoiceReciept, and adds one join line with that invoice
                // as the base. InsInvoiceJoin later fills in the new key.
                if (bStatus && User.InvoiceCreditBasedOn > 0)
                {
                    Invoice.iOrderId = User.ExistInvoiceOrderId(User.GGlobalsItemInvoiceItemId, User.InvoiceCreditBasedOn);

                    if (User.ExistInvoiceType == EldeTro.eInvoiceType_t.InvoiceReciept)
                    {
                        // FillRecieptCredit replaces the tender lines FillInvoice built from the
                        // form with negated copies of the base invoice's stored tenders.
                        bStatus = FillRecieptCredit(User.InvoiceCreditBasedOn, ref Invoice);
                    }
                    // The join-line class follows the online or offline mode. Both kinds are built
                    // from the same gateway and invoice item id, and this pattern repeats wherever
                    // join lines are created.
                    if (User.IsOnLine)
                    {
                        oInvJoinLine = new CInvJoinLine_OnLine(Data, User.GGlobalsItemInvoiceItemId);
                    }
                    else
                    {
                        oInvJoinLine = new CInvJoinLine_OffLine(Data, User.GGlobalsItemInvoiceItemId);
                    }

                    oInvJoinLine.iBaseInvInternalKey = User.InvoiceCreditBasedOn;
                    lstJoinLines.Add(oInvJoinLine);
                }
                else if (bStatus && User.InvoiceType == EldeTro.eInvoiceType_t.Reciept && User.RecieptClosingInvoices)
                {
                    // For a receipt that closes invoices, the receipt total must be within 1 of
                    // the amount those invoices owe. For example, 500 owed against a 499.40
                    // receipt passes.
                    bStatus = Math.Abs(Invoice.cAmount - User.RecieptClosingInvoicesAmount) < 1;

                    // When earlier open receipts count, their sum is added to the new receipt
                    // first: 500 owed, earlier receipts of 200 and a new receipt of 300 give a
                    // difference of 0.
                    if (User.TakeInAccountPrevOpenReciepts)
                    {
                        Decimal cPrevRecieptsAmount;
                        cPrevRecieptsAmount = 0;
                        for (int iPrevReceiptIndex = 0; iPrevReceiptIndex < PrevReciepts.Count; iPrevReceiptIndex++)
                        {
                            cPrevRecieptsAmount += PrevReciepts[iPrevReceiptIndex].cAmount;
                        }

                        bStatus = Math.Abs(Invoice.cAmount + cPrevRecieptsAmount - User.RecieptClosingInvoicesAmount) < 1;
                    }


                    // On a total mismatch, amounts are compared per currency instead. Each row of
                    // User.InvoiceAmounts must exactly equal the sum of the tender amounts in that
                    // currency, each divided by its exchange rate; a tender of 380 at rate 3.8
                    // counts as 100. The loop stops at the first currency that differs.
                    if (!bStatus)
                    {
                        DataSet dsInvoiceAmounts = User.InvoiceAmounts;
                        Int16 iCurrency;
                        Decimal cRecieptCurrencyAmount, cInvoiceHeaderCurrencyAmount;
                        bool bStatusFor = true;
                        for (int i = 0; bStatusFor && i < dsInvoiceAmounts.Tables[0].Rows.Count; i++)
                        {
                            iCurrency = Convert.ToInt16(dsInvoiceAmounts.Tables[0].Rows[i]["iCurrency"]);
                            cRecieptCurrencyAmount = Convert.ToDecimal(dsInvoiceAmounts.Tables[0].Rows[i]["cAmount"]);
                            cInvoiceHeaderCurrencyAmount = 0;
                            for (int j = 0; j < Invoice.lstTenderLines.Count; j++)
                            {
                                if (Invoice.lstTenderLines[j].iCurrency == iCurrency)
                                {
                                    cInvoiceHeaderCurrencyAmount += (Invoice.lstTenderLines[j].cAmount / Invoice.lstTenderLines[j].cExchangeRate);
                                }
                            }
                            bStatusFor = (cInvoiceHeaderCurrencyAmount == cRecieptCurrencyAmount);
                        }
                        bStatus = bStatusFor;
                    }


                    if (!bStatus)
                    {
                        Echo = new BEntity.UserEcho
                        {
                            Buttons = (byte)EldeTro.VbMsgBoxStyle.YesNo,
                            Error = 151,
                            Icon = (byte)EldeTro.VbMsgBoxStyle.Exclamation,
                        };
                        // The user can still accept a mismatch. Answering no keeps bStatus false,
                        // which skips the join lines and order update below.
                        bStatus = User.Confirm(151, (byte)(EldeTro.VbMsgBoxStyle.YesNo), (byte)(EldeTro.VbMsgBoxStyle.Exclamation));
                    }


                    // One join line per closed invoice, with that invoice as the base key. The
                    // receipt's own key is left at zero for InsInvoiceJoin to fill.
                    for (int i = 0; bStatus && i < RecieptClosingInvoices.Count; i++)
                    {
                        if (User.IsOnLine)
                        {
                            oInvJoinLine = new CInvJoinLine_OnLine(Data, User.GGlobalsItemInvoiceItemId);
                        }
                        else
                        {
                            oInvJoinLine = new CInvJoinLine_OffLine(Data, User.GGlobalsItemInvoiceItemId);
                        }
                        oInvJoinLine.iBaseInvInternalKey = RecieptClosingInvoices[i].iInvoiceInternalKey;
                        lstJoinLines.Add(oInvJoinLine);
                    }

                    // With earlier receipts counted, extra join lines are built that already carry
                    // both keys, so InsInvoiceJoin inserts them unchanged.
                    if (User.TakeInAccountPrevOpenReciepts)
                    {
                        for (int i = 0; bStatus && i < RecieptClosingInvoices.Count; i++)
                        {
                            if (User.IsOnLine)
                            {
                                oInvJoinLine = new CInvJoinLine_OnLine(Data, User.GGlobalsItemInvoiceItemId);
                            }
                            else
                            {
                                oInvJoinLine = new CInvJoinLine_OffLine(Data, User.GGlobalsItemInvoiceItemId);
                            }
                            oInvJoinLine.iBaseInvInternalKey = RecieptClosingInvoices[0].iInvoiceInternalKey;
                            oInvJoinLine.iInvInternalKey = PrevReciepts[i].iInvoiceInternalKey;
                            lstJoinLines.Add(oInvJoinLine);
                        }
                    }

                    //Update Order
                    if (User.GGlobalsOrderId == 0 && RecieptClosingInvoices.Count > 0)
                    {
                        // The receipt inherits an order only when every closed invoice resolves to
                        // the same order id. Keys resolving to 12, 12, 12 set 12, while 12, 12, 15
                        // leave iOrderId as it was set above.
                        Int32 iOrderId = 0;
                        bool bIdentical = true;
                        for (int i = 0; bIdentical && i < RecieptClosingInvoices.Count; i++)
                        {
                            if (i == 0)
                            {
                                iOrderId = User.ExistInvoiceOrderId(Invoice.iItemId, RecieptClosingInvoices[i].iInvoiceInternalKey);
                            }
                            else
                            {
                                bIdentical = iOrderId == User.ExistInvoiceOrderId(Invoice.iItemId, RecieptClosingInvoices[i].iInvoiceInternalKey);
                            }
                        }
                        if (bIdentical)
                        {
                            Invoice.iOrderId = iOrderId;
                        }
                    }
                }
                else if (bStatus && User.ServiceInvoiceBasedOn > 0)
                {
                    // A document based on a service invoice gets one join line with that invoice
                    // as the base; InsInvoiceJoin fills in the new key.
                    if (User.IsOnLine)
                    {
                        oInvJoinLine = new CInvJoinLine_OnLine(Data, User.GGlobalsItemInvoiceItemId);
                    }
                    else
                    {
                        oInvJoinLine = new CInvJoinLine_OffLine(Data, User.GGlobalsItemInvoiceItemId);
                    }
                    oInvJoinLine.iBaseInvInternalKey = User.ServiceInvoiceBasedOn;
                    lstJoinLines.Add(oInvJoinLine);

                }
                else if (bStatus && User.ClientId > 0 && Invoice.iOrderId == 0)
                {
                    // When no order is set, the order comes from the included reservation-based
                    // lines if they all name the same base document. The first nonzero id is kept
                    // and any later different id stops the scan: ids 0, 30, 30 give 30, while 30,
                    // 31 leave the order at 0.
                    Int32 iOrderId = 0;
                    bool bIdentical = true;
                    for (int i = 0; bIdentical && i < Invoice.lstInvoiceLines.Count; i++)
                    {
                        CInvoiceLine oInvoiceLine = Invoice.lstInvoiceLines[i];
                        if (oInvoiceLine.bInclude && oInvoiceLine.eTaxBaseDocType == EldeTro.eTaxBaseDocType_t.Reservation)
                        {
                            if (iOrderId == 0)
                            {
                                iOrderId = oInvoiceLine.iBaseDocId;
                            }
                            else
                            {
                                bIdentical = iOrderId == oInvoiceLine.iBaseDocId;
                            }
                        }
                    }
                    if (bIdentical)
                    {
                        Invoice.iOrderId = iOrderId;
                    }
                }
            }
            return bStatus;
        }

        /// <summary>
        /// Checks the form in a fixed order and returns at most failures. Missing mandatory fields
        /// are reported in User.Remark2 and other errors in Message, and most paths clear Ok. Draft
        /// mode skips the register, payment-type and ID checks, but not the amount checks.
        /// </summary>
        private bool IsValidate(bool bDraft)
        {
            var bStatus = true;

            bool bShowTenderArea;
            bShowTenderArea = false;
            EldeTro.eInvoiceType_t InvoiceType;
            InvoiceType = User.InvoiceType;
            // The tender-area flag only matters here for credit invoices. If reading it throws, it
            // stays false and their tenders are treated as hidden.
            if (InvoiceType == EldeTro.eInvoiceType_t.InvoiceCredit)
            {
                try
                {
                    bShowTenderArea = User.InvoiceCreadit_ShowTenderArea;
                }
                catch
                {

                }
            }

            // Cleared first, so a remark from an earlier attempt does not survive on a form that
            // is now valid.
            User.Remark2 = String.Empty;

            if (!User.GuestNameValid)
            {
                bStatus = false;
            }

            if (bStatus == false)
            {
                User.Remark2 = $@"{Data.Translate("mandatory", User.Lang)} - {Data.Translate("Client", User.Lang)}";
                Ok = false;
                return bStatus;
            }

            // A register number of -1 is refused only for documents that will be saved.
            if ((!bDraft))
            {
                if ((bStatus == true) && (User.CashRegistrNo == -1))
                {
                    Ok = false;
                    bStatus = false;
                    {
                        var withBlock = new Message();
                        withBlock.Msg = $@"{Data.Translate("mandatory", User.Lang)} - {Data.Translate("POS number", User.Lang)}";
                        withBlock.Icon = (byte)EldeTro.VbMsgBoxStyle.Exclamation;
                        Message = withBlock;
                    }
                    return bStatus;
                }
            }

            // For tender-bearing types, payment rows of Type 0 must have a zero amount; a row with
            // an amount puts message 116 in Remark2. The InvoiceCredit case applies only when its
            // tender area is shown.
            if (!bDraft)
            {
                switch (InvoiceType)
                {
                    case EldeTro.eInvoiceType_t.Reciept:
                    case EldeTro.eInvoiceType_t.RecieptCredit:
                    case EldeTro.eInvoiceType_t.InvoiceReciept:
                    case EldeTro.eInvoiceType_t.Invoice_Plus_Reciept:
                    case EldeTro.eInvoiceType_t.InvoiceCredit when bShowTenderArea:
                    case EldeTro.eInvoiceType_t.Combined:
                    case EldeTro.eInvoiceType_t.ConsignmentReciept:
                        {
                            foreach (var payment in User.PaymentTypes)
                            {
                                if (payment.Type == 0)
                                {
                                    bStatus = payment.Amount == Decimal.Zero;
                                }
                                if (!bStatus)
                                {
                                    User.Remark2 = Data.Msg(116, User.Lang);
                                    Ok = false;
                                    return false;
                                }
                            }
                            break;
                        }
                }
            }
            // A line with a nonzero price in a foreign currency needs an exchange rate other than
            // 1, and a rate of exactly 1 fails the check. The scan stops at the first failing
            // line, and payments are checked the same way below.
            for (int iLineIndex = 0; iLineIndex < User.InvoiceLines; iLineIndex++)
            {
                if (User.InvoiceLinePrice(iLineIndex) != Decimal.Zero && User.InvoiceLineCurrency(iLineIndex) != User.CountryCurrency)
                {
                    bStatus = (User.GetExchangeRate(User.InvoiceLineCurrency(iLineIndex)) != 1);
                }
                if (!bStatus)
                {
                    break;
                }
            }
            if (bStatus)
            {
                foreach (var payment in User.Payments)
                {
                    if (payment.Amount != Decimal.Zero && payment.Currency != User.CountryCurrency)
                    {
                        bStatus = (User.GetExchangeRate(payment.Currency) != 1);
                    }
                    if (!bStatus)
                    {
                        break;
                    }
                }
            }

            if (bStatus)
            {
                try
                {
                    if (bStatus == true)
                    {
                        // When a foreign-currency order is in context, an empty order exchange
                        // rate also fails. Exceptions while reading these values are ignored and
                        // leave bStatus as it was.
                        if (User.GGlobalsOrderId > 0)
                        {
                            if (User.OrderCurrency > -1)
                            {
                                if (User.OrderCurrency != User.CountryCurrency)
                                {
                                    if (User.OrderExchangeRate == string.Empty) bStatus = false;
                                }
                            }
                        }
                    }
                }
                catch
                {

                }
            }
            // Every exchange-rate failure above shares message 84.
            if ((!bStatus))
            {
                //Invalid exchange rate
                {
                    var withBlock = new Message();
                    withBlock.Msg = Data.Msg(84, User.Lang);
                    withBlock.Icon = (byte)EldeTro.VbMsgBoxStyle.Information;
                    Message = withBlock;
                }
                Ok = false;
                return bStatus;
            }

            // Tender-bearing types need a positive payment total. Invoice_Plus_Reciept is let
            // through without payments only when its total is zero or less.
            if ((InvoiceType == EldeTro.eInvoiceType_t.InvoiceReciept || InvoiceType == EldeTro.eInvoiceType_t.Reciept || InvoiceType == EldeTro.eInvoiceType_t.RecieptCredit || InvoiceType == EldeTro.eInvoiceType_t.Invoice_Plus_Reciept) | bShowTenderArea || InvoiceType == EldeTro.eInvoiceType_t.Combined || InvoiceType == EldeTro.eInvoiceType_t.ConsignmentReciept)
            {
                List<BEntity.Payment> lstPayments;
                try
                {

                    decimal tPayments = User.TotalPayments;
                    if (InvoiceType == EldeTro.eInvoiceType_t.Invoice_Plus_Reciept)
                    {
                        if ((User.Total > Decimal.Zero) && !(tPayments > Decimal.Zero))
                        {
                            bStatus = false;
                        }
                    }
                    else if (!(tPayments > Decimal.Zero))
                    {
                        bStatus = false;
                    }
                    if (!bStatus)
                    {
                        User.Remark2 = $@"{Data.Translate("mandatory", User.Lang)} - {Data.Translate("amount", User.Lang)}";
                        Ok = false;
                        return bStatus;
                    }
                }
                catch
                {
                    // An exception while reading the totals fails the document without touching
                    // Ok, Remark2 or Message.
                    bStatus = false;
                }
                if (!bStatus)
                {
                    return bStatus;
                }
                lstPayments = User.PaymentTypes;
                for (int i = 0; i < lstPayments.Count; i++)
                {
                    BEntity.Payment dr;

                    dr = lstPayments[i];
                    // Type 2 rows carry a date in field 4. A value with no '/' or '.' and 6 or 8
                    // characters is split into two characters, two more, and the rest, then joined
                    // with '/', parsed with the current culture and written back in short-date
                    // form. The joined text is then parsed again to decide validity; a failure
                    // sets Remark2 and focuses the field, but the method does not return here.
                    if (dr.Type == 2)
                    {
                        string dv;
                        DateTime tDate;
                        dv = User.PaymentLineField(i, 4);
                        if (dv.IndexOf("/") == -1 && dv.IndexOf(".") == -1)
                        {
                            if (dv.Length == 8 || dv.Length == 6)
                            {
                                string tsDate, tsMonth, tsYear;
                                tsDate = dv.Substring(0, 2);
                                tsMonth = dv.Substring(2, 2);
                                tsYear = dv.Substring(4);
                                dv = tsDate + "/" + tsMonth + "/" + tsYear;
                                try
                                {
                                    tDate = Convert.ToDateTime(dv);

                                    User.PaymentLineField(i, 4, tDate.ToShortDateString());
                                }
                                catch
                                {
                                }
                            }
                        }
                        try
                        {
                            tDate = Convert.ToDateTime(dv);
                        }
                        catch
                        {
                            bStatus = false;
                        }
                        if (!bStatus)
                        {
                            User.Remark2 = $@"{Data.Translate("mandatory", User.Lang)} - {Data.Translate("date", User.Lang)}";
                            User.PaymentLineFieldFocus(i, 4);
                        }
                    }
                    else if (dr.Type == 5)
                    {
                        // Type 5 rows need field 0 to be longer than one character; a failure
                        // returns at once with an exclamation message.
                        bStatus = (User.PaymentLineField(i, 0).Length > 1);
                        if (!bStatus)
                        {
                            var smsg = $@"{Data.Translate("Vouchers", User.Lang)} - {Data.Translate("Type", User.Lang)}- , {Data.Translate("mandatory", User.Lang)}";
                            Ok = false;
                            Message = new Message
                            {
                                Msg = smsg,
                                Icon = (byte)((byte)EldeTro.VbMsgBoxStyle.Exclamation),
                            };
                            return false;
                        }
                    }
                }
            }
            //Validate Amounts
            if (bStatus)
            {

                // Amount rules by type. Refund and Consignment accept a first-line price of zero
                // or more. Invoice_Plus_Reciept needs a positive total or, failing that, a
                // positive first line. Receipt types are not checked here, and every other type
                // needs a positive total. Where reading a value throws, 0 is used in most
                // branches.
                decimal lotAmount;
                switch (InvoiceType)
                {
                    case EldeTro.eInvoiceType_t.Refund:
                    case EldeTro.eInvoiceType_t.Consignment:
                        {
                            lotAmount = 0;
                            try
                            {
                                lotAmount = User.InvoiceLinePrice(0);
                            }
                            catch
                            {
                                lotAmount = 0;
                            }
                            bStatus = lotAmount >= 0;

                            break;
                        }

                    case EldeTro.eInvoiceType_t.Invoice_Plus_Reciept:
                        {
                            try
                            {
                                lotAmount = User.Total;
                            }
                            catch
                            {
                                lotAmount = 0;
                            }
                            bStatus = lotAmount > 0;
                            if (!bStatus)
                            {
                                try
                                {
                                    lotAmount = User.InvoiceLinePrice(0);
                                }
                                catch
                                {
                                }
                                bStatus = lotAmount > 0;
                            }
                            break;
                        }

                    case EldeTro.eInvoiceType_t.Reciept:
                    case EldeTro.eInvoiceType_t.RecieptCredit:
                    case EldeTro.eInvoiceType_t.Combined:
                    case EldeTro.eInvoiceType_t.ConsignmentReciept:
                        {
                            break;
                        }

                    default:
                        {
                            try
                            {
                                lotAmount = User.Total;
                            }
                            catch
                            {
                                lotAmount = 0;
                            }
                            bStatus = lotAmount > 0;
                            break;
                        }
                }
                if (!bStatus)
                {
                    User.Remark2 = $@"{Data.Translate("mandatory", User.Lang)} - {Data.Translate("amount", User.Lang)}";
                    Ok = false;
                    return bStatus;
                }
            }

            // For invoice types of a document that will be saved, an ID of one character or less
            // is refused once the total reaches User.InvMustHaveIDAmoint. With a threshold of
            // 5000, a total of exactly 5000 already needs one.
            if ((bStatus) && (!bDraft) && (User.InvMustHaveID))
            {
                switch (InvoiceType)
                {
                    case EldeTro.eInvoiceType_t.Invoice:
                    case EldeTro.eInvoiceType_t.Invoice_Plus_Reciept:
                    case EldeTro.eInvoiceType_t.InvoiceCredit:
                    case EldeTro.eInvoiceType_t.InvoiceReciept:
                        {

                            if ((User.Total >= User.InvMustHaveIDAmoint) && (User.ID.Length <= 1))
                            {
                                bStatus = false;
                                Ok = false;
                                User.Remark2 = $@"{Data.Translate("mandatory", User.Lang)} - {Data.Translate("business No.", User.Lang)}";
                                return bStatus;
                            }
                            break;
                        }
                }
            }

            // Payments must match the total within 1: always for InvoiceReciept and
            // Invoice_Plus_Reciept, and for other types when InvoiceCreadit_ShowTenderArea is
            // true. A total of 250 with payments of 249.50 passes.
            if (bStatus)
            {
                bool bCheckTender;
                switch (InvoiceType)
                {
                    case EldeTro.eInvoiceType_t.InvoiceReciept:
                    case EldeTro.eInvoiceType_t.Invoice_Plus_Reciept:
                        {
                            bCheckTender = true;
                            break;
                        }
                    default:
                        {
                            bCheckTender = User.InvoiceCreadit_ShowTenderArea;
                            break;
                        }
                }
                if (bCheckTender)
                {
                    decimal lotAmount;
                    lotAmount = 0;
                    try
                    {
                        lotAmount = User.Total;
                    }
                    catch
                    {
                        lotAmount = 0;
                    }
                    bStatus = Math.Abs(User.TotalPayments - lotAmount) < 1;
                    if (!bStatus)
                    {
                        {
                            var withBlock = new Message();
                            withBlock.Msg = Data.Msg(38, User.Lang);
                            withBlock.Icon = (byte)EldeTro.VbMsgBoxStyle.Information;
                            Message = withBlock;
                        }
                        Ok = false;
                        return bStatus;
                    }
                }
            }

            // Every active line with a description must point at an item through a nonzero
            // internal key. Reciept, RecieptCredit and Combined documents are exempt.
            if (bStatus && (InvoiceType != EldeTro.eInvoiceType_t.Reciept && InvoiceType != EldeTro.eInvoiceType_t.RecieptCredit && InvoiceType != EldeTro.eInvoiceType_t.Combined))
            {
                for (int i = 0; i < User.InvoiceLines; i++)
                {

                    if (User.InvoiceLineDesc(i).Length > 0 && User.InvoiceLineActive(i))
                    {
                        bStatus = User.InvoiceLineItemInternalKey(i) != 0;
                    }
                    if (!bStatus)
                    {
                        {
                            var withBlock = new Message();
                            withBlock.Msg = Data.Msg(91, User.Lang);
                            withBlock.Icon = (byte)EldeTro.VbMsgBoxStyle.Information;
                            Message = withBlock;
                        }
                        Ok = false;
                        return bStatus;
                    }
                }
            }

            // Active lines without a description must carry no price. Unlike the checks above,
            // this one does not return: it marks the offending line through
            // User.InvoiceLineAlertDesc and keeps scanning.
            if ((bStatus) && (InvoiceType != EldeTro.eInvoiceType_t.Reciept && InvoiceType != EldeTro.eInvoiceType_t.RecieptCredit && InvoiceType != EldeTro.eInvoiceType_t.Combined && InvoiceType != EldeTro.eInvoiceType_t.ConsignmentReciept))
            {

                for (int iLineIndex = 0; iLineIndex < User.InvoiceLines; iLineIndex++)
                {
                    if (User.InvoiceLineDesc(iLineIndex).Length == 0 && User.InvoiceLineActive(iLineIndex))
                    {
                        decimal lotUnitPrice;
                        string sotUnitPrice;
                        lotUnitPrice = 0;
                        // The price goes through ToString and back to decimal. The empty-string
                        // branch and the catch both fall back to 0, which passes the check.
                        sotUnitPrice = User.InvoiceLinePrice(iLineIndex).ToString();
                        try
                        {
                            if (sotUnitPrice == "")
                            {
                                lotUnitPrice = 0;
                            }
                            else
                            {
                                lotUnitPrice = Convert.ToDecimal(sotUnitPrice);
                            }
                        }
                        catch
                        {
                            lotUnitPrice = 0;
                        }
                        bStatus = lotUnitPrice == Decimal.Zero;
                        if (!bStatus)
                        {
                            {
                                var withBlock = new Message();
                                withBlock.Msg = Data.Msg(96, User.Lang);
                                withBlock.Icon = (byte)EldeTro.VbMsgBoxStyle.Information;
                                Message = withBlock;
                            }
                            Ok = false;
                            User.InvoiceLineAlertDesc(iLineIndex);
                        }
                    }
                }
            }
            return bStatus;
        }

        /// <summary>
        /// Starts from the stored client when ClientId is set, and from a new client otherwise. It
        /// copies each form field over and writes through User.InsUpdClient only if some field
        /// differed, taking the id that call returns. With nothing changed, the client is returned
        /// as loaded; any exception is logged and yields null, which FillByForm treats as a zero
        /// id.
        /// </summary>
        public EldeTro.BCClient InsUpdClient()
        {
            EldeTro.BCClient oClient = new EldeTro.CClient();
            Boolean bChange = false;
            if (User.ClientId > 0)
            {
                //get old data
                oClient = User.FillClient;
            }
            try
            {
                oClient.iItemId = User.ClientsItemId;
                oClient.iClientId = User.ClientId;
                String sValue = User.UserFullName;
                if (oClient.sFullName != sValue)
                {
                    oClient.sFullName = sValue;
                    bChange = true;
                }
                sValue = User.Email;
                if (oClient.sEmailAdd != sValue)
                {
                    oClient.sEmailAdd = sValue;
                    bChange = true;
                }
                sValue = User.Tel;
                if (oClient.sTel1 != sValue)
                {
                    oClient.sTel1 = sValue;
                    bChange = true;
                }
                sValue = User.Tel2;
                if (oClient.sTel2 != sValue)
                {
                    oClient.sTel2 = sValue;
                    bChange = true;
                }
                sValue = User.Fax;
                if (oClient.sFax != sValue)
                {
                    oClient.sFax = sValue;
                    bChange = true;
                }
                sValue = User.Address;
                if (oClient.sAddress != sValue)
                {
                    oClient.sAddress = sValue;
                    bChange = true;
                }
                sValue = User.Address2;
                if (oClient.sAddress2 != sValue)
                {
                    oClient.sAddress2 = sValue;
                    bChange = true;
                }
                sValue = User.ZipCode;
                if (oClient.sZipCode != sValue)
                {
                    oClient.sZipCode = sValue;
                    bChange = true;
                }
                Int16 iValue = User.ClientLang;
                if (oClient.iLang != iValue)
                {
                    oClient.iLang = iValue;
                    bChange = true;
                }
                // The no-VAT flag arrives as text and counts as true only when it equals "True".
                if (oClient.bNoVat != (User.NoVat == true.ToString()))
                {
                    oClient.bNoVat = (User.NoVat == true.ToString());
                    bChange = true;
                }
                sValue = User.ClientUniqueId;
                if (oClient.sID != sValue)
                {
                    oClient.sID = sValue;
                    bChange = true;
                }
                // When no field changed, no write happens and iClientId stays at User.ClientId.
                // For a new client that is 0, which makes FillByForm refuse the document.
                if (bChange)
                {
                    oClient.iClientId = User.InsUpdClient(oClient);
                }
                return oClient;
            }
            catch (Exception exp)
            {
                EldeTro.CLogger.LogErr("frmInvoice.InsUpdClient", exp);
                return null;
            }
        }

        /// <summary>
        /// Fills amounts, dates, currency, lines, tenders and discount from the form according to
        /// the document type, then reconciles tender totals with the amount for saved
        /// tender-bearing documents. Item-based documents, and receipts with details, take amount
        /// and VAT from the form totals and rebuild the line list. Other receipt-type documents
        /// take the amount from the payments and carry no VAT. Any exception is logged and returns
        /// false.
        /// </summary>
        private bool FillInvoice(ref BCInvoiceBase Invoice, ref IList<BCInvJoinLine> lstJoinLines, bool bDraft)
        {
            var bStatus = true;

            // Starts from the client's no-VAT flag; it is withdrawn further down if any included
            // line carries VAT.
            Invoice.bClientNoVat = User.NoVat == true.ToString();

            // Exchange rates are pushed into User first, so every GetExchangeRate call below sees
            // the form's current rates.
            Fill_Params_LstExchangeRate();

            try
            {
                // User.InvoiceType keeps the form's type, while Invoice.eInvoiceType already holds
                // the mapped one (RecieptCredit became Reciept). Credit signs are therefore
                // decided from this value.
                var eOriginalInvoiceType = User.InvoiceType;

                Invoice.bLocationHeadOffice = User.LocationHeadOffice;

                // The item-based branch covers every type except Reciept, Combined and
                // ConsignmentReciept, plus Reciept when ReceiptWithDetails is set. A RecieptCredit
                // lands here only when details are kept, because it was mapped to Reciept.
                if (Invoice.eInvoiceType != EldeTro.eInvoiceType_t.Reciept && Invoice.eInvoiceType != EldeTro.eInvoiceType_t.Combined && Invoice.eInvoiceType != EldeTro.eInvoiceType_t.ConsignmentReciept || (Invoice.eInvoiceType == EldeTro.eInvoiceType_t.Reciept && User.ReceiptWithDetails))
                {
                    Invoice.bPriceWithNoVat = (User.VatIncluded == "1");
                    Invoice.cAmount = Convert.ToDecimal(User.PriceAfterVat);
                    Invoice.cVat = User.TotalVat;
                    // An empty or unparsable advance counts as 0.
                    try
                    {
                        if (User.Reciept == "")
                        {
                            Invoice.cAdvance = (Decimal)0;
                        }
                        else
                        {
                            Invoice.cAdvance = Convert.ToDecimal(User.Reciept);
                        }
                    }
                    catch
                    {
                        Invoice.cAdvance = (Decimal)0;
                    }

                    Invoice.sRemark = User.Reference;
                    if (Invoice.sRemark == null)
                    {
                        Invoice.sRemark = "";
                    }



                    // Only Invoice and Invoice_Plus_Reciept take the payment date from the form.
                    // Only those two and InvoiceCredit take the value date. Every other type, and
                    // any date that does not parse, uses the current time.
                    if (Invoice.eInvoiceType == EldeTro.eInvoiceType_t.Invoice || Invoice.eInvoiceType == EldeTro.eInvoiceType_t.Invoice_Plus_Reciept)
                    {
                        try
                        {
                            Invoice.dtPayment = Convert.ToDateTime(User.PaymentDate);
                        }
                        catch
                        {
                            Invoice.dtPayment = DateTime.Now;
                        }
                    }
                    else
                    {
                        Invoice.dtPayment = DateTime.Now;
                    }
                    if (Invoice.eInvoiceType == EldeTro.eInvoiceType_t.Invoice || Invoice.eInvoiceType == EldeTro.eInvoiceType_t.Invoice_Plus_Reciept || Invoice.eInvoiceType == EldeTro.eInvoiceType_t.InvoiceCredit)
                    {
                        try
                        {
                            Invoice.dtValue = Convert.ToDateTime(User.Date);
                        }
                        catch
                        {
                            Invoice.dtValue = DateTime.Now;
                        }
                    }
                    else
                    {
                        Invoice.dtValue = DateTime.Now;
                    }
                    // Finds whether all lines that count share one currency. A line counts when it
                    // is active, has a description, and has a positive quantity or a nonzero
                    // price. The first such line fixes the currency, and the scan stops at the
                    // first line that differs, leaving CommonCurrency false.
                    Int16 iCommonCurrency = -1;
                    Boolean CommonCurrency = true;
                    for (int i = 0; CommonCurrency && i < User.InvoiceLines; i++)
                    {
                        if (User.InvoiceLineActive(i) && User.InvoiceLineDesc(i).Length > 0)
                        {
                            if (User.InvoiceLineQty(i) > 0 || User.InvoiceLinePrice(i) != Decimal.Zero)
                            {
                                if (iCommonCurrency == -1)
                                {
                                    iCommonCurrency = User.InvoiceLineCurrency(i);
                                }
                                else
                                {
                                    CommonCurrency = iCommonCurrency == User.InvoiceLineCurrency(i);
                                }
                            }
                        }
                    }
                    if (!bDraft)
                    {

                        var lstPayments = User.Payments;
                        for (int i = 0; CommonCurrency && i < lstPayments.Count; i++)
                        {
                            if (lstPayments[i].Type > 0 & lstPayments[i].Amount > 0)
                            {
                                var iPaymentCurrency = lstPayments[i].Currency;
                                if (lstPayments[i].Currency == -1)
                                {
                                    iCommonCurrency = (Int16)iPaymentCurrency;
                                }
                                else
                                {
                                    CommonCurrency = iCommonCurrency == iPaymentCurrency;
                                }
                            }
                        }
                    }

                    // The document is in the country currency unless the condition below holds. In
                    // that case it takes iCommonCurrency and that currency's rate, or 1 when the
                    // rate lookup throws.
                    Invoice.iCurrency = User.CountryCurrency;
                    if (CommonCurrency || iCommonCurrency != User.CountryCurrency)
                    {
                        Invoice.iCurrency = iCommonCurrency;
                        try
                        {
                            Invoice.cExchangeRate = User.GetExchangeRate(iCommonCurrency);
                        }
                        catch
                        {
                            Invoice.cExchangeRate = Decimal.One;
                        }
                    }

                    // Lines are rebuilt from scratch. Only active lines with a nonzero price and a
                    // description are kept, so zero-price rows never reach the document.
                    Invoice.lstInvoiceLines.Clear();
                    for (int i = 0; i < User.InvoiceLines; i++)
                    {
                        if (User.InvoiceLineActive(i) && User.InvoiceLinePrice(i) != Decimal.Zero && !string.IsNullOrEmpty(User.InvoiceLineDesc(i)))
                        {
                            CInvoiceLine oInvoiceLine = new CInvoiceLine();
                            Invoice.lstInvoiceLines.Add(oInvoiceLine);
                            oInvoiceLine.cPrice = User.InvoiceLinePrice(i);
                            oInvoiceLine.bInclude = User.InvoiceLineActive(i);
                            oInvoiceLine.cUnitPrice = User.InvoiceLineUnitPrice(i);
                            oInvoiceLine.iQty = User.InvoiceLineQty(i);
                            // The discount is derived, not entered: unit 100 × quantity 2 with a
                            // line price of 180 gives a discount of 20. A price above unit ×
                            // quantity yields a negative discount.
                            oInvoiceLine.cDiscount = oInvoiceLine.cUnitPrice * oInvoiceLine.iQty - oInvoiceLine.cPrice;
                            oInvoiceLine.sDesc = User.InvoiceLineDesc(i);
                            oInvoiceLine.iCurrency = User.InvoiceLineCurrency(i);
                            try
                            {
                                oInvoiceLine.cExchangeRate = User.GetExchangeRate(oInvoiceLine.iCurrency);
                            }
                            catch
                            {
                                oInvoiceLine.cExchangeRate = Decimal.One;
                            }
                            // A line with VAT takes User.Vat when it is marked extra and
                            // User.VatRooms otherwise; no-VAT lines get 0.
                            if (User.InvoiceLineNoVat(i) == false)
                            {
                                oInvoiceLine.cVat = User.InvoiceLineExtra(i) ? User.Vat : User.VatRooms;
                            }
                            else
                            {
                                oInvoiceLine.cVat = (Decimal)0;
                            }
                            // Reference fields are filled inside a block whose exceptions are
                            // swallowed. A failure leaves the fields after the failing one unset,
                            // and the line is still kept.
                            try
                            {
                                //Fill_ResRef
                                oInvoiceLine.iResItemId = User.InvoiceLineResItemId(i);
                                oInvoiceLine.eRefType = User.InvoiceLineRefType(i);
                                oInvoiceLine.iRefRoomId = User.InvoiceLineRefRoomId(i);
                                oInvoiceLine.iRefId = User.InvoiceLineRefId(i);
                                oInvoiceLine.iRefId2 = User.InvoiceLineRefId2(i);
                                oInvoiceLine.iItemInternalKey = User.InvoiceLineItemInternalKey(i);
                                // Reservation-line references are flagged as monthly payments, and
                                // the second reference id becomes their payment index.
                                if (oInvoiceLine.eRefType == EldeTro.eRefType_t.ReservationLine)
                                {
                                    oInvoiceLine.bMonthlyPayment = true;
                                    oInvoiceLine.iPaymentIndex = (Int16)User.InvoiceLineRefId2(i);
                                }
                                oInvoiceLine.eTaxBaseDocType = User.InvoiceLineTaxBaseDocType(i);
                                oInvoiceLine.eTaxDealType = User.InvoiceLineTaxDealType(i);
                                oInvoiceLine.iBaseDocId = User.InvoiceLineBaseDocId(i);
                                //Fill_ResRef
                            }
                            catch
                            {
                            }
                            // Lines without a reference inherit the form's reservation line. A
                            // line of another reference type is switched to ReservationLine and
                            // takes its item key and room from User.GetRoom when that returns a
                            // value.
                            if (User.ReservationsLineId > 0 && oInvoiceLine.iRefId == 0)
                            {
                                oInvoiceLine.iRefId = User.ReservationsLineId;
                                if (oInvoiceLine.eRefType != EldeTro.eRefType_t.ReservationLine)
                                {
                                    oInvoiceLine.eRefType = EldeTro.eRefType_t.ReservationLine;
                                    Tuple<int, Int16> RefData = User.GetRoom(oInvoiceLine.iResItemId, oInvoiceLine.iRefId);
                                    if (RefData != null)
                                    {
                                        oInvoiceLine.iItemInternalKey = RefData.Item1;
                                        oInvoiceLine.iRefRoomId = RefData.Item2;
                                    }
                                }
                            }
                        }
                    }
                    //Recalculate Invoice.iResItemId
                    Int16 iInvResItemId;
                    Boolean bMixResItemInInvoice;

                    // The header's reservation item is the single nonzero iResItemId the lines
                    // share, or 0 when lines disagree or none has one. Lines with 4, 0, 4 give 4;
                    // lines with 4 and 5 give 0.
                    iInvResItemId = 0;
                    bMixResItemInInvoice = false;
                    for (int i = 0; !bMixResItemInInvoice && i < Invoice.lstInvoiceLines.Count; i++)
                    {
                        CInvoiceLine oInvoiceLine = Invoice.lstInvoiceLines[i];
                        if (oInvoiceLine.iResItemId > 0)
                        {
                            if (iInvResItemId == 0)
                            {
                                iInvResItemId = oInvoiceLine.iResItemId;
                            }
                            else
                            {
                                bMixResItemInInvoice = iInvResItemId != oInvoiceLine.iResItemId;
                            }
                        }
                    }
                    if (!bMixResItemInInvoice)
                    {
                        Invoice.iResItemId = iInvResItemId;
                    }
                    else
                    {
                        Invoice.iResItemId = 0;
                    }
                }
                else
                {
                    // Receipt branch: no VAT, and the amount is the payment total. A RecieptCredit
                    // negates both the amount and cNikuyMasBaMakor, so payments of 300 give -300.
                    Invoice.cVat = (Decimal)0;
                    Invoice.sRemark = User.Reference;
                    if (Invoice.sRemark == null)
                    {
                        Invoice.sRemark = "";
                    }

                    //Reciept
                    Invoice.cAmount = Convert.ToDecimal(User.TotalPayments);
                    // The value is copied only when User._NikuyMasBaMakor is positive; otherwise
                    // cNikuyMasBaMakor keeps its prior value.
                    if (User._NikuyMasBaMakor > Decimal.Zero)
                    {
                        Invoice.cNikuyMasBaMakor = Convert.ToDecimal(User.NikuyMasBaMakor);
                    }
                    if (eOriginalInvoiceType == EldeTro.eInvoiceType_t.RecieptCredit)
                    {
                        Invoice.cAmount *= -1;
                    }
                    if (eOriginalInvoiceType == EldeTro.eInvoiceType_t.RecieptCredit)
                    {
                        Invoice.cNikuyMasBaMakor *= -1;
                    }

                    if (Invoice.sRemark == null)
                    {
                        Invoice.sRemark = "";
                    }

                    if (Invoice.eInvoiceType == EldeTro.eInvoiceType_t.Combined || Invoice.eInvoiceType == EldeTro.eInvoiceType_t.Reciept)
                    {
                        try
                        {
                            Invoice.dtValue = Convert.ToDateTime(User.Date);
                        }
                        catch
                        {
                            Invoice.dtValue = DateTime.Now;
                        }
                    }
                }

                // Receipt-type documents drop their lines unless ReceiptWithDetails is set.
                if (Invoice.eInvoiceType == EldeTro.eInvoiceType_t.Reciept ||
                     Invoice.eInvoiceType == EldeTro.eInvoiceType_t.RecieptCredit ||
                     Invoice.eInvoiceType == EldeTro.eInvoiceType_t.Combined ||
                     eOriginalInvoiceType == EldeTro.eInvoiceType_t.ConsignmentReciept)
                {
                    if (!User.ReceiptWithDetails)
                    {
                        Invoice.lstInvoiceLines.Clear();
                    }
                }

                Boolean bClientCanSaveNoVatInv;
                bClientCanSaveNoVatInv = true;
                // Client no-VAT is withdrawn if any included line has VAT above zero, so the flag
                // survives only on documents whose lines are all VAT-free.
                if (Invoice.bClientNoVat)
                {
                    for (int i = 0; bClientCanSaveNoVatInv && i < Invoice.lstInvoiceLines.Count; i++)
                    {
                        CInvoiceLine oInvoiceLine = Invoice.lstInvoiceLines[i];
                        if (oInvoiceLine.bInclude && oInvoiceLine.cVat > Decimal.Zero)
                        {
                            bClientCanSaveNoVatInv = false;
                        }
                    }
                    if (!bClientCanSaveNoVatInv)
                    {
                        Invoice.bClientNoVat = false;
                    }
                }


                // Tender lines are always cleared, but they are refilled only for saved documents
                // of tender-bearing types, so a draft carries none.
                Invoice.lstTenderLines.Clear();
                if (!bDraft)
                {
                    if (Invoice.eInvoiceType == EldeTro.eInvoiceType_t.InvoiceReciept || Invoice.eInvoiceType == EldeTro.eInvoiceType_t.Reciept || Invoice.eInvoiceType == EldeTro.eInvoiceType_t.RecieptCredit || (Invoice.eInvoiceType == EldeTro.eInvoiceType_t.InvoiceCredit && User.InvoiceCreadit_ShowTenderArea) || Invoice.eInvoiceType == EldeTro.eInvoiceType_t.Combined || eOriginalInvoiceType == EldeTro.eInvoiceType_t.ConsignmentReciept)
                    {
                        {
                            var lstPayments = User.Payments;
                            for (int i = 0; i < lstPayments.Count; i++)
                            {
                                int iTenderType = lstPayments[i].Type;
                                if (iTenderType > 0)
                                {
                                    // Each payment with a positive type and a positive amount
                                    // becomes one tender line in local terms. 100 at rate 3.5 is
                                    // stored as 350, and as -350 for an InvoiceCredit or a
                                    // RecieptCredit.
                                    decimal cAmount = lstPayments[i].Amount;
                                    if (cAmount > Decimal.Zero)
                                    {
                                        CInvoiceTenderLine oInvoiceTender = new CInvoiceTenderLine();
                                        oInvoiceTender.iTenderId = (Int16)iTenderType;
                                        Int16 iCurrency = lstPayments[i].Currency;
                                        oInvoiceTender.iCurrency = iCurrency;
                                        oInvoiceTender.cExchangeRate = User.GetExchangeRate(iCurrency);
                                        if (Invoice.eInvoiceType != EldeTro.eInvoiceType_t.InvoiceCredit && eOriginalInvoiceType != EldeTro.eInvoiceType_t.RecieptCredit)
                                        {
                                            oInvoiceTender.cAmount = cAmount * oInvoiceTender.cExchangeRate;
                                        }
                                        else
                                        {
                                            oInvoiceTender.cAmount = -1 * cAmount * oInvoiceTender.cExchangeRate;
                                        }
                                        //details fill
                                        string sDetails = "";
                                        string sValue;
                                        int fieldCount = 0;
                                        // The number of form fields joined into sDetails depends
                                        // on the tender type (1, 5 or 2), and no fields are joined
                                        // for other types. Two fields "A" and "B" become "A;B".
                                        // Payments whose Credit is set get empty details; empty
                                        // details are one of the two conditions ClearCreditCard
                                        // uses to pick tenders for clearing.
                                        switch ((EldeTro.eTenderType_t)iTenderType)
                                        {
                                            case EldeTro.eTenderType_t.CashorCheck:

                                                fieldCount = 1;
                                                break;
                                            case EldeTro.eTenderType_t.CreditCard:
                                                fieldCount = 5;
                                                break;
                                            case EldeTro.eTenderType_t.NIKUY:
                                            case EldeTro.eTenderType_t.BackforDelivery:
                                                fieldCount = 2;
                                                break;
                                        }
                                        if (lstPayments[i].Credit == null)
                                        {
                                            for (int j = 0; j < fieldCount; j++)
                                            {
                                                sValue = User.PaymentLineField(i, j);
                                                sDetails += (j > 0 ? ";" : "") + sValue;
                                            }
                                        }
                                        oInvoiceTender.sDetails = sDetails;
                                        Invoice.lstTenderLines.Add(oInvoiceTender);
                                    }
                                }
                            }
                        }
                    }
                }

                Decimal cUserDiscount;
                cUserDiscount = User.Discount;
                Boolean bCommonRefType;
                bCommonRefType = false;
                {
                    for (int i = 0; !bCommonRefType && i < Invoice.lstInvoiceLines.Count; i++)
                    {
                        CInvoiceLine oInvoiceLine = Invoice.lstInvoiceLines[i];
                        bCommonRefType = oInvoiceLine.bInclude && oInvoiceLine.iRefId > 0 && (oInvoiceLine.eRefType == EldeTro.eRefType_t.ReservationLine || oInvoiceLine.eRefType == EldeTro.eRefType_t.Climate);
                    }
                }
                // The form discount is kept only for a manual invoice, or when some included line
                // has a positive RefId with a reservation-line or climate reference; otherwise the
                // header discount is 0. FillByForm recomputes VAT with the matching per-line rule.
                if (bCommonRefType || User.IsManualInvoice)
                {
                    Invoice.cDiscount = cUserDiscount;
                }
                else
                {
                    Invoice.cDiscount = (Decimal)0;
                }

                if (!bDraft)
                {
                    // Tender reconciliation for saved documents. By operator precedence the
                    // condition reads InvoiceReciept, or Reciept together with ReceiptWithDetails.
                    // For a RecieptCredit with details, the amount, VAT and line prices are
                    // negated so they match the negative tenders: an amount of 500 becomes -500
                    // against tenders of -500, and the check passes.
                    if (Invoice.eInvoiceType == EldeTro.eInvoiceType_t.InvoiceReciept || Invoice.eInvoiceType == EldeTro.eInvoiceType_t.Reciept && User.ReceiptWithDetails)
                    {
                        decimal tTenderAmount;
                        tTenderAmount = 0;
                        for (int i = 0; i < Invoice.lstTenderLines.Count; i++)
                        {
                            tTenderAmount += Convert.ToDecimal(Invoice.lstTenderLines[i].cAmount);
                        }
                        if (eOriginalInvoiceType == EldeTro.eInvoiceType_t.RecieptCredit)
                        {
                            Invoice.cAmount *= -1;
                            Invoice.cVat *= -1;
                            for (int i = 0; Invoice.lstInvoiceLines != null && (i < Invoice.lstInvoiceLines.Count); i++)
                            {
                                Invoice.lstInvoiceLines[i].cPrice *= -1;
                            }
                        }
                        // The tolerance is under 1 in absolute terms.
                        bStatus = (Math.Abs(tTenderAmount - Invoice.cAmount)) < 1;
                    }
                    else if (Invoice.eInvoiceType == EldeTro.eInvoiceType_t.InvoiceCredit && User.InvoiceCreadit_ShowTenderArea)
                    {
                        decimal tTenderAmount;
                        tTenderAmount = 0;
                        for (int i = 0; (i < Invoice.lstTenderLines.Count); i++)
                        {
                            tTenderAmount += Convert.ToDecimal((Invoice.lstTenderLines[i].cAmount));
                        }
                        // A credit invoice with a tender area has negative tenders, so their
                        // absolute sum is compared with the positive amount: tenders of -300
                        // against an amount of 300 pass.
                        bStatus = (Math.Abs(Math.Abs(tTenderAmount) - Invoice.cAmount) < 1);
                    }
                    else if (Invoice.eInvoiceType == EldeTro.eInvoiceType_t.Reciept || Invoice.eInvoiceType == EldeTro.eInvoiceType_t.Combined)
                    {
                        decimal tTenderAmount;
                        tTenderAmount = 0;
                        for (int i = 0; i < Invoice.lstTenderLines.Count; i++)
                        {
                            tTenderAmount += Convert.ToDecimal(Invoice.lstTenderLines[i].cAmount);
                        }
                        // For receipts, a positive User._NikuyMasBaMakor is treated as a
                        // percentage withheld from the amount. With an amount of 1000 at 5,
                        // tenders of 950 pass, since 950 − 1000 + 50 = 0.
                        if ((User._NikuyMasBaMakor > Decimal.Zero) && Invoice.eInvoiceType == EldeTro.eInvoiceType_t.Reciept)
                        {
                            bStatus = Math.Abs(tTenderAmount - Invoice.cAmount + Invoice.cAmount * (User._NikuyMasBaMakor) / 100) < 1;
                        }
                        else
                        {
                            bStatus = Math.Abs(tTenderAmount - Invoice.cAmount) < 1;
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                EldeTro.CLogger.LogErr("frmInvoice.FillInvoice", exp);
                bStatus = false;
            }
            return bStatus;
        }

        /// <summary>
        /// Copies the form's exchange-rate list into User, using each position as its currency id
        /// except position 4, which is stored under User.CountryAdditionalCurrency. An exception is
        /// logged and stops the loop, so later positions are not set by this call.
        /// </summary>
        private void Fill_Params_LstExchangeRate()
        {
            try
            {
                var lstExchRates = User.ExchangeRates;
                var count = lstExchRates.Count;

                for (int i = 0; i < count; i++)
                {
                    int iCurrency = i;
                    if (i == 4)
                    {
                        iCurrency = User.CountryAdditionalCurrency;
                    }

                    User.SetExchangeRate(i, Convert.ToInt16(iCurrency), lstExchRates[i]);
                }
            }
            catch (Exception exp)
            {
                EldeTro.CLogger.LogErr("Fill_Params_LstExchangeRate", exp);
            }
        }

        /// <summary>
        /// Replaces the document's tender lines with negated copies of the base invoice's stored
        /// tenders. It then checks that the base tender total matches the credit amount within 1:
        /// stored tenders of 200 and 100 become -200 and -100, and the check passes for an amount
        /// of 300.
        /// </summary>
        private bool FillRecieptCredit(int iBaseInvoiceInternalKey, ref BCInvoiceBase Invoice)
        {
            var bStatus = false;
            var dsInvoice = User.ExistInvoiceTenders(iBaseInvoiceInternalKey);
            Decimal cTotalAmount;
            cTotalAmount = 0;
            Invoice.lstTenderLines = new List<CInvoiceTenderLine>();
            DataRow dr;
            for (int i = 0; i < dsInvoice.Tables[0].Rows.Count; i++)
            {
                CInvoiceTenderLine oInvoiceTender = new CInvoiceTenderLine();
                dr = dsInvoice.Tables[0].Rows[i];
                oInvoiceTender.iTenderId = Convert.ToInt16(dr["iTenderId"]);
                oInvoiceTender.cAmount = -1 * Convert.ToDecimal(dr["cAmount"].ToString());
                oInvoiceTender.sDetails = Convert.ToString(dr["sDetails"]);
                oInvoiceTender.iCurrency = Convert.ToInt16(dr["iCurrency"]);
                oInvoiceTender.cExchangeRate = Convert.ToDecimal(dr["cExchangeRate"].ToString());
                Invoice.lstTenderLines.Add(oInvoiceTender);
                cTotalAmount += Convert.ToDecimal(dr["cAmount"].ToString());
            }
            bStatus = (Math.Abs(cTotalAmount - Invoice.cAmount) < 1);

            return bStatus;
        }

        /// <summary>
        /// Clears every tender line that has id 3 and empty details through User.ClearCard, writes
        /// the returned transaction data into the line, and returns false at the first refused card
        /// or error. Refund, Consignment and Combined documents skip clearing entirely. Tender
        /// lines come from Reciept for Invoice_Plus_Reciept and from Invoice otherwise.
        /// </summary>
        private bool ClearCreditCard()
        {

            var eType = User.InvoiceType;

            switch (eType)
            {
                case EldeTro.eInvoiceType_t.Refund:
                case EldeTro.eInvoiceType_t.Consignment:
                case EldeTro.eInvoiceType_t.Combined:
                    {
                        return true;
                    }
            }

            IList<CInvoiceTenderLine> lstTenderLines;
            if (eType == EldeTro.eInvoiceType_t.Invoice_Plus_Reciept)
            {
                lstTenderLines = Reciept.lstTenderLines;
            }
            else
            {
                lstTenderLines = Invoice.lstTenderLines;
            }

            for (int i = 0; i < lstTenderLines.Count; i++)
            {
                CInvoiceTenderLine oTenderLine = lstTenderLines[i];
                // Before any card is touched, a tender line whose exchange rate is exactly 10 or
                // 0.1 stops the whole step, so no card is cleared for that document.
                if (oTenderLine.cExchangeRate == 10 || oTenderLine.cExchangeRate == Convert.ToDecimal(0.1))
                {
                    EldeTro.CLogger.LogErr("frmInvoice.Invalid exchange rate");
                    Ok = false;
                    Message = new Message
                    {
                        Msg = "frmInvoice.Invalid exchange rate",
                    };
                    return false;
                }
            }

            for (int iTenderIndex = 0; iTenderIndex < lstTenderLines.Count; iTenderIndex++)
            {
                CInvoiceTenderLine oTenderLine = lstTenderLines[iTenderIndex];
                // A cleared line gets non-empty details, so it is not cleared again if this method
                // runs a second time on the same list.
                if (oTenderLine.iTenderId == 3 && oTenderLine.sDetails.Length == 0)
                {
                    bool bConfirmed = true;
                    // For credits the user is asked first. The answer is passed to ClearCard as
                    // bConfirmed rather than stopping the loop here.
                    if (eType == EldeTro.eInvoiceType_t.InvoiceCredit || eType == EldeTro.eInvoiceType_t.RecieptCredit)
                    {
                        Echo = new BEntity.UserEcho
                        {
                            Buttons = (byte)EldeTro.VbMsgBoxStyle.YesNo,
                            Error = 393,
                            Icon = (byte)EldeTro.VbMsgBoxStyle.Question,
                        };
                        bConfirmed = User.Confirm(393, (byte)EldeTro.VbMsgBoxStyle.YesNo, (byte)EldeTro.VbMsgBoxStyle.Question);
                    }

                    TenderCard oCard = null;
                    // The card is chosen by matching TenderId to the tender line's position in the
                    // list. If none matches, oCard stays null and is passed to ClearCard as null.
                    for (int iCardIndex = 0; iCardIndex < Cards.Count; iCardIndex++)
                    {
                        TenderCard oTenderCard = (TenderCard)(object)Cards[iCardIndex];
                        if (oTenderCard.TenderId == iTenderIndex)
                        {
                            oCard = oTenderCard;
                            break;
                        }
                    }

                    try
                    {
                        // The tuple returned by ClearCard holds success, the transaction, the slip
                        // text, and whether to show message 350 on failure.
                        Tuple<bool, BEntity.CreditTrans, string, bool> result = User.ClearCard(oCard, bConfirmed, oTenderLine);
                        if (result.Item1)
                        {
                            BEntity.CreditTrans oTrans = result.Item2;
                            EldeTro.CLogger.LogErr(string.Format("Card name is [{0}]", oTrans.CardName));
                            int iCardCompany = oTrans.CardCompany;
                            // Without the PMS license bit and with a card name present, the card
                            // company code is derived from the lower-cased name by substring
                            // match. Each group of names maps to a code from 1 to 6, and the first
                            // matching group wins; an unrecognized name gets 7 and is logged.
                            // Otherwise the transaction's own code is kept.
                            if (((int)User.LicenseType & (int)EldeTro.eLicenseType_t.PMS) == 0 && !string.IsNullOrEmpty(oTrans.CardName))
                            {
                                string sCardName = oTrans.CardName.ToLower();
                                if (sCardName.IndexOf("ויזה") >= 0 || sCardName.IndexOf("כ.א.ל") >= 0 || sCardName.IndexOf("cal") >= 0 || sCardName.IndexOf("visa") >= 0)
                                {
                                    iCardCompany = 2;
                                }
                                else if (sCardName.IndexOf("דיינרס") >= 0 || sCardName.IndexOf("diners") >= 0)
                                {
                                    iCardCompany = 3;
                                }
                                else if (sCardName.IndexOf("ישראכרט") >= 0 || sCardName.IndexOf("isracard") >= 0 || sCardName.IndexOf("mastercard") >= 0)
                                {
                                    iCardCompany = 1;
                                }
                                else if (sCardName.IndexOf("אמריקן אקספרס") >= 0 || sCardName.IndexOf("american express") >= 0)
                                {
                                    iCardCompany = 4;
                                }
                                else if (sCardName.IndexOf("jcb") >= 0)
                                {
                                    iCardCompany = 5;
                                }
                                else if (sCardName.IndexOf("לאומי קארד") >= 0 || sCardName.IndexOf("leumi card") >= 0)
                                {
                                    iCardCompany = 6;
                                }
                                else
                                {
                                    iCardCompany = 7;
                                    EldeTro.CLogger.LogErr(string.Format("[{0}] Unrecognized credit card name", oTrans.CardName));
                                }
                            }

                            // sDetails holds twelve ';'-separated fields in a fixed order. They
                            // are: company code, payment type plus one, payment count, first and
                            // other payment values, the token card number when a token exists or
                            // else the card number, expiry, owner, and CVV. The CVV is empty
                            // unless the PMS bit is missing or EzToken is set. Validation, token,
                            // and a flag that is true when the terminal equals
                            // EzCreditService.EzTerminalNumber or EzToken is set come last.
                            string sDetails = string.Format("{0};{1};{2};{3};{4};{5};{6};{7};{8};{9};{10};{11}",
                                iCardCompany,
                                oTrans.PaymentType + 1,
                                oTrans.Payments,
                                oTrans.FirstPayment.ToString(),
                                oTrans.OtherPayment.ToString(),
                                string.IsNullOrEmpty(oTrans.Token) ? oTrans.CardNumber : oTrans.TokenCardNumber,
                                oTrans.Expiry,
                                oTrans.Owner,
                                ((int)User.LicenseType & (int)EldeTro.eLicenseType_t.PMS) == 0 || oTrans.EzToken ? oTrans.Cvv : string.Empty,
                                oTrans.Validation,
                                oTrans.Token,
                                oTrans.Terminal == BCCard.EzCreditService.EzTerminalNumber || oTrans.EzToken);
                            oTenderLine.ClearedByEmv = oTrans.ClearByEmv;
                            oTenderLine.sDetails = sDetails;

                            // These steps run only with the PMS license bit. The slip goes to
                            // User.HandleSlip and, when non-empty, into sSlipXml, which later
                            // drives slip printing in DBInsert. A copy of the line goes into
                            // CCClearsucceeded, and the tender's form controls are disabled and
                            // tagged with the validation number, or "xxx" when there is none.
                            if (((int)User.LicenseType & (int)EldeTro.eLicenseType_t.PMS) > 0)
                            {
                                User.HandleSlip(result.Item3);
                                if (result.Item3.Length > 0)
                                {
                                    oTenderLine.sSlipXml = result.Item3;
                                }
                                CInvoiceTenderLine oClearedLine = new CInvoiceTenderLine();
                                oClearedLine.Dup(oTenderLine);
                                CCClearsucceeded.Add(oClearedLine);
                                try
                                {
                                    User.SetItemAttribute("TenderId", iTenderIndex, "disabled", "disabled");
                                    User.SetItemAttribute("TendercPrice", iTenderIndex, "disabled", "disabled");
                                    User.SetItemAttribute("TendercPrice", iTenderIndex, "sValidationNumber", string.IsNullOrEmpty(oTrans.Validation) ? "xxx" : oTrans.Validation);
                                    User.SetItemAttribute("TendercPrice", iTenderIndex, "CreditDetails", sDetails);
                                    User.SetItemAttribute("ddliTenderCurrency", iTenderIndex, "disabled", "disabled");
                                    // For an Action of 1 with an authorization on the chosen card,
                                    // the first reservation card with the same number and
                                    // authorization has its authorization cleared. It is then
                                    // rewritten as a join line whose right id is its 1-based
                                    // position. Errors in this block are only logged and do not
                                    // fail the clearing.
                                    if (oTrans.Action == 1 && !string.IsNullOrEmpty(oCard.sAouthorizationNo))
                                    {
                                        for (int iResCardIndex = 0; iResCardIndex < ReservationCards.Count; iResCardIndex++)
                                        {
                                            if (ReservationCards[iResCardIndex].sCardNo == oTrans.CardNumber && ReservationCards[iResCardIndex].sAouthorizationNo == oCard.sAouthorizationNo)
                                            {
                                                ReservationCards[iResCardIndex].sAouthorizationNo = string.Empty;
                                                ReservationCards[iResCardIndex].cAouthorization = 0;
                                                new EldeTro.CtblJoinLine(Data)
                                                {
                                                    iItemId = User.TokenItemId,
                                                    eJoinType = EldeTro.CtblJoinLine.LineToJoin(User.ReservationLineType),
                                                    iLeftId = User.ReservationOrderId,
                                                    iRightId = iResCardIndex + 1,
                                                    sText = ReservationCards[iResCardIndex].ToString(),
                                                }.InsUpd();
                                                break;
                                            }
                                        }
                                    }
                                }
                                catch (Exception exp)
                                {
                                    EldeTro.CLogger.LogErr("Disable Cleared Line", exp);
                                }
                            }
                        }
                        else
                        {
                            // A refused card stops clearing here. Tender lines cleared earlier
                            // keep their details and stay in CCClearsucceeded.
                            if (result.Item4)
                            {
                                Echo = new BEntity.UserEcho
                                {
                                    Buttons = (byte)EldeTro.VbMsgBoxStyle.OkOnly,
                                    Error = 350,
                                    Icon = (byte)EldeTro.VbMsgBoxStyle.Exclamation,
                                };
                                User.Confirm(350, (byte)EldeTro.VbMsgBoxStyle.OkOnly, (byte)EldeTro.VbMsgBoxStyle.Exclamation);
                            }
                            Ok = false;
                            return false;
                        }
                    }
                    catch (InvoiceException exp)
                    {
                        throw exp;
                    }
                    catch (Exception exp)
                    {
                        // Any other exception during clearing fails the step with a message
                        // carrying the exception text.
                        EldeTro.CLogger.LogErr("frmInvoice.fEZCredit", exp);
                        Ok = false;
                        Message = new Message
                        {
                            Msg = string.Format("frmInvoice.fEZCredit {0}", exp.Message),
                        };
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Saves the filled document offline or online. On success it then writes join lines, order
        /// exchange rates and coupons, updates paid marks, marks cached orders dirty, reads the
        /// stored header, lines and tenders back, prints card slips and the document, and closes
        /// the dialog. bStatus carries the result through these steps, while
        /// User.InvoiceCreatedSuccess separately records that the document exists, which decides
        /// whether the dialog still closes.
        /// </summary>
        private void DBInsert(IList<BCInvJoinLine> lstJoinLines)
        {
            bool bStatus = true;
            bool bStatus_UpdLocalTbls = false;
            bool bPrintSuccess = true;
            var bPrint = false;
            try
            {
                var eInvoiceType = User.InvoiceType;
                // Receipts without details are saved without lines.
                if (Invoice.eInvoiceType == EldeTro.eInvoiceType_t.Reciept || Invoice.eInvoiceType == EldeTro.eInvoiceType_t.RecieptCredit)
                {
                    if (!User.ReceiptWithDetails)
                    {
                        Invoice.lstInvoiceLines.Clear();
                    }
                }

                // Paid marks are updated before a credit invoice is created, and again for every
                // saved document after creation.
                if (Invoice.eInvoiceType == EldeTro.eInvoiceType_t.InvoiceCredit)
                {
                    CPaidProcs.Upd_Paid_Marks(Data, (BBCInvoice)Invoice, eResPaidMark_WhatChanged_t.Before_Create_Invoice_Credit);
                }
                // Offline, the document is saved with its lines in one call. A positive result
                // counts as success both for the save and for the local tables.
                if (!User.IsOnLine)
                {
                    bStatus = Invoice.DBInsert(User.Item, Invoice.lstInvoiceLines) > 0;
                    User.InvoiceCreatedSuccess = bStatus_UpdLocalTbls = bStatus;
                }
                else
                {
                    Int32 iLoginId;
                    DataSet dsInvoice;
                    iLoginId = 1;
                    // Online, the server returns a dataset. The new key and type are read from the
                    // second table, or from the first when that fails, and handed back through the
                    // RetVal properties before the local copy is written with
                    // User.InsInvoiceToLocalDB.
                    dsInvoice = Invoice.DBInsert(User.GetItem(Invoice.iResItemId), User.Clerk, iLoginId);
                    try
                    {
                        bStatus = (!(dsInvoice == null) && (dsInvoice.Tables.Count > 0));
                        if (bStatus)
                        {
                            try
                            {
                                Invoice.iInvoiceInternalKey = Convert.ToInt32(dsInvoice.Tables[1].Rows[0]["iInvoiceInternalKey"]);
                                Invoice.InvoiceType = (EldeTro.eInvoiceType_t)Convert.ToInt32(dsInvoice.Tables[1].Rows[0]["iInvoiceType"]);
                            }
                            catch
                            {
                                Invoice.iInvoiceInternalKey = Convert.ToInt32(dsInvoice.Tables[0].Rows[0]["iInvoiceInternalKey"]);
                                Invoice.InvoiceType = (EldeTro.eInvoiceType_t)Convert.ToInt32(dsInvoice.Tables[0].Rows[0]["iInvoiceType"]);
                            }
                            User.RetVal_InvoiceInternalKey = Invoice.iInvoiceInternalKey;
                            User.RetVal_InvoiceType = Invoice.InvoiceType;
                            User.RetVal_InvoiceAmount = Invoice.cAmount;
                            User.InvoiceCreatedSuccess = true;
                        }
                    }
                    catch (Exception exp)
                    {
                        bStatus = false;
                        EldeTro.CLogger.LogErr("_Invoice.DBInsert Failed.3 !!", exp);
                    }
                    if (!bStatus)
                    {
                        EldeTro.CLogger.LogErr("_Invoice.DBInsert Failed.2 !!");
                    }
                    if (bStatus)
                    {
                        bStatus = User.InsInvoiceToLocalDB(dsInvoice);
                        bStatus_UpdLocalTbls = bStatus;
                    }
                    else
                    {
                        Echo = new BEntity.UserEcho
                        {
                            Buttons = (byte)EldeTro.VbMsgBoxStyle.OkOnly,
                            Error = 12,
                            Icon = (byte)EldeTro.VbMsgBoxStyle.Exclamation,
                        };
                        User.Confirm(12, (byte)EldeTro.VbMsgBoxStyle.OkOnly, (byte)EldeTro.VbMsgBoxStyle.Exclamation);
                    }
                    if (!bStatus)
                    {
                        EldeTro.CLogger.LogErr(Data.Msg(12, User.Lang) + "\n Invoice Created on db: " + User.InvoiceCreatedSuccess + "\nUpdLocalTbls: " + bStatus_UpdLocalTbls);
                    }
                }

                //Insert to Invoice_Join
                if (bStatus == true)
                {
                    // Join lines can only be written now that the new key is known. Their result
                    // goes into bStatus, while the exchange-rate update below is only logged.
                    bStatus = InsInvoiceJoin(lstJoinLines);
                    EldeTro.CLogger.LogErr("Insert InvoiceJoin: " + bStatus);
                    bool bRetCode;


                    bRetCode = Upd_Orders_cExchangeRate();
                    EldeTro.CLogger.LogErr("Upd_Orders_cExchangeRate: " + bRetCode);
                    if (CouponsForInvoice != null)
                    {
                        // The coupon at each index is updated when the form line at the same index
                        // is active and has a nonzero price; a price that fails to convert counts
                        // as 0. bStatus ends as the result of the last coupon update.
                        for (int iInvLineIndex = 0; iInvLineIndex < CouponsForInvoice.Count; iInvLineIndex++)
                        {
                            decimal cLinePrice;
                            cLinePrice = 0;
                            try
                            {
                                cLinePrice = Convert.ToDecimal(User.InvoiceLinePrice(iInvLineIndex).ToString());
                            }
                            catch
                            {
                                cLinePrice = 0;
                            }
                            if (cLinePrice != Decimal.Zero && User.InvoiceLineActive(iInvLineIndex))
                            {
                                GalvaRix.Coupon.CCouponInvoiceLine oInvoiceLine = CouponsForInvoice[iInvLineIndex];
                                oInvoiceLine.iInvoiceInternalKey = Invoice.iInvoiceInternalKey;
                                oInvoiceLine.Data = this.Data;
                                bStatus = oInvoiceLine.Upd();
                            }
                        }
                    }
                }
                else
                {
                    // A failed save shows message 12 with a note appended.
                    Echo = new BEntity.UserEcho
                    {
                        Buttons = (byte)(EldeTro.VbMsgBoxStyle.OkOnly),
                        Error = (short)(12),
                        Icon = (byte)(EldeTro.VbMsgBoxStyle.Exclamation),
                    };
                    User.Confirm(Data.Msg(12, User.Lang) + "\nDB Insert Falied", (byte)(EldeTro.VbMsgBoxStyle.OkOnly), (byte)(EldeTro.VbMsgBoxStyle.Exclamation));
                }
            }
            catch (InvoiceException exp)
            {
                throw exp;
            }
            catch (Exception exp)
            {
                EldeTro.CLogger.LogErr($"frmInvoice.Insert into DB, bStatus: {bStatus}", exp);
                bStatus = false;
            }

            bool bStatus_UpdMarks;
            bStatus_UpdMarks = true;
            // After a successful save, the drawer is opened for receipt-bearing types, paid marks
            // are updated (failures are only logged), and cached orders are marked dirty.
            if (bStatus == true)
            {
                if (Invoice.InvoiceType == EldeTro.eInvoiceType_t.Invoice_Plus_Reciept || Invoice.InvoiceType == EldeTro.eInvoiceType_t.InvoiceReciept || Invoice.InvoiceType == EldeTro.eInvoiceType_t.Reciept)
                {
                    try
                    {
                        User.OpenDrawer();
                    }
                    catch
                    {
                    }
                }
                bool bS;

                // New Rule -> to update the Marks (Paid, RoomChecked, etc) Irregardless WHAT !
                bS = false;
                try
                {
                    bS = CPaidProcs.Upd_Paid_Marks(Data, (BBCInvoice)Invoice, eResPaidMark_WhatChanged_t.InvoiceCreated);
                }
                catch (Exception exp)
                {
                    EldeTro.CLogger.LogErr("frmInvoice.btUpdate.Upd_Paid_Marks Failed!", exp);
                }
                if (!bS)
                {
                    EldeTro.CLogger.LogErr("frmInvoice.btUpdate.Upd_Paid_Marks, Return Failed!");
                }

                MarkDirty_Orders(Invoice);
            }


            bool bInvUpdCheck;
            bInvUpdCheck = true;
            try
            {
                // The document is read back by key. The header must exist, invoice types must have
                // stored lines, and receipt types must have stored tenders. A missing line or
                // tender set logs the in-memory rows and shows message 93; any failure here leaves
                // bStatus false, which skips printing.
                if (bStatus & bStatus_UpdMarks)
                {
                    bStatus = Data.dsInvoiceHeader(User.GGlobalsItemInvoiceItemId, Invoice.iInvoiceInternalKey).Tables[0].Rows.Count > 0;
                    if (bStatus)
                    {
                        var InvoiceType = User.InvoiceType;
                        switch (InvoiceType)
                        {
                            case EldeTro.eInvoiceType_t.Invoice:
                            case EldeTro.eInvoiceType_t.InvoiceReciept:
                            case EldeTro.eInvoiceType_t.InvoiceCredit:
                            case EldeTro.eInvoiceType_t.Invoice_Plus_Reciept:
                            case EldeTro.eInvoiceType_t.RefundInvoice:
                            case EldeTro.eInvoiceType_t.ServiceInvoiceCredit:
                                bStatus = Data.dsInvoiceLines(User.GGlobalsItemInvoiceItemId, Invoice.iInvoiceInternalKey).Tables[0].Rows.Count > 0;
                                if (!bStatus)
                                {
                                    bInvUpdCheck = false;
                                    foreach (var line in Invoice.lstInvoiceLines)
                                    {
                                        if (line.bInclude)
                                        {
                                            EldeTro.CLogger.LogErr("Invoice Line: iInvoiceInternalKey: " + Invoice.iInvoiceInternalKey + " - " + line);
                                        }
                                    }
                                }

                                break;
                        }
                    }
                    if (bStatus)
                    {
                        var InvoiceType = User.InvoiceType;
                        switch (InvoiceType)
                        {
                            case EldeTro.eInvoiceType_t.Reciept:
                            case EldeTro.eInvoiceType_t.InvoiceReciept:
                            case EldeTro.eInvoiceType_t.RecieptCredit:
                                bStatus = Data.dsInvoiceTender(User.GGlobalsItemInvoiceItemId, Invoice.iInvoiceInternalKey).Tables[0].Rows.Count > 0;
                                if (!bStatus)
                                {
                                    bInvUpdCheck = false;
                                    foreach (var line in Invoice.lstTenderLines)
                                    {
                                        EldeTro.CLogger.LogErr("Invoice Tender Line: iInvoiceInternalKey: " + Invoice.iInvoiceInternalKey + " - " + line);
                                    }
                                }

                                break;
                        }
                    }
                    if (!bInvUpdCheck)
                    {
                        Echo = new BEntity.UserEcho
                        {
                            Buttons = (byte)EldeTro.VbMsgBoxStyle.OkOnly,
                            Error = 93,
                            Icon = (byte)EldeTro.VbMsgBoxStyle.Critical,
                        };
                        User.Confirm(93, (byte)EldeTro.VbMsgBoxStyle.OkOnly, (byte)EldeTro.VbMsgBoxStyle.Critical);
                    }
                }


                // Print Card Slips
                if (bStatus == true)
                {
                    var posPrinter = User.PosPrinter;
                    try
                    {
                        var bSlip = false;
                        IList<CInvoiceTenderLine> lstTenders;
                        if (User.InvoiceType == EldeTro.eInvoiceType_t.Invoice_Plus_Reciept)
                        {
                            lstTenders = Reciept.lstTenderLines;
                        }
                        else
                        {
                            lstTenders = Invoice.lstTenderLines;
                        }
                        // Slip printing runs only if some tender carries slip text, which
                        // ClearCreditCard sets only with the PMS license bit. For
                        // Invoice_Plus_Reciept the receipt's tenders are used.
                        for (int i = 0; lstTenders != null && !bSlip && i < lstTenders.Count; i++)
                        {
                            if (lstTenders[i].sSlipXml.Length > 0)
                            {
                                bSlip = true;
                            }
                        }
                        if (bSlip)
                        {
                            string sAltPrn_EZCreditSlip = "";
                            string sDefPrinter = "";
                            // Without the POS printer, the sAltPrn_EZCreditSlip parameter names a
                            // printer to switch to, and a value of one character or less is
                            // ignored. The value User.SetDefaultPrinter returned is passed back to
                            // User.SetDefalutPrinter after each slip.
                            if (!posPrinter)
                            {
                                try
                                {
                                    sDefPrinter = Data.GetParam("sAltPrn_EZCreditSlip");
                                }
                                catch
                                {
                                    sDefPrinter = "";
                                }
                                if (sDefPrinter == null)
                                {
                                    sDefPrinter = "";
                                }
                                if (sDefPrinter.Length > 1)
                                {
                                    try
                                    {
                                        sAltPrn_EZCreditSlip = User.SetDefaultPrinter(sDefPrinter);
                                    }
                                    catch (Exception exp)
                                    {
                                        EldeTro.CLogger.LogErr("EZCredit.sAltPrn_EZCreditSlip", exp);
                                    }
                                }
                            }
                            for (int i = 0; i < lstTenders.Count; i++)
                            {
                                CInvoiceTenderLine oTender = lstTenders[i];
                                // Tenders cleared by EMV print no slip here.
                                if (!oTender.ClearedByEmv)
                                {
                                    var sCardPrint = oTender.sSlipXml;
                                    if (sCardPrint.Length > 0)
                                    {
                                        if (posPrinter)
                                        {
                                            User.PosPrint_CCSlip(sCardPrint);
                                        }
                                        else
                                        {
                                            if (sDefPrinter.Length > 1)
                                            {
                                                int iNarrowDisplayWidth = 0;
                                                try
                                                {
                                                    iNarrowDisplayWidth = Convert.ToInt32(Data.GetParam("iNarrowDisplayWidth"));
                                                }
                                                catch
                                                {
                                                }
                                                // When printing to the alternate printer, the slip
                                                // XML gets a narrow-display flag and width right
                                                // after its <NewDataSet> tag. A missing, unparsable
                                                // or zero iNarrowDisplayWidth gives 150, so the tag
                                                // becomes
                                                // <NewDataSet><bNarrowDisplay>1</bNarrowDisplay><iNarrowDisplayWidth>150</iNarrowDisplayWidth>.
                                                if (iNarrowDisplayWidth == 0) iNarrowDisplayWidth = 150;
                                                sCardPrint = sCardPrint.Replace("<NewDataSet>", "<NewDataSet><bNarrowDisplay>1</bNarrowDisplay><iNarrowDisplayWidth>" + iNarrowDisplayWidth + "</iNarrowDisplayWidth>");
                                            }
                                            User.ShowSlip(sCardPrint, sDefPrinter);
                                        }
                                        if (sDefPrinter.Length > 1 && !posPrinter)
                                        {
                                            string sMsg = Data.Translate("DefaultPrinter", User.Lang);
                                            Echo = new BEntity.UserEcho
                                            {
                                                Buttons = (byte)((byte)EldeTro.VbMsgBoxStyle.OkOnly),
                                                Error = (short)(0),
                                                Icon = (byte)((byte)EldeTro.VbMsgBoxStyle.Information),
                                                Msg = sMsg,
                                            };
                                            User.Confirm(sMsg, (byte)((byte)EldeTro.VbMsgBoxStyle.OkOnly), (byte)((byte)EldeTro.VbMsgBoxStyle.Information));
                                            User.SetDefalutPrinter(sAltPrn_EZCreditSlip);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (InvoiceException exp)
                    {
                        throw exp;
                    }
                    catch (Exception exp)
                    {
                        EldeTro.CLogger.LogErr("frmInvoice.Print Credit Card Slips:", exp);
                        // Slip-printing errors are logged and recorded only in bPrintSuccess for
                        // the final summary log; they do not fail the document.
                        bPrintSuccess = false;
                    }
                }

                if ((bStatus) && (bStatus_UpdMarks))
                {
                    try
                    {

                        // The slip type follows the form type: InvoiceReciept, Invoice, Reciept
                        // and RefundInvoice have their own slip type, and every other type prints
                        // as Invoice.
                        EldeTro.ePrnSlipType_t ePrnSlipType = EldeTro.ePrnSlipType_t.Invoice;
                        switch (User.InvoiceType)
                        {

                            case EldeTro.eInvoiceType_t.InvoiceReciept:
                                ePrnSlipType = EldeTro.ePrnSlipType_t.InvoiceReceipt;
                                break;
                            case EldeTro.eInvoiceType_t.Invoice:
                                ePrnSlipType = EldeTro.ePrnSlipType_t.Invoice;
                                break;
                            case EldeTro.eInvoiceType_t.Reciept:
                                ePrnSlipType = EldeTro.ePrnSlipType_t.Receipt;
                                break;
                            case EldeTro.eInvoiceType_t.RefundInvoice:
                                ePrnSlipType = EldeTro.ePrnSlipType_t.RefundInvoice;
                                break;
                            default:
                                ePrnSlipType = EldeTro.ePrnSlipType_t.Invoice;
                                break;
                        }
                        // With a POS printer that accepts this slip type, the invoice is printed
                        // there and marked printed in its header, and so is the receipt for
                        // Invoice_Plus_Reciept. Failures to mark are only logged.
                        if (User.PosPrinter && User.PosPrint(ePrnSlipType))
                        {
                            Invoice.PosPrinterPrint((EldeTro.CDictionary)(object)User.Dictionary, User.Item, Invoice.iInvoiceInternalKey, (EldeTro.eLang_t)User.Lang);
                            try
                            {
                                Data.Upd_InvoiceHeader_bPrint(User.GGlobalsItemInvoiceItemId, Invoice.iInvoiceInternalKey);
                            }
                            catch (Exception exp)
                            {
                                EldeTro.CLogger.LogErr("CInvoice.OnLine.Service.InvoiceSetPrint ", exp);
                            }
                            if (User.InvoiceType == EldeTro.eInvoiceType_t.Invoice_Plus_Reciept)
                            {
                                Reciept.PosPrinterPrint((EldeTro.CDictionary)(object)User.Dictionary, User.Item, Reciept.iInvoiceInternalKey, (EldeTro.eLang_t)User.Lang);
                                try
                                {
                                    Data.Upd_InvoiceHeader_bPrint(User.GGlobalsItemInvoiceItemId, Reciept.iInvoiceInternalKey);
                                }
                                catch (Exception exp)
                                {
                                    EldeTro.CLogger.LogErr("CInvoice.OnLine.Service.InvoiceSetPrint ", exp);
                                }
                            }
                        }
                        else
                        {
                            // Otherwise the document is printed through User.InvoicePrint.
                            // bInvShowBeforePrint, true when absent, is passed negated. Unless
                            // bInvShowPrintOriginalOnly is "True", a second print follows when the
                            // stored header now has bPrint = 1, and a saved receipt is printed
                            // alongside each time.
                            bool bShowBeforePrint = true;
                            string sShowBeforePrint = Data.GetParam("bInvShowBeforePrint");
                            if (sShowBeforePrint != null)
                            {
                                bShowBeforePrint = sShowBeforePrint == true.ToString();
                            }
                            bool bIsDup = true;
                            User.InvoicePrint(Invoice, !bShowBeforePrint, bIsDup, 0);
                            if (User.InvoiceType == EldeTro.eInvoiceType_t.Invoice_Plus_Reciept && Reciept.iInvoiceInternalKey != 0)
                            {
                                User.InvoicePrint(Reciept, !bShowBeforePrint, bIsDup, 0);
                            }
                            if (!(Data.GetParam("bInvShowPrintOriginalOnly") == true.ToString()))
                            {
                                DataView dv;
                                dv = Data.dsInvoiceHeader(User.GGlobalsItemInvoiceItemId, Invoice.iInvoiceInternalKey).Tables[0].DefaultView;
                                dv.RowFilter = "bPrint = 1";
                                if (dv.Count > 0)
                                {
                                    User.InvoicePrint(Invoice, !bShowBeforePrint, bIsDup, 500);
                                    if (User.InvoiceType == EldeTro.eInvoiceType_t.Invoice_Plus_Reciept && Reciept.iInvoiceInternalKey != 0)
                                    {
                                        User.InvoicePrint(Reciept, !bShowBeforePrint, bIsDup, 0);
                                    }
                                }
                            }
                            bPrint = true;
                        }
                    }
                    catch (Exception exp)
                    {
                        bPrint = false;
                        EldeTro.CLogger.LogErr("frmInvoice.Update.Print Failed!", exp);
                    }
                }
                else
                {
                    // On failure, the log distinguishes a document that received a key but failed
                    // a later step from one that was never inserted.
                    if (User.RetVal_InvoiceInternalKey > 0)
                    {
                        EldeTro.CLogger.LogErr("frmInvoice, Invoice Updated but Replicate Failed!");
                    }
                    else
                    {
                        EldeTro.CLogger.LogErr("frmInvoice, Insert into DB return False!");
                    }
                }
            }
            catch (InvoiceException exp)
            {
                throw exp;
            }
            catch (Exception exp)
            {
                EldeTro.CLogger.LogErr("frmInvoice.Print Original", exp);
            }

            User.DefaultCursor();

            // The dialog is closed, or User.Ok is called, whenever the document exists, even if a
            // later step failed. In that case message 472 is shown first and each step's flag is
            // logged. A document that was never created keeps the dialog open.
            if (bStatus || User.InvoiceCreatedSuccess)
            {
                if (bStatus == false && User.InvoiceCreatedSuccess == true)
                {
                    EldeTro.CLogger.LogErr("frmInvoice.Update.SomeErrs" +
                        " ~_bInvoiceCreatedSuccess: " + User.InvoiceCreatedSuccess +
                        " ~bStatus_UpdLocalTbls: " + bStatus_UpdLocalTbls +
                        " ~bInvUpdCheck: " + bInvUpdCheck +
                        " ~bStatus_CCSlipPrint: " + bPrintSuccess +
                        " ~bStatus_Print: " + bPrint);
                    Echo = new BEntity.UserEcho
                    {
                        Buttons = (byte)EldeTro.VbMsgBoxStyle.OkOnly,
                        Error = 472,
                        Icon = (byte)EldeTro.VbMsgBoxStyle.Critical,
                    };
                    User.Confirm(472, (byte)EldeTro.VbMsgBoxStyle.OkOnly, (byte)EldeTro.VbMsgBoxStyle.Critical);
                }
                if (User.IsDialog)
                {
                    User.Ok();
                }
                else
                {
                    User.CloseDlg();
                    User.OnReplBroughtData();
                }
            }

            User.DefaultCursor();
        }

        /// <summary>
        /// Writes the join lines collected by FillByForm, filling the new document's key into the
        /// side each case leaves empty. For Invoice_Plus_Reciept it also saves the receipt online
        /// and joins it to the invoice, and for a credit based on an existing invoice it then calls
        /// UpdAfterInvoiceCanceled on that invoice. The type cases are tried in order, so a Reciept
        /// never uses the Delivery list. Exceptions other than InvoiceException yield false.
        /// </summary>
        private bool InsInvoiceJoin(IList<BCInvJoinLine> lstJoinLines)
        {
            bool bStatus = true;
            try
            {
                BCInvJoinLine oInvJoinLine;
                if (User.InvoiceType == EldeTro.eInvoiceType_t.InvoiceCredit)
                {
                    for (int iLineJoinLine = 0; bStatus && iLineJoinLine < lstJoinLines.Count; iLineJoinLine++)
                    {
                        oInvJoinLine = lstJoinLines[iLineJoinLine];
                        // A credit with no base invoice becomes the base itself; otherwise the new
                        // credit fills the dependent side of each line.
                        if (User.InvoiceCreditBasedOn == 0)
                        {
                            oInvJoinLine.iBaseInvInternalKey = Invoice.iInvoiceInternalKey;
                        }
                        else
                        {
                            oInvJoinLine.iInvInternalKey = Invoice.iInvoiceInternalKey;
                        }
                        bStatus = oInvJoinLine.Insert();
                    }
                }
                else if (User.InvoiceType == EldeTro.eInvoiceType_t.ServiceInvoiceCredit)
                {
                    for (int iLineJoinLine = 0; bStatus && iLineJoinLine < lstJoinLines.Count; iLineJoinLine++)
                    {
                        oInvJoinLine = lstJoinLines[iLineJoinLine];
                        if (User.ServiceInvoiceBasedOn == 0)
                        {
                            oInvJoinLine.iBaseInvInternalKey = Invoice.iInvoiceInternalKey;
                        }
                        else
                        {
                            oInvJoinLine.iInvInternalKey = Invoice.iInvoiceInternalKey;
                        }
                        bStatus = oInvJoinLine.Insert();
                    }
                }
                else if (User.InvoiceType == EldeTro.eInvoiceType_t.Reciept)
                {
                    for (int iLineJoinLine = 0; bStatus && iLineJoinLine < lstJoinLines.Count; iLineJoinLine++)
                    {
                        oInvJoinLine = lstJoinLines[iLineJoinLine];
                        // Receipt lines built for closed invoices lack the receipt key and get it
                        // here. Lines that already carry both keys are inserted unchanged.
                        if (oInvJoinLine.iInvInternalKey == 0)
                        {
                            oInvJoinLine.iInvInternalKey = Invoice.iInvoiceInternalKey;
                            bStatus = oInvJoinLine.Insert();
                        }
                        else if (oInvJoinLine.iBaseInvInternalKey == 0)
                        {
                            oInvJoinLine.iBaseInvInternalKey = Invoice.iInvoiceInternalKey;
                            bStatus = oInvJoinLine.Insert();
                        }
                        else
                        {
                            bStatus = oInvJoinLine.Insert();
                        }
                    }
                }
                else if (User.ServiceInvoiceBasedOn > 0)
                {
                    // Documents based on a service invoice fill the dependent side of each
                    // collected line.
                    for (int iLineJoinLine = 0; bStatus && iLineJoinLine < lstJoinLines.Count; iLineJoinLine++)
                    {
                        oInvJoinLine = lstJoinLines[iLineJoinLine];
                        oInvJoinLine.iInvInternalKey = Invoice.iInvoiceInternalKey;
                        bStatus = oInvJoinLine.Insert();
                    }
                }
                else if (Delivery != null)
                {
                    // Each delivery document becomes the base of a new join line whose dependent
                    // side is the new document.
                    for (int iLineJoinLine = 0; iLineJoinLine < Delivery.Count; iLineJoinLine++)
                    {
                        if (User.IsOnLine)
                        {
                            oInvJoinLine = new CInvJoinLine_OnLine(Data, User.GGlobalsItemInvoiceItemId);
                        }
                        else
                        {
                            oInvJoinLine = new CInvJoinLine_OffLine(Data, User.GGlobalsItemInvoiceItemId);
                        }
                        oInvJoinLine.iBaseInvInternalKey = Delivery[iLineJoinLine].iInvoiceInternalKey;
                        oInvJoinLine.iInvInternalKey = Invoice.iInvoiceInternalKey;
                        bStatus = oInvJoinLine.Insert();
                    }
                }
                else
                {
                    // In the default case the new document is the base of every collected line.
                    for (int iLineJoinLine = 0; bStatus && iLineJoinLine < lstJoinLines.Count; iLineJoinLine++)
                    {
                        oInvJoinLine = lstJoinLines[iLineJoinLine];
                        oInvJoinLine.iBaseInvInternalKey = Invoice.iInvoiceInternalKey;
                        bStatus = oInvJoinLine.Insert();
                    }
                }
                if (User.InvoiceType == EldeTro.eInvoiceType_t.Invoice_Plus_Reciept)
                {
                    // The receipt of an Invoice_Plus_Reciept is sent to the server only online and
                    // only when its amount is nonzero. The invoice-to-receipt join below is
                    // skipped while the receipt's key is still 0.
                    if ((Reciept.cAmount != Decimal.Zero) && User.IsOnLine)
                    {
                        Int32 iLoginId;
                        DataSet dsInvoice;
                        iLoginId = 1;
                        dsInvoice = Reciept.DBInsert(User.Item, User.Clerk, iLoginId);
                        bStatus = (dsInvoice != null) && (dsInvoice.Tables.Count > 0);
                        if (bStatus)
                        {
                            Int32 iSubResult;
                            string sTableName = "";
                            System.Data.DataTable dtData;

                            // The server returns tables in pairs: an even index holds the target
                            // table name in its first cell, and the next odd index holds that
                            // table's rows. Tables [InvoiceHeader name, header rows, X name, X
                            // rows] write the header, capturing the receipt key from it, and then
                            // X into local tables. The loop stops at the first failing write.
                            for (int iLineIndex = 0; bStatus && iLineIndex < dsInvoice.Tables.Count; iLineIndex++)
                            {
                                Math.DivRem(iLineIndex, 2, out iSubResult);
                                if (iSubResult == 0)
                                {
                                    sTableName = dsInvoice.Tables[iLineIndex].Rows[0][0].ToString();
                                }
                                else
                                {
                                    dtData = dsInvoice.Tables[iLineIndex];
                                    if (sTableName == "InvoiceHeader")
                                    {
                                        Reciept.iInvoiceInternalKey = Convert.ToInt32(dtData.Rows[0]["iInvoiceInternalKey"]);
                                    }
                                    bStatus = User.InsUpdLocalTbl(sTableName, dtData);
                                }
                            }
                            if (!bStatus)
                            {
                                string sMsg = Data.Msg(12, User.Lang);
                                sMsg += "\nInvoice Created on Server";
                                Echo = new BEntity.UserEcho
                                {
                                    Buttons = (byte)((byte)EldeTro.VbMsgBoxStyle.OkOnly),
                                    Msg = sMsg,
                                    Icon = (byte)((byte)EldeTro.VbMsgBoxStyle.Exclamation),
                                };
                                User.Confirm(sMsg, (byte)((byte)EldeTro.VbMsgBoxStyle.OkOnly), (byte)((byte)EldeTro.VbMsgBoxStyle.Exclamation));
                            }
                        }
                        else
                        {
                            Echo = new BEntity.UserEcho
                            {
                                Buttons = (byte)((byte)EldeTro.VbMsgBoxStyle.OkOnly),
                                Error = (short)(12),
                                Icon = (byte)((byte)EldeTro.VbMsgBoxStyle.Exclamation),
                            };
                            User.Confirm(12, (byte)((byte)EldeTro.VbMsgBoxStyle.OkOnly), (byte)((byte)EldeTro.VbMsgBoxStyle.Exclamation));
                        }
                    }
                    if (bStatus)
                    {
                        if (User.IsOnLine)
                        {
                            oInvJoinLine = new CInvJoinLine_OnLine(Data, User.GGlobalsItemInvoiceItemId);
                        }
                        else
                        {
                            oInvJoinLine = new CInvJoinLine_OffLine(Data, User.GGlobalsItemInvoiceItemId);
                        }
                        oInvJoinLine.iBaseInvInternalKey = Invoice.iInvoiceInternalKey;
                        oInvJoinLine.iInvInternalKey = Reciept.iInvoiceInternalKey;
                        if (Reciept.iInvoiceInternalKey != 0)
                        {
                            bStatus = oInvJoinLine.Insert();
                        }
                        // Earlier active receipts are joined to the invoice too. The same join
                        // object is reused, with only its dependent key changed before each
                        // insert.
                        if (User.HasPrevReciepts)
                        {
                            var reciepts = User.Reciepts;
                            for (int i = 0; i < reciepts.Count; i++)
                            {
                                if (reciepts[i].Active)
                                {
                                    oInvJoinLine.iInvInternalKey = PrevReciepts[i].iInvoiceInternalKey;
                                    bStatus = oInvJoinLine.Insert();
                                }
                            }
                        }
                    }
                }
                // A credit based on an existing invoice finally updates that base invoice, and the
                // result replaces bStatus.
                if (User.InvoiceCreditBasedOn > 0)
                {
                    BCInvoiceJoin obj;
                    if (User.IsOnLine)
                    {
                        obj = new CInvoiceJoin_OnLine(Data, User.GGlobalsItemInvoiceItemId);
                    }
                    else
                    {
                        obj = new CInvoiceJoin_OffLine(Data, User.GGlobalsItemInvoiceItemId);
                    }
                    bStatus = obj.UpdAfterInvoiceCanceled(User.GGlobalsItemInvoiceItemId, User.InvoiceCreditBasedOn);
                }
            }
            catch (InvoiceException exp)
            {
                throw exp;
            }
            catch (Exception)
            {
                bStatus = false;
            }
            return bStatus;
        }

        /// <summary>
        /// Runs the order rate update for InvoiceReciept, for Invoice when User.RecieptsOnly is
        /// false, and for Reciept when it is true. It is skipped when bNotUpdOrderExchRateOnInvoice
        /// reads "True". Errors from the update are logged and the method still returns true.
        /// </summary>
        private bool Upd_Orders_cExchangeRate()
        {
            var bStatus = true;
            try
            {
                if (User.InvoiceType == EldeTro.eInvoiceType_t.InvoiceReciept || ((!User.RecieptsOnly && User.InvoiceType == EldeTro.eInvoiceType_t.Invoice) || (User.RecieptsOnly && User.InvoiceType == EldeTro.eInvoiceType_t.Reciept)))
                {
                    bool bUpdate = true;
                    try
                    {
                        bUpdate = Data.GetParam(User.GGlobalsItemInvoiceItemId, "bNotUpdOrderExchRateOnInvoice") != true.ToString();
                    }
                    catch
                    {
                    }
                    if (bUpdate)
                    {
                        try
                        {
                            Update_Order_cExchangeRate(Invoice);
                        }
                        catch (Exception e)
                        {
                            EldeTro.CLogger.LogErr("frmInvoice.btUpdate.Update_Order_cExchangeRate", e);
                        }
                    }
                }
            }
            catch (Exception)
            {
                bStatus = false;
            }
            return bStatus;
        }
        /// <summary>
        /// Writes the document's foreign-currency exchange rate onto each reservation order its
        /// lines come from, once per order and currency. When the document has no lines, each
        /// foreign tender writes its rate onto the global order instead.
        /// </summary>
        private void Update_Order_cExchangeRate(BCInvoiceBase Invoice)
        {
            try
            {
                //uniq combination
                string sUniqueCombination = ";";
                Int32 iOrderId;
                Int16 iCurrency;
                Decimal cExchangeRate;
                for (int i = 0; i < Invoice.lstInvoiceLines.Count; i++)
                {
                    CInvoiceLine oInvoiceLine = Invoice.lstInvoiceLines[i];
                    if (oInvoiceLine.eTaxBaseDocType == EldeTro.eTaxBaseDocType_t.Reservation)
                    {
                        iOrderId = oInvoiceLine.iBaseDocId;
                    }
                    else
                    {
                        iOrderId = 0;
                    }
                    if (oInvoiceLine.bInclude && iOrderId > 0)
                    {
                        iCurrency = oInvoiceLine.iCurrency;
                        cExchangeRate = oInvoiceLine.cExchangeRate;
                        // A line priced in local currency but carrying a rate other than 1 takes
                        // its currency from the order header, or stays local when that lookup
                        // throws.
                        if (iCurrency == User.CountryCurrency && oInvoiceLine.cExchangeRate != Decimal.One)
                        {
                            try
                            {
                                iCurrency = Data.ResHeader(oInvoiceLine.iResItemId, iOrderId, 0).iCurrency;
                            }
                            catch
                            {
                                iCurrency = User.CountryCurrency;
                            }
                        }
                        // Only a foreign currency with a rate other than 1 is written. The string
                        // remembers order-currency pairs already written: after order 15 in
                        // currency 2 it reads ";15-2;", so a later line for the same pair is
                        // skipped.
                        if (iCurrency != User.CountryCurrency && cExchangeRate != Decimal.One)
                        {
                            if (sUniqueCombination.IndexOf(iOrderId.ToString() + "-" + iCurrency.ToString()) < 0)
                            {
                                bool bStatus;
                                bStatus = Data.UpdateOrder_ExchangeRate(oInvoiceLine.iResItemId, iOrderId, iCurrency, cExchangeRate);
                                EldeTro.CLogger.LogErr(string.Format("UpdReservation_cExchangeRate iResItemId={0}, liCurrency={1}, lcExchangeRate={2}, bStatus = {3}",
                                    oInvoiceLine.iResItemId, iCurrency, cExchangeRate, bStatus));
                                sUniqueCombination = sUniqueCombination + iOrderId.ToString() + "-" + iCurrency.ToString() + ";";
                            }
                        }
                    }
                }
                // Documents without lines update the global order from each foreign tender, with
                // no duplicate check.
                if (Invoice.lstInvoiceLines.Count == 0)
                {
                    for (int i = 0; i < Invoice.lstTenderLines.Count; i++)
                    {
                        CInvoiceTenderLine oTenderLine = Invoice.lstTenderLines[i];
                        iCurrency = oTenderLine.iCurrency;
                        cExchangeRate = oTenderLine.cExchangeRate;
                        iOrderId = User.GGlobalsOrderId;
                        if (iCurrency != User.CountryCurrency && cExchangeRate != Decimal.One)
                        {
                            bool bStatus = Data.UpdateOrder_ExchangeRate(Invoice.iResItemId, iOrderId, iCurrency, cExchangeRate);
                            EldeTro.CLogger.LogErr(string.Format("UpdReservation_cExchangeRate iResItemId={0}, liCurrency={1}, lcExchangeRate={2}, bStatus = {3}",
                                 Invoice.iResItemId, iCurrency, cExchangeRate, bStatus));
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                EldeTro.CLogger.LogErr("Update_Order_cExchangeRate", exp);
            }
        }

        /// <summary>
        /// Marks each distinct reservation order that the included lines come from as dirty in
        /// User.Cache, along with its reservation lines. The managed additions entry is marked from
        /// the order as read back from the cache after marking. A document with no lines marks the
        /// global order and its lines instead.
        /// </summary>
        private void MarkDirty_Orders(BCInvoiceBase Invoice)
        {
            List<int> lstOrders = new List<int>();
            int iOrderId;
            for (int i = 0; i < Invoice.lstInvoiceLines.Count; i++)
            {
                CInvoiceLine oInvoiceLine = Invoice.lstInvoiceLines[i];
                if (oInvoiceLine.eTaxBaseDocType == EldeTro.eTaxBaseDocType_t.Reservation)
                {
                    iOrderId = oInvoiceLine.iBaseDocId;
                }
                else
                {
                    iOrderId = 0;
                }
                if (oInvoiceLine.bInclude && iOrderId > 0)
                {
                    if (!lstOrders.Contains(iOrderId))
                    {
                        User.Cache.Orders.MarkDirty(oInvoiceLine.iResItemId, iOrderId, 0, Convert.ToDateTime("2001-01-01"));
                        User.Cache.ResLines.MarkDirty(oInvoiceLine.iResItemId, iOrderId, 0);
                        var ord = User.Cache.Orders.Get(oInvoiceLine.iResItemId, iOrderId, 0);
                        User.Cache.AddsMnged.MarkDirty_Orders(oInvoiceLine.iResItemId, iOrderId, 0, ord.dtStart, ord.iStatus, ord.iClientId, ord.bPaid, ord.iRoomStatus, ord.iFlag, ord.iAgentId);
                        lstOrders.Add(iOrderId);
                    }
                }
            }
            if (Invoice.lstInvoiceLines.Count == 0)
            {
                if (!lstOrders.Contains(User.GGlobalsOrderId))
                {
                    User.Cache.Orders.MarkDirty(Invoice.iResItemId, User.GGlobalsOrderId, 0, Convert.ToDateTime("2001-01-01"));
                    User.Cache.ResLines.MarkDirty(Invoice.iResItemId, User.GGlobalsOrderId, 0);
                    lstOrders.Add(User.GGlobalsOrderId);
                }
            }
        }
        #endregion
    }
}
