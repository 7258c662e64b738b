/*
 * Reacts to a changed field in the invoice page hosted in webBrowser1. The field id is split on
 * ';' into a kind and row or column indexes, and the kind picks one branch. The invoice-type
 * branch reshapes the whole page for the selected document type. It shows or hides date, tender,
 * line, discount and previous-receipt areas, and keeps removed markup in _InvoiceTenderArea,
 * _InvoiceArea_0 and _InvoiceArea_1 so a later change can put it back. The other branches handle
 * one tender row (payment method, card lookup, vouchers, installments, currency conversion) or one
 * invoice line (item choice), and several end by calling OnBlur so totals are computed again. Any
 * exception is logged, and the steps left in the current branch are skipped.
 */
using System;
using System.Windows.Forms;
using EldeTro;
using GalvaRix.Invoice;
using EZdb;
using GalvaRix;
using GalvaRix.CreditCard;
using System.Data;
using EZInvoice.MyClasses;
using System.Collections.Generic;

using System.Linq;

namespace EZInvoice
{
	public partial class frmInvoice : System.Windows.Forms.Form, GalvaRix.Invoice.InvoiceUser
	{
		public void ddl_Change(string sId)
		{
			_Token.MarkSystemClicked();

			try
			{			
				System.Windows.Forms.HtmlElement ele, ele2;

				// Example ids: "tbs;3;2" gives ["tbs","3","2"] (kind, column, row) and
				// "TenderId;1" gives ["TenderId","1"] (kind, row). "ddlInvoiceType" has no ';', so
				// it is matched on the whole id just below.
				string[] sTypes = sId.Split(Convert.ToChar(";"));

				// The type the last type change left on the page (the select already holds the new
				// one), so the code further down can tell when the user leaves Receipt and the
				// invoice line handlers must be attached again.
				EldeTro.eInvoiceType_t invoiceType_last = _eInvoiceType_last;
				
				if(sId == "ddlInvoiceType")
				{
					ele = webBrowser1.Document.GetElementById("ddlInvoiceType");

					// Every test in this branch reads _eInvoiceType; this method never assigns it.
					// When the prompt result is anything other than OK, the select is set back to
					// Invoice_Plus_Reciept.
					if(_bHasPrevReciepts && _eInvoiceType == EldeTro.eInvoiceType_t.InvoiceReciept
						&& CalvoNix.CMsg.Show(_Token,_mdb.Msg(1149, _Token.eLang) , MessageBoxButtons.OK, MessageBoxIcon.Asterisk) != DialogResult.OK)
					{
						ele.SetAttribute("value", ((int)EldeTro.eInvoiceType_t.Invoice_Plus_Reciept).ToString());
					}
					// This is set only after invoiceType_last has taken the old value, so the
					// check further down still compares with the type that was on the page before
					// this change.
					_eInvoiceType_last = _eInvoiceType;

					// The value-date area appears only for these five types, and it is reset to
					// today's short date each time one of them is selected.
					if(_eInvoiceType == EldeTro.eInvoiceType_t.Reciept ||_eInvoiceType == EldeTro.eInvoiceType_t.Invoice
						|| _eInvoiceType == EldeTro.eInvoiceType_t.InvoiceCredit || _eInvoiceType == EldeTro.eInvoiceType_t.Invoice_Plus_Reciept
						|| _eInvoiceType == EldeTro.eInvoiceType_t.BankCardTransaction)
					{
						webBrowser1.Document.InvokeScript("Show" , new string[] { "dtValueArea" });
						ele = webBrowser1.Document.GetElementById("tbsdtValue");
						ele.SetAttribute("value", DateTime.Now.ToShortDateString());
					}
					else
						webBrowser1.Document.InvokeScript("Hide" , new string[] { "dtValueArea" });

					// The payment-date area is shown only for Invoice and Invoice_Plus_Reciept,
					// and it is likewise reset to today.
					if(_eInvoiceType == EldeTro.eInvoiceType_t.Invoice || _eInvoiceType == EldeTro.eInvoiceType_t.Invoice_Plus_Reciept)
					{
						webBrowser1.Document.InvokeScript("Show" , new string[] { "dtPaymentArea" });
						ele = webBrowser1.Document.GetElementById("tbsdtPayment");
						ele.SetAttribute("value", DateTime.Now.ToShortDateString());
					}
					else
						webBrowser1.Document.InvokeScript("Hide" , new string[] { "dtPaymentArea" });

					// The remark is kept for the five invoice-like types listed here and cleared
					// for all other types.
					if(_eInvoiceType != EldeTro.eInvoiceType_t.Invoice &&_eInvoiceType != EldeTro.eInvoiceType_t.InvoiceReciept
						&& _eInvoiceType != EldeTro.eInvoiceType_t.Invoice_Plus_Reciept && _eInvoiceType != EldeTro.eInvoiceType_t.InvoiceCredit
						&& _eInvoiceType != EldeTro.eInvoiceType_t.CreditCardConfirmation)
					{

						ele = webBrowser1.Document.GetElementById("tbsRemark");
						ele.SetAttribute("value","");						
					}

					// The tender area is needed for receipt-like types, for card types, and for
					// InvoiceCredit only while its show-tender checkbox reports checked as "True"
					// (the text of true.ToString()).
					if(_eInvoiceType == EldeTro.eInvoiceType_t.InvoiceReciept  || _eInvoiceType == EldeTro.eInvoiceType_t.Reciept || _eInvoiceType == EldeTro.eInvoiceType_t.RecieptCredit || _eInvoiceType == EldeTro.eInvoiceType_t.Invoice_Plus_Reciept
						|| (_eInvoiceType == EldeTro.eInvoiceType_t.InvoiceCredit  && webBrowser1.Document.GetElementById("bInvoiceCreadit_ShowTenderArea").GetAttribute("checked") == (true).ToString())
						|| (_eInvoiceType == EldeTro.eInvoiceType_t.BankCardTransaction || _eInvoiceType == EldeTro.eInvoiceType_t.CreditCardConfirmation))
					{
						ele = webBrowser1.Document.GetElementById("InvoiceTenderArea");

						// A null InnerHtml is taken to mean the area was emptied by the else
						// branch below, so the cached markup is put back first.
						if(ele.InnerHtml == null)
						{
							ele.InnerHtml = _InvoiceTenderArea;
							ddl_Change("ddliCurrency");
						}						

						// Handlers on row 0 of the tender area are detached and attached again
						// every time this branch runs.
						ele = webBrowser1.Document.GetElementById("TendercPrice;0");
						// Removing each handler before adding it keeps one copy attached. Without
						// the removal, every pass through this branch would add another copy, and
						// the handler would then run once per pass.
						ele.KeyPress -= new System.Windows.Forms.HtmlElementEventHandler(this.e_KeyPress);
						ele.LostFocus -= new System.Windows.Forms.HtmlElementEventHandler(this.e_LostFocus);
						ele.GotFocus -= new System.Windows.Forms.HtmlElementEventHandler(this.e_GotFocus);

						ele = webBrowser1.Document.GetElementById("ddliTenderCurrency;0");
						ele.Click -= new System.Windows.Forms.HtmlElementEventHandler(this.e_Click);

						ele = webBrowser1.Document.GetElementById("TenderId;0");
						ele.Click -= new System.Windows.Forms.HtmlElementEventHandler(this.e_Click);
						ele.Click += new System.Windows.Forms.HtmlElementEventHandler(this.e_Click);

						
						ele = webBrowser1.Document.GetElementById("TendercPrice;0");						
						ele.KeyPress += new System.Windows.Forms.HtmlElementEventHandler(this.e_KeyPress);						
						ele.LostFocus += new System.Windows.Forms.HtmlElementEventHandler(this.e_LostFocus);
						ele.GotFocus += new System.Windows.Forms.HtmlElementEventHandler(this.e_GotFocus);

						
						ele = webBrowser1.Document.GetElementById("ddliTenderCurrency;0");						
						ele.Click += new System.Windows.Forms.HtmlElementEventHandler(this.e_Click);

							// A row 0 amount with a non-empty sValidationNumber attribute is kept.
							// Any other amount is cleared, and then OnBlur computes the totals
							// again.
							ele = webBrowser1.Document.GetElementById("TendercPrice;0");
							if(ele.GetAttribute("sValidationNumber").Length == 0)
							{
								ele.SetAttribute("value","");
							}

							OnBlur(ele.Id, "");
					}
					else
					{			
						// Before the tender area is emptied, its markup is saved so the restore
						// step above can bring it back when a tender type is selected again.
						ele = webBrowser1.Document.GetElementById("InvoiceTenderArea");

						if(ele.InnerHtml != null)
							_InvoiceTenderArea = ele.InnerHtml;

						ele.InnerHtml = "";
					}

					// Previous receipts are loaded only after the first run, because
					// bFirstTime_ddlChanged is cleared near the end of this branch.
					if(!bFirstTime_ddlChanged && _eInvoiceType == EldeTro.eInvoiceType_t.Invoice_Plus_Reciept && _bHasPrevReciepts)
						Load_Gui_PrevReciepts();

					ele = webBrowser1.Document.GetElementById("Area_PrevReciepts");
					// Area_PrevReciepts is visible only for Invoice_Plus_Reciept when previous
					// receipts exist.
					webBrowser1.Document.InvokeScript((_eInvoiceType == EldeTro.eInvoiceType_t.Invoice_Plus_Reciept && _bHasPrevReciepts)?"Show":"Hide" , new string[] { ele.Id });

					if(_eInvoiceType == EldeTro.eInvoiceType_t.CreditCardConfirmation)
					{

                        // Credit card confirmation has no invoice lines. Both line areas are saved
                        // into the cache fields, emptied and hidden, and the discount and
                        // previous-receipt areas are hidden too.
                        ele = webBrowser1.Document.GetElementById("InvoiceArea;0");
                        if(ele.InnerHtml != null)
                            _InvoiceArea_0 = ele.InnerHtml;
                        ele.InnerHtml = "";
                        webBrowser1.Document.InvokeScript("Hide", new string[] { ele.Id });

                        ele = webBrowser1.Document.GetElementById("InvoiceArea;1");
                        if(ele.InnerHtml != null)
                            _InvoiceArea_1 = ele.InnerHtml;
                        ele.InnerHtml = "";
                        webBrowser1.Document.InvokeScript("Hide", new string[] { ele.Id });

                        ele = webBrowser1.Document.GetElementById("DiscountArea");
						webBrowser1.Document.InvokeScript("Hide" , new string[] { ele.Id });

						ele = webBrowser1.Document.GetElementById("PrevRecieptsArea");
						if(ele != null)
						{
							webBrowser1.Document.InvokeScript("Hide" , new string[] { ele.Id });
							ele.InnerHtml = "";
						}

					}
					else if(_eInvoiceType == EldeTro.eInvoiceType_t.Reciept || _eInvoiceType == EldeTro.eInvoiceType_t.RecieptCredit || _eInvoiceType == EldeTro.eInvoiceType_t.BankCardTransaction)
					{
						if(_eInvoiceType == EldeTro.eInvoiceType_t.Reciept || _eInvoiceType == EldeTro.eInvoiceType_t.RecieptCredit)
						{
							try
							{
								// cNikuyMasBaMakor is read per invoice item and used as a
								// percentage at the tender price step. Any read or conversion
								// failure makes it 0, and with 0 the option stays hidden.
								_cNikuyMasBaMakor = Convert.ToDecimal(_mdb.GetParam(_GGlobals.Item.iInvoiceItemId, "cNikuyMasBaMakor"));
							}
							catch
							{
								_cNikuyMasBaMakor = 0;
							}

							if(_cNikuyMasBaMakor > 0)
							{
								ele = webBrowser1.Document.GetElementById("divcNikuyMasBaMakor");
								if(ele != null)
								{
									webBrowser1.Document.InvokeScript("Show" , new string[] { ele.Id });

									// When the item parameter reads "True", the checkbox is
									// unchecked and its click handling runs, so the deduction
									// starts switched off.
									if(_mdb.GetParam(_GGlobals.Item.iInvoiceItemId, "bDefaultNoNikuyMasBaMakor") == (true).ToString())
									{
										ele2 = webBrowser1.Document.GetElementById("bNikuyMasBaMakor");
										ele2.SetAttribute("checked", "");
										bt_Click(ele2.Id);
									}
								}
							}
						}
						// Mode 1 is the default, with no open invoices chosen. ShowOptions can
						// return 2, which leads to choosing open invoices of the client. The mode
						// also gates the detailed-receipt path further down.
						int iNoPrevRecieptMode = 1;
						if(_eInvoiceType == EldeTro.eInvoiceType_t.Reciept && !_bNeedMakeReciept)
						{
							// When _bFalseAlarm is set, no prompt appears and the mode stays 1.
							if(!_bFalseAlarm)
								iNoPrevRecieptMode = CalvoNix.CMsg.ShowOptions(this, _Token, _mdb.Msg(149, _Token.eLang), _mdb.Msg(150, _Token.eLang));
							
							// The closing-invoice state is reset before any choice is made, so a
							// cancelled or empty selection leaves nothing selected.
							_bRecieptClosingInvoices = false;
							_cRecieptClosingInvoices = 0;
							_lstRecieptClosingInvoices?.Clear();

							if(iNoPrevRecieptMode == 2)
							{
								// With no client yet, OnEnter_Click on the name field is tried
								// first. The client id is then checked again, so the dialog opens
								// only if a client was set.
								if(_GGlobals.iClientId == 0)
								{
									OnEnter_Click("tbsUserFullName");
								}

								if(_GGlobals.iClientId > 0)
								{

									InvoiceSelection dlg = new InvoiceSelection(_Token, _mdb, _GGlobals.Item, _Params.iHPIndex, _GGlobals.iClientId, eDlgInvoiceSelection_t.OpenInvoices);
									
									dlg.ShowDialog(this);

									if(dlg.DialogResult == DialogResult.OK)
									{
										_lstRecieptClosingInvoices = dlg.lstInoices;

										if(_lstRecieptClosingInvoices != null && _lstRecieptClosingInvoices.Count > 0)
										{
											_bRecieptClosingInvoices = true;
											_cRecieptClosingInvoices = 0;
											string sRemark = _Token.Dictionary.Translate("Payment") + " " + _Token.Dictionary.Translate("Invoice");

											// The loop sums the chosen amounts and appends each
											// invoice's iInvoiceId. Example: ids 101 and 102 give
											// "<Payment> <Invoice>101;102", with no separator
											// before the first id.
											for(int i = 0; i < _lstRecieptClosingInvoices.Count; i++)
											{
												_cRecieptClosingInvoices += ((GarbeZa.CInvoice)_lstRecieptClosingInvoices[i]).cAmount;

												string sSql = "select iInvoiceId from InvoiceHeader where iItemId = " + _GGlobals.Item.iInvoiceItemId.ToString() + " and iInvoiceInternalKey = " + ((GarbeZa.CInvoice)_lstRecieptClosingInvoices[i]).iInvoiceInternalKey.ToString();
												int iInvoiceId = Convert.ToInt32(_mdb.ExecuteScaler(sSql));

												sRemark += ((i > 0 ? ";" : "") + iInvoiceId.ToString());
											}

											ele = webBrowser1.Document.GetElementById("tbsRemark");
											ele.SetAttribute("value", sRemark);

											ele = webBrowser1.Document.GetElementById("TendercPrice;0");

											if(ele != null)
											{
												ele2 = webBrowser1.Document.GetElementById("ddliTenderCurrency;0");
												int iCurrencyId = Convert.ToInt32(ele2.GetAttribute("value"));

												ele = webBrowser1.Document.GetElementById("TendercPrice;0");

												// The starting price is the total of the chosen
												// invoices. If the user accepts, the amounts of
												// previous open receipts are subtracted from it.
												decimal cPrice = _cRecieptClosingInvoices;

												if(_lstPrevReciepts != null && _lstPrevReciepts.Count > 0 && CalvoNix.CMsg.Show(_Token, _mdb.Msg(1143, _Token.eLang) , MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.OK)
												{
													_bTakeInAccountPrevOpenReciepts = true;
													for(int i = 0; i < _lstPrevReciepts.Count; i++)
													{
														cPrice -= ((GalvaRix.Invoice.CPrevReciept)_lstPrevReciepts[i]).cAmount;
													}
												}

												// The withholding percentage is deducted here.
												// Example: 1000 with cNikuyMasBaMakor 5 gives 1000 -
												// 50 = 950.00. Dividing by 1 leaves the value
												// unchanged.
												if(_cNikuyMasBaMakor > 0)
													ele.SetAttribute("value", ((cPrice - (cPrice * _cNikuyMasBaMakor / 100)) / 1).ToString("N2"));
												else
													ele.SetAttribute("value", (cPrice / 1).ToString("N2"));
												

												// The name attribute records the currency of the
												// amount. The tender-currency branch reads it back
												// as the previous currency when it converts.
												ele.SetAttribute("name", iCurrencyId.ToString());
												OnBlur("TendercPrice;0", "");
											}
										}
									}
								}
							}
						}

						// This is the detailed-receipt path. It needs mix mode or print-details,
						// no open-invoice choice (mode 1), an order, and a type other than
						// BankCardTransaction. Because it requires mode 1, it never overwrites the
						// remark built from chosen invoices.
						if((_Params.bRecieptsMixMode || _Params.bPrintRecieptDetails) && iNoPrevRecieptMode == 1 && _GGlobals.iOrderId != 0 && _eInvoiceType != EldeTro.eInvoiceType_t.BankCardTransaction)
						{
								// The cached line markup is put back, and the VAT label is rebuilt
								// from it. Example: "VAT 17%" when both rates are equal, otherwise
								// "VAT 17%(rooms 0%)".
								ele = webBrowser1.Document.GetElementById("InvoiceArea;0");
								ele.InnerHtml = _InvoiceArea_0;

								ele = webBrowser1.Document.GetElementById("InvoiceArea;1");
								ele.InnerHtml = _InvoiceArea_1;

								ele = webBrowser1.Document.GetElementById("lblsAdvancePayment");

								string s = "";

								if(_cVat == _cVatRooms)
									s = ((EldeTro.BCDictionary)_Token.Dictionary).Translate("VAT", _Token.eLang) + " " + _cVat.ToString() + "%";
								else
									s = ((EldeTro.BCDictionary)_Token.Dictionary).Translate("VAT", _Token.eLang) + " " + _cVat.ToString() + "%(" + ((EldeTro.BCDictionary)_Token.Dictionary).Translate("rooms", _Token.eLang) + " " + _cVatRooms.ToString() + "%)";

								ele.InnerText = s;

								ele = webBrowser1.Document.GetElementById("ddliItemInternalKey;0");

								// The first option has value "0". Each item option uses sBarcode
								// as its value, and the item branch below looks that value up
								// again to fill a line.
								webBrowser1.Document.InvokeScript("AddOption" , new string[] { ele.Id.ToString(), ((EldeTro.BCDictionary)_Token.Dictionary).Translate("select", _Token.eLang) + " " + ((EldeTro.BCDictionary)_Token.Dictionary).Translate("item", _Token.eLang), "0"});
								if(_aItemsList != null)
								{
									for(int i=0; i<_aItemsList.Count; i++)
									{
										webBrowser1.Document.InvokeScript("AddOption" , new string[] { ele.Id.ToString(), ((EZdb.CSimpleItem)_aItemsList[i]).sDesc, ((EZdb.CSimpleItem)_aItemsList[i]).sBarcode});
									}
								}
								ele.SetAttribute("value","0");

								((GalvaRix.BBCInvoice)_Invoice).lstInvoiceLines.Clear();
								iLineCounter = -1;

								COrderKey oOrderKey = new COrderKey();
								oOrderKey.iItemId = _GGlobals.iResItemId;
								oOrderKey.iOrderId = _GGlobals.iOrderId;

								// The reservation is rebuilt and filled with prices only. It is
								// stored in _Params.m_Reservation, which the credit-card tender
								// step later reads for the card on the order.
								_Params.m_Reservation = new GarbeZa.COffLineEditReservation(oOrderKey.iItemId, _Token, _mdb);

								_Params.m_Reservation.iOrderId = oOrderKey.iOrderId;

								DataSet ds = null;

								_Params.m_Reservation.Fill(_Token.GetItem(oOrderKey.iItemId).iParentItemId, oOrderKey.iItemId, EldeTro.eOrderLineType_t.Reservation, _Params.m_Reservation.iOrderId, Convert.ToInt16(EldeTro.eLang_t.Heb), ref ds, true, eInvoiceType_t.Reciept , true, _Params.bMnthlyPay_CoordinatePayments,
																						eResFill_t.OnlyPrices);

								_bReceiptWithDetails = true;

								ele = webBrowser1.Document.GetElementById("ddlVatIncluded");
								ele.SetAttribute("disabled", "disabled");
								// "1" is chosen when the reservation prices are without VAT. The
								// select is disabled, so the user cannot change the VAT basis of
								// these lines.
								ele.SetAttribute("value", _Params.m_Reservation.bPriceWithNoVat ? "1" : "0");

								LoadInvoiceLines_ByRes(_Params.m_Reservation, oOrderKey, false, false, false);

								// The document type stays selectable only when both mix mode and
								// print-details are on.
								if(!_Params.bRecieptsMixMode || !_Params.bPrintRecieptDetails)
								{
									ele = webBrowser1.Document.GetElementById("ddlInvoiceType");
									ele.SetAttribute("disabled", "disabled");
								}

								Load_Prev_Reciepts_as_Invoices(ref _Invoice, oOrderKey, false);

							string s2 = ((EldeTro.BCDictionary)_Token.Dictionary).Translate("ReservationNo", _eClientLang) + ": " + _GGlobals.iOrderId.ToString();

							ele = webBrowser1.Document.GetElementById("tbsRemark");
							ele.SetAttribute("value", s2);
						}

						else
						{
							// Receipt types that skip the detailed path get no invoice lines, and
							// they are handled the same way as credit card confirmation above.
							ele = webBrowser1.Document.GetElementById("InvoiceArea;0");
							if(ele.InnerHtml != null)
								_InvoiceArea_0 = ele.InnerHtml;
							ele.InnerHtml = "";
							webBrowser1.Document.InvokeScript("Hide" , new string[] { ele.Id }); 

							ele = webBrowser1.Document.GetElementById("InvoiceArea;1");
							if(ele.InnerHtml != null)
								_InvoiceArea_1 = ele.InnerHtml;
							ele.InnerHtml = "";
							webBrowser1.Document.InvokeScript("Hide" , new string[] { ele.Id }); 

							ele = webBrowser1.Document.GetElementById("DiscountArea");
							webBrowser1.Document.InvokeScript("Hide" , new string[] { ele.Id }); 

							ele = webBrowser1.Document.GetElementById("PrevRecieptsArea");
							if(ele != null)
							{
								webBrowser1.Document.InvokeScript("Hide" , new string[] { ele.Id });
								ele.InnerHtml = "";
							}
						}
					}
					else
					{
						ele = webBrowser1.Document.GetElementById("InvoiceArea;0");
						webBrowser1.Document.InvokeScript("Show" , new string[] { ele.Id }); 
						webBrowser1.Document.InvokeScript("Show" ,new string[] { "InvoiceArea;1" }); 
						
						if(ele.InnerHtml == null)
						{
							ele.InnerHtml = _InvoiceArea_0;

							ele = webBrowser1.Document.GetElementById("InvoiceArea;1");
							ele.InnerHtml = _InvoiceArea_1;
						}

						// Each loop walks rows from 1 and stops at the first missing id, so rows
						// must be numbered without gaps. Row 0 is not included.
						if(invoiceType_last == EldeTro.eInvoiceType_t.Reciept && _eInvoiceType != EldeTro.eInvoiceType_t.Reciept)
						{
							int iLine = 1;

							ele = webBrowser1.Document.GetElementById("chkYesno;" + iLine.ToString());
							while(ele != null)
							{
								ele.KeyPress += new System.Windows.Forms.HtmlElementEventHandler(this.e_KeyPress);
								ele.LostFocus += new System.Windows.Forms.HtmlElementEventHandler(this.e_LostFocus);
								ele.GotFocus += new System.Windows.Forms.HtmlElementEventHandler(this.e_GotFocus);
								ele.Click += new System.Windows.Forms.HtmlElementEventHandler(this.e_Click);

								iLine++;
								ele = webBrowser1.Document.GetElementById("chkYesno;" + iLine.ToString());
							}

							iLine = 1;
							ele = webBrowser1.Document.GetElementById("tbsDesc;" + iLine.ToString());
							while(ele != null)
							{
								ele.KeyPress += new System.Windows.Forms.HtmlElementEventHandler(this.e_KeyPress);
								ele.LostFocus += new System.Windows.Forms.HtmlElementEventHandler(this.e_LostFocus);
								ele.GotFocus += new System.Windows.Forms.HtmlElementEventHandler(this.e_GotFocus);
								ele.Click += new System.Windows.Forms.HtmlElementEventHandler(this.e_Click);

								iLine++;
								ele = webBrowser1.Document.GetElementById("tbsDesc;" + iLine.ToString());
							}														

							iLine = 1;
							ele = webBrowser1.Document.GetElementById("tbcPrice;" + iLine.ToString());
							while(ele != null)
							{
								ele.KeyPress += new System.Windows.Forms.HtmlElementEventHandler(this.e_KeyPress);
								ele.LostFocus += new System.Windows.Forms.HtmlElementEventHandler(this.e_LostFocus);
								ele.GotFocus += new System.Windows.Forms.HtmlElementEventHandler(this.e_GotFocus);
								ele.Click += new System.Windows.Forms.HtmlElementEventHandler(this.e_Click);

								iLine++;
								ele = webBrowser1.Document.GetElementById("tbcPrice;" + iLine.ToString());
							}															

							iLine = 1;
							ele = webBrowser1.Document.GetElementById("ddliItemInternalKey;" + iLine.ToString());
							while(ele != null)
							{
								ele.KeyPress += new System.Windows.Forms.HtmlElementEventHandler(this.e_KeyPress);
								ele.LostFocus += new System.Windows.Forms.HtmlElementEventHandler(this.e_LostFocus);
								ele.GotFocus += new System.Windows.Forms.HtmlElementEventHandler(this.e_GotFocus);
								ele.Click += new System.Windows.Forms.HtmlElementEventHandler(this.e_Click);

								iLine++;
								ele = webBrowser1.Document.GetElementById("ddliItemInternalKey;" + iLine.ToString());
							}									
						}
					}

					if(_eInvoiceType == EldeTro.eInvoiceType_t.InvoiceCredit)
					{
						// A credit invoice starts from a cleared form. The warning is shown when
						// it is not based on an earlier invoice.
						Clear();

						if(_iInvoiceCreditBasedOn == 0)
						{
							CalvoNix.CMsg.Show(_Token, _mdb.Msg(114, _Token.eLang), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
						}

						ele = webBrowser1.Document.GetElementById("lblTotal");
						if(ele != null) ele.InnerHtml = "<b>" + ((EldeTro.BCDictionary)_Token.Dictionary).Translate("Balance refund", _Token.eLang) + "</b>";

						if(_GGlobals.iOrderId > 0)
						{
							// The query finds the newest Invoice or InvoiceReciept key for this
							// order and client. The placeholders are replaced with the numbers as
							// text. Any failure gives 0, and then no credit-based-on-invoice
							// prompt is offered.
							string sSql = "select max(iInvoiceInternalKey) from InvoiceHeader where iItemId = " + _GGlobals.iResItemId.ToString() + " and (iInvoiceType = "
								+ ((int)eInvoiceType_t.Invoice).ToString() + " OR iInvoiceType = " + ((int)eInvoiceType_t.InvoiceReciept).ToString() 
								+ ") AND iOrderId = @iOrderId AND iClientId = @iClientId";

							sSql = sSql.Replace("@iOrderId", _GGlobals.iOrderId.ToString());
							sSql = sSql.Replace("@iClientId", _GGlobals.iClientId.ToString());

							int iInvoiceInternalKey;

                            try { iInvoiceInternalKey = Convert.ToInt32(_mdb.ExecuteScaler(sSql)); }
                            catch { iInvoiceInternalKey = 0; }

							if(iInvoiceInternalKey > 0 && CalvoNix.CMsg.Show(_Token, _mdb.Msg(92, _Token.eLang) , MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.OK)
							{
								LoadInvoiceCredit_BasedOnInvoice(_GGlobals.iResItemId, iInvoiceInternalKey);
							}
						}
					}
					else
					{
							ele = webBrowser1.Document.GetElementById("lblTotal");
							if(ele != null) ele.InnerHtml = "<b>" + ((EldeTro.BCDictionary)_Token.Dictionary).Translate("Balance", _Token.eLang) + "</b>";
					}

					// A credit not based on an invoice shows the tender toggle, checks it, and
					// runs its click handling, which the tender-area condition at the top reads on
					// later type changes.
					if(_eInvoiceType == EldeTro.eInvoiceType_t.InvoiceCredit && _iInvoiceCreditBasedOn == 0)
					{					
						webBrowser1.Document.InvokeScript("Show" , new string[] { "InvoiceTenderArea_bShow" });						
						ele = webBrowser1.Document.GetElementById("bInvoiceCreadit_ShowTenderArea");
						if(ele != null)
						{
							ele.SetAttribute("checked", "checked");
						}
						bt_Click("bInvoiceCreadit_ShowTenderArea");
                    }
                    else
	                    webBrowser1.Document.InvokeScript("Hide", new string[] { "InvoiceTenderArea_bShow" });

					// Totals are computed again with the first exchange-rate field after the new
					// layout is in place.
					OnBlur("tbcExchangeRate;1","");
					bFirstTime_ddlChanged = false;

					if(_Params.bManualInvoice)
					{
						ele = webBrowser1.Document.GetElementById("AddMultipleResAdds");

						// In manual mode, the multiple-additions control is hidden for receipt and
						// card-transaction types and shown for the rest.
						if(_eInvoiceType == EldeTro.eInvoiceType_t.Reciept   || _eInvoiceType == EldeTro.eInvoiceType_t.RecieptCredit || _eInvoiceType == EldeTro.eInvoiceType_t.BankCardTransaction)
							webBrowser1.Document.InvokeScript("Hide", new string[] { ele.Id });
						else
							webBrowser1.Document.InvokeScript("Show", new string[] { ele.Id });
					}				
				}
				else if(sTypes[0] == "TenderId")
				{
					ele = webBrowser1.Document.GetElementById("TenderId;" + sTypes[1]);

					// sTypes[1] is the tender row. A non-numeric value throws and is caught by the
					// outer logger.
					int iTenderId = Convert.ToInt32(ele.GetAttribute("value"));

					CLogger.LogErr(string.Format("iTenderId: {0}", iTenderId));

					LoadTenderDetailsArea((EldeTro.eTenderType_t)iTenderId, Convert.ToInt32(sTypes[1]));

					if(iTenderId > 0)
					{
						// Only row 0 of a Receipt is prefilled with the positive balance.
						if(_eInvoiceType == EldeTro.eInvoiceType_t.Reciept && Convert.ToInt32(sTypes[1]) == 0  && _cBalance > 0)
						{
							webBrowser1.Document.GetElementById("TendercPrice;" + sTypes[1]).SetAttribute("value",_cBalance.ToString());

							OnBlur("TendercPrice;" + sTypes[1],"");

						}

						// Choosing a real tender adds the next empty tender row, moves focus to
						// the row's first detail field, and enables its price and currency.
						LoadTenderNewLine(Convert.ToInt32(sTypes[1])+1);

						ele = webBrowser1.Document.GetElementById("tbs;0;" + sTypes[1]);
						if(ele != null) ele.Focus();

						webBrowser1.Document.GetElementById("TendercPrice;" + sTypes[1]).SetAttribute("disabled","");
						webBrowser1.Document.GetElementById("ddliTenderCurrency;" + sTypes[1]).SetAttribute("disabled","");

						try
						{
							if(iTenderId == (int)EldeTro.eTenderType_t.CreditCard)
							{
								CLogger.LogErr("Credit card payment method");

								// The condition reads _Client.sRemark2, and the split result is
								// never used.
								if(_iReservationsLineId > 0 && _Client.sRemark2.Length > 10)
								{
									string[] arrLines = _Client.sRemark2.Split(Convert.ToChar("^"));
								}

								// only when reservation has credit card
								if(_Params.m_Reservation != null && _Params.m_Reservation.sCCard.Length > 0 && _Params.m_Reservation.sCCard.Substring(0, 8) != "00000000")
								{
									GarbeZa.frmOrder.RelocateCreditCard(_Token, _mdb, _Service, _Params.m_Reservation.sCCard, _Params.m_Reservation.iOrderId, _Params.m_Reservation.iItemId, _Params.m_Reservation.eLineType);
								}

								QueryCreditCards();

								// If no card is selected, a message is appended to the row and the
								// method returns at once, so the card is not stored and focus does
								// not move.
								EldeTro.CCard card = SelectCreditCard();
								
								if(card == null)
								{
									CLogger.LogErr("Card is null");

									webBrowser1.Document.GetElementById(string.Format("TenderLineCell;Col;1;Row;{0}", sTypes[1])).InnerHtml += _Token.Msgs.Msg(467);

									return;
								}

								// The hotel flag is true when the licence bits of the reservation
								// item include the Hotel bit, using a bitwise AND.
								GalvaRix.CreditCard.CreditCards cd = new GalvaRix.CreditCard.CreditCards((_Token.GetItem(_GGlobals.iResItemId).iLicenseType & Convert.ToInt32(eLicenseType_t.Hotel)) > 0);

								cd.Add(card);

								string sCards = ToCreditCards(cd);
								webBrowser1.Document.GetElementById(string.Format("TenderLineCell;Col;1;Row;{0}", sTypes[1])).InnerHtml += sCards;

								// The card is stored in _Cards under its tender row number.
								TenderCard tc = new TenderCard(Convert.ToInt16(sTypes[1]));
								tc.FromString(card.ToString());
								_Cards.Add(tc);

								ele = webBrowser1.Document.GetElementById(string.Format("TendercPrice;{0}", sTypes[1]));

								// When an authorization exists for less than the entered amount,
								// the price drops to the authorized amount. Example: 500 entered
								// and 300 authorized gives 300.
								if(!string.IsNullOrEmpty(tc.sAouthorizationNo) && tc.cAouthorization < Convert.ToDecimal(ele.GetAttribute("value")))
								{
									ele.SetAttribute("value", tc.cAouthorization.ToString());
									OnBlur(string.Format("TendercPrice;{0}", sTypes[1]), string.Empty);
								}
							}

							if(iTenderId == (int)EldeTro.eTenderType_t.CreditCard)
							{
								ele = webBrowser1.Document.GetElementById("tbs;5;" + sTypes[1]);
								try
								{
									ele.Focus();
								}
								catch{}
							}
						}
						catch {}
					}
					else
					{
						// Tender id 0 or below means no method is chosen, and price and currency
						// are locked.
						webBrowser1.Document.GetElementById("TendercPrice;" + sTypes[1]).SetAttribute("disabled","disabled");
						webBrowser1.Document.GetElementById("ddliTenderCurrency;" + sTypes[1]).SetAttribute("disabled","disabled");
					}
				}
				else if(sTypes[0] == "tbs")
				{
					// For "tbs" ids, sTypes[1] is the column and sTypes[2] is the row of the
					// tender line.
					ele = webBrowser1.Document.GetElementById("TenderId;" + sTypes[2]);

					if(Convert.ToInt32(ele.GetAttribute("value")) == ((int)EldeTro.eTenderType_t.Vauchers))
					{

						decimal cValue = 0;
						string sSql;
						short iVoucherId = 0;

						ele = webBrowser1.Document.GetElementById(sId);

						string sValue = ele.GetAttribute("value");

						try
						{
							// The voucher id is the text before the first '-'. Example: "12-A"
							// gives 12. If parsing fails, the id stays 0.
							iVoucherId = Convert.ToInt16(sValue.Split(Convert.ToChar("-"))[0]);
						}
						catch{}

						sSql = string.Format("select cValue from VoucherTypes where iItemId = {0} and iVoucherId = {1}"
							, _GGlobals.Item.iInvoiceItemId
							, iVoucherId);

						try { cValue = Convert.ToDecimal(_mdb.ExecuteScaler(sSql)); }
						catch{}

						// A positive voucher value fills the price and locks it. Otherwise the
						// price is set to 0.00 and left editable.
						if(cValue > 0)
						{
							ele = webBrowser1.Document.GetElementById("TendercPrice;" + sTypes[2]);
							ele.SetAttribute("value", cValue.ToString("N2"));
							ele.SetAttribute("disabled","disabled");
							OnBlur(ele.Id, cValue.ToString());
						}
						else
						{
							ele = webBrowser1.Document.GetElementById("TendercPrice;" + sTypes[2]);
							ele.SetAttribute("value", 0.ToString("N2"));
							ele.SetAttribute("disabled", "");
							OnBlur(ele.Id, cValue.ToString());
						}
					}
					else if(sTypes[1] == "1")
					{
						ele = webBrowser1.Document.GetElementById(sId);
						// A value of "0" gives iCheckBox 1. Then columns 2 to 4 are greyed: column
						// 2 is disabled and set to "1", and columns 3 and 4 are cleared.
						int iCheckBox = 1 + Convert.ToInt32(ele.GetAttribute("value"));

						int iRow = Convert.ToInt32(sTypes[2]);

						if(iCheckBox == 1)
						{
							for(int icol = 2; icol < 5; icol++)
							{
								ele = webBrowser1.Document.GetElementById("tbs;" + icol.ToString() + ";" + iRow.ToString());

								ele.Style += ";background-color:#EFEDEA";

								if(icol == 2)
								{
									ele.SetAttribute("disabled", "disabled");
									ele.SetAttribute("value", "1");
								}
								else
								{
									ele.SetAttribute("ReadOnly", "ReadOnly");
									ele.SetAttribute("value", "");
								}
							}
						}
						else
						{
							// Any other value makes columns 2 to 4 editable again and removes the
							// grey background.
							for(int icol = 2; icol < 5; icol++)
							{
								ele = webBrowser1.Document.GetElementById("tbs;" + icol.ToString() + ";" + iRow.ToString());

								ele.SetAttribute("ReadOnly","");
								ele.Style = ele.Style.Replace("; BACKGROUND-COLOR: #EFEDEA", "");

								if(icol == 2)
								{
									ele.SetAttribute("disabled", "");
								}
								else
								{
									ele.SetAttribute("ReadOnly","");
								}
							}
						}
					}
					else
					{
						int iRow = Convert.ToInt32(sTypes[2]);
						decimal iTotalCharges;

						iTotalCharges = 0;

						ele = webBrowser1.Document.GetElementById("TendercPrice;" + iRow.ToString());
						try
						{
							iTotalCharges = Convert.ToDecimal(ele.GetAttribute("value"));
						}
						catch{}

						int iTotalPayments;

						iTotalPayments = 0;
						ele = webBrowser1.Document.GetElementById(sId);
						// The installment count comes from the changed field. A non-numeric value
						// throws and is caught by the outer logger.
						iTotalPayments = Convert.ToInt32(ele.GetAttribute("value"));
						if(iTotalPayments > 1)
						{
							decimal iAmountPerPayment1, iAmountPerPayment2;

							// The per-payment amount is cut, not rounded, at two decimals when its
							// text contains '.', and the first payment takes the remainder.
							// Example: 100 over 3 gives 33.33 each, and the first payment is 100 -
							// 2 × 33.33 = 33.34.
							decimal dBalance = (iTotalCharges / (decimal)iTotalPayments);
							string sBalance = dBalance.ToString();
							int pos = sBalance.IndexOf(".");
							if(pos > 0)
							{
								sBalance = sBalance.Substring(0, Math.Min(pos + 3, sBalance.Length));
							}
							iAmountPerPayment2 = Convert.ToDecimal(sBalance);
							iAmountPerPayment1 = iTotalCharges - ((decimal)iTotalPayments - 1) * iAmountPerPayment2;
							ele = webBrowser1.Document.GetElementById("tbs;3;" + iRow.ToString());
							ele.SetAttribute("value", iAmountPerPayment1.ToString("N2")); 

							ele = webBrowser1.Document.GetElementById("tbs;4;" + iRow.ToString());
							ele.SetAttribute("value", iAmountPerPayment2.ToString("N2")); 
						}
						else
						{
							// With one payment or fewer, the whole amount goes to column 3 and
							// column 4 is left empty.
							ele = webBrowser1.Document.GetElementById("tbs;3;" + iRow.ToString());
							ele.SetAttribute("value", iTotalCharges.ToString("N2")); 

							ele = webBrowser1.Document.GetElementById("tbs;4;" + iRow.ToString());
							ele.SetAttribute("value", ""); 
						}
					}
				}
				else if(sTypes[0] == "ddliItemInternalKey")
				{
					// sTypes[1] is the index into FrmGui.Lines. Key 0 resets the line to an empty
					// description, price 0 and quantity 1.
					CGui_InvLine InvLine = FrmGui.Lines[Convert.ToInt32(sTypes[1])];

					if(InvLine.iItemInternalKey == 0)						
					{
						InvLine.sDesc = "";
						InvLine.cPrice = InvLine.cUnitPrice = 0;
						InvLine.iQty = 1;
					}
					else
					{
						// The loop does not stop at a match, so if items share a barcode the last
						// one wins and OnBlur runs once for each match.
						for(int i=0; i<_aItemsList.Count; i++)
						{
							if(((EZdb.CSimpleItem)_aItemsList[i]).sBarcode == InvLine.sItemInternalKey)
							{
								InvLine.bActive = true;
								InvLine.sDesc = ((EZdb.CSimpleItem)_aItemsList[i]).sDesc;
								InvLine.cPrice = ((EZdb.CSimpleItem)_aItemsList[i]).cUnitPrice;
								InvLine.cUnitPrice = ((EZdb.CSimpleItem)_aItemsList[i]).cUnitPrice;
								InvLine.iQty = 1;

								bool bNoVatByItem = false;
								bool bNoVatByExtra = false;

								// The barcode is split on '~'. Part 0 is the item id used for the
								// VAT-free-area check. Part 1 selects the extra rule. Part 2 is
								// the extra id when part 1 is "2". Example: "12~2~7". Any failure
								// leaves the flag false.
								string[] NoVat_deConstruct = ((EZdb.CSimpleItem)_aItemsList[i]).sBarcode.Split(Convert.ToChar("~"));

								try
								{
									bNoVatByItem = _Token.GetItem(Convert.ToInt16(NoVat_deConstruct[0])).bVatFreeArea;
								}
								catch{}

								try
								{
									bool bTurist = webBrowser1.Document.GetElementById("chkbNoVat").GetAttribute("checked") == (true).ToString();
									if(NoVat_deConstruct[1] == "1")
									{
										bNoVatByExtra = bTurist;
									}	
									else if(NoVat_deConstruct[1] == "2")
									{
										GalvaRix.CExtrasList ExtraList = new GalvaRix.CExtrasList(_DBInterface);

										ExtraList.LoadFromDB(Convert.ToInt16(NoVat_deConstruct[0]), Convert.ToInt16(NoVat_deConstruct[2]), _Token.eLang);

										GalvaRix.CExtra Extra = ExtraList.GetExtraBy_iExtraId((int)Convert.ToInt16(NoVat_deConstruct[2]));

										// The extra is VAT-free outright, or it is VAT-free for
										// tourists when the no-VAT checkbox is checked.
										bNoVatByExtra = Extra.bVatFree || (bTurist && Extra.bTuristNoVat);
									}	
								}
								catch{}

								InvLine.bNoVat = bNoVatByItem || bNoVatByExtra;

								InvLine.eInvLineType = InvLine.eInvLineType;

								OnBlur("tbsDesc" + InvLine.sElementIdExt, "");
								OnBlur("tbcPrice;0", "");
							}
						}
					}
				}
				else if(sTypes[0] == "ddliTenderCurrency")
				{
					// A missing or bad row index falls back to row 0, and an unreadable price
					// falls back to 0.
					int iRow = 0;

					try
					{
						iRow	= Convert.ToInt32(sTypes[1]);
					}
					catch{}


					decimal cPriceInChoosenCurrency = 0;

					ele = webBrowser1.Document.GetElementById("TendercPrice;" + iRow.ToString());
					try
					{
						cPriceInChoosenCurrency = Convert.ToDecimal(ele.GetAttribute("value"));
					}
					catch{}

					// The exchange rates are refreshed before use. An unreadable currency value
					// falls back to the country currency.
					Fill_Params_LstExchangeRate();

					ele = webBrowser1.Document.GetElementById("ddliTenderCurrency;" + iRow.ToString());
					int iCurrency;

					try
					{
						iCurrency = Convert.ToInt32(ele.GetAttribute("value"));
					}
					catch
					{
						iCurrency = _Token.iCountryCurrency;
					}

					decimal cCurrencyRate = _Params.lstExchangeRates.GetExchangeRate(iCurrency);

					// A foreign currency whose rate is exactly 1 is rejected: a warning is shown
					// and the select is reset to "0".
					if(iCurrency == _Token.iCountryCurrency || cCurrencyRate != 1)
					{
						int iCurrencyPrev = 0;

						ele =  webBrowser1.Document.GetElementById("TendercPrice;" + iRow.ToString());
						try
						{
							iCurrencyPrev	= Convert.ToInt32(ele.GetAttribute("name"));
						}
						catch{}

						// The price is first turned into country currency using the rate of its
						// previous currency, read from the name attribute. It is then divided by
						// the new rate. Example: 100 at rate 4 gives 400, and at new rate 5 that
						// gives 80.00.
						cPriceInChoosenCurrency *= _Params.lstExchangeRates.GetExchangeRate(iCurrencyPrev);

						decimal cNewPriceInChoosenCurrency = 0;

						if(iCurrency == _Token.iCountryCurrency)
						{
							cNewPriceInChoosenCurrency = cPriceInChoosenCurrency;
						}
						else
						{
							cNewPriceInChoosenCurrency = cPriceInChoosenCurrency / cCurrencyRate;
						}

						ele = webBrowser1.Document.GetElementById("TendercPrice;" + iRow.ToString());
						ele.SetAttribute("value", cNewPriceInChoosenCurrency.ToString("N2"));
						// The name attribute is updated to the new currency, so the next
						// conversion starts from it.
						ele.SetAttribute("name", iCurrency.ToString());
					}
					else
					{
						CalvoNix.CMsg.Show(_Token, _mdb.Msg(84, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Warning);

						ele = webBrowser1.Document.GetElementById("ddliTenderCurrency;" + iRow.ToString());
						ele.SetAttribute("value", "0");
					}
				}
				else if(sTypes[0] == "ddliLinesCurrency")
				{										
					// Changing the line currency or the VAT-included choice only computes the
					// prices again through OnBlur.
					OnBlur("tbcPrice;" + sTypes[1], "");					
				}
				else if(sTypes[0] == "ddlVatIncluded")
				{										
					OnBlur("tbcPrice;0", "");					
				}
			}
			catch(System.Exception ex) 
			{ 
				// The exception is logged and not rethrown, so the page keeps whatever changes
				// were made before the failure.
				EldeTro.CLogger.LogErr("frmInvoice.ddl_Change", ex);
			}
		}
	}
}
