using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Xsl;
using CalvoNix;
using EZdb;
using EZMisc;

namespace GarbeZa.Forms
{
    /// <summary>
    /// The page of a settings screen (rows of a table edited in place, SettingsTbl.xsl): the XML of
    /// the rows not deleted (a cell per column: read-only, check box or text), the screen's buttons
    /// and the last result; SetValue puts what the page sends back (txt_Change "row;column", value)
    /// into the row.
    /// </summary>
    public static class CSettingsPage
    {
        public static string sXml(CInfoToken Token, CMdb mdb, string sTitle, DataTable dt, string[] aCols, string[] aReadOnly, bool bDelete, string[] aButtons, string sResult)
        {
            XmlDocument x = new XmlDocument();
            XmlElement root = x.CreateElement("NewDataSet");
            x.AppendChild(root);
            Add(root, "sTitle", sTitle);
            Add(root, "bDelete", bDelete ? "1" : "0");
            Add(root, "sResult", sResult ?? "");
            foreach (string sCol in aCols)
            {
                XmlElement c = Add(root, "Col", null);
                Add(c, "sName", sCol);
                Add(c, "sCaption", mdb.Translate(sCol, Token.eLang));
            }
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow dr = dt.Rows[i];
                if (dr.RowState == DataRowState.Deleted) continue;
                XmlElement r = Add(root, "Row", null);
                Add(r, "iRow", i.ToString());
                foreach (string sCol in aCols)
                {
                    XmlElement c = Add(r, "Cell", null);
                    Add(c, "sCol", sCol);
                    Add(c, "sValue", dr[sCol] is DateTime ? ((DateTime)dr[sCol]).ToShortDateString() : Convert.ToString(dr[sCol]));
                    Add(c, "bReadOnly", Array.IndexOf(aReadOnly, sCol) >= 0 ? "1" : "0");
                    Add(c, "bCheck", dt.Columns[sCol].DataType == typeof(bool) ? "1" : "0");
                }
            }
            foreach (string sId in aButtons)
            {
                XmlElement b = Add(root, "Button", null);
                Add(b, "sId", sId);
                Add(b, "sCaption", mdb.Translate(sId.Substring(2), Token.eLang));
            }
            return x.OuterXml;
        }

        /// <summary>Shows the page in the WebBrowser; returns its HTML.</summary>
        public static string Show(WebBrowser wb, CInfoToken Token, CMdb mdb, string sXml)
        {
            XslCompiledTransform xsl = new XslCompiledTransform();
            xsl.Load(XslFactory.XmlXslPath(Token, mdb, Token.eLang, "SettingsTbl.xsl"));
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(sXml);
            StringWriter sw = new StringWriter();
            xsl.Transform(doc, null, sw);
            string sHtml = sw.ToString().Replace("Images/", Token.sImagesDir).Replace("Css\\", Token.sCssDir);
            wb.DocumentText = sHtml;
            return sHtml;
        }

        /// <summary>Puts a value the page sent ("row;column") into the row, in the column's type ("" is no value).</summary>
        public static void SetValue(DataTable dt, string sId, string sValue)
        {
            string[] a = sId.Split(';');
            DataRow dr = dt.Rows[Convert.ToInt32(a[0])];
            Type t = dt.Columns[a[1]].DataType;
            if (sValue == null || (sValue.Length == 0 && t != typeof(string)))
                dr[a[1]] = DBNull.Value;
            else if (t == typeof(bool))
                dr[a[1]] = sValue == "1" || sValue.Equals("True", StringComparison.OrdinalIgnoreCase);
            else
                dr[a[1]] = Convert.ChangeType(sValue, t);
        }

        private static XmlElement Add(XmlElement parent, string sName, string sValue)
        {
            XmlElement e = parent.OwnerDocument.CreateElement(sName);
            if (sValue != null) e.AppendChild(parent.OwnerDocument.CreateTextNode(sValue));
            parent.AppendChild(e);
            return e;
        }
    }
}
