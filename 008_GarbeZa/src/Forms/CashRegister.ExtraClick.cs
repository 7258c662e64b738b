/*
 * Handles a click on an extra in the cash register form. If the extra requires a client, it makes
 * sure one is identified and lets the cashier choose the client or one of the client's active
 * children. It then settles whether the line is paid regularly or by coupon and adds it through
 * Extra_Click_Like. A coupon chosen while _iMultiply is above 1 is added one unit at a time. The
 * Extra_Click_Like overloads fill in default arguments and forward to longer ones, ending at the
 * overload that also takes barcode, quantity, use-barcode and search strings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Security.Permissions;
using System.ServiceModel;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using EldeTro;
using EZdb;
using GalvaRix;
using EZMisc;
using CalvoNix;
using CalvoNix.Forms;

namespace GarbeZa.Forms
{
	public partial class CashRegister : Form
	{
		/// <summary>
		/// Returns without adding anything when the extra id is not in _lstExtras, when no client
		/// gets identified, or when a selection dialog is not confirmed with OK.
		/// </summary>
		private void Extra_Click(
			short iExtraId,
			RealizeType Type = RealizeType.NOT_MIMUSH,
			string FullBarcode = null,
			string Qty = null,
			string UseBarcode = null,
			string Search = null
		)
		{
			CLogger.LogErr($"Extra_Click: {iExtraId}, {Type.ToString()}, {FullBarcode}, {Qty}, {UseBarcode}, {Search}");

			bool bZeroPice = false;
			bool bFixMenuSon = false;
			ePayMathod_e ePayMathod = ePayMathod_e.REG;
			int iClientId = 0;
			short iChildIndex = 0;
			string sClientName = "";
			List<GalvaRix.Timing.Activity> lstActvTiming = null;
			CExtra Extra = _lstExtras.GetExtraBy_iExtraId(iExtraId);
			if (Extra != null)
			{
				CLogger.LogErr($"Extra_Click: {"Extra != null"}");

				if (Extra.bMust_Identify_Client)
				{
					if (_Client.iClientId == 0)
					{
						// With no client yet, it runs the same action as the change-client button,
						// and the check below sees whether that produced a client.
						this.On_Click("btChangeClient");
					}

					if (_Client.iClientId > 0)
					{
						iClientId = _Client.iClientId;
						sClientName = _Client.sFullName;
						iChildIndex = 0;
						CDBInterface db =  new CDBInterface(_mdb, null, _Token.Cache);
						Dictionary<int, EldeTro.CClientChild> dctChilds = new Dictionary<int, EldeTro.CClientChild>();
						// Gathers the client's active children keyed by their index, which is
						// parsed from each join row's text; a repeated index makes Dictionary.Add
						// throw.
						foreach (EldeTro.Cache.bxtblJoins oJoin in db.TblJoins(_Client.iItemId, EldeTro.eJoinType_t.LinesWithChild_ClientsChild, _Client.iClientId))
						{
							if (oJoin.bActive)
							{
								EldeTro.CClientChild child = new EldeTro.CClientChild();
								child.FromString(oJoin.sText);
								dctChilds.Add(child.iIndex, child);
							}
						}

						bool bParentHasSign = true;
			
						if (dctChilds.Count > 0)
						{
							ArrayList Lst = new ArrayList();
							CListItem LstItem = new CListItem();
							// In the list each row's key is either "Disabled" or the index to
							// return; the parent row uses "0", which below means the client
							// themself.
							LstItem.sKey = Extra.iMaxAge > 0? "Disabled" : "0";
							if (Extra.iSurveyId > 0 && !bParentHasSign)
							{
								LstItem.sKey = "Disabled";
							}
							LstItem.sText = _Client.sFullName;
							Lst.Add(LstItem);
							foreach (KeyValuePair<int, EldeTro.CClientChild> child in dctChilds)
							{
								LstItem = new CListItem();
								// A child is blocked by age only when the extra sets a maximum:
								// with iMaxAge 12, a child aged 14 gets "Disabled" and a child
								// aged 10 gets its own index.
								LstItem.sKey = Extra.iMaxAge > 0 && child.Value.iAge > Extra.iMaxAge? "Disabled" : child.Value.iIndex.ToString();
								if (Extra.iSurveyId > 0 && !bParentHasSign)
								{
									LstItem.sKey = "Disabled";
								}
								else if (Extra.iSurveyId > 0 && bParentHasSign && !child.Value.bSign)
								{
									LstItem.sKey = "Disabled";
								}
								LstItem.sText = $"{child.Value.sFullName} ({child.Value.iAge})";
								Lst.Add(LstItem);
							}

							Point pntCursor = Cursor.Position;
							DlgTouchScreen_SelectItemFromList Dlg = new DlgTouchScreen_SelectItemFromList(_Token, _mdb, pntCursor.X - 5, pntCursor.Y - 5);
							Dlg.sCaption = _Token.Dictionary.Translate("PriceLevel");
							Dlg.Lst = Lst;
							Dlg.ShowDialog(this);
							if (Dlg.DialogResult == DialogResult.OK)
							{
								// The chosen row's key is turned back into a child index; 0 keeps
								// the parent's name, and a positive index takes that child's name.
								iChildIndex = Convert.ToInt16(((CListItem) Dlg.RetVal).sKey);
								if (iChildIndex > 0)
								{
									sClientName = dctChilds[iChildIndex].sFullName;
								}
							}
							else
							{
								return;
							}
						}
					}
					else
					{
						return;
					}
				}
				// In the normal realize mode, coupon-only extras get a payment choice unless the
				// form is adding to an existing reservation or selecting items without needing a
				// price.
				if (Type == RealizeType.NOT_MIMUSH && (this._CashRegisterFormType != eCashRegisterForm_t.AddNewExtrasToExistingReservation && this._CashRegisterFormType != eCashRegisterForm_t.ItemSelection_NoNeedPrice) && Extra.bByCouponOnly)
				{
					CLogger.LogErr($"Extra_Click: {"1"}");
					// With a positive price, the cashier picks Regular (key "1") or the coupon
					// option (key "2"); with no price, coupon payment is set directly.
					if (((BCExtra) Extra).GetPrice(0, 0) > 0)
					{
						CLogger.LogErr($"Extra_Click: {"Extra.GetPrice(0, 0) > 0"}");
						ArrayList Lst = new ArrayList();
						CListItem LstItem = new CListItem();
						LstItem.sKey = "1";
						LstItem.sText = _Token.Dictionary.Translate("Regular");
						Lst.Add(LstItem);
						LstItem = new CListItem();
						LstItem.sKey = "2";
						LstItem.sText = _Token.Dictionary.Translate("DTS");
						Lst.Add(LstItem);
						Point pntCursor = Cursor.Position;
						DlgTouchScreen_SelectItemFromList Dlg = new DlgTouchScreen_SelectItemFromList(_Token, _mdb, pntCursor.X - 5, pntCursor.Y - 5);
						Dlg.sCaption = _Token.Dictionary.Translate("select", _Token.eLang);
						Dlg.Lst = Lst;
						CLogger.LogErr($"Extra_Click: {"Dlg.ShowDialog(this)"}, {Lst.Count}");
						Dlg.ShowDialog(this);
						if (Dlg.DialogResult == DialogResult.OK)
						{
							CLogger.LogErr($"Extra_Click: {"Dlg.DialogResult == DialogResult.OK"}");
							ePayMathod = ((((CListItem) Dlg.RetVal).sKey == "2") ? ePayMathod_e.COUPON : ePayMathod_e.REG);
						}
						else
						{
							CLogger.LogErr($"Extra_Click: {"Dlg.DialogResult != DialogResult.OK"}");
							return;
						}
					}
					else
					{
						ePayMathod = ePayMathod_e.COUPON;
					}
				}
				else if (Type == RealizeType.IS_COUPON)
				{
					CLogger.LogErr($"Extra_Click: {"2"}");
					ePayMathod = ePayMathod_e.COUPON;
				}
				// A coupon line with a multiplier is split into single units. _iMultiply is reset
				// to 1 so each call adds one unit; with _iMultiply 3 there are three calls.
				if (ePayMathod == ePayMathod_e.COUPON && _iMultiply > 1 && Type != RealizeType.IS_COUPON)
				{
					CLogger.LogErr($"Extra_Click: {"3"}");
					int iSize = _iMultiply;
					_iMultiply = 1;
					bool bLikeCoupon = true;
					for (int i = 0; i < iSize; i++)
					{
						Extra_Click_Like(iExtraId, bZeroPice, null, null, bFixMenuSon, "", bLikeCoupon, ePayMathod, Type == RealizeType.IS_MIMUSH);
						// Reads the last entry of _CashReg_Items.lst as the line just added and
						// keeps its coupon id and unit price in fields; both are cleared to 0
						// after the loop.
						_iLastCouponId = _CashReg_Items.lst[_CashReg_Items.lst.Count - 1].iCouponId;
						_cLastCouponValue = _CashReg_Items.lst[_CashReg_Items.lst.Count - 1].cUnitPrice;
					}
					_iLastCouponId = 0;
					_cLastCouponValue = 0;
				}
				else
				{
					CLogger.LogErr($"Extra_Click: {"4"}");
					bool bLikeCoupon = Type == RealizeType.IS_COUPON;
					{
						// Any other case makes one call that passes the barcode, quantity and
						// search values through.
						List<CCashRegItem> Items = Extra_Click_Like(iExtraId, bZeroPice, null, null, bFixMenuSon, "", bLikeCoupon, ePayMathod, Type == RealizeType.IS_MIMUSH, FullBarcode, Qty, UseBarcode, Search);
						// The client, child index and name are set only on the first returned
						// item.
						if (iClientId > 0 && Items != null && Items.Count > 0)
						{
							Items[0].iClientId = iClientId;
							Items[0].iChildIndex = iChildIndex;
							Items[0].sClientName = sClientName;
						}
						if (Extra.bIsActivity && Items != null && Items.Count > 0)
						{
							// For an activity extra, only the first activity join decides the
							// type, and lst.First() throws if there are no joins.
							List<EldeTro.Cache.bxActivitiesJoinExtras> lst = _DBInterface.ActivitiesJoinExtras(Extra.iItemId, Extra.iExtraId);
							var eType = _DBInterface.ActivitiesType(lst.First().iExtraItemId, lst.First().iActivityId);
							// Bit 1 of the activity type opens the activity board. With iType 3
							// the board opens because 3 & 1 is 1; with iType 2 it does not.
							if ((eType.iType & 1) > 0)
							{
								short iQty = Items[0].iQty;
								lstActvTiming = DlgActivityBoard(Items[0].iIndex, Extra, iQty);
							}
						}
						if (lstActvTiming != null)
						{
							Items[0].lstActvTiming = lstActvTiming;
						}
					}
				}
			}
		}

		/// <summary>
		/// Shortest overload, which forwards with bMultiply set to false.
		/// </summary>
		private List<CCashRegItem> Extra_Click_Like(
			short iExtraId,
			bool bZeroPrice,
			CFixedMenuDish FixedMenuDish,
			CFixedMenuDish PrePaidDish,
			bool bFixMenuSon,
			string sFixedMenuSon_sDish)
		{
			bool bMultiply = false;
			return Extra_Click_Like(iExtraId, bZeroPrice, FixedMenuDish, PrePaidDish, bFixMenuSon, sFixedMenuSon_sDish, bMultiply);
		}

		/// <summary>
		/// Forwards with regular payment and with the line not marked as mimush.
		/// </summary>
		private List<CCashRegItem> Extra_Click_Like(
			short iExtraId,
			bool bZeroPrice,
			CFixedMenuDish FixedMenuDish,
			CFixedMenuDish PrePaidDish,
			bool bFixMenuSon,
			string sFixedMenuSon_sDish,
			bool bMultiply)
		{
			ePayMathod_e ePayMathod = ePayMathod_e.REG;
			bool bIsMimushLine = false;
			return Extra_Click_Like(iExtraId, bZeroPrice, FixedMenuDish, PrePaidDish, bFixMenuSon, sFixedMenuSon_sDish, bMultiply, ePayMathod, bIsMimushLine);
		}

		/// <summary>
		/// Keeps the given payment method, and forwards with bMultiply false and the line not
		/// marked as mimush.
		/// </summary>
		private List<CCashRegItem> Extra_Click_Like(
			short iExtraId,
			bool bZeroPrice,
			CFixedMenuDish FixedMenuDish,
			CFixedMenuDish PrePaidDish,
			bool bFixMenuSon,
			string sFixedMenuSon_sDish,
			ePayMathod_e ePayMathod)
		{
			bool bMultiply = false;
			bool bIsMimushLine = false;
			return Extra_Click_Like(iExtraId, bZeroPrice, FixedMenuDish, PrePaidDish, bFixMenuSon, sFixedMenuSon_sDish, bMultiply, ePayMathod, bIsMimushLine);
		}

		/// <summary>
		/// Forwards with null barcode, quantity, use-barcode and search values.
		/// </summary>
		private List<CCashRegItem> Extra_Click_Like(
			short iExtraId,
			bool bZeroPrice,
			CFixedMenuDish FixedMenuDish,
			CFixedMenuDish PrePaidDish,
			bool bFixMenuSon,
			string sFixedMenuSon_sDish,
			bool bMultiply,
			ePayMathod_e ePayMathod,
			bool bIsMimushLine)
		{
			string fullBarcode = null;
			string qty = null;
			string useBarcode = null;
			string search = null;
			return Extra_Click_Like(iExtraId, bZeroPrice, FixedMenuDish, PrePaidDish, bFixMenuSon, sFixedMenuSon_sDish, bMultiply, ePayMathod, bIsMimushLine, fullBarcode, qty, useBarcode, search);
		}
	}
}
