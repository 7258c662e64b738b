/*
 * Shows or hides the toolbar buttons of the web page in webBrowser1, and finds open forms by name.
 * To do so it calls the page's Show and Hide script functions with element ids.
 * SetMainToolBarPermmissions applies its rules in a fixed sequence: user permission and station
 * mode first, then rules per station mode, settings read through _mdb and license bits, and last a
 * hide list for Waiter users. A later call for the same id replaces an earlier one, so the order
 * of the blocks decides each button's final state. Most buttons are toggled twice, once for the id
 * itself and once for the id with ";2" appended. Permission and license come from _Settings.Token,
 * while station mode and the item list come from _Token.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Security.Permissions;
using EZdb;
using GalvaRix;
using RalteRia.Data;

namespace MidaLia
{
    public partial class Form1 : System.Windows.Forms.Form, ISmsSender, GalvaRix.RoomsBoard.IBlockRoom, GalvaRix.RoomsBoard.IBrainUser, GalvaRix.RoomsBoard.IDynamicCheckInOutDayUse, EldeTro.IRoomingListLine, GalvaRix.RoomsBoard.IBezeqAlarmSystem
    {

        /// <summary>
        /// Returns nothing; every decision is a Show or Hide call into the loaded page. Later calls
        /// override earlier ones, so moving a block changes the result. For example, the Waiter
        /// list at the end must stay after the license and setting blocks it overrides. An
        /// exception that no inner block catches ends the method silently in the outer catch.
        /// Buttons already set keep their state, and the remaining steps are skipped.
        /// </summary>
        private void SetMainToolBarPermmissions()
        {
            HtmlElement ele;
            string strId = "";
            try
            {
                // Set before the many _mdb reads below and cleared in the finally block, so the
                // flag is reset even when a step throws.
                _mdb.bKeepConnOpen = true;
                bool bEnabled = false;

                // Every id here gets one common verdict from the first loop. Ids missing from the
                // page are skipped by the null checks, and later blocks override many of these
                // ids.
                string[] ElementIds1 = { "ActivitiesBoard", "AttractionsBoard", "CashRegister", "frmStatistics", "frmReports", "frmInvoices", "frmCRM", "frmReservations", "Reception", "PlanningBoard", "Marketing", "DayUseBoard", "frmOccupancy", "ActvAirPortBoard", "Restaurant" , "Inquiries"};

                try
                {
                    // Compares the enum's integer values, so only levels strictly above
                    // Waiter pass. Waiter itself fails here.
                    bEnabled = (int)_Settings.Token.eUserPermission > (int)EldeTro.eUserPermission_t.Waiter;
                    // Both conditions must hold, so a user above Waiter on a Kitchen, Deployment
                    // or Enterprise station still gets Hide for all sixteen ids.
                    if (bEnabled) bEnabled = (_Token.eStationMode == EldeTro.eStationMode_t.Reg);
                    for (int i = 0; i < ElementIds1.Length; i++)
                    {
                        // The script receives ele.Id, which equals the searched id. The lookup
                        // only serves to skip ids the page lacks.
                        ele = webBrowser1.Document.GetElementById(ElementIds1[i]);
                        if (ele != null) webBrowser1.Document.InvokeScript(bEnabled ? "Show" : "Hide", new object[] { ele.Id });
                        // Each button's second element uses the same id plus ";2". It is toggled
                        // together with the first so both copies agree.
                        ele = webBrowser1.Document.GetElementById(ElementIds1[i] + ";2");
                        if (ele != null) webBrowser1.Document.InvokeScript(bEnabled ? "Show" : "Hide", new object[] { ele.Id });

                    }

                    // This second pass must run after the first loop. It shows frmCRM again on
                    // every station except Kitchen, undoing the Hide the first loop gave it on
                    // non-Front stations. Only users above Waiter get it.
                    bEnabled = (int)_Settings.Token.eUserPermission > (int)EldeTro.eUserPermission_t.Waiter;
                    // For example, on an Enterprise station the first loop hid frmCRM, but a user
                    // above Waiter gets it shown again here. On a Kitchen station it stays hidden.
                    if (bEnabled) bEnabled = (_Token.eStationMode != EldeTro.eStationMode_t.Kitchen);

                    string[] ElementIds2 = { "frmCRM" };


                    for (int i = 0; i < ElementIds2.Length; i++)
                    {
                        ele = webBrowser1.Document.GetElementById(ElementIds2[i]);
                        if (ele != null) webBrowser1.Document.InvokeScript(bEnabled ? "Show" : "Hide", new object[] { ele.Id });
                        ele = webBrowser1.Document.GetElementById(ElementIds2[i] + ";2");
                        if (ele != null) webBrowser1.Document.InvokeScript(bEnabled ? "Show" : "Hide", new object[] { ele.Id });
                    }

                }
                catch
                {
                }

                // Only Reg stations reach the invoice rule. It has its own try, so a failure is
                // logged and the rest of the method still runs.
                if (_Token.eStationMode == EldeTro.eStationMode_t.Reg)
                {
                    try
                    {
                        // iLicenseType is a bit mask, and either the Invoice or the InvoiceDemo bit
                        // shows the invoice buttons. On Front stations this replaces the
                        // permission-based result from the first loop.
                        if ((_Settings.Token.iLicenseType & Convert.ToInt32(EldeTro.eLicenseType_t.Invoice)) > 0 || (_Settings.Token.iLicenseType & Convert.ToInt32(EldeTro.eLicenseType_t.InvoiceDemo)) > 0)
                        {
                            // Literal ids are passed without an element lookup, so the script is
                            // called even when the page has no such element.
                            webBrowser1.Document.InvokeScript("Show", new object[] { "frmInvoices" });
                            webBrowser1.Document.InvokeScript("Show", new object[] { "frmInvoices;2" });
                        }
                        else
                        {
                            webBrowser1.Document.InvokeScript("Hide", new object[] { "frmInvoices" });
                            webBrowser1.Document.InvokeScript("Hide", new object[] { "frmInvoices;2" });
                        }
                    }
                    catch (Exception s)
                    {
                        EldeTro.CLogger.LogErr("Form1.webBrowser1_DocumentCompleted", s);
                    }
                }

                // Kitchen, Deployment and Enterprise stations all hide the group-reservations
                // button. Every other station mode, Reg included, falls to the final else branch,
                // and only that branch reads the toolbar settings and the sub-item total below.
                if (_Token.eStationMode == EldeTro.eStationMode_t.Kitchen)
                {
                    webBrowser1.Document.InvokeScript("Hide", new object[] { "btGroupReservations" });
                    webBrowser1.Document.InvokeScript("Hide", new object[] { "btGroupReservations;2" });
                }
                else if (_Token.eStationMode == EldeTro.eStationMode_t.Deployment)
                {
                    webBrowser1.Document.InvokeScript("Hide", new object[] { "btGroupReservations" });
                    webBrowser1.Document.InvokeScript("Hide", new object[] { "btGroupReservations;2" });
                }
                else if (_Token.eStationMode == EldeTro.eStationMode_t.Enterprise)
                {
                    webBrowser1.Document.InvokeScript("Hide", new object[] { "btGroupReservations" });
                    webBrowser1.Document.InvokeScript("Hide", new object[] { "btGroupReservations;2" });


                    // Enterprise only adds a Show for the main AttractionsBoard element, not its
                    // ";2" copy. Without the Activities bit nothing is called here, so the board
                    // keeps the Hide from the first loop.
                    if ((_Settings.Token.iLicenseType & Convert.ToInt32(EldeTro.eLicenseType_t.Activities)) > 0) webBrowser1.Document.InvokeScript("Show", new object[] { "AttractionsBoard" });
                }
                else
                {

                    // Hidden first. It is shown again below only with the Activities license
                    // and the airport-board setting on for the main item or a sub-item.
                    webBrowser1.Document.InvokeScript("Hide", new object[] { "ActvAirPortBoard" });
                    webBrowser1.Document.InvokeScript("Hide", new object[] { "ActvAirPortBoard;2" });

                    // With the Activities license bit set, both boards are shown for everyone
                    // reaching this branch, whatever the first loop decided.
                    if ((_Settings.Token.iLicenseType & Convert.ToInt32(EldeTro.eLicenseType_t.Activities)) > 0)
                    {
                        webBrowser1.Document.InvokeScript("Show", new object[] { "ActivitiesBoard" });
                        webBrowser1.Document.InvokeScript("Show", new object[] { "ActivitiesBoard;2" });
                        webBrowser1.Document.InvokeScript("Show", new object[] { "AttractionsBoard" });
                        webBrowser1.Document.InvokeScript("Show", new object[] { "AttractionsBoard;2" });

                        bool bRes = false;
                        // GetParam's result must equal true.ToString(), which is "True". A stored
                        // "true" or "1" therefore counts as off.
                        bRes = (_mdb.GetParam(_Token.iItemId, "bResourcesAirPortBoard") == true.ToString());
                        try
                        {
                            // Checks the items in _Token.lstItems only while nothing has matched
                            // yet, stopping at the first item whose setting equals "True". A null
                            // list skips the loop.
                            for (int i = 0; !bRes && _Token.lstItems != null && i < _Token.lstItems.Count; i++)
                            {
                                // If the cast or a read fails, control goes to the catch, which
                                // falls back to the main item's setting alone.
                                EldeTro.CItem it = (EldeTro.CItem)_Token.lstItems[i];
                                bRes = (_mdb.GetParam(it.iItemId, "bResourcesAirPortBoard") == true.ToString());
                            }
                        }

                        catch
                        {
                            // The loop only runs while bRes is false, so reaching here repeats the
                            // same check made before the loop.
                            bRes = (_mdb.GetParam(_Token.iItemId, "bResourcesAirPortBoard") == true.ToString());
                        }

                        if (bRes)
                        {
                            webBrowser1.Document.InvokeScript("Show", new object[] { "ActvAirPortBoard" });
                            webBrowser1.Document.InvokeScript("Show", new object[] { "ActvAirPortBoard;2" });
                        }
                    }
                    else
                    {
                        // Without the Activities license, all three activity boards are hidden.
                        // These calls go through element lookups, so absent elements are skipped.
                        strId = "ActivitiesBoard";
                        ele = webBrowser1.Document.GetElementById(strId);
                        if (ele != null) webBrowser1.Document.InvokeScript("Hide", new object[] { ele.Id });
                        ele = webBrowser1.Document.GetElementById(strId + ";2");
                        if (ele != null) webBrowser1.Document.InvokeScript("Hide", new object[] { ele.Id });


                        strId = "AttractionsBoard";
                        ele = webBrowser1.Document.GetElementById(strId);
                        if (ele != null) webBrowser1.Document.InvokeScript("Hide", new object[] { ele.Id });
                        ele = webBrowser1.Document.GetElementById(strId + ";2");
                        if (ele != null) webBrowser1.Document.InvokeScript("Hide", new object[] { ele.Id });

                        strId = "ActvAirPortBoard";
                        ele = webBrowser1.Document.GetElementById(strId);
                        if (ele != null) webBrowser1.Document.InvokeScript("Hide", new object[] { ele.Id });
                        ele = webBrowser1.Document.GetElementById(strId + ";2");
                        if (ele != null) webBrowser1.Document.InvokeScript("Hide", new object[] { ele.Id });
                    }


                    // This setting is read without an item id. The button is shown only when the
                    // stored string equals "True"; any other value hides it.
                    if (_mdb.GetParam("showPlanBoardOnToolBar") == true.ToString())
                    {
                        strId = "PlanningBoard";
                        ele = webBrowser1.Document.GetElementById(strId);
                        if (ele != null) webBrowser1.Document.InvokeScript("Show", new object[] { ele.Id });

                        ele = webBrowser1.Document.GetElementById(strId + ";2");
                        if (ele != null) webBrowser1.Document.InvokeScript("Show", new object[] { ele.Id });
                    }
                    else
                    {
                        strId = "PlanningBoard";
                        ele = webBrowser1.Document.GetElementById(strId);
                        if (ele != null) webBrowser1.Document.InvokeScript("Hide", new object[] { ele.Id });
                        ele = webBrowser1.Document.GetElementById(strId + ";2");
                        if (ele != null) webBrowser1.Document.InvokeScript("Hide", new object[] { ele.Id });
                    }

                    // Same "True" rule as the planning board, applied to the Marketing button.
                    if (_mdb.GetParam("showMarketingOnToolBar") == true.ToString())
                    {
                        strId = "Marketing";
                        ele = webBrowser1.Document.GetElementById(strId);
                        if (ele != null) webBrowser1.Document.InvokeScript("Show", new object[] { ele.Id });
                        ele = webBrowser1.Document.GetElementById(strId + ";2");
                        if (ele != null) webBrowser1.Document.InvokeScript("Show", new object[] { ele.Id });
                    }
                    else
                    {
                        strId = "Marketing";
                        ele = webBrowser1.Document.GetElementById(strId);
                        if (ele != null) webBrowser1.Document.InvokeScript("Hide", new object[] { ele.Id });
                        ele = webBrowser1.Document.GetElementById(strId + ";2");
                        if (ele != null) webBrowser1.Document.InvokeScript("Hide", new object[] { ele.Id });
                    }


                    // Same "True" rule again, for the Inquiries button.
                    if (_mdb.GetParam("showInquiriesOnToolBar") == true.ToString())
                    {
                        strId = "Inquiries";
                        ele = webBrowser1.Document.GetElementById(strId);
                        if (ele != null) webBrowser1.Document.InvokeScript("Show", new object[] { ele.Id });
                        ele = webBrowser1.Document.GetElementById(strId + ";2");
                        if (ele != null) webBrowser1.Document.InvokeScript("Show", new object[] { ele.Id });
                    }
                    else
                    {
                        strId = "Inquiries";
                        ele = webBrowser1.Document.GetElementById(strId);
                        if (ele != null) webBrowser1.Document.InvokeScript("Hide", new object[] { ele.Id });
                        ele = webBrowser1.Document.GetElementById(strId + ";2");
                        if (ele != null) webBrowser1.Document.InvokeScript("Hide", new object[] { ele.Id });
                    }

                    // Shows DayUseBoard for Hotel items. The sub-item check below can still hide
                    // it again.
                    if (_Settings.Token.Item.eItemType == EldeTro.eItemType_t.Hotel)
                    {
                        strId = "DayUseBoard";
                        ele = webBrowser1.Document.GetElementById(strId);
                        if (ele != null) webBrowser1.Document.InvokeScript("Show", new object[] { ele.Id });
                        ele = webBrowser1.Document.GetElementById(strId + ";2");
                        if (ele != null) webBrowser1.Document.InvokeScript("Show", new object[] { ele.Id });
                    }
                    else
                    {
                        strId = "DayUseBoard";
                        ele = webBrowser1.Document.GetElementById(strId);
                        if (ele != null) webBrowser1.Document.InvokeScript("Hide", new object[] { "DayUseBoard" });
                        ele = webBrowser1.Document.GetElementById(strId + ";2");
                        if (ele != null) webBrowser1.Document.InvokeScript("Hide", new object[] { ele.Id });
                    }

                    // Totals iQty across all SubItems rows. A total of 0 sets boCounters and hides
                    // the four booking boards; any other total shows them.
                    string sSQL = "select sum(iQty) from SubItems";
                    bool boCounters = _mdb.ExecuteIntScalar(sSQL) == 0;

                    // Example: two rows with iQty 2 and 3 sum to 5. boCounters is then false, so
                    // Reservations, Occupancy, DayUseBoard and Reception are shown.
                    if (!boCounters)
                    {
                        strId = "frmReservations";
                        ele = webBrowser1.Document.GetElementById(strId);
                        if (ele != null) webBrowser1.Document.InvokeScript("Show", new object[] { ele.Id });
                        ele = webBrowser1.Document.GetElementById(strId + ";2");
                        if (ele != null) webBrowser1.Document.InvokeScript("Show", new object[] { ele.Id });
                        strId = "frmOccupancy";
                        ele = webBrowser1.Document.GetElementById(strId);
                        if (ele != null) webBrowser1.Document.InvokeScript("Show", new object[] { ele.Id });
                        ele = webBrowser1.Document.GetElementById(strId + ";2");
                        if (ele != null) webBrowser1.Document.InvokeScript("Show", new object[] { ele.Id });
                        // This shows DayUseBoard even for non-Hotel items, overriding the Hide
                        // from the item-type check above.
                        strId = "DayUseBoard";
                        ele = webBrowser1.Document.GetElementById(strId);
                        if (ele != null) webBrowser1.Document.InvokeScript("Show", new object[] { ele.Id });
                        ele = webBrowser1.Document.GetElementById(strId + ";2");
                        if (ele != null) webBrowser1.Document.InvokeScript("Show", new object[] { ele.Id });
                        // Reception shown here is provisional; the next block decides its final
                        // state.
                        strId = "Reception";
                        ele = webBrowser1.Document.GetElementById(strId);
                        if (ele != null) webBrowser1.Document.InvokeScript("Show", new object[] { ele.Id });
                        ele = webBrowser1.Document.GetElementById(strId + ";2");
                        if (ele != null) webBrowser1.Document.InvokeScript("Show", new object[] { ele.Id });
                    }
                    else
                    {
                        strId = "frmReservations";
                        ele = webBrowser1.Document.GetElementById(strId);
                        if (ele != null) webBrowser1.Document.InvokeScript("Hide", new object[] { ele.Id });
                        ele = webBrowser1.Document.GetElementById(strId + ";2");
                        if (ele != null) webBrowser1.Document.InvokeScript("Hide", new object[] { ele.Id });

                        strId = "frmOccupancy";
                        ele = webBrowser1.Document.GetElementById(strId);
                        if (ele != null) webBrowser1.Document.InvokeScript("Hide", new object[] { ele.Id });
                        ele = webBrowser1.Document.GetElementById(strId + ";2");
                        if (ele != null) webBrowser1.Document.InvokeScript("Hide", new object[] { ele.Id });

                        // Hides DayUseBoard even when the Hotel check above showed it, so a Hotel
                        // with a total of 0 ends with it hidden.
                        strId = "DayUseBoard";
                        ele = webBrowser1.Document.GetElementById(strId);
                        if (ele != null) webBrowser1.Document.InvokeScript("Hide", new object[] { ele.Id });
                        ele = webBrowser1.Document.GetElementById(strId + ";2");
                        if (ele != null) webBrowser1.Document.InvokeScript("Hide", new object[] { ele.Id });

                        strId = "Reception";
                        ele = webBrowser1.Document.GetElementById(strId);
                        if (ele != null) webBrowser1.Document.InvokeScript("Hide", new object[] { ele.Id });
                        ele = webBrowser1.Document.GetElementById(strId + ";2");
                        if (ele != null) webBrowser1.Document.InvokeScript("Hide", new object[] { ele.Id });
                    }

                    // Final decision for Reception: shown only for a Hotel item with a nonzero
                    // total. For example, a non-Hotel item with total 5 is shown above and hidden
                    // again here.
                    if (_Settings.Token.Item.eItemType == EldeTro.eItemType_t.Hotel && !boCounters)
                    {
                        strId = "Reception";
                        ele = webBrowser1.Document.GetElementById(strId);
                        if (ele != null) webBrowser1.Document.InvokeScript("Show", new object[] { ele.Id });
                        ele = webBrowser1.Document.GetElementById(strId + ";2");
                        if (ele != null) webBrowser1.Document.InvokeScript("Show", new object[] { ele.Id });
                    }
                    else
                    {
                        strId = "Reception";
                        ele = webBrowser1.Document.GetElementById(strId);
                        if (ele != null) webBrowser1.Document.InvokeScript("Hide", new object[] { ele.Id });
                        ele = webBrowser1.Document.GetElementById(strId + ";2");
                        if (ele != null) webBrowser1.Document.InvokeScript("Hide", new object[] { ele.Id });
                    }
                }

                // Runs for every station mode, outside the station-mode branches. The CashRegister
                // license bit alone decides this button, overriding the first loop.
                if ((_Settings.Token.iLicenseType & Convert.ToInt32(EldeTro.eLicenseType_t.CashRegister)) > 0)
                {
                    webBrowser1.Document.InvokeScript("Show", new object[] { "CashRegister" });
                    webBrowser1.Document.InvokeScript("Show", new object[] { "CashRegister;2" });
                }
                else
                {
                    webBrowser1.Document.InvokeScript("Hide", new object[] { "CashRegister" });
                    webBrowser1.Document.InvokeScript("Hide", new object[] { "CashRegister;2" });
                }

                // The restaurant button and the Waiter restrictions are skipped on
                // Kitchen and Deployment stations.
                if (_Token.eStationMode != EldeTro.eStationMode_t.Kitchen && _Token.eStationMode != EldeTro.eStationMode_t.Deployment)
                {
                    // Restaurant needs both the CashRegister license and a stored text line that
                    // is long enough.
                    if ((_Settings.Token.iLicenseType & Convert.ToInt32(EldeTro.eLicenseType_t.CashRegister)) > 0)
                    {

                        // Loads the POSAddresses text line with reference id 2 for the current
                        // item, through a new database interface built over _mdb.
                        GalvaRix.CtblTextLine l = new CtblTextLine(new EZdb.CDBInterface(_mdb));
                        l.iItemId = _Settings.Token.iItemId;
                        l.etblTextRefType = EldeTro.etblTextRefType_t.POSAddresses;
                        l.iRefId = 2;
                        l.LoadFromDB();

                        // The text needs at least four characters. A three-character text such as
                        // "abc" hides the button, and so does a null text.
                        if (l.sText != null && l.sText.Length > 3)
                        {
                            webBrowser1.Document.InvokeScript("Show", new object[] { "Restaurant" });
                            webBrowser1.Document.InvokeScript("Show", new object[] { "Restaurant;2" });
                        }
                        else
                        {
                            webBrowser1.Document.InvokeScript("Hide", new object[] { "Restaurant" });
                            webBrowser1.Document.InvokeScript("Hide", new object[] { "Restaurant;2" });
                        }
                    }
                    else
                    {
                        webBrowser1.Document.InvokeScript("Hide", new object[] { "Restaurant" });
                        webBrowser1.Document.InvokeScript("Hide", new object[] { "Restaurant;2" });

                    }





                    // Runs last, so for Waiter users its Hide wins over every Show above.
                    // CashRegister, Restaurant and ActvAirPortBoard are not in the list and keep
                    // their earlier state. Kitchen and Deployment stations never reach this block.
                    try
                    {
                        // מפעיל מתפעל
                        if (_Settings.Token.eUserPermission == EldeTro.eUserPermission_t.Waiter)
                        {
                            // Help is touched only here, so for users other than Waiter it keeps
                            // whatever state the page gives it.
                            string[] ElementIds2 = { "ActivitiesBoard", "frmStatistics", "frmReports", "frmInvoices", "frmCRM", "frmReservations", "Help", "Reception", "PlanningBoard", "Marketing", "DayUseBoard", "frmOccupancy", "AttractionsBoard" , "Inquiries" };
                            for (int i = 0; i < ElementIds2.Length; i++)
                            {
                                ele = webBrowser1.Document.GetElementById(ElementIds2[i]);
                                if (ele != null) webBrowser1.Document.InvokeScript("Hide", new object[] { ele.Id });
                                ele = webBrowser1.Document.GetElementById(ElementIds2[i] + ";2");
                                if (ele != null) webBrowser1.Document.InvokeScript("Hide", new object[] { ele.Id });
                            }
                        }
                    }
                    catch
                    {
                    }

                }
            }
            catch
            {

            }
            finally
            {
                _mdb.bKeepConnOpen = false;
            }

        }


        /// <summary>
        /// Returns the first form whose Name equals a_sFormName exactly, using a case-sensitive
        /// comparison, or null when none matches. Children of this MDI window are searched first,
        /// then every open form of the application.
        /// </summary>
        public System.Windows.Forms.Form IsFormOpen(string a_sFormName)
        {

            System.Windows.Forms.Form f;
            // MDI children take priority, so when two forms share a name, the child of this window
            // is returned.
            IEnumerator i = MdiChildren.GetEnumerator();
            while (i.MoveNext())
            {
                f = (System.Windows.Forms.Form)i.Current;
                if (f.Name == a_sFormName)
                    return f;
            }

            // Forms outside this MDI parent are found here. An exception while enumerating
            // Application.OpenForms is swallowed, and the method then returns null.
            try
            {
                foreach (var item in Application.OpenForms)
                {
                    System.Windows.Forms.Form frm = (System.Windows.Forms.Form)item;
                    if (frm.Name == a_sFormName) return frm;
                }
            }
            catch
            {

            }

            return null;
        }






    }

}
