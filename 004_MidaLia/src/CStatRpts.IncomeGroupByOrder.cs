/*
 * Builds an XML income report with one element per result row. The method takes one segment of a
 * '~'-separated SQL template and fills its placeholders with the date range, currency, exchange
 * rates, an optional sales segment and, if a parameter asks for it, no-VAT column names. It runs
 * that query after CData.Fill_tmpIncomeDetailed has been called with the same range and options.
 * Each result row becomes a Table element holding raw, formatted and integer forms of its columns,
 * plus three computed income totals. The shorter overloads only forward with default trailing
 * arguments.
 */
using System;
using System.Data;
using System.Windows.Forms;
using EldeTro;
using EZdb;
using CalvoNix;
using GarbeZa;
using System.Xml;
using EZMisc;

namespace MidaLia
{
    public static partial class CStatRpts
    {
        /// <summary>
        /// Forwards with sales segment 0, so the segment filter stays off, and with
        /// bWithGroupByDepts false.
        /// </summary>
        public static string xmlIncome_Detailed_GroupByOrder_By(CInfoToken _Token, RptIncomeDetailed_ByWhat_e eByWhat, bool bHeadOffice, CMdb mdb, Int16 iItemId, string sRptName, DateTime dtStart, DateTime dtEnd, eLang_t eLang)
        {
            return xmlIncome_Detailed_GroupByOrder_By(_Token, eByWhat, bHeadOffice, mdb, iItemId, sRptName, dtStart, dtEnd, eLang, 0, false);
        }
        /// <summary>
        /// Returns the whole report as an XML string whose root is NewDataSet. It holds header
        /// elements and then one Table element per query row.
        /// </summary>
        public static string xmlIncome_Detailed_GroupByOrder_By(CInfoToken _Token, RptIncomeDetailed_ByWhat_e eByWhat, bool bHeadOffice, CMdb mdb, Int16 iItemId, string sRptName,  DateTime dtStart, DateTime dtEnd, eLang_t eLang, Int16 iSalesSegment, bool bWithGroupByDepts)
        {
            bool bNoVat = false;
            // true.ToString() is "True", so only that exact text turns the no-VAT columns on. If
            // GetParam throws, the exception is swallowed and bNoVat stays false.
            try { bNoVat = mdb.GetParam("bRptsWithNoVat") == true.ToString(); }
            catch { }
            string sMother = "";
            if (eByWhat == RptIncomeDetailed_ByWhat_e.Created) dtEnd = dtEnd.AddDays(1);

            System.Data.DataSet dsRoomExtras = null, dsResExtras = null, dsNoLinaExtras = null;
            // Runs before the report query is built, with the same range, mode and department
            // grouping.
            CData.Fill_tmpIncomeDetailed(_Token, bHeadOffice, mdb, iItemId, dtStart, dtEnd, eByWhat, bWithGroupByDepts, ref dsRoomExtras, ref dsResExtras, ref dsNoLinaExtras);
            sMother = mdb.SQLQuery("Income_Detailed");
            // The stored text for "Income_Detailed" holds several queries joined by '~', and both
            // modes use segment 15. For any other eByWhat value, sMother keeps the whole unsplit
            // text.
            string[] sParts = sMother.Split(Convert.ToChar("~"));
            if (eByWhat == RptIncomeDetailed_ByWhat_e.ByDtStart) sMother = sParts[15];
            else if (eByWhat == RptIncomeDetailed_ByWhat_e.Created)
            {
                sMother = sParts[15].Replace("min(R.dtStart)", "min(R.dtXXXStart)");
                sMother = sMother.Replace("R.dtStart", "O.dtCreated");
                sMother = sMother.Replace("min(R.dtXXXStart)", "min(R.dtStart)");
            }
            sMother = sMother.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
            sMother = sMother.Replace("@dtEnd", dtEnd.AddDays(-1).ToString("yyyy-MM-dd"));
            sMother = sMother.Replace("@iCountryCurrency", _Token.iCountryCurrency.ToString());
            // The comma is swapped for a dot so the rate is written into the SQL as a dot-decimal
            // literal, whatever the current culture prints.
            sMother = sMother.Replace("@cExchangeRate_1", _Token.aExchangeRates.GetValue(1).ToString().Replace(",", "."));
            sMother = sMother.Replace("@cExchangeRate_2", _Token.aExchangeRates.GetValue(2).ToString().Replace(",", "."));
            if (iSalesSegment > 0)
            {
                sMother = sMother.Replace("/*SalesSegment", "");
                sMother = sMother.Replace("SalesSegment*/", "");
                sMother = sMother.Replace("@iSalesSegment", iSalesSegment.ToString());
            }

            if (bNoVat)
            {
                sMother = sMother.Replace("T.cLina_NoCoupons_ForiegnCurrency", "T.TEMPO");
                sMother = sMother.Replace("T.cLina_NoCoupons", "T.cLina_NoCoupons_NoVat");
                sMother = sMother.Replace("T.cExtras_NoCoupons", "T.cExtras_NoCoupons_NoVat");
                sMother = sMother.Replace("T.cLina_CouponsOnly", "T.cLina_CouponsOnly_NoVat");
                sMother = sMother.Replace("T.cExtras_CouponsOnly", "T.cExtras_CouponsOnly_NoVat");
                sMother = sMother.Replace("T.TEMPO", "T.cLina_NoCoupons_ForiegnCurrency");
                sMother = sMother.Replace("T.cLina_NoCoupons_ForiegnCurrency", "T.cLina_NoCoupons_ForiegnCurrency_NoVat");
            }

            DataSet DS = mdb.ds(sMother);


            System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
            System.Xml.XmlDeclaration xmldecl;
            System.Xml.XmlElement xmlNode;
            System.Xml.XmlElement xmlNode1 = null;
            System.Xml.XmlText xmlText;
            xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);
            System.Xml.XmlElement root = xmlDoc.CreateElement("NewDataSet");
            // DocumentElement is still null here, so the declaration is simply added first, ahead
            // of the root appended next.
            xmlDoc.InsertBefore(xmldecl, xmlDoc.DocumentElement);
            xmlDoc.AppendChild(root);
            xmlNode = xmlDoc.CreateElement("sRptName");
            xmlText = xmlDoc.CreateTextNode(sRptName);
            xmlNode.AppendChild(xmlText);
            root.AppendChild(xmlNode);
            xmlNode = xmlDoc.CreateElement("dtNow");
            xmlText = xmlDoc.CreateTextNode(dt.Now().ToShortTimeString() + " " + dt.Now().ToShortDateString());
            xmlNode.AppendChild(xmlText);
            root.AppendChild(xmlNode);
            xmlNode = xmlDoc.CreateElement("iLang");
            xmlText = xmlDoc.CreateTextNode(((int)eLang).ToString());
            xmlNode.AppendChild(xmlText);
            root.AppendChild(xmlNode);
            xmlNode = xmlDoc.CreateElement("bHeadOffice");
            // The flag is written as "1" or "0", not as True or False.
            xmlText = xmlDoc.CreateTextNode(bHeadOffice == true ? "1" : "0");
            xmlNode.AppendChild(xmlText);
            root.AppendChild(xmlNode);
            xmlNode = xmlDoc.CreateElement("cExchangeRate_1");
            // Unlike the SQL text, these rates are printed with the current culture's decimal
            // separator.
            xmlText = xmlDoc.CreateTextNode(Convert.ToDecimal(_Token.aExchangeRates.GetValue(1)).ToString());
            xmlNode.AppendChild(xmlText);
            root.AppendChild(xmlNode);
            xmlNode = xmlDoc.CreateElement("cExchangeRate_2");
            xmlText = xmlDoc.CreateTextNode(Convert.ToDecimal(_Token.aExchangeRates.GetValue(2)).ToString());
            xmlNode.AppendChild(xmlText);
            root.AppendChild(xmlNode);




            // 7/2 is 3.5. Its "N2" text is "3.50" or "3,50", and the character at index 1 is the
            // culture's decimal separator. Later parsing uses it to turn dot-decimal text into
            // text that Convert.ToDecimal reads in the current culture.
            decimal dec = (Convert.ToDecimal(7) / Convert.ToDecimal(2));
            string sDecimalSep = dec.ToString("N2").Substring(1, 1);
            decimal decTotalIncome = 0, decLina_NoCoupons = 0, decExtras_NoCoupons = 0, decLina_CouponsOnly = 0, decExtras_CouponsOnly = 0, decLina_NoCouponsForiegnCurrency = 0, decExchangeRate = 1, decAgent = 0;
            decimal decTotalIncome_LocalCurrency = 0, decTotalIncome_WithoutAgents = 0;
            // With no rows, the document holds only the header elements.
            if (DS.Tables[0].Rows.Count > 0)
            {
                for (int i = 0; i < DS.Tables[0].Rows.Count; i++)
                {
                    // The per-row amounts are reset, with the rate set back to 1, before the row
                    // is read.
                    decLina_NoCouponsForiegnCurrency = decLina_NoCoupons = decExtras_NoCoupons = decLina_CouponsOnly = decExtras_CouponsOnly = decAgent = 0;
                    decExchangeRate = 1;
                    xmlNode = xmlDoc.CreateElement("Table");
                    root.AppendChild(xmlNode);
                    xmlNode = xmlDoc.CreateElement("iLineIndex");
                    xmlText = xmlDoc.CreateTextNode(i.ToString());
                    xmlNode.AppendChild(xmlText);
                    // The last child of root is always the Table appended just above, because
                    // xmlNode has been reused for the child element. Every field of this row is
                    // added under that Table.
                    root.ChildNodes.Item(root.ChildNodes.Count - 1).AppendChild(xmlNode);
                    for (int j = 0; j < DS.Tables[0].Columns.Count; j++)
                    {
                        if (DS.Tables[0].Columns[j].DataType == typeof(System.DateTime))
                        {
                            xmlNode = xmlDoc.CreateElement("i" + DS.Tables[0].Columns[j].ColumnName);
                            // A date becomes the whole number of days since 2001-01-01, so a value
                            // 30 days after that base gives 30.
                            TimeSpan tsDats = Convert.ToDateTime(DS.Tables[0].Rows[i][j]) - Convert.ToDateTime("2001-01-01");
                            xmlText = xmlDoc.CreateTextNode(tsDats.Days.ToString());
                            xmlNode.AppendChild(xmlText);
                            root.ChildNodes.Item(root.ChildNodes.Count - 1).AppendChild(xmlNode);
                        }
                        else if (DS.Tables[0].Columns[j].DataType == typeof(System.Decimal))
                        {
                            dec = Convert.ToDecimal(DS.Tables[0].Rows[i][j].ToString().Replace(".", sDecimalSep));
                            // "N0" rounds half away from zero and adds group separators, while
                            // Convert.ToInt32 below rounds half to even. So 2.5 gives "3" here but
                            // 2 in the i element.
                            string sStr = dec.ToString("N0");
                            xmlNode = xmlDoc.CreateElement("f" + DS.Tables[0].Columns[j].ColumnName);
                            xmlText = xmlDoc.CreateTextNode(sStr);
                            xmlNode.AppendChild(xmlText);
                            root.ChildNodes.Item(root.ChildNodes.Count - 1).AppendChild(xmlNode);
                            xmlNode = xmlDoc.CreateElement("i" + DS.Tables[0].Columns[j].ColumnName);
                            xmlText = xmlDoc.CreateTextNode(Convert.ToInt32(dec).ToString());
                            xmlNode.AppendChild(xmlText);
                            root.ChildNodes.Item(root.ChildNodes.Count - 1).AppendChild(xmlNode);
                        }
                        // Every column, dates and decimals included, also gets an element with its
                        // plain column name and raw text. A decimal column therefore appears three
                        // times: f, i and plain.
                        xmlNode = xmlDoc.CreateElement(DS.Tables[0].Columns[j].ColumnName);
                        xmlText = xmlDoc.CreateTextNode(DS.Tables[0].Rows[i][j].ToString());
                        xmlNode.AppendChild(xmlText);
                        root.ChildNodes.Item(root.ChildNodes.Count - 1).AppendChild(xmlNode);
                    }
                    // These columns are read by name, so the query segment must return all seven
                    // of them. With bNoVat, the SQL reads the _NoVat columns, and these names
                    // still refer to the query's output columns.
                    decLina_NoCouponsForiegnCurrency = Convert.ToDecimal(DS.Tables[0].Rows[i]["cLina_NoCoupons_ForiegnCurrency"].ToString().Replace(".", sDecimalSep));
                    decExtras_NoCoupons = Convert.ToDecimal(DS.Tables[0].Rows[i]["cExtras_NoCoupons"].ToString().Replace(".", sDecimalSep));
                    decLina_CouponsOnly = Convert.ToDecimal(DS.Tables[0].Rows[i]["cLina_CouponsOnly"].ToString().Replace(".", sDecimalSep));
                    decExtras_CouponsOnly = Convert.ToDecimal(DS.Tables[0].Rows[i]["cExtras_CouponsOnly"].ToString().Replace(".", sDecimalSep));
                    decLina_NoCoupons = Convert.ToDecimal(DS.Tables[0].Rows[i]["cLina_NoCoupons"].ToString().Replace(".", sDecimalSep));
                    decAgent = Convert.ToDecimal(DS.Tables[0].Rows[i]["cAgent"].ToString().Replace(".", sDecimalSep));
                    decExchangeRate = Convert.ToDecimal(DS.Tables[0].Rows[i]["cExchangeRate"].ToString().Replace(".", sDecimalSep));
                    // Only the foreign-currency room amount is taken as it is; the other three
                    // amounts are divided by the row's rate. For example, 100 + (30 + 10 + 10) / 5
                    // = 110. A zero cExchangeRate throws DivideByZeroException.
                    decTotalIncome = decLina_NoCouponsForiegnCurrency + (decExtras_NoCoupons + decLina_CouponsOnly + decExtras_CouponsOnly) / decExchangeRate;
                    decTotalIncome_LocalCurrency = decLina_NoCoupons + decExtras_NoCoupons + decLina_CouponsOnly + decExtras_CouponsOnly;
                    // The same local-currency sum as above, minus cAgent. For example, 80 + 30 +
                    // 10 + 10 - 20 = 110.
                    decTotalIncome_WithoutAgents = decLina_NoCoupons + decExtras_NoCoupons + decLina_CouponsOnly + decExtras_CouponsOnly - decAgent;
                    dec = decTotalIncome;
                    xmlNode = xmlDoc.CreateElement("cTotalIncome");
                    // The plain element keeps full precision, and the f element below holds the
                    // rounded "N0" text.
                    xmlText = xmlDoc.CreateTextNode(dec.ToString());
                    xmlNode.AppendChild(xmlText);
                    root.ChildNodes.Item(root.ChildNodes.Count - 1).AppendChild(xmlNode);
                    xmlNode = xmlDoc.CreateElement("fcTotalIncome");
                    xmlText = xmlDoc.CreateTextNode(dec.ToString("N0"));
                    xmlNode.AppendChild(xmlText);
                    root.ChildNodes.Item(root.ChildNodes.Count - 1).AppendChild(xmlNode);
                    dec = decTotalIncome_LocalCurrency;
                    xmlNode = xmlDoc.CreateElement("cTotalIncome_LocalCurrency");
                    xmlText = xmlDoc.CreateTextNode(dec.ToString());
                    xmlNode.AppendChild(xmlText);
                    root.ChildNodes.Item(root.ChildNodes.Count - 1).AppendChild(xmlNode);
                    xmlNode = xmlDoc.CreateElement("fcTotalIncome_LocalCurrency");
                    xmlText = xmlDoc.CreateTextNode(dec.ToString("N0"));
                    xmlNode.AppendChild(xmlText);
                    root.ChildNodes.Item(root.ChildNodes.Count - 1).AppendChild(xmlNode);
                    dec = decTotalIncome_WithoutAgents;
                    xmlNode = xmlDoc.CreateElement("cTotalIncome_WithoutAgents");
                    xmlText = xmlDoc.CreateTextNode(dec.ToString());
                    xmlNode.AppendChild(xmlText);
                    root.ChildNodes.Item(root.ChildNodes.Count - 1).AppendChild(xmlNode);
                    xmlNode = xmlDoc.CreateElement("fcTotalIncome_WithoutAgents");
                    xmlText = xmlDoc.CreateTextNode(dec.ToString("N0"));
                    xmlNode.AppendChild(xmlText);
                    root.ChildNodes.Item(root.ChildNodes.Count - 1).AppendChild(xmlNode);
                }
            }
            // OuterXml includes the utf-8 declaration written at the start.
            return xmlDoc.OuterXml;
        }
        /// <summary>
        /// Forwards to the longer overload with 0 as the final argument.
        /// </summary>
        public static string xmlIncome_Detailed_PropertyOwner(CInfoToken _Token, bool bHeadOffice, CMdb mdb, bool bMonthly, Int16 iItemId, string sRptName, DateTime dtStart, DateTime dtEnd, eLang_t eLang)
        {
            return xmlIncome_Detailed_PropertyOwner(_Token, bHeadOffice, mdb, bMonthly, iItemId, sRptName, dtStart, dtEnd, eLang, 0);
        }
    }
}
