/*
 * Builds three XML reports from SQL templates: per-order costs and profit, worker shifts grouped
 * by worker or by day, and client counts by language and by status. Each method loads a named
 * template from the CMdb object, fills its "@" placeholders by plain text replacement, splits it
 * on '~' into separate statements and runs only the parts it needs. Rows are written element by
 * element into a new XmlDocument that opens with an XML declaration, the report name and a
 * time-and-date stamp. The finished document is returned as its OuterXml string, and the methods
 * share no state between calls.
 */
using System;

using System.Data;
using System.Xml;
using EldeTro;
using EZdb;
using EZMisc;
using GarbeZa;

namespace MidaLia
{
    public static partial class CStatRpts
    {
        /// <summary>
        /// Produces one Table element per order row of the first RptCosts statement, each holding
        /// one DeptCost per department followed by income, net, owner share, profit and total cost
        /// figures. Department costs come from a merge walk over two more result sets, so all three
        /// must be ordered by ascending iOrderId. Translations and the iLang element use the
        /// token's language.
        /// </summary>
        public static String xmlRptCosts(CInfoToken _Token, bool bHeadOffice, CMdb mdb, Int16 iItemId, String sRptName, DateTime dtStart, DateTime dtEnd, eLang_t eLang, bool bByRoomId, short iSalesSegment)
        {
            System.Data.DataSet dsRoomExtras = null, dsResExtras = null, dsNoLinaExtras = null;
            // Runs before any RptCosts statement is executed; the three datasets it fills by
            // reference are not read again in this method.
            CData.Fill_tmpIncomeDetailed(_Token, bHeadOffice, mdb, iItemId, dtStart, dtEnd, RptIncomeDetailed_ByWhat_e.Income, false, ref dsRoomExtras, ref dsResExtras, ref dsNoLinaExtras);

            String sQuery = mdb.SQLQuery("RptCosts");
            
            // Dates go into the SQL as yyyy-MM-dd text, which does not depend on the current
            // culture.
            sQuery = sQuery.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
            // The end date is moved back one day, so an end just after the last day to report
            // becomes that last day in the query.
            sQuery = sQuery.Replace("@dtEnd", dtEnd.AddDays(-1).ToString("yyyy-MM-dd"));
            sQuery = sQuery.Replace("@iCountryCurrency", _Token.iCountryCurrency.ToString());
            // Exchange rates at array positions 1 and 2 are written as SQL number literals;
            // replacing commas keeps a dot as the decimal separator, so "3,75" becomes "3.75".
            sQuery = sQuery.Replace("@cExchangeRate_1", _Token.aExchangeRates.GetValue(1).ToString().Replace(",", "."));
            sQuery = sQuery.Replace("@cExchangeRate_2", _Token.aExchangeRates.GetValue(2).ToString().Replace(",", "."));
            sQuery = sQuery.Replace("@iItemId", iItemId.ToString());
            sQuery = sQuery.Replace("@bHeadOffice", bHeadOffice ? "1" : "0");
            if(iSalesSegment>0)
            {
                sQuery = sQuery.Replace("/*SalesSegment", "");
                sQuery = sQuery.Replace("SalesSegment*/", "");
                sQuery = sQuery.Replace("@iSalesSegment", iSalesSegment.ToString());
            }

            // The template must contain at least four '~'-separated statements: order rows, extra
            // consumptions, meal counts and meal costs, indexed 0 to 3 below.
            String[] saQuery = sQuery.Split(Convert.ToChar("~"));

            sQuery = saQuery[0];
            DataSet ds = mdb.ds(sQuery);

            // The department list decides both the order of the Dept elements and the order of the
            // DeptCost elements inside every Table, so both stay aligned by position. Fixed ids 0,
            // 1, 5 and 7 come first, then the item's own departments from ExtrasDepartments; an id
            // from the database that repeats a fixed one gets a second entry.
            DataSet dsDepts = new DataSet();
            DataTable dtbDepts = dsDepts.Tables.Add();
            dtbDepts.Columns.Add("iDeptId", typeof(int));
            dtbDepts.Columns.Add("sDesc", typeof(String));
            dtbDepts.Rows.Add(new object[] { 0, mdb.Translate("General", _Token.eLang) });
            dtbDepts.Rows.Add(new object[] { 1, mdb.Translate("Meals", _Token.eLang) });
            dtbDepts.Rows.Add(new object[] { 5, mdb.Translate("spa", _Token.eLang) });
            dtbDepts.Rows.Add(new object[] { 7, mdb.Translate("restaurant", _Token.eLang) });
            sQuery = "select iDeptId, sDesc from ExtrasDepartments where iItemId = @iItemId";
            sQuery = sQuery.Replace("@iItemId", iItemId.ToString());
            DataSet dsDb = mdb.ds(sQuery);
            for (int i = 0; i < dsDb.Tables[0].Rows.Count; ++i)
            {
                dtbDepts.Rows.Add(new object[] { Convert.ToInt32(dsDb.Tables[0].Rows[i][0]), dsDb.Tables[0].Rows[i][1].ToString() });
            }
            // Consumption and meal-count rows are read through a cursor each: the next row index
            // plus the current row, which is null once the set is used up.
            sQuery = saQuery[1];
            DataSet dsAddConsumptions = mdb.ds(sQuery);
            int iAddConsR = 0;
            DataRow dtrAddCons = null;
            sQuery = saQuery[2];
            DataSet dsParams = mdb.ds(sQuery);
            int iParamsC = 0;
            DataRow dtrParam = null;
            // Meal unit costs default to 0 when the fourth statement returns no row for a meal
            // type.
            decimal cBreakFastCost = 0;
            decimal cLunchCost = 0;
            decimal cDinnerCost = 0;          
            dsDb = mdb.ds(saQuery[3]);
            for (int i = 0; i < dsDb.Tables[0].Rows.Count; ++i)
            {
                int iMealType = Convert.ToInt32(dsDb.Tables[0].Rows[i]["iExtraType"]);
                decimal cCost = Convert.ToDecimal(dsDb.Tables[0].Rows[i]["cCost"]);

                // iExtraType 1, 2 and 3 map to breakfast, lunch and dinner; other types are
                // ignored, and for a repeated type the last row read wins.
                switch(iMealType)
                {
                    case 1:
                        cBreakFastCost = cCost;
                        break;
                    case 2:
                        cLunchCost = cCost;
                        break;
                    case 3:
                        cDinnerCost = cCost;
                        break;
                }
            }

            XmlDocument xDoc = new XmlDocument();
            XmlDeclaration xDeclaration = xDoc.CreateXmlDeclaration("1.0", "utf-8", null);
            XmlElement xElSub = null;
            XmlElement xEl;
            XmlText xText;
            // The report name is created here but attached only after the declaration and the root
            // element are in place.
            XmlNode xNewDataSet = xDoc.CreateElement("NewDataSet");
            xEl = xDoc.CreateElement("sRptName");
            xText = xDoc.CreateTextNode(sRptName);
            xDoc.InsertBefore(xDeclaration, xDoc.DocumentElement);
            xDoc.AppendChild(xNewDataSet);
            xEl.AppendChild(xText);
            xNewDataSet.AppendChild(xEl);
            // The stamp is the time followed by the date, each in the current culture's short
            // format.
            xEl = xDoc.CreateElement("dtNow");
            xText = xDoc.CreateTextNode(dt.Now().ToShortTimeString() + " " + dt.Now().ToShortDateString());
            xEl.AppendChild(xText);
            xNewDataSet.AppendChild(xEl);
            xEl = xDoc.CreateElement("iLang");
            xText = xDoc.CreateTextNode(((int)_Token.eLang).ToString());
            xEl.AppendChild(xText);
            xNewDataSet.AppendChild(xEl);

            // One Dept element per department list entry, in list order.
            for (int i = 0; i < dsDepts.Tables[0].Rows.Count; ++i)
            {
                xElSub = (XmlElement)xDoc.CreateNode(XmlNodeType.Element, "Dept", "");
                xNewDataSet.AppendChild(xElSub);
                xEl = xDoc.CreateElement("iDeptId");
                xText = xDoc.CreateTextNode(dsDepts.Tables[0].Rows[i]["iDeptId"].ToString());
                xEl.AppendChild(xText);
                xElSub.AppendChild(xEl);
                xEl = xDoc.CreateElement("sDesc");
                xText = xDoc.CreateTextNode(dsDepts.Tables[0].Rows[i]["sDesc"].ToString());
                xEl.AppendChild(xText);
                xElSub.AppendChild(xEl);
            }

            // Primes the consumption cursor with the first row, so the index now points at the
            // next unread row.
            if(dsAddConsumptions.Tables[0].Rows.Count > 0)
            {
                dtrAddCons = dsAddConsumptions.Tables[0].Rows[iAddConsR++];
            }

            // Primes the meal-count cursor the same way.
            if (dsParams.Tables[0].Rows.Count > 0)
            {
                dtrParam = dsParams.Tables[0].Rows[iParamsC++];
            }

            // All per-order totals are reset on each row; nothing carries over between orders
            // except the two cursors.
            for (int iLines = 0; iLines < ds.Tables[0].Rows.Count; iLines++)
            {
                decimal c = 0;
                decimal cIncome_NV = 0;
                decimal cIncome_NV_t = 0;
                decimal cIncome_NV_C = 0;
                decimal cIncome_NV_CF = 0;
                decimal cIncome_NV_C_t = 0;
                decimal cTotalIncome = 0;
                decimal cTotalIncome_NV = 0;
                decimal cTotalIncome_NoTax = 0;
                decimal cPropertyOwnerP = 0;
                decimal cGross = 0;
                decimal cGrossP = 0;                
                decimal cPropertyOwner = 0;
                decimal cFee = 0;
                decimal cFeeByLina = 0;                
                decimal cFeeByLina2 = 0;
                decimal cClient_Real = 0;
                decimal cClient_Real_NV = 0;
                decimal cClient_Real_DC = 0;  
                decimal cTotalDeptCost = 0;
                int iOverNights = 0;
                String sDateTimeClient = "";

                // The Table element is appended at once and filled below, first with DeptCost
                // children, then with the scalar fields.
                xElSub = (XmlElement)xDoc.CreateNode(XmlNodeType.Element, "Table", "");
                xNewDataSet.AppendChild(xElSub);

                sDateTimeClient = ds.Tables[0].Rows[iLines]["sClientName"].ToString();

                int iOrderId = Convert.ToInt32(ds.Tables[0].Rows[iLines]["iOrderId"]);
                iOverNights = Convert.ToInt32(ds.Tables[0].Rows[iLines]["iOverNights"]);
                // Each amount column is read with Convert.ToDecimal; a null database value throws
                // here, outside the try blocks.
                cIncome_NV = Convert.ToDecimal(ds.Tables[0].Rows[iLines]["cLina_NoCoupons"]);
                cIncome_NV_t = Convert.ToDecimal(ds.Tables[0].Rows[iLines]["cLina_NoCoupons_NoVat"]);
                cIncome_NV_C = Convert.ToDecimal(ds.Tables[0].Rows[iLines]["cExtras_NoCoupons"]);
                cIncome_NV_C_t = Convert.ToDecimal(ds.Tables[0].Rows[iLines]["cExtras_NoCoupons_NoVat"]);
                cClient_Real_NV = Convert.ToDecimal(ds.Tables[0].Rows[iLines]["cLina_CouponsOnly"]);
                cClient_Real_DC = Convert.ToDecimal(ds.Tables[0].Rows[iLines]["cLina_CouponsOnly_NoVat"]);
                cClient_Real = Convert.ToDecimal(ds.Tables[0].Rows[iLines]["cExtras_CouponsOnly"]);
                cIncome_NV_CF = Convert.ToDecimal(ds.Tables[0].Rows[iLines]["cExtras_CouponsOnly_NoVat"]);
                cFee = Convert.ToDecimal(ds.Tables[0].Rows[iLines]["cAgent"]);
                cFeeByLina = Convert.ToDecimal(ds.Tables[0].Rows[iLines]["cAgent_NoVat"]);
                cPropertyOwnerP = Convert.ToDecimal(ds.Tables[0].Rows[iLines]["cPropertyOwnerPercent"]);

                // Gross income is the sum of the four amount columns minus the agent amount; a
                // decimal overflow is caught and gives 0.
                try
                {
                     cTotalIncome = cIncome_NV + cIncome_NV_C + cClient_Real_NV + cClient_Real - cFee;
                }
                catch
                {
                     cTotalIncome = 0;                    
                }

                // The same sum built from the NoVat columns; this figure, not the one above, feeds
                // the net, owner and profit values.
                try
                {
                     cTotalIncome_NV = cIncome_NV_t + cIncome_NV_C_t + cClient_Real_DC + cIncome_NV_CF - cFeeByLina;
                }
                catch
                {
                     cTotalIncome_NV = 0;
                }

                // For each department, c collects that order's cost and is written as one
                // DeptCost, then added to the order's total.
                for (int iDepts = 0; iDepts < dsDepts.Tables[0].Rows.Count; ++iDepts)
                {
                     c = 0;
                     XmlElement xElDept = xDoc.CreateElement("DeptCost");
                    xElSub.AppendChild(xElDept);

                    // Skips consumption rows whose order id is below the current one, since those
                    // orders either had no main row or were already passed.
                    while (dtrAddCons != null && Convert.ToInt32(dtrAddCons["iOrderId"]) < Convert.ToInt32(ds.Tables[0].Rows[iLines]["iOrderId"]))
                    {
                        if (dsAddConsumptions.Tables[0].Rows.Count > iAddConsR)
                        {
                            dtrAddCons = dsAddConsumptions.Tables[0].Rows[iAddConsR++];
                        }
                        else
                        {
                            dtrAddCons = null;
                        }
                    }

                    // A row is used only when both its order id and its iExtraType match the
                    // current order and department. Within an order, consumption rows must follow
                    // the department list's order; a row out of that order, or a second row for
                    // the same order and type, is passed over by the skip loop on a later
                    // department or order.
                    if (dtrAddCons != null && Convert.ToInt32(dtrAddCons["iOrderId"]) == Convert.ToInt32(ds.Tables[0].Rows[iLines]["iOrderId"]) && Convert.ToInt32(dtrAddCons["iExtraType"]) == Convert.ToInt32(dsDepts.Tables[0].Rows[iDepts]["iDeptId"]))
                    {
                        try
                        {
                             // A cost that cannot be converted leaves c at 0, but the cursor still
                             // moves on.
                             c = Convert.ToDecimal(dtrAddCons["cCost"]);
                        }
                        catch
                        {
                        }
                        if (dsAddConsumptions.Tables[0].Rows.Count > iAddConsR)
                        {
                            dtrAddCons = dsAddConsumptions.Tables[0].Rows[iAddConsR++];
                        }
                        else
                        {
                            dtrAddCons = null;
                        }
                    }
                    // Only department id 1 adds meal costs, on top of any consumption cost already
                    // found for it.
                    if (Convert.ToInt32(dsDepts.Tables[0].Rows[iDepts]["iDeptId"]) == 1)
                    {
                        // Advances the meal-count cursor to the current order, in the same way as
                        // the consumption cursor.
                        while (dtrParam != null && Convert.ToInt32(dtrParam["iOrderId"]) < Convert.ToInt32(ds.Tables[0].Rows[iLines]["iOrderId"]))
                        {
                            if (dsParams.Tables[0].Rows.Count > iParamsC)
                            {
                                dtrParam = dsParams.Tables[0].Rows[iParamsC++];
                            }
                            else
                            {
                                dtrParam = null;
                            }
                        }
                        // Meal cost is unit cost times count per meal; with breakfast at 12 for 3
                        // breakfasts and lunch at 20 for 2 lunches, c grows by 36 + 40 = 76. Each
                        // order uses at most one meal-count row.
                        if (dtrParam != null && Convert.ToInt32(dtrParam["iOrderId"]) == Convert.ToInt32(ds.Tables[0].Rows[iLines]["iOrderId"]))
                        {
                            c = c + cBreakFastCost  * Convert.ToInt32(dtrParam["iBreakFast"]);
                            c = c + cLunchCost * Convert.ToInt32(dtrParam["iLunch"]);
                            c = c + cDinnerCost * Convert.ToInt32(dtrParam["iDinner"]);
                            if (dsParams.Tables[0].Rows.Count > iParamsC)
                            {
                                dtrParam = dsParams.Tables[0].Rows[iParamsC++];
                            }
                            else
                            {
                                dtrParam = null;
                            }
                        }                        
                    }
                    // cTotalDeptCost ends up as the sum of all DeptCost values written for this
                    // order.
                    cTotalDeptCost = cTotalDeptCost + c;

                    xEl = xDoc.CreateElement("cCost");
                    xText = xDoc.CreateTextNode(c.ToString());
                    xEl.AppendChild(xText);
                    xElDept.AppendChild(xEl);

                }

                // Net income is the no-VAT income minus all department costs, written out as
                // cNetIncome.
                cTotalIncome_NoTax = cTotalIncome_NV - cTotalDeptCost;

                try
                {
                     // The owner column holds a percentage; at 25 percent of a net of 800 the
                     // owner share is 200.
                     cPropertyOwner = cPropertyOwnerP * cTotalIncome_NoTax / Convert.ToDecimal(100);
                }
                catch
                {
                     cPropertyOwner = 0;
                }

                cGross = cTotalIncome_NoTax - cPropertyOwner;

                // The profit share is a fraction, not a percentage: a gross of 600 on a no-VAT
                // income of 1200 gives 0.5. A zero income throws DivideByZeroException, caught to
                // give 0.
                try
                {
                     cGrossP = cGross / cTotalIncome_NV;
                }
                catch
                {
                     cGrossP = 0;
                }

                // Profit per night; a gross of 600 over 3 nights gives 200, and zero nights is
                // caught to give 0.
                try
                {
                     cFeeByLina2 = cGross / iOverNights;
                }
                catch
                {
                     cFeeByLina2 = 0;
                }

                // Decimal values below are written with the current culture's ToString format,
                // unlike the query literals above.
                xEl = xDoc.CreateElement("iItemId");
                xText = xDoc.CreateTextNode(iItemId.ToString());
                xEl.AppendChild(xText);
                xElSub.AppendChild(xEl);

                xEl = xDoc.CreateElement("iOrderId");
                xText = xDoc.CreateTextNode(iOrderId.ToString());
                xEl.AppendChild(xText);
                xElSub.AppendChild(xEl);

                xEl = xDoc.CreateElement("iOverNights");
                xText = xDoc.CreateTextNode(iOverNights.ToString());
                xEl.AppendChild(xText);
                xElSub.AppendChild(xEl);

                xEl = xDoc.CreateElement("sClientName");
                xText = xDoc.CreateTextNode(sDateTimeClient.ToString());
                xEl.AppendChild(xText);
                xElSub.AppendChild(xEl);

                xEl = xDoc.CreateElement("cTotalIncome");
                xText = xDoc.CreateTextNode(cTotalIncome.ToString());
                xEl.AppendChild(xText);
                xElSub.AppendChild(xEl);

                xEl = xDoc.CreateElement("cTotalIncome_NoVat");
                xText = xDoc.CreateTextNode(cTotalIncome_NV.ToString());
                xEl.AppendChild(xText);
                xElSub.AppendChild(xEl);

                xEl = xDoc.CreateElement("cNetIncome");
                xText = xDoc.CreateTextNode(cTotalIncome_NoTax.ToString());
                xEl.AppendChild(xText);
                xElSub.AppendChild(xEl);

                xEl = xDoc.CreateElement("cPropertyOwner");
                xText = xDoc.CreateTextNode(cPropertyOwner.ToString());
                xEl.AppendChild(xText);
                xElSub.AppendChild(xEl);

                xEl = xDoc.CreateElement("cGrossProfit");
                xText = xDoc.CreateTextNode(cGross.ToString());
                xEl.AppendChild(xText);
                xElSub.AppendChild(xEl);

                xEl = xDoc.CreateElement("cProfitPercent");
                xText = xDoc.CreateTextNode(cGrossP.ToString());
                xEl.AppendChild(xText);
                xElSub.AppendChild(xEl);

                // Carries the per-night profit computed above.
                xEl = xDoc.CreateElement("cLinaProfit");
                xText = xDoc.CreateTextNode(cFeeByLina2.ToString());
                xEl.AppendChild(xText);

                xElSub.AppendChild(xEl);

                // Total cost across departments, the same sum as this Table's DeptCost values.
                xEl = xDoc.CreateElement("cCost");
                xText = xDoc.CreateTextNode(cTotalDeptCost.ToString());
                xEl.AppendChild(xText);
                xElSub.AppendChild(xEl);
            }
            return xDoc.OuterXml;
        }

        /// <summary>
        /// Shorthand for the full overload with worker id 0, so no single worker is selected.
        /// </summary>
        public static String xmlRptWorkersScheduler(bool bHeadOffice, CMdb mdb, Int16 iItemId, String sRptName,
            DateTime dtStart, DateTime dtEnd, eLang_t eLang, bool bGroupByWorker)
        {
            return xmlRptWorkersScheduler(bHeadOffice, mdb, iItemId, sRptName,
            dtStart, dtEnd, eLang, bGroupByWorker, 0);
        }

        /// <summary>
        /// Returns worker shifts either grouped under Attendant elements per worker or under
        /// dtDateNode elements per calendar day. Each shift becomes a Table with start date or
        /// worker details, start and end times, duration in hours and a row-parity flag.
        /// </summary>
        public static String xmlRptWorkersScheduler(bool bHeadOffice, CMdb mdb, Int16 iItemId, String sRptName, 
            DateTime dtStart, DateTime dtEnd, eLang_t eLang, bool bGroupByWorker, Int16 iWorkerId)
        {
            String sQuery = mdb.SQLQuery("WorkerSchedulerBoard");
            // Only statements 3 and 4 of the '~'-separated template are used; the template must
            // have at least five parts.
            String[] sa = sQuery.Split(Convert.ToChar("~"));
            // Starts at -1 so the first row read always opens a new Attendant element.
            Int16 iWorkerId2 = -1;
            // A positive worker id always switches to grouping by worker, even when grouping was
            // not asked for.
            if(!bGroupByWorker)
            {
                if(iWorkerId > 0)
                {
                    bGroupByWorker = true;
                }
            }

            if (bGroupByWorker)
            {
                sQuery = sa[3];
            }
            else
            {
                sQuery = sa[4];
            }
            // Placeholders are replaced only in the chosen statement.
            sQuery = sQuery.Replace("@bHeadOffice", bHeadOffice ? "1" : "0");
            sQuery = sQuery.Replace("@iItemId", iItemId.ToString());
            sQuery = sQuery.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
            // Unlike the costs report, the end date is passed through unchanged.
            sQuery = sQuery.Replace("@dtEnd", dtEnd.AddDays(0).ToString("yyyy-MM-dd"));
            // The original worker id, 0 when none was given, is written before the parameter is
            // reused as a loop variable below.
            sQuery = sQuery.Replace("@iWorkerId", iWorkerId.ToString());
            DataSet ds = mdb.ds(sQuery);
            XmlDocument xDoc = new XmlDocument();
            XmlDeclaration xDeclaration = xDoc.CreateXmlDeclaration("1.0", "utf-8", null);
            XmlElement xEl;
            XmlElement xElSub = null;
            XmlText xText;
            XmlNode xRoot = xDoc.CreateElement("root");            

            xDoc.InsertBefore(xDeclaration, xDoc.DocumentElement);
            xDoc.AppendChild(xRoot);

            xEl = xDoc.CreateElement("sRptName");
            xText = xDoc.CreateTextNode(sRptName);
            xEl.AppendChild(xText);
            xRoot.AppendChild(xEl);

            xEl = xDoc.CreateElement("dtNow");
            xText = xDoc.CreateTextNode(dt.Now().ToShortTimeString() + " " + dt.Now().ToShortDateString());
            xEl.AppendChild(xText);
            xRoot.AppendChild(xEl);

            xEl = xDoc.CreateElement("iLang");
            xText = xDoc.CreateTextNode(((int)eLang).ToString());
            xEl.AppendChild(xText);
            xRoot.AppendChild(xEl);

            xEl = xDoc.CreateElement("iFilter");
            xText = xDoc.CreateTextNode("0");
            xEl.AppendChild(xText);
            xRoot.AppendChild(xEl);

            xEl = xDoc.CreateElement("iFilter2");
            xText = xDoc.CreateTextNode("0");
            xEl.AppendChild(xText);
            xRoot.AppendChild(xEl);

            // Written after the possible switch above, so it shows the grouping actually used.
            xEl = xDoc.CreateElement("bGroupByWorker");
            xText = xDoc.CreateTextNode(bGroupByWorker ? "1" : "0");
            xEl.AppendChild(xText);
            xRoot.AppendChild(xEl);

            if (bGroupByWorker)
            {
                // Rows are read in query order, so each worker's rows must be adjacent; a worker
                // whose rows are split gets more than one Attendant element.
                for (int i = 0; i < ds.Tables[0].Rows.Count; ++i)
                {
                    DataRow dtrWorker = ds.Tables[0].Rows[i];

                    iWorkerId = Convert.ToInt16(dtrWorker["iWorkerId"]);

                    // A new Attendant starts whenever the worker id differs from the previous
                    // row's.
                    if (iWorkerId != iWorkerId2)
                    {
                        xElSub = (XmlElement)xDoc.CreateNode(XmlNodeType.Element, "Attendant", "");
                        xRoot.AppendChild(xElSub);

                        xEl = xDoc.CreateElement("iWorkerId");
                        xText = xDoc.CreateTextNode(iWorkerId.ToString());
                        xEl.AppendChild(xText);
                        xElSub.AppendChild(xEl);

                        xEl = xDoc.CreateElement("sAttendantName");
                        xText = xDoc.CreateTextNode(dtrWorker["sName"].ToString());
                        xEl.AppendChild(xText);
                        xElSub.AppendChild(xEl);

                        iWorkerId2 = iWorkerId;

                    }

                    // Each shift is added under the most recent Attendant element.
                    XmlElement xElTable = (XmlElement)xDoc.CreateNode(XmlNodeType.Element, "Table", "");
                    xElSub.AppendChild(xElTable);

                    xEl = xDoc.CreateElement("dtDate");
                    xText = xDoc.CreateTextNode(Convert.ToDateTime(dtrWorker["dtStart"]).ToShortDateString());
                    xEl.AppendChild(xText);
                    xElTable.AppendChild(xEl);

                    xEl = xDoc.CreateElement("iHourStart");
                    xText = xDoc.CreateTextNode(Convert.ToDateTime(dtrWorker["dtStart"]).ToShortTimeString());
                    xEl.AppendChild(xText);
                    xElTable.AppendChild(xEl);

                    xEl = xDoc.CreateElement("iHourEnd");
                    xText = xDoc.CreateTextNode(Convert.ToDateTime(dtrWorker["dtEnd"]).ToShortTimeString());
                    xEl.AppendChild(xText);
                    xElTable.AppendChild(xEl);

                    // Uses the Hours and Minutes parts of the span, so whole days and seconds are
                    // dropped: 08:00 to 16:45 gives 8 + 45/60 = 8.75.
                    int iHours = (Convert.ToDateTime(dtrWorker["dtEnd"]) - Convert.ToDateTime(dtrWorker["dtStart"])).Hours;
                    int iMinutes = (Convert.ToDateTime(dtrWorker["dtEnd"]) - Convert.ToDateTime(dtrWorker["dtStart"])).Minutes;
                    xEl = xDoc.CreateElement("iDuration");
                    xText = xDoc.CreateTextNode((Convert.ToDecimal(iHours) + Convert.ToDecimal(iMinutes) / 60 ).ToString());
                    xEl.AppendChild(xText);
                    xElTable.AppendChild(xEl);
                    // Parity is taken from the row index over the whole result, not within each
                    // worker, so the first row is always "1".
                    Math.DivRem(i, 2, out int iRemainder);
                    bool bIsEven = iRemainder == 0;
                    xEl = xDoc.CreateElement("bIsEven");
                    xText = xDoc.CreateTextNode(bIsEven ? "1" : "0");
                    xEl.AppendChild(xText);
                    xElTable.AppendChild(xEl);
                }
            }
            else
            {

                // Sorting by the full start time keeps each day's shifts together; the name only
                // orders shifts with equal start times.
                DataView dv = ds.Tables[0].DefaultView;
                dv.Sort = "dtStart, sName";
                DataRowView dCurrentRow;
                // An initial date so the first row starts a new day group unless it falls on
                // exactly that date.
                DateTime dtCurrentDate = Convert.ToDateTime("2001-01-01");

                for (int i=0; i < dv.Count; ++i)
                {
                    dCurrentRow = dv[i];

                    // Formatting to a short date and parsing it back drops the time of day,
                    // leaving the calendar day used for grouping.
                    DateTime dtDateActual = Convert.ToDateTime(Convert.ToDateTime(dCurrentRow["dtStart"]).ToShortDateString());

                    // A new dtDateNode starts each time the day differs from the previous row's.
                    if (dtDateActual != dtCurrentDate)
                    {
                        xElSub = (XmlElement)xDoc.CreateNode(XmlNodeType.Element, "dtDateNode", "");
                        xRoot.AppendChild(xElSub);

                        xEl = xDoc.CreateElement("dtDate");
                        xText = xDoc.CreateTextNode(Convert.ToDateTime(dCurrentRow["dtStart"]).ToShortDateString());
                        xEl.AppendChild(xText);
                        xElSub.AppendChild(xEl);

                        dtCurrentDate = dtDateActual;
                    }

                    // Each shift is added under the current day's element.
                    XmlElement xElTable = (XmlElement)xDoc.CreateNode(XmlNodeType.Element, "Table", "");
                    xElSub.AppendChild(xElTable);

                    xEl = xDoc.CreateElement("iWorkerId");
                    xText = xDoc.CreateTextNode(Convert.ToInt16(dCurrentRow["iWorkerId"]).ToString());
                    xEl.AppendChild(xText);
                    xElTable.AppendChild(xEl);

                    xEl = xDoc.CreateElement("sAttendantName");
                    xText = xDoc.CreateTextNode(dCurrentRow["sName"].ToString());
                    xEl.AppendChild(xText);
                    xElTable.AppendChild(xEl);

                    xEl = xDoc.CreateElement("iHourStart");
                    xText = xDoc.CreateTextNode(Convert.ToDateTime(dCurrentRow["dtStart"]).ToShortTimeString());
                    xEl.AppendChild(xText);
                    xElTable.AppendChild(xEl);

                    xEl = xDoc.CreateElement("iHourEnd");
                    xText = xDoc.CreateTextNode(Convert.ToDateTime(dCurrentRow["dtEnd"]).ToShortTimeString());
                    xEl.AppendChild(xText);
                    xElTable.AppendChild(xEl);

                    // Same duration rule as the grouped branch: only the hour and minute parts of
                    // the span count.
                    int iHours = (Convert.ToDateTime(dCurrentRow["dtEnd"]) - Convert.ToDateTime(dCurrentRow["dtStart"])).Hours;
                    int iMinutes = (Convert.ToDateTime(dCurrentRow["dtEnd"]) - Convert.ToDateTime(dCurrentRow["dtStart"])).Minutes;
                    xEl = xDoc.CreateElement("iDuration");
                    xText = xDoc.CreateTextNode((Convert.ToDecimal(iHours) + Convert.ToDecimal(iMinutes) / 60).ToString());
                    xEl.AppendChild(xText);
                    xElTable.AppendChild(xEl);
                    // Parity again follows the position in the sorted view, across all days.
                    Math.DivRem(i, 2, out int iRemainder);
                    bool bIsEven = iRemainder == 0;
                    xEl = xDoc.CreateElement("bIsEven");
                    xText = xDoc.CreateTextNode(bIsEven ? "1" : "0");
                    xEl.AppendChild(xText);
                    xElTable.AppendChild(xEl);
                }
            }            
            return xDoc.OuterXml;
        }


        /// <summary>
        /// Returns client counts per language, per status and overall as XML under a root element.
        /// Placeholders are replaced before the split, so every statement gets them.
        /// </summary>
        public static String xmlRptClientsSegmentation(bool bHeadOffice, CMdb mdb, Int16 iItemId, String sRptName)
        {
            String sQuery = mdb.SQLQuery("RptClientsSegmentation");
            sQuery = sQuery.Replace("@bHeadOffice", bHeadOffice ? "1" : "0");
            sQuery = sQuery.Replace("@iItemId", iItemId.ToString());
            String[] sa = sQuery.Split(Convert.ToChar("~"));

            // The template needs at least four '~'-separated statements: language counts,
            // statuses, a count for one status and an overall count.
            sQuery = sa[0];
            DataSet ds = mdb.ds(sQuery);
            XmlDocument xDoc = new XmlDocument();
            XmlDeclaration xDeclaration = xDoc.CreateXmlDeclaration("1.0", "utf-8", null);
            XmlElement xEl;
            XmlElement xElSub = null;
            XmlText xText;
            XmlNode xRoot = xDoc.CreateElement("root");
            Int16 iLang;

            xDoc.InsertBefore(xDeclaration, xDoc.DocumentElement);
            xDoc.AppendChild(xRoot);

            xEl = xDoc.CreateElement("sRptName");
            xText = xDoc.CreateTextNode(sRptName);
            xEl.AppendChild(xText);
            xRoot.AppendChild(xEl);

            xEl = xDoc.CreateElement("dtNow");
            xText = xDoc.CreateTextNode(dt.Now().ToShortTimeString() + " " + dt.Now().ToShortDateString());
            xEl.AppendChild(xText);
            xRoot.AppendChild(xEl);

            xEl = xDoc.CreateElement("iFilter");
            xText = xDoc.CreateTextNode("0");
            xEl.AppendChild(xText);
            xRoot.AppendChild(xEl);

            xEl = xDoc.CreateElement("iFilter2");
            xText = xDoc.CreateTextNode("0");
            xEl.AppendChild(xText);
            xRoot.AppendChild(xEl);

            // One Lang element per row of the first statement, holding its language id and client
            // count.
            for (int i = 0; i < ds.Tables[0].Rows.Count; ++i)
            {
                DataRow dtrClients = ds.Tables[0].Rows[i];

                iLang = Convert.ToInt16(dtrClients["iLang"]);

                xElSub = (XmlElement)xDoc.CreateNode(XmlNodeType.Element, "Lang", "");
                xRoot.AppendChild(xElSub);

                xEl = xDoc.CreateElement("iLang");
                xText = xDoc.CreateTextNode(iLang.ToString());
                xEl.AppendChild(xText);
                xElSub.AppendChild(xEl);

                xEl = xDoc.CreateElement("iCount");
                xText = xDoc.CreateTextNode(dtrClients["iCount"].ToString());
                xEl.AppendChild(xText);
                xElSub.AppendChild(xEl);
            }

            // The second statement lists the statuses; the third is run once per status with
            // @iStatus filled in.
            sQuery = sa[1];
            DataSet dsStatuses = mdb.ds(sQuery);

            int iStatusId = 0;
            String sStatus;
            foreach (DataRow dtrStatus in dsStatuses.Tables[0].Rows)
            {
                iStatusId = Convert.ToInt32(dtrStatus["iStatusId"]);
                sStatus = dtrStatus["sDesc"].ToString();
                sQuery = sa[2];
                // The template from sa[2] is copied for every status, so each pass starts from the
                // unreplaced text.
                sQuery = sQuery.Replace("@iStatus", iStatusId.ToString());
                ds = mdb.ds(sQuery);
                // Only the first row's count is used; an empty result throws here.
                DataRow dtrClients = ds.Tables[0].Rows[0];

                xElSub = (XmlElement)xDoc.CreateNode(XmlNodeType.Element, "Table", "");
                xRoot.AppendChild(xElSub);

                xEl = xDoc.CreateElement("iStatusId");
                xText = xDoc.CreateTextNode(iStatusId.ToString());
                xEl.AppendChild(xText);
                xElSub.AppendChild(xEl);

                xEl = xDoc.CreateElement("sDesc");
                xText = xDoc.CreateTextNode(sStatus);
                 xEl.AppendChild(xText);
                xElSub.AppendChild(xEl);

                xEl = xDoc.CreateElement("iCount");
                xText = xDoc.CreateTextNode(dtrClients["iCount"].ToString());
                xEl.AppendChild(xText);
                xElSub.AppendChild(xEl);
            }

            // The fourth statement gives the overall count, also read from its first row.
            sQuery = sa[3];
            ds = mdb.ds(sQuery);
            DataRow dtrClients2 = ds.Tables[0].Rows[0];

            // Appended last as a Table with status id 0 and an empty description, after all
            // per-status Table elements.
            xElSub = (XmlElement)xDoc.CreateNode(XmlNodeType.Element, "Table", "");
            xRoot.AppendChild(xElSub);

            xEl = xDoc.CreateElement("iStatusId");
            xText = xDoc.CreateTextNode("0");
            xEl.AppendChild(xText);
            xElSub.AppendChild(xEl);

            xEl = xDoc.CreateElement("sDesc");
            xText = xDoc.CreateTextNode("");
            xEl.AppendChild(xText);
            xElSub.AppendChild(xEl);

            xEl = xDoc.CreateElement("iCount");
            xText = xDoc.CreateTextNode(dtrClients2["iCount"].ToString());
            xEl.AppendChild(xText);
            xElSub.AppendChild(xEl);
            

            return xDoc.OuterXml;
        }


    }
}
