/*
 * Handles every button, checkbox and picker click raised from the HTML page hosted in webBrowser1
 * of the fast-insert extras form. The page passes one id string such as "name;suffix" or
 * "name;table;suffix". bt_Click splits it on ';', switches on the first part and uses the
 * remaining parts to rebuild the ids of sibling elements in the same row. Most cases open a modal
 * dialog, write the result back into element attributes, then call OnBlur, ddl_Change or
 * ComplexResLine_DatesChange so the page recomputes dependent fields. The btUpdate case reads the
 * page into SI and _lstSubItems, then saves the extras through _mdb when offline or through
 * CWebService when online, and finally refreshes the order total.
 */
using GalvaRix;
using EldeTro;
using RalteRia.Data.Types;
using EZdb;
using CalvoNix;
using System;
using System.Data;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Windows.Forms;

namespace GarbeZa.Forms
{
    [ComVisible(true)]
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public partial class Extras_FastInsert : Form
    {
        #region Event Handlers

        /// <summary>
        /// Entry point called from page script with the clicked element's id. Parts after the first
        /// are row indexes held as text. Convert.ToInt16 throws when a part is not numeric, and a
        /// missing part throws an index error, except in the check-in/out case, which catches it
        /// and uses -1. Cases that find their row's extra dropdown still at 0 return early without
        /// touching the page.
        /// </summary>
        public void bt_Click(string sId)
        {
            HtmlElement el;
            string[] arr_sId = sId.Split(Convert.ToChar(";"));
            int iSuffix;
            decimal cPrice = 0, cVat, cVatPerc;
            // Quantities are shared by several cases. Each case that uses them first reads them
            // from the row's quantity fields and treats unparsable text as 0, so the starting
            // values 1 and 0 only survive in cases that never read them.
            short iQty = 1;
            short iQty_Child = 0;

            DateTime dtNow = dt.Now();
            short iExtraId;

            // In btUpdate, ret collects the success of every save step, each combined with &&, so
            // a single failing step keeps it false and leads to the error message instead of
            // closing the form.
            bool ret = true;

            decimal cUnitPriceAdult = 0, cUnitPriceChild = 0;
            string sql;

            switch (arr_sId[0])
            {
                case "btAddMultipleResAdds":
                    int iItemId_PayerFor = -1;    //If this is a Pkg child is for the parent

                    // A second id part is taken as the item id passed on as payer; without it, -1
                    // is passed.
                    if (arr_sId.Length > 1)
                        iItemId_PayerFor = Convert.ToInt32(arr_sId[1]);

                    //USED FOR ALL CHILS IN PACKAGES 
                    short iAdults2 = 1;
                    // Fixed counts of one adult and one child and the current time are handed to
                    // the multiple-adds routine for every call.
                    short iChilds2 = 1;
                    DateTime dtChanged2 = dt.Now();

                    CfrmOrderExt frmExt1;

                    // CfrmOrderExt receives this form, the database, token, browser and _Params by
                    // reference, so if it assigns a new object to _Params, this form sees that
                    // object afterwards.
                    frmExt1 = new CfrmOrderExt(this, _mdb, _Token, webBrowser1, ref _Params);

                    frmExt1.btAddMultipleResAdds_Click(iItemId_PayerFor, null, this, _bClient_VatFree, iAdults2, iChilds2, dtChanged2);
                    break;

                case "btNightsPrice":
                    iSuffix = Convert.ToInt16(arr_sId[1]);

                    // Pricing by nights is delegated to ExtProcs. Firing OnBlur on the row's unit
                    // price field afterwards makes the form process that field as if the user had
                    // just left it, so totals follow the new price.
                    ExtProcs.btNightPrice_Click(sId, iSuffix, webBrowser1, null, this);

                    el = webBrowser1.Document.GetElementById("cUnitPrice;" + iSuffix);
                    OnBlur(el.Id, "");
                    break;

                case "btCancel":
                    // DialogResult is set before Close so the caller reads Cancel even if Close
                    // throws; any exception from Close is swallowed and the case ends.
                    DialogResult = DialogResult.Cancel;

                    try
                    {
                        Close();
                    }
                    catch { }

                    break;

                case "btUpdate":
                    // Journal-voucher licensing is a bit inside iLicenseType. When the bit is set,
                    // removed extras are kept as inactive rows instead of being deleted, both in
                    // the offline SQL below and in the flag passed to the web service.
                    bool bIsJournalVoucher = (_Token.iLicenseType & Convert.ToInt32(eLicenseType_t.iJournalVoucher)) > 0;

                    this.Cursor = Cursors.Default;

                    // FillByForm_ResLine reads the page into the reservation line. If it fails,
                    // nothing is saved and message 12 is shown by the outer else branch.
                    ret = FillByForm_ResLine();

                    if (ret)
                    {
                        // The reservation line itself is written only when its change level shows
                        // it was edited; an unchanged line leaves ret as it was.
                        if (SI.iChangeLevel > 0)
                        {
                            ret = UpdResLine();
                        }

                        // FillByForm_ByRoomAdds fills the extras list of the first sub item, and
                        // only that list is processed below. It runs even when UpdResLine failed.
                        // A failure at that point skips the offline deletes and inserts, while the
                        // online loop still sends its lines.
                        FillByForm_ByRoomAdds();

                        if (_Token.eAppMode == AppMode.OffLine)
                        {
                            if (ret)
                            {
                                // Offline pass one: a line whose extra was cleared (iExtraId 0) is
                                // removed from Adds, and for reservations its meal timing rows are
                                // removed too. Lines that still have an extra are left for pass
                                // two.
                                for (int i = 0; i < ((CSubItem)_lstSubItems[0]).lstAdds.Count; i++)
                                {
                                    CAdd objAdds = ((CSubItem)_lstSubItems[0]).lstAdds[i];

                                    if (objAdds.iExtraId == 0)     //DELETE 
                                    {
                                        if (bIsJournalVoucher)
                                        {
                                            // With journal vouchers the row is kept with
                                            // iLineStatus 0 and stamped with the replication time,
                                            // the update time and the current user, instead of
                                            // being deleted.
                                            sql = "UPDATE Adds SET iLineStatus = 0, dtRepl = '@dtRepl', dtUpdate = '@dtUpdate', iUpdateBy = @iUpdateBy "
                                                    + "WHERE iItemId = @iItemId AND iLineId = @iLineId and iLineType = @iLineType";
                                        }
                                        else
                                        {
                                            sql = "DELETE FROM Adds WHERE iItemId = @iItemId and iLineId = @iLineId and iLineType = @iLineType";
                                        }

                                        // Placeholders are replaced as plain text. @dtRepl and
                                        // @dtUpdate sit inside quotes in the statement, so they
                                        // become quoted date strings. @iLineId is filled only
                                        // inside the ExecuteSQL call, so sql keeps the placeholder
                                        // for the log message.
                                        sql = sql.Replace("@iItemId", _iItemId + "");
                                        sql = sql.Replace("@iLineType", (int)_eOrderLineType + "");
                                        sql = sql.Replace("@dtUpdate", dt.Now().ToString("yyyy-MM-dd HH:mm:ss"));
                                        sql = sql.Replace("@dtRepl", dt.Now().ToString("yyyy-MM-dd HH:mm:ss"));
                                        sql = sql.Replace("@iUpdateBy", _Token.iCurrUserId + "");
                                        if (!_mdb.ExecuteSQL(sql.Replace("@iLineId", objAdds.iLineId + "")))
                                        {
                                            ret = false;
                                            CLogger.LogErr("VndEditGroupReservation - Delete Extras Lines Failed " + sql);
                                        }

                                        if (_eOrderLineType == eOrderLineType_t.Reservation)
                                        {
                                            // Meal timing rows are keyed by item and adds line. A
                                            // failure here also clears ret, but the loop goes on
                                            // with the next line.
                                            sql = "DELETE FROM AddsMealsTiming WHERE iItemId = @iItemId and iAddsLineId = @iLineId";
                                            sql = sql.Replace("@iLineId", objAdds.iLineId + "");
                                            sql = sql.Replace("@iItemId", _iItemId + "");
                                            if (!_mdb.ExecuteSQL(sql))
                                            {
                                                ret = false;
                                                CLogger.LogErr("VndEditGroupReservation - Delete Extras Lines Failed " + sql);
                                            }
                                        }
                                    }
                                }
                            }
                            bool bIsJournalVoucher1 = (_Token.iLicenseType & Convert.ToInt32(eLicenseType_t.iJournalVoucher)) > 0;
                            string[] arr_sqlUpdRes;

                            // The stored UpdReservation query text is loaded and filled once for
                            // all lines. It holds several statements separated by '~', which are
                            // passed as an array to CMakeRes.InsUpdAdd for each changed line.
                            sql = _mdb.SQLQuery("UpdReservation");
                            sql = sql.Replace("@iLineType", (int)_eOrderLineType + "");
                            sql = sql.Replace("@iItemId", _iItemId + "");
                            sql = sql.Replace("@iOrderId", _iOrderId + "");
                            sql = sql.Replace("@dtRepl", dt.Now().ToString("yyyy-MM-dd HH:mm:ss"));
                            sql = sql.Replace("@dtCreated", dt.Now().ToString("yyyy-MM-dd HH:mm:ss"));
                            sql = sql.Replace("@dtUpdate", dt.Now().ToString("yyyy-MM-dd HH:mm:ss"));
                            sql = sql.Replace("@iCreatedBy", _Token.iCurrUserId + "");
                            sql = sql.Replace("@iUpdateBy", _Token.iCurrUserId + "");
                            arr_sqlUpdRes = sql.Split(Convert.ToChar("~"));

                            // Offline pass two stops at the first failure because ret is part of
                            // the loop condition. Only lines that have an extra and a change level
                            // above 0 are written.
                            for (int i = 0; i < ((CSubItem)_lstSubItems[0]).lstAdds.Count && ret; i++)
                            {
                                CAdd objAdds = ((CSubItem)_lstSubItems[0]).lstAdds[i];

                                if (objAdds.iChangeLevel > 0 && objAdds.iExtraId > 0)
                                {
                                    ret = CMakeRes.InsUpdAdd(_Token, _mdb, _DBInterface, objAdds, arr_sqlUpdRes, bIsJournalVoucher1);
                                }
                            }
                        }
                        else
                        {
                            // Holds the line id of the latest package header met in list order, so
                            // the package lines that follow are saved with it as their parent. A
                            // package line met before any header gets 0.
                            int iParentLineId = 0;

                            // The web service client is created on first use and kept in _Service,
                            // so later clicks and the price refresh below reuse it.
                            if (_Service == null)
                                _Service = new CWebService(_Token);

                            for (int i = 0; i < ((CSubItem)_lstSubItems[0]).lstAdds.Count; i++)
                            {
                                CAdd objAdds = ((CSubItem)_lstSubItems[0]).lstAdds[i];

                                if (objAdds.iExtraId > 0)
                                {
                                    // The header's line id is taken here for already saved
                                    // headers, and again after the save, once a new header has
                                    // received its id from the service.
                                    if (objAdds.bIsPackageHeader)
                                        iParentLineId = objAdds.iLineId;

                                    if (objAdds.iChangeLevel > 0)
                                    {
                                        if (objAdds.bIsPackageLine)
                                            objAdds.iPackageParentLineId = iParentLineId;

                                        // Every changed extra is tied to the reservation line that
                                        // FillByForm_ResLine read into SI.
                                        objAdds.iReservationLineId = SI.iLineId;

                                        // The service returns the saved line id. A value of 0 or
                                        // less counts as failure: it clears ret but does not stop
                                        // the loop, so later lines are still sent.
                                        int iChildIndex = _Service.InsUpdResExtra(_Token.iCurrUserId, _iItemId, objAdds.iChangeLevel, bIsJournalVoucher, _iOrderId, _eOrderLineType,
                                                                    objAdds.iResLineId, objAdds.iReservationLineId, (int)objAdds.iExtraId, objAdds.iLineId, objAdds.sDesc,
                                                                    objAdds.cPrice, 0, objAdds.iQty, objAdds.cUnitPrice, objAdds.cDiscount, objAdds.iLineStatus, objAdds.iQty_Adult,
                                                                    objAdds.cUnitPrice_Adult, objAdds.iQty_Child, objAdds.cUnitPrice_Child, (short)objAdds.eDebitType, objAdds.iCurrency,
                                                                    objAdds.dtValue, objAdds.sRemark,
                                                                    objAdds.bCoupon, objAdds.iCouponItemId, objAdds.iCouponId, objAdds.sCouponNo, false,
                                                                    objAdds.bIsPackageHeader, objAdds.iPackageId, objAdds.iPackageParentLineId, objAdds.iSubItemId, objAdds.iRoomId, objAdds.iPriceCategory,
                                                                    objAdds.iClientId,
                                                                    objAdds.iChildIndex);

                                        ret = iChildIndex > 0 && ret;

                                        if (iChildIndex > 0)
                                        {
                                            if (objAdds.iLineId == 0)
                                                objAdds.iLineId = iChildIndex;

                                            if (objAdds.bIsPackageHeader)
                                                iParentLineId = objAdds.iLineId;

                                            // Each meal timing is saved with its index in the
                                            // list. A failure clears ret without stopping the
                                            // remaining timings.
                                            for (int iMeals = 0; iMeals < objAdds.lstMealsTiming.Count; iMeals++)
                                            {
                                                CMealTimingLine objMealTiming = (CMealTimingLine)objAdds.lstMealsTiming[iMeals];

                                                objMealTiming.iAddsLineId = objAdds.iLineId;

                                                ret = objMealTiming.InsUpd(_DBInterface, iMeals) && ret;
                                            }

                                            if (objAdds.bIsActivity)
                                            {
                                                objAdds.lstActivities.iAddsLineId = objAdds.iLineId;           //It is safer to bring this value from Adds 
                                                objAdds.lstActivities.DBInterface = _DBInterface;                               //Now that the lines are saved 
                                                objAdds.lstActivities.InsUpd();
                                            }

                                            if (objAdds.eDebitType == eDebitType_t.Monthly)    //DEBIT TYPE 6
                                            {
                                                // Monthly debit lines get a payment schedule from
                                                // the service. The item parameter
                                                // MnthlyPay_CoordinatePayments is passed as true for
                                                // any value other than "0".
                                                ret = _Service.InsUpdAddsMonthlyPayment(objAdds.iItemId, objAdds.iLineId, (_mdb.GetParam(objAdds.iItemId, "MnthlyPay_CoordinatePayments") != "0")) > 0 && ret;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // A line with no extra selected is deleted on the server only
                                    // if it was saved before (iLineId above 0). An empty row that
                                    // was never saved is skipped.
                                    if (objAdds.iLineId > 0)
                                    {
                                        ret = _Service.DelResExtra(_iItemId, _iOrderId, objAdds.iLineId, bIsJournalVoucher) > 0 && ret;
                                    }
                                }
                            }
                        }

                        if (_Token.eAppMode == AppMode.OffLine)
                        {
                            // Offline, the order total is rebuilt from active (iLineStatus 1)
                            // reservation lines plus active extras of line type 0. A null or
                            // unparsable sum is caught and taken as 0.
                            sql = string.Format("select sum(cPrice) from Reservations where iItemId = {0} and iOrderId = {1} and iLineType = 0 and iLineStatus = 1", _iItemId, _iOrderId);

                            decimal cPriceRes = 0, cPriceExt = 0;

                            try
                            {
                                cPriceRes = Convert.ToDecimal(_mdb.ExecuteScaler(sql));
                            }
                            catch
                            {
                                cPriceRes = 0;
                            }

                            sql = string.Format("select sum(cAdds) from Adds where iItemId = {0} and iOrderId = {1} and iLineType = 0 and iLineStatus = 1", _iItemId, _iOrderId);

                            try
                            {
                                cPriceExt = Convert.ToDecimal(_mdb.ExecuteScaler(sql));
                            }
                            catch
                            {
                                cPriceExt = 0;
                            }

                            // VAT is a percentage parameter of the invoice item. Example:
                            // reservations summing to 1000 and extras to 200 give cPrice 1200, and
                            // a cVat parameter of 17 gives 1200 * 17 / 100 = 204.
                            cVatPerc = Convert.ToDecimal(_mdb.GetParam(_Token.iInvoiceItemId, "cVat"));
                            cPrice = cPriceRes + cPriceExt;
                            cVat = cPrice * cVatPerc/100;

                            sql = "update orders set cPrice = {3}, cVat={4}, dtRepl = '{5}' where iItemId = {0} and iOrderId = {1} and iLineType = {2}";
                            sql = string.Format(sql, _iItemId, _iOrderId, 0, cPrice, cVat, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

                            // Only the order row with iLineType 0 receives the new price, VAT and
                            // replication time.
                            ret = _mdb.ExecuteSQL(sql) && ret;
                        }
                        else
                        {
                            if (_Service == null)
                                _Service = new CWebService(_Token);

                            // Online, the service recalculates the order price for the current
                            // line type. A result of 0 or less counts as failure.
                            ret = _Service.ReCalcOrderPrice(_iItemId, _iOrderId, (short)_eOrderLineType) > 0 && ret;
                        }

                        if (_Token.eAppMode == AppMode.OnLine)
                        {
                            // Online mode also starts replication on a separate thread after the
                            // save.
                            CDoRepl.ReplOnDiferentThread(_Token);
                        }

                        // If any save step did not succeed, an error is shown and the form stays
                        // open. In select-room mode the form stays open: resetting ddlRooms to 0
                        // and firing its change handler prepares the next room. In every other
                        // mode the form closes with OK.
                        if (!ret)
                        {
                            CalvoNix.CMsg.Show(_Token, _mdb.Msg(12, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        else if (_frmMode == eExtrasFastInsert_frmMode.NewExtras_WithSelectRoom)   //Room was not choosen
                        {
                            el = webBrowser1.Document.GetElementById("ddlRooms");
                            el.SetAttribute("value", "0");

                            ddl_Change(el.Id);
                        }
                        else
                        {
                            DialogResult = DialogResult.OK;
                        }
                    }
                    else
                    {
                        CalvoNix.CMsg.Show(_Token, _mdb.Msg(12, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    break;

                case "bBlock":
                    // Block checkbox of a room row. Blocking is only allowed once a room is chosen
                    // in the ddlRoomName dropdown with the same suffix.
                    iSuffix = Convert.ToInt16(arr_sId[1]);

                    el = webBrowser1.Document.GetElementById("bBlock;" + iSuffix);

                    string sIsChecked = el.GetAttribute("checked");
                    // The checked attribute is compared with "True", the text that
                    // Convert.ToString(true) produces, so any other text counts as unchecked.
                    bool bIsChecked = (sIsChecked == Convert.ToString(true));

                    el = webBrowser1.Document.GetElementById("ddlRoomName;" + iSuffix);

                    short iSelectedRoom = 0;

                    // An empty or unparsable room value is treated as 0, meaning no room chosen.
                    try{ iSelectedRoom = Convert.ToInt16(el.GetAttribute("value")); }catch{}

                    // Checking without a room undoes the check and ends the case, so the dropdowns
                    // stay enabled.
                    if (iSelectedRoom == 0 && bIsChecked)
                    {
                        el = webBrowser1.Document.GetElementById("bBlock;" + iSuffix);
                        el.SetAttribute("checked", "");
                        break;
                    }

                    el = webBrowser1.Document.GetElementById("ddlRoomName;" + iSuffix);
                    // While the row is blocked, its room and sub item dropdowns are disabled.
                    // Unchecking clears the attribute and enables them again.
                    el.SetAttribute("disabled", bIsChecked ? "disabled" : "");

                    el = webBrowser1.Document.GetElementById("ddlSubItems;" + iSuffix);
                    el.SetAttribute("disabled", bIsChecked ? "disabled" : "");
                    break;

                case "btEdtRemark":
                case "btEdtOperationRemark":
                case "btEdtRemark_PackageLine":
                    // Three remark buttons share this case. Each branch finds the button that
                    // keeps the remark in its sRemark attribute. The id forms are
                    // btEdtRemark;suffix or btEdtRemark;table;suffix, btEdtOperationRemark;suffix,
                    // and btEdtRemark_PackageLine with three or four parts.
                    el = null;

                    string sRemark;
                    short iTableLineNumber, iTableLineNumber2;
                    iTableLineNumber = -1;

                    if (arr_sId[0] == "btEdtRemark")
                    {
                        if (arr_sId.Length == 2)
                        {
                            iSuffix = Convert.ToInt16(arr_sId[1]);

                            el = webBrowser1.Document.GetElementById("ddlsAdds;" + iSuffix);

                            // No remark can be edited for a row whose extra dropdown still shows
                            // 0; the click ends without opening the dialog.
                            if (el.GetAttribute("value") == "0")
                                return;

                            el = webBrowser1.Document.GetElementById("btEdtRemark;" + iSuffix);
                        }
                        else
                        {
                            iTableLineNumber = Convert.ToInt16(arr_sId[1]);
                            iSuffix = Convert.ToInt16(arr_sId[2]);

                            el = webBrowser1.Document.GetElementById("ddlsAdds;" + iTableLineNumber + ";" + iSuffix);

                            if (el.GetAttribute("value") == "0")
                                return;

                            el = webBrowser1.Document.GetElementById("btEdtRemark;" + iTableLineNumber + ";" + iSuffix);
                        }
                    }
                    else if (arr_sId[0] == "btEdtOperationRemark")
                    {
                        iSuffix = Convert.ToInt16(arr_sId[1]);
                        // The operation remark is not tied to an extra dropdown, so no empty-row
                        // check is made.
                        el = webBrowser1.Document.GetElementById("btEdtOperationRemark;" + iSuffix);
                    }
                    else if (arr_sId[0] == "btEdtRemark_PackageLine")
                    {
                        // Package line ids carry either one table index (three parts) or two table
                        // indexes (four parts). Both the dropdown id and the button id are built
                        // with the same indexes.
                        if (arr_sId.Length == 3)
                        {
                            iTableLineNumber = Convert.ToInt16(arr_sId[1]);
                            iSuffix = Convert.ToInt16(arr_sId[2]);

                            el = webBrowser1.Document.GetElementById("ddlsAdds_PackageLine;" + iTableLineNumber + ";" + iSuffix);

                            if (el.GetAttribute("value") == "0")
                                return;

                            el = webBrowser1.Document.GetElementById("btEdtRemark_PackageLine;" + iTableLineNumber + ";" + iSuffix);
                        }
                        else
                        {
                            iTableLineNumber = Convert.ToInt16(arr_sId[1]);
                            iTableLineNumber2 = Convert.ToInt16(arr_sId[2]);
                            iSuffix = Convert.ToInt16(arr_sId[3]);

                            el = webBrowser1.Document.GetElementById("ddlsAdds_PackageLine;" + iTableLineNumber + ";" + iTableLineNumber2 + ";" + iSuffix);

                            if (el.GetAttribute("value") == "0")
                                return;

                            el = webBrowser1.Document.GetElementById("btEdtRemark_PackageLine;" + iTableLineNumber + ";" + iTableLineNumber2 + ";" + iSuffix);
                        }
                    }

                    // The current remark seeds the input dialog. Nothing is written back unless
                    // the dialog closes with OK.
                    sRemark = el.GetAttribute("sRemark");

                    SimpleInput frmIn1 = new SimpleInput(_Token, _mdb, "הערה:");

                    frmIn1.Name = frmIn1.Text = "Remark";

                    // For eLang_t.Esh the input dialog is laid out left to right.
                    if (_Token.eLang == eLang_t.Esh)
                        frmIn1.Dir = eDir_t.ltr;

                    if (sRemark != null && sRemark.Length > 0)
                        frmIn1.sInput_0 = sRemark;

                    frmIn1.ShowDialog();

                    if (frmIn1.DialogResult == DialogResult.OK)
                    {
                        sRemark = frmIn1.sInput_0;

                        // The remark is stored in sRemark for later clicks and also set as the
                        // button's title, so it shows as a tooltip.
                        el.SetAttribute("sRemark", sRemark);
                        el.SetAttribute("title", sRemark);
                    }
                    break;

                case "btPrintBon":
                case "btPrintBon_PackageLine":   //Prom Mode Only
                    // Both print buttons accept a two-part id (suffix of a header extras row) or a
                    // three-part id (table line and suffix). Meter-priced extras open the meter
                    // dialog here instead of printing.
                    short iTableLineNumber3 = -1;
                    int iSuffixPlus2 = 0;

                    iSuffix = 0;
                    iExtraId = 0;

                    CExtra objExtra = null;

                    if (arr_sId.Length == 3)
                    {
                        iTableLineNumber3 = Convert.ToInt16(arr_sId[1]);

                        iSuffixPlus2 = Convert.ToInt32(arr_sId[2]);

                        if (arr_sId[0] == "btPrintBon_PackageLine")
                            el = webBrowser1.Document.GetElementById("ddlsAdds_PackageLine;" + iTableLineNumber3 + ";" + iSuffixPlus2);
                        else
                            el = webBrowser1.Document.GetElementById("ddlsAdds;" + iTableLineNumber3 + ";" + iSuffixPlus2);

                        // The selected extra id is read from the row's dropdown and looked up in
                        // the price list. When the lookup returns null, the print branch below
                        // runs.
                        iExtraId = Convert.ToInt16(el.GetAttribute("value"));

                        objExtra = _Params.AddsPriceList.GetExtraBy_iExtraId(iExtraId);
                    }
                    else
                    {
                        iSuffix = Convert.ToInt32(arr_sId[1]);
                        el = webBrowser1.Document.GetElementById("ddlsAdds;" + iSuffix);
                        iExtraId = Convert.ToInt16(el.GetAttribute("value"));

                        objExtra = _Params.AddsPriceList.GetExtraBy_iExtraId(iExtraId);
                    }

                    if (objExtra != null && objExtra.eDebitType == eDebitType_t.Meter)
                    {
                        el = webBrowser1.Document.GetElementById(sId);

                        string sMeter = "";
                        // The clicked button keeps the readings in its Meters attribute as
                        // "previous;new". A missing attribute is treated as empty, and when there
                        // are fewer than two parts the dialog's readings are left unset.
                        sMeter = el.GetAttribute("Meters");

                        if (sMeter == null)
                            sMeter = "";

                        string[] sArray = sMeter.Split(Convert.ToChar(";"));

                        short iRoomId = 0;

                        // Only three-part ids have a room row, whose room id is passed to the
                        // meter dialog. Other ids pass room 0, and an unparsable room value also
                        // stays 0.
                        if (iTableLineNumber3 > -1)
                        {
                            el = webBrowser1.Document.GetElementById("ddlRoomName;" + iTableLineNumber3);

                            try { iRoomId = Convert.ToInt16(el.GetAttribute("value")); } catch { }
                        }

                        DlgMeter frmMeter = new DlgMeter(_Token, _mdb, _Params.ResItem.iItemId, iRoomId, objExtra.iExtraId);

                        if (sArray.Length > 1)
                        {
                            frmMeter.sPrevValue = sArray[0];
                            frmMeter.sNewValue = sArray[1];
                        }

                        frmMeter.ShowDialog(this);

                        if (frmMeter.DialogResult == DialogResult.OK)
                        {
                            // Readings are saved back as "previous;new", for example "120;150".
                            // The quantity computed by the dialog is written into the row's
                            // quantity field, and OnBlur on that field lets the page reprice the
                            // row.
                            sMeter = frmMeter.sPrevValue + ";" + frmMeter.sNewValue;

                            el = webBrowser1.Document.GetElementById(sId);
                            el.SetAttribute("Meters", sMeter);

                            if (iTableLineNumber3 > -1)
                                el = webBrowser1.Document.GetElementById("tbiAddsQty;" + iTableLineNumber3 + ";" + iSuffixPlus2);
                            else
                                el = webBrowser1.Document.GetElementById("tbiAddsQty;" + iSuffix);

                            el.SetAttribute("value", frmMeter.iQty + "");

                            OnBlur(el.Id, "");
                        }
                    }
                    else
                    {
                        el = webBrowser1.Document.GetElementById(sId);

                        int iAddsLineId = 0;

                        try
                        {
                            // Printing needs a saved adds line id, read from the iAddsLineId
                            // attribute. A missing or unparsable value leaves 0, and then no event
                            // is raised.
                            iAddsLineId = Convert.ToInt32(el.GetAttribute("iAddsLineId"));
                        }
                        catch { }

                        if (_Params.PrevRes != null && iAddsLineId > 0 &&
                            _Params.PrevRes.eLineType == eOrderLineType_t.Reservation)
                        {
                            _Token.GeneralEvent.RaiseEvent("PrintBon", _Params.ResItem.iItemId + ";" + iAddsLineId
                                                        + ";" + _Params.PrevRes.iOrderId + ";" + Convert.ToInt32(_Params.PrevRes.eLineType));
                        }

                        el = webBrowser1.Document.GetElementById(sId);
                        // The button image is switched from btPrinter to btPrinted whether or not
                        // the event was raised.
                        el.SetAttribute("src", el.GetAttribute("src").Replace("btPrinter","btPrinted"));
                    }
                    break;

                case "dtAdds":
                    int iTableLineNumber4;
                    int iSuffix4 = 0;

                    // Three-part ids carry the suffix first and the table line second; the element
                    // id is rebuilt in that order. Two-part ids carry only the line number.
                    if (arr_sId.Length == 3)
                    {
                        iSuffix4 = Convert.ToInt16(arr_sId[1]);
                        iTableLineNumber4 = Convert.ToInt16(arr_sId[2]);
                    }
                    else
                        iTableLineNumber4 = Convert.ToInt16(arr_sId[1]);

                    int iClientLeft, iClientTop;

                    try
                    {
                        this.Cursor = new Cursor(Cursor.Current.Handle);

                        // The calendar opens at 200,200 whether or not the cursor handle call
                        // succeeds.
                        iClientLeft = iClientTop = 200;
                    }
                    catch
                    {
                        iClientLeft = iClientTop = 200;
                    }

                    frmCalendar1 frm2 = new frmCalendar1(_Token, _mdb, iClientLeft, iClientTop);
                    CDateTime dtTmp = new CDateTime();

                    if (arr_sId.Length == 3)
                        el = webBrowser1.Document.GetElementById("dtAdds;" + iSuffix4 + ";" + iTableLineNumber4);
                    else
                        el = webBrowser1.Document.GetElementById("dtAdds;" + iTableLineNumber4);

                    // An unparsable date in the field starts the calendar at today. Dates up to
                    // twelve months back can be picked.
                    try{frm2.dt = Convert.ToDateTime(el.GetAttribute("value"));}catch{frm2.dt = dt.Now();}
                    frm2.MinDt = dt.Now().AddMonths(-12);

                    frm2.ShowDialog();

                    if (frm2.DialogResult == DialogResult.OK)
                    {
                        if (arr_sId.Length == 3)
                            el = webBrowser1.Document.GetElementById("dtAdds;" + iSuffix4 + ";" + iTableLineNumber4);
                        else
                            el = webBrowser1.Document.GetElementById("dtAdds;" + iTableLineNumber4);

                        // The picked date is written in the short date format of the current
                        // culture, the same format the other date fields are parsed from.
                        el.SetAttribute("value", frm2.dt.ToShortDateString());
                    }
                    break;

                case "btEdtAdd000":
                    // Activity editor for a header extras row. The adds line id passed to the
                    // activity list is always 0 here, and the quantities come from the row's
                    // fields.
                    iAddsLineId = 0;
                    iSuffix = Convert.ToInt16(arr_sId[1]);
                    el = webBrowser1.Document.GetElementById("ddlsAdds;" + iSuffix);

                    if (el.GetAttribute("value") == "0")
                        return;

                    iExtraId = Convert.ToInt16(el.GetAttribute("value"));

                    DateTime tStart, tEnd;

                    CExtra objExtra1 = _Params.AddsPriceList.GetExtraBy_iExtraId(iExtraId);

                    // Activity dates come from the active reservation line, with its end moved one
                    // day later so the last day is included. If the line is missing, the order
                    // start is used for both start and end. A read failure falls back to now.
                    sql = "select dtStart, dtEnd from Reservations where iItemId = @iItemId and iOrderId = @iOrderId "
                            + "and iLineType = 0 and iLineId = @iReservationLineId and iLineStatus = 1";

                    sql = sql.Replace("@iItemId", _iItemId + "");
                    sql = sql.Replace("@iOrderId", _iOrderId + "");
                    sql = sql.Replace("@iReservationLineId", _iReservationLineId + "");

                    DataSet dsArrival = _mdb.ds(sql);

                    if (dsArrival.Tables[0].Rows.Count > 0)
                    {
                        try
                        {
                            tStart = Convert.ToDateTime(dsArrival.Tables[0].Rows[0]["dtStart"]);
                            tEnd = Convert.ToDateTime(dsArrival.Tables[0].Rows[0]["dtEnd"]);
                            tEnd = tEnd.AddDays(1);
                        }
                        catch
                        {
                            tEnd = tStart = dt.Now();
                        }
                    }
                    else
                    {
                        sql = "select dtStart from Orders where iItemId = @iItemId and iOrderId = @iOrderId and iLineType = 0";
                        sql = sql.Replace("@iItemId", _iItemId + "");
                        sql = sql.Replace("@iOrderId", _iOrderId + "");

                        try
                        {
                            tEnd = tStart = Convert.ToDateTime(_mdb.ExecuteScaler(sql));
                        }
                        catch
                        {
                            tEnd = tStart = dt.Now();
                        }
                    }

                    el = webBrowser1.Document.GetElementById("tbiAddsQty;" + iSuffix);

                    try
                    {
                        iQty = Convert.ToInt16(el.GetAttribute("value"));
                    }
                    catch
                    {
                        iQty = 0;
                    }

                    el = webBrowser1.Document.GetElementById("tbiAddsQty_Child;" + iSuffix);

                    try
                    {
                        iQty_Child = Convert.ToInt16(el.GetAttribute("value"));
                    }
                    catch
                    {
                        iQty_Child = 0;
                    }

                    // Quantities are read before this check, but only activity extras go on to the
                    // timing dialog. Any other extra ends the case here.
                    if (!objExtra1.bIsActivity)
                        break;

                    ClstActivities lstActivities = new ClstActivities(_DBInterface);

                    lstActivities.iItemId = _iItemId;
                    lstActivities.iAddsLineId = iAddsLineId;

                    // The button's name attribute carries the serialized activity list from
                    // earlier edits. Empty or missing means no list yet, so a default line is
                    // built.
                    el = webBrowser1.Document.GetElementById(sId);
                    string sActivityDouble = el.GetAttribute("name");

                    if (sActivityDouble == null)
                        sActivityDouble = "";

                    if (sActivityDouble.Length == 0)
                    {
                        lstActivities.iExtraId = objExtra1.iExtraId;

                        CActivityLine objActivityLine = new CActivityLine(_DBInterface);

                        objActivityLine.iItemId = _iItemId;
                        objActivityLine.iExtraId = objExtra1.iExtraId;
                        objActivityLine.dtStart = tStart;

                        // The default start is the parent item's iWorkingHoursStart hour added to
                        // the start date. The value is 8 when the parameter is missing, unparsable
                        // or 0. Example: a start date at midnight with a parameter of 0 gives
                        // 08:00.
                        int iHoursStart = 8;

                        try
                        {
                            iHoursStart = Convert.ToInt32(_mdb.GetParam(_Token.iParentItemId, "iWorkingHoursStart"));
                        }
                        catch
                        {
                            iHoursStart = 8;
                        }

                        if (iHoursStart == 0)
                            iHoursStart = 8;

                        objActivityLine.dtStart = objActivityLine.dtStart.AddHours(iHoursStart);
                        objActivityLine.dtEnd = objActivityLine.dtStart.AddHours(1);

                        // The default length is iActivityDefaultDuiration minutes, or one hour
                        // when that is 0 or less. Example: a start of 08:00 with 90 minutes ends
                        // at 09:30.
                        if (objExtra1.iActivityDefaultDuiration > 0)
                            objActivityLine.dtEnd = objActivityLine.dtStart.AddMinutes(objExtra1.iActivityDefaultDuiration);
                        else
                            objActivityLine.dtEnd = objActivityLine.dtStart.AddHours(1);

                        // One activity line covers all guests of the row: adults plus children.
                        objActivityLine.iQty = Convert.ToInt16(iQty + iQty_Child);
                        lstActivities.lst.Add(objActivityLine);
                    }
                    else
                    {
                        try
                        {
                            // A stored list is parsed. It is given the extra id if it has none,
                            // and a default line if it is empty. If parsing throws, a fresh list
                            // is built with a one-hour default line.
                            lstActivities.FromString(sActivityDouble);

                            if (lstActivities.iExtraId == 0)
                            {
                                lstActivities.iExtraId = objExtra1.iExtraId;
                            }

                            if (lstActivities.lst.Count == 0)
                            {
                                CActivityLine objActivityLine = new CActivityLine(_DBInterface);

                                objActivityLine.iItemId = _iItemId;
                                objActivityLine.iExtraId = objExtra1.iExtraId;
                                objActivityLine.dtStart = tStart;

                                int iHoursStart = 8;

                                try
                                {
                                    iHoursStart = Convert.ToInt32(_mdb.GetParam(_Token.iParentItemId, "iWorkingHoursStart"));
                                }
                                catch
                                {
                                    iHoursStart = 8;
                                }

                                if (iHoursStart == 0)
                                    iHoursStart = 8;

                                objActivityLine.dtStart = objActivityLine.dtStart.AddHours(iHoursStart);
                                objActivityLine.dtEnd = objActivityLine.dtStart.AddHours(1);
                                objActivityLine.iQty = Convert.ToInt16(iQty + iQty_Child);
                                lstActivities.lst.Add(objActivityLine);
                            }
                        }
                        catch
                        {
                            lstActivities.iExtraId = objExtra1.iExtraId;

                            int iHoursStart = 8;

                            try
                            {
                                iHoursStart = Convert.ToInt32(_mdb.GetParam(_Token.iParentItemId, "iWorkingHoursStart"));
                            }
                            catch
                            {
                                iHoursStart = 8;
                            }

                            if (iHoursStart == 0)
                                iHoursStart = 8;

                            CActivityLine objActivityLine = new CActivityLine(_DBInterface);

                            objActivityLine.iItemId = _iItemId;
                            objActivityLine.iExtraId = objExtra1.iExtraId;
                            objActivityLine.dtStart = tStart;
                            objActivityLine.dtStart = objActivityLine.dtStart.AddHours(iHoursStart);
                            objActivityLine.dtEnd = objActivityLine.dtStart.AddHours(1);
                            objActivityLine.iQty = Convert.ToInt16(iQty + iQty_Child);
                            lstActivities.lst.Add(objActivityLine);
                        }
                    }

                    DateTime dtActivityStart = tStart;
                    DateTime dtActivityEnd = tEnd;

                    // In booking mode the activity window shrinks to the start day only. Otherwise
                    // it spans the reservation start to the day after its end.
                    if (webBrowser1.Document.GetElementById("ddlResMode").GetAttribute("value") == Convert.ToInt32(eResMode_t.Booking).ToString())
                    {
                        dtActivityEnd = dtActivityStart;
                    }

                    ActivityTiming frmAct = new ActivityTiming("frmOrder", _Token, _mdb, lstActivities, (iQty + iQty_Child), dtActivityStart, dtActivityEnd,
                                                                eActvBooard_ViewType_t.ByRoom);
                    frmAct.ShowDialog();

                    if (frmAct.DialogResult == DialogResult.OK)
                    {
                        sActivityDouble = frmAct.sRetVal;

                        // The dialog's serialized result replaces the name attribute, so the next
                        // click on this button reopens the edited list.
                        el.SetAttribute("name", sActivityDouble);
                    }

                    break;

                case "btdtStart":
                    iSuffix = Convert.ToInt16(arr_sId[1]);

                    // Rows whose price field is named bPaid keep their start date, and the click
                    // is ignored.
                    if ("bPaid" == webBrowser1.Document.GetElementById("cPrice;" + iSuffix).GetAttribute("name"))
                        return;

                    int iClientLeft1, iClientTop1;

                    try
                    {
                        this.Cursor = new Cursor(Cursor.Current.Handle);

                        iClientLeft1 = iClientTop1 = 200;
                    }
                    catch
                    {
                        iClientLeft1 = iClientTop1 = 200;
                    }

                    frmCalendar1 frm3 = new frmCalendar1(_Token, _mdb, iClientLeft1, iClientTop1);
                    CDateTime dtTmp1 = new CDateTime();
                    DateTime dtTimeInPrev;
                    HtmlElement elStart;

                    elStart = webBrowser1.Document.GetElementById("tbsdtStart;" + iSuffix);

                    try { frm3.dt = Convert.ToDateTime(elStart.GetAttribute("value")); } catch { frm3.dt = dt.Now(); }

                    dtTimeInPrev = frm3.dt;
                    // Start dates up to ten years back can be picked.
                    frm3.MinDt = dt.Now().AddYears(-10);

                    frm3.ShowDialog();

                    if (frm3.DialogResult == DialogResult.OK)
                    {
                        int iNights;
                        DateTime dtNew = frm3.dt;

                        // Only the first change in a chain records which field the user changed
                        // and its old value. FalseAlarm_UserChanged stays on while the dependent
                        // updates run, so changes made by the code are not recorded as user
                        // changes.
                        if (!_Params.FalseAlarm_UserChanged.IsOn)
                        {
                            _Params.eLastUserChanged = eLastUserChanged_t.dtStart;
                            _Params.sLastValue = dtTimeInPrev.ToString("yyyy-MM-dd");
                        }

                        _Params.FalseAlarm_UserChanged.IsOn = true;

                        el = webBrowser1.Document.GetElementById("ddlNights;" + iSuffix);

                        // The night count is kept and the end moves with the start. Example: a new
                        // start on day 10 with 3 nights sets the end to day 13.
                        iNights = Convert.ToInt32(el.GetAttribute("value"));

                        elStart = webBrowser1.Document.GetElementById("tbsdtStart;" + iSuffix);
                        elStart.SetAttribute("value", dtNew.ToShortDateString());

                        el = webBrowser1.Document.GetElementById("tbsdtEnd;" + iSuffix);

                        el.SetAttribute("value", dtNew.AddDays(iNights).ToShortDateString());

                        short iRoomIndex1 = -1;

                        // The row's dependent fields are updated through
                        // ComplexResLine_DatesChange while the flag is still on. A room index of
                        // -1 is passed in.
                        ComplexResLine_DatesChange(iSuffix, ref iRoomIndex1);

                        // Afterwards the flag is cleared and the last-change marker is reset to
                        // None.
                        _Params.FalseAlarm_UserChanged.IsOn = false;
                        
                        if (!_Params.FalseAlarm_UserChanged.IsOn)
                            _Params.eLastUserChanged = eLastUserChanged_t.None;
                    }

                    break;

                case "btdtEnd":
                    iSuffix = Convert.ToInt16(arr_sId[1]);

                    int iClientLeft2, iClientTop2;

                    try
                    {
                        this.Cursor = new Cursor(Cursor.Current.Handle);

                        iClientLeft2 = iClientTop2 = 200;
                    }
                    catch
                    {
                        iClientLeft2 = iClientTop2 = 200;
                    }

                    frmCalendar1 frm4 = new frmCalendar1(_Token, _mdb, iClientLeft2, iClientTop2);
                    CDateTime dtTmp2 = new CDateTime();
                    HtmlElement elEnd;

                    elEnd = webBrowser1.Document.GetElementById("tbsdtEnd;" + iSuffix);

                    try { frm4.dt = Convert.ToDateTime(elEnd.GetAttribute("value")); } catch { frm4.dt = dt.Now(); }

                    DateTime dtTimeOutPrev = frm4.dt;
                    // The start date is read without a guard. The end may be no earlier than one
                    // day after it.
                    DateTime dtDtStart = Convert.ToDateTime(webBrowser1.Document.GetElementById("tbsdtStart;" + iSuffix).GetAttribute("value"));

                    frm4.MinDt = dtDtStart.AddDays(1);

                    frm4.ShowDialog();

                    if (frm4.DialogResult == DialogResult.OK)
                    {
                        // Picking the end by hand sets eByPriceList to No, both before and after
                        // the dependent update runs.
                        _Params.eByPriceList = eUserDecision_t.No;

                        if (!_Params.FalseAlarm_UserChanged.IsOn)
                        {
                            _Params.eLastUserChanged = eLastUserChanged_t.dtEnd;
                            _Params.sLastValue = dtTimeOutPrev.ToString("yyyy-MM-dd");
                        }

                        _Params.FalseAlarm_UserChanged.IsOn = true;

                        int iNights;
                        DateTime dtEndNew = frm4.dt;
                        // Nights is the whole-day difference between the new end and the start.
                        // Example: a start on day 10 and an end on day 14 give 4, which SetDdl
                        // selects in ddlNights.
                        TimeSpan tsNewEnd = dtEndNew - dtDtStart;

                        iNights = tsNewEnd.Days;

                        el = webBrowser1.Document.GetElementById("ddlNights;" + iSuffix);

                        SetDdl(el.Id, iNights, 0);

                        elEnd = webBrowser1.Document.GetElementById("tbsdtEnd;" + iSuffix);
                        elEnd.SetAttribute("value", dtEndNew.ToShortDateString());
                        
                        short iRoomIndex2 = -1;
                        ComplexResLine_DatesChange(iSuffix, ref iRoomIndex2);

                        _Params.eByPriceList = eUserDecision_t.No;
                        _Params.FalseAlarm_UserChanged.IsOn = false;

                        if (!_Params.FalseAlarm_UserChanged.IsOn)
                            _Params.eLastUserChanged = eLastUserChanged_t.None;
                    }
                    break;

                case "btCheckOutTime":
                case "btCheckInTime":
                    // A missing or non-numeric suffix becomes -1, meaning the header time fields
                    // rather than a room row.
                    try
                    {
                        iSuffix = Convert.ToInt16(arr_sId[1]);
                    }
                    catch
                    {
                        iSuffix = -1;
                    }

                    int iClientLeft3, iClientTop3;
                    string sCheckInOut_Period;
                    string sSize;

                    try
                    {
                        // A first position comes from the saved frmCalendar1Size, or is centred on
                        // this form using frmOrderSize, whose third and fourth parts are left and
                        // top. Example: a left of 100 and a form width of 800 give 100 + 400 - 85
                        // = 415.
                        sSize = _mdb.GetParam("frmCalendar1Size");

                        if (sSize == null || sSize == "")
                        {
                            sSize = _mdb.GetParam("frmOrderSize");

                            string[] arrSizeFrm = sSize.Split(Convert.ToChar(","));

                            iClientLeft3 = Convert.ToInt32(arrSizeFrm[2]) + (this.Width / 2) - (170 / 2);
                            iClientTop3 = Convert.ToInt32(arrSizeFrm[3]) + (this.Height / 2) - (20 / 2);
                        }
                        else
                        {
                            string[] arrSizeFrm = sSize.Split(Convert.ToChar(","));

                            iClientLeft3 = Convert.ToInt32(arrSizeFrm[2]);
                            iClientTop3 = Convert.ToInt32(arrSizeFrm[3]);
                        }
                    }
                    catch
                    {
                        iClientLeft3 = iClientTop3 = 200;
                    }

                    // The cursor position then replaces that result. If reading it fails, both
                    // coordinates become 200.
                    try
                    {
                        this.Cursor = new Cursor(Cursor.Current.Handle);
                        
                        Point pXY1 = Cursor.Position;

                        iClientLeft3 = pXY1.X;
                        iClientTop3 = pXY1.Y;
                    }
                    catch
                    {
                        iClientLeft3 = iClientTop3 = 200;
                    }

                    DlgTime2 frmTime1 = new DlgTime2(_Token, _mdb, iClientLeft3, iClientTop3);

                    frmTime1.bRoundHour_30 = true; 
                    
                    CDateTime dtTmp3 = new CDateTime();

                    HtmlElement elCheckInTime;
                    HtmlElement elDtStart;

                    // Check-in uses the start date field and check-out uses the end date field.
                    // With suffix -1 the header fields tbsDate, tbdtEnd and the unsuffixed time
                    // fields are used.
                    if (arr_sId[0] == "btCheckInTime")
                    {
                        if (iSuffix == -1)
                        {
                            elDtStart = webBrowser1.Document.GetElementById("tbsDate");
                            elCheckInTime = webBrowser1.Document.GetElementById("tbsCheckInTime");
                        }
                        else
                        {
                            elDtStart = webBrowser1.Document.GetElementById("tbsdtStart;" + iSuffix);
                            elCheckInTime = webBrowser1.Document.GetElementById("tbsCheckInTime;" + iSuffix);
                        }
                    }
                    else
                    {
                        if (iSuffix == -1)
                        {
                            elDtStart = webBrowser1.Document.GetElementById("tbdtEnd");
                            elCheckInTime = webBrowser1.Document.GetElementById("tbsCheckOutTime");
                        }
                        else
                        {

                            elDtStart = webBrowser1.Document.GetElementById("tbsdtEnd;" + iSuffix);
                            elCheckInTime = webBrowser1.Document.GetElementById("tbsCheckOutTime;" + iSuffix);
                        }
                    }

                    string sPrevTime = elCheckInTime.GetAttribute("value");

                    // An empty time falls back to the default check-in or check-out time held in
                    // _Params.
                    if (sPrevTime == null || sPrevTime.Length == 0)
                        sPrevTime = (arr_sId[0] == "btCheckInTime") ? _Params.sDefault_CheckInTime : _Params.sDefault_CheckOutTime;

                    string sCheckInTime1 = sPrevTime;
                    bool bIsTimeBlank = false;
                    DateTime dtCheckInTime = dt.Now();

                    try
                    {
                        // The dialog starts at the date field plus the previous time. It starts at
                        // now if the date field is empty or the combined text does not parse.
                        if (elDtStart.GetAttribute("value").Length > 0)
                            frmTime1.dt = Convert.ToDateTime(elDtStart.GetAttribute("value") + " " + sPrevTime);
                        else if (!bIsTimeBlank)
                            frmTime1.dt = dt.Now();
                        else
                            frmTime1.dt = dtCheckInTime;
                    }
                    catch
                    {
                        if (!bIsTimeBlank)
                            frmTime1.dt = dt.Now();
                        else
                            frmTime1.dt = dtCheckInTime;
                    }

                    frmTime1.ShowDialog();

                    if (frmTime1.DialogResult == DialogResult.OK)
                    {
                        string sHour; 
                        string sMinute;

                        // Hour and minute are padded to two digits each. Example: 9 hours and 5
                        // minutes are written as "09:05".
                        sHour = frmTime1.dt.Hour + "";
                        sMinute = frmTime1.dt.Minute + "";

                        if (sHour.Length < 2)
                            sHour = "0" + sHour;

                        if (sMinute.Length < 2)
                            sMinute = "0" + sMinute;

                        elCheckInTime.SetAttribute("value", sHour + ":" + sMinute);

                        // Follow-up work runs only when the time really changed from the value
                        // shown before the dialog.
                        if (sCheckInTime1 != elCheckInTime.GetAttribute("value"))
                        {
                            if (!_Params.FalseAlarm_UserChanged.IsOn)
                            {
                                _Params.eLastUserChanged = eLastUserChanged_t.checkIn_or_Out_Time;
                                _Params.sLastValue = sCheckInTime1;
                            }

                            _Params.FalseAlarm_UserChanged.IsOn = true;

                            // A header change is copied to each room row whose time still equals
                            // the old header time, where an empty row value counts as the default.
                            // Rows set to a different time keep it. The scan walks indexes 0, 1, 2
                            // and stops at the first index with no matching button.
                            if (iSuffix == -1)
                            {
                                el = webBrowser1.Document.GetElementById(sId + ";0");

                                int i = 0;

                                while (el != null)
                                {
                                    el = webBrowser1.Document.GetElementById(sId + ";" + i);

                                    if (el != null)
                                    {
                                        sCheckInOut_Period = (sId == "btCheckInTime") ? "tbsCheckInTime" : "tbsCheckOutTime";

                                        el = webBrowser1.Document.GetElementById(sCheckInOut_Period + ";" + i);

                                        if (sCheckInTime1 == ((el.GetAttribute("value") == "") ? ((sId == "btCheckInTime") ? _Params.sDefault_CheckInTime : _Params.sDefault_CheckOutTime) : el.GetAttribute("value")))
                                            el.SetAttribute("value", sHour + ":" + sMinute);
                                    }

                                    i++;
                                }

                                // _FalseAlarm is on only for the duration of this ddl_Change call
                                // on ddlNumNights, which follows the header change.
                                _FalseAlarm.IsOn = true;

                                ddl_Change("ddlNumNights");

                                _FalseAlarm.IsOn = false;
                            }
                            else
                            {
                                // A room row change updates only that row through
                                // ComplexResLine_DatesChange.
                                short iRoomIndex = -1;

                                ComplexResLine_DatesChange(iSuffix, ref iRoomIndex);
                            }

                            _Params.FalseAlarm_UserChanged.IsOn = false;
                             
                            if (!_Params.FalseAlarm_UserChanged.IsOn)
                                _Params.eLastUserChanged = eLastUserChanged_t.None;
                        }
                    }
                    break;

                case "btInsEdtClient":
                    int iClientId_Org3 = 0;
                    short iSuffix5 = Convert.ToInt16(arr_sId[1]);
                    HtmlElement el2 = webBrowser1.Document.GetElementById(sId);

                    try
                    {
                        // The button's name attribute holds the row's client id. An empty or
                        // unparsable value means no client.
                        iClientId_Org3 = (el2.GetAttribute("name").Length > 0) ? Convert.ToInt32(el2.GetAttribute("name")) : 0;
                    }
                    catch
                    {
                        iClientId_Org3 = 0;
                    }

                    // With no client yet, the editor opens for a new client, and its id is kept
                    // only when the dialog returns OK.
                    if (iClientId_Org3 == 0)
                    {
                        frmEdtClient frmClient1 = new frmEdtClient(_Params.ResItem.iItemId, 0, _Token, _mdb);

                        if (frmClient1.ShowDialog() == DialogResult.OK)
                        {
                            iClientId_Org3 = frmClient1.iClientId;
                        }
                    }
                    else
                    {
                        // For an existing client the editor opens on that id. On Cancel the
                        // original id is kept and written back with its name below.
                        frmEdtClient frmClient1 = new frmEdtClient(_Params.ResItem.iItemId, iClientId_Org3, _Token, _mdb);
                        frmClient1.ShowDialog();

                        if (frmClient1.DialogResult == DialogResult.OK)
                        {
                            try
                            {
                                iClientId_Org3 = frmClient1.iClientId;
                            }
                            catch
                            {
                                iClientId_Org3 = 0;
                            }
                        }

                        frmClient1.Dispose();
                    }

                    if (iClientId_Org3 > 0)
                    {
                        try
                        {
                            // Choosing the reservation's own client stores 0 in the row, which
                            // also clears the shown name, since the lookup below runs only for ids
                            // above 0.
                            if (_Params.Client != null && iClientId_Org3 == _Params.Client.iClientId)
                                iClientId_Org3 = 0;
                        }
                        catch { }

                        el2 = webBrowser1.Document.GetElementById(sId);
                        el2.SetAttribute("name", iClientId_Org3 + "");

                        string sSubItemClient = "";
                        
                        if (iClientId_Org3 > 0)
                        {
                            // The name is looked up among the clients of the reservation item's
                            // parent item.
                            sql = "SELECT sFullName FROM Items as I inner join Clients as T on I.iParentItemId = T.iItemId where I.iItemId = " + _Params.ResItem.iItemId + " AND T.iClientId = " + iClientId_Org3;

                            sSubItemClient = _mdb.ExecuteScaler(sql);
                        }

                        el2 = webBrowser1.Document.GetElementById("tbsSubItemClient;" + iSuffix5);
                        el2.SetAttribute("value", sSubItemClient);
                    }
                    break;

                case "btDelClient":
                    short iSuffix6 = Convert.ToInt16(arr_sId[1]);

                    el2 = webBrowser1.Document.GetElementById("btInsEdtClient;" + iSuffix6);
                    // Removing the client clears both the stored id on the button and the shown
                    // name.
                    el2.SetAttribute("name", "");

                    el2 = webBrowser1.Document.GetElementById("tbsSubItemClient;" + iSuffix6);
                    el2.SetAttribute("value", "");
                    break;

                case "chkCoupon":
                    HtmlElement elCheck1 = webBrowser1.Document.GetElementById(sId);

                    iSuffix = Convert.ToInt16(arr_sId[1]);
                    sIsChecked = elCheck1.GetAttribute("checked");

                    // The row's coupon area is shown or hidden to match the checkbox. OnBlur on
                    // the checkbox then lets the page recalculate.
                    if (sIsChecked == Convert.ToString(true))
                        ShowCouponArea(iSuffix, true);
                    else
                        ShowCouponArea(iSuffix, false);

                    OnBlur(sId, "");
                    break;

                case "btEdtAdd":
                case "btEdtAdd_PackageLine":
                    // Opens the meal timing dialog or the activity dialog for an extras row. The
                    // id forms are btEdtAdd;suffix for a header row, btEdtAdd;table;suffix for a
                    // room row, btEdtAdd_PackageLine;table;suffix and
                    // btEdtAdd_PackageLine;table;table2;suffix. iTableLineNumber5 stays -1 for
                    // header rows and three-part package rows, which decides where meal totals are
                    // written.
                    el = null;
                    iAddsLineId = 0;

                    int iTableLineNumber5 = -1;
                    int iTableLineNumber6 = -1;

                    string sMealsTiming1 = "";
                    string cUnitCost;
                    DateTime dtStart1, dtEnd1;
                    short iAdults1;
                    short iChilds1;

                    bool bNewTotalAmount = false;
                    bool bPackageLine = false;

                    if (arr_sId[0] == "btEdtAdd")
                    {
                        if (arr_sId.Length == 2)
                        {
                            iSuffix = Convert.ToInt16(arr_sId[1]);
                            el = webBrowser1.Document.GetElementById("ddlsAdds;" + iSuffix);
                        }
                        else
                        {
                            iTableLineNumber5 = Convert.ToInt16(arr_sId[1]);
                            iSuffix = Convert.ToInt16(arr_sId[2]);

                            el = webBrowser1.Document.GetElementById("ddlsAdds;" + iTableLineNumber5 + ";" + iSuffix);
                        }
                    }
                    else if (arr_sId[0] == "btEdtAdd_PackageLine")
                    {
                        bPackageLine = true;
                        if (arr_sId.Length == 3)
                        {
                            iTableLineNumber6 = Convert.ToInt16(arr_sId[1]);
                            iSuffix = Convert.ToInt16(arr_sId[2]);

                            el = webBrowser1.Document.GetElementById("ddlsAdds_PackageLine;" + iTableLineNumber6 + ";" + iSuffix);
                        }
                        else
                        {
                            iTableLineNumber5 = Convert.ToInt16(arr_sId[1]);
                            iTableLineNumber6 = Convert.ToInt16(arr_sId[2]);
                            iSuffix = Convert.ToInt16(arr_sId[3]);

                            el = webBrowser1.Document.GetElementById("ddlsAdds_PackageLine;" + iTableLineNumber5 + ";" + iTableLineNumber6 + ";" + iSuffix);
                        }
                    }

                    // An extra dropdown still at 0 ends the click without opening any dialog.
                    if (el.GetAttribute("value") == "0")
                        return;

                    iExtraId = Convert.ToInt16(el.GetAttribute("value"));

                    CExtra objExtra2 = _Params.AddsPriceList.GetExtraBy_iExtraId(iExtraId);

                    if (arr_sId[0] == "btEdtAdd" && arr_sId.Length == 2)
                    {
                        iSuffix = Convert.ToInt16(arr_sId[1]);
                        el = webBrowser1.Document.GetElementById("tbcAdds;" + iSuffix);

                        // The tbcAdds name attribute holds the saved adds line id. It stays 0 when
                        // the row was never saved or the value does not parse.
                        try { iAddsLineId = Convert.ToInt32(el.GetAttribute("name")); } catch { }

                        // Header rows take the stay dates from tbsDate and tbdtEnd.
                        el = webBrowser1.Document.GetElementById("tbsDate");
                        dtStart1 = Convert.ToDateTime(el.GetAttribute("value"));

                        el = webBrowser1.Document.GetElementById("tbdtEnd");
                        dtEnd1 = Convert.ToDateTime(el.GetAttribute("value"));

                        iChilds1 = iAdults1 = 0;

                        if (_Params.frmResMode == FormResMode_t.Quick)
                        {
                            // In Quick mode, adults and children are summed over the quick room
                            // rows whose sub item is chosen. Example: rows with 2 adults and 1
                            // child and with 3 adults give 5 adults and 1 child. The scan stops at
                            // the first missing index.
                            el = webBrowser1.Document.GetElementById("ddlSubItems_Quick;0");

                            if (el != null)
                            {
                                int i = 0;

                                while (el != null)
                                {
                                    el = webBrowser1.Document.GetElementById("ddlSubItems_Quick;" + i);

                                    if (el != null)
                                    {
                                        if (Convert.ToInt32(el.GetAttribute("value")) > 0)
                                        {
                                            el = webBrowser1.Document.GetElementById("ddlAdults_Quick;" + i);
                                            iAdults1 += Convert.ToInt16(el.GetAttribute("value"));

                                            el = webBrowser1.Document.GetElementById("ddlChilds_Quick;" + i);
                                            iChilds1 += Convert.ToInt16(el.GetAttribute("value"));
                                        }
                                    }

                                    i++;
                                }
                            }

                            if (iAdults1 < 100)
                                iAdults1 = 99;

                            if (iChilds1 < 100)
                                iChilds1 = 99;
                        }
                        else
                        {
                            el = webBrowser1.Document.GetElementById("ddlSubItems;0");

                            if (el != null)
                            {
                                int i = 0;

                                while (el != null)
                                {
                                    el = webBrowser1.Document.GetElementById("ddlSubItems;" + i);

                                    if (el != null)
                                    {
                                        if (Convert.ToInt32(el.GetAttribute("value")) > 0)
                                        {
                                            el = webBrowser1.Document.GetElementById("ddlAdults;" + i);
                                            iAdults1 += Convert.ToInt16(el.GetAttribute("value"));

                                            el = webBrowser1.Document.GetElementById("ddlChilds;" + i);
                                            iChilds1 += Convert.ToInt16(el.GetAttribute("value"));
                                        }
                                    }

                                    i++;
                                }

                                iChilds1 = iAdults1 = 99;
                            }
                            else
                            {
                                iChilds1 = iAdults1 = 99;
                            }
                        }

                        if (iAdults1 == 0 && iChilds1 == 0)
                            iChilds1 = iAdults1 = 99;

                        // The header row's quantities feed the activity line below. Unparsable
                        // values count as 0.
                        el = webBrowser1.Document.GetElementById("tbiAddsQty;" + iSuffix);

                        try
                        {
                            iQty = Convert.ToInt16(el.GetAttribute("value"));
                        }
                        catch
                        {
                            iQty = 0;
                        }

                        el = webBrowser1.Document.GetElementById("tbiAddsQty_Child;" + iSuffix);

                        try
                        {
                            iQty_Child = Convert.ToInt16(el.GetAttribute("value"));
                        }
                        catch
                        {
                            iQty_Child = 0;
                        }
                    }
                    else if (arr_sId[0] == "btEdtAdd")
                    {
                        // Room rows take their dates from the room's own date fields, falling back
                        // to the header fields when the row has none, and take adults and children
                        // from the room's dropdowns. bNewTotalAmount marks this room case.
                        iSuffix = Convert.ToInt16(arr_sId[2]);
                        iTableLineNumber5 = Convert.ToInt16(arr_sId[1]);
                        bNewTotalAmount = true;

                        el = webBrowser1.Document.GetElementById("tbcAdds;" + iTableLineNumber5 + ";" + iSuffix);

                        try { iAddsLineId = Convert.ToInt32(el.GetAttribute("name")); } catch { }

                        el = webBrowser1.Document.GetElementById("tbsdtStart;" + iTableLineNumber5);
                        
                        if (el == null)
                            el = webBrowser1.Document.GetElementById("tbsDate");

                        dtStart1 = Convert.ToDateTime(el.GetAttribute("value"));

                        el = webBrowser1.Document.GetElementById("tbsdtEnd;" + iTableLineNumber5);

                        if (el == null)
                            el = webBrowser1.Document.GetElementById("tbdtEnd");

                        dtEnd1 = Convert.ToDateTime(el.GetAttribute("value"));

                        el = webBrowser1.Document.GetElementById("ddlAdults;" + iTableLineNumber5);

                        iAdults1 = Convert.ToInt16(el.GetAttribute("value"));

                        el = webBrowser1.Document.GetElementById("ddlChilds;" + iTableLineNumber5);

                        iChilds1 = Convert.ToInt16(el.GetAttribute("value"));


                        el = webBrowser1.Document.GetElementById("tbiAddsQty;" + iTableLineNumber5 + ";" + iSuffix);

                        try
                        {
                            iQty = Convert.ToInt16(el.GetAttribute("value"));
                        }
                        catch
                        {
                            iQty = 0;
                        }

                        el = webBrowser1.Document.GetElementById("tbiAddsQty_Child;" + iTableLineNumber5 + ";" + iSuffix);

                        try
                        {
                            iQty_Child = Convert.ToInt16(el.GetAttribute("value"));
                        }
                        catch
                        {
                            iQty_Child = 0;
                        }
                    }
                    else
                    {
                        // Package rows use the package quantity as both quantity and adults, with
                        // children 0. Three-part ids take the header dates; four-part ids take the
                        // room's dates with the same header fallback.
                        if (arr_sId.Length == 3)
                        {
                            iSuffix = Convert.ToInt16(arr_sId[2]);
                            iTableLineNumber6 = Convert.ToInt16(arr_sId[1]);

                            el = webBrowser1.Document.GetElementById("tbiAddsQty_PackageLine;" + iTableLineNumber6 + ";" + iSuffix);
                            iQty = iAdults1 = Convert.ToInt16(el.GetAttribute("value"));

                            el = webBrowser1.Document.GetElementById("tbsDate");
                            dtStart1 = Convert.ToDateTime(el.GetAttribute("value"));

                            el = webBrowser1.Document.GetElementById("tbdtEnd");
                            dtEnd1 = Convert.ToDateTime(el.GetAttribute("value"));
                        }
                        else
                        {
                            iTableLineNumber5 = Convert.ToInt16(arr_sId[1]);
                            iTableLineNumber6 = Convert.ToInt16(arr_sId[2]);
                            iSuffix = Convert.ToInt16(arr_sId[3]);

                            el = webBrowser1.Document.GetElementById("tbiAddsQty_PackageLine;" + iTableLineNumber5 + ";" + iTableLineNumber6 + ";" + iSuffix);
                            iQty = iAdults1 = Convert.ToInt16(el.GetAttribute("value"));

                            el = webBrowser1.Document.GetElementById("tbsdtStart;" + iTableLineNumber5);

                            if (el == null)
                                el = webBrowser1.Document.GetElementById("tbsDate");

                            dtStart1 = Convert.ToDateTime(el.GetAttribute("value"));

                            el = webBrowser1.Document.GetElementById("tbsdtEnd;" + iTableLineNumber5);

                            if (el == null)
                                el = webBrowser1.Document.GetElementById("tbdtEnd");

                            dtEnd1 = Convert.ToDateTime(el.GetAttribute("value"));
                        }

                        iQty_Child = iChilds1 = 0;
                    }

                    // For meal extras, the sMealsTiming attribute on the button holds the stored
                    // plan. Without one, a default plan is built from the stay dates.
                    if (EldeTro.CMisc.IsMeal(objExtra2.eExtraType))
                    {
                        eExtraType_t eExtraType;

                        sMealsTiming1 = webBrowser1.Document.GetElementById(sId).GetAttribute("sMealsTiming");

                        if (sMealsTiming1.Length == 0)
                        {
                            eExtraType = objExtra2.eExtraType;
                            // Default meals run to one day before the end, and dinners to two days
                            // before. Example: a stay from day 10 to day 13 ends non-dinner meals
                            // on day 12 and dinners on day 11.
                            sMealsTiming1 = CMisc.lstMealsTiming_ToString(false, eExtraType, dtStart1, dtEnd1.AddDays((eExtraType == eExtraType_t.Dinner) ? -2 : -1), null);
                        }
                        else
                        {
                            // A stored plan's first character selects the meal type: 1 dinner, 2
                            // breakfast, 3 lunch, and any other character an other meal.
                            if (sMealsTiming1.Substring(0, 1) == "1")
                                eExtraType = eExtraType_t.Dinner;
                            else if (sMealsTiming1.Substring(0, 1) == "2")
                                eExtraType = eExtraType_t.Breakfast;
                            else if (sMealsTiming1.Substring(0, 1) == "3")
                                eExtraType = eExtraType_t.Lunch;
                            else
                                eExtraType = eExtraType_t.OtherMeal;
                        }

                        short nFirstMealsTiming = 1;

                        // Dinner plans start one day after the stay start, because
                        // nFirstMealsTiming is 1. The same start date is used again when the
                        // result is serialized.
                        MealsTimingSet frmMl = new MealsTimingSet(_Token, _mdb, FormResMode_t.Normal, bPackageLine,
                                                                   iAddsLineId, 0, 0,
                                                                   (eExtraType == eExtraType_t.Dinner) && (nFirstMealsTiming > 0) ? dtStart1.AddDays(1) : dtStart1, sMealsTiming1, iAdults1, iChilds1);

                        frmMl.ShowDialog();
                        // Cancel leaves the page untouched.
                        if (frmMl.DialogResult != DialogResult.OK)
                            break;

                        sMealsTiming1 = CMisc.lstMealsTiming_ToString(false, eExtraType,
                                                        (eExtraType == eExtraType_t.Dinner) && (nFirstMealsTiming > 0) ? dtStart1.AddDays(1) : dtStart1,
                                                        Convert.ToInt16(frmMl.lstMealsTiming.Count), frmMl.lstMealsTiming);

                        // The plan is stored in both name and sMealsTiming, so the next click
                        // reopens the edited plan.
                        webBrowser1.Document.GetElementById(sId).SetAttribute("name", sMealsTiming1);
                        webBrowser1.Document.GetElementById(sId).SetAttribute("sMealsTiming", sMealsTiming1);

                        // The quantities become the sums of adults and children over the meal
                        // lines the dialog returned.
                        iChilds1 = iAdults1 = 0;

                        for (int i = 0; i < frmMl.lstMealsTiming.Count; i++)
                        {
                            CMealTimingLine objMealTim = (CMealTimingLine)frmMl.lstMealsTiming[i];

                            iAdults1 += objMealTim.iAdults;
                            iChilds1 += objMealTim.iChilds;
                        }

                        // Room rows and header rows get the new quantities and total; package
                        // lines keep only the plan. The total is adults times the adult price plus
                        // children times the child price, with empty prices read as 0. Example: 4
                        // * 50 + 2 * 25 is written as 250.00 in N2 format.
                        if (iTableLineNumber5 > -1)
                        {
                            if (bPackageLine == false)
                            {
                                el = webBrowser1.Document.GetElementById("tbiAddsQty;" + iTableLineNumber5 + ";" + iSuffix);
                                el.SetAttribute("value", iAdults1 + "");

                                el = webBrowser1.Document.GetElementById("tbiAddsQty_Child;" + iTableLineNumber5 + ";" + iSuffix);
                                el.SetAttribute("value", iChilds1 + "");

                                el = webBrowser1.Document.GetElementById("tbcAddsUnitPrice;" + iTableLineNumber5 + ";" + iSuffix);
                                cUnitCost = el.GetAttribute("value");
                                try{ cUnitPriceAdult = EZMisc.CMisc.ToDecimal((cUnitCost.Length > 0) ? cUnitCost : "0");}catch{cUnitPriceAdult = 0;}

                                cUnitCost = webBrowser1.Document.GetElementById("tbcAddsUnitPrice_Child;" + iTableLineNumber5 + ";" + iSuffix).GetAttribute("value");
                                try { cUnitPriceChild = EZMisc.CMisc.ToDecimal((cUnitCost.Length > 0) ? cUnitCost : "0"); } catch { cUnitPriceChild = 0; }
                                
                                el = webBrowser1.Document.GetElementById("tbcAdds;" + iTableLineNumber5 + ";" + iSuffix);
                                el.SetAttribute("value", (iAdults1 * cUnitPriceAdult + iChilds1 * cUnitPriceChild).ToString("N2"));
                            }
                        }
                        else if (bPackageLine == false)
                        {
                            el = webBrowser1.Document.GetElementById("tbiAddsQty;" + iSuffix);
                            el.SetAttribute("value", iAdults1 + "");

                            el = webBrowser1.Document.GetElementById("tbiAddsQty_Child;" + iSuffix);
                            el.SetAttribute("value", iChilds1 + "");

                            el = webBrowser1.Document.GetElementById("tbcAddsUnitPrice;" + iSuffix);
                            cUnitCost = el.GetAttribute("value");
                            try { cUnitPriceAdult = EZMisc.CMisc.ToDecimal((cUnitCost.Length > 0) ? cUnitCost : "0"); } catch { cUnitPriceAdult = 0; }

                            cUnitCost = webBrowser1.Document.GetElementById("tbcAddsUnitPrice_Child;" + iSuffix).GetAttribute("value");
                            try { cUnitPriceChild = EZMisc.CMisc.ToDecimal((cUnitCost.Length > 0) ? cUnitCost : "0"); } catch { cUnitPriceChild = 0; }

                            el = webBrowser1.Document.GetElementById("tbcAdds;" + iSuffix);
                            el.SetAttribute("value", (iAdults1 * cUnitPriceAdult + iChilds1 * cUnitPriceChild).ToString("N2"));
                        }

                        // OnBlur on cPrice;0 lets the page recalculate after the new amounts are
                        // in place.
                        OnBlur("cPrice;0", "");
                    }
                    else if (objExtra2.bIsActivity)
                    {
                        // Activity extras follow the same default line rules as the header
                        // activity editor. iReservationsLineId is 9999 for room rows and 0
                        // otherwise. An existing first line gets the default length only while the
                        // extra is unsaved (iAddsLineId 0).
                        ClstActivities lstActivities2 = new ClstActivities(_DBInterface);

                        lstActivities2.iItemId = _Params.ResItem.iItemId;
                        lstActivities2.iAddsLineId = iAddsLineId;

                        el = webBrowser1.Document.GetElementById(sId);
                        string sActivityDouble2 = el.GetAttribute("name");

                        if(sActivityDouble2 == null)
                            sActivityDouble2 = "";

                        int iHoursStart = 8;

                        try
                        {
                            iHoursStart = Convert.ToInt32(_mdb.GetParam(_Token.iParentItemId, "iWorkingHoursStart"));
                        }
                        catch
                        {
                            iHoursStart = 8;
                        }

                        if (iHoursStart == 0)
                            iHoursStart = 8;

                        if (sActivityDouble2.Length == 0)
                        {
                            lstActivities2.iExtraId = objExtra2.iExtraId;

                            CActivityLine objActivityLine = new CActivityLine(_DBInterface);

                            objActivityLine.iItemId = _Params.ResItem.iItemId;
                            objActivityLine.iExtraId = objExtra2.iExtraId;
                            objActivityLine.dtStart = dtStart1;
                            objActivityLine.dtStart = objActivityLine.dtStart.AddHours(iHoursStart);

                            if (objExtra2.iActivityDefaultDuiration > 0)
                                objActivityLine.dtEnd = objActivityLine.dtStart.AddMinutes(objExtra2.iActivityDefaultDuiration);
                            else
                                objActivityLine.dtEnd = objActivityLine.dtStart.AddHours(1);

                            objActivityLine.iQty = Convert.ToInt16(iQty + iQty_Child);
                            objActivityLine.iReservationsLineId = (bNewTotalAmount) ? Convert.ToInt16(9999) : Convert.ToInt16(0);
                            lstActivities2.lst.Add(objActivityLine);
                        }
                        else
                        {
                            try
                            {
                                lstActivities2.FromString(sActivityDouble2);

                                if (lstActivities2.iExtraId == 0)
                                {
                                    lstActivities2.iExtraId = objExtra2.iExtraId;
                                }

                                if (lstActivities2.lst.Count == 0)
                                {
                                    CActivityLine objActivityLine = new CActivityLine(_DBInterface);

                                    objActivityLine.iItemId = _Params.ResItem.iItemId;
                                    objActivityLine.iExtraId = objExtra2.iExtraId;
                                    objActivityLine.dtStart = dtStart1;
                                    objActivityLine.dtStart = objActivityLine.dtStart.AddHours(iHoursStart);

                                    if (objExtra2.iActivityDefaultDuiration > 0)
                                        objActivityLine.dtEnd = objActivityLine.dtStart.AddMinutes(objExtra2.iActivityDefaultDuiration);
                                    else
                                        objActivityLine.dtEnd = objActivityLine.dtStart.AddHours(1);

                                    objActivityLine.iQty = Convert.ToInt16(iQty + iQty_Child);
                                    objActivityLine.iReservationsLineId = (bNewTotalAmount) ? Convert.ToInt16(9999) : Convert.ToInt16(0);
                                    lstActivities2.lst.Add(objActivityLine);
                                }
                                else
                                {
                                    CActivityLine objActivityLine = (CActivityLine)lstActivities2.lst[0];

                                    if (iAddsLineId == 0 && objExtra2.iActivityDefaultDuiration > 0)
                                        objActivityLine.dtEnd = objActivityLine.dtStart.AddMinutes(objExtra2.iActivityDefaultDuiration);

                                    objActivityLine.iReservationsLineId = (bNewTotalAmount) ? Convert.ToInt16(9999) : Convert.ToInt16(0);
                                }
                            }
                            catch
                            {
                                lstActivities2.iExtraId = objExtra2.iExtraId;

                                CActivityLine objActivityLine = new CActivityLine(_DBInterface);

                                objActivityLine.iItemId = _Params.ResItem.iItemId;
                                objActivityLine.iExtraId = objExtra2.iExtraId;
                                objActivityLine.dtStart = dtStart1;
                                objActivityLine.dtStart = objActivityLine.dtStart.AddHours(iHoursStart);
                                objActivityLine.dtEnd = objActivityLine.dtStart.AddHours(1);
                                objActivityLine.iQty = Convert.ToInt16(iQty + iQty_Child);
                                objActivityLine.iReservationsLineId = (bNewTotalAmount) ? Convert.ToInt16(9999) : Convert.ToInt16(0);
                                lstActivities2.lst.Add(objActivityLine);
                            }
                        }

                        DateTime dtActivityStart2 = dtStart1;
                        DateTime dtActivityEnd2 = dtEnd1;

                        try
                        {
                            // Booking mode limits the activity window to the start day. An
                            // unreadable mode value keeps the full stay.
                            if (Convert.ToInt32(webBrowser1.Document.GetElementById("ddlResMode").GetAttribute("value")) == (int)eResMode_t.Booking)
                            {
                                dtActivityEnd2 = dtActivityStart2;
                            }
                        }
                        catch { }

                        ActivityTiming frmAct2 = new ActivityTiming("frmOrder", _Token, _mdb, lstActivities2, (iQty + iQty_Child), dtActivityStart2, dtActivityEnd2,
                                                                   eActvBooard_ViewType_t.ByRoom);

                        frmAct2.ShowDialog();

                        if (frmAct2.DialogResult == DialogResult.OK)
                        {
                            sActivityDouble2 = frmAct2.sRetVal;

                            el.SetAttribute("name", sActivityDouble2);
                        }
                    }

                    break;

                case "bAddsCoupon":
                    HtmlElement elCheck2;
                    short iTableLineNumber7 = -1;

                    elCheck2 = webBrowser1.Document.GetElementById(sId);
                    iSuffix = Convert.ToInt16(arr_sId[1]);

                    // Three-part ids are the table line and the suffix. Two-part ids are a header
                    // row, with the table line kept at -1.
                    if (arr_sId.Length > 2)
                    {
                        iTableLineNumber7 = Convert.ToInt16(arr_sId[1]);
                        iSuffix = Convert.ToInt16(arr_sId[2]);
                    }

                    sIsChecked = elCheck2.GetAttribute("checked");

                    // Coupon on clears the amount and makes it read-only. Coupon off makes the
                    // amount editable again, and OnBlur on the quantity field recalculates it.
                    // OnBlur on the checkbox follows in both cases.
                    if (sIsChecked == Convert.ToString(true))
                    {
                        ShowAddsCouponArea(iTableLineNumber7, Convert.ToInt16(iSuffix), true);

                        if (iTableLineNumber7 > -1)
                            elCheck2 = webBrowser1.Document.GetElementById("tbcAdds;" + iTableLineNumber7 + ";" + iSuffix);
                        else
                            elCheck2 = webBrowser1.Document.GetElementById("tbcAdds;" + iSuffix);

                        elCheck2.SetAttribute("value", "");
                        elCheck2.SetAttribute("readonly", "readonly");
                    }
                    else
                    {
                        ShowAddsCouponArea(iTableLineNumber7, Convert.ToInt16(iSuffix), false);

                        if (iTableLineNumber7 > -1)
                            elCheck2 = webBrowser1.Document.GetElementById("tbcAdds;" + iTableLineNumber7 + ";" + iSuffix);
                        else
                            elCheck2 = webBrowser1.Document.GetElementById("tbcAdds;" + iSuffix);

                        elCheck2.SetAttribute("readonly", "");

                        if (iTableLineNumber7 > -1)
                            OnBlur("tbiAddsQty;" + iTableLineNumber7 + ";" + iSuffix, "");
                        else
                            OnBlur("tbiAddsQty;" + iSuffix, "");
                    }

                    OnBlur(sId, "");
                    break;

                case "btMealsPlan":
                    iSuffix = Convert.ToInt16(arr_sId[1]);

                    // Meal plan handling is delegated to ExtProcs with the clicked id, the row
                    // suffix and the browser.
                    ExtProcs.btMealsPlan_Click(sId, iSuffix, webBrowser1);
                    break;
            }
        }

        #endregion
    }
}
