/*
 * Builds the XML data document behind a property-owner income report and returns it as a string. A
 * root "NewDataSet" element receives header values, then rows from SQL text that is loaded by
 * name, split on '~', and filled in by placeholder replacement. The caller's bMonthly flag picks
 * one of two income paths. The detailed path emits reservation-line "Table" rows and "ExtrasList"
 * rows as the query returns them. The monthly path works out per-row owner share, management fee,
 * report window, local amount and a paid-by-client flag, and filters extras by date and paid
 * state. Both paths then add expense and room-maintenance rows, filtered the same way.
 */
using System;
using System.Linq;
using System.Data;
using System.Xml;
using System.Data.SqlClient;
using System.Collections;
using System.Resources;
using EldeTro;
using EZdb;
using EZMisc;
using GalvaRix.Reports;
using GarbeZa;

namespace MidaLia
{
    public static partial class CStatRpts
    {
        /// <summary>
        /// Returns the whole report as one XML string, with no intermediate files. bMonthly picks
        /// the income path. iPropertyOwnerId above zero narrows the monthly income, extras, expense
        /// and maintenance queries to that owner. dtEnd is treated as exclusive in the income
        /// queries, which receive dtEnd minus one day. Parameters are read through _Token and mdb,
        /// but most item-specific queries take iItemId, while the two per-item settings further
        /// down are read for _Token.iItemId.
        /// </summary>
        public static string xmlIncome_Detailed_PropertyOwner(CInfoToken _Token, bool bHeadOffice, CMdb mdb, bool bMonthly, short iItemId, string sRptName, DateTime dtStart, DateTime dtEnd, eLang_t eLang, int iPropertyOwnerId)
        {
            string sSQL_Statment;
            string[] sLangStat;
            DataSet ds;
            string sValue;

            // Stays false when the parameter is missing or its lookup throws, so the detailed path
            // keeps its VAT-inclusive columns by default.
            bool bRptsWithNoVat = false;
            try
            {
                // The setting counts as on only when its text equals Boolean.TrueString ("True").
                // Any other value, such as "1", leaves it off.
                bRptsWithNoVat = mdb.GetParam("bRptsWithNoVat") == true.ToString();
            }
            catch
            {
            }
            #region variables
            // These accumulators are reset per row inside the monthly loop, and
            // cPropertyOwnerPercent is reused later for each extras row, so their starting values
            // only matter before the first row.
            decimal cLina_NoCouponsOnlyPerRoom = 0, cPropertyOwnerPercent= 0, cPropOwner = 0,
                cManagementFee= 0, cValueFiled;
            DateTime dtCurStart, dtCurEnd;
            Int16 iMonthIndex = 0;
            DateTime dtValue;
            DataRow dr;
            bool bPaid;
            // Finds the current culture's decimal separator by formatting 3.5 with "N2" and taking
            // the second character. In a culture using a comma, "3,50" yields ",". Decimal text
            // from the database then has '.' replaced with it before parsing or output.
            string csDec = (Convert.ToDecimal(7) / Convert.ToDecimal(2)).ToString("N2").Substring(1, 1);

            // When this item setting is "1", the monthly report windows are aligned to the first
            // day of the month and clipped to dtEnd.
            bool bMnthlyPay_CoordinatePayments = mdb.GetParam(_Token.iItemId, "MnthlyPay_CoordinatePayments") == "1";

            #region Check if The Report Field Change To Fixed
            // The default is the owner amount. Item setting "1" switches to the line amount, and
            // the monthly query receives the choice as @eFixedFieldLina.
            eFixedField_t eFixedField = eFixedField_t.PropOwner_Amount;
            if (mdb.GetParam(_Token.iItemId, "iPropMng_FixedAmountType") == "1")
                eFixedField = eFixedField_t.Lina_amount;
            #endregion

            #endregion

            #region init Xml
            // The document gets an XML declaration and a single root, and every later element is
            // appended under that root in output order.
            XmlDocument xmlDoc = new XmlDocument();
            XmlDeclaration xmldecl;
            xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);
            XmlElement ele, root, CheckTable = null;
            XmlText text;
            root = xmlDoc.CreateElement("NewDataSet");
            xmlDoc.InsertBefore(xmldecl, xmlDoc.DocumentElement);
            xmlDoc.AppendChild(root);

            ele = xmlDoc.CreateElement("sRptName");
            text = xmlDoc.CreateTextNode(sRptName);
            ele.AppendChild(text);
            root.AppendChild(ele);

            ele = xmlDoc.CreateElement("dtNow");
            // The generation time and date use the current culture's short formats, so the text
            // varies by server culture.
            text = xmlDoc.CreateTextNode(dt.Now().ToShortTimeString() + " " + dt.Now().ToShortDateString());
            ele.AppendChild(text);
            root.AppendChild(ele);

            ele = xmlDoc.CreateElement("iLang");
            text = xmlDoc.CreateTextNode(((int)eLang).ToString());
            ele.AppendChild(text);
            root.AppendChild(ele);

            ele = xmlDoc.CreateElement("bHeadOffice");
            text = xmlDoc.CreateTextNode(bHeadOffice ? "1" : "0");
            ele.AppendChild(text);
            root.AppendChild(ele);

            // Only indexes 1 and 2 of the token's exchange-rate array are written here. The same
            // two rates are substituted into every income query below.
            ele = xmlDoc.CreateElement("cExchangeRate_1");
            text = xmlDoc.CreateTextNode((Convert.ToDecimal(_Token.aExchangeRates.GetValue(1))).ToString());
            ele.AppendChild(text);
            root.AppendChild(ele);
            ele = xmlDoc.CreateElement("cExchangeRate_2");
            text = xmlDoc.CreateTextNode((Convert.ToDecimal(_Token.aExchangeRates.GetValue(2))).ToString());
            ele.AppendChild(text);
            root.AppendChild(ele);

            // This ie Key to take the correct system setup
            ele = xmlDoc.CreateElement("sdtKey");
            text = xmlDoc.CreateTextNode(dtStart.ToString("yyMMdd"));
            ele.AppendChild(text);
            root.AppendChild(ele);

            #endregion

            #region bMonthly

            // The detailed path returns rows as the query gives them. The monthly path computes
            // extra fields for each row.
            if (!bMonthly)
            {
                // Column updates and the temporary income table must both be filled before the
                // query below reads from that table. The call order matters here.
                UpdOrdes_CalcColumns(_Token, bHeadOffice, mdb, iItemId);
                #region iItemChartID == 0 - Detailed

                // Filling the Table before the Select from it
                System.Data.DataSet dsRoomExtras = null, dsResExtras = null, dsNoLinaExtras = null;
                // Fills the temporary income data by reservation line. The three datasets passed
                // by reference are not read again in this method.
                CData.Fill_tmpIncomeDetailed(_Token, bHeadOffice, mdb, iItemId, dtStart, dtEnd, RptIncomeDetailed_ByWhat_e.ByReservationLine, false, ref dsRoomExtras, ref dsResExtras, ref dsNoLinaExtras);
                sSQL_Statment = mdb.SQLQuery( "Income_Detailed");
                // The named SQL resource holds several statements separated by '~'. Each path
                // picks its own segments by index, so reordering the stored text changes which
                // query runs.
                sLangStat = sSQL_Statment.Split('~');
                sSQL_Statment = sLangStat[15];
                // The end bound is inclusive in SQL, so passing dtEnd minus one day makes the
                // range end the day before dtEnd.
                sSQL_Statment = sSQL_Statment.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
                sSQL_Statment = sSQL_Statment.Replace("@dtEnd", dtEnd.AddDays(-1).ToString("yyyy-MM-dd"));
                sSQL_Statment = sSQL_Statment.Replace("@iCountryCurrency", _Token.iCountryCurrency.ToString());

                // Any comma in the rate's text is turned into a dot so the number stays a valid
                // SQL literal whatever the server culture.
                sSQL_Statment = sSQL_Statment.Replace("@cExchangeRate_1", _Token.aExchangeRates.GetValue(1).ToString().Replace(",", "."));
                sSQL_Statment = sSQL_Statment.Replace("@cExchangeRate_2", _Token.aExchangeRates.GetValue(2).ToString().Replace(",", "."));
                // String Replace changes every "WHERE" in the segment, so each WHERE clause in the
                // statement gains the sub-item condition.
                sSQL_Statment = sSQL_Statment.Replace("WHERE", "WHERE T.iSubItemId > 0 and ");
                #region bRptsWithNoVat
                if (bRptsWithNoVat)
                {
                    // The foreign-currency column name begins with "T.cLina_NoCoupons". It is
                    // first parked as T.TEMPO so the next replace does not turn it into a broken
                    // name. It is then restored and mapped to its own _NoVat column.
                    sSQL_Statment = sSQL_Statment.Replace("T.cLina_NoCoupons_ForiegnCurrency", "T.TEMPO");
                    sSQL_Statment = sSQL_Statment.Replace("T.cLina_NoCoupons", "T.cLina_NoCoupons_NoVat");
                    sSQL_Statment = sSQL_Statment.Replace("T.cExtras_NoCoupons", "T.cExtras_NoCoupons_NoVat");
                    sSQL_Statment = sSQL_Statment.Replace("T.cLina_CouponsOnly", "T.cLina_CouponsOnly_NoVat");
                    sSQL_Statment = sSQL_Statment.Replace("T.cExtras_CouponsOnly", "T.cExtras_CouponsOnly_NoVat");
                    sSQL_Statment = sSQL_Statment.Replace("T.cExtras_PropertyOwner", "T.cExtras_PropertyOwner_NoVat");
                    sSQL_Statment = sSQL_Statment.Replace("T.TEMPO", "T.cLina_NoCoupons_ForiegnCurrency");
                    sSQL_Statment = sSQL_Statment.Replace("T.cLina_NoCoupons_ForiegnCurrency", "T.cLina_NoCoupons_ForiegnCurrency_NoVat");
                }
                #endregion
                // Two empty name columns are added after the query so the row loop can fill them
                // and the column loop emits them as elements.
                ds = mdb.ds(sSQL_Statment);
                ds.Tables[0].Columns.Add("sClientName", typeof(string));
                ds.Tables[0].Columns.Add("sAgentName", typeof(string));

                int iAgentId = 0;
                if (ds.Tables[0].Rows.Count > 0)
                {
                    // Each result row becomes one "Table" element whose iLineIndex is its position
                    // in the dataset.
                    for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                    {
                        // Client names come from the parent item of iItemId, not from iItemId
                        // itself.
                        ds.Tables[0].Rows[i]["sClientName"] = mdb.sClientName(_Token.GetItem(iItemId).iParentItemId, Convert.ToInt32(ds.Tables[0].Rows[i]["iClientId"]));
                        // The agent's own client id is looked up in Agents. A result of zero or
                        // less leaves sAgentName empty, since the column is left null.
                        sSQL_Statment = string.Format("select iClientId from Agents where iItemId = {0} and iAgentId = {1}", _Token.GetItem(iItemId).iParentItemId, Convert.ToInt32(ds.Tables[0].Rows[i]["iAgentId"]));
                        iAgentId = mdb.ExecuteIntScalar(sSQL_Statment);
                        if (iAgentId > 0)
                            ds.Tables[0].Rows[i]["sAgentName"] = mdb.sClientName(_Token.GetItem(iItemId).iParentItemId, iAgentId);
                        CheckTable = xmlDoc.CreateElement("Table");
                        root.AppendChild(CheckTable);

                        ele = xmlDoc.CreateElement("iLineIndex");
                        text = xmlDoc.CreateTextNode(i.ToString());
                        ele.AppendChild(text);
                        CheckTable.AppendChild(ele);
                        for (int j = 0; j < ds.Tables[0].Columns.Count; j++)
                        {
                            // Every DateTime column also gets an "i"-prefixed element holding
                            // whole days since 2001-01-01. A value 10 days after that date emits
                            // 10.
                            if (ds.Tables[0].Columns[j].DataType == typeof(DateTime))
                            {
                                ele = xmlDoc.CreateElement("i" + ds.Tables[0].Columns[j].ColumnName);
                                TimeSpan ts = Convert.ToDateTime(ds.Tables[0].Rows[i][j]) - Convert.ToDateTime("2001-01-01");
                                text = xmlDoc.CreateTextNode(ts.Days.ToString());
                                ele.AppendChild(text);
                                CheckTable.AppendChild(ele);
                            }
                            ele = xmlDoc.CreateElement(ds.Tables[0].Columns[j].ColumnName);
                            if (ds.Tables[0].Columns[j].DataType == typeof(decimal))
                            {
                                Convert.ToDecimal(ds.Tables[0].Rows[i][j].ToString());
                                // Decimal text has any '.' replaced by the culture's separator
                                // before it goes into the element.
                                text = xmlDoc.CreateTextNode(ds.Tables[0].Rows[i][j].ToString().Replace(".", csDec));
                            }
                            else
                            {
                                text = xmlDoc.CreateTextNode(ds.Tables[0].Rows[i][j].ToString());
                            }
                            ele.AppendChild(text);
                            CheckTable.AppendChild(ele);
                        }
                    }
                }
                #endregion

                #region Extras

                // The detailed extras use their own segment with the same date, currency and rate
                // placeholders, plus the head-office flag and item id.
                sSQL_Statment = sLangStat[20];
                sSQL_Statment = sSQL_Statment.Replace("@bHeadOffice", bHeadOffice ? "1" : "0");
                sSQL_Statment = sSQL_Statment.Replace("@iItemId", iItemId.ToString());
                sSQL_Statment = sSQL_Statment.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
                sSQL_Statment = sSQL_Statment.Replace("@dtEnd", dtEnd.AddDays(-1).ToString("yyyy-MM-dd"));
                sSQL_Statment = sSQL_Statment.Replace("@iCountryCurrency", _Token.iCountryCurrency.ToString());

                sSQL_Statment = sSQL_Statment.Replace("@cExchangeRate_1", _Token.aExchangeRates.GetValue(1).ToString().Replace(",", "."));
                sSQL_Statment = sSQL_Statment.Replace("@cExchangeRate_2", _Token.aExchangeRates.GetValue(2).ToString().Replace(",", "."));

                ds = mdb.ds(sSQL_Statment);


                // The row count is written before the rows, so a count of 0 produces no
                // "ExtrasList" elements.
                ele = xmlDoc.CreateElement("iExtrasList");
                text = xmlDoc.CreateTextNode(ds.Tables[0].Rows.Count.ToString());
                ele.AppendChild(text);
                root.AppendChild(ele);

                if (ds.Tables[0].Rows.Count > 0)
                {
                    for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                    {
                        // Extras rows are copied column by column, with decimal separators
                        // adjusted. No date-number elements are added here.
                        CheckTable = xmlDoc.CreateElement("ExtrasList");
                        root.AppendChild(CheckTable);

                        ele = xmlDoc.CreateElement("iLineIndex");
                        text = xmlDoc.CreateTextNode(i.ToString());
                        ele.AppendChild(text);
                        CheckTable.AppendChild(ele);
                        for (int j = 0; j < ds.Tables[0].Columns.Count; j++)
                        {
                            ele = xmlDoc.CreateElement(ds.Tables[0].Columns[j].ColumnName);
                            if (ds.Tables[0].Columns[j].DataType == typeof(decimal))
                                text = xmlDoc.CreateTextNode(ds.Tables[0].Rows[i][j].ToString().Replace(".", csDec));
                            else
                                text = xmlDoc.CreateTextNode(ds.Tables[0].Rows[i][j].ToString());
                            ele.AppendChild(text);
                            CheckTable.AppendChild(ele);
                        }
                    }
                }
                #endregion

            }
            #endregion
            #region MonthlyRep
            else
            {
                #region iItemChartID == 0 - Detailed

                // The monthly path does not fill the temporary table first. Its segment selects
                // straight from the source data.
                sSQL_Statment = (mdb.SQLQuery( "Income_Detailed"));

                sLangStat = sSQL_Statment.Split('~');
                sSQL_Statment = sLangStat[21];

                sSQL_Statment = sSQL_Statment.Replace("@iItemId", iItemId.ToString());
                sSQL_Statment = sSQL_Statment.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
                sSQL_Statment = sSQL_Statment.Replace("@dtEnd", dtEnd.AddDays(-1).ToString("yyyy-MM-dd"));
                sSQL_Statment = sSQL_Statment.Replace("@iCountryCurrency", _Token.iCountryCurrency.ToString());

                sSQL_Statment = sSQL_Statment.Replace("@cExchangeRate_1", _Token.aExchangeRates.GetValue(1).ToString().Replace(",", "."));
                sSQL_Statment = sSQL_Statment.Replace("@cExchangeRate_2", _Token.aExchangeRates.GetValue(2).ToString().Replace(",", "."));
                // The invoice mode is fixed to off for every monthly query in this method.
                sSQL_Statment = sSQL_Statment.Replace("@bByInvoices", "0");


                // set fixed field
                sSQL_Statment = sSQL_Statment.Replace("@eFixedFieldLina", eFixedField == eFixedField_t.Lina_amount ? "1" : "0");

                // annual?
                bool bAnnual = dtStart.AddYears(1) == dtEnd;
                // A period counts as annual only when dtEnd is exactly one year after dtStart.
                // That flag also changes how report windows are built below.
                sSQL_Statment = sSQL_Statment.Replace("@bAnnual", bAnnual ? "1" : "0");

                // Narrows the result to one owner when an id is given. Zero or less keeps all
                // owners.
                if (iPropertyOwnerId > 0)
                {
                    sSQL_Statment = sSQL_Statment.Replace("WHERE", "WHERE J3_POwner.iLeftId = " + iPropertyOwnerId + " and ");
                }


                // Each monthly row is one reservation line for one month offset, identified by
                // iReservationLineId and iMonthIndex.
                ds = mdb.ds(sSQL_Statment);

                #region Management Fee
                // We Have to understand the months for the Managemant Fee
                Int16 iEnter;
                // These two lists are kept in parallel and form (room, calendar month) pairs that
                // have already been charged a management fee. They are shared across all rows of
                // this query.
                ArrayList alEnter = new ArrayList();
                ArrayList alMonth = new ArrayList();
                #endregion

                Int16 iCurrency;
                decimal cExchangeRate_1, cExchangeRate_2, cLina_NoCoupons_ForiegnCurrency, cLina_CouponsOnly, cAgent, cRexchangeRate;

                // With no rows, no "Table" elements are emitted, but extras, expenses and
                // maintenance still follow.
                if (ds.Tables[0].Rows.Count > 0)
                {
                    for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                    {
                        #region Init
                        // Resets the values taken from columns, so a row that lacks a column or
                        // fails to parse one falls back to zero or 2001-01-01 rather than the
                        // previous row's value.
                        iEnter = 0;
                        iMonthIndex = -1;

                        cLina_NoCouponsOnlyPerRoom =
                                cManagementFee = 0;
                        cPropertyOwnerPercent = 0;
                        dtCurStart = dtCurEnd = Convert.ToDateTime("2001-01-01");// Start and end
                        #endregion
                        CheckTable = xmlDoc.CreateElement("Table");
                        root.AppendChild(CheckTable);

                        ele = xmlDoc.CreateElement("iLineIndex");
                        text = xmlDoc.CreateTextNode(i.ToString());
                        ele.AppendChild(text);
                        CheckTable.AppendChild(ele);
                        decimal dPaid;
                        dPaid = 0;
                        // A payment query runs per row, keyed by reservation line and month index.
                        // A failed or null result leaves dPaid at 0.
                        sSQL_Statment = sLangStat[25];
                        sSQL_Statment = sSQL_Statment.Replace("@bByInvoices", "0");


                        sSQL_Statment = sSQL_Statment.Replace("@iInvoiceItemId", _Token.iInvoiceItemId.ToString());

                        sSQL_Statment = sSQL_Statment.Replace("@iCountryCurrency", _Token.iCountryCurrency.ToString());
                        sSQL_Statment = sSQL_Statment.Replace("@iReservationsLineId", (ds.Tables[0].Rows[i]["iReservationLineId"]).ToString());
                        sSQL_Statment = sSQL_Statment.Replace("@iMonthIndex", ds.Tables[0].Rows[i]["iMonthIndex"].ToString());
                        try
                        {
                            dPaid = Convert.ToDecimal(mdb.ExecuteScaler(sSQL_Statment));
                        }
                        catch
                        {
                        }
                        // A positive payment overwrites cPaid_ByClient in the row before the
                        // column loop runs, so the XML shows the looked-up amount.
                        if (dPaid > 0)
                            ds.Tables[0].Rows[i]["cPaid_ByClient"] = dPaid;
                        for (int j = 0; j < ds.Tables[0].Columns.Count; j++)
                        {
                            // The named columns are captured for the calculations after the loop
                            // while every column is still written out. A parse failure keeps the
                            // reset value, except for iRoomId and iMonthIndex, which become 0.
                            switch (ds.Tables[0].Columns[j].ColumnName)
                            {
                                case "cLina_NoCoupons":
                                    {
                                        try
                                        {
                                            sValue = ds.Tables[0].Rows[i][j].ToString();
                                            // Decimal text is converted to the current culture's
                                            // separator so Convert.ToDecimal parses it under that
                                            // culture.
                                            if (csDec != ".")
                                                sValue = sValue.Replace(".", csDec);
                                            cLina_NoCouponsOnlyPerRoom = Convert.ToDecimal(sValue);
                                        }
                                        catch
                                        {
                                        }
                                        break;
                                    }
                                case "cPropertyOwnerPercent":
                                    {
                                        try
                                        {
                                            sValue = ds.Tables[0].Rows[i][j].ToString();
                                            if (csDec != ".")
                                                sValue = sValue.Replace(".", csDec);
                                            cPropertyOwnerPercent = Convert.ToDecimal(sValue);
                                        }
                                        catch
                                        {
                                        }
                                        break;
                                    }
                                case "cManagementFee":
                                    {
                                        try
                                        {
                                            sValue = ds.Tables[0].Rows[i][j].ToString();
                                            if (csDec != ".")
                                                sValue = sValue.Replace(".", csDec);
                                            cManagementFee = Convert.ToDecimal(sValue);
                                        }
                                        catch
                                        {
                                        }
                                        break;
                                    }
                                case "dtStart":
                                    {
                                        try
                                        {
                                            dtCurStart = Convert.ToDateTime(ds.Tables[0].Rows[i][j].ToString());
                                        }
                                        catch
                                        {
                                        }
                                        break;
                                    }
                                case "dtEnd":
                                    {
                                        try
                                        {
                                            dtCurEnd = Convert.ToDateTime(ds.Tables[0].Rows[i][j].ToString());
                                        }
                                        catch
                                        {
                                        }
                                        break;
                                    }
                                // The room id is kept as iEnter to key the management-fee pairs. A
                                // value outside Int16 range or one that fails to parse becomes 0.
                                case "iRoomId":
                                    {
                                        try
                                        {
                                            iEnter = Convert.ToInt16(ds.Tables[0].Rows[i][j].ToString());
                                        }
                                        catch
                                        {
                                            iEnter = 0;
                                        }
                                        break;
                                    }
                                // A month index that fails to parse becomes 0. When the column is
                                // absent, the value stays at -1.
                                case "iMonthIndex":
                                    {
                                        try
                                        {
                                            iMonthIndex = Convert.ToInt16(ds.Tables[0].Rows[i][j].ToString());
                                        }
                                        catch
                                        {
                                            iMonthIndex = 0;
                                        }
                                        break;
                                    }
                            }


                            // As in the detailed path, date columns also get a day count since
                            // 2001-01-01.
                            if (ds.Tables[0].Columns[j].DataType == typeof(DateTime))
                            {
                                ele = xmlDoc.CreateElement("i" + ds.Tables[0].Columns[j].ColumnName);
                                TimeSpan ts = Convert.ToDateTime(ds.Tables[0].Rows[i][j]) - Convert.ToDateTime("2001-01-01");
                                text = xmlDoc.CreateTextNode(ts.Days.ToString());
                                ele.AppendChild(text);
                                CheckTable.AppendChild(ele);
                            }

                            // Exception for Time
                            if (ds.Tables[0].Columns[j].DataType == typeof(DateTime))
                            {
                                // Date columns are written as short date strings. A null or
                                // unparsable value produces an empty element.
                                try
                                {
                                    sValue = Convert.ToDateTime(ds.Tables[0].Rows[i][j].ToString()).ToShortDateString();
                                }
                                catch
                                {
                                    sValue = "";
                                }
                            }
                            else
                                sValue = ds.Tables[0].Rows[i][j].ToString();

                            ele = xmlDoc.CreateElement(ds.Tables[0].Columns[j].ColumnName);
                            text = xmlDoc.CreateTextNode(sValue);
                            ele.AppendChild(text);
                            CheckTable.AppendChild(ele);
                        }

                        #region Property Releted Calcs

                        // The owner share is the line amount times the percent over 100. For
                        // example, 1000 at 30 gives 300.
                        cPropOwner = Convert.ToDecimal(cLina_NoCouponsOnlyPerRoom) *
                            Convert.ToDecimal(cPropertyOwnerPercent / 100);

                        ele = xmlDoc.CreateElement("cPropertyOwner");
                        text = xmlDoc.CreateTextNode(cPropOwner.ToString());
                        ele.AppendChild(text);
                        CheckTable.AppendChild(ele);

                        // The fee is charged once per room per calendar month. A later row for the
                        // same room whose month matches an earlier charge gets 0.
                        if (cManagementFee > 0)
                        {
                            bool boSearchInEnters = false;
                            // Walks every earlier position holding this room, comparing the month
                            // stored there with this row's month, which is dtCurStart moved by
                            // iMonthIndex months.
                            int iIndex = alEnter.IndexOf(iEnter);

                            while (!boSearchInEnters && iIndex > -1)
                            {
                                // Only the month number is compared. A stay starting on the 20th
                                // with index 1 gives the following month, and the same month
                                // number in another year also counts as a match.
                                if (Convert.ToInt32(alMonth[iIndex]) == dtCurStart.AddMonths(iMonthIndex).Month)
                                    boSearchInEnters = true;
                                else
                                    iIndex = alEnter.IndexOf(iEnter, iIndex + 1);
                            }

                            // A new pair is recorded, so this row keeps its fee and later rows
                            // with the same room and month do not.
                            if (!boSearchInEnters)
                            {
                                alEnter.Add(iEnter);
                                alMonth.Add(dtCurStart.AddMonths(iMonthIndex).Month);
                            }
                            else
                            {
                                // A repeat pair gets a zero fee, and cManagementFee_ForRpt is
                                // written as 0 so totals count the fee once.
                                cManagementFee = 0;
                            }

                            ele = xmlDoc.CreateElement("cManagementFee_ForRpt");
                            text = xmlDoc.CreateTextNode(cManagementFee.ToString());
                            ele.AppendChild(text);
                            CheckTable.AppendChild(ele);
                        }

                        DateTime dtCurStart_ForRpt;
                        DateTime dtCurEnd_ForRpt;
                        // Builds the one-month window this row covers, clipped to the
                        // reservation's own start and end.
                        if (!bAnnual)
                        {
                            // A reservation that starts after the report start uses its own start
                            // as is, without any month offset.
                            if (dtCurStart > dtStart)
                                dtCurStart_ForRpt = dtCurStart;
                            else
                            {
                                // An earlier start moves forward by iMonthIndex months. With
                                // coordination the date snaps to day 1: the 20th minus 19 days
                                // gives the 1st.
                                dtCurStart_ForRpt = dtCurStart.AddMonths(iMonthIndex);
                                if (bMnthlyPay_CoordinatePayments)
                                    dtCurStart_ForRpt = dtCurStart_ForRpt.AddDays(-1 * dtCurStart_ForRpt.Day + 1);
                            }
                            // The window runs one month from its start. For example, from the 1st
                            // it ends on the 1st of the next month.
                            dtCurEnd_ForRpt = dtCurStart_ForRpt.AddMonths(1);
                            // Only with coordination is the window end also capped at the report
                            // end.
                            if (bMnthlyPay_CoordinatePayments)
                                if (dtCurEnd_ForRpt > dtEnd)
                                    dtCurEnd_ForRpt = dtEnd;
                            // The window is kept inside the reservation's own dates on both sides.
                            if (dtCurEnd_ForRpt > dtCurEnd)
                                dtCurEnd_ForRpt = dtCurEnd;
                            if (dtCurStart_ForRpt < dtCurStart)
                                dtCurStart_ForRpt = dtCurStart;
                        }
                        else
                        {
                            // Annual reports always offset by the month index and only cap the end
                            // at the reservation end.
                            dtCurStart_ForRpt = dtCurStart.AddMonths(iMonthIndex);
                            dtCurEnd_ForRpt = dtCurStart_ForRpt.AddMonths(1);
                            if (dtCurEnd_ForRpt > dtCurEnd)
                                dtCurEnd_ForRpt = dtCurEnd;
                        }

                        ele = xmlDoc.CreateElement("dtStart_ForRpt");
                        text = xmlDoc.CreateTextNode(dtCurStart_ForRpt.ToShortDateString());
                        ele.AppendChild(text);
                        CheckTable.AppendChild(ele);

                        ele = xmlDoc.CreateElement("dtEnd_ForRpt");
                        text = xmlDoc.CreateTextNode(dtCurEnd_ForRpt.ToShortDateString());
                        ele.AppendChild(text);
                        CheckTable.AppendChild(ele);

                        #region Set Amounts for Currency
                        #region Amounts
                        // Any failure while reading currency fields, such as a missing column or a
                        // null, sends the row to the catch below.
                        try
                        {
                            iCurrency = Convert.ToInt16(ds.Tables[0].Rows[i]["iCurrency"]);
                            cExchangeRate_1 = Convert.ToDecimal(_Token.aExchangeRates.GetValue(1));
                            cExchangeRate_2 = Convert.ToDecimal(_Token.aExchangeRates.GetValue(2));
                            cLina_NoCoupons_ForiegnCurrency = Convert.ToDecimal(ds.Tables[0].Rows[i]["cLina_NoCoupons_ForiegnCurrency"]);
                            cLina_CouponsOnly = Convert.ToDecimal(ds.Tables[0].Rows[i]["cLina_CouponsOnly"]);
                            cAgent = Convert.ToDecimal(ds.Tables[0].Rows[i]["cAgent"]);
                            cRexchangeRate = Convert.ToDecimal(ds.Tables[0].Rows[i]["cExchangeRate"]);
                        }
                        catch
                        {
                            // Zeroing sends the row to the default case with zero coupons and
                            // agent. The rate of 1 keeps the agent division defined.
                            iCurrency = 0; // Keep Zero
                            cAgent = cLina_CouponsOnly = cLina_NoCoupons_ForiegnCurrency = cExchangeRate_2 = cExchangeRate_1 = 0;
                            cRexchangeRate = 1;
                        }
                        #endregion
                        cValueFiled = 0;
                        // Works out the local amount owed. For foreign currency 1 or 2, the
                        // amounts are converted with the matching token rate.
                        switch (iCurrency)
                        {
                            // The agent amount is converted back to foreign currency by the row's
                            // own rate. For example, rate_1 4, foreign 100, coupons 0, agent 40
                            // and row rate 4 give 4 × (100 − 10) = 360.
                            case 1:
                                cValueFiled = cExchangeRate_1 * (cLina_NoCoupons_ForiegnCurrency +
                                    cLina_CouponsOnly - (cAgent / cRexchangeRate));
                                break;
                            case 2:
                                cValueFiled = cExchangeRate_2 * (cLina_NoCoupons_ForiegnCurrency +
                                    cLina_CouponsOnly - (cAgent / cRexchangeRate));
                                break;
                            // Any other currency code, including 0 from the catch, uses the line
                            // amount captured from cLina_NoCoupons plus coupons minus agent, with
                            // no conversion.
                            default:
                                cValueFiled = cLina_NoCouponsOnlyPerRoom +
                                    cLina_CouponsOnly - cAgent;
                                break;
                        }

                        #endregion

                        ele = xmlDoc.CreateElement("cLocalAmount");
                        text = xmlDoc.CreateTextNode(cValueFiled.ToString());
                        ele.AppendChild(text);
                        CheckTable.AppendChild(ele);

                        bool boIsClientPaid = false;
                        // For example, a payment of 100 gives 100 + 1 + 2 = 103, so a local amount
                        // up to 103 counts as paid.
                        boIsClientPaid = dPaid + 1 + (dPaid * Convert.ToDecimal(0.02)) >= cValueFiled;
                        //by 1 shekel or 2% more than what the owner
                        //shoulld get, then it means that the client paid
                        ele = xmlDoc.CreateElement("bPaidByClient");
                        text = xmlDoc.CreateTextNode(boIsClientPaid ? "1" : "0");
                        ele.AppendChild(text);
                        CheckTable.AppendChild(ele);
                        #endregion
                    }
                }


                #region Here we should get the Extras :))

                // Monthly extras use their own segment. Rows are fetched here and filtered by date
                // and paid state in the loop below.
                sSQL_Statment = sLangStat[22];

                sSQL_Statment = sSQL_Statment.Replace("@bHeadOffice", bHeadOffice ? "1" : "0");
                sSQL_Statment = sSQL_Statment.Replace("@iItemId", iItemId.ToString());
                sSQL_Statment = sSQL_Statment.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
                sSQL_Statment = sSQL_Statment.Replace("@dtEnd", dtEnd.AddDays(-1).ToString("yyyy-MM-dd"));
                sSQL_Statment = sSQL_Statment.Replace("@iCountryCurrency", _Token.iCountryCurrency.ToString());

                sSQL_Statment = sSQL_Statment.Replace("@cExchangeRate_1", _Token.aExchangeRates.GetValue(1).ToString().Replace(",", "."));
                sSQL_Statment = sSQL_Statment.Replace("@cExchangeRate_2", _Token.aExchangeRates.GetValue(2).ToString().Replace(",", "."));
                sSQL_Statment = sSQL_Statment.Replace("@bByInvoices", "0");

                // annual?
                sSQL_Statment = sSQL_Statment.Replace("@bAnnual", bAnnual ? "1" : "0");

                // The same owner narrowing as the income query, applied to every WHERE in the
                // extras statement.
                if (iPropertyOwnerId > 0)
                {
                    sSQL_Statment = sSQL_Statment.Replace("WHERE", "WHERE J3_POwner.iLeftId = " + iPropertyOwnerId + " and ");
                }
                ds = mdb.ds(sSQL_Statment);

                // iExtrasList holds the count of rows returned, before filtering, so it can exceed
                // the number of "ExtrasList" elements emitted.
                ele = xmlDoc.CreateElement("iExtrasList");
                text = xmlDoc.CreateTextNode(ds.Tables[0].Rows.Count.ToString());
                ele.AppendChild(text);
                root.AppendChild(ele);

                // Both payment segments get their shared placeholders filled once and are stored
                // back into the array. Each extras row then only replaces @iAddsLineId and
                // @iMonthIndex in a fresh copy.
                sSQL_Statment = sLangStat[23];
                sSQL_Statment = sSQL_Statment.Replace("@bHeadOffice", bHeadOffice ? "1" : "0");
                sSQL_Statment = sSQL_Statment.Replace("@iItemId", iItemId.ToString());
                sSQL_Statment = sSQL_Statment.Replace("@iInvoiceItemId", _Token.GetItem(iItemId).iInvoiceItemId.ToString());
                sSQL_Statment = sSQL_Statment.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
                sSQL_Statment = sSQL_Statment.Replace("@dtEnd", dtEnd.AddDays(-1).ToString("yyyy-MM-dd"));
                sSQL_Statment = sSQL_Statment.Replace("@iCountryCurrency", _Token.iCountryCurrency.ToString());

                sSQL_Statment = sSQL_Statment.Replace("@cExchangeRate_1", _Token.aExchangeRates.GetValue(1).ToString().Replace(",", "."));
                sSQL_Statment = sSQL_Statment.Replace("@cExchangeRate_2", _Token.aExchangeRates.GetValue(2).ToString().Replace(",", "."));
                sSQL_Statment = sSQL_Statment.Replace("@bByInvoices", "0");
                sLangStat[23] = sSQL_Statment;

                sSQL_Statment = sLangStat[24];
                sSQL_Statment = sSQL_Statment.Replace("@bHeadOffice", bHeadOffice ? "1" : "0");
                sSQL_Statment = sSQL_Statment.Replace("@iItemId", iItemId.ToString());
                sSQL_Statment = sSQL_Statment.Replace("@iInvoiceItemId", _Token.GetItem(iItemId).iInvoiceItemId.ToString());
                sSQL_Statment = sSQL_Statment.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
                sSQL_Statment = sSQL_Statment.Replace("@dtEnd", dtEnd.AddDays(-1).ToString("yyyy-MM-dd"));
                sSQL_Statment = sSQL_Statment.Replace("@iCountryCurrency", _Token.iCountryCurrency.ToString());

                sSQL_Statment = sSQL_Statment.Replace("@cExchangeRate_1", _Token.aExchangeRates.GetValue(1).ToString().Replace(",", "."));
                sSQL_Statment = sSQL_Statment.Replace("@cExchangeRate_2", _Token.aExchangeRates.GetValue(2).ToString().Replace(",", "."));
                sSQL_Statment = sSQL_Statment.Replace("@bByInvoices", "0");
                // The array now holds partly filled SQL for segments 23 and 24, and the loop reads
                // those stored versions.
                sLangStat[24] = sSQL_Statment;

                if (ds.Tables[0].Rows.Count > 0)
                {
                    for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                    {
                        dr = ds.Tables[0].Rows[i];
                        dtValue = Convert.ToDateTime(dr["dtValue"]);
                        bPaid = Convert.ToBoolean(dr["bPaid"]);
                        // A row is included when it falls in the period, or within three months
                        // before dtStart while unpaid. Either way it must also fall before dtEnd.
                        if (dtValue >= dtStart ||
                            (dtValue >= dtStart.AddMonths(-3) && !bPaid))
                            if (dtValue < dtEnd)
                            {
                                iMonthIndex = Convert.ToInt16(dr["iMonthIndex"]);
                                int iAddsLineId = Convert.ToInt32(dr["iAddsLineId"]);
                                decimal x = 0;

                                // A month index of zero or more uses segment 24, and a negative
                                // one uses segment 23.
                                sSQL_Statment = iMonthIndex >= 0 ? sLangStat[24] : sLangStat[23];
                                sSQL_Statment = sSQL_Statment.Replace("@iAddsLineId", ds.Tables[0].Rows[i]["iAddsLineId"].ToString());
                                sSQL_Statment = sSQL_Statment.Replace("@iMonthIndex", ds.Tables[0].Rows[i]["iMonthIndex"].ToString());
                                try
                                {
                                    x = Convert.ToDecimal(mdb.ExecuteScaler(sSQL_Statment));
                                }
                                catch
                                {
                                }
                                // A positive payment overwrites cPaid_ByClient, and x is kept for
                                // the paid check after the columns.
                                if (x > 0)
                                    ds.Tables[0].Rows[i]["cPaid_ByClient"] = x;
                                bool bCoupon = Convert.ToBoolean(dr["bCoupon"]);
                                bool bPriceWithNoVat = Convert.ToBoolean(dr["bPriceWithNoVat"]);
                                // These fields are read outside any try block, so a null or
                                // unparsable value in any of them throws out of the method.
                                decimal cDiscount = Convert.ToDecimal(dr["cDiscount"].ToString().Replace(".", csDec));
                                decimal cAdds = Convert.ToDecimal(dr["cAdds"].ToString().Replace(".", csDec));
                                cRexchangeRate = Convert.ToDecimal(dr["cExchangeRate"].ToString().Replace(".", csDec));
                                decimal cVat = Convert.ToDecimal(dr["cVat"].ToString().Replace(".", csDec));
                                cPropertyOwnerPercent = Convert.ToDecimal(dr["cPropertyOwnerPercent"].ToString().Replace(".", csDec));

                                CheckTable = xmlDoc.CreateElement("ExtrasList");
                                root.AppendChild(CheckTable);

                                decimal cValue;
                                // Four variants follow: foreign with VAT, foreign without VAT,
                                // local with VAT and local without VAT. Each is written raw and as
                                // "N2" text. A coupon row gives 0 in all four.
                                if (bCoupon)
                                    cValue = 0;
                                else
                                {
                                    cValue = cAdds - cAdds * cDiscount / 100;
                                    if (bPriceWithNoVat)
                                        cValue *= Convert.ToDecimal(1) + cVat / 100;
                                }
                                // For example, adds 200, discount 10, VAT 17 and a price without
                                // VAT: 180 × 1.17 = 210.6, and a 50 percent owner share gives
                                // 105.3.
                                cValue = cValue * cPropertyOwnerPercent / 100;
                                ele = xmlDoc.CreateElement("cExtras_ForiegnCurrency_PropertyOwner");
                                text = xmlDoc.CreateTextNode(cValue.ToString());
                                ele.AppendChild(text);
                                CheckTable.AppendChild(ele);

                                sValue = cValue.ToString("N2");

                                ele = xmlDoc.CreateElement("fcExtras_ForiegnCurrency_PropertyOwner");
                                text = xmlDoc.CreateTextNode(sValue);
                                ele.AppendChild(text);
                                CheckTable.AppendChild(ele);


                                // The no-VAT variant divides VAT out only when the price includes
                                // it. With the same figures, a price without VAT stays 180 and
                                // gives 90 at 50 percent.
                                if (bCoupon)
                                    cValue = 0;
                                else
                                {
                                    cValue = cAdds - cAdds * cDiscount / 100;
                                    if (!bPriceWithNoVat)
                                        cValue /= Convert.ToDecimal(1) + cVat / 100;
                                }
                                cValue = cValue * cPropertyOwnerPercent / 100;

                                ele = xmlDoc.CreateElement("cExtras_ForiegnCurrency_PropertyOwner_NoVat");
                                text = xmlDoc.CreateTextNode(cValue.ToString());
                                ele.AppendChild(text);
                                CheckTable.AppendChild(ele);

                                sValue = cValue.ToString("N2");

                                ele = xmlDoc.CreateElement("fcExtras_ForiegnCurrency_PropertyOwner_NoVat");
                                text = xmlDoc.CreateTextNode(sValue);
                                ele.AppendChild(text);
                                CheckTable.AppendChild(ele);


                                // The local variants multiply by the row's exchange rate before
                                // applying the owner percent.
                                if (bCoupon)
                                    cValue = 0;
                                else
                                {
                                    cValue = cAdds - cAdds * cDiscount / 100;
                                    if (bPriceWithNoVat)
                                        cValue *= Convert.ToDecimal(1) + cVat / 100;
                                }
                                cValue *= cRexchangeRate;
                                cValue = cValue * cPropertyOwnerPercent / 100;
                                // The local VAT-inclusive amount is kept as the figure that the
                                // paid check compares against.
                                decimal cValueBrut = cValue;

                                ele = xmlDoc.CreateElement("cExtras_PropertyOwner");
                                text = xmlDoc.CreateTextNode(cValue.ToString());
                                ele.AppendChild(text);
                                CheckTable.AppendChild(ele);

                                sValue = cValue.ToString("N2");

                                ele = xmlDoc.CreateElement("fcExtras_PropertyOwner");
                                text = xmlDoc.CreateTextNode(sValue);
                                ele.AppendChild(text);
                                CheckTable.AppendChild(ele);


                                if (bCoupon)
                                    cValue = 0;
                                else
                                {
                                    cValue = cAdds - cAdds * cDiscount / 100;
                                    if (!bPriceWithNoVat)
                                        cValue /= Convert.ToDecimal(1) + cVat / 100;
                                }
                                cValue *= cRexchangeRate;
                                cValue = cValue * cPropertyOwnerPercent / 100;
                                sValue = cValue.ToString("N2");
                                ele = xmlDoc.CreateElement("cExtras_PropertyOwner_NoVat");
                                text = xmlDoc.CreateTextNode(cValue.ToString());
                                ele.AppendChild(text);
                                CheckTable.AppendChild(ele);

                                ele = xmlDoc.CreateElement("fcExtras_PropertyOwner_NoVat");
                                text = xmlDoc.CreateTextNode(sValue);
                                ele.AppendChild(text);
                                CheckTable.AppendChild(ele);

                                ele = xmlDoc.CreateElement("iLineIndex");
                                text = xmlDoc.CreateTextNode(i.ToString());
                                ele.AppendChild(text);
                                CheckTable.AppendChild(ele);

                                int iInvoiceId = 0;
                                for (int j = 0; j < ds.Tables[0].Columns.Count; j++)
                                {
                                    // Reads the paid invoice key while the column is copied. A
                                    // null leaves iInvoiceId at 0.
                                    if (ds.Tables[0].Columns[j].ColumnName == "iPaid_InvoiceInternalKey")
                                    {
                                        try
                                        {
                                            if (!ds.Tables[0].Rows[i].IsNull(j))
                                                iInvoiceId = Convert.ToInt32(ds.Tables[0].Rows[i][j]);
                                        }
                                        catch { }
                                    }
                                    if (ds.Tables[0].Columns[j].DataType == typeof(DateTime))
                                    {
                                        try
                                        {
                                            sValue = Convert.ToDateTime(ds.Tables[0].Rows[i][j].ToString()).ToShortDateString();
                                        }
                                        catch
                                        {
                                            sValue = "";
                                        }
                                    }
                                    else
                                        sValue = ds.Tables[0].Rows[i][j].ToString();

                                    ele = xmlDoc.CreateElement(ds.Tables[0].Columns[j].ColumnName);
                                    text = xmlDoc.CreateTextNode(sValue);
                                    ele.AppendChild(text);
                                    CheckTable.AppendChild(ele);
                                }
                                //Check IF cPaid_ByClient > cExtras_PropertyOwner
                                decimal cPaid, cSum;
                                bool oboIsClientPaid, oboForceIsClientPaid;
                                cPaid = x;
                                oboIsClientPaid = false;
                                // This uses the same margin as the monthly rows: a payment of 50
                                // gives 50 + 1 + 1 = 52 compared against cValueBrut.
                                cSum = cPaid + 1 + (cPaid * Convert.ToDecimal(0.02));
                                oboIsClientPaid = cSum >= cValueBrut;
                                if (!oboIsClientPaid)
                                {

                                    // When the amounts fall short, an invoice key above zero or
                                    // equal to -1 still marks the row as paid, and
                                    // bForcePaidByClient records that this happened.
                                    oboForceIsClientPaid = (iInvoiceId > 0) || (iInvoiceId == -1);
                                }
                                else
                                {
                                    oboForceIsClientPaid = false;
                                }
                                ele = xmlDoc.CreateElement("bPaidByClient");
                                // bPaidByClient is "1" if either the amount check or the invoice
                                // key qualifies.
                                text = xmlDoc.CreateTextNode(oboIsClientPaid || oboForceIsClientPaid ? "1" : "0");
                                ele.AppendChild(text);
                                CheckTable.AppendChild(ele);

                                ele = xmlDoc.CreateElement("bForcePaidByClient");
                                text = xmlDoc.CreateTextNode(oboForceIsClientPaid ? "1" : "0");
                                ele.AppendChild(text);
                                CheckTable.AppendChild(ele);

                            }
                    }
                }
                #endregion

                #endregion
            }
            #endregion

            #region Expenses

            // Expenses are added for both paths, starting from the first segment of the
            // expenses-by-room SQL.
            sSQL_Statment = mdb.SQLQuery("RptExpensesGroupByRoom");
            sLangStat = sSQL_Statment.Split('~');
            sSQL_Statment = sLangStat[0];

            sSQL_Statment = sSQL_Statment.Replace("@bHeadOffice", bHeadOffice ? "1" : "0");
            sSQL_Statment = sSQL_Statment.Replace("@iItemId", iItemId.ToString());
            // The sub-item id 0 and the index -1 are fixed inputs for this report. The WHERE
            // insertion below limits rows to sub-items above 0 with no parent line.
            sSQL_Statment = sSQL_Statment.Replace("@iSubItemId", "0");
            sSQL_Statment = sSQL_Statment.Replace("@iHPIndex", "-1");
            // Monthly reports fetch from three months before dtStart so the unpaid earlier items
            // the filter allows can be found.
            if (!bMonthly)
                sSQL_Statment = sSQL_Statment.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
            else
                sSQL_Statment = sSQL_Statment.Replace("@dtStart", dtStart.AddMonths(-3).ToString("yyyy-MM-dd"));

            // Unlike the income queries, this end date is not reduced by a day. The in-loop check
            // dtValue < dtEnd still excludes dtEnd itself.
            sSQL_Statment = sSQL_Statment.Replace("@dtEnd", dtEnd.ToString("yyyy-MM-dd"));
            // Replacing "WHERE" twice stacks the conditions. The owner condition, added second,
            // ends up first in each WHERE clause.
            sSQL_Statment = sSQL_Statment.Replace("WHERE", "WHERE E.iSubItemId > 0 and E.iParentLineId = 0 and ");

            if (iPropertyOwnerId > 0)
            {
                sSQL_Statment = sSQL_Statment.Replace("WHERE", "WHERE J3_POwner.iLeftId = " + iPropertyOwnerId + " and ");
            }

            // Both paths use the same date and paid filter here, so a detailed report also
            // includes unpaid items up to three months back if the query returns them.
            ds = mdb.ds(sSQL_Statment);
            if (ds.Tables[0].Rows.Count > 0)
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    dr = ds.Tables[0].Rows[i];
                    dtValue = Convert.ToDateTime(dr["dtValue"]);
                    bPaid = Convert.ToBoolean(dr["bPaid"]);
                    if (dtValue >= dtStart ||
                        (dtValue >= dtStart.AddMonths(-3) && !bPaid))
                        if (dtValue < dtEnd)
                        {
                            // Each row that passes becomes a "TableExpenses" element. iLineIndex
                            // is the row's position in the full result, so gaps appear where rows
                            // were skipped.
                            CheckTable = xmlDoc.CreateElement("TableExpenses");
                            root.AppendChild(CheckTable);

                            ele = xmlDoc.CreateElement("iLineIndex");
                            text = xmlDoc.CreateTextNode(i.ToString());
                            ele.AppendChild(text);
                            CheckTable.AppendChild(ele);
                            for (int j = 0; j < ds.Tables[0].Columns.Count; j++)
                            {
                                if (ds.Tables[0].Columns[j].DataType == typeof(DateTime))
                                {
                                    try
                                    {
                                        sValue = Convert.ToDateTime(ds.Tables[0].Rows[i][j].ToString()).ToShortDateString();
                                    }
                                    catch
                                    {
                                        sValue = "";
                                    }
                                }
                                else
                                    if (ds.Tables[0].Columns[j].DataType == typeof(decimal))
                                {
                                    // Expense decimals are re-parsed and written with the
                                    // culture's default formatting, not rounded to two places.
                                    decimal x = Convert.ToDecimal(ds.Tables[0].Rows[i][j].ToString().Replace(".", csDec));
                                    sValue = x.ToString();
                                }
                                else
                                    sValue = ds.Tables[0].Rows[i][j].ToString();

                                ele = xmlDoc.CreateElement(ds.Tables[0].Columns[j].ColumnName);
                                text = xmlDoc.CreateTextNode(sValue);
                                ele.AppendChild(text);
                                CheckTable.AppendChild(ele);
                            }
                        }
                }
            #region Room maintenance


            // Room maintenance uses the fifth segment of its SQL resource, with the same
            // head-office, item, sub-item and date inputs as expenses.
            sSQL_Statment = mdb.SQLQuery( "RoomMaintenance");
            sLangStat = sSQL_Statment.Split('~');
            // Unlike the expenses query, no sub-item or parent-line condition is added.
            sSQL_Statment = sLangStat[4];
            sSQL_Statment = sSQL_Statment.Replace("@bHeadOffice", bHeadOffice ? "1" : "0");
            sSQL_Statment = sSQL_Statment.Replace("@iItemId", iItemId.ToString());
            sSQL_Statment = sSQL_Statment.Replace("@iSubItemId", "0");
            if (!bMonthly)
                sSQL_Statment = sSQL_Statment.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
            else
                sSQL_Statment = sSQL_Statment.Replace("@dtStart", dtStart.AddMonths(-3).ToString("yyyy-MM-dd"));

            sSQL_Statment = sSQL_Statment.Replace("@dtEnd", dtEnd.ToString("yyyy-MM-dd"));

            if (iPropertyOwnerId > 0)
            {
                sSQL_Statment = sSQL_Statment.Replace("WHERE", "WHERE J3_POwner.iLeftId = " + iPropertyOwnerId + " and ");
            }

            // Rows pass the same date and unpaid filter as expenses before each one is emitted as
            // a "RoomMaintenance" element.
            ds = mdb.ds(sSQL_Statment);
            if (ds.Tables[0].Rows.Count > 0)
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    dr = ds.Tables[0].Rows[i];
                    dtValue = Convert.ToDateTime(dr["dtValue"]);
                    bPaid = Convert.ToBoolean(dr["bPaid"]);
                    if (dtValue >= dtStart ||
                        (dtValue >= dtStart.AddMonths(-3) && !bPaid))
                        if (dtValue < dtEnd)
                        {
                            // Maintenance decimals are formatted with "N2", which rounds to two
                            // places and adds group separators, unlike expenses.
                            CheckTable = xmlDoc.CreateElement("RoomMaintenance");
                            root.AppendChild(CheckTable);

                            ele = xmlDoc.CreateElement("iLineIndex");
                            text = xmlDoc.CreateTextNode(i.ToString());
                            ele.AppendChild(text);
                            CheckTable.AppendChild(ele);

                            for (int j = 0; j < ds.Tables[0].Columns.Count; j++)
                            {
                                if (ds.Tables[0].Columns[j].DataType == typeof(DateTime))
                                {
                                    try
                                    {
                                        sValue = Convert.ToDateTime(ds.Tables[0].Rows[i][j].ToString()).ToShortDateString();
                                    }
                                    catch
                                    {
                                        sValue = "";
                                    }
                                }
                                else
                                    if (ds.Tables[0].Columns[j].DataType == typeof(decimal))
                                    sValue = Convert.ToDecimal(ds.Tables[0].Rows[i][j].ToString().Replace(".", csDec)).ToString("N2");
                                else
                                    sValue = ds.Tables[0].Rows[i][j].ToString();

                                ele = xmlDoc.CreateElement(ds.Tables[0].Columns[j].ColumnName);
                                text = xmlDoc.CreateTextNode(sValue);
                                ele.AppendChild(text);
                                CheckTable.AppendChild(ele);
                            }
                        }
                }

            #endregion
            #endregion
            // Returns the serialized document, including the declaration, as the report's only
            // result.
            return (xmlDoc.OuterXml);

        }
    }
}
