/*
 * Builds an empty time-slot board for one activity item and shows it as HTML in the form's
 * embedded browser. It reads the activity types linked to the current item and extra, sometimes
 * with an added guest-room row, and for the by-attendant view also reads the item's active
 * workers. It then builds an XML document with date fields, the slot and full-hour lists, and one
 * Activity row per type or worker whose cells carry only hour and minute values. That XML is run
 * through an XSL stylesheet, and the output is patched and written into the page's "Content"
 * element. The method reads form state such as _lstActivities, _mdb, _Token, _dtDate,
 * _iActvInterval and _eActvBooard_ViewType, and replaces _lstActivityTypes and, in the
 * by-attendant view, _dsWorkers.
 */
using System;
using System.Data;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Xsl;

using EldeTro;
using CalvoNix;

namespace GarbeZa.Forms
{
    public partial class ActivityTiming : Form
    {
        /// <summary>
        /// Slots run from dtStart inclusive to dtEnd exclusive in steps of _iActvInterval minutes,
        /// so _iActvInterval must be positive for the slot loops to end; if dtEnd is not after
        /// dtStart, no slots are produced.
        /// </summary>
        private void LoadEmptyBoard(DateTime dtStart, DateTime dtEnd)
        {
            // Collects the XSLT output, which is patched below and then written into the page.
            StringWriter sw = new StringWriter(new System.Text.StringBuilder());
            try
            {
                // The finally block restores the default cursor on every exit, including the
                // silent return from the outer catch.
                this.Cursor = Cursors.WaitCursor;
                string sSqlStatement, sSqlStatement1;

                // Only active types joined through active links (bStatus = 1) are read; the @
                // names are placeholders that are replaced as text further down, not bound
                // parameters.
                sSqlStatement = @"select 
	T.iItemId as iActivityItemId, T.iActivityId, T.iType, T.iDeptId, T.sDesc, T.iQty, T.iSort
	from ActivitiesTypes as T
	inner join ActivitiesJoinExtras as AJE on AJE.bStatus = 1 and T.iItemId = AJE.iActivityItemId and T.iActivityId = AJE.iActivityId
	where AJE.iExtraItemId = @iExtraItemId
	and AJE.iExtraId = @iExtraId
	and T.bActive = 1";

                sSqlStatement1 = "select iExtraType from ItemExtrasPriceList where iItemId = " +
                   _lstActivities.iItemId.ToString() + " and iExtraId = " + _lstActivities.iExtraId.ToString();

                // When the extra type is 5 and the first activity line has a reservation line id
                // above zero, one extra row is added; lst[0] needs at least one entry, otherwise
                // the exception goes to the outer catch and nothing is shown.
                if (_mdb.ExecuteIntScalar(sSqlStatement1) == 5 && _lstActivities.lst[0].iReservationsLineId > 0)
                {
                    // The extra row gets activity id -1, type 7, department 5, sort 99 and
                    // quantity _iAddsQty; its first column becomes the item id once @iItemId is
                    // replaced below.
                    sSqlStatement += @" UNION select @iItemId, -1, 7 as iType, 5 as iDeptId, '@Guest Room' as sDesc, " + _iAddsQty.ToString() + " as iQty, 99 as iSort ";
                    // Single quotes in the translated label are doubled so the SQL literal stays
                    // closed, for example it's becomes it''s; a null translation gives an empty
                    // label.
                    sSqlStatement = sSqlStatement.Replace("@Guest Room", (_mdb.Translate("Guest Room", _Token.eLang) ?? string.Empty).Replace("'", "''"));
                }


                // ORDER BY is appended after the optional UNION so the sort applies to the
                // combined result.
                sSqlStatement += @" ORDER BY T.iItemId, T.iSort";
                // This replacement must come after the UNION text is appended, because that text
                // also uses @iItemId.
                sSqlStatement = sSqlStatement.Replace("@iItemId", _lstActivities.iItemId.ToString());
                sSqlStatement = sSqlStatement.Replace("@iExtraItemId", _lstActivities.iItemId.ToString());
                sSqlStatement = sSqlStatement.Replace("@iExtraId", _lstActivities.iExtraId.ToString());



                // Each row is converted with Convert.ToInt16, which throws on DBNull or on values
                // outside -32768..32767; either case ends the whole method through the outer
                // catch.
                DataSet ds = _mdb.ds(sSqlStatement);
                // The list is rebuilt on every call and keeps the DataSet it was filled from.
                _lstActivityTypes = new CActivityTypesList();
                _lstActivityTypes.ds = ds;
                CActivityTypeBase oActivityType;
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    oActivityType = new CActivityTypeBase();

                    oActivityType.iActivityId = System.Convert.ToInt16(dr["iActivityId"]);
                    oActivityType.iActivityItemId = System.Convert.ToInt16(dr["iActivityItemId"]);
                    oActivityType.iActivityType = System.Convert.ToInt16(dr["iType"]);
                    oActivityType.iDeptId = System.Convert.ToInt16(dr["iDeptId"]);
                    oActivityType.sDesc = System.Convert.ToString(dr["sDesc"]);
                    oActivityType.iQty = System.Convert.ToInt16(dr["iQty"]);
                    oActivityType.iSort = System.Convert.ToInt16(dr["iSort"]);

                    // Entries are keyed by the pair (activity item id, activity id), so the
                    // guest-room row has the key (item id, -1).
                    _lstActivityTypes.Add(new COrderKey(oActivityType.iActivityItemId, oActivityType.iActivityId), oActivityType);

                }


                // Workers are loaded only for the by-attendant view; the query gives every worker
                // iVacancy and bIsWorking set to 1.
                if (_eActvBooard_ViewType == RalteRia.Data.Types.eActvBooard_ViewType_t.ByAttendant)
                {
                    sSqlStatement = "select iItemId, iWorkerId, sName, 1 as iVacancy, 1 as bIsWorking" +
                                    " from ServiceWorkers where iItemId = @iItemId and bActive = 1 and iWorkerType = 1" +
                                    " Order by sName";

                    sSqlStatement = sSqlStatement.Replace("@iItemId", _lstActivities.iItemId.ToString());
                    _dsWorkers = _mdb.ds(sSqlStatement);
                }

                // The document holds a root with header values, then the Hour slot list, the
                // FullHour list and one Table of rows.
                XmlDocument docXml = new XmlDocument();
                XmlDeclaration xmldecl = docXml.CreateXmlDeclaration("1.0", "utf-8", null);
                XmlElement root = docXml.CreateElement("root");
                docXml.InsertBefore(xmldecl, docXml.DocumentElement);
                docXml.AppendChild(root);

                XmlElement el;
                XmlElement elTable, elRow, elCell, elHour;
                XmlNode text;

                // Header dates come from _dtDate, not dtStart; ToShortDateString uses the current
                // culture's format.
                el = docXml.CreateElement("dtDate");
                text = docXml.CreateTextNode(_dtDate.ToShortDateString());
                el.AppendChild(text);
                root.AppendChild(el);

                el = docXml.CreateElement("iMonth");
                text = docXml.CreateTextNode(_dtDate.Month.ToString());
                el.AppendChild(text);
                root.AppendChild(el);

                el = docXml.CreateElement("iYear");
                text = docXml.CreateTextNode(_dtDate.Year.ToString());
                el.AppendChild(text);
                root.AppendChild(el);

                el = docXml.CreateElement("iDay");
                text = docXml.CreateTextNode(_dtDate.Day.ToString());
                el.AppendChild(text);
                root.AppendChild(el);

                el = docXml.CreateElement("iLang");
                // The language is written as its integer value, while the view type below is
                // written as its enum name.
                text = docXml.CreateTextNode(((int)_Token.eLang).ToString());
                el.AppendChild(text);
                root.AppendChild(el);

                el = docXml.CreateElement("iActvInterval");
                text = docXml.CreateTextNode(_iActvInterval.ToString());
                el.AppendChild(text);
                root.AppendChild(el);

                el = docXml.CreateElement("eActvBooardType");
                text = docXml.CreateTextNode(_eActvBooard_ViewType.ToString());
                el.AppendChild(text);
                root.AppendChild(el);



                // For example, 08:00 to 10:00 with a 30-minute interval gives four Hour elements:
                // 8:0, 8:30, 9:0 and 9:30.
                for (DateTime dtIndex = dtStart; dtIndex < dtEnd; dtIndex = dtIndex.AddMinutes(_iActvInterval))
                {
                    elHour = docXml.CreateElement("Hour");
                    root.AppendChild(elHour);

                    el = docXml.CreateElement("iHour");
                    text = docXml.CreateTextNode(dtIndex.Hour.ToString());
                    el.AppendChild(text);
                    elHour.AppendChild(el);

                    el = docXml.CreateElement("iMinutes");
                    text = docXml.CreateTextNode(dtIndex.Minute.ToString());
                    el.AppendChild(text);
                    elHour.AppendChild(el);

                }


                // Steps one hour from dtStart, so 08:30 to 10:00 gives FullHour 8 and 9, because
                // 09:30 is still before 10:00.
                for (DateTime dtIndex = dtStart; dtIndex < dtEnd; dtIndex = dtIndex.AddHours(1))
                {
                    elHour = docXml.CreateElement("FullHour");
                    root.AppendChild(elHour);

                    el = docXml.CreateElement("iHour");
                    text = docXml.CreateTextNode(dtIndex.Hour.ToString());
                    el.AppendChild(text);
                    elHour.AppendChild(el);
                }

                // The room view writes one Activity row per activity type; every other view writes
                // rows from _dsWorkers.
                if (_eActvBooard_ViewType == RalteRia.Data.Types.eActvBooard_ViewType_t.ByRoom)
                {
                    elTable = docXml.CreateElement("Table");
                    root.AppendChild(elTable);

                    // Starts at -1 and is incremented first, so the first row gets index 0.
                    int index = -1;
                    foreach (CActivityTypeBase oActivityTypeIndex in _lstActivityTypes.lst.Values)
                    {
                        index++;
                        elRow = docXml.CreateElement("Activity");
                        elTable.AppendChild(elRow);

                        el = docXml.CreateElement("iItemId");
                        text = docXml.CreateTextNode(_lstActivities.iItemId.ToString());
                        el.AppendChild(text);
                        elRow.AppendChild(el);

                        //iActivityItemId
                        el = docXml.CreateElement("iActivityItemId");
                        text = docXml.CreateTextNode(oActivityTypeIndex.iActivityItemId.ToString());
                        el.AppendChild(text);
                        elRow.AppendChild(el);

                        //iActivityId
                        el = docXml.CreateElement("iActivityId");
                        text = docXml.CreateTextNode(oActivityTypeIndex.iActivityId.ToString());
                        el.AppendChild(text);
                        elRow.AppendChild(el);

                        //iQty
                        el = docXml.CreateElement("iQty");
                        text = docXml.CreateTextNode(oActivityTypeIndex.iQty.ToString());
                        el.AppendChild(text);
                        elRow.AppendChild(el);

                        //sDesc
                        el = docXml.CreateElement("sDesc");
                        text = docXml.CreateTextNode(oActivityTypeIndex.sDesc.ToString());
                        el.AppendChild(text);
                        elRow.AppendChild(el);

                        //dtStart
                        el = docXml.CreateElement("dtStart");
                        // Every row gets the same dtStart, formatted with the current culture.
                        text = docXml.CreateTextNode(dtStart.ToString());
                        el.AppendChild(text);
                        elRow.AppendChild(el);

                        //bIsEven
                        int remainder;
                        // The remainder alternates the flag: index 0 gives 1, index 1 gives 0,
                        // index 2 gives 1.
                        Math.DivRem(index, 2, out remainder);
                        bool bIsEven = (remainder == 0);
                        el = docXml.CreateElement("bIsEven");
                        text = docXml.CreateTextNode(bIsEven ? "1" : "0");
                        el.AppendChild(text);
                        elRow.AppendChild(el);

                        //bIsWorking
                        el = docXml.CreateElement("bIsWorking");
                        // In the room view every row is marked as working.
                        text = docXml.CreateTextNode("1");
                        el.AppendChild(text);
                        elRow.AppendChild(el);

                        for (int iQtyIndex = 0; iQtyIndex < Convert.ToInt32(oActivityTypeIndex.iQty); iQtyIndex++)
                        {
                            elCell = docXml.CreateElement("QtyLine");
                            elRow.AppendChild(elCell);

                            //iQtyLine
                            el = docXml.CreateElement("iQtyLine");
                            text = docXml.CreateTextNode(iQtyIndex.ToString());
                            el.AppendChild(text);
                            elCell.AppendChild(el);


                            // Each QtyLine repeats the full slot list and carries no booking data,
                            // which is what leaves the board empty.
                            for (DateTime dtIndex = dtStart; dtIndex < dtEnd; dtIndex = dtIndex.AddMinutes(_iActvInterval))
                            {
                                elHour = docXml.CreateElement("Hour");
                                elCell.AppendChild(elHour);

                                el = docXml.CreateElement("iHour");
                                text = docXml.CreateTextNode(dtIndex.Hour.ToString());
                                el.AppendChild(text);
                                elHour.AppendChild(el);

                                el = docXml.CreateElement("iMinutes");
                                text = docXml.CreateTextNode(dtIndex.Minute.ToString());
                                el.AppendChild(text);
                                elHour.AppendChild(el);
                            }

                        }

                    }
                }
                else
                {
                    elTable = docXml.CreateElement("Table");
                    root.AppendChild(elTable);

                    for (int index = 0; index < _dsWorkers.Tables[0].Rows.Count; index++)
                    {

                        DataRow dr = _dsWorkers.Tables[0].Rows[index];
                        elRow = docXml.CreateElement("Activity");
                        elTable.AppendChild(elRow);

                        el = docXml.CreateElement("iItemId");
                        text = docXml.CreateTextNode(dr["iItemId"].ToString());
                        el.AppendChild(text);
                        elRow.AppendChild(el);

                        //iActivityItemId
                        el = docXml.CreateElement("iActivityItemId");
                        // Worker rows reuse the activity field names: iActivityItemId holds the
                        // item id and iActivityId the worker id, so the stylesheet can read both
                        // kinds of row the same way.
                        text = docXml.CreateTextNode(dr["iItemId"].ToString());
                        el.AppendChild(text);
                        elRow.AppendChild(el);

                        //iActivityId
                        el = docXml.CreateElement("iActivityId");
                        text = docXml.CreateTextNode(dr["iWorkerId"].ToString());
                        el.AppendChild(text);
                        elRow.AppendChild(el);

                        //iWorkerId
                        el = docXml.CreateElement("iWorkerId");
                        text = docXml.CreateTextNode(dr["iWorkerId"].ToString());
                        el.AppendChild(text);
                        elRow.AppendChild(el);

                        //iQty
                        el = docXml.CreateElement("iQty");
                        // A worker row has a fixed quantity of 1 and one QtyLine numbered 0.
                        int iQty = 1;
                        text = docXml.CreateTextNode(iQty.ToString());
                        el.AppendChild(text);
                        elRow.AppendChild(el);

                        //sDesc
                        el = docXml.CreateElement("sDesc");
                        text = docXml.CreateTextNode(dr["sName"].ToString());
                        el.AppendChild(text);
                        elRow.AppendChild(el);

                        //dtStart
                        el = docXml.CreateElement("dtStart");
                        text = docXml.CreateTextNode(dtStart.ToString());
                        el.AppendChild(text);
                        elRow.AppendChild(el);

                        //bIsEven
                        int remainder;
                        Math.DivRem(index, 2, out remainder);
                        bool bIsEven = (remainder == 0);
                        el = docXml.CreateElement("bIsEven");
                        text = docXml.CreateTextNode(bIsEven ? "1" : "0");
                        el.AppendChild(text);
                        elRow.AppendChild(el);

                        //bIsWorking

                        el = docXml.CreateElement("bIsWorking");
                        // The worker query sets bIsWorking to 1, so this writes "1" for rows it
                        // loaded.
                        text = docXml.CreateTextNode((System.Convert.ToBoolean(dr["bIsWorking"])) ? "1" : "0");
                        el.AppendChild(text);
                        elRow.AppendChild(el);




                        elCell = docXml.CreateElement("QtyLine");
                        elRow.AppendChild(elCell);

                        //iQtyLine
                        el = docXml.CreateElement("iQtyLine");
                        text = docXml.CreateTextNode("0");
                        el.AppendChild(text);
                        elCell.AppendChild(el);


                        for (DateTime dtIndex = dtStart; dtIndex < dtEnd; dtIndex = dtIndex.AddMinutes(_iActvInterval))
                        {
                            elHour = docXml.CreateElement("Hour");
                            elCell.AppendChild(elHour);

                            el = docXml.CreateElement("iHour");
                            text = docXml.CreateTextNode(dtIndex.Hour.ToString());
                            el.AppendChild(text);
                            elHour.AppendChild(el);

                            el = docXml.CreateElement("iMinutes");
                            text = docXml.CreateTextNode(dtIndex.Minute.ToString());
                            el.AppendChild(text);
                            elHour.AppendChild(el);
                        }
                    }
                }

                // The serialized text is kept so the error log can include the full input of a
                // failed transform.
                string sXml = docXml.OuterXml;
                XmlDataDocument xmldoc = new XmlDataDocument();
                xmldoc.LoadXml(sXml);

                var xslt = new XslCompiledTransform();
                // XslFactory resolves the stylesheet path for the current language.
                xslt.Load(XslFactory.XmlXslPath(_Token, _mdb, _Token.eLang, @"Activities_OneActivity.xsl"));

                try
                {
                    // A failed transform is logged with the whole XML, and the method then goes on
                    // with whatever the writer holds, which may be nothing.
                    xslt.Transform(docXml, null, sw);
                }
                catch (Exception x10)
                {
                    CLogger.LogErr("ActivitiesBoard.Loadboard: sXml=" + sXml, x10);
                }
                System.Text.StringBuilder sb = sw.GetStringBuilder();
                // Relative image paths get the configured image directory, and the handler names
                // are prefixed so page script calls reach window.external, the host object a
                // WebBrowser exposes to script.
                sb.Replace("Images/", _Token.sImagesDir);
                sb.Replace("bt_Click", "window.external.bt_Click");
                sb.Replace("Cell_Click", "window.external.Cell_Click");
                sb.Replace("ddl_Change(this.id)", "window.external.ddl_Change(this.id)");


                string sReplace;
                sReplace = sb.ToString();

                // If the browser document is not loaded or has no element with id "Content", the
                // exception goes to the outer catch.
                webBrowser1.Document.GetElementById("Content").InnerHtml = sReplace;
            }
            catch
            {
                // Any failure ends the method without a message; when it happens before the
                // assignment above, the page keeps its previous content.
                return;
            }
            finally
            {
                // Runs after both a normal finish and the early return.
                this.Cursor = Cursors.Default;
            }
        }


    }

}
