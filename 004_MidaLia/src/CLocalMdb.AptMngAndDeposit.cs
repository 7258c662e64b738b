/*
 * Builds report XML strings and a deposit DataSet from a local database wrapper. Each query comes
 * from a block of SQL text returned by _mdb.SQLQuery, split on '~' and indexed, with
 * @-placeholders replaced by literal values before it runs. xmlAptMng and XmlRptOffLineToOnLine
 * both produce a "NewDataSet" root that holds header elements followed by repeated row elements.
 * The second of these also groups rows under a "Trans" element each time the transaction id
 * changes. dsDeposit loads deposit rows and then copies invoice fields onto each one through a
 * second lookup per row, while two small helpers read a client's phone numbers and language.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;
using EldeTro;
using EZdb;
using EZMisc;
using Microsoft.Win32;

namespace MidaLia
{
    public static partial class CLocalMdb
    {
        /// <summary>
        /// Returns XML holding the report name, the language number, the current time, and one
        /// Table element per row of segment 30 of the Misc block. If any step throws, the error is
        /// logged and an empty string is returned.
        /// </summary>
        public static string xmlAptMng(CInfoToken _Token, CMdb _mdb, bool bHeadOffice, Int16 iItemId, string sRpt, string sRptName, DateTime dtStart, DateTime dtEnd)
        {
            string sSql;
            string rt = "";
            try
            {
                string sTmp;
                DataSet ds;
                XmlDocument xmldoc = new XmlDocument();
                XmlDeclaration decl = xmldoc.CreateXmlDeclaration("1.0", "utf-8", null);
                XmlElement xmltable, xmlele;
                XmlText xmltext;
                XmlElement xmlrows = xmldoc.CreateElement("NewDataSet");
                // The document has no root yet, so DocumentElement is null and the declaration is
                // simply appended, which puts it ahead of the root added next.
                xmldoc.InsertBefore(decl, xmldoc.DocumentElement);
                xmldoc.AppendChild(xmlrows);
                xmlele = xmldoc.CreateElement("sRptName");
                xmltext = xmldoc.CreateTextNode(sRptName);
                xmlele.AppendChild(xmltext);
                xmlrows.AppendChild(xmlele);

                xmlele = xmldoc.CreateElement("iLang");
                // The language enum is written as its integer value, not its name.
                xmltext = xmldoc.CreateTextNode(((int) _Token.eLang).ToString());
                xmlele.AppendChild(xmltext);
                xmlrows.AppendChild(xmlele);

                xmlele = xmldoc.CreateElement("sdtNow");
                xmltext = xmldoc.CreateTextNode(System.DateTime.Now.ToShortDateString() + " " +
                    System.DateTime.Now.ToShortTimeString());
                xmlele.AppendChild(xmltext);
                xmlrows.AppendChild(xmlele);

                sSql = _mdb.SQLQuery("Misc");
                // Throws IndexOutOfRange if the block has fewer than 31 segments; the catch below
                // turns that into an empty result.
                sSql = sSql.Split('~')[30];
                sSql = sSql.Replace("@iItemId", iItemId.ToString());

                ds = _mdb.ds(sSql);

                DataView dv = ds.Tables[0].DefaultView;
                // Rows are emitted in iSort order, and iIndex numbers them 0, 1, 2… in that sorted
                // order, not in query order.
                dv.Sort = "iSort";

                int iIndex = 0;

                foreach (DataRowView dr in dv)
                {
                    xmltable = xmldoc.CreateElement("Table");
                    xmlrows.AppendChild(xmltable);
                    for (int i = 0; i < ds.Tables[0].Columns.Count; i++)
                    {
                        DataColumn dc = ds.Tables[0].Columns[i];
                        // The column type is matched by a substring of its full name, such as
                        // "System.DateTime".
                        if (dc.DataType.ToString().IndexOf("DateTime") > -1)
                        {
                            try
                            {
                                // Only the short date is kept, so the time part of date columns is
                                // dropped.
                                sTmp = Convert.ToDateTime(dr[i]).ToShortDateString();
                            }
                            catch
                            {
                                // A value Convert cannot turn into a date, such as DBNull, takes
                                // the short date from dt.Now() instead.
                                sTmp = dt.Now().ToShortDateString();
                            }
                        }
                        else if (dc.DataType.ToString().IndexOf("Decimal") > -1)
                        {
                            try
                            {
                                // N4 gives four decimals with group separators under the current
                                // culture, e.g. 1234.5 becomes "1,234.5000" in en-US.
                                sTmp = Convert.ToDecimal(dr[i]).ToString("N4");
                            }
                            catch
                            {
                                sTmp = dr[i].ToString();
                            }

                            // Decimal columns appear twice, as "f"+name here and under their plain
                            // name below, and both elements carry the same formatted text.
                            xmlele = xmldoc.CreateElement("f" + dc.ColumnName);
                            xmltext = xmldoc.CreateTextNode(sTmp);
                            xmlele.AppendChild(xmltext);
                            xmltable.AppendChild(xmlele);
                        }
                        else
                        {
                            sTmp = dr[i].ToString();
                        }
                        xmlele = xmldoc.CreateElement(dc.ColumnName);
                        xmltext = xmldoc.CreateTextNode(sTmp);
                        xmlele.AppendChild(xmltext);
                        xmltable.AppendChild(xmlele);

                    }
                    // iIndex follows all the column elements inside each Table.
                    xmlele = xmldoc.CreateElement("iIndex");
                    xmltext = xmldoc.CreateTextNode(iIndex.ToString());
                    xmlele.AppendChild(xmltext);
                    xmltable.AppendChild(xmlele);
                    iIndex++;
                }

                rt = xmldoc.OuterXml;
            }
            catch (Exception e)
            {
                // rt is still "" here, so callers receive an empty string on any failure.
                CLogger.LogErr("xmlRptServices", e);
            }
            return rt;
        }

        /// <summary>
        /// Returns XML listing replication rows from segment 38 of the Misc block between two
        /// dates, grouped by transaction. There is no try/catch, so query or conversion errors
        /// reach the caller.
        /// </summary>
        public static string XmlRptOffLineToOnLine(CInfoToken _Token, CMdb _mdb, DateTime dtStart, DateTime dtEnd)
        {
            string sRptName = "";
            string sQ;
            DataSet ds;
            DataRow dr;
            // Holds the previous row's transaction id, so consecutive rows with the same id share
            // one Trans element.
            int iTransId = 0;
            sQ = _mdb.SQLQuery("Misc");
            sQ = sQ.Split('~')[38];
            // Dates are inserted as yyyy-MM-dd text, so the time of day is ignored.
            sQ = sQ.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
            sQ = sQ.Replace("@dtEnd", dtEnd.ToString("yyyy-MM-dd"));
            ds = _mdb.ds(sQ);

            XmlDocument xmldoc = new XmlDocument();

            XmlDeclaration decl = xmldoc.CreateXmlDeclaration("1.0", "utf-8", null);
            XmlElement xmltable, xmlele;
            XmlElement transtable = null;
            XmlText xmltext;

            int iTransId_0, iEntityType, iNewKey;
            DateTime dtUpdate;

            XmlElement xmlrows = xmldoc.CreateElement("NewDataSet");
            xmldoc.InsertBefore(decl, xmldoc.DocumentElement);
            xmldoc.AppendChild(xmlrows);

            sRptName = _Token.Dictionary.Translate("OffLineToOnLine");
            // The name shows the end date first, then the start date, each in the short date
            // format.
            sRptName += " - " + dtEnd.ToShortDateString() + "-" + dtStart.ToShortDateString();
            xmlele = xmldoc.CreateElement("sRptName");
            xmltext = xmldoc.CreateTextNode(sRptName);
            xmlele.AppendChild(xmltext);
            xmlrows.AppendChild(xmlele);

            xmlele = xmldoc.CreateElement("dtStart");
            xmltext = xmldoc.CreateTextNode(dtStart.ToShortDateString());
            xmlele.AppendChild(xmltext);
            xmlrows.AppendChild(xmlele);

            xmlele = xmldoc.CreateElement("dtEnd");
            xmltext = xmldoc.CreateTextNode(dtEnd.ToShortDateString());
            xmlele.AppendChild(xmltext);
            xmlrows.AppendChild(xmlele);


            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                dr = ds.Tables[0].Rows[i];

                iTransId_0 = Convert.ToInt32(dr["iTransId"]);
                // The dtUpdate of the first row in a group becomes that group's dtTrans; later
                // rows' dtUpdate values are not written.
                dtUpdate = Convert.ToDateTime(dr["dtUpdate"]);

                // A new Trans opens whenever the id differs from the previous row's id. For ids 5,
                // 5, 7 this gives two Trans elements with 2 and 1 Table children; interleaved ids
                // such as 5, 7, 5 would give three.
                if (iTransId_0 != iTransId)
                {
                    transtable = xmldoc.CreateElement("Trans");
                    xmlrows.AppendChild(transtable);

                    xmlele = xmldoc.CreateElement("iTransId");
                    xmltext = xmldoc.CreateTextNode(iTransId_0.ToString());
                    xmlele.AppendChild(xmltext);
                    transtable.AppendChild(xmlele);

                    xmlele = xmldoc.CreateElement("dtTrans");
                    xmltext = xmldoc.CreateTextNode(dtUpdate.ToShortDateString() + " " + dtUpdate.ToShortTimeString());
                    xmlele.AppendChild(xmltext);
                    transtable.AppendChild(xmlele);

                    iTransId = iTransId_0;
                }

                xmltable = xmldoc.CreateElement("Table");
                transtable.AppendChild(xmltable);

                iEntityType = Convert.ToInt32(dr["iEntityType"]);
                xmlele = xmldoc.CreateElement("iEntityType");
                xmltext = xmldoc.CreateTextNode(dr["iEntityType"].ToString());
                xmlele.AppendChild(xmltext);
                xmltable.AppendChild(xmlele);

                xmlele = xmldoc.CreateElement("iOldKey");
                xmltext = xmldoc.CreateTextNode(dr["iOldKey"].ToString());
                xmlele.AppendChild(xmltext);
                xmltable.AppendChild(xmlele);

                iNewKey = Convert.ToInt32(dr["iNewKey"]);

                // For invoice entities the stored key is an internal key, so it is swapped for the
                // visible iInvoiceId from InvoiceHeader. Other entity types keep the raw key.
                if (iEntityType == (int)eReplEntityType_t.Invoice)
                {
                    // Convert.ToInt16 throws if the row's iItemId is outside the short range.
                    sQ = string.Format("select iInvoiceId from InvoiceHeader where iItemId = {0} and iInvoiceInternalKey = {1}", Convert.ToInt16(dr["iItemId"]), iNewKey);
                    iNewKey = _mdb.ExecuteIntScalar(sQ);
                }
                xmlele = xmldoc.CreateElement("iNewKey");
                xmltext = xmldoc.CreateTextNode(iNewKey.ToString());
                xmlele.AppendChild(xmltext);
                xmltable.AppendChild(xmlele);

                xmlele = xmldoc.CreateElement("iLineType");
                xmltext = xmldoc.CreateTextNode(dr["iLineType"].ToString());
                xmlele.AppendChild(xmltext);
                xmltable.AppendChild(xmlele);



            }

            return xmldoc.OuterXml;
        }

        /// <summary>
        /// Returns "sTel1~sTel2" from the matching client, with "0" in place of either number when
        /// it is null, so callers can split the result on '~'.
        /// </summary>
        public static string sTelNums(Int32 iItemId, Int32 iClientId, CMdb _mdb)
        {
            string sQ = "SELECT(CASE WHEN sTel1 IS NULL THEN '0' ELSE sTel1 END) + '~' + (CASE WHEN sTel2 IS NULL THEN '0' ELSE sTel2 END) FROM  Clients WHERE iItemId =" + iItemId.ToString() + " And iClientId =" + iClientId.ToString();
            return _mdb.ExecuteScaler(sQ);
        }

        /// <summary>
        /// Convert.ToInt16 throws if the stored language value exceeds the short range.
        /// </summary>
        public static Int16 iClientLang(Int32 iItemId, Int32 iClientId, CMdb _mdb)
        {
            string sq = string.Format("select iLang from Clients where iItemId = {0} and iClientId = {1}", iItemId, iClientId);
            return Convert.ToInt16(_mdb.ExecuteIntScalar(sq));
        }

        /// <summary>
        /// Loads deposit rows from segment 8 of the Deposit block, then copies invoice type, id,
        /// creation date, reservation item and cash register number onto each row from
        /// InvoiceHeader.
        /// </summary>
        public static DataSet dsDeposit(CInfoToken _Token, CMdb _mdb, bool bHeadOffice, Int16 iInvoiceItemId, Int16 iResItemId, Int32 iDepositId, Int16 iHPIndex)
        {
            DataSet dsRt = null;
            string sQ;

            sQ = _mdb.SQLQuery("Deposit");
            sQ = sQ.Split('~')[8];
            // The head-office flag and both item ids come from _Token and _Token.Item, not from
            // the method's parameters of similar names.
            sQ = sQ.Replace("@bHeadOffice", _Token.bHeadOffice ? "1" : "0");
            sQ = sQ.Replace("@iResItemId", _Token.iItemId.ToString());
            sQ = sQ.Replace("@iInvoiceItemId", _Token.Item.iInvoiceItemId.ToString());
            sQ = sQ.Replace("@iDepositId", iDepositId.ToString());
            sQ = sQ.Replace("@iHPIndex", iHPIndex.ToString());
            try
            {
                // The flag stays set across the deposit query and every per-row lookup, and the
                // finally block clears it even on failure.
                _mdb.bKeepConnOpen = true;
                dsRt = _mdb.ds(sQ);
                for (int i = 0; i < dsRt.Tables[0].Rows.Count; i++)
                {
                    DataRow dr = dsRt.Tables[0].Rows[i];
                    short tItemId = Convert.ToInt16(dr["iItemId"]);
                    int iInvoiceInternalKey = Convert.ToInt32(dr["iInvoiceInternalKey"]);

                    sQ = string.Format("select iInvoiceType, iInvoiceId, dtCreated, iResItemId, iCashRegistrNo from InvoiceHeader where iItemId = {0} and iInvoiceInternalKey = {1}", tItemId, iInvoiceInternalKey);
                    // If no InvoiceHeader row matches, Rows[0] throws. The outer catch then stops
                    // processing, so later rows keep their queried values and the partly filled
                    // set is returned.
                    DataRow r1 = _mdb.ds(sQ).Tables[0].Rows[0];
                    dr["iInvoiceType"] = r1["iInvoiceType"];
                    dr["iInvoiceId"] = r1["iInvoiceId"];
                    dr["dtCreated"] = r1["dtCreated"];
                    dr["iResItemId"] = r1["iResItemId"];
                    try
                    {
                        // A null or non-numeric register number is stored as 0.
                        dr["iCashRegistrNo"] = Convert.ToInt32(r1["iCashRegistrNo"]);
                    }
                    catch
                    {
                        dr["iCashRegistrNo"] = 0;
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

            // This is null if the deposit query itself failed, since dsRt is assigned only on
            // success.
            return dsRt;
        }
    }
}
