/*
 * Opens the confirmation form for an order's reservations after deciding, in this order, whether
 * one reservation line or the whole order is shown, which form type applies, and whose language
 * and e-mail address are used. It then builds the form's XML, sets the CC recipients and filter
 * options, and shows the form modally over the given parent.
 */
using EldeTro;
using EZdb;
using EZMisc;
using CalvoNix;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace GarbeZa.MyClasses
{
	public static class CGlobalClicks
	{

		public static void btShowResConfirmation(Form _FrmParent, CInfoToken _Token, CMdb _mdb, Int16 iItemId, Int32 iOrderId, eOrderLineType_t eLineType, int iReservationsLineId, bool bShowPaid)
		{
			int iClientId = 0;
			// A specific line is kept only when the order has more than one active line of this
			// type and the user picks it; with a single line, or when the count fails and iCount
			// stays 1, the line id becomes 0 so the whole order is shown.
			if (iReservationsLineId > 0)
			{
				var sql = "select count(iLineId) from Reservations where iLineStatus = 1 AND iItemId = " + iItemId + " AND iOrderId = " + iOrderId + " AND iLineType = " + (int)eLineType;
				int iCount = 1;
				int iAns = 1;
				try
				{
					iCount = Convert.ToInt32(_mdb.ExecuteScaler(sql));
				}
				catch
				{

				}
				if (iCount > 1)
				{
					iAns = CMsg.ShowOptions(_FrmParent, _Token, _mdb.Msg(141, _Token.eLang), _mdb.Msg(142, _Token.eLang));
					// Answer 1 means the whole order, 0 cancels, and any other answer keeps the
					// chosen line.
					if (iAns == 1) iReservationsLineId = 0;
				}
				else iReservationsLineId = 0;
				if (iAns == 0) // Cancel
				{
					return;
				}
			}
			var os = new COrderSomeInfo();
			os.Fill(_mdb, iItemId, iOrderId, eLineType);

			if (iReservationsLineId > 0)
			{
				var sql = $"select iClientId from Reservations where iItemId = {iItemId} and iLineId = {iReservationsLineId}";

				try
				{
					iClientId = Convert.ToInt32(_mdb.ExecuteScaler(sql));
				}
				catch
				{
					iClientId = 0;
				}
			}
			eResFormType_t eResFormtype = eResFormType_t.ForAgentGuest;
			// The user picks the form type only for whole-order forms of an agent of Client type
			// with paid amounts hidden; the dialog's 1-based choice is shifted down by one to the
			// enum value, and closing it any other way aborts.
			if (!bShowPaid && os.eAgentType == eAgentType_t.Client && iReservationsLineId == 0)
			{
				DlgOption _dlgOption = new DlgOption(_Token);
				_dlgOption.Msg1 = _mdb.Translate("HU-Long", _Token.eLang);
				_dlgOption.Msg2 = _mdb.Translate("Agent", _Token.eLang);
				_dlgOption.Msg3 = _mdb.Translate("Guest", _Token.eLang);
				_dlgOption.ShowDialog();
				if (_dlgOption.DialogResult == DialogResult.OK)
				{
					eResFormtype = (eResFormType_t)(_dlgOption.iDialogResult - 1);
				}
				else return;

			}

			// The client from the line is replaced when no line is chosen or the line has none.
			// Guest types prefer the contact to the client; NotSet and ForAgent switch to the
			// agent's contact or paying client when the agent is of Client type, so for NotSet the
			// agent wins.
			if (iReservationsLineId == 0 || iClientId == 0)
			{
				switch (eResFormtype)
				{
					case eResFormType_t.NotSet:
					case eResFormType_t.ForPrivateGuest:
					case eResFormType_t.ForAgentGuest:
						iClientId = (os.iContactId > 0 ? os.iContactId : os.iClientId);
						break;
				}
				if (eResFormtype == eResFormType_t.NotSet || eResFormtype == eResFormType_t.ForAgent)
				{
					if (os.iAgentId > 0 && os.eAgentType == eAgentType_t.Client)
					{
						iClientId = (os.iAgentContactId > 0 ? os.iAgentContactId : os.iPayClientId);
					}
				}
			}

			eLang_t iClntLang = (eLang_t)(int)_mdb.iClientLang(iItemId, iClientId);

			frmSimpleHtml _frmsh = new frmSimpleHtml(_Token);
			if (eLineType == eOrderLineType_t.Reservation)
			{
				_frmsh.sTitle = _mdb.Translate("ReservationForm", iClntLang);
			}
			else _frmsh.sTitle = _mdb.Translate(eLineType.ToString(), iClntLang);

			// Language 0 is shown right-to-left and every other language left-to-right.
			_frmsh.eDir = (int)iClntLang == 0 ? eDir_t.rtl : eDir_t.ltr;

			_frmsh.sXslPath = XslFactory.XmlXslPath(_Token, _mdb, iClntLang, "ReservationForm.xsl");



			var sXML = CData2.xmlReservationForm(_Token, _mdb, iItemId, iOrderId, eLineType, iReservationsLineId, bShowPaid, eResFormtype);

			// Parameters are compared with true.ToString(), so only the exact text "True" turns
			// them on.
			if (_mdb.GetParam(@"SendMailViaSupplier") == true.ToString())
			{
				// Flags are inserted by replacing "<root>", and each insert lands right after it,
				// so a later flag comes before an earlier one.
				sXML = sXML.Replace("<root>", "<root><bShowbtReply>1</bShowbtReply>");
			}


			if (os.iAgentId > 0)
			{
				sXML = sXML.Replace("<root>", "<root><bIsAgent>1</bIsAgent>");
				_frmsh.eType = eSimpleHtml_t.Fax;
			}
			_frmsh.sXML = sXML;
			if ((int)iClntLang != _Token.iLang)
			{
				_frmsh.eForceLang = iClntLang;
			}

			string sGuestEMailAdd = _mdb.sEmailAdd(iItemId, iClientId);
			_frmsh.sEmailAdd = sGuestEMailAdd;



			var bSendResConfCopyToPropertyOwner = false;
			// For foreign items the setting is read from the call-centre item, under a key ending
			// in ";" plus the item id.
			if (!_Token.GetItem(iItemId).bForeignItem)
			{
				bSendResConfCopyToPropertyOwner = _mdb.GetParam(iItemId, "bSendResConfCopyToPropertyOwner") == true.ToString();
			}
			else
			{
				bSendResConfCopyToPropertyOwner = _mdb.GetParam(_Token.GetItem(iItemId).iCallCntrItemId, "bSendResConfCopyToPropertyOwner;" + iItemId.ToString()) == true.ToString();
			}
			string sPropertyOwnerEMailAdd = null;
			CItem _item = _Token.GetItem(iItemId);
			if (bSendResConfCopyToPropertyOwner)
			{

				if (_item.iPropertyOwnerId > 0)
				{
					if (!_item.bForeignItem)
					{
						sPropertyOwnerEMailAdd = _mdb.sEmailAdd(iItemId, _Token.GetItem(iItemId).iPropertyOwnerId);
					}
					else
					{
						sPropertyOwnerEMailAdd = _mdb.sEmailAdd(_item.iCallCntrItemId, _Token.GetItem(iItemId).iPropertyOwnerId);
					}

				}
				else
				{
					// When the item has no property owner id, the owner address is looked up from
					// the order instead.
					sPropertyOwnerEMailAdd = CMisc.GetPropertyOwner_EMailAdd(_mdb, _Token.Item, iItemId, iOrderId, eOrderLineType_t.Reservation);
				}
			}



			// Head office stations can add the item's own address, joined to any owner address
			// with ";".
			if (_Token.bHeadOfficeStation && _mdb.GetParam(_item.iRealParentItemId, "SendConfirmationCopyToHotel") == true.ToString())
			{
				if (sPropertyOwnerEMailAdd == null) sPropertyOwnerEMailAdd = "";
				if (sPropertyOwnerEMailAdd.Length > 0)
				{
					sPropertyOwnerEMailAdd = sPropertyOwnerEMailAdd + ";" + _mdb.sEmailAdd(iItemId);
				}
				else
				{
					sPropertyOwnerEMailAdd = _mdb.sEmailAdd(iItemId);
				}
			}

			if (sPropertyOwnerEMailAdd != null && sPropertyOwnerEMailAdd.Length > 0)
			{
				_frmsh.sCC = sPropertyOwnerEMailAdd;
			}


			_frmsh.eType = eSimpleHtml_t.Fax;
			// The fifth argument is true only when iResMode is 0 and the whole order is shown.
			_frmsh.SetOrder(iOrderId, iItemId, _Token.Item.iRealParentItemId, eLineType, os.iResMode == 0 && iReservationsLineId == 0, iReservationsLineId);




			_frmsh.LoadHtml(500, 360, _mdb);


			_frmsh.bUseFilter = true;
			_frmsh.sFilterName = "SimpleFilter";
			// Each filter option is "key;label", with keys 0 to 4.
			_frmsh.AddFilterOption = "0;" + _Token.Dictionary.Translate("ClientCopy", _Token.eLang);
			_frmsh.AddFilterOption = "1;" + _Token.Dictionary.Translate("HU-Long", _Token.eLang);
			_frmsh.AddFilterOption = "2;" + _Token.Dictionary.Translate("Voucher", _Token.eLang) + " - " + _Token.Dictionary.Translate("without", _Token.eLang) + " " + _Token.Dictionary.Translate("Prices", _Token.eLang);

			_frmsh.AddFilterOption = "3;" + _Token.Dictionary.Translate("ChannelVersion", _Token.eLang);

			_frmsh.AddFilterOption = "4;" + _Token.Dictionary.Translate("Printing Version", _Token.eLang);
			_frmsh.bIsNotDialog = false;
			_frmsh.ShowDialog(_FrmParent);
		}



	}



}
