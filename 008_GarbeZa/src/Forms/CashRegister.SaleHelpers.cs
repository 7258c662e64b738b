/*
 * Keeps the cash register's sale-time state in step with the HTML pages hosted in its browser
 * controls, reading and writing elements by id. The group-sum switch and running total are stored
 * as `_mdb` parameters, so they outlive the form. SelectRoom attaches a room charge, either
 * through a room dialog or by reading a lock tag and finding its active order or reservation. It
 * checks for a usable card, switches the form and invoice type to room charge and swaps the pay
 * buttons, and ClearRoom undoes each of these steps. Coupon and activity-board dialogs hand back
 * extras or timings, and HandleDynamicInventory lowers today's stock for each sold line.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Windows.Forms;
using System.Web.Services.Protocols;
using System.Linq;
using CalvoNix;

namespace GarbeZa.Forms
{
    public partial class CashRegister : Form
    {
        /// <summary>
        /// The getter reads the walk-in name box. The setter writes the name there, disables the
        /// box while a name is set and clears `disabled` when it is empty. It also copies the name
        /// into the items list header, which falls back to `_WalkInCustomer_ClientName` when the
        /// name is empty.
        /// </summary>
        private string Gui_ClientName
        {
            get { return wbRigntBottom.Document.GetElementById("tbsWalkInCustomer_Name").GetAttribute("value"); }
            set
            {
                HtmlElement Element = wbRigntBottom.Document.GetElementById("tbsWalkInCustomer_Name");
                Element.SetAttribute("value", value);
                Element.SetAttribute("disabled", string.IsNullOrEmpty(value) ? "" : "disabled");
                Element = wbItemsList.Document.GetElementById("lblClientName_2");
                Element.InnerHtml = string.IsNullOrEmpty(value) ? _WalkInCustomer_ClientName : value;
            }
        }

        /// <summary>
        /// Shows the coupon dialog and, on OK, converts the chosen balance into coupon extras for
        /// the current item. Cancelling returns an empty list. When the conversion yields nothing,
        /// companies 10 and 12 show the converter's own message and company 11 shows message 2007
        /// with the benefit id. Other companies return the empty list silently.
        /// </summary>
        private List<GalvaRix.Coupon.CouponExrtra> TryFindingExtraFromCoupon()
        {
            // Reset before the dialog opens, so a cancelled or empty lookup does not leave the
            // previous coupon's item id behind.
            _iLastCouponItemId = 0;

            SelectAllCoupon F = new SelectAllCoupon(_mdb, _Token, string.Empty);
            // Hands the dialog the lazily loaded company map, which is fetched on the first coupon
            // lookup.
            F.CouponCompany = CouponCompany;
            List < GalvaRix.Coupon.CouponExrtra> Extras = new List<GalvaRix.Coupon.CouponExrtra>();

            F.ShowDialog(this);
            if (F.DialogResult == DialogResult.OK)
            {
                GalvaRix.Coupon.ExternalCoupons Converting = new GalvaRix.Coupon.ExternalCoupons
                {
                    Balance = F.Balance,
                    Company = (byte)F.Company,
                    Data = new EZdb.CDBInterface(_mdb, null, _Token.Cache),
                    ItemId = _Item.iItemId,
                    Search = F.SearchId
                };
                // Convert must run before reading `Coupons` or `Msg`, because those results are
                // only filled by it.
                Converting.Convert();
                Extras = Converting.Coupons;
                if (Extras.Count == 0)
                {
                    switch (F.Company)
                    {
                        case 10:
                            CMsg.Show(_Token, Converting.Msg, MessageBoxButtons.OK, MessageBoxIcon.Information);
                            break;
                        case 11:
                            // Takes the benefit id from the first balance item, so this case needs
                            // `Balance.Items` to hold at least one entry.
                            CMsg.Show(_Token, string.Format(_mdb.Msg(2007, _Token.eLang), F.Balance.Items[0].BenefitId), MessageBoxButtons.OK, MessageBoxIcon.Information);
                            break;
                        case 12:
                            CMsg.Show(_Token, Converting.Msg, MessageBoxButtons.OK, MessageBoxIcon.Information);
                            break;
                        default:
                            break;
                    }
                }
            }
            return Extras;
        }

        /// <summary>
        /// Loaded once for the current item and cached. A null backing field means it has not been
        /// fetched yet.
        /// </summary>
        private Dictionary<int, int> CouponCompany
        {
            get
            {
                if(_CouponCompany == null)
                    _CouponCompany = CouponRecieving.GetCouponCompany(_mdb, _Item.iItemId, _Token.Cache);
                return _CouponCompany;
            }
        }

        /// <summary>
        /// Makes the group-sum area visible. If the switch is on, it adds the amount to the stored
        /// total and shows the total. Otherwise it shows 0.00 and leaves the stored total alone,
        /// since switching off through IsGroupSum_ON already resets it. For example, a stored
        /// "12.50" plus 7.5 is saved as "20.00" and shown with N2 formatting.
        /// </summary>
        private void AddToGroupSum(decimal cAmount)
        {
            HtmlElement Element = wbLeft_Bottom.Document.GetElementById("GroupSum");
            wbLeft_Bottom.Document.InvokeScript("Show", new string[] { Element.Id });
            if (IsGroupSum_ON)
            {
                decimal cGroupSum = 0;
                // A missing or unparsable stored value is swallowed here, so the total starts
                // again from zero.
                try { cGroupSum = Convert.ToDecimal(_mdb.GetParam("cGroupSum")); }
                catch { }
                cGroupSum += cAmount;
                _mdb.SetParam("cGroupSum", cGroupSum.ToString());
                Element = wbLeft_Bottom.Document.GetElementById("lblGroupSum");
                Element.InnerHtml = cGroupSum.ToString("N2");
                Element = wbLeft_Bottom.Document.GetElementById("btGroupSum");
                // Turns the button into its remove state. "btFilterCalendar" does not occur inside
                // "btRemoveFilterCalendar", so calling this again leaves the src unchanged.
                Element.SetAttribute("src", Element.GetAttribute("src").Replace("btFilterCalendar", "btRemoveFilterCalendar"));
                Element.SetAttribute("title", _mdb.Msg(1994, _Token.eLang));
            }
            else
            {
                Element = wbLeft_Bottom.Document.GetElementById("lblGroupSum");
                Element.InnerHtml = 0.ToString("N2");
                Element = wbLeft_Bottom.Document.GetElementById("btGroupSum");
                // The reverse swap back to the filter image; it is harmless if the image is
                // already in that state.
                Element.SetAttribute("src", Element.GetAttribute("src").Replace("btRemoveFilterCalendar", "btFilterCalendar"));
                Element.SetAttribute("title", _mdb.Msg(1993, _Token.eLang));
            }
        }

        /// <summary>
        /// Stored as the text of a bool. Only an exact "True" reads as on, so a missing or
        /// different value means off. Switching off also resets the stored sum to "0".
        /// </summary>
        private bool IsGroupSum_ON
        {
            get { return _mdb.GetParam("bGroupSum_ON") == true.ToString(); }
            set
            {
                _mdb.SetParam("bGroupSum_ON", value.ToString());
                if (!value)
                    _mdb.SetParam("cGroupSum", 0.ToString());
            }
        }

        /// <summary>
        /// For each register line whose extra uses dynamic inventory, it reports the sale to the
        /// service as a negative quantity for today. It then writes the quantity the service
        /// returns into today's join row, but only when that row already exists. Any exception
        /// stops the loop and returns false. Lines handled before the failure keep their updates.
        /// </summary>
        private bool HandleDynamicInventory(EZdb.CWebService Service)
        {
            bool bRetVal = true;

            try
            {
                foreach (CCashRegItem item in _CashReg_Items.lst)
                {
                    // Expects every line's extra id to be present in `_lstExtras`. A missing extra
                    // fails on the next line and ends in the catch.
                    GalvaRix.CExtra extra = _lstExtras.GetExtraBy_iExtraId(item.iExtraId);
                    if (extra.bDynamicInventory)
                    {
                        // Selling 3 units sends -3. The returned count is what gets stored as
                        // `sText` below.
                        int iQty = Service.UpdDynamicInventory_Line(extra.iItemId, extra.iExtraId, DateTime.Today, -1 * item.iQty);
                        EZdb.CDBInterface DBInterface = new EZdb.CDBInterface(_mdb);
                        // The right id of a dynamic-inventory join is today's day number from
                        // `iDays_from_year_2000`, so each extra has one row per day.
                        DataView Rows = DBInterface.dvTblJoin_ByLeftId_n_RightId(extra.iItemId, EldeTro.eJoinType_t.eDynamicInventory, extra.iExtraId, EldeTro.CMisc.iDays_from_year_2000(DateTime.Today));
                        if (Rows != null && Rows.Count > 0)
                        {
                            EldeTro.CtblJoinLine JoinLine = new EldeTro.CtblJoinLine(new EZdb.CDBInterface(_mdb))
                            {
                                eJoinType = EldeTro.eJoinType_t.eDynamicInventory,
                                bActive = true,
                                iItemId = extra.iItemId,
                                iLeftId = extra.iExtraId,
                                iRightId = EldeTro.CMisc.iDays_from_year_2000(DateTime.Today),
                                sText = iQty.ToString()
                            };
                            JoinLine.InsUpd();
                        }                        
                    }
                }
            }
            catch { 
                bRetVal = false; 
            }

            return bRetVal;
        }

        /// <summary>
        /// Acts as a toggle. With no room charge, or one whose reservation line id is 0, it tries
        /// to select a room. Otherwise it clears the room. An order found by tag keeps
        /// `iReservationsLineId` at 0, so the next call goes down the selection path again. The GUI
        /// reload and focus at the end run on both paths, and also when nothing was found.
        /// </summary>
        private void SelectRoom(bool RoomByTag, string sId)
        {
            string sRoomName = string.Empty;

            if (_RoomChargeInfo == null || _RoomChargeInfo.iReservationsLineId == 0)
            {
                CRoomChargeInfo info = null;
                if (!RoomByTag) // select room
                {
                    DlgSelectRoom F = new DlgSelectRoom();
                    info = F.SelectRoom(_Token, this, _mdb, ref sRoomName);
                }
                else // By tag
                {
                    // With no coding system configured, `info` stays null and only the GUI reload
                    // at the end runs.
                    string sCodingSys = MyClasses.CLock.AccessCodingSystem(_mdb);
                    if (!(sCodingSys is null))
                    {
                        // This coding system returns at once, skipping the GUI reload and focus.
                        if (sCodingSys == "ONITECK") return;

                        string LockId = null;
                        // For this item the tag read is skipped and a fixed lock id is used.
                        if (_Token.iItemId == 1002) LockId = "202";
                        else
                        {
                            try
                            {
                                // An unreachable endpoint shows messages 1167 and 1168 and stops
                                // here. Any other failure leaves `LockId` null, which leads to
                                // message 1128 below.
                                LockId = MyClasses.CLock.Read(MyClasses.CLock.Auth(_mdb));
                            }
                            catch (System.ServiceModel.EndpointNotFoundException ex)
                            {
                                CMsg.Show(this, _Token, _mdb.Msg(1167, _Token.eLang) + "\n" + _mdb.Msg(1168, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Error);
                                return;
                            }
                            catch (Exception ex)
                            {
                            }

                        }
                        if (String.IsNullOrEmpty(LockId))
                        {
                            CMsg.Show(this, _Token, _mdb.Msg(1128, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }
                        // Finds the active by-tag joins for this lock on the reservation item.
                        // `Convert.ToInt32` throws if the lock id is not numeric.
                        string sSQL = string.Format("select sText from tblJoins where iItemId = {0} and iJoinType = {1} and iLeftId = {2} and bActive = 1", _iResItemId, Convert.ToInt16(EldeTro.eJoinType_t.eByTag), Convert.ToInt32(LockId));
                        DataSet ds = _mdb.ds(sSQL);

                        string sLastRecord = null;
                        // Each `sText` holds the type, the id and a date, separated by commas. The
                        // loop keeps the first row whose safe checkout, computed from the third
                        // field, has not passed yet. If every row has expired, `sLastRecord` ends
                        // as null.
                        foreach (DataRow row in ds.Tables[0].Rows)
                        {
                            sLastRecord = row["sText"].ToString();

                            if (MyClasses.CLock.ToSafeCheckout(Convert.ToDateTime(sLastRecord.Split(',')[2])) >= DateTime.Now) break;
                            sLastRecord = null;
                        }

                        if (!String.IsNullOrEmpty(sLastRecord))
                        {
                            string stype = sLastRecord.Split(',')[0];
                            if (stype == "O") //Order
                            {
                                //Retreive order info:
                                int iOrderId = Convert.ToInt32(sLastRecord.Split(',')[1]);
                                // Reads the order header (line type 0) and assumes the row exists.
                                sSQL = string.Format("select iClientId, bPriceWithNoVat from Orders where iItemId = {0} and iOrderId = {1} and iLineType = 0", _iResItemId, iOrderId);
                                ds = _mdb.ds(sSQL);
                                info = new CRoomChargeInfo();
                                info.iItemId = _iResItemId;
                                info.iOrderId = iOrderId;
                                info.iReservationsLineId = 0;
                                info.iClientId = Convert.ToInt32(ds.Tables[0].Rows[0]["iClientId"]);
                                info.bOrderPriceWithNoVat = Convert.ToBoolean(ds.Tables[0].Rows[0]["bPriceWithNoVat"]);
                                info.bByTag = true;
                            }
                            else if (stype == "R") //Reservation
                            {
                                int iLineId = Convert.ToInt32(sLastRecord.Split(',')[1]);
                                sSQL = string.Format("select iRoomId, iSubItemId from Reservations where iItemId = {0} and iLineId = {1} and iLineType = 0", _iResItemId, iLineId);
                                ds = _mdb.ds(sSQL);
                                short iSubItemId = Convert.ToInt16(ds.Tables[0].Rows[0]["iSubItemId"]);
                                short iRoomId = Convert.ToInt16(ds.Tables[0].Rows[0]["iRoomId"]);
                                // The room charge info and the room name are built from the
                                // reservation's sub-item and room.
                                info = DlgSelectRoom.RoomChargeInfo(iSubItemId, iRoomId, _mdb, _Token, this, ref sRoomName);
                                info.bByTag = true;
                            }
                        }
                    }
                }

                if (info != null)
                {
                    bool bSignatureExist = false;
                    // Looks for a card on the order header. A failing query or a null result
                    // becomes an empty string.
                    string sCreditCardSql = string.Format("select sCCard from Orders where iItemId = {0} and iOrderId = {1} and iLineType = 0", info.iItemId, info.iOrderId);
                    string sCreditCard = "";
                    try { sCreditCard = _mdb.ExecuteScaler(sCreditCardSql); }
                    catch { }
                    if (sCreditCard == null)
                        sCreditCard = "";
                    // With a card string, the card is relocated and parsed, and its checked flag
                    // counts as a signature. Without one, any active saved card counts instead.
                    if (sCreditCard.Length > 0)
                    {
                        frmOrder.RelocateCreditCard(_Token, _mdb, new EZdb.CWebService(_Token), sCreditCard, info.iOrderId, info.iItemId, (EldeTro.eOrderLineType_t)info.iLineType);
                        EldeTro.CCard S = new EldeTro.CCard();
                        S.FromString(sCreditCard);
                        bSignatureExist = S.bChecked;
                    }
                    else
                    {
                        List<EldeTro.CCard> SavedCreditCards = frmOrder.QueryCreditCards(_mdb, _Token.iLicenseType, info.iItemId, info.iOrderId, info.iLineType, false);
                        foreach(EldeTro.CCard creditCard in SavedCreditCards)
                        {
                            if (creditCard.bActive)
                            {
                                bSignatureExist = true;
                                break;
                            }
                        }
                    }

                    // This only warns. The room charge is still applied.
                    if (!bSignatureExist) // no signature + card cannot be charged
                    {
                        CMsg.Show(this, _Token,_Token.Dictionary.Translate("note") + "!\n" + _mdb.Msg(420, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }

                    // Copies the fields into the existing instance when there is one, rather than
                    // replacing the object.
                    if (_RoomChargeInfo == null)
                        _RoomChargeInfo = new CRoomChargeInfo();
                    _RoomChargeInfo.iItemId = info.iItemId;
                    _RoomChargeInfo.iOrderId = info.iOrderId;
                    _RoomChargeInfo.iReservationsLineId = info.iReservationsLineId;
                    _RoomChargeInfo.iClientId = info.iClientId;
                    _RoomChargeInfo.bOrderPriceWithNoVat = info.bOrderPriceWithNoVat;
                    _RoomChargeInfo.bByTag = info.bByTag;

                    // The client id must be set before `sFullName` is read, so the name belongs to
                    // the room's client.
                    _Client.iClientId = _RoomChargeInfo.iClientId;
                    string sClientFullName = _Client.sFullName;

                    // ClearRoom switches these back to WalkInCustomer and InvoiceReciept.
                    _CashRegisterFormType = eCashRegisterForm_t.LobbyBar;
                    _eInvoiceType = EldeTro.eInvoiceType_t.RoomCharge;

                    //set room label
                    HtmlElement Element = wbRigntBottom.Document.GetElementById("lblClient");
                    Element.InnerHtml = sClientFullName;
                    Gui_ClientName = sClientFullName;
                    Element = wbRigntBottom.Document.GetElementById("tbsWalkInCustomer_Id");
                    Element.SetAttribute("value", "");
                    Element.SetAttribute("disabled", "disabled");
                    // `sId` is the clicked button in `webBrowser1`. Its tooltip now offers to
                    // clear the room or tag, which matches the toggle above.
                    Element = webBrowser1.Document.GetElementById(sId);
                    if (!RoomByTag)
                        Element.SetAttribute("title", _Token.Dictionary.Translate("Clear", _Token.eLang) + " " + _Token.Dictionary.Translate("Room", _Token.eLang));
                    else
                        Element.SetAttribute("title", _Token.Dictionary.Translate("Clear", _Token.eLang) + " " + _Token.Dictionary.Translate("ByTag", _Token.eLang));

                    Element = wbRigntBottom.Document.GetElementById("divRoom");
                    if (Element != null)
                        wbRigntBottom.Document.InvokeScript("Show", new string[] { Element.Id });
                    Element = wbRigntBottom.Document.GetElementById("tbsRoomName");
                    if (Element != null)
                        Element.SetAttribute("value", sRoomName);

                    Element = wbItemsList.Document.GetElementById("lblCurrTable");
                    if (Element != null)
                    {
                        wbItemsList.Document.InvokeScript("Show", new string[] { Element.Id });
                        Element.InnerHtml = string.Format("{0} {1}", _Token.Dictionary.Translate("Charge", _Token.eLang), _Token.Dictionary.Translate("room", _Token.eLang));
                    }

                    // While a room is charged, the charge-room button replaces the pay button.
                    // ClearRoom swaps them back.
                    Element = wbLeft_Bottom.Document.GetElementById("btChargeRoom;5");
                    wbLeft_Bottom.Document.InvokeScript("Show", new string[] { Element.Id });
                    Element = wbLeft_Bottom.Document.GetElementById("btPay;5");
                    wbLeft_Bottom.Document.InvokeScript("Hide", new string[] { Element.Id });
                }
            }
            else
            {
                ClearRoom(RoomByTag, sId);
            }

            LoagGui();

            try
            {
                // Moves focus back to the main input. A missing element is ignored.
                wbRigntBottom.Document.GetElementById("tbsMain").Focus();
            }
            catch { }

        }

        /// <summary>
        /// Undoes SelectRoom. It clears the charge info in place, returns to walk-in invoicing with
        /// client 0, and empties the name, which also re-enables the name box. It resets the
        /// tooltip and room fields, swaps the buttons back and finally calls SetFormState.
        /// </summary>
        private void ClearRoom(bool RoomByTag, string sId)
        {
            if (_RoomChargeInfo != null)
                _RoomChargeInfo.Clear();
            _CashRegisterFormType = eCashRegisterForm_t.WalkInCustomer;
            _eInvoiceType = EldeTro.eInvoiceType_t.InvoiceReciept;
            _Client.iClientId = 0;
            Gui_ClientName = "";

            HtmlElement Element = wbRigntBottom.Document.GetElementById("tbsWalkInCustomer_Id");
            Element.SetAttribute("value", "");
            Element.SetAttribute("disabled", "");
            Element = webBrowser1.Document.GetElementById(sId);
            if (!RoomByTag)
                Element.SetAttribute("title", _Token.Dictionary.Translate("select", _Token.eLang) + " " + _Token.Dictionary.Translate("Room", _Token.eLang));
            else
                Element.SetAttribute("title", _Token.Dictionary.Translate("select", _Token.eLang) + " " + _Token.Dictionary.Translate("ByTag", _Token.eLang));

            Element = wbRigntBottom.Document.GetElementById("divRoom");
            if (Element != null)
                wbRigntBottom.Document.InvokeScript("Hide", new string[] { Element.Id });
            Element = wbRigntBottom.Document.GetElementById("tbsRoomName");
            if (Element != null)
                Element.SetAttribute("value", "");

            Element = wbLeft_Bottom.Document.GetElementById("btChargeRoom;5");
            wbLeft_Bottom.Document.InvokeScript("Hide", new string[] { Element.Id });
            Element = wbLeft_Bottom.Document.GetElementById("btPay;5");
            wbLeft_Bottom.Document.InvokeScript("Show", new string[] { Element.Id });

            SetFormState();
        }

        /// <summary>
        /// Reads the register number from the parameters, using 0 when it is missing or unparsable.
        /// It looks up the register name only when the number is above 0. On a head-office station
        /// with item "Main", register 3 named "Bar" shows as "Main - 3 - Bar". Elsewhere, an
        /// unnamed register 3 shows as "3".
        /// </summary>
        private void Refresh_CashRegisterNo()
        {
            //get cash register
            short iCashRegistrNo = 0;
            try { iCashRegistrNo = Convert.ToInt16(_mdb.GetParam("iCashRegistrNo")); }
            catch { }
            try
            {
                _iCashRegistrNo = iCashRegistrNo;
                string sCashRegistrName = "";
                if (_iCashRegistrNo > 0)
                    sCashRegistrName = CMisc.sCashRegistrName(_Item, _mdb, _iCashRegistrNo);
                // Any failure writing the label is ignored, but `_iCashRegistrNo` has already been
                // updated by then.
                wbItemsList.Document.GetElementById("lblCashRegisterNo").InnerHtml = (_Token.bHeadOfficeStation ? _Item.sName + " - " : "") + _iCashRegistrNo.ToString() + (sCashRegistrName.Length > 0 ? " - " + sCashRegistrName : "");
            }
            catch { }
        }

        /// <summary>
        /// Both overloads fill in defaults: NOT_MIMUSH as the type and null for the four trailing
        /// arguments.
        /// </summary>
        private void Extra_Click(short iExtraId) { Extra_Click(iExtraId, RealizeType.NOT_MIMUSH); }
        private void Extra_Click(short iExtraId, RealizeType Type) { Extra_Click(iExtraId, Type, null, null, null, null); }

        /// <summary>
        /// Builds a one-line activity for the extra and opens the timing board on it. On OK it
        /// merges the earlier `_Timings` into the board's result and returns the board's lines as
        /// activities. Cancelling returns null and leaves `_Timings` unchanged.
        /// </summary>
        private List<GalvaRix.Timing.Activity> DlgActivityBoard(int iItemIndex, GalvaRix.CExtra Extra, short iQty)
        {
            GalvaRix.ClstActivities Activities = new GalvaRix.ClstActivities(new EZdb.CDBInterface(_mdb));
            Activities.iItemId = Extra.iItemId;
            Activities.iAddsLineId = 0;
            Activities.iDuration = Extra.iActivityDefaultDuiration;
            Activities.iExtraId = Extra.iExtraId;
            Activities.sExtraDesc = Extra.sDesc;
            Activities.iExtraDept = Extra.iDeptId;
            GalvaRix.CActivityLine Line = new GalvaRix.CActivityLine(new EZdb.CDBInterface(_mdb));
            Line.iItemId = Extra.iItemId;
            Line.iExtraId = Extra.iExtraId;
            Line.dtStart = DateTime.Today;
            Line.dtStart = Line.dtStart.AddHours(_iWorkingHoursStart);
            // For example, with work starting at hour 8, a 45-minute default gives 08:00–08:45. A
            // default of 0 gives one hour, 08:00–09:00.
            if (Extra.iActivityDefaultDuiration > 0)
                Line.dtEnd = Line.dtStart.AddMinutes(Extra.iActivityDefaultDuiration);
            else
                Line.dtEnd = Line.dtStart.AddHours(1);
            Line.iQty = iQty;
            Line.iReservationsLineId = 0;
            Activities.lst.Add(Line);

            int DayIndex = 0;
            int iTimingsStart = 0;
            DateTime dtActivities = DateTime.Today;
            DateTime dtCurrentLegalDay1 = DateTime.Today;
            DateTime dtCurrentLegalDay2 = DateTime.Today;

            GalvaRix.Timing.Activity NewActivity = null;

            short iCurrItemIndex = (short)iItemIndex;
            DateTime dtCurrentDay = DateTime.Today;

            // The duration passed is the list's own value when it is positive. Otherwise it is the
            // first line's duration, or 0.
            ActivityTimingView F = new ActivityTimingView(
                _mdb,
                new EZdb.CDBInterface(_mdb, null, _Token.Cache),
                _Token,
                Activities.iItemId,
                DayIndex,
                dtActivities,
                iQty,
                Activities.iAddsLineId,
                iCurrItemIndex,
                Activities.iExtraId,
                Activities.iExtraDept,
                Extra.iSubDeptId,
                Activities.sExtraDesc,
                (short)(Activities.iDuration > 0 ? Activities.iDuration : Activities.lst != null && Activities.lst.Count > 0 ? Activities.lst[0].iDuration : 0),
                dtCurrentLegalDay1,
                dtCurrentLegalDay2,
                iTimingsStart,
                NewActivity);
            // The board gets a new list, so adding or removing timings there does not change
            // `_Timings` until OK. The activity objects themselves are shared.
            F.Board.Timings = _Timings == null ? null : _Timings.Select(T => T).ToList();
            ActivityTimingNew Form = new ActivityTimingNew(F);
            // Links the view back to the dialog that hosts it.
            F.Parent = Form;
            Form.ShowDialog(this);
            if (Form.DialogResult == DialogResult.OK)
            {
                Dictionary<short, List<GalvaRix.Timing.Activity>> dic = Form.Timings;
                if (_Timings != null)
                {
                    foreach (GalvaRix.Timing.Activity act in _Timings)
                    {
                        // Earlier timings are appended under their activity id after the board's
                        // own entries for that id.
                        if (!dic.ContainsKey(act.ActivityId))
                            dic[act.ActivityId] = new List<GalvaRix.Timing.Activity>();
                        dic[act.ActivityId].Add(act);
                    }
                }

                List<GalvaRix.Timing.Activity> temps = dic.Values.SelectMany(Ts => Ts, (Ts, T) => T).ToList();
                // An empty merge is stored as null, not as an empty list, matching the null check
                // used when opening the board.
                _Timings = temps.Count == 0 ? null : temps;

                List<GalvaRix.Timing.Activity> retVal = new List<GalvaRix.Timing.Activity>();
                // The return value comes only from the board's lines, not from the merged
                // `_Timings`.
                foreach (EldeTro.BCActivityLine ln in Form.TimingsAsActivities.lst)
                {
                    GalvaRix.Timing.Activity act = new GalvaRix.Timing.Activity();
                    act.ActivityId = ln.iActivityId;
                    act.ActivityItemId = ln.iActivityItemId;
                    act.Start = ln.dtStart;
                    act.End = ln.dtEnd;
                    act.GenderId = ln.iGender;
                    act.Guest = ln.sGuestName;
                    act.Qty = ln.iQty;
                    act.Therapist = new GalvaRix.Timing.Worker() { WorkerId = ln.iWorkerId };
                    act.Treat = new GalvaRix.Timing.Treatment() { TreatId = ln.iTreatId };
                    retVal.Add(act);
                }
                return retVal;
            }
            return null;

        }

        /// <summary>
        /// Loaded on first use, with -1 marking not yet read. The value comes from the parent
        /// item's parameters. A failed read or a stored 0 both become 8, so "0" gives 8 and "9"
        /// gives 9.
        /// </summary>
        private int _iWorkingHoursStart
        {
            get
            {
                if (__iWorkingHoursStart == -1)
                {
                    try { __iWorkingHoursStart = Convert.ToInt32(_mdb.GetParam(_Token.iParentItemId, "iWorkingHoursStart")); }
                    catch { __iWorkingHoursStart = 8; }
                    if (__iWorkingHoursStart == 0) __iWorkingHoursStart = 8;
                }
                return __iWorkingHoursStart;
            }
        }
    }
}
