/*
 * Manages the per-row editing controls of the activity timing grid, which is an HTML page hosted
 * in webBrowser1, and keeps the board of time cells in step with them. AddRow asks the page script
 * to create a row's cells, then fills each cell with a control whose attributes are copied from
 * the matching control in row 0. Each control's id has the form "<prefix>;<row>". The click
 * handlers split that id to find the row, highlight it through ChangeRowIndex, and then either
 * reload option lists from vacancy queries or pass the change on to ddl_Change or bt_Click. State
 * shared across calls includes _iCurrActivityIndex, _dtDate, and the "name" and "prevValue"
 * attributes, which the code uses to remember previous selections.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using RalteRia.Data;
using RalteRia.Data.Types;
using EldeTro;
using EZdb;
using EZMisc;
using System.Resources;
using CalvoNix;

namespace GarbeZa.Forms
{
    /// <summary>Summary description for ActivityTiming.</summary>
    public partial class ActivityTiming : System.Windows.Forms.Form
    {
        /// <summary>
        /// Saves the window geometry under the key Name + "Size" as "width,height,left,top". For
        /// example, an 800x600 form at 100,50 is stored as "800,600,100,50".
        /// </summary>
        private void ActivityTiming_ResizeEnd(object sender, System.EventArgs e)
        {
            _mdb.SetParam(this.Name + "Size", this.Width.ToString() + "," + this.Height.ToString() + "," + this.Left.ToString() + "," + this.Top.ToString());
        }

        public void On_MouseOver(String sId)
        {
        }

        public void On_MousOut(String sId)
        {
        }

        /// <summary>
        /// Builds grid row i. The page script creates the td cells, and their ids follow the
        /// pattern "td&lt;prefix&gt;;&lt;i&gt;". For every row above zero, this method then puts a
        /// SPAN, SELECT, INPUT or IMG into each cell. Width, align, class, style, size, maxlength
        /// and title are copied from the row 0 control with the same prefix, so row 0 serves as the
        /// template for every added row.
        /// </summary>
        private void AddRow(int i)
        {
            // The activity cell is used as the marker that row i already exists. A second call for
            // the same index returns here, so no controls or handlers are added twice.
            if (webBrowser1.Document.GetElementById("tdddliActivityId;" + i.ToString()) != null)
                return;

            HtmlElement eNew, eTemplate;
            string sPrefix;
            // The cell lookups below depend on the td elements that the page's AddRow script
            // creates for this index.
            webBrowser1.Document.InvokeScript("AddRow", new[] { i.ToString() });

            // For row 0, only the script call above runs. Its controls are already on the page and
            // act as templates for the other rows.
            if (i > 0)
            {
                #region Fill row number

                sPrefix = "lbliRowIndex";
                HtmlElement eTblRowIndex = webBrowser1.Document.GetElementById("td" + sPrefix + ";" + i.ToString());
                // The td cell itself gets the click handler. Its id begins with "tdl", not "ddl",
                // so eNew_Click sends clicks on it to bt_Click.
                eTblRowIndex.Click += new HtmlElementEventHandler(eNew_Click);

                eTemplate = webBrowser1.Document.GetElementById("td" + sPrefix + ";0");
                eTblRowIndex.SetAttribute("width", eTemplate.GetAttribute("width"));
                eTblRowIndex.SetAttribute("align", eTemplate.GetAttribute("align"));
                eTblRowIndex.SetAttribute("title", eTemplate.GetAttribute("title"));

                eNew = webBrowser1.Document.CreateElement("SPAN");
                eNew.SetAttribute("id", sPrefix + ";" + i.ToString());
                eTemplate = webBrowser1.Document.GetElementById(sPrefix + ";0");
                eNew.SetAttribute("className", eTemplate.GetAttribute("className"));
                eNew.Style = eTemplate.Style;
                eNew.SetAttribute("style", eTemplate.GetAttribute("style"));
                eNew.SetAttribute("size", eTemplate.GetAttribute("size"));
                eNew.SetAttribute("maxlength", eTemplate.GetAttribute("maxlength"));
                eNew.SetAttribute("title", eTemplate.GetAttribute("title"));
                // The label is one-based. Row index 3 shows "4.".
                eNew.InnerHtml = (i + 1).ToString() + ".";
                eTblRowIndex.AppendChild(eNew);

                #endregion

                #region Fill Activity per row

                sPrefix = "ddliActivityId";
                HtmlElement eTblActivityIndex = webBrowser1.Document.GetElementById("td" + sPrefix + ";" + i.ToString());

                eTemplate = webBrowser1.Document.GetElementById("td" + sPrefix + ";0");
                eTblActivityIndex.SetAttribute("width", eTemplate.GetAttribute("width"));
                eTblActivityIndex.SetAttribute("align", eTemplate.GetAttribute("align"));

                eNew = webBrowser1.Document.CreateElement("SELECT");
                eNew.SetAttribute("id", sPrefix + ";" + i.ToString());
                eTemplate = webBrowser1.Document.GetElementById(sPrefix + ";0");
                eNew.SetAttribute("className", eTemplate.GetAttribute("className"));
                eNew.Style = eTemplate.Style;
                eNew.SetAttribute("style", eTemplate.GetAttribute("style"));
                eNew.SetAttribute("size", eTemplate.GetAttribute("size"));
                eNew.SetAttribute("maxlength", eTemplate.GetAttribute("maxlength"));
                eNew.SetAttribute("title", eTemplate.GetAttribute("title"));
                eNew.Click += new HtmlElementEventHandler(eNew_Click);
                eTblActivityIndex.AppendChild(eNew);
                // The select is looked up again by id after it is appended. Its Id is what the
                // page's AddOption script receives to find the list.
                eNew = webBrowser1.Document.GetElementById(sPrefix + ";" + i.ToString());

                // In the by-room view, this column lists activity types. Each option value is
                // "iActivityItemId;iActivityId", and the placeholder is "0;0". In the other view,
                // it lists working staff, with the worker id as the value and "0" as the
                // placeholder.
                if (_eActvBooard_ViewType == eActvBooard_ViewType_t.ByRoom)
                {
                    webBrowser1.Document.InvokeScript("AddOption", new[] { eNew.Id, _mdb.Translate("select", _Token.eLang), "0;0" });

                    foreach (CActivityTypeBase ActivityType in _lstActivityTypes.lst.Values)
                        webBrowser1.Document.InvokeScript("AddOption", new[] { eNew.Id, ActivityType.sDesc, ActivityType.iActivityItemId + ";" + ActivityType.iActivityId });
                }
                else
                {
                    webBrowser1.Document.InvokeScript("AddOption", new[] { eNew.Id, _mdb.Translate("select", _Token.eLang), "0" });

                    // A table's DefaultView is a single shared view. The sort and filter set here
                    // stay in effect for any other code that reads this view.
                    DataView dv = _dsWorkers.Tables[0].DefaultView;
                    dv.Sort = "sName";
                    // Only rows whose bIsWorking column equals 1 become options. They are listed
                    // in sName order.
                    dv.RowFilter = "bIsWorking=1";
                    for (int iIndex = 0; iIndex < dv.Count; iIndex++)
                    {
                        webBrowser1.Document.InvokeScript("AddOption", new[] { eNew.Id, dv[iIndex]["sName"].ToString(), dv[iIndex]["iWorkerId"].ToString() });
                    }
                }
                #endregion

                #region iQty

                // The quantity select is created with no options. Like the date, start, end and
                // treatment selects below, it is wired to eNew_Click.
                sPrefix = "ddliQty";
                HtmlElement eTblQty = webBrowser1.Document.GetElementById("td" + sPrefix + ";" + i.ToString());
                eTemplate = webBrowser1.Document.GetElementById("td" + sPrefix + ";0");
                eTblQty.SetAttribute("width", eTemplate.GetAttribute("width"));
                eTblQty.SetAttribute("align", eTemplate.GetAttribute("align"));

                eNew = webBrowser1.Document.CreateElement("SELECT");
                eNew.SetAttribute("id", sPrefix + ";" + i.ToString());
                eTemplate = webBrowser1.Document.GetElementById(sPrefix + ";0");
                eNew.SetAttribute("className", eTemplate.GetAttribute("className"));
                eNew.Style = eTemplate.Style;
                eNew.SetAttribute("style", eTemplate.GetAttribute("style"));
                eNew.SetAttribute("size", eTemplate.GetAttribute("size"));
                eNew.SetAttribute("maxlength", eTemplate.GetAttribute("maxlength"));
                eNew.SetAttribute("title", eTemplate.GetAttribute("title"));
                eNew.Click += new HtmlElementEventHandler(eNew_Click);
                eTblQty.AppendChild(eNew);

                #endregion

                #region dtDate

                // The date select's click handler is the one that reloads the whole board when a
                // different date is picked.
                sPrefix = "ddldtDate";
                HtmlElement eTbldtDate = webBrowser1.Document.GetElementById("td" + sPrefix + ";" + i.ToString());
                eTemplate = webBrowser1.Document.GetElementById("td" + sPrefix + ";0");
                eTbldtDate.SetAttribute("width", eTemplate.GetAttribute("width"));
                eTbldtDate.SetAttribute("align", eTemplate.GetAttribute("align"));

                eNew = webBrowser1.Document.CreateElement("SELECT");
                eNew.SetAttribute("id", sPrefix + ";" + i.ToString());
                eTemplate = webBrowser1.Document.GetElementById(sPrefix + ";0");
                eNew.SetAttribute("className", eTemplate.GetAttribute("className"));
                eNew.Style = eTemplate.Style;
                eNew.SetAttribute("style", eTemplate.GetAttribute("style"));
                eNew.SetAttribute("size", eTemplate.GetAttribute("size"));
                eNew.SetAttribute("maxlength", eTemplate.GetAttribute("maxlength"));
                eNew.SetAttribute("title", eTemplate.GetAttribute("title"));
                eNew.Click += new HtmlElementEventHandler(eNew_Click);
                eTbldtDate.AppendChild(eNew);

                #endregion

                #region iStart

                sPrefix = "ddlTmStart";
                HtmlElement eTblTmStart = webBrowser1.Document.GetElementById("td" + sPrefix + ";" + i.ToString());
                eTemplate = webBrowser1.Document.GetElementById("td" + sPrefix + ";0");
                eTblTmStart.SetAttribute("width", eTemplate.GetAttribute("width"));
                eTblTmStart.SetAttribute("align", eTemplate.GetAttribute("align"));

                eNew = webBrowser1.Document.CreateElement("SELECT");
                eNew.SetAttribute("id", sPrefix + ";" + i.ToString());
                eTemplate = webBrowser1.Document.GetElementById(sPrefix + ";0");
                eNew.SetAttribute("className", eTemplate.GetAttribute("className"));
                eNew.Style = eTemplate.Style;
                eNew.SetAttribute("style", eTemplate.GetAttribute("style"));
                eNew.SetAttribute("size", eTemplate.GetAttribute("size"));
                eNew.SetAttribute("maxlength", eTemplate.GetAttribute("maxlength"));
                eNew.SetAttribute("title", eTemplate.GetAttribute("title"));
                eNew.Click += new HtmlElementEventHandler(eNew_Click);
                eTblTmStart.AppendChild(eNew);

                #endregion

                #region iEnd

                sPrefix = "ddlTmEnd";
                HtmlElement eTblTmEnd = webBrowser1.Document.GetElementById("td" + sPrefix + ";" + i.ToString());
                eTemplate = webBrowser1.Document.GetElementById("td" + sPrefix + ";0");
                eTblTmEnd.SetAttribute("width", eTemplate.GetAttribute("width"));
                eTblTmEnd.SetAttribute("align", eTemplate.GetAttribute("align"));

                eNew = webBrowser1.Document.CreateElement("SELECT");
                eNew.SetAttribute("id", sPrefix + ";" + i.ToString());
                eTemplate = webBrowser1.Document.GetElementById(sPrefix + ";0");
                eNew.SetAttribute("className", eTemplate.GetAttribute("className"));
                eNew.Style = eTemplate.Style;
                eNew.SetAttribute("style", eTemplate.GetAttribute("style"));
                eNew.SetAttribute("size", eTemplate.GetAttribute("size"));
                eNew.SetAttribute("maxlength", eTemplate.GetAttribute("maxlength"));
                eNew.SetAttribute("title", eTemplate.GetAttribute("title"));
                eNew.Click += new HtmlElementEventHandler(eNew_Click);
                eTblTmEnd.AppendChild(eNew);

                #endregion

                #region Treatment

                sPrefix = "ddlTreatId";
                HtmlElement eTblTreatId = webBrowser1.Document.GetElementById("td" + sPrefix + ";" + i.ToString());
                eTemplate = webBrowser1.Document.GetElementById("td" + sPrefix + ";0");
                eTblTreatId.SetAttribute("width", eTemplate.GetAttribute("width"));
                eTblTreatId.SetAttribute("align", eTemplate.GetAttribute("align"));

                eNew = webBrowser1.Document.CreateElement("SELECT");
                eNew.SetAttribute("id", sPrefix + ";" + i.ToString());
                eTemplate = webBrowser1.Document.GetElementById(sPrefix + ";0");
                eNew.SetAttribute("className", eTemplate.GetAttribute("className"));
                eNew.Style = eTemplate.Style;
                eNew.SetAttribute("style", eTemplate.GetAttribute("style"));
                eNew.SetAttribute("size", eTemplate.GetAttribute("size"));
                eNew.SetAttribute("maxlength", eTemplate.GetAttribute("maxlength"));
                eNew.SetAttribute("title", eTemplate.GetAttribute("title"));
                eNew.Click += new HtmlElementEventHandler(eNew_Click);
                eTblTreatId.AppendChild(eNew);

                #endregion

                #region Resource, Worker

                // The worker or resource select is the only one wired to eNew_ddlClick instead of
                // eNew_Click.
                sPrefix = "ddliWorkerId";
                HtmlElement eTblWorkerId = webBrowser1.Document.GetElementById("td" + sPrefix + ";" + i.ToString());

                eTemplate = webBrowser1.Document.GetElementById("td" + sPrefix + ";0");
                eTblWorkerId.SetAttribute("width", eTemplate.GetAttribute("width"));
                eTblWorkerId.SetAttribute("align", eTemplate.GetAttribute("align"));

                eNew = webBrowser1.Document.CreateElement("SELECT");
                eNew.SetAttribute("id", sPrefix + ";" + i.ToString());
                eTemplate = webBrowser1.Document.GetElementById(sPrefix + ";0");
                eNew.SetAttribute("className", eTemplate.GetAttribute("className"));
                eNew.Style = eTemplate.Style;
                eNew.SetAttribute("style", eTemplate.GetAttribute("style"));
                eNew.SetAttribute("size", eTemplate.GetAttribute("size"));
                eNew.SetAttribute("maxlength", eTemplate.GetAttribute("maxlength"));
                eNew.SetAttribute("title", eTemplate.GetAttribute("title"));
                // The "name" attribute doubles as state. "NeedFill" tells ddl_Click to rebuild
                // this list from the vacancy queries on its next changed click. Later, the
                // attribute holds the last value that was accepted.
                eNew.SetAttribute("name", "NeedFill");
                eNew.Click += new HtmlElementEventHandler(eNew_ddlClick);
                eTblWorkerId.AppendChild(eNew);
                
                #endregion

                #region Guest

                sPrefix = "tbsGuestName";
                HtmlElement eTbtGuestName = webBrowser1.Document.GetElementById("td" + sPrefix + ";" + i.ToString());
                eTemplate = webBrowser1.Document.GetElementById("td" + sPrefix + ";0");
                eTbtGuestName.SetAttribute("width", eTemplate.GetAttribute("width"));
                eTbtGuestName.SetAttribute("align", eTemplate.GetAttribute("align"));

                // The guest name box copies only the template's Style. Its class, title and size
                // are not carried over.
                eNew = webBrowser1.Document.CreateElement("INPUT");
                eNew.SetAttribute("type", "text");
                eNew.SetAttribute("id", sPrefix + ";" + i.ToString());
                eTemplate = webBrowser1.Document.GetElementById(sPrefix + ";0");
                eNew.Style = eTemplate.Style;
                eNew.LostFocus += new HtmlElementEventHandler(eNew_LostFocus);
                eTbtGuestName.AppendChild(eNew);

                #endregion

                #region Remark

                sPrefix = "btRemark";
                HtmlElement eTbsRemark = webBrowser1.Document.GetElementById("td" + sPrefix + ";" + i.ToString());
                eTemplate = webBrowser1.Document.GetElementById("td" + sPrefix + ";0");
                eTbsRemark.SetAttribute("width", eTemplate.GetAttribute("width"));
                eTbsRemark.SetAttribute("align", eTemplate.GetAttribute("align"));

                eNew = webBrowser1.Document.CreateElement("IMG");
                eNew.SetAttribute("id", sPrefix + ";" + i.ToString());
                eTemplate = webBrowser1.Document.GetElementById(sPrefix + ";0");
                eNew.SetAttribute("className", eTemplate.GetAttribute("className"));
                eNew.Style = eTemplate.Style;
                eNew.SetAttribute("style", eTemplate.GetAttribute("style"));
                eNew.SetAttribute("title", eTemplate.GetAttribute("title"));
                eNew.SetAttribute("src", eTemplate.GetAttribute("src"));
                // The template's image file name "btMoreOrange.png" is swapped for "btMore.png",
                // so a new row starts with the plain button image. If the template src lacks that
                // name, Replace leaves the src unchanged.
                eNew.SetAttribute("src", eNew.GetAttribute("src").Replace("btMoreOrange.png", "btMore.png"));
                eNew.Click += new HtmlElementEventHandler(eNew_Click);
                eTbsRemark.AppendChild(eNew);

                #endregion

            }

        }

        private void eNew_LostFocus(object sender, HtmlElementEventArgs e)
        {
        }

        private void eNew_KeyPress(object sender, HtmlElementEventArgs e)
        {
            
        }

        /// <summary>
        /// Routes a click on any row control by the sender's id. A date select is handled first,
        /// and it then also falls through to the generic select handling below. Ids starting with
        /// "ddl" select the row and fire ddl_Change when the value has moved. Everything else goes
        /// to bt_Click.
        /// </summary>
        private void eNew_Click(object sender, HtmlElementEventArgs e)
        {
            int iRowIndex;

            if (((HtmlElement)sender).Id.IndexOf("ddldtDate") > -1)
            {
                string sId = ((HtmlElement)sender).Id;
                // The id is split on ';' and the second part is the row index. For example,
                // "ddldtDate;4" gives 4.
                iRowIndex = Convert.ToInt32(sId.Split(Convert.ToChar(";"))[1]);
                HtmlElement eddl = webBrowser1.Document.GetElementById(sId);

                try
                {
                    // If the value does not convert to a date, Convert.ToDateTime throws here. The
                    // empty catch then skips the reload and leaves _dtDate as it was.
                    DateTime newDate = Convert.ToDateTime(eddl.GetAttribute("value"));
                    // The board is reloaded only when the date changes. Clicking the list without
                    // picking a new date costs nothing.
                    if (newDate != _dtDate)
                    {
                        _dtDate = newDate;
                        DateTime dtWorkingHoursStart = newDate;
                        // Formatting to a short date and parsing it back drops the time of day.
                        // For example, 14:30 becomes 00:00 of the same day, and with
                        // _iWorkingHoursStart = 8 the start is 08:00.
                        dtWorkingHoursStart = Convert.ToDateTime(dtWorkingHoursStart.ToShortDateString());
                        dtWorkingHoursStart = dtWorkingHoursStart.AddHours(_iWorkingHoursStart);
                        // The result equals midnight plus _iWorkingHoursEnd hours. With hours 8
                        // and 20, the window runs from 08:00 to 20:00 of the chosen day.
                        DateTime dtWorkingHoursEnd = dtWorkingHoursStart.AddHours(_iWorkingHoursEnd - _iWorkingHoursStart);

                        // The empty board is drawn first and the scheduled activities are laid
                        // over it. Reversing the order would wipe out the activities.
                        LoadEmptyBoard(dtWorkingHoursStart, dtWorkingHoursEnd);
                        LoadSchedualedActivities(dtWorkingHoursStart, dtWorkingHoursEnd);
                    }
                }
                catch
                {
                }
            }
            
            // Only the first three characters are compared. Every select id from AddRow starts
            // with "ddl", while the td row-number cell and the remark image start otherwise.
            if (((HtmlElement)sender).Id.Substring(0, 3) == "ddl")
            {
                string[] sarrIds = ((HtmlElement)sender).Id.Split(Convert.ToChar(";"));
                if (sarrIds.Length > 1)
                {
                    try
                    {
                        // A row part that is not a number makes row 0 the current row.
                        iRowIndex = Convert.ToInt32(sarrIds[1]);
                    }
                    catch
                    {
                        iRowIndex = 0;
                    }
                    ChangeRowIndex(iRowIndex);
                }

                // The "prevValue" attribute remembers the last value that was handled. Repeated
                // clicks on an unchanged list do nothing. The first click counts as a change
                // unless the value equals the not-yet-set prevValue.
                if (((HtmlElement)sender).GetAttribute("value") != ((HtmlElement)sender).GetAttribute("prevValue"))
                {
                    ((HtmlElement)sender).SetAttribute("prevValue", ((HtmlElement)sender).GetAttribute("value"));
                    ddl_Change(((HtmlElement)sender).Id);
                }
            }
            else
            {
                bt_Click(((HtmlElement)sender).Id);
            }
        }

        /// <summary>
        /// Moves the row highlight. The old current row's cells get their stripe color back, and
        /// the cells of row iIndex get sColorThisOne. Each matching td has its whole Style string
        /// replaced, and cells that are not found are skipped.
        /// </summary>
        private void ChangeRowIndex(int iIndex)
        {
            HtmlElement eDiv;
            // These are the td prefixes of the cells AddRow creates, so every cell of a row
            // changes color together.
            string[] arrIds = new string[] { "tdlbliRowIndex", "tdddliActivityId", "tdddliQty", "tdddldtDate", "tdddlTmStart", "tdddlTmEnd", "tdddlTreatId", "tdddliWorkerId", "tdbtRemark", "tdtbsGuestName" };

            //Deactivate current row
            int iActvRemainder;
            // Even rows go back to sEvenColor and odd rows to white. For example, index 3 leaves
            // remainder 1, so that row turns white.
            Math.DivRem(_iCurrActivityIndex, 2, out iActvRemainder);
            bool bIsEven = (iActvRemainder == 0);
            foreach (string sId in arrIds)
            {
                eDiv = webBrowser1.Document.GetElementById(sId + ";" + _iCurrActivityIndex);
                if (eDiv != null)
                    eDiv.Style = "background-color:" + (bIsEven ? sEvenColor : "white");
            }

            //Activate selected row
            _iCurrActivityIndex = iIndex;
            foreach (string sId in arrIds)
            {
                eDiv = webBrowser1.Document.GetElementById(sId + ";" + _iCurrActivityIndex);
                if (eDiv != null)
                    eDiv.Style = "background-color:" + this.sColorThisOne;
            }
        }

        /// <summary>
        /// Forwards the clicked select's id to ddl_Click.
        /// </summary>
        private void eNew_ddlClick(object sender, HtmlElementEventArgs e)
        {
            ddl_Click(((HtmlElement)sender).Id);
        }

        /// <summary>
        /// Handles a changed select that may need its options rebuilt. It first makes the id's row
        /// current. For the worker column, it then compares the value with the "name" attribute. If
        /// they differ and name holds "NeedFill", the list is rebuilt from a vacancy query.
        /// Otherwise ddl_Change runs and name records the new value.
        /// </summary>
        public void ddl_Click(String sId)
        {
            System.Data.DataSet dsVacancy;

            // An id with no ';' part leaves the row index at 0 and does not change the current
            // row.
            int iRowIndex = 0;
            string[] sarrIds = sId.Split(Convert.ToChar(";"));
            if (sarrIds.Length > 1)
            {
                try
                {
                    iRowIndex = Convert.ToInt32(sarrIds[1]);
                }
                catch
                {
                    iRowIndex = 0;
                }
                ChangeRowIndex(iRowIndex);
            }

            HtmlElement eDDL = webBrowser1.Document.GetElementById(sId);

            if (sId.IndexOf("ddliWorkerId") >= 0)
            {
                string sSelectedWorkerId = eDDL.GetAttribute("value");
                string sPrevSelectedWorkerId = eDDL.GetAttribute("name");
                // A value equal to the stored name means nothing changed since the list was last
                // filled or accepted, so the method does nothing.
                if (sSelectedWorkerId != sPrevSelectedWorkerId) //It is not a loading
                {
                    if (sPrevSelectedWorkerId.IndexOf("NeedFill") >= 0) //Update only if the options needs to be updated from DB
                    {
                        // A Loading window is shown five pixels up and left of the pointer. The UI
                        // thread then pauses half a second before the queries run.
                        this.Cursor = new Cursor(Cursor.Current.Handle);
                        Point mousePoint = Cursor.Position;
                        Loading loading = new Loading(_Token, _mdb, mousePoint.X - 5, mousePoint.Y - 5);
                        loading.Show();
                        System.Threading.Thread.Sleep(500);

                        try
                        {
                            #region Clearing unreleated activity types

                            // The activity is taken from _iCurrActivityIndex, which ChangeRowIndex
                            // above has just set. A missing key throws, and the empty catch below
                            // ends the rebuild quietly.
                            BCActivityLine eActivity = _lstActivities.lst[_iCurrActivityIndex];

                            if (_eActvBooard_ViewType == eActvBooard_ViewType_t.ByRoom)
                            {
                                // In the by-room view, an activity type with the Attendant flag is
                                // forced to quantity 1. Both the quantity select and the model are
                                // changed. After that, eDDL is pointed back at the clicked select.
                                if (
                                    (((CActivityTypeBase)_lstActivityTypes[eActivity.iActivityItemId, (int)eActivity.iActivityId]).iActivityType &
                                        (int)eActivityType_t.Attendant) > 0 && eActivity.iQty > 1
                                   )
                                {
                                    eDDL = webBrowser1.Document.GetElementById("ddliQty;" + _iCurrActivityIndex.ToString());
                                    eDDL.SetAttribute("value", "1");
                                    eActivity.iQty = 1; //No need to reload this whole list
                                    eDDL = webBrowser1.Document.GetElementById(sId);
                                }
                            }
                            else
                            {
                                // In the other view, every quantity above 1 is reset to 1 in the
                                // same way.
                                if (eActivity.iQty > 1)
                                {
                                    eDDL = webBrowser1.Document.GetElementById("ddliQty;" + _iCurrActivityIndex.ToString());
                                    eDDL.SetAttribute("value", "1");
                                    eActivity.iQty = 1; //No need to reload this whole list
                                    eDDL = webBrowser1.Document.GetElementById(sId);
                                }
                            }

                            #endregion

                            bool bTryToSignWorker = false;
                            Int32 iTypeId = 0;
                            if (_eActvBooard_ViewType == eActvBooard_ViewType_t.ByRoom)
                            {
                                iTypeId = ((CActivityTypeBase)_lstActivityTypes[eActivity.iActivityItemId, (int)eActivity.iActivityId]).iActivityType;
                                // By precedence, this reads as: (Attendant and quantity 1) or
                                // (Resource and quantity 1) or Guide. A Guide type therefore
                                // qualifies whatever its quantity.
                                if ((iTypeId & (int)eActivityType_t.Attendant) > 0 && eActivity.iQty == 1
                                    || ((iTypeId & (int)eActivityType_t.Resource) > 0 && eActivity.iQty == 1 || (iTypeId & (int)eActivityType_t.Guide) > 0))
                                    bTryToSignWorker = true;
                            }
                            else
                            {
                                // After the reset above, this is false only when iQty is below 1.
                                bTryToSignWorker = (eActivity.iQty == 1);
                            }

                            if (bTryToSignWorker)
                            {
                                if (_eActvBooard_ViewType == eActvBooard_ViewType_t.ByRoom)
                                {
                                    // Attendant and Resource are exclusive branches. Guide is
                                    // tested separately below. So a type that carries both
                                    // Attendant and Guide has its list built twice, and the guide
                                    // list is the one left in place.
                                    if ((iTypeId & (int)eActivityType_t.Attendant) > 0)
                                    {
                                        dsVacancy = GetdsVacancyWorkers(_mdb, eActivity.iActivityItemId, eActivity.iAddsLineId, eActivity.iIndex, eActivity.iTreatId, eActivity.dtStart, eActivity.dtEnd);

                                        // The list is rebuilt by clearing it and adding the
                                        // translated "select" placeholder with value "0". Then
                                        // each row whose iVacancy text is exactly "1" is added,
                                        // with sName as the label and iWorkerId as the value.
                                        webBrowser1.Document.InvokeScript("DdlClear", new object[] { eDDL.Id });
                                        //Clear the existing valiable options
                                        webBrowser1.Document.InvokeScript("AddOption", new[] { eDDL.Id, _mdb.Translate("select", _Token.eLang), "0" });

                                        for (int iRow = 0; iRow < dsVacancy.Tables[0].Rows.Count; iRow++)
                                        {
                                            #region fill only the vacant services options

                                            if (dsVacancy.Tables[0].Rows[iRow]["iVacancy"].ToString() == "1")
                                                webBrowser1.Document.InvokeScript("AddOption", new[] { eDDL.Id, dsVacancy.Tables[0].Rows[iRow]["sName"].ToString(), dsVacancy.Tables[0].Rows[iRow]["iWorkerId"].ToString() });

                                            #endregion
                                        }

                                        //Sign the selected service to the list
                                        sId = eActivity.iWorkerId.ToString();
                                        // The activity's current worker is selected again. If no
                                        // option has that value, the select reads back empty. Name
                                        // is then set to "0" instead of the id, which also clears
                                        // "NeedFill".
                                        eDDL.SetAttribute("value", sId);
                                        if (eDDL.GetAttribute("value") == "")
                                            sId = "0";
                                        eDDL.SetAttribute("name", sId);
                                    }
                                    else if ((iTypeId & (int)eActivityType_t.Resource) > 0)
                                    {
                                        // A resource list is filled from the resource vacancy
                                        // query. It has the same shape and the same exact "1"
                                        // vacancy test as the worker list.
                                        dsVacancy = GetdsVacancyResources(_mdb, eActivity.iActivityItemId, eActivity.iAddsLineId, eActivity.iIndex, eActivity.iActivityId, eActivity.dtStart, eActivity.dtEnd);

                                        webBrowser1.Document.InvokeScript("DdlClear", new object[] { eDDL.Id });
                                        //Clear the existing valiable options
                                        webBrowser1.Document.InvokeScript("AddOption", new[] { eDDL.Id, _mdb.Translate("select", _Token.eLang), "0" });

                                        for (int iRow = 0; iRow < dsVacancy.Tables[0].Rows.Count; iRow++)
                                        {
                                            #region fill only the vacant services options

                                            if (dsVacancy.Tables[0].Rows[iRow]["iVacancy"].ToString() == "1")
                                                webBrowser1.Document.InvokeScript("AddOption", new[] { eDDL.Id, dsVacancy.Tables[0].Rows[iRow]["sName"].ToString(), dsVacancy.Tables[0].Rows[iRow]["iWorkerId"].ToString() });

                                            #endregion
                                        }

                                        //Sign the selected service to the list
                                        sId = eActivity.iWorkerId.ToString();
                                        eDDL.SetAttribute("value", sId);
                                        if (eDDL.GetAttribute("value") == "")
                                            sId = "0";
                                        eDDL.SetAttribute("name", sId);
                                    }

                                    if ((iTypeId & (int)eActivityType_t.Guide) > 0)
                                    {
                                        // The guide query receives the activity item id twice,
                                        // once in the second argument and once in the eighth,
                                        // together with the activity id.
                                        dsVacancy = GetdsVacancyGuides(_mdb, eActivity.iActivityItemId, eActivity.iAddsLineId, eActivity.iIndex, eActivity.iTreatId, eActivity.dtStart, eActivity.dtEnd, eActivity.iActivityItemId, eActivity.iActivityId);

                                        webBrowser1.Document.InvokeScript("DdlClear", new object[] { eDDL.Id });
                                        //Clear the existing valiable options
                                        webBrowser1.Document.InvokeScript("AddOption", new[] { eDDL.Id, _mdb.Translate("select", _Token.eLang), "0" });

                                        for (int iRow = 0; iRow < dsVacancy.Tables[0].Rows.Count; iRow++)
                                        {
                                            #region fill only the vacant services options

                                            if (dsVacancy.Tables[0].Rows[iRow]["iVacancy"].ToString() == "1")
                                                webBrowser1.Document.InvokeScript("AddOption", new[] { eDDL.Id, dsVacancy.Tables[0].Rows[iRow]["sName"].ToString(), dsVacancy.Tables[0].Rows[iRow]["iWorkerId"].ToString() });

                                            #endregion
                                        }

                                        //Sign the selected service to the list
                                        sId = eActivity.iWorkerId.ToString();
                                        eDDL.SetAttribute("value", sId);
                                        if (eDDL.GetAttribute("value") == "")
                                            sId = "0";
                                        eDDL.SetAttribute("name", sId);
                                    }

                                    //Makr all the options to kee updated if the user will choose other option
                                    eDDL = webBrowser1.Document.GetElementById("ddliWorkerId;0");
                                    int iWorkerRow = 0;
                                    while (eDDL != null)
                                    {
                                        eDDL = webBrowser1.Document.GetElementById("ddliWorkerId;" + iWorkerRow.ToString());
                                        if (eDDL != null && iWorkerRow != _iCurrActivityIndex)
                                            eDDL.SetAttribute("name", "NeedFill");
                                        iWorkerRow++;
                                    }
                                }
                                else
                                {
                                    // In the view that is not by room, the worker column lists
                                    // vacant rooms instead. The option value is
                                    // "iActivityItemId;iActivityId". Unlike the staff lists, any
                                    // numeric iVacancy of 1 or more is included.
                                    dsVacancy = GetdsVacancyRooms(_mdb, eActivity.iItemId, eActivity.iAddsLineId, eActivity.iExtraId, eActivity.iIndex, eActivity.iTreatId, eActivity.dtStart, eActivity.dtEnd);

                                    webBrowser1.Document.InvokeScript("DdlClear", new object[] { eDDL.Id });
                                    //Clear the existing valiable options
                                    webBrowser1.Document.InvokeScript("AddOption", new[] { eDDL.Id, _mdb.Translate("select", _Token.eLang), "0" });

                                    for (int iRow = 0; iRow < dsVacancy.Tables[0].Rows.Count; iRow++)
                                    {
                                        #region fill only the vacant services options

                                        if (Convert.ToInt32(dsVacancy.Tables[0].Rows[iRow]["iVacancy"].ToString()) >= 1)
                                            webBrowser1.Document.InvokeScript("AddOption", new[] { eDDL.Id, dsVacancy.Tables[0].Rows[iRow]["sDesc"].ToString(), dsVacancy.Tables[0].Rows[iRow]["iActivityItemId"].ToString() + ";" + dsVacancy.Tables[0].Rows[iRow]["iActivityId"].ToString() });

                                        #endregion
                                    }

                                    //Sign the selected service to the list
                                    sId = eActivity.iActivityItemId + ";" + eActivity.iActivityId;
                                    // If the activity's own room is not among the options, the
                                    // value reads back empty and name becomes "0;0".
                                    eDDL.SetAttribute("value", sId);
                                    if (eDDL.GetAttribute("value") == "")
                                        sId = "0;0";
                                    eDDL.SetAttribute("name", sId);

                                    //Makr all the options to kee updated if the user will choose other option
                                    eDDL = webBrowser1.Document.GetElementById("ddliWorkerId;0");
                                    int iWorkerRow = 0;
                                    while (eDDL != null)
                                    {
                                        eDDL = webBrowser1.Document.GetElementById("ddliWorkerId;" + iWorkerRow.ToString());
                                        if (eDDL != null && iWorkerRow != _iCurrActivityIndex)
                                            eDDL.SetAttribute("name", "NeedFill");
                                        iWorkerRow++;
                                    }
                                }
                            }
                        }
                        catch
                        {
                        }
                        finally
                        {
                            // The Loading window is closed and disposed even when a query or
                            // lookup threw. In that case the list is left as far as it was built.
                            loading.Close();
                            loading.Dispose();
                        }
                    }
                    else
                    {
                        // Name is updated only after ddl_Change, so a later click with the same
                        // value stops at the equality test above.
                        ddl_Change(sId);
                        eDDL.SetAttribute("name", sSelectedWorkerId);
                    }
                }
            }
            else if (sId.IndexOf("ddliActivityId") >= 0 ||
                sId.IndexOf("ddliQty") >= 0 ||
                sId.IndexOf("ddldtDate") >= 0 ||
                sId.IndexOf("ddlTmStart") >= 0 ||
                sId.IndexOf("ddlTmEnd") >= 0 ||
                sId.IndexOf("ddlTreatId") >= 0)
            {
                // These columns use the same name-based protocol as the worker column. "NeedFill"
                // triggers a reload of every list in the row, and otherwise ddl_Change handles the
                // new value.
                eDDL = webBrowser1.Document.GetElementById(sId);
                string sSelected_childIndex = eDDL.GetAttribute("value");
                string sPrev_childIndex = eDDL.GetAttribute("name");

                if (sSelected_childIndex != sPrev_childIndex) //It is not a loading
                {
                    if (sPrev_childIndex.IndexOf("NeedFill") >= 0) //Update only if the options needs to be updated from DB
                    {
                        this.Cursor = new Cursor(Cursor.Current.Handle);
                        Point mousePoint = Cursor.Position;
                        Loading loading = new Loading(_Token, _mdb, mousePoint.X - 5, mousePoint.Y - 5);
                        loading.Show();
                        System.Threading.Thread.Sleep(500);

                        try
                        {
                            #region Load Worker Options
                            bool bOnlyTheCurrentRow = true;

                            // The row's lists are reloaded in this order: activity, date, start,
                            // end, quantity, treatment (limited to this row by the flag), and
                            // finally worker. The row index comes from the id, or is 0 when the id
                            // has no ';' part.
                            Load_ddlActivities(iRowIndex);
                            Load_ddldtDate(iRowIndex);
                            Load_ddlStart(iRowIndex);
                            Load_ddlEnd(iRowIndex);
                            Load_ddliQty(iRowIndex);
                            Load_ddlTreatId(iRowIndex, bOnlyTheCurrentRow);
                            Load_ddliWorkerId(iRowIndex);

                            #endregion
                        }
                        catch
                        {
                        }
                        finally
                        {
                            loading.Close();
                            loading.Dispose();
                        }
                    }
                    else
                    {
                        ddl_Change(sId);
                        eDDL.SetAttribute("name", sSelected_childIndex);
                    }
                }
            }
            else
            {
                // Any other id uses the same prevValue test as eNew_Click.
                if (eDDL.GetAttribute("value") != eDDL.GetAttribute("prevValue"))
                {
                    eDDL.SetAttribute("prevValue", eDDL.GetAttribute("value"));
                    ddl_Change(eDDL.Id);
                }
            }
        }

        /// <summary>
        /// An index of -1 clears every highlighted cell on the board, not just one activity's
        /// cells.
        /// </summary>
        private void ClearBoard()
        {
            ClearBoard(-1);
        }

        /// <summary>
        /// Walks every board cell of the day in steps of _iActvInterval minutes and clears those
        /// whose inline style contains sColorThisOne. With iIndex above -1, only cells whose
        /// "iIndex" attribute equals that index are cleared. Other cells keep their style.
        /// </summary>
        private void ClearBoard(int iIndex)
        {
            HtmlElement eCell;

            if (_eActvBooard_ViewType == eActvBooard_ViewType_t.ByRoom)
            {
                // In the by-room view, the board has one band per activity type. Each band has
                // rw.iQty sub-rows, numbered 0 to iQty-1, so a quantity of 3 means resources 0, 1
                // and 2.
                for (int iRow = 0; iRow < _lstActivityTypes.lst.Count; iRow++)
                {
                    CActivityTypeBase rw = (CActivityTypeBase)_lstActivityTypes[iRow];
                    // Slots run from _dtDate plus the start hour up to, but not including, the end
                    // hour. With 8, 20 and a 30-minute interval, that gives 24 slots, 08:00 to
                    // 19:30.
                    DateTime dtWorkingtime = _dtDate.AddHours(_iWorkingHoursStart);
                    while (dtWorkingtime < _dtDate.AddHours(_iWorkingHoursEnd))
                    {
                        for (int iResource = 0; iResource < Convert.ToInt32(rw.iQty); iResource++)
                        {
                            // Cell ids are "Cell;item;activity;hour;minute;resource" with unpadded
                            // numbers. For example, item 5, activity 12 at 08:00 on resource 0
                            // gives "Cell;5;12;8;0;0".
                            eCell = webBrowser1.Document.GetElementById("Cell;" + rw.iActivityItemId + ";" + rw.iActivityId + ";" + dtWorkingtime.Hour + ";"
                                + dtWorkingtime.Minute + ";" + iResource);

                            string sId = eCell.Id;

                            // Only cells carrying the highlight color are touched. Cells showing
                            // another color keep it.
                            if (eCell.Style != null && eCell.Style.IndexOf(sColorThisOne) > -1)
                            {
                                if (iIndex > -1)
                                {
                                    if (eCell.GetAttribute("iIndex") == iIndex.ToString())
                                    {
                                        // Clearing the style, the iIndex link and the title
                                        // removes both the row color and the activity marking from
                                        // the cell.
                                        eCell.Style = "";
                                        eCell.SetAttribute("iIndex", "");

                                        //When case of activity - it have both row color and activity color
                                        //When we are unscheduling - we want to remove the activity color as well
                                        eCell.SetAttribute("title", "");
                                    }
                                }
                                else
                                {
                                    eCell.Style = "";
                                    eCell.SetAttribute("iIndex", "");

                                    //When case of activity - it have both row color and activity color
                                    //When we are unscheduling - we want to remove the activity color as well
                                    eCell.SetAttribute("title", "");
                                }
                            }
                        }
                        dtWorkingtime = dtWorkingtime.AddMinutes(_iActvInterval);
                    }
                }
            }
            else
            {
                // In the other view, the board has one row per worker. Cells are keyed by
                // _Token.iParentItemId and the worker id.
                for (int iRow = 0; iRow < _dsWorkers.Tables[0].Rows.Count; iRow++)
                {
                    DateTime dtWorkingtime = _dtDate.AddHours(_iWorkingHoursStart);
                    while (dtWorkingtime < _dtDate.AddHours(_iWorkingHoursEnd))
                    {
                        // This loop runs exactly once, for resource 0, because a worker row has a
                        // single sub-row.
                        for (int iResource = 0; iResource < 1; iResource++)
                        {
                            eCell = webBrowser1.Document.GetElementById("Cell;" + _Token.iParentItemId + ";" + _dsWorkers.Tables[0].Rows[iRow]["iWorkerId"] + ";" + dtWorkingtime.Hour + ";"
                                 + dtWorkingtime.Minute + ";" + iResource);

                            // Ids with no matching cell are skipped here. In this view, the title
                            // is not cleared, only the style and iIndex.
                            if (eCell != null && eCell.Style != null && eCell.Style.IndexOf(sColorThisOne) > -1)
                            {
                                if (iIndex > -1)
                                {
                                    if (eCell.GetAttribute("iIndex") == iIndex.ToString())
                                    {
                                        eCell.Style = "";
                                        eCell.SetAttribute("iIndex", "");
                                    }
                                }
                                else
                                {
                                    eCell.Style = "";
                                    eCell.SetAttribute("iIndex", "");
                                }
                            }
                        }
                        dtWorkingtime = dtWorkingtime.AddMinutes(_iActvInterval);
                    }
                }
            }
        }
    }
}
