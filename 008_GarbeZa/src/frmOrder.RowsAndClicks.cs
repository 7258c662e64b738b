/*
 * Builds and wires the per-line rows of an order form that is drawn as HTML inside a WebBrowser
 * control, and routes clicks and double-clicks from those HTML elements back into the form.
 * SubItems_AddRow asks page script to add a row, fills it from the regular-reservation template,
 * and populates its selects through the AddOption script. It then shows or hides cells by module
 * flags, tariff type and item type, and attaches the click handlers. Element ids are built as a
 * root name plus ";" plus the row index, and the click router splits on ";" to pick a branch.
 * Selects keep their last handled value in the "name" attribute, or "PrevValue" for ddlsAdds, so a
 * click only triggers a change when the value differs; "NeedFill" in that attribute marks a list
 * whose options must be loaded through ddl_Click first.
 */
namespace GarbeZa
{
    using GalvaRix;
    using EldeTro;
    using EZdb;
    using EZMisc;
    using CalvoNix;
    using System;
    using System.ComponentModel;
    using System.Data;
    using System.Drawing;
    using System.Security.Permissions;
    using System.Threading;
    using System.Web;
    using System.Windows.Forms;

    public partial class frmOrder : Form
    {
        /// <summary>
        /// Adds row i of the order lines, or with bActivateExistingRowOnly only populates and wires
        /// a row already present in the page. Any exception after the early return is logged and
        /// swallowed, so a partly built row can remain in the page.
        /// </summary>
        public void SubItems_AddRow(int i, bool bActivateExistingRowOnly)
        {
            // With zero rooms, row 0 gets no setup at all; other row indexes still go ahead.
            if ((_Params.iRooms == 0) && (i == 0))
            {
                return;
            }
            try
            {
                int num;
                // Only a brand-new row needs its HTML created; an existing row already has its
                // template cells.
                if (!bActivateExistingRowOnly)
                {
                    // The script gets the row index and a quick-mode flag as strings, for example
                    // "3" and "1" when the form is in Quick mode.
                    num = (_Params.frmResMode == FormResMode_t.Quick) ? 1 : 0;
                    var parameters = new object[] { i.ToString(), num.ToString() };

                    webBrowser1.Document.InvokeScript("SubItem_AddRow", parameters);


                    // The template's element ids end in ";x", so replacing ";x" with ";3" for row
                    // 3 turns "cUnitPrice;x" into "cUnitPrice;3". The lookups further down rely on
                    // that suffix.
                    string sHtml = _sRegularResInnerHtml;
                    sHtml = sHtml.Replace(";x", ";" + i.ToString());
                    // The discount caption placeholder becomes "%" for percent line discounts,
                    // otherwise the translated word "Amount".
                    sHtml = sHtml.Replace("ZPercentAmountZ", (_Params.eLineDiscountType == eLineDiscountType_t.Percent) ? "%" : _Token.Dictionary.Translate("Amount"));
                    HtmlElement tdRegularRes = webBrowser1.Document.GetElementById("tdRegularRes;" + i.ToString());
                    // For row 0 the target cell may still carry the raw template id, so the lookup
                    // falls back to "tdRegularRes;x".
                    if ((i == 0) && (tdRegularRes == null))
                    {
                        tdRegularRes = webBrowser1.Document.GetElementById("tdRegularRes;x");
                    }
                    // Rows after the first get a leading line break before the template HTML.
                    tdRegularRes.InnerHtml = ((i > 0) ? "<br />" : "") + sHtml;
                }
                HtmlElement lblLine = webBrowser1.Document.GetElementById("lblLine;" + i.ToString());
                // Shows a 1-based line number, so row index 2 is labelled "(3)".
                lblLine.InnerHtml = "(" + (i + 1).ToString() + ")";
                HtmlElement tdbtLineDelete = webBrowser1.Document.GetElementById("tdbtLineDelete;" + i.ToString());
                // In read-only mode the delete-button cell is emptied, so the line cannot be
                // removed.
                if ((_Params.frmMode == FormMode_t.ReadOnly) && (tdbtLineDelete != null))
                {
                    tdbtLineDelete.InnerHtml = "";
                }
                HtmlElement ddliBoardBase = webBrowser1.Document.GetElementById("ddliBoardBase;" + i.ToString());
                // A failure to fill the board-base list is only logged. The preset value below is
                // still written, and if the element itself is missing, that write throws to the
                // outer catch.
                try
                {
                    bool bAllowBlank = true;
                    this.LoadDdlBoardBase("ddliBoardBase;" + i.ToString(), eBoardDesc_t.ShortDesc, bAllowBlank);
                }
                catch
                {
                    CLogger.LogErr("frmOrder.SubItems_AddRow:Load ddl BoardBase");
                }
                ddliBoardBase.SetAttribute("value", ((int)_Params.eBoardBase).ToString());

                // With the cleaning module off, its button and label cells are emptied for this
                // row; missing cells are skipped.
                if (!_bCleaningModule)
                {
                    var tdbtCleanings = webBrowser1.Document.GetElementById("tdbtCleanings;" + i.ToString());
                    if (tdbtCleanings != null)
                    {
                        tdbtCleanings.InnerHtml = "";
                    }
                    var tdlblCleanings = webBrowser1.Document.GetElementById("tdlblCleanings;" + i.ToString());
                    if (tdlblCleanings != null)
                    {
                        tdlblCleanings.InnerHtml = "";
                    }
                }
                // Same for the bills module: its cells are blanked when the module is not enabled.
                if (!_bBillsModule)
                {
                    var tdbtBills = webBrowser1.Document.GetElementById("tdbtBills;" + i.ToString());
                    if (tdbtBills != null)
                    {
                        tdbtBills.InnerHtml = "";
                    }
                    var tdlblBills = webBrowser1.Document.GetElementById("tdlblBills;" + i.ToString());
                    if (tdlblBills != null)
                    {
                        tdlblBills.InnerHtml = "";
                    }
                }

                // When prices are entered without VAT, the row's VAT label shows the translated
                // "without VAT".
                if (_Params.bPriceWithNoVat)
                {
                    var lblWithVat = webBrowser1.Document.GetElementById("lblWithVat;" + i.ToString());
                    if (lblWithVat != null)
                    {
                        lblWithVat.InnerHtml = _Token.Dictionary.Translate("without VAT");
                    }
                }
                HtmlElement lblRoomExtras = webBrowser1.Document.GetElementById("lblRoomExtras;" + i.ToString());
                // Copies the extras label from row 0, so every row shows the same text as the
                // first.
                lblRoomExtras.InnerHtml = webBrowser1.Document.GetElementById("lblRoomExtras;0").InnerHtml;

                #region RoomStatus
                // The status list first gets four fixed entries with values 0, 5, 8 and 9, then
                // every RoomStatus row stored for the parent item, using iStatusId as value and
                // sDesc as text.
                var ddlRoomStatus = webBrowser1.Document.GetElementById("ddlRoomStatus;" + i.ToString());
                webBrowser1.Document.InvokeScript("AddOption", new[] { ddlRoomStatus.Id.ToString(), _Token.Dictionary.Translate("Status", _Token.eLang) + " - " + _Token.Dictionary.Translate("reserved", _Token.eLang), "0" });

                webBrowser1.Document.InvokeScript("AddOption", new[] { ddlRoomStatus.Id.ToString(), _Token.Dictionary.Translate("confirmed", _Token.eLang), "5" });

                webBrowser1.Document.InvokeScript("AddOption", new[] { ddlRoomStatus.Id.ToString(), _Token.Dictionary.Translate("CheckedIn", _Token.eLang), "8" });

                webBrowser1.Document.InvokeScript("AddOption", new[] { ddlRoomStatus.Id.ToString(), _Token.Dictionary.Translate("CheckedOut", _Token.eLang), "9" });

                //RoomStatus
                string sSql = "select iStatusId, sDesc from RoomStatus where iItemId = " + _Params.ResItem.iParentItemId.ToString();
                // Runs the status query through _mdb; rows are read from its first table.
                DataSet ds = _mdb.ds(sSql);
                for (int j = 0; j < ds.Tables[0].Rows.Count; j++)
                {

                    webBrowser1.Document.InvokeScript("AddOption", new[] { ddlRoomStatus.Id.ToString(), ds.Tables[0].Rows[j]["sDesc"].ToString(), ds.Tables[0].Rows[j]["iStatusId"].ToString() });
                }


                #endregion
                // In by-room mode, rows after the first get default dates: start is the order
                // date, the nights select is set to _Params.iNights, and the end is the order date
                // plus that many days. For example, 3 nights puts the end three days after the
                // start.
                if (IsByRoom(_Params.frmResMode) && (i > 0))
                {
                    var tbsdtStart = webBrowser1.Document.GetElementById("tbsdtStart;" + i.ToString());
                    tbsdtStart.SetAttribute("value", _Params.cdtOrder.dtDate.ToShortDateString());
                    var btdtStart = webBrowser1.Document.GetElementById("btdtStart;" + i.ToString());
                    var ddlNights = webBrowser1.Document.GetElementById("ddlNights;" + i.ToString());
                    SetDdl(ddlNights.Id, _Params.iNights, 0);
                    var tbsdtEnd = webBrowser1.Document.GetElementById("tbsdtEnd;" + i.ToString());
                    tbsdtEnd.SetAttribute("value", _Params.cdtOrder.dtDate.AddDays(_Params.iNights).ToShortDateString());
                    var btdtEnd = webBrowser1.Document.GetElementById("btdtEnd;" + i.ToString());
                    //CheckTimes
                    var tbsCheckInTime = webBrowser1.Document.GetElementById("tbsCheckInTime;" + i.ToString());
                    // Check-in and check-out times are copied from the form-level inputs, whose
                    // ids have no row suffix.
                    tbsCheckInTime.SetAttribute("value", webBrowser1.Document.GetElementById("tbsCheckInTime").GetAttribute("value"));
                    var tbsCheckOutTime = webBrowser1.Document.GetElementById("tbsCheckOutTime;" + i.ToString());
                    tbsCheckOutTime.SetAttribute("value", webBrowser1.Document.GetElementById("tbsCheckOutTime").GetAttribute("value"));
                }
                else
                {
                    // Otherwise, a single-room order clears and hides row 0's own date table. Rows
                    // above 0 outside by-room mode keep theirs untouched.
                    if (i == 0)
                    {
                        if (_Params.iRooms == 1)
                        {
                            var tdtblResLineDates = webBrowser1.Document.GetElementById("tdtblResLineDates;" + i.ToString());
                            tdtblResLineDates.InnerHtml = "";
                            var trtblResLineDates = webBrowser1.Document.GetElementById("trtblResLineDates;" + i.ToString());
                            webBrowser1.Document.InvokeScript("Hide", new object[] { trtblResLineDates.Id });
                        }

                    }

                }
                // The unit-price caption follows the tariff type: monthly, daily or per person per
                // night. Any other type keeps the caption from the template.
                if (_Params.eTariffType == eTariffType_t.Monthly)
                {
                    HtmlElement lblcUnitPrice = webBrowser1.Document.GetElementById("lblcUnitPrice;" + i.ToString());
                    lblcUnitPrice.InnerHtml = _Token.Dictionary.Translate("Monthly Rate", _Token.eLang);
                    HtmlElement cPrice = webBrowser1.Document.GetElementById("cPrice;" + i.ToString());
                }
                else if (_Params.eTariffType == eTariffType_t.Daily)
                {
                    HtmlElement lblcUnitPrice = webBrowser1.Document.GetElementById("lblcUnitPrice;" + i.ToString());
                    lblcUnitPrice.InnerHtml = _Token.Dictionary.Translate("Daily Rate", _Token.eLang);
                }
                //CostPerPersnPerNight
                else if (_Params.eTariffType == eTariffType_t.PersonPerNight)
                {
                    HtmlElement lblcUnitPrice = webBrowser1.Document.GetElementById("lblcUnitPrice;" + i.ToString());
                    lblcUnitPrice.InnerHtml = _Token.Dictionary.Translate("CostPerPersnPerNight", _Token.eLang);
                }
                ////ddlSubItems
                var ddlSubItems = webBrowser1.Document.GetElementById("ddlSubItems;" + i.ToString());
                // The room-type select reports clicks to eNew_ddlClick. Rows after the first are
                // tagged "NeedFill", so their first click goes through ddl_Click with the loading
                // popup.
                if (ddlSubItems != null)
                {
                    ddlSubItems.Click += new HtmlElementEventHandler(this.eNew_ddlClick);
                    if (i > 0)
                    {
                        ddlSubItems.SetAttribute("name","NeedFill");  
                    }
                }
                // Option "0" is the translated "Choose Room Type" placeholder; only sub items with
                // iVacancy above zero are listed after it.
                webBrowser1.Document.InvokeScript("AddOption", new object[] { ddlSubItems.Id.ToString(), _Token.Dictionary.Translate("Choose Room Type", _Token.eLang), "0" });


                for (int j = 0; j < _Params.SIs_Rooms.lstSubItems.Count; j++)
                {
                    var SubItem = (CSubItem)_Params.SIs_Rooms.lstSubItems[j];
                    if (SubItem.iVacancy > 0)
                    {

                        webBrowser1.Document.InvokeScript("AddOption", new[] { ddlSubItems.Id.ToString(), SubItem.sName, SubItem.iSubItemId.ToString() });

                    }

                }

                // Starts on the placeholder, so no room type is chosen yet.
                ddlSubItems.SetAttribute("value", "0");


                //ddlAdults, ddlChilds
                var ddlAdults = webBrowser1.Document.GetElementById("ddlAdults;" + i.ToString());
                ddlAdults.Click += new HtmlElementEventHandler(this.eNew_ddlClick);
                SetDdl(ddlAdults.Id, 2, 0);
                var ddlChilds = webBrowser1.Document.GetElementById("ddlChilds;" + i.ToString());
                ddlChilds.Click += new HtmlElementEventHandler(this.eNew_ddlClick);
                SetDdl(ddlChilds.Id, 0, 0);
                var ddlInfants = webBrowser1.Document.GetElementById("ddlInfants;" + i.ToString());
                SetDdl(ddlInfants.Id, 0, 0);
                var tdcUnitPrice = webBrowser1.Document.GetElementById("tdcUnitPrice;" + i.ToString());
                // A missing unit-price cell is only logged here; the row setup goes on.
                if (tdcUnitPrice == null)
                    CLogger.LogErr("SubItems_AddRow tdcUnitPrice is null");
                
                // The room-name select handles both clicks and double-clicks; the double-click
                // path ends in Dbl_Click's room picker.
                var ddlRoomName = webBrowser1.Document.GetElementById("ddlRoomName;" + i.ToString());
                ddlRoomName.Click += new HtmlElementEventHandler(this.eNew_ddlClick);
                ddlRoomName.DoubleClick += new HtmlElementEventHandler(this.eNew_DoubleClick);
                var cUnitPrice = webBrowser1.Document.GetElementById("cUnitPrice;" + i.ToString());
                // When the clerk may not change the sell price, the unit-price field is disabled;
                // otherwise the attribute is set to an empty string.
                cUnitPrice.SetAttribute("disabled", _Params.bClerkNotChngSellPrice ? "disabled" : "");

                #region Room Adds
                // In by-room mode, RoomAdds_AddRow runs once for this row with extras index 0, and
                // ShowCouponArea is called with false.
                if (IsByRoom(_Params.frmResMode))
                {
                    for (int j = 0; j < 1; j++)
                    {
                        RoomAdds_AddRow(i, j);

                    }
                    ShowCouponArea(i, false);
                }
                #endregion
                #region Block Button for CageRental
                // Block buttons are shown for every item type except CageRental.
                if (_Params.ResItem.eItemType != eItemType_t.CageRental)
                {
                    var tdlblbBlock = webBrowser1.Document.GetElementById("tdlblbBlock;" + i.ToString());
                    if (tdlblbBlock != null)
                    {
                        
                        webBrowser1.Document.InvokeScript("Show", new object[] { tdlblbBlock.Id });
                    }
                    var tdbBlock = webBrowser1.Document.GetElementById("tdbBlock;" + i.ToString());
                    if (tdbBlock != null)
                    {
                        webBrowser1.Document.InvokeScript("Show", new object[] { tdbBlock.Id});
                    }
                }
                #endregion
                #region NightPrice Button for Hotel
                // The nightly-price buttons are shown only for hotels.
                if (_Params.ResItem.eItemType == eItemType_t.Hotel)
                {
                    var tdlblbtNightsPrice = webBrowser1.Document.GetElementById("tdlblbtNightsPrice;" + i.ToString());
                    if (tdlblbtNightsPrice != null)
                    {
                        webBrowser1.Document.InvokeScript("Show", new object[] { tdlblbtNightsPrice.Id });
                    }
                    var tdbtNightsPrice = webBrowser1.Document.GetElementById("tdbtNightsPrice;" + i.ToString());
                    if (tdbtNightsPrice != null)
                    {
                        webBrowser1.Document.InvokeScript("Show", new object[] { tdbtNightsPrice.Id });
                    }
                }
                #endregion
                #region MealPlan for Hotel
                // Meal-plan, board-base and seats controls are shown only for hotels with at least
                // one night.
                if ((_Params.ResItem.eItemType == eItemType_t.Hotel) && (_Params.iNights > 0))
                {
                    var btMealsPlan = webBrowser1.Document.GetElementById("btMealsPlan;" + i.ToString());
                    if (btMealsPlan != null)
                    {
                        webBrowser1.Document.InvokeScript("Show", new object[] { btMealsPlan.Id });
                    }
                    var ddliBoardBase1 = webBrowser1.Document.GetElementById("ddliBoardBase;" + i.ToString());
                    if (ddliBoardBase1 != null)
                    {
                        webBrowser1.Document.InvokeScript("Show", new object[] { ddliBoardBase1.Id });
                    }
                    var btSeats = webBrowser1.Document.GetElementById("btSeats;" + i.ToString());
                    if (btSeats != null)
                    {
                        webBrowser1.Document.InvokeScript("Show", new object[] { btSeats.Id });
                    }
                }
                #endregion
            }
            catch (Exception exception)
            {
                // Errors in any step above land here, so later steps for this row are skipped
                // without the caller being told.
                CLogger.LogErr("SubItems_AddRow", exception);
            }
            MyClasses.CGui_Room cUIRes = FrmGui.Rooms[i];
        }

        /// <summary>
        /// Row removal is left to page script, which gets the form's mode as a number and the line
        /// id, both as strings.
        /// </summary>
        public void SubItems_DelRow(int iResLineId)
        {
            webBrowser1.Document.InvokeScript("SubItem_DelSpecificRow", new object[] { ((int)_Params.frmResMode).ToString(), iResLineId.ToString() });
            
        }

        /// <summary>
        /// Forwards a click on a generated button to bt_Click by its element id.
        /// </summary>
        private void eNew_Click(object sender, HtmlElementEventArgs e)
        {
            this.bt_Click(((HtmlElement)sender).Id);
        }
        /// <summary>
        /// Forwards a blur to OnBlur with the element id and an empty second argument.
        /// </summary>
        private void eNew_LostFocus(object sender, HtmlElementEventArgs e)
        {
            this.OnBlur(((HtmlElement)sender).Id, "");
        }

        /// <summary>
        /// Dispatches a select click by the id's root, the part before ";". Most branches compare
        /// the current value with the stored "name" attribute, so a click that did not change the
        /// selection does nothing.
        /// </summary>
        private void eNew_ddlClick(object sender, HtmlElementEventArgs e)
        {
            // For example "ddlSubItems;2" yields the root "ddlSubItems"; an id without ";" is used
            // whole.
            string sRoot = ((HtmlElement)sender).Id.Split(new char[] { Convert.ToChar(";") })[0];
            switch (sRoot)
            {
                case "ddlPriceList_iDesc":
                case "ddlRoomName":
                    this.ddl_Click(((HtmlElement)sender).Id);
                    break;

                // A room-type select whose name holds "NeedFill" gets its options loaded through
                // ddl_Click. Otherwise the old value is kept in "PrevValue", the change is
                // applied, and "name" is set to the new value.
                case "ddlSubItems":
                    {

                        HtmlElement el = (HtmlElement)sender;

                        string value = el.GetAttribute("value");
                        string name = el.GetAttribute("name");
                        // Equal value and name mean the selection was already handled; for example
                        // both "4" means no change.
                        if (value == name)
                            break;
                        else
                            if (name.IndexOf("NeedFill") >= 0)
                            {

                                this.Cursor = new System.Windows.Forms.Cursor(System.Windows.Forms.Cursor.Current.Handle);
                                System.Drawing.Point mPoint = System.Windows.Forms.Cursor.Position;
                                // A loading popup opens 5 pixels up and left of the mouse pointer;
                                // the UI thread then sleeps 500 ms before ddl_Click runs.
                                CalvoNix.Loading ld = new CalvoNix.Loading(_Token, _mdb, mPoint.X - 5, mPoint.Y - 5);
                                ld.Show();
                                Thread.Sleep(500);
                                // Exceptions from ddl_Click are swallowed here. The finally block
                                // still closes and disposes the popup in every case.
                                try
                                {
                                    this.ddl_Click(((HtmlElement)sender).Id);
                                }
                                catch
                                {

                                }
                                finally
                                {
                                    ld.Close();
                                    ld.Dispose();
                                }

                            }
                            else
                            {
                                el.SetAttribute("PrevValue", (name == "NeedFill") ? "0" : name);
                                this.ddl_Change(((HtmlElement)sender).Id);
                                // The new value becomes the stored value, so the next click with
                                // the same selection is ignored.
                                el.SetAttribute("name", value);
                            }
                        break; 
                    }
                // Same flow as ddlSubItems, except that no "PrevValue" is written before the
                // change is applied.
                case "ddlSubItems_QuickComplex":
                    {
                        HtmlElement el = (HtmlElement)sender;
                        string value = el.GetAttribute("value");
                        string name = el.GetAttribute("name");
                        if (value == name)
                            break;
                        else
                            if (name.IndexOf("NeedFill") >= 0)
                            {
                                this.Cursor = new System.Windows.Forms.Cursor(System.Windows.Forms.Cursor.Current.Handle);
                                System.Drawing.Point mPoint = System.Windows.Forms.Cursor.Position;
                                CalvoNix.Loading ld = new CalvoNix.Loading(_Token, _mdb, mPoint.X - 5, mPoint.Y - 5);
                                ld.Show();
                                Thread.Sleep(500);
                                try
                                {
                                    this.ddl_Click(((HtmlElement)sender).Id);
                                }
                                catch
                                {

                                }
                                finally
                                {
                                    ld.Close();
                                    ld.Dispose();
                                }
                            }
                            else
                            {
                                this.ddl_Change(((HtmlElement)sender).Id);
                                el.SetAttribute("name", value);
                            }

                        break;
                    }

                // The same flow again, for this root name as it stands.
                case "ddlSubItems_Qui000ck":
                    {
                        HtmlElement el = (HtmlElement)sender;
                        string value = el.GetAttribute("value");
                        string name = el.GetAttribute("name");
                        if (value == name)
                            break;
                        else
                            if (name.IndexOf("NeedFill") >= 0)
                            {
                                this.Cursor = new System.Windows.Forms.Cursor(System.Windows.Forms.Cursor.Current.Handle);
                                System.Drawing.Point mPoint = System.Windows.Forms.Cursor.Position;
                                CalvoNix.Loading ld = new CalvoNix.Loading(_Token, _mdb, mPoint.X - 5, mPoint.Y - 5);
                                ld.Show();
                                Thread.Sleep(500);
                                try
                                {
                                    this.ddl_Click(((HtmlElement)sender).Id);
                                }
                                catch
                                {

                                }
                                finally
                                {
                                    ld.Close();
                                    ld.Dispose();
                                }
                            }
                            else
                            {
                                this.ddl_Change(((HtmlElement)sender).Id);
                                el.SetAttribute("name", value);
                            }

                        break;
                    }

                // These selects treat a missing name as "0", so a first click on a select still at
                // "0" does nothing. Only a name of exactly "NeedFill" triggers ddl_Click; any
                // other difference applies the change and stores the new value.
                case "ddlNights":
                case "ddlAdults_QuickComplex":
                case "ddlChilds_QuickComplex":
                case "ddlInfants_QuickComplex":
                case "ddlSubItemQty_QuickComplex":
                case "ddliCouponId":
                    {
                        HtmlElement el = (HtmlElement)sender;
                        string value = el.GetAttribute("value");
                        string name = el.GetAttribute("name");
                        if (name == "")
                            name = "0";
                        if (value == name)
                            break;
                        if (name == "NeedFill")
                        {
                            this.ddl_Click(((HtmlElement)sender).Id);
                            // Returns right after loading; the value is not stored, so the next
                            // click compares against "NeedFill" again.
                            return;
                        }
                        else
                        {
                            this.ddl_Change(((HtmlElement)sender).Id);
                            el.SetAttribute("name", value);
                        }
                        break;
                    }
                // Extras selects keep their last value in "PrevValue" instead of "name", with
                // empty treated as "0". A difference applies the change and updates it.
                case "ddlsAdds":
                    {

                        HtmlElement el = (HtmlElement)sender;
                        string value = el.GetAttribute("value");
                        string name = el.GetAttribute("PrevValue");
                        if (name == "")
                            name = "0";
                        if (value == name)
                            break;
                        this.ddl_Change(((HtmlElement)sender).Id);
                        el.SetAttribute("PrevValue", value);
                        break;
                    }
                // Adult and child selects always go through ddl_Click, with no value comparison.
                case "ddlAdults":
                case "ddlChilds":
                    this.ddl_Click(((HtmlElement)sender).Id);
                    break;

                // Any other root applies the change directly on every click.
                default:
                    this.ddl_Change(((HtmlElement)sender).Id);
                    break;
            }

        }
        /// <summary>
        /// Handles a double-click on the element with id sId, choosing the action by the id's root.
        /// The id's parts give the row index, and the element's current value is read before any
        /// dialog opens.
        /// </summary>
        public void Dbl_Click(string sId)
        {

            HtmlElement el = webBrowser1.Document.GetElementById(sId);
            string[] sTok = sId.Split(new char[] { Convert.ToChar(";") });
            string sValue = el.GetAttribute("value");
            int iOwnerId = -1;
            int iRow;
            switch (sTok[0])
            {

                // Extras ids can have two or three parts, such as "ddlsAdds;1" or "ddlsAdds;1;0";
                // the row index is the second part in both forms.
                case "ddlsAdds":
                    if (sTok.Length == 2)
                    {
                        iRow = System.Convert.ToInt32(sTok[1]);
                    }
                    else
                    {
                        iRow = Convert.ToInt32(sTok[1]);
                        Convert.ToInt32(sTok[2]);
                    }
                    // Opens a search list for extras, without the new-client button, using the
                    // List.xsl stylesheet.
                    frmList frmListOwner = new frmList(_Token, _mdb);
                    frmListOwner.bHidebtNewClient = true;
                    frmListOwner.Title = _Token.Dictionary.Translate("Find", _Token.eLang) + " " + _Token.Dictionary.Translate("Extra", _Token.eLang);
                    frmListOwner.sXslPath = XslFactory.XmlXslPath(_Token, _mdb, _Token.eLang, "List.xsl");
                    // The named query text holds several statements separated by "~"; after the
                    // item id is substituted, the eighth piece is kept.
                    string sSql = _mdb.SQLQuery("ClientList_Like");
                    sSql = sSql.Replace("@iItemId", _Params.ResItem.iItemId.ToString());
                    sSql = sSql.Split(new char[] { Convert.ToChar("~") })[7];//gets ClientList_Like
                    // Adds "bActive = 1 and" right after every "WHERE" in the query, so only
                    // active rows are listed.
                    sSql = sSql.Replace("WHERE", "WHERE bActive = 1 and ");
                    string sFindWord = "";
                    string sRetVal = "";
                    frmListOwner.sSQL = sSql;
                    // An empty search word is allowed, so the list can run with no filter text;
                    // quotes are doubled for use inside a SQL string literal.
                    frmListOwner.bAllowZeroLengthFind = true;
                    frmListOwner.sFindWord = sFindWord.Replace("'", "''");
                    frmListOwner.ShowDialog(this);
                    if (frmListOwner.DialogResult == DialogResult.OK)
                    {
                        try
                        {
                            // Any "^" in the returned value becomes ";". Such a value cannot be
                            // parsed as a number, so iOwnerId stays 0 and nothing is set.
                            sRetVal = frmListOwner.sRetVal.Replace("^", ";");
                        }
                        catch
                        {
                            sRetVal = "0";
                        }
                        if (sRetVal.Length > 0)
                        {
                            iOwnerId = 0;
                            try
                            {
                                iOwnerId = System.Convert.ToInt32(sRetVal);
                            }
                            catch
                            {
                            }
                            // Only a positive id is written into the select, and then the change
                            // is applied.
                            if (iOwnerId > 0)
                            {
                                el = webBrowser1.Document.GetElementById(sId);
                                el.SetAttribute("value", iOwnerId.ToString());
                                this.ddl_Change(el.Id);
                            }
                        }
                    }
                    break;
                // Builds the room-choice list for this row. Only vacant rooms of the chosen room
                // type are offered, and rooms the IsAlreadySelected check reports are left out.
                // The same rooms go into a one-table data set for a picker dialog.
                case "ddlRoomName":
                    DataSet dsRoom = new DataSet();
                    DataTable dtRoom = new DataTable();
                    dtRoom.Columns.Add("iId");
                    dtRoom.Columns.Add("sValue");
                    dsRoom.Tables.Add(dtRoom);

                    this.Cursor = new System.Windows.Forms.Cursor(System.Windows.Forms.Cursor.Current.Handle);
                    System.Drawing.Point mPoint1 = System.Windows.Forms.Cursor.Position;
                    CalvoNix.Loading ld1 = null;
                    // The loading popup and its 150 ms pause are skipped while _Params.FalseAlarm
                    // is on.
                    if (!_Params.FalseAlarm.IsOn)
                    {
                    ld1 = new CalvoNix.Loading(_Token, _mdb, mPoint1.X - 5, mPoint1.Y - 5);
                    ld1.Show();
                    Thread.Sleep(150);
                    }
                    try
                    {
                        iRow = Convert.ToInt32(sTok[1]);
                        try
                        {
                            // A missing or non-numeric room-type value counts as 0.
                            iOwnerId = Convert.ToInt32(((HtmlElement)webBrowser1.Document.GetElementById("ddlSubItems;" + iRow.ToString())).GetAttribute("value"));
                        }
                        catch
                        {
                            iOwnerId = 0;
                        }
                        // Vacancy for this row is refreshed before rooms are listed from
                        // _Params.SIs_Rooms.
                        Fill_SIsRooms_Vacancy(iRow);
                        if (iOwnerId > 0)
                        {

                            // A "Choose" option with value 0 comes first; each listed room uses
                            // its iRoomId as value and sRoomName as text.
                            webBrowser1.Document.InvokeScript("AddOption", new[] { el.Id.ToString(), _Token.Dictionary.Translate("Choose", _Token.eLang), "0" });
                            CSubItem SubItem = _Params.SIs_Rooms.GetSubItem(iOwnerId);
                            for (int j = 0; j < SubItem.lstRooms.Count; j++)
                                if (((CRoom)SubItem.lstRooms[j]).bVacancy && !IsAlreadySelected(SubItem.iSubItemId, ((CRoom)SubItem.lstRooms[j]).iRoomId, iRow))
                                {

                                    webBrowser1.Document.InvokeScript("AddOption", new[] { el.Id.ToString(), ((CRoom)SubItem.lstRooms[j]).sRoomName.ToString(),
((CRoom)SubItem.lstRooms[j]).iRoomId.ToString() });


                                    dtRoom.Rows.Add(new object[] { ((CRoom)SubItem.lstRooms[j]).iRoomId
                                    , ((CRoom)SubItem.lstRooms[j]).sRoomName.ToString() });

                                }
                            }
                        else
                        {
                            // With no room type chosen, the select gets one blank option with
                            // value 0.
                            webBrowser1.Document.InvokeScript("AddOption", new[] { el.Id.ToString(), "", "0" });
                        }

                        try
                        {
                            // Restores the value the select had before the double-click. If no
                            // option matches, the value reads back empty, and "0" is stored in
                            // name.
                            el.SetAttribute("value", sValue);
                            if (el.GetAttribute("value") == "") sValue = "0";
                            el.SetAttribute("name", sValue);
                        }
                        catch (Exception exc)
                        {
                        CLogger.LogErr("el.SetAttribute(value, sValue); " + sValue,exc);
                        }
                        int j1 = 0;
                        int iRowDb = 0;
                        // Walks _Params.iRooms existing rows, skipping row indexes with no room
                        // select. For example, with rows 0, 2 and 3 and iRooms 3, it visits 0,
                        // then skips 1 for 2, then visits 3.
                        while (j1 < _Params.iRooms)
                        {
                            el = webBrowser1.Document.GetElementById("ddlRoomName;" + iRowDb.ToString());
                            while (el == null)
                                el = webBrowser1.Document.GetElementById("ddlRoomName;" + ++iRowDb);
                            // Every other row with the same room type as this one gets its room
                            // select tagged "NeedFill".
                            if ((iRowDb != iRow) && (webBrowser1.Document.GetElementById("ddlSubItems;" + iRowDb.ToString()).GetAttribute("value") == webBrowser1.Document.GetElementById("ddlSubItems;" + iRow.ToString()).GetAttribute("value")))
                            el.SetAttribute("name", "NeedFill");
                            j1++;
                            iRowDb++;

                        }

                        // The popup is closed before the picker dialog opens, so it does not stay
                        // on screen behind it.
                        if (ld1 != null)
                        {
                            ld1.Close();
                            ld1.Dispose();
                        }

                        // The picker reads its rows from dsRoom instead of a query. A zero-length
                        // find is allowed, and the new-client button is hidden.
                        frmList lv = new frmList(_Token, _mdb);
                        lv.Title = _Token.Dictionary.Translate("select", _Token.eLang) + " " + _Token.Dictionary.Translate("Room", _Token.eLang);
                        lv.sXslPath = XslFactory.XmlXslPath(_Token, _mdb, _Token.eLang, "List.xsl");
                        lv.bHidebtNewClient = true;
                        lv.bAllowZeroLengthFind = true;
                        lv.eListDataSourse = eListDataSourse_t.byDataSet;
                        lv.dsData = dsRoom;
                        lv.ShowDialog(this);
                        if (lv.DialogResult == DialogResult.OK)
                        {
                            el = webBrowser1.Document.GetElementById(sId);
                            el.SetAttribute("value", lv.sRetVal);
                            short rId = 0;
                            // The returned id is parsed as a 16-bit number; text that does not
                            // parse leaves 0, and then no maintenance check is made.
                            try { rId = System.Convert.ToInt16(lv.sRetVal); }
                            catch { }
                            if (rId > 0)
                            {
                                string MaintenanceDesc = "";
                                // If bRoomMaintanence reports maintenance for the order period
                                // (start date plus nights), message 95 is shown with "@sDesc"
                                // replaced by the returned description.
                                if (bRoomMaintanence(rId, _Params.cdtOrder.dtDate, _Params.iNights, ref MaintenanceDesc))
                                {
                                    string sDetail = _mdb.Msg(95, _Token.eLang);
                                    sDetail = sDetail.Replace("@sDesc", MaintenanceDesc);

                                    CMsg.Show(_Token, sDetail, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                                }
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        CLogger.LogErr("ddlClick.ddlRoomName", exception);
                    }
                    finally
                    {
                        if (ld1 != null)
                        {
                            ld1.Close();
                            ld1.Dispose();
                        }
                    }

                    break;

                // Asks for the number of adults in a small input box at the mouse pointer. A value
                // of "999" starts the box from the stored name instead of the current value.
                case "ddlAdults_QuickComplex":
                    {
                        string sDesc = _Token.Dictionary.Translate("Adults", _Token.eLang);
                        this.Cursor = new System.Windows.Forms.Cursor(System.Windows.Forms.Cursor.Current.Handle);
                        System.Drawing.Point mPoint = System.Windows.Forms.Cursor.Position;
                        CalvoNix.SimpleInput frmSimpleInput = new CalvoNix.SimpleInput(_Token, _mdb, sDesc + ":", mPoint.X - 5, mPoint.Y - 5);
                        if (sValue == "999")
                            sValue = el.GetAttribute("name");
                        frmSimpleInput.Name = frmSimpleInput.Text = _Token.Dictionary.Translate(sDesc, _Token.eLang);
                        // Hebrew sets the input box to right-to-left.
                        if (_Token.eLang == eLang_t.Heb) frmSimpleInput.Dir = eDir_t.rtl;
                        if (sValue != null)
                            if (sValue.Length > 0)
                                frmSimpleInput.sInput_0 = sValue;
                        frmSimpleInput.ShowDialog(this);
                        if (frmSimpleInput.DialogResult == DialogResult.OK)
                        {
                            // An unchanged entry ends here, with no change applied.
                            if (sValue == frmSimpleInput.sInput_0)
                                break;
                            // Only the first change while FalseAlarm_UserChanged is off records
                            // which field changed and its previous value. For example, going from
                            // "2" to "3" records Adults and "2".
                            if (!_Params.FalseAlarm_UserChanged.IsOn)
                            {
                                if (sTok[0] == "ddlAdults_QuickComplex")
                                    _Params.eLastUserChanged =
                                        eLastUserChanged_t.Adults;
                                else
                                    _Params.eLastUserChanged =
                                        eLastUserChanged_t.Childs;
                                _Params.sLastValue = sValue;
                            }
                            _Params.FalseAlarm_UserChanged.IsOn = true;
                            sValue = frmSimpleInput.sInput_0;

                            try
                            {
                                // Non-numeric input throws here and is swallowed, but ddl_Change
                                // still runs below.
                                iRow = Convert.ToInt32(sValue);
                                switch (sTok[0])
                                {
                                    case "ddlAdults_QuickComplex":
                                        // Adults are written only when the number is above zero;
                                        // then the select, its value and its stored name all get
                                        // the new number.
                                        if (iRow > 0)
                                        {
                                            SetDdl(sId, iRow, 1);
                                            el.SetAttribute("value", sValue);
                                            el.SetAttribute("name", sValue);
                                        }
                                        break;
                                    case "ddlChilds_QuickComplex":
                                        SetDdl(sId, iRow, 0);
                                        el.SetAttribute("value", sValue);
                                        el.SetAttribute("name", sValue);
                                        break;
                                }
                            }
                            catch
                            {
                            }
                            // The change is applied with the flag on, then the flag is cleared and
                            // the last-change marker is reset to None.
                            this.ddl_Change(sId);
                            _Params.FalseAlarm_UserChanged.IsOn = false;

                            if (!_Params.FalseAlarm_UserChanged.IsOn)
                                _Params.eLastUserChanged = eLastUserChanged_t.None;
                        }
                        else
                        {
                            // On cancel the select gets back the starting value, which may be the
                            // stored name when the value was "999".
                            el.SetAttribute("value", sValue);
                        }
                    }
                    break;
                // The children prompt follows the same flow with a "Childs" caption. Zero is
                // accepted here, since SetDdl and both attributes are written for any parsed
                // number.
                case "ddlChilds_QuickComplex":
                    {
                        string sDesc = "";
                        switch (sTok[0])
                        {
                            case "ddlAdults_QuickComplex":
                                sDesc = _Token.Dictionary.Translate("Adults", _Token.eLang);
                                break;
                            case "ddlChilds_QuickComplex":
                                sDesc = _Token.Dictionary.Translate("Childs", _Token.eLang);
                                break;
                        }

                        this.Cursor = new System.Windows.Forms.Cursor(System.Windows.Forms.Cursor.Current.Handle);
                        System.Drawing.Point mPoint = System.Windows.Forms.Cursor.Position;
                        CalvoNix.SimpleInput frmSimpleInput = new CalvoNix.SimpleInput(_Token,
                                                        _mdb, sDesc + ":", mPoint.X - 5, mPoint.Y - 5);
                        if (sValue == "999")
                            sValue = el.GetAttribute("name");
                        frmSimpleInput.Name = frmSimpleInput.Text = _Token.Dictionary.Translate(sDesc, _Token.eLang);
                        if (_Token.eLang == eLang_t.Heb) frmSimpleInput.Dir = eDir_t.rtl;
                        if (sValue != null)
                            if (sValue.Length > 0)
                                frmSimpleInput.sInput_0 = sValue;
                        frmSimpleInput.ShowDialog(this);
                        if (frmSimpleInput.DialogResult == DialogResult.OK)
                        {
                            if (sValue == frmSimpleInput.sInput_0)
                                break;
                            if (!_Params.FalseAlarm_UserChanged.IsOn)
                            {
                                if (sTok[0] == "ddlAdults_QuickComplex")
                                    _Params.eLastUserChanged =
                                        eLastUserChanged_t.Adults;
                                else
                                    _Params.eLastUserChanged =
                                        eLastUserChanged_t.Childs;
                                _Params.sLastValue = sValue;
                            }
                            _Params.FalseAlarm_UserChanged.IsOn = true;
                            sValue = frmSimpleInput.sInput_0;

                            try
                            {
                                iRow = Convert.ToInt32(sValue);
                                switch (sTok[0])
                                {
                                    case "ddlAdults_QuickComplex":
                                        if (iRow > 0)
                                        {
                                            SetDdl(sId, iRow, 1);
                                            el.SetAttribute("value", sValue);
                                            el.SetAttribute("name", sValue);
                                        }
                                        break;
                                    case "ddlChilds_QuickComplex":
                                        SetDdl(sId, iRow, 0);
                                        el.SetAttribute("value", sValue);
                                        el.SetAttribute("name", sValue);
                                        break;
                                }
                            }
                            catch
                            {
                            }
                            this.ddl_Change(sId);
                            _Params.FalseAlarm_UserChanged.IsOn = false;

                            if (!_Params.FalseAlarm_UserChanged.IsOn)
                                _Params.eLastUserChanged = eLastUserChanged_t.None;
                        }
                        else
                            el.SetAttribute("value", sValue);
                    }
                    break;
                // Opens a calculator dialog for an extra's unit price and writes its result with
                // two decimals, for example 1234.5 as "1,234.50" under an en-US culture. OnBlur
                // then runs as if the field had lost focus.
                case "tbcAddsUnitPrice":
                    GarbeZa.Forms.DlgCalculator frmCalc = new GarbeZa.Forms.DlgCalculator(GarbeZa.Forms.eDlgDigits_t.Calculator);
                    frmCalc.ShowDialog(this);
                    if (frmCalc.DialogResult == DialogResult.OK)
                    {
                        el = webBrowser1.Document.GetElementById(sId);
                        el.SetAttribute("value", frmCalc.dResult.ToString("N2"));
                        this.OnBlur(sId, "");
                    }
                    break;
            }


        }


    }
}
