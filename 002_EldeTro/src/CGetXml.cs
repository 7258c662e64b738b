/*
 * Serializes the rows of a DataView into an XML document with a NewDataSet root and one Table
 * element per row, in view order. Each column becomes a text element plus an element holding that
 * text's length. GetXml returns the same document as a string.
 */
using System;
using System.Data;
using System.Xml;

namespace EldeTro
{
	public static class CGetXml
	{

    public static string GetXml(DataView dv)
    {
      return (GetXML(dv).OuterXml);
    }
		public static XmlDocument GetXML(DataView dv)
		{
			XmlDocument doc = new XmlDocument();
			XmlDeclaration dec = doc.CreateXmlDeclaration("1.0", "utf-8", null);
			XmlElement root, el;
			XmlText txt;
			string s;
			XmlElement RootNode = doc.CreateElement("NewDataSet");
			doc.InsertBefore(dec, doc.DocumentElement);
			doc.AppendChild(RootNode);
			DataTable tbl;
			tbl = dv.Table;
			foreach (DataRowView row in dv)
			{
				el = doc.CreateElement("Table");
				RootNode.AppendChild(el);
				for (int i = 0; i < tbl.Columns.Count; i++)
				{
					tbl.Columns[i].DataType.ToString();
					// Date columns are written as short date plus short time in the current
					// culture. Values that fail conversion, such as DBNull, fall back to ToString.
					if (tbl.Columns[i].DataType.ToString().IndexOf("DateTime") > -1)
					{
						try
						{
							s = (Convert.ToDateTime(row[i]).ToShortDateString()) + " " + Convert.ToDateTime(row[i]).ToShortTimeString();
						}
						catch
						{
							s = row[i].ToString();
						}
					}
					else if (tbl.Columns[i].DataType.ToString().IndexOf("Decimal") > -1)
					{
						try
						{
							// Decimal columns are formatted with N2, so 1234.5 becomes "1,234.50"
							// in an English culture.
							s = Convert.ToDecimal(row[i]).ToString("N2");
						}
						catch
						{
							s = row[i].ToString();
						}
						// Decimal columns also get an extra element named with an "f" prefix. The
						// plain element below repeats the same formatted text.
						root = doc.CreateElement("f" + tbl.Columns[i].ColumnName);
						txt = doc.CreateTextNode(s);
						root.AppendChild(txt);
						el.AppendChild(root);
					}
					else s = row[i].ToString();
					root = doc.CreateElement(tbl.Columns[i].ColumnName);
					txt = doc.CreateTextNode(s);
					root.AppendChild(txt);
					el.AppendChild(root);
					// The length element counts the characters actually written, so a column Price
					// with text "12.00" gives iPriceLen = 5.
					root = doc.CreateElement("i" + tbl.Columns[i].ColumnName + "Len");
					txt = doc.CreateTextNode(s.Length.ToString());
					root.AppendChild(txt);
					el.AppendChild(root);
				}
			}
			return doc;
		}
	}
}
