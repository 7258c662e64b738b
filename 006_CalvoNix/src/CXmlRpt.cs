/*
 * Turns a report's first data table into an XML string for display. A factory base class holds
 * report settings given through write-only properties. The regular report builds a row filter from
 * parallel filter arrays, applies it to the table's default view and returns that view and filter
 * to the caller. It then writes a NewDataSet document with header fields, optional invoice header
 * data, and one Table element per filtered row with formatted column values.
 */
using System;
using System.Data;
using System.Xml;
using EldeTro;
using EZMisc;
using EZdb;
using EZdb.MyClasses;
using GalvaRix.Invoices;

namespace CalvoNix
{
    /// <summary>
    /// Selects the header a report writes; the regular report treats only Invoice specially.
    /// </summary>
    public enum eRptHeader_t
    {
        Regular,
        CashBalance,
        Summary,
        Invoice
    };
    /// <summary>
    /// Values are set through write-only properties and read by subclasses from the protected
    /// fields. The regular report reads the header kind, both item ids and the database, so these
    /// must be set before sXml is called.
    /// </summary>
    public abstract class BCXmlRptFactory
    {
        protected eRptHeader_t _eRptHeader;
        protected short _iItemId;
        protected short _iInvoiceItemId;
        protected CMdb _mdb;
        protected DateTime _dtStart;
        protected DateTime _dtEnd;

        public eRptHeader_t eRptHeader { set { _eRptHeader = value; } }
        public short iItemId { set { _iItemId = value; } }
        public short iInvoiceItemId { set { _iInvoiceItemId = value; } }
        public CMdb mdb { set { _mdb = value; } }
        public DateTime dtStart { set { _dtStart = value; } }
        public DateTime dtEnd { set { _dtEnd = value; } }

        public abstract string sXml(CInfoToken _Token,
            string sRptName_UseForSourceName, string a_sRptName,
            DataSet ds, DataSet ds_Prev, ref DataView dvData, ref string sFilter,
            ref string sSort,
            Array abUseFilter, Array asFilterName, Array asFilterValue, Array abZeroExists, bool bDetailedRpt);
    }
    public class CXmlRpt_Regular : BCXmlRptFactory
    {
        public override string sXml(CInfoToken _Token, string sRptName_UseForSourceName, string a_sRptName,
        DataSet ds, DataSet ds_Prev, ref DataView dvData, ref string sFilter, ref string sSort, Array abUseFilter,
        Array asFilterName, Array asFilterValue, Array abZeroExists,
        bool bDetailedRpt
        )
        {
            XmlDocument xdoc = new XmlDocument();
            XmlDeclaration xdocDeclaration = xdoc.CreateXmlDeclaration("1.0", "utf-8", null);
            XmlElement mainNode, mainNode1, mainNode2;
            XmlText textNode;
            string sTemp;
            int iTemp;
            DataView dv = ds.Tables[0].DefaultView;

            sFilter = "";
            // The filter arrays are parallel and indexed by position. A used filter whose value
            // parses to a positive integer adds name=value, and when abZeroExists is true the
            // value is lowered by one. E.g. names {iBranch, iType}, use {true, true}, values {"3",
            // "0"} and zero {true, false} give "iBranch=2"; the second filter is dropped since 0
            // is not positive.
            for (int i = 0; i < abUseFilter.Length; i++)
            {
                if ((bool)abUseFilter.GetValue(i))
                {
                    sTemp = asFilterValue.GetValue(i).ToString();
                    try
                    {
                        iTemp = Convert.ToInt32(sTemp);
                    }
                    catch
                    {
                        iTemp = 0;
                    }
                    if (iTemp > 0)
                    {
                        if (sFilter.Length > 0)
                        {
                            sFilter += " and ";
                        }
                        sFilter += asFilterName.GetValue(i) + "=" + (!Convert.ToBoolean(abZeroExists.GetValue(i)) ? sTemp : (Convert.ToInt32(sTemp) - 1).ToString());
                    }
                }
            }

            // DefaultView belongs to the table, so this filter stays on the table's default view,
            // and the same view is handed back through dvData.
            dv.RowFilter = sFilter;

            dvData = dv;
            string sLangPrefix = "";

            mainNode2 = xdoc.CreateElement("NewDataSet");
            xdoc.InsertBefore(xdocDeclaration, xdoc.DocumentElement);
            xdoc.AppendChild(mainNode2);

            mainNode = xdoc.CreateElement("sdtNow");
            textNode = xdoc.CreateTextNode(DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString());
            mainNode.AppendChild(textNode);
            mainNode2.AppendChild(mainNode);

            mainNode = xdoc.CreateElement("sRptName");
            textNode = xdoc.CreateTextNode(a_sRptName + (sLangPrefix.Length > 0 ? " - " + sLangPrefix : ""));
            mainNode.AppendChild(textNode);
            mainNode2.AppendChild(mainNode);

            mainNode = xdoc.CreateElement("iLang");
            textNode = xdoc.CreateTextNode(((int)_Token.eLang).ToString());
            mainNode.AppendChild(textNode);
            mainNode2.AppendChild(mainNode);

            mainNode = xdoc.CreateElement("dir");
            textNode = xdoc.CreateTextNode(_Token.eLangDir.ToString());
            mainNode.AppendChild(textNode);
            mainNode2.AppendChild(mainNode);

            // Filter names are written as iFilter, iFilter1, iFilter2 and so on, for every filter
            // whether it is used or not.
            for (int i = 0; i < asFilterName.Length; i++)
            {
                mainNode = xdoc.CreateElement("iFilter" + (i > 0 ? i.ToString() : ""));
                textNode = xdoc.CreateTextNode(asFilterName.GetValue(i).ToString());
                mainNode.AppendChild(textNode);
                mainNode2.AppendChild(mainNode);
            }

            // For invoice reports, the item id is replaced by the invoice item id, and the remark
            // parameters are read for that id.
            if (_eRptHeader == eRptHeader_t.Invoice)
            {
                _iItemId = _iInvoiceItemId;
                var invHeader = new CInvoiceBusinessHeader(new EZdb.CDBInterface(_mdb));
                invHeader.Fill(_Token.iInvoiceItemId);
                invHeader.AddToXML(ref xdoc, mainNode2);

                // A second sdtNow element is added after the invoice header.
                mainNode = xdoc.CreateElement("sdtNow");
                textNode = xdoc.CreateTextNode(dt.Now().ToShortDateString() + " " + dt.Now().ToShortTimeString());
                mainNode.AppendChild(textNode);
                mainNode2.AppendChild(mainNode);

                sTemp = _mdb.GetParam(_iItemId, "sSPNumberRemark");
                mainNode = xdoc.CreateElement("bSPNumberRemark");
                // bSPNumberRemark holds the trimmed remark's length, so "0" means no remark and "
                // abc " gives 3.
                textNode = xdoc.CreateTextNode(sTemp == null ? "0" : sTemp.Trim().Length.ToString());
                mainNode.AppendChild(textNode);
                mainNode2.AppendChild(mainNode);

                mainNode = xdoc.CreateElement("sSPNumberRemark");
                textNode = xdoc.CreateTextNode(sTemp == null ? "" : sTemp.Trim());
                mainNode.AppendChild(textNode);
                mainNode2.AppendChild(mainNode);

                sTemp = _mdb.GetParam(_iItemId, "sSPNumberRemark2");
                mainNode = xdoc.CreateElement("sSPNumberRemark2");
                textNode = xdoc.CreateTextNode(sTemp == null ? "" : sTemp.Trim());
                mainNode.AppendChild(textNode);
                mainNode2.AppendChild(mainNode);
            }
            DataRowView drv;
            // Rows come from the filtered view, and iLineIndex is the 0-based position within that
            // view, not within the table.
            for (int j = 0; j < dv.Count; j++)
            {
                drv = dv[j];
                mainNode1 = xdoc.CreateElement("Table");
                mainNode2.AppendChild(mainNode1);
                mainNode = xdoc.CreateElement("iLineIndex");
                textNode = xdoc.CreateTextNode(j.ToString());
                mainNode.AppendChild(textNode);
                mainNode1.AppendChild(mainNode);
                for (int i = 0; i < ds.Tables[0].Columns.Count; i++)
                {
                    ds.Tables[0].Columns[i].DataType.ToString();

                    // Type checks go by the type name, so System.DateTime and System.Decimal
                    // columns get formatting and every other type is written with ToString.
                    if (ds.Tables[0].Columns[i].DataType.ToString().IndexOf("DateTime") > -1)
                    {
                        try
                        {
                            // Only the date part is kept, in the current culture's short format.
                            sTemp = Convert.ToDateTime(drv[i]).ToShortDateString();
                        }
                        catch
                        {
                            // A date that cannot be converted, such as DBNull, is shown as an empty
                            // date.
                            sTemp = "";
                        }
                    }
                    else if (ds.Tables[0].Columns[i].DataType.ToString().IndexOf("Decimal") > -1)
                    {
                        try
                        {
                            // Decimal columns produce two elements. The first is f plus the column
                            // name, holding N2 text for display, e.g. 1234.5 as 1,234.50 under an
                            // English culture. The second is the plain column name, holding the
                            // raw value with commas replaced by dots, so 1234,5 from a comma
                            // culture becomes 1234.5.
                            sTemp = Convert.ToDecimal(drv[i]).ToString("N2");
                        }
                        catch
                        {
                            sTemp = drv[i].ToString();
                        }
                        mainNode = xdoc.CreateElement("f" + ds.Tables[0].Columns[i].ColumnName);
                        textNode = xdoc.CreateTextNode(sTemp);
                        mainNode.AppendChild(textNode);
                        mainNode1.AppendChild(mainNode);
                        sTemp = drv[i].ToString();
                    }
                    else
                    {
                        sTemp = drv[i].ToString();
                    }
                    mainNode = xdoc.CreateElement(ds.Tables[0].Columns[i].ColumnName);

                    if (ds.Tables[0].Columns[i].DataType.ToString().IndexOf("Decimal") > -1)
                    {
                        textNode = xdoc.CreateTextNode(sTemp.Replace(",", "."));
                    }
                    else
                    {
                        textNode = xdoc.CreateTextNode(sTemp);
                    }
                    mainNode.AppendChild(textNode);
                    mainNode1.AppendChild(mainNode);
                }
            }

            // OuterXml includes the utf-8 declaration, which was inserted before the root.
            return xdoc.OuterXml;
        }

        
    }
}
