/*
 * Builds an XML activities report for a date range from stored SQL, and passes a second report
 * call straight through. The SQL is taken from the "ActivityMgr" query text and its eighth
 * tilde-separated section is used. Parameters are filled in by text replacement, and the query can
 * be narrowed to one client before it is run. Each result row becomes a Table element under root,
 * after header elements for report name, time and language. xmlRptActivities returns whatever
 * xmlRptActivities_OLD returns for the same arguments.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using GalvaRix.Reports;
using EldeTro;
using EldeTro.Cache;
using EZdb;
using EZMisc;

namespace MidaLia
{
    public static partial class CStatRpts
    {
        public static string xmlRptActivitiesByLines(bool bHeadOffice, CInfoToken _Token, CMdb mdb, Int16 iItemId, string sRptName,
                                                     DateTime dtStart, DateTime dtEnd, eLang_t eLang, Int32 iClientId)
        {
            string sql = mdb.SQLQuery("ActivityMgr");
            string[] ss = sql.Split(Convert.ToChar("~"));
            // Needs at least eight tilde-separated sections, otherwise indexing throws.
            sql = ss[7];
            // Values are pasted into the SQL text as literals, not bound as parameters; dates
            // become yyyy-MM-dd.
            sql = sql.Replace("@bHeadOffice", bHeadOffice ? "1" : "0");
            sql = sql.Replace("@iItemId", iItemId.ToString());
            sql = sql.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
            // AddDays(0) leaves the end date unchanged.
            sql = sql.Replace("@dtEnd", dtEnd.AddDays(0).ToString("yyyy-MM-dd"));
            // A client id of zero or less skips client filtering entirely.
            if (iClientId > 0)
            {
                // Every UNION becomes a tilde so the query splits into its halves; only the first
                // two pieces are rebuilt, so any third part is dropped.
                sql = sql.Replace("UNION", "~");
                ss = sql.Split(Convert.ToChar("~"));
                // In the first half, a row's R.iClientId wins unless it is 0, in which case
                // O.iClientId is compared.
                sql = ss[0] + " and case when R.iClientId = 0 then O.iClientId else R.iClientId end = " + iClientId;
                sql = sql + " UNION ";
                sql = sql + ss[1] + "and O.iClientId = " + iClientId;
            }

            // Appended last so it sorts the combined result of both halves.
            sql = sql + " ORDER BY ACT.dtStart";

            DataTable dt = mdb.ds(sql).Tables[0];

            XmlDocument xmlDoc = new XmlDocument();
            XmlDeclaration xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);
            XmlElement xmlelemChild, xmlelemTable;
            XmlText xmltext;
            XmlElement xmlroot = xmlDoc.CreateElement("root");
            // DocumentElement is still null here, so the declaration simply becomes the first
            // node.
            xmlDoc.InsertBefore(xmldecl, xmlDoc.DocumentElement);
            xmlDoc.AppendChild(xmlroot);
            xmlelemChild = xmlDoc.CreateElement("sRptName"); xmltext = xmlDoc.CreateTextNode(sRptName);
            xmlelemChild.AppendChild(xmltext); xmlroot.AppendChild(xmlelemChild);
            xmlelemChild = xmlDoc.CreateElement("dtNow"); xmltext = xmlDoc.CreateTextNode(EldeTro.dt.Now().ToShortTimeString() + " " + EldeTro.dt.Now().ToShortDateString());
            xmlelemChild.AppendChild(xmltext); xmlroot.AppendChild(xmlelemChild);
            xmlelemChild = xmlDoc.CreateElement("iLang"); xmltext = xmlDoc.CreateTextNode(((Int32)eLang).ToString());
            xmlelemChild.AppendChild(xmltext); xmlroot.AppendChild(xmlelemChild);

            string sTagValue;
            foreach (DataRow dr in dt.Rows)
            {
                xmlelemTable = xmlDoc.CreateElement("Table"); xmlroot.AppendChild(xmlelemTable);
                for (Int32 j = 0; j < dt.Columns.Count; j++)
                {
                    // Column kinds are recognised by substring of the type name.
                    if (dt.Columns[j].DataType.ToString().IndexOf("DateTime") > -1)
                    {
                        if (dt.Columns[j].ColumnName == "dtStart")
                        {
                            DateTime dtRowStart;
                            // A value that cannot convert, such as a database null, falls back to
                            // the cutoff date, so no tmStart is written.
                            try { dtRowStart = Convert.ToDateTime(dr[j]); } catch { dtRowStart = Convert.ToDateTime("2001-01-01"); }
                            if (dtRowStart > Convert.ToDateTime("2001-01-01"))
                            {
                                // Time is shown only when not midnight: a 09:30 start gives date
                                // plus time, a 00:00 start gives the date alone.
                                sTagValue = dtRowStart.ToShortDateString() + ((dtRowStart.Hour > 0 || dtRowStart.Minute > 0) ? " " + dtRowStart.ToShortTimeString() : "");
                                xmlelemChild = xmlDoc.CreateElement("tmStart"); xmltext = xmlDoc.CreateTextNode(sTagValue);
                                xmlelemChild.AppendChild(xmltext); xmlelemTable.AppendChild(xmlelemChild);
                            }
                        }
                        // Every DateTime column, dtStart included, is also written date-only; a
                        // failed conversion uses today's date.
                        try { sTagValue = Convert.ToDateTime(dr[j]).ToShortDateString(); }
                        catch { sTagValue = EldeTro.dt.Now().ToShortDateString(); }
                    }
                    else if (dt.Columns[j].DataType.ToString().IndexOf("Decimal") > -1)
                    {
                        // Decimals get an extra element named with an "f" prefix holding
                        // culture-formatted text, e.g. 1234.5 as "1,234.50" in English cultures.
                        try { sTagValue = Convert.ToDecimal(dr[j]).ToString("N2"); }
                        catch { sTagValue = dr[j].ToString(); }
                        xmlelemChild = xmlDoc.CreateElement("f" + dt.Columns[j].ColumnName); xmltext = xmlDoc.CreateTextNode(sTagValue);
                        xmlelemChild.AppendChild(xmltext); xmlelemTable.AppendChild(xmlelemChild);
                        // The plain element keeps the unformatted value instead.
                        sTagValue = dr[j].ToString();
                    }
                    else
                    {
                        sTagValue = dr[j].ToString();
                    }

                    xmlelemChild = xmlDoc.CreateElement(dt.Columns[j].ColumnName);
                    if (dt.Columns[j].DataType.ToString().IndexOf("Decimal") > -1)
                    {
                        // Turns a comma decimal separator into a dot, so "12,5" is written as
                        // "12.5".
                        xmltext = xmlDoc.CreateTextNode(sTagValue.Replace(",", "."));
                    }
                    else
                    {
                        xmltext = xmlDoc.CreateTextNode(sTagValue);
                    }
                    xmlelemChild.AppendChild(xmltext);
                    xmlelemTable.AppendChild(xmlelemChild);
                }
            }
            return xmlDoc.OuterXml;
        }

        public static bool xmlRptActivities(CInfoToken _Token, Int16 ByActivity0_ByAttendant1, bool bGoupByDate, bool bHeadOffice, BCDBInterface _DBInterface, CMdb mdb, Int16 iItemId, string sRptName,
                                            DateTime dtStart, DateTime dtEnd, eLang_t eLang, Int32 iAddsLineId_filter, string a_sRpt, ref string sXml,
                                            ref Dictionary<Int16, bxServiceWorkers> lstWorkers)
        {
            return xmlRptActivities_OLD(_Token, ByActivity0_ByAttendant1, bGoupByDate, bHeadOffice, _DBInterface, mdb, iItemId, sRptName, dtStart, dtEnd, eLang, iAddsLineId_filter, a_sRpt, ref sXml, ref lstWorkers);
        }
    }
}
