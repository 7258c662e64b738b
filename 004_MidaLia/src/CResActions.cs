/*
 * Runs the reservation actions started from the UI: checkout and billing, cancellation, adding
 * extras, blocking a room and coding room keys or access cards. Each method takes the session
 * token and the database handle. It reads order and reservation rows with SQL built by text
 * substitution, asks the user through dialogs, and then passes the work to forms or helper classes
 * such as the invoice form, the credit charge form, the cash register, the block room helper and
 * the lock helpers. The four checkout overloads fill in default arguments and all end in the full
 * eleven-argument version. No state is kept between calls. Key coding repeats through a Try Again
 * or Cancel prompt until it succeeds or the user stops.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;

using EZdb;
using EldeTro;
using EZMisc;

using EZInvoice;
using GarbeZa;
using GarbeZa.Forms;
using CalvoNix;
using CalvoNix.Forms;
using GalvaRix;
using GalvaRix.RoomsBoard;
using RalteRia.Data.Types;


namespace MidaLia
{
    public static class CResActions
    {
        /// <summary>
        /// Shortest checkout entry. It uses -1 for "no single reservation line", sets both coupon
        /// flags false and passes no line list.
        /// </summary>
        public static int btCheckOut(Form frmParent, eFlowType_t eFlowType, CInfoToken _Token, EZdb.CMdb _mdb, short iItemId, int iOrderId, eOrderLineType_t eLineType)
        {
            return btCheckOut(frmParent, eFlowType, _Token, _mdb, iItemId, iOrderId, eLineType, -1, false, false);
        }
        /// <summary>
        /// Checks out the given list of reservation lines, with no single line and no coupon flags.
        /// </summary>
        public static int btCheckOut(Form frmParent, eFlowType_t eFlowType, CInfoToken _Token, EZdb.CMdb _mdb, short iItemId, int iOrderId, eOrderLineType_t eLineType, CLstReservationLines lstReservationLines)
        {
            return btCheckOut(frmParent, eFlowType, _Token, _mdb, iItemId, iOrderId, eLineType, -1, false, false, lstReservationLines);
        }
        /// <summary>
        /// Passes null for the line list. The full overload replaces it with an empty list, so
        /// later Count checks do not need a null test.
        /// </summary>
        public static int btCheckOut(Form frmParent, eFlowType_t eFlowType, CInfoToken _Token, EZdb.CMdb _mdb, short iItemId, int iOrderId, eOrderLineType_t eLineType, int iReservationsLineId, bool bCoupon, bool bCouponRecieved)
        {
            return btCheckOut(frmParent, eFlowType, _Token, _mdb, iItemId, iOrderId, eLineType, iReservationsLineId, bCoupon, bCouponRecieved, null);
        }

        /// <summary>
        /// Full checkout. It returns 0 after normal completion, after the already-checked-out
        /// message, or when the guest/agent choice is cancelled. It returns -1 when the
        /// line-or-order prompt of a multi-line Regular bill is cancelled. The steps run in order:
        /// optional replication, the checked-out flag check, the tender line refresh, the coupon
        /// lookup, the offer to replace a service invoice, and then dispatch by license bit.
        /// </summary>
        public static int btCheckOut(Form frmParent, eFlowType_t eFlowType, CInfoToken _Token, EZdb.CMdb _mdb, short iItemId, int iOrderId, eOrderLineType_t eLineType, int iReservationsLineId, bool bCoupon, bool bCouponRecieved, CLstReservationLines lstReservationLines)
        {
            short iLinesCount;
            string sSql;
            int iClientId;

            int origiInvoiceId = 0;
            DataSet ds;
            DataRow dr;

            // Set once the user opens a replacement invoice. After that, the whole billing section
            // below is skipped.
            bool Created_New_One = false;

            decimal origiInvoicePaid;
            origiInvoicePaid = 0;

            CItem rItem = _Token.GetItem(iItemId);

            // An empty list stands for "no line list", so the code below can read Count and lst
            // directly.
            if (lstReservationLines is null)
            {
                lstReservationLines = new CLstReservationLines();
            }

            // In online mode, replication runs first when the last one is more than five minutes
            // old, so the checks below read current rows. For example, a last run at 10:00 checked
            // at 10:06 triggers it. A failed replication only shows a message and checkout
            // continues.
            if (_Token.eAppMode == AppMode.OnLine)
            {
                if (_Token.dtLastRepl_LocalTime < DateTime.Now.AddMinutes(-5))
                {
                    CReplicator chr = new CReplicator(_Token);
                    chr.Replicate();
                    if (!chr.bStatus)
                    {
                        CMsg.Show(_Token, _Token.Dictionary.Translate("Action Failed"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }


			#region Check if this order is already checked out

			// Bit 4 of iFlag marks the order as checked out. The same row also supplies the stored
			// card string that the credit branch uses later.
			sSql = string.Format("select iFlag, sCCard from Orders where iItemId = {0} and iOrderId = {1} and iLineType ={2}", iItemId, iOrderId, (int)eLineType);
			var ds1 = _mdb.ds(sSql);
			int iFlag = 0;
			// A null or unreadable flag leaves iFlag at 0, so the order counts as not checked out.
			try
			{
				iFlag = Convert.ToInt32(ds1.Tables[0].Rows[0]["iFlag"]);
			}
			catch (Exception)
			{ }
			// The mask is 2^4 = 16. For example, iFlag 18 (16+2) gives 18 & 16 = 16, so the
			// message shows and checkout stops with 0. iFlag 2 gives 0, so checkout continues.
			if ((iFlag & Convert.ToInt32(Math.Pow(2, 4))) > 0)
			{
				CMsg.Show(_Token, _mdb.Msg(412, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Information);
				return 0;
			}

			string sCCard = ds1.Tables[0].Rows[0]["sCCard"].ToString();

			#endregion Check if this order is already checked out

			#region update tax


			// The current time is captured before the updates run. It becomes the new watermark
			// only after every update has succeeded.
			DateTime dt = DateTime.Now;
			DateTime dtRef = Convert.ToDateTime("2001-01-01");

			dtRef = _mdb.GetdtParam("dtLastbHasTenderLines");

			// Takes the segment at index 20 of the "Misc" named query, split on '~'. The date
			// saved by the last successful run is put in place of @dtDate. Each returned row gives
			// an item, an invoice key and a count.
			sSql = _mdb.SQLQuery("Misc");
			sSql = sSql.Split(Convert.ToChar("~"))[20];
			sSql = sSql.Replace("@dtDate", dtRef.ToString("yyyy-MM-dd"));

			ds = _mdb.ds(sSql);

			bool bUpdate = true;
			// The loop stops at the first failed update. The watermark then stays where it was, so
			// the same date window is tried again on the next checkout.
			for (int i = 0; (bUpdate && i < ds.Tables[0].Rows.Count); i++)
			{
				dr = ds.Tables[0].Rows[i];

				// Writes each row's iCount into that invoice header's bHasTenderLines column.
				sSql = string.Format("UPDATE InvoiceHeader set bHasTenderLines = {2} WHERE iItemId = {0} and iInvoiceInternalKey = {1}", dr["iItemId"].ToString(), dr["iInvoiceInternalKey"].ToString(), dr["iCount"].ToString());
				bUpdate = _mdb.ExecuteSQL(sSql);
			}
			if (bUpdate)
			{
				_mdb.SetParam("dtLastbHasTenderLines", dt);
			}

			#endregion

			#region update coupon
			// The coupon lookup runs only for a whole-order checkout (no single line and an empty
			// list) where the caller has not already set bCoupon.
			if ((iReservationsLineId == -1) && (lstReservationLines.Count == 0))
			{
				if (!bCoupon)
				{
					// Uses the segment at index 1 of the "CouponRecieving" query. The line id put
					// in here is -1, because only that case reaches this branch.
					sSql = _mdb.SQLQuery("CouponRecieving");
					sSql = sSql.Split(Convert.ToChar("~"))[1];
					sSql = sSql.Replace("@iItemId", iItemId.ToString());
					sSql = sSql.Replace("@iOrderId", iOrderId.ToString());
					sSql = sSql.Replace("@iReservationsLineId", iReservationsLineId.ToString());

					ds = _mdb.ds(sSql);
					// bCoupon is true when any row exists. bCouponRecieved stays true only if
					// every row's flag is true, and the loop stops at the first false. For
					// example, rows true, false, true end with false after the second row. With no
					// rows it stays true.
					bCoupon = (ds.Tables[0].Rows.Count > 0);
					bCouponRecieved = true;
					for (int i = 0; (bCouponRecieved && i < ds.Tables[0].Rows.Count); i++)
						{
						dr = ds.Tables[0].Rows[i];
						bCouponRecieved = Convert.ToBoolean(dr["bCouponRecieved"]);
					}
				}
			}
			#endregion

			#region replace original invoice if such exists

			// Finds invoices of type 6 with lines that point back to this order (base document
			// type 100) and that no InvoiceJoin row uses as a base invoice.
			sSql = "select IH.iInvoiceInternalKey, IH.iInvoiceId from InvoiceHeader as IH inner join InvoiceLines as IL on IH.iItemId = IL.iItemId and IH.iInvoiceInternalKey = IL.iInvoiceInternalKey left join InvoiceJoin as IJ on IH.iItemId = IJ.iItemId and IH.iInvoiceInternalKey = IJ.iBaseInvInternalKey where IH.iInvoiceType = @iInvoiceType and IJ.iBaseInvInternalKey is null and IL.iResItemId = @iItemId and IL.iBaseDocType = 100 and IL.iBaseDocId = @iOrderId ";

			sSql = sSql.Replace("@iItemId", rItem.iItemId.ToString());
			sSql = sSql.Replace("@iInvoiceType", 6.ToString());
			sSql = sSql.Replace("@iOrderId", iOrderId.ToString());

			ds = _mdb.ds(sSql);
			for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
			{
				int iInvoiceId = 0;
				int iInvoiceInternalKey = 0;
				// If either column cannot be read, both values keep 0 for this row.
				try
				{
					iInvoiceId = Convert.ToInt32(ds.Tables[0].Rows[i]["iInvoiceId"]);
                    iInvoiceInternalKey = Convert.ToInt32(ds.Tables[0].Rows[i]["iInvoiceInternalKey"]);
                }
				catch { }
				string sMessage = _mdb.Msg(264, _Token.eLang);
				// Only the first matching invoice is offered. Any further rows go round the loop
				// without a prompt.
				if (i == 0)
				{
					if (CMsg.Show(_Token, sMessage + " " + iInvoiceId.ToString(), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.OK)
					{
						// The replacement invoice form opens non-modally, based on the found
						// invoice's internal key, and the flag stops the normal billing path.
						Created_New_One = true;
                        frmInvoice Invoice = new frmInvoice(false, _Token, _mdb, false, iItemId, EldeTro.eAttribution_t.Reservation)
                        {
                            iServiceInvoiceBasedOn = iInvoiceInternalKey
                        };
                        Invoice.Show();
					}
				}
			}
			#endregion replace original invoice if such exists

			// Normal billing runs only when no replacement invoice was opened.
			if (Created_New_One == false)
			{
				// Counts only the active lines (iLineStatus = 1). This count drives the
				// line-or-order prompts and the single-line rule below.
				sSql = "SELECT count(iLineId) from Reservations WHERE iItemId = @iItemId AND iLineType = @iLineType AND iOrderId = @iOrderId AND iLineStatus = 1";
				sSql = sSql.Replace("@iItemId", iItemId.ToString());
				sSql = sSql.Replace("@iLineType", ((int)eLineType).ToString());
				sSql = sSql.Replace("@iOrderId", iOrderId.ToString());

				iLinesCount = Convert.ToInt16(_mdb.ExecuteScaler(sSql));

				#region find the client id of reservation
			    // The client id is read only under the Invoice or InvoiceDemo license. With a line list
			    // and no single line, the first listed line is used.
			    if (((_Token.iLicenseType & Convert.ToInt32(eLicenseType_t.Invoice)) > 0) || ((_Token.iLicenseType & Convert.ToInt32(eLicenseType_t.InvoiceDemo)) > 0))
			    {
					if (iReservationsLineId > 0 || lstReservationLines.Count > 0)
					{
					    sSql = "SELECT case when iClientId is null then 0 else iClientId end as iClientId from Reservations WHERE iItemId = @iItemId AND iLineType = @iLineType AND iOrderId = @iOrderId AND iLineId = @iReservationsLineId AND iLineStatus = 1";
					    sSql = sSql.Replace("@iItemId", iItemId.ToString());
					    sSql = sSql.Replace("@iLineType", ((int)eLineType).ToString());
					    sSql = sSql.Replace("@iOrderId", iOrderId.ToString());
					    if (iReservationsLineId > -1)
					    {
					        sSql = sSql.Replace("@iReservationsLineId", iReservationsLineId.ToString());
					    }
					    else
					    {
					        sSql = sSql.Replace("@iReservationsLineId", lstReservationLines.lst[0].ToString());
					    }

					    ds = _mdb.ds(sSql);
					    try
					    {
					        Convert.ToInt32(ds.Tables[0].Rows[0]["iClientId"]);
					    }
					    catch
					    {
					    }
					}
				}


				#endregion find the client id of reservation

				#region see if agent's or guest's bill (if agent is agent)

				short iAgentId=0;
				// A missing or unreadable agent id is treated as 0, meaning no agent, and the bill
				// stays Regular.
				sSql = "select iAgentId from Orders where iItemId = " + iItemId.ToString() + " and iLineType =" + ((int)eLineType).ToString() + " and iOrderId = " + iOrderId.ToString();
				try
				{
					iAgentId = Convert.ToInt16(_mdb.ExecuteScaler(sSql));
				}
				catch (Exception)
				{
					iAgentId = 0;
				}

				eAgentType_t AgentType = eAgentType_t.none;
				eBill_Type_t BillType = eBill_Type_t.Regular;

				if (iAgentId > 0)
				{
					// The agent type is looked up through the item's parent item, joined to the
					// Agents table, for this agent id.
					AgentType = (eAgentType_t)Convert.ToInt32(_mdb.ExecuteScaler("select iAgentType from Items as I inner join Agents as T on I.iParentItemId = T.iItemId where I.iItemId = " + iItemId.ToString() + " and iAgentId = " + iAgentId.ToString()));
				}
				// Only a travel agent brings up the guest/agent choice. Option 2 gives a Guest
				// bill and option 1 an Agent bill. Any other result, such as closing the dialog,
				// ends checkout with 0.
				if ((iAgentId > 0) && (AgentType == eAgentType_t.TravelAgnet))
				{
					int iRet = CMsg.ShowOptions(frmParent, _Token, _mdb.Translate("GuestBill", _Token.eLang), _mdb.Translate("AgentBill", _Token.eLang));
					if (iRet == 2)
					{ BillType = eBill_Type_t.Guest; }
					else if (iRet == 1)
					{ BillType = eBill_Type_t.AgentBill; }
					else
					{
						return 0;
					}

					// With several active lines and a chosen line, a second prompt asks again.
					// Answer 1 clears the line id, so the whole order is billed.
					if ((iLinesCount>1) && (iReservationsLineId > 0))
					{
						iRet = CMsg.ShowOptions(frmParent, _Token, _mdb.Msg(141, _Token.eLang), _mdb.Msg(142, _Token.eLang));
						if (iRet==1){
							iReservationsLineId = 0;
						}
					}

				}

				#endregion see if agent's or guest's bill (if agent is agent)

				#region see in what context this checkout is used

				if ((iLinesCount == 1) && (iReservationsLineId > 0) && (BillType!=eBill_Type_t.AgentBill))
				{
					iReservationsLineId = 0;
				}

				// A multi-line Regular bill goes to the order's paying client when one is set; the
				// whole order is billed and any line selection is dropped.
				if (((iLinesCount > 1) && (BillType == eBill_Type_t.Regular)))
				{
					sSql = "select iPayClientId from Orders where iItemId = " + iItemId.ToString() + " and iLineType =" + ((int)eLineType).ToString() + " and iOrderId = " + iOrderId.ToString();
					try
					{
						iClientId = Convert.ToInt32(_mdb.ExecuteScaler(sSql));
					}
					catch
					{
						iClientId = 0;
					}

					if (iClientId > 0){
						iReservationsLineId = 0;
						lstReservationLines.lst.Clear();
					}
					else
					{
						// With no paying client and a chosen line, the user picks line or order.
						// Answer 0 cancels the checkout with -1, answer 1 clears the line, and
						// other answers keep it.
						if (iReservationsLineId > 0)
						{
						  sSql = "SELECT count(iLineId) from Reservations WHERE iItemId = @iItemId AND iLineType = @iLineType AND iOrderId = @iOrderId AND iLineStatus = 1 AND case when iClientId is null then 0 else iClientId end > 0";
							sSql = sSql.Replace("@iItemId", iItemId.ToString());
							sSql = sSql.Replace("@iLineType", ((int)eLineType).ToString());
							sSql = sSql.Replace("@iOrderId", iOrderId.ToString());
							short iRoomsCount = Convert.ToInt16(_mdb.ExecuteScaler(sSql));

							int iOption = 1;

							iOption = CMsg.ShowOptions(frmParent, _Token, _mdb.Msg(141, _Token.eLang), _mdb.Msg(142, _Token.eLang));
							if (iOption == 0)
							{ return -1; }
							if (iOption == 1)
							{
								iReservationsLineId = 0;
							}
						}
						else
						{
							// No single line was chosen, so -1 becomes 0 here. From this point the
							// forms receive 0 for "whole order".
							iReservationsLineId = 0;
						}
					}
				}

				#endregion see in what context this checkout is used

				// Automatic invoicing applies only to the HOME flow. It is turned off for the two
				// listed session item ids and in safe mode.
				bool bAutoInvoice = eFlowType == eFlowType_t.HOME;

				if ((_Token.iItemId == 6699) || (_Token.iItemId == 6969) || _Token.bSafeMode)
				{
					bAutoInvoice = false;
				}

				// License bits are checked in order Invoice, InvoiceDemo, EZCredit; the first one set
				// decides the path, even when more than one bit is set.
				if ((_Token.iLicenseType & Convert.ToInt32(eLicenseType_t.Invoice)) > 0)
				{
                    if (bCoupon)
                    {
                        // The coupon dialog is modal and runs before the invoice opens. A -1 line
                        // id is passed as 0.
                        Form fCoupon = new CouponRecieving(_Token, _mdb, iItemId, iOrderId, (iReservationsLineId == -1 ? 0 : iReservationsLineId));
                        fCoupon.ShowDialog(frmParent);
                    }
                    frmInvoice frm;
						if (origiInvoiceId > 0)
						{
							frm = new frmInvoice(bAutoInvoice, _Token, _mdb, iItemId, iOrderId, _Token.GetItem(iItemId).iCallCntrItemId, origiInvoiceId, origiInvoicePaid, EldeTro.eAttribution_t.Reservation);
						}
						else
						{
                        frm = new frmInvoice(bAutoInvoice, _Token, _mdb, iItemId, iOrderId, EldeTro.eAttribution_t.Reservation);
                    }

					// The form gets the line id, gets the line list only when it is not empty, and
					// gets the bill type chosen above.
					frm.iReservationsLineId = iReservationsLineId;
					if (lstReservationLines.Count > 0)
					{
						frm.lstReservationLines = lstReservationLines;
					}

					frm.eBillType = BillType;

					// The invoice form is non-modal for session item 6699 or the FOH flow, and
					// modal over the parent form otherwise.
					if (_Token.iItemId == 6699 || eFlowType == eFlowType_t.FOH)
					{
						frm.Show();
					}
					else
						frm.ShowDialog(frmParent);
				}
				else if ((_Token.iLicenseType & Convert.ToInt32(eLicenseType_t.InvoiceDemo)) > 0)
				{
					// The demo invoice passes true as its fourth argument and gets the line id and
					// bill type, but not the line list. It opens non-modally.
					frmInvoice frm = new frmInvoice(bAutoInvoice, _Token, _mdb, iItemId, iOrderId, true, EldeTro.eAttribution_t.Reservation)
					{
						iReservationsLineId = iReservationsLineId,
						eBillType = BillType
					};
					frm.Show();
				}
				else if ((_Token.iLicenseType & Convert.ToInt32(eLicenseType_t.EZCredit)) > 0)
				{
					// Reads the order's price, its currency (null becomes 0) and the client to
					// charge. The paying client is used unless it is null or 0, in which case the
					// order's client is used.
					sSql = "SELECT cPrice, case when iCurrency is null then 0 else iCurrency end as iCurrency, case when iPayClientId is null or iPayClientId = 0 then iClientId else iPayClientId end as iClientId from Orders WHERE iItemId = @iItemId AND iLineType = @iLineType AND iOrderId = @iOrderId";
					sSql = sSql.Replace("@iItemId", iItemId.ToString());
					sSql = sSql.Replace("@iLineType", ((int)eLineType).ToString());
					sSql = sSql.Replace("@iOrderId", iOrderId.ToString());

					ds = _mdb.ds(sSql);
                    decimal cPrice=0;
                    short iCurrency = 0;
					// If any column cannot be read, the values set so far stay and the rest keep
					// 0, so the charge form can open with price 0.
					try
					{
						iClientId = Convert.ToInt32(ds.Tables[0].Rows[0]["iClientId"]);
                        cPrice = Convert.ToDecimal(ds.Tables[0].Rows[0]["cPrice"]);
                        iCurrency = Convert.ToInt16(ds.Tables[0].Rows[0]["iCurrency"]);
                    }
					catch
					{
					}
					// The card list is marked as a hotel list when the item's license has the
					// Hotel bit. It is filled with the cards stored for this order through the
					// join table's line type.
					var cCreditCards = new GalvaRix.CreditCard.CreditCards((_Token.GetItem(iItemId).iLicenseType & (int)eLicenseType_t.Hotel) > 0);
					cCreditCards.AddRange(frmOrder.QueryCreditCards(_mdb, _Token.iLicenseType, iItemId, iOrderId, (int)CtblJoinLine.LineToJoin(eLineType), false));


					// Stored cards together with a card string on the order lead to
					// RelocateCreditCard. It gets a web service only in online mode.
					if ((cCreditCards.Count>0)&&(!string.IsNullOrEmpty(sCCard)))
					{
						CWebService cc = null;
						if (_Token.eAppMode == AppMode.OnLine)
						{ cc = new CWebService(_Token); }
						frmOrder.RelocateCreditCard(_Token, _mdb, cc, sCCard, iOrderId, iItemId, eLineType);
					}
					// The card string stored on the order is parsed and added to the end of the
					// list, so it is offered as well.
					if (!string.IsNullOrEmpty(sCCard))
					{
						EldeTro.CCard cCardTemp = new EldeTro.CCard();
						cCardTemp.FromString(sCCard);
						cCreditCards.Add(cCardTemp);
					}

					EldeTro.CCard CardToCharge = null;
					// The user picks a card only when there are any. A negative Selected leaves no
					// card, and the charge form then opens with an empty number and the current
					// month and year as expiry.
					if (cCreditCards.Count > 0)
					{
						var frm = new SelectionForm(_Token, _mdb, cCreditCards);

						frm.Text = string.Format("{0} {1}", _Token.Dictionary.Translate("select", _Token.eLang), _Token.Dictionary.Translate("credit card", _Token.eLang));
						frm.ShowDialog();

						if (frm.Selected >= 0)
						{
							CardToCharge = cCreditCards[frm.Selected];
						}
					}

					eCC_PaymentType_t PaymentType = eCC_PaymentType_t.Regular;
					int iPaymentPlans = 1;

					string sCardNumber = "";
					int iCardExpMonth = DateTime.Now.Month;
					int iCardExpYear = DateTime.Now.Year;
					string ID = "";
					string sAouthorizationNo = "";
					string sCVV = "";
					string sToken="";
					bool bEzToken = false;

					if (CardToCharge != null)
					{
						sCardNumber = CardToCharge.sCardNo;
						iCardExpMonth = CardToCharge.iExpMonth;
						iCardExpYear = CardToCharge.iExpYear;
						ID = CardToCharge.sID;
						sAouthorizationNo = CardToCharge.sAouthorizationNo;
						sCVV = CardToCharge.sCVV;
						sToken = CardToCharge.sToken;
						bEzToken = CardToCharge.bEzToken;
					}
					var frmCharge = new EZCredit(_Token, _mdb, 0);

					// A card with an authorization number opens the charge as Athorized with that
					// number. Otherwise it opens as AthorizationOnly. For example, an empty
					// sAouthorizationNo gives AthorizationOnly. The charge uses one payment of the
					// Regular type.
					frmCharge.OpenArgs("Form1", cPrice, iCurrency, (sAouthorizationNo.Length > 0 ? eCC_ActionType_t.Athorized : eCC_ActionType_t.AthorizationOnly), sAouthorizationNo, sCardNumber, "", iCardExpMonth, iCardExpYear, ID, sCVV, PaymentType, iPaymentPlans, "", false);
					frmCharge.EzToken = bEzToken;
                    frmCharge.sPciToken = sToken;
					if (CardToCharge != null)
					{
						frmCharge.EzToken = CardToCharge.bEzToken;
					}

					frmCharge.ShowDialog(frmParent);

				}
				else
				{
					// With none of the three license bits set, the reservation form is requested
					// through an event with the text "item;order;lineType;-1", for example
					// "12;345;0;-1".
					short iConvertToItem = -1;
					_Token.GeneralEvent.RaiseEvent("btShowReservationForm", iItemId.ToString() + ";" + iOrderId.ToString() + ";" + ((int)eLineType).ToString() + ";" + iConvertToItem.ToString());
				}
			}

			return 0;
		}

        /// <summary>
        /// Checks two permission rules, cancels through CReservationMgr and, for Reservation lines,
        /// asks for a reason. Exceptions are swallowed and bRet is returned as it stands: false if
        /// the cancel call threw, true if the reason form threw after a successful cancel.
        /// </summary>
        public static bool btCancelReservation(CInfoToken _Token, EZdb.CMdb _mdb, short iItemId, int iOrderId, eOrderLineType_t eLineType)
        {
            bool bRet = true;

            try
            {
                if (_Token.eUserPermission == EldeTro.eUserPermission_t.None)
                {
                    CalvoNix.CMsg.Show(_Token, _Token.Dictionary.Translate("Access denied", _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return false;
                }

                int iMinUserPermissionForCancelingReservation = 0;

                try
                {
                    // The threshold is a parameter of the item's parent item. If it is missing or
                    // unreadable, 0 is used and only the None check applies. For example,
                    // threshold 3 against user permission 2 is denied.
                    iMinUserPermissionForCancelingReservation = Convert.ToInt32(_mdb.GetParam(_Token.GetItem(iItemId).iParentItemId, "iMinUserPermission_ResCancel"));
                }
                catch
                { }

                if (iMinUserPermissionForCancelingReservation > (int)_Token.eUserPermission)
                {
                    CalvoNix.CMsg.Show(_Token, _mdb.Translate("Access denied", _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return false;
                }

                bRet = false;
                bRet = CReservationMgr.CancelReservaion(iItemId, _Token, _mdb, eLineType, iOrderId, null);
                if (bRet)
                {
                    // The cancel-reason form is shown only for the Reservation line type and only
                    // after a successful cancel.
                    if (eLineType == eOrderLineType_t.Reservation)
                    {
                        Remark frm = new Remark(_Token, _mdb, iItemId, etblTextRefType_t.Reservation, iOrderId)
                        {
                            Name = _mdb.Translate("Cancel", _Token.eLang) + " - " + _mdb.Translate("reason", _Token.eLang)
                        };
                        frm.ShowDialog();
                    }
                }
            }
            catch (Exception)
            {
            }

            return bRet;
        }

        /// <summary>
        /// Opens the cash register in extras mode and adds the chosen items to the order or to one
        /// line. It returns true when the dialog is closed without OK. It returns false when
        /// marking paid state or adding extras fails, or when any exception occurs.
        /// </summary>
        public static bool btAddExtras(Form frmParent, eFlowType_t eFlowType, CInfoToken _Token, EZdb.CMdb _mdb, short iItemId, int iOrderId, eOrderLineType_t eLineType, int iReservationsLineId)
        {
            bool bRet = true;

            int iClientId = 0;

            try
            {

                iClientId = 0;
                bool bPriceWithNoVat = false;

                // The client is taken first from the given line. The order header row (iLineType
                // 0) is used when no line was given or the line lookup gives 0.
                if (iReservationsLineId > 0)
                {
                    string sSql = string.Format("select iClientId from Reservations where iItemId = {0} and iLineId = {1}", iItemId, iReservationsLineId);
                    iClientId = _mdb.ExecuteIntScalar(sSql);
                }
                if (iClientId == 0)
                {
                    string sSql = string.Format("select iClientId from Orders where iItemId = {0} and iOrderId = {1} and iLineType = 0", iItemId, iOrderId);
                    iClientId = _mdb.ExecuteIntScalar(sSql);
                }

                string sSql_2 = string.Format("select bPriceWithNoVat from Orders where iItemId = {0} and iOrderId = {1} and iLineType = 0", iItemId, iOrderId);
                // The scalar's text is compared with Boolean true's text ("True"). Any other
                // result, including null, leaves the flag false.
                bPriceWithNoVat = (_mdb.ExecuteScaler(sSql_2) == Convert.ToBoolean(1).ToString());


                CClientLight cc = new CClientLight(_Token.GetItem(iItemId).iParentItemId, new CDBInterface(_mdb));
                cc.iClientId = iClientId;

                string sSql_3 = string.Format("select iPriceLevel from Orders where iItemId = {0} and iOrderId = {1} and iLineType = 0", iItemId, iOrderId);
                short iPriceLevel = (short)_mdb.ExecuteIntScalar(sSql_3);

                CRateConfig rateCfg = null;
                // The rate configuration is loaded only for a positive price level. Its extras
                // price level replaces the cash register's level only when it is positive.
                if (iPriceLevel > 0)
                {
                    rateCfg = new CRateConfig(new CDBInterface(_mdb, null, _Token.Cache));
                    rateCfg.LoadFromDB(iItemId, iPriceLevel);
                }

                CashRegister frmItemsList = new CashRegister(_Token, iItemId, _mdb, eCashRegisterForm_t.AddNewExtrasToExistingReservation);

              frmItemsList.bAddNewExtrasToExistingReservation_ClientNoVat = cc.bClientNoVat;
				frmItemsList.bAddNewExtrasToExistingReservation_PriceWithNoVat = bPriceWithNoVat;
                frmItemsList.eItemsType = eItemsType_t.All;

				if (rateCfg != null && rateCfg.iPriceLevel_Extras > 0)
				{
					frmItemsList.iPriceLevel = (short)rateCfg.iPriceLevel_Extras;
				}
				frmItemsList.ShowDialog(frmParent);

                if (frmItemsList.DialogResult == DialogResult.OK)
                {
                    List<CCashRegItem> ItemsList = frmItemsList.RetVal_ItemsList;

                    CWebService cc1 = null;
                    if (_Token.eAppMode == AppMode.OnLine)
                    {
                        cc1 = new CWebService(_Token);
                    }
                    // Paid marks are updated before the extras are saved: RoomExtrasAdded when a
                    // line is given, ResExtrasAdded otherwise. The extras are added only if that
                    // update succeeds, and any failure shows an error message.
                    bRet = CPaidProcs.Upd_Paid_Marks(new CDBInterface(_mdb, cc1), _Token.GetItem(iItemId).iInvoiceItemId, iItemId, iOrderId, (iReservationsLineId > 0 ? eResPaidMark_WhatChanged_t.RoomExtrasAdded : eResPaidMark_WhatChanged_t.ResExtrasAdded), iReservationsLineId);

                    if (bRet)
                    {
                        bRet = CMakeRes.AddExtrasToReservation(eCallerOrigion_t.CashReg, _Token, cc1, _mdb, iItemId, iOrderId, eLineType, iReservationsLineId, ref ItemsList);
                    }

                    if (!bRet)
                    {
                        CMsg.Show(_Token, _mdb.Msg(12, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
            catch
            {
                bRet = false;
            }

            return bRet;
        }

        /// <summary>
        /// The out values are set to 0 first, so they are defined on every return. BlockRoom gets a
        /// web service only online. The method returns false when Click returns false or anything
        /// throws. On success it reports the new room id, narrowed to short, and the split line id.
        /// </summary>
        public static bool btBlockRoom(CInfoToken _Token, EZdb.CMdb _mdb, short iItemId, int iOrderId, short iResLineId, int iReservationsLineId, eOrderLineType_t eLineType, out short iNewRoomId, out int iSplitRoom_ReservationsLineId, GalvaRix.RoomsBoard.IBlockRoom User)
        {
            iNewRoomId = 0;
            iSplitRoom_ReservationsLineId = 0;
			try
            {
                BlockRoom cBlock = new BlockRoom()
                {
                    Data = new CDBInterface(_mdb, _Token.eAppMode == AppMode.OnLine ? new CWebService(_Token) : null, _Token.Cache),
                    ItemId = iItemId,
                    OrderId = iOrderId,
                    Permission = _Token.eUserPermission,
                    ReservationsLineId = iReservationsLineId,
                    User = User,
                    ResLineId = iResLineId                    
                };

                if (!cBlock.Click())
                { return false; }

                iNewRoomId = (short)cBlock.NewRoomId;
                iSplitRoom_ReservationsLineId = cBlock.SplitRoom_ReservationsLineId;

                return true;

            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// When no access coding system is configured, nothing is done and true is returned.
        /// Otherwise it works out a validity window and a room, then drives either the ONITECK
        /// socket protocol or the ORBITA locker helpers inside a retry loop.
        /// </summary>
        public static bool btKeyCoding(Form Parent, CInfoToken _Token, EZdb.CMdb _mdb, short iItemId, int iOrderId, short iResLineId, int iReservationsLineId, eOrderLineType_t eLineType)
        {
            bool bRet = true;

            string AccessSystem = GarbeZa.MyClasses.CLock.AccessCodingSystem(_mdb);

            if (!string.IsNullOrEmpty(AccessSystem))
            {
                string sSql;
                DataSet ds = null;
                short iRoomId = 0;

                int iRoom = 0;
                List<int> lstRoom = new List<int>();

                DateTime dtStartTime, dtEndTime;

                // Line id 0 means the whole order. This path fills only the dates, so iRoom stays
                // 0 and lstRoom stays empty.
                if (iReservationsLineId == 0)
                {
                    // Takes the earliest and latest dates of the order's Adds rows. A row holding
                    // the 2000-01-01 marker uses the order's start instead.
                    sSql = string.Format("select MIN(case when A.dtValue = '2000-01-01' then O.dtStart else A.dtValue END) as dtStart, max(case when A.dtValue = '2000-01-01' then O.dtStart else A.dtValue END) as dtEnd from Adds as A inner join Orders as O on O.iItemId = A.iItemId and O.iOrderId = A.iOrderId AND O.iLineType = A.iLineType where A.iItemId = {0} and A.iOrderId = {1} and A.iLineType = 0", iItemId, iOrderId);

                    ds = _mdb.ds(sSql);

                    dtStartTime = Convert.ToDateTime(ds.Tables[0].Rows[0]["dtStart"]);
                    // The start is moved to 08:00 on its date. For example, 14:30 on the earliest
                    // day becomes 08:00 that day.
                    dtStartTime = new DateTime(dtStartTime.Year, dtStartTime.Month, dtStartTime.Day, 8, 0, 0);

                    dtEndTime = Convert.ToDateTime(ds.Tables[0].Rows[0]["dtEnd"]);
                    dtEndTime = GarbeZa.MyClasses.CLock.ToGuestCheckout(dtEndTime);
                }
                else
                {
                    sSql = string.Format("select iRoomId, dtStart, dtEnd, iSubItemId, sCheckOutTime, iOrderId from Reservations where iItemId = {0} and iLineId = {1}", iItemId, iReservationsLineId);

                    ds = _mdb.ds(sSql);

                    string sName = "";
                    string sCheckOutTime = null;

                    // The checkout time is taken from the reservation line first, then the order
                    // header, then the general parameter of the session item.
                    try
                    {
                        sCheckOutTime = ds.Tables[0].Rows[0]["sCheckOutTime"].ToString();
                    }
                    catch { }


                    if (string.IsNullOrEmpty(sCheckOutTime))
                    {
                        sSql = string.Format("select sCheckOutTime from Orders where iItemId = {0} and iOrderId = {1} and iLineType = 0", iItemId, iOrderId);

                        var dsOrder = _mdb.ds(sSql);
                        try
                        {
                            sCheckOutTime = dsOrder.Tables[0].Rows[0]["sCheckOutTime"].ToString();
                        }
                        catch { }
                    }
                    if (string.IsNullOrEmpty(sCheckOutTime))
                    {
                        sCheckOutTime = _mdb.GetParam(_Token.iItemId, "CheckOutTime");
                    }

                    try
                    {
                        iRoomId = Convert.ToInt16(ds.Tables[0].Rows[0]["iRoomId"]);
                    }
                    catch { }

                    // The room name must parse as an integer. If it does not, the sub-item name is
                    // tried. For example, "204" gives 204 and "Suite A" falls through to the
                    // sub-item. No room id shows a message and returns false, and a room number
                    // that is still 0 returns false.
                    if (iRoomId > 0)
                    {
                        sName = _mdb.RoomName(iItemId, iRoomId, _Token.eLang);
                        try
                        {
                            iRoom = Convert.ToInt32(sName);
                        }
                        catch
                        {
                            sName = _mdb.SubItemName(Convert.ToInt16(ds.Tables[0].Rows[0]["iSubItemId"]));
                            try
                            {
                                iRoom = Convert.ToInt32(sName);
                            }
                            catch
                            { }
                        }
                    }
                    else
                    {
                        CMsg.Show(_Token, _mdb.Msg(185, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }

                    if (iRoom <= 0)
                    {
                        return false;
                    }

                    lstRoom.Add(iRoom);

                    dtStartTime = Convert.ToDateTime(ds.Tables[0].Rows[0]["dtStart"]);
                    // The start is the line's start date at the current time of day minus one
                    // minute. For example, 15:20:30 now gives 15:19:30 on the start date.
                    dtStartTime = new DateTime(dtStartTime.Year, dtStartTime.Month, dtStartTime.Day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
                    dtStartTime = dtStartTime.AddMinutes(-1);

                    dtEndTime = Convert.ToDateTime(ds.Tables[0].Rows[0]["dtEnd"]);
                    // The end is the line's end plus one day, passed through ToRoomCheckout. A
                    // known checkout time then replaces the time part. It is parsed in the current
                    // culture together with the dd/MM/yyyy date, and a parse failure keeps the
                    // ToRoomCheckout value.
                    dtEndTime = dtEndTime.AddDays(1);
                    dtEndTime = GarbeZa.MyClasses.CLock.ToRoomCheckout(dtEndTime);

                    try
                    {
                        if (!string.IsNullOrEmpty(sCheckOutTime))
                        {
                            dtEndTime = Convert.ToDateTime(string.Format("{0} {1}", dtEndTime.ToString("dd'/'MM'/'yyyy"), sCheckOutTime));
                        }
                    }
                    catch
                    { }

                }

				try
				{
					string ButtonPressed = "NEW_CODING";
					ArrayList aDlgButton = new ArrayList();
					CListItem a;
					Point MousePos = Cursor.Position;

					// Each pass runs the configured system once. Success leaves the loop, and
					// failure shows a Try Again or Cancel prompt. An unlisted system name leaves
					// bRet at true, so the loop ends at once.
					while (true)
					{
						switch (AccessSystem)
						{
							case "ONITECK":
								{
									bool bCommand_CN = true;

									aDlgButton = new ArrayList();
									a = new CListItem();
									a.sKey = "NEW_CODING";
									a.sText = _Token.Dictionary.Translate("New");
									aDlgButton.Add(a);
									a = new CListItem();
									a.sKey = "COPY";
									a.sText = _Token.Dictionary.Translate("Copy");
									aDlgButton.Add(a);

									// The user picks New or Copy. Closing the dialog returns
									// false. An unreadable pick keeps the previous ButtonPressed,
									// and on a retry that is TRY_AGAIN, which counts as Copy.
									DlgTouchScreen_SelectItemFromList frm = new DlgTouchScreen_SelectItemFromList(_Token, _mdb, (MousePos.X - 5), (MousePos.Y - 5));
									frm.sCaption = _Token.Dictionary.Translate("Card Type", _Token.eLang);
									frm.Lst = aDlgButton;
									frm.bMultiLineSelection = false;
									frm.ShowDialog();

									if (frm.DialogResult == DialogResult.OK)
									{
										try
										{
											ButtonPressed = ((CListItem)((CListItemPlusDefValue)(frm.aRetVal.GetValue(0)))).sKey;
										}
										catch
										{ }
									}
									else
									{
										return false;
									}

									// CN is sent for a new card and CC for a copy.
									bCommand_CN = (ButtonPressed == "NEW_CODING" ? true : false);

									// 3>כמות העתקים

									int iQty_Of_Cards = 1;

									DlgCalculator frmQty_Of_Cards = new DlgCalculator(eDlgDigits_t.Integer)
									{
										Name = _Token.Dictionary.Translate("Qty", _Token.eLang) + " " + _Token.Dictionary.Translate("of", _Token.eLang) + " " + _Token.Dictionary.Translate("Keys", _Token.eLang)
									};
									frmQty_Of_Cards.ShowDialog();
									if (frmQty_Of_Cards.DialogResult == DialogResult.OK)
									{
										iQty_Of_Cards = frmQty_Of_Cards.iResult;
									}
									else
									{
										return false;
									}
									// The card count is held between 1 and 9, so it stays one
									// digit after the command. For example, 0 becomes 1 and 12
									// becomes 9.
									if (iQty_Of_Cards <= 0)
									{
										iQty_Of_Cards = 1;
									}
									if (iQty_Of_Cards > 9)
									{
										iQty_Of_Cards = 9;
									}

									// new private and IP params for access

									string sACCESS_IP = _mdb.GetParam("sKeyCodingSystem_IP");
									string sACCESS_PORT = _mdb.GetParam("sKeyCodingSystem_Port");

									int iPort = 0;
									// An unparsable port leaves 0, and the connect then fails into
									// the catch below as a failed coding.
									try
									{
										iPort = Convert.ToInt32(sACCESS_PORT);
									}
									catch
									{ }

									bRet = true;
									try
									{
										string sData_To_Machine_ResponseHdr, IntersnSys_Data_Line;
										int i;
										int iRet;

										// Builds a pipe-separated frame. For a new card, two cards
										// and room 204 it reads
										// "STX|CN2|1|E|204||||||12ddMMyy|20ddMMyy||||ETX\r", with
										// the start date and the end date plus one day. The part
										// up to "STX|CN2|1|" is kept to check the reply.
										sData_To_Machine_ResponseHdr = "STX|";
										sData_To_Machine_ResponseHdr += (bCommand_CN ? "CN" : "CC");
										if (iQty_Of_Cards > 1)
										{
											sData_To_Machine_ResponseHdr += iQty_Of_Cards.ToString();
										}
										sData_To_Machine_ResponseHdr += "|";

										iRet = 1;
										sData_To_Machine_ResponseHdr += iRet.ToString() + "|";

										IntersnSys_Data_Line = sData_To_Machine_ResponseHdr;

										sData_To_Machine_ResponseHdr += "E|";

										sData_To_Machine_ResponseHdr += iRoom.ToString() + "|";

										i = 0;
										sData_To_Machine_ResponseHdr += (i > 0 ? i.ToString() : "") + "|";

										sData_To_Machine_ResponseHdr += "|";
										sData_To_Machine_ResponseHdr += "|";
										sData_To_Machine_ResponseHdr += "|";
										sData_To_Machine_ResponseHdr += "|";
										sData_To_Machine_ResponseHdr += "12" + dtStartTime.ToString("ddMMyy") + "|";
										sData_To_Machine_ResponseHdr += "20" + dtEndTime.AddDays(1).ToString("ddMMyy") + "|";
										sData_To_Machine_ResponseHdr += "|";
										sData_To_Machine_ResponseHdr += "|";
										sData_To_Machine_ResponseHdr += "|";
										sData_To_Machine_ResponseHdr += "ETX\r";

										//Create a TCP/IP client socket.
										//machine name and port number for service provider
										TcpClient clientSocket = new TcpClient(sACCESS_IP, iPort);
										Byte[] bSendData_To_Machine = Encoding.ASCII.GetBytes(sData_To_Machine_ResponseHdr);

										NetworkStream networkStream = clientSocket.GetStream();
										networkStream.Write(bSendData_To_Machine, 0, bSendData_To_Machine.Length);

										//// get the data sent back
										int bytes;
										Byte[] bGetData_From_Machine = new Byte[256];
										string returndata=string.Empty;
										// A single read of up to 256 ASCII bytes. The reply counts
										// as success only if it starts with the saved header
										// prefix. A shorter reply makes Substring throw, which the
										// catch turns into a failure.
										bytes = networkStream.Read(bGetData_From_Machine, 0, bGetData_From_Machine.Length);
										returndata = Encoding.ASCII.GetString(bGetData_From_Machine, 0, bytes);
										if (returndata.Substring(0, IntersnSys_Data_Line.Length) == IntersnSys_Data_Line)
										{
											bRet = true;
										}
										else
										{
											bRet = false;
											CLogger.LogErr("btKeyCoding.Response from Machine: " + returndata);

										}

										networkStream.Close();
										clientSocket.Close();

									}
									catch (Exception)
									{
										bRet = false;
									}

									break;
								}
							case "ORBITA":
								{
									// A null locker list returns false at once, without the retry
									// prompt. An empty list burns a card with locker 0 and
									// "DoNotUseLocker", and returns that result directly.
									List<System.Tuple<string, string>> lstLockerCells = GarbeZa.MyClasses.CLock.LockerRanges(_mdb, _Token, iItemId);


									if (lstLockerCells == null)
									{
										return false;
									}

									if (lstLockerCells.Count == 0)
									{
										return GarbeZa.MyClasses.CLock.BurnAccessCard(_mdb, _Token, iItemId, 0, "DoNotUseLocker", dtStartTime, dtEndTime, iReservationsLineId, iOrderId, lstRoom);
									}

									// Get the user selection

									frmLockers frm = new frmLockers(_mdb, _Token, iItemId, lstLockerCells, GarbeZa.MyClasses.CLock.LockerMaintenance, GarbeZa.MyClasses.CLock.CardNoMaintenance);
									if (frm.ShowDialog(Parent) == DialogResult.OK)
									{
										string strCardNo = null;
										int index = frm.Locker;

										// Action 0 burns with card number "99999", 1 burns without
										// a locker, 2 activates and 3 deactivates the chosen
										// locker. Any other action, or a dialog closed without OK,
										// leaves bRet as it was, which is true on the first pass.
										// After an OK, the tblJoins table is replicated on another
										// thread from two minutes back.
										switch (frm.Action)
										{
											case 0:
												strCardNo = "99999";
												bRet = GarbeZa.MyClasses.CLock.BurnAccessCard(_mdb, _Token, iItemId, index, strCardNo, dtStartTime, dtEndTime, iReservationsLineId, iOrderId, lstRoom);
												break;
											case 1:
												strCardNo = "DoNotUseLocker";
												bRet = GarbeZa.MyClasses.CLock.BurnAccessCard(_mdb, _Token, iItemId, index, strCardNo, dtStartTime, dtEndTime, iReservationsLineId, iOrderId, lstRoom);
												break;
											case 2: // activate locker
												bRet = GarbeZa.MyClasses.CLock.ActivateLocker(_mdb, _Token, iItemId, index);
												break;
											case 3: // deactivate locker
												bRet = GarbeZa.MyClasses.CLock.DeactivateLocker(_mdb, _Token, iItemId, index, DateTime.Now);
												break;
										}
										CDoRepl.ReplOneTbl_OnDiferentThread(_Token, "tblJoins", DateTime.Now.AddMinutes(-2));
									}
									// break from case with success
									break;
								}
						}

						if (bRet)
						{
							break;
						}

						// Failure prompt, placed at the current cursor. Only choosing TRY_AGAIN
						// goes round again. Cancel, closing the dialog or another pick leaves the
						// loop with bRet false.
						ButtonPressed = "TRY_AGAIN";
						aDlgButton = new ArrayList();
						a = new CListItem();

						a.sKey = "TRY_AGAIN";
						a.sText = _Token.Dictionary.Translate("TryAgain");
						aDlgButton.Add(a);
						a = new CListItem();
						a.sKey = "CANCEL";
						a.sText = _Token.Dictionary.Translate("Cancel");
						aDlgButton.Add(a);

						MousePos = Cursor.Position;

						DlgTouchScreen_SelectItemFromList frmTryAgain = new DlgTouchScreen_SelectItemFromList(_Token, _mdb, (MousePos.X - 5), (MousePos.Y - 5));
						frmTryAgain.sCaption = _Token.Dictionary.Translate("ActionFailed", _Token.eLang);
						frmTryAgain.Lst = aDlgButton;
						frmTryAgain.bMultiLineSelection = false;
						frmTryAgain.ShowDialog();

						if (frmTryAgain.DialogResult == DialogResult.OK)
						{
							try
							{
								ButtonPressed = ((CListItem)((CListItemPlusDefValue)(frmTryAgain.aRetVal.GetValue(0)))).sKey;
							}
							catch
							{ }
						}
						else
						{
							break;
						}

						if (ButtonPressed != "TRY_AGAIN")
						{
							break;
						}
					}
				}
				catch (Exception Ex)
				{
					// Exceptions that the inner handlers do not catch are shown as a message, and
					// bRet is returned with whatever value it had.
					CMsg.Show(_Token, Ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
            }

			return bRet;
		}
    }
}
